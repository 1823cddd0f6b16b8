using System;
using System.Collections;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class FengShenNetwork
    {
        /// <summary>
        /// 遣返军队: sends an army that stays at targetPos back home; the emperor of the city that
        /// stands there, if any and not the army's own, is told as well.
        /// </summary>
        public void RepatriateArmy(PlayerCityInfo city, MapPosInfo targetPos, ArmyInfo army)
        {
            PlayerCityInfo hostCity = null;
            MapFieldInfo field = MapManager.Instance.GetField(targetPos);
            if (field != null && field.HasBuildCity)
            {
                EmperorInfo host = EmperorManager.Instance.GetEmperor(field.OwnerID);
                if (host != null && host != city.Emperor)
                    hostCity = host.GetCity(field.CityID);
            }
            ErrInfo ei = ArmyManager.Instance.ArmyRepatriateDeal(hostCity, army);
            if (ei.ErrCode != 0)
                SvLogger.Error("RepatriateArmy Fail : ArmyID = {0}, ErrCode = {1}, ErrMsg = {2}.", army.ArmyID, ei.ErrCode, ei.ErrMsg);
        }
    }
}
