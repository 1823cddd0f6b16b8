using FengShenServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    [Collection("server")]
    public class LoginTests
    {
        private readonly ServerFixture _server;

        public LoginTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void NewPlayerGetsAnEmperorAndEntersHisFirstCity()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Assert.True(p.UserID > 0);
                Assert.True(p.CityID > 0);
            }
        }
    }
}
