/*
 * Keeps the emperors loaded in memory, both players and NPCs, indexed by user id and by name, and
 * rebuilds that state from the database at startup. InitForLaunchAll reads the emperor table
 * first. It then runs a fixed sequence of per-table readers that attach cities, buildings,
 * soldiers, generals, equipment and quests to the emperors already registered, and finally starts
 * each emperor's interior timer. Save and release requests pass batches of DbAccessItem objects to
 * the main database pool, whose callback logs failures. A sorted index of logout times, kept in
 * step by the add and delete methods, lists offline players oldest first. A separate family of
 * ForMergeServer readers imports one account's rows, assigns new city ids and general names, and
 * returns those mappings for the readers that follow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// 皇帝管理器
    /// </summary>
    public class EmperorManager
    {
        #region 数据

        /// <summary>
        /// Eager static singleton: the instance is built when the type is first touched, so every
        /// caller of Instance shares these tables. The readers below also call Instance.GetEmperor
        /// rather than this.GetEmperor, which resolves to the same object.
        /// </summary>
        private static EmperorManager _instance = new EmperorManager();
        /// <summary>
        /// 皇帝管理器的单件
        /// </summary>
        public static EmperorManager Instance
        {
            get { return EmperorManager._instance; }
        }

        /// <summary>
        /// Players and NPCs live in separate table pairs, one keyed by UserID and one keyed by
        /// EmperorName. AddEmperor and DelEmperor always update both tables of a pair together, so
        /// a player found by id is also found by its current name. Lookups try the player pair
        /// before the NPC pair.
        /// </summary>
        private Hashtable _emperorByIdList = new Hashtable();
        private Hashtable _emperorByNameList = new Hashtable();
        private Hashtable _npcByIdList = new Hashtable();
        private Hashtable _npcByNameList = new Hashtable();
        /// <summary>
        /// Filled only while ReadPlayerCityInfoFromAll loads cities whose CityType is above
        /// NotFamous, and read by RefreshFamousCityMorale. Nothing in this class removes entries,
        /// so a city stays listed after its owner changes or is deleted.
        /// </summary>
        private ArrayList _famousCityList = new ArrayList();

        /// <summary>
        /// Index of offline, non-NPC players. Each key is the logout time written as a fixed-width
        /// 17-digit timestamp, followed by an underscore and the UserID, and each value is the
        /// UserID. Because the timestamp comes first and has fixed width, ordering by key puts the
        /// earliest logout first. The UserID suffix keeps two players who logged out in the same
        /// millisecond as separate entries.
        /// </summary>
        private SortedList<string, int> _downPlayerSortList = new SortedList<string, int>();

        #endregion

        #region 查

        /// <summary>
        /// Attaches cumulate effect rows from a DataView to one emperor. It returns false only when
        /// the view is null. A row that AddCumulateEffect rejects is logged and skipped, and the
        /// method still returns true, so callers cannot tell from the result whether every row was
        /// accepted.
        /// </summary>
        public bool ReadPlayerCumulateEffectInfo(EmperorInfo emperor, DataView dvEffect)
        {
            if (dvEffect != null)
            {
                int count = dvEffect.Count;
                for (int i = 0; i < count; i++)
                {
                    PlayerCumulateEffectInfo effect = new PlayerCumulateEffectInfo();

                    effect.GroupID = HTBaseFunc.NullToInt(dvEffect[i]["GroupID"]);
                    // The effect keeps a reference to the group definition held by GoodsManager,
                    // looked up from the stored GroupID. If the id is unknown, whatever
                    // GetCumulateGroup returns for it is stored unchanged, and no check happens
                    // here.
                    effect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(effect.GroupID);
                    effect.ExpireTime = HTBaseFunc.NullToDateTime(dvEffect[i]["ExpireTime"]);
                    effect.UseType = HTBaseFunc.NullToInt(dvEffect[i]["UseType"]);
                    effect.Target = HTBaseFunc.NullToStr(dvEffect[i]["Target"]);

                    // The log line names the user and group, so a rejected row can be traced back
                    // to the database without stopping the remaining rows.
                    if (!emperor.AddCumulateEffect(effect))
                    {
                        SvLogger.Error("Read CumulateEffectInfo Fail : Info define error, UserID = {0}, GroupID = {1}.", emperor.UserID, effect.GroupID);
                    }
                }

                return true;
            }
            else
            {
                SvLogger.Error("Read CumulateEffectInfo Fail : Cannot read empty dataview.");
                return false;
            }
        }

        /// <summary>
        /// Same pattern as ReadPlayerCumulateEffectInfo, but for research rows. Each row becomes an
        /// EmperorTechnologyInfo whose definition comes from TechnologyInfoManager, with the level,
        /// research state, start time, split duration and research city copied from the row. A null
        /// view logs an error and returns false. Rejected rows are logged while the loop goes on.
        /// </summary>
        public bool ReadEmperorTechnology(EmperorInfo emperor, DataView dvTechnology)
        {
            if (dvTechnology != null)
            {
                int count = dvTechnology.Count;
                for (int i = 0; i < count; i++)
                {
                    EmperorTechnologyInfo technology = new EmperorTechnologyInfo();

                    int namedID = HTBaseFunc.NullToInt(dvTechnology[i]["NamedID"]);
                    // NamedID is stored as a plain int and cast to EnumNamed without a range
                    // check. The technology definition is shared, so its NamedID is what the
                    // failure log below prints. That log line dereferences TechnologyItem, which
                    // assumes GetTechnology found a definition.
                    technology.TechnologyItem = TechnologyInfoManager.Instance.GetTechnology((EnumNamed)namedID);
                    technology.Level = HTBaseFunc.NullToInt(dvTechnology[i]["Level"]);
                    technology.ResearchStatus = (EnumResearchStatus)HTBaseFunc.NullToInt(dvTechnology[i]["ResearchStatus"]);
                    technology.ResearchStartTime = HTBaseFunc.NullToDateTime(dvTechnology[i]["ResearchStartTime"]);
                    // The research duration is stored as four separate columns and rebuilt into
                    // one TimeSpendInfo. For example, Day 1, Hour 2, Minute 30 and Second 0
                    // describe a span of 26.5 hours, as long as TimeSpendInfo sums its parts.
                    technology.ResearchSpend = new TimeSpendInfo();
                    technology.ResearchSpend.Day = HTBaseFunc.NullToInt(dvTechnology[i]["ResearchSpendDay"]);
                    technology.ResearchSpend.Hour = HTBaseFunc.NullToInt(dvTechnology[i]["ResearchSpendHour"]);
                    technology.ResearchSpend.Minute = HTBaseFunc.NullToInt(dvTechnology[i]["ResearchSpendMinute"]);
                    technology.ResearchSpend.Second = HTBaseFunc.NullToInt(dvTechnology[i]["ResearchSpendSecond"]);
                    technology.ResearchCityID = HTBaseFunc.NullToInt(dvTechnology[i]["ResearchCityID"]);

                    if (!emperor.AddTechnology(technology))
                    {
                        SvLogger.Error("Read TechnologyInfo Fail : Info define error, UserID = {0}, NamedID = {1}.", emperor.UserID, technology.TechnologyItem.NamedID);
                    }
                }

                return true;
            }
            else
            {
                SvLogger.Error("Read TechnologyInfo Fail : Cannot read empty dataview.");
                return false;
            }
        }

        /// <summary>
        /// 增加掉线玩家记录
        /// </summary>
        /// <param name="emperor"></param>
        public void AddDownPlayerSort(EmperorInfo emperor)
        {
            // NPC emperors are never indexed as offline players. The floor-date check skips
            // emperors whose LogoutTime was never set. A freshly built EmperorInfo has the default
            // DateTime, which is earlier than the floor, so the call from AddEmperor during
            // startup adds nothing until ReadPlayerLogoutTimeFromAll fills in the real time.
            if (!emperor.IsNPC)
            {
                if (emperor.LogoutTime > Convert.ToDateTime("1900-01-01"))
                {
                    // Indexer assignment rather than Add, so adding the same emperor twice with an
                    // unchanged LogoutTime overwrites its entry instead of throwing. The cast to
                    // int matches the value type of the sorted list.
                    _downPlayerSortList[emperor.LogoutTime.ToString("yyyyMMddHHmmssfff") + "_" + emperor.UserID.ToString()] = (int)(emperor.UserID);
                }
            }
        }

        /// <summary>
        /// 删除掉线玩家记录
        /// </summary>
        /// <param name="emperor"></param>
        public void DelDownPlayerSort(EmperorInfo emperor)
        {
            // Removal rebuilds the key from the current LogoutTime and UserID. The entry is only
            // found if LogoutTime has not changed since AddDownPlayerSort ran. Code that updates
            // LogoutTime should therefore call this method first, then change the time, then add
            // again.
            if (!emperor.IsNPC)
            {
                if (emperor.LogoutTime > Convert.ToDateTime("1900-01-01"))
                {
                    // SortedList.Remove returns false when the key is absent and does not throw,
                    // so deleting an emperor that was never indexed is harmless.
                    _downPlayerSortList.Remove(emperor.LogoutTime.ToString("yyyyMMddHHmmssfff") + "_" + emperor.UserID.ToString());
                }
            }
        }

        /// <summary>
        /// 取掉线玩家列表
        /// </summary>
        /// <returns></returns>
        public SortedList<string, int> GetDownPlayerList()
        {
            // Returns the live internal list, not a copy. Callers that modify it change this
            // manager's state, and enumerating it while AddDownPlayerSort or DelDownPlayerSort
            // runs makes the enumerator throw.
            return _downPlayerSortList;
        }

        /// <summary>
        /// 增加皇帝对象
        /// </summary>
        /// <param name="emperor"></param>
        /// <returns></returns>
        public bool AddEmperor(EmperorInfo emperor)
        {
            // Registers an emperor in the id and name tables for its kind. It returns false,
            // without registering anything, when the UserID or the EmperorName is already present
            // in that kind's tables. A player and an NPC may share an id or name, because each
            // kind is checked only against its own pair.
            if (emperor.IsNPC)
            {
                // Both checks run before either Add. Hashtable.Add throws on a duplicate key, and
                // checking first keeps the id and name tables from getting out of step after a
                // partial insert.
                if (_npcByIdList.Contains(emperor.UserID))
                {
                    return false;
                }
                if (_npcByNameList.Contains(emperor.EmperorName))
                {
                    return false;
                }

                _npcByIdList.Add(emperor.UserID, emperor);
                _npcByNameList.Add(emperor.EmperorName, emperor);
            }
            else
            {
                // For players the logout index is updated before the duplicate checks. A player
                // rejected as a duplicate can still leave a logout entry behind if its LogoutTime
                // is set.
                AddDownPlayerSort(emperor);

                if (_emperorByIdList.Contains(emperor.UserID))
                {
                    return false;
                }
                if (_emperorByNameList.Contains(emperor.EmperorName))
                {
                    return false;
                }

                // The id and name entries point to the same EmperorInfo object, so changes made
                // through either lookup are visible through the other.
                _emperorByIdList.Add(emperor.UserID, emperor);
                _emperorByNameList.Add(emperor.EmperorName, emperor);
            }

            return true;
        }

        /// <summary>
        /// 删除皇帝对象
        /// </summary>
        /// <param name="emperor"></param>
        public void DelEmperor(EmperorInfo emperor)
        {
            // Tears an emperor down in a fixed order. It stops the interior timer first, so no
            // timer tick runs against a half-removed object. It then drops both index entries,
            // removes every general the emperor's cities hold from GeneralManager, and finally
            // drops the logout entry.
            emperor.DelInteriorTimer();

            if (emperor.IsNPC)
            {
                // Removal uses the emperor's current name. The name table therefore only stays
                // consistent if renames go through ChangeEmperorName, which moves the name key.
                _npcByIdList.Remove(emperor.UserID);
                _npcByNameList.Remove(emperor.EmperorName);
            }
            else
            {
                _emperorByIdList.Remove(emperor.UserID);
                _emperorByNameList.Remove(emperor.EmperorName);
            }

            // Captive generals held in a city are removed along with the city's own generals, so
            // GeneralManager keeps no general whose city no longer exists in memory. The cities
            // themselves stay in the emperor's CityList.
            if (emperor.CityList != null)
            {
                PlayerCityInfo cityInfo;
                GeneralInfo generalInfo;
                foreach (object obj in emperor.CityList.Values)
                {
                    cityInfo = (PlayerCityInfo)obj;

                    if (cityInfo.GeneralList != null)
                    {
                        foreach (object obj1 in cityInfo.GeneralList.Values)
                        {
                            generalInfo = (GeneralInfo)obj1;
                            // The second argument is passed as true for both own and captive
                            // generals; what it controls is decided inside
                            // GeneralManager.RemoveGeneral.
                            GeneralManager.Instance.RemoveGeneral(generalInfo, true);
                        }
                    }
                    if (cityInfo.CaptivedGeneralList != null)
                    {
                        foreach (object obj2 in cityInfo.CaptivedGeneralList.Values)
                        {
                            generalInfo = (GeneralInfo)obj2;
                            GeneralManager.Instance.RemoveGeneral(generalInfo, true);
                        }
                    }
                }
            }

            // Runs last and uses the same key rule as AddDownPlayerSort, so it only finds the
            // entry if LogoutTime is unchanged since it was indexed.
            DelDownPlayerSort(emperor);
        }

        /// <summary>
        /// 取皇帝对象
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public EmperorInfo GetEmperor(int userID)
        {
            // Player table first, then NPC table. If a player and an NPC share an id, the player
            // is returned. The Hashtable indexer yields null for a missing key, so an unknown id
            // returns null rather than throwing.
            if (_emperorByIdList.Contains(userID))
            {
                return (EmperorInfo)_emperorByIdList[userID];
            }

            return (EmperorInfo)_npcByIdList[userID];
        }

        /// <summary>
        /// 取皇帝对象
        /// </summary>
        /// <param name="emperorName"></param>
        /// <returns></returns>
        public EmperorInfo GetEmperor(string emperorName)
        {
            // Name lookup in the same order as the id overload: players win over NPCs, and an
            // unknown name gives null.
            if (_emperorByNameList.Contains(emperorName))
            {
                return (EmperorInfo)_emperorByNameList[emperorName];
            }

            return (EmperorInfo)_npcByNameList[emperorName];
        }

        /// <summary>
        /// 取皇帝列表
        /// </summary>
        /// <returns></returns>
        public List<EmperorInfo> GetEmperorList()
        {
            // Builds a fresh list on each call, with all players first, then all NPCs. Within each
            // group the order is whatever the Hashtable enumerates, which is not stable across
            // inserts. Callers can change the returned list freely without touching the manager.
            List<EmperorInfo> emperorList = new List<EmperorInfo>();

            EmperorInfo emperorInfo;

            foreach (object obj in _emperorByIdList.Values)
            {
                emperorInfo = (EmperorInfo)obj;
                emperorList.Add(emperorInfo);
            }

            foreach(object obj in _npcByIdList.Values)
            {
                emperorInfo = (EmperorInfo)obj;
                emperorList.Add(emperorInfo);
            }

            return emperorList;
        }

        /// <summary>
        /// 取皇帝数量
        /// </summary>
        /// <returns></returns>
        public int GetEmperorNum()
        {
            // Counts entries in the id tables only. The name tables hold the same emperors, so
            // adding them in would count each emperor twice.
            return _emperorByIdList.Count + _npcByIdList.Count;
        }

        /// <summary>
        /// 随机取一个NPC皇帝
        /// </summary>
        /// <returns></returns>
        public EmperorInfo GetNpcEmperorRandom()
        {
            EmperorInfo emperor = null;

            // With no NPCs the method returns null; callers must handle that.
            if (_npcByIdList.Count > 0)
            {
                Random r = FengShenNetwork.Instance._rdm;
                // Uses the shared Random owned by FengShenNetwork. Next(0, n) gives 0 to n-1: with
                // 5 NPCs, a draw of 3 selects the fourth entry the Hashtable enumerates. The walk
                // is linear in the number of NPCs.
                int randomNum = r.Next(0, _npcByIdList.Count);
                int i = 0;
                foreach (DictionaryEntry entry in _npcByIdList)
                {
                    if (i == randomNum)
                    {
                        emperor = (EmperorInfo)entry.Value;
                        break;
                    }
                    i++;
                }
            }

            return emperor;
        }

        /// <summary>
        /// 请求释放玩家数据
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="needSaveEmperor"></param>
        public void RequestReleaseEmperor(int userID, bool needSaveEmperor)
        {
            // Packs the arguments into an object array because the timer-style callback takes a
            // single object parameter. Index 0 must hold the boxed int and index 1 the boxed bool,
            // matching the casts in RequestReleaseEmperorTimer.
            object[] param = new object[]
                    {
                        userID,         //0 - int
                        needSaveEmperor //1 - bool
                    };

            // Called directly, not scheduled: times and elapsed are passed as 0 and the timer id
            // as -1, so the release check runs at once on the caller's thread.
            RequestReleaseEmperorTimer(0, 0, -1, param);
        }

        /// <summary>
        /// Releases an emperor from memory only when three things hold: it is loaded, PlayerManager
        /// has no player with that id, and ArmyManager reports the emperor as not in use. If any
        /// check fails, the call does nothing and the emperor stays registered, with no retry
        /// scheduled here.
        /// </summary>
        private void RequestReleaseEmperorTimer(int times, int elapsed, long nTimerID, object param)
        {
            object[] param_Array = (object[])(param);

            // Unboxing casts: an int or bool stored in the wrong slot of the array throws
            // InvalidCastException here.
            int userID = (int)(param_Array[0]);
            bool needSaveEmperor = (bool)param_Array[1];

            EmperorInfo emperor = GetEmperor(userID);
            if (emperor != null)
            {
                PlayerInfo player = PlayerManager.Instance.GetPlayer(userID);
                if (player == null)
                {
                    // Keeps emperors whose armies or other objects are still referenced by
                    // ArmyManager, so deleting their generals in DelEmperor cannot pull them out
                    // from under active game objects.
                    if (!ArmyManager.Instance.EmperorUsed(emperor))
                    {
                        if (needSaveEmperor)
                        {
                            // The save is queued before the delete and covers cities and resources
                            // (onlySaveEmperor false). The save items hold a reference to the
                            // emperor object, so the data they write stays reachable after
                            // DelEmperor removes it from the tables.
                            DealSaveEmperorInfo(emperor, false);
                        }

                        DelEmperor(emperor);
                    }
                }
            }
        }

        /// <summary>
        /// Queues an asynchronous save. It always creates one emperor item. Unless onlySaveEmperor
        /// is set, it also adds one item per city and one per resource in that city. Example: two
        /// cities with three resources each give 1 + 2 + 2×3 = 9 items. A null emperor queues
        /// nothing.
        /// </summary>
        public void DealSaveEmperorInfo(EmperorInfo emperor, bool onlySaveEmperor)
        {
            if (emperor != null)
            {
                ArrayList dbAccessItemArray = new ArrayList();
                DbAccessItem dbAccessItem;

                // Every item gets the same completion callback and an object array holding the
                // emperor, which OnSaveEmperorInfoFinish reads back from FinishParams[0] to name
                // the emperor in its log line.
                dbAccessItem = DbAccessItemGen.Instance.GenSaveEmperorInfoItem(emperor, OnSaveEmperorInfoFinish, new object[] { emperor }, true);
                dbAccessItemArray.Add(dbAccessItem);

                // The city loop reads CityList and each city's BaseInfo.ResourceList directly.
                // Both are set to new Hashtables when emperors and cities are read from the
                // database, so they are expected to be non-null here.
                if (!onlySaveEmperor)
                {
                    // 保存City信息
                    foreach (PlayerCityInfo city in emperor.CityList.Values)
                    {
                        dbAccessItem = DbAccessItemGen.Instance.GenSaveCityInfoItem(city, OnSaveEmperorInfoFinish, new object[] { emperor }, true);
                        dbAccessItemArray.Add(dbAccessItem);

                        // 保存资源信息
                        foreach (CityResourceInfo resourceInfo in city.BaseInfo.ResourceList.Values)
                        {
                            DbAccessItem dbAccessItem1 = DbAccessItemGen.Instance.GenSaveCityResourceInfoItem(emperor, city, resourceInfo, OnSaveEmperorInfoFinish, new object[] { emperor }, true);
                            dbAccessItemArray.Add(dbAccessItem1);
                        }
                    }
                }

                // The whole batch goes to the pool in one Push call. How the pool orders or groups
                // the items is decided by DbAccessPool.
                DbAccessPool.MainDbAccess.Push(dbAccessItemArray);
            }
        }

        /// <summary>
        /// Completion callback for each save item. Success does nothing. On failure it logs the
        /// user id, emperor name, error code and message. For codes other than ERR_SYSTEMERROR it
        /// first replaces ErrMsg with a text built from the code.
        /// </summary>
        private void OnSaveEmperorInfoFinish(DbAccessItem dbAccessItem)
        {
            EmperorInfo emperor = (EmperorInfo)(dbAccessItem.FinishParams[0]);


            if (dbAccessItem.Result.ErrCode != (int)FengShenErrorCode.Success)
            {
                // ERR_SYSTEMERROR keeps the message the database layer produced. Any other failing
                // code, for example 7, gets ErrMsg "ErrCode=7", discarding whatever text was
                // there.
                switch (dbAccessItem.Result.ErrCode)
                {
                    case (int)EnumErrCode.ERR_SYSTEMERROR:
                        {
                            break;
                        }
                    default:
                        {
                            dbAccessItem.Result.ErrMsg = "ErrCode=" + dbAccessItem.Result.ErrCode.ToString();
                            break;
                        }
                }

                SvLogger.Error("SaveEmperorInfo Error : UserID = {0}, EmperorName = {1}, ErrCode = {2}, ErrMsg = {3}.", emperor.UserID, emperor.EmperorName, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        public void ChangeEmperorName(string oldName, string newName)
        {
            // Only the player name table is consulted. An NPC name, or a name not loaded, is not
            // found, and the method then changes nothing, not even the emperor object.
            EmperorInfo emperor = (EmperorInfo)(_emperorByNameList[oldName]);
            if (emperor != null)
            {
                // The old key is removed before the new one is set. Indexer assignment overwrites
                // any entry already stored under newName, so uniqueness of the new name must be
                // checked by the caller.
                _emperorByNameList.Remove(oldName);
                _emperorByNameList[newName] = emperor;

                // The table is updated before the object's own name changes. The id table needs no
                // change because it is keyed by UserID.
                emperor.ChangeEmperorName(newName);
            }
        }

        public void RefreshFamousCityMorale()
        {
            // Resets morale only for famous cities currently owned by an NPC emperor; player-owned
            // and ownerless cities are left alone.
            foreach (PlayerCityInfo city in _famousCityList)
            {
                if (city.Emperor != null)
                {
                    if (city.Emperor.IsNPC)
                    {
                        city.BaseInfo.Complain = 0d;
                        // With complaint forced to 0, morale becomes 100 minus the tax rate. For
                        // example, a TaxRate of 20 gives Morale 80, and a TaxRate of 0 gives 100.
                        city.BaseInfo.Morale = 100d - city.BaseInfo.Complain - city.BaseInfo.TaxRate;
                    }
                }
            }
        }

        #endregion

        #region 数据库加载

        /// <summary>
        /// Startup load. The order of the steps matters. Emperors load first because every later
        /// reader finds its owner with GetEmperor. Cities load next because most later tables are
        /// keyed by CityID. Manage buildings load before soldier training, which looks up its
        /// barracks among them. Generals load before their equipment, which is matched by general
        /// name. Interior timers start only after all data is attached. A database failure while
        /// loading quests throws and aborts the load.
        /// </summary>
        public void InitForLaunchAll()
        {
            DataTable dtEmperor;
            // The DataTable comes back through an out parameter, and any error status from
            // LoadAllEmperorInfo is not read here. A null table would make the Rows.Count in the
            // next line throw.
            DbAccess.Instance.LoadAllEmperorInfo(out dtEmperor);

            Console.Write("{0} [1]DEBUG  - LoadAllEmperorInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtEmperor.Rows.Count);

            for (int i = 0; i < dtEmperor.Rows.Count; i++)
            {
                // Setting CursorLeft to 0 makes each progress write overwrite the same console
                // line. The WriteLine after each loop ends the line with the final count.
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllEmperorInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtEmperor.Rows.Count);

                EmperorInfo emperor = ReadEmperorInfoFromAll(dtEmperor, i);
                if (emperor != null)
                {
                    // A rejected emperor, which has a duplicate id or name within its kind, is
                    // logged and dropped. Every later reader then skips that emperor's rows,
                    // because GetEmperor returns the first emperor registered under that id.
                    if (!AddEmperor(emperor))
                    {
                        Console.CursorLeft = 0;
                        // Blanks the progress line before the error is logged, so the log text
                        // does not run into the half-written progress counter.
                        Console.Write("                                                                               ");
                        SvLogger.Error("LoadEmperor Fail : UserID = {0}, EmperorName = {1}.", emperor.UserID, emperor.EmperorName);
                    }
                }
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllEmperorInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtEmperor.Rows.Count, dtEmperor.Rows.Count);



            // Logout times load right after emperors. AddEmperor could not index players in the
            // offline list because their LogoutTime was still unset, so this step fills that list.
            DataTable dtPlayerLogoutTime;
            DbAccess.Instance.LoadAllPlayerLogoutTime(out dtPlayerLogoutTime);
            ReadPlayerLogoutTimeFromAll(dtPlayerLogoutTime);

            DataTable dtEffect;
            DbAccess.Instance.LoadAllCumulateEffectInfo(out dtEffect);
            ReadPlayerCumulateEffectInfoFromAll(dtEffect);

            // Cities must load before any of the per-city tables below. ReadPlayerCityInfoFromAll
            // also adds default Field and Rampart tactics, which the stored tactics read later are
            // added on top of.
            DataTable dtCity;
            DbAccess.Instance.LoadAllCityInfo(out dtCity);
            ReadPlayerCityInfoFromAll(dtCity);

            DataTable dtResource;
            DbAccess.Instance.LoadAllCityResourceInfo(out dtResource);
            ReadCityResourceFromAll(dtResource);

            DataTable dtResourceBuild;
            DbAccess.Instance.LoadAllCityResourceBuildInfo(out dtResourceBuild);
            ReadCityResourceBuildFromAll(dtResourceBuild);

            DataTable dtManageBuild;
            DbAccess.Instance.LoadAllCityManageBuildInfo(out dtManageBuild);
            ReadCityManagerBuildFromAll(dtManageBuild);

            DataTable dtField;
            DbAccess.Instance.LoadAllCityFieldInfo(out dtField);
            ReadCityFieldFromAll(dtField);

            // Enslave links need both the lord's city and the vassal city already loaded, so this
            // step comes after the city table.
            DataTable dtEnslaveInfo;
            DbAccess.Instance.LoadAllCityEnslaveInfo(out dtEnslaveInfo);
            ReadCityEnslaveFromAll(dtEnslaveInfo);

            DataTable dtSoldier;
            DbAccess.Instance.LoadAllCitySoldierInfo(out dtSoldier);
            ReadCitySoldierFromAll(dtSoldier);

            // Training rows look up their barracks through GetManageBuild, so this step must
            // follow ReadCityManagerBuildFromAll.
            DataTable dtRecruitInfo;
            DbAccess.Instance.LoadAllCitySoldierTrainInfo(out dtRecruitInfo);
            ReadCitySoldierTrainFromAll(dtRecruitInfo);

            DataTable dtDefData;
            DbAccess.Instance.LoadAllCityDefenceInfo(out dtDefData);
            ReadCityDefenceFromAll(dtDefData);

            DataTable dtDefBuild;
            DbAccess.Instance.LoadAllCityDefenceBuildInfo(out dtDefBuild);
            ReadCityDefenceBuildFromAll(dtDefBuild);

            DataTable dtGeneral;
            DbAccess.Instance.LoadAllCityGeneralInfo(out dtGeneral);
            ReadCityGeneralFromAll(dtGeneral);

            // Equipment finds its general through GeneralManager by name. This step therefore
            // follows the general load, on the assumption that city.AddGeneral registers the
            // generals there.
            DataTable dtGeneralEquip;
            DbAccess.Instance.LoadAllCityGeneralEquipInfo(out dtGeneralEquip);
            ReadCityGeneralEquipFromALl(dtGeneralEquip);

            DataTable dtDepotSaveRate;
            DbAccess.Instance.LoadAllCityDepotSaveRate(out dtDepotSaveRate);
            ReadDepotSaveRateFromAll(dtDepotSaveRate);

            DataTable dtDefenceTactics;
            DbAccess.Instance.LoadAllCityDefenceTacticsInfo(out dtDefenceTactics);
            ReadCityDefenceTacticsFromAll(dtDefenceTactics);

            DataTable dtEmperorTechnology;
            DbAccess.Instance.LoadAllEmperorTechnologyInfo(out dtEmperorTechnology);
            ReadEmperorTechnologyFromAll(dtEmperorTechnology);

            DataTable dtPlayerElflandExplore;
            DbAccess.Instance.LoadAllPlayerElflandExplore(out dtPlayerElflandExplore);
            ReadPlayerElflandExploreFromAll(dtPlayerElflandExplore);

            DataTable dtFavorite;
            DbAccess.Instance.LoadAllFavorite(out dtFavorite);
            ReadFavoriteFromAll(dtFavorite);

            DataTable dtFamous;
            DbAccess.Instance.LoadAllFamousCityGeneralInfo(out dtFamous);
            ReadFamousCityGeneralInfoFromAll(dtFamous);

            DataTable dtQuest;

            // NotLoadAllQuest picks how quests load. A value of 0 loads every quest in one query.
            // A value of -1 loads them in pages of 100000. A value of -2 loads quests per user for
            // the users returned by LoadActiveUserForQuest. Any other value skips quest loading
            // entirely.
            if (ConfigInfo.Instance.NotLoadAllQuest == 0)
            {
                ErrInfo eri = DbAccess.Instance.LoadAllUserQuest(out dtQuest);
                if (eri.ErrCode == 0)
                {
                    ReadUserQuestFromAll(0, dtQuest.Rows.Count, dtQuest);
                }
                else
                {
                    // A failed query throws an Exception carrying the database message. This
                    // aborts InitForLaunchAll, and the interior timers below are never started.
                    throw new Exception(eri.ErrMsg);
                }
            }
            else if (ConfigInfo.Instance.NotLoadAllQuest == -1)
            {
                int count = DbAccess.Instance.LoadAllUserQuestCount();
                int pageSize = 100000;

                // page is used as a row offset and advances by pageSize. For example, a count of
                // 250000 gives offsets 0, 100000 and 200000: three queries, the last returning the
                // remaining 50000 rows. A count of 0 runs no query.
                for (int page = 0; page < count; page += pageSize)
                {
                    dtQuest = new DataTable();
                    ErrInfo eri = DbAccess.Instance.LoadAllUserQuestSome(page, pageSize, out dtQuest);
                    if (eri.ErrCode == 0)
                    {
                        // Passes the offset as preNum and the overall count as totalNum, so the
                        // progress line reads offset+i out of count across pages.
                        ReadUserQuestFromAll(page, count, dtQuest);
                    }
                    else
                    {
                        throw new Exception(eri.ErrMsg);
                    }
                }
            }
            else if (ConfigInfo.Instance.NotLoadAllQuest == -2)
            {
                DataTable dtUserid;
                // One quest query per user id in the first column of dtUserid. If any single
                // user's load fails, the whole startup is aborted, not just that user.
                ErrInfo eri = DbAccess.Instance.LoadActiveUserForQuest(3, out dtUserid);
                if (eri.ErrCode == 0)
                {
                    for (int i = 0; i < dtUserid.Rows.Count; i++)
                    {
                        int userid = HTBaseFunc.NullToInt(dtUserid.Rows[i][0]);
                        dtQuest = new DataTable();
                        ErrInfo eri2 = DbAccess.Instance.LoadOneUserQuest(userid, out dtQuest);
                        if (eri2.ErrCode == 0)
                        {
                            // The four-argument overload receives 0 as preNum, i+1 as totalNum and
                            // the user count as pageNum, so the progress line shows this user's
                            // quest rows followed by how many users are done and the total number
                            // of users.
                            ReadUserQuestFromAll(0, i + 1, dtUserid.Rows.Count, dtQuest);
                        }
                        else
                        {
                            throw new Exception(eri2.ErrMsg);
                        }
                    }
                }
                else
                {
                    throw new Exception(eri.ErrMsg);
                }
            }



            // Runs after all tables are attached. Players are processed first, then NPCs, and k
            // counts across both loops, so the progress total is the combined count.
            Console.Write("{0} [1]DEBUG  - AddInteriorTimerAfterInit...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, _emperorByIdList.Count + _npcByIdList.Count);

            int k = 0;
            EmperorInfo emperorInfo;
            foreach (object emperorInfoObj in _emperorByIdList.Values)
            {
                emperorInfo = (EmperorInfo)emperorInfoObj;

                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - AddInteriorTimerAfterInit...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), k, _emperorByIdList.Count + _npcByIdList.Count);

                // Started last, so any timer the emperor schedules sees its cities, buildings and
                // generals fully loaded.
                emperorInfo.AddInteriorTimerAfterInit();
                k++;
            }

            foreach (object emperorInfoObj in _npcByIdList.Values)
            {
                emperorInfo = (EmperorInfo)emperorInfoObj;

                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - AddInteriorTimerAfterInit...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), k, _emperorByIdList.Count + _npcByIdList.Count);

                emperorInfo.AddInteriorTimerAfterInit();
                k++;
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - AddInteriorTimerAfterInit...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), _emperorByIdList.Count + _npcByIdList.Count, _emperorByIdList.Count + _npcByIdList.Count);
        }

        /// <summary>
        /// Builds one EmperorInfo from a single row of the full emperor table without registering
        /// it. It returns null when the table is null or the row index is outside 0 to
        /// Rows.Count-1. The per-emperor collections start empty and are filled by the later
        /// readers.
        /// </summary>
        public EmperorInfo ReadEmperorInfoFromAll(DataTable dtEmperor, int row)
        {
            if (dtEmperor != null)
            {
                if (row >= 0 && row < dtEmperor.Rows.Count)
                {
                    EmperorInfo emperorInfo = new EmperorInfo();

                    // 从库中读取角色信息

                    emperorInfo.UserID = HTBaseFunc.NullToInt(dtEmperor.Rows[row]["UserID"]);
                    // IsNPC is true only for the stored value 1; any other number, including a
                    // null read as 0, makes the emperor a player.
                    emperorInfo.IsNPC = HTBaseFunc.NullToInt(dtEmperor.Rows[row]["IsNPC"]) == 1;
                    emperorInfo.IsGm = HTBaseFunc.NullToBool(dtEmperor.Rows[row]["IsGm"]);
                    emperorInfo.EmperorName = HTBaseFunc.NullToStr(dtEmperor.Rows[row]["EmperorName"]);
                    emperorInfo.Gender = HTBaseFunc.NullToInt(dtEmperor.Rows[row]["Gender"]);
                    emperorInfo.Icon = HTBaseFunc.NullToInt(dtEmperor.Rows[row]["Icon"]);
                    emperorInfo.FlagName = HTBaseFunc.NullToStr(dtEmperor.Rows[row]["FlagName"]);
                    emperorInfo.Reputation = HTBaseFunc.NullToLong(dtEmperor.Rows[row]["Reputation"]);
                    
                    string officialPosName = HTBaseFunc.NullToStr(dtEmperor.Rows[row]["OfficialPos"]);
                    // Offices are stored by name and resolved against the definition managers. An
                    // unknown name stores whatever GetItem returns for it, which later code such
                    // as the favour check in ReadCityGeneralFromAll dereferences through
                    // OfficialPos.Grade.
                    emperorInfo.OfficialPos = OfficialPosInfoManager.Instance.GetItem(officialPosName);
                    
                    string dukePosName = HTBaseFunc.NullToStr(dtEmperor.Rows[row]["DukePos"]);                    
                    emperorInfo.DukePos = DukePosInfoManager.Instance.GetItem(dukePosName);
                    
                    emperorInfo.League = HTBaseFunc.NullToStr(dtEmperor.Rows[row]["League"]);
                    emperorInfo.LeagueOfficialPos = (EnumLeagueOfficialPos)HTBaseFunc.NullToInt(dtEmperor.Rows[row]["LeagueOfficialPos"]);
                    emperorInfo.LeagueProffer = HTBaseFunc.NullToInt(dtEmperor.Rows[row]["LeagueProffer"]);
                    emperorInfo.PointBouns = HTBaseFunc.NullToLong(dtEmperor.Rows[row]["PointBouns"]);
                    emperorInfo.PlayerStatus = (EnumPlayerStatus)HTBaseFunc.NullToInt(dtEmperor.Rows[row]["PlayerStatus"]);
                    emperorInfo.PlayerStatusEndTime = HTBaseFunc.NullToDateTime(dtEmperor.Rows[row]["PlayerStatusEndTime"]);
                    emperorInfo.PeaceStatus = (EnumPeaceStatus)HTBaseFunc.NullToInt(dtEmperor.Rows[row]["PeaceStatus"]);
                    emperorInfo.PVPCredit = HTBaseFunc.NullToLong(dtEmperor.Rows[row]["PVPCredit"]);
                    emperorInfo.NewInduct = HTBaseFunc.NullToInt(dtEmperor.Rows[row]["NewInduct"]);
                    emperorInfo.InductStep = HTBaseFunc.NullToStr(dtEmperor.Rows[row]["InductStep"]);
                    
                    // Fresh, empty tables. Later readers add into them, and AddCity and the other
                    // Add methods expect them to be non-null.
                    emperorInfo.CityList = new Hashtable();
                    emperorInfo.TechnologyList = new Hashtable();
                    emperorInfo.CumulateEffectList = new Hashtable();
                    emperorInfo.ElohimBuffList = new Hashtable();
                    // LoadTime and UpdateTime both take the same server time. UpdateComplete
                    // starts true, so a newly loaded emperor counts as fully up to date.
                    emperorInfo.LoadTime = FengShenNetwork.Instance.GetTime();
                    emperorInfo.UpdateTime = emperorInfo.LoadTime;
                    emperorInfo.UpdateComplete = true;
                    emperorInfo.HortationMessage = HTBaseFunc.NullToStr(dtEmperor.Rows[row]["Hortation"]);

                    emperorInfo.NumFavor = HTBaseFunc.NullToInt(dtEmperor.Rows[row]["NumFavor"]);

                    return emperorInfo;
                }
            }
            
            // Reached for a null table or an out-of-range row; InitForLaunchAll skips null
            // results.
            return null;
        }

        private void ReadPlayerLogoutTimeFromAll(DataTable dtOut)
        {
            EmperorInfo emperor = null;

            Console.Write("{0} [1]DEBUG  - LoadAllPlayerLogoutTime...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtOut.Rows.Count);

            for (int i = 0; i < dtOut.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllPlayerLogoutTime...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtOut.Rows.Count);

                DateTime time = HTBaseFunc.NullToDateTime(dtOut.Rows[i]["LogoutTime"]);
                int userId = HTBaseFunc.NullToInt(dtOut.Rows[i]["UserID"]);

                // Caches the last emperor looked up and repeats the lookup only when the UserID
                // changes. With rows grouped by user, this cuts lookups to one per user. Ungrouped
                // rows still give correct results, only with more lookups. An id with no emperor
                // leaves emperor null, so the next row looks it up again.
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    // The time is set before AddDownPlayerSort so the key is built from the loaded
                    // value. An emperor with several logout rows gets one offline entry per row,
                    // because earlier keys are not removed.
                    emperor.LogoutTime = time;

                    AddDownPlayerSort(emperor);
                }

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllPlayerLogoutTime...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtOut.Rows.Count, dtOut.Rows.Count);
        }

        private void ReadPlayerCumulateEffectInfoFromAll(DataTable dtEffect)
        {
            EmperorInfo emperor = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCumulateEffectInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtEffect.Rows.Count);

            for (int i = 0; i < dtEffect.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCumulateEffectInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtEffect.Rows.Count);

                PlayerCumulateEffectInfo effect = new PlayerCumulateEffectInfo();

                effect.GroupID = HTBaseFunc.NullToInt(dtEffect.Rows[i]["GroupID"]);
                effect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(effect.GroupID);
                effect.ExpireTime = HTBaseFunc.NullToDateTime(dtEffect.Rows[i]["ExpireTime"]);
                effect.UseType = HTBaseFunc.NullToInt(dtEffect.Rows[i]["UseType"]);
                effect.Target = HTBaseFunc.NullToStr(dtEffect.Rows[i]["Target"]);

                // Same cached-emperor pattern as the logout reader. An effect row whose user is
                // not loaded is built and then silently discarded. Unlike the DataView variant, a
                // rejected AddCumulateEffect is not logged here.
                int userId = HTBaseFunc.NullToInt(dtEffect.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                    emperor.AddCumulateEffect(effect);

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCumulateEffectInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtEffect.Rows.Count, dtEffect.Rows.Count);
        }

        private void ReadEmperorTechnologyFromAll(DataTable dtTechnology)
        {
            EmperorInfo emperor = null;

            Console.Write("{0} [1]DEBUG  - LoadAllEmperorTechnology...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtTechnology.Rows.Count);

            for (int i = 0; i < dtTechnology.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllEmperorTechnology...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtTechnology.Rows.Count);

                EmperorTechnologyInfo technology = new EmperorTechnologyInfo();

                int namedID = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["NamedID"]);
                technology.TechnologyItem = TechnologyInfoManager.Instance.GetTechnology((EnumNamed)namedID);
                technology.Level = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["Level"]);
                technology.ResearchStatus = (EnumResearchStatus)HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchStatus"]);
                technology.ResearchStartTime = HTBaseFunc.NullToDateTime(dtTechnology.Rows[i]["ResearchStartTime"]);
                technology.ResearchSpend = new TimeSpendInfo();
                technology.ResearchSpend.Day = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchSpendDay"]);
                technology.ResearchSpend.Hour = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchSpendHour"]);
                technology.ResearchSpend.Minute = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchSpendMinute"]);
                technology.ResearchSpend.Second = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchSpendSecond"]);
                technology.ResearchCityID = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchCityID"]);

                // The technology is built before its owner is known and dropped if the owner is
                // missing. The result of AddTechnology is ignored, so rejected rows leave no
                // trace.
                int userId = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                    emperor.AddTechnology(technology);

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllEmperorTechnology...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtTechnology.Rows.Count, dtTechnology.Rows.Count);
        }

        private void ReadPlayerElflandExploreFromAll(DataTable dtExplore)
        {
            EmperorInfo emperor = null;

            Console.Write("{0} [1]DEBUG  - LoadAllPlayerElflandExplore...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtExplore.Rows.Count);

            for (int i = 0; i < dtExplore.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllPlayerElflandExplore...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtExplore.Rows.Count);

                ElflandExploreInfo explore = new ElflandExploreInfo();

                int elflandID = HTBaseFunc.NullToInt(dtExplore.Rows[i]["ElflandID"]);
                // The explore record keeps a reference to the shared Elfland definition by id. An
                // unknown id stores whatever GetElflandInfo returns.
                explore.Elfland = ElflandManager.Instance.GetElflandInfo(elflandID);
                explore.ExploredFloor = HTBaseFunc.NullToInt(dtExplore.Rows[i]["ExploredFloor"]);
                explore.ResidenceFloor = HTBaseFunc.NullToInt(dtExplore.Rows[i]["ResidenceFloor"]);
                explore.LastExploreTime = HTBaseFunc.NullToDateTime(dtExplore.Rows[i]["LastExploreTime"]);

                int userId = HTBaseFunc.NullToInt(dtExplore.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                    emperor.AddElflandExplore(explore);

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllPlayerElflandExplore...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtExplore.Rows.Count, dtExplore.Rows.Count);
        }

        private void ReadFavoriteFromAll(DataTable dtFavorite)
        {
            EmperorInfo emperor = null;

            Console.Write("{0} [1]DEBUG  - LoadAllFavorite...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtFavorite.Rows.Count);

            for (int i = 0; i < dtFavorite.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllFavorite...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtFavorite.Rows.Count);

                FavoriteInfo favorite = new FavoriteInfo();

                // Each favourite gets its own MapPosInfo built from PosX and PosY, with the name
                // and description copied as stored.
                favorite.MapPos = new MapPosInfo();
                favorite.MapPos.X = HTBaseFunc.NullToInt(dtFavorite.Rows[i]["PosX"]);
                favorite.MapPos.Y = HTBaseFunc.NullToInt(dtFavorite.Rows[i]["PosY"]);
                favorite.CollectName = HTBaseFunc.NullToStr(dtFavorite.Rows[i]["CollectName"]);
                favorite.Describe = HTBaseFunc.NullToStr(dtFavorite.Rows[i]["Describe"]);

                int userId = HTBaseFunc.NullToInt(dtFavorite.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                    emperor.AddFavoriteInfo(favorite);

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllFavorite...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtFavorite.Rows.Count, dtFavorite.Rows.Count);
        }

        private void ReadPlayerCityInfoFromAll(DataTable dtCity)
        {
            EmperorInfo emperor = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtCity.Rows.Count);

            for (int i = 0; i < dtCity.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtCity.Rows.Count);

                // Unlike the other readers, the owner is resolved before the city object is built,
                // so rows without a loaded emperor cost no allocation.
                int userId = HTBaseFunc.NullToInt(dtCity.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    // City.Emperor is set first, so later readers can reach the owner from the
                    // city, for example when generals copy city.Emperor.UserID.
                    PlayerCityInfo city = new PlayerCityInfo();
                    city.Emperor = emperor;
                    city.CityID = HTBaseFunc.NullToInt(dtCity.Rows[i]["CityID"]);
                    city.CityName = HTBaseFunc.NullToStr(dtCity.Rows[i]["CityName"]);
                    city.Position = new MapPosInfo();
                    city.Position.X = HTBaseFunc.NullToInt(dtCity.Rows[i]["PosX"]);
                    city.Position.Y = HTBaseFunc.NullToInt(dtCity.Rows[i]["PosY"]);
                    city.CityType = HTBaseFunc.NullToInt(dtCity.Rows[i]["CityType"]);
                    // IsMainCity is true only for the stored value 1.
                    city.IsMainCity = HTBaseFunc.NullToInt(dtCity.Rows[i]["IsMainCity"]) == 1;
                    city.TakeTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["TakeTime"]);
                    city.BuildTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["BuildTime"]);
                    city.LastUpdateTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["LastUpdateTime"]);
                    city.LastSaveCityGuardExpTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["LastSaveCityGuardExpTime"]);
                    city.State = HTBaseFunc.NullToInt(dtCity.Rows[i]["State"]);
                    city.StateChangeTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["StateChangeTime"]);
                    city.EnslaveFreeType = HTBaseFunc.NullToInt(dtCity.Rows[i]["EnslaveFreeType"]);
                    city.EnslaveFreeTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["EnslaveFreeTime"]);

                    city.BaseInfo = new CityBaseInfo();
                    city.BaseInfo.OfficialLevel = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialLevel"]);
                    city.BaseInfo.OfficialBuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildStatus"]);
                    city.BaseInfo.OfficialBuildStartTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["OfficialBuildStartTime"]);
                    city.BaseInfo.OfficialBuildSpend = new TimeSpendInfo();
                    city.BaseInfo.OfficialBuildSpend.Day = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildSpendDay"]);
                    city.BaseInfo.OfficialBuildSpend.Hour = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildSpendHour"]);
                    city.BaseInfo.OfficialBuildSpend.Minute = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildSpendMinute"]);
                    city.BaseInfo.OfficialBuildSpend.Second = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildSpendSecond"]);
                    city.BaseInfo.RampartLevel = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartLevel"]);
                    city.BaseInfo.RampartBuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildStatus"]);
                    city.BaseInfo.RampartBuildStartTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["RampartBuildStartTime"]);
                    city.BaseInfo.RampartBuildSpend = new TimeSpendInfo();
                    city.BaseInfo.RampartBuildSpend.Day = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildSpendDay"]);
                    city.BaseInfo.RampartBuildSpend.Hour = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildSpendHour"]);
                    city.BaseInfo.RampartBuildSpend.Minute = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildSpendMinute"]);
                    city.BaseInfo.RampartBuildSpend.Second = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildSpendSecond"]);
                    city.BaseInfo.Morale = HTBaseFunc.NullToInt(dtCity.Rows[i]["Morale"]);
                    city.BaseInfo.Complain = HTBaseFunc.NullToInt(dtCity.Rows[i]["Complain"]);
                    city.BaseInfo.TaxRate = HTBaseFunc.NullToInt(dtCity.Rows[i]["TaxRate"]);
                    city.BaseInfo.Population = HTBaseFunc.NullToInt(dtCity.Rows[i]["Population"]);
                    city.BaseInfo.Gold = HTBaseFunc.NullToInt(dtCity.Rows[i]["Gold"]);
                    // The per-city tables are created empty here. The resource, resource-building,
                    // manage-building and field readers add into them later, so they must exist
                    // before those steps run.
                    city.BaseInfo.ResourceList = new Hashtable();
                    city.BaseInfo.FeteNum = HTBaseFunc.NullToInt(dtCity.Rows[i]["FeteNum"]);
                    city.LastRobbedTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["LastRobbedTime"]);
                    city.RobbedCountToday = HTBaseFunc.NullToInt(dtCity.Rows[i]["RobbedCountToday"]);
                    city.Endurance = HTBaseFunc.NullToInt(dtCity.Rows[i]["Endurance"]);
                    city.EnduranceChangeTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["EnduranceChangeTime"]);
                    city.ResourceBuildList = new Hashtable();
                    city.ManageBuildList = new Hashtable();
                    city.FieldList = new Hashtable();

                    // Defaults, map updates and famous-city registration happen only when AddCity
                    // accepts the city. A rejected city is dropped without a log line.
                    if (emperor.AddCity(city))
                    {
                        // Guarantees each loaded city has a Field and a Rampart defence tactic.
                        // Each default has tactics type 0, order 0, goes to war with soldiers, and
                        // has five empty general slots with magic use 0. Stored tactics read later
                        // by ReadCityDefenceTacticsFromAll are passed to AddDefenceTactics after
                        // these defaults.
                        if (city.GetDefenceTactics(DefenceTacticsClass.Field) == null)
                        {
                            CityDefenceTacticsInfo tactics = new CityDefenceTacticsInfo();
                            tactics.DefenceClass = DefenceTacticsClass.Field;
                            tactics.TacticsType = 0;
                            tactics.GoWarOrder = 0;
                            tactics.GoWarWithSoldier = true;
                            tactics.General1 = "";
                            tactics.MagicUse1 = 0;
                            tactics.General2 = "";
                            tactics.MagicUse2 = 0;
                            tactics.General3 = "";
                            tactics.MagicUse3 = 0;
                            tactics.General4 = "";
                            tactics.MagicUse4 = 0;
                            tactics.General5 = "";
                            tactics.MagicUse5 = 0;
                            city.AddDefenceTactics(tactics);
                        }
                        if (city.GetDefenceTactics(DefenceTacticsClass.Rampart) == null)
                        {
                            CityDefenceTacticsInfo tactics = new CityDefenceTacticsInfo();
                            tactics.DefenceClass = DefenceTacticsClass.Rampart;
                            tactics.TacticsType = 0;
                            tactics.GoWarOrder = 0;
                            tactics.GoWarWithSoldier = true;
                            tactics.General1 = "";
                            tactics.MagicUse1 = 0;
                            tactics.General2 = "";
                            tactics.MagicUse2 = 0;
                            tactics.General3 = "";
                            tactics.MagicUse3 = 0;
                            tactics.General4 = "";
                            tactics.MagicUse4 = 0;
                            tactics.General5 = "";
                            tactics.MagicUse5 = 0;
                            city.AddDefenceTactics(tactics);
                        }

                        // Copies the owner's display data onto the map square at the city's
                        // position, and copies the square's geography back onto the city. A
                        // position with no map field leaves the city's Geography unset and the map
                        // untouched.
                        MapFieldInfo field = MapManager.Instance.GetField(city.Position);
                        if (field != null)
                        {
                            city.Geography = field.Geography;
                            field.IsNPC = emperor.IsNPC;
                            field.CityName = city.CityName;
                            field.CityOfficialLevel = city.BaseInfo.OfficialLevel;
                            field.EmperorName = emperor.EmperorName;
                            field.EmperorGender = emperor.Gender;
                            field.Reputation = emperor.Reputation;
                            field.FlagName = emperor.FlagName;
                            field.League = emperor.League;
                        }
                        // Famous cities are cities whose CityType is numerically above NotFamous;
                        // they are collected for RefreshFamousCityMorale.
                        if (city.CityType > (int)(EnumCityFamousType.NotFamous))
                            _famousCityList.Add(city);
                    }
                }
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtCity.Rows.Count, dtCity.Rows.Count);
        }

        private void ReadCityResourceFromAll(DataTable dtResource)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityResourceInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtResource.Rows.Count);

            for (int i = 0; i < dtResource.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityResourceInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtResource.Rows.Count);

                CityResourceInfo resource = new CityResourceInfo();

                int namedID = HTBaseFunc.NullToInt(dtResource.Rows[i]["NamedID"]);
                resource.ResourceItem = ResourceInfoManager.Instance.GetResourceInfo((EnumNamed)namedID);
                resource.Num = HTBaseFunc.NullToInt(dtResource.Rows[i]["Num"]);
                resource.WorkOpenRate = HTBaseFunc.NullToInt(dtResource.Rows[i]["WorkOpenRate"]);

                int userId = HTBaseFunc.NullToInt(dtResource.Rows[i]["UserID"]);
                // Two-level cache: the emperor by UserID, then the city by CityID within that
                // emperor. The city cache compares only the CityID, not the owner, so it relies on
                // city ids not repeating across emperors.
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtResource.Rows[i]["CityID"]);
                    // GetCity is repeated only when the CityID differs from the cached city. When
                    // the emperor changes but the city id stays the same, the cached city is
                    // reused.
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.BaseInfo.AddResource(resource);
                }

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityResourceInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtResource.Rows.Count, dtResource.Rows.Count);

        }

        private void ReadCityResourceBuildFromAll(DataTable dtBuild)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityResourceBuildInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtBuild.Rows.Count);

            for (int i = 0; i < dtBuild.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityResourceBuildInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtBuild.Rows.Count);

                CityResourceBuildInfo tip = new CityResourceBuildInfo();

                int namedID = HTBaseFunc.NullToInt(dtBuild.Rows[i]["NamedID"]);
                // Resource buildings resolve their definition through
                // BuildItemInfoManager.GetResourceBuild, while manage buildings below use
                // GetManageBuild. The two kinds are kept in separate city tables.
                tip.BuildItem = BuildItemInfoManager.Instance.GetResourceBuild((EnumNamed)namedID);
                tip.Position = HTBaseFunc.NullToInt(dtBuild.Rows[i]["Position"]);
                tip.Level = HTBaseFunc.NullToInt(dtBuild.Rows[i]["Level"]);
                tip.BuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildStatus"]);
                tip.BuildStartTime = HTBaseFunc.NullToDateTime(dtBuild.Rows[i]["BuildStartTime"]);
                tip.BuildSpend = new TimeSpendInfo();
                tip.BuildSpend.Day = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendDay"]);
                tip.BuildSpend.Hour = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendHour"]);
                tip.BuildSpend.Minute = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendMinute"]);
                tip.BuildSpend.Second = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendSecond"]);

                int userId = HTBaseFunc.NullToInt(dtBuild.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtBuild.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.AddResourceBuild(tip);
                }

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityResourceBuildInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtBuild.Rows.Count, dtBuild.Rows.Count);

        }

        private void ReadCityManagerBuildFromAll(DataTable dtBuild)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityManageBuildInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtBuild.Rows.Count);

            for (int i = 0; i < dtBuild.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityManageBuildInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtBuild.Rows.Count);

                CityManageBuildInfo tip = new CityManageBuildInfo();

                int namedID = HTBaseFunc.NullToInt(dtBuild.Rows[i]["NamedID"]);
                tip.BuildItem = BuildItemInfoManager.Instance.GetManageBuild((EnumNamed)namedID);
                tip.Position = HTBaseFunc.NullToInt(dtBuild.Rows[i]["Position"]);
                tip.Level = HTBaseFunc.NullToInt(dtBuild.Rows[i]["Level"]);
                // OperData is copied as an opaque string; how it is read is up to the building
                // code.
                tip.OperData = HTBaseFunc.NullToStr(dtBuild.Rows[i]["OperData"]);
                tip.BuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildStatus"]);
                tip.BuildStartTime = HTBaseFunc.NullToDateTime(dtBuild.Rows[i]["BuildStartTime"]);
                tip.BuildSpend = new TimeSpendInfo();
                tip.BuildSpend.Day = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendDay"]);
                tip.BuildSpend.Hour = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendHour"]);
                tip.BuildSpend.Minute = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendMinute"]);
                tip.BuildSpend.Second = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendSecond"]);

                int userId = HTBaseFunc.NullToInt(dtBuild.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtBuild.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.AddManageBuild(tip);
                }

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityManageBuildInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtBuild.Rows.Count, dtBuild.Rows.Count);

        }

        private void ReadCityFieldFromAll(DataTable dtField)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityFieldInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtField.Rows.Count);

            for (int i = 0; i < dtField.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityFieldInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtField.Rows.Count);

                CityFieldInfo field = new CityFieldInfo();

                MapPosInfo mapPos = new MapPosInfo();
                mapPos.X = HTBaseFunc.NullToInt(dtField.Rows[i]["PosX"]);
                mapPos.Y = HTBaseFunc.NullToInt(dtField.Rows[i]["PosY"]);
                // The city field record keeps a reference to the shared map field at that
                // position. If none exists MapField is null, but the record is still added to the
                // city.
                field.MapField = MapManager.Instance.GetField(mapPos);
                field.TakeTime = HTBaseFunc.NullToDateTime(dtField.Rows[i]["TakeTime"]);
                field.GatherStatus = (EnumGatherStatus)HTBaseFunc.NullToInt(dtField.Rows[i]["GatherStatus"]);
                field.GatherStartTime = HTBaseFunc.NullToDateTime(dtField.Rows[i]["GatherStartTime"]);
                field.holdTime = HTBaseFunc.NullToInt(dtField.Rows[i]["GatherHoldTime"]);

                int userId = HTBaseFunc.NullToInt(dtField.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtField.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                    {
                        city.AddField(field);

                        // A field taken by a city shows the owner's name, gender, reputation, flag
                        // and league and the city's name and official level on the map, the same
                        // data ReadPlayerCityInfoFromAll writes onto the city square.
                        if (field.MapField != null)
                        {
                            field.MapField.IsNPC = emperor.IsNPC;
                            field.MapField.CityName = city.CityName;
                            field.MapField.CityOfficialLevel = city.BaseInfo.OfficialLevel;
                            field.MapField.EmperorName = emperor.EmperorName;
                            field.MapField.EmperorGender = emperor.Gender;
                            field.MapField.Reputation = emperor.Reputation;
                            field.MapField.FlagName = emperor.FlagName;
                            field.MapField.League = emperor.League;
                        }
                    }
                }

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityFieldInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtField.Rows.Count, dtField.Rows.Count);

        }

        private void ReadCityEnslaveFromAll(DataTable dtEnslave)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityEnslaveInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtEnslave.Rows.Count);

            for (int i = 0; i < dtEnslave.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityEnslaveInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtEnslave.Rows.Count);

                CityEnslaveInfo enslaveInfo = new CityEnslaveInfo();
                enslaveInfo.UserID = HTBaseFunc.NullToInt(dtEnslave.Rows[i]["UserID"]);
                enslaveInfo.CityID = HTBaseFunc.NullToInt(dtEnslave.Rows[i]["CityID"]);
                enslaveInfo.FeudName = HTBaseFunc.NullToStr(dtEnslave.Rows[i]["FeudName"]);
                enslaveInfo.EnslaveTime = HTBaseFunc.NullToDateTime(dtEnslave.Rows[i]["EnslaveTime"]);
                enslaveInfo.LastLevyTime = HTBaseFunc.NullToDateTime(dtEnslave.Rows[i]["LastLevyTime"]);

                // Enslave rows are keyed by the lord: LairdUserID and LairdCityID find the city
                // that owns the vassal, while the row's UserID and CityID identify the vassal
                // itself. The cache therefore follows the lord, not the vassal.
                int lairdUserId = HTBaseFunc.NullToInt(dtEnslave.Rows[i]["LairdUserID"]);
                if (emperor == null || lairdUserId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(lairdUserId);
                }
                if (emperor != null)
                {
                    int lairdCityId = HTBaseFunc.NullToInt(dtEnslave.Rows[i]["LairdCityID"]);
                    if (city == null || lairdCityId != city.CityID)
                        city = emperor.GetCity(lairdCityId);
                    if (city != null)
                    {
                        // The enslave record is added to the lord's city even when the vassal is
                        // not loaded. In that case it carries only the fields read from the row,
                        // without the vassal's name, position or population.
                        city.AddEnslaveCity(enslaveInfo);

                        // 读取附属城信息
                        EmperorInfo enslaveEmperor = Instance.GetEmperor(enslaveInfo.UserID);
                        // When the vassal is loaded, two-way links are made. The record gets the
                        // vassal's display data, and the vassal city gets the lord's id, name,
                        // city id, position, fief name and enslave time.
                        if (enslaveEmperor != null)
                        {
                            PlayerCityInfo enslaveCity = enslaveEmperor.GetCity(enslaveInfo.CityID);
                            if (enslaveCity != null)
                            {
                                enslaveInfo.EmperorName = enslaveEmperor.EmperorName;
                                enslaveInfo.Gender = enslaveEmperor.Gender;
                                enslaveInfo.Icon = enslaveEmperor.Icon;
                                enslaveInfo.Reputation = enslaveEmperor.Reputation;
                                enslaveInfo.CityName = enslaveCity.CityName;
                                enslaveInfo.Position = enslaveCity.Position;
                                enslaveInfo.OfficialLevel = enslaveCity.BaseInfo.OfficialLevel;
                                // Population is cast to int for the record.
                                enslaveInfo.Population = (int)(enslaveCity.BaseInfo.Population);

                                enslaveCity.LairdUserID = emperor.UserID;
                                enslaveCity.LairdEmperorName = emperor.EmperorName;
                                enslaveCity.LairdCityID = city.CityID;
                                enslaveCity.LairdCityPos = city.Position;
                                enslaveCity.FeudName = enslaveInfo.FeudName;
                                enslaveCity.EnslaveTime = enslaveInfo.EnslaveTime;

                                // The vassal's map square also stores the lord's ids and the fief
                                // data, so map views can show the relationship without looking up
                                // the lord.
                                MapFieldInfo field = MapManager.Instance.GetField(enslaveCity.Position);
                                if (field != null)
                                {
                                    field.LairdUserID = enslaveCity.LairdUserID;
                                    field.LairdCityID = enslaveCity.LairdCityID;
                                    field.FeudName = enslaveCity.FeudName;
                                    field.EnslaveTime = enslaveCity.EnslaveTime;
                                }
                            }
                        }
                    }
                }

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityEnslaveInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtEnslave.Rows.Count, dtEnslave.Rows.Count);

        }

        private void ReadCitySoldierFromAll(DataTable dtSoldier)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCitySoldierInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtSoldier.Rows.Count);

            for (int i = 0; i < dtSoldier.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCitySoldierInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtSoldier.Rows.Count);

                int userId = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                    {
                        CitySoldierInfo soldier = new CitySoldierInfo();

                        // Soldier, training and defence objects keep a back reference to their
                        // city, set before they are added.
                        soldier.City = city;

                        int soldierID = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["SoldierID"]);
                        soldier.SoldierItem = SoldierInfoManager.Instance.GetItem(soldierID);
                        soldier.Num = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["Num"]);
                        soldier.InjuredNum = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["InjuredNum"]);
                        soldier.FleeNum = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["FleeNum"]);
                        city.AddHoldedSoldier(soldier);
                    }
                }
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCitySoldierInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtSoldier.Rows.Count, dtSoldier.Rows.Count);
        }

        private void ReadCitySoldierTrainFromAll(DataTable dtSoldier)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCitySoldierTrainInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtSoldier.Rows.Count);

            for (int i = 0; i < dtSoldier.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCitySoldierTrainInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtSoldier.Rows.Count);

                int userId = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                    {
                        CitySoldierTrainInfo soldier = new CitySoldierTrainInfo();

                        soldier.City = city;
                        soldier.RecruitID = HTBaseFunc.NullToStr(dtSoldier.Rows[i]["RecruitID"]);

                        int barracksPos = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["BarracksPos"]);
                        // The barracks is found by its position among the city's manage buildings,
                        // which is why manage buildings load first. An unknown position leaves
                        // Barracks null.
                        soldier.Barracks = city.GetManageBuild(barracksPos);
                        int soldierID = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["SoldierID"]);
                        soldier.SoldierItem = SoldierInfoManager.Instance.GetItem(soldierID);
                        soldier.RecruitNum = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["RecruitNum"]);
                        soldier.RecruitTime = HTBaseFunc.NullToDateTime(dtSoldier.Rows[i]["RecruitTime"]);
                        soldier.TrainStartTime = HTBaseFunc.NullToDateTime(dtSoldier.Rows[i]["TrainStartTime"]);
                        soldier.TrainSpend = new TimeSpendInfo();
                        soldier.TrainSpend.Day = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["TrainSpendDay"]);
                        soldier.TrainSpend.Hour = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["TrainSpendHour"]);
                        soldier.TrainSpend.Minute = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["TrainSpendMinute"]);
                        soldier.TrainSpend.Second = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["TrainSpendSecond"]);
                        soldier.Accelerated = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["Accelerated"]);
                        // A training entry counts as waiting when its start time is at or before
                        // the floor date. For each waiting entry, the barracks at the entry's
                        // position gets one more waiting recruit in the city. Entries already in
                        // training, or rejected by AddSoldierTrain, add nothing.
                        if (city.AddSoldierTrain(soldier))
                        {
                            if (soldier.TrainStartTime <= Convert.ToDateTime("1900-01-01"))
                                city.CurrRecruitWaitNumAdd(soldier.Barracks.Position);
                        }
                    }
                }
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCitySoldierTrainInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtSoldier.Rows.Count, dtSoldier.Rows.Count);
        }

        private void ReadCityDefenceFromAll(DataTable dtDefence)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityDefenceInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtDefence.Rows.Count);

            for (int i = 0; i < dtDefence.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityDefenceInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtDefence.Rows.Count);

                int userId = HTBaseFunc.NullToInt(dtDefence.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtDefence.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                    {
                        CityDefenceInfo defence = new CityDefenceInfo();

                        defence.City = city;

                        int defenceID = HTBaseFunc.NullToInt(dtDefence.Rows[i]["DefenceID"]);
                        defence.DefenceItem = DefenceInfoManager.Instance.GetItem(defenceID);
                        defence.Num = HTBaseFunc.NullToInt(dtDefence.Rows[i]["Num"]);
                        city.AddHoldedDefence(defence);
                    }
                }
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityDefenceInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtDefence.Rows.Count, dtDefence.Rows.Count);
        }

        private void ReadCityDefenceBuildFromAll(DataTable dtDefence)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityDefenceBuildInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtDefence.Rows.Count);

            for (int i = 0; i < dtDefence.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityDefenceBuildInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtDefence.Rows.Count);

                int userId = HTBaseFunc.NullToInt(dtDefence.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtDefence.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                    {
                        CityDefenceBuildInfo defence = new CityDefenceBuildInfo();
                        defence.City = city;
                        defence.BuildID = HTBaseFunc.NullToStr(dtDefence.Rows[i]["BuildID"]);

                        int defenceID = HTBaseFunc.NullToInt(dtDefence.Rows[i]["DefenceID"]);
                        defence.DefenceItem = DefenceInfoManager.Instance.GetItem(defenceID);
                        defence.BuildNum = HTBaseFunc.NullToInt(dtDefence.Rows[i]["BuildNum"]);
                        defence.LayoutTime = HTBaseFunc.NullToDateTime(dtDefence.Rows[i]["LayoutTime"]);
                        defence.BuildStartTime = HTBaseFunc.NullToDateTime(dtDefence.Rows[i]["BuildStartTime"]);
                        defence.BuildSpend = new TimeSpendInfo();
                        defence.BuildSpend.Day = HTBaseFunc.NullToInt(dtDefence.Rows[i]["BuildSpendDay"]);
                        defence.BuildSpend.Hour = HTBaseFunc.NullToInt(dtDefence.Rows[i]["BuildSpendHour"]);
                        defence.BuildSpend.Minute = HTBaseFunc.NullToInt(dtDefence.Rows[i]["BuildSpendMinute"]);
                        defence.BuildSpend.Second = HTBaseFunc.NullToInt(dtDefence.Rows[i]["BuildSpendSecond"]);
                        defence.Accelerated = HTBaseFunc.NullToInt(dtDefence.Rows[i]["Accelerated"]);
                        if (city.AddDefenceBuild(defence))
                        {
                            // Same rule as training. Each accepted defence build with no start
                            // time adds 1 to CurrDefenceBuildWaitNum. For example, three stored
                            // builds of which one has started leave a count of 2.
                            if (defence.BuildStartTime <= Convert.ToDateTime("1900-01-01"))
                                city.CurrDefenceBuildWaitNum += 1;
                        }
                    }
                }
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityDefenceBuildInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtDefence.Rows.Count, dtDefence.Rows.Count);
        }

        private void ReadCityGeneralFromAll(DataTable dtGeneral)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityGeneralInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtGeneral.Rows.Count);

            for (int i = 0; i < dtGeneral.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityGeneralInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtGeneral.Rows.Count);

                int userId = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                    {
                        GeneralInfo general = new GeneralInfo();
                        // Owner id, city id and map position come from the loaded city, not from
                        // the row. A general therefore always matches the city that holds it.
                        general.UserID = city.Emperor.UserID;
                        general.CityID = city.CityID;
                        general.MapPos = city.Position;
                        general.State = (EnumGeneralStatus)HTBaseFunc.NullToInt(dtGeneral.Rows[i]["State"]);
                        general.Name = HTBaseFunc.NullToStr(dtGeneral.Rows[i]["Name"]);
                        general.ShowName = HTBaseFunc.NullToStr(dtGeneral.Rows[i]["ShowName"]);
                        general.Church = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Church"]);
                        general.GeneralType = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["GeneralType"]);
                        general.ProfessionType = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["ProfessionType"]);
                        general.Icon = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Icon"]);
                        general.Gender = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Gender"]);
                        general.Level = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Level"]);
                        general.GenGu = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["GenGu"]);
                        general.CurrExp = HTBaseFunc.NullToLong(dtGeneral.Rows[i]["CurrExp"]);
                        general.BaseStrength = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Strength"]);
                        general.CurrStrength = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["CurrStrength"]);
                        general.LastSaveCurrTime = HTBaseFunc.NullToDateTime(dtGeneral.Rows[i]["LastSaveCurrTime"]);
                        general.BaseEnergy = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Energy"]);
                        general.CurrEnergy = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["CurrEnergy"]);
                        general.Devotion = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Devotion"]);
                        general.Potential = HTBaseFunc.NullToDouble(dtGeneral.Rows[i]["Potential"]);
                        general.InitInterior = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["InitInterior"]);
                        general.InitForce = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["InitForce"]);
                        general.InitBrains = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["InitBrains"]);
                        general.BaseInterior = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Interior"]);
                        general.BaseForce = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Force"]);
                        general.BaseBrains = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Brains"]);
                        general.Describe = "";
                        general.Price = 0;
                        // Price and description come from definitions. Normal generals take the
                        // price for their level from GetGeneralLevelInfo. Every other type looks
                        // up its famous-general entry by ShowName for price and description.
                        // Without a match, the price stays 0 and the description stays empty.
                        if (general.GeneralType == (int)(EnumGeneralType.Normal))
                        {
                            GeneralLevelInfo generalLevelInfo = GeneralManager.Instance.GetGeneralLevelInfo(general.Level);
                            if (generalLevelInfo != null)
                                general.Price = generalLevelInfo.Price;
                        }
                        else
                        {
                            FamousGeneralItemInfo famousGeneralItemInfo = GeneralManager.Instance.GetFamousGeneralItemInfo(general.ShowName);
                            if (famousGeneralItemInfo != null)
                            {
                                general.Describe = famousGeneralItemInfo.Describe;
                                general.Price = famousGeneralItemInfo.Price;
                            }
                        }
                        int soldierID = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LeadSoldierID"]);
                        general.LeadSoldier = SoldierInfoManager.Instance.GetItem(soldierID);
                        general.LeadSoldierNum = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LeadSoldierNum"]);
                        general.AutoSupplySoldier = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["AutoSupplySoldier"]);

                        general.LastLevel = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LastLevel"]);
                        general.UpdAddPotential = HTBaseFunc.NullToDouble(dtGeneral.Rows[i]["UpdAddPotential"]);
                        general.UpdDelExp = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["UpdDelExp"]);
                        general.LastInterior = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LastInterior"]);
                        general.LastForce = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LastForce"]);
                        general.LastBrains = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LastBrains"]);

                        general.MetempsychosisState = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["MetempsychosisState"]);
                        general.InitGenGu = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["InitGenGu"]);
                        general.FavorName = HTBaseFunc.NullToStr(dtGeneral.Rows[i]["FavorName"]);
                        general.TransformWorkTimes = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["TransformWorkTimes"]);
                        general.ReinforceSoldierID = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["ReinforceSoldierID"]);
                        general.ReinforceScale = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["ReinforceScale"]);
                        general.RaptiveTime = HTBaseFunc.NullToDateTime(dtGeneral.Rows[i]["RaptiveTime"]);
                        general.LevelBeforeTransformWork = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LevelBeforeTransformWork"]);
                        general.PotentialAddByTransformWork = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["PotentialAddByTransformWork"]);
                        general.MoneyTransformWork = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["MoneyTransformWork"]);
                        general.AddPoint = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["AddPoint"]);

                        general.CityGeneralSkillList = new Hashtable();
                        // Skills are parsed only when TransformWorkTimes is exactly 2. Any other
                        // value leaves CityGeneralSkillList null rather than empty, so code
                        // reading it must check for null.
                        if (general.TransformWorkTimes == 2)
                        {
                            string skillList = HTBaseFunc.NullToStr(dtGeneral.Rows[i]["SkillList"]);
                            general.FinalSkill = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["FinalSkill"]);
                            int j = 0;
                            string skill = skillList;
                            while (skill != "")
                            {
                                // SkillList holds pieces separated by ';', each written as
                                // id-level. For example, "12-3;40-1" gives skill 12 at level 3,
                                // then skill 40 at level 1. The loop stops at the first empty
                                // piece DepartStr returns, and an empty SkillList skips the loop.
                                skill = HTBaseFunc.DepartStr(skillList, ";", j);
                                if (skill != "")
                                {
                                    general.GeneralSkill = new SkillInfo();

                                    // int.Parse throws FormatException on a piece that is not
                                    // id-level with numeric parts, and that aborts the whole
                                    // startup load. Hashtable.Add below throws if the same skill
                                    // id appears twice.
                                    int skillId = int.Parse(HTBaseFunc.DepartStr(skill, "-", 0));
                                    int skillLevel = int.Parse(HTBaseFunc.DepartStr(skill, "-", 1));
                                    general.GeneralSkill = GeneralManager.Instance.GetSkillInfo(skillId);
                                    general.GeneralSkill.Level = skillLevel;

                                    general.CityGeneralSkillList.Add(general.GeneralSkill.SkillId, general.GeneralSkill);
                                }
                                j++;
                            }
                        }
                        else
                            general.CityGeneralSkillList = null;

                        // The general is added to the city before the captive timer starts, so the
                        // timer's handler can find it through the city.
                        city.AddGeneral(general);

                        if (general.State == EnumGeneralStatus.Captive)
                        {
                            general.DeelRaptiveGeneralTimer();
                        }
                        // Only applies to generals whose name starts with '_' and that have
                        // TransformWorkTimes 2. Substring(0, 1) throws on an empty name. The
                        // result overwrites IsShowFavor each time, so with several such generals
                        // the last one read decides.
                        if (general.Name.Substring(0, 1) == "_" && general.TransformWorkTimes == 2)
                        {
                            // NumFavor of 2 or more, or negative, always gives 0. Otherwise &&
                            // binds tighter than ||, so two cases give 1: Grade ≥ 18 with GenGu ≥
                            // 55, or Grade ≥ 17 with GenGu ≥ 50 and NumFavor 0. Example: NumFavor
                            // 0, Grade 17, GenGu 52 gives 1; NumFavor 1 with the same values gives
                            // 0.
                            if (emperor.NumFavor >= 2 || emperor.NumFavor<0)
                                emperor.IsShowFavor = 0;
                            else if (emperor.OfficialPos.Grade >= 18 && general.GenGu >= 55 && emperor.NumFavor < 2 || emperor.OfficialPos.Grade >= 17 && general.GenGu >= 50 && emperor.NumFavor < 1)
                                emperor.IsShowFavor = 1;
                            else
                                emperor.IsShowFavor = 0;
                        }
                    }
                }
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityGeneralInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtGeneral.Rows.Count, dtGeneral.Rows.Count);
        }

        private void ReadCityGeneralEquipFromALl(DataTable dtEquip)
        {
            GeneralInfo general = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityGeneralEquipInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtEquip.Rows.Count);

            for (int i = 0; i < dtEquip.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityGeneralEquipInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtEquip.Rows.Count);

                GeneralEquipInfo equip = new GeneralEquipInfo();

                equip.EquipUniqueID = HTBaseFunc.NullToInt(dtEquip.Rows[i]["EquipUniqueID"]);
                equip.GoodsID = HTBaseFunc.NullToInt(dtEquip.Rows[i]["GoodsID"]);
                equip.Goods = GoodsManager.Instance.GetGoods(equip.GoodsID);
                equip.ForgeLevel = HTBaseFunc.NullToInt(dtEquip.Rows[i]["ForgeLevel"]);
                equip.Endure = HTBaseFunc.NullToInt(dtEquip.Rows[i]["Endure"]);
                equip.CurrMaxEndure = HTBaseFunc.NullToInt(dtEquip.Rows[i]["CurrMaxEndure"]);
                equip.EquipPos = HTBaseFunc.NullToInt(dtEquip.Rows[i]["EquipPos"]);
                equip.HoleGem1 = HTBaseFunc.NullToInt(dtEquip.Rows[i]["HoleGem1"]);
                equip.HoleGem2 = HTBaseFunc.NullToInt(dtEquip.Rows[i]["HoleGem2"]);
                equip.HoleGem3 = HTBaseFunc.NullToInt(dtEquip.Rows[i]["HoleGem3"]);
                // Any non-zero stored value counts as tied.
                equip.isTie = HTBaseFunc.NullToInt(dtEquip.Rows[i]["isTie"]) == 0 ? false : true;

                string generalName = HTBaseFunc.NullToStr(dtEquip.Rows[i]["GeneralName"]);
                // Caches the general by name and repeats the GeneralManager lookup only when the
                // name changes. Equipment for a name GeneralManager does not know is discarded.
                if (general == null || generalName != general.Name)
                    general = GeneralManager.Instance.GetGeneral(generalName);
                if (general != null)
                    general.AddEquip(equip);
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityGeneralEquipInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtEquip.Rows.Count, dtEquip.Rows.Count);
        }

        private void ReadDepotSaveRateFromAll(DataTable dtDepotSaveRate)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityDepotSaveRate...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtDepotSaveRate.Rows.Count);

            for (int i = 0; i < dtDepotSaveRate.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityDepotSaveRate...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtDepotSaveRate.Rows.Count);

                DepotSaveRateInfo saveRateInfo = new DepotSaveRateInfo();

                saveRateInfo.ResourceNamedID = (EnumNamed)HTBaseFunc.NullToInt(dtDepotSaveRate.Rows[i]["ResourceNamedID"]);
                saveRateInfo.SaveRate = HTBaseFunc.NullToInt(dtDepotSaveRate.Rows[i]["SaveRate"]);

                int userId = HTBaseFunc.NullToInt(dtDepotSaveRate.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtDepotSaveRate.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.AddDepotSaveRateInfo(saveRateInfo);
                }

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityDepotSaveRate...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtDepotSaveRate.Rows.Count, dtDepotSaveRate.Rows.Count);
        }

        private void ReadCityDefenceTacticsFromAll(DataTable dtTactics)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllCityDefenceTacticsInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtTactics.Rows.Count);

            for (int i = 0; i < dtTactics.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllCityDefenceTacticsInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtTactics.Rows.Count);

                CityDefenceTacticsInfo tacticsInfo = new CityDefenceTacticsInfo();

                // Stored tactics are added to the city after the defaults created during city
                // loading. Whether a stored Field or Rampart entry replaces its default depends on
                // AddDefenceTactics.
                tacticsInfo.DefenceClass = HTBaseFunc.NullToInt(dtTactics.Rows[i]["DefenceClass"]);
                tacticsInfo.TacticsType = HTBaseFunc.NullToInt(dtTactics.Rows[i]["TacticsType"]);
                tacticsInfo.GoWarOrder = HTBaseFunc.NullToInt(dtTactics.Rows[i]["GoWarOrder"]);
                tacticsInfo.GoWarWithSoldier = HTBaseFunc.NullToInt(dtTactics.Rows[i]["GoWarWithSoldier"]) == 1;
                tacticsInfo.General1 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General1"]);
                tacticsInfo.MagicUse1 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse1"]);
                tacticsInfo.General2 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General2"]);
                tacticsInfo.MagicUse2 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse2"]);
                tacticsInfo.General3 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General3"]);
                tacticsInfo.MagicUse3 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse3"]);
                tacticsInfo.General4 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General4"]);
                tacticsInfo.MagicUse4 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse4"]);
                tacticsInfo.General5 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General5"]);
                tacticsInfo.MagicUse5 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse5"]);

                int userId = HTBaseFunc.NullToInt(dtTactics.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtTactics.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.AddDefenceTactics(tacticsInfo);
                }

            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllCityDefenceTacticsInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtTactics.Rows.Count, dtTactics.Rows.Count);

        }

        private void ReadFamousCityGeneralInfoFromAll(DataTable dtFamous)
        {
            EmperorInfo emperor = null;
            PlayerCityInfo city = null;

            Console.Write("{0} [1]DEBUG  - LoadAllFamousCityGeneralInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), 0, dtFamous.Rows.Count);

            for (int i = 0; i < dtFamous.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllFamousCityGeneralInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), i, dtFamous.Rows.Count);

                FamousCityGeneralInfo famousInfo = new FamousCityGeneralInfo();

                famousInfo.GeneralName = HTBaseFunc.NullToStr(dtFamous.Rows[i]["GeneralName"]);
                famousInfo.LeadSoldierID = HTBaseFunc.NullToInt(dtFamous.Rows[i]["LeadSoldierID"]);
                famousInfo.LeadSoldierNum = HTBaseFunc.NullToInt(dtFamous.Rows[i]["LeadSoldierNum"]);
                famousInfo.RefreshRate = HTBaseFunc.NullToInt(dtFamous.Rows[i]["RefreshRate"]);

                int userId = HTBaseFunc.NullToInt(dtFamous.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtFamous.Rows[i]["CityID"]);
                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.AddFamousCityGeneral(famousInfo);
                }
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllFamousCityGeneralInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), dtFamous.Rows.Count, dtFamous.Rows.Count);
        }

        private void ReadUserQuestFromAll(int preNum, int totalNum, DataTable dtQuest)
        {
            EmperorInfo emperor = null;

            Console.Write("{0} [1]DEBUG  - LoadAllUserQuest...{1}/{2}/{3}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), preNum, preNum + dtQuest.Rows.Count, totalNum);          
            
            for (int i = 0; i < dtQuest.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllUserQuest...{1}/{2}/{3}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), preNum+i, preNum + dtQuest.Rows.Count, totalNum);
                              
                // DataMapping.RowMapping builds the quest object from the row's columns. The quest
                // is marked not dirty because it matches the database, so it is not written back
                // until changed.
                UserQuest quest = DataMapping.RowMapping<UserQuest>(dtQuest.Rows[i]);
                int userId = HTBaseFunc.NullToInt(dtQuest.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {                    
                    quest.IsDirty = false;
                    // Quests are registered in QuestTable under the row's UserID, and only for
                    // users with a loaded emperor. Quest rows for unknown users are dropped.
                    QuestTable.Instance.AddUserQuest(userId, quest);
                }
            }
            
            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllUserQuest...{1}/{2}/{3}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), preNum + dtQuest.Rows.Count, preNum + dtQuest.Rows.Count,totalNum);
            

        }

        /// <summary>
        /// Same loading as the three-argument overload; the extra number is only printed in the
        /// progress line. The -2 mode in InitForLaunchAll calls this overload.
        /// </summary>
        private void ReadUserQuestFromAll(int preNum, int totalNum, int pageNum, DataTable dtQuest)
        {
            EmperorInfo emperor = null;

            Console.Write("{0} [1]DEBUG  - LoadAllUserQuest...{1}/{2}/{3}/{4}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), preNum, preNum + dtQuest.Rows.Count, totalNum,pageNum);

            for (int i = 0; i < dtQuest.Rows.Count; i++)
            {
                Console.CursorLeft = 0;
                Console.Write("{0} [1]DEBUG  - LoadAllUserQuest...{1}/{2}/{3}/{4}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), preNum + i, preNum + dtQuest.Rows.Count, totalNum,pageNum);

                UserQuest quest = DataMapping.RowMapping<UserQuest>(dtQuest.Rows[i]);
                int userId = HTBaseFunc.NullToInt(dtQuest.Rows[i]["UserID"]);
                if (emperor == null || userId != emperor.UserID)
                {
                    emperor = Instance.GetEmperor(userId);
                }
                if (emperor != null)
                {
                    quest.IsDirty = false;
                    QuestTable.Instance.AddUserQuest(userId, quest);
                }
            }

            Console.CursorLeft = 0;
            Console.WriteLine("{0} [1]DEBUG  - LoadAllUserQuest...{1}/{2}/{3}/{4}", FengShenNetwork.Instance.GetTime().ToString("yyyy-MM-dd HH:mm:ss,fff"), preNum + dtQuest.Rows.Count, preNum + dtQuest.Rows.Count, totalNum,pageNum);
        }


        /// <summary>
        /// Builds a PlayerInfo from the first row only. An empty table makes Rows[0] throw
        /// IndexOutOfRangeException. Gender is stored as a bool that is true for the value 1, and
        /// Age is cast to byte, so values above 255 wrap.
        /// </summary>
        public PlayerInfo ReadPlayerInfoForMergeServer(DataTable dtUser)
        {
            PlayerInfo player = new PlayerInfo
            {
                UserID = HTBaseFunc.NullToInt(dtUser.Rows[0]["UserID"]),
                LoginName = HTBaseFunc.NullToStr(dtUser.Rows[0]["Loginname"]),
                Password = HTBaseFunc.NullToStr(dtUser.Rows[0]["Password"]),
                Money = HTBaseFunc.NullToInt(dtUser.Rows[0]["Money"]),
                GiftCertificate = HTBaseFunc.NullToInt(dtUser.Rows[0]["GiftCertificate"]),
                Gender = HTBaseFunc.NullToInt(dtUser.Rows[0]["Gender"]) == 1,
                Age = (byte)HTBaseFunc.NullToInt(dtUser.Rows[0]["Age"]),
                Birthday = HTBaseFunc.NullToStr(dtUser.Rows[0]["Birthday"]),
                Constellation = HTBaseFunc.NullToStr(dtUser.Rows[0]["Constellation"]),
                BloodType = HTBaseFunc.NullToStr(dtUser.Rows[0]["BloodType"]),
                BirthCity = HTBaseFunc.NullToStr(dtUser.Rows[0]["BirthCity"]),
                BideCity = HTBaseFunc.NullToStr(dtUser.Rows[0]["BideCity"]),
                OnlineTime = HTBaseFunc.NullToLong(dtUser.Rows[0]["OnlineTime"]),
                IsGM = HTBaseFunc.NullToInt(dtUser.Rows[0]["IsGM"]),
                ForbidChatStartTime = HTBaseFunc.NullToDateTime(dtUser.Rows[0]["ForbidChatStartTime"]),
                ForbidChatMinutes = HTBaseFunc.NullToInt(dtUser.Rows[0]["ForbidChatMinutes"]),
                Recommender = HTBaseFunc.NullToStr(dtUser.Rows[0]["Recommender"]),
                bzmIntoCout = HTBaseFunc.NullToInt(dtUser.Rows[0]["bzmIntoCout"]),
                buzhoushanXiuLianType = HTBaseFunc.NullToInt(dtUser.Rows[0]["buzhoushanXiuLianType"]),
                CardID = HTBaseFunc.NullToStr(dtUser.Rows[0]["CardID"]),
            };

            return player;
        }

        /// <summary>
        /// Mirrors ReadEmperorInfoFromAll for the first row of a single-account table. It performs
        /// no null or empty check, and it does not register the emperor; the caller must do that.
        /// </summary>
        public EmperorInfo ReadEmerorInfoForMergeServer(DataTable dtEmperor)
        {
            EmperorInfo emperorInfo = new EmperorInfo();

            // 从库中读取角色信息
            emperorInfo.UserID = HTBaseFunc.NullToInt(dtEmperor.Rows[0]["UserID"]);
            emperorInfo.IsNPC = HTBaseFunc.NullToInt(dtEmperor.Rows[0]["IsNPC"]) == 1;
            emperorInfo.EmperorName = HTBaseFunc.NullToStr(dtEmperor.Rows[0]["EmperorName"]);
            emperorInfo.Gender = HTBaseFunc.NullToInt(dtEmperor.Rows[0]["Gender"]);
            emperorInfo.Icon = HTBaseFunc.NullToInt(dtEmperor.Rows[0]["Icon"]);
            emperorInfo.FlagName = HTBaseFunc.NullToStr(dtEmperor.Rows[0]["FlagName"]);
            emperorInfo.Reputation = HTBaseFunc.NullToLong(dtEmperor.Rows[0]["Reputation"]);

            string officialPosName = HTBaseFunc.NullToStr(dtEmperor.Rows[0]["OfficialPos"]);
            emperorInfo.OfficialPos = OfficialPosInfoManager.Instance.GetItem(officialPosName);

            string dukePosName = HTBaseFunc.NullToStr(dtEmperor.Rows[0]["DukePos"]);
            emperorInfo.DukePos = DukePosInfoManager.Instance.GetItem(dukePosName);

            emperorInfo.League = HTBaseFunc.NullToStr(dtEmperor.Rows[0]["League"]);
            emperorInfo.LeagueOfficialPos = (EnumLeagueOfficialPos)HTBaseFunc.NullToInt(dtEmperor.Rows[0]["LeagueOfficialPos"]);
            emperorInfo.LeagueProffer = HTBaseFunc.NullToInt(dtEmperor.Rows[0]["LeagueProffer"]);
            emperorInfo.PointBouns = HTBaseFunc.NullToLong(dtEmperor.Rows[0]["PointBouns"]);
            emperorInfo.PlayerStatus = (EnumPlayerStatus)HTBaseFunc.NullToInt(dtEmperor.Rows[0]["PlayerStatus"]);
            emperorInfo.PlayerStatusEndTime = HTBaseFunc.NullToDateTime(dtEmperor.Rows[0]["PlayerStatusEndTime"]);
            emperorInfo.PeaceStatus = (EnumPeaceStatus)HTBaseFunc.NullToInt(dtEmperor.Rows[0]["PeaceStatus"]);
            emperorInfo.PVPCredit = HTBaseFunc.NullToLong(dtEmperor.Rows[0]["PVPCredit"]);
            emperorInfo.NewInduct = HTBaseFunc.NullToInt(dtEmperor.Rows[0]["NewInduct"]);
            emperorInfo.InductStep = HTBaseFunc.NullToStr(dtEmperor.Rows[0]["InductStep"]);
            emperorInfo.IsGm = HTBaseFunc.NullToBool(dtEmperor.Rows[0]["IsGm"]);
            emperorInfo.CityList = new Hashtable();
            emperorInfo.TechnologyList = new Hashtable();
            emperorInfo.CumulateEffectList = new Hashtable();
            emperorInfo.ElohimBuffList = new Hashtable();
            emperorInfo.LoadTime = FengShenNetwork.Instance.GetTime();
            emperorInfo.UpdateTime = emperorInfo.LoadTime;
            emperorInfo.UpdateComplete = true;
            emperorInfo.HortationMessage = HTBaseFunc.NullToStr(dtEmperor.Rows[0]["Hortation"]);
            emperorInfo.NumFavor = HTBaseFunc.NullToInt(dtEmperor.Rows[0]["NumFavor"]);

            return emperorInfo;
        }

        /// <summary>
        /// Rebuilds one imported emperor's cities and returns a map from each city's old CityID to
        /// its new one. Every later ForMergeServer city reader uses that map and skips rows whose
        /// old id is missing from it. The cities are moved to random empty flat fields. A null
        /// emperor processes nothing and returns an empty map.
        /// </summary>
        public Dictionary<int, int> ReadPlayerCityInfoForMergeServer(DataTable dtCity, EmperorInfo emperor)
        {
            Dictionary<int, int> dicCityIdChg = new Dictionary<int, int>();

            for (int i = 0; i < dtCity.Rows.Count; i++)
            {
                if (emperor != null)
                {
                    PlayerCityInfo city = new PlayerCityInfo();
                    city.Emperor = emperor;
                    city.CityID = HTBaseFunc.NullToInt(dtCity.Rows[i]["CityID"]);
                    city.CityName = HTBaseFunc.NullToStr(dtCity.Rows[i]["CityName"]);
                    city.Position = new MapPosInfo();
                    city.Position.X = HTBaseFunc.NullToInt(dtCity.Rows[i]["PosX"]);
                    city.Position.Y = HTBaseFunc.NullToInt(dtCity.Rows[i]["PosY"]);
                    city.CityType = HTBaseFunc.NullToInt(dtCity.Rows[i]["CityType"]);
                    city.IsMainCity = HTBaseFunc.NullToInt(dtCity.Rows[i]["IsMainCity"]) == 1;
                    city.TakeTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["TakeTime"]);
                    city.BuildTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["BuildTime"]);
                    city.LastUpdateTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["LastUpdateTime"]);
                    city.LastSaveCityGuardExpTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["LastSaveCityGuardExpTime"]);
                    city.State = HTBaseFunc.NullToInt(dtCity.Rows[i]["State"]);
                    city.StateChangeTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["StateChangeTime"]);
                    // Any city not in the Normal state gets its state change scheduled three days
                    // from the current server time, rather than keeping the time copied from the
                    // source server.
                    if (city.State != (int)EnumCityState.Normal)
                        city.StateChangeTime = FengShenNetwork.Instance.GetTime().AddDays(3);
                    city.EnslaveFreeType = HTBaseFunc.NullToInt(dtCity.Rows[i]["EnslaveFreeType"]);
                    city.EnslaveFreeTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["EnslaveFreeTime"]);

                    city.BaseInfo = new CityBaseInfo();
                    city.BaseInfo.OfficialLevel = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialLevel"]);
                    city.BaseInfo.OfficialBuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildStatus"]);
                    city.BaseInfo.OfficialBuildStartTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["OfficialBuildStartTime"]);
                    city.BaseInfo.OfficialBuildSpend = new TimeSpendInfo();
                    city.BaseInfo.OfficialBuildSpend.Day = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildSpendDay"]);
                    city.BaseInfo.OfficialBuildSpend.Hour = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildSpendHour"]);
                    city.BaseInfo.OfficialBuildSpend.Minute = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildSpendMinute"]);
                    city.BaseInfo.OfficialBuildSpend.Second = HTBaseFunc.NullToInt(dtCity.Rows[i]["OfficialBuildSpendSecond"]);
                    city.BaseInfo.RampartLevel = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartLevel"]);
                    city.BaseInfo.RampartBuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildStatus"]);
                    city.BaseInfo.RampartBuildStartTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["RampartBuildStartTime"]);
                    city.BaseInfo.RampartBuildSpend = new TimeSpendInfo();
                    city.BaseInfo.RampartBuildSpend.Day = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildSpendDay"]);
                    city.BaseInfo.RampartBuildSpend.Hour = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildSpendHour"]);
                    city.BaseInfo.RampartBuildSpend.Minute = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildSpendMinute"]);
                    city.BaseInfo.RampartBuildSpend.Second = HTBaseFunc.NullToInt(dtCity.Rows[i]["RampartBuildSpendSecond"]);
                    city.BaseInfo.Morale = HTBaseFunc.NullToInt(dtCity.Rows[i]["Morale"]);
                    city.BaseInfo.Complain = HTBaseFunc.NullToInt(dtCity.Rows[i]["Complain"]);
                    city.BaseInfo.TaxRate = HTBaseFunc.NullToInt(dtCity.Rows[i]["TaxRate"]);
                    city.BaseInfo.Population = HTBaseFunc.NullToInt(dtCity.Rows[i]["Population"]);
                    city.BaseInfo.Gold = HTBaseFunc.NullToInt(dtCity.Rows[i]["Gold"]);
                    city.BaseInfo.ResourceList = new Hashtable();
                    city.BaseInfo.FeteNum = HTBaseFunc.NullToInt(dtCity.Rows[i]["FeteNum"]);
                    city.LastRobbedTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["LastRobbedTime"]);
                    city.RobbedCountToday = HTBaseFunc.NullToInt(dtCity.Rows[i]["RobbedCountToday"]);
                    city.Endurance = HTBaseFunc.NullToInt(dtCity.Rows[i]["endurance"]);
                    city.EnduranceChangeTime = HTBaseFunc.NullToDateTime(dtCity.Rows[i]["EnduranceChangeTime"]);
                    city.ResourceBuildList = new Hashtable();
                    city.ManageBuildList = new Hashtable();
                    city.FieldList = new Hashtable();

                    // The new id is one more than GetMaxCityID. Dictionary.Add throws
                    // ArgumentException if the table contains the same old CityID twice.
                    int newCityID = PlayerCityInfo.GetMaxCityID() + 1;
                    // The mapping is recorded before the city's own id changes, so the key is the
                    // old id and the value the new one; for example, old city 15 mapped to new
                    // city 9001.
                    dicCityIdChg.Add(city.CityID, newCityID);

                    city.CityID = newCityID;

                    //随机挑选一块空地

                    MapFieldInfo emptyField = MapManager.Instance.GetEmptyFlatFieldRandom("");
                    // If no empty flat field is found, the city keeps the position read from the
                    // row and no map square is updated, but AddCity below still runs.
                    if (emptyField != null)
                    {
                        city.Geography = emptyField.Geography;
                        city.Position = emptyField.MapPos;

                        // The chosen square is marked as built by this city and loaded with its
                        // display data. IsNPC is forced false because merged accounts are players.
                        // Lord fields are copied from the city, whose enslave data was not read
                        // from the row.
                        emptyField.OwnerID = emperor.UserID;
                        emptyField.CityID = city.CityID;
                        emptyField.HasBuildCity = true;
                        emptyField.CityType = city.CityType;
                        emptyField.IsMainCity = city.IsMainCity;
                        emptyField.TakeTime = city.TakeTime;
                        // Any army standing on the chosen square is dismissed, so the new city
                        // does not share its square with an army.
                        emptyField.IsNPC = false;
                        emptyField.CityName = city.CityName;
                        emptyField.CityOfficialLevel = city.BaseInfo.OfficialLevel;
                        emptyField.EmperorName = emperor.EmperorName;
                        emptyField.EmperorGender = emperor.Gender;
                        emptyField.Reputation = emperor.Reputation;
                        emptyField.FlagName = emperor.FlagName;
                        emptyField.League = emperor.League;
                        emptyField.LairdUserID = city.LairdUserID;
                        emptyField.LairdCityID = city.LairdCityID;
                        emptyField.FeudName = city.FeudName;
                        emptyField.EnslaveTime = city.EnslaveTime;

                        //插地土地上的军队返回
                        ArmyManager.Instance.DismissFieldArmy(emptyField);

                    }
                    // AddCity's result is ignored. A rejected city still has an entry in the
                    // returned map, so later readers look it up with GetCity and skip rows when it
                    // returns null.
                    emperor.AddCity(city);
                }
            }

            return dicCityIdChg;
        }

        /// <summary>
        /// Like ReadCityResourceFromAll, but for one emperor. Each row's old CityID is translated
        /// through the map from ReadPlayerCityInfoFromAll, and rows for cities not in the map are
        /// skipped with continue.
        /// </summary>
        public void ReadCityResourceForMergeServer(DataTable dtResource, EmperorInfo emperor, Dictionary<int, int> cityidchgs)
        {
            PlayerCityInfo city = null;

            for (int i = 0; i < dtResource.Rows.Count; i++)
            {
                CityResourceInfo resource = new CityResourceInfo();

                int namedID = HTBaseFunc.NullToInt(dtResource.Rows[i]["NamedID"]);
                resource.ResourceItem = ResourceInfoManager.Instance.GetResourceInfo((EnumNamed)namedID);
                resource.Num = HTBaseFunc.NullToInt(dtResource.Rows[i]["Num"]);
                resource.WorkOpenRate = HTBaseFunc.NullToInt(dtResource.Rows[i]["WorkOpenRate"]);

                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtResource.Rows[i]["CityID"]);
                    // continue skips the rest of the loop body, so a row for an unmapped city adds
                    // nothing.
                    if (!cityidchgs.ContainsKey(cityId))
                        continue;
                    cityId = cityidchgs[cityId];

                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.BaseInfo.AddResource(resource);
                }
            }

        }

        public void ReadCityResourceBuildForMergeServer(DataTable dtBuild, EmperorInfo emperor, Dictionary<int, int> cityidchgs)
        {
            PlayerCityInfo city = null;

            for (int i = 0; i < dtBuild.Rows.Count; i++)
            {
                CityResourceBuildInfo tip = new CityResourceBuildInfo();

                int namedID = HTBaseFunc.NullToInt(dtBuild.Rows[i]["NamedID"]);
                tip.BuildItem = BuildItemInfoManager.Instance.GetResourceBuild((EnumNamed)namedID);
                tip.Position = HTBaseFunc.NullToInt(dtBuild.Rows[i]["Position"]);
                tip.Level = HTBaseFunc.NullToInt(dtBuild.Rows[i]["Level"]);
                tip.BuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildStatus"]);
                tip.BuildStartTime = HTBaseFunc.NullToDateTime(dtBuild.Rows[i]["BuildStartTime"]);
                tip.BuildSpend = new TimeSpendInfo();
                tip.BuildSpend.Day = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendDay"]);
                tip.BuildSpend.Hour = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendHour"]);
                tip.BuildSpend.Minute = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendMinute"]);
                tip.BuildSpend.Second = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendSecond"]);


                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtBuild.Rows[i]["CityID"]);
                    if (!cityidchgs.ContainsKey(cityId))
                        continue;
                    cityId = cityidchgs[cityId];

                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.AddResourceBuild(tip);
                }
            }

        }

        public void ReadCityManagerBuildForMergeServer(DataTable dtBuild, EmperorInfo emperor, Dictionary<int, int> cityidchgs)
        {
            PlayerCityInfo city = null;

            for (int i = 0; i < dtBuild.Rows.Count; i++)
            {
                CityManageBuildInfo tip = new CityManageBuildInfo();

                int namedID = HTBaseFunc.NullToInt(dtBuild.Rows[i]["NamedID"]);
                tip.BuildItem = BuildItemInfoManager.Instance.GetManageBuild((EnumNamed)namedID);
                tip.Position = HTBaseFunc.NullToInt(dtBuild.Rows[i]["Position"]);
                tip.Level = HTBaseFunc.NullToInt(dtBuild.Rows[i]["Level"]);
                tip.OperData = HTBaseFunc.NullToStr(dtBuild.Rows[i]["OperData"]);
                tip.BuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildStatus"]);
                tip.BuildStartTime = HTBaseFunc.NullToDateTime(dtBuild.Rows[i]["BuildStartTime"]);
                tip.BuildSpend = new TimeSpendInfo();
                tip.BuildSpend.Day = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendDay"]);
                tip.BuildSpend.Hour = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendHour"]);
                tip.BuildSpend.Minute = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendMinute"]);
                tip.BuildSpend.Second = HTBaseFunc.NullToInt(dtBuild.Rows[i]["BuildSpendSecond"]);

                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtBuild.Rows[i]["CityID"]);
                    if (!cityidchgs.ContainsKey(cityId))
                        continue;
                    cityId = cityidchgs[cityId];

                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.AddManageBuild(tip);
                }
            }

        }

        /// <summary>
        /// Held soldiers are copied into the translated city with their counts unchanged. A null
        /// emperor makes every row do nothing.
        /// </summary>
        public void ReadCitySoldierForMergeServer(DataTable dtSoldier, EmperorInfo emperor, Dictionary<int, int> cityidchgs)
        {
            PlayerCityInfo city = null;

            for (int i = 0; i < dtSoldier.Rows.Count; i++)
            {
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["CityID"]);
                    if (!cityidchgs.ContainsKey(cityId))
                        continue;
                    cityId = cityidchgs[cityId];

                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                    {
                        CitySoldierInfo soldier = new CitySoldierInfo();

                        soldier.City = city;

                        int soldierID = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["SoldierID"]);
                        soldier.SoldierItem = SoldierInfoManager.Instance.GetItem(soldierID);
                        soldier.Num = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["Num"]);
                        soldier.InjuredNum = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["InjuredNum"]);
                        soldier.FleeNum = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["FleeNum"]);

                        city.AddHoldedSoldier(soldier);
                    }
                }
            }
        }

        /// <summary>
        /// Training in progress is not carried over as training. Each row's RecruitNum is added to
        /// the city's held soldiers of the same type instead, so the import receives the troops at
        /// once. The CitySoldierTrainInfo built here only supplies the soldier definition and
        /// count.
        /// </summary>
        public void ReadCitySoldierTrainForMergeServer(DataTable dtSoldier, EmperorInfo emperor, Dictionary<int, int> cityidchgs)
        {
            PlayerCityInfo city = null;

            for (int i = 0; i < dtSoldier.Rows.Count; i++)
            {
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["CityID"]);
                    if (!cityidchgs.ContainsKey(cityId))
                        continue;
                    cityId = cityidchgs[cityId];

                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                    {
                        CitySoldierTrainInfo soldier = new CitySoldierTrainInfo();

                        soldier.City = city;
                        soldier.RecruitID = HTBaseFunc.NullToStr(dtSoldier.Rows[i]["RecruitID"]);

                        int barracksPos = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["BarracksPos"]);
                        soldier.Barracks = city.GetManageBuild(barracksPos);
                        int soldierID = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["SoldierID"]);
                        soldier.SoldierItem = SoldierInfoManager.Instance.GetItem(soldierID);
                        soldier.RecruitNum = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["RecruitNum"]);
                        soldier.RecruitTime = HTBaseFunc.NullToDateTime(dtSoldier.Rows[i]["RecruitTime"]);
                        soldier.TrainStartTime = HTBaseFunc.NullToDateTime(dtSoldier.Rows[i]["TrainStartTime"]);
                        soldier.TrainSpend = new TimeSpendInfo();
                        soldier.TrainSpend.Day = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["TrainSpendDay"]);
                        soldier.TrainSpend.Hour = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["TrainSpendHour"]);
                        soldier.TrainSpend.Minute = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["TrainSpendMinute"]);
                        soldier.TrainSpend.Second = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["TrainSpendSecond"]);
                        soldier.Accelerated = HTBaseFunc.NullToInt(dtSoldier.Rows[i]["Accelerated"]);

                        // A zero-count held entry is created when the city has none of this type,
                        // then increased. For example, 100 held plus 30 recruiting gives 130; with
                        // none held, the new entry ends at 30.
                        CitySoldierInfo holdsoldier = city.GetHoldedSoldier(soldierID);

                        if (holdsoldier == null)
                        {
                            holdsoldier = new CitySoldierInfo();
                            holdsoldier.City = city;
                            holdsoldier.SoldierItem = soldier.SoldierItem;
                            holdsoldier.Num = 0;
                            holdsoldier.FleeNum = 0;
                            holdsoldier.InjuredNum = 0;
                            city.AddHoldedSoldier(holdsoldier);
                        }

                        holdsoldier.Num += soldier.RecruitNum;
                    }
                }
            }
        }
        
        // 返回的字典保存的是改名前和改名后的关系
        public Dictionary<string, string> ReadCityGeneralForMergeServer(DataTable dtGeneral, EmperorInfo emperor, Dictionary<int, int> cityidchgs)
        {
            // Returns a map from each general's name on the source server to its name after
            // import; the equipment, GenGu, tactics and effect readers translate references
            // through it. Dictionary.Add throws if the table holds two generals with the same old
            // name.
            Dictionary<string, string> dic = new Dictionary<string, string>();

            PlayerCityInfo city = null;

            for (int i = 0; i < dtGeneral.Rows.Count; i++)
            {
                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["CityID"]);
                    if (!cityidchgs.ContainsKey(cityId))
                        continue;
                    cityId = cityidchgs[cityId];

                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                    {
                        GeneralInfo general = new GeneralInfo();
                        general.UserID = city.Emperor.UserID;
                        general.CityID = city.CityID;
                        general.MapPos = city.Position;
                        general.State = (EnumGeneralStatus)HTBaseFunc.NullToInt(dtGeneral.Rows[i]["State"]);

                        // Generals that were fighting, on residence guard or on the warpath are
                        // reset to Idle, because the armies and tasks they belonged to are not
                        // imported.
                        if (general.State == EnumGeneralStatus.Fight ||
                            general.State == EnumGeneralStatus.ResidenceGuard ||
                            general.State == EnumGeneralStatus.Warpath)
                            general.State = EnumGeneralStatus.Idle;

                        general.Name = HTBaseFunc.NullToStr(dtGeneral.Rows[i]["Name"]);
                        general.ShowName = HTBaseFunc.NullToStr(dtGeneral.Rows[i]["ShowName"]);
                        general.Church = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Church"]);
                        general.GeneralType = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["GeneralType"]);
                        general.ProfessionType = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["ProfessionType"]);
                        general.Icon = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Icon"]);
                        general.Gender = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Gender"]);
                        general.Level = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Level"]);
                        general.GenGu = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["GenGu"]);
                        general.CurrExp = HTBaseFunc.NullToLong(dtGeneral.Rows[i]["CurrExp"]);
                        general.BaseStrength = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Strength"]);
                        general.CurrStrength = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["CurrStrength"]);
                        general.LastSaveCurrTime = HTBaseFunc.NullToDateTime(dtGeneral.Rows[i]["LastSaveCurrTime"]);
                        general.BaseEnergy = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Energy"]);
                        general.CurrEnergy = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["CurrEnergy"]);
                        general.Devotion = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Devotion"]);
                        general.Potential = HTBaseFunc.NullToDouble(dtGeneral.Rows[i]["Potential"]);
                        general.InitInterior = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["InitInterior"]);
                        general.InitForce = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["InitForce"]);
                        general.InitBrains = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["InitBrains"]);
                        general.BaseInterior = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Interior"]);
                        general.BaseForce = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Force"]);
                        general.BaseBrains = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["Brains"]);

                        // Names beginning with '_' are kept and mapped to themselves, and their
                        // ShowName becomes the importing emperor's name. Every other general is
                        // renamed to the UserID, an underscore and the row index. For example,
                        // user 5021's fourth row, index 3, becomes "5021_3".
                        if (general.Name.StartsWith("_"))
                        {
                            general.ShowName = emperor.EmperorName;
                            dic.Add(general.Name, general.Name);
                        }
                        else
                        {
                            string oldName = emperor.UserID.ToString() + "_" + i.ToString();

                            dic.Add(general.Name, oldName);
                            general.Name = oldName;
                        }

                        general.Describe = "";
                        general.Price = 0;
                        if (general.GeneralType == (int)EnumGeneralType.Normal)
                        {
                            GeneralLevelInfo generalLevelInfo = GeneralManager.Instance.GetGeneralLevelInfo(general.Level);
                            if (generalLevelInfo != null)
                                general.Price = generalLevelInfo.Price;
                        }
                        else
                        {
                            // For '_' generals this lookup uses the ShowName just replaced with
                            // the emperor's name, not the stored ShowName.
                            FamousGeneralItemInfo famousGeneralItemInfo = GeneralManager.Instance.GetFamousGeneralItemInfo(general.ShowName);
                            if (famousGeneralItemInfo != null)
                            {
                                general.Describe = famousGeneralItemInfo.Describe;
                                general.Price = famousGeneralItemInfo.Price;
                            }
                        }
                        int soldierID = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LeadSoldierID"]);
                        general.LeadSoldier = SoldierInfoManager.Instance.GetItem(soldierID);
                        general.LeadSoldierNum = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LeadSoldierNum"]);
                        general.AutoSupplySoldier = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["AutoSupplySoldier"]);

                        general.LastLevel = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LastLevel"]);
                        general.UpdAddPotential = HTBaseFunc.NullToDouble(dtGeneral.Rows[i]["UpdAddPotential"]);
                        general.UpdDelExp = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["UpdDelExp"]);
                        general.LastInterior = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LastInterior"]);
                        general.LastForce = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LastForce"]);
                        general.LastBrains = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LastBrains"]);

                        general.MetempsychosisState = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["MetempsychosisState"]);
                        general.InitGenGu = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["InitGenGu"]);
                        general.FavorName = HTBaseFunc.NullToStr(dtGeneral.Rows[i]["FavorName"]);
                        general.TransformWorkTimes = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["TransformWorkTimes"]);
                        general.ReinforceSoldierID = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["ReinforceSoldierID"]);
                        general.ReinforceScale = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["ReinforceScale"]);
                        general.RaptiveTime = HTBaseFunc.NullToDateTime(dtGeneral.Rows[i]["RaptiveTime"]);
                        general.LevelBeforeTransformWork = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["LevelBeforeTransformWork"]);
                        general.PotentialAddByTransformWork = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["PotentialAddByTransformWork"]);
                        // FinalSkill is read for every general here, and read again inside the
                        // skill branch.
                        general.FinalSkill = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["FinalSkill"]);
                        general.MoneyTransformWork = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["MoneyTransformWork"]);
                        general.AddPoint = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["AddPoint"]);

                        general.CityGeneralSkillList = new Hashtable();
                        // Same skill string format as at startup: pieces separated by ';', each
                        // written id-level. A malformed piece throws from int.Parse and aborts the
                        // import. Generals not transformed twice keep a null skill list.
                        if (general.TransformWorkTimes == 2)
                        {
                            string skillList = HTBaseFunc.NullToStr(dtGeneral.Rows[i]["SkillList"]);
                            general.FinalSkill = HTBaseFunc.NullToInt(dtGeneral.Rows[i]["FinalSkill"]);
                            int j = 0;
                            string skill = skillList;
                            while(skill != "")
                            {
                                skill = HTBaseFunc.DepartStr(skillList, ";", j);
                                if (skill != "")
                                {
                                    general.GeneralSkill = new SkillInfo();
                                    
                                    int skillId = int.Parse(HTBaseFunc.DepartStr(skill, "-", 0));
                                    int skillLevel = int.Parse(HTBaseFunc.DepartStr(skill, "-", 1));
                                    general.GeneralSkill = GeneralManager.Instance.GetSkillInfo(skillId);
                                    general.GeneralSkill.Level = skillLevel;

                                    general.CityGeneralSkillList.Add(general.GeneralSkill.SkillId, general.GeneralSkill);
                                }
                                j++;
                            }
                        }
                        else
                            general.CityGeneralSkillList = null;

                        city.AddGeneral(general);
                    }
                }
            }

            return dic;

        }

        /// <summary>
        /// Imports GenGu history records for imported generals only. Names are translated through
        /// the general name map, and rows for generals not in it are skipped. For each new name,
        /// only the first row is kept and passed to GeneralGenGuAddManage; later rows for the same
        /// general are ignored.
        /// </summary>
        public Dictionary<string, GeneralGenGuAddInfo> ReadGeneralGenGuAddForMergeServer(DataTable dtGeneralGenGuAdd,
            Dictionary<string, string> generalnamechgs)
        {
            Dictionary<string, GeneralGenGuAddInfo> dicGeneralGenGuAddInfo = new Dictionary<string, GeneralGenGuAddInfo>();
            for (int i = 0; i < dtGeneralGenGuAdd.Rows.Count; i++)
            {
                string name = dtGeneralGenGuAdd.Rows[i]["name"].ToString();

                // The numeric columns are parsed from ToString(). A DBNull value becomes an empty
                // string and makes int.Parse throw FormatException.
                int level = int.Parse(dtGeneralGenGuAdd.Rows[i]["Level"].ToString());
                int genGu = int.Parse(dtGeneralGenGuAdd.Rows[i]["GenGu"].ToString());
                int money = int.Parse(dtGeneralGenGuAdd.Rows[i]["Money"].ToString());
                int addPotential = int.Parse(dtGeneralGenGuAdd.Rows[i]["AddPotential"].ToString());
                string recordTime = dtGeneralGenGuAdd.Rows[i]["RecordTime"].ToString();

                GeneralGenGuAddInfo generalGenGuAddInfo = new GeneralGenGuAddInfo();
                if (!generalnamechgs.ContainsKey(name))//该武将不在
                {
                    continue;
                }
                else
                {
                    string generalname = generalnamechgs[name];
                    generalGenGuAddInfo._name = generalname;
                    generalGenGuAddInfo._money = money;
                    generalGenGuAddInfo._level = level;
                    generalGenGuAddInfo._genGu = genGu;
                    generalGenGuAddInfo._addPotential = addPotential;
                    generalGenGuAddInfo._recordTime = recordTime;

                    // The keyed dictionary makes the first row per general win, because rows are
                    // written to GeneralGenGuAddManage only when their name is first seen.
                    if (!dicGeneralGenGuAddInfo.ContainsKey(generalGenGuAddInfo._name))
                    {
                        dicGeneralGenGuAddInfo.Add(generalGenGuAddInfo._name, generalGenGuAddInfo);
                        //写入数据
                        GeneralGenGuAddManage.Instance.AddGenGuAddInfo(generalGenGuAddInfo);
                    }
                }


            }
            return dicGeneralGenGuAddInfo;

        }


        public void ReadCityGeneralEquipForMergeServer(DataTable dtEquip, EmperorInfo emperor, Dictionary<string, string> generalnamechgs)
        {
            GeneralInfo general = null;

            for (int i = 0; i < dtEquip.Rows.Count; i++)
            {
                GeneralEquipInfo equip = new GeneralEquipInfo();

                // The stored EquipUniqueID is replaced further down by the hash code of a composed
                // string made of the UserID, the GoodsID, the marker GeneralEquip, the row index
                // and the current server time. For example, user 5021 and goods 300 in row 0 hash
                // the string beginning "5021-300-GeneralEquip-0-". The imported equipment
                // therefore gets ids unrelated to the source server's ids.
                equip.EquipUniqueID = HTBaseFunc.NullToInt(dtEquip.Rows[i]["EquipUniqueID"]);
                equip.GoodsID = HTBaseFunc.NullToInt(dtEquip.Rows[i]["GoodsID"]);
                equip.Goods = GoodsManager.Instance.GetGoods(equip.GoodsID);
                equip.ForgeLevel = HTBaseFunc.NullToInt(dtEquip.Rows[i]["ForgeLevel"]);
                equip.Endure = HTBaseFunc.NullToInt(dtEquip.Rows[i]["Endure"]);
                equip.CurrMaxEndure = HTBaseFunc.NullToInt(dtEquip.Rows[i]["CurrMaxEndure"]);
                equip.EquipPos = HTBaseFunc.NullToInt(dtEquip.Rows[i]["EquipPos"]);
                equip.HoleGem1 = HTBaseFunc.NullToInt(dtEquip.Rows[i]["HoleGem1"]);
                equip.HoleGem2 = HTBaseFunc.NullToInt(dtEquip.Rows[i]["HoleGem2"]);
                equip.HoleGem3 = HTBaseFunc.NullToInt(dtEquip.Rows[i]["HoleGem3"]);
                equip.isTie = HTBaseFunc.NullToInt(dtEquip.Rows[i]["isTie"]) == 0 ? false : true;

                //有一个新生成唯一ID的过程
                equip.EquipUniqueID = (emperor.UserID.ToString() + "-" + equip.GoodsID.ToString() + "-GeneralEquip-" + i.ToString() + "-" + FengShenNetwork.Instance.GetTime().ToString("yyyyMMddHHmmssfff")).GetHashCode();

                string generName = HTBaseFunc.NullToStr(dtEquip.Rows[i]["GeneralName"]);
                // Equipment is attached to the general's imported name. Rows for generals missing
                // from the map are skipped, and the name cache works on the translated name.
                if (generalnamechgs.ContainsKey(generName))
                    generName = generalnamechgs[generName];
                else continue;

                if (general == null || generName != general.Name)
                    general = GeneralManager.Instance.GetGeneral(generName);
                if (general != null)
                    general.AddEquip(equip);
            }
        }

        public void ReadDepotSaveRateForMergeServer(DataTable dtDepotSaveRate, EmperorInfo emperor, Dictionary<int, int> cityidchgs)
        {
            PlayerCityInfo city = null;

            for (int i = 0; i < dtDepotSaveRate.Rows.Count; i++)
            {
                DepotSaveRateInfo saveRateInfo = new DepotSaveRateInfo();

                saveRateInfo.ResourceNamedID = (EnumNamed)HTBaseFunc.NullToInt(dtDepotSaveRate.Rows[i]["ResourceNamedID"]);
                saveRateInfo.SaveRate = HTBaseFunc.NullToInt(dtDepotSaveRate.Rows[i]["SaveRate"]);

                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtDepotSaveRate.Rows[i]["CityID"]);
                    if (!cityidchgs.ContainsKey(cityId))
                        continue;
                    cityId = cityidchgs[cityId];

                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.AddDepotSaveRateInfo(saveRateInfo);
                }
            }
        }

        /// <summary>
        /// Stored tactics are added to the translated city with their general slots renamed through
        /// the general name map. A slot whose name is not in the map, such as an empty slot, keeps
        /// its stored value.
        /// </summary>
        public void ReadCityDefenceTacticsForMergeServer(DataTable dtTactics, EmperorInfo emperor, Dictionary<int, int> cityidchgs, Dictionary<string, string> generalnamechgs)
        {
            PlayerCityInfo city = null;

            for (int i = 0; i < dtTactics.Rows.Count; i++)
            {
                CityDefenceTacticsInfo tacticsInfo = new CityDefenceTacticsInfo();

                tacticsInfo.DefenceClass = HTBaseFunc.NullToInt(dtTactics.Rows[i]["DefenceClass"]);
                tacticsInfo.TacticsType = HTBaseFunc.NullToInt(dtTactics.Rows[i]["TacticsType"]);
                tacticsInfo.GoWarOrder = HTBaseFunc.NullToInt(dtTactics.Rows[i]["GoWarOrder"]);
                tacticsInfo.GoWarWithSoldier = HTBaseFunc.NullToInt(dtTactics.Rows[i]["GoWarWithSoldier"]) == 1;
                tacticsInfo.General1 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General1"]);
                if (generalnamechgs.ContainsKey(tacticsInfo.General1))
                    tacticsInfo.General1 = generalnamechgs[tacticsInfo.General1];

                tacticsInfo.MagicUse1 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse1"]);
                tacticsInfo.General2 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General2"]);
                if (generalnamechgs.ContainsKey(tacticsInfo.General2))
                    tacticsInfo.General2 = generalnamechgs[tacticsInfo.General2];

                tacticsInfo.MagicUse2 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse2"]);
                tacticsInfo.General3 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General3"]);
                if (generalnamechgs.ContainsKey(tacticsInfo.General3))
                    tacticsInfo.General3 = generalnamechgs[tacticsInfo.General3];

                tacticsInfo.MagicUse3 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse3"]);
                tacticsInfo.General4 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General4"]);
                if (generalnamechgs.ContainsKey(tacticsInfo.General4))
                    tacticsInfo.General4 = generalnamechgs[tacticsInfo.General4];

                tacticsInfo.MagicUse4 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse4"]);
                tacticsInfo.General5 = HTBaseFunc.NullToStr(dtTactics.Rows[i]["General5"]);
                if (generalnamechgs.ContainsKey(tacticsInfo.General5))
                    tacticsInfo.General5 = generalnamechgs[tacticsInfo.General5];

                tacticsInfo.MagicUse5 = HTBaseFunc.NullToInt(dtTactics.Rows[i]["MagicUse5"]);

                if (emperor != null)
                {
                    int cityId = HTBaseFunc.NullToInt(dtTactics.Rows[i]["CityID"]);
                    if (!cityidchgs.ContainsKey(cityId))
                        continue;
                    cityId = cityidchgs[cityId];

                    if (city == null || cityId != city.CityID)
                        city = emperor.GetCity(cityId);
                    if (city != null)
                        city.AddDefenceTactics(tacticsInfo);
                }
            }
        }

        /// <summary>
        /// Imports cumulate effects. For UseType 1 the Target is read as a general name and
        /// translated through the name map. Targets of other use types are copied unchanged.
        /// </summary>
        public void ReadPlayerCumulateEffectInfoForMergeServer(DataTable dtEffect, EmperorInfo emperor, Dictionary<string, string> generalnamechgs)
        {
            for (int i = 0; i < dtEffect.Rows.Count; i++)
            {
                PlayerCumulateEffectInfo effect = new PlayerCumulateEffectInfo();

                effect.GroupID = HTBaseFunc.NullToInt(dtEffect.Rows[i]["GroupID"]);
                effect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(effect.GroupID);
                effect.ExpireTime = HTBaseFunc.NullToDateTime(dtEffect.Rows[i]["ExpireTime"]);
                effect.UseType = HTBaseFunc.NullToInt(dtEffect.Rows[i]["UseType"]);
                effect.Target = HTBaseFunc.NullToStr(dtEffect.Rows[i]["Target"]);

                if (effect.UseType == 1)
                {
                    if (generalnamechgs.ContainsKey(effect.Target))
                        effect.Target = generalnamechgs[effect.Target];
                }

                if (emperor != null)
                    emperor.AddCumulateEffect(effect);
            }
        }

        /// <summary>
        /// Imports research. A ResearchCityID found in the city map is translated to the new id.
        /// Any technology still being researched is finished on import: its level rises by one, its
        /// status becomes Normal and its research city is cleared. For example, level 4 researching
        /// becomes level 5, Normal, city 0.
        /// </summary>
        public void ReadEmperorTechnologyForMergeServer(DataTable dtTechnology, EmperorInfo emperor, Dictionary<int, int> cityidchgs)
        {
            for (int i = 0; i < dtTechnology.Rows.Count; i++)
            {
                EmperorTechnologyInfo technology = new EmperorTechnologyInfo();

                int namedID = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["NamedID"]);
                technology.TechnologyItem = TechnologyInfoManager.Instance.GetTechnology((EnumNamed)namedID);
                technology.Level = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["Level"]);
                technology.ResearchStatus = (EnumResearchStatus)HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchStatus"]);
                technology.ResearchStartTime = HTBaseFunc.NullToDateTime(dtTechnology.Rows[i]["ResearchStartTime"]);
                technology.ResearchSpend = new TimeSpendInfo();
                technology.ResearchSpend.Day = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchSpendDay"]);
                technology.ResearchSpend.Hour = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchSpendHour"]);
                technology.ResearchSpend.Minute = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchSpendMinute"]);
                technology.ResearchSpend.Second = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchSpendSecond"]);
                technology.ResearchCityID = HTBaseFunc.NullToInt(dtTechnology.Rows[i]["ResearchCityID"]);

                if (cityidchgs.ContainsKey(technology.ResearchCityID))
                    technology.ResearchCityID = cityidchgs[technology.ResearchCityID];

                // Runs after the city translation, so a finished research ends with city 0
                // whatever its translated id was.
                if (technology.ResearchStatus == EnumResearchStatus.Researching)
                {
                    technology.Level += 1;
                    technology.ResearchStatus = EnumResearchStatus.Normal;
                    technology.ResearchCityID = 0;
                }


                if (emperor != null)
                    emperor.AddTechnology(technology);
            }
        }

        /// <summary>
        /// Copies bag goods rows into the player, resolving each goods definition by id. Counts are
        /// taken as stored and are not merged with goods the player already holds in this method.
        /// </summary>
        public void ReadPlayerBagGoodsInfoForMergeServer(DataTable dtBag,PlayerInfo player)
        {

        
            for (int i = 0; i < dtBag.Rows.Count; i++)
            {
                PlayerBagGoodsInfo info = new PlayerBagGoodsInfo();

                info.GoodsID = HTBaseFunc.NullToInt(dtBag.Rows[i]["GoodsID"]);
                info.Goods = GoodsManager.Instance.GetGoods(info.GoodsID);
                info.Num = HTBaseFunc.NullToInt(dtBag.Rows[i]["Num"]);
                info.GiftCertificateBuyNum = HTBaseFunc.NullToInt(dtBag.Rows[i]["GiftCertificateBuyNum"]);

                player.AddBagGoods(info);
            }


            
        }

       public void ReadPlayerBagEquipInfoForMergeServer(DataTable dtBag,PlayerInfo player)
       {


           for (int i = 0; i < dtBag.Rows.Count; i++)
           {
               PlayerBagEquipInfo info = new PlayerBagEquipInfo();

               // As with general equipment, the stored id is replaced below by the hash code of a
               // composed string. Here the string is the UserID, the GoodsID, the marker BagEquip,
               // the row index and the current server time, so bag and general equipment with the
               // same row index still hash different strings.
               info.EquipUniqueID = HTBaseFunc.NullToInt(dtBag.Rows[i]["EquipUniqueID"]);
               info.GoodsID = HTBaseFunc.NullToInt(dtBag.Rows[i]["GoodsID"]);
               info.Goods = GoodsManager.Instance.GetGoods(info.GoodsID);
               info.ForgeLevel = HTBaseFunc.NullToInt(dtBag.Rows[i]["ForgeLevel"]);
               info.Endure = HTBaseFunc.NullToInt(dtBag.Rows[i]["Endure"]);
               info.CurrMaxEndure = HTBaseFunc.NullToInt(dtBag.Rows[i]["CurrMaxEndure"]);
               // GiftCertificateOpen is true only for the stored value 1, while isTie is true for
               // any non-zero value.
               info.GiftCertificateOpen = HTBaseFunc.NullToInt(dtBag.Rows[i]["GiftCertificateOpen"]) == 1;
               info.HoleGem1 = HTBaseFunc.NullToInt(dtBag.Rows[i]["HoleGem1"]);
               info.HoleGem2 = HTBaseFunc.NullToInt(dtBag.Rows[i]["HoleGem2"]);
               info.HoleGem3 = HTBaseFunc.NullToInt(dtBag.Rows[i]["HoleGem3"]);
               info.isTie = HTBaseFunc.NullToInt(dtBag.Rows[i]["isTie"]) == 0 ? false : true;
               //有一个新生成唯一ID的过程
               info.EquipUniqueID = (player.UserID.ToString() + "-" + info.GoodsID.ToString() + "-BagEquip-" + i.ToString() + "-" + FengShenNetwork.Instance.GetTime().ToString("yyyyMMddHHmmssfff")).GetHashCode();

               player.AddBagEquip(info);
           }
       
       }

       /// <summary>
       /// Maps the first guild row onto a Guild and replaces every list, and the asset, with empty
       /// instances. The member, asset, skill and goods readers fill them afterwards. It returns
       /// null for a null or empty table.
       /// </summary>
       public Guild ReadGuildForMergeServer(DataTable dtGuild)
       {
           if (dtGuild != null && dtGuild.Rows.Count >0)
           {
               Guild guild = DataMapping.RowMapping<Guild>(dtGuild.Rows[0]);
               guild.Friends = new List<GuildLite>();
               guild.Neutrals = new List<GuildLite>();
               guild.Enemies = new List<GuildLite>();
               guild.Members = new List<Member>();
               guild.Log = new List<GuildLog>();
               guild.Audits = new List<AuditItem>();
               guild.Invites = new List<InviteItem>();
               guild.Reports = new List<GuildReport>();
               guild.Asset = new GuildAsset();
               guild.HRLog = new List<GuildHRLog>();
               guild.IncomeManifest = new List<GuildManifest>();
               guild.PayoutManifest = new List<GuildManifest>();
               guild.Skills = new List<GuildSkill>();
               return guild;
           }
           return null;
       }

       /// <summary>
       /// Appends one Member per row to guild.Members, which ReadGuildForMergeServer must have
       /// created. Each member starts with zero contribution cost, gold and money and empty history
       /// and skill lists. A null table or guild does nothing.
       /// </summary>
       public void ReadGuildMemberForMergeServer(DataTable dtGuildMember, Guild guild)
       {
           if (dtGuildMember != null && guild != null)
           {
               foreach (DataRow dr in dtGuildMember.Rows)
               {
                   Member member = DataMapping.RowMapping<Member>(dr);
                   member.Contributor = new GuildContributor();
                   member.Contributor.Cost = 0;
                   member.Contributor.Gold = 0;
                   member.Contributor.Money = 0;
                   member.ContributorHistory = new List<GuildContributorHistory>();
                   member.Skills = new List<MemberSkill>();
                   guild.Members.Add(member);
               }
           }
       }

       /// <summary>
       /// Replaces the empty asset created by ReadGuildForMergeServer with the first asset row when
       /// one exists; otherwise the empty asset stays.
       /// </summary>
       public void ReadGuildAssetForMergeServer(DataTable dtGuildAsset, Guild guild)
       {
           if (dtGuildAsset != null && dtGuildAsset.Rows.Count > 0 && guild != null)
           {
               guild.Asset = DataMapping.RowMapping<GuildAsset>(dtGuildAsset.Rows[0]);
           }
       }

       /// <summary>
       /// Appends every skill row to guild.Skills. It adds to what is already there, so calling it
       /// twice duplicates the skills.
       /// </summary>
       public void ReadGuildSkillForMergeServer(DataTable dtGuildSkill, Guild guild)
       {
           if (dtGuildSkill != null && guild != null)
           {
               foreach (DataRow dr in dtGuildSkill.Rows)
               {
                   guild.Skills.Add(DataMapping.RowMapping<GuildSkill>(dr));
               }
           }
       }

       /// <summary>
       /// Returns the guild's soldier rows as a list and also adds each one to the GuildPointInfo
       /// registered for guild.Id. The point info is looked up once before the loop, and each row
       /// is added to it.
       /// </summary>
       public List<GuildSoldierInfo> ReadGuildSoldierForMergeServer(DataTable dtGuildSoldier, Guild guild)
       {
            List<GuildSoldierInfo> lstGuildSoldier = new List<GuildSoldierInfo>();
            if (dtGuildSoldier != null && guild != null)
            {
                // The point info is dereferenced for every row, so a guild without a registered
                // GuildPointInfo fails on the first soldier row; an empty table never reaches that
                // point.
                GuildPointInfo guildPointInfo = GuildPointManager.Instance.GetGuildPointInfo(guild.Id);
                for (int i = 0; i < dtGuildSoldier.Rows.Count; i++)
                {
                    GuildSoldierInfo guildSoldierInfo = new GuildSoldierInfo();
                    guildSoldierInfo.GuildID = HTBaseFunc.NullToInt(dtGuildSoldier.Rows[i]["GuildID"]);
                    guildSoldierInfo.SoldierID = HTBaseFunc.NullToInt(dtGuildSoldier.Rows[i]["SoldierID"]);
                    guildSoldierInfo.Num = HTBaseFunc.NullToInt(dtGuildSoldier.Rows[i]["Num"]);
                    lstGuildSoldier.Add(guildSoldierInfo);

                    guildPointInfo.AddGuildSoldierInfo(guildSoldierInfo);
                }
            }

            return lstGuildSoldier;
       }

       /// <summary>
       /// Stores each goods row in guild.GoodsBag under its GoodsID.
       /// </summary>
       public void ReadGuildTakeGoodsForMergeServer(DataTable dtGuildGoods, Guild guild)
       {
           if (dtGuildGoods != null && guild != null)
           {
               foreach (DataRow dr in dtGuildGoods.Rows)
               {
                   int goodsID = HTBaseFunc.NullToInt(dr["GoodsID"]);
                   guild.GoodsBag.Add(goodsID, DataMapping.RowMapping<GuildGoods>(dr));
               }
           }
       }

       /// <summary>
       /// Maps each system mail row and readdresses it to the importing emperor's current name,
       /// because the receiver name on the source server may differ. A null table or emperor gives
       /// an empty list.
       /// </summary>
       public List<Game.SystemLetter> ReadSystemMailForMergeServer(DataTable dtSysMail, EmperorInfo emperor)
       {
           List<Game.SystemLetter> lstSystemLetter = new List<Game.SystemLetter>();
           if (dtSysMail != null && emperor != null)
           {
               foreach (DataRow dr in dtSysMail.Rows)
               {
                   Game.SystemLetter systemLetter = DataMapping.RowMapping<Game.SystemLetter>(dr);
                   systemLetter.Receiver = emperor.EmperorName;
                   lstSystemLetter.Add(systemLetter);
               }
           }
           return lstSystemLetter;
       }

       /// <summary>
       /// Copies operation records as stored. Each record is marked unsaved so whatever persists
       /// the returned list writes it out. A null table gives an empty list.
       /// </summary>
       public List<OperateInfo> ReadPlayerOperateForMergeServer(DataTable dtPlayerOperate)
       {
           List<OperateInfo> lstPlayerOperate = new List<OperateInfo>();
           if (dtPlayerOperate != null)
           {
               for (int i = 0; i < dtPlayerOperate.Rows.Count; i++)
               {
                   OperateInfo operateInfo = new OperateInfo();
                   operateInfo.UserID = HTBaseFunc.NullToInt(dtPlayerOperate.Rows[i]["UserID"]);
                   operateInfo.Data = HTBaseFunc.NullToStr(dtPlayerOperate.Rows[i]["Data"]);
                   operateInfo.OperateClass = HTBaseFunc.NullToStr(dtPlayerOperate.Rows[i]["OperateClass"]);
                   operateInfo.OperateID = HTBaseFunc.NullToStr(dtPlayerOperate.Rows[i]["OperateID"]);
                   operateInfo.OperateTime = HTBaseFunc.NullToDateTime(dtPlayerOperate.Rows[i]["OperateTime"]);
                   operateInfo.Saved = false;

                   lstPlayerOperate.Add(operateInfo);
               }
           }
           return lstPlayerOperate;
       }
        

        #endregion

    }
}
