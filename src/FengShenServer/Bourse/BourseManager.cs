/*
 * Runs an in-memory auction house where players list bag goods, equipment or generals at a fixed
 * price, and keeps it in step with the database. Init loads listings from a DataSet and starts one
 * end timer for each listing. AddMerchandise, BusinessDeal and CancelMerchandise check a request,
 * push a DbAccessItem to DbAccessPool.MainDbAccess and return. The matching On...Finish callback
 * then changes the shared tables, bags, money and mail. merchandiseDictionary indexes every
 * listing by bourse ID, the three type tables hold the type-specific part, and userBusiness groups
 * listings by seller. GetTypeList and ConvertMerchandise read these tables to build client pages.
 */
#region Using

using System;
using System.Collections;
using System.Data;
using ServerUtility;
using FengShenProtocolServer;
using FengShenServer.Game;
using FengShenServer.InfoDefine;
using EnumLetterStatus = MailProtocolServer.EnumLetterStatus;
using BourseCallBack = FengShenProtocolServer.BourseCallBack;

#endregion

namespace FengShenServer.Bourse
{
    #region BourseManager

    /// <summary>
    /// Public entry points are reached through the static Instance. The database callbacks are
    /// instance methods bound to the object that queued them.
    /// </summary>
    internal class BourseManager
    {
        #region Instance

        /// <summary>
        /// Created by the static initializer, so Instance is set before first use. The callbacks
        /// also read the tables through it, for example OnCancelMerchandiseFinish calling
        /// Instance.GetGoodsInfo.
        /// </summary>
        private static BourseManager _instance = new BourseManager();

        public static BourseManager Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion
        /// <summary>
        /// 金币拍卖物品
        /// </summary>
        private Hashtable goodsTable = new Hashtable();
        /// <summary>
        /// Listed equipment keyed by BourseID. Each value is a BourseEquip wrapping the
        /// PlayerBagEquipInfo taken out of the seller's bag.
        /// </summary>
        private Hashtable equipTable = new Hashtable();
        /// <summary>
        /// Listed generals keyed by BourseID. Unlike the goods and equipment tables, the values are
        /// the Merchandise records themselves: the GeneralInfo stays with GeneralManager and is
        /// only marked Sale.
        /// </summary>
        private Hashtable generalsTable = new Hashtable();
        private BourseLog curBourseLog = new BourseLog();

        #region Constructor and Finalizer

        public BourseManager() { }

        #endregion

        /// <summary>
        /// Index of every live listing keyed by bourse ID. GetGoodsInfo, GetEquipInfo,
        /// BusinessDeal, CancelMerchandise and GetTypeList treat a listing as present only while it
        /// is here.
        /// </summary>
        private Hashtable merchandiseDictionary = new Hashtable();

        /// <summary>
        /// Maps a seller's user ID to an ArrayList of that seller's Merchandise. The list is
        /// created on the seller's first listing, and entries are removed one at a time on sale or
        /// cancel, so an emptied list stays in the table.
        /// </summary>
        private Hashtable userBusiness = new Hashtable();

        /// <summary>
        /// 根据表中的数据初始化拍卖物品信息
        /// </summary>
        /// <param name="t_ds"></param>
        /// <returns></returns>
        public bool Init(DataSet t_ds)
        {
            // Init BourseEquip
            DataTable dt = t_ds.Tables[1];
            // Loads three tables in order: Tables[1] equipment, then Tables[2] goods, then
            // Tables[0] listings. The order matters because equipment rows must already be in
            // equipTable when the listing loop reads their goods data. A null table stops loading
            // with false and keeps whatever was loaded before it.
            if (dt == null) return false;

            // Each cell is read through ToString and int.Parse, so a non-numeric value throws
            // FormatException and aborts Init; the row is not skipped.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BourseEquip be = new BourseEquip();
                be.equip = new PlayerBagEquipInfo();

                be.BourseID = int.Parse(dt.Rows[i]["BourseID"].ToString());
                be.equip.CurrMaxEndure = int.Parse(dt.Rows[i]["CurrMaxEndure"].ToString());
                be.equip.Endure = int.Parse(dt.Rows[i]["Endure"].ToString());
                be.equip.EquipUniqueID = int.Parse(dt.Rows[i]["EquipUniqueID"].ToString());
                be.equip.ForgeLevel = int.Parse(dt.Rows[i]["ForgeLevel"].ToString());
                // Any positive count gives true; zero or a negative count gives false.
                be.equip.GiftCertificateOpen = int.Parse(dt.Rows[i]["GiftCertificateOpen"].ToString()) > 0;
                be.equip.GoodsID = int.Parse(dt.Rows[i]["GoodsID"].ToString());
                be.equip.Goods = GoodsManager.Instance.GetGoods(be.equip.GoodsID);
                be.equip.HoleGem1 = int.Parse(dt.Rows[i]["HoleGem1"].ToString());
                be.equip.HoleGem2 = int.Parse(dt.Rows[i]["HoleGem2"].ToString());
                be.equip.HoleGem3 = int.Parse(dt.Rows[i]["HoleGem3"].ToString());
                // Zero gives false and any other value gives true.
                be.equip.isTie = int.Parse(dt.Rows[i]["isTie"].ToString()) == 0 ? false : true;

                // Hashtable.Add throws ArgumentException when two equipment rows share a BourseID,
                // which ends Init with an exception.
                equipTable.Add(be.BourseID, be);
                // merchandiseDictionary is filled only by the listing loop further down. So while
                // this loop runs, this branch applies only to IDs already indexed before Init was
                // entered.
                if (merchandiseDictionary.ContainsKey(be.BourseID))
                {
                    GoodsInfo good = GoodsManager.Instance.GetGoods(be.equip.GoodsID);
                    if (good != null)
                    {
                        Merchandise m = (Merchandise)merchandiseDictionary[be.BourseID];
                        // The level is parsed from the definition's Data5 text; for example "40"
                        // gives 40.
                        m.level = int.Parse(good.Data5);
                    }
                }
            }

            // Init BourseGoods
            DataTable dt2 = t_ds.Tables[2];
            if (dt2 == null) return false;

            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                BourseGoods bg = new BourseGoods();
                bg.goods = new PlayerBagGoodsInfo();

                bg.BourseID = int.Parse(dt2.Rows[i]["BourseID"].ToString());
                bg.goods.GiftCertificateBuyNum = int.Parse(dt2.Rows[i]["GiftCertificateBuyNum"].ToString());
                bg.goods.GoodsID = int.Parse(dt2.Rows[i]["GoodsID"].ToString());
                bg.goods.Goods = GoodsManager.Instance.GetGoods(bg.goods.GoodsID);
                bg.goods.Num = int.Parse(dt2.Rows[i]["Num"].ToString());

                // A repeated BourseID in the goods table throws here, just as it does for
                // equipment.
                goodsTable.Add(bg.BourseID, bg);
            }

            // Init Merchandise
            DataTable dt3 = t_ds.Tables[0];
            if (dt3 == null) return false;

            for (int i = 0; i < dt3.Rows.Count; i++)
            {
                Merchandise m = new Merchandise();

                m.bourseID = int.Parse(dt3.Rows[i]["BourseID"].ToString());
                m.bargainor = int.Parse(dt3.Rows[i]["Bargainor"].ToString());
                m.generalName = dt3.Rows[i]["GeneralName"].ToString();
                m.goodsID = int.Parse(dt3.Rows[i]["GoodsID"].ToString());
                m.guildBuy = int.Parse(dt3.Rows[i]["GuildBuy"].ToString()) == 0 ? false : true;
                m.money = int.Parse(dt3.Rows[i]["Money"].ToString());
                m.tax = int.Parse(dt3.Rows[i]["Tax"].ToString());
                m.name = dt3.Rows[i]["Name"].ToString();
                m.num = int.Parse(dt3.Rows[i]["Num"].ToString());
                // DateTime.Parse uses the current culture, so ShowTime must be stored in a format
                // that culture accepts.
                m.showTime = DateTime.Parse(dt3.Rows[i]["ShowTime"].ToString());
                m.type = int.Parse(dt3.Rows[i]["Type"].ToString());
                // waitTime counts minutes or hours depending on ConfigInfo.Instance.IsBourseSpeed;
                // see the timer loop below.
                m.waitTime = int.Parse(dt3.Rows[i]["WaitTime"].ToString());

                // A repeated BourseID in Tables[0] is ignored. The first row wins, and later rows
                // are not indexed, typed or grouped under a seller.
                if (!merchandiseDictionary.ContainsKey(m.bourseID))
                {
                    merchandiseDictionary.Add(m.bourseID, m);

                    // For generals, the display fields are copied from the live GeneralInfo.
                    // GeneralManager must therefore resolve generalName here, because the result
                    // is read without a null check.
                    if (m.type == (int)EnumPtBourseType.general)
                    {
                        GeneralInfo general = GeneralManager.Instance.GetGeneral(m.generalName);
                        m.level = general.Level;
                        m.tranceWork = general.TransformWorkTimes;
                        m.profession = general.ProfessionType;
                        m.genGu = general.GenGu;

                        if (!generalsTable.Contains(m.bourseID))
                        {
                            generalsTable.Add(m.bourseID, m);
                        }
                    }
                    else if (m.type == (int)EnumPtBourseType.equipment)
                    {
                        // Equipment listings take profession, level, quality and slot from the
                        // definition's Data3, Data5, Data2 and Data1. This relies on equipTable
                        // having been filled first.
                        if (equipTable.ContainsKey(m.bourseID))
                        {
                            BourseEquip be = (BourseEquip)equipTable[m.bourseID];
                            GoodsInfo good = GoodsManager.Instance.GetGoods(be.equip.GoodsID);
                            if (good != null)
                            {
                                m.profession = int.Parse(good.Data3);
                                m.level = int.Parse(good.Data5);
                                m.quality = int.Parse(good.Data2);
                                m.part = int.Parse(good.Data1);
                                // equipGoodsID keeps the item definition ID, which
                                // ConvertMerchandise sends to clients in place of goodsID for
                                // equipment.
                                m.equipGoodsID = good.GoodsID;
                            }
                        }
                    }

                    // Groups the listing under its seller and creates the seller's list on first
                    // use.
                    if (userBusiness.ContainsKey(m.bargainor))
                    {
                        ArrayList al = (ArrayList)userBusiness[m.bargainor];
                        al.Add(m);
                    }
                    else
                    {
                        ArrayList al = new ArrayList();
                        al.Add(m);
                        userBusiness.Add(m.bargainor, al);
                    }
                }
            }

            // set the timers
            foreach (object o in merchandiseDictionary.Values)
            {
                // This loop runs after all three tables are built, so CancelMerchandise below
                // finds the type entry it checks.
                Merchandise m = (Merchandise)o;
                DateTime endTime = DateTime.Now;
                // When IsBourseSpeed is 1, waitTime counts minutes; any other value means hours.
                // Example: showTime 10:00 with waitTime 12 ends at 10:12 in the first case and at
                // 22:00 in the second.
                if (ConfigInfo.Instance.IsBourseSpeed == 1)
                    endTime = m.showTime.AddMinutes(m.waitTime);
                else
                    endTime = m.showTime.AddHours(m.waitTime);

                // A listing whose end time has not passed gets a timer that calls
                // MerchandiseTimerFinish with the Merchandise as its only parameter. An overdue
                // listing is cancelled at once: its item goes back through the database callback,
                // and no unsold mail is sent.
                if (endTime >= DateTime.Now)
                {
                    m.timer = SortedParamTimer.GetInstance().AddTimer(
                        new SortedParamTimer.ParamTimerCallback(MerchandiseTimerFinish),
                        endTime,
                        new object[] { m });
                }
                else
                {
                    CancelMerchandise(m.bourseID, true);
                }
            }

            return true;
        }

        /// <summary>
        /// 拍卖倒计时结束，物品未卖出
        /// </summary>
        /// <param name="times"></param>
        /// <param name="elapsed"></param>
        /// <param name="TimerID"></param>
        /// <param name="param"></param>
        private void MerchandiseTimerFinish(int times, long elapsed, long TimerID, object param)
        {
            // param is the one-element object array that Init or AddMerchandise handed to
            // AddTimer.
            object[] p = (object[])param;
            Merchandise m = (Merchandise)p[0];

            // Marking the timer as spent first makes GetTypeList hide the listing while the cancel
            // waits on the database.
            m.timer = -1L;
            // CancelMerchandise returns true once the delete is queued, so the mail below goes out
            // before the database confirms. It returns false when the listing is gone, for example
            // already sold, or when its type entry or general no longer matches.
            bool ret = CancelMerchandise(m.bourseID, true);

            if (ret)
            {
                // 给拍卖师发邮件，告知没拍卖出去
                Letter letStructInfo = new Letter();
                letStructInfo.SenderId = 0;
                letStructInfo.Sender = "系统";
                letStructInfo.ReceiverId = m.bargainor;
                // The seller may be unknown to EmperorManager; the letter is still sent, with an
                // empty receiver name in that case.
                EmperorInfo ep = EmperorManager.Instance.GetEmperor((int)m.bargainor);
                letStructInfo.Receiver = (ep == null) ? "" : ep.EmperorName;
                letStructInfo.Type = 2;
                letStructInfo.Time = DateTime.Now;
                letStructInfo.Status = (int)EnumLetterStatus.LETTER_STATUS_NOT_READ;
                letStructInfo.Fee = 0;
                letStructInfo.SysId = 0;

                string strFormat = string.Format("{0}未能卖出", (object)m.name);
                letStructInfo.Title = strFormat;

                strFormat = string.Format("{0}，你好！\n    很遗憾，你所贩卖的 {1} 无人问津，最终未能卖出，你可以延长贩卖时间再次贩卖。",
                    (ep == null) ? "" : ep.EmperorName, m.name);
                letStructInfo.Content = strFormat;

                Singleton<Mail>.Instance.Send(letStructInfo);                
            }
            else
            {
                // Reached when the listing could not be cancelled. Only a debug log records it,
                // and no mail is sent.
                SvLogger.Debug(
                "MerchandiseTimerFinish Fail : BourseID = {0}, Bargainor = {1}, GoodsID = {2}, EquipGoodsID = {3}, GeneralName = {4}, Num = {5}, GuildBuy ={6}.",
                m.bourseID,
                m.bargainor,
                m.goodsID,
                m.equipGoodsID,
                m.generalName,
                m.num,
                m.guildBuy);
            }
        }

        /// <summary>
        /// 添加某玩家拍卖物品
        /// </summary>
        /// <param name="t_m"></param>
        /// <param name="onFinishDeal"></param>
        /// <returns></returns>
        public bool AddMerchandise(Merchandise t_m, bool onFinishDeal)
        {
            // Validates the request, fills the listing's display fields, queues the database
            // insert and starts the end timer. It returns true once the insert is queued. The
            // tables, the bag and the seller's list change only later, in the matching On...Finish
            // callback.
            if (t_m == null) return false;

            int uid = t_m.bargainor;
            PlayerInfo player = PlayerManager.Instance.GetPlayer(uid);
            // The seller must be online, since the item is read from the live PlayerInfo bag.
            if (player == null || player.Emperor == null) return false;

            // Add Goods
            DbAccessItem item = null;
            switch (t_m.type)
            {
                case (int)EnumPtBourseType.goods:
                    int goodsID = t_m.goodsID;
                    // t_m.goodsID is the bag goods key. The stack must hold at least the listed
                    // count: holding 5 allows a listing of 3 but not of 6.
                    PlayerBagGoodsInfo goods = player.GetBagGoods(goodsID);
                    if (goods == null)
                    {
                        return false;
                    }
                    else if (goods.Num >= t_m.num)
                    {
                        t_m.name = goods.Goods.GoodsName;
                        // The callback parameters carry the listing, the player and the bag stack.
                        // OnAddGoodsFinish takes the count out of the bag only after the insert
                        // succeeds.
                        item = DbAccessItemGen.Instance.GenAddMerchandise(
                            t_m,
                            new DbAccessItem.OnFinishAsync(OnAddGoodsFinish),
                            new object[] { t_m, player, goods },
                            onFinishDeal);

                        DbAccessPool.MainDbAccess.Push(item);
                    }
                    else
                    {
                        return false;
                    }
                    break;
                case (int)EnumPtBourseType.equipment:
                    int equipGoodsID = t_m.goodsID;
                    PlayerBagEquipInfo equip = player.GetBagEquip(equipGoodsID);
                    // The equipment is looked up by t_m.goodsID and must still be in BagEquipList
                    // under its unique ID.
                    if (equip == null || !player.BagEquipList.Contains(equip.EquipUniqueID)) return false;

                    t_m.name = equip.Goods.GoodsName;
                    // t_m.goodsID stays the bag lookup key, while equipGoodsID takes the item
                    // definition ID.
                    t_m.equipGoodsID = equip.GoodsID;
                    t_m.profession = equip.EquipProfessionType;

                    // A forged item shows its forge level in the name; for example, forge level 3
                    // turns "X" into "X+3".
                    if (equip.ForgeLevel != 0)
                        t_m.name += "+" + equip.ForgeLevel;

                    item = DbAccessItemGen.Instance.GenAddMerchandise(
                        t_m,
                        new DbAccessItem.OnFinishAsync(OnAddEquipFinish),
                        new object[] { t_m, player, equip },
                        onFinishDeal);

                    DbAccessPool.MainDbAccess.Push(item);
                    break;

                case (int)EnumPtBourseType.general:
                    string name = t_m.generalName;
                    GeneralInfo general = GeneralManager.Instance.GetGeneral(name);
                    // Only the general's current owner can list it.
                    if (general == null || general.UserID != uid)
                    {
                        return false;
                    }

                    t_m.name = general.ShowName;
                    t_m.genGu = general.GenGu;
                    t_m.profession = general.ProfessionType;
                    t_m.tranceWork = general.TransformWorkTimes;

                    // The general is marked Sale here, before the database answers, so it already
                    // counts as for sale while the insert is pending.
                    general.State = EnumGeneralStatus.Sale;

                    item = DbAccessItemGen.Instance.GenAddMerchandise(
                        t_m,
                        new DbAccessItem.OnFinishAsync(OnAddGeneralFinish),
                        new object[] { t_m, general, player },
                        onFinishDeal);

                    DbAccessPool.MainDbAccess.Push(item);
                    break;
            }

            // The timer is started here, whatever the insert's later result, using the same
            // minute-or-hour rule as Init.
            DateTime endTime = DateTime.Now;
            if (ConfigInfo.Instance.IsBourseSpeed == 1)
                endTime = t_m.showTime.AddMinutes(t_m.waitTime);
            else
                endTime = t_m.showTime.AddHours(t_m.waitTime);

            // The timer ID is stored on the listing so that OnBusinessFinish and CancelMerchandise
            // can kill it.
            t_m.timer = SortedParamTimer.GetInstance().AddTimer(
                new SortedParamTimer.ParamTimerCallback(MerchandiseTimerFinish),
                endTime,
                new object[] { t_m });

            return true;
        }

        private void OnAddGoodsFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams holds exactly what AddMerchandise packed, in this order: listing,
            // player, bag stack.
            Merchandise m = (Merchandise)dbAccessItem.FinishParams[0];
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[1];
            PlayerBagGoodsInfo goods = (PlayerBagGoodsInfo)dbAccessItem.FinishParams[2];

            // On a database error nothing in memory changes. The goods stay in the bag and only an
            // error log is written.
            if (dbAccessItem.Result.ErrCode != (int)EnumPtDBRetCode.Success)
            {
                SvLogger.Error(
                    "AddMerchandiseFinish Fail : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime = {9}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime);
            }
            else
            {
                // Add to BourseGoods
                player.DelBagGoods(m.goodsID, m.num, true);

                // A separate PlayerBagGoodsInfo is built with Num set to the listed count, so the
                // listing's count does not follow the bag stack. Listing 3 from a stack of 5
                // leaves 3 here.
                BourseGoods bg = new BourseGoods();
                bg.BourseID = m.bourseID;

                PlayerBagGoodsInfo bag = new PlayerBagGoodsInfo();
                bag.GiftCertificateBuyNum = goods.GiftCertificateBuyNum;
                bag.Goods = goods.Goods;
                bag.GoodsID = goods.GoodsID;
                bag.Num = m.num;

                bg.goods = bag;
                // Both Adds throw ArgumentException if the bourse ID is already present.
                goodsTable.Add(m.bourseID, bg);
                merchandiseDictionary.Add(m.bourseID, m);

                // Groups the listing under its seller in the same way as Init.
                if (userBusiness.ContainsKey(m.bargainor))
                {
                    ArrayList al = (ArrayList)userBusiness[m.bargainor];
                    al.Add(m);
                }
                else
                {
                    ArrayList al = new ArrayList();
                    al.Add(m);
                    userBusiness.Add(m.bargainor, al);
                }

                SvLogger.Info(
                    "AddMerchandiseFinish Succ : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime = {9}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime);
            }
        }

        private void OnAddEquipFinish(DbAccessItem dbAccessItem)
        {
            Merchandise m = (Merchandise)dbAccessItem.FinishParams[0];
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[1];
            PlayerBagEquipInfo equip = (PlayerBagEquipInfo)dbAccessItem.FinishParams[2];
            // Follows the same pattern as OnAddGoodsFinish; on error the equipment stays in the
            // bag.
            if (dbAccessItem.Result.ErrCode != (int)EnumPtDBRetCode.Success)
            {
                SvLogger.Error(
                    "AddMerchandiseFinish Fail : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime = {9}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime);
            }
            else
            {
                // Add to BourseEquip
                player.DelBagEquip(m.goodsID);
                
                BourseEquip be = new BourseEquip();
                be.BourseID = m.bourseID;
                // Unlike goods, the listing keeps the same PlayerBagEquipInfo object that was in
                // the bag, so its forge level and gems travel with it to the buyer.
                be.equip = equip;

                equipTable.Add(m.bourseID, be);
                merchandiseDictionary.Add(m.bourseID, m);

                if (userBusiness.ContainsKey(m.bargainor))
                {
                    ArrayList al = (ArrayList)userBusiness[m.bargainor];
                    al.Add(m);
                }
                else
                {
                    ArrayList al = new ArrayList();
                    al.Add(m);
                    userBusiness.Add(m.bargainor, al);
                }

                SvLogger.Info(
                    "AddMerchandiseFinish Succ : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime = {9}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime);
            }
        }

        private void OnAddGeneralFinish(DbAccessItem dbAccessItem)
        {
            Merchandise m = (Merchandise)dbAccessItem.FinishParams[0];
            GeneralInfo general = (GeneralInfo)dbAccessItem.FinishParams[1];
            PlayerInfo player = (PlayerInfo)dbAccessItem.FinishParams[2];
            // The parameters are ordered listing, general, player, which differs from the goods
            // and equipment callbacks.
            if (dbAccessItem.Result.ErrCode != (int)EnumPtDBRetCode.Success)
            {
                SvLogger.Error(
                    "AddMerchandiseFinish Fail : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime = {9}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime);
            }
            else
            {
                // Generals need no bag change: the GeneralInfo stays where it is, and only its
                // state marks it as listed.
                general.State = EnumGeneralStatus.Sale;

                merchandiseDictionary.Add(m.bourseID, m);

                // generalsTable is guarded against a repeated ID, but merchandiseDictionary.Add
                // above still throws on one.
                if (!generalsTable.Contains(m.bourseID))
                    generalsTable.Add(m.bourseID, m);

                if (userBusiness.ContainsKey(m.bargainor))
                {
                    ArrayList al = (ArrayList)userBusiness[m.bargainor];
                    al.Add(m);
                }
                else
                {
                    ArrayList al = new ArrayList();
                    al.Add(m);
                    userBusiness.Add(m.bargainor, al);
                }

                SvLogger.Info(
                    "AddMerchandiseFinish Succ : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime = {9}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime);
            }
        }

        /// <summary>
        /// 处理购买拍卖物品的请求
        /// </summary>
        /// <param name="t_bourseID"></param>
        /// <param name="t_purchaserID"></param>
        /// <param name="t_cityID"></param>
        /// <returns>
        /// 0: 该拍卖物品不存在。
        /// 1：购买金币不足。
        /// 2：执行异步操作。
        /// </returns>
        public int BusinessDeal(int t_bourseID, int t_purchaserID, int t_cityID, bool onFinishDeal,ref int Type,ref int userID,ref int cityID,ref string Name)
        {
            // Checks that the listing exists and can be bought, then queues the sale. As soon as
            // the listing is found, Type and userID (the seller) are filled for the caller; Name
            // and cityID are filled only for generals.
            if (!merchandiseDictionary.ContainsKey(t_bourseID)) return 0;
            Merchandise m = (Merchandise)merchandiseDictionary[t_bourseID];
            Type = m.type;
            userID = m.bargainor;

            GeneralInfo general;
            // 检查该拍卖物品在拍卖列表中是否存在
            switch (m.type)
            {
                // The type-specific record must still exist. A listing whose entry is missing
                // counts as not found and returns 0.
                case (int)EnumPtBourseType.goods:
                    if (!goodsTable.ContainsKey(m.bourseID)) return 0;

                    break;
                case (int)EnumPtBourseType.equipment:
                    if (!equipTable.ContainsKey(m.bourseID)) return 0;

                    break;
                case (int)EnumPtBourseType.general:
                    {
                        Name = m.generalName;
                        general = GeneralManager.Instance.GetGeneral(m.generalName);
                        // A general listing is valid only while the general still belongs to the
                        // seller and is in Sale state.
                        if (general == null ||
                            general.UserID != m.bargainor ||
                            general.State != EnumGeneralStatus.Sale)
                            return 0;

                        // cityID reports the general's current city; the city the buyer receives
                        // it in is t_cityID.
                        cityID = general.CityID;
                    }
                    break;
                default:
                    return 0;
            }

            // A guild-only listing can be bought only by a member of the seller's guild, compared
            // by guild name. A seller or buyer without a guild gets 0.
            if (m.guildBuy)
            {
                Guild guild1 = Singleton<GuildTable>.Instance.GetUserGuild(m.bargainor);
                if (guild1 == null)
                {
                    return 0;
                }
                Guild guild2 = Singleton<GuildTable>.Instance.GetUserGuild(t_purchaserID);
                if (guild2 == null) return 0;
                if (guild1.Name != guild2.Name)
                    return 0;
            }

            EmperorInfo bargainor = EmperorManager.Instance.GetEmperor(m.bargainor);
            PlayerInfo purchaser = PlayerManager.Instance.GetPlayer(t_purchaserID);
            
            // Both sides must resolve: the seller as an emperor, who may be offline, and the buyer
            // as an online player.
            if (bargainor == null || purchaser == null) return 0;
            // Money is only checked here; for example, 900 against a price of 1000 returns 1. The
            // amount is deducted in OnBusinessFinish after the database confirms, so the balance
            // can change in between.
            if (purchaser.Money < m.money) return 1; // 购买出价小于定价，返回

            // 构建交易记录
            BourseLog bl = new BourseLog();
            bl.merchandiseInfo = m;
            bl.purchaser = t_purchaserID;
            bl.saleTime = DateTime.Now;

            DbAccessItem item = DbAccessItemGen.Instance.GenBusinessDeal(
                bl,
                t_cityID,
                new DbAccessItem.OnFinishAsync(OnBusinessFinish),
                new object[] { bl, t_cityID, purchaser, bargainor },
                onFinishDeal);

            DbAccessPool.MainDbAccess.Push(item);

            // 2 means the sale is pending. The client is answered from OnBusinessFinish.
            return 2;
        }

        private void OnBusinessFinish(DbAccessItem dbAccessItem)
        {
            BourseLog bl = (BourseLog)dbAccessItem.FinishParams[0];
            int cityID = (int)dbAccessItem.FinishParams[1];
            PlayerInfo purchaser = (PlayerInfo)dbAccessItem.FinishParams[2];
            EmperorInfo bargainor = (EmperorInfo)dbAccessItem.FinishParams[3];
            Merchandise m = bl.merchandiseInfo;
            // On error, only ErrBourseDeleteTrack sends a failure message to the buyer. Other
            // codes are just logged, and the listing stays in all tables.
            if (dbAccessItem.Result.ErrCode != (int)EnumPtDBRetCode.Success)
            {
                SvLogger.Error(
                    "BusinessFinish Fail : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime={9}, Purchaser={10}, Tax={11}, saleTime={12}, errMsg = {13}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime,
                    bl.purchaser,
                    m.tax,
                    bl.saleTime,
                    dbAccessItem.Result.ErrMsg);

                if (dbAccessItem.Result.ErrCode == (int)EnumPtDBRetCode.ErrBourseDeleteTrack)
                    FengShenNetwork.Instance.SvSendMsg(purchaser.SessionID,
                        BourseCallBack.SendCallback.OnRequestBuyMerchandiseFail(cityID, m.bourseID, (int)EnumPtCodeBourse.BuyFail));
            }
            else
            {
                // The buyer pays the full price, and an online seller gets the price minus tax:
                // 1000 with tax 50 pays the seller 950. An offline seller's money is not changed
                // here.
                purchaser.Money -= m.money;
                PlayerInfo bargainorplayer = PlayerManager.Instance.GetPlayer(bargainor.UserID);
                if (bargainorplayer != null)
                    bargainorplayer.Money += m.money - m.tax;

                // Kills the end timer so it cannot later cancel a listing that is already sold.
                SortedParamTimer.GetInstance().KillTimer(m.timer);

                // Removing the listing from the master index first makes later BusinessDeal or
                // CancelMerchandise calls for this ID return at once.
                merchandiseDictionary.Remove(bl.merchandiseInfo.bourseID);
                ArrayList al = (ArrayList)userBusiness[bl.merchandiseInfo.bargainor];
                if (al != null)
                {
                    for (int i = 0; i < al.Count; i++)
                    {
                        // m is reused as the loop variable. When the sold listing is in the
                        // seller's list, m ends the loop as that same entry, so the messages below
                        // still describe it.
                        m = (Merchandise)al[i];
                        if (m.bourseID == bl.merchandiseInfo.bourseID)
                        {
                            al.Remove(m);
                            break;
                        }
                    }
                }

                // rightCity stays 0 for goods and equipment. For a general it becomes the
                // general's city before the move, and it is sent to the seller below.
                int rightCity = 0;
                switch (bl.merchandiseInfo.type)
                {
                    case (int)EnumPtBourseType.goods:
                        // The stored stack is handed to the buyer's bag and the goods entry is
                        // removed.
                        BourseGoods bg = (BourseGoods)goodsTable[bl.merchandiseInfo.bourseID];
                        purchaser.AddBagGoods(bg.goods);
                        goodsTable.Remove(bl.merchandiseInfo.bourseID);
                        break;
                    case (int)EnumPtBourseType.equipment:
                        BourseEquip be = (BourseEquip)equipTable[bl.merchandiseInfo.bourseID];
                        // The stored equipment object, with its forge level and gems, goes to the
                        // buyer's bag.
                        purchaser.AddBagEquip(be.equip);
                        equipTable.Remove(bl.merchandiseInfo.bourseID);
                        break;
                    case (int)EnumPtBourseType.general:
                        // Moves the general from the seller's city at its old CityID to the
                        // buyer's city cityID, sets it Idle under the new owner, and refreshes
                        // FengShenTowerManager by a delete and then an add.
                        GeneralInfo general = GeneralManager.Instance.GetGeneral(bl.merchandiseInfo.generalName);
                        rightCity = general.CityID;
                        // bargainor.CityList must hold the general's city, and the buyer's
                        // CityList must hold cityID, since both lookups are used without a null
                        // check.
                        PlayerCityInfo city = (PlayerCityInfo)bargainor.CityList[general.CityID];
                        city.GeneralList.Remove(general.Name);
                        city = (PlayerCityInfo)purchaser.Emperor.CityList[cityID];
                        general.State = EnumGeneralStatus.Idle;
                        general.CityID = cityID;
                        general.UserID = bl.purchaser;
                        city.GeneralList.Add(general.Name, general);
                        FengShenTowerManager.Instance.DeleteGeneral(general.Name);
                        FengShenTowerManager.Instance.AddGeneral(general);
                        generalsTable.Remove(bl.merchandiseInfo.bourseID);
                        break;
                }

                SortedParamTimer.GetInstance().KillTimer(m.timer);

                SvLogger.Debug(
                    "OnRequestBuyMerchandise Succ : city.State != 0; userID = {0}, LoginName = {1}, CityID = {2}, bourseID = {3}.",
                    purchaser.UserID,
                    purchaser.LoginName,
                    cityID,
                    m.bourseID);

                // The buyer is told of success. An online seller then gets OnRequestSellGeneralOK
                // for every listing type, with rightCity 0 for goods and equipment.
                FengShenNetwork.Instance.SvSendMsg(purchaser.SessionID,
                    BourseCallBack.SendCallback.OnRequestBuyMerchandiseOK(cityID, m.bourseID));

                PlayerInfo b = PlayerManager.Instance.GetPlayer(bargainor.UserID);
                if (b != null)
                    FengShenNetwork.Instance.SvSendMsg(b.SessionID,
                        BourseCallBack.SendCallback.OnRequestSellGeneralOK(rightCity, m.bourseID, m.generalName));

                string strFormat = "";
                // 回复卖主的邮件
                Letter letStructInfo = new Letter();
                letStructInfo.SenderId = 0;
                letStructInfo.Sender = "系统";
                letStructInfo.ReceiverId = m.bargainor;
                letStructInfo.Receiver = (bargainor == null) ? "" : bargainor.EmperorName;
                letStructInfo.Type = 2;
                letStructInfo.Time = DateTime.Now;
                letStructInfo.Status = (int)EnumLetterStatus.LETTER_STATUS_NOT_READ;
                letStructInfo.Fee = 0;
                letStructInfo.SysId = 0;

                strFormat = string.Format("你卖出了 {0}", m.name);
                letStructInfo.Title = strFormat;

                // The fee line shows waitTime * 5000, the same formula the Account...Tax methods
                // use for TaxGold; for example, 12 gives 60000. The amount received is the price
                // minus tax.
                strFormat = string.Format(
                    "{0}，你好！\n    恭喜你，成功卖出了 {1}。\n基本交易信息：\n买   家：{2} \n售   价： {3} 元宝\n保管费： {4} 黄金\n税      ： {5} 元宝\n收款金额： {6} 元宝",
                    (bargainor == null) ? "" : bargainor.EmperorName,
                    m.name,
                    purchaser.Emperor.EmperorName,
                    m.money,
                    m.waitTime * 5000, // 保管费用
                    m.tax,
                    m.money - m.tax);
                letStructInfo.Content = strFormat;

                Singleton<Mail>.Instance.Send(letStructInfo);

                // 回复收物品者的信
                letStructInfo = new Letter();
                letStructInfo.SenderId = 0;
                letStructInfo.Sender = "系统";
                letStructInfo.ReceiverId = purchaser.UserID;
                letStructInfo.Receiver = purchaser.Emperor.EmperorName;
                letStructInfo.Type = 2;
                letStructInfo.Time = DateTime.Now;
                letStructInfo.Status = (int)EnumLetterStatus.LETTER_STATUS_NOT_READ;
                letStructInfo.Fee = 0;
                letStructInfo.SysId = 0;
                strFormat = string.Format("你获得了 {0}", m.name);
                letStructInfo.Title = strFormat;
                strFormat = string.Format(
                    "{0}，你好！\n    恭喜你，从 {1} 手中成功获得了 {2}，花费了 {3} 元宝。",
                    purchaser.Emperor.EmperorName,
                    bargainor.EmperorName,
                    m.name,
                    m.money);
                letStructInfo.Content = strFormat;

                Singleton<Mail>.Instance.Send(letStructInfo);

                SvLogger.Info(
                    "BusinessFinish Succ : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime={9}, Purchaser={10}, Tax={11}, saleTime={12}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime,
                    bl.purchaser,
                    m.tax,
                    bl.saleTime);
            }
        }

        public Merchandise GetMerchandiseInfo(int ID)
        {
            // Returns the live Merchandise object, or null when the ID is not listed.
            if (!merchandiseDictionary.Contains(ID)) return null;
            return (Merchandise)merchandiseDictionary[ID];
        }

        /// <summary>
        /// 从拍卖列表中取消拍卖物品，仅供定时器调用或DB阻塞通过handle取消
        /// </summary>
        /// <param name="t_bourseID"></param>
        /// <returns></returns>
        public bool CancelMerchandise(int t_bourseID, bool onFinishDeal)
        {
            // Applies the same checks as BusinessDeal: the listing and its type entry must exist,
            // and a general must still be owned by the seller and in Sale state. It then kills the
            // timer and queues the database delete. A true result only means the delete was
            // queued.
            if (!merchandiseDictionary.ContainsKey(t_bourseID)) return false;
            Merchandise m = (Merchandise)merchandiseDictionary[t_bourseID];
            GeneralInfo general;

            // 检查该拍卖物品在拍卖列表中是否存在
            switch (m.type)
            {
                case (int)EnumPtBourseType.goods:
                    if (!goodsTable.ContainsKey(m.bourseID)) return false;
                    break;
                case (int)EnumPtBourseType.equipment:
                    if (!equipTable.ContainsKey(m.bourseID)) return false;

                    break;
                case (int)EnumPtBourseType.general:
                    {
                        general = GeneralManager.Instance.GetGeneral(m.generalName);
                        if (general == null ||
                            general.UserID != m.bargainor ||
                            general.State != EnumGeneralStatus.Sale)
                            return false;
                    }
                    break;
                default:
                    return false;
            }

            // Killing the timer first keeps a manual cancel from being followed by
            // MerchandiseTimerFinish for the same listing.
            SortedParamTimer.GetInstance().KillTimer(m.timer);

            DbAccessItem item = DbAccessItemGen.Instance.GenCancelMerchandise(
                m,
                new DbAccessItem.OnFinishAsync(OnCancelMerchandiseFinish),
                new object[] { m },
                onFinishDeal);

            DbAccessPool.MainDbAccess.Push(item);

            return true;
        }

        private void OnCancelMerchandiseFinish(DbAccessItem dbAccessItem)
        {
            Merchandise m = (Merchandise)dbAccessItem.FinishParams[0];
            // On error the listing stays in every table, and only an error log is written.
            if (dbAccessItem.Result.ErrCode != (int)EnumPtDBRetCode.Success)
            {
                SvLogger.Error(
                    "CancelMerchandiseFinish Fail : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime={9}, errMsg = {10}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime,
                    dbAccessItem.Result.ErrMsg);
            }
            else
            {
                // Goods and equipment go back to the seller only if the seller is online. The
                // tables below are cleared in either case.
                if (m.type != (int)EnumPtBourseType.general)
                {
                    PlayerInfo player = PlayerManager.Instance.GetPlayer(m.bargainor);
                    if (player != null &&
                        m.type == (int)EnumPtBourseType.goods) // 回复物品给拍卖者
                    {
                        // GetGoodsInfo and GetEquipInfo both check merchandiseDictionary, so these
                        // returns must run before the Remove below, or the lookups would return
                        // null.
                        player.AddBagGoods(Instance.GetGoodsInfo(m.bourseID).goods);
                    }
                    else if (player != null &&
                        m.type == (int)EnumPtBourseType.equipment)
                    {
                        player.AddBagEquip(Instance.GetEquipInfo(m.bourseID).equip);
                    }
                }
                else
                {
                    // The general is reset here only when the seller has a current city. The
                    // switch further down sets Idle again for every general listing.
                    EmperorInfo emperor = EmperorManager.Instance.GetEmperor(m.bargainor);
                    if (emperor != null)
                    {
                        if (emperor.CurrentCity != null)
                        {
                            GeneralInfo general = GeneralManager.Instance.GetGeneral(m.generalName);
                            if (general != null)
                                general.State = EnumGeneralStatus.Idle;
                        }
                    }
                }

                // Removes the listing from the master index and from the seller's list, in the
                // same way as a completed sale.
                merchandiseDictionary.Remove(m.bourseID);
                ArrayList al = (ArrayList)userBusiness[m.bargainor];
                if (al != null)
                {
                    for (int i = 0; i < al.Count; i++)
                    {
                        Merchandise mc = (Merchandise)al[i];
                        if (mc.bourseID == m.bourseID)
                        {
                            al.Remove(mc);
                            break;
                        }
                    }
                }

                // Drops the type-specific record, so nothing in the tables still refers to this
                // bourse ID.
                switch (m.type)
                {
                    case (int)EnumPtBourseType.goods:
                        BourseGoods bg = (BourseGoods)goodsTable[m.bourseID];
                        goodsTable.Remove(m.bourseID);
                        break;
                    case (int)EnumPtBourseType.equipment:
                        BourseEquip be = (BourseEquip)equipTable[m.bourseID];
                        equipTable.Remove(m.bourseID);
                        break;
                    case (int)EnumPtBourseType.general:
                        GeneralInfo general = GeneralManager.Instance.GetGeneral(m.generalName);
                        general.State = EnumGeneralStatus.Idle;
                        if (generalsTable.Contains(m.bourseID))
                            generalsTable.Remove(m.bourseID);
                        break;
                }

                SvLogger.Info(
                    "CancelMerchandiseFinish Succ : BourseID={0}, Type={1}, GoodsID={2}, GeneralName={3}, Bargainor={4}, GuildBuy={5}, Num={6}, Money={7}, ShowTime={8}, WaitTime={9}.",
                    m.bourseID,
                    m.type,
                    m.goodsID,
                    m.goodsID,
                    m.generalName,
                    m.bargainor,
                    m.guildBuy,
                    m.num,
                    m.money,
                    m.showTime,
                    m.waitTime);
            }
        }

        public ArrayList GetUserMerchandiseList(int t_userID)
        {
            // Returns the seller's live list from userBusiness, not a copy. The result is null for
            // a user who never had a listing, and an empty list once all of a seller's listings
            // have ended.
            if (userBusiness.ContainsKey(t_userID))
            {
                return (ArrayList)userBusiness[t_userID];
            }
            return null;
        }

        /// <summary>
        /// 分页拍卖物品（仅仅用于放入引擎）
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Hashtable GetMerchandiseInfoList(int type)
        {
            // Returns the internal tables themselves, with 0 for all listings, 1 for equipment, 2
            // for goods and 3 for generals. GetTypeList numbers types differently: 1 is goods and
            // 2 is equipment.
            switch (type)
            {
                case 0:
                    return merchandiseDictionary;
                case 1:
                    return equipTable;
                case 2:
                    return goodsTable;
                case 3:
                    return generalsTable;
                default:
                    return null;
            }
        }

        /// <summary>
        /// 根据类型获取物品列表
        /// </summary>
        public ArrayList GetTypeList(int type, int pageNum, int maxIndex, string Name, int GoodsType, int LowLevel, int HightLevel, int Quality, int Pos, ref int PageSum, ref int count,PlayerInfo player)
        {
            
            // Builds one page of bourse IDs for type 1 goods, 2 equipment or 3 generals. Results
            // are filtered by name, category, level, slot and quality, and by guild-only
            // visibility. PageSum receives the page count of the matches, and count the size of
            // the whole type table.
            ArrayList temp = new ArrayList();
            // Tran collects the matching IDs. For goods it holds every match and is paged at the
            // end; for equipment and generals it holds only the requested page.
            ArrayList Tran = new ArrayList();
            // number counts the matches for equipment and generals, and drives both their paging
            // and PageSum.
            int number = 0;
            switch (type)
            {
                case 1:
                    // Loops over a copy of the keys because entries without a master listing are
                    // removed inside the loop, and a Hashtable enumerator throws if its table
                    // changes.
                    foreach (object o in new ArrayList(goodsTable.Keys))
                    {
                        int key = (int)o;
                        BourseGoods good = (BourseGoods)goodsTable[key];
                        // A goods entry with no master listing is dropped from goodsTable here and
                        // never shown.
                        Merchandise tempGood = Instance.GetMerchandiseInfo(good.BourseID);
                        if (tempGood == null)
                        {
                            goodsTable.Remove(key);
                            continue;
                        }

                        // isMaster is true when the seller and viewer share a guild ID, which lets
                        // the viewer see a guild-only listing. BusinessDeal compares guild names
                        // instead.
                        bool isMaster = false;
                        Guild g1 = Singleton<GuildTable>.Instance.GetUserGuild(tempGood.bargainor);
                        Guild g2 = Singleton<GuildTable>.Instance.GetUserGuild(player.UserID);
                        if (g1 != null && g2 != null && g1.Id == g2.Id)
                        {
                            isMaster = true;
                        }

                        // A timer of -1 means MerchandiseTimerFinish already ran, so the listing
                        // stays hidden while its cancel is pending.
                        if (tempGood == null || tempGood.timer == -1L)
                        {
                            continue;
                        }
                        if (tempGood.guildBuy && !isMaster)
                        {
                            continue;
                        }

                        //有名称无类型
                        if (Name != "" && GoodsType != (int)EnumShowGoodsType.all)
                        {
                            // With both a name and a category, the goods name must match exactly,
                            // and its BagClass must equal the class text tied to that category.
                            if (Name == good.goods.Goods.GoodsName)
                            {
                                switch (GoodsType)
                                {
                                    case (int)EnumShowGoodsType.treasures:
                                        if (good.goods.Goods.BagClass == "宝物类")
                                            Tran.Add(good.BourseID);
                                        break;
                                    case (int)EnumShowGoodsType.acceleration:
                                        if (good.goods.Goods.BagClass == "加速类")
                                            Tran.Add(good.BourseID);
                                        break;
                                    case (int)EnumShowGoodsType.production:
                                        if (good.goods.Goods.BagClass == "生产类")
                                            Tran.Add(good.BourseID);
                                        break;
                                    case (int)EnumShowGoodsType.Box:
                                        if (good.goods.Goods.BagClass == "宝箱类")
                                            Tran.Add(good.BourseID);
                                        break;
                                    case (int)EnumShowGoodsType.Foodstuff:
                                        if (good.goods.Goods.BagClass == "材料类")
                                            Tran.Add(good.BourseID);
                                        break;
                                    case (int)EnumShowGoodsType.jewelry:
                                        if (good.goods.Goods.BagClass == "珠宝类")
                                            Tran.Add(good.BourseID);
                                        break;
                                    default:
                                        break;

                                }
                            }
                        }
                        //有名称有类型（全部）
                        if (Name != "" && GoodsType == (int)EnumShowGoodsType.all)
                        {
                            if (Name == good.goods.Goods.GoodsName)
                            {
                                Tran.Add(good.BourseID);
                            }
                        }
                        //无名称有类型
                        if (Name == "" && GoodsType != (int)EnumShowGoodsType.all)
                        {
                            // With only a category, the BagClass alone decides. A category with no
                            // case here matches nothing.
                            switch (GoodsType)
                            {
                                case (int)EnumShowGoodsType.treasures:
                                    if (good.goods.Goods.BagClass == "宝物类")
                                        Tran.Add(good.BourseID);
                                    break;
                                case (int)EnumShowGoodsType.acceleration:
                                    if (good.goods.Goods.BagClass == "加速类")
                                        Tran.Add(good.BourseID);
                                    break;
                                case (int)EnumShowGoodsType.production:
                                    if (good.goods.Goods.BagClass == "生产类")
                                        Tran.Add(good.BourseID);
                                    break;
                                case (int)EnumShowGoodsType.Box:
                                    if (good.goods.Goods.BagClass == "宝箱类")
                                        Tran.Add(good.BourseID);
                                    break;
                                case (int)EnumShowGoodsType.Foodstuff:
                                    if (good.goods.Goods.BagClass == "材料类")
                                        Tran.Add(good.BourseID);
                                    break;
                                case (int)EnumShowGoodsType.jewelry:
                                    if (good.goods.Goods.BagClass == "珠宝类")
                                        Tran.Add(good.BourseID);
                                    break;
                                default:
                                    break;

                            }
                        }
                        //无名称无类型
                        if (Name == "" && GoodsType == (int)EnumShowGoodsType.all)
                        {
                            // With no filter, every visible goods listing matches.
                            Tran.Add(good.BourseID);
                        }
                    }
                    // count is the size of the whole goods table, including entries that were
                    // hidden or filtered out.
                    count = goodsTable.Count;
                    break;
                case 2:
                    foreach (object o in new ArrayList(equipTable.Keys))
                    {
                        int key = (int)o;
                        BourseEquip equip = (BourseEquip)equipTable[key];
                        // As for goods, an equipment entry without a master listing is removed and
                        // skipped.
                        Merchandise tempEquip = Instance.GetMerchandiseInfo(equip.BourseID);
                        if (tempEquip == null)
                        {
                            equipTable.Remove(key);
                            continue;
                        }

                        bool isMaster = false;
                        Guild g1 = Singleton<GuildTable>.Instance.GetUserGuild(tempEquip.bargainor);
                        Guild g2 = Singleton<GuildTable>.Instance.GetUserGuild(player.UserID);
                        if (g1 != null && g2 != null && g1.Id == g2.Id)
                        {
                            isMaster = true;
                        }

                        if (tempEquip == null || tempEquip.timer == -1L)
                        {
                            continue;
                        }

                        if (tempEquip.guildBuy && !isMaster)
                        {
                            continue;
                        }

                        bool bl = false;
                        // When a name is given, only equipment whose definition has exactly that
                        // name passes. Without a name, every item goes on to the level, slot and
                        // quality tests.
                        if (Name != "" && !Tran.Contains(equip.BourseID))
                        {
                            if (equip.equip.Goods.GoodsName == Name)
                                bl = true;
                        }
                        else
                            bl = true;
                        // A level range applies only when HightLevel is non-zero. Both ends are
                        // inclusive, so 30 to 40 keeps level 40 but not 41.
                        if (HightLevel != 0)
                        {
                            // 0 + Data5 puts a leading digit in front of the text before parsing;
                            // for example, "12" becomes "012", which parses as 12.
                            int level = int.Parse(0 + equip.equip.Goods.Data5);
                            if (level < LowLevel || level > HightLevel)
                                bl = false;
                        }
                        // Pos and Quality filter on Data1 and Data2, each only when it is
                        // non-zero.
                        if (Pos != 0)
                        {
                            if (Pos != int.Parse(0 + equip.equip.Goods.Data1))
                                bl = false;
                        }
                        if (Quality != 0)
                        {
                            if (Quality != int.Parse(0 + equip.equip.Goods.Data2))
                                bl = false;
                        }
                        if (bl)
                        {
                            // Keeps only matches numbered from pageNum * maxIndex up to (pageNum +
                            // 1) * maxIndex - 1; page 1 of size 10 keeps matches 10 to 19. number
                            // still counts every match for PageSum.
                            if (number < (pageNum + 1) * maxIndex && number >= pageNum * maxIndex)
                                Tran.Add(equip.BourseID);
                            number++;
                        }

                    }
                    count = equipTable.Count;
                    break;
                case 3:
                    // Loops over the live keys directly, which works because this loop removes
                    // nothing from generalsTable.
                    foreach (object o in generalsTable.Keys)
                    {
                        int key = (int)o;
                        Merchandise general = (Merchandise)generalsTable[key];
                        bool isMaster = false;
                        Guild g1 = Singleton<GuildTable>.Instance.GetUserGuild(general.bargainor);
                        Guild g2 = Singleton<GuildTable>.Instance.GetUserGuild(player.UserID);
                        if (g1 != null && g2 != null && g1.Id == g2.Id)
                        {
                            isMaster = true;
                        }

                        if (general == null || general.timer == -1L)
                        {
                            continue;
                        }
                        if (general.guildBuy && !isMaster)
                        {
                            continue;
                        }
                        bool bl = false;
                        // The name is compared with the listing's display name, not with
                        // generalName.
                        if (Name != "")
                        {
                            if (Name != general.name)
                                bl = false;
                            else
                                bl = true;
                        }
                        else
                            bl = true;
                        if (HightLevel != 0)
                        {
                            if (general.level > HightLevel ||
                                general.level < LowLevel)
                                bl = false;
                        }
                        // Any category except all packs two values as GoodsType = tranceWork * 3 +
                        // profession; for example, 7 selects tranceWork 2 and profession 1.
                        if (GoodsType != (int)EnumShowGoodsType.all)
                        {
                            int tranceWorks = GoodsType / 3;
                            int profession = GoodsType % 3;
                            if (general.profession != profession ||
                                general.tranceWork != tranceWorks)
                                bl = false;
                        }
                        if (bl)
                        {
                            if (number < (pageNum + 1) * maxIndex && number >= pageNum * maxIndex)
                                Tran.Add(key);
                            number++;
                        }
                    }
                    count = generalsTable.Count;
                    break;

            }
            // Rounds up: 23 matches with maxIndex 10 give 2 + 1 = 3 pages. maxIndex must be
            // non-zero for this division.
            if (type == 1)
                PageSum = (Tran.Count / maxIndex) + ((Tran.Count % maxIndex) > 0 ? 1 : 0);
            else
            {
                PageSum = (number / maxIndex) + ((number % maxIndex) > 0 ? 1 : 0);
                // Equipment and generals were already paged inside the loop, so Tran is returned
                // as it is.
                return Tran;
            }
            // Goods are paged here from the full match list, taking indices from pageNum *
            // maxIndex onward and at most maxIndex entries.
            for (int i = 0; i < Tran.Count; i++)
            {
                if (i < (pageNum + 1) * maxIndex && i >= pageNum * maxIndex)
                    temp.Add(Tran[i]);
                if (temp.Count >= maxIndex)
                    break;

            }

            return temp;
        }



        public BourseGoods GetGoodsInfo(int t_bourseID)
        {
            // Returns the BourseGoods only when the ID is listed, the listing is of goods type and
            // goodsTable holds it; otherwise it returns null.
            if (!merchandiseDictionary.ContainsKey(t_bourseID)) return null;

            Merchandise m = (Merchandise)merchandiseDictionary[t_bourseID];
            if (m.type != (int)EnumPtBourseType.goods) return null;
            if (!goodsTable.ContainsKey(t_bourseID)) return null;

            BourseGoods bg = (BourseGoods)goodsTable[t_bourseID];

            return bg;
        }

        public BourseEquip GetEquipInfo(int t_bourseID)
        {
            // Returns the BourseEquip only when the ID is listed, the listing is equipment and
            // equipTable holds it; otherwise it returns null.
            if (!merchandiseDictionary.ContainsKey(t_bourseID)) return null;

            Merchandise m = (Merchandise)merchandiseDictionary[t_bourseID];

            if (m.type != (int)EnumPtBourseType.equipment) return null;
            if (!equipTable.ContainsKey(t_bourseID)) return null;

            BourseEquip be = (BourseEquip)equipTable[t_bourseID];
            return be;
        }

        public GeneralInfo GetGeneralInfo(int t_bourseID)
        {
            // Finds the general through GeneralManager by name, not through generalsTable, and
            // requires the seller to still own it in Sale state.
            if (!merchandiseDictionary.ContainsKey(t_bourseID)) return null;
            Merchandise m = (Merchandise)merchandiseDictionary[t_bourseID];

            if (m.type != (int)EnumPtBourseType.general) return null;

            int userID = m.bargainor;
            string name = m.generalName;

            GeneralInfo general = GeneralManager.Instance.GetGeneral(name);
            if (general == null ||
                general.UserID != userID ||
                general.State != EnumGeneralStatus.Sale)
                return null;

            return general;
        }

        public bool AccountGoodsTax(GoodsInfo t_Goods, int t_num, int times, int Money, ref int t_TaxGold, ref int t_ptExp)
        {
            // Of the inputs, only times is used. t_ptExp is a fixed 100 and gold is 5000 per time
            // unit, so times 3 gives 15000. The result is true on every call.
            t_ptExp = 100;
            t_TaxGold = 5000 * times;
            
            return true;
        }

        public bool AccountEquipTax(EquipBaseInfo t_equip, int t_times, ref int t_TaxGold, ref int t_TaxMoney)
        {
            // Fails when the equipment or its goods definition is missing. Otherwise the money tax
            // is a fixed 250 and the gold is 5000 per time unit.
            if (t_equip == null) return false;
            GoodsInfo goodsInfo = GoodsManager.Instance.GetGoods(t_equip.GoodsID);
            if (goodsInfo == null) return false;

            t_TaxMoney = 250;

            if (t_TaxMoney < 1) t_TaxMoney = 1;
            t_TaxGold = 5000 * t_times;

            return true;
        }

        public bool AccountGeneralTax(GeneralInfo t_general, int t_times, ref int t_TaxGold, ref int t_TaxMoney)
        {
            // Only an Idle general can be charged, which fits AddMerchandise switching it to Sale
            // afterwards. The money tax is a fixed 500 and the gold is 5000 per time unit.
            if (t_general == null || t_general.State != EnumGeneralStatus.Idle)
                return false;

            t_TaxMoney = 500;
            t_TaxGold = 5000 * t_times;

            return true;
        }

        public  PtMerchandise ConvertMerchandise(Merchandise p_Mer)
        {
            // Copies a listing into the protocol type sent to clients. The seller name is looked
            // up live and left empty when the emperor is unknown.
            PtMerchandise t_Mer;
            t_Mer = new PtMerchandise();
            t_Mer.BourseID = p_Mer.bourseID;
            t_Mer.GoodsID = p_Mer.goodsID;
            // LeaveTime is the remaining time in seconds under the same minute-or-hour rule. With
            // waitTime 24 in hours, one hour after showTime gives 86400 - 3600 = 82800. It goes
            // negative once the end time has passed.
            TimeSpan t_span = DateTime.Now - p_Mer.showTime;
            if (ConfigInfo.Instance.IsBourseSpeed == 1)
                t_Mer.LeaveTime = (int)(p_Mer.waitTime * 60 - t_span.TotalSeconds);
            else
                t_Mer.LeaveTime = (int)(p_Mer.waitTime * 3600 - t_span.TotalSeconds);
            t_Mer.Money = p_Mer.money;
            t_Mer.Name = p_Mer.name;
            t_Mer.Num = p_Mer.num;
            EmperorInfo emper = EmperorManager.Instance.GetEmperor(p_Mer.bargainor);
            if (emper == null)
                t_Mer.SellMan = "";
            else
                t_Mer.SellMan = emper.EmperorName;
            t_Mer.Type = p_Mer.type;
            t_Mer.level = p_Mer.level;
            t_Mer.tranceWork = p_Mer.tranceWork;
            t_Mer.profession = p_Mer.profession;
            t_Mer.GenGu = p_Mer.genGu;
            t_Mer.Quality = p_Mer.quality;
            t_Mer.Part = p_Mer.part;
            t_Mer.tax = p_Mer.tax;
            t_Mer.guildBuy = p_Mer.guildBuy;
            // Equipment sends the item definition ID, so clients see the item type instead of the
            // bag key held in goodsID.
            if (p_Mer.type == (int)EnumPtBourseType.equipment)
            {
                t_Mer.GoodsID = p_Mer.equipGoodsID;
            }
            return t_Mer;
        }
    }
    #endregion
}
