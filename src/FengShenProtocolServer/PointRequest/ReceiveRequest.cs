/*
 * Decodes guild point-fight requests from a byte array and forwards each one to an IReceiveRequest
 * handler. Parse reads a leading Int32 command code from a new OutStream and switches to one
 * __parse method. That method reads its fields from the same stream in a fixed order and calls the
 * matching On method with them and the caller's sessionID. Codes not in the switch return false
 * and no handler is called.
 */
using System;
using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.PointRequest
{
    /// <summary>
    /// Like the army dispatcher, this class holds no fields. Every member is static, and all
    /// context comes in through parameters.
    /// </summary>
    public sealed class ReceiveRequest
    {
        /// <summary>
        /// There is no payload after the command code. Only the session ID reaches the handler.
        /// </summary>
        public static void __parseGetPointFightStartTime( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            receiver.OnGetPointFightStartTime( sessionID );
        }

        public static void __parseGetInfluenceMap( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            receiver.OnGetInfluenceMap( sessionID );
        }

        /// <summary>
        /// The payload is one Int32 point ID. __parseGuildChairmanSetPoint,
        /// __parseGuildReceivePointReward and __parseViewGuildPointSoldier read the same single
        /// field.
        /// </summary>
        public static void __parseGuildMemberVotePoint( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;

            nPointID = os.ReadInt();


            receiver.OnGuildMemberVotePoint( nPointID, sessionID );
        }

        public static void __parseGuildChairmanSetPoint( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;

            nPointID = os.ReadInt();


            receiver.OnGuildChairmanSetPoint( nPointID, sessionID );
        }

        public static void __parseGuildReceivePointReward( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;

            nPointID = os.ReadInt();


            receiver.OnGuildReceivePointReward( nPointID, sessionID );
        }

        public static void __parseViewGuildPointSoldier( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;

            nPointID = os.ReadInt();


            receiver.OnViewGuildPointSoldier( nPointID, sessionID );
        }

        /// <summary>
        /// Like __parseGetInfluenceMap, this reads nothing after the command code.
        /// </summary>
        public static void __parseViewGuildPointInfo( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            receiver.OnViewGuildPointInfo( sessionID );
        }

        /// <summary>
        /// Reads one Int32 page number and forwards it unchanged. Zero and negative pages are not
        /// rejected here.
        /// </summary>
        public static void __parseViewPointGuildSetList( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPage;

            nPage = os.ReadInt();


            receiver.OnViewPointGuildSetList( nPage, sessionID );
        }

        public static void __parseGetGuildGeneralPage( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPage;

            nPage = os.ReadInt();


            receiver.OnGetGuildGeneralPage( nPage, sessionID );
        }

        public static void __parseGetOfferGeneralList( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPage;

            nPage = os.ReadInt();


            receiver.OnGetOfferGeneralList( nPage, sessionID );
        }

        /// <summary>
        /// Three lists follow the point ID in a fixed order: a string list, a guild soldier list
        /// (stored in GoodsTake), then a goods-take list. Each static Read continues on the shared
        /// stream, so reading them in another order would misparse every list after the first.
        /// </summary>
        public static void __parseGuildMemberOffer( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            PtStringList GeneralIdList;
            PtGuildSoldierList GoodsTake;
            PtGuildGoodsTakeList VoteGoodsList;

            nPointID = os.ReadInt();

            PtStringList.Read( os, out GeneralIdList );

            PtGuildSoldierList.Read( os, out GoodsTake );

            PtGuildGoodsTakeList.Read( os, out VoteGoodsList );


            receiver.OnGuildMemberOffer( nPointID, GeneralIdList, GoodsTake, VoteGoodsList, sessionID );
        }

        /// <summary>
        /// Reads two Int32 values, the point ID and then the page.
        /// </summary>
        public static void __parseViewGuildMemberOffer( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            Int32 nPage;

            nPointID = os.ReadInt();
            nPage = os.ReadInt();


            receiver.OnViewGuildMemberOffer( nPointID, nPage, sessionID );
        }

        /// <summary>
        /// The attack side is a single Byte read between two Int32 values, so the general ID is
        /// read straight after that Byte.
        /// </summary>
        public static void __parseGuildPointPartIn( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            Byte btAttackSide;
            Int32 nGeneralID;

            nPointID = os.ReadInt();
            btAttackSide = os.ReadByte();
            nGeneralID = os.ReadInt();


            receiver.OnGuildPointPartIn( nPointID, btAttackSide, nGeneralID, sessionID );
        }

        public static void __parseGuildPointPartInRemove( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;

            nPointID = os.ReadInt();


            receiver.OnGuildPointPartInRemove( nPointID, sessionID );
        }

        /// <summary>
        /// Reads three Int32 values in the order point, type, page.
        /// </summary>
        public static void __parseGetGuildMembersForPointFight( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            Int32 nType;
            Int32 nPage;

            nPointID = os.ReadInt();
            nType = os.ReadInt();
            nPage = os.ReadInt();


            receiver.OnGetGuildMembersForPointFight( nPointID, nType, nPage, sessionID );
        }

        /// <summary>
        /// Reads the point ID and then an Int32 type. The type is not checked here.
        /// </summary>
        public static void __parseSetPointFightController( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            Int32 nType;

            nPointID = os.ReadInt();
            nType = os.ReadInt();


            receiver.OnSetPointFightController( nPointID, nType, sessionID );
        }

        /// <summary>
        /// An Int32 list sits between the point ID and a Boolean at the end. The list must be fully
        /// read before the flag.
        /// </summary>
        public static void __parseGuildAssitSet( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            PtIntList SetTypeList;
            Boolean sType;

            nPointID = os.ReadInt();

            PtIntList.Read( os, out SetTypeList );

            sType = os.ReadBool();


            receiver.OnGuildAssitSet( nPointID, SetTypeList, sType, sessionID );
        }

        /// <summary>
        /// Reads the point ID, then a general-set list, then a goods-take list, each Read
        /// continuing from where the previous one stopped.
        /// </summary>
        public static void __parseGuildGeneralSet( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            PtGuildGeneralSetList SetGeneralList;
            PtGuildGoodsTakeList TakeGoodsList;

            nPointID = os.ReadInt();

            PtGuildGeneralSetList.Read( os, out SetGeneralList );

            PtGuildGoodsTakeList.Read( os, out TakeGoodsList );


            receiver.OnGuildGeneralSet( nPointID, SetGeneralList, TakeGoodsList, sessionID );
        }

        /// <summary>
        /// Like __parseRequestBounsGoods and __parseViewPointFightBattle, this reads only an Int32
        /// point ID.
        /// </summary>
        public static void __parseReceivePointFightAward( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;

            nPointID = os.ReadInt();


            receiver.OnReceivePointFightAward( nPointID, sessionID );
        }

        public static void __parseRequestBounsGoods( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;

            nPointID = os.ReadInt();


            receiver.OnRequestBounsGoods( nPointID, sessionID );
        }

        /// <summary>
        /// Reads two Int32 values, the point ID first and then the bonus type, neither checked
        /// here.
        /// </summary>
        public static void __parseBugGoodsUseBouns( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            Int32 nBounsType;

            nPointID = os.ReadInt();
            nBounsType = os.ReadInt();


            receiver.OnBugGoodsUseBouns( nPointID, nBounsType, sessionID );
        }

        public static void __parseViewPointFightBattle( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;

            nPointID = os.ReadInt();


            receiver.OnViewPointFightBattle( nPointID, sessionID );
        }

        /// <summary>
        /// Reads four Int32 values in the order point, level, report, guild. The handler receives
        /// them in the same order.
        /// </summary>
        public static void __parseViewPointFightReport( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            Int32 nLevel;
            Int32 nReportID;
            Int32 nGuildID;

            nPointID = os.ReadInt();
            nLevel = os.ReadInt();
            nReportID = os.ReadInt();
            nGuildID = os.ReadInt();


            receiver.OnViewPointFightReport( nPointID, nLevel, nReportID, nGuildID, sessionID );
        }

        /// <summary>
        /// After the point ID, the attack side is decoded as a GuildOrderList, the only list type
        /// in this class without the Pt prefix. A soldier allocation list follows it.
        /// </summary>
        public static void __parseBeachheadBattleReady( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            Int32 nPointID;
            GuildOrderList AttackSide;
            PtBattleAlloSoldierInfoList allo_soldier_info;

            nPointID = os.ReadInt();

            GuildOrderList.Read( os, out AttackSide );

            PtBattleAlloSoldierInfoList.Read( os, out allo_soldier_info );


            receiver.OnBeachheadBattleReady( nPointID, AttackSide, allo_soldier_info, sessionID );
        }

        /// <summary>
        /// There is no payload. Only the session ID is forwarded.
        /// </summary>
        public static void __parsePlayerRequestBattleInfo( IReceiveRequest receiver, OutStream os, Int16 sessionID )
        {
            receiver.OnPlayerRequestBattleInfo( sessionID );
        }

        /// <summary>
        /// Returns true once a listed code's helper has run, which means the handler was called,
        /// not that the request succeeded. Example: a first Int32 of -783750565 leads to one more
        /// Int32 read and a call to OnGuildMemberVotePoint, then true.
        /// </summary>
        public static Boolean Parse( IReceiveRequest receiver, Byte[] stream, Int16 sessionID )
        {
             // Each call builds its own OutStream, so reads start fresh for every request.
             OutStream os = new OutStream(stream);
             Int32 nCommand = 0;
             // The command code is always the first field, and every helper reads from just after
             // it.
             nCommand = os.ReadInt();
             switch (nCommand)
            {
case -484599226:
                __parseGetPointFightStartTime(receiver, os, sessionID);
                return true;
case -1377164671:
                __parseGetInfluenceMap(receiver, os, sessionID);
                return true;
case -783750565:
                __parseGuildMemberVotePoint(receiver, os, sessionID);
                return true;
case -1636636288:
                __parseGuildChairmanSetPoint(receiver, os, sessionID);
                return true;
case -2075787922:
                __parseGuildReceivePointReward(receiver, os, sessionID);
                return true;
case -183227883:
                __parseViewGuildPointSoldier(receiver, os, sessionID);
                return true;
case 677794021:
                __parseViewGuildPointInfo(receiver, os, sessionID);
                return true;
case 1919028085:
                __parseViewPointGuildSetList(receiver, os, sessionID);
                return true;
case 1600592801:
                __parseGetGuildGeneralPage(receiver, os, sessionID);
                return true;
case 29338767:
                __parseGetOfferGeneralList(receiver, os, sessionID);
                return true;
case -1705036840:
                __parseGuildMemberOffer(receiver, os, sessionID);
                return true;
case 1676119206:
                __parseViewGuildMemberOffer(receiver, os, sessionID);
                return true;
case 1303719297:
                __parseGuildPointPartIn(receiver, os, sessionID);
                return true;
case -1057132840:
                __parseGuildPointPartInRemove(receiver, os, sessionID);
                return true;
case 397293415:
                __parseGetGuildMembersForPointFight(receiver, os, sessionID);
                return true;
case 65556458:
                __parseSetPointFightController(receiver, os, sessionID);
                return true;
case 1599592029:
                __parseGuildAssitSet(receiver, os, sessionID);
                return true;
case 1070024077:
                __parseGuildGeneralSet(receiver, os, sessionID);
                return true;
case 362693724:
                __parseReceivePointFightAward(receiver, os, sessionID);
                return true;
case -1958354289:
                __parseRequestBounsGoods(receiver, os, sessionID);
                return true;
case -1294972400:
                __parseBugGoodsUseBouns(receiver, os, sessionID);
                return true;
case -607008189:
                __parseViewPointFightBattle(receiver, os, sessionID);
                return true;
case -537814583:
                __parseViewPointFightReport(receiver, os, sessionID);
                return true;
case 237076327:
                __parseBeachheadBattleReady(receiver, os, sessionID);
                return true;
case -1144648620:
                __parsePlayerRequestBattleInfo(receiver, os, sessionID);
                return true;
             }
             // Any other code ends here. Nothing past the command code is read and no handler is
             // called.
             return false;
        }
    }
}
