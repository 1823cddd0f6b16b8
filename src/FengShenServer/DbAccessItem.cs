using System;
using System.Collections;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// One piece of database work for a DbAccessChannel: either a stored procedure with its
    /// parameter list, or SQL text that may hold several statements. After the channel's worker
    /// has run it, Result holds the outcome (ErrCode 0 = success), OutDs every result set, and
    /// SpParams the parameters with their OUT values written back. The callback, if any, is then
    /// run on the main loop by DbAccessPool.DealFinishedItems.
    /// </summary>
    public class DbAccessItem
    {
        public delegate void OnFinishAsync(DbAccessItem item);

        private string _procName = null;
        private string _sql = null;
        /// <summary>
        /// For SQL text: all statements run in one transaction, committed only when every
        /// statement succeeded and rolled back otherwise.
        /// </summary>
        private bool _exclusive = false;
        private OnFinishAsync _onFinish = null;

        public int ID { get; set; }
        public ArrayList SpParams { get; set; }
        public object[] FinishParams { get; set; }
        /// <summary>
        /// Only carried for the callback to read; the callback is run on success too.
        /// </summary>
        public bool OnFinishOnlyDealError { get; set; }
        public ErrInfo Result { get; set; }
        public DataSet OutDs { get; set; }

        public DbAccessItem(string procName, ArrayList spParams, OnFinishAsync onFinish, object[] finishParams, bool onFinishOnlyDealError)
        {
            _procName = procName;
            _onFinish = onFinish;
            SpParams = spParams;
            FinishParams = finishParams;
            OnFinishOnlyDealError = onFinishOnlyDealError;
            Result = new ErrInfo();
        }

        public DbAccessItem(string sql, OnFinishAsync onFinish = null, object[] finishParams = null, bool exclusive = false)
        {
            _sql = sql;
            _exclusive = exclusive;
            _onFinish = onFinish;
            FinishParams = finishParams;
            Result = new ErrInfo();
        }

        internal OnFinishAsync OnFinish
        {
            get { return _onFinish; }
        }

        /// <summary>
        /// The procedure name or the SQL text, for log lines.
        /// </summary>
        internal string Command
        {
            get { return _procName != null ? _procName : _sql; }
        }

        /// <summary>
        /// Runs the work on the given connection. Called only by the channel's worker thread.
        /// </summary>
        internal void Execute(HTDBBaseFunc dbComponent)
        {
            DataSet ds = new DataSet();
            if (_procName != null)
            {
                ArrayList spParams = SpParams;
                int ret = dbComponent.ExecStoredProcedure(_procName, ref spParams, ref ds, "");
                SpParams = spParams;
                OutDs = ds;
                if (ret != 0)
                    Result = new ErrInfo(ret, ret == -9999 ? dbComponent.GetLastError() : "ErrCode=" + ret);
            }
            else
            {
                if (_exclusive)
                    dbComponent.HoldDbTransNoCommit = true;
                bool ok = dbComponent.OpenDataSet(ref ds, _sql, "");
                // The error text is taken before a rollback can replace it.
                string errMsg = ok ? "" : dbComponent.GetLastError();
                if (_exclusive)
                {
                    if (!ok)
                        dbComponent.RollbackTransaction();
                    else if (!dbComponent.CommitTransaction(""))
                    {
                        ok = false;
                        errMsg = dbComponent.GetLastError();
                    }
                }
                OutDs = ds;
                if (!ok)
                    Result = new ErrInfo(-9999, errMsg);
            }
        }
    }
}
