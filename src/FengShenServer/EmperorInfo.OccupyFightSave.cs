/*
 * Finishes the database save of an army's occupy fight by reading the two armies from the finish
 * parameters and, on a nonzero error code, logging the army, city, access ID, target field and
 * error.
 */
using ServerUtility;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        #region 事件处理
        // 保存军队占领敌方据点的战斗事件完成
        private void OnSaveArmyOccupyFightFinish(DbAccessItem dbAccessItem)
        {
            // Parameter order is fixed: index 0 holds our army, index 1 the enemy army.
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            ArmyInfo enemyArmy = (ArmyInfo)dbAccessItem.FinishParams[1];
            // Zero means success and ends here with no further work.
            if (dbAccessItem.Result.ErrCode != 0)
            {
                // 出错，打印日志，结束流程
                SvLogger.Error("SaveArmyOccupyFight Fail : ArmyID = {0}, CityID = {1}, FuncID = {2}, TargetField = {3}*{4}, ErrCode = {5}, ErrMsg = {6}.",
                    army.ArmyID,
                    army.City.CityID,
                    dbAccessItem.ID,
                    army.TargetPos.X,
                    army.TargetPos.Y,
                    dbAccessItem.Result.ErrCode,
                    dbAccessItem.Result.ErrMsg);
            }
        }
        #endregion
    }
}
