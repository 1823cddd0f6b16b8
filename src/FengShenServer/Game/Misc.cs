/*
 * Serves a mixed set of client requests: market trading, friend and black lists, player and guild
 * detail views, slot-machine play, gifting shop goods, fortune talks and leaderboards. Most
 * handlers resolve the caller from the Int16 session id through PlayerManager and hand the real
 * work to a manager singleton such as Merchant, FriendTable, GuildTable or Listening. They then
 * convert the outcome into a MiscProtocolServer structure, send it with FengShenNetwork.SvSendMsg,
 * and many write an operation log row through StatDataAccess. Leaderboards come from eight
 * in-memory lists that LoadAllRank fills asynchronously from the database and reloads on a
 * repeating timer, and the two GetPage helpers cut those lists into pages. Gift purchases are
 * validated synchronously, then finish on a database worker that posts its reply back through
 * AsyncQueue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FengShenServer;
using MiscProtocolServer;
using MiscProtocolServer.MiscRequest;
using ServerUtility;
using MiscCallback = MiscProtocolServer.MiscCallback;

namespace FengShenServer.Game
{
    /// <summary>
    /// Used as a singleton (BuyGoods' worker reaches it through Singleton&lt;Misc&gt;.Instance), so
    /// the rank lists below are shared by every session and every handler.
    /// </summary>
    public class Misc : Singleton<Misc>, IReceiveRequest
    {
        /// <summary>
        /// Player leaderboard, replaced as a whole by OnLoadAllRankFinish for oper 1 and read by
        /// the user rank handlers and GetUserRank. It starts empty, so requests made before the
        /// first load get a single empty page.
        /// </summary>
        private List<RankInfo> userRank = new List<RankInfo>();
        /// <summary>
        /// Guild leaderboard filled by oper 2; GetGuildRank searches it and GetGuildRankList hands
        /// out the current list object itself.
        /// </summary>
        private List<GuildRank> guildRank = new List<GuildRank>();
        /// <summary>
        /// The five hero leaderboards are filled by opers 3 to 7 in this order: level, force,
        /// brains, interior, GenGu. The ByName handlers match their entries on the 神仙名 column.
        /// </summary>
        private List<HeroRankInfo> heroLevelRank = new List<HeroRankInfo>();
        private List<HeroRankInfo> heroForceRank = new List<HeroRankInfo>();
        private List<HeroRankInfo> heroBrainsRank = new List<HeroRankInfo>();
        private List<HeroRankInfo> heroInteriorRank = new List<HeroRankInfo>();
        private List<HeroRankInfo> heroGenGuRank = new List<HeroRankInfo>();
        /// <summary>
        /// City leaderboard, filled from the city rank results of opers 8 and 9 and matched by name
        /// on the 城池名 column.
        /// </summary>
        private List<CityRankInfo> cityRank = new List<CityRankInfo>();

        /// <summary>
        /// Entries per leaderboard page: ranks 1 to 10 fall on page 1, 11 to 20 on page 2, and so
        /// on.
        /// </summary>
        private const int RankPageSize = 10;
        /// <summary>
        /// Length of the reload window in hours; LoadAllRank schedules its next run on the next
        /// multiple of this value past midnight, so it must stay above zero to avoid a division by
        /// zero.
        /// </summary>
        private int rankCacheHoldHours = 6;

        #region Init

        static Dictionary<int, Gift> giftTable = null;

        /// <summary>
        /// 数据初始化
        /// </summary>
        public void Load()
        {
            // ResourceManager supplies the localized strings the handlers below look up (Online,
            // Offline, Shang, Zhou, Chairman, mail texts), and SlotMachine and Listening back
            // OnPlay and the two talk handlers.
            ResourceManager.Init();
            EffectLibrary.Init();
            SlotMachine.Init();
            Listening.Init();
        }

        #endregion

        #region GetEmperor

        public FengShenServer.EmperorInfo GetEmperor(int userid)
        {
            // Ids of zero or below count as no player and return null without asking
            // EmperorManager.
            if (userid <= 0) return null;

            FengShenServer.EmperorInfo emperor = EmperorManager.Instance.GetEmperor(userid);

            return emperor;
        }

        public EmperorInfo2 GetEmperor2(int userid)
        {
            if (userid <= 0) return null;

            FengShenServer.EmperorInfo emperor = EmperorManager.Instance.GetEmperor(userid);

            if (emperor != null)
            {
                // Reduced view of the emperor: the title falls back to an empty string when no
                // official position is set, and the city count comes from GetAvailableCityCount
                // rather than from CityList.
                return new EmperorInfo2
                {
                    EmperorName = emperor.EmperorName,
                    Reputation = emperor.Reputation,
                    Title = emperor.OfficialPos != null ? emperor.OfficialPos.Name : string.Empty,
                    CityCount = emperor.GetAvailableCityCount()
                };
            }

            return null;
        }

        #endregion

        #region Refresh Info

        /// <summary>
        /// Pushes the player's current money, reputation (sent as text), gift certificate balance
        /// and official position name to the client; the direct buy and sell handlers and the gift
        /// purchase worker call it after a change so the client shows the new balances.
        /// </summary>
        public void RefreshEmperorInfo(FengShenServer.PlayerInfo player)
        {
		    //更新主公信息

            VaryParameters<int, int> parameters = new VaryParameters<int, int>();
            // The values are read at call time, so the message reflects whatever the caller has
            // already written into the PlayerInfo.
            parameters.A1 = player.Money;
            parameters.A2 = player.GiftCertificate;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(player.SessionID, MiscCallback.SendCallback.RefreshEmperorInfo(parameters.A1, player.Emperor.Reputation.ToString(), parameters.A2, player.Emperor.OfficialPos.Name));

        }

        /// <summary>
        /// Sends the resources of the player's current city only, using the build protocol's
        /// refresh message; other cities the player owns are not included.
        /// </summary>
        public void RefreshCityInfo(FengShenServer.PlayerInfo player)
        {
            //更新玩家当前城池资源
            FengShenNetwork.Instance.SvSendMsg((ushort)player.SessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnRefreshResource(
                FengShenNetwork.Instance.ConvertCityRefreshInfo(player.Emperor.CurrentCity)));
        }

        #endregion

        #region private

        /// <summary>
        /// Returns the entries of one page and reports through pages how many pages exist; page is
        /// passed by ref so the caller sees the clamped page number. Every caller names the out
        /// value count and sends it to the client as the first reply field, so that field is a page
        /// count, not an entry count. size must be at least 1: the friend and black-list handlers
        /// check this first and the rank handlers pass RankPageSize.
        /// </summary>
        public List<T> GetPage<T>(ref int page, int size, List<T> list, out int pages)
        {
            // Ceiling division: 25 entries with size 10 give 24 / 10 + 1 = 3 pages. An empty list
            // gives -1 / 10 + 1 = 1, because integer division truncates toward zero, so there is
            // always at least one page.
            pages = (list.Count - 1) / size + 1;

            // Out-of-range requests are pulled back, not rejected: page 7 of 3 becomes 3 and page
            // 0 or a negative page becomes 1.
            if (page > pages) page = pages;
            if (page < 1) page = 1;

            // Page 3 with size 10 covers indexes 20 to 29; with 25 entries the loop stops at 24
            // and returns 5 entries.
            int sindex = (page - 1) * size;
            int eindex = sindex + size;

            List<T> ids = new List<T>();

            // Only false for an empty list, where page 1 starts at index 0 and the result stays
            // empty.
            if (sindex < list.Count)
            {
                for (int i = sindex; i < eindex && i < list.Count; i++)
                {
                    ids.Add(list[i]);
                }
            }

            return ids;
        }

        /// <summary>
        /// Finds the page that holds a one-based rank, capped at the last page: rank 37 with size
        /// 10 gives 36 / 10 + 1 = 4, and with 25 entries the cap (24 / 10 + 1 = 3) returns 3. A
        /// rank of 0 gives 1, and a rank of -15 gives 0, which GetPage&lt;T&gt; then raises to 1.
        /// </summary>
        private int GetPage(int count, int size, int rank)
        {
            return Math.Min((rank - 1) / size + 1, (count - 1) / size + 1);
        }

        #endregion

        #region Market

        /// <summary>
        /// 07通商
        /// </summary>
        /// <param name="sessionID"></param>
        public void OnGetTradeConfig(Int16 sessionID)
        {
            // The reply is built from a default value and then filled field by field from the
            // server-wide Game.TradeConfig: the two fees and a current, high and low price for
            // each of the four resources.
            MiscProtocolServer.TradeConfig config = default(MiscProtocolServer.TradeConfig);
            config.BuyFee = Game.TradeConfig.BuyFee;
            config.SellFee = Game.TradeConfig.SellFee;
            config.FoodPrice = Game.TradeConfig.FoodPrice;
            config.FoodPriceHigh = Game.TradeConfig.FoodPriceHigh;
            config.FoodPriceLow = Game.TradeConfig.FoodPriceLow;
            config.WoodPrice = Game.TradeConfig.WoodPrice;
            config.WoodPriceHigh = Game.TradeConfig.WoodPriceHigh;
            config.WoodPriceLow = Game.TradeConfig.WoodPriceLow;
            config.StonePrice = Game.TradeConfig.StonePrice;
            config.StonePriceHigh = Game.TradeConfig.StonePriceHigh;
            config.StonePriceLow = Game.TradeConfig.StonePriceLow;
            config.MetalPrice = Game.TradeConfig.MetalPrice;
            config.MetalPriceHigh = Game.TradeConfig.MetalPriceHigh;
            config.MetalPriceLow = Game.TradeConfig.MetalPriceLow;

            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MiscCallback.SendCallback.TradeConfigCallback(config));
            // The log row is written after the reply is sent; it looks the player up by session id
            // again and reads UserID without a null check, as the other market handlers do.
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "GetTradeConfig", DateTime.Now);
        }

        /// <summary>
        /// 10自己的交易列表
        /// </summary>
        /// <param name="City"></param>
        /// <param name="sessionID"></param>
        public void OnSelfTradeList(int City, Int16 sessionID)
        {
            // Deals this player has listed in the given city.
            List<DealItem> dealItems = Merchant.Instance.GetMyDeal(PlayerManager.Instance.GetPlayer(sessionID).UserID, City);

            DealItems items = new DealItems();

            // A null result from Merchant is sent as an empty list, not as an error.
            if (dealItems != null)
            {
                MiscProtocolServer.DealItem item;
                foreach (DealItem i in dealItems)
                {
                    item = new MiscProtocolServer.DealItem();
                    Convertor.DealConvertor(i, ref item);
                    items.Add(item);
                }
            }

            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.SelfTradeListCallback(items));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "SelfTradeList", DateTime.Now);
        }

        /// <summary>
        /// 12交易列表
        /// </summary>
        /// <param name="City"></param>
        /// <param name="Page"></param>
        /// <param name="Resource"></param>
        /// <param name="Name"></param>
        /// <param name="Guild"></param>
        /// <param name="Size"></param>
        /// <param name="sessionID"></param>
        public void OnTradeList(int City, int Page, int Resource, string Name, int Guild, int Size, Int16 sessionID)
        {
            int Count;
            // Count is filled by GetDealList through its out parameter and is sent back unchanged,
            // next to the Page value exactly as the client sent it.
            List<DealItem> dealItems = Merchant.Instance.GetDealList(PlayerManager.Instance.GetPlayer(sessionID).UserID, City, Resource, Page, Name, Guild, Size, out Count);

            DealItems items = new DealItems();

            if (dealItems != null)
            {
                MiscProtocolServer.DealItem item;
                foreach (DealItem i in dealItems)
                {
                    item = new MiscProtocolServer.DealItem();
                    Convertor.DealConvertor(i, ref item);
                    items.Add(item);
                }
            }

            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.TradeListCallback(Count, Page, items));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "TradeList", DateTime.Now);
        }

        /// <summary>
        /// 13交易
        /// </summary>
        /// <param name="City"></param>
        /// <param name="Resource"></param>
        /// <param name="Amount"></param>
        /// <param name="Price"></param>
        /// <param name="Time"></param>
        /// <param name="Guild"></param>
        /// <param name="sessionID"></param>
        public void OnTrade(int City, int Resource, int Amount, int Price, int Time, int Guild, Int16 sessionID)
        {
            // Merchant's result code goes to the client unchanged; this handler adds no validation
            // of its own.
            int TradeResult = Merchant.Instance.AddDeal(PlayerManager.Instance.GetPlayer(sessionID).UserID, City, Resource, Amount, Price, Time, Guild);

            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MiscCallback.SendCallback.TradeResult(TradeResult));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "Trade", DateTime.Now);
        }

        /// <summary>
        /// 14取消交易
        /// </summary>
        /// <param name="City"></param>
        /// <param name="DealID"></param>
        /// <param name="sessionID"></param>
        public void OnCancelTrade(int City, int DealID, Int16 sessionID)
        {
            bool CancelTradeResult = Merchant.Instance.Cancel(PlayerManager.Instance.GetPlayer(sessionID).UserID, City, DealID);

            // Merchant reports cancellation as a bool, which is mapped to 0 for success and -1 for
            // failure.
            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MiscCallback.SendCallback.CancelTradeResult(CancelTradeResult ? 0 : -1));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "CancelTrade", DateTime.Now);
        }

        /// <summary>
        /// 15直接交易
        /// </summary>
        /// <param name="City"></param>
        /// <param name="DealID"></param>
        /// <param name="sessionID"></param>
        public void OnDeal(int City, int DealID, Int16 sessionID)
        {
            // Accepts an existing deal by id; the result code from DealIt is passed through as is.
            int DealResult = Merchant.Instance.DealIt(PlayerManager.Instance.GetPlayer(sessionID).UserID, City, DealID);

            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MiscCallback.SendCallback.DealResult(DealResult));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "Deal", DateTime.Now);
        }

        /// <summary>
        /// 16直接买入
        /// </summary>
        /// <param name="City"></param>
        /// <param name="Food"></param>
        /// <param name="Wood"></param>
        /// <param name="Stone"></param>
        /// <param name="Metal"></param>
        /// <param name="sessionID"></param>
        public void OnDirectBuy(int City, int Food, int Wood, int Stone, int Metal, Int16 sessionID)
        {
            int BuyResult = Merchant.Instance.Buy(PlayerManager.Instance.GetPlayer(sessionID).UserID, City, Food, Wood, Stone, Metal);

            // Only on success, and before the result message, the client gets a fresh money line
            // and the current city's resources, so both are up to date when the buy result
            // arrives.
            if (BuyResult == 0)
            {
                RefreshEmperorInfo(PlayerManager.Instance.GetPlayer(sessionID));
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnRefreshResource(
                    FengShenNetwork.Instance.ConvertCityRefreshInfo(PlayerManager.Instance.GetPlayer(sessionID).Emperor.CurrentCity)));
            }

            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MiscCallback.SendCallback.DirectBuyResult(BuyResult));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "DirectBuy", DateTime.Now);
        }

        /// <summary>
        /// 17直接卖出
        /// </summary>
        /// <param name="City"></param>
        /// <param name="Food"></param>
        /// <param name="Wood"></param>
        /// <param name="Stone"></param>
        /// <param name="Metal"></param>
        /// <param name="sessionID"></param>
        public void OnDirectSell(int City, int Food, int Wood, int Stone, int Metal, Int16 sessionID)
        {
            int SellResult = Merchant.Instance.Sell(PlayerManager.Instance.GetPlayer(sessionID).UserID, City, Food, Wood, Stone, Metal);

            // Same order as a direct buy: balances and city resources are refreshed first, and
            // only when Sell returned 0.
            if (SellResult == 0)
            {
                RefreshEmperorInfo(PlayerManager.Instance.GetPlayer(sessionID));
                FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnRefreshResource(
                    FengShenNetwork.Instance.ConvertCityRefreshInfo(PlayerManager.Instance.GetPlayer(sessionID).Emperor.CurrentCity)));
            }

            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MiscCallback.SendCallback.DirectSellResult(SellResult));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "DirectSell", DateTime.Now);
        }

        /// <summary>
        /// 18获取空闲商队
        /// </summary>
        /// <param name="City"></param>
        /// <param name="sessionID"></param>
        public void OnGetFreeQueue(int City, Int16 sessionID)
        {
            // Number of merchant queues the player can still use in that city.
            int Num = Merchant.Instance.GetAvailableMerchant(PlayerManager.Instance.GetPlayer(sessionID).UserID, City);

            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MiscCallback.SendCallback.GetFreeQueueResult(Num));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "GetFreeQueue", DateTime.Now);
        }

        /// <summary>
        /// 26使用道具加速
        /// </summary>
        /// <param name="DealID"></param>
        /// <param name="sessionID"></param>
        public void OnUseItem(int DealID, Int16 sessionID)
        {
            // Speeds up a deal with an item; only the deal id is needed, so no city is passed.
            int UseItemResult = Merchant.Instance.Accelerate(PlayerManager.Instance.GetPlayer(sessionID).UserID, DealID);

            FengShenNetwork.Instance.SvSendMsg((ushort)sessionID, MiscCallback.SendCallback.UseItemResult(UseItemResult));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "UseItem", DateTime.Now);
        }

        #endregion

        #region Friend

        /// <summary>
        /// 29好友列表
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="Size"></param>
        /// <param name="sessionID"></param>
        public void OnFriendList(int Page, int Size, Int16 sessionID)
        {
            // Friend and black-list operations leave without any reply when the session has no
            // loaded player.
            FengShenServer.PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            // Rejects page sizes below 1, which would otherwise divide by zero inside GetPage.
            if (Size < 1)
                return;

            // A null list means nothing is sent; an empty list still gets a reply with one empty
            // page.
            List<int> friends = Singleton<FriendTable>.Instance.GetUserFriendList(player.UserID);
            if (friends == null)
                return;

            // Friends that are online (SessionID not -1) sort first, then offline friends by
            // emperor name. An id with no emperor record sorts before any named one. Online
            // friends are ordered among themselves by name, and unknown ids by id.
            friends.Sort(delegate(int f1, int f2) 
            {
                // A friend always compares equal to itself, which the sort needs.
                if (f1 == f2)
                    return 0;

                // The int overload is called here with the friend's user id, unlike the session id
                // lookup at the top of the method.
                FengShenServer.PlayerInfo player1 = PlayerManager.Instance.GetPlayer(f1);
                FengShenServer.PlayerInfo player2 = PlayerManager.Instance.GetPlayer(f2);

                // Only a difference in online state decides the order here.
                bool online1 = player1 != null && player1.SessionID != -1;
                bool online2 = player2 != null && player2.SessionID != -1;
                if (online1 != online2)
                {
                    return online1 ? -1 : 1;
                }

                FengShenServer.EmperorInfo emperor1 = EmperorManager.Instance.GetEmperor(f1);
                FengShenServer.EmperorInfo emperor2 = EmperorManager.Instance.GetEmperor(f2);

                // When neither id has an emperor record, the ids themselves give a stable order.
                if (emperor1 == null && emperor2 == null) return f1.CompareTo(f2);
                if (emperor1 == null) return -1;
                if (emperor2 == null) return 1;

                // String.CompareTo compares with the current culture, so the order of names can
                // depend on the server's culture settings.
                return emperor1.EmperorName.CompareTo(emperor2.EmperorName);

            });

            // count receives the number of pages, and Page is clamped into range by GetPage.
            int count = 0;
            friends = GetPage<int>(ref Page, Size, friends, out count);

            MiscProtocolServer.FItems items = new MiscProtocolServer.FItems();
            MiscProtocolServer.FItem item;

            foreach (int f in friends)
            {
                item = new MiscProtocolServer.FItem();
                item.Id = f;

                FengShenServer.EmperorInfo emperor = EmperorManager.Instance.GetEmperor(f);

                // For an id without an emperor record only Id is filled; nick, guild, reputation
                // and status stay at their defaults.
                if (emperor != null)
                {
                    item.Nick = emperor.EmperorName;
                    item.Guild = emperor.League;
                    item.Reputation = emperor.Reputation.ToString();
                    item.Status = ResourceManager.GetString("Offline");
                }

                // Online is shown only when each player lists the other as a friend; a one-sided
                // entry for a connected player still shows Offline.
                if (Singleton<FriendTable>.Instance.IsFriend(player.UserID, f) && Singleton<FriendTable>.Instance.IsFriend(f, player.UserID))
                {
                    FengShenServer.PlayerInfo friend = PlayerManager.Instance.GetPlayer(f);
                    if (friend != null && friend.SessionID != -1)
                    {
                        item.Status = ResourceManager.GetString("Online");
                    }
                }
                items.Add(item);
            }
            // The same FBListResult reply serves both the friend and the black list.
            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.FBListResult(count, Page, items));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, 32, "FriendList", DateTime.Now);
        }
        
        /// <summary>
        /// 30黑名单 
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="Size"></param>
        /// <param name="sessionID"></param>
        public void OnBlackList(int Page, int Size, Int16 sessionID)
        {
            FengShenServer.PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            if (Size < 1)
                return;

            List<int> blacks = Singleton<FriendTable>.Instance.GetUserBlackList(player.UserID);
            if (blacks == null)
                return;

            int count = 0;
            // The black list is paged in the order FriendTable returns it; unlike the friend list
            // it is not sorted.
            blacks = GetPage<int>(ref Page, Size, blacks, out count);

            MiscProtocolServer.FItems items = new MiscProtocolServer.FItems();
            MiscProtocolServer.FItem item;

            foreach (int f in blacks)
            {
                item = new MiscProtocolServer.FItem();
                item.Id = f;

                FengShenServer.EmperorInfo emperor = EmperorManager.Instance.GetEmperor(f);

                if (emperor != null)
                {
                    item.Nick = emperor.EmperorName;
                    item.Guild = emperor.League;
                    item.Reputation = emperor.Reputation.ToString();
                    item.Status = ResourceManager.GetString("Offline");
                }

                // A blocked player counts as online when loaded with a session id of 0 or more,
                // and no mutual relation is required, unlike the friend list.
                FengShenServer.PlayerInfo black = PlayerManager.Instance.GetPlayer(f);
                if (black != null && black.SessionID >= 0)
                {
                    item.Status = ResourceManager.GetString("Online");
                }
                items.Add(item);
            }
            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.FBListResult(count, Page, items));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, 32, "BlackList", DateTime.Now);
        }
        
        /// <summary>
        /// 31加好友
        /// </summary>
        /// <param name="Nick"></param>
        /// <param name="sessionID"></param>
        public void OnAddFriend(string Nick, Int16 sessionID)
        {
            FengShenServer.PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            // The target is looked up by emperor name, not by id.
            FengShenServer.EmperorInfo emperor = EmperorManager.Instance.GetEmperor(Nick);

            int code;
            // Unknown names and NPC emperors are rejected with -1 before FriendTable is touched.
            if (emperor == null || emperor.IsNPC)
            {
                code = -1;
            }
            else
            {
                // The relation is written in both directions, but only the result of the
                // caller-to-target write is reported; the reverse write's result is ignored.
                code = Singleton<FriendTable>.Instance.AddFriend(player.UserID, emperor.UserID);
                Singleton<FriendTable>.Instance.AddFriend(emperor.UserID, player.UserID);
            }

            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.AddFriendResult(code));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, 32, "AddFriend", DateTime.Now);
        }
        
        /// <summary>
        /// 32加黑名单
        /// </summary>
        /// <param name="Nick"></param>
        /// <param name="sessionID"></param>
        public void OnAddBlack(string Nick, Int16 sessionID)
        {
            FengShenServer.PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            FengShenServer.EmperorInfo emperor = EmperorManager.Instance.GetEmperor(Nick);

            int code;
            if (emperor == null || emperor.IsNPC)
            {
                code = -1;
            }
            else
            {
                // Blocking is written in one direction only: the caller's list gains the target.
                code = Singleton<FriendTable>.Instance.AddBlack(player.UserID, emperor.UserID);
            }

            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.AddBlackResult(code));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, 32, "AddBlack", DateTime.Now);
        }
        
        /// <summary>
        /// 33删好友
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="sessionID"></param>
        public void OnRemoveFriend(int Id, Int16 sessionID)
        {
            FengShenServer.PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            // Only the caller's own entry is passed to FriendTable, and its result code is
            // returned verbatim.
            int code = Singleton<FriendTable>.Instance.RemoveFriend(player.UserID, Id);

            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.RemoveFriendResult(code));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, 32, "RemoveFriend", DateTime.Now);
        }
        
        /// <summary>
        /// 34删黑名单
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="sessionID"></param>
        public void OnRemoveBlack(int Id, Int16 sessionID)
        {
            FengShenServer.PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            int code = Singleton<FriendTable>.Instance.RemoveBlack(player.UserID, Id);

            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.RemoveBlackResult(code));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, 32, "RemoveBlack", DateTime.Now);
        }
        
        /// <summary>
        /// 35批准 
        /// </summary>
        /// <param name="MailId"></param>
        /// <param name="sessionID"></param>
        public void OnApplyFriend(int MailId, Int16 sessionID)
        {
            FengShenServer.PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            // The mail must be in the caller's receive box; a missing or unreadable letter leaves
            // the code at -1.
            Letter letter = Singleton<Mail>.Instance.Read(player.UserID, MailId, Mail.MailBoxType.ReceiveBox);

            int code = -1;
            if (letter != null)
            {
                // Adds the mail's sender to the caller's side of the relation by writing the
                // sender-to-caller entry.
                code = Singleton<FriendTable>.Instance.AddFriend(letter.SenderId, player.UserID);
            }

            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.ApplyFriendResult(code));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, 32, "ApplyFriend", DateTime.Now);
        }

        #endregion

        #region GetGuildUser

        public void OnGetUserDetail(string Name, Int16 sessionID)
        {
            // The detail view is keyed by emperor name; an unknown name returns without any reply.
            FengShenServer.EmperorInfo emperor = EmperorManager.Instance.GetEmperor(Name);

            if (emperor == null) return;

            MiscProtocolServer.UserDetail user = default(MiscProtocolServer.UserDetail);
            user.Name = emperor.EmperorName;
            // GetUserRank yields 0 for a player not on the cached leaderboard, so an unranked
            // player shows rank 0.
            user.Rank = GetUserRank(emperor.UserID).ToString();
            user.Title = emperor.OfficialPos.Name;
            user.Reputation = emperor.Reputation.ToString();

            Guild guild = GuildTable.Instance.GetUserGuild(emperor.UserID);
            user.Guild = guild != null ? guild.Name : string.Empty;
            // A guild whose faction is not Shang is shown as Zhou; a player without a guild gets
            // empty guild and faction strings.
            user.Faction = guild != null ? (guild.Faction == FactionType.Shang ? ResourceManager.GetString("Shang") : ResourceManager.GetString("Zhou")) : string.Empty;

            Member member = GuildTable.Instance.GetMember(emperor.UserID);
            // Level and cost come from the guild membership record and are blank when the player
            // is not a member.
            user.Level = member != null ? member.Level.ToString() : string.Empty;
            user.Cost = member != null ? member.Contributor.Cost.ToString() : string.Empty;

            user.Cities = emperor.GetAvailableCityCount().ToString();
            double population = 0;

            int herocount = 0;
            int landcount = 0;
            int fieldcount = 0;

            user.CityList = new MiscProtocolServer.CityDetails();

            // Population, hero, land and field counts are summed over all cities in CityList,
            // while the Cities field above uses the available-city count instead.
            foreach (PlayerCityInfo city in emperor.CityList.Values)
            {
                population += city.BaseInfo.Population;
                if (city.GeneralList != null) herocount += city.GeneralList.Count;
                if (city.EnslaveCityList != null) landcount += city.EnslaveCityList.Count;
                if (city.FieldList != null) fieldcount += city.FieldList.Count;

                var cityDetail = new MiscProtocolServer.CityDetail();
                cityDetail.Name = city.CityName;
                // The city position is formatted through the localized CoordinateFormat3 pattern
                // with X and Y as its two arguments.
                cityDetail.Position = string.Format(ResourceManager.GetString("CoordinateFormat3"), city.Position.X, city.Position.Y);

                // The main city is inserted at the front, so it is listed first whatever order the
                // dictionary yields, and its laird name becomes the Lord field.
                if (city.IsMainCity)
                {
                    user.Lord = city.LairdEmperorName;
                    user.CityList.Insert(0, cityDetail);
                }
                else
                {
                    user.CityList.Add(cityDetail);
                }
            }

            // The summed population is truncated to a whole number, so 1234.9 is sent as "1234".
            user.Population = ((long)population).ToString();
            user.Heroes = herocount.ToString();
            user.Lands = landcount.ToString();
            user.Fields = fieldcount.ToString();
            user.Status = emperor.PlayerStatus.ToString();
            user.Flag = emperor.FlagName;
            // Good and Evil are always sent as "0".
            user.Good = "0";
            user.Evil = "0";

            int userid = PlayerManager.Instance.GetPlayer(sessionID).UserID;
            int frid = emperor.UserID;

            // Friendly is 1 only when the two players list each other as friends; a one-sided
            // entry gives 0.
            int friendly = (Singleton<FriendTable>.Instance.IsFriend(userid, frid) && Singleton<FriendTable>.Instance.IsFriend(frid, userid)) ? 1 : 0;

            user.Friendly = friendly;

            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.GetUserDetailResult(user));
        }

        public void OnGetGuild(string Name, Int16 sessionID)
        {
            // Guild detail is keyed by guild name and returns without a reply when none matches.
            Guild guild = GuildTable.Instance.GetGuild(Name);

            if (guild == null) return;

            MiscProtocolServer.GuildDetail gd = default(MiscProtocolServer.GuildDetail);
            // The guild may be missing from the cached guild leaderboard, in which case the
            // cities, rank and reputation fields are sent as empty strings.
            GuildRank rank = GetGuildRank(guild.Id);

            gd.Id = guild.Id.ToString();
            gd.Name = guild.Name;
            // Chairman and creator names are looked up by user id and dereferenced without a null
            // check.
            gd.Chairman = EmperorManager.Instance.GetEmperor(guild.Chairman).EmperorName;
            gd.Creator = EmperorManager.Instance.GetEmperor(guild.Creator).EmperorName;

            gd.Cities = rank != null ? rank.City.ToString() : "";
            gd.Faction = guild.Faction == FactionType.Shang ? ResourceManager.GetString("Shang") : ResourceManager.GetString("Zhou");
            gd.Rank = rank != null ? rank.Rank.ToString() : "";
            gd.Reputation = rank != null ? rank.Reputation.ToString() : "";
            gd.Level = guild.Level.ToString();
            gd.MembersCount = guild.MemberCount.ToString();
            gd.Gold = guild.Asset.Gold.ToString();
            gd.Money = guild.Asset.Money.ToString();

            // Allied and enemy guilds are copied into the protocol type with the id turned into
            // text.
            gd.Friends = new GuildLites();
            foreach(GuildLite f in guild.Friends)
            {
                GuildLite gf=f;
                MiscProtocolServer.GuildLite item=new MiscProtocolServer.GuildLite();
                item.Id=gf.Id.ToString();
                item.Name=gf.Name;
                gd.Friends.Add(item);
            }

            gd.Enemies = new GuildLites();
            foreach (GuildLite f in guild.Enemies)
            {
                GuildLite gf = f;
                MiscProtocolServer.GuildLite item = new MiscProtocolServer.GuildLite();
                item.Id = gf.Id.ToString();
                item.Name = gf.Name;
                gd.Enemies.Add(item);
            }

            gd.Members = new MemberDetails();
            foreach (Member m in guild.Members)
            {
                var mb = new MiscProtocolServer.MemberDetail();
                mb.Name = EmperorManager.Instance.GetEmperor(m.UserId).EmperorName;
                mb.Cost = m.Contributor.Cost.ToString();
                mb.Gold = m.Contributor.Gold.ToString();
                mb.Money = m.Contributor.Money.ToString();

                // The stored member level is cast to the guild protocol's level enum; a value
                // outside the five listed cases leaves the level text unset.
                switch ((GuildProtocolServer.GuildLevel)m.Level)
                {
                    case GuildProtocolServer.GuildLevel.GuildLevel_Chairman:
                        mb.Level = ResourceManager.GetString("Chairman");
                        break;
                    case GuildProtocolServer.GuildLevel.GuildLevel_ViceChairman:
                        mb.Level = ResourceManager.GetString("ViceChairman");
                        break;
                    case GuildProtocolServer.GuildLevel.GuildLevel_Official:
                        mb.Level = ResourceManager.GetString("Official");
                        break;
                    case GuildProtocolServer.GuildLevel.GuildLevel_Leader:
                        mb.Level = ResourceManager.GetString("Leader");
                        break;
                    case GuildProtocolServer.GuildLevel.GuildLevel_Member:
                        mb.Level = ResourceManager.GetString("Member");
                        break;
                }
                gd.Members.Add(mb);
            }

            gd.Brief = guild.Brief;
            gd.Bulletin = guild.Bulletin;

            FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.GetGuildResult(gd));

            // Logged under category 8, and after the reply has been sent.
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 8, "GetGuild", DateTime.Now);
        }

        #endregion

        #region Play

        public void OnPlay(int Type, Int16 sessionID)
        {
            FengShenServer.PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            // SlotMachine.Play does the work and any reply; this handler only checks that the
            // session has a player.
            SlotMachine.Play(player, Type);
        }

        #endregion

        #region BuyGoods

        /// <summary>
        /// Gift purchase of goodsID for the emperor named Name, paid by userid. A nonzero return is
        /// a synchronous rejection code (1 to 10) that the caller sends itself. A return of 0 only
        /// means the purchase was queued: the final result code is sent later by the database
        /// worker. Checks run in a fixed order, so for example an unknown recipient yields 10 even
        /// if the goods do not exist.
        /// </summary>
        int BuyGoods(int userid, int goodsID, int buyNum, bool useGiftCertificate, string Name)
        {
            // player is not null-checked here; OnBuyGoods has already rejected sessions without a
            // player.
            var player = PlayerManager.Instance.GetPlayer(userid);
            var e = EmperorManager.Instance.GetEmperor(Name);

            // Gifts can go only to an existing, non-NPC emperor.
            if (e == null || e.IsNPC)
            {
                return 10;
            }

            if (player.Emperor.PlayerStatus == EnumPlayerStatus.Vacation)
            {
                return 1; //假期无法购物
            }

            GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsID);
            if (goods == null)
            {
                return 2;   //道具不存在
            }

            // At most 1000 pieces per purchase, which also keeps buyNum * price within int range
            // for prices below 2,147,484.
            if (buyNum > 1000)
            {
                return 3;
            }

            MallGoodsInfo mallGoods = null;

            // The goods are searched in the mall, new, hot and discount catalogs in that order,
            // and the first match supplies stock, price and availability.
            mallGoods = GoodsManager.Instance.GetMallGoods(goodsID);
            if (mallGoods == null) mallGoods = GoodsManager.Instance.GetNewGoods(goodsID);
            if (mallGoods == null) mallGoods = GoodsManager.Instance.GetHotGoods(goodsID);
            if (mallGoods == null) mallGoods = GoodsManager.Instance.GetDiscountMallGoods(goodsID);

            if (mallGoods == null || !mallGoods.IsAvailable || (mallGoods.AvailableTime < FengShenNetwork.Instance.GetTime(0) && mallGoods.AvailableTime > Convert.ToDateTime("1900-01-01")))
            {																																								//mallGoods.AvailableTime=="1900-01-01" 不限时
                return 4;   //道具不在商城此分类中
            }
            // AvailableNum 0 means sold out, a positive value is the remaining stock, and a
            // negative value passes both checks, so it is treated as unlimited.
            if (mallGoods.AvailableNum == 0)
            {
                return 5;   //道具已卖完
            }
            if (mallGoods.AvailableNum > 0 && mallGoods.AvailableNum < buyNum)
            {
                return 6;   //道具剩余数量不足
            }

            int price = goods.Price;
            // A discount price applies only when it is positive and the purchase is not paid with
            // gift certificates, which always pay the base price.
            if (mallGoods.DiscountPrice > 0 && !useGiftCertificate) price = mallGoods.DiscountPrice;

            // Zero or negative quantities are caught here, after the stock checks; a negative
            // buyNum cannot trip the remaining-stock check because the comparison is AvailableNum
            // < buyNum.
            if (buyNum <= 0)
            {
                return 7;   //道具数量不符
            }
            if (price < 0)
            {
                return 8;   //物价为负  出错！
            }
            if (useGiftCertificate && !goods.GiftCertificateBuy)
            {
                return 9;   //该商品不可用赐金购买
            }

            // Total cost: 5 pieces at a price of 120 cost 600.
            int moneyConsume = buyNum * price;

            // Runs on a secondary database worker; the balance, stock, bag and mail updates all
            // happen there, after this method has already returned 0.
            Action action = delegate()
            {
                int result;
                // BuyGoodsItem returns 0 on success and then puts the new balance of the currency
                // used into result; any other return value is an error code from the database
                // layer.
                int money = DbAccess.Instance.BuyGoodsItem(userid, e.UserID, goodsID, buyNum, useGiftCertificate, moneyConsume, DateTime.Now, out result);
                int code = 0;
                if (money == 0)
                {
                    if (useGiftCertificate)
                        player.GiftCertificate = result;
                    else
                        player.Money = result;

                    // Limited stock is lowered only after the database accepted the purchase;
                    // unlimited (negative) stock is left as it is.
                    if (mallGoods.AvailableNum > 0)
                        mallGoods.AvailableNum -= buyNum;

                    var pbg = new PlayerBagGoodsInfo();
                    // A package is unpacked into its content: Data1 holds the goods id inside and
                    // Data2 the pieces per package, so 3 packages with Data2 "10" yield 30 of the
                    // inner goods.
                    if (goods.GoodsClass == EnumGoodsClass.Package)
                    {
                        pbg.GoodsID = ServerUtility.HTBaseFunc.StringToInt32(goods.Data1);
                        pbg.Goods = GoodsManager.Instance.GetGoods(pbg.GoodsID);
                        pbg.Num = buyNum * ServerUtility.HTBaseFunc.StringToInt32(goods.Data2);
                    }
                    else
                    {
                        pbg.GoodsID = goods.GoodsID;
                        pbg.Goods = goods;
                        pbg.Num = buyNum;
                    }
                    // The bag entry records how many pieces were bought with gift certificates:
                    // all of them or none.
                    if (useGiftCertificate)
                        pbg.GiftCertificateBuyNum = pbg.Num;
                    else
                        pbg.GiftCertificateBuyNum = 0;

                    // The in-memory bag is updated only if the recipient is loaded. Otherwise the
                    // item is present only through the database write made by BuyGoodsItem; that
                    // write leaves equipment to the caller, one row a piece (xsp_ReceiptBagEquip),
                    // made for an offline recipient through a PlayerInfo that carries his id only.
                    var p = PlayerManager.Instance.GetPlayer(e.UserID);
                    // Equipment is received one piece at a time, each with its own unique id.
                    if (goods.GoodsClass == EnumGoodsClass.Equip)
                    {
                        PlayerInfo receiver = p ?? new PlayerInfo { UserID = e.UserID };
                        for (int i = 0; i < buyNum; i++)
                        {
                            PlayerBagEquipInfo bagEquip;
                            // The loop index i is passed to NewEquipUniqueID so each piece of the
                            // same purchase gets a distinct id.
                            receiver.AsyncReceiptBagEquip(goods.GoodsID, FengShenNetwork.Instance.NewEquipUniqueID(receiver, goods.GoodsID, i), useGiftCertificate, 0, 0, out bagEquip, true);
                        }
                    }
                    else if (p != null)
                    {
                        p.AddBagGoods(pbg);
                    }

                    // The recipient gets a mail whose title and body are filled with the buyer's
                    // emperor name, the goods name and, in the body, the quantity.
                    Mail.Instance.SendMail(player.Emperor, e, string.Format(ResourceManager.GetString("GiftMailTitle"), player.Emperor.EmperorName, goods.GoodsName),
                        string.Format(ResourceManager.GetString("GiftMailContent"), player.Emperor.EmperorName, goods.GoodsName, buyNum));
                    OperateManager.Instance.AddOperate(player.UserID, "BuyGoods", "", goods.GoodsID.ToString());
                }
                else
                {
                    // Database error codes are translated into the client's result codes; any
                    // unlisted value, and -9999, becomes -1.
                    switch (money)
                    {
                        case -9999: code = -1; break;
                        case 1: code = 2; break;
                        case 2: code = 4; break;
                        case 3: code = 5; break;
                        case 4: code = 6; break;
                        case 5: code = 11; break;
                        case 6: code = 12; break;
                        case 7: code = 13; break;
                        case 71: code = 14; break;
                        case 8: code = 9; break;
                        default: code = -1; break;
                    }
                }
                // The reply and refresh are handed to AsyncQueue instead of being sent from the
                // database worker.
                AsyncQueue.Instance.AddJob(delegate
                {

                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, MiscCallback.SendCallback.BuyGoodsResult(code));

                    // The buyer's balances and current city are refreshed whether the purchase
                    // succeeded or failed.
                    Singleton<Misc>.Instance.RefreshEmperorInfo(player);
                    Singleton<Misc>.Instance.RefreshCityInfo(player);
                }, null);
            };

            DbAccessPool.SecdDbAccess.Push(action);

            // 0 here means queued, not completed.
            return 0;
        }

        /// <summary>
        /// Goods can be given as a gift when CanPresent is nonzero; unknown goods ids are never
        /// giftable.
        /// </summary>
        public bool CanGift(int goodsId)
        {
            GoodsInfo g = GoodsManager.Instance.GetGoods(goodsId);

            if (g != null) return g.CanPresent != 0;

            return false;
        }

        /// <summary>
        /// 06购买失败（不可转让）
        /// </summary>
        /// <param name="sessionID"></param>
        public void OnCanGift(int GoodsID, Int16 sessionID)
        {            
            // Replies 0 when the goods can be gifted and 1 when they cannot or do not exist.
            if (CanGift(GoodsID))
            {
                //成功

                FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.CanGiftResult(0));
            }
            else
            {
                //失败

                FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.CanGiftResult(1));
            }
        }


        public void OnBuyGoods(int goodsID, int buyNum, bool useGiftCertificate, string Name, Int16 sessionID)
        {
            var player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            // Goods that cannot be gifted are rejected with -1 before any purchase check runs.
            if (!CanGift(goodsID))
            {
                FengShenNetwork.Instance.SvSendMsg(player.SessionID, MiscCallback.SendCallback.BuyGoodsResult(-1));   //该商品不可转让赠予
                return;
            }

            // Gift purchases from this handler are always paid with money, never with gift
            // certificates, since false is passed.
            int res = BuyGoods(player.UserID, goodsID, buyNum, false, Name);

            // Only synchronous rejections are answered here; a queued purchase is answered later
            // by the worker in BuyGoods.
            if (res != 0)
            {
                FengShenNetwork.Instance.SvSendMsg(player.SessionID, MiscCallback.SendCallback.BuyGoodsResult(res));
            }

            // The log row is written for every attempt that passed the gift check, whether it was
            // queued or rejected.
            Singleton<StatDataAccess>.Instance.SaveOperationLog(player.UserID, 22, "BuyGoods", DateTime.Now);
        }
        #endregion

        #region Listening
 
        /// <summary>
        /// I占卜
        /// </summary>
        /// <param name="CelestialCavernId"></param>
        /// <param name="sessionID"></param>
        public void OnTalkI(Int32 CelestialCavernId, Int16 sessionID)
        {
            var player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            // Listening.Talk runs the general talk; only a nonzero result is answered here, with
            // empty text fields, and a zero result sends nothing from this handler.
            int res = Listening.Talk(player, CelestialCavernId, Listening.TalkType.General);

            if (res != 0)
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.TalkIResult(res, string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// II占卜
        /// </summary>
        /// <param name="CelestialCavernId"></param>
        /// <param name="sessionID"></param>
        public void OnTalkII(Int32 CelestialCavernId, Int16 sessionID)
        {
            var player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;

            // Same flow as OnTalkI but with the quest talk type and the TalkIIResult reply.
            int res = Listening.Talk(player, CelestialCavernId, Listening.TalkType.Quest);

            if (res != 0)
            {
                FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.TalkIIResult(res, string.Empty, string.Empty));
            }
        }

        #endregion

        #region Rank
        /// <summary>
        /// Requests every leaderboard from the database and schedules its own next run, so one call
        /// keeps the caches reloading at each boundary of rankCacheHoldHours. The results arrive
        /// later in OnLoadAllRankFinish; until then the handlers keep serving the previous lists.
        /// </summary>
        public void LoadAllRank()
        {
            List<EmperorInfo> list = EmperorManager.Instance.GetEmperorList();

            if (list != null)
            {
                // Orders emperors by official grade descending, then reputation descending, then
                // name ascending; the sort works in place on the list returned by GetEmperorList.
                list.Sort(delegate(EmperorInfo e1, EmperorInfo e2)
                {
                    int compare = e2.OfficialPos.Grade.CompareTo(e1.OfficialPos.Grade);
                    if (compare == 0)
                    {
                        compare = e2.Reputation.CompareTo(e1.Reputation);
                        if (compare == 0)
                        {
                            compare = e1.EmperorName.CompareTo(e2.EmperorName);
                        }
                    }
                    return compare;
                });
            }

            // Each request carries an oper code in its finish parameters (9 first, then 1 to 8)
            // that OnLoadAllRankFinish uses to pick the list to replace.
            DbAccessItem item = DbAccessItemGen.Instance.GenGetCityRankListByPopulationItem(OnLoadAllRankFinish, new object[] { 9 }, false);
            DbAccessPool.LongOperationDbAccess.Push(item);

            item = DbAccessItemGen.Instance.GenGetAllRankItem(OnLoadAllRankFinish, new object[] { 1 }, false);
            DbAccessPool.LongOperationDbAccess.Push(item);

            item = DbAccessItemGen.Instance.GenLoadGuildRankItem(OnLoadAllRankFinish, new object[] { 2 }, false);
            DbAccessPool.LongOperationDbAccess.Push(item);

            item = DbAccessItemGen.Instance.GenGetHeroRankListByLevelItem(OnLoadAllRankFinish, new object[] { 3 }, false);
            DbAccessPool.LongOperationDbAccess.Push(item);

            item = DbAccessItemGen.Instance.GenGetHeroRankListByForceItem(OnLoadAllRankFinish, new object[] { 4 }, false);
            DbAccessPool.LongOperationDbAccess.Push(item);

            item = DbAccessItemGen.Instance.GenGetHeroRankListByBrainsItem(OnLoadAllRankFinish, new object[] { 5 }, false);
            DbAccessPool.LongOperationDbAccess.Push(item);

            item = DbAccessItemGen.Instance.GenGetHeroRankListByInteriorItem(OnLoadAllRankFinish, new object[] { 6 }, false);
            DbAccessPool.LongOperationDbAccess.Push(item);

            item = DbAccessItemGen.Instance.GenGetHeroRankListByGenGuItem(OnLoadAllRankFinish, new object[] { 7 }, false);
            DbAccessPool.LongOperationDbAccess.Push(item);

            item = DbAccessItemGen.Instance.GenGetCityRankListByLevelItem(OnLoadAllRankFinish, new object[] { 8 }, false);
            DbAccessPool.LongOperationDbAccess.Push(item);

            // Next boundary on the rankCacheHoldHours grid: at 14:20 with 6 hours, 14 / 6 = 2,
            // plus 1 gives 3, times 6 gives today at 18:00; at 22:10 it gives 24 hours, which is
            // the next midnight.
            DateTime time = DateTime.Today.AddHours((DateTime.Now.Hour / rankCacheHoldHours + 1) * rankCacheHoldHours);
            // The timer's own arguments are ignored; the callback simply calls LoadAllRank again,
            // which pushes a new set of requests and arms the following timer.
            SortedParamTimer.GetInstance().AddTimer((paramId, tick, count, parameter) => 
            { 
                LoadAllRank(); 
            }, time);
        }

        void OnLoadAllRankFinish(DbAccessItem dbAccessItem)
        {
            // Oper code set by LoadAllRank; it is read before the error check so a failure log can
            // name the list.
            int oper = (int)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode == (int)ErrorCode.OK)
            {
                System.Data.DataSet tempDataSet = dbAccessItem.OutDs;
                // An empty result leaves the current list in place rather than clearing it.
                if (tempDataSet == null || tempDataSet.Tables.Count == 0) return;

                switch (oper)
                {
                    // Each case builds a complete new list from the first table's rows and only
                    // then assigns it to the field, so the field is never pointed at a half-built
                    // list.
                    case 1:
				        List<RankInfo> list = new List<RankInfo>();
				        foreach (System.Data.DataRow dr in tempDataSet.Tables[0].Rows)
				        {
					        list.Add(DataMapping.RowMapping<RankInfo>(dr));
				        }
                        // The old list is cleared before the field is given the new one.
                        userRank.Clear();
				        userRank = null;
				        userRank = list;
                        SvLogger.Debug("Update LoadAllRank_1 Sucess;");
                        break;
                    case 2:
                        {
                            List<GuildRank> gList = new List<GuildRank>();
                            foreach (System.Data.DataRow dr in tempDataSet.Tables[0].Rows)
                            {
                                GuildRank rank = DataMapping.RowMapping<GuildRank>(dr);
                                gList.Add(rank);
                            }
                            guildRank.Clear();
                            guildRank = null;
                            guildRank = gList;
                        }
                        break;

                    // Opers 3 to 7 each fill one hero list with rows mapped to HeroRankInfo.
                    case 3:
                        {
                            List<HeroRankInfo> list1 = new List<HeroRankInfo>();
                            foreach (System.Data.DataRow dr in tempDataSet.Tables[0].Rows)
                            {
                                list1.Add(DataMapping.RowMapping<HeroRankInfo>(dr));
                            }
                            heroLevelRank.Clear();
                            heroLevelRank = null;
                            heroLevelRank = list1;
                        }
                        break;
                    case 4:
                        {
                            List<HeroRankInfo> list1 = new List<HeroRankInfo>();
                            foreach (System.Data.DataRow dr in tempDataSet.Tables[0].Rows)
                            {
                                list1.Add(DataMapping.RowMapping<HeroRankInfo>(dr));
                            }
                            heroForceRank.Clear();
                            heroForceRank = null;
                            heroForceRank = list1;
                        }
                        break;
                    case 5:
                        {
                            List<HeroRankInfo> list1 = new List<HeroRankInfo>();
                            foreach (System.Data.DataRow dr in tempDataSet.Tables[0].Rows)
                            {
                                list1.Add(DataMapping.RowMapping<HeroRankInfo>(dr));
                            }
                            heroBrainsRank.Clear();
                            heroBrainsRank = null;
                            heroBrainsRank = list1;
                        }
                        break;
                    case 6:
                        {
                            List<HeroRankInfo> list1 = new List<HeroRankInfo>();
                            foreach (System.Data.DataRow dr in tempDataSet.Tables[0].Rows)
                            {
                                list1.Add(DataMapping.RowMapping<HeroRankInfo>(dr));
                            }
                            heroInteriorRank.Clear();
                            heroInteriorRank = null;
                            heroInteriorRank = list1;
                        }
                        break;
                    case 7:
                        {
                            List<HeroRankInfo> list1 = new List<HeroRankInfo>();
                            foreach (System.Data.DataRow dr in tempDataSet.Tables[0].Rows)
                            {
                                list1.Add(DataMapping.RowMapping<HeroRankInfo>(dr));
                            }
                            heroGenGuRank.Clear();
                            heroGenGuRank = null;
                            heroGenGuRank = list1;
                        }
                        break;
                    // Opers 8 and 9 both map rows to CityRankInfo and assign the result to
                    // cityRank.
                    case 8:
                        {
                            List<CityRankInfo> list1 = new List<CityRankInfo>();
                            foreach (System.Data.DataRow dr in tempDataSet.Tables[0].Rows)
                            {
                                list1.Add(DataMapping.RowMapping<CityRankInfo>(dr));
                            }
                            cityRank.Clear();
                            cityRank = null;
                            cityRank = list1;
                        }
                        break;
                    case 9:
                        {
                            List<CityRankInfo> list1 = new List<CityRankInfo>();
                            foreach (System.Data.DataRow dr in tempDataSet.Tables[0].Rows)
                            {
                                list1.Add(DataMapping.RowMapping<CityRankInfo>(dr));
                            }
                            cityRank.Clear();
                            cityRank = null;
                            cityRank = list1;
                        }
                        break;

                }

                // The data set is emptied once its rows have been mapped.
                tempDataSet.Tables.Clear();
                tempDataSet.Clear();
                tempDataSet = null;
            }
            else
            {
                // On a database error the previous list stays in place and only a log line is
                // written.
                SvLogger.Error("LoadAllRank Fail : Oper = {0}, ErrCode = {1}, ErrMsg = {2}.", oper, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Sends one page of the player leaderboard; Page is clamped into range before it is echoed
        /// back.
        /// </summary>
        public void OnGetAllRank(int Page, Int16 sessionID)
        {
            VaryParameters<int, int, RankInfoList> parameters = null;
            parameters = new VaryParameters<int, int, RankInfoList>();
			
            int count;
            // count receives the page count, which is what goes back as the first reply field.
            List<RankInfo> rankList = GetPage<RankInfo>(ref Page, RankPageSize, userRank, out count);
            RankInfoList resultList = new RankInfoList();

            if (rankList != null)
            {
                MiscProtocolServer.RankInfo item;
                foreach (RankInfo rank in rankList)
                {
                    item = new MiscProtocolServer.RankInfo();
                    Convertor.RankConvertor(rank, ref item);
                    resultList.Add(item);
                }
            }
            parameters.A1 = count;
            parameters.A2 = Page;
            parameters.A3 = resultList;
            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.RanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetAllRank", DateTime.Now);
        }

        public void OnGetSelfRank(Int16 sessionID)
        {
            VaryParameters<int, int, RankInfoList> parameters = new VaryParameters<int, int, RankInfoList>();

            // FindIndex gives -1 when the caller is not ranked; adding 1 and taking the max with 1
            // turns that into rank 1, so an unranked player sees the first page. The player is
            // looked up again for every entry tested.
            int rank = Math.Max(userRank.FindIndex(delegate(RankInfo h) { return h.UserID == PlayerManager.Instance.GetPlayer(sessionID).UserID; }) + 1, 1);

            // Turns the one-based position into its page, capped at the last page.
            int page = GetPage(userRank.Count, RankPageSize, rank);

            int count;
            List<RankInfo> rankList = GetPage<RankInfo>(ref page, RankPageSize, userRank, out count);
            RankInfoList resultList = new RankInfoList();

            if (rankList != null)
            {
                MiscProtocolServer.RankInfo item;
                foreach (RankInfo r in rankList)
                {
                    item = new MiscProtocolServer.RankInfo();
                    Convertor.RankConvertor(r, ref item);
                    resultList.Add(item);
                }
            }

            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.RanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetSelfRank", DateTime.Now);
        }

        public void OnGetRank(int Rank, Int16 sessionID)
        {
            VaryParameters<int, int, RankInfoList> parameters = new VaryParameters<int, int, RankInfoList>();

            // Shows the page that contains the requested rank; ranks past the end show the last
            // page, and ranks of 0 or below end on page 1.
            int page = GetPage(userRank.Count, RankPageSize, Rank);

            int count;
            List<RankInfo> rankList = GetPage<RankInfo>(ref page, RankPageSize, userRank, out count);
            RankInfoList resultList = new RankInfoList();

            if (rankList != null)
            {
                MiscProtocolServer.RankInfo item;
                foreach (RankInfo r in rankList)
                {
                    item = new MiscProtocolServer.RankInfo();
                    Convertor.RankConvertor(r, ref item);
                    resultList.Add(item);
                }
            }

            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.RanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetRank", DateTime.Now);
        }

        public void OnGetUserRank(string Name, Int16 sessionID)
        {
            VaryParameters<int, int, RankInfoList> parameters = new VaryParameters<int, int, RankInfoList>();

            // The same page jump as OnGetSelfRank, but by exact player name; an unknown name shows
            // page 1.
            int rank = Math.Max(userRank.FindIndex(delegate(RankInfo h) { return h.Name == Name; }) + 1, 1);

            int page = GetPage(userRank.Count, RankPageSize, rank);

            int count;
            List<RankInfo> rankList = GetPage<RankInfo>(ref page, RankPageSize, userRank, out count);
            RankInfoList resultList = new RankInfoList();

            if (rankList != null)
            {
                MiscProtocolServer.RankInfo item;
                foreach (RankInfo r in rankList)
                {
                    item = new MiscProtocolServer.RankInfo();
                    Convertor.RankConvertor(r, ref item);
                    resultList.Add(item);
                }
            }
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.RanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetUserRank", DateTime.Now);
        }

        /// <summary>
        /// 获取玩家排名
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public long GetUserRank(int userid)
        {
            // Works on a local copy of the reference, so a reload that swaps userRank during the
            // search does not change the list being searched.
            var list = userRank;

            if (list != null)
            {
                RankInfo rank = list.Find(delegate(RankInfo r) { return r.UserID == userid; });
                
                // Returns the Rank value stored on the entry, not its position in the list, and 0
                // when the player is absent.
                if (rank != null) return rank.Rank;
            }

            return 0;
        }

        public GuildRank GetGuildRank(int guildid)
        {
            // Null when the guild is not on the cached leaderboard; OnGetGuild handles that case.
            return guildRank.Find(delegate(GuildRank r) { return r.Id == guildid; });
        }

        public List<GuildRank> GetGuildRankList()
        {
            // Returns the current list object itself, not a copy; a later reload assigns a new
            // list to the field, while this one stays with whoever holds it.
            return guildRank;
        }

        public void OnGetGuildRankAll(int Page, Int16 sessionID)
        {
            int count;
            List<GuildRank> rankList = guildRank;

            // Page is clamped by GetPage before being sent back.
            rankList = GetPage<GuildRank>(ref Page, RankPageSize, rankList, out count);
            GuildRankInfoList resultList = new GuildRankInfoList();

            GuildRankInfo item;
            foreach (GuildRank r in rankList)
            {
                item = new GuildRankInfo();
                Convertor.GuildRankInfoConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, GuildRankInfoList> parameters = new VaryParameters<int, GuildRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.GuildRanksResult(parameters.A1, Page, parameters.A2));

            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "OnGetGuildRankAll", DateTime.Now);
        }

        public void OnGetGuildRankByRank(int Rank, Int16 sessionID)
        {
            int count;
            List<GuildRank> rankList = guildRank;

            // Jumps to the page containing the requested guild rank, capped at the last page.
            int page = GetPage(rankList.Count, RankPageSize, Rank);
            rankList = GetPage<GuildRank>(ref page, RankPageSize, rankList, out count);
            GuildRankInfoList resultList = new GuildRankInfoList();

            GuildRankInfo item;
            foreach (GuildRank r in rankList)
            {
                item = new GuildRankInfo();
                Convertor.GuildRankInfoConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, GuildRankInfoList> parameters = new VaryParameters<int, int, GuildRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.GuildRanksResult(parameters.A1, parameters.A2, parameters.A3));

            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 11, "GetGuildRankByRank", DateTime.Now);
        }

        public void OnGetGuildRankByGuild(string Guild, Int16 sessionID)
        {
            int count;

            List<GuildRank> rankList = guildRank;

            // An unknown guild name gives rank 1, so the first page is shown.
            int Rank = Math.Max(rankList.FindIndex(delegate(GuildRank r) { return r.Name == Guild; }) + 1, 1);

            int page = GetPage(rankList.Count, RankPageSize, Rank);
            rankList = GetPage<GuildRank>(ref page, RankPageSize, rankList, out count);
            GuildRankInfoList resultList = new GuildRankInfoList();

            GuildRankInfo item;
            foreach (GuildRank r in rankList)
            {
                item = new GuildRankInfo();
                Convertor.GuildRankInfoConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, GuildRankInfoList> parameters = new VaryParameters<int, int, GuildRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.GuildRanksResult(parameters.A1, parameters.A2, parameters.A3));

            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetGuildRankByGuild", DateTime.Now);
        }

        /// <summary>
        /// The hero level leaderboard is paged by number; force, brains and interior below work the
        /// same way on their own lists.
        /// </summary>
        public void OnGetHeroRankLevel(int Page, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroLevelRank;
            // count holds the page count, which goes back in the first reply field.
            rankList = GetPage<HeroRankInfo>(ref Page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, HeroRankInfoList> parameters = new VaryParameters<int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, Page, parameters.A2));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankLevel", DateTime.Now);
        }

        public void OnGetHeroRankForce(int Page, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroForceRank;
            // Same paging as the level leaderboard, on the force list.
            rankList = GetPage<HeroRankInfo>(ref Page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, HeroRankInfoList> parameters = new VaryParameters<int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, Page, parameters.A2));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankForce", DateTime.Now);
        }

        public void OnGetHeroRankBrains(int Page, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroBrainsRank;
            // Same paging, on the brains list.
            rankList = GetPage<HeroRankInfo>(ref Page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, HeroRankInfoList> parameters = new VaryParameters<int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, Page, parameters.A2));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankBrains", DateTime.Now);
        }

        public void OnGetHeroRankInterior(int Page, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroInteriorRank;
            // Same paging, on the interior list.
            rankList = GetPage<HeroRankInfo>(ref Page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, HeroRankInfoList> parameters = new VaryParameters<int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, Page, parameters.A2));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankInterior", DateTime.Now);
        }

        public void OnGetHeroRankLevelByRank(int Rank, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroLevelRank;
            // Shows the page of the level leaderboard that holds the requested rank, capped at the
            // last page.
            int page = GetPage(rankList.Count, RankPageSize, Rank);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankLevelByRank", DateTime.Now);
        }

        public void OnGetHeroRankLevelByName(string Name, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroLevelRank;
            int page = 1;
            // Keeps only the entries whose 神仙名 equals the name exactly; the result is a new list,
            // so the cached leaderboard is not changed.
            rankList = rankList.FindAll(delegate(HeroRankInfo h) { return h.神仙名 == Name; });
            // With page fixed at 1, GetPage returns min(1, last page), which is 1 even when
            // nothing matched, so only the first ten matches are ever sent.
            page = GetPage(rankList.Count, RankPageSize, page);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankLevelByName", DateTime.Now);
        }

        public void OnGetHeroRankForceByRank(int Rank, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroForceRank;
            // Rank-to-page jump on the force list, as for the level list.
            int page = GetPage(rankList.Count, RankPageSize, Rank);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankForceByRank", DateTime.Now);
        }

        public void OnGetHeroRankForceByName(string Name, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroForceRank;
            int page = 1;
            // Exact-name filter on the force list; only the first page of matches is returned.
            rankList = rankList.FindAll(delegate(HeroRankInfo h) { return h.神仙名 == Name; });
            page = GetPage(rankList.Count, RankPageSize, page);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankForceByName", DateTime.Now);
        }

        public void OnGetHeroRankBrainsByRank(int Rank, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroBrainsRank;
            // Rank-to-page jump on the brains list.
            int page = GetPage(rankList.Count, RankPageSize, Rank);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankBrainsByRank", DateTime.Now);
        }

        public void OnGetHeroRankBrainsByName(string Name, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroBrainsRank;
            int page = 1;
            // Exact-name filter on the brains list; only the first page of matches is returned.
            rankList = rankList.FindAll(delegate(HeroRankInfo h) { return h.神仙名 == Name; });
            page = GetPage(rankList.Count, RankPageSize, page);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankBrainsByName", DateTime.Now);
        }

        public void OnGetHeroRankInteriorByRank(int Rank, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroInteriorRank;
            // Rank-to-page jump on the interior list.
            int page = GetPage(rankList.Count, RankPageSize, Rank);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankInteriorByRank", DateTime.Now);
        }

        public void OnGetHeroRankInteriorByName(string Name, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroInteriorRank;
            int page = 1;
            // Exact-name filter on the interior list; only the first page of matches is returned.
            rankList = rankList.FindAll(delegate(HeroRankInfo h) { return h.神仙名 == Name; });
            page = GetPage(rankList.Count, RankPageSize, page);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankInteriorByName", DateTime.Now);
        }

        public void OnGetHeroRankGenGuByRank(int Rank, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroGenGuRank;
            // Rank-to-page jump on the GenGu list.
            int page = GetPage(rankList.Count, RankPageSize, Rank);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankGenGuByRank", DateTime.Now);
        }

        public void OnGetHeroRankGenGuByName(string Name, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroGenGuRank;
            int page = 1;
            // Exact-name filter on the GenGu list; only the first page of matches is returned.
            rankList = rankList.FindAll(delegate(HeroRankInfo h) { return h.神仙名 == Name; });
            page = GetPage(rankList.Count, RankPageSize, page);
            rankList = GetPage<HeroRankInfo>(ref page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankGenGuByName", DateTime.Now);
        }

        public void OnGetHeroRankLevelByNamePage(string Name, int Page, Int16 sessionID)
        {
            int count;
            List<HeroRankInfo> rankList = heroLevelRank;
            // Like the level ByName handler, but the caller picks the page of the matches, which
            // GetPage clamps into range.
            rankList = rankList.FindAll(delegate(HeroRankInfo h) { return h.神仙名 == Name; });
            rankList = GetPage<HeroRankInfo>(ref Page, RankPageSize, rankList, out count);
            HeroRankInfoList resultList = new HeroRankInfoList();

            MiscProtocolServer.HeroRankInfo item;
            foreach (HeroRankInfo r in rankList)
            {
                item = new MiscProtocolServer.HeroRankInfo();
                Convertor.HeroRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, HeroRankInfoList> parameters = new VaryParameters<int, int, HeroRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = Page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.HeroRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetHeroRankLevelByNamePage", DateTime.Now);
        }

        public void OnGetCityRank(int Page, Int16 sessionID)
        {
            int count;
            List<CityRankInfo> rankList = cityRank;
            // City leaderboard by page; Page is clamped and then echoed back.
            rankList = GetPage<CityRankInfo>(ref Page, RankPageSize, rankList, out count);
            CityRankInfoList resultList = new CityRankInfoList();

            MiscProtocolServer.CityRankInfo item;
            foreach (CityRankInfo r in rankList)
            {
                item = new MiscProtocolServer.CityRankInfo();
                Convertor.CityRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, CityRankInfoList> parameters = new VaryParameters<int, CityRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.CityRanksResult(parameters.A1, Page, parameters.A2));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetCityRank", DateTime.Now);
        }

        public void OnGetCityRankByRank(int Rank, Int16 sessionID)
        {
            int count;
            List<CityRankInfo> rankList = cityRank;

            // Jumps to the page holding the requested city rank, capped at the last page.
            int page = GetPage(rankList.Count, RankPageSize, Rank);
            rankList = GetPage<CityRankInfo>(ref page, RankPageSize, rankList, out count);
            CityRankInfoList resultList = new CityRankInfoList();

            MiscProtocolServer.CityRankInfo item;
            foreach (CityRankInfo r in rankList)
            {
                item = new MiscProtocolServer.CityRankInfo();
                Convertor.CityRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, CityRankInfoList> parameters = new VaryParameters<int, int, CityRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.CityRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetCityRankByRank", DateTime.Now);
        }

        public void OnGetCityRankByName(string Name, int Page, Int16 sessionID)
        {
            int count;
            List<CityRankInfo> rankList = cityRank;
            // Keeps cities whose 城池名 equals the name exactly, then pages the matches with the
            // caller's page number, clamped into range.
            rankList = rankList.FindAll(delegate(CityRankInfo h) { return h.城池名 == Name; });
            rankList = GetPage<CityRankInfo>(ref Page, RankPageSize, rankList, out count);
            CityRankInfoList resultList = new CityRankInfoList();

            MiscProtocolServer.CityRankInfo item;
            foreach (CityRankInfo r in rankList)
            {
                item = new MiscProtocolServer.CityRankInfo();
                Convertor.CityRankConvertor(r, ref item);
                resultList.Add(item);
            }

            VaryParameters<int, int, CityRankInfoList> parameters = new VaryParameters<int, int, CityRankInfoList>();
            parameters.A1 = count;
            parameters.A2 = Page;
            parameters.A3 = resultList;

            if (parameters != null) FengShenNetwork.Instance.SvSendMsg(sessionID, MiscCallback.SendCallback.CityRanksResult(parameters.A1, parameters.A2, parameters.A3));
            Singleton<StatDataAccess>.Instance.SaveOperationLog(PlayerManager.Instance.GetPlayer(sessionID).UserID, 39, "GetCityRankByName", DateTime.Now);
        }
        #endregion
    }
}
