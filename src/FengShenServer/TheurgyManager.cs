using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using FengShenServer.Game;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// Used through the static Instance field at the end of the class. Nothing in the class takes a
    /// lock around its dictionaries and hashtables, so any caller that reaches it from more than
    /// one thread has to coordinate those calls itself.
    /// </summary>
    public class TheurgyManager
    {
        #region 第10版秘术
        //秘术
        public const int THEURGY_ZY = 51;// 征用
        public const int THEURGY_RK = 52;// 人口
        public const int THEURGY_MY = 53;// 民怨
        public const int THEURGY_MX = 54;// 民心
        public const int THEURGY_CQ = 55;// 城墙损毁
        public const int THEURGY_ZX = 56;// 忠诚
        public const int THEURGY_JB = 57;// 军备
        public const int THEURGY_CH = 58;// 储粮
        public const int THEURGY_FZ = 59;//封锁
        public const int THEURGY_ZC = 60;//侦察
        public const int THEURGY_BZ = 61;//必战
        public const int THEURGY_NZ = 62;//难知
        public const int THEURGY_FY = 63;//封印
        public const int THEURGY_WB = 64;//外部
        public const int THEURGY_CZ = 65;//城防损坏
        public const int THEURGY_TF = 66;//突袭
        public const int THEURGY_SS = 67;//蚕食
        public const int THEURGY_JM = 68;//禁魔
        public const int THEURGY_USE_CNT = 10;// 每天的限制使用次数
        /// <summary>
        /// Becomes OperateClass on every use record written through SaveOptRecord, and it is passed
        /// to UpdateOptTheurgyRecord in each queued database write. Records loaded by
        /// InitTheurgyOptRecord keep whatever class their row holds.
        /// </summary>
        public const string THEURGY_OPTID = "UseTheurgy";// 秘术使用次数
        /// <summary>
        /// Holds timed effects keyed by GroupID + "_" + Target. Target is either "cityID$value" or,
        /// for the caster-scoped spells, "cityID$value$casterCityID". This class never removes an
        /// entry from this table, so every reader compares ExpireTime with the game clock itself.
        /// Example: group 56 on city 1001 with value 22 is stored under "56_1001$22".
        /// TheurgyOptRecordHash beside it keeps the latest use per OperateID
        /// "UseTheurgy-{cityID}-{theurgyID}", with the day's count as text in Data.
        /// </summary>
        public Hashtable TheurgyEffectList = new Hashtable();
        //所有操作记录
        public Hashtable TheurgyOptRecordHash = new Hashtable();
        #endregion
        /// <summary>
        /// Spell configuration keyed by spell ID and filled by InitTheurgyInfo. PerformTheurgy,
        /// IsTheurgyCard and the candidate list of the random spell all read it. The handlers also
        /// use the same ID to fetch the spell's goods entry.
        /// </summary>
        private Dictionary<int, TheurgyInfo> _tiTheurgyList = new Dictionary<int, TheurgyInfo>();

        /// <summary>
        /// The dictionaries from here down map a user ID to an expiry time. AddandTime also carries
        /// an amount that the Get...Reduce readers return. A time later than the game clock counts
        /// as active. The Is... and Get...Reduce readers delete an entry they find expired, but
        /// GetCityTheurgyList does not.
        /// </summary>
        private Dictionary<int, AddandTime> _diRampartTheurgyUserList = new Dictionary<int,AddandTime>();//仅仅是针对城墙损毁秘术的效果列表
        private Dictionary<int, AddandTime> _diMarchTheurgyUserList = new Dictionary<int, AddandTime>();//行军增降效果的列表
        private Dictionary<int, AddandTime> _diDetectTheurgyUserList = new Dictionary<int, AddandTime>();//侦察增降效果的列表
        /// <summary>
        /// Read by IsCannotDetectTheurgy and reported as code 4 by GetCityTheurgyList.
        /// </summary>
        private Dictionary<int, DateTime> _diCannotDetectTheurgyUserList = new Dictionary<int, DateTime>();//无法侦查列表

        /// <summary>
        /// Read by IsMustFightTheurgy and reported as code 5 by GetCityTheurgyList. It is separate
        /// from the must-fight effect entries that CheckCityMustFight finds in TheurgyEffectList.
        /// </summary>
        private Dictionary<int, DateTime> _diMustFightUserList = new Dictionary<int, DateTime>();//必战列表
        /// <summary>
        /// Read by IsCannotTransitTheurgy and reported as code 6 by GetCityTheurgyList.
        /// </summary>
        private Dictionary<int, DateTime> _diCannotTransitUserList = new Dictionary<int, DateTime>();//不能突袭列表
        /// <summary>
        /// Read by IsCannotMoveTheurgy and reported as code 7 by GetCityTheurgyList.
        /// </summary>
        private Dictionary<int, DateTime> _diCannotMoveUserList = new Dictionary<int, DateTime>();//不能蚕食列表
        /// <summary>
        /// Read by IsCannotTranslateTheurgy and reported as code 8 by GetCityTheurgyList.
        /// </summary>
        private Dictionary<int, DateTime> _diCannotTranslateUserList = new Dictionary<int, DateTime>();//
        /// <summary>
        /// Read by IsCannotGoWarTheurgy and reported as code 9 by GetCityTheurgyList.
        /// </summary>
        private Dictionary<int, DateTime> _diCannotGoWarUserList = new Dictionary<int, DateTime>();
        /// <summary>
        /// Read only by IsCannotUseTrumpTheurgy. GetCityTheurgyList has no code for this list.
        /// </summary>
        private Dictionary<int, DateTime> _diCannotUseTrumpUserList = new Dictionary<int, DateTime>();//禁魔列表

        /// <summary>
        /// Loads spell configuration, turning each row into a TheurgyInfo keyed by its ID column.
        /// Dictionary.Add throws on a repeated ID, so the table must hold unique IDs, and a second
        /// call without clearing the dictionary throws on the first ID again. A null table logs an
        /// error and returns false. An empty table returns true with nothing loaded, after which
        /// PerformTheurgy answers code 2 for every spell.
        /// </summary>
        public bool InitTheurgyInfo(DataTable dt)
        {
            // The null test is the only check made on the table. Rows are read from index 0 up to
            // Rows.Count - 1 in table order.
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Columns are looked up by name, so a table that lacks one of them, such as
                    // enegyNeed or data1, throws from the DataRow indexer. Null cells become 0 or
                    // a string through HTBaseFunc.
                    TheurgyInfo ti = new TheurgyInfo(HTBaseFunc.NullToInt(dt.Rows[i]["ID"]),HTBaseFunc.NullToStr(dt.Rows[i]["name"]),HTBaseFunc.NullToInt(dt.Rows[i]["level"]),HTBaseFunc.NullToInt(dt.Rows[i]["duration"]),
                        HTBaseFunc.NullToInt(dt.Rows[i]["enegyNeed"]),HTBaseFunc.NullToInt(dt.Rows[i]["data1"]),HTBaseFunc.NullToStr(dt.Rows[i]["description"]));
                    // The key comes from the built object's ID, which is the row's ID column after
                    // NullToInt, so a null ID cell is stored under 0.
                    _tiTheurgyList.Add(ti.ID, ti);
                }
                // Returning true only says the table was present; it does not say how many rows
                // were loaded.
                return true;
            }
            else
            {
                // The same error text is logged for a null table; an empty one never reaches this
                // branch.
                SvLogger.Error("TheurgyManager Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the timed-effect table from stored rows, one PlayerTheurgyEffectInfo per row.
        /// Each row goes through AddTheurgyEffect, so rows that share group and target merge and
        /// keep the later ExpireTime. Expired rows are loaded as well, since the readers filter by
        /// time. Every row calls GoodsManager.Instance.GetCumulateGroup, so the goods data has to
        /// be available before this runs.
        /// </summary>
        public bool InitTheurgyEffect(DataTable dtEffect)
        {
            if (dtEffect != null)
            {
                for (int i = 0; i < dtEffect.Rows.Count; i++)
                {
                    // A fresh object per row. When AddTheurgyEffect merges a row into an existing
                    // entry, only that row's ExpireTime is used and the object itself is dropped.
                    PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                    cumulateEffectInfo.GroupID = HTBaseFunc.NullToInt(dtEffect.Rows[i]["GroupID"]);
                    cumulateEffectInfo.userID = HTBaseFunc.NullToInt(dtEffect.Rows[i]["UserID"]);
                    // CumulateGroup is looked up from the goods manager by GroupID rather than
                    // read from the row.
                    cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(cumulateEffectInfo.GroupID);
                    cumulateEffectInfo.ExpireTime = HTBaseFunc.NullToDateTime(dtEffect.Rows[i]["ExpireTime"]);
                    cumulateEffectInfo.UseType = HTBaseFunc.NullToInt(dtEffect.Rows[i]["UseType"]); 
                    // Target keeps the stored text unchanged. All readers split it on '$', so its
                    // layout must stay "cityID$value" or "cityID$value$casterCityID".
                    cumulateEffectInfo.Target = HTBaseFunc.NullToStr(dtEffect.Rows[i]["Target"]);
                    
                    // The return value is ignored here. It is false only for a null argument,
                    // which cannot happen for the object built just above.
                    AddTheurgyEffect(cumulateEffectInfo);
                }
                return true;
            }
            else
            {
                SvLogger.Error("InitTheurgyEffect Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }

        //判断是否必须开战 返回造成必须开战的几人
        public int CheckCityMustFight(int groupID, EmperorInfo empinfo)
        {
            // Walks the emperor's cities and returns the stored value of the first active effect
            // of groupID found on any of them, or 0 when none is active. The must-fight handler
            // stores the value 1, so for THEURGY_BZ a result of 1 means at least one of the cities
            // carries a live marker. When several cities match, the dictionary's enumeration order
            // decides which one is found first.
            int itmp;
            foreach (PlayerCityInfo pci in empinfo.CityList.Values)
            {
                // Each call scans the whole effect table, so the cost is the number of cities
                // times the number of stored effects.
                itmp = GetTheurgyEffect(groupID,pci.CityID);
                if (itmp != 0)
                    return itmp;
            }
            return 0;
        }

        /// <summary>
        /// Loads past use records keyed by OperateID. The UseCnt column becomes Data, which
        /// CheckCanUserTheurgy later parses as the day's count. When rows repeat an OperateID, the
        /// first row read wins and later ones are skipped, whereas AddOperate overwrites. A null
        /// table returns false without logging, and Saved is left at its default on the loaded
        /// records.
        /// </summary>
        public bool InitTheurgyOptRecord(DataTable optRecord)
        {
            if (optRecord != null)
            {
                for (int i = 0; i < optRecord.Rows.Count; i++)
                {
                    OperateInfo operate = new OperateInfo();
                    operate.UserID = HTBaseFunc.NullToInt(optRecord.Rows[i]["UserID"]);
                    // OperateID has the form "UseTheurgy-{cityID}-{theurgyID}" built by
                    // SaveOptRecord. A row in any other form is still loaded, but
                    // CheckCanUserTheurgy never looks it up.
                    operate.OperateID = HTBaseFunc.NullToStr(optRecord.Rows[i]["OperateID"]);
                    operate.OperateClass = HTBaseFunc.NullToStr(optRecord.Rows[i]["OperateClass"]);
                    operate.OperateTime = HTBaseFunc.NullToDateTime(optRecord.Rows[i]["OperateTime"]);
                    // The count is kept as text. CheckCanUserTheurgy converts it with
                    // Convert.ToInt32, so it must hold digits or be empty-free for that parse.
                    operate.Data = HTBaseFunc.NullToStr(optRecord.Rows[i]["UseCnt"]);
                    // Keeping the first duplicate means a later, newer row with the same ID cannot
                    // replace it during loading.
                    if (!TheurgyOptRecordHash.Contains(operate.OperateID))
                        TheurgyOptRecordHash.Add(operate.OperateID, operate);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Merges by the key GroupID + "_" + Target. A new key is stored as given. A repeated key
        /// only moves the stored entry's ExpireTime later, and every other field of the new object
        /// is discarded. Because the value sits inside Target, casts of one group on one city with
        /// different values become separate entries, for example "56_1001$22" and "56_1001$23".
        /// Returns false only for a null argument.
        /// </summary>
        public bool AddTheurgyEffect(PlayerTheurgyEffectInfo cumulateEffect)
        {
            if (cumulateEffect != null)
            {
                if(TheurgyEffectList == null)
                    TheurgyEffectList = new Hashtable();
                // GroupID.ToString() here and the implicit int-to-string concatenation in the next
                // lines produce the same text, so all three expressions build one and the same
                // key.
                if (TheurgyEffectList.Contains(cumulateEffect.GroupID.ToString() + "_"  + cumulateEffect.Target))
                {
                    PlayerTheurgyEffectInfo sameTypeEffect = (PlayerTheurgyEffectInfo)TheurgyEffectList[cumulateEffect.GroupID + "_"  + cumulateEffect.Target];
                    // An earlier or equal expiry leaves the stored entry untouched, so casting
                    // again never shortens an effect. Example: stored 18:00, new 17:00 keeps
                    // 18:00; new 20:00 moves it to 20:00.
                    if (sameTypeEffect.ExpireTime < cumulateEffect.ExpireTime)
                    {//相同类型则保留结束时间较后的效果
                        sameTypeEffect.ExpireTime = cumulateEffect.ExpireTime;
                    }
                    
                }
                else
                    TheurgyEffectList.Add(cumulateEffect.GroupID + "_" + cumulateEffect.Target, cumulateEffect);
                // true is returned both for a new entry and for a merge, so callers cannot tell
                // the two apart.
                return true;
            }
            else
                return false;
        }
        //记录操作流水
        private void SaveOptRecord(int targetUserID,int targetCityID,int theurgyID,int useCnt)
        {
            // The key holds only the target city and the spell. The target user becomes UserID but
            // is not part of the key, so all casters share one daily count per city and spell.
            // Example: the second use today of spell 53 on city 1001 yields OperateID
            // "UseTheurgy-1001-53" with Data "2".
            AddTheurgyOptRecord(targetUserID, "UseTheurgy-" + targetCityID.ToString() + "-" + theurgyID.ToString(),THEURGY_OPTID,useCnt.ToString());
        }

        //增加一条操作流水记录
        public void AddTheurgyOptRecord(int userID, string operateID, string operateClass, string data)
        {
            // Builds an unsaved record stamped with the game clock
            // FengShenNetwork.Instance.GetTime(0). That stamp is what CheckCanUserTheurgy compares
            // for both the same-day test and the cooldown.
            OperateInfo operate = new OperateInfo();
            operate.UserID = userID;
            operate.Saved = false;
            operate.OperateID = operateID;			// 操作类型为秘术
            operate.OperateClass = operateClass;
            // Stamping with the current game time means every successful cast restarts the
            // cooldown from now.
            operate.OperateTime = FengShenNetwork.Instance.GetTime(0);
            operate.Data = data;

            AddOperate(operate); // 添加到操作记录表里
        }

        /// <summary>
        /// Overwrites any earlier record with the same OperateID, so the table holds only the
        /// latest use per city and spell, together with the running count that the caller passed
        /// in.
        /// </summary>
        private void AddOperate(OperateInfo operate)
        {
            // The indexer setter adds a missing key or replaces an existing value, so it needs no
            // Contains test, unlike InitTheurgyOptRecord.
            TheurgyOptRecordHash[operate.OperateID] = operate;
        }

        //从配置表中判断是否可以使用秘术 大于-1表示可以使用秘术 成功执行后今天有使用秘术的次数
        private int CheckCanUserTheurgy(int targetUserID, int targetCityID, int theurgyID, ref ErrInfo err, int limitUseCnt, int frozenTime)
        {
            // Decides whether a spell may be cast on a city now. Returns -1 with err filled when
            // blocked. Otherwise returns the uses already made today: 0 when there is no record or
            // the last use was on an earlier day. The caller increments that number and stores it.
            // Today's uses must stay below limitUseCnt, and frozenTime plus goods.Data3 hours must
            // have passed since the last use.
            TheurgyInfo theurgy = _tiTheurgyList[theurgyID];
            // goods.Data3 is the same field that the effect-storing handlers parse as the effect's
            // lifetime in hours, so the cooldown here is frozenTime hours plus that lifetime.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);

            //判断是不是秘术配置表中定义的秘术
            if (theurgy == null)
            {
                err.ErrCode = 7;
                err.ErrMsg = StringConfig.Instance.GetString("8107");
                return -1;
            }

            // Looks up the single latest record for this city and spell. With no record there has
            // been no use yet, so 0 is returned without any further test.
            OperateInfo operateTheurgy = (OperateInfo)TheurgyOptRecordHash["UseTheurgy-" + targetCityID.ToString() + "-" + theurgyID.ToString()];
            if (operateTheurgy == null)
                return 0;

            //使用次数验证
            int cnt = 0;
            // Data holds the count as text; a non-numeric value throws from Convert.ToInt32.
            cnt = Convert.ToInt32(operateTheurgy.Data);
            int boxadd = 0;//增加的
            boxadd = HTBaseFunc.NullToInt(goods.Data3);
            TimeSpan ts;
            string stime;
            int h;
            // Counts apply only within one calendar date of the game clock. A record from an
            // earlier date falls through to the final return 0, which is how the count starts
            // again each day.
            if (operateTheurgy.OperateTime.Date == FengShenNetwork.Instance.GetTime(0).Date)
            {
                // Reaching the limit blocks the cast. With a limit of 3, a stored count of 0, 1 or
                // 2 passes, and the fourth attempt of the day is refused with message 8108.
                if (cnt < limitUseCnt)
                {
                    
                    // Cooldown test. Take a last use at 10:00 with frozenTime 2 and Data3 1: the
                    // cooldown ends at 13:00. A cast at 12:30 is refused. A cast at exactly 13:00
                    // is also refused, because the comparison is >=.
                    if(operateTheurgy.OperateTime.AddHours((double)frozenTime+boxadd) >= FengShenNetwork.Instance.GetTime(0))
                    {
                        // Time left until the cooldown ends, 30 minutes at 12:30 in the example
                        // above.
                        ts = (operateTheurgy.OperateTime.AddHours((double)frozenTime+boxadd)) - FengShenNetwork.Instance.GetTime(0);
                        
                        stime = "";
                        h = 0;
                        // Whole days are folded into the hour figure. 1 day 2 h 5 min 3 s gives h
                        // = 26 and the text "26:5:3"; minutes and seconds are not zero-padded.
                        if (ts.Days != 0)
                        {                 
                            h = ts.Days * 24;
                        }

                        if (ts.Hours != 0)
                        {
                            h = h + ts.Hours;
                        }
                        // The text goes into message 8114 together with the goods name, so the
                        // player sees how long is left.
                        stime = h + ":" + ts.Minutes + ":" + ts.Seconds;

                        err.ErrCode = 7;
                        err.ErrMsg = string.Format(StringConfig.Instance.GetString("8114"), goods.GoodsName,stime);
                        return -1;
                        
                    
                    }
                    // Allowed: the number of earlier uses today goes back to the caller, which
                    // stores it plus one.
                    return cnt;
                }
                else
                {
                    // Message 8108 is given the spell name and the limit.
                    err.ErrCode = 7;
                    err.ErrMsg = string.Format(StringConfig.Instance.GetString("8108"), theurgy.Name, limitUseCnt);
                    return -1;
                }
            }
            else if (operateTheurgy.OperateTime.Date > FengShenNetwork.Instance.GetTime(0).Date)
            {
                //这种情况永远不会发生啊！！！！！！
                err.ErrCode = 7;
                // A last use dated after today's game date is refused; message 8106 receives both
                // the record's time and the current game time.
                err.ErrMsg = string.Format(StringConfig.Instance.GetString("8106"), operateTheurgy.OperateTime.ToString(), FengShenNetwork.Instance.GetTime(0).ToString());
                return -1;
            }
            // Reached when the last use was on an earlier date, so the day's count is 0.
            return 0;
        }

        /// <summary>
        /// Check for the must-fight spell. It runs the normal check against every city the target
        /// owns and refuses if any one of them is still limited, so one recent cast blocks the
        /// spell on all of that player's cities. It returns today's count of the target city, as
        /// the normal check does.
        /// </summary>
        private int CheckCanUserTheurgy_BZ(int targetUserID, int targetCityID, int theurgyID, ref ErrInfo err, int limitUseCnt, int frozenTime)
        {
            // PerformTheurgy has already confirmed that this user ID resolves to an emperor before
            // any handler runs, and that emperor's city list is what the loop walks.
            EmperorInfo empinfo = EmperorManager.Instance.GetEmperor(targetUserID);
            foreach(PlayerCityInfo pci in empinfo.CityList.Values)
            {
                // The first blocked city stops the loop. Its message is the one left in err, and
                // the loop skips the remaining cities.
                if (-1 == CheckCanUserTheurgy(targetUserID, pci.CityID, theurgyID, ref err, limitUseCnt, frozenTime))
                    return -1;
            }
            // If the target city belongs to this emperor, it already passed inside the loop; this
            // call only supplies its count.
            return CheckCanUserTheurgy(targetUserID, targetCityID, theurgyID, ref err, limitUseCnt, frozenTime);
        }

        //从秘术buff表中获取城市的秘术效果
        public int GetTheurgyEffect(int groupID,int targetCityID)
        {
            // Returns the value part of the first unexpired effect of groupID whose Target starts
            // with targetCityID, or 0 when there is none. Both two-part and three-part targets
            // match, since only the first two parts are read. Hashtable enumeration order is not
            // defined, so with two live entries of one group on one city either value may come
            // back. Example: a live "1001$22" returns 22.
            if (TheurgyEffectList == null)
            {
                return 0;
            }
            else
            {
                foreach(PlayerTheurgyEffectInfo pti in TheurgyEffectList.Values)
                {
                    if(pti.GroupID == groupID)
                    {
                        // Splitting "1001$22" gives ["1001","22"]. A Target with no '$' has one
                        // part and is skipped; a non-numeric first part throws from
                        // Convert.ToInt32.
                        string[] keyValue = pti.Target.Split('$');
                        if (keyValue.Length >= 2 && Convert.ToInt32(keyValue[0]) == targetCityID)
                        {
                            // Inclusive test: an effect whose ExpireTime equals the current game
                            // time still counts here, while GetCityTheurgyStateList uses a strict
                            // >.
                            if (pti.ExpireTime >= FengShenNetwork.Instance.GetTime(0))
                            {
                                // The value is parsed again on every read, so a non-numeric second
                                // part throws here rather than when the effect was stored.
                                return Convert.ToInt32(keyValue[1]); 
                            }
                        }
                    }
                }
                return 0;
            }
        }
        //从秘术buff表中获取城市的秘术效果
        public int GetTheurgyEffect(int groupID, int armyCityID,int targetEmperorID,int targetCityID)
        {
            // Caster-scoped lookup for three-part targets "cityID$value$casterCityID". armyCityID
            // must equal the first part, targetEmperorID the stored userID and targetCityID the
            // third part. The handlers that write such targets put the spelled city first, the
            // caster's emperor in userID and the caster's city last. Returns the value part or 0.
            if (TheurgyEffectList == null)
            {
                return 0;
            }
            else
            {
                foreach (PlayerTheurgyEffectInfo pti in TheurgyEffectList.Values)
                {
                    if (pti.GroupID == groupID)
                    {
                        // Two-part targets split into two pieces and fail the Length == 3 test, so
                        // they never match here.
                        string[] keyValue = pti.Target.Split('$');
                        // Conditions are tested left to right, so the third part is parsed only
                        // after the first city and the user have matched.
                        if (keyValue.Length == 3 && Convert.ToInt32(keyValue[0]) == armyCityID && targetEmperorID == pti.userID && Convert.ToInt32(keyValue[2]) == targetCityID)
                        {
                            // Same inclusive expiry test as the two-argument overload.
                            if (pti.ExpireTime >= FengShenNetwork.Instance.GetTime(0))
                            {
                                return Convert.ToInt32(keyValue[1]);
                            }
                        }
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// Collects the group IDs to show for one city as seen by optUserID from optCityID, reading
        /// only TheurgyEffectList. Effects whose first Target part is the city are listed once
        /// while unexpired, except groups THEURGY_ZC and THEURGY_FZ, which need a three-part target
        /// and a viewer who is either the caster or the city's owner looking from that city. A
        /// must-fight entry on another city can still list THEURGY_BZ here.
        /// </summary>
        public List<int> GetCityTheurgyStateList(int targetUserID, int targetCityID,int optUserID,int optCityID)//获取本城中在行动的秘术
        {
            // An empty list comes back when the effect table is null or nothing matches.
            List<int> result = new List<int>();

            if (TheurgyEffectList != null)
            {
                
                foreach (PlayerTheurgyEffectInfo pti in TheurgyEffectList.Values)
                {

                    // Splitting "1001$22$2002" gives three parts; a Target without '$' gives one
                    // and falls into the else branch below.
                    string[] keyValue = pti.Target.Split('$');

                    // Only two- or three-part targets whose first part is this city enter this
                    // branch; a non-numeric first part throws from Convert.ToInt32.
                    if ((keyValue.Length == 2 || keyValue.Length == 3) && Convert.ToInt32(keyValue[0]) == targetCityID)
                    {
                        //封地和反间的效果需要特殊处理
                        if (pti.GroupID == THEURGY_ZC || pti.GroupID == THEURGY_FZ)
                        {
                            // Caster view: the stored userID and the third part must equal the
                            // viewer and the viewer's city, and the effect must be unexpired and
                            // not yet listed.
                            if (keyValue.Length == 3 && pti.userID == optUserID && Convert.ToInt32(keyValue[2]) == optCityID)//对反间秘术本人限制显示
                            {
                                if (result.IndexOf(pti.GroupID) == -1 && pti.ExpireTime > FengShenNetwork.Instance.GetTime(0))
                                {
                                    result.Add(pti.GroupID);
                                }
                            }
                            else if (keyValue.Length == 3 && targetUserID == optUserID && Convert.ToInt32(keyValue[0]) == optCityID )//对反间被本人条件限制显示
                            {
                                
                                // Owner view: the viewer is the target city's owner and is looking
                                // from that same city.
                                result.Add(pti.GroupID);
                            }
                        }
                        else
                        {
                            // Strict >: an effect expiring exactly now is not shown, while
                            // GetTheurgyEffect would still return it.
                            if (result.IndexOf(pti.GroupID) == -1 && pti.ExpireTime > FengShenNetwork.Instance.GetTime(0))
                            {
                                result.Add(pti.GroupID);
                            }
                        }
                    }
                    else //不针对普通城市的秘术没有加效果验证
                    {
                       
                        // Entries sitting on other cities matter only for THEURGY_BZ, because
                        // must-fight is judged over all of the owner's cities by
                        // CheckCityMustFight.
                        if ((keyValue.Length == 2 || keyValue.Length == 3) && pti.GroupID == THEURGY_BZ)
                        {
                            // Looked up once for each must-fight entry found elsewhere. The inner
                            // loop adds the group only while visiting targetCityID, and the
                            // Contains test keeps it to a single copy.
                            EmperorInfo empinfo = EmperorManager.Instance.GetEmperor(targetUserID);
                            foreach (PlayerCityInfo pci in empinfo.CityList.Values)
                            {
                                // Listed when the target user owns targetCityID and at least one
                                // of their cities carries a live must-fight effect. Instance
                                // refers to the static singleton, which is this object when the
                                // class is used only through Instance.
                                if (pci.CityID == targetCityID && Instance.CheckCityMustFight(THEURGY_BZ, empinfo) != 0 && !result.Contains(THEURGY_BZ) )
                                    result.Add(pti.GroupID);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when goodID is a configured spell ID. Spell IDs and goods IDs share one numbering,
        /// since every handler fetches the spell's goods entry with theurgy.ID.
        /// </summary>
        public bool IsTheurgyCard(int goodID)
        {
            return _tiTheurgyList.ContainsKey(goodID);
        }

        //增加一个方法验证下小地图的秘术效果
        public List<int> GetCityTheurgyList(int targetUserID)
        {
            // Returns small codes for the per-user timed states still running for targetUserID.
            // Codes 1 to 9 follow the order of the checks below, from _diRampartTheurgyUserList to
            // _diCannotGoWarUserList. Expired entries are skipped but left in place. A user with
            // no running state gets an empty list.
            List<int> cityTheurgyList = new List<int>();

            if (_diRampartTheurgyUserList.ContainsKey(targetUserID))
            {
                // Strict >: an entry expiring exactly now is no longer reported.
                if (_diRampartTheurgyUserList[targetUserID].Time > FengShenNetwork.Instance.GetTime(0))
                {
                    cityTheurgyList.Add(1);
                }
            }
            if (_diMarchTheurgyUserList.ContainsKey(targetUserID))
            {
                if (_diMarchTheurgyUserList[targetUserID].Time > FengShenNetwork.Instance.GetTime(0))
                {
                    cityTheurgyList.Add(2);
                }
            }
            if (_diDetectTheurgyUserList.ContainsKey(targetUserID))
            {
                if (_diDetectTheurgyUserList[targetUserID].Time > FengShenNetwork.Instance.GetTime(0))
                {
                    cityTheurgyList.Add(3);
                }
            }
            if (_diCannotDetectTheurgyUserList.ContainsKey(targetUserID))
            {
                // The cannot-detect and later lists hold a plain DateTime, so the comparison is on
                // the value itself rather than on a Time property.
                if (_diCannotDetectTheurgyUserList[targetUserID] > FengShenNetwork.Instance.GetTime(0))
                {
                    cityTheurgyList.Add(4);
                }
            }
            if (_diMustFightUserList.ContainsKey(targetUserID))
            {
                if (_diMustFightUserList[targetUserID] > FengShenNetwork.Instance.GetTime(0))
                {
                    cityTheurgyList.Add(5);
                }
            }
            if (_diCannotTransitUserList.ContainsKey(targetUserID))
            {
                if (_diCannotTransitUserList[targetUserID] > FengShenNetwork.Instance.GetTime(0))
                {
                    cityTheurgyList.Add(6);
                }
            }
            if (_diCannotMoveUserList.ContainsKey(targetUserID))
            {
                if (_diCannotMoveUserList[targetUserID] > FengShenNetwork.Instance.GetTime(0))
                {
                    cityTheurgyList.Add(7);
                }
            }
            if (_diCannotTranslateUserList.ContainsKey(targetUserID))
            {
                if (_diCannotTranslateUserList[targetUserID] > FengShenNetwork.Instance.GetTime(0))
                {
                    cityTheurgyList.Add(8);
                }
            }
            if (_diCannotGoWarUserList.ContainsKey(targetUserID))
            {
                if (_diCannotGoWarUserList[targetUserID] > FengShenNetwork.Instance.GetTime(0))
                {
                    cityTheurgyList.Add(9);
                }
            }
            // The codes come out in ascending order because the checks run in that fixed order.
            return cityTheurgyList;
        }
        

        /// <summary>
        /// Entry point for casting. It checks, in order, the caster, the target, the spell, the
        /// caster's city and recruited general, the target city and the target player's status, and
        /// stops at the first failure with its code. It then dispatches on the spell ID. random is
        /// passed on to each handler; when it is true the handler skips the caster's
        /// Interior-versus-EnegyNeed test. The returned ErrInfo is whatever the handler set;
        /// PerformRandomTheurgy treats ErrCode 0 as success.
        /// </summary>
        public ErrInfo PerformTheurgy(int theurgyID, int selfID,int cityID, string generalName, int targetID, int targetCityID,bool random)
        {
            // A fresh ErrInfo per call. Handlers fill it only on failure, so on success it keeps
            // the values it was created with.
            ErrInfo err = new ErrInfo();

            TheurgyInfo theurgy;
            // TryGetValue leaves theurgy null for an unknown ID. That is reported as code 2 only
            // after both players have been found.
            _tiTheurgyList.TryGetValue(theurgyID, out theurgy);

            EmperorInfo empSelf = EmperorManager.Instance.GetEmperor(selfID);
            if (null == empSelf)
            {
                err.ErrCode = 1;
                err.ErrMsg = StringConfig.Instance.GetString("6008");
                return err;
            }
            // Tested for null further down, where a missing caster city becomes code 3.
            PlayerCityInfo  selfCity = empSelf.GetCity(cityID);

            EmperorInfo empTarget = EmperorManager.Instance.GetEmperor(targetID);
            if (null == empTarget)
            {
                err.ErrCode = 5;
                err.ErrMsg = StringConfig.Instance.GetString("6009");
                return err;
            }
            // A target city not owned by targetID comes back null and becomes code 6.
            PlayerCityInfo targetCity = empTarget.GetCity(targetCityID);

            // The general must be recruited in the casting city; without that city there is
            // nothing to look it up in, so the result stays null and becomes code 4.
            GeneralInfo genral = selfCity == null ? null : selfCity.GetRecruitedGeneral(generalName);

            //参数检查
            if (null == theurgy)
            {
                // Codes 1 and 5 return at once. Codes from 2 on share one else-if chain, so only
                // the first failing condition is reported.
                err.ErrCode = 2;
                err.ErrMsg = StringConfig.Instance.GetString("6010");
            }
            else if (null == selfCity)
            {
                err.ErrCode = 3;
                err.ErrMsg = StringConfig.Instance.GetString("6011");
            }
            else if (null == genral)
            {
                err.ErrCode = 4;
                err.ErrMsg = StringConfig.Instance.GetString("6012");
            }
            else if (null == targetCity)
            {
                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("6013");
            }
            else if (targetCity.Emperor.PlayerStatus == EnumPlayerStatus.Peace)
            {
                // A target player in Peace, New or Vacation status cannot be targeted. These
                // statuses get codes 7, 8 and 9; CheckCanUserTheurgy also uses code 7 for its
                // refusals.
                err.ErrCode = 7;
                err.ErrMsg = StringConfig.Instance.GetString("96");
            }
            else if (targetCity.Emperor.PlayerStatus == EnumPlayerStatus.New)
            {
                // Status New gives code 8 and message 95.
                err.ErrCode = 8;
                err.ErrMsg = StringConfig.Instance.GetString("95");
            }
            else if (targetCity.Emperor.PlayerStatus == EnumPlayerStatus.Vacation)
            {
                // Status Vacation gives code 9 and message 97.
                err.ErrCode = 9;
                err.ErrMsg = StringConfig.Instance.GetString("97");
            }
            else
            {
                // Every case forwards to one handler. The handlers report failure through err and
                // leave it unchanged on success.
                switch (theurgy.ID)
                {
                    case (int)TheurgyEnum.CuiHui://资源变化 0-200
                        PerformResourceTheurgy(theurgy, selfCity, genral, targetCity, ref err,random,targetID);
                        break;
                    case (int)TheurgyEnum.HuoDi://人口变化-10-10
                        PerformPopulationTheurgy(theurgy, selfCity, genral, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.ZhaoGao://民忠变化0-200
                        PerformComplainTheurgy(theurgy, selfCity, genral, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.JianDie://民士变化0-200
                        PerformMoraleTheurgy(theurgy, selfCity, genral, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.JianHuai://防御变化
                        PerformRampartTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.WanHuo://忠诚变化 0-200
                        PerformDevotionTheurgy(theurgy, selfCity, genral, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.XieLue://军备变化1/1000-1/200
                        PerformSubSoldierTheurgy(theurgy, selfCity, genral, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.FengDi://行军变化
                        PerformMarchTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.FanJian://侦察变化
                        PerformDetectTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.NanZhi://难知
                        PerformCannotDetectTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.GuanMian://必战 buff记录城池
                        PerformMustFightTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.TuXi://无法突袭 buff记录城池
                        PerformCannotTransitTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.CanShi://无法蚕食 buff记录城池
                        PerformCannotMoveTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.ShuShi://无法转移 buff记录城池
                        PerformCannotTranslateTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.QianYin://无法出兵 buff记录城池
                        PerformCannotGoWarTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.MieHou://毁灭式 buff记录城池
                        PerformDestroyTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;
                    case (int)TheurgyEnum.BianHuan://执行随机秘术
                        // The random spell receives the raw IDs as well, because it calls
                        // PerformTheurgy again for the spell it draws.
                        PerformRandomTheurgy(theurgy, genral, selfID, cityID, generalName, targetID, targetCityID, ref err, targetCity, targetID);
                        break;
                    case (int)TheurgyEnum.JinMo:
                        PerformCannotUseTrumpTheurgy(theurgy, selfCity, genral, empTarget, targetCity, ref err, random, targetID);
                        break;

                    // An ID that is configured but has no case here ends with code 100 and message
                    // 6014.
                    default:
                        err.ErrCode = 100;
                        err.ErrMsg = StringConfig.Instance.GetString("6014");
                        break;
                }
            }
            return err;
        }

        /// <summary>
        /// Casts a randomly drawn spell in place of itself. It checks the caster's energy, the
        /// margin over the defender and its own daily limit. It then draws from all configured
        /// spells except itself and TheurgyEnum.WanHuo and runs the draw through PerformTheurgy
        /// with random set true. Its own use is recorded only when the inner cast ends with code 0,
        /// so a failed draw does not use up the random spell's daily count.
        /// </summary>
        private void PerformRandomTheurgy(TheurgyInfo theurgy, GeneralInfo general, int selfID, int cityID, string generalName, int targetID, int targetCityID, ref ErrInfo err, PlayerCityInfo targetCity,int targetUserID)
        {
            // general is non-null here because PerformTheurgy rejects a missing general with code
            // 4 first. Example: Interior 80 with EnegyNeed 30 passes.
            if (general.Interior < theurgy.EnegyNeed)
            {
                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("6015");
                return;
            }
            int enegyAdd = 0;    //计算体力增加百分比

            int _iHaveUseCnt = 0;
            // A city with no guard counts as Interior 0, so only the caster's side matters then.
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            // Margin over the defender. Interior 80 + EnegyNeed 30 - guard Interior 90 = 20, which
            // is above 0, so the cast proceeds. With guard Interior 120 it is -10 and the cast
            // fails with message 8102.
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;
           
            if (enegyAdd > 0)
            {
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                // Data6 of the spell's goods entry is passed as the daily limit and Data7 as the
                // cooldown in hours, matching CheckCanUserTheurgy's parameters.
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }
                #region 随机2-18种秘术
                // Rebuilt on every cast from the current configuration, so every spell configured
                // later joins the draw without further changes.
                List<TheurgyInfo> tiRandonList = new List<TheurgyInfo>();
                foreach (TheurgyInfo ti in _tiTheurgyList.Values)
                {
                    // Leaving out the random spell itself keeps the nested PerformTheurgy call
                    // from drawing it again.
                    if (ti.ID != (int)TheurgyEnum.BianHuan && ti.ID != (int)TheurgyEnum.WanHuo)
                    {
                        tiRandonList.Add(ti);
                    }
                }
                // Next's upper bound is exclusive, so rd covers the indexes 0 to Count - 1 with
                // equal odds.
                int rd = FengShenNetwork.Instance._rdm.Next(0, tiRandonList.Count);
                // The inner call fetches both players, both cities and the general again, and runs
                // the drawn spell's own margin test, daily limit and use record. A success
                // therefore uses up both spells' counts for this city, and the inner ErrInfo
                // replaces err.
                err = PerformTheurgy(tiRandonList[rd].ID, selfID, cityID, generalName, targetID, targetCityID, true);
                #endregion

                // The inner result decides: any non-zero code leaves the random spell's own record
                // untouched.
                if (0 == err.ErrCode)
                {
                    // The pre-increment stores the new total, so a count of 0 before becomes 1.
                    SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                    // The delegate runs later on the database queue and captures _iHaveUseCnt
                    // after the increment. GetTime(0) inside it is read when it runs, so the
                    // stored time can be later than the in-memory one.
                    Game.Action item = delegate
                        {
                            DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                        };
                    DbAccessPool.MainDbAccess.Push(item);
                }
            }
            else
            {
                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }
        }

        //资源变化
        private void PerformResourceTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, PlayerCityInfo targetCity, ref ErrInfo err,bool random,int targetUserID)
        {
            // Spells cast through the random spell skip this test, because PerformRandomTheurgy
            // has already checked the general against its own cost.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            // The margin below is computed even on the random path, where the energy test was
            // skipped.
            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            // This margin uses the drawn spell's own EnegyNeed, so on the random path it can
            // differ from the one the random spell computed.
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            //添加到战报
            string htmlText = "";//richEdit1，HTML

            // A margin of zero or below goes to the else branch, which reports the failure to both
            // players and does not count a use.
            if (enegyAdd > 0)
            {
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                // A block here leaves err set by CheckCanUserTheurgy and sends no report.
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if(_iHaveUseCnt == -1)
                {
                    return;
                }
                #region 考虑发送报告下的随机问题
                // RegularityCalc is called with the current game time before the effect is stored
                // and again after it, so whatever it derives from active effects is worked out on
                // both sides of the change.
                targetCity.Emperor.RegularityCalc(targetCity, FengShenNetwork.Instance.GetTime(0));
                PlayerInfo targetUser = PlayerManager.Instance.GetPlayer(targetUserID);
                int addper = 0;
                int val = 0;

                // Integer division: a margin of 250 gives 2 and a margin of 99 gives 0.
                // Convert.ToInt32 receives an int that is already whole.
                addper = Convert.ToInt32(enegyAdd / 100);
                // Example: Data2 "20" with a margin of 250 gives val 22 and Target "1001$22" for
                // city 1001. Data2 must be numeric text, or Convert.ToInt32 throws.
                val = Convert.ToInt32(goods.Data2) + addper;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // Two-part target with no caster part, so any reader asking about this city and
                // group finds it.
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                // Lifetime is goods.Data3 hours read with double.Parse, so fractional hours are
                // accepted and non-numeric text throws.
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                // If this group and Target already exist, only a later expiry is kept and the
                // stored object stays in place, while the queued write below still carries this
                // new object's values.
                AddTheurgyEffect(cumulateEffectInfo);

                // Counted only after the effect is stored, so a throw in the parse above leaves no
                // use recorded.
                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        // This handler writes the effect row under the caster's user ID, while
                        // PerformPopulationTheurgy and most other handlers use targetUserID.
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(selfCIty.Emperor.UserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                //受到秘术作用变动数值的地方实行下除，令buff自身数值与实际数值保持一致
                targetCity.Emperor.RegularityCalc(targetCity, FengShenNetwork.Instance.GetTime(0));
                // The caster's report starts from string 6016 and the target's from 6017; both
                // append the same 6018 detail with duration, city name and value.
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);
                htmlText += string.Format(StringConfig.Instance.GetString("6018"), goods.Data3, targetCity.CityName, val);

                // Wrapped as a ReporttContent element inside TheurgyReport, the same shape every
                // handler uses for its reports.
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                // AddReport receives the owner, type "1", title string 6007, then the caster
                // city's name and "x,y", then the target city's name and "x,y".
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                //添加到战报
                htmlText = "";//richEdit1，HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);
                htmlText += string.Format(StringConfig.Instance.GetString("6018"), goods.Data3, targetCity.CityName, val);

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                //刷新秘术所影响的玩家
                if (targetUser != null)
                {
                    // Sends the changed city state to the target's client; skipped when
                    // PlayerManager returned no player for the target.
                    targetCity.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(targetUser, targetCity);
                }
                #endregion

            }
            else
            {
                // Failure report: the caster gets 6023 with the spell name and the target gets
                // 6024 naming the caster's emperor.
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                // Code 6 with 8102 marks a lost contest of margins. The same code with 6015 means
                // the general lacked energy, so only the message tells the two apart.
                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }
        }

        //人口变化
        private void PerformPopulationTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Same flow as the resource spell with report text 6025: a timed effect with value
            // Data2 + margin/100 for Data3 hours, written to the database under the target user's
            // ID.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            // The margin comment above applies here too: it is a plain difference of Interior
            // values and EnegyNeed, not a percentage.
            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            // Example: Interior 150, EnegyNeed 40 and guard Interior 60 give a margin of 130, so
            // addper below is 1.
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;
			// 用战报类命名
            string htmlText = "";

            if (enegyAdd > 0)
            {
                // The goods entry is fetched only after the margin test passes; the failure branch
                // does not need it.
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                // Runs before the new effect is stored, and again once it is in place.
                targetCity.Emperor.RegularityCalc(targetCity, FengShenNetwork.Instance.GetTime(0));

                int addper = 0;
                int val = 0;

                addper = Convert.ToInt32(enegyAdd / 100);
                // The value is stored in Target and not applied to the city here, so whatever
                // reads the effect decides how it acts; its sign and size come from Data2 plus the
                // margin bonus.
                val = Convert.ToInt32(goods.Data2) + addper;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // Example: city 1001 with val 3 gives "1001$3" and the table key GroupID +
                // "_1001$3".
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                // Data3 is read as hours here and reported as the duration in the 6025 text below,
                // so the two agree.
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        // The effect row uses targetUserID here, and the use record uses the same
                        // ID.
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                //受到秘术作用变动数值的地方实行下除，令buff自身数值与实际数值保持一致
                targetCity.Emperor.RegularityCalc(targetCity, FengShenNetwork.Instance.GetTime(0));

                // Both reports carry the same detail; only the opening line differs between caster
                // and target.
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6025"), goods.Data3, targetCity.CityName, val);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";//HTML
                // The target's copy opens with 6017 in place of 6016.
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6025"), goods.Data3, targetCity.CityName, val);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";

                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                // Failure path: no effect, no use counted, and a report to each side.
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                // Code 6 with 8102, the same result as every other handler's failed margin test.
                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }
        }

        //民忠变化
        private void PerformComplainTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Changes the target city's Complain value at once instead of storing an effect. It
            // refuses when Complain is already 100 or more; otherwise it adds Data2 + margin/100
            // and caps the result at 100. The refusal returns code 6 with 8104 after
            // CheckCanUserTheurgy has passed but before SaveOptRecord, so it does not count as a
            // use.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            // The count stays 0 until CheckCanUserTheurgy reports the day's earlier uses.
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Looked up before the margin test; a null result only skips the client refresh at the
            // end.
            PlayerInfo targetUser = PlayerManager.Instance.GetPlayer(targetUserID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                // The goods entry supplies both the limits for the check and Data2 for the amount.
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                int addper = 0;
                int val = 0;
                addper = Convert.ToInt32(enegyAdd / 100);
                val = Convert.ToInt32(goods.Data2) + addper;
                // RegularityCalc runs before Complain is read and changed, so the test below sees
                // the value as it stands after that call.
                targetCity.Emperor.RegularityCalc(targetCity, FengShenNetwork.Instance.GetTime(0));
                int tmpval = val;
                // Example: Complain 100 is refused. Complain 95 with val 22 becomes 117 and is
                // capped to 100.
                if (targetCity.BaseInfo.Complain >= 100)//减少的秘术不用算第一次减少秘术之后取10-100的值
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("8104");
                    return;
                }
                else
                {
                    // Only this in-memory field is changed; no SQL for the city is queued in this
                    // handler.
                    targetCity.BaseInfo.Complain += tmpval;
                }

                // The cap keeps Complain at most 100 after the addition.
                if (targetCity.BaseInfo.Complain >= 100)
                {
                    targetCity.BaseInfo.Complain = 100;
                }

                // Counted after the change, so a refusal above leaves the day's count as it was.
                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                // Only the use record is queued for the database here.
                Game.Action item = delegate
                    {
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // The report shows the intended change tmpval, 22 in the example, next to the
                // capped result 100, so the two need not add up.
                htmlText += string.Format(StringConfig.Instance.GetString("6026"), tmpval, targetCity.BaseInfo.Complain);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6026"), tmpval, targetCity.BaseInfo.Complain);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
                if (targetUser != null)
                {
                    targetCity.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(targetUser, targetCity);
                }

            }
            else
            {
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                // The target's failure report passes emperor and city names in the four location
                // slots, where the other handlers pass city names and "x,y" positions.
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.Emperor.EmperorName,
                selfCIty.CityName, targetCity.Emperor.EmperorName,
                targetCity.CityName, htmlText);

                // The caster's failure report above keeps the usual city name and position
                // arguments.
                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }

        }

        /// <summary>
        /// Lowers the target city's Morale at once by goods.Data2 plus the margin bonus, with the
        /// bonus capped at 7, and floors Morale at 0. It then records the use, reports to both
        /// sides and refreshes the target's client if one was found.
        /// </summary>
        private void PerformMoraleTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            // The margin here only sets the capped bonus; it is not stored anywhere.
            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Fetched before the margin test; null skips only the client refresh.
            PlayerInfo targetUser = PlayerManager.Instance.GetPlayer(targetUserID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                // Both start at 0 and are set only after the daily check passes.
                int addper = 0;
                int val = 0;
                addper = Convert.ToInt32(enegyAdd / 100);
                // Cap example: a margin of 950 gives addper 9, which is cut to 7, so with Data2
                // "5" the city loses 12.
                if (addper > 7)//民士最多减7点
                    addper = 7;
                val = Convert.ToInt32(goods.Data2) + addper;
                targetCity.Emperor.RegularityCalc(targetCity, FengShenNetwork.Instance.GetTime(0));
                int tmpval = val;
                // Morale 10 minus 12 gives -2, which is raised to 0 below; the report still shows
                // 12 as the amount.
                targetCity.BaseInfo.Morale -= tmpval;
                if (targetCity.BaseInfo.Morale < 0)
                {
                    targetCity.BaseInfo.Morale = 0;
                }

                // Recorded after the change, so the count rises only when Morale was actually
                // lowered.
                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);

                // The caster's report shows the amount and the resulting Morale.
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6027"), tmpval, Convert.ToInt32(targetCity.BaseInfo.Morale));//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6027"), tmpval, Convert.ToInt32(targetCity.BaseInfo.Morale));//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                // The target's report carries the same numbers with the 6017 opening.
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
                if (targetUser != null)
                {
                    targetCity.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(targetUser, targetCity);
                }
            }
            else
            {
                // Failure path, identical in effect to the other handlers: reports only, no change
                // and no use counted.
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }
        }

        //军备防御变化
        private void PerformSubSoldierTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Removes a share of every soldier type held in the target city. Date1 plus margin/100
            // gives a whole percentage, applied per type with integer arithmetic, and each new
            // count is written by its own queued SQL update. Names and losses are collected for
            // the report. No effect entry is stored; only the use record is kept.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // The refresh further down is called with this value after the soldier counts change.
            PlayerInfo targetUser = PlayerManager.Instance.GetPlayer(targetUserID);

            // Keyed by soldier name; Dictionary.Add throws if two held types share a name.
            Dictionary<string, int> subSoldierList = new Dictionary<string, int>();
            string htmlText = "";

            if (enegyAdd > 0)
            {
                // Sums the losses of all types as the loop runs.
                int lost = 0;
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }
                // Walks the city's soldier hashtable directly, with the soldier ID as key and a
                // CitySoldierInfo as value; the key is cast to int for the SQL.
                foreach (DictionaryEntry de in targetCity.HoldedSoldierList)
                {
                    int nsold = 0;
                    int ssoldierid = (int)de.Key;
                    CitySoldierInfo csi = (CitySoldierInfo)de.Value;
                    // Example: 1000 soldiers with Date1 3 and a margin of 250 give 5 percent, so
                    // 50 are lost and 950 remain. 15 soldiers give 15*5/100 = 0, so small groups
                    // lose nothing.
                    lost += csi.Num * (theurgy.Date1 + enegyAdd / 100) / 100;
                    nsold = csi.Num * (theurgy.Date1 + enegyAdd / 100) / 100;
                    subSoldierList.Add(csi.SoldierItem.Name, nsold);
                    // A percentage above 100 would push Num below zero; the next test floors it at
                    // 0.
                    csi.Num -= csi.Num * (theurgy.Date1 + enegyAdd / 100) / 100;
                    if (csi.Num < 0)
                    {
                        csi.Num = 0;
                    }
                    // The SQL text is built from integers only and queued once per soldier type on
                    // the same queue as the other writes.
                    string sql = string.Format("update citysoldierinfo set Num = {0} where CityID = {1} and SoldierID = {2}", csi.Num, targetCity.CityID, ssoldierid);
                    DbAccessItem item = new DbAccessItem(sql, null, null, true);
                    DbAccessPool.MainDbAccess.Push(item);
                }
                // Sent after all counts have changed, so the client receives the whole loss at
                // once.
                targetCity.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(targetUser, targetCity);

                // Recorded after the soldiers are gone, so a throw inside the loop leaves no use
                // counted.
                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);
                Game.Action itemSaveOpt = delegate
                    {
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(itemSaveOpt);

                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // One 6028 line per soldier type, in the dictionary's enumeration order.
                foreach (string key in subSoldierList.Keys)
                {
                    string ssoldiername = key;
                    htmlText += string.Format(StringConfig.Instance.GetString("6028"), ssoldiername, subSoldierList[ssoldiername]);//HTML
                }

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";//HTML
                // The target's report lists the same per-type losses under the 6017 opening.
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                foreach (string key in subSoldierList.Keys)
                {
                    string ssoldiername = key;
                    htmlText += string.Format(StringConfig.Instance.GetString("6028"), ssoldiername, subSoldierList[ssoldiername]);//HTML
                }

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                // Failure path: no soldiers lost and no use counted.
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }
        }

        //忠诚度变化
        private void PerformDevotionTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Lowers Devotion of every general in the target city by Date1 + margin/100, floored
            // at 0, except a general whose ShowName equals the emperor's name. Each general's new
            // value is written with its own queued SQL update. The report shows the per-general
            // loss, not a total.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Fetched before the margin test and passed to the refresh after the loop.
            PlayerInfo targetUser = PlayerManager.Instance.GetPlayer(targetUserID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                // Walks the values of GeneralList; every general found there is affected, whatever
                // else it is doing.
                foreach (GeneralInfo gen in targetCity.GeneralList.Values)
                {
                    // The ruler is recognised only by this name match, so any general whose
                    // ShowName equals the emperor's name is skipped.
                    if (gen.ShowName == targetCity.Emperor.EmperorName)
                    {//君主忠诚不改变
                        continue;
                    }
                    // Example: Date1 10 and a margin of 150 give 11; a Devotion of 8 would become
                    // -3 and is then set to 0.
                    gen.Devotion -= theurgy.Date1 + enegyAdd / 100;
                    if (gen.Devotion < 0)
                    {
                        gen.Devotion = 0;
                    }
                    // The WHERE clause uses gen.Name while the ruler test above uses ShowName.
                    // Single quotes in the name are doubled for the SQL literal, and a null name
                    // becomes an empty string.
                    string sql = string.Format("update CityGeneralInfo set Devotion={0} where CityID={1} and Name='{2}'",
                        gen.Devotion, targetCity.CityID, (gen.Name ?? string.Empty).Replace("'", "''"));
                    DbAccessItem item = new DbAccessItem(sql, null, null, true);
                    DbAccessPool.MainDbAccess.Push(item);
                }

                // Sent once after every general has been changed.
                targetCity.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(targetUser, targetCity);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);
                Game.Action itemSaveOpt = delegate
                    {
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(itemSaveOpt);

                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6029 receives the city name and the per-general loss, which is the same for
                // every affected general.
                htmlText += string.Format(StringConfig.Instance.GetString("6029"), targetCity.CityName, theurgy.Date1 + enegyAdd / 100);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6029"), targetCity.CityName, theurgy.Date1 + enegyAdd / 100);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                // Failure path: Devotion untouched and no use counted.
                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }
        }

        //毁灭式变化
        private void PerformDestroyTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Stores a fixed-value effect of 1 in the spell's group on the target city for
            // goods.Data3 hours, with the usual limit check, use record, queued writes and
            // reports. Nothing in the city itself changes here.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Fetched before the margin test, since both the daily check and the effect need it.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                // The margin decides only whether the spell lands; unlike the value-based
                // handlers, the stored value does not depend on it.
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }
                // Marker value: GetTheurgyEffect returns 1 for this group and city while it lasts
                // and 0 afterwards.
                int val = 1;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                // Data3 hours again sets the lifetime, and it also lengthens the cooldown in
                // CheckCanUserTheurgy.
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                // Both writes run later on the queue; the effect row uses targetUserID.
                Game.Action item = delegate
                    {
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);

                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6030 reports the city name and goods.Data3 hours, so the shown duration matches
                // the stored lifetime.
                htmlText += string.Format(StringConfig.Instance.GetString("6030"), targetCity.CityName, goods.Data3);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6030"), targetCity.CityName, goods.Data3);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

            }
            else
            {
                // Failure path: no effect and no use counted.
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }
        }

        //防御变化

        private void PerformRampartTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Stores a timed effect on the target city with value Data2 + margin/100 for Data3
            // hours, then sets the city's Endurance from AddTheurgyToWall after the effect is in
            // place, refreshes the target's client and reports to both sides.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Fetched early; null skips only the client refresh.
            PlayerInfo targetUser = PlayerManager.Instance.GetPlayer(targetUserID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                // The goods entry supplies the limits, Data2 for the value and Data3 for the
                // lifetime.
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                int addper = 0;
                int val = 0;
                // Integer division again: a margin of 199 adds 1 and a margin of 200 adds 2.
                addper = Convert.ToInt32(enegyAdd / 100);
                val = Convert.ToInt32(goods.Data2) + addper;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                // Lifetime in Data3 hours, read with double.Parse as in the other handlers.
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                {
                    DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                    DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                };
                // After the writes are queued, Endurance is recalculated by AddTheurgyToWall,
                // which runs with the new effect already stored in TheurgyEffectList.
                DbAccessPool.MainDbAccess.Push(item);
                //秘术确实作用在城墙上了，所以城墙重算下
                targetCity.Endurance = targetCity.AddTheurgyToWall();
                //刷新秘术所影响的玩家
                if (targetUser != null)
                {
                    // Sent after Endurance changes, so the client receives the recalculated wall.
                    targetCity.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(targetUser, targetCity);
                }
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6031 shows Data3, the city name and val, the same arguments as the resource
                // report.
                htmlText += string.Format(StringConfig.Instance.GetString("6031"), goods.Data3, targetCity.CityName, val);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6031"), goods.Data3, targetCity.CityName, val);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                // Failure path: no effect, wall untouched, no use counted.
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }



        }

        //总内存中读取城墙防御增减
        public int GetRampartTheurgyReduce(int userID)
        {
            // Returns the amount stored for userID in _diRampartTheurgyUserList while its time is
            // later than the game clock, else 0. An expired entry is removed on this read, so
            // later calls go straight to 0.
            if (_diRampartTheurgyUserList.ContainsKey(userID))
            {
                if (_diRampartTheurgyUserList[userID].Time > FengShenNetwork.Instance.GetTime(0))
                {
                    // Strict >: at the exact expiry moment the amount is no longer returned and
                    // the entry is removed.
                    return _diRampartTheurgyUserList[userID].Add;
                }
                else
                {
                    //已经过了时间的buff要删除！
                    _diRampartTheurgyUserList.Remove(userID);
                }
            }
            return 0;
        }

        //行军变化
        private void PerformMarchTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Stores a timed effect on the target city with value Data2 + margin/100 and reports
            // it. The report states theurgy.Duration, while the stored lifetime comes from
            // goods.Data3 hours, so the two agree only when configured alike.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            string htmlText = "";

            if (enegyAdd > 0)
            {
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                // The daily limit is still per target city and spell, even though the report names
                // the target emperor.
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                int addper = 0;
                int val = 0;
                // Example: a margin of 320 adds 3 to Data2.
                addper = Convert.ToInt32(enegyAdd / 100);
                val = Convert.ToInt32(goods.Data2) + addper;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                // Data3 hours, not theurgy.Duration, sets when GetTheurgyEffect stops returning
                // the value.
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                // The caster's report names the target emperor, the value and theurgy.Duration.
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6032 is given the emperor name rather than the city name used by the resource
                // and rampart reports.
                htmlText += string.Format(StringConfig.Instance.GetString("6032"), target.EmperorName, val, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6032"), target.EmperorName, val, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

            }
            else
            {
                // Failure path: reports only.
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }

        }

        //总内存中读取行军增减
        public int GetMarchTheurgyReduce(int userID)
        {
            // Same lazy expiry as the rampart reader, over _diMarchTheurgyUserList: the amount
            // while the time is later than now, otherwise 0, and the expired entry is deleted.
            if (_diMarchTheurgyUserList.ContainsKey(userID))
            {
                if (_diMarchTheurgyUserList[userID].Time > FengShenNetwork.Instance.GetTime(0))
                {
                    return _diMarchTheurgyUserList[userID].Add;
                }
                else
                {
                    //已经过了时间的buff要删除！
                    _diMarchTheurgyUserList.Remove(userID);
                }
            }
            return 0;
        }

        //侦察变化
        private void PerformDetectTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Stores a caster-scoped effect: userID is the caster's emperor and Target is
            // "targetCity$value$casterCity". The four-argument GetTheurgyEffect and the
            // THEURGY_ZC/FZ branch of GetCityTheurgyStateList use these to tell which caster and
            // city the effect belongs to. The database row is written under the caster's ID.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            string htmlText = "";

            if (enegyAdd > 0)
            {
                // Limits and lifetime come from the same goods entry as in the other handlers.
                GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                int addper = 0;
                int val = 0;
                addper = Convert.ToInt32(enegyAdd / 100);
                val = Convert.ToInt32(goods.Data2) + addper;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // Set only by the caster-scoped handlers. The plain handlers leave userID unset,
                // and the four-argument GetTheurgyEffect compares it.
                cumulateEffectInfo.userID = selfCIty.Emperor.UserID;//只作用过来 有个人标记！
                // Example: target city 1001, val 3 and caster city 2002 give "1001$3$2002".
                // Another caster city on the same target gives a different key and therefore a
                // separate entry.
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString() + "$" + selfCIty.CityID.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                // The use record is still keyed by target city and spell, so the daily limit is
                // shared by every caster even though the effect is per caster.
                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        // The effect row goes under the caster's ID, while the use record goes
                        // under targetUserID.
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(selfCIty.Emperor.UserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6033 is given the target emperor, val and theurgy.Duration.
                htmlText += string.Format(StringConfig.Instance.GetString("6033"), target.EmperorName, val, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6033"), target.EmperorName, val, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }

        }

        //总内存中读取侦察增减
        public int GetDetectTheurgyReduce(int userID)
        {
            // Same lazy expiry over _diDetectTheurgyUserList: the amount while active, otherwise 0
            // with the entry removed.
            if (_diDetectTheurgyUserList.ContainsKey(userID))
            {
                if (_diDetectTheurgyUserList[userID].Time > FengShenNetwork.Instance.GetTime(0))
                {
                    return _diDetectTheurgyUserList[userID].Add;
                }
                else
                {
                    //已经过了时间的buff要删除！
                    _diDetectTheurgyUserList.Remove(userID);
                }
            }
            return 0;
        }

        //无法侦查
        private void PerformCannotDetectTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Same caster-scoped layout as the detect spell with a fixed value of 1, so the effect
            // of one caster city on a target city is kept apart from another's.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Fetched before the margin test; the failure branch does not use it.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                // Fixed marker value; the margin only decides whether the spell lands.
                int val = 1;
                //-----修改了只能被1次侦察--------
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                cumulateEffectInfo.userID = selfCIty.Emperor.UserID;//只作用过来 有个人标记！
                // Three parts with the caster city last, the same form as the detect spell.
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString() + "$" + selfCIty.CityID.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        // The effect row is written under the caster's ID, as in the detect spell.
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(selfCIty.Emperor.UserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6034 receives the target emperor, city name, both coordinates and
                // theurgy.Duration.
                htmlText += string.Format(StringConfig.Instance.GetString("6034"), target.EmperorName, targetCity.CityName, targetCity.Position.X, targetCity.Position.Y, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6034"), target.EmperorName, targetCity.CityName, targetCity.Position.X, targetCity.Position.Y, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }

        }

        //判断该状态下是否可以侦查
        public bool IsCannotDetectTheurgy(int userID)
        {
            // True while the time stored in _diCannotDetectTheurgyUserList is later than the game
            // clock; an expired entry is deleted on the first read after it passes.
            if (_diCannotDetectTheurgyUserList.ContainsKey(userID))
            {
                // Strict >: the state ends exactly at the stored time.
                if (_diCannotDetectTheurgyUserList[userID] > FengShenNetwork.Instance.GetTime(0))
                {
                    return true;
                }
                else
                {
                    _diCannotDetectTheurgyUserList.Remove(userID);
                }
            }
            return false;
        }
        //必战标记
        private void PerformMustFightTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Uses CheckCanUserTheurgy_BZ, so a recent cast on any of the target's cities blocks
            // this one. It then stores value 1 on the target city, which CheckCityMustFight and
            // GetCityTheurgyStateList read across all of the owner's cities.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // The goods entry supplies the limits and the Data3 lifetime.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                 // Returns the count for this target city only, although all of the target's
                 // cities were checked.
                 _iHaveUseCnt = CheckCanUserTheurgy_BZ(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                // Marker value; the margin does not change it.
                int val = 1;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // Two-part target with value 1, which is what CheckCityMustFight returns for a
                // city carrying it.
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6035 is given the target emperor and theurgy.Duration.
                htmlText += string.Format(StringConfig.Instance.GetString("6035"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6035"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }

        }

        //判断该状态下是否必战
        public bool IsMustFightTheurgy(int userID)
        {
            // True while the time in _diMustFightUserList is later than the game clock. This list
            // is separate from the effect entries that CheckCityMustFight reads; an expired entry
            // is deleted here.
            if (_diMustFightUserList.ContainsKey(userID))
            {
                if (_diMustFightUserList[userID] > FengShenNetwork.Instance.GetTime(0))
                {
                    return true;
                }
                else
                {
                    _diMustFightUserList.Remove(userID);
                }
            }
            return false;
        }

        //无法突袭
        private void PerformCannotTransitTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Stores a fixed-value effect of 1 on the target city, with the same flow as the
            // destroy spell, and reports it with 6036 and theurgy.Duration.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Fetched before the margin test, as in the other fixed-value handlers.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                // The ordinary per-city check, not the all-cities check used by the must-fight
                // spell.
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                int val = 1;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // Example: city 1001 gives "1001$1".
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // The stated duration is theurgy.Duration, while the effect lasts Data3 hours.
                htmlText += string.Format(StringConfig.Instance.GetString("6036"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6036"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }

        }

        //判断该状态下是否无法突袭
        public bool IsCannotTransitTheurgy(int userID)
        {
            // True while the time in _diCannotTransitUserList is later than the game clock; an
            // expired entry is deleted on this read.
            if (_diCannotTransitUserList.ContainsKey(userID))
            {
                if (_diCannotTransitUserList[userID] > FengShenNetwork.Instance.GetTime(0))
                {
                    return true;
                }
                else
                {
                    _diCannotTransitUserList.Remove(userID);
                }
            }
            return false;
        }

        //不能移动
        private void PerformCannotMoveTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Fixed-value effect of 1 on the target city, with the same flow as the transit spell;
            // reported with 6037.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Fetched early for the limits, the group and the lifetime.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                int val = 1;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // Two-part target; the key is GroupID + "_" + this text, so a repeated cast only
                // extends the expiry.
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6037 receives the target emperor and theurgy.Duration.
                htmlText += string.Format(StringConfig.Instance.GetString("6037"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);


                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6037"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }

        }

        //判断该状态下是否无法移动
        public bool IsCannotMoveTheurgy(int userID)
        {
            // True while the time in _diCannotMoveUserList is later than the game clock; an
            // expired entry is deleted on this read.
            if (_diCannotMoveUserList.ContainsKey(userID))
            {
                if (_diCannotMoveUserList[userID] > FengShenNetwork.Instance.GetTime(0))
                {
                    return true;
                }
                else
                {
                    _diCannotMoveUserList.Remove(userID);
                }
            }
            return false;
        }

        //不能转移
        private void PerformCannotTranslateTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Fixed-value effect of 1 on the target city, with the same flow as the transit and
            // move spells; reported with 6038.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Fetched before the margin test.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                int val = 1;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // A repeated cast on the same city merges into the existing entry through
                // AddTheurgyEffect.
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6038 is given the target emperor and theurgy.Duration.
                htmlText += string.Format(StringConfig.Instance.GetString("6038"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6038"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }
        }

        //判断该状态下是否无法转移
        public bool IsCannotTranslateTheurgy(int userID)
        {
            // True while the time in _diCannotTranslateUserList is later than the game clock; an
            // expired entry is deleted on this read.
            if (_diCannotTranslateUserList.ContainsKey(userID))
            {
                if (_diCannotTranslateUserList[userID] > FengShenNetwork.Instance.GetTime(0))
                {
                    return true;
                }
                else
                {
                    _diCannotTranslateUserList.Remove(userID);
                }
            }
            return false;
        }

        //不能出兵
        private void PerformCannotGoWarTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            // Fixed-value effect of 1 on the target city, with the same flow as the other
            // fixed-value spells; reported with 6039.
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            // Fetched before the margin test.
            GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
            string htmlText = "";

            if (enegyAdd > 0)
            {
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                int val = 1;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // Two-part target with value 1 under this spell's group.
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);
                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 6039 is given the target emperor and theurgy.Duration.
                htmlText += string.Format(StringConfig.Instance.GetString("6039"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("6039"), target.EmperorName, theurgy.Duration);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

            }
            else
            {
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }

        }

        //判断该状态下是否出兵
        public bool IsCannotGoWarTheurgy(int userID)
        {
            // True while the time in _diCannotGoWarUserList is later than the game clock; an
            // expired entry is deleted on this read.
            if (_diCannotGoWarUserList.ContainsKey(userID))
            {
                if (_diCannotGoWarUserList[userID] > FengShenNetwork.Instance.GetTime(0))
                {
                    return true;
                }
                else
                {
                    _diCannotGoWarUserList.Remove(userID);
                }
            }
            return false;
        }

        /// <summary>
        /// Has two success paths. On the caster's own player or a guild ally it skips the margin
        /// test and stores a caster-scoped effect "targetCity$1$casterCity", with userID the caster
        /// and the row written under the caster. On anyone else it needs a positive margin and
        /// stores a plain "targetCity$1" under the target. Both paths check the daily limit and
        /// record the use. The target receives a report only when it is a different player.
        /// </summary>
        private void PerformCannotUseTrumpTheurgy(TheurgyInfo theurgy, PlayerCityInfo selfCIty, GeneralInfo general, EmperorInfo target, PlayerCityInfo targetCity, ref ErrInfo err, bool random, int targetUserID)
        {
            if (!random)//如果不是随机秘术则需要提示本身体力不够
            {
                if (general.Interior < theurgy.EnegyNeed)
                {
                    err.ErrCode = 6;
                    err.ErrMsg = StringConfig.Instance.GetString("6015");
                    return;
                }
            }

            int enegyAdd = 0;    //计算体力增加百分比
            // The margin is computed for every cast, but only the non-ally path looks at it.
            int _iHaveUseCnt = 0;
            GeneralInfo genTargetGuard = targetCity.GetCityGuard();
            int genTargetIntensity = genTargetGuard == null ? 0 : genTargetGuard.Interior;
            enegyAdd = general.Interior + theurgy.EnegyNeed - genTargetIntensity;

            GoodsInfo goods = GoodsManager.Instance.GetGoods(theurgy.ID);
            // A guild ID of 0 is treated as no guild, so two players without a guild are not
            // allies. Example: IDs 7 and 7 match, 0 and 0 do not, unless both sides are the same
            // player.
            int sguildID = Singleton<GuildTable>.Instance.GetGuildId(selfCIty.Emperor.UserID);
            int tguildID = Singleton<GuildTable>.Instance.GetGuildId(targetCity.Emperor.UserID);
            string htmlText = "";

            //作用于盟友或者自己
            if ((sguildID != 0 && tguildID != 0 && sguildID == tguildID) || selfCIty.Emperor.UserID == targetCity.Emperor.UserID)
            {
                // When random is false, the energy test at the top still applies to allies and
                // self; only the margin is waived.
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                // Marker value 1 on both paths.
                int val = 1;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // The caster's ID marks this as a caster-scoped entry, the same pattern as the
                // detect spells.
                cumulateEffectInfo.userID = selfCIty.Emperor.UserID;//只作用过来 有个人标记！
                // Example: target city 1001 cast from caster city 2002 gives "1001$1$2002".
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString() + "$" + selfCIty.CityID.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        // The ally path writes the row under the caster's ID.
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(selfCIty.Emperor.UserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);

                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // 12001 shows the duration, city, coordinates and Data7 from a second GetGoods
                // call for the same ID, which is the cooldown in hours passed to
                // CheckCanUserTheurgy.
                htmlText += string.Format(StringConfig.Instance.GetString("12001"), theurgy.Duration, targetCity.CityName, targetCity.Position.X.ToString(), targetCity.Position.Y.ToString(), GoodsManager.Instance.GetGoods(theurgy.ID).Data7);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                // A self-cast sends only the caster's report.
                if (selfCIty.Emperor.UserID != targetCity.Emperor.UserID)
                {
                    //添加到战报
                    htmlText = "";//richEdit1，HTML
                    htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                    htmlText += string.Format(StringConfig.Instance.GetString("12001"), theurgy.Duration, targetCity.CityName, targetCity.Position.X.ToString(), targetCity.Position.Y.ToString(), GoodsManager.Instance.GetGoods(theurgy.ID).Data7);//HTML

                    htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                    htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                    Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                        selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                        targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
                }
            }
            else if (enegyAdd > 0)
            {
                // Enemy path: reached only with a positive margin.
                _iHaveUseCnt = CheckCanUserTheurgy(targetUserID, targetCity.CityID, theurgy.ID, ref err, HTBaseFunc.NullToInt(goods.Data6), HTBaseFunc.NullToInt(goods.Data7));

                if (_iHaveUseCnt == -1)
                {
                    return;
                }

                int val = 1;
                PlayerTheurgyEffectInfo cumulateEffectInfo = new PlayerTheurgyEffectInfo();
                cumulateEffectInfo.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goods.GroupID);
                cumulateEffectInfo.GroupID = goods.GroupID;
                // Plain two-part target with no caster part; the database row below goes under the
                // target's ID.
                cumulateEffectInfo.Target = targetCity.CityID.ToString() + "$" + val.ToString();
                cumulateEffectInfo.UseType = (int)goods.UseType;
                cumulateEffectInfo.ExpireTime = DateTime.Now.AddHours(double.Parse(goods.Data3));
                AddTheurgyEffect(cumulateEffectInfo);

                SaveOptRecord(targetUserID, targetCity.CityID, theurgy.ID, ++_iHaveUseCnt);

                Game.Action item = delegate
                    {
                        // Unlike the ally path, the row is written under targetUserID.
                        DbAccess.Instance.UpdatePlayerCummulateEffectInfo(targetUserID, cumulateEffectInfo.GroupID, cumulateEffectInfo.ExpireTime, cumulateEffectInfo.Target);
                        DbAccess.Instance.UpdateOptTheurgyRecord(targetUserID, THEURGY_OPTID, "UseTheurgy-" + targetCity.CityID.ToString() + "-" + theurgy.ID.ToString(), FengShenNetwork.Instance.GetTime(0), _iHaveUseCnt);
                    };
                DbAccessPool.MainDbAccess.Push(item);

                htmlText += string.Format(StringConfig.Instance.GetString("6016"), general.ShowName, theurgy.Name);//HTML
                // Both sides receive the 12001 detail, with opening 6016 for the caster and 6017
                // for the target.
                htmlText += string.Format(StringConfig.Instance.GetString("12001"), theurgy.Duration, targetCity.CityName, targetCity.Position.X.ToString(), targetCity.Position.Y.ToString(), GoodsManager.Instance.GetGoods(theurgy.ID).Data7);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6017"), general.ShowName, theurgy.Name);//HTML
                htmlText += string.Format(StringConfig.Instance.GetString("12001"), theurgy.Duration, targetCity.CityName, targetCity.Position.X.ToString(), targetCity.Position.Y.ToString(), GoodsManager.Instance.GetGoods(theurgy.ID).Data7);//HTML

                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                    selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                    targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);
            }
            else
            {
                // Failure path, reached only for non-allies whose margin is zero or below.
                htmlText += string.Format(StringConfig.Instance.GetString("6023"), theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(selfCIty.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                htmlText = "";
                htmlText += string.Format(StringConfig.Instance.GetString("6024"), selfCIty.Emperor.EmperorName, theurgy.Name);
                htmlText = "\n<ReporttContent content=\"" + htmlText + "\"/>";
                htmlText = "<TheurgyReport>" + htmlText + "</TheurgyReport>";
                Singleton<ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1", StringConfig.Instance.GetString("6007"), selfCIty.CityName,
                selfCIty.Position.X.ToString() + "," + selfCIty.Position.Y.ToString(), targetCity.CityName,
                targetCity.Position.X.ToString() + "," + targetCity.Position.Y.ToString(), htmlText);

                err.ErrCode = 6;
                err.ErrMsg = StringConfig.Instance.GetString("8102");
            }
        }

        public bool IsCannotUseTrumpTheurgy(int userID)
        {
            // True while the time in _diCannotUseTrumpUserList is later than the game clock; an
            // expired entry is deleted on this read.
            if (_diCannotUseTrumpUserList.ContainsKey(userID))
            {
                if (_diCannotUseTrumpUserList[userID] > FengShenNetwork.Instance.GetTime(0))
                {
                    return true;
                }
                else
                {
                    _diCannotUseTrumpUserList.Remove(userID);
                }
            }
            return false;
        }

        /// <summary>
        /// The argument is overwritten with 0 before use, so the result is 0 for every input.
        /// </summary>
        public int ResourceAdd(int pointNum)
        {
            // 0 * 2 is returned.
            pointNum = 0;
            return pointNum * 2;
        }

        /// <summary>
        /// Every AddType, listed or not, returns 0, and cityID is not read.
        /// </summary>
        public int DistrictAdd(int cityID,int AddType)
        {
            switch(AddType)
            {
                // Cases 0, 1 and 2 give the same result as the default branch.
                case 0:
                    return 0;
                case 1:
                    return 0;
                case 2:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns 0 and takes no input, like BuildSpeedAdd and TechnicResearchSpeedAdd below.
        /// </summary>
        public int ArmyTransportAdd()
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 for every call.
        /// </summary>
        public int BuildSpeedAdd()
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 for every call.
        /// </summary>
        public int TechnicResearchSpeedAdd()
        {
            return 0;
        }

        /// <summary>
        /// Shared instance created by the static field initializer. GetCityTheurgyStateList also
        /// calls through it.
        /// </summary>
        public static TheurgyManager Instance = new TheurgyManager();
    }
}
