using System;
using ServerUtility;
using System.Data;
using System.Collections;

using FengShenServer.Game;


namespace FengShenServer
{
    public partial class DbAccess
    {

        /// <summary>
        /// Copies a city's resource buildings from famouscityresourcebuildinfo_unite back into
        /// cityresourcebuildinfo for the given user and city. The delete and the insert are queued
        /// together as one transaction, so the returned ErrInfo says nothing about whether the copy
        /// succeeded; that outcome is only logged by OnSaveFamousCityResBuildFinish.
        /// </summary>
        public ErrInfo LoadAndChangeFamousResBuildInfo(int the_UserID, int the_CityID, out DataTable dt)
        {
            // Locks on the instance so that calls from different threads never run their read
            // and queue steps interleaved.
            lock (this)
            {
                ErrInfo result = new ErrInfo();
                string sSql = string.Format("select * from famouscityresourcebuildinfo_unite where UserID = {0} and CityID = {1}",
                        the_UserID,
                        the_CityID);

                dt = new DataTable();
                // A failed read only records the error and does not return. dt was already
                // assigned a new table above, so the copy below is still queued after a failed read.
                if (!_htdbf.OpenDataTable(ref dt, sSql, ""))
                {
                    result.ErrCode = -9999;
                    result.ErrMsg = _htdbf.GetLastError();
                }
                if (dt != null)
                {
                    // Deletes every row for the city, not only the user's rows, in the same queued
                    // transaction as the copy, so a failed insert rolls the delete back.
                    sSql = string.Format("delete from cityresourcebuildinfo where cityid = {0};", the_CityID);
                    ArrayList sqlList = new ArrayList();
                    // Copies straight from table to table in SQL. The rows read into dt are
                    // handed back to the caller and are not used for the copy.
                    sSql += string.Format("insert into cityresourcebuildinfo(CityID,Position,NamedID,Level,BuildStatus,BuildStartTime,BuildSpendDay,BuildSpendHour,BuildSpendMinute,BuildSpendSecond) select CityID,Position,NamedID,Level,BuildStatus,BuildStartTime,BuildSpendDay,BuildSpendHour,BuildSpendMinute,BuildSpendSecond from famouscityresourcebuildinfo_unite where UserID = {0} and CityID = {1}",
                        the_UserID,
                        the_CityID);
                    // Passes the user and city IDs as finish parameters, in that order, so the
                    // callback can log them.
                    DbAccessItem m_QueryExecutor = new DbAccessItem(sSql, OnSaveFamousCityResBuildFinish,
                            new Object[] { the_UserID, the_CityID }, true);
                    sqlList.Add(m_QueryExecutor);
                    // Pushed to the shared main queue and runs later, after this method has
                    // returned and released its lock.
                    DbAccessPool.MainDbAccess.Push(sqlList);
                }
                return result;
            }
        }


        /// <summary>
        /// Runs when the queued delete and insert finish. It only logs a failure (the transaction
        /// has then been rolled back, so the old rows stay) and never retries.
        /// </summary>
        private void OnSaveFamousCityResBuildFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] is the user ID and [1] is the city ID, matching the array built in
            // LoadAndChangeFamousResBuildInfo.
            int Param_1 = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[0]);
            int Param_2 = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[1]);

            DbAccessItem task = (DbAccessItem)dbAccessItem;
            if (task.Result.ErrCode != 0)
            {
                SvLogger.Error("LoadAndChangeFamousResBuildInfo Fail : UserID = {0}, CityID = {1}.", Param_1, Param_2);
            }
        }

        /// <summary>
        /// Runs the xspp_CheckAccount stored procedure and returns its code as ErrCode.
        /// </summary>
        public ErrInfo CheckAccount(string account)
        {
            lock (this)
            {
                ErrInfo result = new ErrInfo();
                try
                {
                    // 定义参数
                    ArrayList paramList = new ArrayList();
                    HTDBBaseFunc.StoredProcedureParam p1 = _htdbf.GenStoredProcedureParam("p_account", "varchar", account, false);
                    paramList.Add(p1);

                    // The procedure's return code is passed through unchanged, so its meaning is
                    // whatever the procedure defines.
                    int errCode = _htdbf.ExecStoredProcedure("xspp_CheckAccount", ref paramList, string.Empty);

                    result.ErrCode = errCode;
                    result.ErrMsg = _htdbf.GetLastError();
                }
                catch (Exception ex)
                {
                    // On an exception the error is logged and the result carries an error code.
                    SvLogger.Fatal(ex, "xspp_CheckAccount Exception");
                    result.ErrCode = -9999;
                    result.ErrMsg = ex.Message;
                }
                return result;
            }
        }


        /// <summary>
        /// Money-log category codes. The values are stored or sent as numbers, so existing values
        /// must not be renumbered; 8 is unused and Other is 9999.
        /// </summary>
        public enum MoneyLogOp
        {
            TradeType = 1,//交易
            QuestType = 2,//任务
            SysType = 3,//系统
            GuildType = 4,//军团操作
            PlayType = 5,//活动
            ShowLairdQuest = 6,//这个是需要去显圣领主请求任务得到的
            RepairType=7,//修复武器/战车/内政消耗
            Other = 9999, //留待以后拓展
        }
        private HTDBBaseFunc _htdbf = new HTDBBaseFunc();
        private static DbAccess _instance = new DbAccess();
    }
}
