/*
 * Database completion callback for saving an army revolt fight, which logs failures.
 */
namespace FengShenServer
{
    public partial class EmperorInfo
	{
		private void OnSaveArmyRevoltFightFinish(DbAccessItem dbAccessItem)
		{
			// FinishParams must hold the attacker army at index 0 and the defender at index 1.
			ArmyInfo attacker = (ArmyInfo)dbAccessItem.FinishParams[0];
			ArmyInfo defender = (ArmyInfo)dbAccessItem.FinishParams[1];
			// A zero ErrCode means success, which needs no further action.
			if (dbAccessItem.Result.ErrCode != 0) 
			{
				SvLogger.Error("SaveArmyRevoltFight Fail : ArmyID = {0}, CityID = {1}, FuncID = {2}, TargetField = {3}*{4}, ErrCode = {5}, ErrMsg = {6}.", attacker.ArmyID, attacker.City.CityID, dbAccessItem.ID, attacker.TargetPos.X, attacker.TargetPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}
	}
}
