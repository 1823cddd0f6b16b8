/*
 * Drives the guilds' strong-point war requests against a running game server, one request and
 * reply at a time. Request packs a request id and its fields into a stream. A TestPlayer's client
 * sends it, and Ok or Fail reads the success reply or the failure code. Guilds are set up through
 * the ordinary guild requests (CreateGuild, Join, Befriend), while state a client cannot set, such
 * as the point's owner, a city's temple and soldiers, or the end of a fight, is changed inside
 * ServerFixture.OnServer delegates on the server thread. Every test shares the one server and
 * strong point 1 through the "server" collection, so tests set the owner with SetOwner before
 * relying on it. Replies are read field by field and must follow the order in which the server
 * writes them.
 */
using System;
using System.Threading;
using FengShenServer;
using FengShenServer.Game;
using GuildProtocolServer;
using METHOD = GuildProtocolServer.METHOD;
using VirtualWorld;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// The PointRequest jobs (the guilds' strong-point war), sent as a client sends them. Strong
    /// point 1 is the one of db/02_state.sql; the weekly fight itself is started by the core at the
    /// configured time, so the tests run in the sign-up window before it and settle a fight with
    /// PointFightManager.OnePointFightOver on the server thread.
    /// </summary>
    [Collection("server")]
    public class PointTests
    {
        /// <summary>
        /// Each request id is followed by the ids of its success and failure replies, in the order
        /// Ok and Fail take them; a request with a single reply id has only that one constant after
        /// it.
        /// </summary>
        private const int StartTime = -484599226, StartTimeReply = 98482660;
        private const int InfluenceMap = -1377164671, InfluenceMapReply = 1551686966;
        private const int Vote = -783750565, VoteOK = -30980822, VoteFail = -115795968;
        private const int SetPoint = -1636636288, SetPointOK = 929667874, SetPointFail = -990446506;
        private const int Reward = -2075787922, RewardOK = 233802473, RewardFail = 1654300601;
        private const int PointSoldier = -183227883, PointSoldierOK = -727076265, PointSoldierFail = -1627926663;
        private const int PointInfo = 677794021, PointInfoOK = 803738409, PointInfoFail = 52838268;
        private const int SetList = 1919028085, SetListOK = -875895705, SetListFail = -1246711619;
        private const int GeneralPage = 1600592801, GeneralPageOK = -1015474588, GeneralPageFail = -1175047400;
        private const int OfferGenerals = 29338767, OfferGeneralsOK = -1766683192, OfferGeneralsFail = -117615459;
        private const int Offer = -1705036840, OfferOK = 865462059, OfferFail = 1301121935;
        private const int ViewOffer = 1676119206, ViewOfferOK = 1900537514, ViewOfferFail = 2190852;
        private const int PartIn = 1303719297, PartInOK = 1626330039, PartInFail = 262955069;
        private const int PartInRemove = -1057132840, RemoveOK = -1132979150, RemoveFail = 1636431767;
        private const int Members = 397293415, MembersOK = 1024180506, MembersFail = -1532375439;
        private const int Controller = 65556458, ControllerOK = 2120006973, ControllerFail = 159984965;
        private const int AssitSet = 1599592029, AssitOK = 545313152, AssitFail = -1566913483;
        private const int GeneralSet = 1070024077, GeneralSetOK = 368023436, GeneralSetFail = 1014428810;
        private const int Award = 362693724, AwardOK = -291457261, AwardFail = 557145484;
        private const int BounsGoods = -1958354289, BounsGoodsReply = -1432710794;
        private const int BuyBouns = -1294972400, BuyOK = -348220772, BuyFail = 505893103;
        private const int Battle = -607008189, BattleOK = -1373541175, BattleFail = -1270249109;
        private const int Report = -537814583, ReportOK = -230933117, ReportFail = -1163682607;
        /// <summary>
        /// Ready and BattleInfo have no OK/Fail pair: both are answered with RequestBattleFail when
        /// refused, and BattleInfo is answered with BeachHeadInfo during a battle.
        /// </summary>
        private const int Ready = 237076327, BattleInfo = -1144648620, RequestBattleFail = -677045870, BeachHeadInfo = -1554679461;
        /// <summary>
        /// The strong point every test works on; many OK replies start by echoing it, which the
        /// tests assert as their first int.
        /// </summary>
        private const int Point = 1;
        /// <summary>
        /// Sign-up modes sent as the byte field of PartIn; the tests cast them to
        /// EnumPointPartInRelation to compare with a reply's PartInMode, so they must keep the
        /// values of that enum.
        /// </summary>
        private const byte AssitDefence = 1, MainAttack = 2, AssitAttack = 3;

        private readonly ServerFixture _server;

        public PointTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Writes the id, then each field by its runtime type, so the C# type of an argument
        /// decides its width. For example, Request(PartIn, Point, MainAttack, 0) writes int, int,
        /// one byte (MainAttack is a const byte), int, while a plain literal 1 in the mode slot
        /// would go out as four bytes. Any field matching none of the listed types is cast to
        /// string, so other types throw InvalidCastException.
        /// </summary>
        private static InStream Request(int id, params object[] fields)
        {
            InStream ins = new InStream();
            ins.WriteInt(id);
            foreach (object f in fields)
            {
                if (f is int) ins.WriteInt((int)f);
                else if (f is byte) ins.WriteByte((byte)f);
                else if (f is bool) ins.WriteBool((bool)f);
                else if (f is GuildDiplomatismType) METHOD.GuildDiplomatismType_Write(ins, (GuildDiplomatismType)f);
                else if (f is PtStringList) PtStringList.Write(ins, (PtStringList)f);
                else if (f is PtGuildSoldierList) PtGuildSoldierList.Write(ins, (PtGuildSoldierList)f);
                else if (f is PtGuildGoodsTakeList) PtGuildGoodsTakeList.Write(ins, (PtGuildGoodsTakeList)f);
                else if (f is PtGuildGeneralSetList) PtGuildGeneralSetList.Write(ins, (PtGuildGeneralSetList)f);
                else if (f is PtIntList) PtIntList.Write(ins, (PtIntList)f);
                else ins.WriteString((string)f);
            }
            return ins;
        }

        /// <summary>
        /// Both ids are passed so the expectation knows which success and failure replies belong to
        /// this request.
        /// </summary>
        private static OutStream Ok(TestPlayer p, InStream request, int ok, int fail)
        {
            return TestPlayers.Expect(p.Client, request, ok, fail);
        }

        /// <summary>
        /// Sends the request, expects the Fail reply and returns its error code.
        /// </summary>
        private static int Fail(TestPlayer p, InStream request, int ok, int fail)
        {
            // The request is sent directly rather than through Ok, because here the failure reply
            // is the one expected.
            p.Client.Send(request);
            int id;
            // Waiting for either id means an unexpected success ends in a failed assertion instead
            // of a wait for a reply that never comes; the first int of a failure reply is the
            // error code the tests compare.
            OutStream os = p.Client.Receive(out id, ok, fail);
            Assert.Equal(fail, id);
            return os.ReadInt();
        }

        /// <summary>
        /// The PointInfo OK reply carries a bool and then a byte list that holds a whole serialized
        /// PtGuildPointInfo. The bytes are copied to an array and decoded with a second OutStream.
        /// Callers must already be in a guild, since a guildless player gets PointInfoFail with
        /// code 2.
        /// </summary>
        private static PtGuildPointInfo ViewPointInfo(TestPlayer p)
        {
            OutStream os = Ok(p, Request(PointInfo), PointInfoOK, PointInfoFail);
            // The tests expect this flag to be false before the embedded bytes.
            Assert.False(os.ReadBool());
            PtByteList bytes;
            PtByteList.Read(os, out bytes);
            byte[] raw = new byte[bytes.Count];
            bytes.CopyTo(raw);
            PtGuildPointInfo info;
            PtGuildPointInfo.Read(new OutStream(raw), out info);
            return info;
        }

        /// <summary>
        /// p's city gets a level-2 guild temple (needed to found or join a guild) and the gold to
        /// found one.
        /// </summary>
        internal static void GiveTemple(TestPlayer p)
        {
            ServerFixture.OnServer(delegate
            {
                // City state is reached through EmperorManager on the server thread, which is why
                // this runs inside OnServer.
                PlayerCityInfo city = EmperorManager.Instance.GetEmperor(p.UserID).GetCity(p.CityID);
                city.AddManageBuild(new CityManageBuildInfo { Position = 99, Level = 2, BuildItem = BuildItemInfoManager.Instance.GetManageBuild(EnumNamed.LeagueTemple) });
                city.BaseInfo.Gold += 20000;
            });
        }

        /// <summary>
        /// p founds a guild through GuildCreate; returns the guild's id once it exists.
        /// </summary>
        private static int CreateGuild(TestPlayer p)
        {
            GiveTemple(p);
            // The name comes from TestPlayers.UniqueName, so guilds founded by different tests get
            // different names; 0 and "qq" fill the request's remaining fields.
            p.Client.Send(Request(METHOD.RequestID_GuildCreate, TestPlayers.UniqueName("g"), 0, "qq"));
            // A result of 0 is the success the tests require before waiting for the guild.
            Assert.Equal(0, p.Client.Receive(METHOD.CallbackID_GuildCreateResult).ReadInt());
            // The guild is not usable at once, so PointInfo is polled up to 100 times, 100 ms
            // apart (about 10 s), until it answers OK. The reply read inside the loop is dropped,
            // and ViewPointInfo asks again to decode the guild id.
            for (int i = 0; i < 100; i++)
            {
                p.Client.Send(Request(PointInfo));
                int id;
                OutStream os = p.Client.Receive(out id, PointInfoOK, PointInfoFail);
                if (id == PointInfoOK)
                    return ViewPointInfo(p).GuildID;
                Thread.Sleep(100);
            }
            throw new Exception("the guild was not created");
        }

        private static void Join(TestPlayer chairman, TestPlayer member, int guildID)
        {
            GiveTemple(member);
            // The member applies first; the chairman can only accept an application that exists.
            member.Client.Send(Request(METHOD.RequestID_GuildApply, guildID));
            // Gives the server time to record the application before the first accept.
            Thread.Sleep(300);
            // Accepting is retried up to 10 times, 1.1 s apart, until the result is 0; after that
            // the helper gives up with an exception.
            for (int i = 0; i < 10; i++)
            {
                chairman.Client.Send(Request(METHOD.RequestID_GuildAccept, member.UserID));
                if (chairman.Client.Receive(METHOD.CallbackID_GuildAcceptResult).ReadInt() == 0)
                    return;
                Thread.Sleep(1100);
            }
            throw new Exception("the member was not accepted");
        }

        private static void SetOwner(int guildID)
        {
            ServerFixture.OnServer(delegate
            {
                // Changed directly on the server's StrongPointInfo; tests pass 0 where they need
                // the point without an owner guild before signing up or choosing it.
                StrongPointInfo point = StrongPointManager.Instance.GetStrongPointInfo(Point);
                point.OwnerGuildID = guildID;
                // An old RewardGetTime lets the Reward request in OwnerRewardAssistsAndController
                // succeed once after SetOwner and then fail with 6.
                point.RewardGetTime = new DateTime(1900, 1, 1);
            });
        }

        private static PtGuildPartInPointInfo SignUp(TestPlayer chairman, byte mode, int target)
        {
            // The target is the guild being assisted for the assist modes, and 0 for MainAttack;
            // the OK reply is the guild's new sign-up.
            OutStream os = Ok(chairman, Request(PartIn, Point, mode, target), PartInOK, PartInFail);
            PtGuildPartInPointInfo partin;
            PtGuildPartInPointInfo.Read(os, out partin);
            return partin;
        }

        [Fact]
        public void StartTimeAndInfluenceMap()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // The reply holds two date strings: the next fight's start and the server's
                // current time, both parsed with DateTime.Parse.
                p.Client.Send(Request(StartTime));
                OutStream os = p.Client.Receive(StartTimeReply);
                DateTime start = DateTime.Parse(os.ReadString());
                DateTime now = DateTime.Parse(os.ReadString());
                // Only a loose bound is checked: the start must lie later than a week before the
                // server's now.
                Assert.True(start > now.AddDays(-7));

                p.Client.Send(Request(InfluenceMap));
                PtStrongPointList points;
                PtStrongPointList.Read(p.Client.Receive(InfluenceMapReply), out points);
                // Point 1 is expected first in the map list, at main position (30, 11).
                PtStrongPointInfo point = (PtStrongPointInfo)points[0];
                Assert.Equal(Point, point.PointID);
                Assert.Equal(30, point.MainPosX);
                Assert.Equal(11, point.MainPosY);
            }
        }

        [Fact]
        public void GuildJobsNeedAGuild()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // A player without a guild gets code 2 from every guild-only request below.
                Assert.Equal(2, Fail(p, Request(PointInfo), PointInfoOK, PointInfoFail));
                Assert.Equal(2, Fail(p, Request(Vote, Point), VoteOK, VoteFail));
                Assert.Equal(2, Fail(p, Request(PartIn, Point, MainAttack, 0), PartInOK, PartInFail));
                Assert.Equal(2, Fail(p, Request(GeneralPage, 1), GeneralPageOK, GeneralPageFail));
                Assert.Equal(2, Fail(p, Request(BuyBouns, 302, 1), BuyOK, BuyFail));

                // The bonus shop answers even without a guild. The int sent is asserted back as
                // the reply's first int, goods 302 costs 10, and the player's bonus is the string
                // "0". OfferPlaceFightAndAward relies on that price.
                p.Client.Send(Request(BounsGoods, 1));
                OutStream os = p.Client.Receive(BounsGoodsReply);
                Assert.Equal(1, os.ReadInt());
                PtMallGoodsList goods;
                PtMallGoodsList.Read(os, out goods);
                Assert.Equal(302, ((PtMallGoodsInfo)goods[0]).GoodsID);
                Assert.Equal(10, ((PtMallGoodsInfo)goods[0]).CurrPrice);
                PtGuildUserBounsInfo bouns;
                PtGuildUserBounsInfo.Read(os, out bouns);
                Assert.Equal("0", bouns.Bouns);
            }
        }

        [Fact]
        public void BattleJobsOutsideABattle()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Battle has no OK/Fail pair here; outside a battle BattleFail comes back with
                // code 1, and Report fails with 1 too.
                p.Client.Send(Request(Battle, 99));
                Assert.Equal(1, p.Client.Receive(BattleFail).ReadInt());
                Assert.Equal(1, Fail(p, Request(Report, 99, 1, 1, 1), ReportOK, ReportFail));

                p.Client.Send(Request(BattleInfo));
                Assert.Equal(1, p.Client.Receive(RequestBattleFail).ReadInt());
                // Request handles only the types it lists, so the order list and soldier list of
                // Ready are written onto the returned stream afterwards, in the order the server
                // reads them.
                InStream ready = Request(Ready, Point);
                GuildOrderList.Write(ready, new GuildOrderList());
                PtBattleAlloSoldierInfoList.Write(ready, new PtBattleAlloSoldierInfoList());
                p.Client.Send(ready);
                Assert.Equal(1, p.Client.Receive(RequestBattleFail).ReadInt());
            }
        }

        /// <summary>
        /// A beachhead battle started for the point (as AllPointFightStart starts it) is shown to
        /// its fighters.
        /// </summary>
        [Fact]
        public void BattleInfoDuringABattle()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer d = TestPlayers.New(_server))
            {
                // c's guild is the attacker and d's guild is the owner, so the point has a defence
                // for the battle started below.
                int guildID = CreateGuild(c);
                SetOwner(CreateGuild(d));
                SignUp(c, MainAttack, 0);
                // Starts one beachhead battle the way the core would, with a single attacking
                // group holding c's guild and the defence list GuildPointManager builds for the
                // point.
                ServerFixture.OnServer(delegate
                {
                    StrongPointInfo point = StrongPointManager.Instance.GetStrongPointInfo(Point);
                    System.Collections.Generic.List<GuildPointInfo> attackers = new System.Collections.Generic.List<GuildPointInfo> { GuildPointManager.Instance.GetGuildPointInfo(guildID) };
                    BeachheadBattleManager.Instance.StartOneBeachheadBattle(point, new System.Collections.Generic.List<System.Collections.Generic.List<GuildPointInfo>> { attackers }, GuildPointManager.Instance.GetPointFightDefenceList(point));
                });
                c.Client.Send(Request(BattleInfo));
                int id;
                // Waiting for either reply turns a refusal into a failed assertion on the id
                // rather than a timeout.
                c.Client.Receive(out id, BeachHeadInfo, RequestBattleFail);
                Assert.Equal(BeachHeadInfo, id);
                c.Client.Send(Request(Battle, Point));
                // Entering the battle of the point returns the point id.
                Assert.Equal(Point, c.Client.Receive(BattleOK).ReadInt());
            }
        }

        [Fact]
        public void VoteSetPointAndWithdraw()
        {
            using (TestPlayer a = TestPlayers.New(_server))
            using (TestPlayer b = TestPlayers.New(_server))
            {
                int guildID = CreateGuild(a);
                Join(a, b, guildID);

                // Any member may vote: b's vote is answered with the point id. Voting again gives
                // 6, and an unknown point (99) gives 4.
                Assert.Equal(Point, Ok(b, Request(Vote, Point), VoteOK, VoteFail).ReadInt());
                Assert.Equal(6, Fail(b, Request(Vote, Point), VoteOK, VoteFail));
                Assert.Equal(4, Fail(b, Request(Vote, 99), VoteOK, VoteFail));
                // The point's vote count, seen from the chairman's guild info, now shows b's
                // single vote.
                PtGuildRelatePointInfo voted = (PtGuildRelatePointInfo)ViewPointInfo(a).GuildVotePointList[0];
                Assert.Equal(1, voted.RelateVal);

                // The member b is refused with 3 where the chairman a succeeds; the owner is
                // cleared first because the chairman's SetPoint below is expected to succeed only
                // with no owner guild.
                Assert.Equal(3, Fail(b, Request(SetPoint, Point), SetPointOK, SetPointFail));
                SetOwner(0);
                Assert.Equal(Point, Ok(a, Request(SetPoint, Point), SetPointOK, SetPointFail).ReadInt());
                Assert.Equal(6, Fail(a, Request(SetPoint, Point), SetPointOK, SetPointFail));
                // Choosing the point also signs the guild up, which the point's sign-up list
                // shows.
                Assert.True(HasPartIn(a, guildID));

                // Withdrawing follows the same rule: 3 for the member, success for the chairman,
                // then 10 once there is no sign-up left to remove.
                Assert.Equal(3, Fail(b, Request(PartInRemove, Point), RemoveOK, RemoveFail));
                Assert.Equal(Point, Ok(a, Request(PartInRemove, Point), RemoveOK, RemoveFail).ReadInt());
                Assert.False(HasPartIn(a, guildID));
                Assert.Equal(10, Fail(a, Request(PartInRemove, Point), RemoveOK, RemoveFail));
            }
        }

        private static bool HasPartIn(TestPlayer p, int guildID)
        {
            // The SetList reply starts with the point id and then lists the signed-up guilds; the
            // method scans that list for guildID.
            OutStream os = Ok(p, Request(SetList, Point), SetListOK, SetListFail);
            Assert.Equal(Point, os.ReadInt());
            PtPointPartInGuildList list;
            PtPointPartInGuildList.Read(os, out list);
            foreach (PtPointPartInGuildInfo g in list)
                if (g.GuildID == guildID)
                    return true;
            return false;
        }

        /// <summary>
        /// An owner defends and collects the point's gold once; an attacker signs up, a friend guild
        /// assists it, the attacker picks the assist and hands the command to a member.
        /// </summary>
        [Fact]
        public void OwnerRewardAssistsAndController()
        {
            using (TestPlayer owner = TestPlayers.New(_server))
            using (TestPlayer attacker = TestPlayers.New(_server))
            using (TestPlayer helper = TestPlayers.New(_server))
            using (TestPlayer member = TestPlayers.New(_server))
            {
                int ownerGuild = CreateGuild(owner);
                int attackGuild = CreateGuild(attacker);
                int helpGuild = CreateGuild(helper);
                Join(attacker, member, attackGuild);
                SetOwner(ownerGuild);

                // The owner cannot sign up to attack its own point (9).
                Assert.Equal(9, Fail(owner, Request(PartIn, Point, MainAttack, 0), PartInOK, PartInFail));
                // The owner's reward reply is the point id and a positive gold amount. A second
                // claim gives 6, and a guild that does not own the point gets 5.
                OutStream os = Ok(owner, Request(Reward, Point), RewardOK, RewardFail);
                Assert.Equal(Point, os.ReadInt());
                Assert.True(os.ReadInt() > 0);
                Assert.Equal(6, Fail(owner, Request(Reward, Point), RewardOK, RewardFail));
                Assert.Equal(5, Fail(attacker, Request(Reward, Point), RewardOK, RewardFail));

                Assert.Equal((EnumPointPartInRelation)MainAttack, SignUp(attacker, MainAttack, 0).PartInMode);
                // Assisting an attacker is refused (9) until the helper's guild has made the
                // attacking guild a friend; the attacker's guild name for that comes from its
                // point info.
                Assert.Equal(9, Fail(helper, Request(PartIn, Point, AssitAttack, attackGuild), PartInOK, PartInFail));
                helper.Client.Send(Request(METHOD.RequestID_GuildAddRelation, ViewPointInfo(attacker).GuildName, GuildDiplomatismType.GuildDiplomatismType_Friend));
                helper.Client.Receive(METHOD.CallbackID_GuildAddRelationResult);
                Assert.Equal((EnumPointPartInRelation)AssitAttack, SignUp(helper, AssitAttack, attackGuild).PartInMode);

                PtIntList assits = new PtIntList();
                assits.Add(helpGuild);
                // Only the guild that signed up to attack may choose its assists: the owner gets
                // 10, and the attacker's reply lists the helper's guild as selected.
                Assert.Equal(10, Fail(owner, Request(AssitSet, Point, assits, true), AssitOK, AssitFail));
                os = Ok(attacker, Request(AssitSet, Point, assits, true), AssitOK, AssitFail);
                Assert.Equal(Point, os.ReadInt());
                PtGuildAssitSetList set;
                PtGuildAssitSetList.Read(os, out set);
                Assert.True(((PtGuildAssitSetInfo)set[0]).IsSeled);

                // Handing command to a player outside the guild (here the owner) gives 6; a member
                // succeeds, and the reply echoes the point and the new controller.
                Assert.Equal(6, Fail(attacker, Request(Controller, Point, owner.UserID), ControllerOK, ControllerFail));
                os = Ok(attacker, Request(Controller, Point, member.UserID), ControllerOK, ControllerFail);
                Assert.Equal(Point, os.ReadInt());
                Assert.Equal(member.UserID, os.ReadInt());
                // Page 1 of 10 members: after the point id come two ints, both expected to be 1.
                // Next is the member list of the chairman and the joined member, and last the
                // controller's id. An unknown point gives 4.
                os = Ok(member, Request(Members, Point, 1, 10), MembersOK, MembersFail);
                Assert.Equal(Point, os.ReadInt());
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(1, os.ReadInt());
                PtGuildMemberList list;
                PtGuildMemberList.Read(os, out list);
                Assert.Equal(2, list.Count);
                Assert.Equal(member.UserID, os.ReadInt());
                Assert.Equal(4, Fail(member, Request(Members, 99, 1, 10), MembersOK, MembersFail));
            }
        }

        /// <summary>
        /// A fill-in who leaves for another guild is no longer the attacker's fill-in; the chairman
        /// is shown instead.
        /// </summary>
        [Fact]
        public void AFillInWhoLeftForAnotherGuildFallsBackToTheChairman()
        {
            using (TestPlayer attacker = TestPlayers.New(_server))
            using (TestPlayer other = TestPlayers.New(_server))
            using (TestPlayer member = TestPlayers.New(_server))
            {
                int attackGuild = CreateGuild(attacker);
                int otherGuild = CreateGuild(other);
                Join(attacker, member, attackGuild);
                SetOwner(0);
                SignUp(attacker, MainAttack, 0);
                Ok(attacker, Request(Controller, Point, member.UserID), ControllerOK, ControllerFail);
                // The chosen member is shown as the sign-up's FillinManID.
                Assert.Equal(member.UserID, ((PtGuildPartInPointInfo)ViewPointInfo(attacker).GuildPartInPointList[0]).FillinManID);

                // The member quits with result 0 and joins the other guild, so he is no longer in
                // the attacking guild.
                member.Client.Send(Request(METHOD.RequestID_GuildQuit));
                Assert.Equal(0, member.Client.Receive(METHOD.CallbackID_GuildQuitResult).ReadInt());
                Join(other, member, otherGuild);

                PtGuildPartInPointInfo partin = (PtGuildPartInPointInfo)ViewPointInfo(attacker).GuildPartInPointList[0];
                // With its fill-in gone, the sign-up shows the chairman as FillinManID again.
                Assert.Equal(attacker.UserID, partin.FillinManID);
                // Withdraws the sign-up so later tests sharing point 1 do not find this guild on
                // it.
                Ok(attacker, Request(PartInRemove, Point), RemoveOK, RemoveFail);
            }
        }

        /// <summary>
        /// A member offers a general and soldiers, the chairman places the general on the point with
        /// soldiers from the pool, the fight is settled and the winner collects his award and buys
        /// bonus goods.
        /// </summary>
        [Fact]
        public void OfferPlaceFightAndAward()
        {
            using (TestPlayer c = TestPlayers.New(_server))
            using (TestPlayer other = TestPlayers.New(_server))
            {
                int guildID = CreateGuild(c);
                SetOwner(0);
                SignUp(c, MainAttack, 0);
                string general = null;
                // Picks a general name from c's city and makes sure the city holds soldier type 1.
                // If that entry is missing, one is created; either way its count becomes 100, so
                // the 500-soldier offer below is too many and 50 fits.
                ServerFixture.OnServer(delegate
                {
                    PlayerCityInfo city = EmperorManager.Instance.GetEmperor(c.UserID).GetCity(c.CityID);
                    foreach (GeneralInfo g in city.GeneralList.Values)
                        general = g.Name;
                    CitySoldierInfo soldier = (CitySoldierInfo)city.HoldedSoldierList[1];
                    if (soldier == null)
                    {
                        soldier = new CitySoldierInfo { SoldierItem = SoldierInfoManager.Instance.GetItem(1) };
                        city.HoldedSoldierList[1] = soldier;
                    }
                    soldier.Num = 100;
                });

                PtStringList generals = new PtStringList();
                generals.Add(general);
                PtGuildSoldierList soldiers = new PtGuildSoldierList();
                soldiers.Add(new PtGuildSoldierInfo { SoldierID = 1, Num = 500 });
                PtGuildGoodsTakeList goods = new PtGuildGoodsTakeList();
                // Offering from a city that is not the sender's gives 3; offering more soldiers
                // than the city holds gives 8.
                Assert.Equal(3, Fail(c, Request(Offer, other.CityID, generals, new PtGuildSoldierList(), goods), OfferOK, OfferFail));
                Assert.Equal(8, Fail(c, Request(Offer, c.CityID, generals, soldiers, goods), OfferOK, OfferFail));
                soldiers[0] = new PtGuildSoldierInfo { SoldierID = 1, Num = 50 };
                // A valid offer is answered with the city id; offering the same general again
                // gives 7.
                Assert.Equal(c.CityID, Ok(c, Request(Offer, c.CityID, generals, soldiers, goods), OfferOK, OfferFail).ReadInt());
                Assert.Equal(7, Fail(c, Request(Offer, c.CityID, generals, new PtGuildSoldierList(), goods), OfferOK, OfferFail));

                // The offered generals of a guild member come back under his user id; asking about
                // a player outside the guild gives 3.
                OutStream os = Ok(c, Request(OfferGenerals, c.UserID), OfferGeneralsOK, OfferGeneralsFail);
                Assert.Equal(c.UserID, os.ReadInt());
                PtStringList names;
                PtStringList.Read(os, out names);
                Assert.Equal(general, (string)names[0]);
                Assert.Equal(3, Fail(c, Request(OfferGenerals, other.UserID), OfferGeneralsOK, OfferGeneralsFail));
                // General page 1 echoes 1, then the list, then another int expected to be 1; page
                // 0 gives 3.
                os = Ok(c, Request(GeneralPage, 1), GeneralPageOK, GeneralPageFail);
                Assert.Equal(1, os.ReadInt());
                PtGuildGeneralList page;
                PtGuildGeneralList.Read(os, out page);
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(3, Fail(c, Request(GeneralPage, 0), GeneralPageOK, GeneralPageFail));
                // The first two ints of the offers reply are skipped. The third is expected to be
                // 1, and the list holds two entries after the general and the soldiers were
                // offered.
                os = Ok(c, Request(ViewOffer, 1, 10), ViewOfferOK, ViewOfferFail);
                os.ReadInt(); os.ReadInt();
                Assert.Equal(1, os.ReadInt());
                PtGuildMemberOfferList offers;
                PtGuildMemberOfferList.Read(os, out offers);
                Assert.Equal(2, offers.Count);

                PtGuildGeneralSetList place = new PtGuildGeneralSetList();
                place.Add(new PtGuildGeneralSetInfo { OrderID = 1, GeneralName = general, MagicUse = 0, SoldierID = 1, TakeNum = 60 });
                // Taking 60 soldiers when the guild pool holds 50 gives 11.
                Assert.Equal(11, Fail(c, Request(GeneralSet, Point, place, goods), GeneralSetOK, GeneralSetFail));
                place[0] = new PtGuildGeneralSetInfo { OrderID = 1, GeneralName = general, MagicUse = 0, SoldierID = 1, TakeNum = 1 };
                // Taking 1 succeeds. The reply lists the placed general leading 1 soldier, the
                // goods taken, and the pool, now 50 - 1 = 49.
                os = Ok(c, Request(GeneralSet, Point, place, goods), GeneralSetOK, GeneralSetFail);
                Assert.Equal(Point, os.ReadInt());
                PtGuildGeneralList placed;
                PtGuildGeneralList.Read(os, out placed);
                Assert.Equal(1, ((PtGuildGeneralInfo)placed[0]).LeadSoldierNum);
                PtGuildGoodsTakeList takes;
                PtGuildGoodsTakeList.Read(os, out takes);
                PtGuildSoldierList pool;
                PtGuildSoldierList.Read(os, out pool);
                Assert.Equal(49, ((PtGuildSoldierInfo)pool[0]).Num);

                os = Ok(c, Request(PointSoldier, Point), PointSoldierOK, PointSoldierFail);
                os.ReadInt();
                PtGuildSoldierList rank;
                PtGuildSoldierList.Read(os, out rank);
                // The point's soldier ranking counts the guild's 49 pooled soldiers.
                Assert.Contains(rank.ToArray(), s => ((PtGuildSoldierInfo)s).GuildID == guildID && ((PtGuildSoldierInfo)s).Num == 49);

                // No award before the fight is settled (5); the fight is then ended on the server
                // thread with c's guild as winner.
                Assert.Equal(5, Fail(c, Request(Award, Point), AwardOK, AwardFail));
                ServerFixture.OnServer(delegate { PointFightManager.Instance.OnePointFightOver(Point, guildID, true); });
                os = Ok(c, Request(Award, Point), AwardOK, AwardFail);
                // The award reply is the point id, a string, the sign-up mode (MainAttack), a
                // bonus of 500 and an int expected to be 1. Claiming again gives 1.
                Assert.Equal(Point, os.ReadInt());
                os.ReadString();
                Assert.Equal(MainAttack, os.ReadByte());
                Assert.Equal(500, os.ReadInt());
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(1, Fail(c, Request(Award, Point), AwardOK, AwardFail));

                // Buying two of goods 302 at price 10 spends 20 of the 500 bonus, so the reply's
                // remaining bonus is "480". The two later purchases are expected to fail with 3
                // and 6.
                os = Ok(c, Request(BuyBouns, 302, 2), BuyOK, BuyFail);
                Assert.Equal(302, os.ReadInt());
                Assert.Equal(2, os.ReadInt());
                PtBagGoodsInfo bag;
                PtBagGoodsInfo.Read(os, out bag);
                Assert.Equal("480", os.ReadString());
                Assert.Equal(3, Fail(c, Request(BuyBouns, 302, 1), BuyOK, BuyFail));
                Assert.Equal(6, Fail(c, Request(BuyBouns, 302, 100), BuyOK, BuyFail));
            }
        }

        /// <summary>
        /// p offers his emperor general to his guild and, as its chairman, places it on the point.
        /// </summary>
        private static void PlaceGeneral(TestPlayer p)
        {
            // The emperor general's name is "_" followed by the emperor name.
            PtStringList generals = new PtStringList();
            generals.Add("_" + p.EmperorName);
            Ok(p, Request(Offer, p.CityID, generals, new PtGuildSoldierList(), new PtGuildGoodsTakeList()), OfferOK, OfferFail);
            PtGuildGeneralSetList place = new PtGuildGeneralSetList();
            // Soldier type 0 with 0 taken places the general without drawing on the guild's
            // soldier pool.
            place.Add(new PtGuildGeneralSetInfo { OrderID = 1, GeneralName = "_" + p.EmperorName, MagicUse = 0, SoldierID = 0, TakeNum = 0 });
            Ok(p, Request(GeneralSet, Point, place, new PtGuildGoodsTakeList()), GeneralSetOK, GeneralSetFail);
        }

        /// <summary>
        /// The chairman of the guild that asks makes the chairman of the other guild his friend.
        /// </summary>
        private static void Befriend(TestPlayer chairman, TestPlayer other)
        {
            // The other guild's name comes from other's point info, so other must already be in a
            // guild.
            chairman.Client.Send(Request(METHOD.RequestID_GuildAddRelation, ViewPointInfo(other).GuildName, GuildDiplomatismType.GuildDiplomatismType_Friend));
            chairman.Client.Receive(METHOD.CallbackID_GuildAddRelationResult);
        }

        /// <summary>
        /// A fight with an ally on each side is settled: every guild stores the bonuses of its own
        /// members' generals only (100 for the losing defence, 500 for the winning attack).
        /// </summary>
        [Fact]
        public void EachGuildOfASettledFightStoresOnlyItsOwnMembersBonuses()
        {
            using (TestPlayer owner = TestPlayers.New(_server))
            using (TestPlayer defender = TestPlayers.New(_server))
            using (TestPlayer attacker = TestPlayers.New(_server))
            using (TestPlayer helper = TestPlayers.New(_server))
            {
                int ownerGuild = CreateGuild(owner);
                int defendGuild = CreateGuild(defender);
                int attackGuild = CreateGuild(attacker);
                int helpGuild = CreateGuild(helper);
                // The owner's guild defends with the defender's guild as assist, and the
                // attacker's guild attacks with the helper's guild as assist. Each assist first
                // befriends the guild it helps.
                SetOwner(ownerGuild);
                Befriend(defender, owner);
                SignUp(defender, AssitDefence, ownerGuild);
                SignUp(attacker, MainAttack, 0);
                Befriend(helper, attacker);
                SignUp(helper, AssitAttack, attackGuild);
                PtIntList assits = new PtIntList();
                assits.Add(defendGuild);
                // The owner chooses its assist with false where the attacker passes true.
                Ok(owner, Request(AssitSet, Point, assits, false), AssitOK, AssitFail);
                assits[0] = helpGuild;
                Ok(attacker, Request(AssitSet, Point, assits, true), AssitOK, AssitFail);
                // Every guild places its chairman's emperor general, so each of the four players
                // has a general in the fight.
                foreach (TestPlayer p in new TestPlayer[] { owner, defender, attacker, helper })
                    PlaceGeneral(p);

                // The attacker's guild wins; the database is then polled until it shows that guild
                // as the owner.
                ServerFixture.OnServer(delegate { PointFightManager.Instance.OnePointFightOver(Point, attackGuild, true); });
                // The owner is written last in the same batch as the bonuses.
                MallTests.Until(() => ServerProcess.Sql(ServerFixture.Database, "select OwnerGuildID from strongpointinfo where PointID = " + Point) == attackGuild.ToString());
                // The same id list feeds both the IN filter and field(), so rows come back in
                // owner, defender, attacker, helper order.
                string users = string.Join(",", owner.UserID, defender.UserID, attacker.UserID, helper.UserID);
                // Each row is GuildID, UserID and Bouns separated by tabs, with rows split on
                // newlines: 100 for both defending guilds' chairmen, 500 for both attacking ones.
                Assert.Equal(new string[] { ownerGuild + "\t" + owner.UserID + "\t100", defendGuild + "\t" + defender.UserID + "\t100",
                    attackGuild + "\t" + attacker.UserID + "\t500", helpGuild + "\t" + helper.UserID + "\t500" },
                    ServerProcess.Sql(ServerFixture.Database, "select GuildID, UserID, Bouns from guilduserbouns where UserID in (" + users + ") order by field(UserID, " + users + "), GuildID").Split('\n'));
            }
        }
    }
}
