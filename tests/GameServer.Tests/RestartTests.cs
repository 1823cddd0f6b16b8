using System;
using System.Collections.Generic;
using System.Threading;
using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The server as a process of its own: stopped by SIGTERM through ExitInstance, and what a player
    /// changed is loaded again at the next start.
    /// </summary>
    public class RestartTests
    {
        [Fact]
        public void ARenamedCityKeepsItsNameAcrossARestart()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_restart");
            string loginName;
            string cityName = TestPlayers.UniqueName("c");
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    loginName = p.LoginName;
                    InStream rename = new InStream();
                    rename.WriteInt(-1227852158);
                    rename.WriteInt(p.CityID);
                    rename.WriteString(cityName);
                    TestPlayers.Expect(p.Client, rename, 389518453, -659685220);
                }
                Assert.Equal(0, server.Stop());
                Assert.Contains("DestoryInstance Succ", server.Log);
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient client = server.Connect())
            {
                TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                int cityID = TestPlayers.ReadCurrentCityID(client.Receive(TestPlayers.RefreshEmperorAndCityList));
                InStream enter = new InStream();
                enter.WriteInt(TestPlayers.EnterCityRequest);
                enter.WriteInt(cityID);
                PtCityInfo city;
                PtCityInfo.Read(TestPlayers.Expect(client, enter, TestPlayers.EnterCityOK, TestPlayers.EnterCityFail), out city);
                Assert.Equal(cityName, city.CityName);
                server.Stop();
            }
        }

        private const int Ping = -1631971722, PingReply = 1360438950;
        private const int BuildUpgrade = -633842058, BuildUpgradeOK = 614447503, BuildUpgradeFail = 1695257369,
            BuildUpgradeDone = -429314519, TechResearch = 605666520, TechOK = 1911808448, TechFail = -1409544534,
            TechDone = 2114410831, Recruit = 1488434999, RecruitOK = -360427754, RecruitFail = -917129333,
            TrainDone = 1832155038, BuildDefence = -510288175, DefenceOK = 1632563904, DefenceFail = -204847028,
            DefenceDone = 1997679032, PlayerStatusChanged = -619810357;
        private const int Barrack = 23, Rampart = 30, GrowTech = 31, LopTech = 32, Swordsman = 1, Trap = 1;
        /// <summary>
        /// Seconds a research, a training and a defence take here: past the stop, the start and
        /// the login that come first, also on a loaded machine.
        /// </summary>
        private const int Lead = 75;

        /// <summary>
        /// Starts a research of the technology, a training of one swordsman (barrack at 4) and a
        /// defence build of one trap; returns whether the training and the defence wait in a queue.
        /// </summary>
        private static bool[] StartWork(TestClient client, int cityID, int technology)
        {
            InStream research = TestPlayers.Request(TechResearch, cityID);
            research.WriteInt(technology);
            research.WriteByte(1);
            TestPlayers.Expect(client, research, TechOK, TechFail);
            InStream recruit = TestPlayers.Request(Recruit, cityID);
            recruit.WriteByte(4);
            recruit.WriteInt(Swordsman);
            recruit.WriteInt(1);
            recruit.WriteByte(1);
            OutStream reply = TestPlayers.Expect(client, recruit, RecruitOK, RecruitFail);
            reply.ReadInt(); reply.ReadByte(); reply.ReadInt(); reply.ReadInt(); reply.ReadString();
            PtTimeSpend spend;
            PtTimeSpend.Read(reply, out spend);
            bool trainingWaits = reply.ReadBool();
            InStream defence = TestPlayers.Request(BuildDefence, cityID);
            defence.WriteInt(Trap);
            defence.WriteInt(1);
            defence.WriteByte(1);
            reply = TestPlayers.Expect(client, defence, DefenceOK, DefenceFail);
            reply.ReadInt(); reply.ReadInt(); reply.ReadInt(); reply.ReadString();
            PtTimeSpend.Read(reply, out spend);
            return new bool[] { trainingWaits, reply.ReadBool() };
        }

        /// <summary>
        /// Pings and reads up to the reply, taking each Done (or status change) read out of the left
        /// ones: one not among them (a second one, from a timer armed twice) fails.
        /// </summary>
        private static void PingAndRead(TestClient client, HashSet<int> left)
        {
            InStream ping = new InStream();
            ping.WriteInt(Ping);
            ping.WriteInt(1);
            client.Send(ping);
            while (true)
            {
                int id;
                client.Receive(out id, TechDone, TrainDone, DefenceDone, PlayerStatusChanged, PingReply);
                if (id == PingReply)
                    return;
                Assert.True(left.Remove(id), "a second Done " + id);
            }
        }

        /// <summary>
        /// A research, a soldier training and a defence build started before a stop are re-armed
        /// from the saved state at start-up: each finishes after the restart, once (one Done each,
        /// the level and the counts up by one, the queue place given back). So does the new
        /// player's status, its end put near while the server is stopped.
        /// </summary>
        [Fact]
        public void ResearchTrainingDefenceAndNewStatusRunningAtARestartEndOnceAfterIt()
        {
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_rearm");
            ServerProcess.Sql(database, "update technologylevel set BuildSpendSecond = " + Lead + " where NamedID = " + GrowTech + " and Level = 1; " +
                "update soldierinfo set TrainSpendSecond = " + Lead + " where SoldierID = " + Swordsman + "; " +
                "update defenceinfo set BuildSpendSecond = " + Lead + " where DefenceID = " + Trap);
            string loginName;
            int cityID, userID;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    loginName = p.LoginName;
                    cityID = p.CityID;
                    userID = p.UserID;
                    foreach (int[] build in new int[][] { new int[] { Barrack, 4 }, new int[] { Rampart, 0 } })
                    {
                        InStream upgrade = TestPlayers.Request(BuildUpgrade, cityID);
                        upgrade.WriteInt(build[0]);
                        upgrade.WriteByte((byte)build[1]);
                        upgrade.WriteByte(2);
                        TestPlayers.Expect(p.Client, upgrade, BuildUpgradeOK, BuildUpgradeFail);
                    }
                    p.Client.Receive(BuildUpgradeDone);
                    p.Client.Receive(BuildUpgradeDone);
                    Assert.Equal(new bool[] { false, false }, StartWork(p.Client, cityID, GrowTech));
                }
                Assert.Equal(0, server.Stop());
            }
            ServerProcess.Sql(database, "update emperorinfo set PlayerStatusEndTime = now() + interval " + Lead + " second where UserID = " + userID);
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient client = server.Connect())
            {
                TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                HashSet<int> left = new HashSet<int> { TechDone, TrainDone, DefenceDone, PlayerStatusChanged };
                DateTime until = DateTime.Now.AddSeconds(2 * Lead);
                while (left.Count > 0)
                {
                    Assert.True(DateTime.Now < until, "still waiting for " + string.Join(", ", left));
                    PingAndRead(client, left);
                    Thread.Sleep(5000);
                }
                Thread.Sleep(3000);
                PingAndRead(client, left);

                InStream enter = TestPlayers.Request(TestPlayers.EnterCityRequest, cityID);
                PtCityInfo city;
                PtCityInfo.Read(TestPlayers.Expect(client, enter, TestPlayers.EnterCityOK, TestPlayers.EnterCityFail), out city);
                Assert.Equal(1, ((PtCityTechnologyInfo)city.CityTechnologyList[0]).Level);
                Assert.Equal(1, ((PtCitySoldierInfo)city.CitySoldierList[0]).Num);
                Assert.Equal(1, ((PtCityDefenceInfo)city.CityDefenceList[0]).Num);
                // Each finished work gave its queue place back once: the next ones start at once.
                Assert.Equal(new bool[] { false, false }, StartWork(client, cityID, LopTech));
                server.Stop();
            }
        }
    }
}
