/*
 * Handles the timer firing when an army on an occupy task reaches its target map position, and
 * settles the one outcome of that arrival. The army, the target field, and any emperor and city
 * that own the field are looked up first. Two XML report strings, one for the attacker and one for
 * the defender, are then built up as the outcome is chosen. Outcomes that leave the army Idle or
 * Return are saved through asynchronous database command lists, pushed to clients and filed as
 * reports, while an outcome that finds a defending army hands both armies to FightManager and
 * returns early. A raid at a position where a fight is already running takes gold and returns on
 * its own path, and the remaining non-fight outcomes end with OtherArmyArriave.
 */
using System;
using System.Collections;
using ServerUtility;
using System.Data;
using System.Web;
using FengShenProtocolServer;
using System.Collections.Generic;
using FengShenServer.Game;
using System.Text;
using ArmyCallback = FengShenProtocolServer.ArmyCallback;
using GeneralCallback = FengShenProtocolServer.GeneralCallback;

namespace FengShenServer
{
	public partial class EmperorInfo {
		// 队伍进攻到达的处理
		public void ArmyOccupyArriave(int times, long elapsed, long TimerID, object param)	
		{
			// The timer parameter is an object array: element 0 is the arriving army, and an
			// optional element 1 overrides its arrival time.
			Object[] par = (Object[])param;
			ArmyInfo army = (ArmyInfo)par[0];//队伍
			// The field's OwnerID selects the defending emperor. When no emperor matches,
			// targetEmperor is null and targetCity stays null, so a non-null targetCity also means
			// targetEmperor is non-null, which the city branch below relies on.
			MapFieldInfo field = MapManager.Instance.GetField(army.TargetPos);
			EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(field.OwnerID);
			PlayerCityInfo targetCity = null;
			if (targetEmperor != null)
				targetCity = targetEmperor.GetCity(field.CityID);
			// sourceField is the field at army.MapPos, and its CityID is looked up among the
			// attacker emperor's own cities; that city receives raided gold further down.
			MapFieldInfo sourceField = MapManager.Instance.GetField(army.MapPos);
			PlayerCityInfo sourceCity = army.City.Emperor.GetCity(sourceField.CityID);
			SvLogger.Debug("ArmyOccupyArriave : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", new object[] { army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y });
			// When the same army arrives twice in a row, the stack trace is logged instead of
			// updating the marker, which makes a repeated arrival callback for one army visible in
			// the debug log.
			if (lastOccupyArriaveArmyID == army.ArmyID)
			{
				SvLogger.Debug("ArmyOccupyArriave StackTrace : {0}", new object[] { Environment.StackTrace });
			}
			else
				lastOccupyArriaveArmyID = army.ArmyID;
			// The arrival timer has fired, so its id is cleared to -1 before the army is given any
			// new task timing.
			army.TaskTimerID = -1;
			// ArriveTime is derived from the task start plus the recorded travel span, and a
			// second timer parameter replaces it when present. A task started at 10:00 with a 30
			// minute span arrives at 10:30 unless par[1] gives another time.
			army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
			if (par.Length > 1)
				army.ArriveTime = Convert.ToDateTime(par[1]);
			// exeTime keeps the arrival time for OtherArmyArriave at the end, even though the
			// return-trip setup below reassigns TaskStartTime.
			DateTime exeTime = army.ArriveTime;
			
			// targetArmy stays null unless a defending army is found or built, and a non-null
			// value at the end sends the method into the fight setup instead of finishing the
			// arrival.
			ArmyInfo targetArmy = null;
			CityDefenceTacticsInfo defTactics = null;
			// Defending generals picked by the city's General_Fight tactics are collected here
			// before CreateCityDefenceArmy builds the defence army from them.
			ArrayList armyGeneralLeadList = new ArrayList();
			// occupyField becomes true when a field or city is taken by the attacker, and after
			// saving it decides whether a Conquer operate record is logged.
			bool occupyField = false;
			string iniIntro = StringConfig.Instance.GetString("212"); //占领
			// The shared report header records the source city name and position, the target name
			// and position, the army task and TargetLevel, which is -1 for a city and the field
			// level otherwise. The target name is the city name only when the field has a city and
			// that city was found. Names pass through ConvertXmlSpecialChar because they sit
			// inside XML attribute values.
			string targetIntro = "\n<Intro SourceCity=\"" + FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName) + "\" SourcePos=\"" + army.MapPos.X + "," + army.MapPos.Y + "\" TargetName=\"" + FengShenNetwork.Instance.ConvertXmlSpecialChar(field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName) + "\" TargetPos=\"" + army.TargetPos.X + "," + army.TargetPos.Y + "\" TargetLevel=\"" + (field.HasBuildCity ? -1 : field.Level) + "\" Task=\"" + (int)army.Task + "\"/>";
			// The defender report starts as an exact copy of the header, and the two strings
			// diverge as Result elements are appended to each one separately.
			string targetDefenceIntro = targetIntro;
			// The war target is checked again on arrival, with the second argument true. A
			// non-zero ErrCode sends the army home with the error message in both reports, and no
			// fight or capture follows.
			ErrInfo err = ArmyManager.Instance.CheckArmyGoWarTarget(army, true);
			if (err.ErrCode != 0)
			{
				targetIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("213"), iniIntro) + "(" + FengShenNetwork.Instance.ConvertXmlSpecialChar(err.ErrMsg) + ")</Result>";
				targetDefenceIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("213"), iniIntro) + "(" + FengShenNetwork.Instance.ConvertXmlSpecialChar(err.ErrMsg) + ")</Result>";
				// This return-trip setup is repeated by every refused outcome. The trip back is
				// timed from ArriveTime rather than the current clock, and TaskTimeSpend is
				// recomputed from the army's go-war speed toward TargetPos, so the return starts
				// at the moment of arrival even if the timer fired late.
				army.Status = EnumArmyStatus.Return;
				army.TaskStartTime = army.ArriveTime;
				army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
			}
			else if (targetCity != null && field.HasBuildCity && targetCity.Endurance != 0 && army.GetAllSoldierPopulation() * 10 < targetCity.GetRampartSpace() / 5)
			{
				// Reached when the target city still has endurance and the army's soldier
				// population times 10 is below one fifth of the rampart space; this gives result
				// codes 100 and 101. With a rampart space of 5000, 90 soldiers give 900, which is
				// below 1000, so this branch applies and the army returns.
				targetIntro += "\n<Result Value=\"100\">" + String.Format(StringConfig.Instance.GetString("214") + "</Result>", targetCity.CityName, targetCity.Position.X, targetCity.Position.Y);
				targetDefenceIntro += "\n<Result Value=\"101\">" + String.Format(StringConfig.Instance.GetString("197") + "</Result>", army.City.CityName, army.City.Position.X, army.City.Position.Y);
				army.Status = EnumArmyStatus.Return;
				army.TaskStartTime = army.ArriveTime;
				army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
			}
			else if (targetCity != null && field.HasBuildCity && targetCity.Endurance != 0 && army.GetAllSoldierPopulation() * 10 >= targetCity.GetRampartSpace() / 5 && army.GetAllSoldierPopulation() * 10 < targetCity.GetRampartSpace())
			{
				// Reached when population times 10 lies between one fifth of the rampart space and
				// the full space; the army returns with codes 102 and 103. With a space of 5000,
				// 200 soldiers give 2000, inside 1000 to 4999. 500 soldiers give 5000, which fails
				// both checks and lets the army go on to the later branches.
				targetIntro += "\n<Result Value=\"102\">" + String.Format(StringConfig.Instance.GetString("214") + "</Result>", targetCity.CityName, targetCity.Position.X, targetCity.Position.Y);
				targetDefenceIntro += "\n<Result Value=\"103\">" + String.Format(StringConfig.Instance.GetString("197") + "</Result>", army.City.CityName, army.City.Position.X, army.City.Position.Y);
				army.Status = EnumArmyStatus.Return;
				army.TaskStartTime = army.ArriveTime;
				army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
			}
            else if (ArmyManager.Instance.IsExistFight(army.TargetPos))
            {
                // A fight already running at the target position turns the arrival into a gold
                // raid. The army is set to Return, its generals go Idle, and part of the target
                // city's gold moves to sourceCity before this branch returns on its own.
                army.Status = EnumArmyStatus.Return;
                foreach (DictionaryEntry entry in army.GeneralLeadList)
                {
                    ArmyGeneralLeadInfo deployInfo = (ArmyGeneralLeadInfo)entry.Value;
                    deployInfo.General.State = EnumGeneralStatus.Idle;
                }
                DateTime nowTime = FengShenNetwork.Instance.GetTime(0);

                // len is the army's carrying capacity: the sum, over generals that lead soldiers,
                // of soldier count times soldier heft. Two generals leading 100 soldiers of heft 5
                // and 50 soldiers of heft 10 give 500 + 500 = 1000. The sum is kept as a double
                // and truncated once.
                int len = 0;
                if (army.GeneralLeadList != null)
                {
                    double v = len;
                    foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
                    {
                        if (info.General.LeadSoldier != null)
                            v += info.Num * army.GetSoldierHeft(info.General.LeadSoldier, info.General);
                    }
                    len = (int)v;
                }

                //当天已被掠夺次数
                int todayRobbedCount = 0;
                // The count is kept per attacking user and per day of nowTime; with no target city
                // it stays 0, so the cap below cannot trigger.
                if (targetCity != null)
                    todayRobbedCount = targetCity.GetRobbedCountToday(army.City.Emperor.UserID, nowTime);

                // After the configured number of raids on this city by this attacker's user in one
                // day, the method returns here. The army keeps the Return status set above, is
                // saved and sent home without taking anything.
                if (todayRobbedCount >= ConfigInfo.Instance.CityRobbedCountEveryDay)
                {
                    army.TaskStartTime = army.ArriveTime;
                    army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                    ArrayList returnCmdList = new ArrayList();
                    ArmyManager.Instance.SaveArmyInfoAsyncDeal(returnCmdList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyArriaveFinish), new object[] { army });
                    DbAccessPool.MainDbAccess.Push(returnCmdList);
                    AddArmyReturnTimer(army, false);
                    ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                    return;
                }
                // The loot rate is the defender's reputation plus one divided by the attacker's
                // reputation plus one, clamped to 0.25..1; the +1 keeps a zero reputation from
                // dividing by zero. A target at 99 against an attacker at 399 gives 100/400 =
                // 0.25, and 499 against 199 gives 2.5, clamped to 1. With no target emperor the
                // rate starts at 0 and the clamp lifts it to 0.25.
                double reputationRate = 0;
				if (targetEmperor != null)
					reputationRate = (targetEmperor.Reputation + 1) * 1.0 / (army.City.Emperor.Reputation + 1);
                reputationRate = Math.Max(Math.Min(reputationRate, 1), 0.25);
                long totalResource = 0;
                Dictionary<EnumNamed, int> resourceList = new Dictionary<EnumNamed, int>();
                int qty = 0;
				// The raidable pool is the target city's gold scaled by the rate; 10000 gold at a
				// rate of 0.5 makes qty and totalResource 5000. resourceList holds only Gold.
				if (targetCity != null)
					qty = (int)(targetCity.BaseInfo.Gold * reputationRate);
                totalResource += qty;
                resourceList[EnumNamed.Gold] = qty;
  
                int totalDealResourceNum = 0;
                int limitType = 0;
                long limitNum = 0;
                // GetLimitState is read from the attacker's emperor, and only limit types 1 and 2
                // pass the amount through GetLimitDealNum.
                if (army.City.Emperor != null)
                {
                    limitType = GetLimitState(army.City.Emperor);
                }
                foreach (KeyValuePair<EnumNamed, int> kvp in resourceList)
                {
                    // Each resource is scaled by carrying capacity over the pool, capped at 1.
                    // With len 2000 and a pool of 5000 the army takes 40 percent, which is 2000
                    // gold; with len 8000 it takes all 5000. The amount is recorded in the army's
                    // TakeResourceList.
                    qty = (int)(kvp.Value * Math.Min(len * 1.0 / totalResource, 1));
                    if (limitType == 1 || limitType == 2)
                    {
                        limitNum = GetLimitDealNum(limitType, qty);
                        qty = (int)limitNum;
                    }
                    army.TakeResourceList[kvp.Key] = qty;
                    totalDealResourceNum += qty;
                }
                // qty holds the value from the last loop pass, and because resourceList holds only
                // Gold, that is the gold taken. It is credited to sourceCity and, when a target
                // city exists, debited from that city, with report texts 2126 and 2127.
                sourceCity.BaseInfo.Gold += qty;
                if (targetCity != null)
                {
                    targetCity.BaseInfo.Gold -= qty;
                    targetIntro += "\n<Result Value=\"102\">" + String.Format(StringConfig.Instance.GetString("2126") + "</Result>", qty);
                    targetDefenceIntro += "\n<Result Value=\"103\">" + String.Format(StringConfig.Instance.GetString("2127") + "</Result>", qty);
                }
                else
				{
					// Without a target city, both reports use text 2132 with the same amount.
					targetIntro += "\n<Result Value=\"102\">" + String.Format(StringConfig.Instance.GetString("2132") + "</Result>", qty);
					targetDefenceIntro += "\n<Result Value=\"103\">" + String.Format(StringConfig.Instance.GetString("2132") + "</Result>", qty);
				}
                // The reports are wrapped here because this branch returns before the shared
                // wrapping further down.
                targetIntro = "<OccupyReport>" + targetIntro + "\n</OccupyReport>";
                targetDefenceIntro = "<OccupyDefenceReport>" + targetDefenceIntro + "\n</OccupyDefenceReport>";
                // Status was set to Return at the start of this branch, so the save, return timer,
                // client refresh and reports below are the raid's finishing steps.
                if (army.Status == EnumArmyStatus.Idle || army.Status == EnumArmyStatus.Return)
                {
                    if (army.Status == EnumArmyStatus.Residence)
                    {
                        if (army.GeneralLeadList != null)
                        {
                            foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
                            {
                                info.General.State = EnumGeneralStatus.ResidenceGuard;
                            }
                        }
                    }
                    ArrayList cmdList = new ArrayList();
                    ArmyManager.Instance.SaveArmyInfoAsyncDeal(cmdList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyArriaveFinish), new object[] { army });
                    DbAccessPool.MainDbAccess.Push(cmdList);

                    if (army.Status == EnumArmyStatus.Return)
                    {
                        AddArmyReturnTimer(army, false);
                    }
                    ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                    RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);
                    // The target city is also refreshed to the attacker when the attacker owns it.
                    if (targetCity != null && targetCity.Emperor.UserID == army.City.Emperor.UserID)
                        RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, targetCity);
                    // The owner-side update uses targetEmperor and targetCity as found on arrival,
                    // which are null for a field no emperor owns.
                    ArmyManager.Instance.SendArmyInformation(targetEmperor, army);
                    RefreshEmperorAndCityInfoAfterFightToClient(targetEmperor, targetCity);

                    if (occupyField)
                    {
						if (field.HasBuildCity)
							OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "ConquerCity-" + field.CityType.ToString(), EnumOperate.Conquer.ToString());
						else
							OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "ConquerField-" + field.Level.ToString(), EnumOperate.Conquer.ToString());
                    }
                    // When the target has an emperor and the attacker is in a league, the attacker
                    // report also carries the target's user id; otherwise the shorter AddReport
                    // call is used. The report's target name is the city name, or for a field its
                    // type name followed by the level formatted through FieldLevelFmtStrInReport.
                    if (targetEmperor != null && army.City.Emperor.League != "")
                        Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("238"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(), field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), targetIntro, targetEmperor.UserID);
                    else
                        Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("238"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(), field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), targetIntro);

                    // A defence report goes only to a non-NPC target emperor and only when
                    // targetDefenceIntro is not empty, and it carries the attacker's user id when
                    // the defender is in a league.
                    if (targetEmperor != null && targetEmperor.IsNPC == false && targetDefenceIntro != "")
                    {
                        if (targetEmperor.League != "")
                            Singleton<ReportTable>.Instance.AddReport(targetEmperor.UserID, "1", StringConfig.Instance.GetString("239"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(), field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), targetDefenceIntro, army.City.Emperor.UserID);
                        else
                            Singleton<ReportTable>.Instance.AddReport(targetEmperor.UserID, "1", StringConfig.Instance.GetString("239"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(), field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), targetDefenceIntro);
                    }
                }
                // Ends the raid outcome, so the shared finishing steps and OtherArmyArriave below
                // do not run for it.
                return;
            }
			else
			{
				// No fight is running, so the arrival is settled against whatever holds the
				// target: residence armies on an open field, or the defences of a city.
				ArrayList targetArmyList = new ArrayList();
				if (!field.HasBuildCity)
				{
					// An open field with no residence army falls at once. FightResult becomes 1,
					// the status becomes Residence, and work starts at the arrival time.
					targetArmyList = ArmyManager.Instance.GetFieldResidenceArmyList(field.MapPos);
					if (targetArmyList.Count == 0)
					{
						occupyField = true;
						army.FightResult = 1;
						army.Status = EnumArmyStatus.Residence;
						army.WorkStartTime = army.ArriveTime;
						// CheckFieldOccupyRequire returns an empty string when its requirements
						// pass, and a message otherwise. With a message, both reports carry it and
						// the army turns back, while FightResult 1 and occupyField stay set.
						string result = CheckFieldOccupyRequire(army.City);
						if (result == "")
						{
							targetIntro += "\n<Result Value=\"1\">" + String.Format(StringConfig.Instance.GetString("216"), iniIntro) + "</Result>";
							targetDefenceIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("217"), iniIntro) + "</Result>";
						}
						else
						{
							targetIntro += "\n<Result Value=\"1\">" + String.Format(StringConfig.Instance.GetString("218"), result, iniIntro) + "</Result>";
							targetDefenceIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("219"), iniIntro) + "</Result>";
							army.Status = EnumArmyStatus.Return;
							army.TaskStartTime = army.ArriveTime;
							army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));

						}
                        // The Attacker block carries FightResult and the reputation change. The
                        // Defencer block carries result 2, with an empty name and icon 0 when no
                        // emperor owns the field.
                        int chg = 0;
						army.City.Emperor.Reputation += chg;
						string intro1 = "\n<Attacker Result=\"" + army.FightResult + "\" Emperor=\"" + FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.Emperor.EmperorName) + "\" ReputationAdd=\"" + chg + "\" Icon=\"" + army.City.Emperor.Icon + "\">" + "\n</Attacker>";
						string intro2 = "\n<Defencer Result=\"" + 2 + "\" Emperor=\"" + FengShenNetwork.Instance.ConvertXmlSpecialChar(targetEmperor != null ? targetEmperor.EmperorName : "") + "\" ReputationAdd=\"" + 0 + "\" Icon=\"" + (targetEmperor != null ? targetEmperor.Icon : 0) + "\">" + "\n</Defencer>";
						targetIntro += intro1 + intro2;
						targetDefenceIntro += intro1 + intro2;
					}
					else
					{
						// Only the first residence army is considered. If it belongs to the
						// attacker's own user, FightResult 3 sends the army back; any other owner
						// leaves targetArmy set, so the army fights it below.
						targetArmy = (ArmyInfo)targetArmyList[0];
						if (targetArmy != null && targetArmy.City != null && targetArmy.City.Emperor.UserID == army.City.Emperor.UserID)
						{
							occupyField = false;
							army.FightResult = 3;
							targetIntro += "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("200") + "</Result>";
							targetDefenceIntro += "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("201") + "</Result>";
							army.Status = EnumArmyStatus.Return;
							army.TaskStartTime = army.ArriveTime;
							army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
						}
					}
				}
				else if (targetCity != null)
				{
						// createError marks that no fresh defence army was placed in the fight.
						// This happens when the city is not Normal, when building the army fails,
						// or when no General_Fight tactics are set.
						bool createError = false;
						if (targetCity.State == EnumCityState.Normal)
						{
							// City types ranked above BinaryCity that belong to an NPC defend with
							// an army from BuildFamousCityArmy. targetEmperor is non-null here
							// because targetCity was looked up through it.
							if (targetCity.CityType > EnumCityType.BinaryCity && targetEmperor.IsNPC)
							{
								targetArmy = targetCity.BuildFamousCityArmy();
								if (targetArmy == null)
									createError = true;
							}
							else
							{
								// Other cities gather their residence armies first. They then
								// force GoWarWithSoldier on the General_Fight tactics and top up
								// their generals' soldiers before defenders are picked, so the
								// LeadSoldierNum checks below see the refilled numbers.
								targetArmyList = ArmyManager.Instance.GetCityResidenceArmyList(targetCity);
								defTactics = targetCity.GetDefenceTactics((int)EnumCityDefenceTactics.General_Fight);
								if (defTactics != null)
								{
									defTactics.GoWarWithSoldier = true;
								}
								if (defTactics != null)
									AutoSupplyGeneralLeadSoldier(targetCity, defTactics);
								else
									AutoSupplyGeneralLeadSoldier(targetCity);

								if (defTactics != null && defTactics.TacticsType == (int)EnumCityDefenceTactics.General_Fight)
								{
									// The city guard is added only if it leads soldiers and its
									// name fills one of the five tactic slots General1 to
									// General5. Idle generals in the city are then added under the
									// same rules, so a general named in no slot stays out of the
									// defence.
									GeneralInfo general = targetCity.GetCityGuard();
									if (general != null && general.LeadSoldier != null && general.LeadSoldierNum > 0)
									{
										if (defTactics.General1 == general.Name || defTactics.General2 == general.Name || defTactics.General3 == general.Name || defTactics.General4 == general.Name || defTactics.General5 == general.Name)
											armyGeneralLeadList.Add(general);
									}
									foreach (GeneralInfo general2 in targetCity.GeneralList.Values)
									{
										if (general2.State == EnumGeneralStatus.Idle && general2.LeadSoldier != null && general2.LeadSoldierNum > 0)
										{
											if (defTactics.General1 == general2.Name || defTactics.General2 == general2.Name || defTactics.General3 == general2.Name || defTactics.General4 == general2.Name || defTactics.General5 == general2.Name)
												armyGeneralLeadList.Add(general2);
										}
									}
									// The defence army must be both built and accepted by
									// ArmyManager.AddArmy. Either failure clears targetArmy and
									// sets createError.
									targetArmy = CreateCityDefenceArmy(targetCity, defTactics, armyGeneralLeadList);
									if (targetArmy == null || !ArmyManager.Instance.AddArmy(targetArmy))
									{
										targetArmy = null;
										createError = true;
									}
								}
								else
									createError = true;
							}
						}
						else
							createError = true;
						// With createError and no residence armies, the city is taken without a
						// fight. If residence armies exist, the first one becomes the opponent, as
						// in the field case.
						if (createError)
						{
							if (targetArmyList.Count == 0)
							{
                                int chg = 0;
								army.City.Emperor.Reputation += chg;
								int chg1 = 0;
								targetEmperor.Reputation += chg1;
								if (targetEmperor.Reputation < 0)
									targetEmperor.Reputation = 0;
								// Only a player-owned city loses endurance: 2 per capture, floored
								// at 0, so 3 becomes 1 and 1 becomes 0. The city is then saved
								// asynchronously and the owner's client is refreshed.
								if (targetEmperor.IsNPC == false)
								{
									if (targetCity.Endurance > 1)
									{
										targetCity.Endurance -= 2;
									}
									else
									{
										targetCity.Endurance = 0;
									}
									ArrayList cmdList = new ArrayList();
									DbAccessItem theCmd = DbAccessItemGen.Instance.GenSaveCityInfoItem(targetCity, new DbAccessItem.OnFinishAsync(OnSaveCityInfoFinish), new object[] { targetCity });
									cmdList.Add(theCmd);
									DbAccessPool.MainDbAccess.Push(cmdList);


									PlayerInfo targetPlayer = PlayerManager.Instance.GetPlayer(targetEmperor.UserID);
									targetCity.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(targetPlayer, targetCity);
								}
								// cityMoraleComplain holds, in order, old morale, old complain,
								// morale drop, complain rise, new morale and new complain for the
								// Complain element. Morale floors at 0 and complain caps at 100:
								// morale 30 with a configured drop of 50 ends at 0, and complain
								// 90 plus 20 becomes 100.
								int[] cityMoraleComplain = new int[6];
								//城池占领后的民心复杂度的变化
								cityMoraleComplain[0] = (int)targetCity.BaseInfo.Morale;
								cityMoraleComplain[1] = (int)targetCity.BaseInfo.Complain;
								targetCity.BaseInfo.Morale -= ConfigInfo.Instance.OccupyDelMorale;
								if (targetCity.BaseInfo.Morale < 0)
									targetCity.BaseInfo.Morale = 0;

								cityMoraleComplain[2] = ConfigInfo.Instance.OccupyDelMorale;

								targetCity.BaseInfo.Complain += ConfigInfo.Instance.OccupyAddComplain;
								if (targetCity.BaseInfo.Complain > 100)
									targetCity.BaseInfo.Complain = 100;
								cityMoraleComplain[3] = ConfigInfo.Instance.OccupyAddComplain;

								cityMoraleComplain[4] = (int)targetCity.BaseInfo.Morale;
								cityMoraleComplain[5] = (int)targetCity.BaseInfo.Complain;
								string conplainData =
								"\n<Complain OldMorale=\"" + cityMoraleComplain[0]
								+ "\" OldComplain=\"" + cityMoraleComplain[1]
								+ "\" DelMorale=\"" + cityMoraleComplain[2]
								+ "\" AddComplain=\"" + cityMoraleComplain[3]
								+ "\" NewMorale=\"" + cityMoraleComplain[4]
								+ "\" NewComplain=\"" + cityMoraleComplain[5]
								+ "\"/>";
								targetIntro += conplainData;
								targetDefenceIntro += conplainData;
								// The attacker is provisionally marked as occupying, and the
								// checks below may switch it back to Return.
								army.Status = EnumArmyStatus.Residence;
								army.WorkStartTime = army.ArriveTime;
								occupyField = true;
								army.FightResult = 1;
								// For a non-main city, the capture is blocked by remaining morale,
								// by an NPC owner on a city type above BinaryCity, or by a failed
								// CheckCityOccupyRequire. When that check fails with iFlag set on
								// such a city type and the army carries a FrozenCityID,
								// DealCityFrozen runs and the check is repeated once.
								if (targetCity.IsMainCity == false)
								{
									string result = "";
									if ((int)targetCity.BaseInfo.Morale > 0)
										result += StringConfig.Instance.GetString("291");
									else if (targetCity.CityType > EnumCityType.BinaryCity && targetEmperor.IsNPC)
										result += StringConfig.Instance.GetString("220");
									else
									{
										bool iFlag;
										result = CheckCityOccupyRequire(army.City, out iFlag);
										if (result != "" && iFlag != false && targetCity.CityType > EnumCityType.BinaryCity)
										{
											if (army.FrozenCityID > 0)
											{
												result = DealCityFrozen(army.City.Emperor, army.FrozenCityID, exeTime);
												if (result == "")
													result = CheckCityOccupyRequire(army.City, out iFlag);
											}
										}
									}
									if (result == "") //可以占领
									{
										targetIntro += "\n<Result Value=\"1\">" + String.Format(StringConfig.Instance.GetString("221"), iniIntro) + "</Result>";
										targetDefenceIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("222"), iniIntro) + "</Result>";
									}
									else
									{
										// A blocked capture still takes resources through
										// CalcRobbedResource. Its text is appended to the attacker
										// report and chooses between defender texts 224 and 225,
										// depending on whether anything was taken.
										string robbedRes = CalcRobbedResource(army);
										targetIntro += "\n<Result Value=\"1\">" + String.Format(StringConfig.Instance.GetString("223"), FengShenNetwork.Instance.ConvertXmlSpecialChar(result), iniIntro) + FengShenNetwork.Instance.ConvertXmlSpecialChar(robbedRes) + "</Result>";
										if (robbedRes == "")
											targetDefenceIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("224"), iniIntro, iniIntro) + "</Result>";
										else
											targetDefenceIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("225"), iniIntro, iniIntro) + "</Result>";
										army.Status = EnumArmyStatus.Return;
										army.TaskStartTime = army.ArriveTime;
										army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
									}
								}
								else
								{
									// For the defender's main city the outcome is enslavement.
									// Complain below 50 refuses it outright; otherwise
									// CheckEnslaveRequire decides at the current time. Success is
									// announced through the chat server when its session id is
									// non-negative.
									string result = "";
									if (targetCity.BaseInfo.Complain < 50)
									{
										result = StringConfig.Instance.GetString("227");
									}
									else
									{
										result = CheckEnslaveRequire(army.City, targetCity, FengShenNetwork.Instance.GetTime(0));
									}
									if (result == "") //可以占领
									{
										targetIntro += "\n<Result Value=\"1\">" + String.Format(StringConfig.Instance.GetString("228"), iniIntro) + "</Result>";
										targetDefenceIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("229"), iniIntro) + "</Result>";
										string msg = String.Format(StringConfig.Instance.GetString("230"), army.City.Emperor.EmperorName, targetCity.Emperor.EmperorName);
										if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
											FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + msg));
									}
									else
									{
										// A refusal mirrors the non-main case, using texts 231 to
										// 233 and a return trip.
										string robbedRes = CalcRobbedResource(army);
										targetIntro += "\n<Result Value=\"1\">" + String.Format(StringConfig.Instance.GetString("231"), FengShenNetwork.Instance.ConvertXmlSpecialChar(result), iniIntro) + FengShenNetwork.Instance.ConvertXmlSpecialChar(robbedRes) + "</Result>";
										if (robbedRes == "")
											targetDefenceIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("232"), iniIntro, iniIntro) + "</Result>";
										else
											targetDefenceIntro += "\n<Result Value=\"2\">" + String.Format(StringConfig.Instance.GetString("233"), iniIntro, iniIntro) + "</Result>";
										army.Status = EnumArmyStatus.Return;
										army.TaskStartTime = army.ArriveTime;
										army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
									}
								}
								// LeadNum is the strength before losses, Num + LossNum. A general
								// left with 80 soldiers after losing 20 reports LeadNum 100 and
								// LeftNum 80.
								string attackerGeneralIntro = "";
								foreach (ArmyGeneralLeadInfo deployInfo in army.GeneralLeadList.Values)
								{
									attackerGeneralIntro += "\n<Item Name=\"" + deployInfo.General.Name + "\" ShowName=\"" + FengShenNetwork.Instance.ConvertXmlSpecialChar(deployInfo.General.ShowName) + "\" Level=\"" + deployInfo.General.Level + "\" Icon=\"" + deployInfo.General.Icon + "\" OrderID = \"" + deployInfo.OrderID + "\" Gender=\"" + deployInfo.General.Gender + "\" LeadSoldierID=\"" + deployInfo.ExpectLeadSoldier.SoldierID + "\" LeadSoldierName=\"" + deployInfo.ExpectLeadSoldier.Name + "\" LeadNum=\"" + (deployInfo.Num + deployInfo.LossNum) + "\" LossNum=\"" + deployInfo.LossNum + "\" InjuredRate=\"" + deployInfo.InjuredRate + "\" InjuredNum=\"" + deployInfo.InjuredNum + "\" LeftNum=\"" + deployInfo.Num + "\" ExpAdd=\"" + (deployInfo.General.CurrExp - deployInfo.General.CurrExp) + "\" />";
								}
								attackerGeneralIntro = "\n<General>" + attackerGeneralIntro + "\n</General>";

								string attackerTakeResource = "";
								// Each taken resource becomes an Item. Gold takes its name from
								// string 154 and other resources take theirs from
								// ResourceInfoManager; the Resource wrapper is added only when at
								// least one item exists.
								if (army.TakeResourceList != null)
								{
									string resName = "";
									foreach (EnumNamed resType in army.TakeResourceList.Keys)
									{
										if (resType == EnumNamed.Gold)
											resName = StringConfig.Instance.GetString("154");
										else
										{
											ResourceInfo ri = ResourceInfoManager.Instance.GetResourceInfo(resType);
											resName = ri.ResourceName;
										}
										attackerTakeResource += "\n<Item ID=\"" + ((int)resType).ToString() + "\" Name=\"" + resName + "\" Num=\"" + (int)army.TakeResourceList[resType] + "\"/>";
									}
									if (attackerTakeResource != "")
										attackerTakeResource = "\n<Resource>" + attackerTakeResource + "</Resource>";
								}

								// chg and chg1 feed the ReputationAdd attributes of the two
								// blocks, the same values added to each emperor's reputation
								// above.
								string intro1 = "\n<Attacker Result=\"" + army.FightResult + "\" Emperor=\"" + FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.Emperor.EmperorName) + "\" ReputationAdd=\"" + chg + "\" Icon=\"" + army.City.Emperor.Icon + "\" Gender=\"" + army.City.Emperor.Gender + "\">" + attackerTakeResource + attackerGeneralIntro + "\n</Attacker>";
								string intro2 = "";
								intro2 = "\n<Defencer Result=\"" + 2 + "\" Emperor=\"" + FengShenNetwork.Instance.ConvertXmlSpecialChar(targetEmperor != null ? targetEmperor.EmperorName : "") + "\" ReputationAdd=\"" + chg1 + "\" Icon=\"" + (targetEmperor != null ? targetEmperor.Icon : 0) + "\" Gender=\"" + (targetEmperor != null ? targetEmperor.Gender : 0) + "\">" + "\n</Defencer>";
								targetIntro += intro1 + intro2;
								targetDefenceIntro += intro1 + intro2;
							}
							else
							{
								targetArmy = (ArmyInfo)targetArmyList[0];
								if (targetArmy != null && targetArmy.City != null && targetArmy.City.Emperor.UserID == army.City.Emperor.UserID)
								{
									army.FightResult = 3;
									targetIntro += "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("204") + "</Result>";
									targetDefenceIntro += "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("205") + "</Result>";
									army.Status = EnumArmyStatus.Return;
									army.TaskStartTime = army.ArriveTime;
									army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
								}
							}
						}
				}
				else
				{
					// The field shows a city but no city object was found, so the army returns and
					// targetDefenceIntro loses its header and gains no result.
					targetIntro += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("206") + "</Result>";
					targetDefenceIntro = "";
					army.Status = EnumArmyStatus.Return;
					army.TaskStartTime = army.ArriveTime;
					army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
				}
			}
			// Shared wrapping for every outcome that reached this point.
			targetIntro = "<OccupyReport>" + targetIntro + "\n</OccupyReport>";
			targetDefenceIntro = "<OccupyDefenceReport>" + targetDefenceIntro + "\n</OccupyDefenceReport>";
			// Idle and Return outcomes are finished here with the save, occupation bookkeeping,
			// timers, client updates and reports. Any other status goes to the branch that starts
			// a fight.
			if (army.Status == EnumArmyStatus.Idle || army.Status == EnumArmyStatus.Return)
			{
				if (army.Status == EnumArmyStatus.Residence)
				{
					if (army.GeneralLeadList != null)
					{
						foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
						{
							info.General.State = EnumGeneralStatus.ResidenceGuard;
						}
					}
				}
				EmperorInfo conquerEmperor = null;
				PlayerCityInfo enslaveCity = null;
				CityEnslaveInfo sourceEnslaveCity = null;
				ArrayList cmdList = new ArrayList();
				// The army save and any occupy-success record go into one command list pushed as a
				// single batch. The success record's kind is 1 for a field, 2 for a non-main city
				// and 3 for a main city, and the same kind is passed to the callback.
				ArmyManager.Instance.SaveArmyInfoAsyncDeal(cmdList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyArriaveFinish), new object[] { army });
				if (army.Status == EnumArmyStatus.Residence)
				{
					if (!field.HasBuildCity)
					{
						DbAccessItem theCmd = DbAccessItemGen.Instance.GenSaveArmyOccupySuccItem(1, army.City, field.MapPos, army.ArriveTime, field.Level, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyArriaveFinish), new object[] { army, 1 });
						cmdList.Add(theCmd);
					}
					else
					{
						if (targetCity != null && targetEmperor != null)
						{
							if (targetEmperor.MainCity.CityID != targetCity.CityID)
							{
								if (targetCity.CityType > EnumCityType.BinaryCity && targetEmperor.IsNPC == true)
								{
									// An NPC-owned city of a type above BinaryCity goes through
									// BackFamousCity before its success record is queued.
									BackFamousCity(targetCity);
								}
								DbAccessItem theCmd = DbAccessItemGen.Instance.GenSaveArmyOccupySuccItem(2, army.City, field.MapPos, army.ArriveTime, field.Level, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyArriaveFinish), new object[] { army, 2 });
								cmdList.Add(theCmd);
							}
							else
							{
								DbAccessItem theCmd = DbAccessItemGen.Instance.GenSaveArmyOccupySuccItem(3, army.City, field.MapPos, army.ArriveTime, field.Level, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyArriaveFinish), new object[] { army, 3 });
								cmdList.Add(theCmd);
							}
						}
					}
				}
				DbAccessPool.MainDbAccess.Push(cmdList);
				if (army.Status == EnumArmyStatus.Residence)
				{
					if (!field.HasBuildCity)
					{
						// For a field takeover, an unowned field gets a new CityFieldInfo that is
						// taken and starts gathering at the arrival time, while an owned field's
						// entry is taken from the losing city and removed there. Its map data is
						// then rewritten with the attacker's owner, city and display values before
						// it is added to the attacker's city.
						CityFieldInfo cf;
						if (targetCity == null)
						{
							cf = new CityFieldInfo();
							cf.MapField = field;
							cf.TakeTime = army.ArriveTime;
							cf.GatherStartTime = cf.TakeTime;
							cf.GatherStatus = EnumGatherStatus.Normal;
						}
						else
						{
							cf = targetCity.GetField(field.MapPos);
							targetCity.RemoveField(field.MapPos);
						}
						cf.MapField.OwnerID = army.City.Emperor.UserID;
						cf.MapField.CityID = army.City.CityID;
						cf.MapField.TakeTime = cf.TakeTime;
						cf.MapField.CityName = army.City.CityName;
						cf.MapField.CityOfficialLevel = army.City.BaseInfo.OfficialLevel;
						cf.MapField.EmperorName = army.City.Emperor.EmperorName;
						cf.MapField.EmperorGender = army.City.Emperor.Gender;
						cf.MapField.FlagName = army.City.Emperor.FlagName;
						cf.MapField.Reputation = army.City.Emperor.Reputation;
						cf.MapField.League = army.City.Emperor.League;
						
						army.City.AddField(cf);

						RefreshMapFieldToPlayer(army.City.Emperor.UserID, field);
					}
					else
					{
						if (targetCity != null && targetEmperor != null)
						{
							if (targetEmperor.MainCity.CityID != targetCity.CityID)
							{
								// City takeover runs in a fixed order. Gathers are cancelled and
								// armies stationed in the city's fields are listed while the city
								// still belongs to the loser; then the guard is released, generals
								// move to the main city, armies from this city are rebased,
								// research is cancelled, and only then is the city handed to the
								// attacker.
								targetEmperor.AnnulAllGather(targetCity);
								ArrayList residenceArmyListInField = ArmyManager.Instance.GetArmyListResidenceInFieldByCity(targetCity);
								GeneralInfo cityGuard = targetCity.GetCityGuard();
								// A guard that is not fighting is set Idle, has its guard
								// experience settled at the current time and is saved as a cloned
								// copy. An online owner is told the guard was cleared.
								if (cityGuard != null && cityGuard.State != EnumGeneralStatus.Fight)
								{
									cityGuard.State = EnumGeneralStatus.Idle;
									targetCity.CalcCityGuardExp(FengShenNetwork.Instance.GetTime(0));
									DbAccessItem theCmd1 = DbAccessItemGen.Instance.GenSaveSetCityGuardItem(targetCity, cityGuard.DbSaveClone(), null, new DbAccessItem.OnFinishAsync(FengShenNetwork.Instance.OnSaveSetCityGuardFinish), new object[] { targetCity, cityGuard, null });
									DbAccessPool.MainDbAccess.Push(theCmd1);
									if (PlayerManager.Instance.GetPlayer(targetEmperor.UserID) != null)
									{
										FengShenNetwork.Instance.SvSendMsg(PlayerManager.Instance.GetPlayer(targetEmperor.UserID).SessionID, GeneralCallback.SendCallback.OnRequestSetCityGuardOK(targetCity.CityID, ""));
									}
								}
								//恢复城池武将到帝都
								if (targetCity.GeneralList.Count > 0)
								{
									// The database move of all generals is queued before the
									// in-memory move, with the two city names and the general
									// count as callback state.
									DbAccessItem theCmd = DbAccessItemGen.Instance.GenSaveArmyGeneralDispatchInItemAfterOcuppy(targetCity, targetEmperor.MainCity, targetCity.GeneralList, new DbAccessItem.OnFinishAsync(OnSaveGeneralDispatchAfterOcuppy), new object[] { targetCity.CityName, targetEmperor.MainCity.CityName, targetCity.GeneralList.Count });
									DbAccessPool.MainDbAccess.Push(theCmd);
								}
									
								// Generals are copied to a list first so that RemoveGeneral is not
								// called while GeneralList.Values is being enumerated.
								List<GeneralInfo> tmpGenList = new List<GeneralInfo>();
								foreach (GeneralInfo general in targetCity.GeneralList.Values)
								{
									tmpGenList.Add(general);
								}
								foreach (GeneralInfo ginfo in tmpGenList)
								{
									targetCity.RemoveGeneral(ginfo);
									targetEmperor.MainCity.AddGeneral(ginfo);
								}
								//如果有队伍出征在外地，那么改为从帝都出征
								ArmyManager.Instance.ChangeArmyCity(targetEmperor, targetCity);

								//遍历在城池停留的队伍
								foreach (ArmyInfo armyResidence in residenceArmyListInField)
								{
									CallBackAllArmy(armyResidence);
								}

								//研究中的科技迁移到帝都
								if (targetCity.CurrTechnologyResearchNum > 0 && targetEmperor.TechnologyList != null && targetEmperor.TechnologyList.Count > 0)
								{
									foreach (EmperorTechnologyInfo technology in targetEmperor.TechnologyList.Values)
									{
										if (technology.ResearchStatus == EnumResearchStatus.Researching && technology.ResearchCityID == targetCity.CityID)
											targetEmperor.CancelTechnologyResearchDeal(targetCity, technology, false);
									}
								}
								if (targetEmperor.CurrentCity.CityID == targetCity.CityID)
									targetEmperor.CurrentCity = targetEmperor.MainCity;
								//属性变化都要放在RemoveCity前面
								targetEmperor.DelCity(targetCity.CityID);
								// Ownership passes with the arrival time as TakeTime, complain
								// reset to 0 and morale set to the city's TargetMorale.
								targetCity.Emperor = army.City.Emperor;
								targetCity.TakeTime = army.ArriveTime;
								targetCity.BaseInfo.Complain = 0;
								targetCity.BaseInfo.Morale = targetCity.TargetMorale;
								army.City.Emperor.AddCity(targetCity);

								// A city captured outside the Normal state is forced back to
								// Normal. Its three state timers are killed with their ids reset
								// to -1, and the state column is updated by SQL.
								if (targetCity.State != EnumCityState.Normal)
								{
									targetCity.State = EnumCityState.Normal;
									SortedParamTimer.GetInstance().KillTimer(targetCity.StateChangeTimerID);
									targetCity.StateChangeTimerID = -1;
									SortedParamTimer.GetInstance().KillTimer(targetCity.StateChangeWarn1TimerID);
									targetCity.StateChangeWarn1TimerID = -1;
									SortedParamTimer.GetInstance().KillTimer(targetCity.StateChangeWarn2TimerID);
									targetCity.StateChangeWarn2TimerID = -1;
									string sql = string.Format("update cityinfo set State={0} where cityid={1};", (int)EnumCityState.Normal, targetCity.CityID);
									DbAccessItem cmd = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnSaveFrozenCityStateFinish), new object[] { targetCity });
									DbAccessPool.MainDbAccess.Push(cmd);
								}
								// The map field snapshot takes the new owner's display data, so
								// map refreshes show the attacker.
								field.OwnerID = targetCity.Emperor.UserID;
								field.CityID = targetCity.CityID;
								field.TakeTime = targetCity.TakeTime;
								field.CityName = targetCity.CityName;
								field.CityOfficialLevel = targetCity.BaseInfo.OfficialLevel;
								field.EmperorName = targetCity.Emperor.EmperorName;
								field.EmperorGender = targetCity.Emperor.Gender;
								field.FlagName = targetCity.Emperor.FlagName;
								field.Reputation = targetCity.Emperor.Reputation;
								field.League = targetCity.Emperor.League;

								// Each field belonging to the captured city follows it: gathering
								// resets to Normal and the owner display data switches to the
								// attacker. CityID stays the same because the city itself changed
								// hands.
								foreach (CityFieldInfo cf in targetCity.FieldList.Values)
								{
									cf.GatherStatus = EnumGatherStatus.Normal;
									cf.MapField.OwnerID = army.City.Emperor.UserID;
									cf.MapField.EmperorName = army.City.Emperor.EmperorName;
									cf.MapField.EmperorGender = army.City.Emperor.Gender;
									cf.MapField.FlagName = army.City.Emperor.FlagName;
									cf.MapField.Reputation = army.City.Emperor.Reputation;
									cf.MapField.League = army.City.Emperor.League;
								}
								// Capture of a city type above BinaryCity is announced on chat.
								if (targetCity.CityType > EnumCityType.BinaryCity)
								{
									string msg = String.Format(StringConfig.Instance.GetString("237"), targetCity.CityName, targetCity.Position.X, targetCity.Position.Y, army.City.Emperor.EmperorName);
									if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
										FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + msg));
								}
								RefreshMapFieldToPlayer(army.City.Emperor.UserID, field);
							}
							else //奴役
							{
								// Main cities are enslaved rather than taken. If the city already
								// had a laird, its enslave record is removed from that laird's
								// city and reused for the new laird; otherwise a new record is
								// made.
								if (targetCity.LairdUserID > 0)
								{
									conquerEmperor = EmperorManager.Instance.GetEmperor(targetCity.LairdUserID);
									if (conquerEmperor != null)
									{
										enslaveCity = conquerEmperor.GetCity(targetCity.LairdCityID);
										if (enslaveCity != null)
										{
											sourceEnslaveCity = enslaveCity.GetEnslaveCity(targetCity.CityID);
											enslaveCity.RemoveEnslaveCity(targetCity.CityID);
										}
									}
								}

								// The laird data on the city and its map field point at the
								// attacker. FeudName is cleared, EnslaveTime is the arrival time,
								// free type and free time are reset, and the auto-free timer is
								// registered for the field.
								targetCity.LairdUserID = army.City.Emperor.UserID;
								targetCity.LairdEmperorName = army.City.Emperor.EmperorName;
								targetCity.LairdCityID = army.City.CityID;
								targetCity.LairdCityPos = army.City.Position;
								targetCity.FeudName = "";
								targetCity.EnslaveTime = army.ArriveTime;
								targetCity.EnslaveFreeType = 0;
								targetCity.EnslaveFreeTime = Convert.ToDateTime("1900-01-01");

								field.LairdUserID = targetCity.LairdUserID;
								field.LairdCityID = targetCity.LairdCityID;
								field.FeudName= targetCity.FeudName;
								field.EnslaveTime = targetCity.EnslaveTime;
								MapManager.Instance.AddEnslaveAutoFreeTimer(field);

								if (sourceEnslaveCity == null)
									sourceEnslaveCity = new CityEnslaveInfo();
								sourceEnslaveCity.UserID = targetEmperor.UserID;
								sourceEnslaveCity.EmperorName = targetEmperor.EmperorName;
								sourceEnslaveCity.CityID = targetCity.CityID;
								sourceEnslaveCity.CityName = targetCity.CityName;
								sourceEnslaveCity.Position = targetCity.Position;
								sourceEnslaveCity.FeudName = targetCity.FeudName;
								sourceEnslaveCity.OfficialLevel = targetCity.BaseInfo.OfficialLevel;
								sourceEnslaveCity.EnslaveTime = targetCity.EnslaveTime;
								sourceEnslaveCity.LastLevyTime = Convert.ToDateTime("1900-01-01");
								army.City.AddEnslaveCity(sourceEnslaveCity);

								// The owner's daily enslaved count is kept as operate data, and a
								// missing record or one from an earlier day counts as 0. The first
								// enslavement of a day therefore stores 1; the "0" prefix makes
								// empty data parse as zero.
								int byMyCountToday = 0;
								OperateInfo operate = OperateManager.Instance.GetOperate(targetEmperor.UserID, EnumOperate.CityEnslaved.ToString());
								if (operate != null && operate.OperateTime.Date == FengShenNetwork.Instance.GetTime(0).Date)
									byMyCountToday = ServerUtility.HTBaseFunc.StringToInt32("0" + operate.Data);
								byMyCountToday++;
								OperateManager.Instance.AddOperate(targetEmperor.UserID, EnumOperate.CityEnslaved.ToString(), EnumOperate.CityEnslaved.ToString(), byMyCountToday.ToString());

                                // A second operate record, keyed by the attacker's user id, marks
                                // that this attacker enslaved this owner.
                                OperateManager.Instance.AddOperate(targetEmperor.UserID, EnumOperate.CityEnslaved.ToString() + "-" + army.City.Emperor.UserID.ToString(), EnumOperate.CityEnslaved.ToString(), "");

								RefreshMapFieldToPlayer(army.City.Emperor.UserID, field);
							}
						}
					}
				}
				// A Return outcome gets its return timer after the save has been queued.
				if (army.Status == EnumArmyStatus.Return)
				{
					AddArmyReturnTimer(army, false);
				}
				ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
				RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);
				if (targetCity != null && targetCity.Emperor.UserID == army.City.Emperor.UserID)
					RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, targetCity);
				ArmyManager.Instance.SendArmyInformation(targetEmperor, army);
				RefreshEmperorAndCityInfoAfterFightToClient(targetEmperor, targetCity);

				// For a captured city, the conqueror gets OnCityOwnerChange with the previous
				// owner's id if online. The previous owner, if online, gets fresh information for
				// every army heading to the city's position.
				if (field.HasBuildCity)
				{
					if (targetCity != null && targetEmperor != null)
					{
						if (targetEmperor.MainCity.CityID != targetCity.CityID)
						{
							PlayerInfo conquer = PlayerManager.Instance.GetPlayer(army.City.Emperor.UserID);
							if (conquer != null)
							{
								FengShenNetwork.Instance.SvSendMsg(conquer.SessionID, ArmyCallback.SendCallback.OnCityOwnerChange(targetEmperor.UserID, FengShenNetwork.Instance.ConvertCityInfo(targetCity), army.ArmyID));
							}

							PlayerInfo target = PlayerManager.Instance.GetPlayer(targetEmperor.UserID);
							if (target != null)
							{
								ArrayList targetArmyList = ArmyManager.Instance.GetArmyListGotoField(targetCity.Position);
								foreach (ArmyInfo a in targetArmyList)
								{
									ArmyManager.Instance.SendArmyInformation(target, a);
								}
							}
						}
						else
						{
							// For enslavement, the previous laird gets OnLairdOwnerChange with the
							// reused enslave record if online, and the player looked up by
							// targetEmperor's user id receives OnSlaveSucc.
							PlayerInfo targetEmperorPlayer = null;
							if (conquerEmperor != null)
								targetEmperorPlayer = PlayerManager.Instance.GetPlayer(conquerEmperor.UserID);
							if (targetEmperorPlayer != null)
								FengShenNetwork.Instance.SvSendMsg(targetEmperorPlayer.SessionID, ArmyCallback.SendCallback.OnLairdOwnerChange(targetEmperor.UserID, targetCity.CityID, conquerEmperor != null ? conquerEmperor.UserID : 0, enslaveCity != null ? enslaveCity.CityID : 0, FengShenNetwork.Instance.ConvertCityEnslaveInfo(sourceEnslaveCity), army.ArmyID));
							PlayerInfo conquer = PlayerManager.Instance.GetPlayer(targetEmperor.UserID);
							if (conquer != null)
							{
								FengShenNetwork.Instance.SvSendMsg(conquer.SessionID, ArmyCallback.SendCallback.OnSlaveSucc());
							}
						}
					}
				}
				// Capture outcomes leave a Conquer operate record, keyed by city type or by field
				// level.
				if (occupyField)
				{
					if (field.HasBuildCity)
						OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "ConquerCity-" + field.CityType.ToString(), EnumOperate.Conquer.ToString());
					else
						OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "ConquerField-" + field.Level.ToString(), EnumOperate.Conquer.ToString());
				}
				if (targetEmperor != null && army.City.Emperor.League != "")
					Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("238"), army.City.CityName, army.MapPos.X.ToString()+","+army.MapPos.Y.ToString(), field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), targetIntro, targetEmperor.UserID);
				else
					Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("238"), army.City.CityName, army.MapPos.X.ToString()+","+army.MapPos.Y.ToString(), field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), targetIntro);
				
				if (targetEmperor != null && targetEmperor.IsNPC == false && targetDefenceIntro != "")
				{
					if (targetEmperor.League != "")
						Singleton<ReportTable>.Instance.AddReport(targetEmperor.UserID, "1", StringConfig.Instance.GetString("239"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(), field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), targetDefenceIntro, army.City.Emperor.UserID);
					else
						Singleton<ReportTable>.Instance.AddReport(targetEmperor.UserID, "1", StringConfig.Instance.GetString("239"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(), field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), targetDefenceIntro);
				}
			}
			else
			{
				// Reached when the status is neither Idle nor Return. Without an opponent the
				// arrival is only logged, and OtherArmyArriave still runs afterwards.
				if (targetArmy == null)
				{
					SvLogger.Debug("ArmyOccupyArriave NoTargetArmy : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", new object[] { army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y });
				}
				else
				{
					// Both armies enter Fight, with their previous status kept in LastStatus and
					// each of their generals set to Fight. A defender that was busy on a task
					// keeps its work start and end in the _SaveBeforeFight fields.
					army.LastStatus = army.Status;
					army.Status = EnumArmyStatus.Fight;
					army.WorkStartTime = army.ArriveTime;
					foreach (ArmyGeneralLeadInfo deployInfo in army.GeneralLeadList.Values)
					{
						deployInfo.General.State = EnumGeneralStatus.Fight;
					}

					targetArmy.LastStatus = targetArmy.Status;
					targetArmy.Status = EnumArmyStatus.Fight;
					if (targetArmy.Task != EnumArmyTask.Idle)
					{
						targetArmy._SaveBeforeFightstart = targetArmy.WorkStartTime;
						targetArmy._SaveBeforeFightend = targetArmy.WorkEndTime;
					}
					targetArmy.WorkStartTime = targetArmy.WorkStartTime;
					foreach (ArmyGeneralLeadInfo deployInfo in targetArmy.GeneralLeadList.Values)
					{
						deployInfo.General.State = EnumGeneralStatus.Fight;
					}

					// FigthType is 0 for the attacker, 1 for an idle defender and 2 for a defender
					// on a task. AdverseArmy links the two armies to each other.
					army.FigthType = 0;
					army.AdverseArmy = targetArmy;

					targetArmy.FigthType = targetArmy.Task == EnumArmyTask.Idle ? 1 : 2;
					targetArmy.AdverseArmy = army;
					ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
					// When the defending army belongs to someone other than the field's owner, or
					// the field has no owner, that army's owner gets both army updates instead.
					if (targetArmy != null && targetArmy.City != null && (targetEmperor == null || targetArmy.City.Emperor.UserID != targetEmperor.UserID))
					{
						ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, army);
						ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, targetArmy);
					}
					else
					{
						ArmyManager.Instance.SendArmyInformation(targetEmperor, army);
						ArmyManager.Instance.SendArmyInformation(targetEmperor, targetArmy);
					}
					SvLogger.Debug("ArmyOccupyFight Go : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, TargetArmyID = {5}, TargetArmyTask = {6}.", new object[] { army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, targetArmy.ArmyID, targetArmy.Task });
					// Both armies are prepared before InitFight, which takes the two user ids,
					// with 0 for a defender without a city. The method then returns, so
					// OtherArmyArriave does not run for a fight.
					InitArmyBeforeFight(army);
					InitArmyBeforeFight(targetArmy);
					Singleton<FightManager>.Instance.InitFight(army.City.Emperor.UserID, army, targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0, targetArmy);
					return;
				}
			}
			// Every non-fight outcome except the raid ends here, receiving the arrival time that
			// was captured before any return trip was set up.
			OtherArmyArriave(army, army.TargetPos, exeTime);
		}
	}
}
