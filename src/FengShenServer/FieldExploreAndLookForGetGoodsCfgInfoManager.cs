/*
 * Loads a DataTable of FieldFightGetGoodsCfgInfo rows into a two-level lookup keyed by class and
 * field level, and answers both exact lookups and weekday/weekend lookups. Init reads the scalar
 * columns of each row and turns up to thirteen RdmInfo slot cells into GoodsChestRdmInfo entries,
 * resolving their chest lists at load time through GoodsChestListInfoManager. It then passes the
 * record to AddItem, which writes it into _cfgList on the single static instance. GetSpecialItem
 * reads one class exactly, while GetNormalItem prefers class 1 on weekends and otherwise uses
 * class 0. Chest lists must already be loaded when Init runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ServerUtility;

/************************************************************************/
/*                     FieldExploreAndLookForGetGoodsCfgInfo            */
/************************************************************************/

namespace FengShenServer
{
    /// <summary>
    /// State lives in _cfgList on one static instance. No member removes entries, so a repeated
    /// Init merges with earlier data and overwrites matching keys.
    /// </summary>
    public class FieldExploreAndLookForGetGoodsCfgInfoManager
    {
        /// <summary>
        /// Two levels: CfgClass maps to a dictionary keyed by FieldLevel. Class keys 0 and 1 carry
        /// extra meaning in GetNormalItem, which treats 1 as the weekend table and 0 as the
        /// default.
        /// </summary>
        private Dictionary<int, Dictionary<int, FieldFightGetGoodsCfgInfo>> _cfgList =
            new Dictionary<int, Dictionary<int, FieldFightGetGoodsCfgInfo>>();
        /// <summary>
        /// Eagerly created by the static initializer; Instance always returns this same object.
        /// </summary>
        private static FieldExploreAndLookForGetGoodsCfgInfoManager _instance = new FieldExploreAndLookForGetGoodsCfgInfoManager();

        public static FieldExploreAndLookForGetGoodsCfgInfoManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Returns false for a null table or when AddItem rejects a row, and rows already stored
        /// are kept. A table with zero rows returns true.
        /// </summary>
        public bool Init(DataTable dt)
        {
            if (dt != null)
            {
                // Rows are handled in table order, so a later row with the same CfgClass and
                // FieldLevel replaces an earlier one.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    FieldFightGetGoodsCfgInfo info = new FieldFightGetGoodsCfgInfo();
                    // CfgClass and FieldLevel are the lookup keys; the remaining three integers
                    // are copied onto the record unchanged.
                    info.CfgClass = HTBaseFunc.NullToInt(dt.Rows[i]["CfgClass"]);
                    info.FieldLevel = HTBaseFunc.NullToInt(dt.Rows[i]["FieldLevel"]);
                    info.RandBaseNum = HTBaseFunc.NullToInt(dt.Rows[i]["RandBaseNum"]);
                    info.OpenMinNum = HTBaseFunc.NullToInt(dt.Rows[i]["OpenMinNum"]);
                    info.OpenMaxNum = HTBaseFunc.NullToInt(dt.Rows[i]["OpenMaxNum"]);

                    // Created for every row so the record's list is never null, even when all
                    // thirteen slot cells are blank.
                    info.GoodsChestRdmList = new List<GoodsChestRdmInfo>();

                    // A cell that is empty after trimming means the slot is unused, and it is
                    // skipped.
                    string strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo1"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        // Cells follow the form id=start,end. The piece DepartStr picks with '='
                        // and index 0 is ListID, and the piece at index 1 is split at ',' into
                        // StartRate and EndRate. So a cell shaped like 12=0,500 gives ListID 12,
                        // StartRate 0 and EndRate 500.
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        // The chest list is looked up at load, so GoodsChestListInfoManager must
                        // be initialised before this Init for any slot to be kept.
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        // An id that does not resolve silently drops only this slot; the row
                        // itself is still filed.
                        if (subInfo1.ChestList != null)
                        {
                            // strInfo now holds just the text after '=', which the two rate reads
                            // below split at ','.
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            // Entries are appended in column order with dropped slots skipped, so
                            // list positions shift: with RdmInfo1 blank, RdmInfo2's entry is at
                            // index 0.
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    // Slots 2 to 13 repeat the same steps, each reading its own column into
                    // strInfo afresh, so one bad slot never affects another.
                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo2"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo3"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo4"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo5"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo6"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo7"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo8"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo9"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo10"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    // RdmInfo11 to RdmInfo13 are read only by this loader; the mountain-floor
                    // loader stops at ten slot columns.
                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo11"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo12"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    // RdmInfo13 is the last slot column, so a row yields at most thirteen chest
                    // entries.
                    strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo13"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        if (subInfo1.ChestList != null)
                        {
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    // Filing happens after all slots are parsed. A false result here stops Init at
                    // this row and keeps the rows already stored.
                    if (!AddItem(info))
                    {
                        SvLogger.Error("FieldFightGetGoodsCfgInfoManager Init Fail : Info define error, FieldLevel = {0}.", info.FieldLevel);
                        return false;
                    }
                }

                // Reached when every row has been filed, including for a table with no rows.
                return true;
            }

            // Reached only when dt is null; _cfgList is left untouched.
            SvLogger.Error("FieldFightGetGoodsCfgInfoManager Init Fail : Cannot init with empty datatable.");
            return false;
        }

        /// <summary>
        /// Gets or creates the FieldLevel dictionary for the record's class, then stores the record
        /// under its FieldLevel, replacing any earlier record with the same pair. Returns true
        /// after storing.
        /// </summary>
        public bool AddItem(FieldFightGetGoodsCfgInfo info)
        {
            Dictionary<int, FieldFightGetGoodsCfgInfo> dic = null;
            if (_cfgList.ContainsKey(info.CfgClass))
                dic = _cfgList[info.CfgClass];
            else
            {
                dic = new Dictionary<int, FieldFightGetGoodsCfgInfo>();
                // The new class dictionary is stored before the record is added to it, so it is
                // already in _cfgList when the first record of a class is written.
                _cfgList[info.CfgClass] = dic;
            }
            dic[info.FieldLevel] = info;
            return true;
        }

        /// <summary>
        /// Exact lookup with no fallback: returns null when the class is unknown or has no entry
        /// for fieldLevel.
        /// </summary>
        public FieldFightGetGoodsCfgInfo GetSpecialItem(int cfgClass, int fieldLevel)
        {
            Dictionary<int, FieldFightGetGoodsCfgInfo> dic = null;
            // dic stays null for an unknown class, and the following check turns that into a null
            // result.
            if (_cfgList.ContainsKey(cfgClass))
                dic = _cfgList[cfgClass];

            if (dic != null && dic.ContainsKey(fieldLevel))
                return dic[fieldLevel];
            else
                return null;
        }

        /// <summary>
        /// Picks the class table first, then the level. Weekend calls try class 1 and fall back to
        /// class 0 only when class 1 has no table at all. With isWeekEnd true, class 1 holding
        /// levels 1 to 5 and a call for level 7, the result is null even if class 0 has level 7.
        /// </summary>
        public FieldFightGetGoodsCfgInfo GetNormalItem(int fieldLevel, bool isWeekEnd)
        {
            Dictionary<int, FieldFightGetGoodsCfgInfo> dic = null;
            // TryGetValue sets dic to null when class 1 is missing, and the following check relies
            // on that to reach class 0.
            if (isWeekEnd)
                _cfgList.TryGetValue(1, out dic);
            // Non-weekend calls always arrive here with dic null, so they read class 0.
            if (dic == null)
                _cfgList.TryGetValue(0, out dic);

            // Once a class table is chosen, the level must match exactly; a missing level gives
            // null.
            if (dic != null && dic.ContainsKey(fieldLevel))
                return dic[fieldLevel];
            else
                return null;
        }
    }
}
