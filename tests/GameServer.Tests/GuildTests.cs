/*
 * Drives the server's guild request handlers end to end through real client frames and checks both
 * the replies and what the database loader reads back. Each test opens test players on the shared
 * fixture, builds frames with Request and sends them through Send or Ask. Replies are read with
 * the generated stream readers or with the reflective Read and ReadList. Found and Join build a
 * guild through GuildCreate, GuildApply and GuildAccept, after PointTests.GiveTemple has set up
 * the temple and gold on the server thread, and WaitLevel then polls MyGuild until the new rank
 * shows. Saved polls DbAccess.LoadGuild until a predicate on the stored guild holds. Server
 * objects are only touched inside ServerFixture.OnServer, and the static _sent and _tick are
 * shared by every test of the class.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using FengShenServer;
using METHOD = GuildProtocolServer.METHOD;
using Guild = GuildProtocolServer.Guild;
using GuildSkill = GuildProtocolServer.GuildSkill;
using GuildProtocolServer;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The guild jobs (GuildTable through the Guild decoder). Founding a guild needs a LeagueTemple
    /// of level 2 and 20000 gold in the city, which a new player cannot reach through requests: the
    /// shared set-up gives them on the server thread (PointTests.GiveTemple), then the guild is
    /// founded and joined through the real request frames.
    /// </summary>
    [Collection("server")]
    public class GuildTests
    {
        /// <summary>
        /// Frame ids of a round trip that AssertSilent sends right after the request under test, so
        /// that the ping's reply marks the point by which any reply to that request would have
        /// arrived.
        /// </summary>
        private const int PingRequest = -1631971722, PingReply = 1360438950;

        /// <summary>
        /// The fixture shared by the "server" collection; xunit builds a new GuildTests for each
        /// test and passes the same fixture each time.
        /// </summary>
        private readonly ServerFixture _server;
        /// <summary>
        /// Static so it keeps counting across the per-test instances: each ping carries a new
        /// value, which makes every ping frame differ from the last one, so the server never drops
        /// a ping as a repeat within its one-second window.
        /// </summary>
        private static int _tick;

        public GuildTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Builds an unsent frame: the request id first, then each field in order, written by its
        /// runtime type. For example, Request(METHOD.RequestID_GuildApply, 5) writes the GuildApply
        /// id and then the int 5. Any field that is not an int or one of the three enums is cast to
        /// string, so a field of another type throws InvalidCastException at that cast.
        /// </summary>
        private static InStream Request(int id, params object[] fields)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (object f in fields)
            {
                // A boxed enum does not match "is int", so each enum type needs its own branch and
                // its generated writer; without one it would fall through to the string cast.
                if (f is int) ins.WriteInt((int)f);
                else if (f is GuildLevel) METHOD.GuildLevel_Write(ins, (GuildLevel)f);
                else if (f is GuildDiplomatismType) METHOD.GuildDiplomatismType_Write(ins, (GuildDiplomatismType)f);
                else if (f is EnumElohim) METHOD.EnumElohim_Write(ins, (EnumElohim)f);
                else ins.WriteString((string)f);
            }
            // The caller sends it, through Send, Ask or p.Client.Send directly.
            return ins;
        }

        /// <summary>
        /// Key is the player's UserID plus the frame's bytes in base64, and the value is the time
        /// that exact frame was last sent by that player; entries are overwritten on each send and
        /// kept for the whole run, since the field is static.
        /// </summary>
        private static readonly Dictionary<string, DateTime> _sent = new Dictionary<string, DateTime>();

        /// <summary>
        /// Send, then block on the client until a frame with the given reply id comes back; the
        /// returned stream is what the tests read the reply's fields from.
        /// </summary>
        private static OutStream Ask(TestPlayer p, InStream request, int reply)
        {
            Send(p, request);
            return p.Client.Receive(reply);
        }

        /// <summary>
        /// The server drops a call repeated by a session within a second: a repeat waits it out.
        /// </summary>
        private static void Send(TestPlayer p, InStream request)
        {
            // Only a byte-identical frame from the same player counts as a repeat: GuildApply for
            // guild 5 and then for guild 6 give different keys and never wait.
            string key = p.UserID + ":" + Convert.ToBase64String(request.GetByteStream());
            DateTime last;
            // 1100 ms leaves a margin over the server's one-second window. Example: if the same
            // frame was sent 300 ms ago, this sleeps about 800 ms before sending it again.
            if (_sent.TryGetValue(key, out last) && DateTime.Now < last.AddMilliseconds(1100))
                Thread.Sleep(last.AddMilliseconds(1100) - DateTime.Now);
            // The time is recorded after any wait, so the next identical frame is measured from
            // this send.
            _sent[key] = DateTime.Now;
            p.Client.Send(request);
        }

        /// <summary>
        /// Sends the request, then a ping: the ping's answer comes first when the request answered nothing.
        /// </summary>
        private static void AssertSilent(TestPlayer p, InStream request, int reply)
        {
            // Sent straight through the client and not through Send, so no repeat wait is applied
            // and nothing is recorded in _sent; callers that repeat a frame this way must wait the
            // window out themselves.
            p.Client.Send(request);
            // Sent immediately after the request, so the server sees the request first and the
            // ping second.
            p.Client.Send(Request(PingRequest, ++_tick));
            int id;
            // Receive waits for whichever of the two ids comes first and reports it in id; the
            // request's own reply id is passed so that an answer to it stops the wait instead of
            // being skipped.
            p.Client.Receive(out id, reply, PingReply);
            // Passes only when the ping's reply came first, meaning the request produced no reply
            // before the ping was answered.
            Assert.Equal(PingReply, id);
        }

        [Fact]
        public void GuildCreateWantsShuOrWeiAndALeagueTemple()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // A new player has no temple, so both this field value 7 and the values Found uses
                // successfully (0 and "qq") get result 2; Found succeeds with the same values once
                // the temple is given.
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildCreate, TestPlayers.UniqueName("g"), 7, ""), METHOD.CallbackID_GuildCreateResult).ReadInt());
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildCreate, TestPlayers.UniqueName("g"), 0, "qq"), METHOD.CallbackID_GuildCreateResult).ReadInt());
                // The MyGuild reply is a Guild record followed by the player's rank, the same
                // layout Mine reads with Read<Guild>.
                OutStream my = Ask(p, Request(METHOD.RequestID_MyGuild), METHOD.CallbackID_MyGuildResult);
                // Outside a guild the record's first field is 0.
                Assert.Equal(0, my.ReadInt());
                // These reads skip the rest of the Guild record field by field, by type and in
                // order, so they must follow the record's layout for the next int to be the rank.
                my.ReadInt(); my.ReadString(); my.ReadString(); my.ReadInt(); my.ReadString(); my.ReadInt(); my.ReadInt();
                my.ReadString(); my.ReadString(); my.ReadString(); my.ReadInt();
                // The rank -1 stands for "in no guild"; WaitLevel is called with (GuildLevel)(-1)
                // to wait for exactly this.
                Assert.Equal(-1, my.ReadInt());
            }
        }

        [Fact]
        public void APlayerOutsideAGuildSeesNoGuildAndEmptyLists()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // GuildEnter and GuildView both answer with a Guild record; its first field is 0
                // for a player with no guild and for a view of an id with no guild.
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_GuildEnter), METHOD.CallbackID_GuildInfoRetrieve).ReadInt());
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_GuildView, 987654), METHOD.CallbackID_GuildInfoRetrieve).ReadInt());
                // The reply echoes the asked relation type and then the count of related guilds.
                OutStream os = Ask(p, Request(METHOD.RequestID_GuildDiplomatismView, GuildDiplomatismType.GuildDiplomatismType_Enemy), METHOD.CallbackID_GuildDiplomatismRetrieve);
                GuildDiplomatismType type;
                METHOD.GuildDiplomatismType_Read(os, out type);
                Assert.Equal(GuildDiplomatismType.GuildDiplomatismType_Enemy, type);
                Assert.Equal(0, os.ReadInt());
                // The three paged lists take the fields (1, 10), page 1 of up to 10 rows as in
                // Members. Each reply starts with an int followed by the row count (the layout
                // Members reads), and both are 0 here.
                foreach (int id in new[] { METHOD.RequestID_GuildMemberListView, METHOD.RequestID_GuildAuditListView, METHOD.RequestID_GuildLogView })
                {
                    // Picks the callback that belongs to each request id, since the three lists
                    // answer on different callbacks.
                    int reply = id == METHOD.RequestID_GuildMemberListView ? METHOD.CallbackID_GuildMemberListRetrieve
                        : id == METHOD.RequestID_GuildAuditListView ? METHOD.CallbackID_GuildAuditListRetrieve : METHOD.CallbackID_GuildLogRetrieve;
                    os = Ask(p, Request(id, 1, 10), reply);
                    Assert.Equal(0, os.ReadInt());
                    Assert.Equal(0, os.ReadInt());
                }
                // Both invitation lists start with a count, 0 for a player outside a guild with no
                // invitations.
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_GuildInviteListView), METHOD.CallbackID_GuildInviteListRetrieve).ReadInt());
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_GuildUserInviteListView), METHOD.CallbackID_GuildUserInviteListRetrieve).ReadInt());
            }
        }

        [Fact]
        public void GuildListViewAnswersPagesOfGuilds()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Fields are 0, an empty name filter, page 1 and a page size of 5. The first int
                // must be at least 1, and the row count must stay within the asked page size.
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
                // Every officer or member action sent by a player outside a guild, with the
                // player's own id or name as the target where one is needed.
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
                // The reply's content is discarded: the test checks only that each request is
                // answered on CallbackID_GuildForbidden. All nine frames differ, so Send never
                // waits between them.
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
                // Inviting a name no player has gives 2, while inviting a real player while in no
                // guild gives -1.
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildInvite, TestPlayers.UniqueName("nobody")), METHOD.CallbackID_GuildInviteResult).ReadInt());
                Assert.Equal(-1, Ask(p, Request(METHOD.RequestID_GuildInvite, other.EmperorName), METHOD.CallbackID_GuildInviteResult).ReadInt());
                // Without a temple, accepting an invitation to an unknown guild gives 2. After the
                // temple is given, AnApplicationToAnUnknownGuildIsRefused gets -1 for the same
                // request, so the temple is checked before the guild is looked up.
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildInviteAccept, 987654), METHOD.CallbackID_GuildInviteAcceptResult).ReadInt());
                // Rejecting an invitation that does not exist gives 1.
                Assert.Equal(1, Ask(p, Request(METHOD.RequestID_GuildInviteReject, 987654), METHOD.CallbackID_GuildInviteRejectResult).ReadInt());
                // Same as GuildInviteAccept: 2 without a temple, against -1 with one in
                // AnApplicationToAnUnknownGuildIsRefused.
                Assert.Equal(2, Ask(p, Request(METHOD.RequestID_GuildApply, 987654), METHOD.CallbackID_GuildApplyResult).ReadInt());
                // Rejecting an applicant while not in a guild gives 1 and not the forbidden
                // callback.
                Assert.Equal(1, Ask(p, Request(METHOD.RequestID_GuildReject, other.UserID), METHOD.CallbackID_GuildRejectResult).ReadInt());
                // Cancelling an application that was never made still gives 0.
                Assert.Equal(0, Ask(p, Request(METHOD.RequestID_CancelAudit, 987654), METHOD.CallbackID_CancelAuditResult).ReadInt());
                // With no pending application, MyAudit sends no reply at all.
                AssertSilent(p, Request(METHOD.RequestID_MyAudit), METHOD.CallbackID_MyAuditResult);
            }
        }

        [Fact]
        public void MemberJobsAnswerNothingOutsideAGuildAndTakeNothing()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Takes the player's resources before the member jobs so that the end of the test
                // can check nothing was taken.
                OblationExResourceInfo before;
                OblationExResourceInfo.Read(Ask(p, Request(METHOD.RequestID_ShowOblationExInfo), METHOD.CallbackID_ShowOblationExInfoRsp), out before);
                // A new player starts with 0 money but with some gold, food, wood, stone and
                // metal; AnOfferingRaisesTheElohimsFriendship relies on the 0 when it adds exactly
                // 10.
                Assert.Equal(0, before.Money);
                Assert.True(before.Gold >= 100 && before.Food > 0 && before.Wood > 0 && before.Stone > 0 && before.Metal > 0);

                // Each member job sent by a non-member must answer nothing; the amounts would cost
                // the player resources if any job ran.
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
                // An offering: six amounts and a last field that
                // AnOfferingOfNegativeAmountsOrAnEquipmentNotInTheBagIsRefused uses as the
                // equipment id, set to -1 here as in the other successful-offering tests.
                AssertSilent(p, Request(METHOD.RequestID_ExEloHimFriendData, 100, 0, 100, 0, 0, 0, -1), METHOD.CallbackID_UpdateElohimFriendValue);

                // Lets more than a second pass after the silent requests before the second
                // resource read.
                System.Threading.Thread.Sleep(1100);
                OblationExResourceInfo after;
                OblationExResourceInfo.Read(Ask(p, Request(METHOD.RequestID_ShowOblationExInfo), METHOD.CallbackID_ShowOblationExInfoRsp), out after);
                // Checks only that gold and food have not fallen, so none of the silent jobs spent
                // them.
                Assert.True(after.Gold >= before.Gold && after.Food >= before.Food);
            }
        }

        [Fact]
        public void AnOfferingOfNegativeAmountsOrAnEquipmentNotInTheBagIsRefused()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                int id;
                // Sent directly, bypassing Send's repeat guard; the existing comment below
                // explains the wait before the next offering.
                p.Client.Send(Request(METHOD.RequestID_ExEloHimFriendData, -1, 0, 0, 0, 0, 0, -1));
                // Waits for either the fail or the update callback, so a wrongly accepted offering
                // shows up as the wrong id instead of a hang.
                OutStream os = p.Client.Receive(out id, METHOD.CallbackID_ExElohimFriendValueFail, METHOD.CallbackID_UpdateElohimFriendValue);
                Assert.Equal(METHOD.CallbackID_ExElohimFriendValueFail, id);
                // A negative first amount is refused with code 8014.
                Assert.Equal(8014, os.ReadInt());
                // The server drops a repeat of the same call within a second (an offering's text is its type name).
                System.Threading.Thread.Sleep(1100);
                // The amounts are valid this time, but the last field names equipment the new
                // player does not hold, and the same code 8014 comes back.
                p.Client.Send(Request(METHOD.RequestID_ExEloHimFriendData, 0, 0, 10, 0, 0, 0, 424242));
                os = p.Client.Receive(out id, METHOD.CallbackID_ExElohimFriendValueFail, METHOD.CallbackID_UpdateElohimFriendValue);
                Assert.Equal(METHOD.CallbackID_ExElohimFriendValueFail, id);
                Assert.Equal(8014, os.ReadInt());
            }
        }

        // ---- set-up shared by the tests of a guild's members ----

        /// <summary>
        /// Reads a reply record: the generated records write their int and string fields in
        /// declaration order and have no reader on the server side.
        /// </summary>
        private static T Read<T>(OutStream os)
        {
            // Builds T with its parameterless constructor, then fills each public field from the
            // stream: int fields with ReadInt and every other field with ReadString. A field of
            // any other type would be handed a string and make SetValue throw an
            // ArgumentException.
            object v = Activator.CreateInstance(typeof(T));
            foreach (FieldInfo f in typeof(T).GetFields())
                f.SetValue(v, f.FieldType == typeof(int) ? (object)os.ReadInt() : os.ReadString());
            return (T)v;
        }

        private static List<T> ReadList<T>(OutStream os)
        {
            List<T> list = new List<T>();
            // The list is prefixed by its count; a count of 0 or below gives an empty list and
            // reads nothing more.
            for (int n = os.ReadInt(); n > 0; n--)
                list.Add(Read<T>(os));
            return list;
        }

        /// <summary>
        /// The player's guild and rank (MyGuild); level -1 outside a guild.
        /// </summary>
        private static Guild Mine(TestPlayer p, out int level)
        {
            // The reply's Guild record must be read in full before the trailing rank int can be
            // read.
            OutStream os = Ask(p, Request(METHOD.RequestID_MyGuild), METHOD.CallbackID_MyGuildResult);
            Guild g = Read<Guild>(os);
            level = os.ReadInt();
            return g;
        }

        /// <summary>
        /// Asks MyGuild until the player's rank is the given one (joins are saved before they show).
        /// </summary>
        private static Guild WaitLevel(TestPlayer p, GuildLevel want)
        {
            // A short pause before the first look, because a join or rank change is saved before
            // MyGuild shows it.
            Thread.Sleep(200);
            // The MyGuild frame is the same on every pass, so Send spaces the passes about 1.1 s
            // apart and the 20 tries can span more than 20 s.
            for (int i = 0; i < 20; i++)
            {
                int level;
                Guild g = Mine(p, out level);
                // Compared as ints, so (GuildLevel)(-1) waits for the player to be out of every
                // guild.
                if (level == (int)want)
                    return g;
            }
            // Thrown when the 20 tries run out, which fails the calling test.
            throw new Exception("the player did not reach " + want);
        }

        /// <summary>
        /// p gets a level-2 temple and 20000 gold, then founds a Shu guild (of a new name when none
        /// is given) through GuildCreate.
        /// </summary>
        private static Guild Found(TestPlayer p, string name = null)
        {
            // The guild's temple and gold cannot be reached by a new player through requests, so
            // they are given on the server thread first.
            PointTests.GiveTemple(p);
            // Field values 0 and "qq" as in GuildCreateWantsShuOrWeiAndALeagueTemple, where they
            // failed only for lack of a temple. A caller-given name is used as is, so
            // AGuildNameTakenInAnotherLetterCaseFoundsAGuild can choose it.
            Assert.Equal(0, Ask(p, Request(METHOD.RequestID_GuildCreate, name ?? TestPlayers.UniqueName("g"), 0, "qq"), METHOD.CallbackID_GuildCreateResult).ReadInt());
            // Returns the guild as MyGuild reports it once the founder shows as chairman, so its
            // Id and Name can be used by later requests.
            return WaitLevel(p, GuildLevel.GuildLevel_Chairman);
        }

        /// <summary>
        /// member applies to the guild (its temple given first) and the chairman accepts.
        /// </summary>
        private static void Join(TestPlayer chairman, TestPlayer member, int guildID)
        {
            // The temple must come first: without one the application is refused (result 2 in
            // InvitationsAndApplicationsNeedAGuildAndALeagueTemple).
            PointTests.GiveTemple(member);
            Assert.Equal(0, Ask(member, Request(METHOD.RequestID_GuildApply, guildID), METHOD.CallbackID_GuildApplyResult).ReadInt());
            // The chairman accepts by the member's user id, the id the application was filed
            // under.
            Assert.Equal(0, Ask(chairman, Request(METHOD.RequestID_GuildAccept, member.UserID), METHOD.CallbackID_GuildAcceptResult).ReadInt());
            // Returns only once the member's own MyGuild shows the member rank, so later requests
            // from the member are made as a guild member.
            WaitLevel(member, GuildLevel.GuildLevel_Member);
        }

        private static FengShenServer.Game.Guild ServerGuild(int guildID)
        {
            // The server's live guild object; tests change its assets, skills or reports only
            // inside ServerFixture.OnServer.
            return FengShenServer.Game.GuildTable.Instance.GetGuild(guildID);
        }

        /// <summary>
        /// The guild as the server loads it at start (DbAccess.LoadGuild), once the saves are done.
        /// </summary>
        private static FengShenServer.Game.Guild Saved(int guildID, Func<FengShenServer.Game.Guild, bool> done)
        {
            // Up to 50 loads 100 ms apart, so about five seconds plus the time taken by the loads
            // before giving up.
            FengShenServer.Game.Guild g = null;
            for (int i = 0; i < 50; i++)
            {
                // Each load runs on the server thread, and g is read as soon as OnServer returns.
                ServerFixture.OnServer(delegate { g = DbAccess.Instance.LoadGuild(guildID); });
                // The predicate lets a caller wait for the specific change it made, so an older
                // save of the same guild does not pass early.
                if (g != null && done(g))
                    return g;
                Thread.Sleep(100);
            }
            throw new Exception("the guild was not saved");
        }

        /// <summary>
        /// The first page of the guild's members, or of its applicants (audits).
        /// </summary>
        private static GuildMemberList Members(TestPlayer p, bool audits = false)
        {
            // Asks for page 1 of up to 10 rows, either of the members or of the applicants
            // awaiting audit.
            OutStream os = Ask(p, Request(audits ? METHOD.RequestID_GuildAuditListView : METHOD.RequestID_GuildMemberListView, 1, 10),
                audits ? METHOD.CallbackID_GuildAuditListRetrieve : METHOD.CallbackID_GuildMemberListRetrieve);
            // The int before the list is skipped; only the rows are returned.
            os.ReadInt();
            GuildMemberList list;
            GuildMemberList.Read(os, out list);
            return list;
        }

        /// <summary>
        /// Finds the row of the given user id; throwing when the user is absent makes it usable as
        /// an assertion that the user is listed.
        /// </summary>
        private static GuildMember Member(GuildMemberList list, int userID)
        {
            foreach (GuildMember m in list)
                if (m.UserId == userID)
                    return m;
            throw new Exception("no member " + userID);
        }

        /// <summary>
        /// Lists the guilds related to the player's guild by the given relation type.
        /// </summary>
        private static List<Guild> Relations(TestPlayer p, GuildDiplomatismType type)
        {
            OutStream os = Ask(p, Request(METHOD.RequestID_GuildDiplomatismView, type), METHOD.CallbackID_GuildDiplomatismRetrieve);
            // The reply echoes a relation type before the list; reading it into the parameter just
            // moves the stream past it.
            METHOD.GuildDiplomatismType_Read(os, out type);
            List<Guild> list = ReadList<Guild>(os);
            return list;
        }

        /// <summary>
        /// Runs the action on the server thread while the point fight's window holds the present
        /// time; the window is put back in the same job, so no server job sees it.
        /// </summary>
        private static void DuringPointFight(Action action)
        {
            ServerFixture.OnServer(delegate
            {
                // The window object is changed in place and its two times are kept in local
                // variables so they can be put back.
                PointFightTimeInfo t = PointFightManager.Instance.GetPointFightTime();
                DateTime start = t.NextStartTime, end = t.NextEndTime;
                // Times come from the server clock GetTime(0). Example: at a server time of 12:00
                // the window becomes 11:00 to 13:00, so the present time is inside it.
                t.NextStartTime = FengShenNetwork.Instance.GetTime(0).AddHours(-1);
                t.NextEndTime = FengShenNetwork.Instance.GetTime(0).AddHours(1);
                // The finally puts the window back even when the action throws, within the same
                // server job.
                try { action(); }
                finally { t.NextStartTime = start; t.NextEndTime = end; }
            });
        }

        // ---- founding, viewing, lists ----

        [Fact]
        public void AFoundedGuildIsEnteredViewedListedAndSaved()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer other = TestPlayers.New(_server))
            {
                // The founder is the chairman and the only member of the new guild.
                Guild mine = Found(p);
                Assert.Equal(p.EmperorName, mine.Chairman);
                Assert.Equal(1, mine.Member);
                // GuildEnter answers with the sender's own guild.
                Guild g = Read<Guild>(Ask(p, Request(METHOD.RequestID_GuildEnter), METHOD.CallbackID_GuildInfoRetrieve));
                Assert.Equal(mine.Id, g.Id);
                // Another player, outside the guild, can view it by id.
                g = Read<Guild>(Ask(other, Request(METHOD.RequestID_GuildView, mine.Id), METHOD.CallbackID_GuildInfoRetrieve));
                Assert.Equal(mine.Name, g.Name);
                // The list is filtered by the new guild's exact name, so it should show on the
                // first page of 10 rows.
                OutStream os = Ask(other, Request(METHOD.RequestID_GuildListView, 0, mine.Name, 1, 10), METHOD.CallbackID_GuildListRetrieve);
                // The int before the rows is skipped, as in Members.
                os.ReadInt();
                List<Guild> list = ReadList<Guild>(os);
                Assert.Contains(list, o => o.Id == mine.Id);
                Assert.Equal(p.UserID, Member(Members(p), p.UserID).UserId);
                // Waits until the database shows the founder as its only member before comparing
                // the saved name.
                Assert.Equal(mine.Name, Saved(mine.Id, s => s.Members.Count == 1).Name);
            }
        }

        [Fact]
        public void AGuildNameIsTakenOnceAndAFounderFoundsOnlyOneGuild()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer other = TestPlayers.New(_server))
            {
                Guild mine = Found(p);
                // A fresh temple and gold are given again so that only the existing guild can be
                // what refuses the second founding (result 1).
                PointTests.GiveTemple(p);
                Assert.Equal(1, Ask(p, Request(METHOD.RequestID_GuildCreate, TestPlayers.UniqueName("g"), 0, ""), METHOD.CallbackID_GuildCreateResult).ReadInt());
                PointTests.GiveTemple(other);
                // Another player with a temple gets 5 when asking for the name already taken.
                Assert.Equal(5, Ask(other, Request(METHOD.RequestID_GuildCreate, mine.Name, 0, ""), METHOD.CallbackID_GuildCreateResult).ReadInt());
            }
        }

        [Fact]
        public void AGuildNameTakenInAnotherLetterCaseFoundsAGuild()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer other = TestPlayers.New(_server))
            {
                string name = Found(p).Name;
                // The same name upper-cased is accepted, and it is saved exactly as given in upper
                // case.
                Assert.Equal(name.ToUpper(), Found(other, name.ToUpper()).Name);
            }
        }

        // ---- joining: apply / accept / reject, invite / accept / reject ----

        [Fact]
        public void AnApplicationIsAuditedAcceptedAndLogged()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                PointTests.GiveTemple(m);
                // Apply once with the temple given.
                Assert.Equal(0, Ask(m, Request(METHOD.RequestID_GuildApply, g.Id), METHOD.CallbackID_GuildApplyResult).ReadInt());
                // The repeated frame is byte-identical, so Send waits about 1.1 s first; the
                // server then answers 3 to the second application to the same guild.
                Assert.Equal(3, Ask(m, Request(METHOD.RequestID_GuildApply, g.Id), METHOD.CallbackID_GuildApplyResult).ReadInt());
                // MyAudit answers with the id and name of the guild applied to.
                OutStream os = Ask(m, Request(METHOD.RequestID_MyAudit), METHOD.CallbackID_MyAuditResult);
                Assert.Equal(g.Id, os.ReadInt());
                Assert.Equal(g.Name, os.ReadString());
                // The applicant shows in the chairman's audit list.
                Assert.Equal(m.UserID, Member(Members(c, true), m.UserID).UserId);
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildAccept, m.UserID), METHOD.CallbackID_GuildAcceptResult).ReadInt());
                // Accepting the same user again gives 1 once the user is already a member; Send
                // waits before this identical frame as well.
                Assert.Equal(1, Ask(c, Request(METHOD.RequestID_GuildAccept, m.UserID), METHOD.CallbackID_GuildAcceptResult).ReadInt());
                Assert.Equal(g.Id, WaitLevel(m, GuildLevel.GuildLevel_Member).Id);
                // Exactly one row in the member's report page for category "3", as
                // ReportTests.Page reads it after the accepted join.
                Assert.Single(ReportTests.Page(m, "3"));
                Assert.Equal(2, Members(c).Count);
                // An accepted application leaves the audit list.
                Assert.Empty(Members(c, true));
                // The HR log has at least one entry after the join; its first int is skipped as in
                // the other paged lists.
                os = Ask(c, Request(METHOD.RequestID_GetGuildHRLog, 1, 10), METHOD.CallbackID_GuildLogRetrieve);
                os.ReadInt();
                Assert.True(os.ReadInt() >= 1);
                // Waits for the database to show both members.
                Assert.Equal(2, Saved(g.Id, s => s.Members.Count == 2).Members.Count);
            }
        }

        [Fact]
        public void AnApplicationIsRejectedOrCancelled()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                PointTests.GiveTemple(m);
                Assert.Equal(0, Ask(m, Request(METHOD.RequestID_GuildApply, g.Id), METHOD.CallbackID_GuildApplyResult).ReadInt());
                // Once the chairman rejects the application, the audit list is empty.
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildReject, m.UserID), METHOD.CallbackID_GuildRejectResult).ReadInt());
                Assert.Empty(Members(c, true));
                // Accepting the rejected user gives 2, since there is no application left to
                // accept.
                Assert.Equal(2, Ask(c, Request(METHOD.RequestID_GuildAccept, m.UserID), METHOD.CallbackID_GuildAcceptResult).ReadInt());
                // A new application after a rejection is accepted; the frame matches the first
                // one, so Send waits about 1.1 s before sending it.
                Assert.Equal(0, Ask(m, Request(METHOD.RequestID_GuildApply, g.Id), METHOD.CallbackID_GuildApplyResult).ReadInt());
                // The applicant can withdraw the application; afterwards the audit list is empty
                // and MyAudit answers nothing.
                Assert.Equal(0, Ask(m, Request(METHOD.RequestID_CancelAudit, g.Id), METHOD.CallbackID_CancelAuditResult).ReadInt());
                Assert.Empty(Members(c, true));
                AssertSilent(m, Request(METHOD.RequestID_MyAudit), METHOD.CallbackID_MyAuditResult);
            }
        }

        [Fact]
        public void AMemberWithoutAuditRightsCannotRejectAnApplication()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            using (TestPlayer a = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, m, g.Id);
                PointTests.GiveTemple(a);
                Assert.Equal(0, Ask(a, Request(METHOD.RequestID_GuildApply, g.Id), METHOD.CallbackID_GuildApplyResult).ReadInt());
                // A plain member is answered 1 instead of the forbidden callback, and the
                // application stays listed for the chairman.
                Assert.Equal(1, Ask(m, Request(METHOD.RequestID_GuildReject, a.UserID), METHOD.CallbackID_GuildRejectResult).ReadInt());
                Assert.Equal(a.UserID, Member(Members(c, true), a.UserID).UserId);
            }
        }

        [Fact]
        public void AnApplicationToAnUnknownGuildIsRefused()
        {
            using (TestPlayer m = TestPlayers.New(_server))
            {
                PointTests.GiveTemple(m);
                // With a temple, an unknown guild id is refused with -1, both for applying and for
                // accepting an invitation.
                Assert.Equal(-1, Ask(m, Request(METHOD.RequestID_GuildApply, 987654), METHOD.CallbackID_GuildApplyResult).ReadInt());
                Assert.Equal(-1, Ask(m, Request(METHOD.RequestID_GuildInviteAccept, 987654), METHOD.CallbackID_GuildInviteAcceptResult).ReadInt());
            }
        }

        [Fact]
        public void AnInvitationIsListedThenAcceptedOrRejected()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer r = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                // The chairman invites two players who have no temple; an invitation does not need
                // the invitee's temple.
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildInvite, a.EmperorName), METHOD.CallbackID_GuildInviteResult).ReadInt());
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildInvite, r.EmperorName), METHOD.CallbackID_GuildInviteResult).ReadInt());
                // Inviting oneself gives 1.
                Assert.Equal(1, Ask(c, Request(METHOD.RequestID_GuildInvite, c.EmperorName), METHOD.CallbackID_GuildInviteResult).ReadInt());
                // Gives the server 300 ms before the invitation lists are read.
                Thread.Sleep(300);
                // The invitee's list holds exactly the one guild that invited them.
                List<Guild> invites = ReadList<Guild>(Ask(a, Request(METHOD.RequestID_GuildUserInviteListView), METHOD.CallbackID_GuildUserInviteListRetrieve));
                Assert.Equal(g.Id, Assert.Single(invites).Id);
                GuildMemberList invited;
                GuildMemberList.Read(Ask(c, Request(METHOD.RequestID_GuildInviteListView), METHOD.CallbackID_GuildInviteListRetrieve), out invited);
                // The chairman's list holds both invited players and not the self-invitation that
                // was refused.
                Assert.Equal(2, invited.Count);
                // Accepting an invitation needs the invitee's temple, like an application does.
                PointTests.GiveTemple(a);
                Assert.Equal(0, Ask(a, Request(METHOD.RequestID_GuildInviteAccept, g.Id), METHOD.CallbackID_GuildInviteAcceptResult).ReadInt());
                WaitLevel(a, GuildLevel.GuildLevel_Member);
                // Rejecting the invitation removes it from the invitee's list.
                Assert.Equal(0, Ask(r, Request(METHOD.RequestID_GuildInviteReject, g.Id), METHOD.CallbackID_GuildInviteRejectResult).ReadInt());
                Assert.Equal(0, Ask(r, Request(METHOD.RequestID_GuildUserInviteListView), METHOD.CallbackID_GuildUserInviteListRetrieve).ReadInt());
                PointTests.GiveTemple(r);
                // The invitation is gone after the rejection, so accepting it later gives 2 even
                // with a temple.
                Assert.Equal(2, Ask(r, Request(METHOD.RequestID_GuildInviteAccept, g.Id), METHOD.CallbackID_GuildInviteAcceptResult).ReadInt());
            }
        }

        [Fact]
        public void JoiningByApplicationDropsTheInvitationsOfOtherGuilds()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Found(a);
                Guild gb = Found(b);
                // m is invited by guild A but then joins guild B by application.
                Assert.Equal(0, Ask(a, Request(METHOD.RequestID_GuildInvite, m.EmperorName), METHOD.CallbackID_GuildInviteResult).ReadInt());
                Join(b, m, gb.Id);
                // After the join, the invitation is gone both from m's own list and from the
                // inviting guild's list.
                Assert.Equal(0, Ask(m, Request(METHOD.RequestID_GuildUserInviteListView), METHOD.CallbackID_GuildUserInviteListRetrieve).ReadInt());
                Assert.Equal(0, Ask(a, Request(METHOD.RequestID_GuildInviteListView), METHOD.CallbackID_GuildInviteListRetrieve).ReadInt());
            }
        }

        // ---- ranks, chairman, leaving ----

        [Fact]
        public void RanksAreChangedByOfficersOnlyAndRevoked()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, m, g.Id);
                // A plain member gets the forbidden callback for rank changes, info changes and
                // accepting applicants.
                Ask(m, Request(METHOD.RequestID_GuildChangeLevel, c.UserID, GuildLevel.GuildLevel_Official), METHOD.CallbackID_GuildForbidden);
                Ask(m, Request(METHOD.RequestID_GuildModifyInfo, "n", "b", "b"), METHOD.CallbackID_GuildForbidden);
                Ask(m, Request(METHOD.RequestID_GuildAccept, c.UserID), METHOD.CallbackID_GuildForbidden);
                // The chairman rank cannot be given through GuildChangeLevel, which answers 1;
                // TheChairmanIsGivenToAMember uses GuildGiveChairman for that.
                Assert.Equal(1, Ask(c, Request(METHOD.RequestID_GuildChangeLevel, m.UserID, GuildLevel.GuildLevel_Chairman), METHOD.CallbackID_GuildChangeLevelResult).ReadInt());
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildChangeLevel, m.UserID, GuildLevel.GuildLevel_Official), METHOD.CallbackID_GuildChangeLevelResult).ReadInt());
                // The member list shows the new official rank.
                Assert.Equal(GuildLevel.GuildLevel_Official, Member(Members(c), m.UserID).Level);
                // An official can resign the rank and drops back to member.
                Assert.Equal(0, Ask(m, Request(METHOD.RequestID_GuildRevoke), METHOD.CallbackID_GuildRevokeResult).ReadInt());
                Assert.Equal(GuildLevel.GuildLevel_Member, Member(Members(c), m.UserID).Level);
                // A member has no rank left to resign and gets the forbidden callback.
                Ask(m, Request(METHOD.RequestID_GuildRevoke), METHOD.CallbackID_GuildForbidden);
                // The chairman cannot resign this way and gets 2.
                Assert.Equal(2, Ask(c, Request(METHOD.RequestID_GuildRevoke), METHOD.CallbackID_GuildRevokeResult).ReadInt());
            }
        }

        [Fact]
        public void TheChairmanIsGivenToAMember()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, m, g.Id);
                // Giving the chairman to a name no player has gives 2.
                Assert.Equal(2, Ask(c, Request(METHOD.RequestID_GuildGiveChairman, TestPlayers.UniqueName("nobody")), METHOD.CallbackID_GuildGiveChairmanResult).ReadInt());
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildGiveChairman, m.EmperorName), METHOD.CallbackID_GuildGiveChairmanResult).ReadInt());
                // Both ranks swap: the former member becomes chairman and the former chairman a
                // member.
                WaitLevel(m, GuildLevel.GuildLevel_Chairman);
                WaitLevel(c, GuildLevel.GuildLevel_Member);
                // Waits until the database holds the new chairman's user id.
                Assert.Equal(m.UserID, Saved(g.Id, s => s.Chairman == m.UserID).Chairman);
            }
        }

        [Fact]
        public void AMemberQuitsOrIsFiredAndAChairmanWithMembersCannotQuit()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            using (TestPlayer f = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, q, g.Id);
                Join(c, f, g.Id);
                // A chairman whose guild still has other members cannot quit and gets 2.
                Assert.Equal(2, Ask(c, Request(METHOD.RequestID_GuildQuit), METHOD.CallbackID_GuildQuitResult).ReadInt());
                Assert.Equal(0, Ask(q, Request(METHOD.RequestID_GuildQuit), METHOD.CallbackID_GuildQuitResult).ReadInt());
                // The member who quit reaches rank -1, meaning no guild.
                WaitLevel(q, (GuildLevel)(-1));
                // A plain member trying to fire the chairman gets the forbidden callback.
                Ask(f, Request(METHOD.RequestID_GuildFire, c.EmperorName), METHOD.CallbackID_GuildForbidden);
                // Firing oneself gives 2, and a name no player has gives 1.
                Assert.Equal(2, Ask(c, Request(METHOD.RequestID_GuildFire, c.EmperorName), METHOD.CallbackID_GuildFireResult).ReadInt());
                Assert.Equal(1, Ask(c, Request(METHOD.RequestID_GuildFire, TestPlayers.UniqueName("nobody")), METHOD.CallbackID_GuildFireResult).ReadInt());
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildFire, f.EmperorName), METHOD.CallbackID_GuildFireResult).ReadInt());
                WaitLevel(f, (GuildLevel)(-1));
                // Only the chairman is left in the saved guild.
                Assert.Single(Saved(g.Id, s => s.Members.Count == 1).Members);
                // The fired player's report page for category "3" has two rows, where a join alone
                // gave one in AnApplicationIsAuditedAcceptedAndLogged.
                Assert.Equal(2, ReportTests.Page(f, "3").Count);
            }
        }

        [Fact]
        public void FiringAndGivingTheChairmanAreRefusedDuringThePointFight()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, m, g.Id);
                // The handlers are called directly on the server thread with the chairman's
                // session id, because the changed point-fight window only holds inside this one
                // server job.
                DuringPointFight(delegate
                {
                    short session = PlayerManager.Instance.GetPlayer(c.UserID).SessionID;
                    FengShenServer.Game.GuildTable.Instance.OnGuildFire(m.EmperorName, session);
                    FengShenServer.Game.GuildTable.Instance.OnGuildGiveChairman(m.EmperorName, session);
                });
                // The replies still go out to the chairman's client: -3 for the firing and -2 for
                // giving away the chairman.
                Assert.Equal(-3, c.Client.Receive(METHOD.CallbackID_GuildFireResult).ReadInt());
                Assert.Equal(-2, c.Client.Receive(METHOD.CallbackID_GuildGiveChairmanResult).ReadInt());
                // Neither action took effect: the member keeps the member rank and the chairman
                // stays chairman.
                Assert.Equal(g.Id, WaitLevel(m, GuildLevel.GuildLevel_Member).Id);
                WaitLevel(c, GuildLevel.GuildLevel_Chairman);
            }
        }

        [Fact]
        public void AnOfficerRefusedToQuitKeepsTheGeneralsOffered()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, m, g.Id);
                // The member is first made an official.
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildChangeLevel, m.UserID, GuildLevel.GuildLevel_Official), METHOD.CallbackID_GuildChangeLevelResult).ReadInt());
                ServerFixture.OnServer(delegate
                {
                    // A general offered by the member is added straight to the guild's point info
                    // on the server thread.
                    GuildPointManager.Instance.GetGuildPointInfo(g.Id).AddGuildGeneralInfo(new GuildGeneralInfo { GuildID = g.Id, UserID = m.UserID, GeneralName = "offered" });
                });
                // With the general offered, the official's quit is refused with 3.
                Assert.Equal(3, Ask(m, Request(METHOD.RequestID_GuildQuit), METHOD.CallbackID_GuildQuitResult).ReadInt());
                bool offered = false;
                // The offered general is still recorded for the member after the refusal.
                ServerFixture.OnServer(delegate { offered = GuildPointManager.Instance.IsUserOfferGeneral(EmperorManager.Instance.GetEmperor(m.UserID)); });
                Assert.True(offered);
            }
        }

        [Fact]
        public void TheGuildsInfoIsModifiedAndSaved()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                string name = TestPlayers.UniqueName("r");
                // Changes the guild's name, brief and bulletin in one request.
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildModifyInfo, name, "brief", "bulletin"), METHOD.CallbackID_GuildModifyInfoResult).ReadInt());
                g = Read<Guild>(Ask(c, Request(METHOD.RequestID_GuildEnter), METHOD.CallbackID_GuildInfoRetrieve));
                // GuildEnter shows all three new values.
                Assert.Equal(new[] { name, "brief", "bulletin" }, new[] { g.Name, g.Brief, g.Bulletin });
                // Waits for the save that carries the new name, then checks that the bulletin was
                // saved with it.
                Assert.Equal("bulletin", Saved(g.Id, s => s.Name == name).Bulletin);
            }
        }

        // ---- relations ----

        [Fact]
        public void ARenamedGuildKeepsItsMembersAndTakesNoDirtyOrTakenName()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            using (TestPlayer o = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, m, g.Id);
                Guild other = Found(o);
                // A name starting with "dirtyword" is refused with 1, and so is the other guild's
                // taken name.
                Assert.Equal(1, Ask(c, Request(METHOD.RequestID_GuildModifyInfo, TestPlayers.UniqueName("dirtyword"), "b", "b"), METHOD.CallbackID_GuildModifyInfoResult).ReadInt());
                Assert.Equal(1, Ask(c, Request(METHOD.RequestID_GuildModifyInfo, other.Name, "b", "b"), METHOD.CallbackID_GuildModifyInfoResult).ReadInt());
                // Re-sending the guild's own current name is accepted with 0, so its own name does
                // not count as taken.
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildModifyInfo, g.Name, "b", "b"), METHOD.CallbackID_GuildModifyInfoResult).ReadInt());
                string name = TestPlayers.UniqueName("r");
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildModifyInfo, name, "b", "b"), METHOD.CallbackID_GuildModifyInfoResult).ReadInt());
                // After the rename, the member is still in the guild and can quit with 0.
                Assert.Equal(0, Ask(m, Request(METHOD.RequestID_GuildQuit), METHOD.CallbackID_GuildQuitResult).ReadInt());
            }
        }

        [Fact]
        public void RelationsAreAddedViewedLoggedAndRemoved()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Guild ga = Found(a);
                Guild gb = Found(b);
                // Results: 6 for a guild name that does not exist, 7 for one's own guild, 0 when
                // added, and 2 for adding the same relation again.
                Assert.Equal(6, Ask(a, Request(METHOD.RequestID_GuildAddRelation, TestPlayers.UniqueName("nobody"), GuildDiplomatismType.GuildDiplomatismType_Friend), METHOD.CallbackID_GuildAddRelationResult).ReadInt());
                Assert.Equal(7, Ask(a, Request(METHOD.RequestID_GuildAddRelation, ga.Name, GuildDiplomatismType.GuildDiplomatismType_Friend), METHOD.CallbackID_GuildAddRelationResult).ReadInt());
                Assert.Equal(0, Ask(a, Request(METHOD.RequestID_GuildAddRelation, gb.Name, GuildDiplomatismType.GuildDiplomatismType_Friend), METHOD.CallbackID_GuildAddRelationResult).ReadInt());
                // The frame matches the previous one, so Send waits about 1.1 s before sending it.
                Assert.Equal(2, Ask(a, Request(METHOD.RequestID_GuildAddRelation, gb.Name, GuildDiplomatismType.GuildDiplomatismType_Friend), METHOD.CallbackID_GuildAddRelationResult).ReadInt());
                Assert.Equal(gb.Id, Assert.Single(Relations(a, GuildDiplomatismType.GuildDiplomatismType_Friend)).Id);
                // Waits for the database to show one friend guild and checks that it is guild B.
                Assert.Equal(gb.Id, Assert.Single(Saved(ga.Id, s => s.Friends.Count == 1).Friends).Id);
                // The other guild's log gets one entry for the relation added to it.
                OutStream os = Ask(b, Request(METHOD.RequestID_GuildLogView, 1, 10), METHOD.CallbackID_GuildLogRetrieve);
                os.ReadInt();
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(0, Ask(a, Request(METHOD.RequestID_GuildRemoveRelation, gb.Name, GuildDiplomatismType.GuildDiplomatismType_Friend), METHOD.CallbackID_GuildRemoveRelationResult).ReadInt());
                // Removing a relation that is gone gives 1.
                Assert.Equal(1, Ask(a, Request(METHOD.RequestID_GuildRemoveRelation, gb.Name, GuildDiplomatismType.GuildDiplomatismType_Friend), METHOD.CallbackID_GuildRemoveRelationResult).ReadInt());
                Assert.Empty(Relations(a, GuildDiplomatismType.GuildDiplomatismType_Friend));
                // After the friend relation is removed, the same guild can be added as an enemy.
                Assert.Equal(0, Ask(a, Request(METHOD.RequestID_GuildAddRelation, gb.Name, GuildDiplomatismType.GuildDiplomatismType_Enemy), METHOD.CallbackID_GuildAddRelationResult).ReadInt());
                Assert.Single(Relations(a, GuildDiplomatismType.GuildDiplomatismType_Enemy));
            }
        }

        [Fact]
        public void AFriendGuildIsListedWithItsOwnRank()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                Guild ga = Found(a);
                Guild gb = Found(b);
                Assert.Equal(0, Ask(a, Request(METHOD.RequestID_GuildAddRelation, gb.Name, GuildDiplomatismType.GuildDiplomatismType_Friend), METHOD.CallbackID_GuildAddRelationResult).ReadInt());
                // Ranks 7 and 3 are given to A and B so the two can be told apart in the reply.
                FengShenServer.Game.GuildRank ra = new FengShenServer.Game.GuildRank { Id = ga.Id, Rank = 7 };
                FengShenServer.Game.GuildRank rb = new FengShenServer.Game.GuildRank { Id = gb.Id, Rank = 3 };
                // Added to the server's rank list on the server thread; the finally removes these
                // two objects again by reference, so other tests never see them.
                ServerFixture.OnServer(delegate { FengShenServer.Game.Misc.Instance.GetGuildRankList().AddRange(new[] { ra, rb }); });
                try
                {
                    // The friend row carries B's own rank 3 and not A's rank 7.
                    Assert.Equal(3, Assert.Single(Relations(a, GuildDiplomatismType.GuildDiplomatismType_Friend)).Rank);
                }
                finally
                {
                    ServerFixture.OnServer(delegate { FengShenServer.Game.Misc.Instance.GetGuildRankList().RemoveAll(r => r == ra || r == rb); });
                }
            }
        }

        // ---- assets: contribute, level up, profit, manifests, histories ----

        [Fact]
        public void AContributionMovesGoldIntoTheGuildAndIsListedEverywhere()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                // Results: 1 for nothing contributed, 2 and 3 for a first or a second amount
                // beyond what the player has, and 0 for 100 gold.
                Assert.Equal(1, Ask(c, Request(METHOD.RequestID_GuildContribute, 0, 0), METHOD.CallbackID_GuildContributeResult).ReadInt());
                Assert.Equal(2, Ask(c, Request(METHOD.RequestID_GuildContribute, 100000000, 0), METHOD.CallbackID_GuildContributeResult).ReadInt());
                Assert.Equal(3, Ask(c, Request(METHOD.RequestID_GuildContribute, 0, 100000000), METHOD.CallbackID_GuildContributeResult).ReadInt());
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildContribute, 100, 0), METHOD.CallbackID_GuildContributeResult).ReadInt());
                GuildExtraInfo extra = Read<GuildExtraInfo>(Ask(c, Request(METHOD.RequestID_GetGuildExtraInfo), METHOD.CallbackID_GetGuildExtraInfoResult));
                // The guild's gold is reported as the string "100"; the guild holds one city.
                Assert.Equal("100", extra.Gold);
                Assert.Equal(1, extra.Cities);
                OutStream os = Ask(c, Request(METHOD.RequestID_GetGuildContributes, 1, 10), METHOD.CallbackID_GetGuildContributesResult);
                // Two ints come before the list in this reply and in the two histories, and both
                // are skipped.
                os.ReadInt(); os.ReadInt();
                List<GuildMemberContribute> contributes = ReadList<GuildMemberContribute>(os);
                Assert.Equal("100", Assert.Single(contributes).Cost);
                // The guild-wide history and the chairman's own history each hold the single
                // contribution of 100.
                foreach (InStream request in new[] { Request(METHOD.RequestID_GetGuildContributeHistory, 1, 10), Request(METHOD.RequestID_GetGuildMemberContributeHistory, c.UserID, 1, 10) })
                {
                    os = Ask(c, request, METHOD.CallbackID_GetGuildContributeHistoryResult);
                    os.ReadInt(); os.ReadInt();
                    List<GuildContributeHistory> history = ReadList<GuildContributeHistory>(os);
                    Assert.Equal("100", Assert.Single(history).Cost);
                }
                os = Ask(c, Request(METHOD.RequestID_GetGuildIncomeManifest, 1, 10), METHOD.CallbackID_GetGuildManifestResult);
                os.ReadInt(); os.ReadInt();
                List<GuildManifest> income = ReadList<GuildManifest>(os);
                // The income manifest holds one row with the amount of 100.
                Assert.Equal(100, Assert.Single(income).Amount);
                Assert.Equal(100, Saved(g.Id, s => s.Asset.Gold == 100).Asset.Gold);
                // The history of a user id with no member in the guild answers nothing.
                AssertSilent(c, Request(METHOD.RequestID_GetGuildMemberContributeHistory, 987654, 1, 10), METHOD.CallbackID_GetGuildContributeHistoryResult);
            }
        }

        [Fact]
        public void AGuildLevelsUpWithTenMembersAndItsAssets()
        {
            // A list is used instead of using blocks because the number of players grows during
            // the test; the finally disposes every one of them.
            List<TestPlayer> players = new List<TestPlayer> { TestPlayers.New(_server) };
            try
            {
                TestPlayer c = players[0];
                Guild g = Found(c);
                List<GuildUp> ups = ReadList<GuildUp>(Ask(c, Request(METHOD.RequestID_GetGuildUp), METHOD.CallbackID_GetGuildUpResult));
                // The first level-up row asks for 1000 gold and 100 money to reach level 1.
                Assert.Equal(new[] { 1, 1000, 100 }, new[] { ups[0].Level, ups[0].Gold, ups[0].Money });
                // With one member and no assets the level-up is refused with 3.
                Assert.Equal(3, Ask(c, Request(METHOD.RequestID_GuildLevelUp), METHOD.CallbackID_GuildLevelUpResult).ReadInt());
                // Nine more players join, making ten members together with the chairman.
                for (int i = 0; i < 9; i++)
                {
                    players.Add(TestPlayers.New(_server));
                    Join(c, players[i + 1], g.Id);
                }
                // Ten members are not enough without the assets, and the answer is now 4.
                Assert.Equal(4, Ask(c, Request(METHOD.RequestID_GuildLevelUp), METHOD.CallbackID_GuildLevelUpResult).ReadInt());
                // Set on the server thread: 1500 gold and 100 money, so both costs can be paid.
                ServerFixture.OnServer(delegate { ServerGuild(g.Id).Asset.Gold = 1500; ServerGuild(g.Id).Asset.Money = 100; });
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildLevelUp), METHOD.CallbackID_GuildLevelUpResult).ReadInt());
                GuildExtraInfo extra = Read<GuildExtraInfo>(Ask(players[1], Request(METHOD.RequestID_GetGuildExtraInfo), METHOD.CallbackID_GetGuildExtraInfoResult));
                // Worked through: gold 1500 - 1000 = 500, money 100 - 100 = 0, level 1, and 10
                // members. The 10 is read from the field named Cities, which was 1 for a
                // single-member guild in the contribution test.
                Assert.Equal(new object[] { 1, "500", 0, 10 }, new object[] { extra.Level, extra.Gold, extra.Money, extra.Cities });
                // Waits for the database to show level 1 together with the lowered gold.
                Assert.Equal(500, Saved(g.Id, s => s.Level == 1 && s.Asset.Gold == 500).Asset.Gold);
            }
            finally
            {
                players.ForEach(p => p.Dispose());
            }
        }

        [Fact]
        public void AProfitSharesTheGuildsMoneyOnceAMonth()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, m, g.Id);
                // A member asking for a profit share is refused with -1.
                Assert.Equal(-1, Ask(m, Request(METHOD.RequestID_GuildProfit, 0, 10000), METHOD.CallbackID_GuildProfitResult).ReadInt());
                // The chairman gets 3 for a unit of 10 and 5 for a unit of 10000 while the guild
                // has no money.
                Assert.Equal(3, Ask(c, Request(METHOD.RequestID_GuildProfit, 0, 10), METHOD.CallbackID_GuildProfitResult).ReadInt());
                // This frame is sent again at the next two requests; Send spaces the three about
                // 1.1 s apart, and only the server-side changes in between alter the answer.
                Assert.Equal(5, Ask(c, Request(METHOD.RequestID_GuildProfit, 0, 10000), METHOD.CallbackID_GuildProfitResult).ReadInt());
                ServerFixture.OnServer(delegate { ServerGuild(g.Id).Asset.Money = 10000; });
                // With 10000 money the answer is 6 until the last profit time is moved 31 days
                // back.
                Assert.Equal(6, Ask(c, Request(METHOD.RequestID_GuildProfit, 0, 10000), METHOD.CallbackID_GuildProfitResult).ReadInt());
                ServerFixture.OnServer(delegate { ServerGuild(g.Id).Asset.ProfitTime = DateTime.Now.AddDays(-31); });
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildProfit, 0, 10000), METHOD.CallbackID_GuildProfitResult).ReadInt());
                OblationExResourceInfo info;
                OblationExResourceInfo.Read(Ask(c, Request(METHOD.RequestID_ShowOblationExInfo), METHOD.CallbackID_ShowOblationExInfoRsp), out info);
                // The chairman, who started with 0 money, now holds the 10000 unit.
                Assert.Equal(10000, info.Money);
                OutStream os = Ask(c, Request(METHOD.RequestID_GetGuildPayoutManifest, 1, 10), METHOD.CallbackID_GetGuildManifestResult);
                os.ReadInt(); os.ReadInt();
                List<GuildManifest> payout = ReadList<GuildManifest>(os);
                // The payout manifest holds one row with the unit of 10000.
                Assert.Equal(10000, Assert.Single(payout).Unit);
                // Waits for the database to show the guild's money at 0.
                Assert.Equal(0, Saved(g.Id, s => s.Asset.Money == 0).Asset.Money);
            }
        }

        // ---- skills ----

        private static GuildSkill Skill(TestPlayer p, int request, int reply, int id)
        {
            // Lists the skills through the given request and finds the one with the given id;
            // throws when it is not listed.
            List<GuildSkill> list = ReadList<GuildSkill>(Ask(p, Request(request), reply));
            foreach (GuildSkill s in list)
                if (s.Id == id)
                    return s;
            throw new Exception("no skill " + id);
        }

        [Fact]
        public void ASkillIsPricedResearchedAndMade()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, m, g.Id);
                // Skill 1 starts at a price of 100.
                Assert.Equal(100, Skill(c, METHOD.RequestID_GetGuildSkill, METHOD.CallbackID_GetGuildSkillResult, 1).Price);
                // Results: -1 for a member, 1 for skill 99, 2 for a price of 500, and 0 for 120
                // set by the chairman.
                Assert.Equal(-1, Ask(m, Request(METHOD.RequestID_SetGuildSkillPrice, 1, 120), METHOD.CallbackID_SetGuildSkillPriceResult).ReadInt());
                Assert.Equal(1, Ask(c, Request(METHOD.RequestID_SetGuildSkillPrice, 99, 120), METHOD.CallbackID_SetGuildSkillPriceResult).ReadInt());
                Assert.Equal(2, Ask(c, Request(METHOD.RequestID_SetGuildSkillPrice, 1, 500), METHOD.CallbackID_SetGuildSkillPriceResult).ReadInt());
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_SetGuildSkillPrice, 1, 120), METHOD.CallbackID_SetGuildSkillPriceResult).ReadInt());
                Assert.Equal(120, Skill(c, METHOD.RequestID_GetGuildSkill, METHOD.CallbackID_GetGuildSkillResult, 1).Price);

                // Research is refused with -1 for a member and 4 for a chairman whose guild has no
                // money.
                Assert.Equal(-1, Ask(m, Request(METHOD.RequestID_ResearchGuildSkill, 1), METHOD.CallbackID_ResearchGuildSkillResult).ReadInt());
                Assert.Equal(4, Ask(c, Request(METHOD.RequestID_ResearchGuildSkill, 1), METHOD.CallbackID_ResearchGuildSkillResult).ReadInt());
                // With 100 money put in the guild, the research starts (0); a second research of
                // the same skill gives 5.
                ServerFixture.OnServer(delegate { ServerGuild(g.Id).Asset.Money = 100; });
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_ResearchGuildSkill, 1), METHOD.CallbackID_ResearchGuildSkillResult).ReadInt());
                Assert.Equal(5, Ask(c, Request(METHOD.RequestID_ResearchGuildSkill, 1), METHOD.CallbackID_ResearchGuildSkillResult).ReadInt());
                FengShenServer.Game.GuildSkill saved = null;
                // Waits for the saved skill to show status 1 with the price 120, and keeps the
                // matching row in saved.
                Saved(g.Id, s => (saved = s.Skills.Find(k => k.SkillId == 1)) != null && saved.Status == 1 && saved.Price == 120);
                // The research is saved to finish about an hour after now, between 55 and 61
                // minutes.
                Assert.InRange(saved.FinishTime, DateTime.Now.AddMinutes(55), DateTime.Now.AddMinutes(61));

                // Making a skill whose research is still at status 1 gives 1.
                Assert.Equal(1, Ask(m, Request(METHOD.RequestID_MakeGuildSkill, 1), METHOD.CallbackID_MakeGuildSkillResult).ReadInt());
                ServerFixture.OnServer(delegate
                {
                    // Status 2 is set on the server thread so the skill can be made.
                    ServerGuild(g.Id).Skills.Find(k => k.SkillId == 1).Status = 2;
                });
                // The member has no money and gets 5.
                Assert.Equal(5, Ask(m, Request(METHOD.RequestID_MakeGuildSkill, 1), METHOD.CallbackID_MakeGuildSkillResult).ReadInt());
                // Gives the member exactly the price of 120.
                ServerFixture.OnServer(delegate { PlayerManager.Instance.GetPlayer(m.UserID).Money += 120; });
                Assert.Equal(0, Ask(m, Request(METHOD.RequestID_MakeGuildSkill, 1), METHOD.CallbackID_MakeGuildSkillResult).ReadInt());
                // Making the same skill again gives 4.
                Assert.Equal(4, Ask(m, Request(METHOD.RequestID_MakeGuildSkill, 1), METHOD.CallbackID_MakeGuildSkillResult).ReadInt());
                // The member's own skill list shows the skill at its price of 120.
                Assert.Equal(120, Skill(m, METHOD.RequestID_GetMemberSkill, METHOD.CallbackID_GetMemberSkillResult, 1).Price);
                FengShenServer.Game.MemberSkill made = null;
                // Polls the database up to 20 times, 100 ms apart, for the member's skill row at
                // status 1.
                for (int i = 0; i < 20 && made == null; i++, Thread.Sleep(100))
                    ServerFixture.OnServer(delegate { made = DbAccess.Instance.GetGuildMemberSkill(g.Id).Find(k => k.MemberId == m.UserID && k.Status == 1); });
                // The made skill finishes within about a minute of now.
                Assert.InRange(made.Finish, DateTime.Now, DateTime.Now.AddMinutes(1.1));
                GuildExtraInfo extra = Read<GuildExtraInfo>(Ask(c, Request(METHOD.RequestID_GetGuildExtraInfo), METHOD.CallbackID_GetGuildExtraInfoResult));
                // The guild's money is asserted as 120, the price the member paid for the make.
                Assert.Equal(120, extra.Money);
            }
        }

        // ---- reports ----

        [Fact]
        public void AMembersReportsAreListedAndViewed()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                OutStream os = Ask(c, Request(METHOD.RequestID_GetGuildReport, 1, 10), METHOD.CallbackID_GetGuildReportResult);
                // Two ints precede the count of reports; both are skipped.
                os.ReadInt(); os.ReadInt();
                Assert.Equal(0, os.ReadInt());
                // Viewing an unknown report answers nothing.
                AssertSilent(c, Request(METHOD.RequestID_ViewGuildReport, 987654), METHOD.CallbackID_ViewGuildReportResult);
                // Reports come from fights; one is put in the guild's list as a fight does.
                ServerFixture.OnServer(delegate
                {
                    // Inserted at the front of the server's list on the server thread, so it is
                    // the first row of page 1.
                    ServerGuild(g.Id).Reports.Insert(0, new FengShenServer.Game.GuildReport { ReportId = 987655, GuildId = g.Id, Category = "1", Title = "siege",
                        Start = "a", StartPos = "1*1", Occur = "b", OccurPos = "2*2", Content = "<Report/>", CreateTime = DateTime.Now, StartUser = "x", OccurUser = "y", OpponentGuild = "z" });
                });
                os = Ask(c, Request(METHOD.RequestID_GetGuildReport, 1, 10), METHOD.CallbackID_GetGuildReportResult);
                os.ReadInt(); os.ReadInt();
                Assert.Equal(1, os.ReadInt());
                // The first field of the report row is its id.
                Assert.Equal(987655, os.ReadInt());
                // Viewing the report answers its id, its title, three strings that are skipped,
                // and then its content.
                os = Ask(c, Request(METHOD.RequestID_ViewGuildReport, 987655), METHOD.CallbackID_ViewGuildReportResult);
                Assert.Equal(987655, os.ReadInt());
                Assert.Equal("siege", os.ReadString());
                os.ReadString(); os.ReadString(); os.ReadString();
                Assert.Equal("<Report/>", os.ReadString());
            }
        }

        // ---- elohim ----

        [Fact]
        public void TheChairmanChangesTheElohimOfItsFaction()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer m = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                Join(c, m, g.Id);
                GuildElohimBuffInfo info;
                GuildElohimBuffInfo.Read(Ask(c, Request(METHOD.RequestID_GetGuilEloHimInfo), METHOD.CallbackID_GetGuidElohimRsp), out info);
                // A new guild starts with TianZun.
                Assert.Equal((int)EnumElohim.TianZun, info.elohimInfo.id);
                // Results: 8061 for a member, 8062 for the elohim the guild already has, 8015 for
                // ZhuJiao, and 8016 for XianWen, which is the change that takes effect.
                Assert.Equal(8061, Ask(m, Request(METHOD.RequestID_ChangeGuildElohimReq, EnumElohim.XianWen), METHOD.CallbackID_ChangeGuildElohimRsp).ReadInt());
                Assert.Equal(8062, Ask(c, Request(METHOD.RequestID_ChangeGuildElohimReq, EnumElohim.TianZun), METHOD.CallbackID_ChangeGuildElohimRsp).ReadInt());
                Assert.Equal(8015, Ask(c, Request(METHOD.RequestID_ChangeGuildElohimReq, EnumElohim.ZhuJiao), METHOD.CallbackID_ChangeGuildElohimRsp).ReadInt());
                Assert.Equal(8016, Ask(c, Request(METHOD.RequestID_ChangeGuildElohimReq, EnumElohim.XianWen), METHOD.CallbackID_ChangeGuildElohimRsp).ReadInt());
                // The member now sees XianWen.
                GuildElohimBuffInfo.Read(Ask(m, Request(METHOD.RequestID_GetGuilEloHimInfo), METHOD.CallbackID_GetGuidElohimRsp), out info);
                Assert.Equal((int)EnumElohim.XianWen, info.elohimInfo.id);
                // Waits for the database to show the new elohim.
                Assert.Equal((int)EnumElohim.XianWen, Saved(g.Id, s => s.ElohimID == (int)EnumElohim.XianWen).ElohimID);
            }
        }

        [Fact]
        public void AChangedElohimIsSavedAtLevelOneWithNoFriendship()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                // The change is accepted with 8016, as in TheChairmanChangesTheElohimOfItsFaction.
                Assert.Equal(8016, Ask(c, Request(METHOD.RequestID_ChangeGuildElohimReq, EnumElohim.XianWen), METHOD.CallbackID_ChangeGuildElohimRsp).ReadInt());
                FengShenServer.Game.Guild saved = Saved(g.Id, s => s.ElohimID == (int)EnumElohim.XianWen);
                // Saved at level 1 with friendship 0; both are compared as longs.
                Assert.Equal(new long[] { 1, 0 }, new long[] { saved.ElohimLev, saved.ElohimFriendValue });
            }
        }

        [Fact]
        public void AnOfferingRaisesTheElohimsFriendship()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            {
                Guild g = Found(c);
                // The player starts with 0 money, so adding 10 gives exactly what the offering
                // below spends.
                ServerFixture.OnServer(delegate { PlayerManager.Instance.GetPlayer(c.UserID).Money += 10; });
                // An offering of 10 in its second field, with no equipment (-1) in its last.
                OutStream os = Ask(c, Request(METHOD.RequestID_ExEloHimFriendData, 0, 10, 0, 0, 0, 0, -1), METHOD.CallbackID_UpdateElohimFriendValue);
                Assert.Equal(1, os.ReadInt());
                // The reply gives 1 and the new friendship as the string "100": an offering of 10
                // brought it from 0 to 100.
                Assert.Equal("100", os.ReadString());
                GuildElohimBuffInfo info;
                GuildElohimBuffInfo.Read(Ask(c, Request(METHOD.RequestID_GetGuilEloHimInfo), METHOD.CallbackID_GetGuidElohimRsp), out info);
                Assert.Equal("100", info.elohimInfo.friendValue);
                // Waits for the database to store the friendship of 100.
                Assert.Equal(100, Saved(g.Id, s => s.ElohimFriendValue == 100).ElohimFriendValue);
                OblationExResourceInfo left;
                OblationExResourceInfo.Read(Ask(c, Request(METHOD.RequestID_ShowOblationExInfo), METHOD.CallbackID_ShowOblationExInfoRsp), out left);
                // The 10 offered was all the money the player had, so 0 is left.
                Assert.Equal(0, left.Money);
            }
        }

        [Fact]
        public void AnElohimBuffIsBoughtWithContributionOnceADay()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            {
                Found(c);
                // With no contribution yet, buying is refused with 8018 on the fail callback.
                Assert.Equal(8018, Ask(c, Request(METHOD.RequestID_BuyElohimBuffRq, 1), METHOD.CallbackID_BuyElohimBuffFail).ReadInt());
                Assert.Equal(0, Ask(c, Request(METHOD.RequestID_GuildContribute, 100, 0), METHOD.CallbackID_GuildContributeResult).ReadInt());
                // After contributing 100, the buy succeeds with 8017. The frame matches the one
                // from the first attempt, so Send may wait before sending it.
                Assert.Equal(8017, Ask(c, Request(METHOD.RequestID_BuyElohimBuffRq, 1), METHOD.CallbackID_BuyElohimBuffSucc).ReadInt());
                // A second buy the same day is refused with 8012.
                Assert.Equal(8012, Ask(c, Request(METHOD.RequestID_BuyElohimBuffRq, 1), METHOD.CallbackID_BuyElohimBuffFail).ReadInt());
                OutStream os = Ask(c, Request(METHOD.RequestID_GetGuildContributes, 1, 10), METHOD.CallbackID_GetGuildContributesResult);
                os.ReadInt(); os.ReadInt();
                // The member's contribution drops from 100 to "90", so the buy spent 10 of it.
                Assert.Equal("90", Assert.Single(ReadList<GuildMemberContribute>(os)).Cost);
            }
        }
    }
}
