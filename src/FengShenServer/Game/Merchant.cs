/*
 * Runs the city market, where players post resource offers for other players to buy and can also
 * trade directly with the server. When a player buys an offer, a timer completes the purchase
 * after a travel time based on map distance. Every offer and every purchase in transit is kept in
 * dealList; LoadMerchant fills it from the database at startup and restarts the timers. An
 * accepted purchase adds a buyer record (Type 0, Status 1) linked through RelativeID to the
 * seller's offer (Type 1), whose Status moves from 0 to 1. Dealing runs when the timer ends, moves
 * gold and goods, and removes both records. Buy and Sell trade directly at configured prices and
 * charge a fee from player money.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using ServerUtility;
using FengShenProtocolServer;
using System.Resources;
using BuildCallback = FengShenProtocolServer.BuildCallback;

namespace FengShenServer.Game
{
    /// <summary>
    /// 商人系统
    /// </summary>
    public class Merchant : Singleton<Merchant>
    {
        /// <summary>
        /// Upper bound on usable merchants per city, applied in GetAvailableMerchant even when the
        /// market level is higher.
        /// </summary>
        private const int MaxMerchant = 10;
        /// <summary>
        /// Goods ID that Accelerate consumes from the player's bag; how many are consumed comes
        /// from GetGoodsConsumeNum.
        /// </summary>
        private const int Compass = 4027;

        /// <summary>
        /// Maps a buyer record's DealID to the SortedParamTimer ID that will run Dealing for it;
        /// Accelerate looks timers up here and Dealing removes its own entry when it fires.
        /// </summary>
        private Dictionary<int, long> timers;
        /// <summary>
        /// In-memory copy of every deal record, both open seller offers and buyer records of
        /// purchases in transit; null until LoadMerchant runs.
        /// </summary>
        private List<DealItem> dealList;

        public Merchant()
        {
            timers = new Dictionary<int, long>();
            // Deal configuration is loaded once, when the singleton is built; the deal list itself
            // is not loaded until LoadMerchant.
            DbAccess.Instance.LoadDealConfig();
        }

        /// <summary>
        /// 服务器开启时调用
        /// </summary>
        public void LoadMerchant()
        {
            // GetDealList, Cancel, DealIt and Accelerate call into dealList directly, so this must
            // run before any of them; GetMyDeal returns null while the list is unset.
            dealList = DbAccess.Instance.GetAllDeal();

            if (dealList == null)
            {
                dealList = new List<DealItem>();
            }
            else
            {

                //非金主贸易
                List<DealItem> dealingUavaliable = dealList.FindAll(
                          delegate(DealItem item)
                          {
                              // Open offers: Type 1 is a seller's posting and Status 0 means
                              // nobody has bought it yet.
                              if (item.Status == 0 && item.Type == 1)
                                  return true;
                              else
                                  return false;
                          });
                if (dealingUavaliable != null && dealingUavaliable.Count != 0)
                {
                    foreach (DealItem item in dealingUavaliable)
                    {
                        // Offers with UserID 0 are skipped; for the rest GetEmperor is called and
                        // its returned value is not used.
                        if (item.UserID == 0)
                            continue;
                        Misc.Instance.GetEmperor(item.UserID);
                    }

                }
                // 金主贸易
                List<DealItem> dealing = dealList.FindAll(
                          delegate(DealItem item)
                          {
                              // Purchases in transit: Type 0 is the buyer's record and Status 1
                              // marks a purchase whose timer has not yet fired.
                              if (item.Status == 1 && item.Type == 0)
                                  return true;
                              else
                                  return false;
                          });
                foreach (DealItem item in dealing)
                {
                    // The seller's offer is read from the database, not from dealList. It must
                    // point back to this record and be an offer in progress; on any mismatch no
                    // timer is started for the pair, and both records stay in the list.
                    DealItem relative = DbAccess.Instance.GetDealInfo(item.RelativeID);
                    if (relative == null || relative.RelativeID != item.DealID
                        || relative.Status != 1 || relative.Type != 1)
                        continue;
                    // Restores the timer at the stored DealTime with the same [buyer record,
                    // seller offer] payload that DealIt builds. Dictionary.Add throws if the same
                    // DealID appears twice.
                    timers.Add(item.DealID, SortedParamTimer.GetInstance().AddTimer(Dealing, item.DealTime, new DealItem[] { item, relative }));
                }
            }
        }

        /// <summary>
        /// 取得商人总数
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityid"></param>
        /// <returns></returns>
        public int GetMerchantCount(int userid,int cityid)
        {
            try
            {
                // The merchant count equals the level of the city's market building. Any exception
                // on the way, such as no player, no such city or no market, is caught and reported
                // as 0 merchants.
                return (PlayerManager.Instance.GetPlayer(userid).Emperor.CityList[cityid] as PlayerCityInfo).GetManageBuild(EnumNamed.Market).Level;
            }
            catch
            {
                return 0;
            }
        }
        
        /// <summary>
        /// 取得可用的商人数
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityid"></param>
        /// <returns></returns>
        public int GetAvailableMerchant(int userid, int cityid)
        {
            // Example: market level 12 is capped to 10. With 3 of the city's records in dealList
            // the result is 7; with 12 records it is floored at 0.
            int ret = GetMerchantCount(userid, cityid);

            // 一个城里最多可以建十个商人
            if (ret > MaxMerchant)
                ret = MaxMerchant;

            // Open offers and buyer records in transit both count against the city's merchants,
            // since GetMyDeal matches on user and city only.
            List<DealItem> deallist = GetMyDeal(userid, cityid);
            if (deallist == null)
                return ret;
            else
                return Math.Max(ret - deallist.Count, 0);
        }

        /// <summary>
        /// 添加贸易
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityid"></param>
        /// <param name="resource"></param>
        /// <param name="amount"></param>
        /// <param name="price"></param>
        /// <param name="maxdealseconds"></param>
        /// <param name="guilddeal"></param>
        /// <returns></returns>
        public int AddDeal(int userid, int cityid, int resource, int amount,
            int price, int maxdealseconds, int guilddeal)
        {
            DealItem item;
            // 判断商人
            int ava = GetAvailableMerchant(userid, cityid);
            // Return codes are 1 for no free merchant, 2 for an unknown resource or a price
            // outside the configured band, 5 for an amount above capacity, 3 for a non-positive or
            // unaffordable amount, 4 for a deal window under one hour, and otherwise the vacation
            // code. The checks run in that order, and nothing changes until all of them pass.
            if (ava < 1)
                return 1;


            //判断Price
            switch (resource)
            {
                case (int)EnumNamed.Food:
                    if (price < TradeConfig.FoodPriceLow || price > TradeConfig.FoodPriceHigh)
                    {
                        return 2;
                    }
                    break;
                case (int)EnumNamed.Wood:
                    if (price < TradeConfig.WoodPriceLow || price > TradeConfig.WoodPriceHigh)
                    {
                        return 2;
                    }
                    break;
                case (int)EnumNamed.Stone:
                    if (price < TradeConfig.StonePriceLow || price > TradeConfig.StonePriceHigh)
                    {
                        return 2;
                    }
                    break;
                case (int)EnumNamed.Iron:
                    if (price < TradeConfig.MetalPriceLow || price > TradeConfig.MetalPriceHigh)
                    {
                        return 2;
                    }
                    break;
                // Only food, wood, stone and iron can be offered; any other resource value gets
                // the same code as a bad price.
                default:
                    return 2;
            }
           
            //判断物资数量
            int MerchantCount = GetMerchantCount(userid, cityid);
            // Each market level carries 10000 units, using the raw level rather than the capped
            // merchant count; level 3 allows up to 30000.
            if (amount > MerchantCount * 10000)
                return 5;
            if (amount <= 0)
                return 3;
            PlayerInfo player = PlayerManager.Instance.GetPlayer(userid);
            PlayerCityInfo city = player.Emperor.GetCity(cityid);
            if (city.BaseInfo.GetResource((EnumNamed)resource).Num < amount)
                return 3;

            //判断交易时间
            if (maxdealseconds < 3600)
                return 4;

            // 判断是否休假状态
            if (player.Emperor.PlayerStatus == EnumPlayerStatus.Vacation)
                return (int)EnumRemainResult.VacationStatus;

            // 可以了，那就添加一条交易记录吧

            item = new DealItem();
            item.CityID = cityid;
            item.Amount = amount;
            item.Resource = resource;
            item.UserID = userid;
            item.Price = price;
            item.MaxDealSeconds = maxdealseconds;
            // The guild-only flag is kept only when the seller currently has a guild; otherwise
            // the offer is open to everyone.
            item.GuildDeal = Singleton<GuildTable>.Instance.HasGuild(userid) ? guilddeal : 0;
            // An open offer has no arrival time yet; DateTime.MaxValue stays in place until DealIt
            // copies the buyer's arrival time onto it.
            item.DealTime = DateTime.MaxValue;
            item.Status = 0;
            item.Type = 1;
            item.RelativeID = 0;
            // The offer joins dealList at once, and the goods are taken from the city next. Cancel
            // returns them, Dealing delivers them to the buyer or returns them to the seller.
            dealList.Add(item);

            // 扣物资
            city.BaseInfo.GetResource((EnumNamed)resource).Num -= amount;

            // 通知客户端更新金钱

            FengShenNetwork.Instance.SvSendMsg(((ushort)player.SessionID), BuildCallback.SendCallback.OnRefreshResource(
                FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));

                // The save is queued on the database pool, and the caller gets 0 without waiting
                // for it.
                Action action = delegate
                {
                    DbAccess.Instance.SaveDeal(item);
                };
                DbAccessPool.MainDbAccess.Push(action);
                return 0;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityid"></param>
        /// <param name="dealid"></param>
        /// <returns></returns>
        public bool Cancel(int userid, int cityid, int dealid)
        {
            // 取出相应的交易记录
            DealItem item = dealList.Find(
                delegate(DealItem di)
                {
                    return di.DealID == dealid;
                });
            // Returns false when the deal is missing, belongs to another user or city, is a buyer
            // record, is already bought, or its owner is on vacation. It returns true only after
            // the offer is removed and its goods refunded.
            if (item == null)
                return false;

            if (item.UserID != userid || item.CityID != cityid)
            {
                return false;
            }

            // 如果是自己的交易
            if (item.Type == 1)
            {
                // Once bought, the goods are in transit, and only Dealing finishes or unwinds the
                // pair.
                if (item.Status == 1)
                {
                    //交易进行中不能被抛弃;
                    return false;
                }

                //移除相应的记录
                if (EmperorManager.Instance.GetEmperor(item.UserID).PlayerStatus == EnumPlayerStatus.Vacation)
                    return false;
                // Removal and the refund happen in memory first; the database delete is queued
                // after the client refresh.
                dealList.Remove(item);

                // 返还物资
                EmperorManager.Instance.GetEmperor(item.UserID).GetCity(item.CityID).BaseInfo.GetResource((EnumNamed)item.Resource).Num += item.Amount;

                // 通知客户端更新返还金钱
                FengShenNetwork.Instance.SvSendMsg(((ushort)PlayerManager.Instance.GetPlayer(item.UserID).SessionID),
                    BuildCallback.SendCallback.OnRefreshResource(
                    FengShenNetwork.Instance.ConvertCityRefreshInfo(EmperorManager.Instance.GetEmperor(item.UserID).GetCity(item.CityID))));

                //异步方法，从数据库中删除自己的交易记录
                Action action = delegate
                {
                    DbAccess.Instance.RemoveDeal(item.DealID);
                };
                DbAccessPool.MainDbAccess.Push(action);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Travel time is the Manhattan distance on the map times ArmyMoveAdjustValue,
        /// integer-divided by TradingSpeed. Example: cities at (10,20) and (13,16) are 3+4 = 7
        /// apart; with an adjust value of 100 and a speed of 50 this gives 700 / 50 = 14 seconds.
        /// The result is the same whichever city comes first.
        /// </summary>
        public int GetSeconds(PlayerCityInfo src, PlayerCityInfo dest)
        {
            int distance = (Math.Abs(src.Position.X - dest.Position.X) + Math.Abs(src.Position.Y - dest.Position.Y))
                * ConfigInfo.Instance.ArmyMoveAdjustValue;
            int seconds = distance / TradeConfig.TradingSpeed;

            return seconds;
        }

        /// <summary>
        /// 购买
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityid"></param>
        /// <param name="dealid"></param>
        /// <returns></returns>
        public int DealIt(int userid, int cityid, int dealid)
        {
            // 判断商人
            int ava = GetAvailableMerchant(userid, cityid);
            // Return codes are 1 when the buyer's city has no free merchant, and 2 when the offer
            // is missing or not open, a city is gone, or the guild rule fails. The code is 3 for
            // too little gold, 4 when travel takes longer than the seller allows, and otherwise
            // the vacation code.
            if (ava < 1)
                return 1;

            // 取出相应的交易记录
            DealItem item = dealList.Find(
                delegate(DealItem di)
                {
                    return di.DealID == dealid;
                });
            if (item == null)
                return 2;

            // Only open seller offers can be bought; a buyer record or an offer already in transit
            // is refused.
            if (item.Status != 0 || item.Type != 1)
            {
                return 2;
            }

            PlayerInfo player = PlayerManager.Instance.GetPlayer(userid);
            PlayerCityInfo presrc = player.Emperor.GetCity(cityid);
            EmperorInfo emp = Misc.Instance.GetEmperor(item.UserID);
            PlayerCityInfo predest = emp.GetCity(item.CityID);

            // 被交易的城市不存在了，交换失败
            if (presrc == null || predest == null)
                return 2;

            //同盟贸易
            if (item.GuildDeal != 0 && player.Emperor.League != emp.League)
            {
                // A guild offer needs buyer and seller in the same League; the two emperors'
                // League values are compared directly.
                return 2;
            }

            // 判断钱
            if (presrc.BaseInfo.Gold < item.TotalPrice)
                return 3;

            // 计算时间
            int seconds = GetSeconds(presrc, predest);
            // The seller's MaxDealSeconds caps the travel time; GetDealList applies the same test
            // before listing an offer.
            if (seconds > item.MaxDealSeconds)
                return 4;

            // 判断是否休假状态
            if (player.Emperor.PlayerStatus == EnumPlayerStatus.Vacation)
                return (int)EnumRemainResult.VacationStatus;

            // 生成交易记录
            DealItem dealitem = new DealItem();
            dealitem.UserID = userid;
            dealitem.CityID = cityid;
            dealitem.Resource = item.Resource;
            dealitem.Price = item.Price;
            dealitem.Amount = item.Amount;
            // On the buyer record, MaxDealSeconds holds the actual travel time rather than a
            // limit.
            dealitem.MaxDealSeconds = seconds;
            dealitem.Status = 1;
            dealitem.Type = 0;
            dealitem.GuildDeal = 0;
            // Arrival is now plus the travel seconds. The buyer's gold is taken below and held
            // until Dealing pays it to the seller or refunds it.
            dealitem.DealTime = DateTime.Now.AddSeconds(seconds);
            // Links the buyer record to the offer; the offer's link back is set later, inside the
            // queued job.
            dealitem.RelativeID = item.DealID;

            // 向买家扣钱
            presrc.BaseInfo.Gold -= item.TotalPrice;

            // 向记录列表中添加记录，定时器计时
            dealList.Add(dealitem);
            // The arrival time is copied onto the offer, and Status 1 hides it from GetDealList
            // and blocks both Cancel and a second DealIt.
            item.DealTime = dealitem.DealTime;
            item.Status = 1;


            // 通知客户端更新金钱
            FengShenNetwork.Instance.SvSendMsg(((ushort)player.SessionID), BuildCallback.SendCallback.OnRefreshResource(
                FengShenNetwork.Instance.ConvertCityRefreshInfo(presrc)));

            // 异步方法，在数据库中为交易方添加交易记录，并更新交易记录状态
            Action action = delegate
            {
                // The order matters. The buyer record is saved first. Then the seller's offer is
                // updated with the arrival time, status 1 and the buyer record's DealID. Only
                // after that does the queued job set RelativeID and start the timer.
                DbAccess.Instance.SaveDeal(dealitem);
                DbAccess.Instance.ModifyDeal(item.DealID, dealitem.DealTime, 1, dealitem.DealID);
                AsyncQueue.Instance.AddJob(delegate(object content)
                {
                    item.RelativeID = dealitem.DealID;
                    // The timer is keyed by the buyer record's DealID and carries [buyer record,
                    // seller offer] in that order, which Dealing and Accelerate depend on. Until
                    // this job runs there is no timer entry, so Accelerate returns 5 for the pair.
                    timers.Add(dealitem.DealID, SortedParamTimer.GetInstance().AddTimer(Dealing, dealitem.DealTime, new DealItem[] { dealitem, item }));
                }, null);

            };
            DbAccessPool.MainDbAccess.Push(action);
            return 0;
        }


        /// <summary>
        /// Timer callback that finishes a purchase. param is the two-element array built by DealIt
        /// or LoadMerchant: index 0 is the buyer record and index 1 the seller's offer. Amount,
        /// resource and price are read from the buyer record, which copied them from the offer.
        /// </summary>
        private void Dealing(int times, long elapsed, long TimerID, object param)
        {
            DealItem[] array = param as DealItem[];
            // The timer entry is dropped first, so Accelerate can no longer find this pair.
            timers.Remove(array[0].DealID);
            int buyer = array[0].UserID;
            int seller = array[1].UserID;
            int buyerCity = array[0].CityID;
            int sellerCity = array[1].CityID;
            EnumNamed resource = (EnumNamed)array[0].Resource;
            int amount = array[0].Amount;
            // TotalPrice is the gold already taken from the buyer in DealIt.
            double fee = array[0].TotalPrice;

            EmperorInfo buyerEmp = Misc.Instance.GetEmperor(buyer);
            PlayerCityInfo pb = buyerEmp.GetCity(buyerCity);
            EmperorInfo sellerEmp = Misc.Instance.GetEmperor(seller);
            PlayerCityInfo ps = sellerEmp.GetCity(sellerCity);
            // If either city or its base info is gone, the trade is unwound rather than completed.
            // Goods go back to the seller and gold back to the buyer, for whichever city still
            // exists.
            if (ps == null || pb == null || ps.BaseInfo == null || pb.BaseInfo == null)
            {
                try
                {
                    // An exception from the resource lookup is caught, so the gold refund below
                    // still runs.
                    if (ps != null && ps.BaseInfo != null)
                        ps.BaseInfo.GetResource(resource).Num += amount;
                }
                catch
                {
                }
                if (pb != null && pb.BaseInfo != null)
                {
                    pb.BaseInfo.Gold += fee;
                }

                Action action = delegate
                {
                    // Both records are deleted in the database before the list entries are removed
                    // on the async queue, the same order as on success.
                    DbAccess.Instance.RemoveDeal(array[0].DealID);
                    DbAccess.Instance.RemoveDeal(array[1].DealID);
                    AsyncQueue.Instance.AddJob(delegate(object content)
                    {
                        dealList.RemoveAll(
                            delegate(DealItem item)
                            {
                                return item.DealID == array[0].DealID || item.DealID == array[1].DealID;
                            });
                    }, null);
                };
                DbAccessPool.MainDbAccess.Push(action);
            }
            else
            {
                //交易成功给卖家加钱
                ps.BaseInfo.Gold += fee;

                //交易成功后给买家增加物资
                try
                {
                    // The seller is paid before the goods are added. An exception from the buyer's
                    // resource lookup is caught, so the reports and cleanup still run.
                    pb.BaseInfo.GetResource(resource).Num += amount;
                }
                catch { }

                // The report bodies are small XML fragments: Gain is what the player received and
                // Pain what they paid, with the gold amount cast to int.
                StringBuilder bsb = new StringBuilder(), ssb = new StringBuilder();

                bsb.AppendLine("<Trade Type=\"Buy\">");
                bsb.AppendLine(String.Format("\\t<Gain Resource=\"{0}\" Amount=\"{1}\"/>", (int)resource, amount));
                bsb.AppendLine(String.Format("\\t<Pain Resource=\"{0}\" Amount=\"{1}\"/>", (int)EnumNamed.Gold, (int)fee));
                bsb.AppendLine("</Trade>");

                ssb.AppendLine("<Trade Type=\"Sell\">");
                ssb.AppendLine(String.Format("<Gain Resource=\"{0}\" Amount=\"{1}\"/>", (int)EnumNamed.Gold, (int)fee));
                ssb.AppendLine(String.Format("<Pain Resource=\"{0}\" Amount=\"{1}\"/>", (int)resource, amount));
                ssb.AppendLine("</Trade>");


                //异步方法，将交易完成的记录写入数据库，并从虚拟记录列表中删掉交易完成的记录
                Action action2 = delegate
                {
                    DbAccess.Instance.RemoveDeal(array[0].DealID);
                    DbAccess.Instance.RemoveDeal(array[1].DealID);
                    // The trade log and both players' reports are written on the database queue;
                    // titles and coordinate text come from resource strings.
                    DbAccess.Instance.AddDealLog(buyer, seller, pb.CityID, ps.CityID, (int)resource, amount, (int)fee);
                    Singleton<ReportTable>.Instance.AddReport(buyer, "2", ResourceManager.GetString("BuyTitle"),
                        pb.CityName, String.Format(ResourceManager.GetString("CoordinateFormat2"), pb.Position.X, pb.Position.Y),
                        ps.CityName, String.Format(ResourceManager.GetString("CoordinateFormat2"), ps.Position.X, ps.Position.Y), bsb.ToString());
                    Singleton<ReportTable>.Instance.AddReport(seller, "2", ResourceManager.GetString("SellTitle"),
                        ps.CityName, String.Format(ResourceManager.GetString("CoordinateFormat2"), ps.Position.X, ps.Position.Y),
                        pb.CityName, String.Format(ResourceManager.GetString("CoordinateFormat2"), pb.Position.X, pb.Position.Y), ssb.ToString());
                    // Removing the pair from dealList last frees the merchants of both cities,
                    // since GetAvailableMerchant counts list entries.
                    AsyncQueue.Instance.AddJob(delegate(object content)
                    {
                        dealList.RemoveAll(
                                delegate(DealItem item)
                                {
                                    return item.DealID == array[0].DealID || item.DealID == array[1].DealID;
                                });
                    }, null);
                };
                DbAccessPool.MainDbAccess.Push(action2);
            }


            // 通知客户端更新金钱
            if (PlayerManager.Instance.GetPlayer(buyer) != null && pb != null)
            {
                // A refresh is sent only when PlayerManager returns the player and their city was
                // found; this runs on both the completed and the unwound path.
                FengShenNetwork.Instance.SvSendMsg(((ushort)PlayerManager.Instance.GetPlayer(buyer).SessionID), BuildCallback.SendCallback.OnRefreshResource(
                    FengShenNetwork.Instance.ConvertCityRefreshInfo(pb)));
            }
            if (PlayerManager.Instance.GetPlayer(seller) != null && ps != null)
            {
                FengShenNetwork.Instance.SvSendMsg(((ushort)PlayerManager.Instance.GetPlayer(seller).SessionID), BuildCallback.SendCallback.OnRefreshResource(
                     FengShenNetwork.Instance.ConvertCityRefreshInfo(ps)));
            }

        }



        /// <summary>
        /// 购买物资
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityID"></param>
        /// <param name="foodAmount"></param>
        /// <param name="woodAmount"></param>
        /// <param name="stoneAmount"></param>
        /// <param name="metalAmount"></param>
        /// <returns></returns>
        public int Buy(int userid, int cityid, int foodAmount, int woodAmount,
            int stoneAmount, int metalAmount)
        {
            // 判断数量是否为负
            if (foodAmount < 0 || (long)foodAmount * TradeConfig.FoodPrice < 0)
                return 3;
            // Each amount is checked on its own, in long, before the sum is formed; a product
            // below zero with a non-negative amount can only come from a negative configured
            // price.
            if (woodAmount < 0 || (long)woodAmount * TradeConfig.WoodPrice < 0)
                return 3;
            if (stoneAmount < 0 || (long)stoneAmount * TradeConfig.StonePrice < 0)
                return 3;
            if (metalAmount < 0 || (long)metalAmount * TradeConfig.MetalPrice < 0)
                return 3;

            // 买的数量
            long totalAmount = (long)foodAmount * TradeConfig.FoodPrice + (long)woodAmount * TradeConfig.WoodPrice
                + (long)stoneAmount * TradeConfig.StonePrice + (long)metalAmount * TradeConfig.MetalPrice;

            // 判断商人
            int MerchantCount = GetMerchantCount(userid, cityid);
            // totalAmount is amount times unit price, summed over the four resources, and each
            // market level allows 1000000 of it. Example: 500 food at FoodPrice 2 and 300 wood at
            // WoodPrice 3 give 1000 + 900 = 1900. Return codes are 3 for a negative amount or too
            // little gold, 2 for going over capacity, 4 for a cost under 1 gold, 5 for too little
            // money for the fee, and otherwise the vacation code.
            if (totalAmount > MerchantCount * 1000000)
            {
                return 2;
            }

            //判断钱
            CityBaseInfo gold = PlayerManager.Instance.GetPlayer(userid).Emperor.GetCity(cityid).BaseInfo;
            // The gold cost is totalAmount divided by 100, so the 1900 above costs 19 gold.
            double price = totalAmount / 100.0;
            if (gold.Gold < price)
                return 3;

            if (price < 1.0)
                return 4;

            PlayerInfo cur = PlayerManager.Instance.GetPlayer(userid);
            // The fee comes from player Money, a balance separate from the city's gold.
            if (cur.Money < TradeConfig.BuyFee)
                return 5;

            // 判断是否休假状态
            if (cur.Emperor.PlayerStatus == EnumPlayerStatus.Vacation)
                return (int)EnumRemainResult.VacationStatus;

            // 扣钱
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenModifyMoneyItem(userid, TradeConfig.BuyFee, DbAccess.MoneyLogOp.TradeType,
                                                                                    OnModifyMoneyInBuyFinish, new object[] { userid, TradeConfig.BuyFee, DbAccess.MoneyLogOp.TradeType }, true);
            // The money change is queued to the database with OnModifyMoneyInBuyFinish as its
            // callback, and the in-memory balance drops at once without waiting for the result.
            DbAccessPool.MainDbAccess.Push(dbAccessItem);
            cur.Money -= TradeConfig.BuyFee;

            // Gold and the four resources change immediately; Buy creates no deal record and
            // starts no timer.
            gold.Gold -= price;

            (gold.ResourceList[EnumNamed.Food] as CityResourceInfo).Num += foodAmount;
            (gold.ResourceList[EnumNamed.Wood] as CityResourceInfo).Num += woodAmount;
            (gold.ResourceList[EnumNamed.Stone] as CityResourceInfo).Num += stoneAmount;
            (gold.ResourceList[EnumNamed.Iron] as CityResourceInfo).Num += metalAmount;
            return 0;

        }

        /// <summary>
        /// Database callback for the Buy fee. FinishParams holds user ID, fee and log type in the
        /// order Buy packed them. A non-zero ErrCode is only logged, and the in-memory deduction
        /// stays.
        /// </summary>
        private void OnModifyMoneyInBuyFinish(DbAccessItem dbAccessItem)
        {
            int userID = (int)dbAccessItem.FinishParams[0];
            int changedMoney = (int)dbAccessItem.FinishParams[1];
            int modifyType = (int)dbAccessItem.FinishParams[2];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveModifyMoneyInBuy Fail : UserID = {0}, ChangeNum = {1}, ModifyType = {2}, ErrCode = {3}, ErrMsg = {4}.", userID, changedMoney, modifyType, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 出售
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityID"></param>
        /// <param name="foodAmount"></param>
        /// <param name="woodAmount"></param>
        /// <param name="stoneAmount"></param>
        /// <param name="metalAmount"></param>
        /// <returns></returns>
        public int Sell(int userid, int cityid, int foodAmount, int woodAmount,
            int stoneAmount, int metalAmount)
        {
            // 判断数量是否为负
            if (foodAmount < 0 || (long)foodAmount * TradeConfig.FoodPrice < 0)
                return 3;
            if (woodAmount < 0 || (long)woodAmount * TradeConfig.WoodPrice < 0)
                return 3;
            if (stoneAmount < 0 || (long)stoneAmount * TradeConfig.StonePrice < 0)
                return 3;
            if (metalAmount < 0 || (long)metalAmount * TradeConfig.MetalPrice < 0)
                return 3;

            // 卖出的数量
            long totalAmount = (long)foodAmount * TradeConfig.FoodPrice + (long)woodAmount * TradeConfig.WoodPrice
                + (long)stoneAmount * TradeConfig.StonePrice + (long)metalAmount * TradeConfig.MetalPrice;

            // 判断商人
            int MerchantCount = GetMerchantCount(userid, cityid);
            // Capacity works as in Buy: a totalAmount above MerchantCount * 1000000 returns 2.
            if (totalAmount > MerchantCount * 1000000)
            {
                return 2;
            }

            //判断物资
            CityBaseInfo gold = PlayerManager.Instance.GetPlayer(userid).Emperor.GetCity(cityid).BaseInfo;

            // Each resource must be covered on its own; 3 means a negative amount or a shortfall
            // in any of them.
            if ((gold.ResourceList[EnumNamed.Food] as CityResourceInfo).Num < foodAmount)
                return 3;
            if ((gold.ResourceList[EnumNamed.Wood] as CityResourceInfo).Num < woodAmount)
                return 3;
            if ((gold.ResourceList[EnumNamed.Stone] as CityResourceInfo).Num < stoneAmount)
                return 3;
            if ((gold.ResourceList[EnumNamed.Iron] as CityResourceInfo).Num < metalAmount)
                return 3;

            // Gold gained is totalAmount / 100, so 1900 gives 19; anything under 1 returns 4.
            double price = totalAmount / 100.0;
            if (price < 1.0)
                return 4;

            PlayerInfo cur = PlayerManager.Instance.GetPlayer(userid);
            if (cur.Money < TradeConfig.SellFee)
                return 5;

            // 判断是否休假状态
            if (cur.Emperor.PlayerStatus == EnumPlayerStatus.Vacation)
                return (int)EnumRemainResult.VacationStatus;

            // 扣钱
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenModifyMoneyItem(userid, TradeConfig.SellFee, DbAccess.MoneyLogOp.TradeType,
                                                                                    OnModifyMoneyInSellFinish, new object[] { userid, TradeConfig.SellFee, DbAccess.MoneyLogOp.TradeType }, true);
            // The fee is taken as in Buy, through the database queue with
            // OnModifyMoneyInSellFinish, while city gold rises and resources fall at once.
            DbAccessPool.MainDbAccess.Push(dbAccessItem);
            cur.Money -= TradeConfig.SellFee;

            gold.Gold += price;

            (gold.ResourceList[EnumNamed.Food] as CityResourceInfo).Num -= foodAmount;
            (gold.ResourceList[EnumNamed.Wood] as CityResourceInfo).Num -= woodAmount;
            (gold.ResourceList[EnumNamed.Stone] as CityResourceInfo).Num -= stoneAmount;
            (gold.ResourceList[EnumNamed.Iron] as CityResourceInfo).Num -= metalAmount;
            return 0;
        }

        /// <summary>
        /// Callback for the Sell fee; it reads FinishParams in the order Sell packed them and only
        /// logs a non-zero ErrCode.
        /// </summary>
        private void OnModifyMoneyInSellFinish(DbAccessItem dbAccessItem)
        {
            int userID = (int)dbAccessItem.FinishParams[0];
            int changedMoney = (int)dbAccessItem.FinishParams[1];
            int modifyType = (int)dbAccessItem.FinishParams[2];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveModifyMoneyInBuy Fail : UserID = {0}, ChangeNum = {1}, ModifyType = {2}, ErrCode = {3}, ErrMsg = {4}.", userID, changedMoney, modifyType, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 取得我的交易列表
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityid"></param>
        /// <returns></returns>
        public List<DealItem> GetMyDeal(int userid, int cityid)
        {
            //取出所有userid和cityid都与列表相符的交易
            if (dealList == null)
                return null;
            else
                return dealList.FindAll(
                          delegate(DealItem item)
                          {
                              // Matches every record of this user and city, whatever its Type or
                              // Status, so buyer records in transit are included.
                              return item.UserID == userid && item.CityID == cityid;
                          });
        }

        /// <summary>
        /// 取得他人的交易列表
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityid"></param>
        /// <returns></returns>
        public List<DealItem> GetDealList(int userid, int cityid, int resource, int page, string name,int guilddeal,int Size, out int maxpage)
        {
            // Lists other players' open offers that the caller's city can reach within each
            // seller's limit. Filters are resource (0 means any), seller name (empty means any)
            // and the guild rule; the result is sorted by arrival time and cut to one page. Each
            // listed offer's DealTime is set to the caller's arrival time.
            maxpage = 0;

            //取出所有非个人，非金主的可交易交易，且符合条件的交易
            List<DealItem> DealList = dealList.FindAll(
                      delegate(DealItem item)
                      {
                          if (item.UserID != userid && item.Type == 1 && item.Status == 0)
                              return true;
                          else
                              return false;
                      });
            if (DealList == null || DealList.Count == 0)
                return new List<DealItem>();
            // The caller's city is the destination for every travel time computed below.
            PlayerCityInfo pdest = PlayerManager.Instance.GetPlayer(userid).Emperor.GetCity(cityid);

            List<DealItem> ret = new List<DealItem>();

            //处理交易，所耗时间小于玩家设置的时间才能加入最终发给客户端的交易列表

            foreach (DealItem item in DealList)
            {
                if (item.UserID == 0)
                    continue; 
                EmperorInfo emp = Misc.Instance.GetEmperor(item.UserID);
                if (emp == null)
                {
                    continue;
                }

                //更改同盟交易不同盟的交易内容
                if (item.GuildDeal > 0 && !Singleton<GuildTable>.Instance.HasGuild(item.UserID))
                {
                    // This clears the flag on the shared record in dealList, so the change lasts
                    // beyond this call.
                    item.GuildDeal = 0;
                }
                PlayerCityInfo psrc = emp.GetCity(item.CityID);
                if (psrc == null)
                {
                    continue;
                }
                int seconds = GetSeconds(pdest, psrc);
                if (seconds <= item.MaxDealSeconds && ((resource == item.Resource) || (resource == 0)) 
                    && ((String.IsNullOrEmpty(name) || name == emp.EmperorName))
                    && (item.GuildDeal == 0 || PlayerManager.Instance.GetPlayer(userid).Emperor.League == emp.League))
                {
                    // DealTime on the shared offer is overwritten with this caller's arrival time,
                    // which the sort below orders by; DealIt later sets the real one.
                    item.DealTime = DateTime.Now.AddSeconds(seconds);
                    ret.Add(item);
                }
            }
            ret.Sort(
                       delegate(DealItem d1, DealItem d2)
                       {
                           return d1.DealTime.CompareTo(d2.DealTime);
                       }
                                     );
        
	    //截取范围
            maxpage = (ret.Count - 1) / Size + 1; 
            
		// Pages start at 1 and Size must be positive. Example: 25 matches with Size 10 give
		// maxpage (24/10)+1 = 3, and page 3 returns items 20 to 24. Page 0 is treated as page 1.
		// Page 5 starts past the end and falls back to the last item alone. With no matches,
		// maxpage is 1 and an empty list is returned.
		int start = ((page - 1 < 0 ? 0 : page - 1) * Size);
            
            if (!(start < ret.Count))
            {
                start = Math.Max(0, ret.Count - 1);
            }
            int end = start + Size;
            if (end > ret.Count)
            {
                end = ret.Count;
            }

            return ret.GetRange(start, end - start);
        }

        /// <summary>
        /// 取得我的交易总数
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="cityid"></param>
        /// <returns></returns>
        public int GetMyDealCount(int userid, int cityid)
        {
            // Counts open offers and records in transit alike, as GetMyDeal does, and gives 0
            // before LoadMerchant.
            List<DealItem> items = GetMyDeal(userid, cityid);
            if (items != null)
            {
                return items.Count;
            }
            else
                return 0;
        }



        /// <summary>
        /// 交易加速
        /// </summary>
        /// <param name="dealid"></param>
        /// <returns></returns>
        public int Accelerate(int userid, int dealid)
        {
            // 取出相应的交易记录
            DealItem item = dealList.Find(
                delegate(DealItem di)
                {
                    return di.DealID == dealid;
                });
            // Return codes are 1 for no such deal, 2 when it isn't the caller's, 3 when it is not
            // in transit, 4 for no linked buyer record, 5 for no running timer, and 6 when
            // consuming the goods fails.
            if (item == null)
                return 1;

            // The linked record may be missing from dealList; in that case only its time update
            // below is skipped.
            DealItem ritem = dealList.Find(
                    delegate(DealItem di)
                    {
                        return di.DealID == item.RelativeID;
                    }
                );

            if (item.UserID != userid)
                return 2;
            if (item.Status != 1)
                return 3;
            int tid;
            // Timers are keyed by the buyer record, so from the seller's offer the key is its
            // RelativeID, which stays 0 until DealIt's queued job sets it.
            if (item.Type == 1)
            {
                tid = item.RelativeID;
            }
            else
            {
                tid = item.DealID;
            }
            if (tid <= 0) return 4;
            if (!timers.ContainsKey(tid))
                return 5;
            long timerid = timers[tid];
            GoodsInfo goods = GoodsManager.Instance.GetGoods(Compass);
            int goodsconsume = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, null);
            // The goods are consumed before the timer changes; the text argument records the city
            // and deal involved.
            ErrInfo err = PlayerManager.Instance.GetPlayer(userid).AsyncConsumeBagGoods(Compass, goodsconsume, 0,
                "CityID=" + item.CityID + ",DealID=" + item.DealID
                , true);
            if (err.ErrCode == 0)
            {
                long elapsedtime = SortedParamTimer.GetInstance().GetTimerTime(timerid);
                
                    // The value the timer reports is divided by ten and then added to now as
                    // milliseconds; for example, 600000 becomes 60000 ms, one minute from now.
                    elapsedtime = (long)Math.Round(elapsedtime / 10.0, MidpointRounding.AwayFromZero);// 10秒变1秒
                
                DateTime dealtime = DateTime.Now.AddMilliseconds(elapsedtime);
                item.DealTime = dealtime;
                if (ritem != null)
                    ritem.DealTime = dealtime;
                Action action = delegate
                {
                    DbAccess.Instance.UpdateDealTime(item.DealID, dealtime);
                    if (ritem != null)
                        DbAccess.Instance.UpdateDealTime(ritem.DealID, dealtime);
                };
                DbAccessPool.MainDbAccess.Push(action);
                // Both records and the running timer get the same new arrival time, so Dealing
                // fires at the shortened time and the stored DealTime matches it after a restart.
                SortedParamTimer.GetInstance().ProlongTimer(timerid, dealtime);

            }
            else
            {
                return 6;
            }

            return 0;
        }
    }
}
