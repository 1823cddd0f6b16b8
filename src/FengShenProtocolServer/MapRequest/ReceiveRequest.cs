/*
 * Decodes the single map request kind. Parse reads a leading int, and when it matches the one
 * known ID, reads two int centre coordinates and calls OnRequestMapData with them and the
 * sessionID; any other ID returns false.
 */
using FengShenServer;
using VirtualWorld;

namespace FengShenProtocolServer.MapRequest
{
    public sealed class ReceiveRequest
    {
        public static void __parseRequestMapData(FengShenProtocolServer.MapRequest.IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int centerX = os.ReadInt();
            int centerY = os.ReadInt();
            receiver.OnRequestMapData(centerX, centerY, sessionID);
        }

        public static bool Parse(FengShenProtocolServer.MapRequest.IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);

            int minorProtocol = 0;
            minorProtocol = os.ReadInt();

            switch (minorProtocol)
            {
                // Example: ints 1965829535, 120, 45 produce OnRequestMapData(120, 45, sessionID).
                case 1965829535: __parseRequestMapData(receiver, os, sessionID); break;
                default: return false;
            }
            return true;
        }
    }
}
