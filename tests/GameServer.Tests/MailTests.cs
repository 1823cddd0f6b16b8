/*
 * Drives the mail requests between fresh players on the shared server and checks what the boxes
 * show afterwards. Send, Box, Reread and the bag query each write a request by hand (the message
 * id, then its fields) and wait for one reply id. Letters are saved and filed in the background,
 * so Find polls a box for up to ten seconds, and the tests sleep a little over a second before
 * looking again. Relogin ends the session and logs in on a new connection, so later box reads
 * reflect the saved letters. Some tests add attachments or system letters straight into the
 * database and delete the rows they add.
 */
using System;
using System.Threading;
using MailProtocolServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The mail requests: a letter one player sends reaches the other's inbox and his own send box;
    /// reading, deleting and picking change the saved letter (seen again after a new login).
    /// </summary>
    [Collection("server")]
    public class MailTests
    {
        private const int OpenBox = 296662148, ReadMail = -1739832355, DeleteMail = -1599784691, SendMail = 485009891,
            Pick = -1632758157, GetRereadMail = 242804817;
        private const int MailList = 524947108, MailContent = -353226428, SendMailResult = 1127129505,
            DeleteMailResult = 683810050, PickResult = 1297108750, RereadMailResult = -250573526, AddItem = -710144307;
        /// <summary>
        /// Horn is the goods id put into a letter's attachment and then looked for in the bag.
        /// </summary>
        private const int Horn = 9001, BagGoods = -941252661, SendBagGoods = -2014262316;

        private readonly ServerFixture _server;

        public MailTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The content is always "content of " plus the title, which
        /// ReadLetterGivesItsContentAndStaysRead checks. Attachments are empty. The returned first
        /// int of SendMailResult is 0 when the letter is accepted and -1 when it is refused.
        /// </summary>
        private static int Send(TestPlayer from, string receiver, string title, EnumLetterType type = EnumLetterType.Normal)
        {
            InStream ins = new InStream();
            ins.WriteInt(SendMail);
            ins.WriteString(receiver);
            ins.WriteString(title);
            ins.WriteString("content of " + title);
            METHOD.EnumLetterType_Write(ins, type);
            ins.WriteInt(0);
            UploadAttachments.Write(ins, new UploadAttachments());
            ins.WriteBool(false);
            from.Client.Send(ins);
            return from.Client.Receive(SendMailResult).ReadInt();
        }

        private static MailBox Box(TestPlayer p, int type)
        {
            InStream ins = new InStream();
            ins.WriteInt(OpenBox);
            // The ints 1 and 50 are sent before the box type. With 51 letters in the inbox, 50
            // come back.
            ins.WriteInt(1);
            ins.WriteInt(50);
            ins.WriteInt(type);
            p.Client.Send(ins);
            OutStream os = p.Client.Receive(MailList);
            // The reply echoes the box type. The two ints after it are skipped before the letters
            // are parsed. Type 0 is the inbox, type 1 the send box, and type 2 returns no letters.
            Assert.Equal(type, os.ReadInt());
            os.ReadInt();
            os.ReadInt();
            MailBox box;
            MailBox.Read(os, out box);
            return box;
        }

        /// <summary>
        /// The box's letter with this title (letters are saved and filed in the background), or
        /// null when it does not come within the time.
        /// </summary>
        private static MailProtocolServer.Mail? Find(TestPlayer p, int type, string title, bool present = true)
        {
            // Looks every 1.1 seconds for up to ten seconds. With present false, it returns after
            // the first look, which lets tests assert that a letter is absent without waiting.
            DateTime until = DateTime.Now.AddSeconds(10);
            while (true)
            {
                foreach (MailProtocolServer.Mail m in Box(p, type))
                    if (m.Title == title)
                        return m;
                if (!present || DateTime.Now > until)
                    return null;
                Thread.Sleep(1100);
            }
        }

        private static int Reread(TestPlayer p)
        {
            InStream ins = new InStream();
            ins.WriteInt(GetRereadMail);
            p.Client.Send(ins);
            // Returns the first int of the reply. The read test shows it is the count of unread
            // letters, which drops by one after a letter is read.
            return p.Client.Receive(RereadMailResult).ReadInt();
        }

        /// <summary>
        /// Logs the player out and in again: the boxes are loaded anew from the database.
        /// </summary>
        private TestPlayer Relogin(TestPlayer p)
        {
            p.Dispose();
            // The new TestPlayer copies the identity of the old one, so tests keep using the same
            // account after the old connection is disposed.
            TestPlayer q = new TestPlayer { LoginName = p.LoginName, UserID = p.UserID, EmperorName = p.EmperorName, CityID = p.CityID };
            q.Client = _server.Connect();
            TestPlayers.Expect(q.Client, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
            // Waits a little over a second after login before callers query the boxes, as the
            // tests do after their other changes.
            Thread.Sleep(1100);
            return q;
        }

        /// <summary>
        /// How many of the goods the bag holds (goods come into the bag once the database took them:
        /// asked until the count is the expected one, or the time is over).
        /// </summary>
        private static int InBag(TestPlayer p, int goodsID, int expected)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            int num;
            // Asks every 200 ms until the count equals the expected one or ten seconds pass. It
            // returns the last count, so a failing assertion shows the actual number. For a picked
            // attachment of 2 Horns, the loop ends as soon as the bag shows 2.
            while ((num = InBag(p, goodsID)) != expected && DateTime.Now < until)
                Thread.Sleep(200);
            return num;
        }

        private static int InBag(TestPlayer p, int goodsID)
        {
            InStream ins = new InStream();
            ins.WriteInt(BagGoods);
            // An empty string as the only field. The string that begins the reply is skipped.
            ins.WriteString("");
            p.Client.Send(ins);
            OutStream os = p.Client.Receive(SendBagGoods);
            os.ReadString();
            FengShenServer.PtBagGoodsList list;
            FengShenServer.PtBagGoodsList.Read(os, out list);
            foreach (FengShenServer.PtBagGoodsInfo g in list)
                if (g.GoodsID == goodsID)
                    return g.Num;
            // Goods not in the bag count as 0. Only the first matching entry is returned.
            return 0;
        }

        [Fact]
        public void SentLetterReachesTheInboxAndTheSendBox()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                string title = TestPlayers.UniqueName("t");
                Assert.Equal(0, Send(a, b.EmperorName, title));

                MailProtocolServer.Mail? got = Find(b, 0, title);
                Assert.NotNull(got);
                // In the receiver's inbox, Sender and SenderId name the writer, and the letter
                // starts as UnRead.
                Assert.Equal(a.EmperorName, got.Value.Sender);
                Assert.Equal(a.UserID, got.Value.SenderId);
                Assert.Equal(EnumLetterStatus.UnRead, got.Value.Status);

                MailProtocolServer.Mail? sent = Find(a, 1, title);
                Assert.NotNull(sent);
                // In the sender's send box (type 1), the Sender field holds the receiver's emperor
                // name.
                Assert.Equal(b.EmperorName, sent.Value.Sender);
            }
        }

        [Fact]
        public void ReadLetterGivesItsContentAndStaysRead()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            {
                // b is not in a using block, because Relogin replaces it. The finally block
                // disposes whichever player is current.
                TestPlayer b = TestPlayers.New(_server);
                try
                {
                    string title = TestPlayers.UniqueName("t");
                    Assert.Equal(0, Send(a, b.EmperorName, title));
                    int id = Find(b, 0, title).Value.MailId;
                    int unread = Reread(b);
                    Assert.True(unread >= 1);

                    InStream ins = new InStream();
                    ins.WriteInt(ReadMail);
                    ins.WriteInt(id);
                    // The letter id is followed by an int 0. The first int of the MailContent
                    // reply is 0 for success.
                    ins.WriteInt(0);
                    b.Client.Send(ins);
                    OutStream os = b.Client.Receive(MailContent);
                    Assert.Equal(0, os.ReadInt());
                    Letter letter;
                    Letter.Read(os, out letter);
                    Assert.Equal(id, letter.MailId);
                    Assert.Equal("content of " + title, letter.Content);
                    Thread.Sleep(1100);
                    // Reading the letter lowers the unread count by one. The pause gives the
                    // background saving time to finish.
                    Assert.Equal(unread - 1, Reread(b));

                    b = Relogin(b);
                    // After a new login the letter is still Read, so the status change was saved.
                    Assert.Equal(EnumLetterStatus.Read, Find(b, 0, title).Value.Status);
                }
                finally
                {
                    b.Dispose();
                }
            }
        }

        [Fact]
        public void DeletedLetterIsGoneForGood()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            {
                TestPlayer b = TestPlayers.New(_server);
                try
                {
                    string title = TestPlayers.UniqueName("t");
                    Assert.Equal(0, Send(a, b.EmperorName, title));
                    int id = Find(b, 0, title).Value.MailId;

                    InStream ins = new InStream();
                    ins.WriteInt(DeleteMail);
                    MailIDList ids = new MailIDList();
                    ids.Add(id);
                    // A list holding just the one letter id, followed by an int 0. A result of 0
                    // means the delete was accepted.
                    MailIDList.Write(ins, ids);
                    ins.WriteInt(0);
                    b.Client.Send(ins);
                    Assert.Equal(0, b.Client.Receive(DeleteMailResult).ReadInt());
                    Thread.Sleep(1100);
                    // One look, without waiting, both now and after the new login: the deleted
                    // letter does not come back from the database.
                    Assert.Null(Find(b, 0, title, false));

                    b = Relogin(b);
                    Assert.Null(Find(b, 0, title, false));
                }
                finally
                {
                    b.Dispose();
                }
            }
        }

        [Fact]
        public void PickPutsTheAttachmentInTheBagOnce()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            {
                TestPlayer b = TestPlayers.New(_server);
                try
                {
                    string title = TestPlayers.UniqueName("t");
                    Assert.Equal(0, Send(a, b.EmperorName, title));
                    int id = Find(b, 0, title).Value.MailId;
                    // The back office puts goods into a letter.
                    OperTests.Sql("INSERT INTO mailattachments (id, itemId, itemCount) VALUES (@p0, @p1, 2)", id, Horn);
                    b = Relogin(b);
                    Assert.True(Find(b, 0, title).Value.HasAtt);

                    InStream ins = new InStream();
                    ins.WriteInt(Pick);
                    ins.WriteInt(id);
                    b.Client.Send(ins);
                    // Picking first sends AddItem with the goods id and count, then a PickResult
                    // of 0.
                    OutStream os = b.Client.Receive(AddItem);
                    Assert.Equal(Horn, os.ReadInt());
                    Assert.Equal(2, os.ReadInt());
                    Assert.Equal(0, b.Client.Receive(PickResult).ReadInt());
                    Assert.Equal(2, InBag(b, Horn, 2));

                    b = Relogin(b);
                    MailProtocolServer.Mail picked = Find(b, 0, title).Value;
                    Assert.False(picked.HasAtt);
                    Assert.Equal(EnumLetterStatus.Picked, picked.Status);
                    b.Client.Send(ins);
                    int got;
                    // A second pick of the same letter waits for either reply. The first one must
                    // be PickResult, so no AddItem was sent, and the bag still holds just 2.
                    b.Client.Receive(out got, AddItem, PickResult);
                    Assert.Equal(PickResult, got);
                    Assert.Equal(2, InBag(b, Horn, 2));
                }
                finally
                {
                    b.Dispose();
                }
            }
        }

        [Fact]
        public void PickOfAnUnknownLetterFails()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            {
                InStream ins = new InStream();
                ins.WriteInt(Pick);
                // An id that belongs to no letter gets a PickResult of -1.
                ins.WriteInt(-5);
                a.Client.Send(ins);
                Assert.Equal(-1, a.Client.Receive(PickResult).ReadInt());
            }
        }

        [Fact]
        public void ABoxOfAnUnknownTypeIsEmpty()
        {
            using (TestPlayer a = TestPlayers.New(_server))
                Assert.Empty(Box(a, 2));
        }

        [Fact]
        public void TheNewestLetterShowsWhenTheInboxHoldsMoreThanFifty()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                try
                {
                    string title = TestPlayers.UniqueName("t");
                    // Sends 51 letters, numbered _0 to _50.
                    for (int i = 0; i <= 50; i++)
                        Assert.Equal(0, Send(a, b.EmperorName, title + "_" + i));

                    Assert.NotNull(Find(b, 0, title + "_50"));
                    Thread.Sleep(1100);
                    MailBox box = Box(b, 0);
                    // The box returns 50 letters with the last one sent, _50, first, so the newest
                    // letters are listed first.
                    Assert.Equal(50, box.Count);
                    Assert.Equal(title + "_50", ((MailProtocolServer.Mail)box[0]).Title);
                }
                finally
                {
                    // Removes the 51 letters from both the receiver's inbox and the sender's send
                    // box.
                    OperTests.Sql("DELETE FROM mail WHERE receiverId = @p0", b.UserID);
                    OperTests.Sql("DELETE FROM mailsenderbox WHERE senderId = @p0", a.UserID);
                }
            }
        }

        [Fact]
        public void SendMailRefusesAnEmptyTitleAnUnknownReceiverAndASystemLetter()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                // Each refusal below returns -1: an empty title, an unknown receiver, and a
                // player-sent letter of type System.
                Assert.Equal(-1, Send(a, b.EmperorName, ""));
                Assert.Equal(-1, Send(a, TestPlayers.UniqueName("nobody"), "t"));
                string title = TestPlayers.UniqueName("t");
                Assert.Equal(-1, Send(a, b.EmperorName, title, EnumLetterType.System));
                // The refused System letter was not delivered either.
                Assert.Null(Find(b, 0, title, false));
            }
        }

        [Fact]
        public void SystemLetterOfTheBackOfficeComesOnceIntoTheInbox()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            {
                string title = TestPlayers.UniqueName("s");
                // An empty Receiver, and a time window from one hour before now to one hour after.
                // GMName becomes the letter's sender.
                OperTests.Sql("INSERT INTO systemmail (Receiver, Title, Contents, StartTime, EndTime, SendTime, GMName) " +
                    "VALUES ('', @p0, 'all', NOW() - INTERVAL 1 HOUR, NOW() + INTERVAL 1 HOUR, NOW(), 'staff')", title);
                try
                {
                    MailProtocolServer.Mail? got = Find(a, 0, title);
                    Assert.NotNull(got);
                    Assert.Equal(EnumLetterType.System, got.Value.Type);
                    Assert.Equal("staff", got.Value.Sender);
                    Thread.Sleep(1100);
                    int count = 0;
                    foreach (MailProtocolServer.Mail m in Box(a, 0))
                        if (m.Title == title)
                            count++;
                    // After the pause, the inbox still holds the letter only once.
                    Assert.Equal(1, count);
                }
                finally
                {
                    // The letter is for every player: the other tests' players do not get it.
                    OperTests.Sql("DELETE FROM systemmail WHERE Title = @p0", title);
                }
            }
        }

        [Fact]
        public void AReadLetterIsThereAfterARestart()
        {
            // A separate port and database of its own, so this test can stop and restart its own
            // server.
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_mail");
            string title = TestPlayers.UniqueName("t");
            string loginName;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer a = TestPlayers.New(server.Connect))
                using (TestPlayer b = TestPlayers.New(server.Connect))
                {
                    loginName = b.LoginName;
                    Assert.Equal(0, Send(a, b.EmperorName, title));
                    InStream ins = new InStream();
                    ins.WriteInt(ReadMail);
                    ins.WriteInt(Find(b, 0, title).Value.MailId);
                    ins.WriteInt(0);
                    b.Client.Send(ins);
                    b.Client.Receive(MailContent);
                }
                // A Stop result of 0 is required before the second server starts on the same
                // database.
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            {
                // Only the login name is set. Find and Dispose need nothing more from this
                // TestPlayer.
                using (TestPlayer b = new TestPlayer { LoginName = loginName, Client = server.Connect() })
                {
                    TestPlayers.Expect(b.Client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                    Thread.Sleep(500);
                    // The letter read before the restart is still Read after the server loaded it
                    // from the database again.
                    Assert.Equal(EnumLetterStatus.Read, Find(b, 0, title).Value.Status);
                }
                server.Stop();
            }
        }
    }
}
