/*
 * Checks the report requests on the reports a fight leaves: listing unread and per-category pages,
 * reading one, removing by id and clearing a category. Fight makes two new players clash and waits
 * until both are told of new reports. Page and Has then look for report ids. Relogin reconnects
 * the same account, so a test can check that a change outlived the session. The constructor sets
 * the shared ArmyMoveAdjustValue to 1 for each test and Dispose puts the old value back, so the
 * change does not outlast the test.
 */
using System;
using System.Threading;
using ReportProtocolServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The report requests on the reports a fight leaves (BattleTests.StartFight: a rob of a field
    /// another player holds, left to run by itself). Reading, removing and clearing are saved:
    /// seen again after a new login.
    /// </summary>
    [Collection("server")]
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// Request ids written as the first int of each request.
        /// </summary>
        private const int GetUnreadReports = -307659197, GetReports = -333639066, RemoveReports = -249590801,
            ReadReport = -1050171112, Clear = 1359634785;
        /// <summary>
        /// Reply ids passed to Receive.
        /// </summary>
        private const int ReportsPage = 1930678793, RemoveReportsResult = -578595626, ReportContent = -781778868,
            ReportBlobContent = 511768978, ClearResult = -23127306;
        /// <summary>
        /// The ping pair lets a test learn that no other reply came before the server's answer to
        /// it.
        /// </summary>
        private const int PingRequest = -1631971722, PingReply = 1360438950;
        /// <summary>
        /// The category fight reports carry, sent as a string.
        /// </summary>
        private const string FightCategory = "1";

        private readonly ServerFixture _server;
        /// <summary>
        /// The ArmyMoveAdjustValue found at construction, restored by Dispose.
        /// </summary>
        private readonly int _moveAdjust;

        public ReportTests(ServerFixture server)
        {
            _server = server;
            _moveAdjust = FengShenServer.ConfigInfo.Instance.ArmyMoveAdjustValue;
            FengShenServer.ConfigInfo.Instance.ArmyMoveAdjustValue = 1;
        }

        public void Dispose()
        {
            FengShenServer.ConfigInfo.Instance.ArmyMoveAdjustValue = _moveAdjust;
        }

        /// <summary>
        /// Both players get the report of the fight between their armies.
        /// </summary>
        private static void Fight(TestPlayer holder, TestPlayer robber)
        {
            // The robber enters and leaves the battlefield at the returned position. Reading
            // NewReports on both clients makes sure the reports exist before any page is asked
            // for.
            string position = BattleTests.StartFight(holder, robber);
            robber.Client.Send(BattleTests.Request(BattleTests.EnterBattleField, position));
            robber.Client.Send(BattleTests.Request(BattleTests.LeaveBattleField, position));
            robber.Client.Receive(BattleTests.NewReports);
            holder.Client.Receive(BattleTests.NewReports);
        }

        /// <summary>
        /// A null category asks for unread reports, so no category string is written. Any other
        /// value asks for that category's page. Both answers come back under ReportsPage.
        /// </summary>
        internal static ReportList Page(TestPlayer p, string category, int page = 1)
        {
            InStream ins = new InStream();
            ins.WriteInt(category == null ? GetUnreadReports : GetReports);
            if (category != null)
                ins.WriteString(category);
            ins.WriteInt(page);
            p.Client.Send(ins);
            OutStream os = p.Client.Receive(ReportsPage);
            // Two leading ints of the page are skipped; only the report list is used.
            os.ReadInt();
            os.ReadInt();
            ReportList list;
            ReportList.Read(os, out list);
            Thread.Sleep(1100);         // the same request is taken once a second
            return list;
        }

        private static bool Has(ReportList list, int id)
        {
            foreach (Report r in list)
                if (r.ReportID == id)
                    return true;
            return false;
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
        public void TheReportOfAFightIsUnreadUntilReadAndStaysRead()
        {
            using (TestPlayer holder = TestPlayers.New(_server))
            {
                TestPlayer robber = TestPlayers.New(_server);
                try
                {
                    Fight(holder, robber);
                    ReportList unread = Page(robber, null);
                    Assert.NotEmpty(unread);
                    // The first unread report is taken as the fight's report and must carry the
                    // fight category.
                    Report report = (Report)unread[0];
                    Assert.Equal(FightCategory, report.Category);
                    Assert.True(Has(Page(robber, FightCategory), report.ReportID));

                    InStream ins = new InStream();
                    ins.WriteInt(ReadReport);
                    ins.WriteInt(report.ReportID);
                    robber.Client.Send(ins);
                    int id;
                    // The content comes back either as a string or as a byte list, so both reply
                    // ids are accepted and the body is checked by whichever came.
                    OutStream os = robber.Client.Receive(out id, ReportContent, ReportBlobContent);
                    Assert.Equal(report.ReportID, os.ReadInt());
                    if (id == ReportContent)
                        Assert.NotEqual("", os.ReadString());
                    else
                    {
                        PtReportBytes bytes;
                        PtReportBytes.Read(os, out bytes);
                        Assert.NotEmpty(bytes);
                    }
                    // Reading the report takes it off the unread page, while it stays in its
                    // category page.
                    Assert.False(Has(Page(robber, null), report.ReportID));

                    // After a new login it is still read and still in its category, so the read
                    // mark was saved.
                    robber = Relogin(robber);
                    Assert.False(Has(Page(robber, null), report.ReportID));
                    Assert.True(Has(Page(robber, FightCategory), report.ReportID));
                }
                finally
                {
                    robber.Dispose();
                }
            }
        }

        [Fact]
        public void RemovedReportsAreGoneForGoodAndOnlyTheOwnAreRemoved()
        {
            using (TestPlayer holder = TestPlayers.New(_server))
            {
                TestPlayer robber = TestPlayers.New(_server);
                try
                {
                    Fight(holder, robber);
                    // Each player's first fight report: own belongs to the robber and other to the
                    // holder.
                    int own = ((Report)Page(robber, FightCategory)[0]).ReportID;
                    int other = ((Report)Page(holder, FightCategory)[0]).ReportID;

                    InStream ins = new InStream();
                    ins.WriteInt(RemoveReports);
                    ReportIDList ids = new ReportIDList();
                    ids.Add(own);
                    ids.Add(other);
                    // Both ids go in one removal from the robber. The result must still be 0, and
                    // only the robber's report disappears.
                    ReportIDList.Write(ins, ids);
                    robber.Client.Send(ins);
                    Assert.Equal(0, robber.Client.Receive(RemoveReportsResult).ReadInt());
                    Assert.False(Has(Page(robber, FightCategory), own));

                    robber = Relogin(robber);
                    Assert.False(Has(Page(robber, FightCategory), own));
                    // The holder's report survives the robber's attempt to remove it.
                    Assert.True(Has(Page(holder, FightCategory), other));
                }
                finally
                {
                    robber.Dispose();
                }
            }
        }

        [Fact]
        public void ClearEmptiesACategoryForGood()
        {
            using (TestPlayer robber = TestPlayers.New(_server))
            {
                TestPlayer holder = TestPlayers.New(_server);
                try
                {
                    Fight(holder, robber);
                    // The ids on the page before the clear are the ones checked afterwards, both
                    // in the same session and after a new login.
                    ReportList before = Page(holder, FightCategory);
                    Assert.NotEmpty(before);

                    InStream ins = new InStream();
                    ins.WriteInt(Clear);
                    ins.WriteString(FightCategory);
                    holder.Client.Send(ins);
                    // The clear is answered with result 0.
                    Assert.Equal(0, holder.Client.Receive(ClearResult).ReadInt());
                    // Read before the relogin, because Relogin disposes the holder's old
                    // connection.
                    ReportList after = Page(holder, FightCategory);
                    holder = Relogin(holder);
                    ReportList reloaded = Page(holder, FightCategory);
                    foreach (Report r in before)
                    {
                        Assert.False(Has(after, r.ReportID));
                        Assert.False(Has(reloaded, r.ReportID));
                    }
                }
                finally
                {
                    holder.Dispose();
                }
            }
        }

        [Fact]
        public void APlayerWithoutReportsGetsEmptyPagesAndNoContent()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // A new player has neither unread reports nor fight reports.
                Assert.Empty(Page(p, null));
                Assert.Empty(Page(p, FightCategory));

                // An unknown report is not read: no content comes (the ping's answer comes first).
                InStream ins = new InStream();
                ins.WriteInt(ReadReport);
                ins.WriteInt(987654);
                p.Client.Send(ins);
                InStream ping = new InStream();
                ping.WriteInt(PingRequest);
                ping.WriteInt(3);
                p.Client.Send(ping);
                int id;
                // The two content ids are accepted alongside the ping reply, so a content answer
                // to the read would set id and fail the check.
                p.Client.Receive(out id, ReportContent, ReportBlobContent, PingReply);
                Assert.Equal(PingReply, id);
            }
        }
    }
}
