/*
 * Drives an emperor's timed interior work: it cancels defence builds, dismantles defences, grants
 * famous generals, and starts and stops the timers that finish official-hall builds, technology
 * research, soldier training, defence builds and player status. Each Add*Timer method either
 * schedules a SortedParamTimer callback at the computed finish time or, when that time has passed
 * and immediate finishing is allowed, calls the finish handler at once with TimerID -1. Add*Timer
 * methods increment per-city busy counters, and the finish handlers and DelCityInteriorTimer
 * decrement them. Changes are applied in memory first and then pushed as DbAccessItem saves to
 * DbAccessPool.MainDbAccess. The OnSave*Finish callbacks only log a save that returns a non-zero
 * ErrCode.
 */
using System;
using System.Collections;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        #region 君主放弃建设城防事件

        /// <summary>
        /// Cancels a queued or running defence build and promotes the next queued build, if any.
        /// Returns an empty ErrInfo on success; on failure nothing is changed and
        /// Operate_CancelDefenceBuild_Fail is returned. nextBuildID stays "" unless a next build
        /// exists.
        /// </summary>
        public ErrInfo CancelDefenceBuildDeal(PlayerCityInfo city, CityDefenceBuildInfo defenceBuild, out string nextBuildID)
        {
            // The out parameter must be assigned on every path, including the failure return.
            nextBuildID = "";

            CityDefenceBuildInfo nextBuild;
            // CancelDefenceBuild decides success and hands back the build that should start next;
            // everything below runs only when it succeeds.
            if (city.CancelDefenceBuild(defenceBuild.BuildID, out nextBuild))
            {
                //资源退还
                double backRate = city.GetCancelBackRate();
                ArrayList backResource;
                // The refund covers the whole BuildNum of the cancelled item, scaled by the city's
                // own cancel rate rather than the fixed 1/3 used for dismantling.
                ResourceBackDeal(city, defenceBuild.DefenceItem, defenceBuild.BuildNum, backRate, out backResource);

                if (nextBuild != null)
                {
                    nextBuildID = nextBuild.BuildID;
                    // The next build's start time is set before the save item is generated, so the
                    // saved row and the later timer both count from this moment.
                    nextBuild.BuildStartTime = FengShenNetwork.Instance.GetTime();
                }

                //保存数据库
                DbAccessItem saveCancelDefenceBuild = DbAccessItemGen.Instance.GenSaveCancelDefenceBuildDealItem(city, defenceBuild,
                    nextBuild, new DbAccessItem.OnFinishAsync(OnSaveCancelDefenceBuildDealFinish),
                    new object[] { city, defenceBuild, nextBuild }, true);
                // The save carries city, cancelled build and next build in FinishParams so the
                // callback can log all three ids on failure.
                DbAccessPool.MainDbAccess.Push(saveCancelDefenceBuild);

                //拆除当前正在建设的城防设施定时器
                SortedParamTimer.GetInstance().KillTimer(defenceBuild.BuildTimerID);

                //启动下一个修建
                if (nextBuild != null)
                {
                    //调整排队数量
                    city.CurrDefenceBuildWaitNum--;
                    // The wait counter is lowered because the next build moves from waiting to
                    // running; canImmediateFinish is false, so a timer is always scheduled.
                    AddDefenceBuildTimer(city, nextBuild, false);
                }

                // An ErrInfo built with no arguments is the success result that callers expect.
                return new ErrInfo();
            }
            else
            {
                return new ErrInfo((int)ProtocolErr.Operate_CancelDefenceBuild_Fail, StringConfig.Instance.GetString("133"));
            }
        }

        /// <summary>
        /// Logs a failed cancel save; the in-memory cancel is not rolled back. nextBuild may be
        /// null, so an empty string is logged in its place.
        /// </summary>
        private void OnSaveCancelDefenceBuildDealFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityDefenceBuildInfo defenceBuild = (CityDefenceBuildInfo)dbAccessItem.FinishParams[1];
            CityDefenceBuildInfo nextBuild = (CityDefenceBuildInfo)dbAccessItem.FinishParams[2];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveCancelDefenceBuildDeal Fail : CityID = {0}, BuildID = {1}, NextBuildID = {2}, Errcode = {3}, ErrMsg = {4}.",
                    city.CityID,
                    defenceBuild.BuildID, (nextBuild != null) ? nextBuild.BuildID : "", 
                    dbAccessItem.Result.ErrCode,
                    dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion

        #region 建筑物资源顺延处理

        /// <summary>
        /// Dismantles backoutNum units of a held defence, refunds a third of their cost and saves
        /// the new count. backoutNum is not checked against cityDefence.Num here, so the caller
        /// must keep it within range.
        /// </summary>
        public ErrInfo DefenceBackoutDeal(PlayerCityInfo city, CityDefenceInfo cityDefence, int backoutNum)
        {
            //重载城市防御设施数量
            cityDefence.Num -= backoutNum;

            // Floating division gives about 0.333; the integer expression 1 / 3 would be 0 and
            // refund nothing.
            double backRate = 1.0 / 3;
            ArrayList backResource;
            ResourceBackDeal(city, cityDefence.DefenceItem, backoutNum, backRate, out backResource);

            //防御设施数量更改
            DbAccessItem saveDefenceBackout = DbAccessItemGen.Instance.GenSaveDefenceBackoutItem(city, cityDefence.DefenceItem.DefenceID,
                backoutNum, new DbAccessItem.OnFinishAsync(OnSaveDefenceBackoutFinish), new object[] { city, cityDefence, backoutNum }, true);
            // The save records the dismantled count, not the remaining one, and is queued before
            // the holding is removed from the city.
            DbAccessPool.MainDbAccess.Push(saveDefenceBackout);

            //数量归零，则移除掉
            if (cityDefence.Num == 0)
            {
                // A defence whose count reaches exactly zero is removed from the city's holdings;
                // any other count keeps the entry.
                city.RemoveHoldedDefence(cityDefence.DefenceItem.DefenceID);
            }

            // This path has no failure result; the method always reports success.
            return new ErrInfo();
        }

        /// <summary>
        /// Logs a failed dismantle save using the count carried in FinishParams; the in-memory
        /// change stays in place.
        /// </summary>
        private void OnSaveDefenceBackoutFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityDefenceInfo cityDefence = (CityDefenceInfo)dbAccessItem.FinishParams[1];
			int backoutNum = (int)dbAccessItem.FinishParams[2];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveDefenceBackout Fail : CityID = {0}, DefenceID = {1}, backoutNum = {2}, Errcode = {3}, ErrMsg = {4}.",
                    city.CityID,
                    cityDefence.DefenceItem.DefenceID, backoutNum,
                    dbAccessItem.Result.ErrCode,
                    dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion

        #region 网络武将处理

        /// <summary>
        /// Creates a copy of a configured famous general for this emperor and city. Returns null
        /// when generalName is "" or unknown. Once the template is found the new general is
        /// returned even if AddGeneral returns false, but it is only saved and given devotion when
        /// the add succeeds.
        /// </summary>
        public GeneralInfo GainFamousGeneral(PlayerCityInfo city, string generalName, string genHashStr)
        {
            // One timestamp is taken up front so the unique name suffix uses a single instant.
            DateTime now = FengShenNetwork.Instance.GetTime();
            GeneralInfo newGeneral = null;
            if (generalName != "")
            {
                FamousGeneralItemInfo famousGeneralItem = GeneralManager.Instance.GetFamousGeneralItemInfo(generalName);
                if (famousGeneralItem != null)
                {
                    newGeneral = GeneralManager.Instance.GenFamousGeneralInfo(famousGeneralItem);
                    // The name gets "_" plus the string hash of user id, city id, a millisecond
                    // timestamp and genHashStr. GetHashCode returns an int that can be negative,
                    // so the suffix may start with a minus sign.
                    newGeneral.Name = newGeneral.Name + "_" + (this.UserID + "_" + city.CityID + "_" + now.ToString("yyyyMMddHHmmssfff") + "_" + genHashStr).GetHashCode();
                    newGeneral.UserID = this.UserID;
                    newGeneral.CityID = city.CityID;
                    newGeneral.MapPos = city.Position;
                    newGeneral.State = EnumGeneralStatus.Idle;
                    // AddGeneral's result gates every later step; on false no devotion is set and
                    // nothing is queued for the database.
                    bool isSuccess = city.AddGeneral(newGeneral);
                    if (isSuccess)
                    {
                        //重要的将领，初始忠诚度满值
                        newGeneral.Devotion = ConfigInfo.Instance.InitDevotionForRecruitInHotelGeneral;

                        DbAccessItem.OnFinishAsync onFinishAsync = new DbAccessItem.OnFinishAsync(OnSaveGainFamousGeneralFinish);
                        // The first argument is null, and city, new general and callback state are
                        // passed to the captive-general save generator.
                        DbAccessItem saveGeneral = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(null, city, newGeneral,
                            onFinishAsync, new object[] { city, newGeneral }, true);
                        DbAccessPool.MainDbAccess.Push(saveGeneral);

						// Each piece of equipment on the template is saved as its own item after
						// the general, with its own callback, so one failed equipment save does
						// not affect the others.
						if (newGeneral.EquipList != null)
						{
							foreach (GeneralEquipInfo generalEquip in newGeneral.EquipList.Values)
							{
								DbAccessItem.OnFinishAsync onGeneralEquipFinishAsync = new DbAccessItem.OnFinishAsync(OnSaveEquipForGainFamousGeneralFinish);
								DbAccessItem saveGeneralEquip = DbAccessItemGen.Instance.GenSaveGeneralEquipItem(city, newGeneral, generalEquip,
									null, onGeneralEquipFinishAsync, new object[] { city, newGeneral, generalEquip }, true);
								DbAccessPool.MainDbAccess.Push(saveGeneralEquip);
							}
						}
                    }
                }
            }
            return newGeneral;
        }

        /// <summary>
        /// Logs a failed save of the new general with user, emperor, city and both general names;
        /// the general stays in the city in memory.
        /// </summary>
        private void OnSaveGainFamousGeneralFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            GeneralInfo general = (GeneralInfo)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveGainFamousGeneral Fail : UserID = {0}, EmperorName = {1}, CityID = {2}, GeneralName = {3}, GeneralShowName = {4}, ErrCode = {5}, ErrMsg = {6}.",
                    this.UserID, this.EmperorName,
                    city.CityID, general.Name, general.ShowName,
                    dbAccessItem.Result.ErrCode,
                    dbAccessItem.Result.ErrMsg);
            }
        }

		/// <summary>
		/// Logs a failed equipment save, including the equipment's unique id and goods id, for
		/// later repair.
		/// </summary>
		private void OnSaveEquipForGainFamousGeneralFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			GeneralInfo general = (GeneralInfo)dbAccessItem.FinishParams[1];
			GeneralEquipInfo generalEquip = (GeneralEquipInfo)dbAccessItem.FinishParams[2];

			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveEquipForGainFamousGeneral Fail : UserID = {0}, EmperorName = {1}, CityID = {2}, GeneralName = {3}, GeneralShowName = {4}, EquipUniqueID = {5}, EquipID = {6}, ErrCode = {7}, ErrMsg = {8}.",
					this.UserID, this.EmperorName,
					city.CityID, general.Name, general.ShowName,
					generalEquip.EquipUniqueID, generalEquip.GoodsID,
					dbAccessItem.Result.ErrCode,
					dbAccessItem.Result.ErrMsg);
			}
		}

        #endregion

        #region 城市和君主的定时器

        /// <summary>
        /// 当玩家登录：
        /// 将各城市的内部定时器、冻结定时器，科技研究定时器及君主状态结束定时器加入内部定时器。
        /// </summary>
        public void AddInteriorTimerAfterInit()
        {
            // Each city gets its interior timers and then its frozen-state timer; a null CityList
            // skips both.
            if (CityList != null)
            {
                foreach (PlayerCityInfo city in CityList.Values)
                {
                    AddInteriorTimer(city);
                    AddFrozenCityTimer(city);
                }
            }

            if (TechnologyList != null)
            {
                foreach (EmperorTechnologyInfo tech in TechnologyList.Values)
                {
                    // canImmediateFinish is false, so even research whose finish time passed while
                    // offline gets a timer rather than finishing inline.
                    AddTechnologyResearchTimer(tech, false);
                }
            }

            // The player-status timer is added last, after all city and research timers.
            AddPlayerStatusEndTimer();
        }

        /// <summary>
        /// Rebuilds every running timer of one city. Only cities in Normal state get timers; any
        /// other state adds nothing. All calls pass canImmediateFinish false, so each running job
        /// is scheduled as a timer.
        /// </summary>
        public void AddInteriorTimer(PlayerCityInfo city)
        {
            if (city.State == EnumCityState.Normal)
            {
                AddOfficialBuildTimer(city, false);
                AddRampartBuildTimer(city, false);

                if (city.ResourceBuildList != null)
                {
                    foreach (CityResourceBuildInfo resourceBuild in city.ResourceBuildList.Values)
                    {
                        AddGeneralBuildTimer(city, resourceBuild, false);
                    }
                }

                if (city.ManageBuildList != null)
                {
                    foreach (CityManageBuildInfo manageBuild in city.ManageBuildList.Values)
                    {
                        AddGeneralBuildTimer(city, manageBuild, false);
                    }
                }

                if (city.SoldierTrainingList != null)
                {
                    foreach (ArrayList trainList in city.SoldierTrainingList.Values)
                    {
                        // SoldierTrainingList maps to per-barracks ArrayLists of
                        // CitySoldierTrainInfo; null lists are skipped.
                        if (trainList != null)
                        {
                            //检查最大建设队列单元数量
                            int trainAlreadyNum = 0;
                            foreach (CitySoldierTrainInfo soldierTrain in trainList)
                            {
                                // A start time of 1900-01-01 or earlier marks a queued order that
                                // has not started; later times mark a running order.
                                if (soldierTrain.TrainStartTime > Convert.ToDateTime("1900-01-01"))
                                {
                                    trainAlreadyNum++;
                                }
                                // Every order is passed to AddSoldierTrainTimer, started or not.
                                AddSoldierTrainTimer(city, soldierTrain, false);
                            }

                            //轮巡老兵营中征兵指令队列，开启已排第一指令执行
                            if (trainAlreadyNum == 0 && trainList.Count > 0)
                            {
                                CitySoldierTrainInfo soldierTrainStart = null;
                                foreach (CitySoldierTrainInfo soldierTrain in trainList)
                                {
                                    if (soldierTrainStart == null)
                                    {
                                        soldierTrainStart = soldierTrain;
                                    }
                                    else if (TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(soldierTrainStart.TrainSpend) > TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(soldierTrain.TrainSpend))
                                    {
                                        soldierTrainStart = soldierTrain;
                                    }
                                }
                                if (soldierTrainStart != null)
                                {
                                    soldierTrainStart.TrainStartTime = FengShenNetwork.Instance.GetTime();
                                    // The chosen order leaves the waiting count of its barracks
                                    // before its timer is added.
                                    city.CurrRecruitWaitNumDel(soldierTrainStart.Barracks.Position);
                                    AddSoldierTrainTimer(city, soldierTrainStart, false);
                                    // The new start time is written with direct SQL; single quotes
                                    // in RecruitID are doubled so the string literal stays intact.
                                    DbAccessItem resetTrainStartTime = new DbAccessItem(string.Format(
                                        "update CitySoldierTrainInfo set TrainStartTime='{0}' where RecruitID='{1}';",
                                        soldierTrainStart.TrainStartTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                        (soldierTrainStart.RecruitID + "").Replace("'", "''")), null, null, true);
                                    DbAccessPool.MainDbAccess.Push(resetTrainStartTime);
                                }
                            }
                        }
                    }
                }

                if (city.DefenceBuildingList != null)
                {
                    foreach (CityDefenceBuildInfo defenceBuild in city.DefenceBuildingList)
                    {
                        AddDefenceBuildTimer(city, defenceBuild, false);
                    }
                }

                // Loss and endurance timers are handled after the build and training timers; the
                // null second arguments are passed as they stand.
                DealSoldierLossTimer(city, null);
                DealGeneralLossTimer(city);
                DealRampartEnduranceDownTimer(city, null);
            }
        }

        /// <summary>
        /// 拆除君主端口的定时器
        /// </summary>
        public void DelInteriorTimer()
        {
            // Timer id fields use -1 for no timer, so only ids of zero or more are killed.
            if (PlayerStatusEndTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(PlayerStatusEndTimerID);
            }

            if (CityList != null)
            {
                foreach (PlayerCityInfo city in CityList.Values)
                {
                    DelCityInteriorTimer(city);
                }
            }
        }

        /// <summary>
        /// 拆除城市端口的定时器
        /// </summary>
        /// <param name="city"></param>
        public void DelCityInteriorTimer(PlayerCityInfo city)
        {
            // Research timers belong to the emperor but are killed per city, matched by
            // ResearchCityID, and each one lowers that city's research count.
            if (TechnologyList != null)
            {
                foreach (EmperorTechnologyInfo tech in TechnologyList.Values)
                {
                    if (tech.ResearchTimerID >= 0 && tech.ResearchCityID == city.CityID)
                    {
                        SortedParamTimer.GetInstance().KillTimer(tech.ResearchTimerID);
                        city.CurrTechnologyResearchNum--;
                    }
                }
            }

            // Each live official, rampart, resource or manage build timer lowers
            // CurrBuildUpgradeNum by one.
            if (city.BaseInfo.OfficialBuildTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(city.BaseInfo.OfficialBuildTimerID);
                city.CurrBuildUpgradeNum--;
            }
            if (city.BaseInfo.RampartBuildTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(city.BaseInfo.RampartBuildTimerID);
                city.CurrBuildUpgradeNum--;
            }
            if (city.ResourceBuildList != null)
            {
                foreach (CityResourceBuildInfo buildInfo in city.ResourceBuildList.Values)
                {
                    if (buildInfo.BuildTimerID >= 0)
                    {
                        SortedParamTimer.GetInstance().KillTimer(buildInfo.BuildTimerID);
                        city.CurrBuildUpgradeNum--;
                    }
                }
            }
            if (city.ManageBuildList != null)
            {
                foreach (CityManageBuildInfo buildInfo in city.ManageBuildList.Values)
                {
                    if (buildInfo.BuildTimerID >= 0)
                    {
                        SortedParamTimer.GetInstance().KillTimer(buildInfo.BuildTimerID);
                        city.CurrBuildUpgradeNum--;
                    }
                }
            }
            // The build count is clamped so it never goes below zero after the decrements above.
            if (city.CurrBuildUpgradeNum < 0)
            {
                city.CurrBuildUpgradeNum = 0;
            }
            if (city.SoldierTrainingList != null)
            {
                foreach (ArrayList trainList in city.SoldierTrainingList.Values)
                {
                    foreach (CitySoldierTrainInfo soldierTrain in trainList)
                    {
                        if (soldierTrain.TrainTimerID >= 0)
                        {
                            SortedParamTimer.GetInstance().KillTimer(soldierTrain.TrainTimerID);

                            // Each live training timer lowers the recruit count of its barracks
                            // position.
                            city.CurrRecruitNumDel(soldierTrain.Barracks.Position);
                        }
                    }
                }
            }
            if (city.DefenceBuildingList != null)
            {
                foreach (CityDefenceBuildInfo defenceBuild in city.DefenceBuildingList)
                {
                    if (defenceBuild.BuildTimerID >= 0)
                    {
                        SortedParamTimer.GetInstance().KillTimer(defenceBuild.BuildTimerID);
                        city.CurrDefenceBuildNum--;
                    }
                }
            }
            // Loss timer ids are reset to -1 after being killed, so a later Deal*LossTimer call
            // sees no running timer.
            if (city.SoldierLossTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(city.SoldierLossTimerID);
                city.SoldierLossTimerID = -1;
            }
            if (city.GeneralLossTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(city.GeneralLossTimerID);
                city.GeneralLossTimerID = -1;
            }
            // The two warning timers are killed together with the state-change timer and only when
            // that timer is live.
            if (city.StateChangeTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(city.StateChangeTimerID);
                city.StateChangeTimerID = -1;
                SortedParamTimer.GetInstance().KillTimer(city.StateChangeWarn1TimerID);
                city.StateChangeWarn1TimerID = -1;
                SortedParamTimer.GetInstance().KillTimer(city.StateChangeWarn2TimerID);
                city.StateChangeWarn2TimerID = -1;
            }
        }

        #endregion

        #region 科技研究定时器处理事件

        /// <summary>
        /// Returns the new timer id, or -1 when the tech is not researching, its research city is
        /// not found, or it finished inline. The research count is raised on both the timer and the
        /// inline paths because OnTechnologyResearchFinish lowers it again.
        /// </summary>
        public long AddTechnologyResearchTimer(EmperorTechnologyInfo tech, bool canImmediateFinish)
        {
            if (tech.ResearchStatus == EnumResearchStatus.Researching)
            {
                PlayerCityInfo researchCity = this.GetCity(tech.ResearchCityID);
                if (researchCity != null)
                {
                    // The finish time is the research start time plus ResearchSpend, as computed
                    // by CalcTargetTime.
                    DateTime targetTime = tech.ResearchSpend.CalcTargetTime(tech.ResearchStartTime);
                    // A timer is scheduled when the finish is still ahead, or whenever immediate
                    // finishing is not allowed, even if that finish time has already passed.
                    if (targetTime > FengShenNetwork.Instance.GetTime() || canImmediateFinish == false)
                    {
                        tech.ResearchTimerID = SortedParamTimer.GetInstance().AddTimer(OnTechnologyResearchFinish, targetTime, new object[] { researchCity, tech });
                        researchCity.CurrTechnologyResearchNum++;
                        return tech.ResearchTimerID;
                    }
                    else
                    {
                        researchCity.CurrTechnologyResearchNum++;
                        // The handler is called directly with times 0, elapsed 0 and TimerID -1,
                        // the same values a caller can use to spot an inline finish.
                        OnTechnologyResearchFinish(0, 0, -1, new object[] { researchCity, tech });
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Timer callback for research; param is an object array holding the research city and the
        /// tech, in that order.
        /// </summary>
        public void OnTechnologyResearchFinish(int times, long elapsed, long TimerID, object param)
        {
            object[] paramArray = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)paramArray[0];
            EmperorTechnologyInfo tech = (EmperorTechnologyInfo)paramArray[1];

            DateTime nowRegularity = tech.ResearchSpend.CalcTargetTime(tech.ResearchStartTime);
            // RegularityCalc is given the scheduled finish time, not the current time, so a late
            // or inline finish is processed as of the moment research actually ended.
            RegularityCalc(nowRegularity);

            // The status check means a tech already set back to Normal does not gain a level a
            // second time.
            if (tech.ResearchStatus == EnumResearchStatus.Researching)
            {
                //科技等级提升1
                tech.Level += 1;
                tech.ResearchStatus = EnumResearchStatus.Normal;
                tech.ResearchCityID = 0;
                tech.ResearchTimerID = -1;
                // This undoes the increment made in AddTechnologyResearchTimer.
                city.CurrTechnologyResearchNum--;

                //保存数据库
                DbAccessItem saveTechnologyResearchFinish = DbAccessItemGen.Instance.GenSaveTechnologyResearchDealItem(
                    city.Emperor, tech, new DbAccessItem.OnFinishAsync(OnSaveTechnologyResearchFinishFinish),
                    new object[] { city, tech, tech.Level }, true);
                // The level is captured in FinishParams so a failure log shows the level that was
                // meant to be saved, even if the tech changes later.
                DbAccessPool.MainDbAccess.Push(saveTechnologyResearchFinish);

                //调用玩家回调
                PlayerInfo playerInfo = PlayerManager.Instance.GetPlayer(this.UserID);
                // Notifications go only to an online player; an offline player sees the new level
                // at the next load.
                if (playerInfo != null)
                {
                    FengShenNetwork.Instance.SvSendMsg(playerInfo.SessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnTechnologyResearchDone(
                        this.UserID, (int)tech.TechnologyItem.NamedID, (byte)tech.Level));
                    FengShenNetwork.Instance.SvSendMsg(playerInfo.SessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnRefreshResource(
                        FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));
                }

                SvLogger.Debug("OnTechnologyResearchFinish : TimerID = {0}, UserID = {1}, CityID = {2}, NamedID = {3}, Level = {4}.",
                    TimerID, this.UserID, city.CityID, tech.TechnologyItem.NamedID, tech.Level);
            }
        }

        /// <summary>
        /// Logs a failed research save with city, tech NamedID and target level; the in-memory
        /// level stays raised.
        /// </summary>
        private void OnSaveTechnologyResearchFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            EmperorTechnologyInfo tech = (EmperorTechnologyInfo)dbAccessItem.FinishParams[1];
            int targetLevel = (int)dbAccessItem.FinishParams[2];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveTechnologyResearchFinish Fail : CityID = {0}, Tech = {1}, TargetLevel = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    city.CityID, tech.TechnologyItem.NamedID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion

        #region 君主状态转换定时器处理

        /// <summary>
        /// Schedules the end of a non-Normal player status. If PlayerStatusEndTime is already past,
        /// the status is ended at once and -1 is returned; a Normal status does nothing and returns
        /// -1.
        /// </summary>
        public long AddPlayerStatusEndTimer()
        {
            if (PlayerStatus != EnumPlayerStatus.Normal)
            {
                if (PlayerStatusEndTime > FengShenNetwork.Instance.GetTime())
                {
                    // This timer carries no param; PlayerStatusEndDone reads all its data from the
                    // emperor.
                    PlayerStatusEndTimerID = SortedParamTimer.GetInstance().AddTimer(PlayerStatusEndDone, PlayerStatusEndTime);
                    return PlayerStatusEndTimerID;
                }
                else
                {
                    PlayerStatusEndDone(0, 0, -1, null);
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the emperor to Normal status, saves and reports it, then runs follow-up work
        /// that depends on the old status. Both the old status and the old end time are read before
        /// the fields are reset.
        /// </summary>
        public void PlayerStatusEndDone(int times, long elapsed, long TimerID, object param)
        {
            EnumPlayerStatus lastPlayerStatus = _playerStatus;
            DateTime endDateTime = PlayerStatusEndTime;

            this.PlayerStatus = EnumPlayerStatus.Normal;
            // 1900-01-01 is the sentinel for no pending end time.
            PlayerStatusEndTime = Convert.ToDateTime("1900-01-01");
            PlayerStatusEndTimerID = -1;

            //重置玩家保护和停战时间后，君主所有城市的资源数据以现在的情况计算
            if (lastPlayerStatus == EnumPlayerStatus.Vacation && CityList != null)
            {
                foreach (PlayerCityInfo city in CityList.Values)
                {
                    city.LastUpdateTime = endDateTime;
                }
            }

            PlayerInfo playerInfo = PlayerManager.Instance.GetPlayer(this.UserID);
            if (playerInfo != null)
            {
                // The client is told the new status with the reset end time formatted to
                // milliseconds.
                FengShenNetwork.Instance.SvSendMsg(playerInfo.SessionID, FengShenProtocolServer.OperCallback.SendCallback.OnChangePlayerStatusOK(
                    (byte)this.PlayerStatus, 0, PlayerStatusEndTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), playerInfo.Money, -1, 0));
            }

            // The PlayerInfo passed in FinishParams may be null when the player is offline; the
            // callback uses it only to decide whether to log.
            DbAccessItem savePlayerNormalStatus = DbAccessItemGen.Instance.GenSavePlayerStatusItem(this.UserID,
                this.PlayerStatus, 0, PlayerStatusEndTime, 0, new DbAccessItem.OnFinishAsync(OnSavePlayerNormalStatusFinish), 
                new object[] { playerInfo, lastPlayerStatus }, true);
            DbAccessPool.MainDbAccess.Push(savePlayerNormalStatus);

            SvLogger.Debug("PlayerStatusEndDone : UserID = {0}, EmperorName = {1}, LastPlayerStatus = {2}, NewPlayerState = {3}.",
                this.UserID, this.EmperorName, lastPlayerStatus, this.PlayerStatus);

            if (lastPlayerStatus == EnumPlayerStatus.New)
            {
                // The system letter is sent only when a title or a content is configured; both
                // empty means no letter.
                if (ConfigInfo.Instance.LeaveNewStateLetterTitle != "" || ConfigInfo.Instance.LeaveNewStateLetterContext != "")
                {
                    Letter sysLetter = new Letter();
                    sysLetter.SenderId = 0;
                    sysLetter.Sender = StringConfig.Instance.GetString("134");
                    sysLetter.ReceiverId = this.UserID;
                    sysLetter.Receiver = this.EmperorName;
                    sysLetter.Type = 2;
                    // The letter is dated at the end of the status, not at the time it is sent.
                    sysLetter.Time = endDateTime;
                    sysLetter.Status = 0;
                    sysLetter.Fee = 0;
                    sysLetter.SysId = 0;
                    sysLetter.Title = ConfigInfo.Instance.LeaveNewStateLetterTitle;
                    sysLetter.Content = ConfigInfo.Instance.LeaveNewStateLetterContext;
                    Singleton<Mail>.Instance.Send(sysLetter);
                }
            }
            else if (lastPlayerStatus == EnumPlayerStatus.Peace)
            {
                // Leaving Peace records an EndPeaceStatus operation stamped with the end time to
                // the millisecond.
                OperateManager.Instance.AddOperate(UserID, "EndPeaceStatus", "ChangePlayerStatus", endDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
        }

        /// <summary>
        /// Logs a failed status save, but only when a PlayerInfo was captured, that is when the
        /// player was online at the time of the change.
        /// </summary>
        private void OnSavePlayerNormalStatusFinish(DbAccessItem dbAccessItem)
        {
            PlayerInfo playerInfo = (PlayerInfo)dbAccessItem.FinishParams[0];
            EnumPlayerStatus lastPlayerStatus = (EnumPlayerStatus)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                if (playerInfo != null)
                {
                    SvLogger.Error("SavePlayerNormalStatus Fail : UserID = {0}, EmperorName = {1}, OldPlayerState = {2}, NewPlayerState = {3}, ErrCode = {4}, ErrMsg = {5}.",
                        this.UserID, this.EmperorName, lastPlayerStatus, EnumPlayerStatus.Normal, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                }
            }
        }

        #endregion

        #region 官府升级定时器处理事件

        /// <summary>
        /// Handles the official hall's build, upgrade and dismantle states; any other status
        /// returns -1 without a timer. The counter and inline-finish rules match
        /// AddTechnologyResearchTimer, with CurrBuildUpgradeNum as the counter.
        /// </summary>
        public long AddOfficialBuildTimer(PlayerCityInfo city, bool canImmediateFinish)
        {
            if (city.BaseInfo.OfficialBuildStatus == EnumBuildStatus.Building || city.BaseInfo.OfficialBuildStatus == EnumBuildStatus.Upgrading ||
                city.BaseInfo.OfficialBuildStatus == EnumBuildStatus.BackOuting)
            {
                DateTime targetTime = city.BaseInfo.OfficialBuildSpend.CalcTargetTime(city.BaseInfo.OfficialBuildStartTime);
                if (targetTime > FengShenNetwork.Instance.GetTime() || canImmediateFinish == false)
                {
                    // The city is the only element of the param array, matching what
                    // OnOfficialFinish unpacks.
                    city.BaseInfo.OfficialBuildTimerID = SortedParamTimer.GetInstance().AddTimer(OnOfficialFinish, targetTime, new object[] { city });
                    city.CurrBuildUpgradeNum++;
                    return city.BaseInfo.OfficialBuildTimerID;
                }
                else
                {
                    city.CurrBuildUpgradeNum++;
                    // An inline finish passes TimerID -1; the increment just above is undone
                    // inside OnOfficialFinish.
                    OnOfficialFinish(0, 0, -1, new object[] { city });
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 官府建设、升级、拆除完成处理
        /// </summary>
        /// <param name="times"></param>
        /// <param name="elapsed"></param>
        /// <param name="TimerID"></param>
        /// <param name="param"></param>
        public void OnOfficialFinish(int times, long elapsed, long TimerID, object param)
        {
            object[] paramArray = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)paramArray[0];

            DateTime nowRegularity = city.BaseInfo.OfficialBuildSpend.CalcTargetTime(city.BaseInfo.OfficialBuildStartTime);
            // The city overload of RegularityCalc is given the scheduled finish time, so late or
            // inline finishes are processed as of the real end.
            RegularityCalc(city, nowRegularity);

            GeneralInfo cityGuard = city.GetCityGuard();
            // Guard experience is computed up to the scheduled finish before any build bonus is
            // added.
            city.CalcCityGuardExp(nowRegularity);
            int cityGuardExp = 0;

            if (city.BaseInfo.OfficialBuildStatus == EnumBuildStatus.Building || city.BaseInfo.OfficialBuildStatus == EnumBuildStatus.Upgrading)
            {
                EnumBuildStatus lastBuildStatus = city.BaseInfo.OfficialBuildStatus;

                //建筑等级提升1
                city.BaseInfo.OfficialLevel += 1;
                city.BaseInfo.OfficialBuildStatus = EnumBuildStatus.Normal;
                city.BaseInfo.OfficialBuildTimerID = -1;
                // This undoes the increment made in AddOfficialBuildTimer.
                city.CurrBuildUpgradeNum--;

                //增加城市守将经验
                cityGuardExp = city.GetCityGuardBuildFindishExp(city.BaseInfo.OfficialLevel);
                if (cityGuard != null && cityGuardExp != 0)
                {
                    cityGuard.CurrExp += cityGuardExp;
                }

                //保存数据库
                DbAccessItem saveOfficialBuildUpgradeFinish = DbAccessItemGen.Instance.GenSaveOfficialBuildUpgradeDealItem(city,
                    cityGuard != null ? cityGuard.DbSaveClone() : null, new DbAccessItem.OnFinishAsync(OnSaveOfficialBuildUpgradeFinishFinish),
                    new object[] { city, cityGuard, cityGuardExp, city.BaseInfo.OfficialLevel }, true);
                DbAccessPool.MainDbAccess.Push(saveOfficialBuildUpgradeFinish);

                //改变玩家地图信息
                MapFieldInfo field = MapManager.Instance.GetField(city.Position);
                // The map field is updated so other views of this map position show the new hall
                // level.
                field.CityOfficialLevel = city.BaseInfo.OfficialLevel;

                //推送信息通知玩家
                PlayerInfo playerInfo = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                if (playerInfo != null)
                {
                    FengShenNetwork.Instance.SvSendMsg(playerInfo.SessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnBuildUpgradeDone(
                        city.CityID, (int)EnumBuildType.OfficialTown, 1, (byte)city.BaseInfo.OfficialLevel));
                    FengShenNetwork.Instance.SvSendMsg(playerInfo.SessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnRefreshResource(
                        FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));
                }

                SvLogger.Debug("OnOfficialBuildUpgradeFinish : TimerID = {0}, CityID = {1}, OfficialLevel = {2}.",
                    TimerID, city.CityID, city.BaseInfo.OfficialLevel);

                //以新手身份在野的君主达到某一级别，则脱离新手保护状态。（只发生官府升级）
                if (city.Emperor.PlayerStatus == EnumPlayerStatus.New && city.BaseInfo.OfficialLevel >= ConfigInfo.Instance.BreakAwayEmperorNewStatusOfficialLevel)
                {
                    city.Emperor.PlayerStatus = EnumPlayerStatus.Normal;

                    if (playerInfo != null)
                    {
                        // The client is told about the status change only when the player is
                        // online; the change itself happens either way.
                        FengShenNetwork.Instance.SvSendMsg(playerInfo.SessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnEmperorBreakAwayNewStatus(
                            (byte)city.Emperor.PlayerStatus));
                    }

                    SvLogger.Debug("OnEmperorBreakAwayNewStatus : UserID = {0}, Emperor = {1}, CityID = {2}, OfficialLevel = {3}.",
                        city.Emperor.UserID, city.Emperor.EmperorName, city.CityID, city.BaseInfo.OfficialLevel);

                    // The same letter as in PlayerStatusEndDone, but dated at the upgrade's
                    // scheduled finish time.
                    if (ConfigInfo.Instance.LeaveNewStateLetterTitle != "" || ConfigInfo.Instance.LeaveNewStateLetterContext != "")
                    {
                        Letter sysLetter = new Letter();
                        sysLetter.SenderId = 0;
                        sysLetter.Sender = StringConfig.Instance.GetString("134");
                        sysLetter.ReceiverId = city.Emperor.UserID;
                        sysLetter.Receiver = city.Emperor.EmperorName;
                        sysLetter.Type = 2;
                        sysLetter.Time = nowRegularity;
                        sysLetter.Status = 0;
                        sysLetter.Fee = 0;
                        sysLetter.SysId = 0;
                        sysLetter.Title = ConfigInfo.Instance.LeaveNewStateLetterTitle;
                        sysLetter.Content = ConfigInfo.Instance.LeaveNewStateLetterContext;
                        Singleton<Mail>.Instance.Send(sysLetter);
                    }
                }
            }
            else if (city.BaseInfo.OfficialBuildStatus == EnumBuildStatus.BackOuting)
            {
                //建筑等级降低1
                city.BaseInfo.OfficialLevel -= 1;
                city.BaseInfo.OfficialBuildStatus = EnumBuildStatus.Normal;
                city.BaseInfo.OfficialBuildTimerID = -1;
                city.CurrBuildUpgradeNum--;

                //资源退还
                OfficialLevelInfo nextOfficialLevelInfo = OfficialLevelInfoManager.Instance.GetItem(city.BaseInfo.OfficialLevel + 1);
                double backRate = 1.0 / 3;
                ArrayList backResource;
                ResourceBackDeal(city, nextOfficialLevelInfo, backRate, out backResource);

                //保存数据库
                DbAccessItem saveOfficialBuildBackoutFinish = DbAccessItemGen.Instance.GenSaveOfficialBuildUpgradeDealItem(city,
                    cityGuard != null ? cityGuard.DbSaveClone() : null, new DbAccessItem.OnFinishAsync(OnSaveOfficialBuildBackoutFinishFinish),
                    new object[] { city, city.BaseInfo.OfficialLevel }, true);
                DbAccessPool.MainDbAccess.Push(saveOfficialBuildBackoutFinish);

                //改变玩家地图信息
                MapFieldInfo field = MapManager.Instance.GetField(city.Position);
                // The map field shows the lowered level as well.
                field.CityOfficialLevel = city.BaseInfo.OfficialLevel;

                //推送信息通知玩家
                PlayerInfo playerInfo = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                if (playerInfo != null)
                {
                    FengShenNetwork.Instance.SvSendMsg(playerInfo.SessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnBuildBackoutDone(
                        city.CityID, (int)EnumBuildType.OfficialTown, 1, (byte)city.BaseInfo.OfficialLevel));
                    FengShenNetwork.Instance.SvSendMsg(playerInfo.SessionID, FengShenProtocolServer.BuildCallback.SendCallback.OnRefreshResource(
                        FengShenNetwork.Instance.ConvertCityRefreshInfo(city)));
                }

                // The debug log records the level after dismantling together with the timer id,
                // which is -1 for an inline finish.
                SvLogger.Debug("OnOfficialBuildBackoutFinish : TimerID = {0}, CityID = {1}, OfficialLevel = {2}.",
                    TimerID, city.CityID, city.BaseInfo.OfficialLevel);
            }
        }
        #endregion
    }
}
