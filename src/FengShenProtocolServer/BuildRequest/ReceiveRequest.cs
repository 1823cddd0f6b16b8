/*
 * Decodes build, research, recruitment and defence requests from a client byte array and hands
 * each one to a BuildRequest IReceiveRequest implementation. Parse wraps the bytes in an OutStream
 * and reads a leading int that selects the request kind. It then calls one static parser, which
 * reads that kind's fields from the same stream in a fixed order and forwards them, with the
 * caller's sessionID, to the matching On method of the receiver. The stream position is the only
 * state shared between Parse and the parser it picks, so each parser must read the fields in
 * exactly the order the sender wrote them.
 */
using FengShenServer;
using VirtualWorld;

namespace FengShenProtocolServer.BuildRequest
{
    /// <summary>
    /// Holds no fields and every member is static, so nothing carries over between calls except
    /// through the stream and receiver passed in.
    /// </summary>
    public sealed class ReceiveRequest
    {
        /// <summary>
        /// Reads a single int for the city and forwards it; no further bytes are read for this
        /// request.
        /// </summary>
        public static void __parseRequestRefreshResource(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            receiver.OnRequestRefreshResource(cityID, sessionID);
        }
        public static void __parseBuildUpgradeQuery(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // PtUpgradeQueryList.Read consumes bytes from the same stream starting right after
            // cityID, so the list must follow cityID on the wire.
            FengShenServer.PtUpgradeQueryList queryList; FengShenServer.PtUpgradeQueryList.Read(os, out queryList);
            receiver.OnBuildUpgradeQuery(cityID, queryList, sessionID);
        }
        public static void __parseRequestBuildUpgrade(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            int buildID = os.ReadInt();
            // type and num arrive as single bytes, so they can only carry 0 to 255, and no range
            // check is done before they reach the receiver.
            byte type = os.ReadByte();
            byte num = os.ReadByte();
            receiver.OnRequestBuildUpgrade(cityID, buildID, type, num, sessionID);
        }
        public static void __parseRequestCancelBuildUpgrade(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Cancel requests name the queued item by poolIdx and a state byte rather than by
            // buildID; __parseRequestCancelBackoutBuild reads the same three-field layout.
            int cityID = os.ReadInt();
            int poolIdx = os.ReadInt();
            byte state = os.ReadByte();
            receiver.OnRequestCancelBuildUpgrade(cityID, poolIdx, state, sessionID);
        }
        public static void __parseRequestBackoutBuild(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            int buildID = os.ReadInt();
            byte type = os.ReadByte();
            // isHurryUp is read with ReadBool after the type byte; swapping these two reads would
            // give each field the other's data.
            bool isHurryUp = os.ReadBool();
            receiver.OnRequestBackoutBuild(cityID, buildID, type, isHurryUp, sessionID);
        }
        public static void __parseRequestCancelBackoutBuild(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            int poolIdx = os.ReadInt();
            byte state = os.ReadByte();
            receiver.OnRequestCancelBackoutBuild(cityID, poolIdx, state, sessionID);
        }
        public static void __parseRequestBuildAccelerate(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            int poolIdx = os.ReadInt();
            byte state = os.ReadByte();
            // Shares the cityID, poolIdx and state prefix of the cancel requests, then adds an int
            // minutes value passed through unchanged.
            int minutes = os.ReadInt();
            receiver.OnRequestBuildAccelerate(cityID, poolIdx, state, minutes, sessionID);
        }
        public static void __parseTechnologyResearchQuery(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // Same layout as __parseBuildUpgradeQuery; only the handler differs, so the two
            // requests are told apart solely by the ID Parse reads first.
            FengShenServer.PtUpgradeQueryList queryList; FengShenServer.PtUpgradeQueryList.Read(os, out queryList);
            receiver.OnTechnologyResearchQuery(cityID, queryList, sessionID);
        }
        public static void __parseRequestTechnologyResearch(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // Research is addressed by techID with no type byte, and num is a single byte here.
            int techID = os.ReadInt();
            byte num = os.ReadByte();
            receiver.OnRequestTechnologyResearch(cityID, techID, num, sessionID);
        }
        public static void __parseRequestCancelTechnologyResearch(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // Cancelling research uses techID directly, with no pool index or state byte as in the
            // build cancels.
            int techID = os.ReadInt();
            receiver.OnRequestCancelTechnologyResearch(cityID, techID, sessionID);
        }
        public static void __parseRequestTechnologyResearchAccelerate(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            int techID = os.ReadInt();
            // minutes follows techID and is forwarded without checks.
            int minutes = os.ReadInt();
            receiver.OnRequestTechnologyResearchAccelerate(cityID, techID, minutes, sessionID);
        }
        public static void __parseSoliderRecruitQuery(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            byte corpsType = os.ReadByte();
            // corpsType sits between cityID and the query list, so the list is read only after
            // that byte has been consumed.
            FengShenServer.PtUpgradeQueryList queryList; FengShenServer.PtUpgradeQueryList.Read(os, out queryList);
            receiver.OnSoliderRecruitQuery(cityID, corpsType, queryList, sessionID);
        }
        public static void __parseRequestRecruitSolider(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            byte corpsType = os.ReadByte();
            int troopTypeID = os.ReadInt();
            int num = os.ReadInt();
            // num is an int while setPeopleNum is a byte; because each read advances the shared
            // position, these five reads must stay in this order.
            byte setPeopleNum = os.ReadByte();
            receiver.OnRequestRecruitSolider(cityID, corpsType, troopTypeID, num, setPeopleNum, sessionID);
        }
        public static void __parseRequestCancelRecruitSolider(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            byte corpsType = os.ReadByte();
            // The queued recruitment is identified by a string code, which is forwarded as
            // received.
            string code = os.ReadString();
            receiver.OnRequestCancelRecruitSolider(cityID, corpsType, code, sessionID);
        }
        public static void __parseRequestRecruitSoliderAccelerate(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            byte corpsType = os.ReadByte();
            string code = os.ReadString();
            // cnt is read after the variable-length code string, so it depends on that string
            // having been read completely first.
            int cnt = os.ReadInt();
            receiver.OnRequestRecruitSoliderAccelerate(cityID, corpsType, code, cnt, sessionID);
        }
        public static void __parseRequestDismissSolider(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Dismissal carries no corpsType byte, unlike the recruit requests, so troopTypeID
            // directly follows cityID.
            int cityID = os.ReadInt();
            int troopTypeID = os.ReadInt();
            int num = os.ReadInt();
            receiver.OnRequestDismissSolider(cityID, troopTypeID, num, sessionID);
        }
        public static void __parseDefenceBuildQuery(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            FengShenServer.PtUpgradeQueryList queryList; FengShenServer.PtUpgradeQueryList.Read(os, out queryList);
            receiver.OnDefenceBuildQuery(cityID, queryList, sessionID);
        }
        public static void __parseRequestBuildDefence(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // Same shape as the recruit request minus corpsType: two ints for the id and count,
            // then a setPeopleNum byte.
            int buildingDefenceID = os.ReadInt();
            int num = os.ReadInt();
            byte setPeopleNum = os.ReadByte();
            receiver.OnRequestBuildDefence(cityID, buildingDefenceID, num, setPeopleNum, sessionID);
        }
        public static void __parseRequestCancelBuildDefence(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // A defence build is cancelled by code alone, with no type or count fields.
            string code = os.ReadString();
            receiver.OnRequestCancelBuildDefence(cityID, code, sessionID);
        }
        public static void __parseRequestBackoutDefence(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            int buildingDefenceID = os.ReadInt();
            int num = os.ReadInt();
            receiver.OnRequestBackoutDefence(cityID, buildingDefenceID, num, sessionID);
        }
        public static void __parseRequestRepairRampart(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Only the city is sent; the receiver decides what the repair involves.
            int cityID = os.ReadInt();
            receiver.OnRequestRepairRampart(cityID, sessionID);
        }

        /// <summary>
        /// Returns false when the leading ID matches no case, and then no receiver method is
        /// called; otherwise it runs exactly one parser and returns true. True only means a handler
        /// was invoked, because the handler's own outcome is not reported back here. A new
        /// OutStream is created on each call, so reading always starts at the beginning of stream.
        /// </summary>
        public static bool Parse(FengShenProtocolServer.BuildRequest.IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);

            int minorProtocol = 0;
            // The first int of every message picks the request kind; all remaining bytes are left
            // for the chosen parser.
            minorProtocol = os.ReadInt();

            switch (minorProtocol)
            {
                // Each case value is a fixed ID that the sender must write as the first int, so
                // changing one breaks that request kind for any sender still using the old value.
                // Example: a stream whose first int is -751737688, followed by the int 7, ends in
                // OnRequestRefreshResource(7, sessionID) and a true result.
                case -751737688: __parseRequestRefreshResource(receiver, os, sessionID); break;
                case -1157108191: __parseBuildUpgradeQuery(receiver, os, sessionID); break;
                case -633842058: __parseRequestBuildUpgrade(receiver, os, sessionID); break;
                case -1596898201: __parseRequestCancelBuildUpgrade(receiver, os, sessionID); break;
                case 1374656495: __parseRequestBackoutBuild(receiver, os, sessionID); break;
                case -1707369664: __parseRequestCancelBackoutBuild(receiver, os, sessionID); break;
                case -636704653: __parseRequestBuildAccelerate(receiver, os, sessionID); break;
                case 861212936: __parseTechnologyResearchQuery(receiver, os, sessionID); break;
                case 605666520: __parseRequestTechnologyResearch(receiver, os, sessionID); break;
                case -623118251: __parseRequestCancelTechnologyResearch(receiver, os, sessionID); break;
                case -78396548: __parseRequestTechnologyResearchAccelerate(receiver, os, sessionID); break;
                case -899197513: __parseSoliderRecruitQuery(receiver, os, sessionID); break;
                case 1488434999: __parseRequestRecruitSolider(receiver, os, sessionID); break;
                case -1884546041: __parseRequestCancelRecruitSolider(receiver, os, sessionID); break;
                case 1383073817: __parseRequestRecruitSoliderAccelerate(receiver, os, sessionID); break;
                case -718714691: __parseRequestDismissSolider(receiver, os, sessionID); break;
                case -108723785: __parseDefenceBuildQuery(receiver, os, sessionID); break;
                case -510288175: __parseRequestBuildDefence(receiver, os, sessionID); break;
                case -438773424: __parseRequestCancelBuildDefence(receiver, os, sessionID); break;
                case 417884645: __parseRequestBackoutDefence(receiver, os, sessionID); break;
                case -1734844610: __parseRequestRepairRampart(receiver, os, sessionID); break;
                // An unknown ID stops here without any further read, and the caller decides what
                // to do with the message.
                default: return false;
            }
            return true;
        }
    }
}
