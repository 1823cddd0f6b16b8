/*
 * Loads soldier type definitions from a DataSet into one shared in-memory table and serves lookups
 * from it. Init reads one soldier per row of the first table and stores it through AddItem, keyed
 * by SoldierID. It then attaches that soldier's requirements by filtering the second table five
 * times, once per RequireType. GetItem and both GetSoldierList overloads read the same Hashtable
 * that Init fills, so they find nothing until Init has run. The instance is created once in a
 * static field and keeps its table for the life of the process.
 */
using System;
using System.Collections;
using System.Data;

using ServerUtility;

namespace FengShenServer
{
    public class SoldierInfoManager
    {
        #region 属性及其访问器
        /// <summary>
        /// Returns the instance created by the static field initializer. The shown code never
        /// reassigns that field.
        /// </summary>
        public static SoldierInfoManager Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion

        #region 重新初始化
        /// <summary>
        /// Logs and returns false on a null DataSet or on the first duplicate SoldierID, and
        /// returns true once every row is loaded. Nothing is rolled back on failure. Loading again
        /// into a filled table fails as soon as a row repeats an ID that is already stored.
        /// </summary>
        public bool Init(DataSet ds)
        {
            if (null != ds)
            {
                // Table 0 holds one row per soldier type. If the DataSet has no tables, this
                // indexer throws.
                DataTable dt = ds.Tables[0];

                for (int index = 0; index < dt.Rows.Count; ++index)
                {
                    // Every column is converted with the HTBaseFunc helpers. Integer columns are
                    // cast to the enums without checking that the value is a defined member.
                    SoldierInfo info = new SoldierInfo();
                    info.SoldierID = HTBaseFunc.NullToInt(dt.Rows[index]["SoldierID"]);
                    info.Name = HTBaseFunc.NullToStr(dt.Rows[index]["Name"]);
                    info.SoldierClass = (EnumSoldierClass)(HTBaseFunc.NullToInt(dt.Rows[index]["SoldierClass"]));
                    info.SoldierType = (EnumSoldierType)(HTBaseFunc.NullToInt(dt.Rows[index]["SoldierType"]));
                    info.Camp = HTBaseFunc.NullToInt(dt.Rows[index]["Camp"]);
                    info.notNPC = HTBaseFunc.NullToInt(dt.Rows[index]["notNPC"]);
                    info.BuildRequireID = HTBaseFunc.NullToInt(dt.Rows[index]["BuildRequireID"]);
                    info.Describe = HTBaseFunc.NullToStr(dt.Rows[index]["Describe"]);
                    info.Life = HTBaseFunc.NullToInt(dt.Rows[index]["Life"]);
                    info.Att = HTBaseFunc.NullToInt(dt.Rows[index]["Att"]);
                    info.Def = HTBaseFunc.NullToInt(dt.Rows[index]["Def"]);
                    info.Speed = HTBaseFunc.NullToInt(dt.Rows[index]["Speed"]);
                    info.Heft = HTBaseFunc.NullToInt(dt.Rows[index]["Heft"]);
                    info.Pay = HTBaseFunc.NullToInt(dt.Rows[index]["Pay"]);
                    info.DoctorPay = HTBaseFunc.NullToInt(dt.Rows[index]["DoctorPay"]);
                    info.SuasivePay = HTBaseFunc.NullToInt(dt.Rows[index]["SuasivePay"]);
                    info.GoWarExpend = HTBaseFunc.NullToDouble(dt.Rows[index]["GoWarExpend"]);
                    info.Population = HTBaseFunc.NullToInt(dt.Rows[index]["Population"]);
                    info.Experience = HTBaseFunc.NullToInt(dt.Rows[index]["Experience"]);
                    // Training time is assembled from four separate columns into one
                    // TimeSpendInfo.
                    info.TrainSpend = new TimeSpendInfo();
                    info.TrainSpend.Day = HTBaseFunc.NullToInt(dt.Rows[index]["TrainSpendDay"]);
                    info.TrainSpend.Hour = HTBaseFunc.NullToInt(dt.Rows[index]["TrainSpendHour"]);
                    info.TrainSpend.Minute = HTBaseFunc.NullToInt(dt.Rows[index]["TrainSpendMinute"]);
                    info.TrainSpend.Second = HTBaseFunc.NullToInt(dt.Rows[index]["TrainSpendSecond"]);

                    // On a duplicate ID the method stops here. Soldiers from earlier rows stay in
                    // the table and later rows are never read. For rows with IDs 5, 7, 5, soldiers
                    // 5 and 7 load and Init returns false.
                    if (!AddItem(info))
                    {
                        SvLogger.Error("SoldierInfoManager Init Fail : Info define error, SoldierID = {0}.", info.SoldierID);
                        return false;
                    }

                    // 属性需求附加
                    DataView dv = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumRequireType.PropertyRequire).ToString()
                                                            + " and SoldierID=" + info.SoldierID.ToString(),
                                                            "", DataViewRowState.CurrentRows);
                    // The view filters table 1 with a RowFilter string built by concatenation,
                    // such as RequireType=<enum value> and SoldierID=12 for soldier 12. Each
                    // matching row adds one requirement, in view order with no explicit sort. If
                    // no row matches, no requirement is added.
                    for (int i = 0; i < dv.Count; ++i)
                    {
                        ProperityRequireInfo proReqInfo = new ProperityRequireInfo();
                        proReqInfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dv[i]["RequireNamedID"]);
                        proReqInfo.RequireNum = HTBaseFunc.NullToInt(dv[i]["RequireValue"]);
                        info.AddProperityRequire(proReqInfo);
                    }

                    // 建筑需求附加
                    dv = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumRequireType.BuildRequire).ToString()
                                                            + " and SoldierID=" + info.SoldierID.ToString(),
                                                            "", DataViewRowState.CurrentRows);
                    // Uses the same filter with the build type. Here RequireValue is stored as a
                    // required level, whereas property and resource rows store it as a count.
                    for (int i = 0; i < dv.Count; ++i)
                    {
                        BuildRequireInfo buildReqInfo = new BuildRequireInfo();
                        buildReqInfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dv[i]["RequireNamedID"]);
                        buildReqInfo.RequireLevel = HTBaseFunc.NullToInt(dv[i]["RequireValue"]);
                        info.AddBuildRequire(buildReqInfo);
                    }

                    // 资源需求附加
                    dv = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumRequireType.ResourceRequire).ToString()
                                                            + " and SoldierID=" + info.SoldierID.ToString(),
                                                            "", DataViewRowState.CurrentRows);
                    // Resource rows read RequireNamedID and RequireValue the same way property
                    // rows do.
                    for (int i = 0; i < dv.Count; ++i)
                    {
                        ResourceRequireInfo resReqInfo = new ResourceRequireInfo();
                        resReqInfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dv[i]["RequireNamedID"]);
                        resReqInfo.RequireNum = HTBaseFunc.NullToInt(dv[i]["RequireValue"]);
                        info.AddResourceRequire(resReqInfo);
                    }

                    // 科技需求附加
                    dv = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumRequireType.TechnologyRequire).ToString()
                                                            + " and SoldierID=" + info.SoldierID.ToString(),
                                                            "", DataViewRowState.CurrentRows);
                    // Technology rows, like build rows, treat RequireValue as a level.
                    for (int i = 0; i < dv.Count; ++i)
                    {
                        TechnologyRequireInfo technologyReqInfo = new TechnologyRequireInfo();
                        technologyReqInfo.NamedID = (EnumNamed)HTBaseFunc.NullToInt(dv[i]["RequireNamedID"]);
                        technologyReqInfo.RequireLevel = HTBaseFunc.NullToInt(dv[i]["RequireValue"]);
                        info.AddTechnologyRequire(technologyReqInfo);
                    }

                    // 宝物需求附加
                    dv = new DataView(ds.Tables[1], "RequireType=" + ((int)EnumRequireType.CimeliaRequire).ToString()
                                                            + " and SoldierID=" + info.SoldierID.ToString(),
                                                            "", DataViewRowState.CurrentRows);
                    // Cimelia rows keep RequireNamedID as a plain int ID instead of casting it to
                    // EnumNamed.
                    for (int i = 0; i < dv.Count; ++i)
                    {
                        CimeliaRequireInfo cimeliaReqInfo = new CimeliaRequireInfo();
                        cimeliaReqInfo.CimeliaID = HTBaseFunc.NullToInt(dv[i]["RequireNamedID"]);
                        cimeliaReqInfo.RequireNum = HTBaseFunc.NullToInt(dv[i]["RequireValue"]);
                        info.AddCimeliaRequire(cimeliaReqInfo);
                    }
                }

                // Requirement rows whose SoldierID matches no row of table 0 are never read.
                return true;
            }
            else
            {
                SvLogger.Error("SoldierInfoManager Init Fail : Cannot init with empty dataset.");
                return false;
            }
        }

        #endregion

        #region 加载时使用，其他时候不要使用
        /// <summary>
        /// Rejects a second item with the same SoldierID and leaves the stored one in place. A null
        /// item throws when its SoldierID is read.
        /// </summary>
        public bool AddItem(SoldierInfo item)
        {
            if (_soldierList.Contains(item.SoldierID))
                return false;

            _soldierList.Add(item.SoldierID, item);

            return true;
        }
        #endregion

        #region 取一个兵种信息
        /// <summary>
        /// Returns null for any ID that was not loaded. The guild soldier and guild general lookups
        /// therefore get null rather than an exception.
        /// </summary>
        public SoldierInfo GetItem(int soldierID)
        {
            if (_soldierList.Contains(soldierID))
                return (SoldierInfo)_soldierList[soldierID];

            return null;
        }

        /// <summary>
        /// Hands out the live table itself, so any change a caller makes alters what every later
        /// lookup sees.
        /// </summary>
        public Hashtable GetSoldierList()
        {
            return _soldierList;
        }

        /// <summary>
        /// Builds a new list of each soldier whose notNPC value equals the argument; the Camp field
        /// is not consulted. Hashtable enumeration order is unspecified, so the result order is
        /// too. If nothing matches, the list is empty.
        /// </summary>
        public ArrayList GetSoldierList(int camp)
        {
            ArrayList rc = new ArrayList();
            foreach (DictionaryEntry rcDic in _soldierList)
            {
                SoldierInfo rcItem = (SoldierInfo)(rcDic.Value);
                if (camp == rcItem.notNPC)
                    rc.Add(rcItem);
            }

            return rc;
        }
        #endregion

        /// <summary>
        /// Keyed by SoldierID as a boxed int, with SoldierInfo values. In the shown code only
        /// AddItem adds to it.
        /// </summary>
        private Hashtable _soldierList = new Hashtable();

        #region 构造
        static private SoldierInfoManager _instance = new SoldierInfoManager();
        #endregion
    }	
}
