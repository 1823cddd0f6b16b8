/*
 * Holds time windows that map to CfgClass values, loaded from a DataTable and queried by a moment
 * in time. Init reads each row and adds it through AddItem, which keys it by its start and end
 * times. A duplicate window makes Init log and stop with false, keeping the rows added before it.
 * GetCfgClass then scans every stored window.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using ServerUtility;

namespace FengShenServer
{    
    public class FightGetGoodsTimeCfgInfoManager
    {
        /// <summary>
        /// Keys are the start and end times formatted as fixed-width yyyyMMddHHmmss text joined by
        /// a hyphen, so two rows with the same start and end to the second collide.
        /// </summary>
        private SortedList _cfgList = new SortedList();

        static private FightGetGoodsTimeCfgInfoManager _instance = new FightGetGoodsTimeCfgInfoManager();
        public static FightGetGoodsTimeCfgInfoManager Instance
        {
            get { return _instance; }
        }

        public bool Init(DataTable dt)
        {
            if (null != dt)            
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    FightGetGoodsTimeCfgInfo info = new FightGetGoodsTimeCfgInfo();
                    info.StartTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["StartTime"]);
                    info.EndTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["EndTime"]);
                    info.CfgClass = HTBaseFunc.NullToInt(dt.Rows[i]["CfgClass"]);

                    if (!AddItem(info))
                    {
                        SvLogger.Error("FightGetGoodsTimeCfgInfoManager Init Fail : Info define error, StartTime = {0}, EndTime = {1}.", info.StartTime, info.EndTime);
                        return false;
                    }
                }

                return true;
            }

            SvLogger.Error("FightGetGoodsTimeCfgInfoManager Init Fail : Cannot init with empty datatable.");
            return false;
        }

        public bool AddItem(FightGetGoodsTimeCfgInfo item)
        {
            if (_cfgList.Contains(item.StartTime.ToString("yyyyMMddHHmmss") + "-" + item.EndTime.ToString("yyyyMMddHHmmss")))
                return false;
            else
            {
                _cfgList.Add(item.StartTime.ToString("yyyyMMddHHmmss") + "-" + item.EndTime.ToString("yyyyMMddHHmmss"), item);
                return true;
            }
        }

        public List<int> GetCfgClass(DateTime dtTime)
        {
            List<int> classList = new List<int>();

            // Windows are half-open: a moment equal to StartTime is inside, and one equal to
            // EndTime is not. Every covering window adds its class, so overlapping windows give
            // several entries, duplicates included, and no cover gives an empty list.
            foreach (FightGetGoodsTimeCfgInfo info in _cfgList.Values)
            {
                if (info.StartTime <= dtTime && info.EndTime > dtTime)
                    classList.Add(info.CfgClass);
            }

            return classList;
        }
    }
}
