using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FengShenServer;
using ServerUtility;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// Starts the server once per test run, the way its Main does: FengShenService run by a
    /// BasicServiceRunner, with the shipped config copied to a free port on 127.0.0.1 (and to the
    /// database named by GAMESERVER_DB, when set, as db/setup.sh takes it).
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public int Port { get; private set; }

        /// <summary>
        /// The run's database: GAMESERVER_DB when set, as db/setup.sh takes it.
        /// </summary>
        public static string Database
        {
            get { return Environment.GetEnvironmentVariable("GAMESERVER_DB") ?? "gameserver"; }
        }
        /// <summary>
        /// The point fight's week day, three days ahead, so that its sign-up is open whenever the tests run.
        /// </summary>
        public static readonly DayOfWeek PointFightWeekDay = DateTime.Now.AddDays(3).DayOfWeek;
        public static readonly string PointFightDay = "<PointFightStartWeekDay>" + PointFightWeekDay + "</PointFightStartWeekDay>";
        private readonly BasicServiceRunner _runner;
        private readonly Thread _thread;
        private volatile bool _chatRunning = true;

        public ServerFixture()
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Port = FreePort();
            int chatPort = StartChatServer();
            string config = File.ReadAllText(Path.Combine("Config", "GameServer.exe.xml"))
                .Replace("Port=\"7001\"", "Port=\"" + Port + "\"")
                .Replace("Port=\"7010\"", "Port=\"" + chatPort + "\"")
                .Replace("<ConfigInfo>", "<ConfigInfo><ConsumeGoodsInWorldChat>0</ConsumeGoodsInWorldChat>" + PointFightDay)
                .Replace("Database=\"gameserver\"", "Database=\"" + Database + "\"");
            string path = Path.Combine(Path.GetTempPath(), "GameServer.Tests." + Port + ".xml");
            File.WriteAllText(path, config);
            _runner = new BasicServiceRunner(new FengShenService(), new string[] { path });
            _thread = new Thread(_runner.RunService) { IsBackground = true };
            _thread.Start();
            DateTime until = DateTime.Now.AddMinutes(3);
            while (!Listening())
            {
                if (DateTime.Now > until || !_thread.IsAlive)
                    throw new Exception("the server did not start listening");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The chat stand-in, in this process on a free port (the README starts it before the server).
        /// </summary>
        private int StartChatServer()
        {
            int port = FreePort();
            VirtualWorld.SocketFramework.SocketServer chat = new VirtualWorld.SocketFramework.SocketServer();
            new ChatServer.ChatService(chat);
            if (!chat.Start("127.0.0.1", port))
                throw new Exception("the chat server did not start");
            new Thread(() => { while (_chatRunning) if (chat.Poll(100) == 0) Thread.Sleep(5); chat.Stop(); }) { IsBackground = true }.Start();
            return port;
        }

        private bool Listening()
        {
            try
            {
                using (TcpClient c = new TcpClient())
                {
                    c.Connect(IPAddress.Loopback, Port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        internal static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Runs a set-up step on the server's own thread, for states no request reaches (the
        /// preconditions other jobs or timers would make).
        /// </summary>
        public static void OnServer(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                AsyncQueue.Instance.AddJob(delegate(object state)
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                Assert.True(done.Wait(20000));
            }
            if (error != null)
                throw new Exception("on the server: " + error);
        }

        /// <summary>
        /// Soldiers of type 1 in the player's city (as training them would leave them).
        /// </summary>
        public static void GiveSoldiers(TestPlayer p, int num)
        {
            OnServer(delegate
            {
                PlayerCityInfo city = EmperorManager.Instance.GetEmperor(p.UserID).GetCity(p.CityID);
                if (city.GetHoldedSoldier(1) == null)
                    city.AddHoldedSoldier(new CitySoldierInfo { City = city, SoldierItem = SoldierInfoManager.Instance.GetItem(1) });
                city.GetHoldedSoldier(1).Num += num;
            });
        }

        public TestClient Connect()
        {
            return new TestClient(Port);
        }

        public void Dispose()
        {
            _runner.StopService();
            _thread.Join(TimeSpan.FromSeconds(30));
            _chatRunning = false;
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
