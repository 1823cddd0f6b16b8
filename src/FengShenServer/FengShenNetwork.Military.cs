using System;
using System.Collections;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class FengShenNetwork
    {
        /// <summary>
        /// 放弃城池: the city leaves its emperor, its tile and its held fields become free, and the
        /// save is queued. sessionID is the session that asked for it, or null when a timer gives the
        /// city up; the emperor is told either way when he is online.
        /// </summary>
        public void DealGiveupCity(object sessionID, EmperorInfo emperor, PlayerCityInfo city, DateTime currTime, int dealMode)
        {
            MapFieldInfo field = MapManager.Instance.GetField(city.Position);
            if (city.FieldList != null) foreach (CityFieldInfo cityField in new ArrayList(city.FieldList.Values))
            {
                cityField.MapField.OwnerID = 0;
                cityField.MapField.TakeTime = currTime;
            }
            city.RemoveFieldAll();
            emperor.DelCity(city.CityID);
            if (field != null)
            {
                field.OwnerID = 0;
                field.CityID = 0;
                field.HasBuildCity = false;
                field.IsMainCity = false;
                field.CityName = "";
                field.EmperorName = "";
                field.TakeTime = currTime;
            }

            DbAccessItem item = DbAccessItemGen.Instance.GenSaveGiveupCityItem(city, null, new DbAccessItem.OnFinishAsync(OnSaveGiveupCityFinish), new object[] { city }, true);
            DbAccessPool.MainDbAccess.Push(item);

            PlayerInfo player = PlayerManager.Instance.GetPlayer(emperor.UserID);
            short session = sessionID != null ? (short)sessionID : (player != null ? player.SessionID : (short)-1);
            if (session >= 0 && field != null)
                SvSendMsg(session, FengShenProtocolServer.MilitaryCallback.SendCallback.OnGiveupCityOK(city.CityID, ConvertMapFieldInfo(field, emperor), dealMode));
            if (player != null)
                RefreshEmperorAndCityListToClient(player);
        }

        private void OnSaveGiveupCityFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
                SvLogger.Error("SaveGiveupCity Fail : CityID = {0}, ErrCode = {1}, ErrMsg = {2}.", city.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
        }
    }
}
