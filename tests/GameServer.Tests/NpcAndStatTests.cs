using System;
using System.Diagnostics;
using System.Threading;
using VirtualWorld;
using Xunit;
using M = MiscProtocolServer.METHOD;

namespace GameServer.Tests
{
    /// <summary>
    /// Jobs the start-up begins, each on a server process of its own database: the rank cache, the
    /// per-minute statistics and the daily AI tick of the NPC emperors.
    /// </summary>
    public class NpcAndStatTests
    {
        private const int ActivePing = 1658061966;

        /// <summary>
        /// SQL in a test's own database, through the client db/setup.sh uses; returns what it prints.
        /// </summary>
        private static string Sql(string database, string sql)
        {
            ProcessStartInfo start = new ProcessStartInfo("mariadb");
            foreach (string arg in new string[] { "-h127.0.0.1", "-ugameserver", "-pgameserver", "-N", "-B", database, "-e", sql })
                start.ArgumentList.Add(arg);
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, err);
                return output.Trim();
            }
        }

        private static string OwnDatabase(string suffix)
        {
            return ServerProcess.CreateDatabase((Environment.GetEnvironmentVariable("GAMESERVER_DB") ?? "gameserver") + suffix);
        }

        /// <summary>
        /// A player made in a first run of the server, which is then stopped.
        /// </summary>
        private static TestPlayer PlayerOfAFirstRun(int port, string database)
        {
            using (ServerProcess server = new ServerProcess(port, database))
            {
                TestPlayer p = TestPlayers.New(server.Connect);
                p.Dispose();
                Assert.Equal(0, server.Stop());
                return p;
            }
        }

        /// <summary>
        /// The ranking is served from the cache the start-up fills: a player saved before the start
        /// is found by name.
        /// </summary>
        [Fact]
        public void APlayerPresentAtStartUpIsInTheRanking()
        {
            int port = ServerFixture.FreePort();
            string database = OwnDatabase("_rank");
            TestPlayer p = PlayerOfAFirstRun(port, database);
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient client = server.Connect())
            {
                TestPlayers.Expect(client, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                InStream ask = new InStream();
                ask.WriteInt(M.RequestID_GetUserRank);
                ask.WriteString(p.EmperorName);
                client.Send(ask);
                OutStream os = client.Receive(M.CallbackID_RanksResult);
                os.ReadInt();
                os.ReadInt();
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(p.UserID, os.ReadInt());
                Assert.Equal(p.EmperorName, os.ReadString());
                server.Stop();
            }
        }

        /// <summary>
        /// At each whole minute the players active since the last check are counted by sign-up
        /// source and written to loginlog.
        /// </summary>
        [Fact]
        public void TheActivePlayersAreLoggedEachMinute()
        {
            string database = OwnDatabase("_stat");
            using (ServerProcess server = new ServerProcess(ServerFixture.FreePort(), database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    DateTime until = DateTime.Now.AddMinutes(2);
                    string amount = "";
                    while (amount == "" && DateTime.Now < until)
                    {
                        InStream ping = new InStream();
                        ping.WriteInt(ActivePing);
                        p.Client.Send(ping);
                        Thread.Sleep(5000);
                        amount = Sql(database, "select amount from loginlog where flag = 'Calvilia' order by id desc limit 1");
                    }
                    Assert.Equal("1", amount);
                }
                server.Stop();
            }
        }
    }
}
