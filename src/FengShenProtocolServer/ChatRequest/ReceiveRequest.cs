/*
 * Decodes an incoming chat request from a byte buffer and hands it to an IReceiveRequest handler.
 * Parse reads a leading int command code and picks the matching __parse method. That method reads
 * the message's string fields in order from the same OutStream, then calls the handler with them
 * and the session id. Parse returns true when a code matched and false otherwise.
 */
using VirtualWorld;

namespace FengShenProtocolServer.ChatRequest {
    public sealed class ReceiveRequest {
        public static void __parseChatInWorld(IReceiveRequest receiver, OutStream os, short sessionID) {
            
            string msg = os.ReadString();
            
            receiver.OnChatInWorld(msg, sessionID);
            
        }
        public static void __parseChatInLeague(IReceiveRequest receiver, OutStream os, short sessionID) {
            
            string msg = os.ReadString();
            
            receiver.OnChatInLeague(msg, sessionID);
            
        }
        public static void __parseChatInPrivate(IReceiveRequest receiver, OutStream os, short sessionID) {
            
            // Fields are read in wire order, sender name before message text, so swapping these
            // reads would mix the two values.
            string from = os.ReadString();
            
            string msg = os.ReadString();
            
            receiver.OnChatInPrivate(from, msg, sessionID);
            
        }
        public static void __parseChatInGM(IReceiveRequest receiver, OutStream os, short sessionID) {
            
            string from = os.ReadString();
            
            string msg = os.ReadString();
            
            receiver.OnChatInGM(from, msg, sessionID);
            
        }
        public static bool Parse(IReceiveRequest receiver, byte[] stream, short sessionID) {
            OutStream os = new OutStream(stream);
            int comm = 0;
            comm = os.ReadInt();
            // An unmatched code reads nothing past the command code.
            switch (comm) {
                
            case -1428840339:
                __parseChatInWorld(receiver, os, sessionID);
                return true;
                
            case 188861514:
                __parseChatInLeague(receiver, os, sessionID);
                return true;
                
            case 1125132435:
                __parseChatInPrivate(receiver, os, sessionID);
                return true;
                
            case -686250838:
                __parseChatInGM(receiver, os, sessionID);
                return true;
                
            }
            return false;
        }
    }
}
