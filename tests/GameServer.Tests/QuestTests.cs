using System;
using System.Threading;
using QuestProtocolServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The quest requests: the seed newbie quest 1 ("First steps": always done, 10 gift
    /// certificates) and the five online-time rewards of a player who logs in with an emperor.
    /// </summary>
    [Collection("server")]
    public class QuestTests
    {
        private const int GetQuests = 1517014669, GetFinishQuests = -1006202202, CompleteQuest = 827621631,
            CompleteHortation = 126796925, GetHortation = 1396615082;
        private const int GetQuestsResult = 1595395802, GetQuestsList = -2041875134, CompleteQuestResult = -1028899702,
            RspRewardList = 911140142, GetHortationResult = -677239442,
            CompleteHortationResult = -1247093435;

        private readonly ServerFixture _server;

        public QuestTests(ServerFixture server)
        {
            _server = server;
        }

        private static bool Listed(TestPlayer p, int questId)
        {
            InStream ins = new InStream();
            ins.WriteInt(GetQuests);
            METHOD.EnumQuestType_Write(ins, EnumQuestType.Newbie);
            p.Client.Send(ins);
            QuestList list;
            QuestList.Read(p.Client.Receive(GetQuestsResult), out list);
            foreach (Quest q in list)
                if (q.QuestId == questId)
                    return true;
            return false;
        }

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
                RewardList.Read(p.Client.Receive(RspRewardList), out rewards);
                Reward gift = (Reward)Assert.Single(rewards);
                Assert.Equal(EnumRewardType.Gift, gift.Type);
                Assert.Equal("10:", gift.Value);
                OutStream os = p.Client.Receive(CompleteQuestResult);
                Assert.Equal(0, os.ReadInt());
                Assert.Equal(1, os.ReadInt());

                Thread.Sleep(1100);
                Assert.Equal(-1, Complete(p, 1));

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
                MallTests.Until(() => ServerProcess.Sql(ServerFixture.Database, "select GiftCertificate from alluser where UserID = " + p.UserID) == "10");
            }
        }

        [Fact]
        public void UnknownQuestCannotBeCompleted()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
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
                ins.WriteInt(1);
                ins.WriteInt(10);
                p.Client.Send(ins);
                OutStream os = p.Client.Receive(GetQuestsList);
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
                int[] need = { 0, 300, 1800, 3600, 7200, 10800 };
                foreach (OnLineHortation h in list)
                {
                    Assert.Equal(1, h.ComHortation);
                    Assert.Equal(need[h.Hortation], h.NeedTime);
                    need[h.Hortation] = -1;
                }
                Assert.True(os.ReadInt() < 300);

                // Not online long enough: the reward stays "taken, not done".
                InStream take = new InStream();
                take.WriteInt(CompleteHortation);
                take.WriteInt(1);
                p.Client.Send(take);
                os = p.Client.Receive(CompleteHortationResult);
                Assert.Equal(1, os.ReadInt());
            }
        }
    }
}
