/*
 * Drives chat requests from fresh test players through their clients, then checks who receives
 * each relayed line and which fail codes come back. World, league, private and GM chat each have
 * their own test. Other tests share the same server and send their own chat, so a receiver loops
 * and skips frames until the line it waits for arrives.
 */
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// World and league chat go through the chat stand-in the fixture starts; a relayed world
    /// message reaches the other players as the chat server's ChatMessage frame.
    /// </summary>
    [Collection("server")]
    public class ChatTests
    {
        /// <summary>
        /// Id of the frame that carries a world line to other players. Its fields are read in
        /// order: a first string that must be "1", then the sender, then the filtered text.
        /// </summary>
        private const int ChatMessage = -766932369;
        private readonly ServerFixture _server;

        public ChatTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ChatInWorldReachesTheOthersFiltered()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                // Ending the text with the sender's emperor name makes the expected line unique to
                // this player. The filter must turn the middle word into ***.
                string text = "hello dirtyword " + p.EmperorName;
                int id;
                // Ask sets id to whichever of the two reply ids came back. Asserting the first one
                // means the relay was accepted.
                OperTests.Ask(p.Client, -1428840339, s => s.WriteString(text), out id, 689637671, 883281424);
                Assert.Equal(689637671, id);
                // Frames from other senders on the shared server are skipped. The loop ends only
                // when p's line arrives.
                while (true)
                {
                    OutStream os = q.Client.Receive(ChatMessage);
                    Assert.Equal("1", os.ReadString());
                    string user = os.ReadString();
                    if (user != p.EmperorName)
                        continue;
                    Assert.Equal("hello *** " + p.EmperorName, os.ReadString());
                    break;
                }
                // Text that is only whitespace is refused with fail code 3.
                Assert.Equal(3, OperTests.FailCode(p.Client, -1428840339, s => s.WriteString(" "), 689637671, 883281424));
            }
        }

        [Fact]
        public void ChatInLeagueNeedsALeague()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                int id;
                // A new player belongs to no league, so the reply is the second id with reason 5.
                OutStream os = OperTests.Ask(p.Client, 188861514, s => s.WriteString("hi"), out id, -339316368, -1667976393);
                Assert.Equal(-339316368, id);
                Assert.Equal(5, os.ReadInt());
            }
        }

        [Fact]
        public void ChatInPrivateReachesTheNamedEmperorOnly()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                // The request is written raw rather than through Ask. Only q's frame is read,
                // which carries the sender's emperor name and the filtered text.
                InStream ins = new InStream();
                ins.WriteInt(1125132435);
                ins.WriteString(q.EmperorName);
                ins.WriteString("psst dirtyword");
                p.Client.Send(ins);
                OutStream os = q.Client.Receive(-457197519);
                Assert.Equal(p.EmperorName, os.ReadString());
                Assert.Equal("psst ***", os.ReadString());
                // An unknown receiver name gives code 6. Naming oneself gives code 7.
                Assert.Equal(6, OperTests.FailCode(p.Client, 1125132435, s => { s.WriteString("nobody-" + p.EmperorName); s.WriteString("hi"); }, -457197519, 134284056));
                Assert.Equal(7, OperTests.FailCode(p.Client, 1125132435, s => { s.WriteString(p.EmperorName); s.WriteString("hi"); }, -457197519, 134284056));
            }
        }

        [Fact]
        public void ChatInGMGoesFromPlayersToGMsAndFromGMsToPlayers()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer gm = TestPlayers.New(_server))
            {
                // Before gm is entered in gmuser, a plain player's request fails with code 10.
                Assert.Equal(10, OperTests.FailCode(p.Client, -686250838, s => { s.WriteString(""); s.WriteString("help"); }, -867737950, -28398693));
                // Inserting gm's login name into gmuser makes him a GM for the sends below. The
                // row is never removed.
                OperTests.Sql("INSERT INTO gmuser (loginname) VALUES (@p0)", gm.LoginName);
                InStream ins = new InStream();
                ins.WriteInt(-686250838);
                // From a plain player the name field is ignored: gm receives p's real emperor
                // name, not "spoofed".
                ins.WriteString("spoofed");
                ins.WriteString("help");
                p.Client.Send(ins);
                OutStream os = gm.Client.Receive(-867737950);
                Assert.Equal(p.EmperorName, os.ReadString());
                Assert.Equal("help", os.ReadString());
                ins = new InStream();
                ins.WriteInt(-686250838);
                // From a GM the name field is relayed as given. p may also see other GM traffic,
                // so the loop waits for this exact pair.
                ins.WriteString("GM");
                ins.WriteString("on my way");
                gm.Client.Send(ins);
                while (true)
                {
                    os = p.Client.Receive(-867737950);
                    if (os.ReadString() == "GM" && os.ReadString() == "on my way")
                        break;
                }
            }
        }
    }
}
