/*
 * Drives quest and online-reward requests through test players on the shared server, checking both
 * the replies and, through SQL, the saved rows. Listed and Complete wrap the list and completion
 * round trips. Relogin drops a player's connection and logs the same account in again, so the
 * tests can tell whether the server kept a change after the session ended. One test adds quest 900
 * to the tables and has a GM request make the server take it up. In its finally block it deletes
 * those rows and sends the same request again.
 */
using System;
using System.Threading;
using QuestProtocolServer;
using VirtualWorld;
using Xunit;
using Mall = FengShenProtocolServer.MallCallback.EnumProtocol;

namespace GameServer.Tests
{
    /// <summary>
    /// The quest requests: the seed newbie quest 1 ("First steps": always done, 10 gift
    /// certificates) and the five online-time rewards of a player who logs in with an emperor.
    /// </summary>
    [Collection("server")]
    public class QuestTests
    {
        /// <summary>
        /// Request ids written as the first int of each outgoing stream.
        /// </summary>
        private const int GetQuests = 1517014669, GetFinishQuests = -1006202202, CompleteQuest = 827621631,
            CompleteHortation = 126796925, GetHortation = 1396615082;
        /// <summary>
        /// Reply ids passed to Receive to pick the matching answer.
        /// </summary>
        private const int GetQuestsResult = 1595395802, GetQuestsList = -2041875134, CompleteQuestResult = -1028899702,
            RspRewardList = 911140142, GetHortationResult = -677239442,
            CompleteHortationResult = -1247093435;

        private readonly ServerFixture _server;

        public QuestTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Sends a quest-list request for one quest type and reports whether questId is in the
        /// returned list. The type defaults to Newbie, where the seed quest 1 lives.
        /// </summary>
        private static bool Listed(TestPlayer p, int questId, EnumQuestType type = EnumQuestType.Newbie)
        {
            InStream ins = new InStream();
            ins.WriteInt(GetQuests);
            METHOD.EnumQuestType_Write(ins, type);
            p.Client.Send(ins);
            QuestList list;
            QuestList.Read(p.Client.Receive(GetQuestsResult), out list);
            foreach (Quest q in list)
                if (q.QuestId == questId)
                    return true;
            return false;
        }

        /// <summary>
        /// Sends a completion request and returns the result code the server gives: 0 on success
        /// and -1 for a quest already finished or unknown. The quest id that follows the code must
        /// echo the one sent.
        /// </summary>
        private static int Complete(TestPlayer p, int questId)
        {
            InStream ins = new InStream();
            ins.WriteInt(CompleteQuest);
            ins.WriteInt(questId);
            p.Client.Send(ins);
            OutStream os = p.Client.Receive(CompleteQuestResult);
            int result = os.ReadInt();
            Assert.Equal(questId, os.ReadInt());
            return result;
        }

        /// <summary>
        /// The old player is disposed first, then a new TestPlayer with the same login, user,
        /// emperor and city is connected and logged in. The second-long pause before returning
        /// keeps the next request over a second apart from the login, the spacing ReportTests.Page
        /// also waits out.
        /// </summary>
        private TestPlayer Relogin(TestPlayer p)
        {
            p.Dispose();
            TestPlayer q = new TestPlayer { LoginName = p.LoginName, UserID = p.UserID, EmperorName = p.EmperorName, CityID = p.CityID };
            q.Client = _server.Connect();
            TestPlayers.Expect(q.Client, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
            Thread.Sleep(1100);
            return q;
        }

        [Fact]
        public void NewbieQuestIsCompletedOnceWithItsRewardAndStaysFinished()
        {
            TestPlayer p = TestPlayers.New(_server);
            try
            {
                Thread.Sleep(300);
                Assert.True(Listed(p, 1));

                InStream ins = new InStream();
                ins.WriteInt(CompleteQuest);
                ins.WriteInt(1);
                p.Client.Send(ins);
                RewardList rewards;
                // The reward list is read before the completion result, because the test expects
                // the single gift reward to come in its own reply.
                RewardList.Read(p.Client.Receive(RspRewardList), out rewards);
                Reward gift = (Reward)Assert.Single(rewards);
                Assert.Equal(EnumRewardType.Gift, gift.Type);
                // The gift value "10:" matches the 10 gift certificates quest 1 gives.
                Assert.Equal("10:", gift.Value);
                OutStream os = p.Client.Receive(CompleteQuestResult);
                // Result 0, then the id 1 of the completed quest.
                Assert.Equal(0, os.ReadInt());
                Assert.Equal(1, os.ReadInt());

                // The pause keeps the repeated completion more than a second after the first, so
                // it is judged as a second completion.
                Thread.Sleep(1100);
                // A second completion in the same session is refused with -1.
                Assert.Equal(-1, Complete(p, 1));

                // After a new login the quest is neither listed nor completable, so its finished
                // state was saved, not only held for the session.
                p = Relogin(p);
                Assert.False(Listed(p, 1));
                Assert.Equal(-1, Complete(p, 1));
            }
            finally
            {
                p.Dispose();
            }
        }

        [Fact]
        public void TheGiftCertificatesOfAQuestAreSaved()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Thread.Sleep(300);
                Assert.True(Listed(p, 1));
                Assert.Equal(0, Complete(p, 1));
                // The saved column is polled with MallTests.Until rather than read once, since the
                // reply can come before the row is written.
                MallTests.Until(() => ServerProcess.Sql(ServerFixture.Database, "select GiftCertificate from alluser where UserID = " + p.UserID) == "10");
            }
        }

        [Fact]
        public void TheMoneyOfAQuestRewardIsPaidAndSaved()
        {
            string db = ServerFixture.Database;
            // Quest 900 is a Daily quest with two conditions. Its reward list is expected to hold
            // a single money reward of 100.
            ServerProcess.Sql(db, "insert into quest (id, title, content, brief, target, type) values (900, 'Pay', 'x', 'x', 'x', 7); " +
                "insert into questcondition (questId, title, type, data0, data1, data2, data3) values (900, 'Report', 1, 0, 8, 0, 0), (900, 'Money', 2, 0, 8, 100, 1)");
            TestPlayer p = TestPlayers.New(_server);
            // The gmuser row lets this player's client send the GM update-quest request below.
            ServerProcess.Sql(db, "insert into gmuser (loginname) values ('" + p.LoginName + "')");
            try
            {
                // Sent after the inserts, and again in finally after the deletes, so the server's
                // quest data follows the table rows.
                GmTests.Ask(p.Client, GmTests.UpdateQuest, s => s.WriteString("gm"), (int)GmProtocolServer.MsgCode.GmUpdateQuestOK);
                Thread.Sleep(300);
                Assert.True(Listed(p, 900, EnumQuestType.Daily));
                InStream ins = new InStream();
                ins.WriteInt(CompleteQuest);
                ins.WriteInt(900);
                p.Client.Send(ins);
                RewardList rewards;
                RewardList.Read(p.Client.Receive(RspRewardList), out rewards);
                Assert.Equal("100:", ((Reward)Assert.Single(rewards)).Value);
                Assert.Equal(0, p.Client.Receive(CompleteQuestResult).ReadInt());
                // Money is checked in the database as well as in the reward, with the same polling
                // as the gift certificates.
                MallTests.Until(() => ServerProcess.Sql(db, "select Money from alluser where UserID = " + p.UserID) == "100");
                // Buying goods 301 once with only the quest's 100 shows the paid money can be
                // spent.
                p.Client.Send(MallTests.Request(MallTests.BuyGoods, 301, 1, false));
                int reply;
                // Both the OK and Fail ids are accepted so a refusal shows up as a failed
                // comparison instead of a wait.
                OutStream bought = p.Client.Receive(out reply, (int)Mall.EnumProtocol_MallReceive_BugGoodsOK, (int)Mall.EnumProtocol_MallReceive_BugGoodsFail);
                Assert.Equal((int)Mall.EnumProtocol_MallReceive_BugGoodsOK, reply);
                Assert.Equal(301, bought.ReadInt());
                // The int and bool after the goods id, and the bag goods record, are read only to
                // reach the last field.
                bought.ReadInt();
                bought.ReadBool();
                FengShenServer.PtBagGoodsInfo goods;
                FengShenServer.PtBagGoodsInfo.Read(bought, out goods);
                // The last int of the purchase reply must be 90.
                Assert.Equal(90, bought.ReadInt());
            }
            finally
            {
                // questuserdata rows for quest 900 are deleted too, so no player's progress on the
                // removed quest is left behind.
                ServerProcess.Sql(db, "delete from questcondition where questId = 900; delete from quest where id = 900; delete from questuserdata where questId = 900");
                GmTests.Ask(p.Client, GmTests.UpdateQuest, s => s.WriteString("gm"), (int)GmProtocolServer.MsgCode.GmUpdateQuestOK);
                ServerProcess.Sql(db, "delete from gmuser where loginname = '" + p.LoginName + "'");
                p.Dispose();
            }
        }

        [Fact]
        public void UnknownQuestCannotBeCompleted()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // An id with no quest behind it gets the same -1 as a finished quest.
                Assert.Equal(-1, Complete(p, 987654));
            }
        }

        [Fact]
        public void FinishQuestsListHoldsNoneOfTheNewbieQuests()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Thread.Sleep(300);
                InStream ins = new InStream();
                ins.WriteInt(GetFinishQuests);
                // Two ints, 1 and 10, follow the request id.
                ins.WriteInt(1);
                ins.WriteInt(10);
                p.Client.Send(ins);
                OutStream os = p.Client.Receive(GetQuestsList);
                // Two ints precede the list in the reply, and both must be 0 for a new player.
                Assert.Equal(0, os.ReadInt());
                Assert.Equal(0, os.ReadInt());
                QuestList list;
                QuestList.Read(os, out list);
                Assert.Empty(list);
            }
        }

        [Fact]
        public void OnlineRewardsAreListedAndWaitForTheirTime()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                InStream ins = new InStream();
                ins.WriteInt(GetHortation);
                p.Client.Send(ins);
                OutStream os = p.Client.Receive(GetHortationResult);
                OnLineHortationList list;
                OnLineHortationList.Read(os, out list);
                Assert.Equal(5, list.Count);
                // Indexed by Hortation. Slot 0 is unused, so the five rewards 1 to 5 need 300,
                // 1800, 3600, 7200 and 10800 seconds. Each slot is set to -1 once seen, so a
                // reward listed twice fails its NeedTime check. For example, a second reward 2 is
                // compared against -1 instead of 1800.
                int[] need = { 0, 300, 1800, 3600, 7200, 10800 };
                foreach (OnLineHortation h in list)
                {
                    Assert.Equal(1, h.ComHortation);
                    Assert.Equal(need[h.Hortation], h.NeedTime);
                    need[h.Hortation] = -1;
                }
                // The int after the list must stay under 300, the shortest NeedTime, for a player
                // just logged in.
                Assert.True(os.ReadInt() < 300);

                // Not online long enough: the reward stays "taken, not done".
                InStream take = new InStream();
                take.WriteInt(CompleteHortation);
                take.WriteInt(1);
                p.Client.Send(take);
                os = p.Client.Receive(CompleteHortationResult);
                // Result 1 for reward 1, whose 300 seconds have not passed.
                Assert.Equal(1, os.ReadInt());
            }
        }
    }
}
