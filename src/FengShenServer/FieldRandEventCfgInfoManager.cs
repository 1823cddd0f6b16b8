/*
 * Loads field random-event rows from a DataTable into one process-wide list and picks a row per
 * request. Init splits each row's two comma-separated pair columns into begin and end values and
 * appends the row through AddItem, keeping table order, which decides which row wins a lookup.
 * GetSpecialItem draws one 1-100 roll per call from the shared Random on FengShenNetwork.Instance
 * and returns the first row whose range and roll case fit; GetFiledItemInfo ignores both.
 */
using System;
using System.Data;
using System.Collections.Generic;

using ServerUtility;

namespace FengShenServer
{    
    public class FieldRandEventCfgInfoManager
    {
        private List<FieldRandEventCfgInfo> _cfgList = new List<FieldRandEventCfgInfo>();

        static private FieldRandEventCfgInfoManager _instance = new FieldRandEventCfgInfoManager();
        public static FieldRandEventCfgInfoManager Instance
        {
            get { return _instance; }
        }
        
        /// <summary>
        /// A null table logs and returns false; a table with zero rows returns true. Rows are
        /// appended to whatever the list already holds.
        /// </summary>
        public bool Init(DataTable dt)
        {
            if (null != dt)            
            {
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    FieldRandEventCfgInfo info = new FieldRandEventCfgInfo();
                    info.ID = HTBaseFunc.NullToInt(dt.Rows[i]["ID"]);
                    info.iType = HTBaseFunc.NullToInt(dt.Rows[i]["Type"]);
                    info.CfgClass = HTBaseFunc.NullToInt(dt.Rows[i]["CfgClass"]);
                    info.RandBaseNum = HTBaseFunc.NullToInt(dt.Rows[i]["RandBaseNum"]);

                    string rand = HTBaseFunc.NullToStr(dt.Rows[i]["CfgClassRand"]);
                    // Field 0 of CfgClassRand becomes the inclusive start and field 1 the
                    // exclusive end of the rand range that GetSpecialItem tests.
                    info.CfgClassRandBegin = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(rand, ",", 0));
                    info.CfgClassRandEnd = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(rand, ",", 1));
                    info.RandEventBegin = HTBaseFunc.NullToInt(dt.Rows[i]["RandEvent"]);
                    // Only one RandEvent value is read, so begin and end hold the same number.
                    info.RandEventEnd = info.RandEventBegin;

                    string effect = HTBaseFunc.NullToStr(dt.Rows[i]["Effect"]);
                    info.EffectBegin = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(effect, ",", 0));
                    info.EffectEnd = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(effect, ",", 1));

                    if (!AddItem(info))
                    {
                        SvLogger.Error("FieldRandEventCfgInfoManager Init Fail : Info define error, ID = {0}.", info.ID);
                        return false;
                    }
                }

                return true;
            }

            SvLogger.Error("FieldRandEventCfgInfoManager Init Fail : Cannot init with empty datatable.");
            return false;
        }

        public bool AddItem(FieldRandEventCfgInfo info)
        {
            _cfgList.Add(info);
            return true;
        }

        public FieldRandEventCfgInfo GetSpecialItem(int rand, int fieldType, int param)
        {
            Random random = FengShenNetwork.Instance._rdm;
            // Next(1, 101) yields 1 to 100, and the same roll is tested against every row, with
            // param as a percent threshold: param 30 and roll 25 is a hit, roll 31 a miss.
            int randPercent = random.Next(1, 101); //产生1～100的随机数
            for (int i = 0; i < _cfgList.Count; ++i)
            {
                FieldRandEventCfgInfo info = (FieldRandEventCfgInfo)_cfgList[i];
                // For example, range 0,50 accepts rand 0 to 49.
                if (info.CfgClassRandBegin <= rand && rand < info.CfgClassRandEnd)
                {
                    if (info.iType == 0 && info.CfgClass == fieldType)
                    {
                        // Class 4 splits a miss further: a roll above param up to 90 takes a
                        // RandEventBegin -1 row, and 91 to 100 takes a 0 row; with param 95, roll
                        // 93 is still a hit.
                        if (info.CfgClass != 4)
                        {
                            if (randPercent <= param && info.RandEventBegin == 1)
                            {//命中, 并且配置可以命中事件
                                return info;
                            }
                            else if (randPercent > param && info.RandEventBegin == -1)
                            {//未命中，并且配置已配置基础事件
                                return info;
                            }
                        }
                        else
                        {
                            if (randPercent <= param && info.RandEventBegin == 1)
                            {//命中, 并且配置可以命中事件
                                return info;
                            }
                            else if (randPercent > param && randPercent <= 90 &&
                                info.RandEventBegin == -1)
                            {
                                return info;
                            }
                            else if (randPercent > 90 &&
                                info.RandEventBegin == 0)
                            {
                                return info;
                            }
                        }
                        // A matching type 0 row that fits none of the roll cases is skipped;
                        // later rows are tried.
                        continue;
                    }
                    // Any in-range row that is not type 0 of fieldType returns at once, without
                    // the roll.
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first type 0 row for fieldType whatever its rand range or RandEventBegin, or
        /// null if there is none.
        /// </summary>
        public FieldRandEventCfgInfo GetFiledItemInfo(int fieldType)
        {
            for (int i = 0; i < _cfgList.Count; ++i)
            {
                FieldRandEventCfgInfo info = (FieldRandEventCfgInfo)_cfgList[i];
                if (info.iType == 0 && info.CfgClass == fieldType)
                {
                    return info;
                }
            }
            return null;
        }
    }
}
