/*
 * Drives the game server's GM and pay-server requests end to end over real client connections and
 * checks both the replies and what other sessions receive. Each test signs in a fresh GM through
 * Gm, which registers an account, adds its login name to gmuser and logs in, and usually creates
 * an ordinary player alongside it. Requests are built by Request as an id followed by fields
 * written through a callback. Ask sends a request and expects one of the given reply ids, and
 * FailCode returns the failure code for an expected fail reply. GmRestartTests runs its own server
 * process and database to show GM changes survive a stop and start.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using FengShenServer;
using GmProtocolServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The GM tool's and the pay server's requests, sent from a session signed in with a GM
    /// account made as the README tells an operator (a login name in gmuser).
    /// </summary>
    [Collection("server")]
    public class GmTests
    {
        /// <summary>
        /// Shared server from the "server" xUnit collection, injected through the constructor, so
        /// every test here talks to the same running server and database.
        /// </summary>
        private readonly ServerFixture _server;

        public GmTests(ServerFixture server)
        {
            _server = server;
        }

        // Request ids (GmProtocolServer.METHOD).
        internal const int SetShutDown = 1903296225, GetShutDown = -2007718770, SendBulletin = 1942683364, GetBulletins = -1705161181,
            RemoveBulletin = 825513368, InstantBulletin = 32833439, ForbidChat = -293588644, CancelForbid = 1647274932,
            SendMail = -1741384396, KickOff = 19240985, OnePlayerRecharge = 372437796, QueryArmy = 151886534,
            CallbackArmy = -769322453, CallbackGeneral = 47340682, ReloadGoods = 1452557529, ReloadDirtyWords = -1783822517,
            DelOffline = -496485772, DelOutTime = -1755277891, PresendGoods = -794240852, PresendGoods2 = 1048092680,
            QueryConsume = 1669076272, SetConsume = -1966509981, QueryGeneral = 1268744953, QueryEmperor = 2121804887,
            UpdateQuest = 1718146870, ReleaseCaptive = -18922931, UpdateReputation = 1121884718, GuildReputation = 1865108887,
            RechargeMoney = 900821145, RechargeGift = -1337295983, PresentGoods = -794241380, CheckAccount = -179488910,
            PingPay = -1907717530;
        /// <summary>
        /// Reply and request ids used here that are not taken from MsgCode: world chat and its two
        /// answers, and the mail notice sent to the receiving player.
        /// </summary>
        internal const int WorldChat = -1428840339, WorldChatOK = 689637671, WorldChatFail = 883281424, MailNotify = 708157572;
        /// <summary>
        /// Pushes seen by ordinary players rather than by the GM: the shutdown notice, the
        /// chat-channel bulletin and the recharge result.
        /// </summary>
        internal const int ServerShutDown = 343198051, ChatBulletin = -989917223, RechargeAccept = 1092935811;

        private static TestClient Gm(ServerFixture server)
        {
            // Binds the helper below to the shared fixture's connect function and database.
            return Gm(server.Connect, ServerFixture.Database);
        }

        /// <summary>
        /// A new account, made a GM in the server's database (its login name in gmuser), signed in.
        /// </summary>
        internal static TestClient Gm(Func<TestClient> connect, string database)
        {
            // Each call opens its own connection, so a GM session never shares a socket with the
            // player it acts on.
            TestClient gm = connect();
            string name = TestPlayers.UniqueName("gm");
            TestPlayers.Expect(gm, TestPlayers.Register(name, TestPlayers.Password), TestPlayers.RegisterOK, TestPlayers.RegisterFail);
            // Inserted between registering and signing in, so the account is already in gmuser
            // when the session logs in; the registered account must exist first for the login to
            // succeed.
            ServerProcess.Sql(database, "INSERT INTO gmuser (loginname) VALUES ('" + name + "')");
            TestPlayers.Expect(gm, TestPlayers.Login(name, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
            return gm;
        }

        /// <summary>
        /// Thin wrapper over OperTests.Ask that drops the id it reports through its out parameter,
        /// for callers that only want the reply body.
        /// </summary>
        internal static OutStream Ask(TestClient client, int request, Action<InStream> fields, params int[] replies)
        {
            int id;
            return OperTests.Ask(client, request, fields, out id, replies);
        }

        /// <summary>
        /// Casts the MsgCode pair to ints for OperTests.FailCode, so call sites can name the ok and
        /// fail replies by enum.
        /// </summary>
        private static int FailCode(TestClient client, int request, Action<InStream> fields, MsgCode ok, MsgCode fail)
        {
            return OperTests.FailCode(client, request, fields, (int)ok, (int)fail);
        }

        [Fact]
        public void ASessionWithoutAGmAccountIsRefused()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // An ordinary player's session gets failure code 1 for a bulletin, the same code a
                // non-GM gets below.
                Assert.Equal(1, FailCode(p.Client, SendBulletin, s => { s.WriteString("x"); s.WriteString(""); s.WriteString(""); s.WriteInt(0); }, MsgCode.SendBulletinOK, MsgCode.SendBulletinFail));
                // KickOff is also refused with code 1 from a non-GM session, even when the target
                // is the caller's own emperor.
                Assert.Equal(1, FailCode(p.Client, KickOff, s => s.WriteString(p.EmperorName), MsgCode.KickOffOK, MsgCode.KickOffFail));
            }
        }

        [Fact]
        public void TheShippedDatabaseHasNoGmAccount()
        {
            using (TestClient client = _server.Connect())
            {
                // Tries a login named "gm" with a lowercase hex MD5 password hash; whichever login
                // reply arrives is discarded, because the test only cares that the session is not
                // treated as a GM afterwards.
                client.Send(TestPlayers.Login("gm", Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("gamemaster"))).ToLower()));
                client.Receive(out _, TestPlayers.LoginOK, TestPlayers.LoginFail);
                // Code 1 here, as for an ordinary session, shows the shipped database grants no GM
                // rights to that login.
                Assert.Equal(1, FailCode(client, SendBulletin, s => { s.WriteString("x"); s.WriteString(""); s.WriteString(""); s.WriteInt(0); }, MsgCode.SendBulletinOK, MsgCode.SendBulletinFail));
            }
        }

        [Fact]
        public void SetShutDownTimeTellsThePlayersGetReadsItBackAndEmptyCallsItOff()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // One day ahead in local time, formatted to whole seconds in the layout the server
                // accepts.
                string time = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
                OutStream ok = Ask(gm, SetShutDown, s => s.WriteString(time), (int)MsgCode.SetServerShutDownTimeOK);
                Assert.Equal(time, ok.ReadString());
                // The second field is a seconds countdown to the shutdown: one day is 86400 s, and
                // the lower bound leaves 400 s for the fractional second dropped by formatting and
                // for test delay.
                Assert.InRange(ok.ReadInt(), 86000, 86400);
                // Every online player is told of the new shutdown time, not just the GM.
                OutStream told = p.Client.Receive(ServerShutDown);
                Assert.Equal(time, told.ReadString());
                Assert.Equal(time, Ask(gm, GetShutDown, s => { }, (int)MsgCode.GetServerShutDownTimeOK).ReadString());
                // An empty time cancels the shutdown; the reply echoes the empty string and the
                // following Get confirms it.
                Assert.Equal("", Ask(gm, SetShutDown, s => s.WriteString(""), (int)MsgCode.SetServerShutDownTimeOK).ReadString());
                Assert.Equal("", Ask(gm, GetShutDown, s => { }, (int)MsgCode.GetServerShutDownTimeOK).ReadString());
                // Code 2 covers both a time in the past and text that is not a date at all.
                Assert.Equal(2, FailCode(gm, SetShutDown, s => s.WriteString("2000-01-01 00:00:00"), MsgCode.SetServerShutDownTimeOK, MsgCode.SetServerShutDownTimeFail));
                Assert.Equal(2, FailCode(gm, SetShutDown, s => s.WriteString("soon"), MsgCode.SetServerShutDownTimeOK, MsgCode.SetServerShutDownTimeFail));
            }
        }

        [Fact]
        public void BulletinsAreIssuedListedAndRemoved()
        {
            using (TestClient gm = Gm(_server))
            {
                string text = TestPlayers.UniqueName("b");
                // Fields in order: the bulletin text, an empty string, an end time one day ahead,
                // then an int.
                OutStream ok = Ask(gm, SendBulletin, s => { s.WriteString(text); s.WriteString(""); s.WriteString(DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss")); s.WriteInt(600); }, (int)MsgCode.SendBulletinOK);
                PtBulletinInfo bulletin;
                PtBulletinInfo.Read(ok, out bulletin);
                Assert.Equal(text, bulletin.Context);
                // Only the prefix is checked because the GM's full name comes from UniqueName with
                // the "gm" prefix in Gm.
                Assert.StartsWith("gm", bulletin.IssueGm);
                PtBulletinList list;
                // Read from the same session right after issuing, so the new id must already be
                // listed.
                PtBulletinList.Read(Ask(gm, GetBulletins, s => { }, (int)MsgCode.SendBulletinList), out list);
                Assert.Contains(list.ToArray(), b => ((PtBulletinInfo)b).BulletinID == bulletin.BulletinID);
                // A successful removal echoes the removed bulletin's id.
                Assert.Equal(bulletin.BulletinID, Ask(gm, RemoveBulletin, s => s.WriteInt(bulletin.BulletinID), (int)MsgCode.RemoveBulletinOK).ReadInt());
                // Removing the same id again yields code 4, so a removed bulletin stays gone.
                Assert.Equal(4, FailCode(gm, RemoveBulletin, s => s.WriteInt(bulletin.BulletinID), MsgCode.RemoveBulletinOK, MsgCode.RemoveBulletinFail));
                // Whitespace-only text is refused with code 3.
                Assert.Equal(3, FailCode(gm, SendBulletin, s => { s.WriteString(" "); s.WriteString(""); s.WriteString(""); s.WriteInt(0); }, MsgCode.SendBulletinOK, MsgCode.SendBulletinFail));
                // A date-only end time in the past gives code 2, the same code SetShutDown uses
                // for a past time.
                Assert.Equal(2, FailCode(gm, SendBulletin, s => { s.WriteString("x"); s.WriteString(""); s.WriteString("2000-01-01"); s.WriteInt(0); }, MsgCode.SendBulletinOK, MsgCode.SendBulletinFail));
            }
        }

        [Fact]
        public void InstantBulletinReachesThePlayersOnline()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string text = TestPlayers.UniqueName("i");
                Ask(gm, InstantBulletin, s => s.WriteString(text), (int)MsgCode.SendInstantBulletinOK);
                // The instant bulletin arrives as a chat-bulletin push with a leading int of 1
                // ahead of the text.
                OutStream os = p.Client.Receive(ChatBulletin);
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(text, os.ReadString());
                // Empty text fails with code 3, matching the whitespace case of SendBulletin.
                Assert.Equal(3, FailCode(gm, InstantBulletin, s => s.WriteString(""), MsgCode.SendInstantBulletinOK, MsgCode.SendInstantBulletinFail));
            }
        }

        [Fact]
        public void ForbidChatSilencesThePlayerAndCancelLiftsIt()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                OutStream ok = Ask(gm, ForbidChat, s => { s.WriteString(p.EmperorName); s.WriteInt(30); }, (int)MsgCode.ForbidChatOK);
                Assert.Equal(p.EmperorName, ok.ReadString());
                // The silenced player receives a push carrying the 30 that was sent as the ban's
                // length.
                Assert.Equal(30, p.Client.Receive((int)MsgCode.ForbidedChat).ReadInt());
                // While the ban holds, world chat from that player fails with code 2.
                Assert.Equal(2, OperTests.FailCode(p.Client, WorldChat, s => s.WriteString("hi"), WorldChatOK, WorldChatFail));
                // The ban is kept on the account: signed in again, the player is still silent.
                p.Client.Send(Request(TestPlayers.LogoutRequest, s => { }));
                using (TestClient again = _server.Connect())
                {
                    // A new connection logs in with the same account, so the ban must come from
                    // stored state rather than the old session.
                    TestPlayers.Expect(again, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                    Assert.Equal(2, OperTests.FailCode(again, WorldChat, s => s.WriteString("hi"), WorldChatOK, WorldChatFail));
                    // Lifting the ban echoes the emperor name, after which the next world chat
                    // succeeds.
                    Assert.Equal(p.EmperorName, Ask(gm, CancelForbid, s => s.WriteString(p.EmperorName), (int)MsgCode.CancelForbidChatOK).ReadString());
                    Ask(again, WorldChat, s => s.WriteString("hi"), WorldChatOK);
                }
                // An unknown emperor name gives code 5 for ForbidChat, and an empty name gives the
                // same code for CancelForbid.
                Assert.Equal(5, FailCode(gm, ForbidChat, s => { s.WriteString("nobody-" + p.EmperorName); s.WriteInt(30); }, MsgCode.ForbidChatOK, MsgCode.ForbidChatFail));
                // A ban length of 0 is refused with code 7.
                Assert.Equal(7, FailCode(gm, ForbidChat, s => { s.WriteString(p.EmperorName); s.WriteInt(0); }, MsgCode.ForbidChatOK, MsgCode.ForbidChatFail));
                Assert.Equal(5, FailCode(gm, CancelForbid, s => s.WriteString(""), MsgCode.CancelForbidChatOK, MsgCode.CancelForbidChatFail));
            }
        }

        [Fact]
        public void GmMailGoesToAnEmperorOnly()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Local builder for mail fields: sender "System", receiver, title and a fixed
                // body.
                Action<InStream> mail(string receiver, string title) => s => { s.WriteString("System"); s.WriteString(receiver); s.WriteString(title); s.WriteString("content"); };
                // Result 0 means delivered; the receiving player gets a mail notice carrying 1.
                Assert.Equal(0, Ask(gm, SendMail, mail(p.EmperorName, "hello"), (int)MsgCode.GMSendMailResult).ReadInt());
                Assert.Equal(1, p.Client.Receive(MailNotify).ReadInt());
                // Both an unknown receiver and an empty title come back as -1 in the same result
                // reply rather than a separate fail message.
                Assert.Equal(-1, Ask(gm, SendMail, mail("nobody-" + p.EmperorName, "hello"), (int)MsgCode.GMSendMailResult).ReadInt());
                Assert.Equal(-1, Ask(gm, SendMail, mail(p.EmperorName, ""), (int)MsgCode.GMSendMailResult).ReadInt());
            }
        }

        [Fact]
        public void KickOffClosesThePlayersSession()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Assert.Equal(p.EmperorName, Ask(gm, KickOff, s => s.WriteString(p.EmperorName), (int)MsgCode.KickOffOK).ReadString());
                // The kicked player's own connection receives the KickedOff push.
                p.Client.Receive((int)MsgCode.KickedOff);
                // Kicking the same emperor again gives code 6, distinct from code 5 for a name
                // that does not exist.
                Assert.Equal(6, FailCode(gm, KickOff, s => s.WriteString(p.EmperorName), MsgCode.KickOffOK, MsgCode.KickOffFail));
                Assert.Equal(5, FailCode(gm, KickOff, s => s.WriteString("nobody-" + p.EmperorName), MsgCode.KickOffOK, MsgCode.KickOffFail));
            }
        }

        [Fact]
        public void GmRechargeCreditsMoneyAndGiftToThePlayer()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // The GM is not sent a reply here; the effect is read from the recharge push on
                // the player's session.
                gm.Send(Request(OnePlayerRecharge, s => { s.WriteString(p.LoginName); s.WriteInt(100); s.WriteInt(5); }));
                OutStream first = p.Client.Receive(RechargeAccept);
                // The first push gives the running totals of money and gift after one recharge of
                // 100 and 5.
                int money = first.ReadInt(), gift = first.ReadInt();
                gm.Send(Request(OnePlayerRecharge, s => { s.WriteString(p.LoginName); s.WriteInt(100); s.WriteInt(5); }));
                OutStream second = p.Client.Receive(RechargeAccept);
                // Comparing the second push with the first, instead of with fixed values, keeps
                // the check independent of the starting balance: if the first shows 1100 money,
                // the second must show 1200.
                Assert.Equal(money + 100, second.ReadInt());
                Assert.Equal(gift + 5, second.ReadInt());
            }
        }

        internal static InStream Request(int id, Action<InStream> fields)
        {
            InStream ins = new InStream();
            // The request id is always written first, then the fields in the order the callback
            // writes them.
            ins.WriteInt(id);
            fields(ins);
            return ins;
        }

        /// <summary>
        /// Pay-server order fields: source "web", order id, account, amount and a session value of
        /// 77 that the reply must echo.
        /// </summary>
        private static Action<InStream> Order(string order, string account, int amount) => s => { s.WriteString("web"); s.WriteString(order); s.WriteString(account); s.WriteInt(amount); s.WriteInt(77); };

        /// <summary>
        /// The status of the pay reply (from, order, status, web session).
        /// </summary>
        private static int PayStatus(TestClient gm, int request, Action<InStream> fields, MsgCode reply, string order)
        {
            OutStream os = Ask(gm, request, fields, (int)reply);
            Assert.Equal("web", os.ReadString());
            Assert.Equal(order, os.ReadString());
            // Status sits between the echoed order id and the echoed session value; the
            // surrounding asserts pin the layout.
            int status = os.ReadInt();
            Assert.Equal(77, os.ReadInt());
            return status;
        }

        [Fact]
        public void PayServerOrdersCreditTheAccountOnce()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string order = TestPlayers.UniqueName("o");
                Assert.Equal(0, PayStatus(gm, RechargeMoney, Order(order, p.LoginName, 50), MsgCode.RechargeMoney, order));
                // A successful money order pushes the new totals to the online player; only the
                // money value is kept.
                int money = p.Client.Receive(RechargeAccept).ReadInt();
                // The same order id a second time gets status 2 and is not credited again.
                Assert.Equal(2, PayStatus(gm, RechargeMoney, Order(order, p.LoginName, 50), MsgCode.RechargeMoney, order));
                // Status 1 for an unknown account, and status 3 below for a zero amount, each
                // under a fresh order id.
                Assert.Equal(1, PayStatus(gm, RechargeMoney, Order(order + "x", "nobody-" + p.LoginName, 50), MsgCode.RechargeMoney, order + "x"));
                Assert.Equal(3, PayStatus(gm, RechargeMoney, Order(order + "y", p.LoginName, 0), MsgCode.RechargeMoney, order + "y"));
                // A gift order may reuse the id already taken by the money order and still succeed
                // with status 0.
                Assert.Equal(0, PayStatus(gm, RechargeGift, Order(order, p.LoginName, 7), MsgCode.RechargeGift, order));
                OutStream accept = p.Client.Receive(RechargeAccept);
                // The gift leaves money unchanged and raises the gift total to at least the 7 just
                // sent.
                Assert.Equal(money, accept.ReadInt());
                Assert.True(accept.ReadInt() >= 7);
            }
        }

        [Fact]
        public void PresentedGoodsGoIntoTheAccountsBag()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                string order = TestPlayers.UniqueName("g");
                // Present fields: source "web", order id, account, a goods spec as "id=count", and
                // the echoed session value.
                Action<InStream> present(string goods) => s => { s.WriteString("web"); s.WriteString(order); s.WriteString(p.LoginName); s.WriteString(goods); s.WriteInt(77); };
                Assert.Equal(0, PayStatus(gm, PresentGoods, present("9001=2"), MsgCode.PresentGoods, order));
                // A goods id the server does not know gives status 4.
                Assert.Equal(4, PayStatus(gm, PresentGoods, present("999999=1"), MsgCode.PresentGoods, order));

                // The GM form replies with the account and the goods id and count parsed from the
                // spec, here 9001 and 3.
                OutStream ok = Ask(gm, PresendGoods, s => { s.WriteString(p.LoginName); s.WriteString("9001=3"); }, (int)MsgCode.PresentGoodsByAccountOK);
                Assert.Equal(p.LoginName, ok.ReadString());
                Assert.Equal(9001, ok.ReadInt());
                Assert.Equal(3, ok.ReadInt());
                // A count of 0 in the spec is refused with code 13.
                Assert.Equal(13, FailCode(gm, PresendGoods, s => { s.WriteString(p.LoginName); s.WriteString("9001=0"); }, MsgCode.PresentGoodsByAccountOK, MsgCode.PresentGoodsByAccountFail));
                Ask(gm, PresendGoods2, s => { s.WriteString(p.LoginName); s.WriteString("9001=1"); }, (int)MsgCode.PresentGoodsByAccount2OK);
                // The second GM form refuses an unknown account with code 1.
                Assert.Equal(1, FailCode(gm, PresendGoods2, s => { s.WriteString("nobody-" + p.LoginName); s.WriteString("9001=1"); }, MsgCode.PresentGoodsByAccount2OK, MsgCode.PresentGoodsByAccount2Fail));
            }
        }

        [Fact]
        public void PresentedGoodsAreAddedOnceToTheBagOfAPlayerOnline()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Ask(gm, PresendGoods, s => { s.WriteString(p.LoginName); s.WriteString("9001=2"); }, (int)MsgCode.PresentGoodsByAccountOK);
                Ask(gm, PresendGoods2, s => { s.WriteString(p.LoginName); s.WriteString("9001=1"); }, (int)MsgCode.PresentGoodsByAccount2OK);
                Ask(gm, PresendGoods, s => { s.WriteString(p.LoginName); s.WriteString("9001=1"); }, (int)MsgCode.PresentGoodsByAccountOK);
                // The three grants of 2, 1 and 1 must give exactly 2 + 1 + 1 = 4 in the online
                // player's bag, so no grant is dropped or counted twice.
                Assert.Equal(4, MallTests.Bag(p)[9001]);
            }
        }

        [Fact]
        public void CheckAccountAndPingAnswerFromThisServer()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // CheckAccount echoes the account and the trailing 9, with status 0 between them
                // for an existing account.
                OutStream os = Ask(gm, CheckAccount, s => { s.WriteString(p.LoginName); s.WriteInt(9); }, (int)MsgCode.CheckAccount);
                Assert.Equal(p.LoginName, os.ReadString());
                Assert.Equal(0, os.ReadInt());
                Assert.Equal(9, os.ReadInt());
                os = Ask(gm, CheckAccount, s => { s.WriteString("nobody-" + p.LoginName); s.WriteInt(9); }, (int)MsgCode.CheckAccount);
                os.ReadString();
                // An unknown account gets status 1; the echoed name before it is skipped.
                Assert.Equal(1, os.ReadInt());
                // Ping has no fields; receiving its reply is the whole check.
                Ask(gm, PingPay, s => { }, (int)MsgCode.PingPayServer);
            }
        }

        [Fact]
        public void ReloadsAndTheWorldChatGoodsSwitch()
        {
            using (TestClient gm = Gm(_server))
            {
                Ask(gm, ReloadGoods, s => { }, (int)MsgCode.ReloadGoodsOK);
                Ask(gm, ReloadDirtyWords, s => { }, (int)MsgCode.ReloadDirtyWordsOK);
                Ask(gm, UpdateQuest, s => s.WriteString("gm"), (int)MsgCode.GmUpdateQuestOK);
                // Both setting and querying return the switch's current value, so the set replies
                // echo true and then false.
                Assert.True(Ask(gm, SetConsume, s => s.WriteBool(true), (int)MsgCode.SetConsumeGoodsInWorldChatOK).ReadBool());
                Assert.True(Ask(gm, QueryConsume, s => { }, (int)MsgCode.QueryConsumeGoodsInWorldChatOK).ReadBool());
                Assert.False(Ask(gm, SetConsume, s => s.WriteBool(false), (int)MsgCode.SetConsumeGoodsInWorldChatOK).ReadBool());
                Assert.False(Ask(gm, QueryConsume, s => { }, (int)MsgCode.QueryConsumeGoodsInWorldChatOK).ReadBool());
                // The report clean-ups have no reply: the session still answers after them.
                gm.Send(Request(DelOffline, s => s.WriteFloat(30)));
                gm.Send(Request(DelOutTime, s => s.WriteFloat(30)));
                Ask(gm, PingPay, s => { }, (int)MsgCode.PingPayServer);
            }
        }

        [Fact]
        public void QueriesShowTheEmperorHisCitiesGeneralsAndArmies()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                OutStream os = Ask(gm, QueryEmperor, s => s.WriteString(p.EmperorName), (int)MsgCode.GmQueryEmperorOK);
                PtEmperorInfo emperor;
                // The emperor reply carries the emperor's info followed by the city list in the
                // same stream.
                PtEmperorInfo.Read(os, out emperor);
                Assert.Equal(p.UserID, emperor.UserID);
                PtCityList cities;
                PtCityList.Read(os, out cities);
                // A new player has exactly one city, has at least one general, and has no armies
                // out yet.
                Assert.Single(cities);

                os = Ask(gm, QueryGeneral, s => s.WriteString(p.EmperorName), (int)MsgCode.GmQueryGeneralOK);
                Assert.Equal(p.EmperorName, os.ReadString());
                PtGeneralList generals;
                PtGeneralList.Read(os, out generals);
                Assert.NotEmpty(generals);
                // The first general's name is kept for the callback and release attempts below.
                string general = ((PtGeneralInfo)generals[0]).Name;

                os = Ask(gm, QueryArmy, s => s.WriteString(p.EmperorName), (int)MsgCode.GmQueryArmyOK);
                Assert.Equal(p.EmperorName, os.ReadString());
                PtArmyList armies;
                PtArmyList.Read(os, out armies);
                Assert.Empty(armies);

                // A general at home has no army to call back; unknown names are refused.
                Assert.Equal(11, FailCode(gm, CallbackGeneral, s => { s.WriteString(p.EmperorName); s.WriteString(general); }, MsgCode.GmCallbackGeneralOK, MsgCode.GmCallbackGeneralFail));
                Assert.Equal(10, FailCode(gm, CallbackGeneral, s => { s.WriteString(p.EmperorName); s.WriteString("nobody"); }, MsgCode.GmCallbackGeneralOK, MsgCode.GmCallbackGeneralFail));
                // An army id that does not exist gives code 8.
                Assert.Equal(8, FailCode(gm, CallbackArmy, s => { s.WriteString("no-army"); s.WriteBool(true); }, MsgCode.GmCallbackArmyOK, MsgCode.GmCallbackArmyFail));
                // Release of a general who is not a captive comes back as a fail reply with a text
                // message, not a code.
                Assert.Equal("No such captive general.", Ask(gm, ReleaseCaptive, s => { s.WriteString(p.EmperorName); s.WriteString(general); }, (int)MsgCode.GmReleaseCaptiveGeneralFail).ReadString());
                // All three queries refuse an unknown emperor with code 5; the fail reply id is
                // picked for each request.
                foreach (int request in new[] { QueryEmperor, QueryGeneral, QueryArmy })
                    Assert.Equal(5, OperTests.FailCode(gm, request, s => s.WriteString("nobody-" + p.EmperorName), 0,
                        request == QueryEmperor ? (int)MsgCode.GmQueryEmperorFail : request == QueryGeneral ? (int)MsgCode.GmQueryGeneralFail : (int)MsgCode.GmQueryArmyFail));
            }
        }

        [Fact]
        public void AnArmyOnItsWayIsListedAndCalledBackOnce()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MapPosInfo target = ArmyTests.Beside(p);
                // The player's own session sends a request with its city and the target tile
                // beside it; the reply starts with an int that is skipped, followed by the army's
                // info.
                OutStream os = TestPlayers.Expect(p.Client, Request(-1977919485, s => { s.WriteInt(p.CityID); s.WriteInt(target.X); s.WriteInt(target.Y); }), -763352347, -1220748478);
                os.ReadInt();
                PtArmyInfo spy;
                PtArmyInfo.Read(os, out spy);

                os = Ask(gm, QueryArmy, s => s.WriteString(p.EmperorName), (int)MsgCode.GmQueryArmyOK);
                os.ReadString();
                PtArmyList armies;
                PtArmyList.Read(os, out armies);
                // The army just sent must appear in the GM's army list for that emperor.
                Assert.Contains(armies.ToArray(), a => ((PtArmyInfo)a).ArmyID == spy.ArmyID);
                // The first callback echoes the army id.
                Assert.Equal(spy.ArmyID, Ask(gm, CallbackArmy, s => { s.WriteString(spy.ArmyID); s.WriteBool(false); }, (int)MsgCode.GmCallbackArmyOK).ReadString());
                // A second callback of the same army gives code 9.
                Assert.Equal(9, FailCode(gm, CallbackArmy, s => { s.WriteString(spy.ArmyID); s.WriteBool(true); }, MsgCode.GmCallbackArmyOK, MsgCode.GmCallbackArmyFail));
            }
        }

        [Fact]
        public void ReputationIsAddedAndTheGuildListIsFilledIn()
        {
            using (TestClient gm = Gm(_server))
            using (TestPlayer p = TestPlayers.New(_server))
            {
                PtEmperorInfo before, after;
                PtEmperorInfo.Read(Ask(gm, QueryEmperor, s => s.WriteString(p.EmperorName), (int)MsgCode.GmQueryEmperorOK), out before);
                PtContentionEmperorList list = new PtContentionEmperorList();
                // The rise is asserted to be exactly AddReputation, 25, even with AddPercent set
                // to 10.
                list.Add(new PtContentionEmperorInfo { UserID = p.UserID, EmperorName = p.EmperorName, GuildId = 0, AddPercent = 10, AddReputation = 25 });
                // No reply is awaited; the query that follows on the same session reads the change
                // back.
                gm.Send(Request(UpdateReputation, s => PtContentionEmperorList.Write(s, list)));
                PtEmperorInfo.Read(Ask(gm, QueryEmperor, s => s.WriteString(p.EmperorName), (int)MsgCode.GmQueryEmperorOK), out after);
                // Reputation comes back as a string and is compared as a long.
                Assert.Equal(long.Parse(before.Reputation) + 25, long.Parse(after.Reputation));

                PtGuildReputationList reputations = new PtGuildReputationList();
                // Placeholder values of -1 are sent for guild and reputation to see what the
                // server puts in their place.
                reputations.Add(new PtGuildReputationInfo { UserID = p.UserID, LoginName = p.LoginName, GuildReputation = -1, GuildId = -1 });
                PtOverTimeGuildUserList users = new PtOverTimeGuildUserList();
                users.Add(new PtOverTimeGuildUserInfo { UserID = p.UserID, GuildId = -1, GuildName = "?", CreateTime = "" });
                OutStream os = Ask(gm, GuildReputation, s => { PtGuildReputationList.Write(s, reputations); PtOverTimeGuildUserList.Write(s, users); }, (int)MsgCode.GetGuildReputationList);
                PtGuildReputationList gotReputations;
                PtGuildReputationList.Read(os, out gotReputations);
                PtGuildReputationInfo got = (PtGuildReputationInfo)gotReputations[0];
                // A player without a guild comes back with 0 for both guild id and guild
                // reputation, and an empty guild name, whatever the request carried.
                Assert.Equal(0, got.GuildId);
                Assert.Equal(0, got.GuildReputation);
                PtOverTimeGuildUserList gotUsers;
                PtOverTimeGuildUserList.Read(os, out gotUsers);
                Assert.Equal("", ((PtOverTimeGuildUserInfo)gotUsers[0]).GuildName);
            }
        }
    }

    /// <summary>
    /// What the GM changes is saved: a second start of the server (a process of its own) still has it.
    /// </summary>
    public class GmRestartTests
    {
        [Fact]
        public void MoneyBulletinReputationAndChatBanOutliveARestart()
        {
            // A free port and a database of its own keep this test away from the shared fixture's
            // server.
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_gmrestart");
            string loginName, emperorName, text = TestPlayers.UniqueName("b");
            int money, bulletinID;
            long reputation;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                using (TestClient gm = GmTests.Gm(server.Connect, database))
                {
                    loginName = p.LoginName;
                    emperorName = p.EmperorName;
                    gm.Send(GmTests.Request(GmTests.OnePlayerRecharge, s => { s.WriteString(p.LoginName); s.WriteInt(40); s.WriteInt(0); }));
                    // The total read from the push is what the later login must report after the
                    // restart.
                    money = p.Client.Receive(GmTests.RechargeAccept).ReadInt();
                    PtBulletinInfo bulletin;
                    PtBulletinInfo.Read(GmTests.Ask(gm, GmTests.SendBulletin, s => { s.WriteString(text); s.WriteString(""); s.WriteString(DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss")); s.WriteInt(0); }, (int)MsgCode.SendBulletinOK), out bulletin);
                    bulletinID = bulletin.BulletinID;
                    PtContentionEmperorList list = new PtContentionEmperorList();
                    list.Add(new PtContentionEmperorInfo { UserID = p.UserID, EmperorName = p.EmperorName, AddReputation = 25 });
                    gm.Send(GmTests.Request(GmTests.UpdateReputation, s => PtContentionEmperorList.Write(s, list)));
                    PtEmperorInfo emperor;
                    PtEmperorInfo.Read(GmTests.Ask(gm, GmTests.QueryEmperor, s => s.WriteString(p.EmperorName), (int)MsgCode.GmQueryEmperorOK), out emperor);
                    // Reputation is read back after the update so the restart check compares
                    // against the value the server actually stored.
                    reputation = long.Parse(emperor.Reputation);
                    // A 60 ban, long enough to still hold when the player logs in after the
                    // restart.
                    GmTests.Ask(gm, GmTests.ForbidChat, s => { s.WriteString(p.EmperorName); s.WriteInt(60); }, (int)MsgCode.ForbidChatOK);
                }
                // Stop must end the process with exit code 0 before the second start reuses the
                // port and database.
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestClient gm = GmTests.Gm(server.Connect, database))
            using (TestClient client = server.Connect())
            {
                PtBulletinList bulletins;
                PtBulletinList.Read(GmTests.Ask(gm, GmTests.GetBulletins, s => { }, (int)MsgCode.SendBulletinList), out bulletins);
                // The bulletin must match on both id and text after the restart.
                Assert.Contains(bulletins.ToArray(), b => ((PtBulletinInfo)b).BulletinID == bulletinID && ((PtBulletinInfo)b).Context == text);
                PtEmperorInfo emperor;
                PtEmperorInfo.Read(GmTests.Ask(gm, GmTests.QueryEmperor, s => s.WriteString(emperorName), (int)MsgCode.GmQueryEmperorOK), out emperor);
                Assert.Equal(reputation, long.Parse(emperor.Reputation));

                PtPlayerInfo player;
                PtPlayerInfo.Read(TestPlayers.Expect(client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail), out player);
                // The login reply's player info carries the money total the server stored before
                // it stopped.
                Assert.Equal(money, player.Money);
                // World chat still fails with code 2, so the ban was stored and reloaded with the
                // account.
                Assert.Equal(2, OperTests.FailCode(client, GmTests.WorldChat, s => s.WriteString("hi"), GmTests.WorldChatOK, GmTests.WorldChatFail));
                server.Stop();
            }
        }
    }
}
