/*
 * Holds one player's in-memory state on the server: login and account fields, money, age and
 * chat-ban checks, the goods bag, the equipment bag and the timed online-reward tiers. Bag
 * contents arrive from the database through queued DbAccessItem requests whose callbacks fill
 * BagGoodsList, where entries with the same goods id are merged, and BagEquipList, keyed by a
 * unique equipment id. Each consume or receipt request follows one pattern: check the in-memory
 * bag, queue a DbAccessItem carrying a positional FinishParams array, and apply the bag change in
 * an After...Succ method. That method runs either at once, when onFinishOnlyDealError is true, or
 * from the finish callback after the database reports ErrCode 0. The batch receipt methods call
 * DbAccess synchronously and then replay the goods string into the bag. AddLoginTimerHortation
 * builds the reward tiers that IsChang later reads, so it has to run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 玩家基本信息数据结构
    /// </summary>
    public class PlayerInfo
    {
        #region 1 变量定义

        //角色登录账号标识的变量
        public string LoginName = string.Empty;
        /// <summary>
        /// Key sent with every database request built here and written into every error log line of
        /// this class.
        /// </summary>
        public int UserID;
        public string Password = "";

        //角色的基本属性的变量
        private int _money = 0; //身上持有的现金
        private int _giftCertificate = 0; //当前拥有的礼金（玩家必须通过消费现金才会得到礼金）

        /// <summary>
        /// Each assignment logs the new value together with Environment.StackTrace at debug level.
        /// The stack string is built before SvLogger.Debug is called, so every write pays for a
        /// stack capture whatever the log level. Reads return the field unchanged.
        /// </summary>
        public int Money
        {
            get
            {
                return this._money;
            }
            set
            {
                this._money = value;
                SvLogger.Debug("MoneySet StackTrace : Num = {0}, {1}", value, Environment.StackTrace);
            }
        }

        /// <summary>
        /// Same pattern as Money: each write logs the value with the full stack trace, and each
        /// read returns the stored field.
        /// </summary>
        public int GiftCertificate
        {
            get
            {
                return this._giftCertificate;
            }
            set
            {
                this._giftCertificate = value;
                SvLogger.Debug("GiftCertificateSet StackTrace : Num = {0}, {1}", value, Environment.StackTrace);
            }
        }

        public bool Gender = false;
        private byte _Age = 0;

        /// <summary>
        /// Ages under 18 are raised to 18 when LoginName contains '@' and the text after its last
        /// '@' appears in DirtyWordsManager.Instance._nonWallowList. For example, "abc@host" splits
        /// into ["abc","host"], and if "host" is listed, a stored age of 15 reads as 18. A name
        /// without '@' gives one part, so the stored age comes back as is. LoginName must not be
        /// null, because Split is called on it.
        /// </summary>
        public byte Age
        {
            get
            {
                if (this._Age < 18)
                {
                    string[] Strs = this.LoginName.Split(new char[] { '@' });
                    if (Strs.Length > 1 && DirtyWordsManager.Instance._nonWallowList != null)
                    {
                        if (DirtyWordsManager.Instance._nonWallowList.Contains(Strs[Strs.Length - 1]))
                            return 18;
                        else
                            return this._Age;
                    }
                    else
                        return this._Age;
                }
                else
                    return this._Age;
            }
            // Applies the same rule on write, so a listed suffix stores 18 in _Age itself. The
            // getter repeats the check so that a list loaded after the value was set still takes
            // effect on read.
            set
            {
                if (value < 18)
                {
                    string[] Strs = this.LoginName.Split(new char[] { '@' });
                    if (Strs.Length > 1 && DirtyWordsManager.Instance._nonWallowList != null)
                    {
                        if (DirtyWordsManager.Instance._nonWallowList.Contains(Strs[Strs.Length - 1]))
                            this._Age = 18;
                        else
                            this._Age = value;
                    }
                    else
                        this._Age = value;
                }
                else
                    this._Age = value;
            }
        }

        public string Birthday = "";
        public string Constellation = "";
        public string BloodType = "";
        public string BirthCity = "";
        public string BideCity = "";

        /// <summary>
        /// Accumulated seconds from earlier sessions. TotalOnlineTime adds the current session to
        /// it.
        /// </summary>
        public long OnlineTime = 0; //玩家的网络在线时间（秒）
        /// <summary>
        /// 玩家的总在线时间（分钟）
        /// </summary>
        public int TotalOnlineTime
        {
            get
            {
                // Adds whole seconds since LoginTime to OnlineTime and converts the sum to minutes
                // with integer division. For example, OnlineTime 3000 s plus 630 s since login
                // gives 3630 / 60 = 60 minutes. LoginTime must hold the real login time for the
                // result to mean anything, since its default lies far in the past.
                return (int)((this.OnlineTime + (int)(FengShenNetwork.Instance.GetTime() - this.LoginTime).TotalSeconds) / 60);
            }
        }
        public int IsGM = 0;
        /// <summary>
        /// With the default start far in the past and 0 minutes, the ban end is also in the past,
        /// so IsForbidChat reads false until a ban is set.
        /// </summary>
        public DateTime ForbidChatStartTime = Convert.ToDateTime("1900-01-01"); //禁言开始时间
        public int ForbidChatMinutes = 0; //禁言时长
        /// <summary>
        /// 是否处于禁言状态
        /// </summary>
        public bool IsForbidChat
        {
            get
            {
                // A negative duration means a ban with no end. Otherwise the player is banned
                // while start plus minutes is still at or after the current server time. For
                // example, start 10:00 with 30 minutes at 10:20 gives 10:30 >= 10:20, so the
                // result is true.
                if (this.ForbidChatMinutes < 0)
                    return true;
                else if (this.ForbidChatStartTime.AddMinutes(this.ForbidChatMinutes) >= FengShenNetwork.Instance.GetTime())
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// 禁言剩余时间提示信息
        /// </summary>
        public string ForbidChatLeftTimeMsg
        {
            get
            {
                // Uses the same three cases as IsForbidChat. The remaining time is cut to whole
                // minutes by the int cast, so 9.5 minutes left is shown as 9. The message is built
                // from three configured strings around that number.
                if (this.ForbidChatMinutes < 0)
                    return StringConfig.Instance.GetString("410"); //永久禁言
                else if (this.ForbidChatStartTime.AddMinutes(this.ForbidChatMinutes) >= FengShenNetwork.Instance.GetTime())
                    return StringConfig.Instance.GetString("411") + ((int)(this.ForbidChatStartTime.AddMinutes(this.ForbidChatMinutes) - FengShenNetwork.Instance.GetTime()).TotalMinutes).ToString() + StringConfig.Instance.GetString("627"); //剩余N分钟
                else
                    return StringConfig.Instance.GetString("412"); //已解除
            }
        }

        /// <summary>
        /// Plain text fields with empty defaults. No code in this class reads them.
        /// </summary>
        public string Recommender = "";
        public string WebUserID = "";

        /// <summary>
        /// Null until assigned. Consume paths, the effect expiry step and AddLoginTimerHortation
        /// all use it, and the consume paths dereference it without a check, so it must be set
        /// before goods or equipment are consumed.
        /// </summary>
        public EmperorInfo Emperor = null;

        //背包中物品清单
        public Hashtable BagGoodsList = null;
        /// <summary>
        /// 加载玩家背包中物品的详细信息
        /// </summary>
        public void LoadBagGoods()
        {
            // Builds a bag-goods load request for this UserID. Its completion is routed to
            // OnLoadPlayerBagGoodsInfoFinish, and the user id rides along as the finish parameter.
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenLoadPlayerBagGoodsInfoItem(this.UserID, 
                new DbAccessItem.OnFinishAsync(OnLoadPlayerBagGoodsInfoFinish), new object[] { this.UserID },
                false);
            // Queues the request on the main database access pool. The method returns at once, and
            // BagGoodsList fills in later when the callback runs.
            DbAccessPool.MainDbAccess.Push(dbAccessItem);
        }

        //异步加载读取玩家背包物品的回调
        void OnLoadPlayerBagGoodsInfoFinish(DbAccessItem dbAccessItem)
        {
            // Only ErrCode 0 reads the first result table. Any other code leaves the bag as it was
            // and logs the code and message with the user id.
            if (dbAccessItem.Result.ErrCode == 0)
                ReadPlayerBagGoodsInfo(dbAccessItem.OutDs.Tables[0]);
            else
                SvLogger.Error("LoadBagGoods Fail : UserID = {0}, ErrCode = {1}, ErrMsg = {2}.", this.UserID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        /// <summary>
        /// 用datatable数据体来初始化玩家的背包物品信息
        /// </summary>
        /// <param name="dtBag">玩家背包物品的描述信息</param>
        /// <returns>响应成功</returns>
        private bool ReadPlayerBagGoodsInfo(DataTable dtBag)
        {
            if (dtBag != null)
            {
                // The empty filter keeps every current row, and the view is sorted by GoodsID, so
                // rows are added in ascending goods id order.
                DataView dvRoleBag = new DataView(dtBag, "",
                                                 "GoodsID", DataViewRowState.CurrentRows);

                for (int i = 0; i < dvRoleBag.Count; i++)
                {
                    PlayerBagGoodsInfo playerBagGoodsInfo = new PlayerBagGoodsInfo();
                    // Each row becomes a new PlayerBagGoodsInfo. Column values are converted
                    // through HTBaseFunc.NullToInt rather than cast directly.
                    playerBagGoodsInfo.GoodsID = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["GoodsID"]);
                    // The catalogue lookup result is stored as is. Other callers in this class
                    // check GetGoods for null, so an unknown id can leave Goods null here.
                    playerBagGoodsInfo.Goods = GoodsManager.Instance.GetGoods(playerBagGoodsInfo.GoodsID);
                    playerBagGoodsInfo.Num = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["Num"]);
                    playerBagGoodsInfo.GiftCertificateBuyNum = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["GiftCertificateBuyNum"]);
                    // AddBagGoods merges rows that share a GoodsID by summing Num and
                    // GiftCertificateBuyNum, so duplicate rows add up and do not overwrite each
                    // other.
                    if (!this.AddBagGoods(playerBagGoodsInfo))
                        SvLogger.Error("Read PlayerBagGoodsInfo Fail : Info define error, UserID = {0}, GoodsID = {1}.", this.UserID, playerBagGoodsInfo.GoodsID);
                }

                // Returns true once the table has been walked, even if some rows were logged as
                // failures.
                return true;
            }

            // Reached only for a null table. An empty but non-null table returns true with nothing
            // added.
            SvLogger.Error("Read PlayerBagGoodsInfo Fail : Cannot read empty datatable.");
            return false;
        } //end method

        /// <summary>
        /// 添加物品到背包中
        /// </summary>
        public bool AddBagGoods(PlayerBagGoodsInfo info)
        {
            // A null info returns false and leaves the bag unchanged.
            if (info != null)
            {
                // The bag is created on first add. Until then BagGoodsList is null, which is why
                // the getters and DelBagGoods check for null first.
                if (this.BagGoodsList == null)
                    this.BagGoodsList = new Hashtable();

                // Merging example: the bag holds goods 100 with Num 3 and GiftCertificateBuyNum 1.
                // Adding Num 2 and GiftCertificateBuyNum 2 gives Num 5 and GiftCertificateBuyNum
                // 3. The incoming object itself is then not kept.
                if (this.BagGoodsList.Contains(info.GoodsID))
                {
                    PlayerBagGoodsInfo bagInfo = (PlayerBagGoodsInfo)this.BagGoodsList[info.GoodsID];
                    bagInfo.Num += info.Num;
                    bagInfo.GiftCertificateBuyNum += info.GiftCertificateBuyNum;
                }
                else
                {
                    // A new goods id stores the caller's object by reference. Later changes to
                    // that object through the caller's reference change the bag entry too.
                    this.BagGoodsList.Add(info.GoodsID, info);
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 从背包中删除或减少物品
        /// </summary>
        /// <param name="goodsID">待删除的物品标识</param>
        /// <param name="num">删除数量</param>
        /// <param name="removeGiftCertificateBuyNum">同时减少礼券购买数</param>
        /// <returns>执行成功</returns>
        public bool DelBagGoods(int goodsID, int num, bool removeGiftCertificateBuyNum)
        {
            // Returns false with no change when there is no bag yet, the id is missing, the entry
            // is null, or the bag holds fewer than num.
            if (this.BagGoodsList == null)
                return false;

            if (this.BagGoodsList.Contains(goodsID))
            {
                PlayerBagGoodsInfo bagInfo = (PlayerBagGoodsInfo)this.BagGoodsList[goodsID];
                if (bagInfo == null)
                    return false;

                // Rejects the whole request rather than taking a partial amount. Nothing is
                // changed when Num < num.
                if (bagInfo.Num < num)
                    return false;

                // When the flag is set, the gift-certificate purchase count drops by the same
                // amount but never below zero. For example, Num 5 and GiftCertificateBuyNum 2,
                // deleting 3, gives Num 2 and GiftCertificateBuyNum 0.
                bagInfo.Num -= num;
                if (removeGiftCertificateBuyNum)
                {
                    if (bagInfo.GiftCertificateBuyNum >= num)
                        bagInfo.GiftCertificateBuyNum -= num;
                    else
                        bagInfo.GiftCertificateBuyNum = 0;
                }
                //如果物品的数量减少为0则完全从装包中移除
                if (bagInfo.Num == 0)
                    this.BagGoodsList.Remove(goodsID);
                // The entry is removed only when Num reaches exactly 0. A num of 0 succeeds and
                // changes nothing.
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取背包中的物品实例信息
        /// </summary>
        public PlayerBagGoodsInfo GetBagGoods(int goodsID)
        {
            if (this.BagGoodsList == null)
                return null;
            // Hashtable returns null for a missing key, so an absent goods id gives null instead
            // of throwing.
            return (PlayerBagGoodsInfo)this.BagGoodsList[goodsID];
        }

        /// <summary>
        /// 为开启指定行动宝箱统计购买的指定行动物品总数量，以及本帮会的指定行动物品数量
        /// </summary>
        /// <param name="actBox">行动宝箱</param>
        /// <param name="actGoodsList">准备开的宝箱涉及的所有行动物品清单</param>
        /// <param name="userGroupActGoodsID">玩家对应帮会的行动物品编号</param>
        /// <param name="totalNum">输出，统计到的行动物品总数量</param>
        /// <param name="groupGoodsNum">输出，统计到的该帮会行动物品数量</param>
        public void GetActGoodsNumForOpenActBox(GoodsInfo actBox, List<int> actGoodsList, int userGroupActGoodsID, out int totalNum, out int groupGoodsNum)
        {
            // Both outputs start at zero, so a missing bag or an empty list yields 0 and 0.
            totalNum = 0;
            groupGoodsNum = 0;

            if (this.BagGoodsList != null)
            {
                // Sums the bag count of every listed id present in the bag. Ids absent from the
                // bag add nothing, and an id listed twice is counted twice. Example: list
                // [101,102] with bag 101→3 and 102→4, and userGroupActGoodsID 102, gives totalNum
                // 7 and groupGoodsNum 4.
                foreach (int goodsID in actGoodsList)
                {
                    PlayerBagGoodsInfo bagInfo = (PlayerBagGoodsInfo)this.BagGoodsList[goodsID];
                    if (bagInfo != null)
                    {
                        totalNum += bagInfo.Num;
                        if (goodsID == userGroupActGoodsID)
                            groupGoodsNum += bagInfo.Num;
                    }
                }
            }
        }

        /// <summary>
        /// Equipment bag keyed by EquipUniqueID. It is null until first add or load, like
        /// BagGoodsList.
        /// </summary>
        public Hashtable BagEquipList = null;

        //登录游戏基本信息的变量
        public short SessionID = -1;
        /// <summary>
        /// LoginIP and LoginTime are login session values. TotalOnlineTime and IsChang both measure
        /// from LoginTime.
        /// </summary>
        public string LoginIP = string.Empty;
        public DateTime LoginTime = Convert.ToDateTime("1900-01-01");
        public DateTime LastTimlySaveTime = Convert.ToDateTime("1900-01-01");

        //剧情的变量
        public int MailLoaded = 0;
        public int SendMailLoaded = 0;
        public int QuestLoaded = 0;
        public int GuildLoaded = 0;
        public int ReportLoaded = 0;

        public int OccupyCacheID = 0; //属于该玩家的卡位缓存最后的物理实例ID编号，在创建或者复位该缓存时需要加1
        public Hashtable OccupyCaches = new Hashtable(); //玩家自己本地缓存的卡位信息，以及其中的未开启卡位的缓存信息

        //Player Hortation 
        public int NowOnLinePos = 0;
        /// <summary>
        /// Tier id whose overdue point IsChang has found passed. IsChang returns 2 when it changes.
        /// </summary>
        public int TimeOverduePos = 0;
        /// <summary>
        /// Keyed by tier id 1 to 5 as filled by AddLoginTimerHortation, with LoginTimerHortation
        /// values.
        /// </summary>
        public Hashtable HortationList = new Hashtable();
        /// <summary>
        /// Builds five reward tiers with ids 1 to 5, but only when Emperor is set. Hashtable.Add
        /// throws on an existing key, so calling this twice without clearing HortationList raises
        /// an exception on id 1.
        /// </summary>
        public void AddLoginTimerHortation()
        {
            if (this.Emperor != null)
            {
                for (int i = 1; i < 6; i++)
                {
                    LoginTimerHortation temp = new LoginTimerHortation();
                    temp.HortationID = i;
                    // Each tier records the emperor's Vip value at build time.
                    temp.Vip = this.Emperor.Vip();
                    string date = this.Emperor.HortationMessage;
                    int hour05 = 1, hour1 = 1, hour2 = 1, hour3 = 1, hour5 = 1;
                    // The code reads HortationMessage as ';'-separated fields: field 0 a date, and
                    // fields 1 to 5 the saved states of tiers 1 to 5. An empty message keeps every
                    // state at 1.
                    if (date != "")
                    {
                        // If the saved date is not today's date by the local clock, all five
                        // states reset to 1. Only a message dated today restores the stored
                        // states, parsed with int.Parse, which throws on a non-numeric field.
                        if (DateTime.Parse(HTBaseFunc.DepartStr(date, ";", 0)).Date != DateTime.Now.Date)
                        {
                            hour05 = 1;
                            hour1 = 1;
                            hour2 = 1;
                            hour3 = 1;
                            hour5 = 1;
                        }
                        else
                        {
                            hour05 = int.Parse(HTBaseFunc.DepartStr(date, ";", 1));
                            hour1 = int.Parse(HTBaseFunc.DepartStr(date, ";", 2));
                            hour2 = int.Parse(HTBaseFunc.DepartStr(date, ";", 3));
                            hour3 = int.Parse(HTBaseFunc.DepartStr(date, ";", 4));
                            hour5 = int.Parse(HTBaseFunc.DepartStr(date, ";", 5));
                        }
                    }
                    // Each tier's required time is a base number of seconds divided by the
                    // configured speed with integer division. For example, speed 2 turns tier 3's
                    // 3600 into 1800. A speed of 0 throws DivideByZeroException.
                    int HortationOnLineSpeed = ConfigInfo.Instance.HortatiOnLineSpeed;
                    if (i == 1)
                    {
                        temp.NeedTime = 300 / HortationOnLineSpeed;
                        temp.ComHortation = hour05;
                    }
                    if (i == 2)
                    {
                        temp.NeedTime = 1800 / HortationOnLineSpeed;
                        temp.ComHortation = hour1;
                    }
                    if (i == 3)
                    {
                        temp.NeedTime = 3600 / HortationOnLineSpeed;
                        temp.ComHortation = hour2;
                    }
                    if (i == 4)
                    {
                        temp.NeedTime = 7200 / HortationOnLineSpeed;
                        temp.ComHortation = hour3;
                    }
                    if (i == 5)
                    {
                        temp.NeedTime = 10800 / HortationOnLineSpeed;
                        temp.ComHortation = hour5;
                    }
                    // Each loop pass parses the message again and adds one tier. After the loop,
                    // HortationList holds keys 1 through 5.
                    this.HortationList.Add(i, temp);
                }
            }
        }
        /// <summary>
        /// Returns 1 when the reached tier changed, 2 when the overdue tier changed, and 0
        /// otherwise. A return of 1 ends the call before any overdue check, so the overdue stage
        /// only runs on a call where the reached tier stays the same.
        /// </summary>
        public int IsChang(DateTime dt)
        {
            DateTime dtime = DateTime.Now;
            int lasttime = 0;

            // Only the day of the month is compared with LoginTime's day. If it differs, time is
            // counted from local midnight. If it matches, time is counted from LoginTime. For
            // example, login at 23:50 and now 00:20 gives 1200 seconds since midnight.
            if (dtime.Day != this.LoginTime.Day)
            {
                TimeSpan ts1 = new TimeSpan(dtime.Ticks);
                ts1 = ts1.Subtract(new TimeSpan(dtime.Date.Ticks));
                // Convert.ToInt32 rounds the fractional seconds to the nearest whole number.
                lasttime = Convert.ToInt32(ts1.TotalSeconds);
            }
            else
            {
                TimeSpan ts1 = new TimeSpan(dtime.Ticks);
                ts1 = ts1.Subtract(new TimeSpan(this.LoginTime.Ticks));
                lasttime = Convert.ToInt32(ts1.TotalSeconds);
            }
            // The positions are saved before the checks so the method can later tell whether they
            // changed.
            int nowOnLine = this.NowOnLinePos;
            int timeOverdue = this.TimeOverduePos;
            int HortationOnLineSpeed = ConfigInfo.Instance.HortatiOnLineSpeed;
            // Only the highest threshold that lasttime exceeds is tested, from tier 5 down to tier
            // 1. Its tier becomes NowOnLinePos unless that tier's ComHortation is 2. Example with
            // speed 1: lasttime 4000 exceeds 3600, so tier 3 is chosen. If tier 3's state is not 2
            // and NowOnLinePos was 2, the call returns 1.
            if (lasttime > 10800 / HortationOnLineSpeed)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 5)
                        if (temp.ComHortation != 2)
                            this.NowOnLinePos = temp.HortationID;
                }
            }
            else if (lasttime > 7200 / HortationOnLineSpeed)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 4)
                        if (temp.ComHortation != 2)
                            this.NowOnLinePos = temp.HortationID;
                }
            }
            else if (lasttime > 3600 / HortationOnLineSpeed)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 3)
                        if (temp.ComHortation != 2)
                            this.NowOnLinePos = temp.HortationID;
                }
            }
            else if (lasttime > 1800 / HortationOnLineSpeed)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 2)
                        if (temp.ComHortation != 2)
                            this.NowOnLinePos = temp.HortationID;
                }
            }
            else if (lasttime > 300 / HortationOnLineSpeed)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 1)
                        if (temp.ComHortation != 2)
                            this.NowOnLinePos = temp.HortationID;
                }
            }
            // The change is detected here and returned before the overdue thresholds are looked
            // at.
            if (nowOnLine != this.NowOnLinePos)
                return 1;
            // Each overdue threshold is a tier's required time plus
            // ConfigInfo.Instance.HortatiTimeOverdue. As above, only the highest threshold
            // exceeded is tested. That tier becomes TimeOverduePos only when its ComHortation is
            // 4.
            if (lasttime > 10800 / HortationOnLineSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 5 && temp.ComHortation == 4)
                    {
                        this.TimeOverduePos = temp.HortationID;
                    }
                }
            }
            else if (lasttime > 7200 / HortationOnLineSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 4 && temp.ComHortation == 4)
                    {
                        this.TimeOverduePos = temp.HortationID;
                    }
                }
            }
            else if (lasttime > 3600 / HortationOnLineSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 3 && temp.ComHortation == 4)
                    {
                        this.TimeOverduePos = temp.HortationID;
                    }
                }
            }
            else if (lasttime > 1800 / HortationOnLineSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 2 && temp.ComHortation == 4)
                    {
                        this.TimeOverduePos = temp.HortationID;
                    }
                }
            }
            else if (lasttime > 300 / HortationOnLineSpeed + ConfigInfo.Instance.HortatiTimeOverdue)
            {
                foreach (object l in this.HortationList.Values)
                {
                    LoginTimerHortation temp = (LoginTimerHortation)l;
                    if (temp.HortationID == 1 && temp.ComHortation == 4)
                    {
                        this.TimeOverduePos = temp.HortationID;
                    }
                }
            }
            // Returns 2 only when the overdue stage moved TimeOverduePos. When neither position
            // changed, the result is 0.
            if (timeOverdue != this.TimeOverduePos)
                return 2;
            return 0;
        }
        public int bzmIntoCout = 0; //不周山世界BOSS探索次数，当天清零
        public int buzhoushanXiuLianType = 0;

        public string CardID = "";
        //卡人引入的配置，防止CARD中途调用，不会影响系统自身的卡配置
        public int IsK = 0; //卡人标准级进出
        public int _NumPlayer = 1; //卡人地图内玩家数
        public int _LimitTime = 0; //卡人进入多长时间后被踢出 单位秒
        /// <summary>
        /// 加载玩家背包中装备的详细信息
        /// </summary>
        public void LoadBagEquip()
        {
            // Equipment counterpart of LoadBagGoods. It queues the request and returns, and
            // OnLoadPlayerBagEquipInfoFinish fills BagEquipList later.
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenLoadPlayerBagEquipInfoItem(this.UserID, 
                new DbAccessItem.OnFinishAsync(OnLoadPlayerBagEquipInfoFinish), new object[] { this.UserID },
                false);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);
        }

        //异步加载读取玩家背包装备的回调
        void OnLoadPlayerBagEquipInfoFinish(DbAccessItem dbAccessItem)
        {
            // As with goods, only ErrCode 0 reads table 0. Failures are logged and leave the
            // equipment bag unchanged.
            if (dbAccessItem.Result.ErrCode == 0)
                this.ReadPlayerBagEquipInfo(dbAccessItem.OutDs.Tables[0]);
            else
                SvLogger.Error("LoadBagEquip Fail : UserID = {0}, ErrCode = {1}, ErrMsg = {2}.", this.UserID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }

        /// <summary>
        /// 用datatable数据体来初始化玩家的背包装备信息
        /// </summary>
        /// <param name="dtBag">玩家背包中装备的描述信息</param>
        /// <returns>响应成功</returns>
        private bool ReadPlayerBagEquipInfo(DataTable dtBag)
        {
            if (dtBag != null)
            {
                // Rows are walked sorted by GoodsID, then by EquipUniqueID.
                DataView dvRoleBag = new DataView(dtBag, "",
                                                 "GoodsID,EquipUniqueID", DataViewRowState.CurrentRows);

                for (int i = 0; i < dvRoleBag.Count; i++)
                {
                    PlayerBagEquipInfo playerBagEquipInfo = new PlayerBagEquipInfo();
                    playerBagEquipInfo.EquipUniqueID = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["EquipUniqueID"]);
                    playerBagEquipInfo.GoodsID = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["GoodsID"]);
                    playerBagEquipInfo.Goods = GoodsManager.Instance.GetGoods(playerBagEquipInfo.GoodsID);
                    playerBagEquipInfo.ForgeLevel = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["ForgeLevel"]);
                    playerBagEquipInfo.Endure = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["Endure"]);
                    playerBagEquipInfo.CurrMaxEndure = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["CurrMaxEndure"]);
                    // Treated as true only when the column value is exactly 1.
                    playerBagEquipInfo.GiftCertificateOpen = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["GiftCertificateOpen"]) == 1;
                    playerBagEquipInfo.HoleGem1 = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["HoleGem1"]);
                    playerBagEquipInfo.HoleGem2 = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["HoleGem2"]);
                    playerBagEquipInfo.HoleGem3 = ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["HoleGem3"]);
                    // Any non-zero column value gives true, and 0 or a value NullToInt turns into
                    // 0 gives false.
                    playerBagEquipInfo.isTie = ((ServerUtility.HTBaseFunc.NullToInt(dvRoleBag[i]["isTie"]) == 0 ? 0 : 1) != 0);

                    // Unlike goods, equipment rows are never merged. A second row with an
                    // EquipUniqueID already in the bag is rejected by AddBagEquip and logged, and
                    // the first row stays in the bag.
                    if (!this.AddBagEquip(playerBagEquipInfo))
                        SvLogger.Error("Read PlayerBagEquipInfo Fail : Info define error, UserID = {0}, GoodsID = {1}, EquipUniqueID = {2}.", this.UserID, playerBagEquipInfo.GoodsID, playerBagEquipInfo.EquipUniqueID);
                }

                return true;
            }

            SvLogger.Error("Read PlayerBagEquipInfo Fail : Cannot read empty datatable.");
            return false;
        } //end method

        /// <summary>
        /// 添加装备到背包中
        /// </summary>
        public bool AddBagEquip(PlayerBagEquipInfo info)
        {
            // A null info and an EquipUniqueID already present both return false. A new id stores
            // the caller's object by reference.
            if (info != null)
            {
                // Lazily created, so GetBagEquip and DelBagEquip handle a null bag by returning
                // null or false.
                if (this.BagEquipList == null)
                    this.BagEquipList = new Hashtable();

                if (this.BagEquipList.Contains(info.EquipUniqueID))
                {
                    return false;
                }
                else
                {
                    this.BagEquipList.Add(info.EquipUniqueID, info);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 从背包中删除或减少装备
        /// </summary>
        /// <param name="equipUniqueID">待删除的装备的装备唯一标识</param>
        /// <returns>执行成功</returns>
        public bool DelBagEquip(int equipUniqueID)
        {
            // Removes the whole entry, since each equipment id stands for one item. Returns false
            // when there is no bag or the id is absent.
            if (this.BagEquipList == null)
                return false;

            if (this.BagEquipList.Contains(equipUniqueID))
            {
                this.BagEquipList.Remove(equipUniqueID);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取背包中的装备实例信息
        /// </summary>
        public PlayerBagEquipInfo GetBagEquip(int equipUniqueID)
        {
            if (this.BagEquipList == null)
                return null;
            // A missing id returns null through the Hashtable indexer.
            return (PlayerBagEquipInfo)this.BagEquipList[equipUniqueID];
        }
        #endregion 1 变量定义

        #region 2 玩家的基本数据操作业务函数

        #region 消耗背包物品

        /// <summary>
        /// 请求异步执行消耗背包物品（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="goodsID">待消耗的物品编号</param>
        /// <param name="num">消耗数量</param>
        /// <param name="consumeMode">消耗物品操作模式：0-使用，1-转赠好友，2-挂起售卖，3-直接出售，4-修改玩家信息</param>
        /// <param name="target">指令的作用目标</param>
        /// <param name="onFinishOnlyDealError">异步回应模式：true-仅处理失败情况，忽略处理成功情形的代码；false-正常回应</param>
        /// <returns></returns>
        public ErrInfo AsyncConsumeBagGoods(int goodsID, int num, int consumeMode, string target, bool onFinishOnlyDealError)
        {
            // Convenience overload with no added callback. The finish handler then skips the
            // callback step.
            return this.AsyncConsumeBagGoods(goodsID, num, consumeMode, target, onFinishOnlyDealError, null, null);
        }
        /// <summary>
        /// Called after the database finishes, on success or failure. The third argument is the
        /// stored procedure's p_giftCertificateBuyed flag on success and false on failure.
        /// </summary>
        public delegate void OnConsumeBagGoodsCallbackAsync(DbAccessItem item, Object[] callbackParams, bool giftCertificateBuyed);
        /// <summary>
        /// 请求异步执行消耗背包物品（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="goodsID">待消耗的物品编号</param>
        /// <param name="num">消耗数量</param>
        /// <param name="consumeMode">消耗物品操作模式：0-使用，1-转赠好友，2-挂起售卖，3-直接出售，4-修改玩家信息</param>
        /// <param name="target">指令的作用目标</param>
        /// <param name="onFinishOnlyDealError">异步回应模式：true-仅处理失败情况，忽略处理成功情形的代码；false-正常回应</param>
        /// <param name="addedCallback">成功执行玩家没有装备该物品对应的效果类型时的异步回应函数</param>
        /// <param name="addedCallbackParams">成功执行玩家没有装备该物品对应的效果类型时的异步回应函数的用户自定义参数</param>
        /// <returns></returns>
        public ErrInfo AsyncConsumeBagGoods(int goodsID, int num, int consumeMode, string target, bool onFinishOnlyDealError, OnConsumeBagGoodsCallbackAsync addedCallback, Object[] addedCallbackParams)
        {
            // useIntervalGroupID, effectTimeLong and expireTime keep their defaults unless a
            // branch below sets them, and they are sent to the database as is.
            ErrInfo rtnInfo = new ErrInfo();
            int useIntervalGroupID = 0;
            int effectTimeLong = 0;
            // One server time is read once and reused for the expiry math, the request, the finish
            // parameters and the operation log, so all of them agree.
            DateTime useTime = FengShenNetwork.Instance.GetTime();
            DateTime expireTime = Convert.ToDateTime("1900-01-01");

            PlayerBagGoodsInfo bagInfo = this.GetBagGoods(goodsID);
            // ErrCode 1 means the goods are missing or at zero count. ErrCode 2 means the bag
            // holds fewer than num. The async finish handler maps the same codes to the same
            // configured strings.
            if (bagInfo == null || bagInfo.Num == 0)
            {
                rtnInfo.ErrCode = 1;
                rtnInfo.ErrMsg = StringConfig.Instance.GetString("413"); //没有该物品
                return rtnInfo;
            }

            if (bagInfo.Num < num)
            {
                rtnInfo.ErrCode = 2;
                rtnInfo.ErrMsg = StringConfig.Instance.GetString("414"); //在背包中已经找不到足够数量的该物品
                return rtnInfo;
            }

            //如果是改变剧情进度的宝箱
            if (bagInfo.Goods.GoodsClass == EnumGoodsClass.CimeliaChest && consumeMode == 0)
            {
                int cimeliaChestType = HTBaseFunc.StringToInt32(bagInfo.Goods.Data1);
                if (cimeliaChestType == 1)
                {
                    useIntervalGroupID = HTBaseFunc.StringToInt32(bagInfo.Goods.Data2);
                    PlayerBagGoodsInfo useIntervalGoodsInfo = this.GetBagGoods(useIntervalGroupID);
                    if (useIntervalGoodsInfo == null || useIntervalGoodsInfo.Num <= 0)
                    {
                        rtnInfo.ErrCode = 6;
                        rtnInfo.ErrMsg = StringConfig.Instance.GetString("415"); //使用物品前未达到基础物品的使用次数要求
                        return rtnInfo;
                    }
                }
            }

            // Effect goods used in mode 0 extend an expiry. The duration per item comes from
            // GoodsMaintenanceInfo in hours and is multiplied by num.
            if (bagInfo.Goods.GroupID > 0 && consumeMode == 0)
            {
                effectTimeLong = GoodsMaintenanceInfo.GetContinueTimeLong(bagInfo.Goods);

                expireTime = useTime;
                PlayerCumulateEffectInfo cumulateEffect;
                // GeneralAdd goods look up the existing effect by the target string. Other classes
                // use the empty target, so each target keeps its own expiry only for GeneralAdd.
                if (bagInfo.Goods.GoodsClass == EnumGoodsClass.GeneralAdd)
                    cumulateEffect = this.Emperor.GetCumulateEffect(bagInfo.Goods.GroupID, target);
                else
                    cumulateEffect = this.Emperor.GetCumulateEffect(bagInfo.Goods.GroupID, "");

                // An effect still active at useTime is extended from its current expiry. Otherwise
                // the time starts from now. Example: 24 hours per item, num 2, and an effect with
                // 10 hours left gives an expiry 58 hours from now.
                if (cumulateEffect != null && cumulateEffect.ExpireTime >= useTime)
                    expireTime = cumulateEffect.ExpireTime;

                expireTime = expireTime.AddHours(effectTimeLong * num);
                // Called with the same useTime before the request is queued.
                this.Emperor.RegularityCalc(useTime);
            }

            // FinishParams are positional: 0 goods, 1 num, 2 expireTime, 3 target, 4
            // useIntervalGroupID, 5 consumeMode, 6 UserID, 7 useTime, 8 effectTimeLong, 9
            // addedCallback, 10 addedCallbackParams. OnAsyncConsumeBagGoodsFinish and
            // AfterConsumeBagGoodsSucc read them by index, so the order must stay in step with
            // those readers.
            DbAccessItem dbAccessItem = 
                DbAccessItemGen.Instance.GenConsumeBagGoodsItem(this.UserID, bagInfo.Goods, num, 
                    useIntervalGroupID, useTime, target, effectTimeLong, expireTime, consumeMode,
                    new DbAccessItem.OnFinishAsync(this.OnAsyncConsumeBagGoodsFinish), new Object[] { bagInfo.Goods, num, expireTime, target, 
                    useIntervalGroupID, consumeMode, this.UserID, useTime, effectTimeLong, addedCallback, addedCallbackParams },
                    onFinishOnlyDealError);
            // The request is queued and the method does not wait for it. The result arrives in
            // OnAsyncConsumeBagGoodsFinish.
            DbAccessPool.MainDbAccess.Push(dbAccessItem);

            //如果对效率有严格要求可以考虑开启此分支的逻辑，前提是需要确保Consume操作的逻辑一致性错误几率很小
            if (onFinishOnlyDealError)
                this.AfterConsumeBagGoodsSucc(dbAccessItem.FinishParams);

            //指令执行消息日志统计
            OperateManager.Instance.AddOperate(this.UserID, "UseGoods-" + goodsID.ToString(), "UseGoods", 
                useTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // The caller receives the queued item in Param. It can use it to follow the request,
            // for example through its FinishParams.
            rtnInfo.Param = dbAccessItem;
            return rtnInfo;
        }
        /// <summary>
        /// Runs when the database finishes a consume request. It applies the success-side bag and
        /// effect changes, or maps and logs the error, and then calls any added callback in both
        /// cases.
        /// </summary>
        private void OnAsyncConsumeBagGoodsFinish(DbAccessItem dbAccessItem)
        {
            GoodsInfo goodsInfo = (GoodsInfo)dbAccessItem.FinishParams[0];
            OnConsumeBagGoodsCallbackAsync addedCallback = (OnConsumeBagGoodsCallbackAsync)dbAccessItem.FinishParams[9];
            DateTime expireTime = (DateTime)dbAccessItem.FinishParams[2];
            Object[] addedCallbackParams = (Object[])dbAccessItem.FinishParams[10];
            int effectTimeLong = (int)dbAccessItem.FinishParams[8];
            int num = (int)dbAccessItem.FinishParams[1];

            bool giftCertificateBuyed = false;

            if (dbAccessItem.Result.ErrCode == 0)
            {
                // Reads the stored procedure output p_giftCertificateBuyed. The value 1 means
                // true, and it is passed on to the added callback.
                giftCertificateBuyed = 
                    HTBaseFunc.NullToInt(HTDBBaseFunc.GetStoredProcedureParam(dbAccessItem.SpParams, "p_giftCertificateBuyed").Value) == 1;
	            //判断拳力增加效果的特殊累加
	            bool zhenTuVipGroup = false;
	            // Records whether the goods' group had no active effect (target "") at this point.
	            // When the request was made with onFinishOnlyDealError, the effect was already
	            // added at request time, so this check sees it. Otherwise the check runs before
	            // AfterConsumeBagGoodsSucc below adds the effect.
	            if (this.Emperor.GetCumulateEffect(goodsInfo.GroupID, "") == null || this.Emperor.GetCumulateEffect(goodsInfo.GroupID, "").ExpireTime <= FengShenNetwork.Instance.GetTime())
	            {
		            zhenTuVipGroup = true;
	            }
                // Skipped when the bag was already updated at request time, so the count is not
                // deducted twice.
                if (! dbAccessItem.OnFinishOnlyDealError)
                    this.AfterConsumeBagGoodsSucc(dbAccessItem.FinishParams);

                // Using group 101 goods pushes every still-active effect in groups 4 to 8 forward
                // by the same effectTimeLong * num hours that the new group 101 effect received.
                if (101 == goodsInfo.GroupID)
                {
                    if (this.Emperor.CumulateEffectList != null)
                    {
                        foreach (object temp in this.Emperor.CumulateEffectList.Values)
                        {
                            PlayerCumulateEffectInfo tempVip = (PlayerCumulateEffectInfo)temp;
                            if (tempVip.ExpireTime > FengShenNetwork.Instance.GetTime())
                            {
                                if (tempVip.GroupID >= 4 && tempVip.GroupID <= 8)
                                {
                                    tempVip.ExpireTime = tempVip.ExpireTime.AddHours(effectTimeLong * num);
                                }
                            }
                        }
                    }
                }
                // Applies only when the group had no active effect before this use. For each
                // active group 101 effect, its remaining time is added to this group's effect.
                // Example: group 101 has 5 hours left, and the new group 6 effect ends in 24
                // hours, so it ends in 29 hours.
                if (goodsInfo.GroupID >= 4 && goodsInfo.GroupID <= 8 && zhenTuVipGroup == true)
                {
                    if (this.Emperor.CumulateEffectList != null)
                    {
                        foreach (object temp in this.Emperor.CumulateEffectList.Values)
                        {
                            PlayerCumulateEffectInfo tempVip = (PlayerCumulateEffectInfo)temp;
                            if (tempVip.ExpireTime > FengShenNetwork.Instance.GetTime())
                            {
                                if (101 == tempVip.GroupID)
                                {
                                    PlayerCumulateEffectInfo GroupVip = this.Emperor.GetCumulateEffect(goodsInfo.GroupID, "");
                                    if (GroupVip != null)
                                    {
                                        GroupVip.ExpireTime += (tempVip.ExpireTime - FengShenNetwork.Instance.GetTime());

                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // -9999 keeps the error message already set on the result. Codes 1, 2, 4, 5 and 6
                // get configured texts. Code 5's text is formatted with the goods' UseInterval.
                // Any other code becomes "ErrCode=n".
                switch (dbAccessItem.Result.ErrCode)
                {
                    case -9999:
                        break;
                    case 1:
                        dbAccessItem.Result.ErrMsg = StringConfig.Instance.GetString("413");
                        break;
                    case 2:
                        dbAccessItem.Result.ErrMsg = StringConfig.Instance.GetString("414");
                        break;
                    case 4:
                        dbAccessItem.Result.ErrMsg = StringConfig.Instance.GetString("416"); //玩家拳力次数不足，不能开宝箱
                        break;
                    case 5:
                        dbAccessItem.Result.ErrMsg = string.Format(StringConfig.Instance.GetString("417"), goodsInfo.UseInterval.ToString()); //使用间隔时间不够，获得该物品至少%s小时后才能使用
                        break;
                    case 6:
                        dbAccessItem.Result.ErrMsg = StringConfig.Instance.GetString("415");
                        break;
                    default:
                        dbAccessItem.Result.ErrMsg = "ErrCode=" + dbAccessItem.Result.ErrCode.ToString();
                        break;
                }

                // The log reads every FinishParams slot by index, so it depends on the layout
                // built in AsyncConsumeBagGoods.
                SvLogger.Error("ConsumeBagGoods Error : UserID = {0}, GoodsID = {1}, Num = {2}, KeyID = {3}, UseTime = {4}, Target = {5}, EffectTimeLong = {6}, ExpireTime = {7}, UseMode = {8}, ErrCode = {9}, ErrMsg = {10}.",
                    dbAccessItem.FinishParams[6], ((GoodsInfo)dbAccessItem.FinishParams[0]).GoodsID, dbAccessItem.FinishParams[1], 
                    dbAccessItem.FinishParams[4], Convert.ToDateTime(dbAccessItem.FinishParams[7]).ToString("yyyy-MM-dd HH:mm:ss.fff"), 
                    dbAccessItem.FinishParams[3], dbAccessItem.FinishParams[8], Convert.ToDateTime(dbAccessItem.FinishParams[2]).ToString("yyyy-MM-dd HH:mm:ss.fff"), 
                    dbAccessItem.FinishParams[5], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }

            // The added callback runs after success or failure handling, so it sees the updated
            // bag on success and the mapped ErrMsg on failure.
            if (addedCallback != null)
                addedCallback(dbAccessItem, addedCallbackParams, giftCertificateBuyed);
        }
        /// <summary>
        /// Applies a confirmed or assumed consume to memory. It runs from the request method when
        /// onFinishOnlyDealError is true, or from the finish handler on success otherwise.
        /// </summary>
        private void AfterConsumeBagGoodsSucc(Object[] afterParam)
        {
            GoodsInfo goodsInfo = (GoodsInfo)afterParam[0];
            int num = (int)afterParam[1];
            DateTime expireTime = HTBaseFunc.NullToDateTime(afterParam[2]);
            string target = HTBaseFunc.NullToStr(afterParam[3]);
            int useIntervalGoodsID = (int)afterParam[4];
            int consumeMode = (int)afterParam[5];

            //1 减少物品的数量
            this.DelBagGoods(goodsInfo.GoodsID, num, true);
            // The chest's companion goods are reduced by the same num as the chest itself.
            if (useIntervalGoodsID > 0)
                this.DelBagGoods(useIntervalGoodsID, num, true);

            //2 设置增加效果
            if (goodsInfo.GroupID > 0 && consumeMode == 0)
            {
                PlayerCumulateEffectInfo cumulateEffect = new PlayerCumulateEffectInfo();
                cumulateEffect.GroupID = goodsInfo.GroupID;
                cumulateEffect.CumulateGroup = goodsInfo.CumulateGroup;
                cumulateEffect.ExpireTime = expireTime;
                if (goodsInfo.GoodsClass == EnumGoodsClass.GeneralAdd)
                {
                    cumulateEffect.UseType = 1;
                    cumulateEffect.Target = target;
                }
                else
                {
                    cumulateEffect.UseType = 0;
                    cumulateEffect.Target = "";
                }
                this.Emperor.AddCumulateEffect(cumulateEffect);
            }
        }

        #endregion 消耗背包物品

        #region 消耗背包装备

        /// <summary>
        /// 请求异步执行消耗背包装备（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="equipUniqueID">待消耗的装备的装备唯一标识</param>
        /// <param name="consumeMode">使用装备操作模式：0-使用，1-转赠好友，2-挂起售卖，3-直接出售，4-修改玩家信息</param>
        /// <param name="target">指令的作用目标</param>
        /// <param name="onFinishOnlyDealError">异步回应模式：true-仅处理失败情况，忽略处理成功情形的代码；false-正常回应</param>
        /// <returns></returns>
        public ErrInfo AsyncConsumeBagEquip(int equipUniqueID, int consumeMode, string target, bool onFinishOnlyDealError)
        {
            // Convenience overload with no added callback.
            return this.AsyncConsumeBagEquip(equipUniqueID, consumeMode, target, onFinishOnlyDealError, null, null);
        }
        /// <summary>
        /// Called after the database finishes an equipment consume, on success or failure, with the
        /// caller's extra parameters.
        /// </summary>
        public delegate void OnConsumeBagEquipCallbackAsync(DbAccessItem item, Object[]callbackParams);
        /// <summary>
        /// 请求异步执行消耗背包装备（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="equipUniqueID">待消耗的装备的装备唯一标识</param>
        /// <param name="consumeMode">使用装备操作模式：0-使用，1-转赠好友，2-挂起售卖，3-直接出售，4-修改玩家信息</param>
        /// <param name="target">指令的作用目标</param>
        /// <param name="onFinishOnlyDealError">异步回应模式：true-仅处理失败情况，忽略处理成功情形的代码；false-正常回应</param>
        /// <param name="addedCallback">成功执行消耗背包装备时的异步回应函数</param>
        /// <param name="addedCallbackParams">成功执行消耗背包装备时的异步回应函数的用户自定义参数</param>
        /// <returns></returns>
        public ErrInfo AsyncConsumeBagEquip(int equipUniqueID, int consumeMode, string target, bool onFinishOnlyDealError, OnConsumeBagEquipCallbackAsync addedCallback, Object[] addedCallbackParams)
        {
            ErrInfo rtnInfo = new ErrInfo();
            DateTime useTime = FengShenNetwork.Instance.GetTime();

            // The only local check is that the item exists. A missing id returns ErrCode 1 without
            // queuing anything.
            PlayerBagEquipInfo bagInfo = this.GetBagEquip(equipUniqueID);
            if (bagInfo == null)
            {
                rtnInfo.ErrCode = 1;
                rtnInfo.ErrMsg = StringConfig.Instance.GetString("418"); //没有该装备
                return rtnInfo;
            }

            // Called with useTime on every equipment consume, before the request is queued.
            this.Emperor.RegularityCalc(useTime);

            // FinishParams layout: 0 bagInfo, 1 target, 2 consumeMode, 3 UserID, 4 useTime, 5
            // addedCallback, 6 addedCallbackParams. The finish handler and
            // AfterConsumeBagEquipSucc read them by these indexes.
            DbAccessItem dbAccessItem =
                DbAccessItemGen.Instance.GenConsumeBagEquipItem(this.UserID, bagInfo, useTime, target, consumeMode,
                    new DbAccessItem.OnFinishAsync(this.OnAsyncConsumeBagEquipFinish), new Object[] { bagInfo, target, consumeMode, 
                    this.UserID, useTime, addedCallback, addedCallbackParams },
                    onFinishOnlyDealError);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);

            //如果对效率有严格要求可以考虑开启此分支的逻辑，前提是需要确保Consume操作的逻辑一致性错误几率很小
            if (onFinishOnlyDealError)
                this.AfterConsumeBagEquipSucc(dbAccessItem.FinishParams);

            rtnInfo.Param = dbAccessItem;
            return rtnInfo;
        }
        /// <summary>
        /// Success applies the removal unless it already happened at request time. Failure maps the
        /// code and logs it. The added callback runs in both cases.
        /// </summary>
        private void OnAsyncConsumeBagEquipFinish(DbAccessItem dbAccessItem)
        {
            OnConsumeBagEquipCallbackAsync addedCallback = (OnConsumeBagEquipCallbackAsync)dbAccessItem.FinishParams[5];
            Object[] addedCallbackParams = (Object[])dbAccessItem.FinishParams[6];

            if (dbAccessItem.Result.ErrCode == 0)
            {
                if (! dbAccessItem.OnFinishOnlyDealError)
                    this.AfterConsumeBagEquipSucc(dbAccessItem.FinishParams);
            }
            else
            {
                switch (dbAccessItem.Result.ErrCode)
                {
                    // -9999 keeps the existing message. Every other code is turned into a generic
                    // "ErrCode=n" text.
                    case -9999:
                        break;
                    default:
                        dbAccessItem.Result.ErrMsg = "ErrCode=" + dbAccessItem.Result.ErrCode.ToString();
                        break;
                }

                SvLogger.Error("ConsumeBagEquip Error : UserID = {0}, GoodsID = {1}, EquipUniqueID = {2}, UseTime = {3}, Target = {4}, UseMode = {5}, ErrCode = {6}, ErrMsg = {7}.",
                    dbAccessItem.FinishParams[3], ((PlayerBagEquipInfo)dbAccessItem.FinishParams[0]).GoodsID,
                    ((PlayerBagEquipInfo)dbAccessItem.FinishParams[0]).EquipUniqueID,
                    Convert.ToDateTime(dbAccessItem.FinishParams[4]).ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    dbAccessItem.FinishParams[1], dbAccessItem.FinishParams[2], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }

            if (addedCallback != null)
                addedCallback(dbAccessItem, addedCallbackParams);
        }
        /// <summary>
        /// Removes the item by its EquipUniqueID. It reads the target slot too but does nothing
        /// with it.
        /// </summary>
        private void AfterConsumeBagEquipSucc(Object[] afterParam)
        {
            PlayerBagEquipInfo bagInfo = (PlayerBagEquipInfo)afterParam[0];
            string target = HTBaseFunc.NullToStr(afterParam[1]);
            this.DelBagEquip(bagInfo.EquipUniqueID);
        }

        #endregion 消耗背包装备

        #region 领取背包商品

        /// <summary>
        /// 请求异步执行领取一类货物到玩家的背包（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="goodsID">领取的货物的物品编号</param>
        /// <param name="num">领取的货物的数量</param>
        /// <param name="giftCertificateBuyed">玩家是否首先消耗了礼券</param>
        /// <param name="receiptMode">领取物品方式：0-玩家购买，1-系统运营商赠送，2-许愿奖励和抽奖奖励，3-任务奖励，4-开启宝箱，5-系统分发，6-拍卖行提取离包</param>
        /// <param name="onFinishOnlyDealError">异步回应模式：true-仅处理失败情况，忽略处理成功情形的代码；false-正常回应</param>
        /// <returns></returns>
        public ErrInfo AsyncReceiptBagGoods(int goodsID, int num,
            bool giftCertificateBuyed, int receiptMode, bool onFinishOnlyDealError)
        {
            // Convenience overload with no added callback.
            return this.AsyncReceiptBagGoods(goodsID, num, giftCertificateBuyed, receiptMode, onFinishOnlyDealError, null, null);
        }
        /// <summary>
        /// Called after a goods receipt finishes, on success or failure, with the caller's extra
        /// parameters.
        /// </summary>
        public delegate void OnReceiptBagGoodsCallbackAsync(DbAccessItem item, Object[] callbackParams);
        /// <summary>
        /// 请求异步执行领取一类货物到玩家的背包（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="goodsID">领取的货物的物品编号</param>
        /// <param name="num">领取的货物的数量</param>
        /// <param name="giftCertificateBuyed">玩家是否首先消耗了礼券</param>
        /// <param name="receiptMode">领取物品方式：0-玩家购买，1-系统运营商赠送，2-许愿奖励和抽奖奖励，3-任务奖励，4-开启宝箱，5-系统分发，6-拍卖行提取离包</param>
        /// <param name="onFinishOnlyDealError">异步回应模式：true-仅处理失败情况，忽略处理成功情形的代码；false-正常回应</param>
        /// <param name="addedCallback">成功获取物品后追加的回应函数</param>
        /// <param name="addedCallbackParams">成功获取物品后追加的回应函数的参数数组</param>
        /// <returns></returns>
        public ErrInfo AsyncReceiptBagGoods(int goodsID, int num,
            bool giftCertificateBuyed, int receiptMode, bool onFinishOnlyDealError, OnReceiptBagGoodsCallbackAsync addedCallback, Object[] addedCallbackParams)
        {
            ErrInfo rtnInfo = new ErrInfo();

            // The goods must exist in the catalogue. Nothing is checked against the current bag,
            // since a receipt only adds.
            GoodsInfo goodsInfo = GoodsManager.Instance.GetGoods(goodsID);
            if (goodsInfo == null)
            {
                rtnInfo.ErrCode = 1;
                rtnInfo.ErrMsg = StringConfig.Instance.GetString("419"); //没有该物品
                return rtnInfo;
            }
            int cimeliaChestUseIntervalGroupID = 0;
            // Receiving a type-1 CimeliaChest through mode 4 also grants its companion goods,
            // whose id comes from Data2. Both the database request and AfterReceiptBagGoodsSucc
            // carry that id.
            if (goodsInfo.GoodsClass == EnumGoodsClass.CimeliaChest && receiptMode == 4)
            {
                int cimeliaChestType = HTBaseFunc.StringToInt32(goodsInfo.Data1);
                if (cimeliaChestType == 1)
                    cimeliaChestUseIntervalGroupID = HTBaseFunc.StringToInt32(goodsInfo.Data2);
            }

            DateTime getTime = FengShenNetwork.Instance.GetTime();

            // FinishParams layout: 0 goodsInfo, 1 num, 2 companion goods id, 3
            // giftCertificateBuyed, 4 UserID, 5 receiptMode, 6 addedCallback, 7
            // addedCallbackParams.
            DbAccessItem dbAccessItem =
                DbAccessItemGen.Instance.GenReceiptBagGoodsItem(this.UserID, goodsID, num, cimeliaChestUseIntervalGroupID,
                    giftCertificateBuyed, getTime, receiptMode,
                    new DbAccessItem.OnFinishAsync(this.OnAsyncReceiptBagGoodsFinish), new Object[] { goodsInfo, num, 
                    cimeliaChestUseIntervalGroupID, giftCertificateBuyed, this.UserID, receiptMode,
                    addedCallback, addedCallbackParams },
                    onFinishOnlyDealError);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);

            // As with consume, the true flag adds the goods to memory before the database
            // confirms, and the finish handler only acts on errors.
            if (onFinishOnlyDealError)
                this.AfterReceiptBagGoodsSucc(dbAccessItem.FinishParams);

            rtnInfo.Param = dbAccessItem;
            return rtnInfo;
        }
        /// <summary>
        /// Applies the receipt on success unless it was applied already. It logs mapped errors and
        /// always calls the added callback last.
        /// </summary>
        private void OnAsyncReceiptBagGoodsFinish(DbAccessItem dbAccessItem)
        {
            OnReceiptBagGoodsCallbackAsync addedCallback = (OnReceiptBagGoodsCallbackAsync)dbAccessItem.FinishParams[6];
            Object[] addedCallbackParams = (Object[])dbAccessItem.FinishParams[7];

            if (dbAccessItem.Result.ErrCode == 0)
            {
                if (! dbAccessItem.OnFinishOnlyDealError)
                    this.AfterReceiptBagGoodsSucc(dbAccessItem.FinishParams);
            }
            else
            {
                switch (dbAccessItem.Result.ErrCode)
                {
                    case -9999:
                        break;
                    default:
                        dbAccessItem.Result.ErrMsg = "ErrCode=" + dbAccessItem.Result.ErrCode.ToString();
                        break;
                }

                SvLogger.Error("ReceiptBagGoods Error : UserID = {0}, GoodsID = {1}, Num = {2}, Mode = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    dbAccessItem.FinishParams[4], ((GoodsInfo)dbAccessItem.FinishParams[0]).GoodsID, dbAccessItem.FinishParams[1],
                    dbAccessItem.FinishParams[5], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }

            if (addedCallback != null)
                addedCallback(dbAccessItem, addedCallbackParams);
        }
        /// <summary>
        /// 成功获取物品到道具栏后的玩家机锋数据处理
        /// </summary>
        public void AfterReceiptBagGoodsSucc(Object[] afterParam)
        {
            GoodsInfo goodsInfo = (GoodsInfo)afterParam[0];
            int num = (int)afterParam[1];
            int useIntervalGroupID = (int)afterParam[2];
            bool giftCertificateBuyed = (bool)afterParam[3];

            //1 增加玩家背包物品信息
            PlayerBagGoodsInfo bagGoodsInfo = new PlayerBagGoodsInfo();
            bagGoodsInfo.GoodsID = goodsInfo.GoodsID;
            bagGoodsInfo.Goods = goodsInfo;
            bagGoodsInfo.Num = num;
            if (giftCertificateBuyed)
                bagGoodsInfo.GiftCertificateBuyNum = num;
            else
                bagGoodsInfo.GiftCertificateBuyNum = 0;
            // AddBagGoods merges with an existing stack of the same id, so receiving 3 when 2 are
            // held gives 5.
            this.AddBagGoods(bagGoodsInfo);
            if (useIntervalGroupID > 0)
            {
                PlayerBagGoodsInfo subLevelGoodsInfo = new PlayerBagGoodsInfo();
                subLevelGoodsInfo.GoodsID = useIntervalGroupID;
                subLevelGoodsInfo.Goods = GoodsManager.Instance.GetGoods(useIntervalGroupID);
                subLevelGoodsInfo.Num = num;
                this.AddBagGoods(subLevelGoodsInfo);
            }
        }

        #endregion 领取背包商品

        #region 领取背包装备

        /// <summary>
        /// 请求异步执行领取一件装备到玩家的背包（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="goodsID">欲领取的装备的Goods物品编号</param>
        /// <param name="equipUniqueID">欲领取的装备的唯一标识，该参数为0则自动创建一个唯一标识，否则使用传进来的参数</param>
        /// <param name="giftCertificateBuyed">玩家是否首先消耗了礼券</param>
        /// <param name="forgeLevel">装备的神兵等级属性</param>
        /// <param name="receiptMode">领取商品方式：0-玩家购买，1-系统运营商赠送，2-许愿奖励和抽奖奖励，3-任务奖励，5-系统分发，6-拍卖行提取离包</param>
        /// <param name="bagEquip">输出，获取的装备数据信息</param>
        /// <returns></returns>
        public ErrInfo AsyncReceiptBagEquip(int goodsID, int equipUniqueID, bool giftCertificateBuyed,
            int forgeLevel, int receiptMode, out PlayerBagEquipInfo bagEquip, bool onFinishOnlyDealError)
        {
            // Convenience overload with no added callback.
            return this.AsyncReceiptBagEquip(goodsID, equipUniqueID, giftCertificateBuyed, forgeLevel, receiptMode, out bagEquip, onFinishOnlyDealError, null, null);
        }
        /// <summary>
        /// The third argument is the new equipment object on success and null on failure.
        /// </summary>
        public delegate void OnReceiptBagEquipCallbackAsync(DbAccessItem item, Object[] callbackParams, PlayerBagEquipInfo bagEquip);
        /// <summary>
        /// 请求异步执行领取一件装备到玩家的背包（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="goodsID">欲领取的装备的Goods物品编号</param>
        /// <param name="equipUniqueID">欲领取的装备的唯一标识，该参数为0则自动创建一个唯一标识，否则使用传进来的参数</param>
        /// <param name="giftCertificateBuyed">玩家是否首先消耗了礼券</param>
        /// <param name="forgeLevel">装备的神兵等级属性</param>
        /// <param name="receiptMode">领取商品方式：0-玩家购买，1-系统运营商赠送，2-许愿奖励和抽奖奖励，3-任务奖励，4-开启宝箱，5-系统分发，6-拍卖行提取离包</param>
        /// <param name="bagEquip">输出，获取的装备数据信息</param>
        /// <param name="onFinishOnlyDealError">异步回应模式：true-仅处理失败情况，忽略处理成功情形的代码；false-正常回应</param>
        /// <param name="addedCallback">成功获取装备后追加的回应函数</param>
        /// <param name="addedCallbackParams">成功获取装备后追加的回应函数的参数数组</param>
        /// <returns></returns>
        public ErrInfo AsyncReceiptBagEquip(int goodsID, int equipUniqueID, bool giftCertificateBuyed,
            int forgeLevel, int receiptMode, out PlayerBagEquipInfo bagEquip, bool onFinishOnlyDealError, OnReceiptBagEquipCallbackAsync addedCallback, Object[] addedCallbackParams)
        {
            ErrInfo rtnInfo = new ErrInfo();
            // Set first so that every early return leaves the out value null.
            bagEquip = null;

            GoodsInfo goodsInfo = GoodsManager.Instance.GetGoods(goodsID);
            if (goodsInfo == null)
            {
                rtnInfo.ErrCode = 1;
                rtnInfo.ErrMsg = StringConfig.Instance.GetString("420"); //没有该装备
                return rtnInfo;
            }

            DateTime getTime = FengShenNetwork.Instance.GetTime();

            // The equipment object is built here and returned through the out parameter at once,
            // before the database has stored it.
            bagEquip = new PlayerBagEquipInfo();
            bagEquip.GoodsID = goodsID;
            bagEquip.Goods = goodsInfo;
            // An id of 0 asks for a generated id: the hash code of a string made of the user id,
            // goods id and current time to the millisecond. Any other value is used as given.
            // AddBagEquip rejects an id already in the bag.
            if (equipUniqueID == 0)
                bagEquip.EquipUniqueID = (this.UserID.ToString() + "-" + goodsID.ToString() + "-" + FengShenNetwork.Instance.GetTime().ToString("yyyyMMddHHmmssfff")).GetHashCode();
            else
                bagEquip.EquipUniqueID = equipUniqueID;
            // The "0" prefix lets an empty Data6 parse as 0, and "0"+"5" parses as 5. The forge
            // level is then clamped to 0..max, so 7 with max 5 becomes 5 and -2 becomes 0.
            int maxForgeLevel = HTBaseFunc.StringToInt32("0" + goodsInfo.Data6);
            if (forgeLevel < 0)
                forgeLevel = 0;
            else if (forgeLevel > maxForgeLevel)
                forgeLevel = maxForgeLevel;
            bagEquip.ForgeLevel = forgeLevel;
            // Maximum endurance comes from Data4 with the same "0" prefix, and current endurance
            // starts full.
            bagEquip.CurrMaxEndure = HTBaseFunc.StringToInt32("0" + goodsInfo.Data4);
            bagEquip.Endure = bagEquip.CurrMaxEndure;
            bagEquip.GiftCertificateOpen = giftCertificateBuyed;

            // FinishParams layout: 0 UserID, 1 goodsID, 2 clamped forgeLevel, 3 receiptMode, 4
            // bagEquip, 5 addedCallback, 6 addedCallbackParams. AfterReceiptBagEquipSucc reads
            // slot 4.
            DbAccessItem dbAccessItem =
                DbAccessItemGen.Instance.GenReceiptBagEquipItem(this.UserID, bagEquip, getTime, receiptMode,
                    new DbAccessItem.OnFinishAsync(this.OnAsyncReceiptBagEquipFinish), new Object[] { this.UserID, 
                    goodsID, forgeLevel, receiptMode, bagEquip, addedCallback, addedCallbackParams },
                    onFinishOnlyDealError);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);

            if (onFinishOnlyDealError)
                this.AfterReceiptBagEquipSucc(dbAccessItem.FinishParams);

            rtnInfo.Param = dbAccessItem;
            return rtnInfo;
        }
        /// <summary>
        /// Success adds the item to the bag unless that happened at request time, and hands the
        /// item to the callback. Failure logs the error and hands the callback null.
        /// </summary>
        private void OnAsyncReceiptBagEquipFinish(DbAccessItem dbAccessItem)
        {
            OnReceiptBagEquipCallbackAsync addedCallback = (OnReceiptBagEquipCallbackAsync)dbAccessItem.FinishParams[5];
            Object[] addedCallbackParams = (Object[])dbAccessItem.FinishParams[6];

            PlayerBagEquipInfo bagEquip = null;

            if (dbAccessItem.Result.ErrCode == 0)
            {
                if (! dbAccessItem.OnFinishOnlyDealError)
                    this.AfterReceiptBagEquipSucc(dbAccessItem.FinishParams);
                bagEquip = (PlayerBagEquipInfo)dbAccessItem.FinishParams[4];
            }
            else
            {
                switch (dbAccessItem.Result.ErrCode)
                {
                    case -9999:
                        break;
                    case 1:
                        dbAccessItem.Result.ErrMsg = StringConfig.Instance.GetString("421"); //没有该装备
                        break;
                    default:
                        dbAccessItem.Result.ErrMsg = "ErrCode=" + dbAccessItem.Result.ErrCode.ToString();
                        break;
                }

                SvLogger.Error("ReceiptBagEquip Error : UserID = {0}, GoodsID = {1}, ForgeLevel = {2}, Mode = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    dbAccessItem.FinishParams[0], dbAccessItem.FinishParams[1], dbAccessItem.FinishParams[2], dbAccessItem.FinishParams[3], dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }

            if (addedCallback != null)
                addedCallback(dbAccessItem, addedCallbackParams, bagEquip);
        }
        /// <summary>
        /// 成功获取装备到道具栏后的玩家机锋数据处理
        /// </summary>
        public void AfterReceiptBagEquipSucc(Object[] afterParam)
        {
            PlayerBagEquipInfo bagEquip = (PlayerBagEquipInfo)afterParam[4];

            //1 增加玩家背包装备信息
            this.AddBagEquip(bagEquip);
        }

        #endregion 领取背包装备

        #region 批量领取背包物品

        /// <summary>
        /// 请求一次领取多类货物到玩家的背包（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="goodsStr">待领取物品的字符串，格式：GoodsID=Num;GoodsID=Num;...</param>
        /// <param name="giftCertificateBuyed">玩家是否首先消耗了礼券</param>
        /// <param name="receiptMode">领取物品方式：0-玩家购买，1-系统运营商赠送，2-许愿奖励和抽奖奖励，3-任务奖励，4-开启宝箱，5-系统分发，6-拍卖行提取离包</param>
        /// <param name="bagGoodsList">输出，实际上领取到背包的一组物品信息</param>
        /// <returns>执行结果的错误信息</returns>
        public ErrInfo ReceiptMoreBagGoods(string goodsStr, bool giftCertificateBuyed, int receiptMode, out ArrayList bagGoodsList)
        {
            ErrInfo rtnInfo = new ErrInfo();
            DateTime getTime = FengShenNetwork.Instance.GetTime();
            bagGoodsList = new ArrayList();

            // Unlike the async methods, this waits for DbAccess to finish the whole batch before
            // touching memory. The bag is changed only after every line has been written. On error
            // bagGoodsList stays empty.
            rtnInfo = DbAccess.Instance.ReceiptMoreBagGoods(this.UserID, goodsStr, giftCertificateBuyed, getTime, receiptMode);
            if (rtnInfo.ErrCode != 0)
                SvLogger.Error("ReceiptBagGoods Error : UserID = {0}, GoodsStr = [{1}], Mode = {2}, ErrCode = {3}, ErrMsg = {4}.", this.UserID, goodsStr, receiptMode, rtnInfo.ErrCode, rtnInfo.ErrMsg);
            else
            {
                //服务器端开始同步玩家获得物品（注意，上面的操作已经成功多条物品的入库写入了，所以只能同步，否则可能出现入库分多次才全部处理完而内存中一次性出现的效果）
                int n = 0;
                string item = "";
                // Walks goodsStr by index. The n == 0 test forces the first pass, and the loop
                // ends at the first index for which DepartStr gives an empty string.
                while (n == 0 || item != "")
                {
                    item = HTBaseFunc.DepartStr(goodsStr, ";", n);
                    if (item != "")
                    {
                        // Each entry is "GoodsID=Num". For example, "100=2" gives goodsID 100 and
                        // num 2.
                        int goodsID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(item, "=", 0));
                        int num = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(item, "=", 1));

                        //给玩家增加背包物品信息
                        PlayerBagGoodsInfo bagGoodsInfo = new PlayerBagGoodsInfo();
                        bagGoodsInfo.GoodsID = goodsID;
                        bagGoodsInfo.Goods = GoodsManager.Instance.GetGoods(goodsID);
                        bagGoodsInfo.Num = num;
                        if (giftCertificateBuyed)
                            bagGoodsInfo.GiftCertificateBuyNum = num;
                        else
                            bagGoodsInfo.GiftCertificateBuyNum = 0;
                        // The clone is taken before AddBagGoods, because AddBagGoods may keep this
                        // same object as the bag entry and later merges would change it. The
                        // returned list therefore shows what was received in this call.
                        bagGoodsList.Add(bagGoodsInfo.DbSaveClone()); //提供接收物体的一个数据复制（注意克隆时没有复制Goods信息）
                        this.AddBagGoods(bagGoodsInfo);
                    }
                    n++;
                }
            }

            return rtnInfo;
        }
        /// <summary>
        /// 请求一次领取多类货物到玩家的背包（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="userID">领取物品的用户的编号</param>
        /// <param name="goodsStr">待领取物品的字符串，格式：GoodsID=Num;GoodsID=Num;...</param>
        /// <param name="giftCertificateBuyed">玩家是否首先消耗了礼券</param>
        /// <param name="receiptMode">领取物品方式：0-玩家购买，1-系统运营商赠送，2-许愿奖励和抽奖奖励，3-任务奖励，4-开启宝箱，5-系统分发，6-拍卖行提取离包</param>
        /// <param name="bagGoodsList">输出，实际上领取到背包的一组物品信息</param>
        /// <returns>执行结果的错误信息</returns>
        public static ErrInfo ReceiptMoreBagGoods(int userID, string goodsStr, bool giftCertificateBuyed, int receiptMode, out ArrayList bagGoodsList)
        {
            // Static form for a player given by user id. The database write happens whether or not
            // the player is online.
            ErrInfo rtnInfo = new ErrInfo();
            DateTime getTime = FengShenNetwork.Instance.GetTime();
            bagGoodsList = new ArrayList();

            rtnInfo = DbAccess.Instance.ReceiptMoreBagGoods(userID, goodsStr, giftCertificateBuyed, getTime, receiptMode);
            if (rtnInfo.ErrCode != 0)
                SvLogger.Error("ReceiptBagGoods Error : UserID = {0}, GoodsStr = [{1}], Mode = {2}, ErrCode = {3}, ErrMsg = {4}.", userID, goodsStr, receiptMode, rtnInfo.ErrCode, rtnInfo.ErrMsg);
            else
            {
                // Null when the player is not loaded on this server. The loop then only builds
                // bagGoodsList, and the stored rows are picked up on the next bag load.
                PlayerInfo playerInfo = PlayerManager.Instance.GetPlayer(userID);

                //服务器端开始同步玩家获得物品（注意，上面的操作已经成功多条物品的入库写入了，所以只能同步，否则可能出现入库分多次才全部处理完而内存中一次性出现的效果）
                int n = 0;
                string item = "";
                while (n == 0 || item != "")
                {
                    item = HTBaseFunc.DepartStr(goodsStr, ";", n);
                    if (item != "")
                    {
                        int goodsID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(item, "=", 0));
                        int num = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(item, "=", 1));

                        //给玩家增加背包物品信息
                        PlayerBagGoodsInfo bagGoodsInfo = new PlayerBagGoodsInfo();
                        bagGoodsInfo.GoodsID = goodsID;
                        bagGoodsInfo.Goods = GoodsManager.Instance.GetGoods(goodsID);
                        bagGoodsInfo.Num = num;
                        if (giftCertificateBuyed)
                            bagGoodsInfo.GiftCertificateBuyNum = num;
                        else
                            bagGoodsInfo.GiftCertificateBuyNum = 0;
                        bagGoodsList.Add(bagGoodsInfo.DbSaveClone()); //提供接收物体的一个数据复制（注意克隆时没有复制Goods信息）
                        // Only an online player's memory bag is updated. The returned clone list
                        // is filled either way.
                        if (playerInfo != null)
                            playerInfo.AddBagGoods(bagGoodsInfo);
                    }
                    n++;
                }
            }

            return rtnInfo;
        }
        /// <summary>
        /// 请求一次领取多类货物到玩家的背包（该过程由数据库完成确认和修改）
        /// </summary>
        /// <param name="account">领取物品的用户的角色名</param>
        /// <param name="goodsStr">待领取物品的字符串，格式：GoodsID=Num;GoodsID=Num;...</param>
        /// <param name="giftCertificateBuyed">玩家是否首先消耗了礼券</param>
        /// <param name="receiptMode">领取物品方式：0-玩家购买，1-系统运营商赠送，2-许愿奖励和抽奖奖励，3-任务奖励，4-开启宝箱，5-系统分发，6-拍卖行提取离包</param>
        /// <param name="bagGoodsList">输出，实际上领取到背包的一组物品信息</param>
        /// <returns>执行结果的错误信息</returns>
        public static ErrInfo ReceiptMoreBagGoods(string account, string goodsStr, bool giftCertificateBuyed, int receiptMode, out ArrayList bagGoodsList)
        {
            // Same as the user-id form, but the database call and the player lookup both go by
            // account name.
            ErrInfo rtnInfo = new ErrInfo();
            DateTime getTime = FengShenNetwork.Instance.GetTime();
            bagGoodsList = new ArrayList();

            rtnInfo = DbAccess.Instance.ReceiptMoreBagGoods(account, goodsStr, giftCertificateBuyed, getTime, receiptMode);
            if (rtnInfo.ErrCode != 0)
                SvLogger.Error("ReceiptBagGoods Error : Account = {0}, GoodsStr = [{1}], Mode = {2}, ErrCode = {3}, ErrMsg = {4}.", account, goodsStr, receiptMode, rtnInfo.ErrCode, rtnInfo.ErrMsg);
            else
            {
                // Looked up by account. A null result means only the database and the returned
                // list reflect the receipt.
                PlayerInfo playerInfo = PlayerManager.Instance.GetPlayer(account);

                //服务器端开始同步玩家获得物品（注意，上面的操作已经成功多条物品的入库写入了，所以只能同步，否则可能出现入库分多次才全部处理完而内存中一次性出现的效果）
                int n = 0;
                string item = "";
                while (n == 0 || item != "")
                {
                    item = HTBaseFunc.DepartStr(goodsStr, ";", n);
                    if (item != "")
                    {
                        int goodsID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(item, "=", 0));
                        int num = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(item, "=", 1));

                        //给玩家增加背包物品信息
                        PlayerBagGoodsInfo bagGoodsInfo = new PlayerBagGoodsInfo();
                        bagGoodsInfo.GoodsID = goodsID;
                        bagGoodsInfo.Goods = GoodsManager.Instance.GetGoods(goodsID);
                        bagGoodsInfo.Num = num;
                        if (giftCertificateBuyed)
                            bagGoodsInfo.GiftCertificateBuyNum = num;
                        else
                            bagGoodsInfo.GiftCertificateBuyNum = 0;
                        // The clone keeps the received count separate from the object that may be
                        // merged into the online player's bag.
                        bagGoodsList.Add(bagGoodsInfo.DbSaveClone()); //提供接收物体的一个数据复制（注意克隆时没有复制Goods信息）
                        if (playerInfo != null)
                            playerInfo.AddBagGoods(bagGoodsInfo);
                    }
                    n++;
                }
            }

            return rtnInfo;
        }
        #endregion 批量领取背包物品

        #endregion 2 玩家的基本数据操作业务函数
    }
}
