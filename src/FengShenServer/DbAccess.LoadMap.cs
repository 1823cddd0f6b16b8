/*
 * Reads game configuration and world data from a MySQL database through one shared database
 * component, _htdbf, and hands it back as DataTables, DataSets or typed lists; BuyGoodsItem also
 * runs a purchase procedure and reads back the money left. Each query runs inside lock (this), so
 * calls on one instance reach the component one at a time and each reads the error text of its own
 * query. Stored-procedure and plain-select loaders report through an ErrInfo that stays untouched
 * on success. List loaders map rows with DataMapping.RowMapping and return null on failure.
 * ConnectDatabase has to succeed before any loader can reach the database.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using FengShenServer.Game;
using static FengShenServer.Game.SlotMachine;
using static FengShenServer.Game.Listening;

namespace FengShenServer
{
    public partial class DbAccess
    {
        #region 属性
        /// <summary>
        /// Returns the static _instance field as it stands; this getter never creates or assigns
        /// it.
        /// </summary>
        public static DbAccess Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion
        #region 成员函数
        //取得当前时间
        private DateTime GetTime(int addInterval)
        {
            // Offsets the local clock by addInterval milliseconds. For example, GetTime(1500)
            // called at 12:00:00.000 returns 12:00:01.500, and a negative interval gives a time in
            // the past.
            return System.DateTime.Now.AddMilliseconds(addInterval);
        }
        /// <summary>
        /// Opens the MySQL connection on _htdbf. A failed connect is logged at error level with
        /// every argument except the password, then raised as an Exception carrying the component's
        /// last error, so startup stops instead of running on without a connection.
        /// </summary>
        public void ConnectDatabase(string dbServerName, string dbServerPort, string dbDatabaseName, string dbUserName, string dbUserPass)
        {
            //设置错误处理模式
            _htdbf.ProcessErrorMode = ServerUtility.HTDBBaseFunc.ProcessErrorModeEnum.None;

            // The error mode is assigned just before this call so it is already in effect for the
            // connect attempt itself.
            if (!_htdbf.ConnectDatabase(ServerUtility.HTDBBaseFunc.ConnectionTypeEnum.MySql,
                dbServerName, dbServerPort, dbDatabaseName, dbUserName, dbUserPass))
            {
                SvLogger.Error("DbAccess Connect Fail : DbServerType=MySql, DbServerName={0}, DbServerPort = {1}, DbDatabaseName={2}, DbUserName={3}, ErrMsg={4}.", dbServerName, dbServerPort, dbDatabaseName, dbUserName, _htdbf.GetLastError());
                throw new Exception(_htdbf.GetLastError());
            }
            else
            {
                // The success line, like the failure line, leaves out dbUserPass so the password
                // never reaches the log.
                SvLogger.Info("DbAccess Connect Succ : DbServerType=MySql, DbServerName={0}, DbServerPort = {1}, DbDatabaseName={2}, DbUserName={3}", dbServerName, dbServerPort, dbDatabaseName, dbUserName);
            }
        }
        public void DisconnectDatabase()
        {
            // The connected flag guards the call, so calling this when no connection is open does
            // nothing and writes no log line.
            if (_htdbf.DataBaseConnected == true)
            {
                _htdbf.DisConnectDatabase();
                SvLogger.Info("DbAccess Disconnect Database.");
            }
        }

        /// <summary>
        /// Passes errMsg straight to the component and returns its bool unchanged. Neither this nor
        /// RollbackTransaction takes the lock that the loaders use.
        /// </summary>
        public bool CommitTransaction(string errMsg)
        {
            return _htdbf.CommitTransaction(errMsg);
        }

        public void RollbackTransaction()
        {
            _htdbf.RollbackTransaction();
        }

        // 读mapdata0表
        public ErrInfo LoadMap0(int startPosX, int endPosX, out DataTable dt)
        {
            // Runs xsp_LoadMap0 for the X range given by startPosX and endPosX and returns its
            // rows in dt. On a zero result ei stays as constructed. Any other result goes into
            // ErrCode, with the database error text for -9999 and "ErrCode=<n>" otherwise; a
            // return of 3 gives ErrMsg "ErrCode=3".
            ErrInfo ei = new ErrInfo();
            // The lock on this lets only one query at a time use the shared component. That way
            // GetLastError below reports this query's failure and not one raised by another thread
            // in between.
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();
                ServerUtility.HTDBBaseFunc.StoredProcedureParam sp;
                // Both bounds are declared to the procedure as smallint. The trailing false marks
                // them as inputs, in contrast to p_leftMoney in BuyGoodsItem, which passes true
                // and is read back after the call.
                sp = _htdbf.GenStoredProcedureParam("p_startPosX", "smallint", startPosX, false);    //开始位置X
                arrayParam.Add(sp);
                sp = _htdbf.GenStoredProcedureParam("p_endPosX", "smallint", endPosX, false);        //结束位置X
                arrayParam.Add(sp);

                // dt is assigned before the call, so the out parameter holds a DataTable object
                // even when the procedure fails. Callers should check ei before trusting its rows.
                dt = new DataTable();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadMap0", ref arrayParam, ref dt, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        // 读mapdata1表
        public ErrInfo LoadMap1(out DataTable dt)
        {
            // Same flow as LoadMap0, but xsp_LoadMap1 takes no parameters. An empty ArrayList is
            // still created because the component takes the list by ref.
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                dt = new DataTable();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadMap1", ref arrayParam, ref dt, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        // 读mapdata2表
        public ErrInfo LoadMap2(out DataTable dt)
        {
            // Parameterless read of xsp_LoadMap2 into dt, with the same result-code handling as
            // the other map loaders: zero leaves ei untouched, -9999 takes the database error
            // text.
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                dt = new DataTable();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadMap2", ref arrayParam, ref dt, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        // 读mapdata3表
        public ErrInfo LoadMap3(out DataTable dt)
        {
            // Parameterless read of xsp_LoadMap3. Any non-zero code other than -9999 becomes
            // "ErrCode=<n>", so the caller still sees the raw number in ErrCode.
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                dt = new DataTable();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadMap3", ref arrayParam, ref dt, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        // 读mapdata4表
        public ErrInfo LoadMap4(out DataTable dt)
        {
            // Parameterless read of xsp_LoadMap4 into a fresh DataTable, under the same lock and
            // error mapping as LoadMap1 to LoadMap3.
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                dt = new DataTable();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadMap4", ref arrayParam, ref dt, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        // 读gmuser表
        public ErrInfo LoadGMName(out DataTable dt)
        {
            // Runs a plain select of loginname from gmuser instead of a stored procedure.
            // OpenDataTable reports only success or failure, so every failure is recorded as -9999
            // with the component's error text.
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                string sql = @"select loginname from gmuser";

                dt = new DataTable();
                if (_htdbf.OpenDataTable(ref dt, sql, "") == false)
                {
                    ei.ErrCode = -9999;	//mysql错误
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }
        // 读MapData5表
        public ErrInfo LoadMap5(out DataTable dt)
        {
            // Parameterless read of xsp_LoadMap5; the result code is copied into ei exactly as in
            // the other map loaders.
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                dt = new DataTable();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadMap5", ref arrayParam, ref dt, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        public ErrInfo LoadMapFieldLevelInfo(out DataTable dt)
        {
            // Reads the rows of xsp_LoadMapFieldLevelInfo into dt. A non-zero code is copied to
            // ErrCode, and only -9999 fetches the database's own message.
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                dt = new DataTable();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadMapFieldLevelInfo", ref arrayParam, ref dt, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        #endregion
        /// <summary>
        /// Maps every row of slotmachinereward onto a Reward. Returns an empty list when there are
        /// no rows, and null when the query fails or on an exception, which is logged as fatal.
        /// </summary>
        public List<Reward> LoadSlotMachineReward()
        {
            lock (this)
            {
                try
                {
                    DataTable dt = new DataTable();
                    // A false return from OpenDataTable is logged with the component's error and
                    // turned into null, so callers can tell a failed read from an empty table,
                    // which yields an empty list.
                    if (!_htdbf.OpenDataTable(ref dt, string.Format("select * from slotmachinereward"), string.Empty))
                    {
                        SvLogger.Error("LoadSlotMachineReward query failed: {0}", _htdbf.GetLastError());
                        return null;
                    }

                    List<Reward> list = new List<Reward>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each row becomes one Reward. An exception while mapping any row is
                        // caught below, so a single bad row makes the whole call return null
                        // rather than a partial list.
                        list.Add(DataMapping.RowMapping<Reward>(dr));
                    }
                    dt.Dispose();
                    return list;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "LoadSlotMachineReward Exception");
                    return null;
                }
            }
        }
        #region Web功能

        /// <summary>
        /// Runs xsp_BuyGoods2 with the buyer, the second user id, goods, count, payment options and
        /// time. It returns the procedure's result code, with 0 meaning the money left was read
        /// into remain. Any exception is logged as fatal and returned as -1, which cannot be told
        /// apart from a procedure that itself returns -1.
        /// </summary>
        public int BuyGoodsItem(int userID, int userID2, int goodsID, int buyNum
                                , bool useGiftCertificate, int moneyConsume
                                , DateTime buyTime, out int remain)
        {
            lock (this)
            {
                // remain is set first because an out parameter must be assigned on every path,
                // including the catch block and a non-zero result.
                remain = 0;
                try
                {
                    ArrayList arrayParam = new ArrayList();
                    DataTable dt = new DataTable();
                    ServerUtility.HTDBBaseFunc.StoredProcedureParam sp;

                    // The parameter objects are built through
                    // DbAccessPool.MainDbAccess.DbComponent, while the procedure itself is run on
                    // this instance's _htdbf below.
                    sp = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false);
                    arrayParam.Add(sp);
                    sp = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID2", "int", userID2, false);
                    arrayParam.Add(sp);
                    sp = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_goodsID", "smallint", goodsID, false);
                    arrayParam.Add(sp);
                    sp = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyNum", "int", buyNum, false);
                    arrayParam.Add(sp);
                    // The bool is sent as 1 or 0 to match the bit type declared for the parameter.
                    sp = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_useGiftCertificate", "bit", (useGiftCertificate?1:0), false);
                    arrayParam.Add(sp);
                    sp = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_moneyConsume", "int", moneyConsume, false);
                    arrayParam.Add(sp);
                    sp = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyTime", "datetime", buyTime, false);
                    arrayParam.Add(sp);
                    // The true flag and the zero placeholder make p_leftMoney the value the
                    // procedure writes back; it is read out of arrayParam after the call.
                    sp = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_leftMoney", "int", 0, true);
                    arrayParam.Add(sp);

                    // This overload takes no DataTable, so only the return code and the output
                    // parameter come back from the procedure.
                    int rel = _htdbf.ExecStoredProcedure("xsp_BuyGoods2", ref arrayParam, "");
                    if (rel.Equals(0))
                    {
                        // The output is read only on a zero result, and any other code leaves
                        // remain at 0. The (int) cast unboxes Value, so a value that is not a
                        // boxed int throws here and is reported as -1 by the catch.
                        remain = (int)ServerUtility.HTDBBaseFunc.GetStoredProcedureParam(arrayParam, "p_leftMoney").Value;
                    }
                    return rel;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "BuyGoodsItem Exception");
                    return -1;
                }
            }
         }
        #endregion
        /// <summary>
        /// Selects goodsid from goodsinfo for rows where canpresent=1 and maps each onto a Gift.
        /// The result is an empty list when none qualify, and null after a logged query failure or
        /// exception.
        /// </summary>
        public List<Gift> LoadGiftTable()
        {
            lock (this)
            {
                try
                {
                    DataTable dt = new DataTable();
                    if (!_htdbf.OpenDataTable(ref dt, string.Format("select goodsid from goodsinfo where canpresent=1"), string.Empty))
                    {
                        SvLogger.Error("LoadGiftTable query failed: {0}", _htdbf.GetLastError());
                        return null;
                    }

                    List<Gift> list = new List<Gift>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Only the goodsid column is in the row, so RowMapping has just that one
                        // value to copy into each Gift.
                        list.Add(DataMapping.RowMapping<Gift>(dr));
                    }
                    dt.Dispose();
                    return list;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "LoadGiftTable Exception");
                    return null;
                }
            }
        }
        /// <summary>
        /// Loads all dialogue rows from the talk table. Returns null when the query fails or on an
        /// exception, and an empty list when the table is empty.
        /// </summary>
        public List<Message> LoadMessage()
        {
            lock (this)
            {
                try
                {
                    DataTable dt = new DataTable();
                    if (!_htdbf.OpenDataTable(ref dt, string.Format("select * from talk"), string.Empty))
                    {
                        SvLogger.Error("LoadMessage query failed: {0}", _htdbf.GetLastError());
                        return null;
                    }

                    List<Message> list = new List<Message>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Rows are mapped in the order the select returns them, and the list keeps
                        // that order.
                        list.Add(DataMapping.RowMapping<Message>(dr));
                    }
                    dt.Dispose();
                    return list;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "LoadMessage Exception");
                    return null;
                }
            }
        }
        /// <summary>
        /// Maps every row of herotalk onto a HeroMessage. An empty table gives an empty list, while
        /// a query failure or any exception is logged and gives null.
        /// </summary>
        public List<HeroMessage> LoadHeroMessage()
        {
            lock (this)
            {
                try
                {
                    DataTable dt = new DataTable();
                    if (!_htdbf.OpenDataTable(ref dt, string.Format("select * from herotalk"), string.Empty))
                    {
                        SvLogger.Error("LoadHeroMessage query failed: {0}", _htdbf.GetLastError());
                        return null;
                    }

                    List<HeroMessage> list = new List<HeroMessage>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        list.Add(DataMapping.RowMapping<HeroMessage>(dr));
                    }
                    dt.Dispose();
                    return list;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "LoadHeroMessage Exception");
                    return null;
                }
            }
        }
        /// <summary>
        /// Maps every row of heroquesttalk onto a HeroQuestMessage, with the same null-on-failure
        /// and empty-on-no-rows results as LoadHeroMessage.
        /// </summary>
        public List<HeroQuestMessage> LoadHeroQuestMessage()
        {
            lock (this)
            {
                try
                {
                    DataTable dt = new DataTable();
                    if (!_htdbf.OpenDataTable(ref dt, string.Format("select * from heroquesttalk"), string.Empty))
                    {
                        SvLogger.Error("LoadHeroQuestMessage query failed: {0}", _htdbf.GetLastError());
                        return null;
                    }

                    List<HeroQuestMessage> list = new List<HeroQuestMessage>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        list.Add(DataMapping.RowMapping<HeroQuestMessage>(dr));
                    }
                    dt.Dispose();
                    return list;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "LoadHeroQuestMessage Exception");
                    return null;
                }
            }
        }

        /// <summary>
        /// Accepts a name only if every character is a letter, a digit, an underscore or a dot.
        /// "game.item_cfg" passes, while "item cfg" and "a;b" fail on the space and the semicolon.
        /// An empty string has no characters to reject and returns true.
        /// </summary>
        private static bool IsSafeTableName(string tableName)
        {
            foreach (char ch in tableName)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Loads every row of the named table and maps each row onto a new T. Returns an empty list
        /// when the table has no rows, and null when the query fails or an exception is thrown
        /// inside the lock.
        /// </summary>
        public List<T> LoadTable<T>(string tableName) where T : new()
        {
            // The name check runs only for a non-null name. A rejected name returns null before
            // the lock is taken, and the log line does not include the name.
            if (tableName != null && !IsSafeTableName(tableName))
            {
                SvLogger.Error("LoadTable invalid table name.");
                return null;
            }
            lock (this)
            {
                try
                {
                    DataTable dt = new DataTable();
                    // The checked name is placed directly into the select text, so the character
                    // check above is what limits what can reach the query.
                    if (!_htdbf.OpenDataTable(ref dt, string.Format("select * from {0}", tableName), string.Empty))
                    {
                        SvLogger.Error("LoadTable {0} query failed: {1}", tableName, _htdbf.GetLastError());
                        return null;
                    }

                    List<T> list = new List<T>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // T must have a parameterless constructor (the new() constraint) so
                        // RowMapping can create one object per row.
                        list.Add(DataMapping.RowMapping<T>(dr));
                    }
                    dt.Dispose();
                    return list;
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "LoadTable {0} Exception", tableName);
                    return null;
                }
            }
        }

        /// <summary>
        /// Runs xsp_LoadElflandInfo into a DataSet, so a procedure that returns several result sets
        /// arrives as one table per set. Errors are mapped into ei the same way as for the
        /// DataTable loaders.
        /// </summary>
        public ErrInfo LoadElfland(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadElflandInfo", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        /// <summary>
        /// DataSet read of xsp_LoadAdvFieldInfo. A zero result leaves ei untouched, and -9999 takes
        /// the component's last error text.
        /// </summary>
        public ErrInfo LoadAdvField(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadAdvFieldInfo", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }

        /// <summary>
        /// DataSet read of xsp_LoadBuZhouMountain, with ds assigned before the call so the out
        /// parameter is set even on failure.
        /// </summary>
        public ErrInfo LoadBuZhouMountain(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadBuZhouMountain", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }

        /// <summary>
        /// Per army that stays on the BuZhou mountain: the floors its climb reached (db/1F_mountain2.sql).
        /// </summary>
        public ErrInfo LoadBuZhouMountainExplore(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList al = new ArrayList();
                dt = new DataTable();
                // The procedure takes no parameters, so al stays empty.
                int zrt = _htdbf.ExecStoredProcedure("xsp_LoadBuZhouMountainExplore", ref al, ref dt, "");
                if (zrt != 0)
                {
                    ei.ErrCode = zrt;
                    // -9999 takes the component's error text, and any other non-zero code becomes
                    // "ErrCode=<n>", the same mapping the switch gives in the other loaders.
                    ei.ErrMsg = zrt != -9999 ? "ErrCode=" + zrt : _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Reads nine strong-point tables in one round trip into ds. Any failure is recorded as
        /// -9999 with the component's error text.
        /// </summary>
        public ErrInfo LoadStrongPoint(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                // Each select is its own statement and result set, in the order written here, from
                // strongpointinfo through strongpointareageneralcfg.
                string sql = @"select * from strongpointinfo;select * from strongpointgeneralinfo;select * from strongpointguildcfginfo;select * from strongpointrewardcfginfo;select * from strongpointguildaddcfginfo;select * from strongpointbounsgoodsinfo;select * from strongpointopenareacfg;select * from strongpointopencfg;select * from strongpointareageneralcfg;";

                ds = new DataSet();
                if (_htdbf.OpenDataSet(ref ds, sql, "") == false)
                {
                    ei.ErrCode = -9999;	//mysql错误
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Loads guild-point data as one multi-statement query into ds. The last window
        /// (dtLastStartTime to dtLastEndTime) is always used for the bonus sums. The next window is
        /// used only once the server time has reached dtNextStartTime. Any failure is recorded as
        /// -9999.
        /// </summary>
        public ErrInfo LoadGuildPoint(DateTime dtLastStartTime, DateTime dtLastEndTime
            , DateTime dtNextStartTime, DateTime dtNextEndTime, out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                // Six plain selects come first, then guilduserbouns with four sums per GuildID and
                // UserID. BounsType 0 feeds the soldier columns and type 2 the goods columns. The
                // Last* columns sum rows inside the last window, both ends inclusive, and the
                // others sum rows after dtLastEndTime. A SQL sum over no rows is NULL, so these
                // columns can be empty.
                string sql = @"select * from guildpointvoteinfo;select * from guildsoldier;select * from guildpointpartin;select * from guildassitset;select * from guildgeneral;select * from guildgoodstake;" +
                    string.Format(@"select *, (select sum(BounsNum) from guildofferbouns where GuildID=A.GuildID and UserID=A.UserID and BounsType=0 and BounsTime>='{0}' and BounsTime<='{1}') as LastSoldierBouns, (select sum(BounsNum) from guildofferbouns where GuildID=A.GuildID and UserID=A.UserID and BounsType=0 and BounsTime>'{1}') as SoldierBouns, (select sum(BounsNum) from guildofferbouns where GuildID=A.GuildID and UserID=A.UserID and BounsType=2 and BounsTime>='{0}' and BounsTime<='{1}') as LastGoodsBouns, (select sum(BounsNum) from guildofferbouns where GuildID=A.GuildID and UserID=A.UserID and BounsType=2 and BounsTime>'{1}') as GoodsBouns from guilduserbouns as A;", dtLastStartTime.ToString("yyyy-MM-dd HH:mm:ss"), dtLastEndTime.ToString("yyyy-MM-dd HH:mm:ss"));

                // The time comes from FengShenNetwork's clock, not from this class's GetTime, so
                // both window choices below compare against that source.
                DateTime now = FengShenNetwork.Instance.GetTime(0);
                // Picks the window for type-1 bonus rows. For example, with dtNextStartTime at
                // 20:00 and a server time of 19:30, the last window is used; from 20:00 on, the
                // next window replaces it.
                if (now >= dtNextStartTime)
                    sql += string.Format(@"select * from guildofferbouns where BounsType=1 and BounsTime>='{0}' and BounsTime<='{1}';", dtNextStartTime.ToString("yyyy-MM-dd HH:mm:ss"), dtNextEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    sql += string.Format(@"select * from guildofferbouns where BounsType=1 and BounsTime>='{0}' and BounsTime<='{1}';", dtLastStartTime.ToString("yyyy-MM-dd HH:mm:ss"), dtLastEndTime.ToString("yyyy-MM-dd HH:mm:ss"));

                // The same test as above chooses the window for PointFightHistoryInfo, so the
                // bonus rows and the fight history always cover the same period.
                if (now >= dtNextStartTime)
                    sql += string.Format(@"select * from PointFightHistoryInfo where PointFightTime>='{0}' and PointFightTime<='{1}';", dtNextStartTime.ToString("yyyy-MM-dd HH:mm:ss"), dtNextEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                else
                    sql += string.Format(@"select * from PointFightHistoryInfo where PointFightTime>='{0}' and PointFightTime<='{1}';", dtLastStartTime.ToString("yyyy-MM-dd HH:mm:ss"), dtLastEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                ds = new DataSet();
                // The times are written into the text as yyyy-MM-dd HH:mm:ss strings, so the
                // comparisons run on the database side against those literals.
                if (_htdbf.OpenDataSet(ref ds, sql, "") == false)
                {
                    ei.ErrCode = -9999;	//mysql错误
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Reads all of strongpointfighttime into dt with a plain select. Any failure is recorded
        /// as -9999 plus the component's error text.
        /// </summary>
        public ErrInfo LoadPointFightTime(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                string sql = @"select * from strongpointfighttime;";

                dt = new DataTable();
                if (_htdbf.OpenDataTable(ref dt, sql, "") == false)
                {
                    ei.ErrCode = -9999;	//mysql错误
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// Reads all of pointfightinforecord into dt. On failure ErrCode is set to -9999, the same
        /// code the stored-procedure loaders use for a database error.
        /// </summary>
        public ErrInfo LoadPointFightInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                string sql = @"select * from pointfightinforecord;";

                dt = new DataTable();
                if (_htdbf.OpenDataTable(ref dt, sql, "") == false)
                {
                    ei.ErrCode = -9999;	//mysql错误
                    ei.ErrMsg = _htdbf.GetLastError();
                }
            }
            return ei;
        }

        /// <summary>
        /// DataSet read of xsp_LoadOfficialPosInfo. A non-zero result is copied to ErrCode, with
        /// the database message only for -9999.
        /// </summary>
        public ErrInfo LoadOfficialPosInfo(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadOfficialPosInfo", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        //读军阶系统
        public ErrInfo LoadDukePosInfo(out DataSet ds)
        {
            // Runs xsp_LoadDukePosInfo into ds, using the same lock and result-code mapping as the
            // other DataSet loaders.
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadDukePosInfo", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        
        /// <summary>
        /// DataSet read of xsp_LoadOfficialLevelInfo. ds is created before the call, so the out
        /// parameter is set whatever the result.
        /// </summary>
        public ErrInfo LoadOfficialLevelInfo(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadOfficialLevelInfo", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        /// <summary>
        /// Runs the procedure xsp_LoadRempartLevelInfo, spelled as it stands, into ds. Error
        /// handling matches the other DataSet loaders.
        /// </summary>
        public ErrInfo LoadRampartLevelInfo(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadRempartLevelInfo", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }

        /// <summary>
        /// Unlike most of the procedure loaders near it, this fills a single DataTable, so only one
        /// result set from xsp_LoadResourceInfo reaches the caller.
        /// </summary>
        public ErrInfo LoadResourceInfo(out DataTable dt)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                dt = new DataTable();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadResourceInfo", ref arrayParam, ref dt, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        /// <summary>
        /// DataSet read of xsp_LoadBuildItemInfo. A zero result leaves ei untouched, and -9999
        /// takes the database error text.
        /// </summary>
        public ErrInfo LoadBuildItemInfo(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadBuildItemInfo", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        /// <summary>
        /// Runs xsp_LoadTechnologyInfo into ds. Any non-zero code other than -9999 is reported as
        /// "ErrCode=&lt;n&gt;".
        /// </summary>
        public ErrInfo LoadTechnologyInfo(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadTechnologyInfo", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
        /// <summary>
        /// DataSet read of xsp_LoadSoldierInfo under the same lock, so it never overlaps another
        /// query on this instance.
        /// </summary>
        public ErrInfo LoadSoldierInfo(out DataSet ds)
        {
            ErrInfo ei = new ErrInfo();
            lock (this)
            {
                ArrayList arrayParam = new ArrayList();

                ds = new DataSet();
                int nResult = _htdbf.ExecStoredProcedure("xsp_LoadSoldierInfo", ref arrayParam, ref ds, "");
                if (nResult != 0)
                {
                    ei.ErrCode = nResult;
                    switch (nResult)
                    {
                        case -9999:	//mysql错误
                            ei.ErrMsg = _htdbf.GetLastError();
                            break;
                        default:
                            ei.ErrMsg = "ErrCode=" + nResult;
                            break;
                    }
                }
            }
            return ei;
        }
    }
}
