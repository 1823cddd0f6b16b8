using System;
using System.Collections;
using System.Collections.Generic;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// What the server does by itself: the world objects' guards after start-up, the weekly point
    /// fight, the daily morale of the famous cities, the elite-field refresh, the online rewards (and
    /// their daily refresh), the timely save of the players online and the idle sessions.
    /// </summary>
    public partial class FengShenNetwork
    {
        private DateTime _lastMinuteDeal = DateTime.MinValue;
        private DateTime _lastTimlySave = DateTime.MinValue;
        private DateTime _famousMoraleDate = DateTime.MinValue;
        private DateTime _pointFightStartedFor = DateTime.MinValue;

        /// <summary>
        /// Nothing in the config or the code gives the idle interval: a session that has sent no
        /// active ping for a whole check interval is asked (OnActiveTimeOut); still silent at the
        /// next check, it is told (OnCloseTimeOut) and closed.
        /// </summary>
        private const int ActiveCheckMinutes = 1;
        private DateTime _lastActiveCheck = DateTime.MinValue;
        private List<short> _activeTimeOutSent = new List<short>();

        /// <summary>
        /// The guards of the elflands, the strong points and the elite fields are made once the
        /// world, the emperors and the armies are loaded.
        /// </summary>
        private void StartWorldDeals()
        {
            ElflandManager.Instance.ElflandDeal();
            StrongPointManager.Instance.StrongPointDeal();
            AdvFieldManager.Instance.AdvFieldDeal();
            EmperorManager.Instance.RefreshFamousCityMorale();
            _famousMoraleDate = GetTime().Date;
        }

        private void DealServerJobs()
        {
            DateTime now = GetTime();
            PointFightTimeInfo pointFightTime = PointFightManager.Instance.GetPointFightTime();
            if (now >= pointFightTime.NextStartTime && now < pointFightTime.NextEndTime && _pointFightStartedFor != pointFightTime.NextStartTime)
            {
                _pointFightStartedFor = pointFightTime.NextStartTime;
                PointFightManager.Instance.AllPointFightStart();
            }

            if ((now - _lastMinuteDeal).TotalMinutes < 1)
                return;
            _lastMinuteDeal = now;

            AdvFieldManager.Instance.AdvFieldRefresh();
            if (now.Date != _famousMoraleDate)
            {
                _famousMoraleDate = now.Date;
                EmperorManager.Instance.RefreshFamousCityMorale();
                PlayerManager.Instance.RefurbishHortation();
            }
            if ((now - _lastActiveCheck).TotalMinutes >= ActiveCheckMinutes)
            {
                _lastActiveCheck = now;
                DealActiveTimeOut();
            }
            // HortatiOnLineSpeed divides the online-time thresholds (PlayerInfo.IsChang); the check runs each minute.
            PlayerManager.Instance.ModifyHortatiOnLine();
            if (ConfigInfo.Instance.TimlySaveEmperorInfo && (now - _lastTimlySave).TotalMinutes >= ConfigInfo.CalcIntervalByMinute)
            {
                _lastTimlySave = now;
                foreach (PlayerInfo player in new ArrayList(PlayerManager.Instance.GetPlayerList().Values))
                {
                    if (player.Emperor != null && (now - player.LastTimlySaveTime).TotalMinutes >= ConfigInfo.CalcIntervalByMinute)
                    {
                        player.LastTimlySaveTime = now;
                        EmperorManager.Instance.DealSaveEmperorInfo(player.Emperor, false);
                    }
                }
            }
        }

        /// <summary>
        /// The active list holds the sessions that pinged since the last check; it is emptied after
        /// each check. Closing the session logs the player out (OnSessionDisconnected).
        /// </summary>
        private void DealActiveTimeOut()
        {
            List<PlayerInfo> active = PlayerManager.Instance.GetActiveList();
            List<short> warned = new List<short>();
            foreach (PlayerInfo player in new ArrayList(PlayerManager.Instance.GetPlayerList().Values))
            {
                short sessionID = player.SessionID;
                if (active.Contains(player))
                {
                    PlayerManager.Instance.DelNoActivePlayer(sessionID);
                }
                else if (!_activeTimeOutSent.Contains(sessionID))
                {
                    warned.Add(sessionID);
                    SvSendMsg(sessionID, FengShenProtocolServer.FengShenCallback.SendCallback.OnActiveTimeOut());
                }
                else
                {
                    SvSendMsg(sessionID, FengShenProtocolServer.FengShenCallback.SendCallback.OnCloseTimeOut());
                    SvLogger.Info("ActiveTimeOut : SessionID = {0}, UserID = {1}, the session is closed.", sessionID, player.UserID);
                    _socket.Close(sessionID);
                }
            }
            _activeTimeOutSent = warned;
        }
    }
}
