/*
 * Drives a city's timed processes on the shared SortedParamTimer: defence builds, army returns,
 * frozen-city warnings and give-up, and the slow drains on soldiers, wall endurance and general
 * devotion. A scheduler method either registers a timer or, when the target time has already
 * passed and immediate finishing is allowed, runs the callback inline with TimerID -1. Each
 * callback works out the effect, updates the in-memory city, and queues DbAccessItems on
 * DbAccessPool.MainDbAccess. The matching OnSave...Finish handlers only log failures. The per-city
 * timer ids, with -1 meaning none, are what stop timers being doubled and let the Deal... methods
 * kill them later.
 */
using System;
using System.Collections;
using System.Diagnostics;
using FengShenProtocolServer;
using ServerUtility;
using FengShenServer.Game;
using BuildCallback = FengShenProtocolServer.BuildCallback;
using ChatCallback = FengShenProtocolServer.ChatCallback;

namespace FengShenServer
{
	public partial class EmperorInfo
	{
		/// <summary>
		/// Schedules completion of one defence build, or finishes it at once. It returns the new
		/// timer id, or -1 when the build finished inline or never started. A start time at or
		/// before 1900-01-01 counts as "not started", and nothing happens.
		/// </summary>
		public long AddDefenceBuildTimer(PlayerCityInfo city, CityDefenceBuildInfo defenceBuild, bool canImmediateFinish)
		{
			if(defenceBuild.BuildStartTime > Convert.ToDateTime("1900-01-01"))
			{
				DateTime arriveTime = defenceBuild.BuildSpend.CalcTargetTime(defenceBuild.BuildStartTime);
				// When canImmediateFinish is false, a timer is registered even if arriveTime is
				// already past, so completion always goes through the timer callback.
				if(arriveTime > FengShenNetwork.Instance.GetTime() || !canImmediateFinish)
				{
					defenceBuild.BuildTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnDefenceBuildFinish), arriveTime, new object[]{city, defenceBuild});
					city.CurrDefenceBuildNum++;		// 这里更新是为了防止没有完成的队伍，用又添加了新的队伍将列队填满。
					return defenceBuild.BuildTimerID;
				}
				else
				{
					city.CurrDefenceBuildNum++;		// 这里更新是为了防止没有完成的队伍，用又添加了新的队伍将列队填满。
					// The build is already due, so completion runs synchronously. TimerID -1 marks
					// it as not coming from a timer.
					OnDefenceBuildFinish(0, 0, -1, new object[]{city, defenceBuild});
					return -1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Completes the build carried in param ({city, build}) and starts the next queued build
		/// for the city, if there is one. It is called both by the timer and directly by
		/// AddDefenceBuildTimer.
		/// </summary>
		public void OnDefenceBuildFinish(int times, long elapsed, long TimerID, object param)
		{
			object[] p = (object[])param;
			PlayerCityInfo city = (PlayerCityInfo)p[0];
			CityDefenceBuildInfo curr = (CityDefenceBuildInfo)p[1];
			// The finish moment is recomputed from the stored start time, not taken from "now".
			// This keeps the result correct when the callback runs late.
			DateTime TargetTime = curr.BuildSpend.CalcTargetTime(curr.BuildStartTime);

			// RegularityCalc is run up to the build's finish time instead of the current time.
			RegularityCalc(city, TargetTime);

			CityDefenceBuildInfo next;
			// Nothing is saved, sent or scheduled when CompleteDefenceBuild returns false.
			if(city.CompleteDefenceBuild(curr.BuildID, out next))
			{
				string nextBuildID = "";
				if(next != null)
				{
					nextBuildID = next.BuildID;
					// The next build starts exactly when the current one ended, not when this
					// callback ran. A chain of queued builds therefore has no gaps, even after
					// downtime.
					next.BuildStartTime = TargetTime;
				}
				// A single DB item saves both the finished build and the next build's new start
				// time, with {city, curr, next} handed back to the completion handler.
				DbAccessPool.MainDbAccess.Push(DbAccessItemGen.Instance.GenSaveOnDefenceBuildFinishItem(city, curr, next, new DbAccessItem.OnFinishAsync(OnSaveOnDefenceBuildFinishFinish), new object[]{city, curr, next}, true));
				if(next != null)
				{
					city.CurrDefenceBuildWaitNum--;
					// Passing false means the next build is always scheduled through a timer,
					// never finished inline inside this call, even if it is already overdue.
					AddDefenceBuildTimer(city, next, false);
				}
				PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
				// The client is notified only if the owner is online. An empty next id tells it
				// that no build follows.
				if(player != null) FengShenNetwork.Instance.SvSendMsg(player.SessionID, BuildCallback.SendCallback.OnDefenceBuildDone(city.CityID, curr.DefenceItem.DefenceID, curr.BuildID, curr.BuildNum, next != null ? next.BuildID : ""));
				if(next != null)
				{
					SvLogger.Debug("OnDefenceBuildFinish : TimerID = {0}, CityID = {1}, DefenceID = {2}, BuildNum = {3}, BuildID = {4}, NextBuildID = {5}, NextDefenceID = {6}, NextBuildNum = {7}.", TimerID, city.CityID, curr.DefenceItem.DefenceID, curr.BuildNum, curr.BuildID, next.BuildID, next.DefenceItem.DefenceID, next.BuildNum);
				}
				else
				{
					SvLogger.Debug("OnDefenceBuildFinish : TimerID = {0}, CityID = {1}, DefenceID = {2}, BuildNum = {3}, BuildID = {4}.", TimerID, city.CityID, curr.DefenceItem.DefenceID, curr.BuildNum, curr.BuildID);
				}
			}
		}

		/// <summary>
		/// Runs when the save queued by OnDefenceBuildFinish completes. FinishParams holds {city,
		/// curr, next}, and next may be null. On failure it only logs; the in-memory city state is
		/// left as it is.
		/// </summary>
		private void OnSaveOnDefenceBuildFinishFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			CityDefenceBuildInfo curr = (CityDefenceBuildInfo)dbAccessItem.FinishParams[1];
			CityDefenceBuildInfo next = (CityDefenceBuildInfo)dbAccessItem.FinishParams[2];
			if(dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveOnDefenceBuildFinish Fail : CityID = {0}, BuildID = {1}, DefenceID = {2}, BuildNum = {3}, NextBuildID = {4}, ErrCode = {5}, ErrMsg = {6}.", city.CityID, curr.BuildID, curr.DefenceItem.DefenceID, curr.BuildNum, (next != null ? next.BuildID : ""), dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		/// <summary>
		/// Starts the three frozen-city timers: give-up at StateChangeTime, the first warning at
		/// one second past the next midnight, and the second warning 24 hours before
		/// StateChangeTime. The StateChangeTimerID == -1 check stops a second set from being
		/// registered while one is pending. Callers must reset it to -1 to re-arm.
		/// </summary>
		public void AddFrozenCityTimer(PlayerCityInfo city)
		{
			if(city.State != EnumCityState.Normal && city.StateChangeTimerID == -1)
			{
				city.StateChangeTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnFrozenCityTimer), city.StateChangeTime, city.CityID);
				city.StateChangeWarn1TimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnFrozenCityWarnLetter1Timer), FengShenNetwork.Instance.GetTime().Date.AddDays(1).AddSeconds(1), city.CityID);
				city.StateChangeWarn2TimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnFrozenCityWarnLetter2Timer), city.StateChangeTime.AddHours(-24), city.CityID);
			}
		}

		/// <summary>
		/// Daily check that re-arms itself while the city stays non-Normal. A letter is sent only
		/// once the change date is within three calendar days. If the city has returned to Normal
		/// or no longer exists, the chain stops.
		/// </summary>
		private void OnFrozenCityWarnLetter1Timer(int times, long elapsed, long TimerID, object param)
		{
			int cityID = (int)param;
			PlayerCityInfo city = GetCity(cityID);
			if(city != null && city.State != EnumCityState.Normal)
			{
				if(FengShenNetwork.Instance.GetTime().Date.AddDays(3) >= city.StateChangeTime.Date)
				{
					// A letter is sent if either the configured title or the configured content is
					// non-empty.
					if(ConfigInfo.Instance.FrozenCityWarnLetterTitle != "" || ConfigInfo.Instance.FrozenCityWarnLetterContext != "")
					{
						Letter letter = new Letter();
						letter.SenderId = 0;
						letter.Sender = StringConfig.Instance.GetString("134");
						// The receiver is this EmperorInfo's own user, not city.Emperor.
						letter.ReceiverId = UserID;
						letter.Receiver = EmperorName;
						letter.Type = 2;
						letter.Time = FengShenNetwork.Instance.GetTime();
						letter.Status = 0;
						letter.Fee = 0;
						letter.SysId = 0;
						letter.Title = ConfigInfo.Instance.FrozenCityWarnLetterTitle;
						// The day count is inclusive. For a change date of the 12th checked on the
						// 10th, it is (12 - 10) + 1 = 3, and the number is joined to a configured
						// suffix string before formatting.
						letter.Content = string.Format(ConfigInfo.Instance.FrozenCityWarnLetterContext, city.CityName, city.Position.X, city.Position.Y, (int)(city.StateChangeTime.Date - FengShenNetwork.Instance.GetTime().Date).TotalDays + 1 + StringConfig.Instance.GetString("625"));
						Mail.Instance.Send(letter);		
					}
				}
				// Re-arms for one second past the next midnight, so the check runs once per
				// calendar day.
				city.StateChangeWarn1TimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnFrozenCityWarnLetter1Timer), FengShenNetwork.Instance.GetTime().Date.AddDays(1).AddSeconds(1), city.CityID);
			}
		}

		/// <summary>
		/// Sends a private chat warning to the online owner once the change is at most 24 hours
		/// away. It then re-arms itself while the city stays non-Normal.
		/// </summary>
		private void OnFrozenCityWarnLetter2Timer(int times, long elapsed, long TimerID, object param)
		{
			int cityID = (int)param;
			PlayerCityInfo city = GetCity(cityID);
			if(city != null && city.State != EnumCityState.Normal)
			{
				if(FengShenNetwork.Instance.GetTime().AddHours(24) >= city.StateChangeTime)
				{
					string msg = string.Format(StringConfig.Instance.GetString("135"), city.Position.X, city.Position.Y, city.CityName);
					PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
					if(player != null) FengShenNetwork.Instance.SvSendMsg(player.SessionID, ChatCallback.SendCallback.OnOneChatInPrivate(StringConfig.Instance.GetString("134"), msg));
				}
				// This uses the interval overload (3600000, 1) instead of an absolute time, so the
				// next check is relative to this run.
				city.StateChangeWarn2TimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnFrozenCityWarnLetter2Timer), 3600000, 1, city.CityID);
			}
		}

		/// <summary>
		/// Runs at StateChangeTime. A city whose owner is on vacation is postponed. Otherwise it is
		/// given up and the owner is sent a letter.
		/// </summary>
		private void OnFrozenCityTimer(int times, long elapsed, long TimerID, object param)
		{
			int cityID = (int)param;
			PlayerCityInfo city = GetCity(cityID);
			if(city != null && city.State != EnumCityState.Normal)
			{
				DateTime currTime = FengShenNetwork.Instance.GetTime();
				// The owner's id and name are captured before DealGiveupCity runs, so the log and
				// letter use the owner as it stood before the give-up.
				int userID = city.Emperor.UserID;
				string emperorName = city.Emperor.EmperorName;
				if(city.Emperor.PlayerStatus == EnumPlayerStatus.Vacation)
				{
					// The give-up is pushed to one minute after max(vacation end, now). For
					// example, a vacation ending at 18:00, checked at 12:00, gives 18:01.
					if(city.Emperor.PlayerStatusEndTime > currTime) city.StateChangeTime = city.Emperor.PlayerStatusEndTime.AddMinutes(1); else city.StateChangeTime = currTime.AddMinutes(1);
					// The id is cleared first so that AddFrozenCityTimer's guard lets it register
					// the postponed timers.
					city.StateChangeTimerID = -1;
					AddFrozenCityTimer(city);
				}
				else
				{
					FengShenNetwork.Instance.DealGiveupCity(null, city.Emperor, city, currTime, 1);
					SvLogger.Debug("OnGiveupFrozenCity : UserID = {0}, EmperorName = {1}, CityID = {2}, CityName = {3}.", userID, emperorName, city.CityID, city.CityName);		
					if(ConfigInfo.Instance.FrozenCityGiveupLetterTitle != "" || ConfigInfo.Instance.FrozenCityGiveupLetterContext != "")
					{
						Letter letter = new Letter();
						letter.SenderId = 0;
						letter.Sender = StringConfig.Instance.GetString("134");
						letter.ReceiverId = userID;
						letter.Receiver = emperorName;
						letter.Type = 2;
						letter.Time = currTime;
						letter.Status = 0;
						letter.Fee = 0;
						letter.SysId = 0;
						letter.Title = ConfigInfo.Instance.FrozenCityGiveupLetterTitle;
						letter.Content = string.Format(ConfigInfo.Instance.FrozenCityGiveupLetterContext, city.CityName, city.Position.X, city.Position.Y);
						Mail.Instance.Send(letter);
					}
				}
			}
		}

		/// <summary>
		/// Starts the soldier-loss timer when the city's total food output is not positive, and
		/// kills it once output turns positive. resourceProduce may be null, in which case it is
		/// recomputed from the city.
		/// </summary>
		private void DealSoldierLossTimer(PlayerCityInfo city, ResourceProduceInfo resourceProduce)
		{
			if(resourceProduce == null) resourceProduce = city.GetResourceProduceInfo();
			if(!(resourceProduce.FoodTotalOutput > 0))
			{
				if(city.SoldierLossTimerID == -1)
				{
					// The 1900-01-01 sentinel makes the first callback only record a start time.
					// It does not cause an immediate loss.
					city.LastSoldierLossTime = Convert.ToDateTime("1900-01-01");
					CityResourceInfo food = city.BaseInfo.GetResource(EnumNamed.Food);
					// 这里开始时主动触发一次的原因是考虑到上次时间是很久以前，那么如果没有计时器的话，就有可能要经过（很长很长）一段时间，累积伤害才生效。
					if(food == null || food.Num <= 0) SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnSoldierLossTimer), 1, 1, city);
					// The id is kept so that the else branch can find this timer with KillTimer;
					// the -1 check above keeps it to one per city.
					city.SoldierLossTimerID = ServerUtility.SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnSoldierLossTimer), 360000, -1, city);
				}
			}
			else
			{
				if(city.SoldierLossTimerID >= 0)
				{
					SortedParamTimer.GetInstance().KillTimer(city.SoldierLossTimerID);
					city.SoldierLossTimerID = -1;
				}
			}
		}



		// 军队流失的定时器
		private void OnSoldierLossTimer(int times, long elapsed, long TimerID, object param)
		{
			// Each run calls RegularityCalc up to now, then applies one round of desertion if food
			// is empty and at least an hour has passed since the last round. It does nothing while
			// the owner is on vacation or the city is not Normal, and it leaves
			// LastSoldierLossTime untouched in that case.
			PlayerCityInfo city = (PlayerCityInfo)param;
			if(city != null)
			{
				if(city.Emperor.PlayerStatus == EnumPlayerStatus.Vacation || city.State != EnumCityState.Normal) return;
				DateTime currTime = FengShenNetwork.Instance.GetTime();
				RegularityCalc(city, currTime);
				ArrayList dbaiArray = new ArrayList();
				// The report body is built as XML text. City names and positions are inserted as
				// they are.
				string lastMsgInfo = "\n<Intro SourceCity=\"" + city.CityName + "\" SourcePos=\"" + city.Position.X + "," + city.Position.Y + "\" TargetName=\"" + city.CityName + "\" TargetPos=\"" + city.Position.X + "," + city.Position.Y + "\"/>";
				lastMsgInfo = lastMsgInfo + "\n<Message>" + StringConfig.Instance.GetString("136") + "</Message>";
				CityResourceInfo food = city.BaseInfo.GetResource(EnumNamed.Food);
				if(food == null || food.Num <= 0)
				{
					if(city.LastSoldierLossTime == Convert.ToDateTime("1900-01-01"))
					{
						city.LastSoldierLossTime = currTime;
					}
					else if(city.LastSoldierLossTime.AddHours(1) <= currTime)
					{
						city.LastSoldierLossTime = currTime;
						ResourceProduceInfo resourceProduce = city.GetResourceProduceInfo();
						// The amount is in population units, from the output recomputed now:
						// |output/10 - 10| with integer division. An output of -250 gives |-25 -
						// 10| = 35, and an output of 0 gives 10.
						int TotalNeedLoseSoldierNum = Math.Abs(resourceProduce.FoodTotalOutput/10 - 10);
						int RestNeedLoseSoldierNum = TotalNeedLoseSoldierNum;
						// 待命的先亡
						if(RestNeedLoseSoldierNum > 0 && city.HoldedSoldierList != null)
						{
							ArrayList dealSoldierList = new ArrayList();
							foreach(CitySoldierInfo citySoldier in city.HoldedSoldierList.Values)
							{
								if(citySoldier.Num > 0)
								{
									dealSoldierList.Add(citySoldier);
								}
							}
							// Stacks are taken in random order. Each one is removed after its
							// turn, so no stack is hit twice in one round.
							while(dealSoldierList.Count > 0 && RestNeedLoseSoldierNum > 0)
							{
								int idx = FengShenNetwork.Instance._rdm.Next(0, dealSoldierList.Count);
								CitySoldierInfo citySoldier = dealSoldierList[idx] as CitySoldierInfo;
								if(citySoldier != null)
								{
									int LostNum = RestNeedLoseSoldierNum;
									// The loss is capped at the stack's whole population (Num ×
									// Population). With Population 2, Num 4 and 10 remaining: cap
									// 8, Num drops by 4 to 0, FleeNum rises by 4, and 2 remain for
									// the generals.
									if(LostNum > citySoldier.Num*citySoldier.SoldierItem.Population) LostNum = citySoldier.Num*citySoldier.SoldierItem.Population;
									if(LostNum > 0)
									{
										citySoldier.Num -= LostNum/citySoldier.SoldierItem.Population;
										citySoldier.FleeNum += LostNum/citySoldier.SoldierItem.Population;
										RestNeedLoseSoldierNum -= LostNum;
										ArrayList cArray = new ArrayList();
										cArray.Add(citySoldier);
										ArrayList gArray = new ArrayList();
										// Each changed stack gets its own DB item. FinishParams
										// {city, soldier, item, LostNum} matches what
										// OnSaveSoldierLossFinish1 reads.
										DbAccessItem dbai = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(city, cArray, gArray, new DbAccessItem.OnFinishAsync(OnSaveSoldierLossFinish1), new object[]{city, citySoldier, citySoldier.SoldierItem, LostNum}, true);
										dbaiArray.Add(dbai);
										lastMsgInfo += "\n<SoldierFlee General=\"" + "" + "\" ID=\"" + citySoldier.SoldierItem.SoldierID + "\" Name=\"" + citySoldier.SoldierItem.Name + "\" Num=\"" + LostNum + "\"/>";
									}
								}
								dealSoldierList.RemoveAt(idx);
							}
						}
						// Only generals who are Idle or CityGuard and still leading troops lose
						// soldiers, and only if the held stacks did not cover the whole amount.
						if(RestNeedLoseSoldierNum > 0 && city.GeneralList != null)
						{
							ArrayList dealGeneralList = new ArrayList();
							foreach(GeneralInfo general in city.GeneralList.Values)
							{
								if(general.LeadSoldier != null && general.LeadSoldierNum > 0 &&
									(general.State == EnumGeneralStatus.Idle ||
									general.State == EnumGeneralStatus.CityGuard))
									dealGeneralList.Add(general);
							}
							while(dealGeneralList.Count > 0 && RestNeedLoseSoldierNum > 0)
							{
								int idx = FengShenNetwork.Instance._rdm.Next(0, dealGeneralList.Count);
								GeneralInfo general = dealGeneralList[idx] as GeneralInfo;
								if(general != null)
								{
									int LostNum = RestNeedLoseSoldierNum;
									if(LostNum > general.LeadSoldierNum*general.LeadSoldier.Population) LostNum = general.LeadSoldierNum*general.LeadSoldier.Population;
									if(LostNum > 0)
									{
										general.LeadSoldierNum -= LostNum/general.LeadSoldier.Population;
										RestNeedLoseSoldierNum -= LostNum;
										CitySoldierInfo citySoldier = city.GetHoldedSoldier(general.LeadSoldier.SoldierID);
										// Deserters from a general are counted as FleeNum on the
										// city's held stack of that soldier type. The stack is
										// created empty if the city has none.
										if(citySoldier == null)
										{
											citySoldier = new CitySoldierInfo();
											citySoldier.City = city;
											citySoldier.SoldierItem = general.LeadSoldier;
											citySoldier.Num = 0;
											citySoldier.InjuredNum = 0;
											citySoldier.FleeNum = 0;
											city.AddHoldedSoldier(citySoldier);
										}
										citySoldier.FleeNum += LostNum/general.LeadSoldier.Population;
										ArrayList cArray = new ArrayList();
										cArray.Add(citySoldier);
										ArrayList gArray = new ArrayList();
										gArray.Add(general);
										DbAccessItem dbai = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(city, cArray, gArray, new DbAccessItem.OnFinishAsync(OnSaveSoldierLossFinish2), new object[]{city, general, general.LeadSoldier, LostNum}, true);
										dbaiArray.Add(dbai);
										lastMsgInfo += "\n<SoldierFlee General=\"" + general.ShowName + "\" ID=\"" + general.LeadSoldier.SoldierID + "\" Name=\"" + general.LeadSoldier.Name + "\" Num=\"" + LostNum + "\"/>";
									}
								}
								dealGeneralList.RemoveAt(idx);
							}
						}
					}
				}
				// The batch is pushed, the report is filed and the client is refreshed only when
				// at least one stack or general actually lost troops.
				if(dbaiArray.Count > 0)
				{
					DbAccessPool.MainDbAccess.Push(dbaiArray);
					lastMsgInfo = "<DisasterReport>" + lastMsgInfo + "</DisasterReport>";
					ReportTable.Instance.AddReport(city.Emperor.UserID, "4", StringConfig.Instance.GetString("137"), city.CityName, city.Position.X.ToString() + "," + city.Position.Y.ToString(), "", "", lastMsgInfo);
					PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
					if(player != null) city.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(player, city);
				}
			}
		}

		// 处理城防自动减少的计时器(code magic)
		private void DealRampartEnduranceDownTimer(PlayerCityInfo city, ResourceProduceInfo resourceProduce)
		{
			// Same pattern as DealSoldierLossTimer, driven by stone output and stock, for wall
			// endurance.
			if(resourceProduce == null) resourceProduce = city.GetResourceProduceInfo();
			if(!(resourceProduce.StoneTotalOutput > 0))
			{
				if(city.RampartEnduranceDownTimerID == -1)
				{
					// The sentinel makes the first callback only stamp EnduranceChangeTime.
					city.EnduranceChangeTime = Convert.ToDateTime("1900-01-01");
					CityResourceInfo stone = city.BaseInfo.GetResource(EnumNamed.Stone);
					// 这里开始时主动触发一次的原因是考虑到上次时间是很久以前，那么如果没有计时器的话，就有可能要经过（很长很长）一段时间，累积伤害才生效。
					if(stone == null || stone.Num <= 0) SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnRampartEnduranceDownTimer), 1, 1, city);
					city.RampartEnduranceDownTimerID = ServerUtility.SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnRampartEnduranceDownTimer), 60000, -1, city);
				}
			}
			else
			{
				if(city.RampartEnduranceDownTimerID >= 0)
				{
					SortedParamTimer.GetInstance().KillTimer(city.RampartEnduranceDownTimerID);
					city.RampartEnduranceDownTimerID = -1;
				}
			}
		}

		// 城防下降的定时器(code magic)
		private void OnRampartEnduranceDownTimer(int times, long elapsed, long TimerID, object param)
		{
			// Each run calls RegularityCalc and then, while stone is empty, lowers Endurance by
			// one at most once per six minutes. Endurance never goes below zero. The method is
			// skipped during vacation or when the city is not Normal.
			PlayerCityInfo city = (PlayerCityInfo)param;
			if(city != null)
			{
				if(city.Emperor.PlayerStatus == EnumPlayerStatus.Vacation || city.State != EnumCityState.Normal) return;
				DateTime currTime = FengShenNetwork.Instance.GetTime();
				RegularityCalc(city, currTime); 
				CityResourceInfo stone = city.BaseInfo.GetResource(EnumNamed.Stone);
				if(stone == null || stone.Num <= 0)
				{
					if(city.EnduranceChangeTime == Convert.ToDateTime("1900-01-01"))
					{
						city.EnduranceChangeTime = currTime;
					}
					else if(city.EnduranceChangeTime.AddMinutes(6) <= currTime)			// 6分钟城墙耐久度降低1点
					{
						city.EnduranceChangeTime = currTime;
						if(city.Endurance > 0)
						{
							city.Endurance--;
							ArrayList dbaiArray = new ArrayList();
							// Only the city record is saved. Failures are logged by
							// OnSaveCityInfoFinish.
							DbAccessItem dbai = DbAccessItemGen.Instance.GenSaveCityInfoItem(city, new DbAccessItem.OnFinishAsync(OnSaveCityInfoFinish), new object[]{city}, true);
							dbaiArray.Add(dbai);
							DbAccessPool.MainDbAccess.Push(dbaiArray);
							PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
							if(player != null) city.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(player, city);
						}
					}
				}
			}
		}

		/// <summary>
		/// Logs a failed city save. FinishParams is {city}.
		/// </summary>
		private void OnSaveCityInfoFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			if(dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("OnSaveCityInfoFinish Fail : CityID = {0}, ErrCode = {1}, ErrMsg = {2}.", city.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);		
			}
		}

		/// <summary>
		/// Logs a failed save of a general's soldier loss. FinishParams follows the array built in
		/// the general branch of OnSoldierLossTimer.
		/// </summary>
		private void OnSaveSoldierLossFinish2(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			GeneralInfo general = (GeneralInfo)dbAccessItem.FinishParams[1];
			SoldierInfo soldierItem = (SoldierInfo)dbAccessItem.FinishParams[2];
			int LossNum = (int)dbAccessItem.FinishParams[3];
			if(dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveSoldierLoss2 Fail : CityID = {0}, General = {1}, SoldierID = {2}, LossNum = {3}, ErrCode = {4}, ErrMsg = {5}.", city.CityID, general.Name, soldierItem.SoldierID, LossNum, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);		
			}
		}
		
		/// <summary>
		/// Logs a failed save of a held-stack soldier loss. FinishParams follows the array built in
		/// the held-stack branch.
		/// </summary>
		private void OnSaveSoldierLossFinish1(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			CitySoldierInfo citySoldier = (CitySoldierInfo)dbAccessItem.FinishParams[1];
			SoldierInfo soldierItem = (SoldierInfo)dbAccessItem.FinishParams[2];
			int LossNum = (int)dbAccessItem.FinishParams[3];
			if(dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveSoldierLoss1 Fail : CityID = {0}, SoldierID = {1}, LossNum = {2}, ErrCode = {3}, ErrMsg = {4}.", city.CityID, soldierItem.SoldierID, LossNum, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);		
			}
		}

		// 处理武将流失的计时器(code magic)
		private void DealGeneralLossTimer(PlayerCityInfo city)
		{
			// Unlike the food and stone versions, this takes no produce info and tests
			// city.GoldOutput and BaseInfo.Gold directly.
			if(!(city.GoldOutput > 0))
			{
				if(city.GeneralLossTimerID == -1)
				{
					// The sentinel makes the first callback only stamp LastGeneralLossTime.
					city.LastGeneralLossTime = Convert.ToDateTime("1900-01-01");
					// 这里开始时主动触发一次的原因是考虑到上次时间是很久以前，那么如果没有计时器的话，就有可能要经过（很长很长）一段时间，累积伤害才生效。
					if(city.BaseInfo.Gold <= 0) SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnGeneralLossTimer), 1, 1, city);
					city.GeneralLossTimerID = ServerUtility.SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(OnGeneralLossTimer), 360000, -1, city);
				}
			}
			else
			{
				if(city.GeneralLossTimerID >= 0)
				{
					SortedParamTimer.GetInstance().KillTimer(city.GeneralLossTimerID);
					city.GeneralLossTimerID = -1;
				}
			}
		}



		// 武将流失的定时器
		private void OnGeneralLossTimer(int times, long elapsed, long TimerID, object param)
		{
			// While gold is at or below zero, every eligible general loses one point of Devotion
			// per elapsed hour, down to a floor of 0. The method is skipped during vacation or
			// when the city is not Normal.
			PlayerCityInfo city = (PlayerCityInfo)param;
			if(city != null)
			{
				if(city.Emperor.PlayerStatus == EnumPlayerStatus.Vacation || city.State != EnumCityState.Normal) return;
				DateTime currTime = FengShenNetwork.Instance.GetTime();
				RegularityCalc(city, currTime);
				ArrayList dbaiArray = new ArrayList();
				string lastMsgInfo = "\n<Intro SourceCity=\"" + city.CityName + "\" SourcePos=\"" + city.Position.X + "," + city.Position.Y + "\" TargetName=\"" + city.CityName + "\" TargetPos=\"" + city.Position.X + "," + city.Position.Y + "\"/>";
				lastMsgInfo = lastMsgInfo + "\n<Message>" + StringConfig.Instance.GetString("138") + "</Message>";
				// 这里的武将流失指的是金币为0（忠诚补给值为0，武将的忠诚也会降低）
				if(city.BaseInfo.Gold <= 0)
				{
					if(city.LastGeneralLossTime == Convert.ToDateTime("1900-01-01"))
					{
						city.LastGeneralLossTime = currTime;
					}
					else if(city.LastGeneralLossTime.AddHours(1) <= currTime)			// 一小时减少1点武将忠诚度
					{
						city.LastGeneralLossTime = currTime;
						if(city.GeneralList != null)
						{
							foreach(GeneralInfo general in city.GeneralList.Values)
							{
								if(general.State != EnumGeneralStatus.Captive &&			// 俘虏
									general.State != EnumGeneralStatus.InHotel &&			// 在军馆的部分
									general.State != EnumGeneralStatus.None &&			// 这个是出错时的特殊状态
									general.State != EnumGeneralStatus.Yield &&			// 被迫投降
									!general.Name.StartsWith("_"))	// '_'开头名字说明是附加在英雄榜上的支线剧情武将
								{
									if(general.Devotion > 0)
									{
										int lastDevotion = general.Devotion;
										general.Devotion -= 1;
										// Single quotes in the name are doubled so that it fits
										// inside the SQL string literal. Each general gets its own
										// UPDATE keyed by name and city.
										string sqlString = string.Format("update citygeneralinfo set Devotion={0} where Name='{1}' and CityID={2};", general.Devotion, general.Name.Replace("'", "''"), city.CityID);
										// FinishParams {city, general, old, new} matches what
										// OnSaveGeneralLossFinish reads.
										DbAccessItem dbi = new DbAccessItem(sqlString, new DbAccessItem.OnFinishAsync(OnSaveGeneralLossFinish), new object[]{city, general, lastDevotion, general.Devotion}, true);
										dbaiArray.Add(dbi);
										lastMsgInfo += "\n<DevotionDown CityID=\"" + city.CityID + "\" CityName=\"" + city.CityName + "\" GeneralName=\"" + general.Name + "\" ShowName=\"" + general.ShowName + "\" LastDevotion=\"" + lastDevotion + "\" NewDevotion=\"" + general.Devotion + "\"/>";
									}
								}
							}
						}
					}
				}
				if(dbaiArray.Count > 0)
				{
					DbAccessPool.MainDbAccess.Push(dbaiArray);
					lastMsgInfo = "<DisasterReport>" + lastMsgInfo + "</DisasterReport>";
					ReportTable.Instance.AddReport(city.Emperor.UserID, "4", StringConfig.Instance.GetString("137"), city.CityName, city.Position.X.ToString() + "," + city.Position.Y.ToString(), "", "", lastMsgInfo);
					PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
					if(player != null) city.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(player, city);
				}
			}
		}

		/// <summary>
		/// Logs a failed devotion update with the old and new values. Memory keeps the lowered
		/// value.
		/// </summary>
		private void OnSaveGeneralLossFinish(DbAccessItem dbi)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbi.FinishParams[0];
			GeneralInfo general = (GeneralInfo)dbi.FinishParams[1];
			int lastDevotion = (int)dbi.FinishParams[2];
			int newDevotion = (int)dbi.FinishParams[3];
			if(dbi.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveGeneralLoss Fail : CityID = {0}, CityName = {1}, GeneralName = {2}, ShowName = {3}, LastDevotion = {4}, NewDevotion = {5}.", city.CityID, city.CityName, general.Name, general.ShowName, lastDevotion, newDevotion);
			}
		}

		/// <summary>
		/// Schedules ArmyReturn for a returning army, or runs it at once if it has already arrived
		/// and immediate finishing is allowed. It returns the timer id, or -1.
		/// </summary>
		public long AddArmyReturnTimer(ArmyInfo army, bool canImmediateFinish)
		{
			if(army.Status == EnumArmyStatus.Return)
			{
				// ArriveTime is recomputed from TaskStartTime and stored on the army before the
				// choice is made. Armies that are not in Return status are left alone, and -1 is
				// returned.
				army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
				if(army.ArriveTime > FengShenNetwork.Instance.GetTime() || !canImmediateFinish)
				{
					army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(ArmyReturn), army.ArriveTime, new object[]{army});
					return army.TaskTimerID;
				}
				else
				{
					// The army has already arrived, so the return runs synchronously, with TimerID
					// -1 marking a direct call.
					ArmyReturn(0, 0, -1, new object[]{army});
					return -1;
				}
			}
			return -1;
		}
	}
}
