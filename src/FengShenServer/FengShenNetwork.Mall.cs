/*
 * Handles client requests for the mall, the bag, moving a city, spells and the bourse on one
 * partial network class. Each handler finds the player by session and checks the request against
 * in-memory state. It then either sends a fail message with a code, or queues database work whose
 * finish callback updates memory and sends the OK or fail reply. Each request passes its data to
 * its callback through an object[] that the callback casts back by position, so the two sides must
 * change together. New bourse listings take ids from the shared _lastBourseID counter, and a city
 * move reserves its target tile between the request and its callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
using FengShenServer.Bourse;
using FengShenServer.Game;
using MallCallback = FengShenProtocolServer.MallCallback;
using BourseCallBack = FengShenProtocolServer.BourseCallBack;

namespace FengShenServer
{
    /// <summary>
    /// The mall, the bag, moving a city, spells and the bourse. Buying, using, reclaiming and moving
    /// go through the bag procedures (xsp_BuyGoods, xsp_ConsumeBagGoods, xsp_ConsumeBagEquip ...);
    /// their replies are sent from the finish callbacks, once the database has answered.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.MallRequest.IReceiveRequest, FengShenProtocolServer.BourseRequest.IReceiveRequest
    {
        /// <summary>
        /// The goods that move a city at random (4908 安置流民) or to a chosen tile (4909 指定安置流民),
        /// and the one that finds a city (4951 道知风云水晶), as GoodsMaintenanceInfo names them.
        /// </summary>
        private const int MoveCityGoodsID = 4908;
        private const int AdvanceMoveCityGoodsID = 4909;
        private const int CityPosGoodsID = 4951;

        /// <summary>
        /// The last bourse id handed out; listings are numbered on from the highest one loaded.
        /// </summary>
        private int _lastBourseID = 0;

        #region 商城

        /// <summary>
        /// Sends the on-sale goods of one mall class together with the emperor's VIP value. A
        /// session with no player or no emperor gets no reply at all.
        /// </summary>
        public void OnRequestMallGoods(string mallClass, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // The same conversion and on-sale filter serve all four mall lists, so a goods entry
            // appears in any of them only while IsMallGoodsOnSale holds.
            SvSendMsg(sessionID, MallCallback.SendCallback.OnSendMallGoods(mallClass,
                ConvertMallGoodsList(GoodsManager.Instance.GetMallGoodsList(mallClass)), player.Emperor.Vip()));
        }

        /// <summary>
        /// These three lists need only a player, not an emperor, and send nothing when the session
        /// has none.
        /// </summary>
        public void OnRequestHotSellMallGoods(short sessionID)
        {
            if (PlayerManager.Instance.GetPlayer(sessionID) == null)
                return;
            SvSendMsg(sessionID, MallCallback.SendCallback.OnSendHotSellMallGoods(ConvertMallGoodsList(GoodsManager.Instance.GetHotSellMallGoodsList())));
        }

        public void OnRequestNewGoodsMallGoods(short sessionID)
        {
            if (PlayerManager.Instance.GetPlayer(sessionID) == null)
                return;
            SvSendMsg(sessionID, MallCallback.SendCallback.OnSendNewGoodsMallGoods(ConvertMallGoodsList(GoodsManager.Instance.GetNewMallGoodsList())));
        }

        public void OnRequestDiscountMallGoods(short sessionID)
        {
            if (PlayerManager.Instance.GetPlayer(sessionID) == null)
                return;
            SvSendMsg(sessionID, MallCallback.SendCallback.OnSendDiscountMallGoods(ConvertMallGoodsList(GoodsManager.Instance.GetDiscountMallGoodsList())));
        }

        /// <summary>
        /// Goods on sale now, in GoodsID order: available, and not past a set AvailableTime
        /// (1900-01-01 = no time limit), as Misc.BuyGoods checks them.
        /// </summary>
        private PtMallGoodsList ConvertMallGoodsList(Hashtable mallGoodsList)
        {
            // An empty list, not null, is sent when the manager gives no table.
            PtMallGoodsList list = new PtMallGoodsList();
            if (mallGoodsList == null)
                return list;
            // Hashtable order is unspecified, so the keys are copied and sorted to give the client
            // a stable GoodsID order; Sort compares the boxed keys, so every key must be an int.
            ArrayList ids = new ArrayList(mallGoodsList.Keys);
            ids.Sort();
            foreach (int goodsID in ids)
            {
                MallGoodsInfo info = (MallGoodsInfo)mallGoodsList[goodsID];
                // The filter runs here on every request with the current time, so an entry drops
                // out as soon as its time passes, without any change to the table.
                if (!IsMallGoodsOnSale(info))
                    continue;
                PtMallGoodsInfo pt = new PtMallGoodsInfo();
                pt.MallClass = info.MallClass;
                pt.GoodsID = info.GoodsID;
                pt.CurrPrice = info.CurrPrice;
                // memberPrice and OriginalPrice come from the goods definition, CurrPrice from the
                // mall entry; the client gets all three.
                pt.memberPrice = info.Goods.memberPrice;
                pt.OriginalPrice = info.Goods.Price;
                pt.IsHotSell = info.IsHotSell;
                // The cast to byte keeps only the low eight bits of AddOnsProp.
                pt.AddOnsProp = (byte)info.AddOnsProp;
                // CanPresent is stored as a number; any non-zero value allows gifting.
                pt.CanGift = info.Goods.CanPresent != 0;
                pt.ExtraInfo = info.Goods.Describe;
                pt.IsNewGoods = info.IsNewGoods;
                list.Add(pt);
            }
            return list;
        }

        private bool IsMallGoodsOnSale(MallGoodsInfo info)
        {
            // A null entry or one without goods is never on sale. An AvailableTime at or before
            // 1900-01-01 means no limit; a later time takes the entry off sale only once it is
            // strictly before now. Example: a time one hour ago is off sale, one hour ahead is on
            // sale, and a time equal to now is still on sale.
            return info != null && info.Goods != null && info.IsAvailable
                && !(info.AvailableTime < GetTime() && info.AvailableTime > Convert.ToDateTime("1900-01-01"));
        }

        /// <summary>
        /// 购物: the price is the discount price, else the member price of the emperor's VIP type;
        /// gift certificates pay the list price. xsp_BuyGoods checks stock, the day limits and the
        /// balance again and takes the money; the goods come into the bag when it has answered.
        /// </summary>
        public void OnBugGoods(int goodsID, int buyNum, bool useGiftCertificate, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;

            // The goods definition and the mall entry are looked up apart. The entry is tried in
            // the main mall table, then the new, hot and discount tables, and the first hit gives
            // the stock, price and sale status.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsID);
            MallGoodsInfo mallGoods = GoodsManager.Instance.GetMallGoods(goodsID);
            if (mallGoods == null) mallGoods = GoodsManager.Instance.GetNewGoods(goodsID);
            if (mallGoods == null) mallGoods = GoodsManager.Instance.GetHotGoods(goodsID);
            if (mallGoods == null) mallGoods = GoodsManager.Instance.GetDiscountMallGoods(goodsID);

            // The checks run in a fixed order and the first one that fails sets the code, so a
            // player on vacation gets 1 even for unknown goods. An AvailableNum of 0 means sold
            // out, a negative one means no stock limit, and only a positive one caps buyNum;
            // buyNum itself must lie in 1 to 1000.
            int errCode = 0;
            long moneyConsume = 0;
            if (player.Emperor.PlayerStatus == EnumPlayerStatus.Vacation)
                errCode = 1;
            else if (goods == null)
                errCode = 2;
            else if (!IsMallGoodsOnSale(mallGoods))
                errCode = 4;
            else if (mallGoods.AvailableNum == 0)
                errCode = 5;
            else if (mallGoods.AvailableNum > 0 && mallGoods.AvailableNum < buyNum)
                errCode = 6;
            else if (buyNum <= 0 || buyNum > 1000)
                errCode = 7;
            else if (useGiftCertificate && !goods.GiftCertificateBuy)
                errCode = 9;
            else
            {
                // Gift certificates always pay the list price. Money pays a positive DiscountPrice
                // if there is one, else what BuyGoodsAddValue gives for the emperor's VIP value.
                // Example: list price 100 and discount 80 give 80 each with money and 100 each
                // with gift certificates.
                int price;
                if (useGiftCertificate)
                    price = goods.Price;
                else if (mallGoods.DiscountPrice > 0)
                    price = mallGoods.DiscountPrice;
                else
                    price = GoodsMaintenanceInfo.BuyGoodsAddValue(goods, player.Emperor.Vip());
                // The total is reckoned in long so price times count cannot wrap, and anything
                // above int.MaxValue is refused because the procedure gets the total as an int.
                // Example: 3,000,000 × 1000 = 3,000,000,000, which is above 2,147,483,647, so the
                // code is 8.
                moneyConsume = (long)price * buyNum;
                // A negative price also gives 8. The balance checks only fail early against the
                // cached balance of the currency in use; the procedure checks again in the
                // database.
                if (price < 0 || moneyConsume > int.MaxValue)
                    errCode = 8;
                else if (useGiftCertificate && player.GiftCertificate < moneyConsume)
                    errCode = 14;
                else if (!useGiftCertificate && player.Money < moneyConsume)
                    errCode = 11;
            }
            if (errCode != 0)
            {
                // A local failure is answered at once with the request echoed back, and nothing is
                // queued.
                SvSendMsg(sessionID, MallCallback.SendCallback.OnBugGoodsFail(errCode, BuyGoodsErrMsg(errCode), goodsID, buyNum, useGiftCertificate));
                return;
            }

            // The player, goods, mall entry, count and payment kind travel as finish parameters in
            // this order; OnBuyGoodsFinish reads them back by index.
            DbAccessItem item = DbAccessItemGen.Instance.GenBuyGoodsItem(player.UserID, goodsID, buyNum, useGiftCertificate, (int)moneyConsume, GetTime(),
                new DbAccessItem.OnFinishAsync(OnBuyGoodsFinish), new object[] { player, goods, mallGoods, buyNum, useGiftCertificate }, false);
            // Queued on the main database pool; the reply to a request that passed the local
            // checks comes only from OnBuyGoodsFinish.
            DbAccessPool.MainDbAccess.Push(item);
        }

        /// <summary>
        /// The procedure's codes are turned into the client codes Misc.BuyGoods uses (2 no goods, 4
        /// not on sale, 5 sold out, 6 too few left, 11 money short, 12/13 the user's / everybody's
        /// day limit reached, 14 gift certificates short, 9 not for gift certificates).
        /// </summary>
        private void OnBuyGoodsFinish(DbAccessItem dbAccessItem)
        {
            // These casts must match, position by position, the object[] built in OnBugGoods.
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[0];
            GoodsInfo goods = (GoodsInfo)dbAccessItem.FinishParams[1];
            MallGoodsInfo mallGoods = (MallGoodsInfo)dbAccessItem.FinishParams[2];
            int buyNum = (int)dbAccessItem.FinishParams[3];
            bool useGiftCertificate = (bool)dbAccessItem.FinishParams[4];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                int code;
                // Procedure codes 1 to 8 and 71 become client codes; any other becomes -1, which
                // BuyGoodsErrMsg answers with its default text. Example: procedure code 5 becomes
                // client code 11, which gets the same text as 14.
                switch (dbAccessItem.Result.ErrCode)
                {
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
                // The raw procedure code and message go to the log; only the mapped code reaches
                // the client.
                SvLogger.Error("BuyGoods Fail : UserID = {0}, GoodsID = {1}, BuyNum = {2}, ErrCode = {3}, ErrMsg = {4}.", player.UserID, goods.GoodsID, buyNum, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                SvSendMsg(player.SessionID, MallCallback.SendCallback.OnBugGoodsFail(code, BuyGoodsErrMsg(code), goods.GoodsID, buyNum, useGiftCertificate));
                return;
            }

            // The output parameter p_leftMoney holds the balance after payment. It overwrites the
            // cached balance of the currency used, so the cache takes the database value instead
            // of being lowered locally; NullToInt turns a null into 0.
            int leftMoney = HTBaseFunc.NullToInt(HTDBBaseFunc.GetStoredProcedureParam(dbAccessItem.SpParams, "p_leftMoney").Value);
            if (useGiftCertificate)
                player.GiftCertificate = leftMoney;
            else
                player.Money = leftMoney;
            // Stock is lowered in memory only for a limited entry (positive AvailableNum),
            // matching what the procedure took. Example: 10 left and 3 bought leaves 7.
            if (mallGoods.AvailableNum > 0)
                mallGoods.AvailableNum -= buyNum;

            PtBagGoodsInfo buyedGoods = new PtBagGoodsInfo();
            if (goods.GoodsClass == EnumGoodsClass.Equip)
            {
                // Equipment gets its own rows (xsp_ReceiptBagEquip), one per piece.
                for (int i = 0; i < buyNum; i++)
                {
                    PlayerBagEquipInfo bagEquip;
                    // Each piece gets its id from NewEquipUniqueID with the loop index, so pieces
                    // made in the same millisecond still get different input strings; this path
                    // uses receipt mode 0, while opened chests use 4.
                    player.AsyncReceiptBagEquip(goods.GoodsID, NewEquipUniqueID(player, goods.GoodsID, i), useGiftCertificate, 0, 0, out bagEquip, true);
                }
                // The reply reports bought equipment as one goods entry with the bought count, not
                // one entry per piece.
                buyedGoods.BagClass = goods.BagClass;
                buyedGoods.GoodsID = goods.GoodsID;
                buyedGoods.Num = buyNum;
            }
            else
            {
                // xsp_BuyGoods has put the goods into the bag; a package brings Data2 of the goods
                // Data1 for each one bought.
                PlayerBagGoodsInfo bagGoods = new PlayerBagGoodsInfo();
                if (goods.GoodsClass == EnumGoodsClass.Package)
                {
                    // Data1 and Data2 of a package are parsed as the contained goods id and the
                    // count per package. Example: Data1 4001, Data2 5 and buyNum 3 put 15 of goods
                    // 4001 in the bag.
                    bagGoods.GoodsID = HTBaseFunc.StringToInt32(goods.Data1);
                    bagGoods.Goods = GoodsManager.Instance.GetGoods(bagGoods.GoodsID);
                    bagGoods.Num = buyNum * HTBaseFunc.StringToInt32(goods.Data2);
                }
                else
                {
                    bagGoods.GoodsID = goods.GoodsID;
                    bagGoods.Goods = goods;
                    bagGoods.Num = buyNum;
                }
                // The number bought with gift certificates is stored on the bag entry: all of Num
                // when gift certificates paid, 0 otherwise.
                bagGoods.GiftCertificateBuyNum = useGiftCertificate ? bagGoods.Num : 0;
                // The reply entry is built from this purchase's bagGoods before it is handed to
                // AddBagGoods.
                buyedGoods = ConvertBagGoodsInfo(bagGoods);
                player.AddBagGoods(bagGoods);
            }

            // Logged as a BuyGoods operation, with the goods id as its value.
            OperateManager.Instance.AddOperate(player.UserID, "BuyGoods", "", goods.GoodsID.ToString());
            // leftMoney is the balance of whichever currency paid, as the procedure returned it.
            SvSendMsg(player.SessionID, MallCallback.SendCallback.OnBugGoodsOK(goods.GoodsID, buyNum, useGiftCertificate, buyedGoods, leftMoney));
        }

        private string BuyGoodsErrMsg(int code)
        {
            // Several client codes share one text. Codes 1, 2, 4, 9, 11 and 14 have their own
            // cases; every other code, -1 among them, gets the text of key "414".
            switch (code)
            {
                case 1: return StringConfig.Instance.GetString("97");
                case 2:
                case 4:
                case 9: return StringConfig.Instance.GetString("419");
                case 11:
                case 14: return StringConfig.Instance.GetString("101");
                default: return StringConfig.Instance.GetString("414");
            }
        }

        /// <summary>
        /// A unique id for the index-th piece of equipment one player receives at this moment.
        /// </summary>
        internal int NewEquipUniqueID(PlayerInfo player, int goodsID, int index)
        {
            // Builds "userID-goodsID-time-index", with the time to the millisecond, and returns
            // the string's hash as the int id. The index keeps apart the pieces made in one loop,
            // where the time can repeat. Example: user 7, goods 200, index 2 hashes
            // "7-200-<timestamp>-2".
            return (player.UserID.ToString() + "-" + goodsID.ToString() + "-" + GetTime().ToString("yyyyMMddHHmmssfff") + "-" + index.ToString()).GetHashCode();
        }

        #endregion

        #region 背包

        /// <summary>
        /// The bag goods of one bag class; an empty class names the whole bag.
        /// </summary>
        public void OnRequestBagGoods(string bagClass, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;
            PtBagGoodsList list = new PtBagGoodsList();
            if (player.BagGoodsList != null)
            {
                // The keys are sorted so the client gets the bag in goods id order.
                ArrayList ids = new ArrayList(player.BagGoodsList.Keys);
                ids.Sort();
                foreach (int goodsID in ids)
                {
                    PlayerBagGoodsInfo bagGoods = (PlayerBagGoodsInfo)player.BagGoodsList[goodsID];
                    // With a class filter, entries whose goods definition is missing are left out;
                    // with no filter every entry is sent.
                    if (string.IsNullOrEmpty(bagClass) || (bagGoods.Goods != null && bagGoods.Goods.BagClass == bagClass))
                        list.Add(ConvertBagGoodsInfo(bagGoods));
                }
            }
            SvSendMsg(sessionID, MallCallback.SendCallback.OnSendBagGoods(bagClass, list));
        }

        /// <summary>
        /// Sends every bag equipment in unique id order; there is no class filter.
        /// </summary>
        public void OnRequestBagEquip(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null)
                return;
            PtBagEquipList list = new PtBagEquipList();
            if (player.BagEquipList != null)
            {
                ArrayList ids = new ArrayList(player.BagEquipList.Keys);
                ids.Sort();
                foreach (int equipUniqueID in ids)
                    list.Add(ConvertBagEquipInfo((PlayerBagEquipInfo)player.BagEquipList[equipUniqueID]));
            }
            SvSendMsg(sessionID, MallCallback.SendCallback.OnSendBagEquip(list));
        }

        /// <summary>
        /// A bag equipment as the client sees it; the same layout as an equipment on a general.
        /// </summary>
        private PtBagEquipInfo ConvertBagEquipInfo(EquipBaseInfo equip)
        {
            PtBagEquipInfo pt = new PtBagEquipInfo();
            pt.EquipUniqueID = equip.EquipUniqueID;
            pt.GoodsID = equip.GoodsID;
            // Part, quality, profession type, need level and forge level are cast to byte for the
            // wire, keeping only their low eight bits.
            pt.EquipPart = (byte)equip.EquipPart;
            pt.EquipQuality = (byte)equip.EquipQuality;
            pt.EquipProfessionType = (byte)equip.EquipProfessionType;
            pt.EquipNeedLevel = (byte)equip.EquipNeedLevel;
            pt.ForgeLevel = (byte)equip.ForgeLevel;
            pt.Endure = equip.Endure;
            pt.CurrMaxEndure = equip.CurrMaxEndure;
            pt.EquipEndure = equip.EquipEndure;
            // Effect texts come from Data20 of the equipment's goods and of each hole gem, and
            // from Data19 and Data20 of the suit; a missing definition gives an empty string.
            pt.EquipEffect = equip.Goods != null ? equip.Goods.Data20 : "";
            // Improve slots 1 to 5 are read through GetImprove straight into the matching pairs of
            // out fields.
            equip.GetImprove(1, out pt.ImproveObj1, out pt.ImproveVal1);
            equip.GetImprove(2, out pt.ImproveObj2, out pt.ImproveVal2);
            equip.GetImprove(3, out pt.ImproveObj3, out pt.ImproveVal3);
            equip.GetImprove(4, out pt.ImproveObj4, out pt.ImproveVal4);
            equip.GetImprove(5, out pt.ImproveObj5, out pt.ImproveVal5);
            pt.CurrHoleNum = (byte)equip.CurrHoleNum;
            pt.HoleGem1 = equip.HoleGem1;
            pt.HoleGemEffect1 = equip.HoleGemGoods1 != null ? equip.HoleGemGoods1.Data20 : "";
            pt.HoleGem2 = equip.HoleGem2;
            pt.HoleGemEffect2 = equip.HoleGemGoods2 != null ? equip.HoleGemGoods2.Data20 : "";
            pt.HoleGem3 = equip.HoleGem3;
            pt.HoleGemEffect3 = equip.HoleGemGoods3 != null ? equip.HoleGemGoods3.Data20 : "";
            // A piece outside any suit is sent with SuitID 0 and empty suit effects.
            GoodsInfo suit = equip.EquipSuit;
            pt.SuitID = suit != null ? suit.GoodsID : 0;
            pt.SuitEffect1 = suit != null ? suit.Data19 : "";
            pt.SuitEffect2 = suit != null ? suit.Data20 : "";
            // The tie flag is copied unchanged.
            pt.IsTie = equip.isTie;
            return pt;
        }

        /// <summary>
        /// The effects running now (no time limit = expire time 1900-01-01); Describe carries the
        /// target of an effect bound to one general.
        /// </summary>
        public void OnRequestCumulateEffect(short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PtCumulateEffectList list = new PtCumulateEffectList();
            if (player.Emperor.CumulateEffectList != null)
            {
                // The time is read once so every effect is judged against the same moment.
                DateTime now = GetTime();
                foreach (PlayerCumulateEffectInfo effect in player.Emperor.CumulateEffectList.Values)
                {
                    // An effect expires at or before now unless its time carries the 1900-01-01
                    // mark. Unlike the mall check, a time exactly equal to now counts as expired
                    // here.
                    if (effect.ExpireTime <= now && effect.ExpireTime > Convert.ToDateTime("1900-01-01"))
                        continue;
                    PtCumulateEffectInfo pt = new PtCumulateEffectInfo();
                    pt.GroupID = effect.GroupID;
                    // A missing group gives an empty group name; expire times go out as text.
                    pt.GroupName = effect.CumulateGroup != null ? effect.CumulateGroup.GroupName : "";
                    pt.ExpireTime = effect.ExpireTime.ToString("yyyy-MM-dd HH:mm:ss");
                    pt.Describe = effect.Target;
                    list.Add(pt);
                }
            }
            SvSendMsg(sessionID, MallCallback.SendCallback.OnSendCumulateEffect(list));
        }

        /// <summary>
        /// 使用背包物品: goods the bag uses directly (UseType DirectUser) that start an effect of the
        /// emperor (GroupID), open a package or open an equipment chest. Spell cards go through
        /// OnUseTheurgy, the other goods (a general's effect among them) through the requests that
        /// name their target.
        /// </summary>
        public void OnUseBagGoods(int goodsID, int cityID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // The city is checked before the bag goods, so a bad city id reports code 10 even when
            // the goods are missing too.
            PlayerCityInfo city = player.Emperor.GetCity(cityID);
            PlayerBagGoodsInfo bagGoods = player.GetBagGoods(goodsID);
            ErrInfo err = new ErrInfo();
            if (city == null)
            {
                err.ErrCode = 10;
                err.ErrMsg = StringConfig.Instance.GetString("252");
            }
            else if (bagGoods == null || bagGoods.Goods == null)
            {
                err.ErrCode = 1;
                err.ErrMsg = StringConfig.Instance.GetString("413");
            }
            else if (bagGoods.Goods.UseType != EnumGoodsUseType.DirectUser || TheurgyManager.Instance.IsTheurgyCard(goodsID)
                || bagGoods.Goods.GoodsClass == EnumGoodsClass.GeneralAdd || !(bagGoods.Goods.GroupID > 0 || bagGoods.Goods.GoodsClass == EnumGoodsClass.Package || bagGoods.Goods.GoodsClass == EnumGoodsClass.EquipChest))
            {
                // GeneralAdd goods are refused here even when they have a GroupID. Code 11 covers
                // every goods this request does not use: those not directly usable, spell cards,
                // general adds, and those with no GroupID that are neither package nor equipment
                // chest.
                err.ErrCode = 11;
                err.ErrMsg = StringConfig.Instance.GetString("415");
            }
            else
                err = player.AsyncConsumeBagGoods(goodsID, 1, 0, cityID.ToString(), false,
                    new PlayerInfo.OnConsumeBagGoodsCallbackAsync(OnUseBagGoodsConsumed), new object[] { player, city, bagGoods.Goods });
            // err is either a local failure or the code AsyncConsumeBagGoods gave back at once,
            // with mode 0 and the city id as text; on 0 the consume has been queued and
            // OnUseBagGoodsConsumed answers.
            if (err.ErrCode != 0)
                SvSendMsg(sessionID, MallCallback.SendCallback.OnUseBagGoodsFail(err.ErrCode, err.ErrMsg, goodsID, cityID));
        }

        /// <summary>
        /// callbackParams come from OnUseBagGoods in the order player, city, goods. The flag given
        /// by the consume is passed on to every receipt made while opening.
        /// </summary>
        private void OnUseBagGoodsConsumed(DbAccessItem item, object[] callbackParams, bool giftCertificateBuyed)
        {
            PlayerInfo player = (PlayerInfo)callbackParams[0];
            PlayerCityInfo city = (PlayerCityInfo)callbackParams[1];
            GoodsInfo goods = (GoodsInfo)callbackParams[2];
            // A failed consume is answered with the database's code and message, and nothing is
            // received.
            if (item.Result.ErrCode != 0)
            {
                SvSendMsg(player.SessionID, MallCallback.SendCallback.OnUseBagGoodsFail(item.Result.ErrCode, item.Result.ErrMsg, goods.GoodsID, city.CityID));
                return;
            }

            PtBagEquipList equipList = new PtBagEquipList();
            PtBagGoodsList goodsList = new PtBagGoodsList();
            // A package gives Data2 of the goods named by Data1, parsed as numbers; missing goods
            // or a count of 0 or less give nothing.
            if (goods.GoodsClass == EnumGoodsClass.Package)
                ReceiptOpenedGoods(player, GoodsManager.Instance.GetGoods(HTBaseFunc.StringToInt32(goods.Data1)), HTBaseFunc.StringToInt32(goods.Data2), giftCertificateBuyed, equipList, goodsList);
            else if (goods.GoodsClass == EnumGoodsClass.EquipChest)
            {
                // Data6 is the roll base; Data7..Data16 are "ListID=start,end": the list whose
                // range holds the roll is given.
                int roll = _rdm.Next(1, HTBaseFunc.StringToInt32("0" + goods.Data6) + 1);
                string[] lists = new string[] { goods.Data7, goods.Data8, goods.Data9, goods.Data10, goods.Data11, goods.Data12, goods.Data13, goods.Data14, goods.Data15, goods.Data16 };
                // Fields are tried from Data7 to Data16, empty ones skipped, and the first whose
                // inclusive range holds the roll is opened. The loop stops there even if that list
                // id has no entries, so at most one list is given; a roll outside every range
                // gives nothing, though the chest has been consumed.
                foreach (string list in lists)
                {
                    if (list == "")
                        continue;
                    string range = HTBaseFunc.DepartStr(list, "=", 1);
                    if (roll < HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(range, ",", 0)) || roll > HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(range, ",", 1)))
                        continue;
                    // Each entry of the chosen list gives its goods and count through
                    // ReceiptOpenedGoods.
                    ArrayList chestList = GoodsChestListInfoManager.Instance.GetItem(HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(list, "=", 0)));
                    if (chestList != null)
                        foreach (GoodsChestListInfo chestGoods in chestList)
                            ReceiptOpenedGoods(player, chestGoods.Goods, chestGoods.Num, giftCertificateBuyed, equipList, goodsList);
                    break;
                }
            }

            // Index 2 of the consume item's FinishParams is read as the effect's expire time and
            // index 4 as an int sent in the reply. An expire time at or before 1900-01-01 is sent
            // as an empty string.
            DateTime expireTime = (DateTime)item.FinishParams[2];
            SvSendMsg(player.SessionID, MallCallback.SendCallback.OnUseBagGoodsOK(goods.GoodsID, city.CityID, (int)item.FinishParams[4],
                expireTime > Convert.ToDateTime("1900-01-01") ? expireTime.ToString("yyyy-MM-dd HH:mm:ss") : "", equipList, goodsList, player.Emperor.Vip()));
        }

        /// <summary>
        /// Puts what a package or a chest holds into the bag (receipt mode 4, 开启宝箱) and lists it
        /// for the reply.
        /// </summary>
        private void ReceiptOpenedGoods(PlayerInfo player, GoodsInfo goods, int num, bool giftCertificateBuyed, PtBagEquipList equipList, PtBagGoodsList goodsList)
        {
            // Missing goods or a count of 0 or less add nothing, so a package or chest with bad
            // data answers with empty lists.
            if (goods == null || num <= 0)
                return;
            if (goods.GoodsClass == EnumGoodsClass.Equip)
            {
                // Equipment is received piece by piece with mode 4, and a piece is listed only
                // when its receipt gave back code 0.
                for (int i = 0; i < num; i++)
                {
                    PlayerBagEquipInfo bagEquip;
                    if (player.AsyncReceiptBagEquip(goods.GoodsID, NewEquipUniqueID(player, goods.GoodsID, i), giftCertificateBuyed, 0, 4, out bagEquip, true).ErrCode == 0)
                        equipList.Add(ConvertBagEquipInfo(bagEquip));
                }
            }
            else if (player.AsyncReceiptBagGoods(goods.GoodsID, num, giftCertificateBuyed, 4, true).ErrCode == 0)
            {
                // Other goods are received as one stack with mode 4; the reply entry carries only
                // bag class, id and count.
                PtBagGoodsInfo pt = new PtBagGoodsInfo();
                pt.BagClass = goods.BagClass;
                pt.GoodsID = goods.GoodsID;
                pt.Num = num;
                goodsList.Add(pt);
            }
        }

        /// <summary>
        /// 回收物品: the goods go back to the system for BackPrice gold each, paid into the city
        /// (xsp_ConsumeBagGoods mode 3 adds it to the city's row).
        /// </summary>
        public void OnReclaimGoods(int goodsID, int reclaimNum, int cityID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // The city is checked first, then the goods definition, then the count; the first
            // failure sets the code.
            PlayerCityInfo city = player.Emperor.GetCity(cityID);
            GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsID);
            ErrInfo err = new ErrInfo();
            if (city == null)
            {
                err.ErrCode = 10;
                err.ErrMsg = StringConfig.Instance.GetString("252");
            }
            else if (goods == null || goods.BackPrice <= 0)
            {
                // Goods with no positive BackPrice cannot be reclaimed; unknown goods get the same
                // code 11.
                err.ErrCode = 11;
                err.ErrMsg = StringConfig.Instance.GetString("413");
            }
            else if (reclaimNum <= 0)
            {
                err.ErrCode = 2;
                err.ErrMsg = StringConfig.Instance.GetString("414");
            }
            else
                err = player.AsyncConsumeBagGoods(goodsID, reclaimNum, 3, cityID.ToString(), false,
                    new PlayerInfo.OnConsumeBagGoodsCallbackAsync(OnReclaimGoodsConsumed), new object[] { player, city, goods, reclaimNum });
            // On success the consume was queued with mode 3, the count and the city id as text,
            // and OnReclaimGoodsConsumed answers.
            if (err.ErrCode != 0)
                SvSendMsg(sessionID, MallCallback.SendCallback.OnReclaimGoodsFail(err.ErrCode, err.ErrMsg, goodsID, reclaimNum, cityID));
        }

        private void OnReclaimGoodsConsumed(DbAccessItem item, object[] callbackParams, bool giftCertificateBuyed)
        {
            PlayerInfo player = (PlayerInfo)callbackParams[0];
            PlayerCityInfo city = (PlayerCityInfo)callbackParams[1];
            GoodsInfo goods = (GoodsInfo)callbackParams[2];
            int reclaimNum = (int)callbackParams[3];
            if (item.Result.ErrCode != 0)
            {
                SvSendMsg(player.SessionID, MallCallback.SendCallback.OnReclaimGoodsFail(item.Result.ErrCode, item.Result.ErrMsg, goods.GoodsID, reclaimNum, city.CityID));
                return;
            }
            // Gold is added to the cached city only after the database reports success. Example:
            // BackPrice 20 and 5 reclaimed add 100 gold.
            int addGold = goods.BackPrice * reclaimNum;
            city.BaseInfo.Gold += addGold;
            SvSendMsg(player.SessionID, MallCallback.SendCallback.OnReclaimGoodsOK(goods.GoodsID, reclaimNum, city.CityID, addGold));
        }

        /// <summary>
        /// 回收装备: as goods, one piece at a time (xsp_ConsumeBagEquip mode 3).
        /// </summary>
        public void OnReclaimEquip(int equipUniqueID, int cityID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = player.Emperor.GetCity(cityID);
            // The equipment is looked up by unique id in the player's bag.
            PlayerBagEquipInfo equip = player.GetBagEquip(equipUniqueID);
            ErrInfo err = new ErrInfo();
            if (city == null)
            {
                err.ErrCode = 10;
                err.ErrMsg = StringConfig.Instance.GetString("252");
            }
            else if (equip == null)
            {
                err.ErrCode = 1;
                err.ErrMsg = StringConfig.Instance.GetString("418");
            }
            else if (equip.Goods == null || equip.Goods.BackPrice <= 0)
            {
                // Equipment without goods data or with no positive BackPrice gets code 11 but the
                // same text as a missing piece.
                err.ErrCode = 11;
                err.ErrMsg = StringConfig.Instance.GetString("418");
            }
            else
                err = player.AsyncConsumeBagEquip(equipUniqueID, 3, cityID.ToString(), false,
                    new PlayerInfo.OnConsumeBagEquipCallbackAsync(OnReclaimEquipConsumed), new object[] { player, city, equip });
            // On success the consume was queued with mode 3 and the city id as text, and
            // OnReclaimEquipConsumed answers.
            if (err.ErrCode != 0)
                SvSendMsg(sessionID, MallCallback.SendCallback.OnReclaimEquipFail(err.ErrCode, err.ErrMsg, equipUniqueID, cityID));
        }

        private void OnReclaimEquipConsumed(DbAccessItem item, object[] callbackParams)
        {
            PlayerInfo player = (PlayerInfo)callbackParams[0];
            PlayerCityInfo city = (PlayerCityInfo)callbackParams[1];
            PlayerBagEquipInfo equip = (PlayerBagEquipInfo)callbackParams[2];
            if (item.Result.ErrCode != 0)
            {
                SvSendMsg(player.SessionID, MallCallback.SendCallback.OnReclaimEquipFail(item.Result.ErrCode, item.Result.ErrMsg, equip.EquipUniqueID, city.CityID));
                return;
            }
            // One piece pays exactly its goods' BackPrice into the cached city.
            city.BaseInfo.Gold += equip.Goods.BackPrice;
            SvSendMsg(player.SessionID, MallCallback.SendCallback.OnReclaimEquipOK(equip.EquipUniqueID, city.CityID, equip.Goods.BackPrice));
        }

        /// <summary>
        /// 寻城: a crystal (4951) tells where the cities of the named emperor stand; the positions
        /// come to the player as a letter.
        /// </summary>
        public void OnRequestCityPos(string TagetName, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // An empty name skips the lookup; an unknown name or an NPC emperor gives code 10 and
            // no crystal is used.
            EmperorInfo target = string.IsNullOrEmpty(TagetName) ? null : EmperorManager.Instance.GetEmperor(TagetName);
            ErrInfo err = new ErrInfo();
            if (target == null || target.IsNPC)
            {
                err.ErrCode = 10;
                err.ErrMsg = StringConfig.Instance.GetString("6009");
            }
            else
                err = player.AsyncConsumeBagGoods(CityPosGoodsID, 1, 0, TagetName, false,
                    new PlayerInfo.OnConsumeBagGoodsCallbackAsync(OnRequestCityPosConsumed), new object[] { player, target });
            // The crystal is consumed with the target's name as the consume's text; the positions
            // are sent only after the consume has succeeded.
            if (err.ErrCode != 0)
                SvSendMsg(sessionID, MallCallback.SendCallback.OnRequestCityPosFailed(TagetName, CityPosGoodsID, err.ErrCode, err.ErrMsg));
        }

        private void OnRequestCityPosConsumed(DbAccessItem item, object[] callbackParams, bool giftCertificateBuyed)
        {
            // callbackParams come from OnRequestCityPos in the order player, target.
            PlayerInfo player = (PlayerInfo)callbackParams[0];
            EmperorInfo target = (EmperorInfo)callbackParams[1];
            if (item.Result.ErrCode != 0)
            {
                SvSendMsg(player.SessionID, MallCallback.SendCallback.OnRequestCityPosFailed(target.EmperorName, CityPosGoodsID, item.Result.ErrCode, item.Result.ErrMsg));
                return;
            }
            // One line per city, written as name(x,y) and a newline. Example: a city named Q at
            // 12,34 adds "Q(12,34)". With no cities the letter is sent with empty content.
            System.Text.StringBuilder content = new System.Text.StringBuilder();
            if (target.CityList != null)
                foreach (PlayerCityInfo city in target.CityList.Values)
                    content.AppendFormat("{0}({1},{2})\n", city.CityName, city.Position.X, city.Position.Y);
            Letter letter = new Letter();
            // SenderId 0 and an empty sender name; the letter goes to the player's own emperor,
            // titled with the target's name.
            letter.SenderId = 0;
            letter.Sender = "";
            letter.ReceiverId = player.UserID;
            letter.Receiver = player.Emperor.EmperorName;
            letter.Type = 2;
            letter.Time = GetTime();
            letter.Status = (int)MailProtocolServer.EnumLetterStatus.LETTER_STATUS_NOT_READ;
            letter.Fee = 0;
            letter.SysId = 0;
            letter.Title = target.EmperorName;
            letter.Content = content.ToString();
            // Send's outcome is not inspected; the success reply follows it.
            Singleton<Mail>.Instance.Send(letter);
            SvSendMsg(player.SessionID, MallCallback.SendCallback.OnRequestCityPosSucceed(target.EmperorName, CityPosGoodsID));
        }

        #endregion

        #region 迁城

        /// <summary>
        /// 迁城 to a free flat tile of the named area (any area when empty), for a 4908.
        /// </summary>
        public void OnMoveCity(int cityID, string area, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // A null city is left for CheckMoveCity to report.
            PlayerCityInfo city = player.Emperor.GetCity(cityID);
            MapFieldInfo newField = null;
            // The area and the tile are looked at only when the city, its state, its armies and
            // the bag goods pass CheckMoveCity.
            ErrInfo err = CheckMoveCity(player, city, MoveCityGoodsID);
            if (err.ErrCode == 0)
            {
                // A named area must exist (code 12). A random empty flat field is then drawn from
                // that area, or from any area when the name is empty (code 13 if none is found).
                if (!string.IsNullOrEmpty(area) && MapManager.Instance.GetArea(area) == null)
                {
                    err.ErrCode = 12;
                    err.ErrMsg = StringConfig.Instance.GetString("55");
                }
                else if ((newField = MapManager.Instance.GetEmptyFlatFieldRandom(area)) == null)
                {
                    err.ErrCode = 13;
                    err.ErrMsg = StringConfig.Instance.GetString("55");
                }
                else
                    err = StartMoveCity(player, city, newField, MoveCityGoodsID, false);
            }
            if (err.ErrCode != 0)
                SvSendMsg(sessionID, MallCallback.SendCallback.OnMoveCityFail(err.ErrCode, err.ErrMsg, cityID));
        }

        /// <summary>
        /// 指定迁城 to a free flat tile at posX/posY, for a 4909. The tile the city leaves stays
        /// locked against hostile marches from it for Data2 hours of the 4909 (ArmyManager checks
        /// the "AdvanceMoveCity-cityID" operation).
        /// </summary>
        public void OnAdvanceMoveCity(int cityID, int posX, int posY, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = player.Emperor.GetCity(cityID);
            // The tile is fetched before the checks, but it is judged only after they pass.
            MapFieldInfo newField = MapManager.Instance.GetField(new MapPosInfo(posX, posY));
            ErrInfo err = CheckMoveCity(player, city, AdvanceMoveCityGoodsID);
            if (err.ErrCode == 0)
            {
                // A position off the map gives 12. A tile that is not flat, has a positive
                // OwnerID, has a city, an elfland, a point or a mountain gives 13; a tile reserved
                // by a pending move already has its OwnerID set, so it is refused too.
                if (newField == null)
                {
                    err.ErrCode = 12;
                    err.ErrMsg = StringConfig.Instance.GetString("55");
                }
                else if (newField.FieldType != EnumMapFieldType.Flat || newField.OwnerID > 0 || newField.HasBuildCity
                    || newField.ElflandID > 0 || newField.PointID > 0 || newField.bMountain)
                {
                    err.ErrCode = 13;
                    err.ErrMsg = StringConfig.Instance.GetString("55");
                }
                else
                    err = StartMoveCity(player, city, newField, AdvanceMoveCityGoodsID, true);
            }
            if (err.ErrCode != 0)
                SvSendMsg(sessionID, MallCallback.SendCallback.OnAdvanceMoveCityFail(err.ErrCode, err.ErrMsg, cityID));
        }

        private ErrInfo CheckMoveCity(PlayerInfo player, PlayerCityInfo city, int goodsID)
        {
            ErrInfo err = new ErrInfo();
            // The bag goods are fetched before the checks; a count of 0 or less counts as not
            // having the goods.
            PlayerBagGoodsInfo bagGoods = player.GetBagGoods(goodsID);
            if (city == null)
            {
                err.ErrCode = 10;
                err.ErrMsg = StringConfig.Instance.GetString("252");
            }
            else if (city.State != 0)
            {
                err.ErrCode = 11;
                err.ErrMsg = StringConfig.Instance.GetString("98");
            }
            else if (ArmyManager.Instance.GetGoWarArmyList(city).Count > 0 || ArmyManager.Instance.GetSpyArmyList(city).Count > 0)
            {
                // Armies out of the city come home to its tile.
                err.ErrCode = 14;
                // The checks run in the order city, city state, armies, bag goods, so a city with
                // armies out reports 14 even when the goods are missing too.
                err.ErrMsg = StringConfig.Instance.GetString("70");
            }
            else if (bagGoods == null || bagGoods.Num <= 0)
            {
                err.ErrCode = 1;
                err.ErrMsg = StringConfig.Instance.GetString("413");
            }
            return err;
        }

        /// <summary>
        /// The new tile is held for the city (its owner set) while the goods are consumed; the
        /// move is made when the consume has been saved, and the tile let go if it failed.
        /// </summary>
        private ErrInfo StartMoveCity(PlayerInfo player, PlayerCityInfo city, MapFieldInfo newField, int goodsID, bool advance)
        {
            // OwnerID is set first, so the tile looks taken to other move requests while the
            // consume is pending.
            newField.OwnerID = player.UserID;
            ErrInfo err = player.AsyncConsumeBagGoods(goodsID, 1, 0, city.CityID.ToString(), false,
                new PlayerInfo.OnConsumeBagGoodsCallbackAsync(OnMoveCityConsumed), new object[] { player, city, newField, goodsID, advance });
            // If the consume could not even be queued, the reservation is released at once; a
            // later failure is released in OnMoveCityConsumed.
            if (err.ErrCode != 0)
                newField.OwnerID = 0;
            return err;
        }

        private void OnMoveCityConsumed(DbAccessItem item, object[] callbackParams, bool giftCertificateBuyed)
        {
            // callbackParams come from StartMoveCity in the order player, city, new field, goods
            // id, advance flag.
            PlayerInfo player = (PlayerInfo)callbackParams[0];
            PlayerCityInfo city = (PlayerCityInfo)callbackParams[1];
            MapFieldInfo newField = (MapFieldInfo)callbackParams[2];
            int goodsID = (int)callbackParams[3];
            bool advance = (bool)callbackParams[4];
            if (item.Result.ErrCode != 0)
            {
                // A failed consume frees the reserved tile, and the fail reply matches the kind of
                // move asked for.
                newField.OwnerID = 0;
                SvSendMsg(player.SessionID, advance ? MallCallback.SendCallback.OnAdvanceMoveCityFail(item.Result.ErrCode, item.Result.ErrMsg, city.CityID)
                    : MallCallback.SendCallback.OnMoveCityFail(item.Result.ErrCode, item.Result.ErrMsg, city.CityID));
                return;
            }

            EmperorInfo emperor = player.Emperor;
            DateTime now = GetTime();
            // The old tile is found from the city's position before ChangeCityPos moves it.
            MapFieldInfo oldField = MapManager.Instance.GetField(city.Position);
            // The new tile takes the city's and the emperor's display data; its OwnerID already
            // holds the user id from the reservation.
            newField.CityID = city.CityID;
            newField.HasBuildCity = true;
            newField.CityType = city.CityType;
            newField.IsMainCity = city.IsMainCity;
            newField.TakeTime = city.TakeTime;
            newField.IsNPC = false;
            newField.CityName = city.CityName;
            newField.CityOfficialLevel = city.BaseInfo.OfficialLevel;
            newField.EmperorName = emperor.EmperorName;
            newField.EmperorGender = emperor.Gender;
            newField.Reputation = emperor.Reputation;
            newField.FlagName = emperor.FlagName;
            newField.League = emperor.League;
            // The laird user, laird city, feud name and enslave time move from the old tile to the
            // new one. The old tile is then cleared, with its TakeTime set to now; if no old tile
            // is found, these fields on the new tile stay as they were.
            if (oldField != null)
            {
                newField.LairdUserID = oldField.LairdUserID;
                newField.LairdCityID = oldField.LairdCityID;
                newField.FeudName = oldField.FeudName;
                newField.EnslaveTime = oldField.EnslaveTime;
                oldField.OwnerID = 0;
                oldField.CityID = 0;
                oldField.HasBuildCity = false;
                oldField.IsMainCity = false;
                oldField.CityName = "";
                oldField.EmperorName = "";
                oldField.LairdUserID = 0;
                oldField.LairdCityID = 0;
                oldField.FeudName = "";
                oldField.TakeTime = now;
            }
            // The city takes the new tile's geography, then its position changes.
            city.Geography = newField.Geography;
            city.ChangeCityPos(newField.MapPos);
            // 新址上的驻军返回
            ArmyManager.Instance.DismissFieldArmy(newField);

            // The save carries player, city, new tile, goods id and count 1. Its finish only logs
            // a failure, so the move in memory stays as made.
            DbAccessItem saveItem = DbAccessItemGen.Instance.GenSaveMoveCityItem(player, city, newField, goodsID, 1,
                new DbAccessItem.OnFinishAsync(OnSaveMoveCityFinish), new object[] { city }, true);
            DbAccessPool.MainDbAccess.Push(saveItem);
            // Only a move to a chosen tile records the operation, with the time as yyyy-MM-dd
            // HH:mm:ss text; a random move records nothing.
            if (advance)
                OperateManager.Instance.AddOperate(player.UserID, "AdvanceMoveCity-" + city.CityID.ToString(), "AdvanceMoveCity", now.ToString("yyyy-MM-dd HH:mm:ss"));

            // Both kinds of move answer with OnMoveCityOK; a missing old tile is sent as an empty
            // field info.
            SvSendMsg(player.SessionID, MallCallback.SendCallback.OnMoveCityOK(city.CityID, goodsID, 1,
                oldField != null ? ConvertMapFieldInfo(oldField, emperor) : new PtMapFieldInfo(), ConvertMapFieldInfo(newField, emperor)));
        }

        /// <summary>
        /// Only logs a failed save; the client has already had its reply.
        /// </summary>
        private void OnSaveMoveCityFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveMoveCity Fail : CityID = {0}, ErrCode = {1}, ErrMsg = {2}.", city.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        #endregion

        #region 秘术

        /// <summary>
        /// Whether spells can work on the city at XPos/YPos: the spell states its emperor is under
        /// now (TheurgyManager.GetCityTheurgyList), or the failure when no city stands there.
        /// </summary>
        public void OnClickTheurgyButton(int XPos, int YPos, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            MapFieldInfo field = MapManager.Instance.GetField(new MapPosInfo(XPos, YPos));
            // A tile counts as a city only when HasBuildCity is set and OwnerID is positive;
            // otherwise the spell fail message goes out with code 6.
            if (field == null || !field.HasBuildCity || field.OwnerID <= 0)
            {
                SvSendMsg(sessionID, MallCallback.SendCallback.OnUseTheurgyFailed(6, StringConfig.Instance.GetString("6013")));
                return;
            }
            PtIntList list = new PtIntList();
            // The states are asked for by the owner's user id alone, so every city of that emperor
            // gets the same list; the city id is sent with it.
            foreach (int state in TheurgyManager.Instance.GetCityTheurgyList(field.OwnerID))
                list.Add(state);
            SvSendMsg(sessionID, MallCallback.SendCallback.OnSendCityState(field.OwnerID, field.CityID, list));
        }

        /// <summary>
        /// 执行秘术 with the card of the spell (the spell id is its goods id): TheurgyManager casts
        /// it from selfCityID by the general on the city at XPos/YPos; the card is used up when the
        /// cast worked.
        /// </summary>
        public void OnUseTheurgy(int theurgyID, int selfCityID, string general, int XPos, int YPos, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            MapFieldInfo field = MapManager.Instance.GetField(new MapPosInfo(XPos, YPos));
            PlayerBagGoodsInfo card = player.GetBagGoods(theurgyID);
            ErrInfo err = new ErrInfo();
            // The checks run in the order spell card, card in the bag, target city, and the first
            // failure sets the code.
            if (!TheurgyManager.Instance.IsTheurgyCard(theurgyID))
            {
                err.ErrCode = 2;
                err.ErrMsg = StringConfig.Instance.GetString("6010");
            }
            else if (card == null || card.Num <= 0)
            {
                err.ErrCode = 10;
                err.ErrMsg = StringConfig.Instance.GetString("413");
            }
            else if (field == null || !field.HasBuildCity || field.OwnerID <= 0)
            {
                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("6013");
            }
            else
            {
                // The spell is cast before the card is consumed; the consume runs only when the
                // cast gave code 0, with no callback and its last flag true.
                err = TheurgyManager.Instance.PerformTheurgy(theurgyID, player.UserID, selfCityID, general, field.OwnerID, field.CityID, false);
                if (err.ErrCode == 0)
                    err = player.AsyncConsumeBagGoods(theurgyID, 1, 0, field.CityID.ToString(), true);
            }
            if (err.ErrCode != 0)
            {
                SvSendMsg(sessionID, MallCallback.SendCallback.OnUseTheurgyFailed(err.ErrCode, err.ErrMsg));
                return;
            }
            // Success is sent without waiting for the consume to be saved.
            SvSendMsg(sessionID, MallCallback.SendCallback.OnUseTheurgySucceed(theurgyID));
        }

        /// <summary>
        /// The spells running on the city at XPos/YPos, as the player's current city sees them.
        /// </summary>
        public void OnGetCityTheurgyState(int XPos, int YPos, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            MapFieldInfo field = MapManager.Instance.GetField(new MapPosInfo(XPos, YPos));
            if (field == null || !field.HasBuildCity || field.OwnerID <= 0)
            {
                SvSendMsg(sessionID, MallCallback.SendCallback.OnUseTheurgyFailed(6, StringConfig.Instance.GetString("6013")));
                return;
            }
            // Unlike the button handler, this asks per city and also passes the asker's user id
            // and current city id, or 0 when there is none.
            PlayerCityInfo current = player.Emperor.CurrentCity;
            PtIntList list = new PtIntList();
            foreach (int state in TheurgyManager.Instance.GetCityTheurgyStateList(field.OwnerID, field.CityID, player.UserID, current != null ? current.CityID : 0))
                list.Add(state);
            SvSendMsg(sessionID, MallCallback.SendCallback.OnSendCityState(field.OwnerID, field.CityID, list));
        }

        #endregion

        #region 拍卖行

        /// <summary>
        /// One page (pageNum, from 0) of MaxIndex listings of a type (EnumPtBourseType), narrowed
        /// by name, goods type, level range, quality and part; the reply carries the page and the
        /// number of pages.
        /// </summary>
        public void OnRequestMerchandiseList(int type, int cityID, int pageNum, int MaxIndex, string Name, int GoodsType, int LowLevel, int HightLevel, int Quality, int Pos, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // The request must name one of the player's own cities (code 1).
            if (player.Emperor.GetCity(cityID) == null)
            {
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestMerchandiseListFail(cityID, 1));
                return;
            }
            // type must lie between goods and general in EnumPtBourseType; a negative pageNum or a
            // MaxIndex of 0 or less also gives code 2.
            if (type < (int)EnumPtBourseType.goods || type > (int)EnumPtBourseType.general || pageNum < 0 || MaxIndex <= 0)
            {
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestMerchandiseListFail(cityID, 2));
                return;
            }
            int pageSum = 0;
            int count = 0;
            // A null name is passed as empty. The manager fills pageSum and count through ref;
            // only pageSum is sent.
            ArrayList ids = BourseManager.Instance.GetTypeList(type, pageNum, MaxIndex, Name ?? "", GoodsType, LowLevel, HightLevel, Quality, Pos, ref pageSum, ref count, player);
            PtMerchandiseList list = new PtMerchandiseList();
            // The ids are bourse ids; any listing that has vanished between the two calls is
            // skipped.
            foreach (int bourseID in ids)
            {
                Merchandise m = BourseManager.Instance.GetMerchandiseInfo(bourseID);
                if (m != null)
                    list.Add(BourseManager.Instance.ConvertMerchandise(m));
            }
            SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestMerchandiseListOK(cityID, type, pageNum, pageSum, list));
        }

        /// <summary>
        /// The player's own listings, from the PosID-th on.
        /// </summary>
        public void OnRequestUserMerchandiseList(int cityID, int PosID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            if (player.Emperor.GetCity(cityID) == null || PosID < 0)
            {
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestUserMerchandiseListFail(cityID, PosID, 1));
                return;
            }
            // Listings from index PosID to the end are sent, and total is the whole count, so a
            // PosID past the end gives an empty list with the total. Example: 7 listings and PosID
            // 5 send entries 5 and 6 with total 7.
            ArrayList own = BourseManager.Instance.GetUserMerchandiseList(player.UserID);
            PtMerchandiseList list = new PtMerchandiseList();
            int total = own != null ? own.Count : 0;
            for (int i = PosID; i < total; i++)
                list.Add(BourseManager.Instance.ConvertMerchandise((Merchandise)own[i]));
            // PosID is sent twice, alongside the total.
            SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestUserMerchandiseListOK(cityID, PosID, total, PosID, list));
        }

        public void OnRequestBourseEquipInfo(int cityID, int bourseID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // Only the city id is checked against the player; any listing id can be viewed, and
            // the piece goes out in the bag equipment layout.
            BourseEquip equip = player.Emperor.GetCity(cityID) != null ? BourseManager.Instance.GetEquipInfo(bourseID) : null;
            if (equip == null || equip.equip == null)
            {
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestBourseEquipInfoFail(cityID, 1, bourseID));
                return;
            }
            SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestBourseEquipInfoOK(cityID, bourseID, ConvertBagEquipInfo(equip.equip)));
        }

        public void OnRequestBourseGeneralInfo(int cityID, int bourseID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            // The same rule holds for generals: the city must be the player's, and the listing may
            // belong to anyone.
            GeneralInfo general = player.Emperor.GetCity(cityID) != null ? BourseManager.Instance.GetGeneralInfo(bourseID) : null;
            if (general == null)
            {
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestBourseGeneralInfoFail(cityID, 1, bourseID));
                return;
            }
            SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestBourseGeneralInfoOK(cityID, bourseID, ConvertGeneralInfo(general)));
        }

        /// <summary>
        /// 挂单: puts bag goods (goodsID), a bag equipment (goodsID = its unique id) or an idle
        /// general (name) up for money, for waitTime hours (minutes when IsBourseSpeed is 1). The
        /// city pays the keeping fee (gold of Account*Tax); the tax comes off the price at the sale.
        /// At most UserBourseMaxNum listings a player.
        /// </summary>
        public void OnRequestSellMerchandise(int cityID, int type, int goodsID, string name, int num, int money, bool guildBuy, int waitTime, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            PlayerCityInfo city = player.Emperor.GetCity(cityID);
            ArrayList own = BourseManager.Instance.GetUserMerchandiseList(player.UserID);
            int taxGold = 0;
            int taxMoney = 0;
            // Checks in order: missing city 1; money, time or goods count not positive 2; too few
            // bag goods 3; tax not reckoned 3; listing limit reached 4; guild buy without a guild
            // 6; price not above the tax 7; then too little gold for the fee 5.
            int errCode = 0;
            if (city == null)
                errCode = 1;
            else if (money <= 0 || waitTime <= 0 || (type == (int)EnumPtBourseType.goods && num <= 0))
                errCode = 2;
            else if (type == (int)EnumPtBourseType.goods && (player.GetBagGoods(goodsID) == null || player.GetBagGoods(goodsID).Num < num))
                errCode = 3;
            else if (!AccountMerchandiseTax(player, type, goodsID, name, num, waitTime, money, ref taxGold, ref taxMoney))
                errCode = 3;
            else if (own != null && own.Count >= ConfigInfo.Instance.UserBourseMaxNum)
                errCode = 4;
            else if (guildBuy && Singleton<GuildTable>.Instance.GetUserGuild(player.UserID) == null)
                errCode = 6;
            else if (money <= taxMoney)
                errCode = 7;
            else
            {
                // RegularityCalc runs with the current time before the gold is compared, so the
                // fee is checked against the city as it leaves that call.
                player.Emperor.RegularityCalc(city, GetTime());
                if (city.BaseInfo.Gold < taxGold)
                    errCode = 5;
            }
            if (errCode != 0)
            {
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestSellMerchandiseFail(cityID, errCode, type, goodsID, name, num, money, waitTime));
                return;
            }

            // On the first sale after start the counter takes the highest key of
            // GetMerchandiseInfoList(0); with nothing loaded it stays 0 and the first id is 1.
            // Example: highest loaded 57 makes the next listing 58; the number is used even if
            // AddMerchandise refuses the listing.
            if (_lastBourseID == 0)
                foreach (int id in BourseManager.Instance.GetMerchandiseInfoList(0).Keys)
                    if (id > _lastBourseID)
                        _lastBourseID = id;
            Merchandise m = new Merchandise();
            m.bourseID = ++_lastBourseID;
            m.type = type;
            // A general listing carries the general's name and goods id 0, while an equipment
            // listing keeps the unique id in goodsID.
            m.goodsID = type == (int)EnumPtBourseType.general ? 0 : goodsID;
            m.generalName = type == (int)EnumPtBourseType.general ? name : "";
            m.name = name ?? "";
            m.bargainor = player.UserID;
            m.guildBuy = guildBuy;
            // Only goods listings carry a count; equipment and generals are always 1.
            m.num = type == (int)EnumPtBourseType.goods ? num : 1;
            m.money = money;
            m.tax = taxMoney;
            m.showTime = GetTime();
            m.waitTime = waitTime;
            m.timer = -1L;
            if (type == (int)EnumPtBourseType.general)
            {
                // A general listing records the general's level.
                GeneralInfo general = GeneralManager.Instance.GetGeneral(name);
                m.level = general.Level;
            }
            else if (type == (int)EnumPtBourseType.equipment)
            {
                // Equipment level, quality and part are parsed from Data5, Data2 and Data1 of its
                // goods, and the "0" prefix turns an empty field into 0; goods listings leave them
                // unset.
                GoodsInfo equipGoods = player.GetBagEquip(goodsID).Goods;
                m.level = HTBaseFunc.StringToInt32("0" + equipGoods.Data5);
                m.quality = HTBaseFunc.StringToInt32("0" + equipGoods.Data2);
                m.part = HTBaseFunc.StringToInt32("0" + equipGoods.Data1);
            }
            // If the manager refuses the listing the reply is code 3 and no fee is taken.
            if (!BourseManager.Instance.AddMerchandise(m, false))
            {
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestSellMerchandiseFail(cityID, 3, type, goodsID, name, num, money, waitTime));
                return;
            }

            // The fee comes off the cached gold only after the listing is in, then the city row is
            // saved; the save's finish only logs a failure.
            city.BaseInfo.Gold -= taxGold;
            DbAccessItem item = DbAccessItemGen.Instance.GenSaveCityInfoItem(city, new DbAccessItem.OnFinishAsync(OnSaveBourseFeeFinish), new object[] { city }, true);
            DbAccessPool.MainDbAccess.Push(item);
            SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestSellMerchandiseOK(cityID, BourseManager.Instance.ConvertMerchandise(m)));
        }

        private void OnSaveBourseFeeFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveBourseFee Fail : CityID = {0}, ErrCode = {1}, ErrMsg = {2}.", city.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        /// <summary>
        /// The keeping fee (gold) and the tax (money) of a listing as BourseManager reckons them;
        /// false for unknown goods, an equipment not in the bag, or a general not the player's
        /// or not idle.
        /// </summary>
        private bool AccountMerchandiseTax(PlayerInfo player, int type, int goodsID, string name, int num, int times, int money, ref int taxGold, ref int taxMoney)
        {
            // The price reaches only the goods reckoning; equipment and generals are taxed without
            // it.
            switch (type)
            {
                case (int)EnumPtBourseType.goods:
                    GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsID);
                    if (goods == null)
                        return false;
                    return BourseManager.Instance.AccountGoodsTax(goods, num, times, money, ref taxGold, ref taxMoney);
                case (int)EnumPtBourseType.equipment:
                    // The equipment is looked up by unique id in the bag, and what follows for a
                    // missing piece depends on AccountEquipTax.
                    return BourseManager.Instance.AccountEquipTax(player.GetBagEquip(goodsID), times, ref taxGold, ref taxMoney);
                case (int)EnumPtBourseType.general:
                    // A general must exist and belong to the player; any further condition rests
                    // with AccountGeneralTax.
                    GeneralInfo general = string.IsNullOrEmpty(name) ? null : GeneralManager.Instance.GetGeneral(name);
                    if (general == null || general.UserID != player.UserID)
                        return false;
                    return BourseManager.Instance.AccountGeneralTax(general, times, ref taxGold, ref taxMoney);
                default:
                    return false;
            }
        }

        public void OnRequestCancelSell(int cityID, int bourseID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            Merchandise m = BourseManager.Instance.GetMerchandiseInfo(bourseID);
            // Every failure shares code 1. CancelMerchandise runs only after the city, listing and
            // owner checks pass, because || stops at the first true operand.
            if (player.Emperor.GetCity(cityID) == null || m == null || m.bargainor != player.UserID
                || !BourseManager.Instance.CancelMerchandise(bourseID, false))
            {
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestCancelSellFail(cityID, bourseID, 1));
                return;
            }
            SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestCancelSellOK(cityID, bourseID));
        }

        /// <summary>
        /// 购买: a listing of another player, bought with money into the city cityID (a general
        /// joins that city); BourseManager's finish sends the OK when xspz_BusinessDeal has moved
        /// the money and the goods.
        /// </summary>
        public void OnRequestBuyMerchandise(int cityID, int bourseID, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            Merchandise m = BourseManager.Instance.GetMerchandiseInfo(bourseID);
            int errCode = 0;
            // Checks in order: missing city 2, missing listing 1, own listing 3, then the deal.
            if (player.Emperor.GetCity(cityID) == null)
                errCode = 2;
            else if (m == null)
                errCode = 1;
            else if (m.bargainor == player.UserID)
                errCode = 3;
            else
            {
                int type = 0;
                int userID = 0;
                int generalCityID = 0;
                string generalName = "";
                // BusinessDeal's result 0 gives code 1 and 1 gives code 4. Any other result leaves
                // errCode 0, so nothing is sent here and the reply comes from BourseManager; the
                // ref outputs are not used.
                switch (BourseManager.Instance.BusinessDeal(bourseID, player.UserID, cityID, false, ref type, ref userID, ref generalCityID, ref generalName))
                {
                    case 0: errCode = 1; break;
                    case 1: errCode = 4; break;
                }
            }
            if (errCode != 0)
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestBuyMerchandiseFail(cityID, bourseID, errCode));
        }

        /// <summary>
        /// Previews the fee and tax of a planned listing without listing anything; guildBuy is only
        /// echoed back.
        /// </summary>
        public void OnRequestMerchandiseTax(int cityID, int type, int goodsID, string name, int num, int times, bool guildBuy, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            int taxGold = 0;
            int taxMoney = 0;
            // Every failure gives code 1. The price is passed as 0, so a goods tax that depends on
            // the price is reckoned from zero.
            if (player.Emperor.GetCity(cityID) == null || times <= 0 || (type == (int)EnumPtBourseType.goods && num <= 0)
                || !AccountMerchandiseTax(player, type, goodsID, name, num, times, 0, ref taxGold, ref taxMoney))
            {
                SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestMerchandiseTaxFail(cityID, type, goodsID, name, num, times, guildBuy, 1));
                return;
            }
            PtExpenseInfo expense = new PtExpenseInfo();
            expense.type = type;
            expense.goodsID = goodsID;
            expense.name = name ?? "";
            expense.num = num;
            expense.times = times;
            expense.gold = taxGold;
            expense.money = taxMoney;
            SvSendMsg(sessionID, BourseCallBack.SendCallback.OnRequestMerchandiseTaxOK(cityID, expense));
        }

        #endregion
    }
}
