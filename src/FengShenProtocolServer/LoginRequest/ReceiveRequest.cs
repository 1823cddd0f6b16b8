/*
 * Decodes account and session requests, including name checks, registration, login, logout,
 * emperor setup and city entry, and passes each to a LoginRequest IReceiveRequest. Parse reads a
 * leading int that picks one static parser. That parser reads its fields from the same OutStream
 * in wire order and calls the matching On method with those values and the sessionID. Parse
 * returns false for an unrecognised ID and true once a parser has run.
 */
using FengShenServer;
using VirtualWorld;

namespace FengShenProtocolServer.LoginRequest
{
    public sealed class ReceiveRequest
    {
        public static void __parseVerifyLoginName(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string loginName = os.ReadString();
            receiver.OnVerifyLoginName(loginName, sessionID);
        }
        public static void __parsePlayerRegister(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Two structures are read back to back, and PtAttendRegisterInfo.Read starts where
            // PtMainRegisterInfo.Read stopped, so their order must match the sender's.
            FengShenServer.PtMainRegisterInfo mainInfo; FengShenServer.PtMainRegisterInfo.Read(os, out mainInfo);
            FengShenServer.PtAttendRegisterInfo attendInfo; FengShenServer.PtAttendRegisterInfo.Read(os, out attendInfo);
            receiver.OnPlayerRegister(mainInfo, attendInfo, sessionID);
        }
        public static void __parsePlayerLogin(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string loginName = os.ReadString();
            // md5 is read as a plain string and forwarded as received; no hashing or comparison
            // happens here.
            string md5 = os.ReadString();
            receiver.OnPlayerLogin(loginName, md5, sessionID);
        }
        public static void __parsePlayerLoginTry(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string loginName = os.ReadString();
            receiver.OnPlayerLoginTry(loginName, sessionID);
        }
        public static void __parsePlayerLogout(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Logout carries no fields after the ID, so the session ID alone tells the receiver
            // whose logout it is.
            receiver.OnPlayerLogout(sessionID);
        }
        public static void __parseInitEmperor(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string emperorName = os.ReadString();
            // Eight fields are read in order: four strings, three bytes and one int. sex, nation
            // and escape_user are single bytes while force is an int, so a wrong read width would
            // shift every later field.
            byte sex = os.ReadByte();
            int force = os.ReadInt();
            byte nation = os.ReadByte();
            string flagName = os.ReadString();
            string typeName = os.ReadString();
            string randName = os.ReadString();
            byte escape_user = os.ReadByte();
            receiver.OnInitEmperor(emperorName, sex, force, nation, flagName, typeName, randName, escape_user, sessionID);
        }
        public static void __parseEnterCity(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            receiver.OnEnterCity(cityID, sessionID);
        }
        public static void __parseRequestCityTechnology(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int cityID = os.ReadInt();
            receiver.OnRequestCityTechnology(cityID, sessionID);
        }
        public static void __parseDisableInduct(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string loginName = os.ReadString();
            receiver.OnDisableInduct(loginName, sessionID);
        }
        public static void __parseReportInductStep(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // loginName comes first and inductCode second; both are strings forwarded unchanged.
            string loginName = os.ReadString();
            string inductCode = os.ReadString();
            receiver.OnReportInductStep(loginName, inductCode, sessionID);
        }

        public static void __parseCallbackPLCResult(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string billID = os.ReadString();
            // errCode and num are ints read after the variable-length billID string.
            int errCode = os.ReadInt();
            int num = os.ReadInt();
            receiver.OnCallbackPLCResult(billID, errCode, num, sessionID);
        }

        /// <summary>
        /// The case IDs are matched only against this switch, so passing a message to the wrong
        /// family's Parse either returns false or runs an unrelated parser.
        /// </summary>
        public static bool Parse(FengShenProtocolServer.LoginRequest.IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);

            int minorProtocol = 0;
            minorProtocol = os.ReadInt();

            switch (minorProtocol)
            {
                case -767532115: __parseVerifyLoginName(receiver, os, sessionID); break;
                case 1910639542: __parsePlayerRegister(receiver, os, sessionID); break;
                case -809877798: __parsePlayerLogin(receiver, os, sessionID); break;
                case 358883332: __parsePlayerLoginTry(receiver, os, sessionID); break;
                case -424132879: __parsePlayerLogout(receiver, os, sessionID); break;
                case 896773610: __parseInitEmperor(receiver, os, sessionID); break;
                case -1569389378: __parseEnterCity(receiver, os, sessionID); break;
                case 1436588569: __parseRequestCityTechnology(receiver, os, sessionID); break;
                case -1040585549: __parseDisableInduct(receiver, os, sessionID); break;
                case -1582747713: __parseReportInductStep(receiver, os, sessionID); break;
                // Example: first int -1175694024, then a billID string, int 0 and int 3, produces
                // OnCallbackPLCResult(billID, 0, 3, sessionID) and a true result.
                case -1175694024: __parseCallbackPLCResult(receiver, os, sessionID); break;
                // An unrecognised ID returns false without reading anything past it.
                default: return false;
            }
            return true;
        }
    }
}
