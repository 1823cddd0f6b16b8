/*
 * Loads the rows of a DataTable into an in-memory lookup of BuZhouMountainFightGetEquipmentCfgInfo
 * records, which callers then read back by class and floor. Init reads each row's scalar columns.
 * It turns up to ten RdmInfo slot cells into GoodsChestRdmInfo entries, resolving their chest
 * lists at once through GoodsChestListInfoManager, and hands the finished record to AddItem.
 * AddItem files the record in the nested dictionary _cfgList on the single static instance, and
 * GetSpecialItem reads from that same dictionary. The chest-list manager therefore has to be
 * loaded before Init runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ServerUtility;

/************************************************************************/
/*                     	BuZhouMountainFightGetEquipmentCfgInfo                                       */
/************************************************************************/

namespace FengShenServer
{
    /// <summary>
    /// All data enters through Init or AddItem, and nothing in the class removes or clears entries,
    /// so a second Init call merges its rows into what is already stored.
    /// </summary>
    public class BuZhouMountainFightGetEquipmentCfgInfoManager
    {
        /// <summary>
        /// Three levels deep: CfgClass, then buZhouMountainFloor, then buZhouMountainFloor again as
        /// the key of the innermost dictionary. AddItem and GetSpecialItem both walk it in this
        /// order, so any change to the key layout must be made in both methods together.
        /// </summary>
        private Dictionary<int, Dictionary<int, Dictionary<int, BuZhouMountainFightGetEquipmentCfgInfo>>> _cfgList =
            new Dictionary<int, Dictionary<int, Dictionary<int, BuZhouMountainFightGetEquipmentCfgInfo>>>();
        /// <summary>
        /// Created eagerly by the static field initializer, so every caller of Instance shares the
        /// same _cfgList.
        /// </summary>
        private static BuZhouMountainFightGetEquipmentCfgInfoManager _instance = new BuZhouMountainFightGetEquipmentCfgInfoManager();

        public static BuZhouMountainFightGetEquipmentCfgInfoManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Returns false when dt is null or when AddItem rejects a row. Rows stored before a
        /// failing row remain in _cfgList, because nothing is rolled back. A table with zero rows
        /// returns true and stores nothing.
        /// </summary>
        public bool Init(DataTable dt)
        {
            if (dt != null)
            {
                // Rows are processed in table order, so when two rows share the same CfgClass and
                // floor, the later row replaces the earlier one in AddItem.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    BuZhouMountainFightGetEquipmentCfgInfo info = new BuZhouMountainFightGetEquipmentCfgInfo();
                    // CfgClass and the floor are the two keys the record is filed under; the other
                    // three integers are only copied onto the record.
                    info.CfgClass = HTBaseFunc.NullToInt(dt.Rows[i]["CfgClass"]);
                    info.buZhouMountainFloor = HTBaseFunc.NullToInt(dt.Rows[i]["buzhouMountainFloor"]);
                    info.RandBaseNum = HTBaseFunc.NullToInt(dt.Rows[i]["RandBaseNum"]);
                    info.OpenMinNum = HTBaseFunc.NullToInt(dt.Rows[i]["OpenMinNum"]);
                    info.OpenMaxNum = HTBaseFunc.NullToInt(dt.Rows[i]["OpenMaxNum"]);

                    // A fresh list is made for each row, so the record always carries a non-null
                    // GoodsChestRdmList even when every slot cell is blank or unresolved.
                    info.GoodsChestRdmList = new List<GoodsChestRdmInfo>();

                    // Each slot cell is trimmed first, so a cell holding only whitespace counts as
                    // blank and is skipped like an empty one.
                    string strInfo = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo1"]).Trim();
                    if (strInfo != "")
                    {
                        GoodsChestRdmInfo subInfo1 = new GoodsChestRdmInfo();
                        // Slot cells follow the form id=start,end. The piece DepartStr selects
                        // with '=' and index 0 becomes ListID, and the piece with index 1 is cut
                        // again at ',' for the two rates.
                        subInfo1.ListID = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, "=", 0));
                        // The chest list is looked up now, at load time, rather than when the
                        // record is used, so the GoodsChestListInfoManager data must be loaded
                        // before this Init.
                        subInfo1.ChestList = GoodsChestListInfoManager.Instance.GetItem(subInfo1.ListID);
                        // A slot whose id does not resolve is dropped silently: no error is
                        // logged, and the row still loads with its remaining slots.
                        if (subInfo1.ChestList != null)
                        {
                            // strInfo is overwritten with the text after '=' so the two rate
                            // pieces are taken from it; the original cell text is not needed
                            // afterwards.
                            strInfo = HTBaseFunc.DepartStr(strInfo, "=", 1);
                            subInfo1.StartRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 0));
                            subInfo1.EndRate = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(strInfo, ",", 1));
                            // Entries are appended in slot-column order with dropped slots
                            // skipped, so the list index does not match the column number once a
                            // slot is missing. For example, a blank RdmInfo1 and a filled RdmInfo2
                            // put slot 2 at index 0.
                            info.GoodsChestRdmList.Add(subInfo1);
                        }
                    }

                    // Slots 2 through 10 repeat the slot 1 steps on their own column. They are
                    // independent, so a blank or unresolved slot does not stop later ones from
                    // loading.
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

                    // strInfo is reassigned from the new column, so no text carries over from the
                    // previous slot.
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

                    // RdmInfo10 is the last slot column read, which caps GoodsChestRdmList at ten
                    // entries per row.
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

                    // A row is filed only after all its slots are parsed. A false result aborts
                    // Init at this row and leaves earlier rows stored.
                    if (!AddItem(info))
                    {
                        SvLogger.Error("BuZhouMountainFightGetEquipmentCfgInfoManager Init Fail : Info define error, BuZhouMountainFloor = {0}.", info.buZhouMountainFloor);
                        return false;
                    }
                }

                // Reached after every row has been filed, including when the table has no rows.
                return true;
            }

            // Only a null table reaches this path; it logs an error and reports failure without
            // touching _cfgList.
            SvLogger.Error("ElflandFightGetGoodsCfgInfoManager Init Fail : Cannot init with empty datatable.");
            return false;
        }

        /// <summary>
        /// Files the record under CfgClass and then floor, creating any missing inner dictionaries
        /// on the way, and returns true once the record is stored.
        /// </summary>
        public bool AddItem(BuZhouMountainFightGetEquipmentCfgInfo info)
        {
            Dictionary<int, Dictionary<int, BuZhouMountainFightGetEquipmentCfgInfo>> dicCfg = null;
            // Get-or-create for the class level: a new class gets an empty floor dictionary, which
            // is stored in _cfgList before it is filled.
            if (_cfgList.ContainsKey(info.CfgClass))
                dicCfg = _cfgList[info.CfgClass];
            else
            {
                dicCfg = new Dictionary<int, Dictionary<int, BuZhouMountainFightGetEquipmentCfgInfo>>();
                _cfgList[info.CfgClass] = dicCfg;
            }
            Dictionary<int, BuZhouMountainFightGetEquipmentCfgInfo> dic = null;
            if (dicCfg.ContainsKey(info.buZhouMountainFloor))
                dic = dicCfg[info.buZhouMountainFloor];
            else
            {
                dic = new Dictionary<int, BuZhouMountainFightGetEquipmentCfgInfo>();
                dicCfg[info.buZhouMountainFloor] = dic;
            }
            // The innermost key is the floor again, so each inner dictionary receives the record
            // only under its own floor. A duplicate class and floor overwrites the earlier record.
            dic[info.buZhouMountainFloor] = info;
            return true;
        }

        /// <summary>
        /// Returns the record for cfgClass and buZhouMountainFloor, or null when the class or the
        /// floor has no entry.
        /// </summary>
        public BuZhouMountainFightGetEquipmentCfgInfo GetSpecialItem(int cfgClass, int buZhouMountainFloor)
        {
            Dictionary<int, Dictionary<int, BuZhouMountainFightGetEquipmentCfgInfo>> dicCfg = null;
            // dicCfg stays null for an unknown class, and the next check turns that into a null
            // result.
            if (_cfgList.ContainsKey(cfgClass))
                dicCfg = _cfgList[cfgClass];

            if (dicCfg != null && dicCfg.ContainsKey(buZhouMountainFloor))
            {
                Dictionary<int, BuZhouMountainFightGetEquipmentCfgInfo> dic = dicCfg[buZhouMountainFloor];
                // Inside the floor's dictionary, the exact floor key is tried first, then key 0 as
                // a default, and the result is null when neither exists. For cfgClass 2 and floor
                // 5, it reads _cfgList[2][5][5], then _cfgList[2][5][0].
                if (dic != null)
                    if (dic.ContainsKey(buZhouMountainFloor))
                        return dic[buZhouMountainFloor];
                    else if (dic.ContainsKey(0))  // 以0为默认值
                        return dic[0];
                    else return null;
                else
                    return null;
            }
            else
                return null;
        }
    }
}
