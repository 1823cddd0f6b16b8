using System;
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
        private const int Spy = -1977919485, SpyOK = -763352347, SpyFail = -1220748478, NewReports = 974078478;
        private const int GetUnreadReports = -307659197, ReadReport = -1050171112, ReportsPage = 1930678793,
            ReportContent = -781778868;

        /// <summary>
        /// The ranking is served from the cache the start-up fills: a player saved before the start
        /// is found by name.
        /// </summary>
        [Fact]
        public void APlayerPresentAtStartUpIsInTheRanking()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_rank");
            TestPlayer p = ServerProcess.PlayersOfAFirstRun(port, database, 1)[0];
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
        /// At each whole minute the players active since the last check, the accounts registered
        /// since the last save and all accounts are counted by sign-up source and written to
        /// loginlog / newcharlog / totalcharlog.
        /// </summary>
        [Fact]
        public void TheActivePlayersAreLoggedEachMinute()
        {
            string database = ServerProcess.OwnDatabase("_stat");
            using (ServerProcess server = new ServerProcess(ServerFixture.FreePort(), database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    DateTime until = DateTime.Now.AddMinutes(2);
                    string amounts = "NULL";
                    while (amounts.Contains("NULL") && DateTime.Now < until)
                    {
                        InStream ping = new InStream();
                        ping.WriteInt(ActivePing);
                        p.Client.Send(ping);
                        Thread.Sleep(5000);
                        amounts = ServerProcess.Sql(database, "select (select amount from loginlog where flag = 'Calvilia' limit 1),"
                            + " (select amount from newcharlog where flag = 'Calvilia' limit 1),"
                            + " (select max(amount) from totalcharlog where flag = 'Calvilia')");
                    }
                    // One player active; one account registered; one account in all.
                    Assert.Equal("1\t1\t1", amounts);
                }
                server.Stop();
            }
        }

        /// <summary>
        /// At start-up the daily AI works for every NPC emperor: his city guard, a new general of
        /// level 1, gains a day's experience (20150: level 8) and leads his full command. A
        /// scout of a player (a skirmisher barrack sure to see all) brings it back in his report.
        /// </summary>
        [Fact]
        public void TheDailyAIWorksForTheNPCsAtStartUp()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_npc");
            TestPlayer[] players = ServerProcess.PlayersOfAFirstRun(port, database, 2);
            TestPlayer npc = players[0], scout = players[1];
            // Both out of the new-player status (no scouting there), one an NPC.
            ServerProcess.Sql(database, "update emperorinfo set PlayerStatus = 1; update emperorinfo set IsNPC = 1 where UserID = " + npc.UserID
                + "; insert into citymanagebuildinfo (CityID, Position, NamedID, Level) values (" + scout.CityID + ", 9, 24, 1)"
                + "; update managebuildlevel set SupperNumber = 100 where NamedID = 24 and Level = 1");
            string[] target = ServerProcess.Sql(database, "select PosX, PosY from cityinfo where CityID = " + npc.CityID).Split('\t');
            using (ServerProcess server = new ServerProcess(port, database, "<ArmySpySpeed>600000</ArmySpySpeed><ReportCompress>0</ReportCompress>"))
            using (TestClient client = server.Connect())
            {
                TestPlayers.Expect(client, TestPlayers.Login(scout.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                InStream spy = new InStream();
                spy.WriteInt(Spy);
                spy.WriteInt(scout.CityID);
                spy.WriteInt(int.Parse(target[0]));
                spy.WriteInt(int.Parse(target[1]));
                TestPlayers.Expect(client, spy, SpyOK, SpyFail);
                client.Receive(NewReports);

                InStream unread = new InStream();
                unread.WriteInt(GetUnreadReports);
                unread.WriteInt(1);
                client.Send(unread);
                OutStream os = client.Receive(ReportsPage);
                os.ReadInt();
                os.ReadInt();
                ReportProtocolServer.ReportList reports;
                ReportProtocolServer.ReportList.Read(os, out reports);
                InStream read = new InStream();
                read.WriteInt(ReadReport);
                read.WriteInt(((ReportProtocolServer.Report)reports[0]).ReportID);
                client.Send(read);
                os = client.Receive(ReportContent);
                os.ReadInt();
                string report = os.ReadString();
                Assert.Contains("Level=\"8\"", report);
                Assert.DoesNotContain("LeadSoldierNum=\"0\"", report);
                server.Stop();
            }
        }
    }
}
