/*
 * Completes timed city work: rampart levels, resource and management buildings, and soldier
 * training queues. Each Add...Timer method checks that a job is in progress and computes its end
 * time from the stored start time and spend. It then either schedules a SortedParamTimer callback
 * or, when the end has already passed and immediate finishing is allowed, calls the finish handler
 * at once. The finish handlers apply the change to the in-memory city, push a save item to the
 * main database queue, and message the player if online. Save results return through the
 * OnSave...Finish methods, which only log failures; CurrBuildUpgradeNum is raised when a build job
 * is armed and lowered by its finish handler.
 */
using System;
using System.Collections;

using ServerUtility;

using FengShenProtocolServer;
using FengShenProtocolServer.BuildCallback;


namespace FengShenServer
{
    public partial class EmperorInfo
    {
        #region 成员方法…………………………………………………………

        /// <summary>
        /// Save callback for official-building upgrades. FinishParams must hold the city, the guard
        /// (which may be null), the exp and the target level in that order, or the unboxing casts
        /// throw. A failed save is only logged, so the in-memory upgrade stays as applied.
        /// </summary>
        private void OnSaveOfficialBuildUpgradeFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo playerCity = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            GeneralInfo cityGuard = (GeneralInfo)dbAccessItem.FinishParams[1];
            int cityGuardExp = (int)dbAccessItem.FinishParams[2];
            int targetLevel = (int)dbAccessItem.FinishParams[3];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.Success)
            {
                SvLogger.Error("SaveOfficialBuildUpgradeFinish Fail : CityID = {0}, CityGuard = {1}, cityGuardExp = {2}, TargetLevel = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    playerCity.CityID, (cityGuard != null ? cityGuard.Name : ""), cityGuardExp, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Backout counterpart of the callback above. FinishParams are the city and the level after
        /// backout, and a failed save is only logged.
        /// </summary>
        private void OnSaveOfficialBuildBackoutFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo playerCity = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            int targetLevel = (int)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.Success)
            {
                SvLogger.Error("SaveOfficialBuildBackoutFinish Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    playerCity.CityID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion…………………………………………………………

        #region 构筑管理…………………………………………………………

        /// <summary>
        /// Arms the rampart job and returns its timer ID. It returns -1 when the rampart is not
        /// building, upgrading or backing out, or when the job was finished on the spot. Passing
        /// canImmediateFinish as false forces a timer even for an end time already past, so the
        /// finish never runs inside this call.
        /// </summary>
        public long AddRampartBuildTimer(PlayerCityInfo city, bool canImmediateFinish)
        {
            if (city.BaseInfo.RampartBuildStatus == EnumBuildStatus.Building || city.BaseInfo.RampartBuildStatus == EnumBuildStatus.Upgrading
                || city.BaseInfo.RampartBuildStatus == EnumBuildStatus.BackOuting)
            {
                // The target is computed from the stored start time rather than from the current
                // time.
                DateTime targetTime = city.BaseInfo.RampartBuildSpend.CalcTargetTime(city.BaseInfo.RampartBuildStartTime);
                if (targetTime > FengShenNetwork.Instance.GetTime() || !canImmediateFinish)
                {
                    // The returned ID is kept on the city, and the city is the only element of the
                    // timer's parameter array.
                    city.BaseInfo.RampartBuildTimerID = SortedParamTimer.GetInstance().AddTimer(OnRampartFinish, targetTime, new object[] { city });

                    // Counted only once the job is armed; OnRampartFinish lowers it in both of its
                    // branches.
                    city.CurrBuildUpgradeNum++;

                    return city.BaseInfo.RampartBuildTimerID;
                }
                else
                {
                    // Raised before the direct call so that the decrement inside OnRampartFinish
                    // leaves the count balanced; for example, 2 becomes 3 and then goes back to 2.
                    city.CurrBuildUpgradeNum++;

                    // Called with times 0, elapsed 0 and TimerID -1, which is how an immediate
                    // finish shows up in the debug log.
                    OnRampartFinish(0, 0L, -1L, new object[] { city });

                    return -1L;
                }
            }
            else
                return -1L;
        }

        /// <summary>
        /// Timer callback for the rampart, whose param is an object array with the city first. If
        /// the status is none of the handled ones when it runs, nothing changes and the counter is
        /// not lowered.
        /// </summary>
        public void OnRampartFinish(int times, long elapsed, long TimerID, object param)
        {
            object[] param_arr = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)param_arr[0];

            // Uses the scheduled end time, not the current time, so the work below is settled as
            // of the moment the job ended even if the callback runs late.
            DateTime finishTime = city.BaseInfo.RampartBuildSpend.CalcTargetTime(city.BaseInfo.RampartBuildStartTime);
            RegularityCalc(city, finishTime);

            // The guard is fetched before CalcCityGuardExp runs, and this same object receives the
            // build exp below.
            GeneralInfo cityGuard = city.GetCityGuard();
            city.CalcCityGuardExp(finishTime);
            int cityGuardExp = 0;

            if (city.BaseInfo.RampartBuildStatus == EnumBuildStatus.Building || city.BaseInfo.RampartBuildStatus == EnumBuildStatus.Upgrading)
            {
                // On upgrade, level 3 becomes 4, and the exp reward is then looked up for the new
                // level 4.
                city.BaseInfo.RampartLevel++;
                city.BaseInfo.RampartBuildStatus = EnumBuildStatus.Normal;
                city.BaseInfo.RampartBuildTimerID = -1L;
                city.CurrBuildUpgradeNum--;

                cityGuardExp = (int)city.GetCityGuardBuildFindishExp(city.BaseInfo.RampartLevel);

                // With no guard or a zero reward the guard is untouched, but the value is still
                // placed in the save parameters.
                if (cityGuard != null && cityGuardExp != 0)
                    cityGuard.CurrExp += cityGuardExp;

                // The FinishParams order here (city, guard, exp, level) is what
                // OnSaveRampartBuildUpgradeFinishFinish unboxes; keep the two in step.
                DbAccessItem dbItem = DbAccessItemGen.Instance.GenSaveRampartBuildUpgradeDealItem(city, (cityGuard != null ? cityGuard.DbSaveClone() : null), OnSaveRampartBuildUpgradeFinishFinish, new object[] { city, cityGuard, cityGuardExp, city.BaseInfo.RampartLevel }, true);
                DbAccessPool.MainDbAccess.Push(dbItem);

                // The player lookup gates only the messages; the state change and the save are
                // already queued if the player is offline.
                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                if (player != null)
                {
                    // The rampart is reported as EnumBuild.Rampart at position 0.
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnBuildUpgradeDone(city.CityID, (int)EnumBuild.Rampart, 0, (byte)city.BaseInfo.RampartLevel));
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnRefreshResource(FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));
                }

                SvLogger.Debug("OnRampartBuildUpgradeFinish : TimerID = {0}, CityID = {1}, RampartLevel = {2}.",
                    TimerID, city.CityID, city.BaseInfo.RampartLevel);
            }
            else if (city.BaseInfo.RampartBuildStatus == EnumBuildStatus.BackOuting)
            {
                // On backout, level 5 drops to 4. The level info for 5 (Level + 1), the level
                // being removed, is handed to ResourceBackDeal with a ratio of one third.
                city.BaseInfo.RampartLevel--;
                city.BaseInfo.RampartBuildStatus = EnumBuildStatus.Normal;
                city.BaseInfo.RampartBuildTimerID = -1L;
                city.CurrBuildUpgradeNum--;

                RampartLevelInfo BackLevelInfo = RampartLevelInfoManager.Instance.GetItem(city.BaseInfo.RampartLevel + 1);
                double ratio = 1.0 / 3.0;
                ArrayList rArray;
                ResourceBackDeal(city, BackLevelInfo, ratio, out rArray);

                // The backout save callback expects only the city and the new level.
                DbAccessItem dbItem = DbAccessItemGen.Instance.GenSaveRampartBuildUpgradeDealItem(city, (cityGuard != null ? cityGuard.DbSaveClone() : null), OnSaveRampartBuildBackoutFinishFinish, new object[] { city, city.BaseInfo.RampartLevel }, true);
                DbAccessPool.MainDbAccess.Push(dbItem);

                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                if (player != null)
                {
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnBuildBackoutDone(city.CityID, (int)EnumBuild.Rampart, 0, (byte)city.BaseInfo.RampartLevel));
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnRefreshResource(FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));
                }

                SvLogger.Debug("OnRampartBuildBackoutFinish : TimerID = {0}, CityID = {1}, RampartLevel = {2}.",
                    TimerID, city.CityID, city.BaseInfo.RampartLevel);
            }
        }

        /// <summary>
        /// Logs a failed rampart upgrade save, using an empty guard name when there was no guard.
        /// The in-memory level is not rolled back.
        /// </summary>
        private void OnSaveRampartBuildUpgradeFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo playerCity = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            GeneralInfo cityGuard = (GeneralInfo)dbAccessItem.FinishParams[1];
            int cityGuardExp = (int)dbAccessItem.FinishParams[2];
            int targetLevel = (int)dbAccessItem.FinishParams[3];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.Success)
            {
                SvLogger.Error("SaveRampartBuildUpgradeFinish Fail : CityID = {0}, CityGuard = {1}, cityGuardExp = {2}, TargetLevel = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    playerCity.CityID, (cityGuard != null ? cityGuard.Name : ""), cityGuardExp, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Logs a failed rampart backout save with the level after backout.
        /// </summary>
        private void OnSaveRampartBuildBackoutFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo playerCity = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            int targetLevel = (int)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.Success)
            {
                SvLogger.Error("SaveRampartBuildBackoutFinish Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    playerCity.CityID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion…………………………………………………………

        #region 建设管理…………………………………………………………

        /// <summary>
        /// Same scheduling contract as AddRampartBuildTimer, but for one building of the city. A
        /// CityResourceBuildInfo goes to OnResourceBuildFinish. Any other build is cast to
        /// CityManageBuildInfo, so a different subtype would throw an InvalidCastException here.
        /// </summary>
        public long AddGeneralBuildTimer(PlayerCityInfo city, CityBuildInfoBase cityBuild, bool canImmediateFinish)
        {
            if (cityBuild.BuildStatus == EnumBuildStatus.Building || cityBuild.BuildStatus == EnumBuildStatus.Upgrading
                || cityBuild.BuildStatus == EnumBuildStatus.BackOuting)
            {
                DateTime targetTime = cityBuild.BuildSpend.CalcTargetTime(cityBuild.BuildStartTime);
                if (targetTime > FengShenNetwork.Instance.GetTime() || !canImmediateFinish)
                {
                    // The timer parameters are the city and the typed build, the layout the finish
                    // handlers read back by index.
                    if (cityBuild is CityResourceBuildInfo)
                        cityBuild.BuildTimerID = SortedParamTimer.GetInstance().AddTimer(OnResourceBuildFinish, targetTime, new object[] { city, (CityResourceBuildInfo)cityBuild });
                    else
                        cityBuild.BuildTimerID = SortedParamTimer.GetInstance().AddTimer(OnManageBuildFinish, targetTime, new object[] { city, (CityManageBuildInfo)cityBuild });

                    city.CurrBuildUpgradeNum++;

                    return cityBuild.BuildTimerID;
                }
                else
                {
                    // Raised before the direct finish so that the handler's decrement nets to
                    // zero.
                    city.CurrBuildUpgradeNum++;

                    if (cityBuild is CityResourceBuildInfo)
                        OnResourceBuildFinish(0, 0L, -1L, new object[] { city, (CityResourceBuildInfo)cityBuild });
                    else
                        OnManageBuildFinish(0, 0L, -1L, new object[] { city, (CityManageBuildInfo)cityBuild });

                    return -1L;
                }
            }
            else
                return -1L;
        }

        /// <summary>
        /// Finish handler for a resource building, called by a timer or directly. It follows the
        /// rampart handler's order: settle at the end time, then upgrade or back out by exactly one
        /// level.
        /// </summary>
        public void OnResourceBuildFinish(int times, long elapsed, long TimerID, object param)
        {
            object[] param_arr = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)param_arr[0];
            CityResourceBuildInfo cityResourceBuild = (CityResourceBuildInfo)param_arr[1];

            // Settlement runs at the build's scheduled end time rather than at the current time.
            DateTime finishTime = cityResourceBuild.BuildSpend.CalcTargetTime(cityResourceBuild.BuildStartTime);
            RegularityCalc(city, finishTime);

            GeneralInfo cityGuard = city.GetCityGuard();
            city.CalcCityGuardExp(finishTime);
            int cityGuardExp = 0;

            if (cityResourceBuild.BuildStatus == EnumBuildStatus.Building || cityResourceBuild.BuildStatus == EnumBuildStatus.Upgrading)
            {
                // For example, a level 0 site being built becomes level 1, and the guard exp is
                // computed for level 1.
                cityResourceBuild.Level++;
                cityResourceBuild.BuildStatus = EnumBuildStatus.Normal;
                cityResourceBuild.BuildTimerID = -1L;
                city.CurrBuildUpgradeNum--;

                cityGuardExp = (int)city.GetCityGuardBuildFindishExp(cityResourceBuild.Level);

                if (cityGuard != null && cityGuardExp != 0)
                    cityGuard.CurrExp += cityGuardExp;

                // As in the other upgrade paths, the guard is passed as a DbSaveClone.
                DbAccessItem dbItem = DbAccessItemGen.Instance.GenSaveGeneralBuildUpgradeDealItem(city, cityResourceBuild, (cityGuard != null ? cityGuard.DbSaveClone() : null), OnSaveResourceBuildUpgradeFinishFinish, new object[] { city, cityResourceBuild, cityGuard, cityGuardExp, cityResourceBuild.Level }, true);
                DbAccessPool.MainDbAccess.Push(dbItem);

                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                if (player != null)
                {
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnBuildUpgradeDone(city.CityID, (int)cityResourceBuild.BuildItem.NamedID, (byte)cityResourceBuild.Position, (byte)cityResourceBuild.Level));
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnRefreshResource(FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));
                }

                SvLogger.Debug("OnResourceBuildUpgradeFinish : TimerID = {0}, CityID = {1}, NamedID = {2}, Position = {3}, Level = {4}.",
                    TimerID, city.CityID, cityResourceBuild.BuildItem.NamedID, cityResourceBuild.Position, cityResourceBuild.Level);
            }
            else if (cityResourceBuild.BuildStatus == EnumBuildStatus.BackOuting)
            {
                // The level drops by one, and the info for the level just removed (Level + 1)
                // decides what ResourceBackDeal processes.
                cityResourceBuild.Level--;
                cityResourceBuild.BuildStatus = EnumBuildStatus.Normal;
                cityResourceBuild.BuildTimerID = -1L;
                city.CurrBuildUpgradeNum--;

                BuildLevelInfoBase BackLevelInfo = cityResourceBuild.BuildItem.GetLevelInfo(cityResourceBuild.Level + 1);
                double ratio = 1.0 / 3.0;
                ArrayList rArray;
                ResourceBackDeal(city, BackLevelInfo, ratio, out rArray);

                // The save is queued before RemoveResourceBuild. The build object is still
                // referenced afterwards, so the messages and log below read its fields even after
                // it leaves the city.
                DbAccessItem dbItem = DbAccessItemGen.Instance.GenSaveGeneralBuildBackoutDealItem(city, cityResourceBuild, OnSaveResourceBuildBackoutFinishFinish, new object[] { city, cityResourceBuild, cityResourceBuild.Level }, true);
                DbAccessPool.MainDbAccess.Push(dbItem);

                // A build backed out from level 1 reaches 0, and its position is freed.
                if (cityResourceBuild.Level == 0)
                {
                    city.RemoveResourceBuild(cityResourceBuild.Position);
                }

                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                if (player != null)
                {
                    // For a removed build the message carries level 0.
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnBuildBackoutDone(city.CityID, (int)cityResourceBuild.BuildItem.NamedID, (byte)cityResourceBuild.Position, (byte)cityResourceBuild.Level));
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnRefreshResource(FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));
                }

                SvLogger.Debug("OnResourceBuildBackoutFinish : TimerID = {0}, CityID = {1}, NamedID = {2}, Position = {3}, Level = {4}.",
                    TimerID, city.CityID, cityResourceBuild.BuildItem.NamedID, cityResourceBuild.Position, cityResourceBuild.Level);
            }
        }

        /// <summary>
        /// FinishParams are the city, the build, the guard or null, the exp and the target level. A
        /// failure is logged with the build's named ID and position.
        /// </summary>
        private void OnSaveResourceBuildUpgradeFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo playerCity = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityResourceBuildInfo cityResourceBuild = (CityResourceBuildInfo)dbAccessItem.FinishParams[1];
            GeneralInfo cityGuard = (GeneralInfo)dbAccessItem.FinishParams[2];
            int cityGuardExp = (int)dbAccessItem.FinishParams[3];
            int targetLevel = (int)dbAccessItem.FinishParams[4];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.Success)
            {
                SvLogger.Error("SaveResourceBuildUpgradeFinish Fail : CityID = {0}, Build = {1}, BuildPosition = {2}, CityGuard = {3}, cityGuardExp = {4}, TargetLevel = {5}, ErrCode = {6}, ErrMsg = {7}.",
                    playerCity.CityID, cityResourceBuild.BuildItem.NamedID, cityResourceBuild.Position, (cityGuard != null ? cityGuard.Name : ""), cityGuardExp, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// FinishParams are the city, the build and the level after backout.
        /// </summary>
        private void OnSaveResourceBuildBackoutFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo playerCity = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityResourceBuildInfo cityResourceBuild = (CityResourceBuildInfo)dbAccessItem.FinishParams[1];
            int targetLevel = (int)dbAccessItem.FinishParams[2];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.Success)
            {
                SvLogger.Error("SaveResourceBuildBackoutFinish Fail : CityID = {0}, Build = {1}, BuildPosition = {2}, TargetLevel = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    playerCity.CityID, cityResourceBuild.BuildItem.NamedID, cityResourceBuild.Position, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Finish handler for management buildings. It mirrors OnResourceBuildFinish and adds a
        /// hotel-specific timestamp reset on upgrade.
        /// </summary>
        public void OnManageBuildFinish(int times, long elapsed, long TimerID, object param)
        {
            object[] param_arr = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)param_arr[0];
            CityManageBuildInfo cityManageBuild = (CityManageBuildInfo)param_arr[1];

            DateTime finishTime = cityManageBuild.BuildSpend.CalcTargetTime(cityManageBuild.BuildStartTime);
            RegularityCalc(city, finishTime);

            GeneralInfo cityGuard = city.GetCityGuard();
            city.CalcCityGuardExp(finishTime);
            int cityGuardExp = 0;

            if (cityManageBuild.BuildStatus == EnumBuildStatus.Building || cityManageBuild.BuildStatus == EnumBuildStatus.Upgrading)
            {
                // For example, level 2 becomes 3, and the guard exp is taken for level 3.
                cityManageBuild.Level++;
                cityManageBuild.BuildStatus = EnumBuildStatus.Normal;
                cityManageBuild.BuildTimerID = -1L;
                city.CurrBuildUpgradeNum--;

                cityGuardExp = (int)city.GetCityGuardBuildFindishExp(cityManageBuild.Level);

                if (cityGuard != null && cityGuardExp != 0)
                    cityGuard.CurrExp += cityGuardExp;

                DbAccessItem dbItem = DbAccessItemGen.Instance.GenSaveGeneralBuildUpgradeDealItem(city, cityManageBuild, (cityGuard != null ? cityGuard.DbSaveClone() : null), OnSaveManageBuildUpgradeFinishFinish, new object[] { city, cityManageBuild, cityGuard, cityGuardExp, cityManageBuild.Level }, true);
                DbAccessPool.MainDbAccess.Push(dbItem);

                //刷新酒楼中的随机武将
                if (cityManageBuild.BuildItem.NamedID == EnumNamed.Hotel)
                    city.LastTimeToRefreshGeneralsInHotel = Convert.ToDateTime("1900-01-01");

                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                if(player!=null)
                {
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID,SendCallback.OnBuildUpgradeDone(city.CityID,(int)cityManageBuild.BuildItem.NamedID,(byte)cityManageBuild.Position,(byte)cityManageBuild.Level));
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID,SendCallback.OnRefreshResource(FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));
                }

                SvLogger.Debug("OnManageBuildUpgradeFinish : TimerID = {0}, CityID = {1}, NamedID = {2}, Position = {3}, Level = {4}.",
                    TimerID, city.CityID, cityManageBuild.BuildItem.NamedID, cityManageBuild.Position, cityManageBuild.Level);
            }
            else if (cityManageBuild.BuildStatus == EnumBuildStatus.BackOuting)
            {
                // Same one-level backout as for resource builds, reading the level info of Level +
                // 1.
                cityManageBuild.Level--;
                cityManageBuild.BuildStatus = EnumBuildStatus.Normal;
                cityManageBuild.BuildTimerID = -1L;
                city.CurrBuildUpgradeNum--;


                BuildLevelInfoBase BackLevelInfo = cityManageBuild.BuildItem.GetLevelInfo(cityManageBuild.Level + 1);
                double ratio = 1.0 / 3.0;
                ArrayList rArray;
                ResourceBackDeal(city, BackLevelInfo, ratio, out rArray);

                // Pushed before RemoveManageBuild, while the build is still part of the city.
                DbAccessItem dbItem = DbAccessItemGen.Instance.GenSaveGeneralBuildBackoutDealItem(city, cityManageBuild, OnSaveManageBuildBackoutFinishFinish, new object[] { city, cityManageBuild, cityManageBuild.Level }, true);
                DbAccessPool.MainDbAccess.Push(dbItem);


                // Backing out of level 1 empties the position.
                if (cityManageBuild.Level == 0)
                {
                    city.RemoveManageBuild(cityManageBuild.Position);
                }

                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                if(player!=null)
                {
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID,SendCallback.OnBuildBackoutDone(city.CityID,(int)cityManageBuild.BuildItem.NamedID,(byte)cityManageBuild.Position,(byte)cityManageBuild.Level));
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID,SendCallback.OnRefreshResource(FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));
                }

                SvLogger.Debug("OnManageBuildBackoutFinish : TimerID = {0}, CityID = {1}, NamedID = {2}, Position = {3}, Level = {4}.",
                    TimerID, city.CityID, cityManageBuild.BuildItem.NamedID, cityManageBuild.Position, cityManageBuild.Level);
            }
        }

        /// <summary>
        /// Logs a failed management upgrade save. The level and guard exp stay as applied in
        /// memory.
        /// </summary>
        private void OnSaveManageBuildUpgradeFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo playerCity = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityManageBuildInfo cityManageBuild = (CityManageBuildInfo)dbAccessItem.FinishParams[1];
            GeneralInfo cityGuard = (GeneralInfo)dbAccessItem.FinishParams[2];
            int cityGuardExp = (int)dbAccessItem.FinishParams[3];
            int targetLevel = (int)dbAccessItem.FinishParams[4];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.Success)
            {
                SvLogger.Error("SaveManageBuildUpgradeFinish Fail : CityID = {0}, Build = {1}, BuildPosition = {2}, CityGuard = {3}, cityGuardExp = {4}, TargetLevel = {5}, ErrCode = {6}, ErrMsg = {7}.",
                    playerCity.CityID, cityManageBuild.BuildItem.NamedID, cityManageBuild.Position, (cityGuard != null ? cityGuard.Name : ""), cityGuardExp, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Logs a failed management backout save with the level after backout.
        /// </summary>
        private void OnSaveManageBuildBackoutFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo playerCity = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityManageBuildInfo cityManageBuild = (CityManageBuildInfo)dbAccessItem.FinishParams[1];
            int targetLevel = (int)dbAccessItem.FinishParams[2];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.Success)
            {
                SvLogger.Error("SaveManageBuildBackoutFinish Fail : CityID = {0}, Build = {1}, BuildPosition = {2}, TargetLevel = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    playerCity.CityID, cityManageBuild.BuildItem.NamedID, cityManageBuild.Position, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion…………………………………………………………

        #region 训练部队…………………………………………………………

        /// <summary>
        /// Arms the running entry of a barracks training queue. A start time no later than the
        /// fixed sentinel date means the entry has not started, and -1 is returned without
        /// counting. Otherwise it follows the build pattern: a timer for future or forced cases,
        /// and a direct finish when the end has passed and canImmediateFinish is true.
        /// </summary>
        public long AddSoldierTrainTimer(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain, bool canImmediateFinish)
        {
            if (soldierTrain.TrainStartTime > Convert.ToDateTime("1900-01-01"))
            {
                DateTime targetTime = soldierTrain.TrainSpend.CalcTargetTime(soldierTrain.TrainStartTime);
                if (targetTime > FengShenNetwork.Instance.GetTime() || !canImmediateFinish)
                {
                    soldierTrain.TrainTimerID = SortedParamTimer.GetInstance().AddTimer(OnSoldierTrainFinish, targetTime, new object[] { city, soldierTrain });

                    // The recruit count is kept per barracks position.
                    city.CurrRecruitNumAdd(soldierTrain.Barracks.Position);

                    return soldierTrain.TrainTimerID;
                }
                else
                {
                    // Counted before the direct finish, as in the timer path.
                    city.CurrRecruitNumAdd(soldierTrain.Barracks.Position);

                    OnSoldierTrainFinish(0, 0L, -1L, new object[] { city, soldierTrain });

                    return -1L;
                }
            }
            else
                return -1L;
        }

        /// <summary>
        /// Finish handler for one training entry. CompleteSoldierTrain decides whether the entry
        /// completes and returns the next queued entry, if there is one. When it returns false, the
        /// handler does nothing further.
        /// </summary>
        public void OnSoldierTrainFinish(int times, long elapsed, long TimerID, object param)
        {
            object[] param_arr = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)param_arr[0];
            CitySoldierTrainInfo soldierTrain = (CitySoldierTrainInfo)param_arr[1];

            //计算延时建造时间
            DateTime finishTime = soldierTrain.TrainSpend.CalcTargetTime(soldierTrain.TrainStartTime);
            // Settled at the entry's end time before CompleteSoldierTrain changes the city.
            RegularityCalc(city, finishTime);

            CitySoldierTrainInfo nextRecruit;
            if (city.CompleteSoldierTrain(soldierTrain.Barracks, soldierTrain.RecruitID, out nextRecruit))
            {
                // Run again at the same finish time, after CompleteSoldierTrain has changed the
                // city.
                RegularityCalc(city, finishTime);

                string nextRecruitID = "";
                if (nextRecruit != null)
                {
                    nextRecruitID = nextRecruit.RecruitID;
                    // The next entry starts at the previous end, not at the current time, so
                    // queued training runs back to back even when the callback is late. For
                    // example, with an end at minute 60 and a callback at minute 65, the next
                    // entry starts at minute 60. The start time is set before the save item is
                    // generated.
                    nextRecruit.TrainStartTime = finishTime;
                }

                // FinishParams hold the city, the finished entry and the next entry (possibly
                // null), in the order OnSaveOnSoldierTrainFinishFinish reads them.
                DbAccessItem dbItem = DbAccessItemGen.Instance.GenSaveOnSoldierTrainFinishItem(city, soldierTrain, nextRecruit, OnSaveOnSoldierTrainFinishFinish, new object[] { city, soldierTrain, nextRecruit }, true);
                DbAccessPool.MainDbAccess.Push(dbItem);

                if (nextRecruit != null)
                {
                    // The next entry moves from waiting to running: its wait count is lowered
                    // here, and AddSoldierTrainTimer raises the recruit count.
                    city.CurrRecruitWaitNumDel(nextRecruit.Barracks.Position);
                    // Passing false forces a timer even if the next end time has already passed,
                    // so a long queue is never finished recursively inside this call.
                    AddSoldierTrainTimer(city, nextRecruit, false);
                }

                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                // The message carries an empty next ID when no entry follows.
                if (player != null)
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, SendCallback.OnSoldierTrainDone(city.CityID, (byte)soldierTrain.Barracks.Position, soldierTrain.SoldierItem.SoldierID, soldierTrain.RecruitID, soldierTrain.RecruitNum, nextRecruit != null ? nextRecruit.RecruitID : ""));

                if (nextRecruit != null)
                    SvLogger.Debug("OnSoldierTrainFinish : TimerID = {0}, CityID = {1}, SoldierID = {2}, TrainNum = {3}, RecruitID = {4}, NextRecruitID = {5}, NextSoldierID = {6}, NextTrainNum = {7}.",
                        TimerID, city.CityID, soldierTrain.SoldierItem.SoldierID, soldierTrain.RecruitNum, soldierTrain.RecruitID, nextRecruit.RecruitID, nextRecruit.SoldierItem.SoldierID, nextRecruit.RecruitNum);
                else
                    SvLogger.Debug("OnSoldierTrainFinish : TimerID = {0}, CityID = {1}, SoldierID = {2}, TrainNum = {3}, RecruitID = {4}.",
                        TimerID, city.CityID, soldierTrain.SoldierItem.SoldierID, soldierTrain.RecruitNum, soldierTrain.RecruitID);

                // Passes the user ID, a key built from SoldierTrain and the soldier ID, the action
                // name and the soldier ID as text to OperateManager.
                OperateManager.Instance.AddOperate(city.Emperor.UserID, "SoldierTrain" + "-" + soldierTrain.SoldierItem.SoldierID, "SoldierTrain", soldierTrain.SoldierItem.SoldierID.ToString());
            }
        }

        /// <summary>
        /// Logs a failed training save. nextRecruit may be null and is then logged as an empty ID.
        /// </summary>
        private void OnSaveOnSoldierTrainFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo playerCity = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CitySoldierTrainInfo soldierTrain = (CitySoldierTrainInfo)dbAccessItem.FinishParams[1];
            CitySoldierTrainInfo nextRecruit = (CitySoldierTrainInfo)dbAccessItem.FinishParams[2];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.Success)
            {
                SvLogger.Error("SaveOnSoldierTrainFinish Fail : CityID = {0}, RecruitID = {1}, SoldierID = {2}, TrainNum = {3}, NextRecruitID = {4}, ErrCode = {5}, ErrMsg = {6}.",
                    playerCity.CityID, soldierTrain.RecruitID, soldierTrain.SoldierItem.SoldierID, soldierTrain.RecruitNum, (nextRecruit != null ? nextRecruit.RecruitID : ""), dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion…………………………………………………………
    }
}
