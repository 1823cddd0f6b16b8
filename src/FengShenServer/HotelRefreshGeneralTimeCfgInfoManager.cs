/*
 * Holds time windows that each carry a RandBaseNum, two RateNum values and ten RdmInfo strings,
 * loaded from a DataTable and looked up by time. Init copies each row's columns as they are and
 * adds the row through AddItem, which rejects a second row with the same start and end. Init then
 * logs and returns false, keeping the rows added before. GetItem returns the window covering a
 * given moment.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using ServerUtility;

namespace FengShenServer
{    
    public class HotelRefreshGeneralTimeCfgInfoManager
    {
        /// <summary>
        /// Keyed by start and end formatted as fixed-width yyyyMMddHHmmss text joined by a hyphen;
        /// since the year leads, key order follows start time, then end time.
        /// </summary>
        private SortedList _cfgList = new SortedList();

        static private HotelRefreshGeneralTimeCfgInfoManager _instance = new HotelRefreshGeneralTimeCfgInfoManager();
        public static HotelRefreshGeneralTimeCfgInfoManager Instance
        {
            get { return _instance; }
        }

        public bool Init(DataTable dt)
        {
            if (null != dt)            
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    HotelRefreshGeneralTimeCfgInfo info = new HotelRefreshGeneralTimeCfgInfo();
                    info.StartTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["StartTime"]);
                    info.EndTime = HTBaseFunc.NullToDateTime(dt.Rows[i]["EndTime"]);
                    info.RandBaseNum = HTBaseFunc.NullToInt(dt.Rows[i]["RandBaseNum"]);
                    info.RateNum1 = HTBaseFunc.NullToInt(dt.Rows[i]["RateNum1"]);
                    info.RateNum2 = HTBaseFunc.NullToInt(dt.Rows[i]["RateNum2"]);
                    // The RdmInfo columns are kept as raw strings, and nothing here parses them.
                    info.RdmInfo1 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo1"]);
                    info.RdmInfo2 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo2"]);
                    info.RdmInfo3 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo3"]);
                    info.RdmInfo4 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo4"]);
                    info.RdmInfo5 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo5"]);
                    info.RdmInfo6 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo6"]);
                    info.RdmInfo7 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo7"]);
                    info.RdmInfo8 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo8"]);
                    info.RdmInfo9 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo9"]);
                    info.RdmInfo10 = HTBaseFunc.NullToStr(dt.Rows[i]["RdmInfo10"]);                    

                    if (!AddItem(info))
                    {
                        SvLogger.Error("HotelRefreshGeneralTimeCfgInfoManager Init Fail : Info define error, StartTime = {0}, EndTime = {1}.", info.StartTime, info.EndTime);
                        return false;
                    }
                }

                return true;
            }

            SvLogger.Error("HotelRefreshGeneralTimeCfgInfoManager Init Fail : Cannot init with empty datatable.");
            return false;
        }

        public bool AddItem(HotelRefreshGeneralTimeCfgInfo item)
        {
            if (_cfgList.Contains(item.StartTime.ToString("yyyyMMddHHmmss") + "-" + item.EndTime.ToString("yyyyMMddHHmmss")))
                return false;
            else
            {
                _cfgList.Add(item.StartTime.ToString("yyyyMMddHHmmss") + "-" + item.EndTime.ToString("yyyyMMddHHmmss"), item);
                return true;
            }
        }

        /// <summary>
        /// Windows are half-open, with StartTime inclusive and EndTime exclusive. When windows
        /// overlap, the first in key order, the one with the earliest start, is returned: windows
        /// 8:00-12:00 and 10:00-14:00 both cover 11:00, and the 8:00 one wins. Null means no window
        /// covers the moment.
        /// </summary>
        public HotelRefreshGeneralTimeCfgInfo GetItem(DateTime dtTime)
        {
            foreach (HotelRefreshGeneralTimeCfgInfo info in _cfgList.Values)
            {
                if (info.StartTime <= dtTime && info.EndTime > dtTime)
                    return info;
            }

            return null;
        }
    }
}
