using System;
using System.Threading;
using FengShenServer;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The timely save of the players online (FengShenNetwork.DealServerJobs, ConfigInfo.TimlySaveEmperorInfo).
    /// Runs on its own server process and database, in parallel with the rest.
    /// </summary>
    public class TimelySaveTests
    {
        private const int ActivePing = 1658061966, RefreshResource = -751737688, RefreshResourceReply = -1106786255;
        private const int Food = 5;

        /// <summary>
        /// A resource refresh settles the city in memory only (RegularityCalc: the food grows, the
        /// city's LastUpdateTime moves on; nothing is saved). The check every CalcIntervalByMinute (6)
        /// minutes saves the emperor, cities and resources of a player online for that long: the
        /// database gets them while he stays online, not before 6 minutes and within about 12.
        /// </summary>
        [Fact]
        public void AnOnlinePlayersCityIsSavedWhileHeStaysOnline()
        {
            string database = ServerProcess.OwnDatabase("_timelysave");
            using (ServerProcess server = new ServerProcess(ServerFixture.FreePort(), database))
            {
                DateTime login = DateTime.Now;
                using (TestPlayer p = TestPlayers.New(server.Connect))
                {
                    string sql = "SELECT c.LastUpdateTime, r.Num FROM cityinfo c JOIN cityresourceinfo r ON r.CityID = c.CityID"
                        + " WHERE r.NamedID = " + Food + " AND c.CityID = " + p.CityID;
                    string[] created = ServerProcess.Sql(database, sql).Split('\t');
                    string[] saved = created;
                    while (saved[0] == created[0] && DateTime.Now < login.AddMinutes(14))
                    {
                        Thread.Sleep(30000);
                        p.Client.Send(TestPlayers.Request(ActivePing));   // else the idle check closes him
                        Refresh(p);
                        saved = ServerProcess.Sql(database, sql).Split('\t');
                    }
                    Assert.NotEqual(created[0], saved[0]);
                    Assert.True(DateTime.Now - login >= TimeSpan.FromMinutes(ConfigInfo.CalcIntervalByMinute), "saved before the interval");
                    Assert.True(long.Parse(saved[1]) > long.Parse(created[1]), "food " + created[1] + " -> " + saved[1]);
                    Assert.Equal(p.CityID, Refresh(p).CityID);   // still online
                }
            }
        }

        private static PtCityRefreshInfo Refresh(TestPlayer p)
        {
            p.Client.Send(TestPlayers.Request(RefreshResource, p.CityID));
            PtCityRefreshInfo info;
            PtCityRefreshInfo.Read(p.Client.Receive(RefreshResourceReply), out info);
            return info;
        }
    }
}
