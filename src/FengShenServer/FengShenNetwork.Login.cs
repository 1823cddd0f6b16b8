using System;
using VirtualWorld;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class FengShenNetwork
    {
        /// <summary>
        /// Sends the emperor and the list of his cities; the current city is the one he entered last.
        /// </summary>
        public void RefreshEmperorAndCityListToClient(PlayerInfo player)
        {
            EmperorInfo emperor = player.Emperor;
            if (emperor == null)
                return;
            PtCityList cityList = new PtCityList();
            if (emperor.CityList != null)
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                    cityList.Add(ConvertCityInfo(city));
            InStream ins = new InStream();
            PtCityList.Write(ins, cityList);
            PtByteList bytes = new PtByteList();
            foreach (byte b in ins.GetByteStream())
                bytes.Add(b);
            PlayerCityInfo current = emperor.CurrentCity;
            SvSendMsg(player.SessionID, FengShenProtocolServer.LoginCallback.SendCallback.RefreshEmperorAndCityList(
                ConvertEmperorInfo(emperor), false, bytes, current != null ? current.CityID : 0));
        }

        /// <summary>
        /// Logs that the server runs, with the number of players online.
        /// </summary>
        public void CoreSendRunning()
        {
            SvLogger.Info("Core Running : Online = {0}, Active = {1}.", PlayerManager.Instance.GetOnlineCount(), PlayerManager.Instance.GetActiveCount());
        }
    }
}
