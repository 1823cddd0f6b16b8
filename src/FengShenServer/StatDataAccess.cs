/*
 * Writes server statistics and game logs into a MySQL database through one HTDBBaseFunc connection
 * held by a singleton. ConnectDatabase must succeed before any logging method can reach the
 * database, and DisconnectDatabase closes that connection. Each write method builds its SQL with
 * string.Format, passes free text through EscapeSql, and runs the statement under lock(this).
 * Fight records and operation logs are pushed to DbAccessPool queues as delegates that later call
 * the matching _Exec method. Login, character and battle counters instead run directly on the
 * caller's thread. Every statement-executing method catches its own exceptions, while a failed
 * connect throws.
 */
#define DEBUG
#region 命名空间
using System;
using VirtualWorld;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using ServerUtility;
using FengShenServer;
using FengShenServer.Game;
#endregion

namespace FengShenServer
{
    /// <summary>
    /// 该类用于将服务器的一些统计数据存入web数据库
    /// </summary>
    public class StatDataAccess : Singleton<StatDataAccess>
    {
        #region 数据
        /// <summary>
        /// This is the single connection used by every method below. Each write method takes
        /// lock(this) before using it, so concurrent callers run their statements one at a time.
        /// </summary>
        private HTDBBaseFunc _htdbf = new HTDBBaseFunc();
        #endregion

        // 连接关闭
        #region ConnectDatabase
        public void ConnectDatabase(string dbServerName, string dbServerPort, string dbDatabaseName, string dbUserName, string dbUserPass)
        {
            // Set before the connect attempt, so the mode is in place for that attempt as well as
            // for later statements.
            _htdbf.ProcessErrorMode = HTDBBaseFunc.ProcessErrorModeEnum.None;
            //利用WEB服务器数据库连接方式
            if (!_htdbf.ConnectDatabase(HTDBBaseFunc.ConnectionTypeEnum.MySql, dbServerName, dbServerPort, dbDatabaseName, dbUserName, dbUserPass))
            {
                // The log records server, port, database and user but not the password. The same
                // last-error text is then thrown, so a failed connect stops the caller rather than
                // leaving the singleton silently unconnected.
                SvLogger.Error("StatDataAccess Connect Fail : DbServerType=MySql, DbServerName={0}, DbServerPort = {1}, DbDatabaseName={2}, DbUserName={3}, ErrMsg={4}.",
                    dbServerName,dbServerPort, dbDatabaseName, dbUserName, _htdbf.GetLastError());
                throw new Exception(_htdbf.GetLastError());
            }
            SvLogger.Info("StatDataAccess Connect Succ : DbServerType=MySql, DbServerName={0}, DbServerPort = {1}, DbDatabaseName={2}, DbUserName={3}", dbServerName, dbServerPort, dbDatabaseName, dbUserName);
        }
        #endregion
        #region DisconnectDatabase
        public void DisconnectDatabase()
        {
            // Both the disconnect and the log line are skipped when DataBaseConnected is false.
            if (_htdbf.DataBaseConnected)
            {
                _htdbf.DisConnectDatabase();
                SvLogger.Info("StatDataAccess Disconnect Database.");
            }
        }
        #endregion

        #region 字符串转义 EscapeSql
        /// <summary>
        /// Prepares text for a single-quoted MySQL literal by doubling each backslash and each
        /// single quote, so it's becomes it''s and a\b becomes a\\b. A null input returns null,
        /// which string.Format renders as an empty string, so the stored value is ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        #endregion

        // 统计日志
        #region SaveLoginLog
        private void SaveLog(string logname, string flag, int count)
        {
            // Shared by the three count logs, where logname selects the table and the public
            // wrappers below pass fixed names. For example, SaveLoginLog("peak", 120) runs insert
            // into loginlog (amount, logtime, flag) values (120, now(), 'peak'). The timestamp
            // comes from the database clock through now(), not from the server.
            lock (this)
            {
                try
                {
                    // Any exception is discarded and the return value is ignored, so a failed
                    // insert is neither logged nor reported to the caller.
                    _htdbf.ExecuteNoQuery(string.Format("insert into {0} (amount, logtime, flag) values ({1}, now(), '{2}')", logname, count, EscapeSql(flag)),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Targets the loginlog table; the two methods below differ only in using newcharlog and
        /// totalcharlog.
        /// </summary>
        public void SaveLoginLog(string flag, int count)
        {
            SaveLog("loginlog", flag, count);
        }
        #endregion
        #region SaveNewCharLog
        public void SaveNewCharLog(string flag, int count)
        {
            SaveLog("newcharlog", flag, count);
        }
        #endregion
        #region SaveTotalCharLog
        public void SaveTotalCharLog(string flag, int count)
        {
            SaveLog("totalcharlog", flag, count);
        }
        #endregion

        #region 角色战斗统计 UpdateXXXWin/Draw/Lose
        #region UpdateLootFieldsWin
        /// <summary>
        /// Upsert counter that depends on userid being a unique key of battlelog. The first win for
        /// user 42 inserts a row with lootfields_win = 1. Each later call hits the duplicate key
        /// and raises that column to 2, 3 and so on, leaving the row's other columns as they were.
        /// The eleven methods below repeat this pattern, each bumping its own column. userid is an
        /// int, so it needs no escaping, and exceptions are swallowed as in SaveLog.
        /// </summary>
        public void UpdateLootFieldsWin(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, lootfields_win) values ({0}, 1) on duplicate key update lootfields_win=lootfields_win+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateLootFieldsDraw
        public void UpdateLootFieldsDraw(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, lootfields_draw) values ({0}, 1) on duplicate key update lootfields_draw=lootfields_draw+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateLootFieldsLose
        public void UpdateLootFieldsLose(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, lootfields_lose) values ({0}, 1) on duplicate key update lootfields_lose=lootfields_lose+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateLootCitiesWin
        public void UpdateLootCitiesWin(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, lootcities_win) values ({0}, 1) on duplicate key update lootcities_win=lootcities_win+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateLootCitiesDraw
        public void UpdateLootCitiesDraw(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, lootcities_draw) values ({0}, 1) on duplicate key update lootcities_draw=lootcities_draw+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateLootCitiesLose
        /// <summary>
        /// Same upsert as UpdateLootFieldsWin, on the lootcities_lose column.
        /// </summary>
        public void UpdateLootCitiesLose(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, lootcities_lose) values ({0}, 1) on duplicate key update lootcities_lose=lootcities_lose+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateConquerFieldsWin
        public void UpdateConquerFieldsWin(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, conquerfields_win) values ({0}, 1) on duplicate key update conquerfields_win=conquerfields_win+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateConquerFieldsDraw
        public void UpdateConquerFieldsDraw(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, conquerfields_draw) values ({0}, 1) on duplicate key update conquerfields_draw=conquerfields_draw+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateConquerFieldsLose
        public void UpdateConquerFieldsLose(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, conquerfields_lose) values ({0}, 1) on duplicate key update conquerfields_lose=conquerfields_lose+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateConquerCitiesWin
        public void UpdateConquerCitiesWin(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, conquercities_win) values ({0}, 1) on duplicate key update conquercities_win=conquercities_win+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateConquerCitiesDraw
        public void UpdateConquerCitiesDraw(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, conquercities_draw) values ({0}, 1) on duplicate key update conquercities_draw=conquercities_draw+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #region UpdateConquerCitiesLose
        /// <summary>
        /// Same upsert as UpdateLootFieldsWin, on the conquercities_lose column.
        /// </summary>
        public void UpdateConquerCitiesLose(int userid)
        {
            lock (this)
            {
                try
                {
                    _htdbf.ExecuteNoQuery(string.Format("insert into battlelog (userid, conquercities_lose) values ({0}, 1) on duplicate key update conquercities_lose=conquercities_lose+1", userid),string.Empty);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
        #endregion

        #region 通过在线程池中执行记录战斗 UpdateFightRecord
        /// <summary>
        /// Does not touch the database itself. It wraps a call to UpdateFightRecord_Exec in an
        /// Action and pushes that to DbAccessPool.LongOperationDbAccess. The delegate captures p
        /// and reads its fields only when the queued action is invoked.
        /// </summary>
        public void UpdateFightRecord(FightRecordInfo p)
        {
            DbAccessPool.LongOperationDbAccess.Push(new FengShenServer.Game.Action(delegate()
            {
                this.UpdateFightRecord_Exec(p);
            }));
        }
        #endregion
        #region 记录战斗 UpdateFightRecord_Exec
        /// <summary>
        /// Being public, this can also be called directly to insert on the current thread.
        /// GoodsList goes through Convert.ToString and EscapeSql before being quoted, and
        /// recordTime is quoted in its default string form. The numeric fields are inserted bare.
        /// </summary>
        public void UpdateFightRecord_Exec(FightRecordInfo p)
        {
            lock (this)
            {
                try
                {
                    int re = _htdbf.ExecuteNoQuery(string.Format("insert into fightrecord (UserID,FightType,Level,BeKillNum,Result,GoodsList,RecordTime,KillNum) values ({0},{1},{2},{3},{4},'{5}','{6}',{7})",
                         p.userID, p.fightType, p.level, p.beKillNum, p.result, EscapeSql(Convert.ToString(p.GoodsList)), p.recordTime, p.KillNum),string.Empty);
                    // A negative return is treated as failure and logged at Error level with
                    // GetLastError. An exception instead lands in the catch below and is logged
                    // only at Debug level.
                    if (re < 0)
                    {
                        SvLogger.Error(string.Format("UpdateFightRecord Error: errCode = {0}, errMsg = {1}.", re, _htdbf.GetLastError()));
                    }
                }
                catch (System.Exception exc)
                {
                    SvLogger.Debug(string.Format("UpdateFightRecord Error: errMsg = {0}.", exc.Message));
                }
            }
        }
        #endregion

        #region 保存操作日志
        public void SaveOperationLog(int userID, int operateType, string operateName, DateTime operateTime)
        {
            FengShenServer.Game.Action action = null;
            // The log is dropped without any message unless RecOperLog is enabled in ConfigInfo
            // and StatDbAccess reports itself available. When both hold, the _Exec call is queued
            // with all four arguments captured.
            if (ConfigInfo.Instance.RecOperLog && DbAccessPool.StatDbAccess.IsAvailable)
            {
                if (action == null)
                    action = new FengShenServer.Game.Action(delegate() { this.SaveOperationLog_Exec(userID, operateType, operateName, operateTime); });
                DbAccessPool.StatDbAccess.Push(action);
            }
        }
        #endregion
        #region 执行保存操作日志 SaveOperationLog_Exec
        public void SaveOperationLog_Exec(int userID, int operateType, string operateName, DateTime operateTime)
        {
            lock (this)
            {
                try
                {
                    // operateTime is formatted as yyyy-MM-dd HH:mm:ss with 24-hour time, and
                    // operateName is escaped. operateType is an int but is still placed inside
                    // quotes.
                    int re = _htdbf.ExecuteNoQuery(string.Format("insert into operationlog(OperationType, OperationTime, OperationName, userid) values ('{0}', '{1}', '{2}', {3})",
                            operateType, operateTime.ToString("yyyy-MM-dd HH:mm:ss"), EscapeSql(operateName), userID),string.Empty);
                    // Follows the same negative-return rule as UpdateFightRecord_Exec: log at
                    // Error level with the last error, and never throw.
                    if (re < 0)
                    {
                        SvLogger.Error(string.Format("SaveOperationLog Error: errCode = {0}, errMsg = {1}.", re, _htdbf.GetLastError()));
                    }
                }
                catch (System.Exception exc)
                {
                    SvLogger.Debug(string.Format("SaveOperationLog Error: errMsg = {0}.", exc.Message));
                }
            }
        }
        #endregion
    }
}
