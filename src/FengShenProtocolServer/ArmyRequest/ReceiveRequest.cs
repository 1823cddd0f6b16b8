/*
 * Decodes army-related client requests from a byte array and hands each one to an IReceiveRequest
 * handler. Parse wraps the bytes in an OutStream, reads a leading Int32 command code and switches
 * on it to one of the __parse methods. Each of those reads its fields from the same stream in a
 * fixed order, then calls the matching On method with the decoded values and the caller's
 * sessionID. The stream's read position is the only state passed from Parse to a helper, so each
 * helper must read exactly the fields the sender wrote, in the same order. Unknown codes make
 * Parse return false without calling the receiver.
 */
using System;
using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.ArmyRequest
{
    /// <summary>
    /// The class holds no fields and every member is static, so separate calls share nothing
    /// through it. The receiver and the session ID are supplied by the caller on every call.
    /// </summary>
    public sealed class ReceiveRequest
    {
        /// <summary>
        /// There is no payload after the command code. Only the session ID is forwarded, and any
        /// bytes left in the stream are not read.
        /// </summary>
        public static void __parseAutoFight( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            receiver.OnAutoFight( sessionID );
        }

        public static void __parseGetMainCityID( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            receiver.OnGetMainCityID( sessionID );
        }

        /// <summary>
        /// The payload is a single Byte, passed through as the list type with no range check here,
        /// so any value from 0 to 255 reaches OnGetArmyList.
        /// </summary>
        public static void __parseGetArmyList( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Byte type;

            type = os.ReadByte();


            receiver.OnGetArmyList( type, sessionID );
        }

        /// <summary>
        /// Reads one string, in whatever encoding OutStream.ReadString expects, and passes it to
        /// the handler unparsed.
        /// </summary>
        public static void __parseCallbackArmy( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            String armyID;

            armyID = os.ReadString();


            receiver.OnCallbackArmy( armyID, sessionID );
        }

        /// <summary>
        /// Three Int32 fields are read in the order start, destination, general. The sender must
        /// write them in that order: swapping two would give the handler the wrong values instead
        /// of failing.
        /// </summary>
        public static void __parseRequestSpy( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 generalID;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            generalID = os.ReadInt();


            receiver.OnRequestSpy( startPos, destPos, generalID, sessionID );
        }

        /// <summary>
        /// The layout is three Int32 values, then a resource list, then a time-spend record. Each
        /// of the last two is decoded by its own static Read, which continues from where the
        /// previous read stopped on the same stream.
        /// </summary>
        public static void __parseRequestTransit( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            PtArmyResourceTakeList resources;
            PtTimeSpend timespend;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();

            // Read fills resources through its out parameter. The time record after it is only
            // read correctly if this list consumed exactly its own bytes.
            PtArmyResourceTakeList.Read( os, out resources );

            PtTimeSpend.Read( os, out timespend );


            receiver.OnRequestTransit( startPos, destPos, captainID, resources, timespend, sessionID );
        }

        /// <summary>
        /// This has the same leading fields as transit, plus a general list before the resources
        /// and a Boolean at the end. The layout is identical to __parseRequestDispatch, so only the
        /// command code in Parse tells the two apart.
        /// </summary>
        public static void __parseRequestTranslate( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            PtArmyGeneralLeadList generals;
            PtArmyResourceTakeList resources;
            PtTimeSpend timespend;
            Boolean immediately;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();

            PtArmyGeneralLeadList.Read( os, out generals );

            PtArmyResourceTakeList.Read( os, out resources );

            PtTimeSpend.Read( os, out timespend );

            // The Boolean is the last field. It is read only after the general list, the resources
            // and the time record have been fully consumed.
            immediately = os.ReadBool();


            receiver.OnRequestTranslate( startPos, destPos, captainID, generals, resources, timespend, immediately, sessionID );
        }

        /// <summary>
        /// This reads the same field sequence as __parseRequestTranslate. The two are separate
        /// methods, so a change to one layout does not carry over to the other, and the sender for
        /// each must be kept in step separately.
        /// </summary>
        public static void __parseRequestDispatch( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            PtArmyGeneralLeadList generals;
            PtArmyResourceTakeList resources;
            PtTimeSpend timespend;
            Boolean immediately;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();

            PtArmyGeneralLeadList.Read( os, out generals );

            PtArmyResourceTakeList.Read( os, out resources );

            PtTimeSpend.Read( os, out timespend );

            immediately = os.ReadBool();


            receiver.OnRequestDispatch( startPos, destPos, captainID, generals, resources, timespend, immediately,  sessionID );
        }

        /// <summary>
        /// There is no resource list here. After the three Int32 values come the general list, the
        /// time record and the Boolean. __parseRequestOccupy and __parseRequestRevolt read the
        /// identical sequence.
        /// </summary>
        public static void __parseRequestRob( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            PtArmyGeneralLeadList generals;
            PtTimeSpend timespend;
            Boolean immediately;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();

            PtArmyGeneralLeadList.Read( os, out generals );

            PtTimeSpend.Read( os, out timespend );

            immediately = os.ReadBool();


            receiver.OnRequestRob( startPos, destPos, captainID, generals, timespend, immediately, sessionID );
        }

        public static void __parseRequestOccupy( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            PtArmyGeneralLeadList generals;
            PtTimeSpend timespend;
            Boolean immediately;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();

            PtArmyGeneralLeadList.Read( os, out generals );

            PtTimeSpend.Read( os, out timespend );

            immediately = os.ReadBool();


            receiver.OnRequestOccupy( startPos, destPos, captainID, generals, timespend, immediately, sessionID );
        }

        /// <summary>
        /// Reads a position and then a city ID, both Int32, and forwards them in that order.
        /// </summary>
        public static void __parseSelFrozenCityForOccupy( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPos;
            Int32 nCityID;

            nPos = os.ReadInt();
            nCityID = os.ReadInt();


            receiver.OnSelFrozenCityForOccupy( nPos, nCityID, sessionID );
        }

        public static void __parseRequestRevolt( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            PtArmyGeneralLeadList generals;
            PtTimeSpend timespend;
            Boolean immediately;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();

            PtArmyGeneralLeadList.Read( os, out generals );

            PtTimeSpend.Read( os, out timespend );

            immediately = os.ReadBool();


            receiver.OnRequestRevolt( startPos, destPos, captainID, generals, timespend, immediately, sessionID );
        }

        /// <summary>
        /// Unlike the other movement requests, the generals arrive as one string read after the
        /// three Int32 values, not as a PtArmyGeneralLeadList. Any splitting of that string is left
        /// to the handler.
        /// </summary>
        public static void __parseRequestRepatriate( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            String generalIDList;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();
            generalIDList = os.ReadString();


            receiver.OnRequestRepatriate( startPos, destPos, captainID, generalIDList, sessionID );
        }

        /// <summary>
        /// There is no captain field: only two Int32 positions come before the general list. A
        /// sender that also wrote a captain ID would shift every later field by one Int32.
        /// </summary>
        public static void __parseRequestExploreElfland( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            PtArmyGeneralLeadList generals;
            PtTimeSpend timespend;
            Boolean immediately;

            startPos = os.ReadInt();
            destPos = os.ReadInt();

            PtArmyGeneralLeadList.Read( os, out generals );

            PtTimeSpend.Read( os, out timespend );

            immediately = os.ReadBool();


            receiver.OnRequestExploreElfland( startPos, destPos, generals, timespend, immediately, sessionID );
        }

        /// <summary>
        /// This matches __parseRequestExploreElfland with one extra Int32 city ID inserted right
        /// after the destination position.
        /// </summary>
        public static void __parseRequestExploreElflandByPos( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 nCityID;
            PtArmyGeneralLeadList generals;
            PtTimeSpend timespend;
            Boolean immediately;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            nCityID = os.ReadInt();

            PtArmyGeneralLeadList.Read( os, out generals );

            PtTimeSpend.Read( os, out timespend );

            immediately = os.ReadBool();


            receiver.OnRequestExploreElflandByPos( startPos, destPos, nCityID, generals, timespend, immediately, sessionID );
        }

        /// <summary>
        /// FloorNum is read last, after the Boolean, not with the Int32 values at the front. The
        /// sender must append it after the flag.
        /// </summary>
        public static void __parseRequestBuZhouMountain( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            PtArmyGeneralLeadList generals;
            PtTimeSpend timespend;
            Boolean immediately;
            Int32 FloorNum;

            startPos = os.ReadInt();
            destPos = os.ReadInt();

            PtArmyGeneralLeadList.Read( os, out generals );

            PtTimeSpend.Read( os, out timespend );

            immediately = os.ReadBool();
            // This ReadInt comes after the time record and the flag, so the floor number is read
            // correctly only if everything before it was read correctly.
            FloorNum = os.ReadInt();


            receiver.OnRequestBuZhouMountain( startPos, destPos, generals, timespend, immediately, FloorNum, sessionID );
        }

        /// <summary>
        /// A single Int32 target position is the whole payload.
        /// </summary>
        public static void __parseRequestVisitElfland( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;

            nTargetPos = os.ReadInt();


            receiver.OnRequestVisitElfland( nTargetPos, sessionID );
        }

        public static void __parseRequestVisitBuZhouMountain( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;

            nTargetPos = os.ReadInt();


            receiver.OnRequestVisitBuZhouMountain( nTargetPos, sessionID );
        }

        /// <summary>
        /// Reads the same single Int32 as __parseRequestVisitBuZhouMountain. Only the command code
        /// and the handler called differ.
        /// </summary>
        public static void __parseRequestVisitBuZhouMountainCount( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;

            nTargetPos = os.ReadInt();


            receiver.OnRequestVisitBuZhouMountainCount( nTargetPos, sessionID );
        }

        /// <summary>
        /// Reads the target position first, then the city ID.
        /// </summary>
        public static void __parseRequestVisitElflandByMainPos( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;
            Int32 nCityID;

            nTargetPos = os.ReadInt();
            nCityID = os.ReadInt();


            receiver.OnRequestVisitElflandByMainPos( nTargetPos, nCityID, sessionID );
        }

        /// <summary>
        /// The go-to type is one Byte read after the Int32 position, so it can only carry 0 to 255.
        /// It is forwarded without checks.
        /// </summary>
        public static void __parseRequestGotoElflandFloor( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;
            Byte btGotoType;

            nTargetPos = os.ReadInt();
            btGotoType = os.ReadByte();


            receiver.OnRequestGotoElflandFloor( nTargetPos, btGotoType, sessionID );
        }

        public static void __parseRequestGotoBuZhouMountainFloor( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;
            Byte btGotoType;

            nTargetPos = os.ReadInt();
            btGotoType = os.ReadByte();


            receiver.OnRequestGotoBuZhouMountainFloor( nTargetPos, btGotoType, sessionID );
        }

        /// <summary>
        /// The challenged floor is read as a Byte after the Int32 position.
        /// </summary>
        public static void __parseRequestChallengeElflandFloor( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;
            Byte nChallFloor;

            nTargetPos = os.ReadInt();
            nChallFloor = os.ReadByte();


            receiver.OnRequestChallengeElflandFloor( nTargetPos, nChallFloor, sessionID );
        }

        /// <summary>
        /// Floor numbers here are read as a Byte. __parseRequestBuZhouMountain and
        /// __parseBuZhouMountainEvacuateArmy read floor numbers as Int32, so each sender must write
        /// the width its reader expects.
        /// </summary>
        public static void __parseRequestChallengeBuZhouMountainFloor( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;
            Byte nChallFloor;

            nTargetPos = os.ReadInt();
            nChallFloor = os.ReadByte();


            receiver.OnRequestChallengeBuZhouMountainFloor( nTargetPos, nChallFloor, sessionID );
        }

        public static void __parseRequestChallengeElflandByMainPos( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;
            Int32 nCityID;

            nTargetPos = os.ReadInt();
            nCityID = os.ReadInt();


            receiver.OnRequestChallengeElflandByMainPos( nTargetPos, nCityID, sessionID );
        }

        /// <summary>
        /// Elfland evacuation carries only the position. The BuZhouMountain variant below also
        /// reads an Int32 floor after it.
        /// </summary>
        public static void __parseElflandEvacuateArmy( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;

            nTargetPos = os.ReadInt();


            receiver.OnElflandEvacuateArmy( nTargetPos, sessionID );
        }

        public static void __parseBuZhouMountainEvacuateArmy( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nTargetPos;
            Int32 FloorNum;

            nTargetPos = os.ReadInt();
            FloorNum = os.ReadInt();


            receiver.OnBuZhouMountainEvacuateArmy( nTargetPos, FloorNum, sessionID );
        }

        /// <summary>
        /// Reads four Int32 values (start, destination, captain, amount of time) and forwards them
        /// in that order.
        /// </summary>
        public static void __parseRequestLookFor( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            Int32 amountTime;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();
            amountTime = os.ReadInt();


            receiver.OnRequestLookFor( startPos, destPos, captainID, amountTime, sessionID );
        }

        /// <summary>
        /// The first Int32 is taken as a city ID where __parseRequestLookFor reads a start
        /// position. On the wire it still sits in the first slot, and the layout is three Int32
        /// values.
        /// </summary>
        public static void __parseRequestAnnulLookFor( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 cityID;
            Int32 destPos;
            Int32 captainID;

            cityID = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();


            receiver.OnRequestAnnulLookFor( cityID, destPos, captainID, sessionID );
        }

        /// <summary>
        /// Same four-Int32 layout as __parseRequestLookFor.
        /// </summary>
        public static void __parseRequestExploreField( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            Int32 amountTime;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();
            amountTime = os.ReadInt();


            receiver.OnRequestExploreField( startPos, destPos, captainID, amountTime, sessionID );
        }

        /// <summary>
        /// Same three-Int32 layout as __parseRequestAnnulLookFor, with the city ID first.
        /// </summary>
        public static void __parseRequestAnnulExploreField( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 cityID;
            Int32 destPos;
            Int32 captainID;

            cityID = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();


            receiver.OnRequestAnnulExploreField( cityID, destPos, captainID, sessionID );
        }

        /// <summary>
        /// bFarm is read with ReadInt, not ReadBool. It takes a full Int32 on the wire, and any
        /// integer value, not only 0 or 1, reaches OnRequestCultivate.
        /// </summary>
        public static void __parseRequestCultivate( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 startPos;
            Int32 destPos;
            Int32 captainID;
            Int32 amountTime;
            Int32 bFarm;

            startPos = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();
            amountTime = os.ReadInt();
            bFarm = os.ReadInt();


            receiver.OnRequestCultivate( startPos, destPos, captainID, amountTime, bFarm, sessionID );
        }

        public static void __parseRequestAnnulCultivate( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 cityID;
            Int32 destPos;
            Int32 captainID;

            cityID = os.ReadInt();
            destPos = os.ReadInt();
            captainID = os.ReadInt();


            receiver.OnRequestAnnulCultivate( cityID, destPos, captainID, sessionID );
        }

        /// <summary>
        /// There is no payload. Only the session ID is forwarded.
        /// </summary>
        public static void __parseRequestAnnulAllGather( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            receiver.OnRequestAnnulAllGather( sessionID );
        }

        public static void __parseRequestAllArmyBack( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            receiver.OnRequestAllArmyBack( sessionID );
        }

        /// <summary>
        /// This and the next two "All" requests each read a single Int32 destination position as
        /// their whole payload.
        /// </summary>
        public static void __parseRequestAllExploreField( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 destPos;

            destPos = os.ReadInt();


            receiver.OnRequestAllExploreField( destPos, sessionID );
        }

        public static void __parseRequestAllLookFor( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nDestPos;

            nDestPos = os.ReadInt();


            receiver.OnRequestAllLookFor( nDestPos, sessionID );
        }

        public static void __parseRequestAllCultivate( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 destPos;

            destPos = os.ReadInt();


            receiver.OnRequestAllCultivate( destPos, sessionID );
        }

        /// <summary>
        /// Returns true as soon as a listed command has been handed to its helper. That means the
        /// handler was called, not that it accepted the request. Exceptions thrown while reading or
        /// handling propagate to the caller rather than producing false. Example: a stream whose
        /// first Int32 is 352197286 goes to __parseGetArmyList, which reads one Byte and calls
        /// OnGetArmyList with it, and Parse returns true.
        /// </summary>
        public static Boolean Parse( IReceiveRequest receiver, Byte[] stream, Int16 sessionID )
        {
             // A new OutStream is made for each call, so no read position carries over from one
             // request to the next.
             OutStream os = new OutStream(stream);
             Int32 nCommand = 0;
             // The first Int32 of every request is the command code. All reads in the helpers
             // continue from just after it.
             nCommand = os.ReadInt();
             // Case order does not affect the result because each code is a distinct constant. A
             // new request needs its own unused code here and a helper whose reads match the
             // sender's field order.
             switch (nCommand)
            {
case -1232929963:
                __parseAutoFight(receiver, os, sessionID);
                return true;
case 969243328:
                __parseGetMainCityID(receiver, os, sessionID);
                return true;
case 352197286:
                __parseGetArmyList(receiver, os, sessionID);
                return true;
case -1518890347:
                __parseCallbackArmy(receiver, os, sessionID);
                return true;
case -1977919485:
                __parseRequestSpy(receiver, os, sessionID);
                return true;
case -1226724791:
                __parseRequestTransit(receiver, os, sessionID);
                return true;
case 1409700922:
                __parseRequestTranslate(receiver, os, sessionID);
                return true;
case -626199920:
                __parseRequestDispatch(receiver, os, sessionID);
                return true;
case 403004076:
                __parseRequestRob(receiver, os, sessionID);
                return true;
case 1978184257:
                __parseRequestOccupy(receiver, os, sessionID);
                return true;
case 1753443469:
                __parseSelFrozenCityForOccupy(receiver, os, sessionID);
                return true;
case 149661918:
                __parseRequestRevolt(receiver, os, sessionID);
                return true;
case -1383653420:
                __parseRequestRepatriate(receiver, os, sessionID);
                return true;
case -915435565:
                __parseRequestExploreElfland(receiver, os, sessionID);
                return true;
case -1363905977:
                __parseRequestExploreElflandByPos(receiver, os, sessionID);
                return true;
case 622367864:
                __parseRequestBuZhouMountain(receiver, os, sessionID);
                return true;
case 1999093063:
                __parseRequestVisitElfland(receiver, os, sessionID);
                return true;
case 1309643388:
                __parseRequestVisitBuZhouMountain(receiver, os, sessionID);
                return true;
case 1446689431:
                __parseRequestVisitBuZhouMountainCount(receiver, os, sessionID);
                return true;
case -1161755141:
                __parseRequestVisitElflandByMainPos(receiver, os, sessionID);
                return true;
case -674796731:
                __parseRequestGotoElflandFloor(receiver, os, sessionID);
                return true;
case 822811275:
                __parseRequestGotoBuZhouMountainFloor(receiver, os, sessionID);
                return true;
case -397955662:
                __parseRequestChallengeElflandFloor(receiver, os, sessionID);
                return true;
case -625147675:
                __parseRequestChallengeBuZhouMountainFloor(receiver, os, sessionID);
                return true;
case -1054591624:
                __parseRequestChallengeElflandByMainPos(receiver, os, sessionID);
                return true;
case -31377277:
                __parseElflandEvacuateArmy(receiver, os, sessionID);
                return true;
case -974659319:
                __parseBuZhouMountainEvacuateArmy(receiver, os, sessionID);
                return true;
case -633916935:
                __parseRequestLookFor(receiver, os, sessionID);
                return true;
case -2051054118:
                __parseRequestAnnulExploreField(receiver, os, sessionID);
                return true;
case -1562170484:
                __parseRequestAllArmyBack(receiver, os, sessionID);
                return true;
case 992931544:
                __parseRequestExploreField(receiver, os, sessionID);
                return true;
case 1359195736:
                __parseRequestAnnulLookFor(receiver, os, sessionID);
                return true;
case 1226178614:
                __parseRequestAllExploreField(receiver, os, sessionID);
                return true;
case 1077110018:
                __parseRequestAllLookFor(receiver, os, sessionID);
                return true;
case 805546466:
                __parseRequestCultivate(receiver, os, sessionID);
                return true;
case 883933309:
                __parseRequestAnnulCultivate(receiver, os, sessionID);
                return true;
case 399109036:
                __parseRequestAnnulAllGather(receiver, os, sessionID);
                return true;
case 2038409548:
                __parseRequestAllCultivate(receiver, os, sessionID);
                return true;
             }
             // Reached for any code not listed above. No receiver method is called and the rest of
             // the stream is left unread, so the caller decides what to do with the packet.
             return false;
        }
    }
}
