/*
 * Decodes ping requests: Parse reads a leading int command code and dispatches to the matching
 * __parse method, which reads any payload and calls the IReceiveRequest handler with the session
 * id.
 */
using VirtualWorld;

namespace FengShenProtocolServer.FengShenRequest {
    public sealed class ReceiveRequest {
        /// <summary>
        /// Carries no payload, so nothing is read past the command code.
        /// </summary>
        public static void __parseActivePing(IReceiveRequest receiver, OutStream os, short sessionID) {
            
            receiver.OnActivePing(sessionID);
            
        }
        public static void __parsePing(IReceiveRequest receiver, OutStream os, short sessionID) {
            
            int num = os.ReadInt();
            
            receiver.OnPing(num, sessionID);
            
        }
        public static bool Parse(IReceiveRequest receiver, byte[] stream, short sessionID) {
            OutStream os = new OutStream(stream);
            int comm = 0;
            comm = os.ReadInt();
            switch (comm) {
                
            case -1631971722:
                __parsePing(receiver, os, sessionID);
                return true;
                
            case 1658061966:
                __parseActivePing(receiver, os, sessionID);
                return true;
                
            }
            return false;
        }
    }
}
