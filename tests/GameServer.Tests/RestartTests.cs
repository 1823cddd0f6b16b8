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
            string database = ServerProcess.CreateDatabase((System.Environment.GetEnvironmentVariable("GAMESERVER_DB") ?? "gameserver") + "_restart");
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
    }
}
