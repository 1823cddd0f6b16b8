/*
 * Wraps the guild, currency, effect, theurgy, battle-report and trade database calls behind one
 * shared helper, _htdbf. Each method builds an ArrayList of named, typed parameters through
 * GenStoredProcedureParam and runs one stored procedure through ExecStoredProcedure. Any returned
 * rows are mapped with DataMapping.RowMapping or read column by column. A non-zero return code is
 * logged at error level and then rethrown, so the method's own catch logs it again at fatal level
 * and returns a neutral value: null for lookups, false for writes, or 0 for numbers and new ids.
 * Every method shown holds lock(this) for its whole body, so calls on one DbAccess instance run
 * one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using ServerUtility;

namespace FengShenServer
{
    public partial class DbAccess
    {
        #region 公会
        // 加载公会联盟列表
        public List<Game.GuildLite> LoadGuildRelation(int guildid, int dtype)
        {
            // The lock covers building the parameters, running the procedure, reading GetLastError
            // and mapping the rows. No other method shown here can run on the same helper between
            // the failed call and the error text being read.
            lock (this)
            {
                try
                {
                    // Two parameters are sent, in this order: the guild id, then dtype, which goes
                    // under the name p_status.
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_guildid", "int", guildid, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_status", "int", dtype, false);
                    inParm.Add(param);
                    // This overload takes a ref DataTable because the procedure returns rows; the
                    // write-only calls further down use the overload without it.
                    int ret = _htdbf.ExecStoredProcedure("xsp_LoadGuildRelation",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    // Any non-zero code is logged together with the helper's last error text and
                    // then thrown. The catch below logs it once more, and the caller only ever
                    // sees null.
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildRelation Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_LoadGuildRelation Fail");
                    }

                    // No rows gives null rather than an empty list, which is the same value a
                    // failure gives. Callers must null-check and cannot tell an empty relation set
                    // from an error.
                    if (resultTable == null || resultTable.Rows.Count <= 0)
                    {
                        return null;
                    }

                    List<Game.GuildLite> relation = new List<Game.GuildLite>();
                    foreach (DataRow row in resultTable.Rows)
                    {
                        // Each row becomes one GuildLite. If a single row fails to map, the whole
                        // list is dropped and the catch returns null.
                        Game.GuildLite guildLite = DataMapping.RowMapping<Game.GuildLite>(row);
                        relation.Add(guildLite);
                    }
                    resultTable.Dispose();
                    return relation;
                }
                catch (Exception e)
                {
                    // This catch receives failed procedures, mapping errors and cast errors alike,
                    // each with one fatal log entry.
                    SvLogger.Fatal(e, "LoadGuildRelation Exception");
                    return null;
                }
            }
        }

        // 公会事件记录
        public bool GuildAddLog(int guildid, string log)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_guildid", "int", guildid, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_log", "string", log, false);
                    inParm.Add(param);
                    // No result table is requested, so success depends only on the procedure
                    // returning 0.
                    int ret = _htdbf.ExecStoredProcedure("xsp_GuildAddLog",
                        ref inParm,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GuildAddLog Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GuildAddLog Fail");
                    }
                    // True means the procedure returned 0. Every non-zero code and every exception
                    // ends in false.
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "GuildAddLog Exception");
                    return false;
                }
            }
        }

        // 加载公会排行
        public List<Game.GuildRank> LoadGuildRank()
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    // xsp_GuildSort takes no parameters, but the empty inParm list still has to be
                    // passed by ref.
                    int ret = _htdbf.ExecStoredProcedure("xsp_GuildSort",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GuildSort Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GuildSort Fail");
                    }

                    // An empty ranking comes back as null, not as an empty list.
                    if (resultTable == null || resultTable.Rows.Count <= 0)
                    {
                        return null;
                    }

                    // Rows are added in the order the procedure returns them, and nothing here
                    // sorts them. Any ranking order therefore comes from xsp_GuildSort.
                    List<Game.GuildRank> guilds = new List<Game.GuildRank>();
                    foreach (DataRow row in resultTable.Rows)
                    {
                        Game.GuildRank guildRank = DataMapping.RowMapping<Game.GuildRank>(row);
                        guilds.Add(guildRank);
                    }
                    resultTable.Dispose();
                    return guilds;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "LoadGuildRank Exception");
                    return null;
                }
            }
        }

        // 加载全部公会列表，用于载入cache
        public List<Game.GuildLite> LoadGuildList()
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    // This returns the same GuildLite type as LoadGuildRelation but sends no
                    // filter parameter, so one result shape serves both the filtered and the full
                    // list.
                    int ret = _htdbf.ExecStoredProcedure("xsp_LoadGuildList",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_LoadGuildList Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_LoadGuildList Fail");
                    }

                    // As in the other loaders, zero guilds and a failed call both give null. Code
                    // that fills a cache from this result has to treat null as "nothing loaded".
                    if (resultTable == null || resultTable.Rows.Count <= 0)
                    {
                        return null;
                    }

                    List<Game.GuildLite> guilds = new List<Game.GuildLite>();
                    foreach (DataRow row in resultTable.Rows)
                    {
                        Game.GuildLite guildLite = DataMapping.RowMapping<Game.GuildLite>(row);
                        guilds.Add(guildLite);
                    }
                    resultTable.Dispose();
                    return guilds;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "LoadGuildList Exception");
                    return null;
                }
            }
        }

        #endregion

        #region 货币相关

        // 获得财富数
        public int GetMoney(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userid, false);
                    inParm.Add(param);
                    // GetMoney and GetGift run the same xsp_GetMoney procedure with the same
                    // single user-id parameter.
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetMoney",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetMoney Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GetMoney Fail");
                    }

                    // A missing row gives 0, the same value returned for a failure or for a real
                    // zero balance.
                    if (resultTable == null || resultTable.Rows.Count <= 0)
                        return 0;

                    // The (int) unboxing needs column 0 to arrive as exactly Int32. A long or
                    // decimal value would throw InvalidCastException, and the catch would turn
                    // that into 0.
                    int money = (int)resultTable.Rows[0][0];
                    resultTable.Dispose();
                    return money;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "GetMoney Exception");
                    return 0;
                }
            }
        }

        // 获得钱券数
        public int GetGift(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userid, false);
                    inParm.Add(param);
                    // This is the same procedure call as GetMoney. The only difference is the
                    // column read from the first row: GetMoney reads column 0, this method reads
                    // column 1.
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetMoney",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetMoney Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GetMoney Fail");
                    }

                    if (resultTable == null || resultTable.Rows.Count <= 0)
                        return 0;

                    // If the result has only one column, indexing column 1 throws and the method
                    // returns 0. The same Int32 unboxing rule as GetMoney applies.
                    int gift = (int)resultTable.Rows[0][1];
                    resultTable.Dispose();
                    return gift;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "GetMoney Exception");
                    return 0;
                }
            }
        }

        // 修改财富
        public bool ModifyMoney(int userid, int money, MoneyLogOp type)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userid, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_money", "int", money, false);
                    inParm.Add(param);
                    // The MoneyLogOp value is sent as its underlying int.
                    param = _htdbf.GenStoredProcedureParam(
                        "p_type", "int", (int)type, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_ModifyMoney",
                        ref inParm,
                        string.Empty);

                    if (ret != 0)
                    {
                        // Return code 1 returns false at once, with no log entry. Any other
                        // non-zero code is logged at error level, thrown and logged again at fatal
                        // level before also returning false, so callers get the same false for
                        // both cases.
                        if (ret == 1) return false;
                        SvLogger.Error("xsp_ModifyMoney Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_ModifyMoney Fail");
                    }
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "ModifyMoney Exception");
                    return false;
                }
            }
        }

        #endregion

        #region Others

        // 修改财富数和不在线灭亡天数
        public bool ModifyMoneyAndBzmCount(int userid, int money, int bzmcount)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userid, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_money", "int", money, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_bzmcount", "int", bzmcount, false);
                    inParm.Add(param);
                    // Money and the bzm count are passed together, so both values reach the
                    // database in one procedure execution.
                    int ret = _htdbf.ExecStoredProcedure("xsp_ModifyMoneyAndBzmCount", ref inParm, string.Empty);

                    if (ret != 0)
                    {
                        // Same return-code rule as ModifyMoney: code 1 gives a quiet false, and
                        // any other non-zero code is logged and gives false.
                        if (ret == 1)
                            return false;
                        SvLogger.Error("ModifyMoneyAndBzmCount Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("ModifyMoneyAndBzmCount Fail");
                    }
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "ModifyMoney Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends one user's effect group, expiry time and target text to xsp_UpdateCummulateEffect.
        /// It returns true on code 0, false without logging on code 1, and false after error and
        /// fatal logs on any other code or exception.
        /// </summary>
        public bool UpdatePlayerCummulateEffectInfo(int userID, int groupID, DateTime expireTime, string strTarget)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userID", "int", userID, false);
                    inParm.Add(param);
                    // groupID is an int in C# but is declared to the procedure as smallint, so it
                    // has to fit that type's range of -32768 to 32767.
                    param = _htdbf.GenStoredProcedureParam(
                        "p_groupID", "smallint", groupID, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_expireTime", "datetime", expireTime, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_target", "string", strTarget, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_UpdateCummulateEffect",
                        ref inParm,
                        string.Empty);

                    if (ret != 0)
                    {
                        if (ret == 1)
                            return false;
                        SvLogger.Error("xsp_UpdateCummulateEffect Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_UpdateCummulateEffect Fail");
                    }
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "xsp_UpdateCummulateEffect Exception");
                    return false;
                }
            }
        }

        // TheurgyEveryday
        public bool UpdateOptTheurgyRecord(int userID, string optClass, string optID, DateTime optTime, int useCnt)
        {
            lock (this)
            {
                try
                {
                    // Five parameters are sent: the user id, optClass and optID as strings,
                    // optTime as a datetime, and useCnt under the name p_data.
                    ArrayList inParm = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userID", "int", userID, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_optClass", "string", optClass, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_optID", "string", optID, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_optTime", "datetime", optTime, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_data", "int", useCnt, false);
                    inParm.Add(param);

                    // This is a write-only call, so only the integer return code is examined.
                    int ret = _htdbf.ExecStoredProcedure("xsp_updateplayertheurgyoperate", ref inParm, string.Empty);

                    if (ret != 0)
                    {
                        // Code 1 returns false quietly, matching the other update methods in this
                        // region; any other non-zero code is logged and then returns false.
                        if (ret == 1) return false;
                        SvLogger.Error("xsp_updateplayertheurgyoperate Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_updateplayertheurgyoperate Fail");
                    }
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "xsp_updateplayertheurgyoperate Exception");
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds a gift amount for a user through xsp_AddGift. Unlike ModifyMoney, type is a plain
        /// int and is sent unchanged as p_type. The return-code rule is the same: 0 gives true, 1
        /// gives false without logging, and anything else is logged and gives false.
        /// </summary>
        public bool AddGift(int userid, int gift, int type)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userid, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_gift", "int", gift, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_type", "int", type, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_AddGift",
                        ref inParm,
                        string.Empty);

                    if (ret != 0)
                    {
                        if (ret == 1) return false;
                        SvLogger.Error("xsp_AddGift Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_AddGift Fail");
                    }
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "AddGift Exception");
                    return false;
                }
            }
        }

        #endregion

        #region 战报

        // 查询战报(没有压缩字段)
        public Game.Report GetReport(int reportID)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_reportid", "int", reportID, false);
                    inParm.Add(param);
                    // Looks a report up by its id alone; the user id is not part of this lookup.
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetReport",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetReport Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GetReport Fail");
                    }

                    // A missing report gives null, just as a failed call does.
                    if (resultTable == null || resultTable.Rows.Count <= 0)
                    {
                        return null;
                    }

                    // Only the first row is mapped; any further rows are ignored.
                    Game.Report report = DataMapping.RowMapping<Game.Report>(resultTable.Rows[0]);
                    resultTable.Dispose();
                    return report;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "GetReport Exception");
                    return null;
                }
            }
        }

        // 通过某角色的不同reportid，查询战报
        public Game.Report GetReport(int userID, int reportID)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userID, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_reportid", "int", reportID, false);
                    inParm.Add(param);
                    // The result is handled the same way as in the one-argument overload, but
                    // xsp_GetReportByUser also receives the user id, so the row returned depends
                    // on both values.
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetReportByUser",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetReportByUser Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GetReportByUser Fail");
                    }

                    if (resultTable == null || resultTable.Rows.Count <= 0)
                    {
                        return null;
                    }

                    Game.Report report = DataMapping.RowMapping<Game.Report>(resultTable.Rows[0]);
                    resultTable.Dispose();
                    return report;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "GetReport Exception");
                    return null;
                }
            }
        }

        // 删除战报
        public bool RemoveReport(int reportID)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_reportid", "int", reportID, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_RemoveReport",
                        ref inParm,
                        string.Empty);

                    // Unlike the money writers, this method has no quiet code-1 path: every
                    // non-zero code is logged at both levels and gives false.
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_RemoveReport Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_RemoveReport Fail");
                    }
                    // True means only that the procedure returned 0. This method does not check
                    // whether a report with that id existed.
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "RemoveReport Exception");
                    return false;
                }
            }
        }

        // 清空战报
        public bool ClearReports(int userID)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userID, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_ClearReports",
                        ref inParm,
                        string.Empty);

                    // Every non-zero code is logged and gives false. True does not report how many
                    // reports were removed.
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_ClearReports Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_ClearReports Fail");
                    }
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "ClearReports Exception");
                    return false;
                }
            }
        }

        // 用户战报列表(不含解压缩), 用于Session保存
        public List<Game.Report> GetUserReports(int userid)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userid, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetUserReports",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetUserReports Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GetUserReports Fail");
                    }

                    // A user with no reports gets null, not an empty list, so session code that
                    // stores this value has to handle null.
                    if (resultTable == null || resultTable.Rows.Count <= 0)
                    {
                        return null;
                    }

                    List<Game.Report> reports = new List<Game.Report>();
                    foreach (DataRow row in resultTable.Rows)
                    {
                        // Every row is mapped to a full Report; one row that fails to map makes
                        // the whole call return null.
                        reports.Add(DataMapping.RowMapping<Game.Report>(row));
                    }
                    resultTable.Dispose();
                    return reports;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "GetUserReports Exception");
                    return null;
                }
            }
        }


        // 获得某用户某类型的战报
        public List<int> GetReports(int userID, string category)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userID, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_category", "string", category, false);
                    inParm.Add(param);
                    // The category string is sent as given; matching rows against it happens
                    // inside xsp_GetReports.
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetReports",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetReports Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GetReports Fail");
                    }

                    if (resultTable == null || resultTable.Rows.Count <= 0)
                    {
                        return null;
                    }

                    List<int> reportid = new List<int>();
                    foreach (DataRow row in resultTable.Rows)
                    {
                        // Only column 0 of each row is read, and it is unboxed directly as Int32.
                        // Any other numeric column type throws, and the whole call returns null.
                        reportid.Add((int)row[0]);
                    }
                    resultTable.Dispose();
                    return reportid;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "GetReports Exception");
                    return null;
                }
            }
        }

        // 获得某用户最新战报
        public List<int> GetReports(int userID)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userID, false);
                    inParm.Add(param);
                    // Same shape as the category overload, but this one calls xsp_GetNewReports
                    // and sends only the user id.
                    int ret = _htdbf.ExecStoredProcedure("xsp_GetNewReports",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_GetNewReports Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_GetNewReports Fail");
                    }

                    if (resultTable == null || resultTable.Rows.Count <= 0)
                    {
                        return null;
                    }

                    List<int> reportid = new List<int>();
                    foreach (DataRow row in resultTable.Rows)
                    {
                        // The id list keeps the row order from the procedure; nothing here sorts
                        // or limits it.
                        reportid.Add((int)row[0]);
                    }
                    resultTable.Dispose();
                    return reportid;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "GetReports Exception");
                    return null;
                }
            }
        }

        // 保存战报
        public int AddReport(int userid, string category, string title, string start, string startPos, string occur, string occurPos, string content, byte[] blobContent)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", userid, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_category", "string", category, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_title", "string", title, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_start", "string", start, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_startPos", "string", startPos, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_occur", "string", occur, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_occurPos", "string", occurPos, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_content", "string", content, false);
                    inParm.Add(param);
                    // The raw byte array is sent as a blob parameter next to the text content, so
                    // both are stored by one procedure call.
                    param = _htdbf.GenStoredProcedureParam(
                        "p_blobContent", "blob", blobContent, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_AddReport",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_AddReport Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_AddReport Fail");
                    }

                    // No row check comes before this read. A null or empty result throws here, the
                    // exception is caught, and the method returns 0, so callers see 0 for both
                    // failure and an empty result. Convert.ToInt32 also accepts wider types: a
                    // 64-bit value of 42 becomes 42, while a value above int.MaxValue throws
                    // OverflowException and likewise ends as 0.
                    int reportid = Convert.ToInt32(resultTable.Rows[0][0]);

                    resultTable.Dispose();
                    return reportid;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "AddReport Exception");
                    return 0;
                }
            }
        }

        #endregion

        #region 交易
        // 保存报价
        public bool SaveDeal(Game.DealItem item)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    // Eleven fields of item are sent in this order. DealID is not among them; it
                    // is read back from the procedure's result below.
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_userid", "int", item.UserID, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_cityid", "int", item.CityID, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_resource", "int", item.Resource, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_amount", "int", item.Amount, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_price", "int", item.Price, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_dealtime", "datetime", item.DealTime, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_maxdealseconds", "int", item.MaxDealSeconds, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_status", "int", item.Status, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_guilddeal", "int", item.GuildDeal, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_type", "int", item.Type, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_relativeID", "int", item.RelativeID, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_DealSave",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_DealSave Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_DealSave Fail");
                    }

                    // An empty result gives false even though the procedure returned 0, and in
                    // that case item.DealID is left unchanged.
                    if (resultTable == null || resultTable.Rows.Count <= 0)
                        return false;

                    // The new id is written into the caller's own item, so a true return means
                    // item now carries the stored deal's id. On any false return item keeps
                    // whatever DealID it had before.
                    item.DealID = Convert.ToInt32(resultTable.Rows[0][0]);
                    resultTable.Dispose();
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "SaveDeal Exception");
                    return false;
                }
            }
        }

        // 修改报价
        public bool ModifyDeal(int dealid, DateTime dealtime, int status, int relativeID)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    // A result table is requested but never read; only the return code decides the
                    // outcome.
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_dealid", "int", dealid, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_dealtime", "datetime", dealtime, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_status", "int", status, false);
                    inParm.Add(param);
                    param = _htdbf.GenStoredProcedureParam(
                        "p_relativeID", "int", relativeID, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_DealModify",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_DealModify Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_DealModify Fail");
                    }
                    // True means the procedure returned 0. This method does not confirm that a
                    // deal with that id was changed.
                    resultTable.Dispose();
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "ModifyDeal Exception");
                    return false;
                }
            }
        }

        // 删除报价
        public bool RemoveDeal(int dealid)
        {
            lock (this)
            {
                try
                {
                    ArrayList inParm = new ArrayList();
                    DataTable resultTable = new DataTable();
                    HTDBBaseFunc.StoredProcedureParam param = _htdbf.GenStoredProcedureParam(
                        "p_dealid", "int", dealid, false);
                    inParm.Add(param);
                    int ret = _htdbf.ExecStoredProcedure("xsp_DealRemove",
                        ref inParm,
                        ref resultTable,
                        string.Empty);

                    // Any non-zero code is logged and gives false; there is no quiet code-1 case
                    // here.
                    if (ret != 0)
                    {
                        SvLogger.Error("xsp_DealRemove Fail:{0}", _htdbf.GetLastError());
                        throw new Exception("xsp_DealRemove Fail");
                    }
                    // As in ModifyDeal, the table passed to the procedure is disposed without
                    // being read.
                    resultTable.Dispose();
                    return true;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "RemoveDeal Exception");
                    return false;
                }
            }
        }

        // 记录交易日志
        public bool AddDealLog(int buy, int sell, int buycity, int sellcity, int resource, int amount, int fee)
        {
            lock (this)
            {
                try
                {
                    // The deal log is written with a direct insert rather than a stored procedure.
                    // The arguments follow the column order, which differs from the parameter
                    // order: AddDealLog(1, 2, 10, 20, ...) binds buy=1, sell=2, buycity=10,
                    // sellcity=20 and writes buyid 1, buycity 10, sellid 2, sellcity 20. All seven
                    // values are ints, formatted straight into the statement text.
                    _htdbf.ExecuteNoQuery(string.Format("insert into deallog (buyid, buycity, sellid, sellcity, resource, amount, fee) values ({0}, {1}, {2}, {3}, {4}, {5}, {6})",
                        buy, buycity, sell, sellcity, resource, amount, fee), string.Empty);

                    // No return value is examined here; only an exception from ExecuteNoQuery
                    // makes this method return false.
                    return true;
                }
                catch (Exception e)
                {
                    // This catch logs the exception's own message, not the fixed method-name text
                    // the other methods use.
                    SvLogger.Fatal(e, e.Message);
                    return false;
                }
            }
        }
        #endregion
    }
}
