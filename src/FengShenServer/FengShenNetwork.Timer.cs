using System;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// What the server does by itself: the world objects' guards after start-up, the weekly point
    /// fight, the daily morale of the famous cities, the elite-field refresh, the online rewards and
    /// the timely save of the players online.
    /// </summary>
    public partial class FengShenNetwork
    {
        private DateTime _lastMinuteDeal = DateTime.MinValue;
        private DateTime _lastTimlySave = DateTime.MinValue;
        private DateTime _lastHortation = DateTime.MinValue;
        private DateTime _famousMoraleDate = DateTime.MinValue;
        private DateTime _pointFightStartedFor = DateTime.MinValue;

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
            }
            if ((now - _lastHortation).TotalMinutes >= ConfigInfo.Instance.HortatiOnLineSpeed)
            {
                _lastHortation = now;
                PlayerManager.Instance.ModifyHortatiOnLine();
            }
            if (ConfigInfo.Instance.TimlySaveEmperorInfo && (now - _lastTimlySave).TotalMinutes >= ConfigInfo.CalcIntervalByMinute)
            {
                _lastTimlySave = now;
                foreach (PlayerInfo player in new System.Collections.ArrayList(PlayerManager.Instance.GetPlayerList().Values))
                {
                    if (player.Emperor != null && (now - player.LastTimlySaveTime).TotalMinutes >= ConfigInfo.CalcIntervalByMinute)
                    {
                        player.LastTimlySaveTime = now;
                        EmperorManager.Instance.DealSaveEmperorInfo(player.Emperor, false);
                    }
                }
            }
        }
    }
}
