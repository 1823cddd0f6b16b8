/*
 * Completion callback for a database save of a user's explored floor and fight result; it reads
 * the values sent with the request and logs the outcome.
 */
using System;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    ///用户帝君相关数据管理器
    /// </summary>
    public partial class EmperorInfo
    {
        #region Bzm回包
        public void OnSaveBzmOperateOver(DbAccessItem dbAccessItem)//仅仅打个日志
        {

            // FinishParams must hold, in order, user id, floor and result as int and the time as
            // DateTime, or these casts throw.
            int userid = (int)dbAccessItem.FinishParams[0];
            int exploredFloor = (int)dbAccessItem.FinishParams[1];
            int fightResult = (int)dbAccessItem.FinishParams[2];
            DateTime lastTime = (DateTime)dbAccessItem.FinishParams[3];
            // A nonzero ErrCode means the save failed; the two branches differ only in the log
            // text.
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Debug("OnSaveBzmOperateOver Fail: UserID={0}, ExploredFloor={1}, FightResult={2}, Time={3}.",userid, exploredFloor, fightResult, lastTime);
                return;
            }

            SvLogger.Debug("OnSaveBzmOperateOver OK: UserID={0}, ExploredFloor={1}, FightResult={2}, Time={3}.", userid, exploredFloor, fightResult, lastTime);

        }

        #endregion

    }
}
