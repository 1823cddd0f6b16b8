using System;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class FengShenNetwork
    {
        /// <summary>
        /// Finish of a city-guard save; FinishParams are the city, the new guard and the old guard.
        /// </summary>
        public void OnSaveSetCityGuardFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            GeneralInfo guard = (GeneralInfo)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveSetCityGuard Fail : CityID = {0}, GeneralName = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    city.CityID, guard != null ? guard.Name : "", dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }
    }
}
