/*
 * Keeps the rampart level definitions in a process-wide table keyed by level. Init turns each row
 * of table 0 into a RampartLevelInfo and registers it. It then fills that level's five requirement
 * lists from the table 1 rows whose RequireType and Level match. The parameter-based AddItem
 * overload creates a level with empty requirement lists instead. GetItem serves a single level,
 * and GetMaxLevel reports the highest key.
 */
using System;
using System.Data;
using System.Collections;




using ServerUtility;


namespace FengShenServer
{
    public class RampartLevelInfoManager
    {
        /// <summary>
        /// Maps level to RampartLevelInfo; each level is stored at most once.
        /// </summary>
        private Hashtable _rampartLevelList = new Hashtable();
        /// <summary>
        /// Shared instance, created when the class is first used.
        /// </summary>
        private static RampartLevelInfoManager _instance = new RampartLevelInfoManager();
        public static RampartLevelInfoManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Needs table 0 with the level columns read below, and table 1 with RequireType, Level,
        /// RequireNamedID and RequireValue columns. A null data set is logged and returns false.
        /// When a later row repeats a level, false is returned, and the levels already read remain
        /// registered.
        /// </summary>
        public bool Init(DataSet ds)
        {
            if (ds != null)
            {
                System.Data.DataTable tb = ds.Tables[0];

                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    RampartLevelInfo rampartLevel = new RampartLevelInfo();

                    rampartLevel.Level = HTBaseFunc.NullToInt(tb.Rows[i]["Level"]);
                    rampartLevel.Describe = HTBaseFunc.NullToStr(tb.Rows[i]["Describe"]);
                    rampartLevel.NeedPopulation = HTBaseFunc.NullToInt(tb.Rows[i]["NeedPopulation"]);
                    rampartLevel.Endure = HTBaseFunc.NullToInt(tb.Rows[i]["Endure"]);
                    rampartLevel.RecoveryAddRate = HTBaseFunc.NullToInt(tb.Rows[i]["RecoveryAddRate"]);
                    rampartLevel.ShotDistanceAddRate = HTBaseFunc.NullToInt(tb.Rows[i]["ShotDistanceAddRate"]);
                    rampartLevel.DefenceSpace = HTBaseFunc.NullToInt(tb.Rows[i]["DefenceSpace"]);
                    rampartLevel.BuildSpend = new TimeSpendInfo();
                    rampartLevel.BuildSpend.Day = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendDay"]);
                    rampartLevel.BuildSpend.Hour = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendHour"]);
                    rampartLevel.BuildSpend.Minute = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendMinute"]);
                    rampartLevel.BuildSpend.Second = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendSecond"]);
                    // Vindicate comes from table 0 here; the explicit-value AddItem overload has
                    // no parameter for it and does not set it.
                    rampartLevel.Vindicate = HTBaseFunc.NullToInt(tb.Rows[i]["vindicate"]);

                    // Registering before reading requirements means a duplicate level returns
                    // without scanning table 1 for it.
                    if (!AddItem(rampartLevel))
                    {
                        SvLogger.Error("RampartLevelInfoManager Init Fail : Info define error, Level = {0}.",
                            rampartLevel.Level);
                        return false;
                    }


                    // For example, if the enum value were 1, level 3 would be filtered with
                    // "RequireType=1 and Level=3". The four views below follow the same pattern
                    // with their own RequireType.
                    DataView vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Properity).ToString()
                        + " and Level=" + rampartLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        ProperityRequireInfo properityRequire = new ProperityRequireInfo();
                        properityRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        properityRequire.RequireNum = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        rampartLevel.AddProperityRequire(properityRequire);
                    }


                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Build).ToString()
                        + " and Level=" + rampartLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        BuildRequireInfo buildRequire = new BuildRequireInfo();
                        buildRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        buildRequire.RequireLevel = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        rampartLevel.AddBuildRequire(buildRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Resource).ToString()
                        + " and Level=" + rampartLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        ResourceRequireInfo resourceRequire = new ResourceRequireInfo();
                        resourceRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        resourceRequire.RequireNum = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        rampartLevel.AddResourceRequire(resourceRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Technology).ToString()
                        + " and Level=" + rampartLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        TechnologyRequireInfo technologyRequire = new TechnologyRequireInfo();
                        technologyRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        technologyRequire.RequireLevel = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        rampartLevel.AddTechnologyRequire(technologyRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Cimelia).ToString()
                        + " and Level=" + rampartLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        CimeliaRequireInfo cimeliaRequire = new CimeliaRequireInfo();
                        // Here RequireNamedID is stored as a plain int cimelia ID, not cast to
                        // EnumNamed.
                        cimeliaRequire.CimeliaID = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]);
                        cimeliaRequire.RequireNum = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        rampartLevel.AddCimeliaRequire(cimeliaRequire);
                    }
                }

                return true;
            }
            else
            {
                SvLogger.Error("RampartLevelInfoManager Init Fail : Cannot init with empty dataset.");
                return false;
            }
        }

        /// <summary>
        /// Builds a level from explicit values, giving it five empty requirement lists and storing
        /// buildSpend as passed. A level that already exists returns false before any object is
        /// created.
        /// </summary>
        public bool AddItem(int level, string describe, int needPopulation, int endure, int recoveryAddRate,
            int shotDistanceAddRate, int defenceSpace, TimeSpendInfo buildSpend)
        {
            if (_rampartLevelList.Contains(level))
                return false;

            RampartLevelInfo item = new RampartLevelInfo();
            item.Level = level;
            item.Describe = describe;
            item.NeedPopulation = needPopulation;
            item.Endure = endure;
            item.RecoveryAddRate = recoveryAddRate;
            item.ShotDistanceAddRate = shotDistanceAddRate;
            item.DefenceSpace = defenceSpace;
            item.BuildSpend = buildSpend;
            item.ProperityRequireList = new ArrayList();
            item.BuildRequireList = new ArrayList();
            item.ResourceRequireList = new ArrayList();
            item.TechnologyRequireList = new ArrayList();
            item.CimeliaRequireList = new ArrayList();

            _rampartLevelList.Add(level, item);

            return true;
        }

        /// <summary>
        /// Stores the item exactly as supplied, including whatever requirement lists it carries;
        /// Init relies on this overload.
        /// </summary>
        public bool AddItem(RampartLevelInfo item)
        {
            if (_rampartLevelList.Contains(item.Level))
                return false;

            _rampartLevelList.Add(item.Level, item);

            return true;
        }

        /// <summary>
        /// Returns null for a level that was never added.
        /// </summary>
        public RampartLevelInfo GetItem(int level)
        {
            if (_rampartLevelList.Contains(level))
                return (RampartLevelInfo)(_rampartLevelList[level]);

            return null;
        }

        //返回城墙最大等级
        public int GetMaxLevel()
        {
            // Because the scan starts at 0, an empty table, or one with only non-positive levels,
            // returns 0. For keys 2, 7 and 4 the scan returns 7 regardless of enumeration order.
            int tMaxLevel = 0;
            foreach (int tlevel in _rampartLevelList.Keys)
            {
                if (tlevel > tMaxLevel)
                    tMaxLevel = tlevel;
            }
            return tMaxLevel;
        }
    }
}
