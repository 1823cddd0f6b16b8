/*
 * Builds duke position definitions from a DataSet. Tables[0] gives one position per row, Tables[1]
 * gives requirement rows split by RequireType, and Tables[2] gives salary rows; both are matched
 * to a position by DukePosName. Positions are stored in a Hashtable keyed by lower-cased name, so
 * names that differ only in case count as duplicates. Lookups go by name through the hash or by
 * grade through a scan, and GetMaxGrade scans for the highest grade.
 */
using System;
using ServerUtility;
using System.Data;

namespace FengShenServer
{
    /// <summary>
    /// 公爵职位管理类
    /// </summary>
    public class DukePosInfoManager
    {
        /// <summary>
        /// 公爵职位列表
        /// </summary>
        private System.Collections.Hashtable _dukePosList = new System.Collections.Hashtable();

        private static DukePosInfoManager _instance = new DukePosInfoManager();
        /// <summary>
        /// 获取实例
        /// </summary>
        public static DukePosInfoManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public bool Init(DataSet ds)
        {
            if (ds != null)
            {
                DataTable table = ds.Tables[0];
                for (int i = 0; i < table.Rows.Count; ++i)
                {
                    DukePosInfo item = new DukePosInfo();
                    item.NamedID = EnumNamed.DukePos;
                    item.Name = HTBaseFunc.NullToStr(table.Rows[i]["Name"]);
                    item.Grade = HTBaseFunc.NullToInt(table.Rows[i]["Grade"]);
                    item.TakeCityLimit = HTBaseFunc.NullToInt(table.Rows[i]["TakeCityLimit"]);
                    // The position is registered before its requirements are attached, and the
                    // same object is filled in afterwards, so it is complete once Init returns. A
                    // duplicate name stops Init with false, leaving the earlier positions in
                    // place.
                    if (!AddItem(item))
                    {
                        SvLogger.Error("DukePosInfoManager Init Fail : Info define error, Name = {0}, Grade = {1}.", item.Name, item.Grade);
                        return false;
                    }

                    // Each DataView filters Tables[1] by requirement type and by this position's
                    // name, so one table serves all five kinds. Rows whose RequireType matches
                    // none of the five enum values are never read.
                    DataView viewPro = new DataView(ds.Tables[1], "RequireType=" + (int)EnumRequireType.RequireProperity + " and DukePosName=" + HTBaseFunc.Expr(item.Name), "", DataViewRowState.CurrentRows);
                    for (int posindex = 0; posindex < viewPro.Count; posindex++)
                    {
                        ProperityRequireInfo rinfo = new ProperityRequireInfo();
                        rinfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(viewPro[posindex]["RequireNamedID"]);
                        rinfo.RequireNum = HTBaseFunc.NullToInt(viewPro[posindex]["RequireValue"]);
                        item.AddProperityRequire(rinfo);  //添加属性需求							
                    }

                    viewPro = new DataView(ds.Tables[1], "RequireType=" + (int)EnumRequireType.RequireBuild + " and DukePosName=" + HTBaseFunc.Expr(item.Name), "", DataViewRowState.CurrentRows);
                    for (int posindex = 0; posindex < viewPro.Count; posindex++)
                    {
                        BuildRequireInfo rinfo = new BuildRequireInfo();
                        rinfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(viewPro[posindex]["RequireNamedID"]);
                        rinfo.RequireLevel = HTBaseFunc.NullToInt(viewPro[posindex]["RequireValue"]);
                        item.AddBuildRequire(rinfo);  //添加建筑需求							
                    }

                    viewPro = new DataView(ds.Tables[1], "RequireType=" + (int)EnumRequireType.RequireResource + " and DukePosName=" + HTBaseFunc.Expr(item.Name), "", DataViewRowState.CurrentRows);
                    for (int posindex = 0; posindex < viewPro.Count; posindex++)
                    {
                        ResourceRequireInfo rinfo = new ResourceRequireInfo();
                        rinfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(viewPro[posindex]["RequireNamedID"]);
                        rinfo.RequireNum = HTBaseFunc.NullToInt(viewPro[posindex]["RequireValue"]);
                        item.AddResourceRequire(rinfo);  //添加资源需求							
                    }

                    viewPro = new DataView(ds.Tables[1], "RequireType=" + (int)EnumRequireType.RequireTechnology + " and DukePosName=" + HTBaseFunc.Expr(item.Name), "", DataViewRowState.CurrentRows);
                    for (int posindex = 0; posindex < viewPro.Count; posindex++)
                    {
                        TechnologyRequireInfo rinfo = new TechnologyRequireInfo();
                        rinfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(viewPro[posindex]["RequireNamedID"]);
                        rinfo.RequireLevel = HTBaseFunc.NullToInt(viewPro[posindex]["RequireValue"]);
                        item.AddTechnologyRequire(rinfo);  //添加技术需求							
                    }

                    viewPro = new DataView(ds.Tables[1], "RequireType=" + (int)EnumRequireType.RequireCimelia + " and DukePosName=" + HTBaseFunc.Expr(item.Name), "", DataViewRowState.CurrentRows);
                    for (int posindex = 0; posindex < viewPro.Count; posindex++)
                    {
                        CimeliaRequireInfo rinfo = new CimeliaRequireInfo();
                        // Treasure requirements keep RequireNamedID as a plain integer CimeliaID,
                        // rather than casting it to EnumNamed like the other kinds.
                        rinfo.CimeliaID = HTBaseFunc.NullToInt(viewPro[posindex]["RequireNamedID"]);
                        rinfo.RequireNum = HTBaseFunc.NullToInt(viewPro[posindex]["RequireValue"]);
                        item.AddCimeliaRequire(rinfo);  //添加至尊宝物需求							
                    }

                    // Salaries come from Tables[2] and are filtered by position name only, with no
                    // type column.
                    viewPro = new DataView(ds.Tables[2], "DukePosName=" + HTBaseFunc.Expr(item.Name), "", DataViewRowState.CurrentRows);
                    for (int posindex = 0; posindex < viewPro.Count; posindex++)
                    {
                        SalaryInfo rinfo = new SalaryInfo();
                        rinfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(viewPro[posindex]["SalaryNamedID"]);
                        rinfo.PayNum = HTBaseFunc.NullToInt(viewPro[posindex]["PayNum"]);
                        item.AddSalary(rinfo);  //添加职位工资						
                    }
                }
                return true;
            }
            else
            {
                SvLogger.Error("DukePosInfoManager Init Fail : Cannot init with empty dataset.");
                return false;
            }
        }

        /// <summary>
        /// 添加一个公爵职位
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="grade">等级</param>
        /// <param name="takeCityLimit">能否出征</param>
        public bool AddItem(string name, int grade, int takeCityLimit)
        {
            // name.ToLower() throws on a null name. A case-insensitive duplicate is rejected with
            // false and nothing is changed.
            if (_dukePosList.Contains(name.ToLower()))
                return false;
            DukePosInfo item = new DukePosInfo();
            item.NamedID = EnumNamed.DukePos;
            item.Name = name;
            item.Grade = grade;
            item.TakeCityLimit = takeCityLimit;
            // The six lists are set to new empty ArrayLists here, so a position added by name
            // starts with no requirements or salaries.
            item.ProperityRequireList = new System.Collections.ArrayList();
            item.BuildRequireList = new System.Collections.ArrayList();
            item.ResourceRequireList = new System.Collections.ArrayList();
            item.TechnologyRequireList = new System.Collections.ArrayList();
            item.CimeliaRequireList = new System.Collections.ArrayList();
            item.SalaryList = new System.Collections.ArrayList();
            _dukePosList.Add(name.ToLower(), item);
            return true;
        }
        /// <summary>
        /// 添加一个公爵职位
        /// </summary>
        /// <param name="item">公爵职位定义</param>
        public bool AddItem(DukePosInfo item)
        {
            // Stores the caller's object itself, keyed by its lower-cased name, so later changes
            // to it show through GetItem.
            if (_dukePosList.Contains(item.Name.ToLower()))
                return false;
            _dukePosList.Add(item.Name.ToLower(), item);
            return true;
        }

        /// <summary>
        /// 通过公爵名称获取公爵职位定义
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DukePosInfo GetItem(string name)
        {
            // Lookup is case-insensitive in the same way as the keys: "Duke" and "duke" find the
            // same entry.
            if (_dukePosList.Contains(name.ToLower()))
                return (DukePosInfo)_dukePosList[name.ToLower()];
            else
                return null;
        }

        /// <summary>
        /// 通过公爵等级获取公爵职位定义
        /// </summary>
        /// <param name="grade"></param>
        /// <returns></returns>
        public DukePosInfo GetItem(int grade)
        {
            // Linear scan that returns null if no grade matches. When several positions share a
            // grade, which one is returned depends on Hashtable enumeration order, not on load
            // order.
            foreach (DukePosInfo item in _dukePosList.Values)
            {
                if (item.Grade == grade)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// 获取最大的公爵职位等级
        /// </summary>
        /// <returns></returns>
        public int GetMaxGrade()
        {
            // Starts at 0, so an empty table, or one holding only grades ≤ 0, yields 0. Example:
            // grades 1, 3, 2 → 3.
            int grade = 0;
            foreach (DukePosInfo item in _dukePosList.Values)
            {
                if (item.Grade > grade)
                    grade = item.Grade;
            }
            return grade;
        }
    }
}
