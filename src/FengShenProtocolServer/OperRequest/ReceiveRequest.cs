/*
 * Decodes player and city management requests, such as renames, status changes, rate changes,
 * levies and depot queries, and passes each to an OperRequest IReceiveRequest. Parse reads a
 * leading int and runs the one parser whose case value matches. That parser reads its fields from
 * the same OutStream in wire order and calls the matching On method with them and the sessionID.
 * Parse returns false for an unknown ID and true after a parser has run.
 */
using FengShenServer;
using VirtualWorld;

namespace FengShenProtocolServer.OperRequest
{
    public sealed class ReceiveRequest
    {
        public static void __parseChangeEmperorName(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string emperorName = os.ReadString();
            receiver.OnChangeEmperorName(emperorName, sessionID);
        }
        public static void __parseChangeFlagName(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string flagName = os.ReadString();
            receiver.OnChangeFlagName(flagName, sessionID);
        }
        public static void __parseChangePlayerStatus(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // newStatus is a byte read before cityID and the pwd string; the sender must write
            // them in this order.
            byte newStatus = os.ReadByte();
            int cityID = os.ReadInt();
            string pwd = os.ReadString();
            receiver.OnChangePlayerStatus(newStatus, cityID, pwd, sessionID);
        }
        public static void __parseChangeCityName(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // cityID precedes the new name, which is forwarded as received.
            int cityID = os.ReadInt();
            string newName = os.ReadString();
            receiver.OnChangeCityName(cityID, newName, sessionID);
        }
        public static void __parseModifyOpenRate(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // Four ints follow cityID in the order agriculture, commerce, stoneMine, ironMine; a
            // sender writing them in another order would silently swap the rates.
            int agriculture = os.ReadInt();
            int commerce = os.ReadInt();
            int stoneMine = os.ReadInt();
            int ironMine = os.ReadInt();
            receiver.OnModifyOpenRate(cityID, agriculture, commerce, stoneMine, ironMine, sessionID);
        }
        public static void __parseModifyTaxRate(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // newRate is forwarded without any range check.
            int newRate = os.ReadInt();
            receiver.OnModifyTaxRate(cityID, newRate, sessionID);
        }
        public static void __parseAppeasePeople(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // multiple is a single byte, so it can only hold 0 to 255.
            byte multiple = os.ReadByte();
            receiver.OnAppeasePeople(cityID, multiple, sessionID);
        }
        public static void __parseLevyResource(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // num is an int forwarded unchanged.
            int num = os.ReadInt();
            receiver.OnLevyResource(cityID, num, sessionID);
        }
        public static void __parseModifyDepotSaveRate(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // A kind byte comes before the four int amounts gold, food, stone and iron, which are
            // read in that order.
            byte kind = os.ReadByte();
            int gold = os.ReadInt();
            int food = os.ReadInt();
            int stone = os.ReadInt();
            int iron = os.ReadInt();
            receiver.OnModifyDepotSaveRate(cityID, kind, gold, food, stone, iron, sessionID);
        }
        public static void __parseGetDepotSpace(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            receiver.OnGetDepotSpace(cityID, sessionID);
        }
        public static void __parseChangeFeudName(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            // datID sits between cityID and the new name string.
            int datID = os.ReadInt();
            string newName = os.ReadString();
            receiver.OnChangeFeudName(cityID, datID, newName, sessionID);
        }
        public static void __parseExchangeNewCard(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string newName = os.ReadString();
            receiver.OnExchangeNewCard(newName, sessionID);
        }
        public static void __parseLimitClientButton(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Carries no payload beyond the ID.
            receiver.OnLimitClientButton(sessionID);
        }

        /// <summary>
        /// Uses the same dispatch scheme as the other request families: one leading int picks the
        /// parser, and true only means a handler was called.
        /// </summary>
        public static bool Parse(FengShenProtocolServer.OperRequest.IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);

            int minorProtocol = 0;
            minorProtocol = os.ReadInt();

            switch (minorProtocol)
            {
                // Example: a first int of 1504271496 followed by ints 5 and 200 yields
                // OnLevyResource(5, 200, sessionID) and a true result.
                case 449557001: __parseChangeEmperorName(receiver, os, sessionID); break;
                case 287219716: __parseChangeFlagName(receiver, os, sessionID); break;
                case -237318833: __parseChangePlayerStatus(receiver, os, sessionID); break;
                case -1227852158: __parseChangeCityName(receiver, os, sessionID); break;
                case -1055332188: __parseModifyOpenRate(receiver, os, sessionID); break;
                case -1706829676: __parseModifyTaxRate(receiver, os, sessionID); break;
                case 1070017371: __parseAppeasePeople(receiver, os, sessionID); break;
                case 1504271496: __parseLevyResource(receiver, os, sessionID); break;
                case -2076205528: __parseModifyDepotSaveRate(receiver, os, sessionID); break;
                case 1209219324: __parseGetDepotSpace(receiver, os, sessionID); break;
                case -1720746528: __parseChangeFeudName(receiver, os, sessionID); break;
                case -444168418: __parseExchangeNewCard(receiver, os, sessionID); break;
                case 871417464: __parseLimitClientButton(receiver, os, sessionID); break;
                // An unrecognised ID returns false without reading the remaining bytes.
                default: return false;
            }
            return true;
        }
    }
}
