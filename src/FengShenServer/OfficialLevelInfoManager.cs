/*
 * Holds the per-level definitions of the official building in a process-wide table keyed by level,
 * loaded from a two-table data set. Init reads one level per row of table 0 and registers it. It
 * then attaches that level's property, building, resource, technology and cimelia requirements,
 * selected from table 1 by RequireType and Level. Levels can also be added through the
 * parameter-based AddItem overload, which starts them with empty requirement lists. GetItem looks
 * up one level, and GetMaxLevel scans every key for the highest.
 */
using System;
using System.Data;
using System.Collections;




using ServerUtility;


namespace FengShenServer
{
    public class OfficialLevelInfoManager
    {
        /// <summary>
        /// Maps level to OfficialLevelInfo. Both AddItem overloads refuse a level that already
        /// exists.
        /// </summary>
        private Hashtable _officialLevelList = new Hashtable();
        /// <summary>
        /// Single shared instance, created on first use of the class.
        /// </summary>
        private static OfficialLevelInfoManager _instance = new OfficialLevelInfoManager();
        public static OfficialLevelInfoManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Table 1 must exist and carry RequireType, Level, RequireNamedID and RequireValue
        /// columns, because every row of table 0 is filtered against it. A null data set is logged
        /// and returns false. A repeated level stops loading with false, and the levels read before
        /// it stay registered.
        /// </summary>
        public bool Init(DataSet ds)
        {
            if (ds != null)
            {
                System.Data.DataTable tb = ds.Tables[0];

                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    OfficialLevelInfo officialLevel = new OfficialLevelInfo();

                    officialLevel.Level = HTBaseFunc.NullToInt(tb.Rows[i]["Level"]);
                    officialLevel.Describe = HTBaseFunc.NullToStr(tb.Rows[i]["Describe"]);
                    officialLevel.NeedPopulation = HTBaseFunc.NullToInt(tb.Rows[i]["NeedPopulation"]);
                    officialLevel.GoldUpperLimit = HTBaseFunc.NullToInt(tb.Rows[i]["GoldUpperLimit"]);
                    officialLevel.TakeFieldLimit = HTBaseFunc.NullToInt(tb.Rows[i]["TakeFieldLimit"]);
                    officialLevel.ResourceFieldLimit = HTBaseFunc.NullToInt(tb.Rows[i]["ResourceFieldLimit"]);
                    officialLevel.EnslaveCityLimit = HTBaseFunc.NullToInt(tb.Rows[i]["EnslaveCityLimit"]);
                    // Each level gets its own TimeSpendInfo, built from the four BuildSpend
                    // columns.
                    officialLevel.BuildSpend = new TimeSpendInfo();
                    officialLevel.BuildSpend.Day = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendDay"]);
                    officialLevel.BuildSpend.Hour = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendHour"]);
                    officialLevel.BuildSpend.Minute = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendMinute"]);
                    officialLevel.BuildSpend.Second = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendSecond"]);

                    // The level is registered before its requirements are read, so a duplicate
                    // level exits without reading any requirement rows.
                    if (!AddItem(officialLevel))
                    {
                        SvLogger.Error("OfficialLevelInfoManager Init Fail : Info define error, Level = {0}.",
                            officialLevel.Level);
                        return false;
                    }


                    // The filter text selects one level's rows of one requirement type. For
                    // example, if the enum value were 1, level 4 would give "RequireType=1 and
                    // Level=4". The next four views repeat this for the other requirement types.
                    DataView vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Properity).ToString()
                        + " and Level=" + officialLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        ProperityRequireInfo properityRequire = new ProperityRequireInfo();
                        properityRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        properityRequire.RequireNum = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        officialLevel.AddProperityRequire(properityRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Build).ToString()
                        + " and Level=" + officialLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        BuildRequireInfo buildRequire = new BuildRequireInfo();
                        buildRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        buildRequire.RequireLevel = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        officialLevel.AddBuildRequire(buildRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Resource).ToString()
                        + " and Level=" + officialLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        ResourceRequireInfo resourceRequire = new ResourceRequireInfo();
                        resourceRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        resourceRequire.RequireNum = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        officialLevel.AddResourceRequire(resourceRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Technology).ToString()
                        + " and Level=" + officialLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        TechnologyRequireInfo technologyRequire = new TechnologyRequireInfo();
                        technologyRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        technologyRequire.RequireLevel = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        officialLevel.AddTechnologyRequire(technologyRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Cimelia).ToString()
                        + " and Level=" + officialLevel.Level.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        CimeliaRequireInfo cimeliaRequire = new CimeliaRequireInfo();
                        // Cimelia rows keep RequireNamedID as a plain int ID; the other kinds cast
                        // it to EnumNamed.
                        cimeliaRequire.CimeliaID = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]);
                        cimeliaRequire.RequireNum = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        officialLevel.AddCimeliaRequire(cimeliaRequire);
                    }
                }

                return true;
            }
            else
            {
                SvLogger.Error("OfficialLevelInfoManager Init Fail : Cannot init with empty dataset.");
                return false;
            }
        }

        /// <summary>
        /// Builds a level from explicit values with five empty requirement lists, storing the
        /// passed buildSpend as given. A level that is already present returns false before
        /// anything is built.
        /// </summary>
        public bool AddItem(int level, string describe, int needPopulation, int goldUpperLimit,
            int takeFieldLimit, int resourceFieldLimit, int enslaveCityLimit, TimeSpendInfo buildSpend)
        {
            if (_officialLevelList.Contains(level))
                return false;

            OfficialLevelInfo item = new OfficialLevelInfo();
            item.Level = level;
            item.Describe = describe;
            item.NeedPopulation = needPopulation;
            item.GoldUpperLimit = goldUpperLimit;
            item.TakeFieldLimit = takeFieldLimit;
            item.ResourceFieldLimit = resourceFieldLimit;
            item.EnslaveCityLimit = enslaveCityLimit;
            item.BuildSpend = buildSpend;
            item.ProperityRequireList = new ArrayList();
            item.BuildRequireList = new ArrayList();
            item.ResourceRequireList = new ArrayList();
            item.TechnologyRequireList = new ArrayList();
            item.CimeliaRequireList = new ArrayList();

            _officialLevelList.Add(level, item);

            return true;
        }

        /// <summary>
        /// Stores the item as supplied, so its requirement lists are whatever the caller set. Init
        /// uses this overload for each row.
        /// </summary>
        public bool AddItem(OfficialLevelInfo item)
        {
            if (_officialLevelList.Contains(item.Level))
                return false;

            _officialLevelList.Add(item.Level, item);

            return true;
        }

        /// <summary>
        /// Returns null when the level is unknown.
        /// </summary>
        public OfficialLevelInfo GetItem(int level)
        {
            if (_officialLevelList.Contains(level))
                return (OfficialLevelInfo)(_officialLevelList[level]);

            return null;
        }

        //返回官衙最大等级
        public int GetMaxLevel()
        {
            // Because the scan starts from 0, an empty table yields 0, and so does one holding
            // only levels of 0 or below. With keys 1, 2 and 5 the result is 5, whatever order the
            // hash table yields them in.
            int tMaxLevel = 0;
            // Unboxing each key as int holds because both AddItem overloads key the table by an
            // int level.
            foreach (int tlevel in _officialLevelList.Keys)
            {
                if (tlevel > tMaxLevel)
                    tMaxLevel = tlevel;
            }
            return tMaxLevel;
        }
    }
}
