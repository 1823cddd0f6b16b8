
/*
 * Holds a VIP-type check and two database completion callbacks. Each callback reads its context
 * objects from the finished item's FinishParams by fixed position and logs an error only when the
 * result has a nonzero ErrCode.
 */
namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// Returns true only for VIP types 2, 3, 5, 8, 9 and 10, so for example 4 gives false.
        /// </summary>
        public bool VipFallDownGoodsJiLv(int vipType)
        {
            return (vipType == 2 || vipType == 3
                || vipType == 5 || vipType == 8
                || vipType == 9 || vipType == 10);
        }

        private void OnUpdateGeneralInfoFinish(DbAccessItem   dbAccessItem)
        {
            // FinishParams[0] must be an ArmyGeneralLeadInfo, or the cast throws.
            ArmyGeneralLeadInfo armyGeneralLeadInfo = (ArmyGeneralLeadInfo)dbAccessItem.FinishParams[0];

            if(dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("UpdateGeneralInfo Fail : GeneralName = {0}, CityID = {1}, FuncID = {2}, ErrCode = {3}, ErrMsg = {4}.",
                                armyGeneralLeadInfo.General.Name, armyGeneralLeadInfo.General.CityID, dbAccessItem.ID, dbAccessItem.Result.ErrCode,
                                dbAccessItem.Result.ErrMsg);
        }

        private void OnSaveArmyRobFightFinish(DbAccessItem dbAccessItem)
        {
            ArmyInfo myArmy = (ArmyInfo)dbAccessItem.FinishParams[0];
            // Index 1 holds the opposing army and is cast, but only myArmy is logged.
            ArmyInfo opArmy = (ArmyInfo)dbAccessItem.FinishParams[1];

            // A zero ErrCode means success, so nothing is logged.
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveArmyRobFight Fail : ArmyID = {0}, CityID = {1}, FuncID = {2}, TargetField = {3}*{4}, ErrCode = {5}, ErrMsg = {6}.",
                    myArmy.ArmyID, myArmy.City.CityID, dbAccessItem.ID, myArmy.TargetPos.X, myArmy.TargetPos.Y, dbAccessItem.Result.ErrCode,
                    dbAccessItem.Result.ErrMsg);
        }
    }
}
