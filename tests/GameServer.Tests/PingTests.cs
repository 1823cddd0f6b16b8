/*
 * Sends one ping request carrying a tick value over a fresh test connection and checks that the
 * reply hands the same value back.
 */
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    [Collection("server")]
    public class PingTests
    {
        private readonly ServerFixture _server;

        public PingTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void PingEchoesTheTick()
        {
            using (TestClient client = _server.Connect())
            {
                InStream request = new InStream();
                request.WriteInt(-1631971722);
                request.WriteInt(4242);
                client.Send(request);
                // The first int of the reply must be the 4242 written after the request id.
                Assert.Equal(4242, client.Receive(1360438950).ReadInt());
            }
        }
    }
}
