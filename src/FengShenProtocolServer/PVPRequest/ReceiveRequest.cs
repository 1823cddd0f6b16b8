/*
 * Decodes one PVP request from a byte array and dispatches it to an IReceiveRequest handler. Parse
 * reads a leading int id from a fresh VirtualWorld.OutStream. The switch then selects one of
 * nineteen __parse methods. Each method reads its own fields in a fixed order from the same stream
 * and forwards them, with the session id appended, to the matching receiver method. Some requests
 * carry no payload and only forward the session id. Nothing is stored between calls.
 */
namespace FengShenProtocolServer.PVPRequest {
    public sealed class ReceiveRequest {
        /// <summary>
        /// This request has no payload. The stream is not read past the id, and only the session id
        /// reaches the receiver.
        /// </summary>
        public static void __parseRequestSelfGeneralList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {

            receiver.OnRequestSelfGeneralList(sessionID);
        }

        /// <summary>
        /// Reads a string, then an int. The string must be read first, because its encoded length
        /// decides where MinLevel starts.
        /// </summary>
        public static void __parseRequestCanChallengeList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string PlayerName = os.ReadString();
            int MinLevel = os.ReadInt();

            receiver.OnRequestCanChallengeList(PlayerName, MinLevel, sessionID);
        }

        public static void __parseRequestChallengeInfo(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string PlayerName = os.ReadString();

            receiver.OnRequestChallengeInfo(PlayerName, sessionID);
        }

        /// <summary>
        /// Two ints in order: rank, then cityGeneralID. The same int-int shape is used by
        /// __parseRequestPVPBuyGoods below.
        /// </summary>
        public static void __parseRequestPVPOrder(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int rank = os.ReadInt();
            int cityGeneralID = os.ReadInt();

            receiver.OnRequestPVPOrder(rank, cityGeneralID, sessionID);
        }

        public static void __parseRequestPVPBuyGoods(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int goodsID = os.ReadInt();
            int cityGeneralID = os.ReadInt();

            receiver.OnRequestPVPBuyGoods(goodsID, cityGeneralID, sessionID);
        }

        /// <summary>
        /// Here the int comes before the string, the reverse of __parseRequestCanChallengeList.
        /// Each reader must follow its own sender's order.
        /// </summary>
        public static void __parseRequestSealedBookLearn(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int GeneralID = os.ReadInt();
            string GoodsName = os.ReadString();

            receiver.OnRequestSealedBookLearn(GeneralID, GoodsName, sessionID);
        }
        /// <summary>
        /// Equip and UnEquip share one layout (string, int, int) and differ only in the receiver
        /// method called. Changing one layout does not change the other.
        /// </summary>
        public static void __parseRequestPVPGeneralEquip(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string PlayerName = os.ReadString();
            int GoodsID = os.ReadInt();
            int GeneralID = os.ReadInt();

            receiver.OnRequestPVPGeneralEquip(PlayerName, GoodsID, GeneralID, sessionID);
        }

        public static void __parseRequestPVPGeneralUnEquip(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string PlayerName = os.ReadString();
            int GoodsID = os.ReadInt();
            int GeneralID = os.ReadInt();

            receiver.OnRequestPVPGeneralUnEquip(PlayerName, GoodsID, GeneralID, sessionID);
        }

        public static void __parseRequestPlayerPVPGeneralList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string PlayerName = os.ReadString();

            receiver.OnRequestPlayerPVPGeneralList(PlayerName, sessionID);
        }

        /// <summary>
        /// Reads a name and then a min/max level pair. No check is made that MinLevel is below
        /// MaxLevel; that is left to the receiver.
        /// </summary>
        public static void __parseRequestPVPGeneralListByShowName(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string PlayerName = os.ReadString();
            int MinLevel = os.ReadInt();
            int MaxLevel = os.ReadInt();

            receiver.OnRequestPVPGeneralListByShowName(PlayerName, MinLevel, MaxLevel, sessionID);
        }

        /// <summary>
        /// This is a payload-free request, like __parseRequestSelfGeneralList and
        /// __parseRequestPVPShopGoodsList.
        /// </summary>
        public static void __parseRequestResetFightTimes(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {

            receiver.OnRequestResetFightTimes(sessionID);
        }

        /// <summary>
        /// Reads an int, two strings, then a bool. The bool is read last, so both strings must be
        /// fully consumed before IsDuel is reached.
        /// </summary>
        public static void __parseRequsetFightWith(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int MyGeneralID = os.ReadInt();
            string EnemyName = os.ReadString();
            string EnemyGeneralName = os.ReadString();
            bool IsDuel = os.ReadBool();

            receiver.OnRequsetFightWith(MyGeneralID, EnemyName, EnemyGeneralName, IsDuel, sessionID);
        }

        public static void __parseRequestFightRecord(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string PlayerName = os.ReadString();
            int GeneralID = os.ReadInt();

            receiver.OnRequestFightRecord(PlayerName, GeneralID, sessionID);
        }

        /// <summary>
        /// The layout is int, string, int. Because the player name sits between the two ints,
        /// EnemyType's position depends on the string's encoded length.
        /// </summary>
        public static void __parseRequestReflashEnemyList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int generalID = os.ReadInt();
            string playerName = os.ReadString();
            int EnemyType = os.ReadInt();

            receiver.OnRequestReflashEnemyList(generalID, playerName, EnemyType, sessionID);
        }

        public static void __parseRequestHadFightRecordList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string playerName = os.ReadString();

            receiver.OnRequestHadFightRecordList(playerName, sessionID);
        }

        public static void __parseRequestPVPShopGoodsList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            receiver.OnRequestPVPShopGoodsList(sessionID);
        }

        public static void __parseRequestGeneralPVPEffect(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string playerName = os.ReadString();

            receiver.OnRequestGeneralPVPEffect(playerName, sessionID);
        }



        /// <summary>
        /// Reads a single string and forwards it unchanged.
        /// </summary>
        public static void __parseRequestGeneralRankInfoByEmperorName(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string emperorName = os.ReadString();

            receiver.OnRequestGeneralRankInfoByEmperorName(emperorName, sessionID);
        }
        /// <summary>
        /// Reads a composite value after the int and string. PtTacticList.Read fills tacticList
        /// through its out parameter from the same stream.
        /// </summary>
        public static void __parseRequestSetTactic(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int generalID = os.ReadInt();
            string playerName = os.ReadString();
            FengShenServer.PtTacticList tacticList;
            // The tactic list is read last, so how many bytes it consumes does not affect any
            // other field of this request.
            FengShenServer.PtTacticList.Read(os, out tacticList);

            receiver.OnRequestSetTactic(generalID, playerName, tacticList, sessionID);
        }


        /// <summary>
        /// Returns true when the id matched a case and that handler was called, and false for any
        /// other id. On false, nothing but the id has been read.
        /// </summary>
        public static bool Parse(IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);
            int id = 0;
            // The id is the first int of the message. The __parse methods assume the stream is
            // positioned right after it.
            id = os.ReadInt();

            switch (id)
            {
                // Each literal must equal the id the sender writes for that request. An id with no
                // matching case returns false instead of calling a handler.
                case 33495626:
                    __parseRequestSelfGeneralList(receiver, os, sessionID);
                    return true;
                case 1791005939:
                    __parseRequestCanChallengeList(receiver, os, sessionID);
                    return true;
                case 1692131242:
                    __parseRequestChallengeInfo(receiver, os, sessionID);
                    return true;
                case -1174150203:
                    __parseRequestPVPOrder(receiver, os, sessionID);
                    return true;
                case 1211542520:
                    __parseRequestPVPBuyGoods(receiver, os, sessionID);
                    return true;
                case 2102203269:
                    __parseRequestSealedBookLearn(receiver, os, sessionID);
                    return true;
                case 1389510223:
                    __parseRequestPVPGeneralEquip(receiver, os, sessionID);
                    return true;
                case 2141717686:
                    __parseRequestPVPGeneralUnEquip(receiver, os, sessionID);
                    return true;
                case -2026438519:
                    __parseRequestPlayerPVPGeneralList(receiver, os, sessionID);
                    return true;
                case -60492674:
                    __parseRequestPVPGeneralListByShowName(receiver, os, sessionID);
                    return true;
                case 320914840:
                    __parseRequestResetFightTimes(receiver, os, sessionID);
                    return true;
                case 1904680094:
                    __parseRequsetFightWith(receiver, os, sessionID);
                    return true;
                case 284662994:
                    __parseRequestFightRecord(receiver, os, sessionID);
                    return true;
                case 2024358125:
                    __parseRequestReflashEnemyList(receiver, os, sessionID);
                    return true;
                case -223201252:
                    __parseRequestHadFightRecordList(receiver, os, sessionID);
                    return true;
                case 79859076:
                    __parseRequestPVPShopGoodsList(receiver, os, sessionID);
                    return true;
                case -1793485187:
                    __parseRequestGeneralPVPEffect(receiver, os, sessionID);
                    return true;
                case 1601247239:
                    __parseRequestGeneralRankInfoByEmperorName(receiver, os, sessionID);
                    return true;
                case 1562546068:
                    __parseRequestSetTactic(receiver, os, sessionID);
                    return true;
                default: return false;
            }
        }
    }
}
