/*
 * Decodes mall, bag, city-move and theurgy requests from a byte array and passes them to a
 * MallRequest IReceiveRequest. Parse reads a leading int, selects one static parser by exact
 * match, and that parser reads the request's fields from the same OutStream before calling the
 * matching On method with them and the sessionID. Several requests carry no payload at all and
 * forward only the session ID. Parse returns false for an unknown ID and true after a parser runs.
 */
using FengShenServer;
using VirtualWorld;

namespace FengShenProtocolServer.MallRequest
{
    public sealed class ReceiveRequest
    {
        public static void __parseRequestMallGoods(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // The goods category arrives as a string selector rather than a numeric ID.
            string type = os.ReadString();
            receiver.OnRequestMallGoods(type, sessionID);
        }
        /// <summary>
        /// Hot-sell, new-goods and discount requests carry no payload; os is passed only to fit the
        /// common parser signature and is not read.
        /// </summary>
        public static void __parseRequestHotSellMallGoods(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            receiver.OnRequestHotSellMallGoods(sessionID);
        }
        public static void __parseRequestNewGoodsMallGoods(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            receiver.OnRequestNewGoodsMallGoods(sessionID);
        }
        public static void __parseRequestDiscountMallGoods(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            receiver.OnRequestDiscountMallGoods(sessionID);
        }
        public static void __parseRequestBagGoods(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string type = os.ReadString();
            receiver.OnRequestBagGoods(type, sessionID);
        }
        /// <summary>
        /// Like the listing requests above, this one has no fields beyond the ID.
        /// </summary>
        public static void __parseRequestBagEquip(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            receiver.OnRequestBagEquip(sessionID);
        }
        public static void __parseBugGoods(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int goodsID = os.ReadInt();
            int count = os.ReadInt();
            // goodsID and count are ints and isBindGoods is a bool read last; the handler receives
            // them in that order.
            bool isBindGoods = os.ReadBool();
            receiver.OnBugGoods(goodsID, count, isBindGoods, sessionID);
        }
        public static void __parseRequestCumulateEffect(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            receiver.OnRequestCumulateEffect(sessionID);
        }
        public static void __parseUseBagGoods(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Addressed by instanceID, unlike __parseBugGoods, which reads goodsID; count follows
            // as an int.
            int instanceID = os.ReadInt();
            int count = os.ReadInt();
            receiver.OnUseBagGoods(instanceID, count, sessionID);
        }
        public static void __parseMoveCity(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // pwd is read as a string after cityID and forwarded as received.
            string pwd = os.ReadString();
            receiver.OnMoveCity(cityID, pwd, sessionID);
        }
        public static void __parseAdvanceMoveCity(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // x and y are two ints read in that order after cityID, with no bounds check here.
            int x = os.ReadInt();
            int y = os.ReadInt();
            receiver.OnAdvanceMoveCity(cityID, x, y, sessionID);
        }
        public static void __parseReclaimGoods(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // saveCityID is read first, ahead of the goods fields; __parseReclaimEquip uses the
            // same leading field.
            int saveCityID = os.ReadInt();
            int goodsID = os.ReadInt();
            int count = os.ReadInt();
            receiver.OnReclaimGoods(saveCityID, goodsID, count, sessionID);
        }
        public static void __parseReclaimEquip(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int saveCityID = os.ReadInt();
            int instanceID = os.ReadInt();
            receiver.OnReclaimEquip(saveCityID, instanceID, sessionID);
        }
        public static void __parseRequestCityPos(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string cityName = os.ReadString();
            receiver.OnRequestCityPos(cityName, sessionID);
        }
        public static void __parseClickTheurgyButton(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // auguryType and useGoodsTypeID form a leading pair shared by all three theurgy
            // parsers.
            int auguryType = os.ReadInt();
            int useGoodsTypeID = os.ReadInt();
            receiver.OnClickTheurgyButton(auguryType, useGoodsTypeID, sessionID);
        }
        public static void __parseUseTheurgy(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int auguryType = os.ReadInt();
            int useGoodsTypeID = os.ReadInt();
            // After the shared pair, a variable-length cityName string is read, then varID and num
            // as ints.
            string cityName = os.ReadString();
            int varID = os.ReadInt();
            int num = os.ReadInt();
            receiver.OnUseTheurgy(auguryType, useGoodsTypeID, cityName, varID, num, sessionID);
        }
        public static void __parseGetCityTheurgyState(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int auguryType = os.ReadInt();
            int useGoodsTypeID = os.ReadInt();
            receiver.OnGetCityTheurgyState(auguryType, useGoodsTypeID, sessionID);
        }

        /// <summary>
        /// A fresh OutStream is created per call, so every message is decoded from its first byte.
        /// True only means a parser ran and its handler was called.
        /// </summary>
        public static bool Parse(FengShenProtocolServer.MallRequest.IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);

            int minorProtocol = 0;
            minorProtocol = os.ReadInt();

            switch (minorProtocol)
            {
                // Example: a first int of -1599923928 followed by ints 12 and 3 and a true bool
                // yields OnBugGoods(12, 3, true, sessionID).
                case -1282038791: __parseRequestMallGoods(receiver, os, sessionID); break;
                case 1298488927: __parseRequestHotSellMallGoods(receiver, os, sessionID); break;
                case 1650500909: __parseRequestNewGoodsMallGoods(receiver, os, sessionID); break;
                case -450477779: __parseRequestDiscountMallGoods(receiver, os, sessionID); break;
                case -941252661: __parseRequestBagGoods(receiver, os, sessionID); break;
                case -684678024: __parseRequestBagEquip(receiver, os, sessionID); break;
                case -1599923928: __parseBugGoods(receiver, os, sessionID); break;
                case 1709828800: __parseRequestCumulateEffect(receiver, os, sessionID); break;
                case -1155417275: __parseUseBagGoods(receiver, os, sessionID); break;
                case -168577232: __parseMoveCity(receiver, os, sessionID); break;
                case -1279411684: __parseAdvanceMoveCity(receiver, os, sessionID); break;
                case -146914667: __parseReclaimGoods(receiver, os, sessionID); break;
                case 612653394: __parseReclaimEquip(receiver, os, sessionID); break;
                case -1646024995: __parseRequestCityPos(receiver, os, sessionID); break;
                case -681806892: __parseClickTheurgyButton(receiver, os, sessionID); break;
                case 1850564533: __parseUseTheurgy(receiver, os, sessionID); break;
                case -340163962: __parseGetCityTheurgyState(receiver, os, sessionID); break;
                // An unknown ID leaves the rest of the stream unread and the receiver untouched.
                default: return false;
            }
            return true;
        }
    }
}
