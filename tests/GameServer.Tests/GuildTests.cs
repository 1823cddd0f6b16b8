using System;
using GuildProtocolServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The guild jobs (GuildTable through the Guild decoder), sent by a fresh player. Founding a guild
    /// needs a LeagueTemple of level 2 and 20000 gold in the city, which a new player cannot reach
    /// through requests, so these tests cover what a player outside any guild gets.
    /// </summary>
    [Collection("server")]
    public class GuildTests
    {
        private const int PingRequest = -1631971722, PingReply = 1360438950;

        private readonly ServerFixture _server;
        private static int _tick;

        public GuildTests(ServerFixture server)
        {
            _server = server;
        }

        private static InStream Request(int id, params object[] fields)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (object f in fields)
            {
                if (f is int) ins.WriteInt((int)f);
                else if (f is GuildLevel) METHOD.GuildLevel_Write(ins, (GuildLevel)f);
                else if (f is GuildDiplomatismType) METHOD.GuildDiplomatismType_Write(ins, (GuildDiplomatismType)f);
                else if (f is EnumElohim) METHOD.EnumElohim_Write(ins, (EnumElohim)f);
                else ins.WriteString((string)f);
            }
            return ins;
        }

        private static OutStream Ask(TestPlayer p, InStream request, int reply)
        {
            p.Client.Send(request);
            return p.Client.Receive(reply);
        }

        /// <summary>
        /// Sends the request, then a ping: the ping's answer comes first when the request answered nothing.
        /// </summary>
        private static void AssertSilent(TestPlayer p, InStream request, int reply)
        {
            p.Client.Send(request);
            p.Client.Send(Request(PingRequest, ++_tick));
            int id;
            p.Client.Receive(out id, reply, PingReply);
            Assert.Equal(PingReply, id);
        }

        [Fact]
        public void GuildCreateWantsShuOrWeiAndALeagueTemple()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildCreate, TestPlayers.UniqueName("g"), 7, ""), METHOD.CallbackID_GuildCreateResult).ReadInt());
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildCreate, TestPlayers.UniqueName("g"), 0, "qq"), METHOD.CallbackID_GuildCreateResult).ReadInt());
                OutStream my = Ask(p, Request(METHOD.RequestID_MyGuild), METHOD.CallbackID_MyGuildResult);
                Assert.Equal(0, my.ReadInt());
                my.ReadInt(); my.ReadString(); my.ReadString(); my.ReadInt(); my.ReadString(); my.ReadInt(); my.ReadInt();
                my.ReadString(); my.ReadString(); my.ReadString(); my.ReadInt();
                Assert.Equal(-1, my.ReadInt());
            }
        }

        [Fact]
        public void APlayerOutsideAGuildSeesNoGuildAndEmptyLists()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_GuildEnter), METHOD.CallbackID_GuildInfoRetrieve).ReadInt());
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_GuildView, 987654), METHOD.CallbackID_GuildInfoRetrieve).ReadInt());
                OutStream os = Ask(p, Request(METHOD.RequestID_GuildDiplomatismView, GuildDiplomatismType.GuildDiplomatismType_Enemy), METHOD.CallbackID_GuildDiplomatismRetrieve);
                GuildDiplomatismType type;
                METHOD.GuildDiplomatismType_Read(os, out type);
                Assert.Equal(GuildDiplomatismType.GuildDiplomatismType_Enemy, type);
                Assert.Equal(0, os.ReadInt());
                foreach (int id in new[] { METHOD.RequestID_GuildMemberListView, METHOD.RequestID_GuildAuditListView, METHOD.RequestID_GuildLogView })
                {
                    int reply = id == METHOD.RequestID_GuildMemberListView ? METHOD.CallbackID_GuildMemberListRetrieve
                        : id == METHOD.RequestID_GuildAuditListView ? METHOD.CallbackID_GuildAuditListRetrieve : METHOD.CallbackID_GuildLogRetrieve;
                    os = Ask(p, Request(id, 1, 10), reply);
                    Assert.Equal(0, os.ReadInt());
                    Assert.Equal(0, os.ReadInt());
                }
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_GuildInviteListView), METHOD.CallbackID_GuildInviteListRetrieve).ReadInt());
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_GuildUserInviteListView), METHOD.CallbackID_GuildUserInviteListRetrieve).ReadInt());
            }
        }

        [Fact]
        public void GuildListViewAnswersPagesOfGuilds()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                OutStream os = Ask(p, Request(METHOD.RequestID_GuildListView, 0, "", 1, 5), METHOD.CallbackID_GuildListRetrieve);
                Assert.True(os.ReadInt() >= 1);
                Assert.InRange(os.ReadInt(), 0, 5);
            }
        }

        [Fact]
        public void OfficerJobsAreForbiddenOutsideAGuild()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                InStream[] requests =
                {
                    Request(METHOD.RequestID_GuildAccept, p.UserID),
                    Request(METHOD.RequestID_GuildChangeLevel, p.UserID, GuildLevel.GuildLevel_Official),
                    Request(METHOD.RequestID_GuildGiveChairman, p.EmperorName),
                    Request(METHOD.RequestID_GuildRevoke),
                    Request(METHOD.RequestID_GuildQuit),
                    Request(METHOD.RequestID_GuildFire, p.EmperorName),
                    Request(METHOD.RequestID_GuildModifyInfo, "name", "brief", "bulletin"),
                    Request(METHOD.RequestID_GuildAddRelation, "other", GuildDiplomatismType.GuildDiplomatismType_Friend),
                    Request(METHOD.RequestID_GuildRemoveRelation, "other", GuildDiplomatismType.GuildDiplomatismType_Enemy),
                };
                foreach (InStream request in requests)
                    Ask(p, request, METHOD.CallbackID_GuildForbidden);
            }
        }

        [Fact]
        public void InvitationsAndApplicationsNeedAGuildAndALeagueTemple()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer other = TestPlayers.New(_server))
            {
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildInvite, TestPlayers.UniqueName("nobody")), METHOD.CallbackID_GuildInviteResult).ReadInt());
                Assert.Equal(-1, Ask(p, Request(METHOD.RequestID_GuildInvite, other.EmperorName), METHOD.CallbackID_GuildInviteResult).ReadInt());
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildInviteAccept, 987654), METHOD.CallbackID_GuildInviteAcceptResult).ReadInt());
                Assert.Equal(1, Ask(p, Request(METHOD.RequestID_GuildInviteReject, 987654), METHOD.CallbackID_GuildInviteRejectResult).ReadInt());
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildApply, 987654), METHOD.CallbackID_GuildApplyResult).ReadInt());
                Assert.Equal(1, Ask(p, Request(METHOD.RequestID_GuildReject, other.UserID), METHOD.CallbackID_GuildRejectResult).ReadInt());
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_CancelAudit, 987654), METHOD.CallbackID_CancelAuditResult).ReadInt());
                AssertSilent(p, Request(METHOD.RequestID_MyAudit), METHOD.CallbackID_MyAuditResult);
            }
        }

        [Fact]
        public void MemberJobsAnswerNothingOutsideAGuildAndTakeNothing()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                OblationExResourceInfo before;
                OblationExResourceInfo.Read(Ask(p, Request(METHOD.RequestID_ShowOblationExInfo), METHOD.CallbackID_ShowOblationExInfoRsp), out before);
                Assert.Equal(0, before.Money);
                Assert.True(before.Gold >= 100 && before.Food > 0 && before.Wood > 0 && before.Stone > 0 && before.Metal > 0);

                AssertSilent(p, Request(METHOD.RequestID_GuildContribute, 100, 0), METHOD.CallbackID_GuildContributeResult);
                AssertSilent(p, Request(METHOD.RequestID_GuildProfit, 100, 0), METHOD.CallbackID_GuildProfitResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildUp), METHOD.CallbackID_GetGuildUpResult);
                AssertSilent(p, Request(METHOD.RequestID_GuildLevelUp), METHOD.CallbackID_GuildLevelUpResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildExtraInfo), METHOD.CallbackID_GetGuildExtraInfoResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildHRLog, 1, 10), METHOD.CallbackID_GuildLogRetrieve);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildContributes, 1, 10), METHOD.CallbackID_GetGuildContributesResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildContributeHistory, 1, 10), METHOD.CallbackID_GetGuildContributeHistoryResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildMemberContributeHistory, p.UserID, 1, 10), METHOD.CallbackID_GetGuildContributeHistoryResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildIncomeManifest, 1, 10), METHOD.CallbackID_GetGuildManifestResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildPayoutManifest, 1, 10), METHOD.CallbackID_GetGuildManifestResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildSkill), METHOD.CallbackID_GetGuildSkillResult);
                AssertSilent(p, Request(METHOD.RequestID_SetGuildSkillPrice, 1, 50), METHOD.CallbackID_SetGuildSkillPriceResult);
                AssertSilent(p, Request(METHOD.RequestID_ResearchGuildSkill, 1), METHOD.CallbackID_ResearchGuildSkillResult);
                AssertSilent(p, Request(METHOD.RequestID_MakeGuildSkill, 1), METHOD.CallbackID_MakeGuildSkillResult);
                AssertSilent(p, Request(METHOD.RequestID_GetMemberSkill), METHOD.CallbackID_GetMemberSkillResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuildReport, 1, 10), METHOD.CallbackID_GetGuildReportResult);
                AssertSilent(p, Request(METHOD.RequestID_ViewGuildReport, 1), METHOD.CallbackID_ViewGuildReportResult);
                AssertSilent(p, Request(METHOD.RequestID_GetGuilEloHimInfo), METHOD.CallbackID_GetGuidElohimRsp);
                AssertSilent(p, Request(METHOD.RequestID_ChangeGuildElohimReq, EnumElohim.ZhuJiao), METHOD.CallbackID_ChangeGuildElohimRsp);
                AssertSilent(p, Request(METHOD.RequestID_BuyElohimBuffRq, 1), METHOD.CallbackID_BuyElohimBuffSucc);
                AssertSilent(p, Request(METHOD.RequestID_ExEloHimFriendData, 100, 0, 100, 0, 0, 0, -1), METHOD.CallbackID_UpdateElohimFriendValue);

                System.Threading.Thread.Sleep(1100);
                OblationExResourceInfo after;
                OblationExResourceInfo.Read(Ask(p, Request(METHOD.RequestID_ShowOblationExInfo), METHOD.CallbackID_ShowOblationExInfoRsp), out after);
                Assert.True(after.Gold >= before.Gold && after.Food >= before.Food);
            }
        }

        [Fact]
        public void AnOfferingOfNegativeAmountsOrAnEquipmentNotInTheBagIsRefused()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                int id;
                p.Client.Send(Request(METHOD.RequestID_ExEloHimFriendData, -1, 0, 0, 0, 0, 0, -1));
                OutStream os = p.Client.Receive(out id, METHOD.CallbackID_ExElohimFriendValueFail, METHOD.CallbackID_UpdateElohimFriendValue);
                Assert.Equal(METHOD.CallbackID_ExElohimFriendValueFail, id);
                Assert.Equal(8014, os.ReadInt());
                // The server drops a repeat of the same call within a second (an offering's text is its type name).
                System.Threading.Thread.Sleep(1100);
                p.Client.Send(Request(METHOD.RequestID_ExEloHimFriendData, 0, 0, 10, 0, 0, 0, 424242));
                os = p.Client.Receive(out id, METHOD.CallbackID_ExElohimFriendValueFail, METHOD.CallbackID_UpdateElohimFriendValue);
                Assert.Equal(METHOD.CallbackID_ExElohimFriendValueFail, id);
                Assert.Equal(8014, os.ReadInt());
            }
        }
    }
}
