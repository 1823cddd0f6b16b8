/*
 * Loads reward-chest configuration rows from DataTables into in-memory lookup tables for two fight
 * modes, and answers lookups by config class and level. Each manager is a single shared instance.
 * Its Init reads every row, parses up to ten RdmInfo cells into GoodsChestRdmInfo entries resolved
 * against GoodsChestListInfoManager, and passes the finished record to AddItem, which files it in
 * nested dictionaries. The field manager keys records by CfgClass then FieldLevel, and the Elfland
 * manager adds ElflandFloor as a third key. GetNormalItem uses config class 1 when isWeekEnd is
 * set and class 1 exists, otherwise class 0; GetSpecialItem takes the class directly. Chest lists
 * are resolved during Init, so GoodsChestListInfoManager has to hold its data before either Init
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 战场得宝箱信息管理器
    /// </summary>
    public class FieldFightGetGoodsCfgInfoManager
    {
        /// <summary>
        /// The single shared instance: Init fills its tables and every lookup reads them, so all
        /// callers see the same data.
        /// </summary>
        public static FieldFightGetGoodsCfgInfoManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Builds one FieldFightGetGoodsCfgInfo per row and stores it through AddItem. A null table
        /// logs an error and returns false, while a table with zero rows returns true and adds
        /// nothing. _cfgList is not cleared first, so a second call merges into what is already
        /// stored, and a row with the same CfgClass and FieldLevel as a stored one replaces it.
        /// </summary>
        public bool Init(DataTable dt)
        {
            if (dt != null)
            {
                // Rows are processed in table order, and AddItem overwrites by key, so the last
                // row for a given CfgClass and FieldLevel pair is the one kept.
                for (int rows = 0; rows < dt.Rows.Count; rows++)
                {
                    // A new record per row; it is stored even when none of its RdmInfo cells
                    // produce an entry and its GoodsChestRdmList stays empty.
                    FieldFightGetGoodsCfgInfo info = new FieldFightGetGoodsCfgInfo();

                    // CfgClass selects the top-level table, and 0 and 1 are the classes
                    // GetNormalItem looks for; FieldLevel is the key inside that table.
                    info.CfgClass = HTBaseFunc.NullToInt(dt.Rows[rows]["CfgClass"]);
                    info.FieldLevel = HTBaseFunc.NullToInt(dt.Rows[rows]["FieldLevel"]);
                    info.RandBaseNum = HTBaseFunc.NullToInt(dt.Rows[rows]["RandBaseNum"]);
                    info.OpenMinNum = HTBaseFunc.NullToInt(dt.Rows[rows]["OpenMinNum"]);
                    info.OpenMaxNum = HTBaseFunc.NullToInt(dt.Rows[rows]["OpenMaxNum"]);

                    // A fresh list per row, filled from columns RdmInfo1 to RdmInfo10 in that
                    // order. A blank or unresolved cell adds nothing, so list positions do not
                    // follow column numbers: if only RdmInfo2 and RdmInfo5 hold valid entries,
                    // they end up at indexes 0 and 1.
                    info.GoodsChestRdmList = new List<GoodsChestRdmInfo>();
                    string strRdminfo;
                    GoodsChestRdmInfo tmpItem;
                    // The cell is trimmed first, so a cell holding only spaces counts as blank and
                    // is skipped.
                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo1"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        // The cell has the form ListID=StartRate,EndRate. The part before the
                        // equals sign is parsed first because it decides whether the rest is read
                        // at all.
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        // The chest list is looked up now and kept on the entry. If
                        // GoodsChestListInfoManager has no list for this ListID, the whole entry
                        // is dropped and nothing is logged.
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            // strRdminfo is overwritten with the text after the equals sign, which
                            // is why ListID had to be read first. Worked example: the cell
                            // 12=0,300 gives ListID 12, then the remainder 0,300 gives StartRate 0
                            // and EndRate 300.
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    // Same parse as RdmInfo1. strRdminfo is reassigned from the next column, so
                    // the shortened value from the previous cell does not carry over.
                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo2"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo3"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo4"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo5"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo6"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo7"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo8"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo9"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    // Last of the ten columns, so a row carries at most ten chest entries.
                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo10"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    // AddItem returns true on every path shown, so Init returns false only for a
                    // null table. An early return here would leave the rows already added stored
                    // and the rest unread.
                    if (AddItem(info) == false)
                    {
                        SvLogger.Error("FieldFightGetGoodsCfgInfoManager Init Fail : Info define error, FieldLevel = {0}.", info.FieldLevel);
                        return false;
                    }
                }

                // Reached after every row has been stored; also returned for a table with no rows.
                return true;
            }
            else
            {
                // This branch runs only for a null table; a table with zero rows takes the loop
                // path and succeeds.
                SvLogger.Error("FieldFightGetGoodsCfgInfoManager Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }

        /// <summary>
        /// Files info under _cfgList[CfgClass][FieldLevel] and creates the inner dictionary the
        /// first time a class appears. Storing through the indexer means a duplicate key replaces
        /// the earlier record rather than throwing, as Add would.
        /// </summary>
        public bool AddItem(FieldFightGetGoodsCfgInfo info)
        {
            Dictionary<int, FieldFightGetGoodsCfgInfo> cfgLevel = null;
            if (_cfgList.ContainsKey(info.CfgClass))
                cfgLevel = _cfgList[info.CfgClass];
            else
            {
                // The new inner dictionary is registered in _cfgList before it is filled, so the
                // insert below lands in the stored table.
                cfgLevel = new Dictionary<int, FieldFightGetGoodsCfgInfo>();
                _cfgList[info.CfgClass] = cfgLevel;
            }

            cfgLevel[info.FieldLevel] = info;
            return true; 
        }

        /// <summary>
        /// Exact lookup by config class and field level, with no fallback: a missing class or level
        /// returns null. Example: GetSpecialItem(2, 10) with class 2 loaded but without level 10
        /// returns null.
        /// </summary>
        public FieldFightGetGoodsCfgInfo GetSpecialItem(int cfgClass, int fieldLevel)
        {
            Dictionary<int, FieldFightGetGoodsCfgInfo> cfgLevel = null;
            if (_cfgList.ContainsKey(cfgClass))
                cfgLevel = _cfgList[cfgClass];
            // cfgLevel stays null when the class is unknown, and this null test covers that case
            // before the level is checked.
            if (cfgLevel != null && cfgLevel.ContainsKey(fieldLevel))
                return cfgLevel[fieldLevel];
            else
                return null;
        }
        /// <summary>
        /// 区分平时和周末的物品
        /// </summary>
        public FieldFightGetGoodsCfgInfo GetNormalItem(int fieldLevel,bool isWeekEnd)
        {
            // Picks one class table, then looks up fieldLevel in it. With isWeekEnd set, class 1
            // is tried first and class 0 is used only when class 1 is absent; without it, class 0
            // is used directly.
            Dictionary<int, FieldFightGetGoodsCfgInfo> cfgLevel = null;
            if (isWeekEnd)
                _cfgList.TryGetValue(1, out cfgLevel);
            // The fallback depends on whether the class is present, not the level. Example: with
            // isWeekEnd true and class 1 holding levels 1 to 5, fieldLevel 8 returns null even if
            // class 0 has level 8.
            if (cfgLevel == null)
                _cfgList.TryGetValue(0, out cfgLevel);
            if (cfgLevel != null && cfgLevel.ContainsKey(fieldLevel))
                return cfgLevel[fieldLevel];
            else
                return null;
        }

        /// <summary>
        /// Outer key CfgClass, inner key FieldLevel; written only through AddItem and read by both
        /// lookups.
        /// </summary>
        Dictionary<int, Dictionary<int, FieldFightGetGoodsCfgInfo>> _cfgList = new Dictionary<int, Dictionary<int, FieldFightGetGoodsCfgInfo>>();

        /// <summary>
        /// Created when the type is initialised, so Instance never returns null.
        /// </summary>
        private static FieldFightGetGoodsCfgInfoManager _instance = new  FieldFightGetGoodsCfgInfoManager();
    }

    /// <summary>
    /// 妖界得宝箱信息管理器
    /// </summary>
    public class ElflandFightGetGoodsCfgInfoManager
    {
        /// <summary>
        /// The shared instance, in the same pattern as the field manager above.
        /// </summary>
        public static ElflandFightGetGoodsCfgInfoManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Same row parsing as the field manager, with ElflandLevel and ElflandFloor read instead
        /// of FieldLevel. A null table logs and returns false, and an empty table returns true.
        /// Existing entries are kept, and entries with matching keys are overwritten.
        /// </summary>
        public bool Init(DataTable dt)
        {
            if (dt != null)
            {
                for (int rows = 0; rows < dt.Rows.Count; rows++)
                {
                    ElflandFightGetGoodsCfgInfo info = new ElflandFightGetGoodsCfgInfo();

                    info.CfgClass = HTBaseFunc.NullToInt(dt.Rows[rows]["CfgClass"]);
                    // ElflandLevel and ElflandFloor become the second and third keys. A floor of 0
                    // also serves as the level-wide default that both lookups fall back to.
                    info.ElflandLevel = HTBaseFunc.NullToInt(dt.Rows[rows]["ElflandLevel"]);
                    info.ElflandFloor = HTBaseFunc.NullToInt(dt.Rows[rows]["ElflandFloor"]);
                    info.RandBaseNum = HTBaseFunc.NullToInt(dt.Rows[rows]["RandBaseNum"]);
                    info.OpenMinNum = HTBaseFunc.NullToInt(dt.Rows[rows]["OpenMinNum"]);
                    info.OpenMaxNum = HTBaseFunc.NullToInt(dt.Rows[rows]["OpenMaxNum"]);

                    // The ten optional RdmInfo cells use the form ListID=StartRate,EndRate. Blank
                    // cells and unknown chest lists are skipped, so the list is compacted in
                    // column order.
                    info.GoodsChestRdmList = new List<GoodsChestRdmInfo>();
                    string strRdminfo;
                    GoodsChestRdmInfo tmpItem;
                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo1"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        // Chest lists are resolved here, so GoodsChestListInfoManager must already
                        // be loaded, or the entry is lost without a log.
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            // strRdminfo is cut down to the rate part only after ListID has been
                            // read from the full cell.
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo2"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo3"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo4"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo5"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo6"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo7"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo8"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo9"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    strRdminfo = HTBaseFunc.NullToStr(dt.Rows[rows]["RdmInfo10"]).Trim();
                    if(strRdminfo != "")
                    {
                        tmpItem = new GoodsChestRdmInfo();
                        tmpItem.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, "=", 0));
                        tmpItem.ChestList = GoodsChestListInfoManager.Instance.GetItem(tmpItem.ListID);
                        if(tmpItem.ChestList != null)
                        {
                            strRdminfo = HTBaseFunc.DepartStr(strRdminfo, "=", 1);
                            tmpItem.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 0));
                            tmpItem.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strRdminfo, ",", 1));
                            info.GoodsChestRdmList.Add(tmpItem);
                        }
                    }

                    // AddItem returns true on every path shown. The message reports only
                    // ElflandLevel, not the floor or class of the row.
                    if (AddItem(info) == false)
                    {
                        SvLogger.Error("ElflandFightGetGoodsCfgInfoManager Init Fail : Info define error, ElflandLevel = {0}.", info.ElflandLevel);
                        return false;
                    }
                }

                return true;
            }
            else
            {
                SvLogger.Error("ElflandFightGetGoodsCfgInfoManager Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }

        /// <summary>
        /// Files info under _cfgList[CfgClass][ElflandLevel][ElflandFloor] and creates each missing
        /// dictionary on the way down. A repeated triple of keys replaces the earlier record.
        /// </summary>
        public bool AddItem(ElflandFightGetGoodsCfgInfo info)
        {
            Dictionary<int, Dictionary<int, ElflandFightGetGoodsCfgInfo>> cfgLevel = null;
            if (_cfgList.ContainsKey(info.CfgClass))
                cfgLevel = _cfgList[info.CfgClass];
            else
            {
                cfgLevel = new Dictionary<int, Dictionary<int, ElflandFightGetGoodsCfgInfo>>();
                _cfgList[info.CfgClass] = cfgLevel;
            }

            // The floor dictionary is fetched or created and registered under the level before the
            // record is stored, so the stored tree holds the new entry.
            Dictionary<int, ElflandFightGetGoodsCfgInfo> cfgFloor = null;
            if (cfgLevel.ContainsKey(info.ElflandLevel))
                cfgFloor = cfgLevel[info.ElflandLevel];
            else
            {
                cfgFloor = new Dictionary<int, ElflandFightGetGoodsCfgInfo>();
                cfgLevel[info.ElflandLevel] = cfgFloor;
            }

            // Floor 0 is stored like any other floor; its role as a default appears only in the
            // lookups.
            cfgFloor[info.ElflandFloor] = info;               
            return true; 
        }

        /// <summary>
        /// 区分平时和周末的物品
        /// </summary>
        public ElflandFightGetGoodsCfgInfo GetNormalItem(int elflandLevel, int elflandFloor, bool isWeekEnd)
        {
            // Resolves in three steps: the class (1 when isWeekEnd is set and class 1 exists, else
            // 0), then the level, then the floor. A missing floor is replaced by floor 0 of the
            // same level.
            Dictionary<int, Dictionary<int, ElflandFightGetGoodsCfgInfo>> cfgLevel = null;
            if (isWeekEnd)
                _cfgList.TryGetValue(1, out cfgLevel);
            // As in the field version, class 0 is used only when class 1 is absent as a whole, not
            // when class 1 lacks the level.
            if (cfgLevel == null)
                _cfgList.TryGetValue(0, out cfgLevel);
            if (cfgLevel != null && cfgLevel.ContainsKey(elflandLevel))
            {
                Dictionary<int, ElflandFightGetGoodsCfgInfo> cfgFloor = cfgLevel[elflandLevel];
                // Example: if level 3 holds floors 0 and 2, floor 2 returns its own record and
                // floor 7 returns the floor 0 record. Without a floor 0, floor 7 would give null.
                // A missing level has no fallback.
                if (cfgFloor != null)
                    if (cfgFloor.ContainsKey(elflandFloor))
                        return cfgFloor[elflandFloor];
                    else if (cfgFloor.ContainsKey(0))
                        return cfgFloor[0];
                    else
                        return null;
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Exact class, then level, then floor, with the same floor 0 default as GetNormalItem;
        /// there is no fallback between classes.
        /// </summary>
        public ElflandFightGetGoodsCfgInfo GetSpecialItem(int cfgClass, int elflandLevel, int elflandFloor)
        {          
            Dictionary<int, Dictionary<int, ElflandFightGetGoodsCfgInfo>> cfgLevel = null;
            if (_cfgList.ContainsKey(cfgClass))
                cfgLevel = _cfgList[cfgClass];
            // cfgLevel is null when cfgClass is unknown, which the first test here catches before
            // the level is checked.
            if (cfgLevel != null && cfgLevel.ContainsKey(elflandLevel))
            {
                Dictionary<int, ElflandFightGetGoodsCfgInfo> cfgFloor =  cfgLevel[elflandLevel];
                if (cfgFloor != null)
                    if (cfgFloor.ContainsKey(elflandFloor))
                        return cfgFloor[elflandFloor];
                    else if (cfgFloor.ContainsKey(0))
                        return cfgFloor[0];
                    else
                        return null;
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Three-level map from CfgClass to ElflandLevel to ElflandFloor, ending in the record;
        /// filled only by AddItem.
        /// </summary>
        Dictionary<int, Dictionary<int, Dictionary<int, ElflandFightGetGoodsCfgInfo>>> _cfgList =
            new Dictionary<int, Dictionary<int, Dictionary<int, ElflandFightGetGoodsCfgInfo>>>();

        /// <summary>
        /// Created when the type is initialised, so Instance never returns null.
        /// </summary>
        private static ElflandFightGetGoodsCfgInfoManager _instance = new ElflandFightGetGoodsCfgInfoManager();
    }
}
