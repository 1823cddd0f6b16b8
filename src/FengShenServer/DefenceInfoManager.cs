/*
 * Loads defence definitions from a two-table data set into a process-wide registry keyed by
 * DefenceID, and serves them by ID. Init reads table 0 one row per definition and registers each
 * one through AddItem. It then pulls that definition's requirements from table 1 through five
 * filtered views, one per requirement type. Loading stops at the first duplicate ID and returns
 * false, and the rows read before it stay registered. GetItem and GetDefenceList return loaded
 * data only after Init has run.
 */
using System;
using System.Data;
using System.Collections;






using ServerUtility;


namespace FengShenServer
{
    public class DefenceInfoManager
    {
        /// <summary>
        /// Maps DefenceID to DefenceInfo. It is filled only through AddItem, so each ID appears at
        /// most once.
        /// </summary>
        private Hashtable _defenceList = new Hashtable();
        /// <summary>
        /// Created when the class is first used; every caller shares this instance and its table.
        /// </summary>
        private static DefenceInfoManager _instance = new DefenceInfoManager();
        public static DefenceInfoManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Table 0 must hold the definition columns read below. Table 1 must hold requirement rows
        /// with RequireType, DefenceID, RequireNamedID and RequireValue columns. A null data set is
        /// logged and returns false. Calling Init again on the same instance makes every ID loaded
        /// earlier count as a duplicate, so it fails on the first such row.
        /// </summary>
        public bool Init(DataSet ds)
        {
            if (ds != null)
            {
                System.Data.DataTable tb = ds.Tables[0];

                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    DefenceInfo defence = new DefenceInfo();

                    defence.DefenceID = HTBaseFunc.NullToInt(tb.Rows[i]["DefenceID"]);
                    defence.Name = HTBaseFunc.NullToStr(tb.Rows[i]["Name"]);
                    defence.Describe = HTBaseFunc.NullToStr(tb.Rows[i]["Describe"]);
                    defence.Life = HTBaseFunc.NullToInt(tb.Rows[i]["Life"]);
                    defence.Att = HTBaseFunc.NullToInt(tb.Rows[i]["Att"]);
                    defence.Def = HTBaseFunc.NullToInt(tb.Rows[i]["Def"]);
                    defence.Shot = HTBaseFunc.NullToInt(tb.Rows[i]["Shot"]);
                    defence.Space = HTBaseFunc.NullToInt(tb.Rows[i]["Space"]);
                    defence.RepairRate = HTBaseFunc.NullToInt(tb.Rows[i]["RepairRate"]);

                    defence.BuildSpend = new TimeSpendInfo();
                    defence.BuildSpend.Day = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendDay"]);
                    defence.BuildSpend.Hour = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendHour"]);
                    defence.BuildSpend.Minute = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendMinute"]);
                    defence.BuildSpend.Second = HTBaseFunc.NullToInt(tb.Rows[i]["BuildSpendSecond"]);

                    // The definition is registered before its requirement rows are read, so a
                    // duplicate ID aborts before any of its requirements are looked at.
                    if (!AddItem(defence))
                    {
                        SvLogger.Error("DefenceInfoManager Init Fail : Info define error, DefenceID = {0}.",
                            defence.DefenceID);
                        return false;
                    }


                    // The row filter is built as text. For example, if the enum value were 3 and
                    // the ID 12, it reads "RequireType=3 and DefenceID=12". The other four views
                    // use the same pattern with a different RequireType, so each definition costs
                    // five scans of table 1.
                    DataView vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Properity).ToString()
                        + " and DefenceID=" + defence.DefenceID.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        ProperityRequireInfo properityRequire = new ProperityRequireInfo();
                        properityRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        properityRequire.RequireNum = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        defence.AddProperityRequire(properityRequire);
                    }


                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Build).ToString()
                        + " and DefenceID=" + defence.DefenceID.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        BuildRequireInfo buildRequire = new BuildRequireInfo();
                        buildRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        buildRequire.RequireLevel = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        defence.AddBuildRequire(buildRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Resource).ToString()
                        + " and DefenceID=" + defence.DefenceID.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        ResourceRequireInfo resourceRequire = new ResourceRequireInfo();
                        resourceRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        resourceRequire.RequireNum = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        defence.AddResourceRequire(resourceRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Technology).ToString()
                        + " and DefenceID=" + defence.DefenceID.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        TechnologyRequireInfo technologyRequire = new TechnologyRequireInfo();
                        technologyRequire.NamedID = (EnumNamed)(HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]));
                        technologyRequire.RequireLevel = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        defence.AddTechnologyRequire(technologyRequire);
                    }

                    vRequireInfo = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumProperityRequireType.Cimelia).ToString()
                        + " and DefenceID=" + defence.DefenceID.ToString(), "", DataViewRowState.CurrentRows);
                    for (int j = 0; j < vRequireInfo.Count; j++)
                    {
                        CimeliaRequireInfo cimeliaRequire = new CimeliaRequireInfo();
                        // Cimelia requirements keep RequireNamedID as a plain int ID; the other
                        // four kinds cast it to EnumNamed.
                        cimeliaRequire.CimeliaID = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireNamedID"]);
                        cimeliaRequire.RequireNum = HTBaseFunc.NullToInt(vRequireInfo[j]["RequireValue"]);
                        defence.AddCimeliaRequire(cimeliaRequire);
                    }
                }

                return true;
            }
            else
            {
                SvLogger.Error("DefenceInfoManager Init Fail : Cannot init with empty dataset.");
                return false;
            }
        }

        /// <summary>
        /// Returns false without changing the table when the ID is already present; Init treats
        /// that as a data error.
        /// </summary>
        public bool AddItem(DefenceInfo item)
        {
            if (_defenceList.Contains(item.DefenceID))
                return false;

            _defenceList.Add(item.DefenceID, item);

            return true;
        }

        /// <summary>
        /// Returns null for an unknown ID rather than throwing.
        /// </summary>
        public DefenceInfo GetItem(int defenceID)
        {
            if (_defenceList.Contains(defenceID))
                return (DefenceInfo)(_defenceList[defenceID]);
            
            return null;
        }

        /// <summary>
        /// Hands out the live table itself, so any change a caller makes to it also changes what
        /// GetItem returns.
        /// </summary>
        public Hashtable GetDefenceList()
        {
            return _defenceList;
        }
    }
}
