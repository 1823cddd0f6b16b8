/*
 * Decodes one bourse request from a byte array and hands its fields to an IReceiveRequest handler.
 * Parse wraps the bytes in a VirtualWorld.OutStream and reads a leading int request id. The switch
 * then picks one __parse method, which reads that request's fields in a fixed order from the same
 * stream. It then calls the matching receiver method with those fields, followed by the session
 * id. No state is kept between calls, because each Parse builds its own stream.
 */
namespace FengShenProtocolServer.BourseRequest {
    public sealed class ReceiveRequest {
        /// <summary>
        /// Reads ten fields in wire order: four ints, a string, then five ints. The stream is
        /// consumed in sequence, so swapping any two reads would shift every later field and hand
        /// the receiver wrong values.
        /// </summary>
        public static void __parseRequestMerchandiseList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int MinLevel = os.ReadInt();
            int MaxLevel = os.ReadInt();
            int BigType = os.ReadInt();
            int SmallType = os.ReadInt();
            string NamePattern = os.ReadString();
            int MinPrice = os.ReadInt();
            int MaxPrice = os.ReadInt();
            int SkipNum = os.ReadInt();
            int FetchNum = os.ReadInt();
            int SortType = os.ReadInt();

            receiver.OnRequestMerchandiseList(MinLevel, MaxLevel, BigType, SmallType, NamePattern, MinPrice, MaxPrice, SkipNum, FetchNum, SortType, sessionID);
        }

        /// <summary>
        /// The body is a plain skip/fetch pair; the receiver alone decides what the two counts
        /// mean.
        /// </summary>
        public static void __parseRequestUserMerchandiseList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int SkipNum = os.ReadInt();
            int FetchNum = os.ReadInt();

            receiver.OnRequestUserMerchandiseList(SkipNum, FetchNum, sessionID);
        }

        public static void __parseRequestBourseEquipInfo(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int id = os.ReadInt();
            int type = os.ReadInt();

            receiver.OnRequestBourseEquipInfo(id, type, sessionID);
        }

        public static void __parseRequestBourseGeneralInfo(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int type = os.ReadInt();
            int value = os.ReadInt();

            receiver.OnRequestBourseGeneralInfo(type, value, sessionID);
        }

        /// <summary>
        /// Field order here must match the sender exactly. IsAuction sits between ints, so
        /// BeginTime starts wherever ReadBool leaves the stream.
        /// </summary>
        public static void __parseRequestSellMerchandise(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int BigType = os.ReadInt();
            int SmallType = os.ReadInt();
            int IDOrCount = os.ReadInt();
            string Name = os.ReadString();
            int ConstantPrice = os.ReadInt();
            int StartPrice = os.ReadInt();
            bool IsAuction = os.ReadBool();
            int BeginTime = os.ReadInt();

            receiver.OnRequestSellMerchandise(BigType, SmallType, IDOrCount, Name, ConstantPrice, StartPrice, IsAuction, BeginTime, sessionID);
        }

        /// <summary>
        /// Only the two type ints are read. Nothing after them is consumed, so any extra trailing
        /// bytes are ignored.
        /// </summary>
        public static void __parseRequestCancelSell(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int BigType = os.ReadInt();
            int SmallType = os.ReadInt();


            receiver.OnRequestCancelSell(BigType, SmallType, sessionID);
        }

        public static void __parseRequestBuyMerchandise(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int type = os.ReadInt();
            int value = os.ReadInt();

            receiver.OnRequestBuyMerchandise(type, value, sessionID);
        }

        /// <summary>
        /// The bool is read last, after the name pattern and price range, matching the order passed
        /// to OnRequestMerchandiseTax.
        /// </summary>
        public static void __parseRequestMerchandiseTax(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int BigType = os.ReadInt();
            int SmallType = os.ReadInt();
            int PageNum = os.ReadInt();
            string NamePattern = os.ReadString();
            int MinPrice = os.ReadInt();
            int MaxPrice = os.ReadInt();
            bool FetchSelf = os.ReadBool();

            receiver.OnRequestMerchandiseTax(BigType, SmallType, PageNum, NamePattern, MinPrice, MaxPrice, FetchSelf, sessionID);
        }


        /// <summary>
        /// Returns true when the leading id matched one of the eight cases and its handler was
        /// called, and false otherwise. On false, only the id int has been read and no receiver
        /// method runs. The result reports dispatch only, not whether the handler accepted the
        /// request.
        /// </summary>
        public static bool Parse(IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);
            int id = 0;
            // The first int of every message selects the request. Each __parse method expects the
            // stream positioned just after it.
            id = os.ReadInt();

            switch (id)
            {
                // These case values are wire identifiers that must equal what the sender writes.
                // If one changes, that request falls to default and Parse returns false.
                case -1049574195:
                    __parseRequestMerchandiseList(receiver, os, sessionID);
                    return true;
                case 314354703:
                    __parseRequestUserMerchandiseList(receiver, os, sessionID);
                    return true;
                case -484701095:
                    __parseRequestBourseEquipInfo(receiver, os, sessionID);
                    return true;
                case 383709255:
                    __parseRequestBourseGeneralInfo(receiver, os, sessionID);
                    return true;
                case 1302609078:
                    __parseRequestSellMerchandise(receiver, os, sessionID);
                    return true;
                case -91991238:
                    __parseRequestCancelSell(receiver, os, sessionID);
                    return true;
                case 797342987:
                    __parseRequestBuyMerchandise(receiver, os, sessionID);
                    return true;
                case 119718444:
                    __parseRequestMerchandiseTax(receiver, os, sessionID);
                    return true;
                default:
                    return false;
            }
        }
    }
}
