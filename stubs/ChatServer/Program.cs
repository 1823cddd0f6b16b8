// Stand-in for the chat server, another program that the game server talks to over its chat link.
// Usage: dotnet run --project stubs/ChatServer -- [address] [port]   (defaults 127.0.0.1 and 7010); Ctrl+C stops it.
using System;
using System.Threading;
using VirtualWorld.SocketFramework;

namespace ChatServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 7010;

            SocketServer server = new SocketServer();
            ChatService service = new ChatService(server);
            if (!server.Start(address, port))
                return 1;
            Console.WriteLine("chat server listening on {0}:{1}", address, port);

            while (true)
            {
                if (server.Poll(100) == 0)
                    Thread.Sleep(5);
            }
        }
    }
}
