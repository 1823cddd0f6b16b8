/*
 * Reads game state from the database into DataTables, removes stale or inconsistent rows, and
 * writes player operation logs and emperor records. Every method locks this instance and runs
 * through the shared _htdbf component, so calls on one DbAccess never use it at the same time.
 * Failures come back as an ErrInfo rather than an exception: -9999 with _htdbf's last error for
 * query or statement failures, or a stored procedure's own non-zero code. The loaders hand back a
 * table on every path, so callers must check the ErrInfo before using the rows. The two save
 * methods either commit or roll back themselves, or leave that to the caller when notCommit is
 * true.
 */
using System;
using System.Data;
using ServerUtility;
using System.Collections;

namespace FengShenServer
{
    public partial class DbAccess
    {
        #region LoadAllCityResourceInfo 加载所有城市民生资源信息
        /// <summary>
        /// 加载所有城市民生资源信息
        /// </summary>
        public ErrInfo LoadAllCityResourceInfo(out DataTable dt)
        {
            // Locking on this instance serialises this method with every other method here, since
            // they all use the same _htdbf; a second thread waits until the first returns.
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // The implicit inner join drops cityresourceinfo rows whose CityID has no cityinfo
                // row. The owning UserID is put in front of all of A's columns, so the rows can be
                // grouped by player without a second query.
                string sqlCommand = "select B.UserID, A.* from cityresourceinfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                // The out table is created before the query so it is assigned on every path; on
                // failure the caller still gets a table and must go by err.
                dt = new DataTable();
                // OpenDataTable reports success as a bool, and a false result is turned into error
                // code -9999 with the text from GetLastError.
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                // On success err is the ErrInfo created above, untouched by this method.
                return err;
            }
        }
        #endregion

        #region LoadAllCityResourceBuildInfo 加载所有城市民生资源建设信息
        /// <summary>
        /// 加载所有城市民生资源建设信息
        /// </summary>
        public ErrInfo LoadAllCityResourceBuildInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Uses the same join shape as LoadAllCityResourceInfo: build rows for cities
                // missing from cityinfo are not returned, and each row starts with the owner's
                // UserID.
                string sqlCommand = "select B.UserID, A.* from cityresourcebuildinfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region LoadAllCityManageBuildInfo 加载所有城市民生资源管理建设信息
        /// <summary>
        /// 加载所有城市民生资源管理建设信息
        /// </summary>
        public ErrInfo LoadAllCityManageBuildInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Joins citymanagebuildinfo to cityinfo on CityID and puts UserID first, sorted by
                // city.
                string sqlCommand = "select B.UserID, A.* from citymanagebuildinfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }

                return err;
            }
        }
        #endregion

        #region LoadAllCityFieldInfo 加载所有城市开垦信息
        public ErrInfo LoadAllCityFieldInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Field rows are joined to cityinfo, so any field row whose city no longer exists
                // is skipped.
                string sqlCommand = "select B.UserID, A.* from cityfieldinfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }

                return err;
            }
        }
        #endregion

        #region LoadAllCityEnslaveInfo 加载所有城市聚民信息
        public ErrInfo LoadAllCityEnslaveInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // No join is made here, so rows come back even if the named city is gone. Sorting
                // by LairdUserID and then LairdCityID keeps all rows for one user and city next to
                // each other.
                string sqlCommand = "select * from cityenslaveinfo order by LairdUserID, LairdCityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }

                return err;
            }
        }

        #endregion

        #region LoadAllCitySoldierInfo 加载所有征兵庁兵种信息
        /// <summary>
        /// 加载所有征兵庁兵种信息
        /// </summary>
        public ErrInfo LoadAllCitySoldierInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Soldier rows carry the owner's UserID from cityinfo and are sorted by city.
                string sqlCommand = "select B.UserID, A.* from citysoldierinfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }

                return err;
            }
        }
        #endregion

        #region LoadAllCitySoldierTrainInfo 加载所有征兵庁训练兵种信息
        /// <summary>
        /// 加载所有征兵庁训练兵种信息
        /// </summary>
        public ErrInfo LoadAllCitySoldierTrainInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Training rows use the same CityID join and sort as the other city loaders.
                string sqlCommand = "select B.UserID, A.* from citysoldiertraininfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }

                return err;
            }
        }
        #endregion

        #region LoadAllCityDefenceInfo 加载所有城市城防信息
        /// <summary>
        /// 加载所有城市城防信息
        /// </summary>
        public ErrInfo LoadAllCityDefenceInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Defence rows for cities missing from cityinfo are left out by the join.
                string sqlCommand = "select B.UserID, A.* from citydefenceinfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region LoadAllCityDefenceBuildInfo 加载所有城市城防建设信息
        /// <summary>
        /// 加载所有城市城防建设信息
        /// </summary>
        public ErrInfo LoadAllCityDefenceBuildInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Defence build rows come with UserID in front and are ordered by city.
                string sqlCommand = "select B.UserID, A.* from citydefencebuildinfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region LoadAllCityGeneralInfo 加载所有城市武将信息
        /// <summary>
        /// 加载所有城市武将信息
        /// </summary>
        public ErrInfo LoadAllCityGeneralInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // General rows are tied to owners through cityinfo. DelDuplicateEquip relies on
                // the same CityID link to match equipment to users.
                string sqlCommand = "select B.UserID, A.* from citygeneralinfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region LoadAllCityGeneralEquipInfo 加载城市武将械备信息
        public ErrInfo LoadAllCityGeneralEquipInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Equipment rows are not joined to any owner here and are grouped only by
                // GeneralName. A row links to a city only through the general's name in
                // citygeneralinfo.
                string sqlCommand = "select * from citygeneralequipinfo order by GeneralName";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion
        
        #region LoadAllCityDepotSaveRate 加载所有储蓄信息
        /// <summary>
        /// 加载所有储蓄信息
        /// </summary>
        public ErrInfo LoadAllCityDepotSaveRate(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Deposit rate rows are joined to cityinfo and carry the owner's UserID.
                string sqlCommand = "select B.UserID, A.* from citydepotsaverate as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region LoadAllCityDefenceTacticsInfo 加载所有城市城防计略信息
        /// <summary>
        /// 加载所有城市城防计略信息
        /// </summary>
        public ErrInfo LoadAllCityDefenceTacticsInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Tactics rows follow the same CityID join and city ordering.
                string sqlCommand = "select B.UserID, A.* from citydefencetacticsinfo as A, cityinfo as B where A.CityID=B.CityID order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region LoadAllEmperorTechnologyInfo 加载国战科技信息
        public ErrInfo LoadAllEmperorTechnologyInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Reads the whole table with no join, ordered by UserID so each user's rows are
                // adjacent.
                string sqlCommand = "select * from emperortechnologyinfo order by UserID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion
        
        #region LoadAllPlayerElflandExplore 加载精灵之地探险信息
        public ErrInfo LoadAllPlayerElflandExplore(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Reads every exploration row sorted by UserID, with no check against cityinfo.
                string sqlCommand = "select * from playerelflandexplore order by UserID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion
        
        #region LoadAllFavorite 加载所有帝王恩宠表
        /// <summary>
        /// 加载所有帝王恩宠表
        /// </summary>
        public ErrInfo LoadAllFavorite(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // All emperorfavorite rows are returned, grouped by UserID.
                string sqlCommand = "select * from emperorfavorite order by UserID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region LoadAllFamousCityGeneralInfo 加载所有名城武将信息
        /// <summary>
        /// 加载所有名城武将信息
        /// </summary>
        public ErrInfo LoadAllFamousCityGeneralInfo(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // This table holds no CityID and is matched to a city by map position: a row is
                // returned only when both PosX and PosY equal those of a cityinfo row. That city's
                // UserID and CityID are put in front.
                string sqlCommand = "select B.UserID, B.CityID, A.* from FamousCityGeneralInfo as A, cityinfo as B where A.PosX=B.PosX and A.PosY=B.PosY order by CityID";

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion
        
        #region LoadAllUserQuest
        /// <summary>
        /// 加载所有用户活动信息
        /// </summary>
        public ErrInfo LoadAllUserQuest(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Reads the whole quest table in one query; LoadAllUserQuestCount and
                // LoadAllUserQuestSome read the same table in pages instead.
                string sqlCommand = "select * from questuserdata order by userid";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }

                return err;
            }
        }
        #endregion

        #region LoadAllUserQuestCount
        /// <summary>
        /// 获取所有用户活动信息的条数，失败返回-1
        /// </summary>
        public int LoadAllUserQuestCount()
        {
            lock (this)
            {
                // count(1) yields one row even for an empty table, so an empty table gives 0, not
                // -1.
                string sqlCommand = "select count(1) from questuserdata";
                object result = _htdbf.ExecuteScalar(sqlCommand, "");
                // A null scalar is treated as a failed query and reported as -1, which keeps it
                // apart from a real count of 0.
                if (result == null)
                    return -1;

                // The scalar is converted to int by HTBaseFunc.NullToInt.
                return HTBaseFunc.NullToInt(result);
            }
        }
        #endregion

        #region LoadAllUserQuestSome
        /// <summary>
        /// 分段加载用户活动信息
        /// </summary>
        public ErrInfo LoadAllUserQuestSome(int start, int num, out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Uses the MySQL form "limit offset, count": start=2000 and num=1000 return rows
                // 2001 to 3000 in userid, questid order. Sorting on both columns keeps page edges
                // the same from one call to the next, so pages stepped by num cover the table once
                // if it does not change meanwhile.
                string sqlCommand = "select * from questuserdata order by userid, questid limit " + start.ToString() + ", " + num.ToString() + ";";
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }

                return err;
            }
        }
        #endregion

        #region LoadActiveUserForQuest
        /// <summary>
        /// 加载最近若干天内登录过的用户
        /// </summary>
        public ErrInfo LoadActiveUserForQuest(int activeday, out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // The activeday argument is negated so adddate moves back in time: for 7 the
                // filter becomes logintime >= adddate(now(), interval -7 day). The union merges
                // users found in both the history and the current online table, and the outer
                // group by returns each userid once.
                string sqlCommand = string.Format("select userid from (select userid from onlineuserhistory where logintime>=adddate(now(), interval {0} day) group by userid union select userid from onlineuser where logintime>=adddate(now(), interval {0} day)) as T group by userid;", -activeday);
                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }

                return err;
            }
        }
        #endregion

        #region LoadOneUserQuest
        /// <summary>
        /// 加载某个用户活动信息
        /// </summary>
        public ErrInfo LoadOneUserQuest(int userid, out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // The int is appended to the SQL text, so the query matches exactly one userid
                // value.
                string sqlCommand = "select * from questuserdata where userid=" + userid;

                dt = new DataTable();
                if (!_htdbf.OpenDataTable(ref dt, sqlCommand, ""))
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region DelNoCityEmperor 删除玩家帝王信息
        /// <summary>
        /// 删除玩家帝王信息
        /// </summary>
        public ErrInfo DelNoCityEmperor()
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Only player emperors (isnpc=0) with no row in cityinfo are deleted; NPC emperors
                // stay even without cities. The match is made per userid.
                string sqlCommand = "delete from emperorinfo where not exists (select 1 from cityinfo where userid=emperorinfo.userid) and isnpc=0";
                // ExecuteNoQuery below zero is taken as failure; deleting zero rows counts as
                // success.
                if (_htdbf.ExecuteNoQuery(sqlCommand, "") < 0)
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion
        
        #region DelDuplicateEquip 删除重复装备
        /// <summary>
        /// 删除背包中已被武将装备的重复装备
        /// </summary>
        public ErrInfo DelDuplicateEquip()
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // A bag row is deleted only when the same equipuniqueid is held by a general of a
                // city owned by the same userid. The general is found through
                // citygeneralequipinfo.generalname = citygeneralinfo.name and the city's userid
                // through cityinfo. The same item equipped by another user's general leaves the
                // bag row in place.
                string sqlCommand = "delete from playerbagequipinfo where exists (select 1 from citygeneralequipinfo as T1, citygeneralinfo as T2, cityinfo as T3 where T1.generalname=T2.name and T2.cityid=T3.cityid and T1.equipuniqueid=playerbagequipinfo.equipuniqueid and playerbagequipinfo.userid=T3.userid)";
                if (_htdbf.ExecuteNoQuery(sqlCommand, "") < 0)
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region DelErrStateArmy 删除错误状态的军队信息
        /// <summary>
        /// 删除错误状态的军队信息
        /// </summary>
        public ErrInfo DelErrStateArmy()    
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // These four statements run in order and each depends on the one before. First,
                // armies with any general in state 4 or 5 are deleted. Next, general and resource
                // rows whose army is gone are removed, including those freed by the first step.
                // Last, generals in states 6, 7 or 8 that no longer appear in armygeneralinfo are
                // set to state 4. Running the last update before the second delete would miss
                // generals freed in this same call.
                string sqlCommand = "delete from armyinfo where exists (select 1 from armygeneralinfo as A, citygeneralinfo as B where A.general=B.name and B.state in (4,5) and A.armyid=armyinfo.armyid);"
                    + "delete from armygeneralinfo where not exists (select 1 from armyinfo where armyid=armygeneralinfo.armyid);"
                    + "delete from armytakeresource where not exists (select 1 from armyinfo where armyid=armytakeresource.armyid);"
                    + "update citygeneralinfo set state=4 where state in (6,7,8) and not exists (select 1 from armygeneralinfo where general=citygeneralinfo.name);";
                if (_htdbf.ExecuteNoQuery(sqlCommand, "") < 0)
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region DelTimeOutReport 删除过期的通讯报告
        /// <summary>
        /// 删除过期的通讯报告
        /// </summary>
        public ErrInfo DelTimeOutReport()
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                // Works from the time returned by FengShenNetwork.Instance.GetTime(0), not from
                // the database clock. The local name dt here is a DateTime.
                DateTime dt = FengShenNetwork.Instance.GetTime(0);
                // The cutoff is three days before that time: at 12:00, reports created at or
                // before 12:00 three days earlier are deleted.
                dt = dt.AddDays(-3);
                // Formatted with a 24-hour HH and no fractional seconds so the text can be
                // compared with createTime inside the SQL.
                string d = dt.ToString("yyyy-MM-dd HH:mm:ss");
                // Both report and guildreport use the same cutoff and are cleared by one
                // ExecuteNoQuery call.
                string sqlCommand = "delete from report where createTime<='" + d + "';"
                    + "delete from guildreport where createTime<='" + d + "';";

                if (_htdbf.ExecuteNoQuery(sqlCommand, "") < 0)
                {
                    err.ErrCode = -9999;
                    err.ErrMsg = _htdbf.GetLastError();
                }
                return err;
            }
        }
        #endregion

        #region OtherClean 其他清理
        public ErrInfo OtherClean()
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                ArrayList paramList = new ArrayList();
                DataSet dataSet = new DataSet();
                // Calls the stored procedure with no parameters, and the returned DataSet is not
                // read. A return of 0 means success.
                int ret = _htdbf.ExecStoredProcedure("xsp_OtherClean", ref paramList, ref dataSet, "");
                if (ret != 0)
                {
                    err.ErrCode = ret;
                    switch (ret)
                    {
                        // -9999 gets the component's last error text; any other non-zero code is
                        // reported only as "ErrCode=n", because the procedure gives no message.
                        case -9999:
                            err.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            err.ErrMsg = "ErrCode=" + ret.ToString();
                            break;
                    }
                }
                return err;
            }
        }
        #endregion

        #region LoadMaxCityID 加载最大城市ID
        public ErrInfo LoadMaxCityID(out DataTable dt)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                ArrayList paramList = new ArrayList();
                dt = new DataTable();
                // Uses the DataTable overload of ExecStoredProcedure, so the procedure's result
                // rows land in the caller's dt; the return code is mapped the same way as in
                // OtherClean.
                int ret = _htdbf.ExecStoredProcedure("xsp_GetMaxCityID", ref paramList, ref dt, "");
                if (ret != 0)
                {
                    err.ErrCode = ret;
                    switch (ret)
                    {
                        case -9999:
                            err.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            err.ErrMsg = "ErrCode=" + ret.ToString();
                            break;
                    }
                }
                return err;
            }
        }
        #endregion

        #region SavePlayerOperate 保存玩家操作日志
        public ErrInfo SavePlayerOperate(OperateInfo operate, bool notCommit)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();

                ArrayList paramList = new ArrayList();
                // Parameters are built with DbAccessPool.MainDbAccess.DbComponent but run below on
                // this instance's _htdbf. Each is passed by name with its SQL type: user ID as
                // int, operation ID, class and data as varchar, time as datetime.
                HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", operate.UserID, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_operateID", "varchar", operate.OperateID, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_operateClass", "varchar", operate.OperateClass, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_operateTime", "datetime", operate.OperateTime, false);
                paramList.Add(param);
                param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_data", "varchar", operate.Data, false);
                paramList.Add(param);
                // Uses the overload without a result table; only the return code is checked.
                int ret = _htdbf.ExecStoredProcedure("xsp_SavePlayerOperate", ref paramList, "");
                if (ret != 0)
                {
                    err.ErrCode = ret;
                    switch (ret)
                    {
                        case -9999:
                            err.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            err.ErrMsg = "ErrCode=" + ret.ToString();
                            break;
                    }

                    // With notCommit false, this method ends the transaction itself: rollback on
                    // failure, commit on success. With notCommit true, neither is called and the
                    // caller must finish the transaction.
                    if (!notCommit)
                        _htdbf.RollbackTransaction();
                }
                else
                {
                    if (!notCommit)
                        _htdbf.CommitTransaction("");
                }
                return err;
            }
        }
        #endregion

        #region SaveEmperorInfo 存储玩家帝王信息
        /// <summary>
        /// 存储玩家帝王信息
        /// </summary>
        public ErrInfo SaveEmperorInfo(EmperorInfo emperor, bool onlySaveEmperor, bool notCommit)
        {
            lock (this)
            {
                ErrInfo err = new ErrInfo();
                ArrayList paramList = new ArrayList();
                // Each EmperorInfo field is sent with an explicit SQL type; enums are cast to int
                // for the tinyint parameters.
                HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam("p_userid", "int", emperor.UserID, false);
                paramList.Add(param);
                // The bool IsNPC is turned into 1 or 0 for the bit parameter.
                param = _htdbf.GenStoredProcedureParam("p_isNPC", "bit", emperor.IsNPC ? 1 : 0, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_emperorName", "varchar", emperor.EmperorName, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_gender", "bit", emperor.Gender, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_icon", "int", emperor.Icon, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_flagName", "varchar", emperor.FlagName, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_reputation", "bigint", emperor.Reputation, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_camp", "tinyint", emperor.Camp, false);
                paramList.Add(param);
                // A null OfficialPos or BaseDukePos is sent as an empty string instead of failing
                // on .Name; otherwise the position's Name is stored.
                param = _htdbf.GenStoredProcedureParam("p_officialPos", "varchar", emperor.OfficialPos != null ? emperor.OfficialPos.Name : "", false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_dukePos", "varchar", emperor.BaseDukePos != null ? emperor.BaseDukePos.Name : "", false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_league", "varchar", emperor.League, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_leagueOfficialPos", "tinyint", (int)emperor.LeagueOfficialPos, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_leagueProffer", "int", emperor.LeagueProffer, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_pointBouns", "bigint", emperor.PointBouns, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_playerStatus", "tinyint", (int)emperor.PlayerStatus, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_playerStatusEndTime", "datetime", emperor.PlayerStatusEndTime, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_peaceStatus", "tinyint", (int)emperor.PeaceStatus, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_NewInduct", "bit", emperor.NewInduct, false);
                paramList.Add(param);
                param = _htdbf.GenStoredProcedureParam("p_InductStep", "varchar", emperor.InductStep, false);
                paramList.Add(param);
                // Set on _htdbf before the emperor procedure and never reset in this method, so it
                // stays set for the SaveCityInfo calls below and later work on this instance.
                _htdbf.HoldDbTransNoCommit = true;
                // The emperor row is written first; city rows are written only if this succeeds.
                int ret = _htdbf.ExecStoredProcedure("xsp_SaveEmperorInfo_New", ref paramList, "");
                if (ret != 0)
                {
                    err.ErrCode = ret;
                    switch (ret)
                    {
                        case -9999:
                            err.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            err.ErrMsg = "ErrCode=" + ret.ToString();
                            break;
                    }
                    // If the emperor save fails, no city is saved and the method returns at once,
                    // rolling back when notCommit is false.
                    if (!notCommit)
                        _htdbf.RollbackTransaction();

                    return err;
                }
                else
                {
                    // With onlySaveEmperor true the city loop is skipped and err is still the
                    // fresh ErrInfo, so the commit check below sees only the emperor result.
                    if (!onlySaveEmperor)
                    {
                        // Cities are saved one by one with true as the second argument. The loop
                        // stops at the first failure, and err keeps that city's error: with three
                        // cities and the second failing, the third is not saved.
                        foreach (PlayerCityInfo city in emperor.CityList.Values)
                        {
                            err = SaveCityInfo(city, true);
                            if (err.ErrCode != 0)
                                break;
                        }
                    }

                    // The commit or rollback is issued once, after the emperor and every city that
                    // was reached. An empty CityList leaves err unchanged, so the emperor save
                    // alone decides whether to commit.
                    if (!notCommit)
                    {
                        if (err.ErrCode == 0)
                            _htdbf.CommitTransaction("");
                        else
                            _htdbf.RollbackTransaction();
                    }
                    return err;
                }
            }
        }
        #endregion
    }
}
