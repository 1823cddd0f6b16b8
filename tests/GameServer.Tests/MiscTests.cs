/*
 * Drives the server's miscellaneous protocol end to end: ranks, trade, friends and black lists,
 * guilds, slot play, gifts and talk. Each test logs in fresh players through the shared fixture
 * and sends raw requests with Ask, Code or NoReply. It then checks the reply fields together with
 * the server's in-memory state, which it reads directly or changes inside ServerFixture.OnServer.
 * The server drops an identical request repeated within a second, so tests call Pause before
 * repeating one. Background saves and loads are awaited with Eventually or by draining a database
 * channel, and rank tests first call ReloadRanks so the caches include the new players.
 * MiscRestartTests starts its own server process twice on one database to check that friend and
 * black lists are loaded again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FengShenProtocolServer;
using FengShenServer;
using FengShenServer.Game;
using VirtualWorld;
using Xunit;
using M = MiscProtocolServer.METHOD;

namespace GameServer.Tests
{
    /// <summary>
    /// Every test in the "server" collection shares one ServerFixture, and xUnit does not run
    /// classes of the same collection in parallel. Tests therefore create new players instead of
    /// resetting the server.
    /// </summary>
    [Collection("server")]
    public class MiscTests
    {
        /// <summary>
        /// The running server shared by the collection; tests only connect to it and never stop it.
        /// </summary>
        private readonly ServerFixture _server;

        public MiscTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Sends the request (id, then the fields: int, string or bool) and returns the reply.
        /// </summary>
        internal static OutStream Ask(TestPlayer p, int reply, int request, params object[] fields)
        {
            // The request id is written first, then each field according to its runtime type.
            // Anything that is neither a string nor a bool is unboxed as int, so passing a long or
            // a double throws InvalidCastException. Example: Ask(p, r, q, 5, "x", true) writes int
            // q, int 5, string "x", bool true.
            InStream ins = new InStream();
            ins.WriteInt(request);
            foreach (object f in fields)
            {
                if (f is string) ins.WriteString((string)f);
                else if (f is bool) ins.WriteBool((bool)f);
                else ins.WriteInt((int)f);
            }
            p.Client.Send(ins);
            // The caller must read the returned stream in the exact order the server wrote the
            // reply; Code, Page and the list readers below all depend on that.
            return p.Client.Receive(reply);
        }

        private static int Code(TestPlayer p, int reply, int request, params object[] fields)
        {
            // Only the reply's first int is read and treated as the result code; any further
            // fields are left unread.
            return Ask(p, reply, request, fields).ReadInt();
        }

        /// <summary>
        /// Asserts the request gets no reply: a CanGift sent after it is answered first.
        /// </summary>
        private static void NoReply(TestPlayer p, int reply, int request, params object[] fields)
        {
            // Unlike Ask, every field here is cast to string, so NoReply accepts only name fields
            // or none; an int field would throw InvalidCastException.
            InStream ins = new InStream();
            ins.WriteInt(request);
            foreach (object f in fields)
                ins.WriteString((string)f);
            p.Client.Send(ins);
            ins = new InStream();
            ins.WriteInt(M.RequestID_CanGift);
            // The probe's value, 100000 plus a counter bumped atomically, differs on every call,
            // so the probe is never itself a repeat within a second and is always answered. The
            // first call sends 100001.
            ins.WriteInt(100000 + Interlocked.Increment(ref _polls));
            p.Client.Send(ins);
            int id;
            // Receive waits for either id. If the server had answered the probed request, that
            // reply would come first and id would equal reply, failing the assertion.
            p.Client.Receive(out id, reply, M.CallbackID_CanGiftResult);
            Assert.Equal(M.CallbackID_CanGiftResult, id);
        }

        /// <summary>
        /// The server answers the same request (same session, same fields) at most once a second.
        /// </summary>
        private static void Pause()
        {
            // Sleeps 1100 ms rather than 1000 to leave a margin above the one-second window.
            Thread.Sleep(1100);
        }

        /// <summary>
        /// Shared by NoReply, FriendNames and the logout test to make otherwise identical requests
        /// differ; it is only incremented with Interlocked.Increment.
        /// </summary>
        private static int _polls;

        private static void Eventually(System.Func<bool> condition)
        {
            // Polls at most 200 times at 50 ms, about ten seconds. The condition is evaluated once
            // more at the end so that a timeout is reported as an assertion failure.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static PlayerCityInfo City(TestPlayer p)
        {
            // Reaches into the server's in-process managers, so assertions see the live objects in
            // memory rather than what has been saved.
            return EmperorManager.Instance.GetEmperor(p.UserID).GetCity(p.CityID);
        }

        /// <summary>
        /// A built management building of the level in the player's city.
        /// </summary>
        private static void Build(TestPlayer p, EnumNamed named, int level)
        {
            // Position is set to the building kind's own enum value, so each kind gets a separate
            // slot. The build is given an empty TimeSpendInfo and the requested level directly,
            // instead of going through a build request.
            ServerFixture.OnServer(delegate
            {
                City(p).AddManageBuild(new CityManageBuildInfo { BuildItem = BuildItemInfoManager.Instance.GetManageBuild(named), Position = (int)named, Level = level, BuildSpend = new TimeSpendInfo() });
            });
        }

        /// <summary>
        /// A market of the level in the player's city, and money (in memory: the fee's charge is
        /// queued apart).
        /// </summary>
        private static void Market(TestPlayer p, int level, int money)
        {
            Build(p, EnumNamed.Market, level);
            // Only the in-memory Money is raised; nothing is written to the database here.
            ServerFixture.OnServer(delegate { PlayerManager.Instance.GetPlayer(p.UserID).Money += money; });
        }

        /// <summary>
        /// Waits until what is queued on the channel is done: one more read behind it finishes after it.
        /// </summary>
        private static void Drain(DbAccessChannel channel, System.Action before)
        {
            // The marker item pushed after before() queues behind everything already on the
            // channel. When its callback sets done, all earlier items have been handled.
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                ServerFixture.OnServer(delegate
                {
                    before();
                    // Only the callback of this rank read matters; the item serves as a marker,
                    // and its data is ignored.
                    channel.Push(DbAccessItemGen.Instance.GenGetAllRankItem(delegate(DbAccessItem item) { done.Set(); }, null, false));
                });
                Assert.True(done.Wait(20000));
            }
        }

        /// <summary>
        /// Re-arms the rank caches as the server's timer does, once the players' saves are done, and
        /// waits until the nine loads are in.
        /// </summary>
        private static void ReloadRanks(params TestPlayer[] players)
        {
            // The main channel is drained first so the new players' saves are in the database
            // before the ranks are loaded from it.
            Drain(DbAccessPool.MainDbAccess, delegate { });
            // LoadAllRank is started inside the drain so its loads queue ahead of the marker on
            // the long-operation channel.
            Drain(DbAccessPool.LongOperationDbAccess, delegate { Singleton<Misc>.Instance.LoadAllRank(); });
            foreach (TestPlayer p in players)
                Assert.True(Singleton<Misc>.Instance.GetUserRank(p.UserID) > 0);
        }

        // A page: pages, page, then the items; each item read as (rank, id, name).
        private static List<Tuple<int, int, string>> Page(OutStream os, System.Func<OutStream, Tuple<int, int, string>> item, out int pages, out int page)
        {
            // The reply begins with the page count, then the current page number, then an item
            // count; each item is parsed by the supplied reader.
            pages = os.ReadInt();
            page = os.ReadInt();
            List<Tuple<int, int, string>> items = new List<Tuple<int, int, string>>();
            // The count is read once, and then exactly that many items are parsed; a count of 0
            // yields an empty list.
            for (int n = os.ReadInt(); n > 0; n--)
                items.Add(item(os));
            return items;
        }

        private static List<Tuple<int, int, string>> Users(OutStream os, out int pages, out int page)
        {
            return Page(os, delegate(OutStream s)
            {
                // The first three fields are kept as rank, user id and name. The ten fields after
                // them are read only to move the stream to the next item, in the order the server
                // writes them.
                var t = Tuple.Create(s.ReadInt(), s.ReadInt(), s.ReadString());
                s.ReadInt(); s.ReadString(); s.ReadInt(); s.ReadString(); s.ReadString(); s.ReadInt(); s.ReadInt(); s.ReadString(); s.ReadString(); s.ReadInt();
                return t;
            }, out pages, out page);
        }

        // Heroes: (rank, 0, "show name|emperor name").
        private static List<Tuple<int, int, string>> Heroes(OutStream os, out int pages, out int page)
        {
            return Page(os, delegate(OutStream s)
            {
                // Heroes carry no id, so the second slot is fixed at 0. Show name and emperor name
                // are joined with "|" so one string can be compared, and the remaining string plus
                // seven ints are skipped.
                var t = Tuple.Create(s.ReadInt(), 0, s.ReadString() + "|" + s.ReadString());
                s.ReadString();
                for (int i = 0; i < 7; i++) s.ReadInt();
                return t;
            }, out pages, out page);
        }

        private static List<Tuple<int, int, string>> Cities(OutStream os)
        {
            int pages, page;
            // Page count and page number are read and discarded here, since the city tests check
            // only the items.
            return Page(os, delegate(OutStream s)
            {
                var t = Tuple.Create(s.ReadInt(), s.ReadInt(), s.ReadString());
                s.ReadInt(); s.ReadString(); s.ReadString(); s.ReadInt();
                return t;
            }, out pages, out page);
        }

        private static List<Tuple<int, int, string>> Guilds(OutStream os, out int pages, out int page)
        {
            return Page(os, delegate(OutStream s)
            {
                var t = Tuple.Create(s.ReadInt(), s.ReadInt(), s.ReadString());
                // After rank, id and name, two strings and four ints are skipped for each guild.
                s.ReadInt(); s.ReadString(); s.ReadString(); s.ReadInt(); s.ReadInt(); s.ReadInt();
                return t;
            }, out pages, out page);
        }

        #region Ranks

        [Theory]
        [InlineData(M.RequestID_GetAllRank)]
        [InlineData(M.RequestID_GetSelfRank)]
        [InlineData(M.RequestID_GetRank)]
        [InlineData(M.RequestID_GetUserRank)]
        public void PlayerRanksServeThePageOfThePlayer(int request)
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ReloadRanks(p);
                // Pages hold ten entries: page = (rank - 1) / 10 + 1. For example rank 10 gives
                // page 1, and rank 23 gives 2 / 10 + 1... that is 22 / 10 + 1 = 3.
                int rank = (int)Singleton<Misc>.Instance.GetUserRank(p.UserID);
                // GetAllRank is given the page holding the player, GetRank the rank itself,
                // GetUserRank the emperor name, and GetSelfRank no field. All four must answer
                // with that same page.
                object[] fields = request == M.RequestID_GetAllRank ? new object[] { (rank - 1) / 10 + 1 }
                    : request == M.RequestID_GetRank ? new object[] { rank }
                    : request == M.RequestID_GetUserRank ? new object[] { p.EmperorName } : new object[0];
                int pages, page;
                var items = Users(Ask(p, M.CallbackID_RanksResult, request, fields), out pages, out page);
                Assert.Equal((rank - 1) / 10 + 1, page);
                // Tuples compare by value, so this checks the rank, the id and the name of one
                // entry together.
                Assert.Contains(Tuple.Create(rank, p.UserID, p.EmperorName), items);
            }
        }

        [Fact]
        public void RankPagesAreClampedAndAnUnknownNameGivesTheFirstPage()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ReloadRanks(p);
                int pages, page;
                // Page 100000 lies past the end, so the server is expected to answer with the last
                // page, where page equals pages and one to ten items are listed.
                var items = Users(Ask(p, M.CallbackID_RanksResult, M.RequestID_GetAllRank, 100000), out pages, out page);
                Assert.Equal(pages, page);
                Assert.InRange(items.Count, 1, 10);
                // An unknown name and a negative rank are both expected to fall back to page 1
                // rather than fail.
                Users(Ask(p, M.CallbackID_RanksResult, M.RequestID_GetUserRank, "nobody"), out pages, out page);
                Assert.Equal(1, page);
                Users(Ask(p, M.CallbackID_RanksResult, M.RequestID_GetRank, -5), out pages, out page);
                Assert.Equal(1, page);
            }
        }

        // Each kind: by rank, by name, and the page request (GenGu has none).
        [Theory]
        [InlineData(M.RequestID_GetHeroRankLevelByRank, M.RequestID_GetHeroRankLevelByName, M.RequestID_GetHeroRankLevel)]
        [InlineData(M.RequestID_GetHeroRankForceByRank, M.RequestID_GetHeroRankForceByName, M.RequestID_GetHeroRankForce)]
        [InlineData(M.RequestID_GetHeroRankBrainsByRank, M.RequestID_GetHeroRankBrainsByName, M.RequestID_GetHeroRankBrains)]
        [InlineData(M.RequestID_GetHeroRankInteriorByRank, M.RequestID_GetHeroRankInteriorByName, M.RequestID_GetHeroRankInterior)]
        [InlineData(M.RequestID_GetHeroRankGenGuByRank, M.RequestID_GetHeroRankGenGuByName, 0)]
        public void HeroRanksFindTheHeroByNameRankAndPage(int byRank, int byName, int byPage)
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ReloadRanks(p);
                string hero = null;
                // The loop keeps the last general in the city's list, which gives some hero that
                // belongs to this player.
                ServerFixture.OnServer(delegate { foreach (GeneralInfo g in City(p).GeneralList.Values) hero = g.ShowName; });
                int pages, page;
                var found = Heroes(Ask(p, M.CallbackID_HeroRanksResult, byName, hero), out pages, out page);
                // A name search is expected to return a single page holding exactly this hero,
                // whose rank then drives the next two requests.
                Assert.Equal(1, pages);
                Assert.Equal(hero + "|" + p.EmperorName, Assert.Single(found).Item3);
                int rank = found[0].Item1;
                Assert.Contains(found[0], Heroes(Ask(p, M.CallbackID_HeroRanksResult, byRank, rank), out pages, out page));
                Assert.Equal((rank - 1) / 10 + 1, page);
                // The GenGu row passes 0 for byPage, so the page step is skipped for that kind.
                if (byPage != 0)
                    Assert.Contains(found[0], Heroes(Ask(p, M.CallbackID_HeroRanksResult, byPage, page), out pages, out page));
                // An unknown name is expected to return an empty list that still reports page 1.
                Assert.Empty(Heroes(Ask(p, M.CallbackID_HeroRanksResult, byName, "nobody"), out pages, out page));
                Assert.Equal(1, page);
            }
        }

        [Fact]
        public void HeroRankLevelByNamePageClampsThePage()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ReloadRanks(p);
                string hero = null;
                ServerFixture.OnServer(delegate { foreach (GeneralInfo g in City(p).GeneralList.Values) hero = g.ShowName; });
                int pages, page;
                // The by-name-and-page request asks for page 7, and the server is expected to
                // clamp it to page 1, where the hero's single entry is.
                var found = Heroes(Ask(p, M.CallbackID_HeroRanksResult, M.RequestID_GetHeroRankLevelByNamePage, hero, 7), out pages, out page);
                Assert.Equal(1, page);
                Assert.Equal(hero + "|" + p.EmperorName, Assert.Single(found).Item3);
            }
        }

        [Fact]
        public void CityRanksFindTheCityByNameRankAndPage()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ReloadRanks(p);
                // The by-name request takes the city's name followed by an int 1; the reply must
                // list only this city, identified by its id.
                var found = Cities(Ask(p, M.CallbackID_CityRanksResult, M.RequestID_GetCityRankByName, City(p).CityName, 1));
                Assert.Equal(p.CityID, Assert.Single(found).Item2);
                int rank = found[0].Item1;
                Assert.Contains(found[0], Cities(Ask(p, M.CallbackID_CityRanksResult, M.RequestID_GetCityRankByRank, rank)));
                // The page holding the city is computed from its rank in the same way as for
                // players, ten per page.
                Assert.Contains(found[0], Cities(Ask(p, M.CallbackID_CityRanksResult, M.RequestID_GetCityRank, (rank - 1) / 10 + 1)));
                Assert.Empty(Cities(Ask(p, M.CallbackID_CityRanksResult, M.RequestID_GetCityRankByName, "nowhere", 1)));
            }
        }

        [Theory]
        [InlineData(M.RequestID_GetGuildRankAll, 1)]
        [InlineData(M.RequestID_GetGuildRankByRank, 1)]
        [InlineData(M.RequestID_GetGuildRankByGuild, "no guild")]
        public void GuildRanksServeTheFirstPageOfTheCache(int request, object field)
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                ReloadRanks(p);
                // The reply is checked against the server's own cached guild list. pages = (count
                // - 1) / 10 + 1, so 0 guilds give 1 page and 25 give 3. The item count is
                // min(count, 10).
                List<GuildRank> cache = Singleton<Misc>.Instance.GetGuildRankList();
                int pages, page;
                var items = Guilds(Ask(p, M.CallbackID_GuildRanksResult, request, field), out pages, out page);
                Assert.Equal((cache.Count - 1) / 10 + 1, pages);
                Assert.Equal(1, page);
                Assert.Equal(Math.Min(cache.Count, 10), items.Count);
            }
        }

        [Fact]
        public void UserDetailDescribesTheEmperorAndAnUnknownNameGetsNoReply()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                ReloadRanks(p, q);
                // The detail reply gives the emperor name, the rank as a string, six strings this
                // test skips, the string "1", the int 1 and the city name.
                OutStream os = Ask(p, M.CallbackID_GetUserDetailResult, M.RequestID_GetUserDetail, q.EmperorName);
                Assert.Equal(q.EmperorName, os.ReadString());
                Assert.Equal(Singleton<Misc>.Instance.GetUserRank(q.UserID).ToString(), os.ReadString());
                os.ReadString(); os.ReadString(); os.ReadString(); os.ReadString(); os.ReadString(); os.ReadString();
                Assert.Equal("1", os.ReadString());
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(City(q).CityName, os.ReadString());

                // An unknown emperor name gets no reply at all, rather than an error code.
                NoReply(p, M.CallbackID_GetUserDetailResult, M.RequestID_GetUserDetail, "nobody");
            }
        }

        [Fact]
        public void UserDetailShowsTheCityCoordinates()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                OutStream os = Ask(p, M.CallbackID_GetUserDetailResult, M.RequestID_GetUserDetail, p.EmperorName);
                // Nine strings precede an int 1 and the city name. The next string must be exactly
                // "CoordinateFormat3 " followed by X and Y of the city's position, separated by a
                // space.
                for (int i = 0; i < 9; i++) os.ReadString();
                Assert.Equal(1, os.ReadInt());
                os.ReadString();
                PlayerCityInfo city = City(p);
                Assert.Equal("CoordinateFormat3 " + city.Position.X + " " + city.Position.Y, os.ReadString());
            }
        }

        #endregion

        #region Trade

        [Fact]
        public void TradeConfigIsTheDealConfig()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                MiscProtocolServer.TradeConfig config;
                // The reply is parsed into the protocol's TradeConfig and compared field by field
                // with the server's TradeConfig statics.
                MiscProtocolServer.TradeConfig.Read(Ask(p, M.CallbackID_TradeConfigCallback, M.RequestID_GetTradeConfig), out config);
                Assert.Equal(TradeConfig.BuyFee, config.BuyFee);
                Assert.Equal(TradeConfig.FoodPrice, config.FoodPrice);
                Assert.Equal(TradeConfig.MetalPriceHigh, config.MetalPriceHigh);
            }
        }

        private static List<MiscProtocolServer.DealItem> SelfTrades(TestPlayer p)
        {
            MiscProtocolServer.DealItems items;
            // Lists the deals of the player's own city; copying them into a List lets tests index
            // the first one.
            MiscProtocolServer.DealItems.Read(Ask(p, M.CallbackID_SelfTradeListCallback, M.RequestID_SelfTradeList, p.CityID), out items);
            List<MiscProtocolServer.DealItem> list = new List<MiscProtocolServer.DealItem>();
            foreach (MiscProtocolServer.DealItem d in items)
                list.Add(d);
            return list;
        }

        /// <summary>
        /// p offers 1000 food at 5, to buyers up to 10000 hours away; the offer once saved (its id
        /// from the database).
        /// </summary>
        private static MiscProtocolServer.DealItem Offer(TestPlayer p)
        {
            // Fields: city, resource, amount 1000, price 5, time limit 36000000 seconds (10000 ×
            // 3600, i.e. 10000 hours), and 0. A result of 0 means the offer was accepted.
            Assert.Equal(0, Code(p, M.CallbackID_TradeResult, M.RequestID_Trade, p.CityID, (int)EnumNamed.Food, 1000, 5, 36000000, 0));
            // A deal has a positive DealID only once it has been saved. A new player has no other
            // deals, so the first listed deal is this offer.
            Eventually(() => Merchant.Instance.GetMyDeal(p.UserID, p.CityID).Exists(d => d.DealID > 0));
            return SelfTrades(p)[0];
        }

        [Fact]
        public void TradeOffersResourcesAndTakesAMerchant()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                Market(p, 3, 0);
                // A level 3 market is expected to give 3 free merchants, and one placed offer
                // leaves 2.
                Assert.Equal(3, Code(p, M.CallbackID_GetFreeQueueResult, M.RequestID_GetFreeQueue, p.CityID));
                int food = (int)City(p).BaseInfo.GetResource(EnumNamed.Food).Num;
                MiscProtocolServer.DealItem deal = Offer(p);
                Assert.Equal(1000, deal.Amount);
                Assert.Equal(MiscProtocolServer.DealType.Sell, deal.Type);
                Assert.Equal(MiscProtocolServer.DealStatus.Wait, deal.Status);
                // The offered food leaves the city as soon as the offer is accepted, not when it
                // is sold.
                Assert.Equal(food - 1000, (int)City(p).BaseInfo.GetResource(EnumNamed.Food).Num);
                // GetFreeQueue is about to be sent again with the same city, which would get no
                // reply within a second.
                Pause();
                Assert.Equal(2, Code(p, M.CallbackID_GetFreeQueueResult, M.RequestID_GetFreeQueue, p.CityID));
            }
        }

        [Fact]
        public void TradeRefusesWithoutMerchantOrInBadPriceAmountOrTime()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                int food = (int)EnumNamed.Food;
                // Without a market, there are 0 free merchants and Trade returns 1.
                Assert.Equal(0, Code(p, M.CallbackID_GetFreeQueueResult, M.RequestID_GetFreeQueue, p.CityID));
                Assert.Equal(1, Code(p, M.CallbackID_TradeResult, M.RequestID_Trade, p.CityID, food, 10, 5, 3600, 0));
                Market(p, 1, 0);
                // The requests below each differ in some field, so none needs a Pause. Expected
                // codes: unknown city 1, price 1000 gives 2, amount 0 gives 3, amount 10001 gives
                // 5, and a 60-second time limit gives 4.
                Assert.Equal(1, Code(p, M.CallbackID_TradeResult, M.RequestID_Trade, p.CityID + 100000, food, 10, 5, 3600, 0));
                Assert.Equal(2, Code(p, M.CallbackID_TradeResult, M.RequestID_Trade, p.CityID, food, 10, 1000, 3600, 0));
                Assert.Equal(3, Code(p, M.CallbackID_TradeResult, M.RequestID_Trade, p.CityID, food, 0, 5, 3600, 0));
                Assert.Equal(5, Code(p, M.CallbackID_TradeResult, M.RequestID_Trade, p.CityID, food, 10001, 5, 3600, 0));
                Assert.Equal(4, Code(p, M.CallbackID_TradeResult, M.RequestID_Trade, p.CityID, food, 10, 5, 60, 0));
                // None of the refused offers may be recorded.
                Assert.Empty(SelfTrades(p));
            }
        }

        [Fact]
        public void CancelTradeGivesTheResourcesBackOnlyToItsOwner()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                Market(p, 1, 0);
                int food = (int)City(p).BaseInfo.GetResource(EnumNamed.Food).Num;
                MiscProtocolServer.DealItem deal = Offer(p);
                // Another player's cancel of p's deal returns -1, and the owner's cancel returns
                // 0.
                Assert.Equal(-1, Code(q, M.CallbackID_CancelTradeResult, M.RequestID_CancelTrade, q.CityID, deal.DealID));
                Assert.Equal(0, Code(p, M.CallbackID_CancelTradeResult, M.RequestID_CancelTrade, p.CityID, deal.DealID));
                Pause();
                Assert.Empty(SelfTrades(p));
                // Cancelling returns the full 1000 food, restoring the count read before the
                // offer.
                Assert.Equal(food, (int)City(p).BaseInfo.GetResource(EnumNamed.Food).Num);
                Assert.Equal(-1, Code(p, M.CallbackID_CancelTradeResult, M.RequestID_CancelTrade, p.CityID, deal.DealID));
            }
        }

        [Fact]
        public void TradeListShowsOthersOffersFilteredByNameAndResource()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                Market(p, 1, 0);
                MiscProtocolServer.DealItem deal = Offer(p);
                // Fields: city, 1, resource, seller name, 0, 10. The reply starts with two ints,
                // each expected to be 1, followed by the deal items.
                OutStream os = Ask(q, M.CallbackID_TradeListCallback, M.RequestID_TradeList, q.CityID, 1, (int)EnumNamed.Food, p.EmperorName, 0, 10);
                Assert.Equal(1, os.ReadInt());
                Assert.Equal(1, os.ReadInt());
                MiscProtocolServer.DealItems items;
                MiscProtocolServer.DealItems.Read(os, out items);
                Assert.Equal(deal.DealID, ((MiscProtocolServer.DealItem)Assert.Single(items)).DealID);
                // Filtering by wood instead of food is expected to exclude the food offer.
                os = Ask(q, M.CallbackID_TradeListCallback, M.RequestID_TradeList, q.CityID, 1, (int)EnumNamed.Wood, p.EmperorName, 0, 10);
                os.ReadInt(); os.ReadInt();
                MiscProtocolServer.DealItems.Read(os, out items);
                Assert.Empty(items);
                // A list requested by the seller himself is expected to be empty, even though his
                // offer exists.
                os = Ask(p, M.CallbackID_TradeListCallback, M.RequestID_TradeList, p.CityID, 1, 0, p.EmperorName, 0, 10);
                os.ReadInt(); os.ReadInt();
                MiscProtocolServer.DealItems.Read(os, out items);
                Assert.Empty(items);
            }
        }

        [Fact]
        public void DealBuysAnOfferOnceAndPaysItsPrice()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                Market(p, 1, 0);
                MiscProtocolServer.DealItem deal = Offer(p);
                // Without a market q cannot buy, so the result is 1. Once q has a level 2 market,
                // deal id 0 gives 2.
                Assert.Equal(1, Code(q, M.CallbackID_DealResult, M.RequestID_Deal, q.CityID, deal.DealID));
                Market(q, 2, 0);
                double gold = City(q).BaseInfo.Gold;
                Assert.Equal(2, Code(q, M.CallbackID_DealResult, M.RequestID_Deal, q.CityID, 0));
                Pause();
                Assert.Equal(0, Code(q, M.CallbackID_DealResult, M.RequestID_Deal, q.CityID, deal.DealID));
                // The buyer is charged exactly the deal's TotalPrice in gold.
                Assert.Equal(gold - deal.TotalPrice, City(q).BaseInfo.Gold);
                // The buyer's own deal is saved separately and points back to the offer through
                // RelativeID.
                Eventually(() => Merchant.Instance.GetMyDeal(q.UserID, q.CityID).Exists(d => d.DealID > 0 && d.RelativeID == deal.DealID));
                MiscProtocolServer.DealItem bought = SelfTrades(q)[0];
                Assert.Equal(MiscProtocolServer.DealType.Buy, bought.Type);
                Assert.Equal(MiscProtocolServer.DealStatus.Dealing, bought.Status);
                Assert.Equal(MiscProtocolServer.DealStatus.Dealing, SelfTrades(p)[0].Status);
                Pause();
                // Buying an offer already in progress returns 2, and the seller can no longer
                // cancel it, getting -1.
                Assert.Equal(2, Code(q, M.CallbackID_DealResult, M.RequestID_Deal, q.CityID, deal.DealID));
                Assert.Equal(-1, Code(p, M.CallbackID_CancelTradeResult, M.RequestID_CancelTrade, p.CityID, deal.DealID));

                // UseItem on deal id 0 returns 1, and p using q's deal id returns 2.
                Assert.Equal(1, Code(q, M.CallbackID_UseItemResult, M.RequestID_UseItem, 0));
                Assert.Equal(2, Code(p, M.CallbackID_UseItemResult, M.RequestID_UseItem, bought.DealID));
            }
        }

        [Fact]
        public void UseItemSpendsACompassToSpeedUpADealInProgress()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                Market(p, 1, 0);
                Market(q, 1, 0);
                MiscProtocolServer.DealItem deal = Offer(p);
                // Using the item on an offer still waiting for a buyer returns 3.
                Assert.Equal(3, Code(p, M.CallbackID_UseItemResult, M.RequestID_UseItem, deal.DealID));
                Assert.Equal(0, Code(q, M.CallbackID_DealResult, M.RequestID_Deal, q.CityID, deal.DealID));
                // The offer names the buyer's deal once the deal's timer runs.
                Eventually(() => Merchant.Instance.GetMyDeal(p.UserID, p.CityID).Exists(d => d.DealID == deal.DealID && d.RelativeID > 0));
                MiscProtocolServer.DealItem bought = SelfTrades(q)[0];
                // q holds no goods yet, so the result is 6.
                Assert.Equal(6, Code(q, M.CallbackID_UseItemResult, M.RequestID_UseItem, bought.DealID));
                // Gives q one unit of goods 4027 through the main channel and waits until that
                // queued work is done, so the bag holds it before the next request.
                Drain(DbAccessPool.MainDbAccess, delegate { PlayerManager.Instance.GetPlayer(q.UserID).AsyncReceiptBagGoods(4027, 1, false, 1, true); });
                Pause();
                Assert.Equal(0, Code(q, M.CallbackID_UseItemResult, M.RequestID_UseItem, bought.DealID));
                Pause();
                // RemainTime is sent as a string of a number. After the use it must be at most one
                // fifth of the earlier value; for example 1000 before allows 0 to 200.
                Assert.InRange(long.Parse(SelfTrades(q)[0].RemainTime), 0, long.Parse(bought.RemainTime) / 5);
                Assert.Equal(6, Code(q, M.CallbackID_UseItemResult, M.RequestID_UseItem, bought.DealID));
            }
        }

        [Fact]
        public void DirectBuyAndSellChangeGoldResourcesAndTakeTheFee()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Money 20 covers the fees, which are charged from Money while the goods are paid
                // in gold.
                Market(p, 1, 20);
                double gold = City(p).BaseInfo.Gold;
                double food = City(p).BaseInfo.GetResource(EnumNamed.Food).Num;
                // Fields: city, 100, 0, 0, 0. Buying 100 food costs 100 × FoodPrice / 100.0 gold;
                // for example, a FoodPrice of 50 costs 50 gold.
                Assert.Equal(0, Code(p, M.CallbackID_DirectBuyResult, M.RequestID_DirectBuy, p.CityID, 100, 0, 0, 0));
                Assert.Equal(gold - 100 * TradeConfig.FoodPrice / 100.0, City(p).BaseInfo.Gold);
                Assert.Equal(food + 100, City(p).BaseInfo.GetResource(EnumNamed.Food).Num);
                Assert.Equal(20 - TradeConfig.BuyFee, PlayerManager.Instance.GetPlayer(p.UserID).Money);

                // Selling the same 100 back is expected to restore both gold and food exactly,
                // while Money drops again by SellFee.
                Assert.Equal(0, Code(p, M.CallbackID_DirectSellResult, M.RequestID_DirectSell, p.CityID, 100, 0, 0, 0));
                Assert.Equal(gold, City(p).BaseInfo.Gold);
                Assert.Equal(food, City(p).BaseInfo.GetResource(EnumNamed.Food).Num);
                Assert.Equal(20 - TradeConfig.BuyFee - TradeConfig.SellFee, PlayerManager.Instance.GetPlayer(p.UserID).Money);
            }
        }

        [Theory]
        [InlineData(M.CallbackID_DirectBuyResult, M.RequestID_DirectBuy)]
        [InlineData(M.CallbackID_DirectSellResult, M.RequestID_DirectSell)]
        public void DirectTradeRefusesWithoutMarketNegativeTinyOrWithoutFee(int reply, int request)
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Without a market the result is 2; once a market exists, an amount of -1 gives 3
                // and an amount of 1 gives 4.
                Assert.Equal(2, Code(p, reply, request, p.CityID, 100, 0, 0, 0));
                Market(p, 1, 0);
                Assert.Equal(3, Code(p, reply, request, p.CityID, -1, 0, 0, 0));
                Assert.Equal(4, Code(p, reply, request, p.CityID, 1, 0, 0, 0));
                Pause();
                Assert.Equal(5, Code(p, reply, request, p.CityID, 100, 0, 0, 0));
            }
        }

        #endregion

        #region Friends

        internal static List<string> FriendNames(TestPlayer p, int request)
        {
            // Sends 1 and a value changing on every call, starting at 11, so repeated list
            // requests within a second are still answered.
            OutStream os = Ask(p, M.CallbackID_FBListResult, request, 1, 10 + Interlocked.Increment(ref _polls));
            // Two leading ints are skipped. Each entry is then an int, the name kept here, and
            // three strings that are skipped.
            os.ReadInt(); os.ReadInt();
            List<string> names = new List<string>();
            for (int n = os.ReadInt(); n > 0; n--)
            {
                os.ReadInt();
                names.Add(os.ReadString());
                os.ReadString(); os.ReadString(); os.ReadString();
            }
            return names;
        }

        [Fact]
        public void AddFriendLinksBothPlayersAndIsSaved()
        {
            using (TestPlayer q = TestPlayers.New(_server))
            {
                // p is not in a using block because it logs out midway and logs in again; the
                // inner using disposes it at the end.
                TestPlayer p = TestPlayers.New(_server);
                Assert.Equal(0, Code(p, M.CallbackID_AddFriendResult, M.RequestID_AddFriend, q.EmperorName));
                // A single accepted request lists the friendship on both sides.
                Assert.Equal(new[] { q.EmperorName }, FriendNames(p, M.RequestID_FriendList));
                Assert.Equal(new[] { p.EmperorName }, FriendNames(q, M.RequestID_FriendList));
                Pause();
                Assert.Equal(2, Code(p, M.CallbackID_AddFriendResult, M.RequestID_AddFriend, q.EmperorName));
                Assert.Equal(4, Code(p, M.CallbackID_AddFriendResult, M.RequestID_AddFriend, p.EmperorName));
                Assert.Equal(-1, Code(p, M.CallbackID_AddFriendResult, M.RequestID_AddFriend, "nobody"));

                // Logged out right after (the lists leave memory), then in again: they come back from the database.
                p.Dispose();
                // Once p is logged out, the server drops his friend list from memory, so null
                // shows the list must come from the database after the next login.
                Eventually(() => Singleton<FriendTable>.Instance.GetUserFriendList(p.UserID) == null);
                p.Client = _server.Connect();
                TestPlayers.Expect(p.Client, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                using (p)
                {
                    // The lists load in the background after login, so the test polls until the
                    // list is back and non-empty.
                    Eventually(() => { List<int> f = Singleton<FriendTable>.Instance.GetUserFriendList(p.UserID); return f != null && f.Count > 0; });
                    Assert.Equal(new[] { q.EmperorName }, FriendNames(p, M.RequestID_FriendList));
                }
            }
        }

        [Fact]
        public void AFriendHearsThatThePlayerLoggedOut()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // q is disposed explicitly midway, so it is kept out of a using block.
                TestPlayer q = TestPlayers.New(_server);
                Assert.Equal(0, Code(p, M.CallbackID_AddFriendResult, M.RequestID_AddFriend, q.EmperorName));
                q.Dispose();
                Eventually(() => PlayerManager.Instance.GetPlayer(q.UserID) == null);
                // The empty OnServer call carries no work; it only makes one OnServer round happen
                // before the probe is sent.
                ServerFixture.OnServer(delegate { });
                // The notices sent up to the logout come before the answer to a CanGift asked after it.
                InStream ins = new InStream();
                ins.WriteInt(M.RequestID_CanGift);
                ins.WriteInt(100000 + Interlocked.Increment(ref _polls));
                p.Client.Send(ins);
                List<string> notices = new List<string>();
                int id;
                // Collects every Notify text that arrives before the probe's CanGiftResult, which
                // ends the loop.
                for (OutStream os = p.Client.Receive(out id, M.CallbackID_Notify, M.CallbackID_CanGiftResult); id == M.CallbackID_Notify;
                     os = p.Client.Receive(out id, M.CallbackID_Notify, M.CallbackID_CanGiftResult))
                    notices.Add(os.ReadString());
                // The expected notice is built from the server's UserNotify format filled with q's
                // name and the UserOffline text.
                Assert.Contains(string.Format(ResourceManager.GetString("UserNotify"), q.EmperorName, ResourceManager.GetString("UserOffline")), notices);
            }
        }

        [Fact]
        public void ListsLoadedForAPlayerWhoLoggedOutMeanwhileAreNotKept()
        {
            TestPlayer p = TestPlayers.New(_server);
            p.Dispose();
            Eventually(() => PlayerManager.Instance.GetPlayer(p.UserID) == null);
            using (ManualResetEventSlim gate = new ManualResetEventSlim())
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The load of the lists at the next login waits on the database queue until he is gone again.
                DbAccessPool.SecdDbAccess.Push(new FengShenServer.Game.Action(delegate { gate.Wait(20000); }));
                p.Client = _server.Connect();
                TestPlayers.Expect(p.Client, TestPlayers.Login(p.LoginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                // p logs out again before the list load can run.
                p.Dispose();
                Eventually(() => PlayerManager.Instance.GetPlayer(p.UserID) == null);
                ServerFixture.OnServer(delegate { });
                // Releasing the gate runs the delayed load. The done marker queued after it fires
                // only after that load has finished.
                gate.Set();
                DbAccessPool.SecdDbAccess.Push(new FengShenServer.Game.Action(delegate { done.Set(); }));
                Assert.True(done.Wait(20000));
            }
            // The list starts as a non-null value, so a null result proves the server returned
            // null for this player.
            List<int> friends = new List<int>();
            ServerFixture.OnServer(delegate { friends = Singleton<FriendTable>.Instance.GetUserFriendList(p.UserID); });
            Assert.Null(friends);
        }

        [Fact]
        public void RemoveFriendDropsOnlyTheCallersLink()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                Assert.Equal(0, Code(p, M.CallbackID_AddFriendResult, M.RequestID_AddFriend, q.EmperorName));
                // Removal takes the friend's user id, not a name, and only p's side is dropped.
                Assert.Equal(0, Code(p, M.CallbackID_RemoveFriendResult, M.RequestID_RemoveFriend, q.UserID));
                Assert.Empty(FriendNames(p, M.RequestID_FriendList));
                Assert.Equal(new[] { p.EmperorName }, FriendNames(q, M.RequestID_FriendList));
                Pause();
                Assert.Equal(1, Code(p, M.CallbackID_RemoveFriendResult, M.RequestID_RemoveFriend, q.UserID));
            }
        }

        [Fact]
        public void BlackListBlocksFriendshipUntilRemoved()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                Assert.Equal(0, Code(p, M.CallbackID_AddBlackResult, M.RequestID_AddBlack, q.EmperorName));
                Assert.Equal(new[] { q.EmperorName }, FriendNames(p, M.RequestID_BlackList));
                Assert.Equal(-1, Code(p, M.CallbackID_AddBlackResult, M.RequestID_AddBlack, "nobody"));
                // While q is on p's black list, q's friend request to p is refused with 1.
                Assert.Equal(1, Code(q, M.CallbackID_AddFriendResult, M.RequestID_AddFriend, p.EmperorName));
                Assert.Equal(0, Code(p, M.CallbackID_RemoveBlackResult, M.RequestID_RemoveBlack, q.UserID));
                Assert.Empty(FriendNames(p, M.RequestID_BlackList));
                Pause();
                Assert.Equal(1, Code(p, M.CallbackID_RemoveBlackResult, M.RequestID_RemoveBlack, q.UserID));
                Assert.Equal(0, Code(q, M.CallbackID_AddFriendResult, M.RequestID_AddFriend, p.EmperorName));
                // Once the two are friends, putting q on the black list is refused with 1.
                Assert.Equal(1, Code(p, M.CallbackID_AddBlackResult, M.RequestID_AddBlack, q.EmperorName));
            }
        }

        [Fact]
        public void ApplyFriendAddsTheSenderOfAMail()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                // A letter id of 0 is refused with -1.
                Assert.Equal(-1, Code(p, M.CallbackID_ApplyFriendResult, M.RequestID_ApplyFriend, 0));
                ServerFixture.OnServer(delegate { Singleton<Mail>.Instance.SendMail(EmperorManager.Instance.GetEmperor(q.UserID), EmperorManager.Instance.GetEmperor(p.UserID), "friend", "friend"); });
                Letter letter = null;
                Eventually(delegate
                {
                    // A letter has a positive Id only once it has been saved, so the test waits
                    // for q's saved letter before applying with its id.
                    ServerFixture.OnServer(delegate { letter = Singleton<Mail>.Instance.GetLetters(p.UserID, (int)Mail.MailBoxType.ReceiveBox).Find(l => l.SenderId == q.UserID && l.Id > 0); });
                    return letter != null;
                });
                Assert.Equal(0, Code(p, M.CallbackID_ApplyFriendResult, M.RequestID_ApplyFriend, letter.Id));
                // Applying through p's received letter makes p appear on the sender q's friend
                // list.
                Assert.Equal(new[] { p.EmperorName }, FriendNames(q, M.RequestID_FriendList));
            }
        }

        #endregion

        #region Guild, games, gifts, talk

        [Fact]
        public void GetGuildOfAnUnknownNameGetsNoReply()
        {
            using (TestPlayer p = TestPlayers.New(_server))
                NoReply(p, M.CallbackID_GetGuildResult, M.RequestID_GetGuild, "no guild");
        }

        [Fact]
        public void GetGuildAndTheGuildRanksDescribeAGuild()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // A unique guild name keeps repeated runs from colliding; the level 2 LeagueTemple
                // is built before Create is called.
                string name = TestPlayers.UniqueName("g");
                Build(p, EnumNamed.LeagueTemple, 2);
                ServerFixture.OnServer(delegate { Singleton<GuildTable>.Instance.Create(p.UserID, name, (int)EnumFaction.Shu, ""); });
                // The guild appears in GuildTable only after creation completes in the background,
                // so the test polls for it.
                Eventually(() => Singleton<GuildTable>.Instance.GetGuild(name) != null);
                int id = Singleton<GuildTable>.Instance.GetGuild(name).Id;
                OutStream os = Ask(p, M.CallbackID_GetGuildResult, M.RequestID_GetGuild, name);
                // The reply begins with the guild id as a string, the guild name and its creator's
                // emperor name.
                Assert.Equal(id.ToString(), os.ReadString());
                Assert.Equal(name, os.ReadString());
                Assert.Equal(p.EmperorName, os.ReadString());
                // The ranks are reloaded only after the guild exists, so the guild rank cache
                // includes it.
                ReloadRanks(p);
                int pages, page;
                var items = Guilds(Ask(p, M.CallbackID_GuildRanksResult, M.RequestID_GetGuildRankByGuild, name), out pages, out page);
                Assert.Contains(items, g => g.Item2 == id && g.Item3 == name);
            }
        }

        [Fact]
        public void TheSameRequestWithinASecondGetsNoReply()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // The first request is answered, an identical one right after it is not, and after
                // the Pause it is answered again.
                Ask(p, M.CallbackID_TradeConfigCallback, M.RequestID_GetTradeConfig);
                NoReply(p, M.CallbackID_TradeConfigCallback, M.RequestID_GetTradeConfig);
                Pause();
                Ask(p, M.CallbackID_TradeConfigCallback, M.RequestID_GetTradeConfig);
            }
        }

        [Fact]
        public void PlayChargesGoldAndPaysTheAward()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                double gold = City(p).BaseInfo.Gold;
                // Playing with 0 returns code 0 followed by a SlotResult. The award must be 302
                // and the charge exactly 10 gold.
                OutStream os = Ask(p, M.CallbackID_PlayResult, M.RequestID_Play, 0);
                Assert.Equal(0, os.ReadInt());
                MiscProtocolServer.SlotResult result;
                MiscProtocolServer.SlotResult.Read(os, out result);
                Assert.Equal(302, result.Award);
                Assert.Equal(gold - 10, City(p).BaseInfo.Gold);
                // Play with 1 returns 1 for this new player, and an argument of 7 is refused with
                // -1.
                Assert.Equal(1, Code(p, M.CallbackID_PlayResult, M.RequestID_Play, 1));
                Assert.Equal(-1, Code(p, M.CallbackID_PlayResult, M.RequestID_Play, 7));
            }
        }

        [Fact]
        public void ASpinPaysOnlyTheRewardsOfItsMachineType()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Money is set to 10 both in the database and in memory, so the two agree before
                // the spin.
                OperTests.Sql("update alluser set Money = 10 where UserID = @p0", p.UserID);
                ServerFixture.OnServer(delegate { PlayerManager.Instance.GetPlayer(p.UserID).Money = 10; });
                OutStream os = Ask(p, M.CallbackID_PlayResult, M.RequestID_Play, 1);
                // With Money at 10, playing 1 is expected to return 3 with an award of 0.
                Assert.Equal(3, os.ReadInt());
                MiscProtocolServer.SlotResult result;
                MiscProtocolServer.SlotResult.Read(os, out result);
                Assert.Equal(0, result.Award);
            }
        }

        [Fact]
        public void CanGiftTellsGiftableGoods()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Goods 101 are expected to be giftable (0), while the unknown id 99999 returns 1.
                Assert.Equal(0, Code(p, M.CallbackID_CanGiftResult, M.RequestID_CanGift, 101));
                Assert.Equal(1, Code(p, M.CallbackID_CanGiftResult, M.RequestID_CanGift, 99999));
            }
        }

        [Fact]
        public void BuyGoodsGivesGoodsToAnotherPlayerForMoney()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                // Money as the server credits it: in memory and in the database (a negative charge).
                using (ManualResetEventSlim paid = new ManualResetEventSlim())
                {
                    ServerFixture.OnServer(delegate
                    {
                        PlayerManager.Instance.GetPlayer(p.UserID).Money += 300;
                        // Credits 300 Money in memory and pushes a money change of -300 to the
                        // database, then waits for its callback so both are in place before
                        // buying.
                        DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenModifyMoneyItem(p.UserID, -300, DbAccess.MoneyLogOp.SysType, delegate(DbAccessItem item) { paid.Set(); }, null, false));
                    });
                    Assert.True(paid.Wait(20000));
                }
                // Fields: goods 101, count 2, false, receiver name. On success, the server also
                // sends RefreshEmperorInfo, whose first int must be 100.
                Assert.Equal(0, Code(p, M.CallbackID_BuyGoodsResult, M.RequestID_BuyGoods, 101, 2, false, q.EmperorName));
                Assert.Equal(100, p.Client.Receive(M.CallbackID_RefreshEmperorInfo).ReadInt());
                Letter gift = null;
                Eventually(delegate
                {
                    // The gift reaches q as a letter from p in his receive box.
                    ServerFixture.OnServer(delegate { gift = Singleton<Mail>.Instance.GetLetters(q.UserID, (int)Mail.MailBoxType.ReceiveBox).Find(l => l.SenderId == p.UserID); });
                    return gift != null;
                });
            }
        }

        [Fact]
        public void BuyGoodsRefusesUnknownReceiverGoodsOrCount()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            using (TestPlayer q = TestPlayers.New(_server))
            {
                // Expected codes: unknown goods -1, unknown receiver 10, count 1001 gives 3, count
                // 0 gives 7.
                Assert.Equal(-1, Code(p, M.CallbackID_BuyGoodsResult, M.RequestID_BuyGoods, 99999, 1, false, q.EmperorName));
                Assert.Equal(10, Code(p, M.CallbackID_BuyGoodsResult, M.RequestID_BuyGoods, 101, 1, false, "nobody"));
                Assert.Equal(3, Code(p, M.CallbackID_BuyGoodsResult, M.RequestID_BuyGoods, 101, 1001, false, q.EmperorName));
                Assert.Equal(7, Code(p, M.CallbackID_BuyGoodsResult, M.RequestID_BuyGoods, 101, 0, false, q.EmperorName));
            }
        }

        [Fact]
        public void BuyGoodsOfEquipmentPutsItIntoTheReceiversBagOnlineOrNot()
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                TestPlayer q = TestPlayers.New(_server);
                OperTests.Sql("update alluser set Money = 300 where UserID = @p0", p.UserID);
                ServerFixture.OnServer(delegate { PlayerManager.Instance.GetPlayer(p.UserID).Money = 300; });
                // Counts q's rows in playerbagequipinfo. The count comes back as a string, so the
                // checks compare with "2" and "3".
                System.Func<string> pieces = () => ServerProcess.Sql(ServerFixture.Database, "select count(*) from playerbagequipinfo where UserID = " + q.UserID);
                Assert.Equal(0, Code(p, M.CallbackID_BuyGoodsResult, M.RequestID_BuyGoods, 101, 2, false, q.EmperorName));
                // The two pieces must reach both the database rows and q's in-memory bag while q
                // is online.
                Eventually(() => pieces() == "2");
                Assert.Equal(2, PlayerManager.Instance.GetPlayer(q.UserID).BagEquipList.Count);
                q.Dispose();
                Eventually(() => PlayerManager.Instance.GetPlayer(q.UserID) == null);
                // After q has logged out, one more piece must still be stored, raising his row
                // count to 3; this request differs in count, so it needs no Pause.
                Assert.Equal(0, Code(p, M.CallbackID_BuyGoodsResult, M.RequestID_BuyGoods, 101, 1, false, q.EmperorName));
                Eventually(() => pieces() == "3");
            }
        }

        [Theory]
        [InlineData(M.CallbackID_TalkIResult, M.RequestID_TalkI)]
        [InlineData(M.CallbackID_TalkIIResult, M.RequestID_TalkII)]
        public void TalkNeedsAKnownCavernThePlayerExplores(int reply, int request)
        {
            using (TestPlayer p = TestPlayers.New(_server))
            {
                // Cavern 999 is refused with 1, and cavern 1 with 2 for a new player.
                Assert.Equal(1, Code(p, reply, request, 999));
                Assert.Equal(2, Code(p, reply, request, 1));
            }
        }

        #endregion
    }

    /// <summary>
    /// The friend and black lists of a player, loaded again at the next start of the server.
    /// </summary>
    public class MiscRestartTests
    {
        [Fact]
        public void FriendsAndTheBlackListAreThereAfterARestart()
        {
            // A free port and a database of its own keep both server starts away from the shared
            // fixture.
            int port = ServerFixture.FreePort();
            string database = ServerProcess.OwnDatabase("_miscrestart");
            string loginName, friend, black;
            using (ServerProcess server = new ServerProcess(port, database))
            {
                using (TestPlayer p = TestPlayers.New(server.Connect))
                using (TestPlayer q = TestPlayers.New(server.Connect))
                using (TestPlayer r = TestPlayers.New(server.Connect))
                {
                    Assert.Equal(0, MiscTests.Ask(p, M.CallbackID_AddFriendResult, M.RequestID_AddFriend, q.EmperorName).ReadInt());
                    Assert.Equal(0, MiscTests.Ask(p, M.CallbackID_AddBlackResult, M.RequestID_AddBlack, r.EmperorName).ReadInt());
                    loginName = p.LoginName;
                    friend = q.EmperorName;
                    black = r.EmperorName;
                }
                // Stop must return 0 so the second start reads a database the first server closed
                // properly.
                Assert.Equal(0, server.Stop());
            }
            using (ServerProcess server = new ServerProcess(port, database))
            using (TestPlayer p = new TestPlayer { Client = server.Connect() })
            {
                // The second server's player is built from the saved login name alone, with no
                // further state kept from the first run.
                TestPlayers.Expect(p.Client, TestPlayers.Login(loginName, TestPlayers.Password), TestPlayers.LoginOK, TestPlayers.LoginFail);
                // The lists are loaded after the login; the black list is then sent by itself.
                OutStream os = p.Client.Receive(M.CallbackID_AllBlackList);
                // The black list message carries a count of 1, an int that is skipped, and the
                // blocked emperor's name.
                Assert.Equal(1, os.ReadInt());
                os.ReadInt();
                Assert.Equal(black, os.ReadString());
                Assert.Equal(new[] { friend }, MiscTests.FriendNames(p, M.RequestID_FriendList));
                server.Stop();
            }
        }
    }
}
