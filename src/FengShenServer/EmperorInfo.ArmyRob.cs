/*
 * Resolves a rob army's arrival at its target position when its march timer fires, and decides
 * whether it turns back, plunders or starts a fight. The army taken from the timer parameter is
 * checked against the target field, the field's city, any adventure field data and any stationed
 * armies. Along the way an attacker report and a defender report are built up as XML fragments.
 * Each turning-back branch sets the army to Return with a new start time and travel span, and a
 * shared tail then saves the army, arms the return timer, notifies clients and files both reports.
 * When a defending army is found instead, both armies switch to Fight and go to FightManager, and
 * the method returns before the final OtherArmyArriave call.
 */
using System;
using System.Collections;
using System.Data;
using FengShenServer.Game;




namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// Timer callback. param must be an object[] whose element 0 is the arriving ArmyInfo; an
        /// optional element 1 holds an arrival time that Convert.ToDateTime can read. The times,
        /// elapsed and TimerID arguments are not read here.
        /// </summary>
        public void ArmyRobArriave(int times, long elapsed, long TimerID, object param)
        {
            object[] tempObjs = (object[])param;
            ArmyInfo army = (ArmyInfo)tempObjs[0];
            // The field is looked up by position and used just below without a null check, so
            // TargetPos must name an existing map field. The adventure field and the owning
            // emperor may be null, and the city is looked up only when an owner emperor exists.
            MapFieldInfo targetField = MapManager.Instance.GetField(army.TargetPos);
            AdvFieldInfo targetAdvField = AdvFieldManager.Instance.GetAdvFieldInfo(army.TargetPos);
            EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
            PlayerCityInfo targetCityInfo = null;
            if (targetEmperor != null)
                targetCityInfo = targetEmperor.GetCity(targetField.CityID);
            SvLogger.Debug("ArmyRobArriave : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", army.ArmyID, army.City.Emperor.EmperorName,
                            army.City.CityID, army.TargetPos.X, army.TargetPos.Y);
            // lastRobArriaveArmyID is kept on this emperor across calls. When the same army ID
            // arrives twice in a row, the current call stack is logged; otherwise the ID is stored
            // for the next comparison.
            if(lastRobArriaveArmyID == army.ArmyID)
            {
                SvLogger.Debug("ArmyRobArriave StackTrace : {0}", Environment.StackTrace);
            }
            else
            {
                lastRobArriaveArmyID = army.ArmyID;
            }
            // The timer that invoked this method has fired, so the army's stored timer ID is reset
            // to -1.
            army.TaskTimerID = -1;
            // Arrival is the task start plus the task time span, replaced by the explicit time in
            // param[1] when the caller supplied one. The local copy taken next is what
            // OtherArmyArriave receives at the end.
            army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
            if(tempObjs.Length > 1)
                army.ArriveTime = Convert.ToDateTime(tempObjs[1]);
            DateTime arriveTime = army.ArriveTime;
            // targetArmy stays null unless a defender is chosen. A non-null value while the army
            // is not set to Return is what leads to the fight branch at the end.
            ArmyInfo targetArmy = null;
            CityDefenceTacticsInfo defTInfo = null;
            ArrayList leadSoldierGeneralList = new ArrayList();
            // isPlunder marks an unopposed arrival and later triggers the operate record.
            // isExistFight marks a position already under fight and makes the method return right
            // after filing reports.
            bool isPlunder = false;
            bool isExistFight = false;
            // Both reports begin with the same Intro element. TargetName prefers the loaded city's
            // name, then the adventure field name, then the field type name. TargetLevel is -1 for
            // a city field and the field level otherwise, and names pass through
            // ConvertXmlSpecialChar so they can sit inside attribute values.
            string attReportData = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" TargetLevel=\"{6}\" Task=\"{7}\"/>",
                                         FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.MapPos.X, army.MapPos.Y,
                                         FengShenNetwork.Instance.ConvertXmlSpecialChar(targetField.HasBuildCity && targetCityInfo != null ? targetCityInfo.CityName : 
                                          (targetAdvField != null ? targetAdvField.AdvFieldName : targetField.FieldTypeName)),
                                         army.TargetPos.X, army.TargetPos.Y, targetField.HasBuildCity ? -1 : targetField.Level, (int)army.Task);
            // The defender text starts as a copy of the intro, and from here the two strings are
            // extended independently.
            string defReportData = attReportData;
            // A failed target check sends the army back with Result Value 2 in both reports, the
            // error message appended in parentheses, and skips every other branch.
            ErrInfo errInfo = ArmyManager.Instance.CheckArmyGoWarTarget(army, true);
            if (errInfo.ErrCode != 0)
            {
                attReportData += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("195") + "(" 
                              + FengShenNetwork.Instance.ConvertXmlSpecialChar(errInfo.ErrMsg) + ")</Result>";
                defReportData += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("195") + "("
                               + FengShenNetwork.Instance.ConvertXmlSpecialChar(errInfo.ErrMsg) + ")</Result>";
                army.Status = EnumArmyStatus.Return;
                // Turning back starts from the arrival moment, and the travel span is recomputed
                // from the current march speed; the return timer armed later counts from these
                // values.
                army.TaskStartTime = army.ArriveTime;
                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
            }
            else
            {
                // Armies too small for an intact rampart (Endurance not zero) turn back without
                // fighting. The soldier population times 10 is compared with the rampart space:
                // for a space of 1000, a population under 20 gives Value 100 and 101 here, 20 to
                // 99 gives Value 102 and 103 in the next branch, and 100 or more goes on to the
                // target checks.
                if (targetCityInfo != null && targetField.HasBuildCity && targetCityInfo.Endurance != 0 
                    && army.GetAllSoldierPopulation()* 10 < targetCityInfo.GetRampartSpace() / 5)
                {
                    // The configured text itself is the format string. It is filled with the
                    // defending city's name and coordinates for the attacker, and with the
                    // attacking city's for the defender.
                    attReportData += string.Format("\n<Result Value=\"100\">" + StringConfig.Instance.GetString("196") + "</Result>",
                                                   FengShenNetwork.Instance.ConvertXmlSpecialChar(targetCityInfo.CityName), targetCityInfo.Position.X, targetCityInfo.Position.Y);
                    defReportData += string.Format("\n<Result Value=\"101\">" + StringConfig.Instance.GetString("197") + "</Result>",
                                                   FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.City.Position.X, army.City.Position.Y);
                    army.Status = EnumArmyStatus.Return;
                    army.TaskStartTime = army.ArriveTime;
                    army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                }
                else if (targetCityInfo != null && targetField.HasBuildCity && targetCityInfo.Endurance != 0
                         && army.GetAllSoldierPopulation() * 10 >= targetCityInfo.GetRampartSpace() / 5
                         && army.GetAllSoldierPopulation() * 10 < targetCityInfo.GetRampartSpace())
                {
                    attReportData += string.Format("\n<Result Value=\"102\">" + StringConfig.Instance.GetString("196") + "</Result>",
                                                   FengShenNetwork.Instance.ConvertXmlSpecialChar(targetCityInfo.CityName), targetCityInfo.Position.X, targetCityInfo.Position.Y);
                    defReportData += string.Format("\n<Result Value=\"103\">" + StringConfig.Instance.GetString("197") + "</Result>",
                                                   FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.City.Position.X, army.City.Position.Y);
                    army.Status = EnumArmyStatus.Return;
                    army.TaskStartTime = army.ArriveTime;
                    army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                }
                else
                {
                    // An existing fight at the target position sends the army back. The travel
                    // span comes from the overload that also takes the encampment time span, and
                    // the method later returns right after filing reports.
                    isExistFight = ArmyManager.Instance.IsExistFight(army.TargetPos);
                    ArrayList tArmyList = new ArrayList();
                    if (isExistFight)
                    {
                        army.Status = EnumArmyStatus.Return;
                        army.TaskStartTime = army.ArriveTime;
                        army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army.City, army.TargetPos, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos,
                                                         army.GeneralLeadList), army.EncampmentTimeSpend);
                        attReportData = attReportData + "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("2128") + "</Result>";
                        defReportData = defReportData + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("2129") + "</Result>";
                    }
                    else if (!targetField.HasBuildCity)
                    {
                        // For a field without a city, stationed armies are loaded only when there
                        // is no adventure field data or the adventure field still has population.
                        // Otherwise the list stays empty and the field counts as unopposed.
                        if (targetAdvField == null || targetAdvField.CurrTotalPopulation > 0)
                            tArmyList = ArmyManager.Instance.GetFieldResidenceArmyList(targetField.MapPos);
                        // No stationed army means an unopposed plunder with FightResult 1, Value 1
                        // for the attacker and Value 2 for the defender.
                        if (tArmyList.Count == 0)
                        {
                            isPlunder = true;
                            army.FightResult = 1;
                            attReportData = attReportData + "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("198") + "</Result>";
                            defReportData = defReportData + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("199") + "</Result>";
                            army.Status = EnumArmyStatus.Return;
                            army.TaskStartTime = army.ArriveTime;
                            army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                        }
                        else
                        {
                            // Only the first stationed army is considered. If it belongs to the
                            // attacker's own user, FightResult 3 sends the army back; any other
                            // owner leaves targetArmy set and the army not returning, which leads
                            // to the fight branch.
                            targetArmy = (ArmyInfo)tArmyList[0];
                            if (targetArmy != null && targetArmy.City != null && targetArmy.City.Emperor.UserID == army.City.Emperor.UserID)
                            {
                                army.FightResult = 3;
                                attReportData = attReportData + "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("200") + "</Result>";
                                defReportData = defReportData + "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("201") + "</Result>";
                                army.Status = EnumArmyStatus.Return;
                                army.TaskStartTime = army.ArriveTime;
                                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                            }
                        }
                    }
                    else if (targetCityInfo != null)
                    {
                        // When no dedicated defender army can be produced, this flag makes the
                        // city fall back to the armies stationed in it.
                        bool isLoadResidenceArmy = false;
                        // Only a city with State 0 can field a dedicated defender; any other state
                        // goes straight to the stationed armies.
                        if (targetCityInfo.State == 0)
                        {
                            // An NPC-owned city with a positive CityType builds its own army
                            // through BuildFamousCityArmy and uses no defence tactics. A null
                            // result falls back to stationed armies.
                            if (targetCityInfo.CityType > 0 && targetEmperor.IsNPC)
                            {
                                defTInfo = null;
                                targetArmy = targetCityInfo.BuildFamousCityArmy();
                                if (targetArmy == null)
                                    isLoadResidenceArmy = true;
                            }
                            else
                            {
                                // Stationed armies are loaded first, so the fallback below can
                                // reuse the list without a second lookup when it is non-empty.
                                tArmyList = ArmyManager.Instance.GetCityResidenceArmyList(targetCityInfo);
                                // Tactics slot 0 holds the city's defence setup. The
                                // GoWarWithSoldier flag is set before the tactics object goes to
                                // AutoSupplyGeneralLeadSoldier, and the overload without tactics
                                // runs when none is configured.
                                defTInfo = targetCityInfo.GetDefenceTactics(0);
                                if (defTInfo != null)
                                {
                                    defTInfo.GoWarWithSoldier = true;
                                }
                                if (defTInfo != null)
                                    AutoSupplyGeneralLeadSoldier(targetCityInfo, defTInfo);
                                else
                                    AutoSupplyGeneralLeadSoldier(targetCityInfo);
                                // Only STDefence tactics produce a defence army. The city guard
                                // and idle city generals are taken when they lead a soldier type
                                // with a positive count and their name matches one of the five
                                // General slots; the guard is added first.
                                if (defTInfo != null && defTInfo.TacticsType == (int)(EnumSoldierTactics.STDefence))
                                {
                                    GeneralInfo cityGuard = targetCityInfo.GetCityGuard();
                                    if (cityGuard != null && cityGuard.LeadSoldier != null && cityGuard.LeadSoldierNum > 0)
                                    {
                                        if (defTInfo.General1 == cityGuard.Name || defTInfo.General2 == cityGuard.Name || defTInfo.General3 == cityGuard.Name ||
                                            defTInfo.General4 == cityGuard.Name || defTInfo.General5 == cityGuard.Name)
                                            leadSoldierGeneralList.Add(cityGuard);
                                    }
                                    // City generals that are not Idle are skipped, while the city
                                    // guard above is taken whatever its state.
                                    foreach (GeneralInfo general in targetCityInfo.GeneralList.Values)
                                    {
                                        if (general.State == EnumGeneralStatus.Idle && general.LeadSoldier != null && general.LeadSoldierNum > 0)
                                        {
                                            if (defTInfo.General1 == general.Name || defTInfo.General2 == general.Name || defTInfo.General3 == general.Name ||
                                                defTInfo.General4 == general.Name || defTInfo.General5 == general.Name)
                                                leadSoldierGeneralList.Add(general);
                                        }
                                    }
                                    targetArmy = CreateCityDefenceArmy(targetCityInfo, defTInfo, leadSoldierGeneralList);
                                    // An army that cannot be created or registered with
                                    // ArmyManager is dropped, and the city falls back to its
                                    // stationed armies.
                                    if (targetArmy == null || !ArmyManager.Instance.AddArmy(targetArmy))
                                    {
                                        targetArmy = null;
                                        isLoadResidenceArmy = true;
                                    }
                                }
                                else
                                    isLoadResidenceArmy = true;
                            }
                        }
                        else
                            isLoadResidenceArmy = true;
                        if (isLoadResidenceArmy)
                        {
                            // The list loaded earlier is reused when non-empty; otherwise it is
                            // loaded now, as on the NPC path, which never loaded it.
                            if (tArmyList.Count == 0)
                                tArmyList = ArmyManager.Instance.GetCityResidenceArmyList(targetCityInfo);
                            // No stationed army lets the attacker plunder the city with
                            // FightResult 1. Morale and complaint are adjusted with clamps at 0
                            // and 100 and recorded as a Complain element in both reports.
                            if (tArmyList.Count == 0)
                            {
                                isPlunder = true;
                                army.FightResult = 1;
                                int addRepuATK = 0;
                                army.City.Emperor.Reputation += addRepuATK;
                                int addRepuDEF = 0;
                                targetEmperor.Reputation += addRepuDEF;
                                if (targetEmperor.Reputation < 0)
                                    targetEmperor.Reputation = 0;
                                // count holds the old morale, the old complaint, the configured
                                // morale loss, the configured complaint gain, the new morale and
                                // the new complaint. The deltas are the configured values, not the
                                // clamped change: morale 10 with a loss of 15 ends at 0 while
                                // DelMorale still shows 15, and complaint 95 with a gain of 10
                                // ends at 100.
                                int[] count = new int[6];
                                count[0] = (int)targetCityInfo.BaseInfo.Morale;
                                count[1] = (int)targetCityInfo.BaseInfo.Complain;
                                targetCityInfo.BaseInfo.Morale -= ConfigInfo.Instance.RobDelMorale;
                                if (targetCityInfo.BaseInfo.Morale < 0)
                                    targetCityInfo.BaseInfo.Morale = 0;
                                count[2] = ConfigInfo.Instance.RobDelMorale;
                                targetCityInfo.BaseInfo.Complain += ConfigInfo.Instance.RobAddComplain;
                                if (targetCityInfo.BaseInfo.Complain > 100)
                                    targetCityInfo.BaseInfo.Complain = 100;
                                count[3] = ConfigInfo.Instance.RobAddComplain;
                                count[4] = (int)targetCityInfo.BaseInfo.Morale;
                                count[5] = (int)targetCityInfo.BaseInfo.Complain;
                                string complainStr = string.Format("\n<Complain OldMorale=\"{0}\" OldComplain=\"{1}\" DelMorale=\"{2}\" AddComplain=\"{3}\" NewMorale=\"{4}\" NewComplain=\"{5}\"/>",
                                                               count[0], count[1], count[2], count[3], count[4], count[5]);
                                attReportData += complainStr;
                                defReportData += complainStr;
                                // CalcRobbedResource returns the text appended to the attacker's
                                // Value 1 result. The army's TakeResourceList is read further
                                // down, after this call.
                                string tempResourceDataATK = CalcRobbedResource(army);
                                army.Status = EnumArmyStatus.Return;
                                army.TaskStartTime = army.ArriveTime;
                                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                                if (!isExistFight)
                                {
                                    attReportData += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("202") + FengShenNetwork.Instance.ConvertXmlSpecialChar(tempResourceDataATK) + "</Result>";
                                    defReportData += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("203") + "</Result>";
                                }
                                string tempLeadGeneralListATK = "";
                                string tempLossGeneralListATK = "";
                                // Each general lead becomes one Item. LeadNum is the remaining
                                // count plus losses (80 left and 20 lost gives 100), and LeftNum
                                // is the remaining count. The format indices are not in argument
                                // order, so adding an attribute means matching both the
                                // placeholder and the argument position.
                                foreach (ArmyGeneralLeadInfo general in army.GeneralLeadList.Values)
                                {
                                    tempLossGeneralListATK += string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                                                                      general.General.Name,
                                                                      FengShenNetwork.Instance.ConvertXmlSpecialChar(general.General.ShowName),
                                                                      general.ExpectLeadSoldier.SoldierID,
                                                                      general.ExpectLeadSoldier.Name,
                                                                      general.Num + general.LossNum,
                                                                      general.LossNum,
                                                                      general.InjuredRate,
                                                                      general.InjuredNum,
                                                                      general.Num,
                                                                      general.General.CurrExp-general.General.CurrExp,
                                                                      general.General.Level,
                                                                      general.General.Icon,                 
                                                                      general.OrderID,
                                                                      general.General.Gender
                                                                      );
                                }
                                tempLeadGeneralListATK = "\n<General>" + tempLossGeneralListATK + "\n</General>";
                                string tempGotResourceDataATK = "";
                                // Each taken resource becomes an Item with its numeric ID, a name
                                // and an integer amount. Gold takes its name from string config
                                // and every other ID from ResourceInfoManager; the Resource
                                // wrapper is added only when at least one Item exists.
                                if (army.TakeResourceList != null)
                                {
                                    foreach (EnumNamed resourceID in army.TakeResourceList.Keys)
                                    {
                                        string resourceName;
                                        if (resourceID == EnumNamed.Gold)
                                            resourceName = StringConfig.Instance.GetString("154");
                                        else
                                        {
                                            ResourceInfo resourceInfo = ResourceInfoManager.Instance.GetResourceInfo(resourceID);
                                            resourceName = resourceInfo.ResourceName;
                                        }
                                        tempGotResourceDataATK += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Num=\"{2}\"/>",
                                                                            ((int)resourceID).ToString(), resourceName, (int)army.TakeResourceList[resourceID]);
                                    }
                                    if (tempGotResourceDataATK != "")
                                        tempGotResourceDataATK = "\n<Resource>" + tempGotResourceDataATK + "</Resource>";
                                }
                                // The Attacker and Defencer sections are appended to both reports
                                // in the same order. The Defencer result is fixed at 2, and its
                                // name, icon and gender fall back to empty, 0 and 0 when there is
                                // no target emperor.
                                string attActTaskRepData = string.Format("\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
                                                                          army.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.Emperor.EmperorName), addRepuATK,
                                                                          army.City.Emperor.Icon, army.City.Emperor.Gender);
                                string tempSourceDataATK = attActTaskRepData + tempGotResourceDataATK + tempLeadGeneralListATK + "\n</Attacker>";
                                string tempSourceDataDEF = "";
                                string defActTaskRepData = string.Format("\n<Defencer Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">", 
                                                                          2, FengShenNetwork.Instance.ConvertXmlSpecialChar(targetEmperor != null ? targetEmperor.EmperorName : ""), addRepuDEF,
                                                                          targetEmperor != null ? targetEmperor.Icon : 0, targetEmperor != null ? targetEmperor.Gender : 0);
                                tempSourceDataDEF = defActTaskRepData + "\n</Defencer>";
                                attReportData = attReportData + tempSourceDataATK + tempSourceDataDEF;
                                defReportData = defReportData + tempSourceDataATK + tempSourceDataDEF;
                                // For a player-owned city, each unopposed plunder costs 2
                                // endurance, floored at 0: 5 becomes 3 and 1 becomes 0. The city
                                // is then queued for an asynchronous save with
                                // OnSaveCityInfoFinish as callback, and the owner's client is
                                // refreshed.
                                if (!targetEmperor.IsNPC)
                                {
                                    if (targetCityInfo.Endurance > 1)
                                    {
                                        targetCityInfo.Endurance -= 2;
                                    }
                                    else
                                    {
                                        targetCityInfo.Endurance = 0;
                                    }
                                    ArrayList saveDBAccessList = new ArrayList();
                                    DbAccessItem saveDBAccessItem = DbAccessItemGen.Instance.GenSaveCityInfoItem(
                                        targetCityInfo, new DbAccessItem.OnFinishAsync(OnSaveCityInfoFinish), new object[1] { targetCityInfo }, true
                                    );
                                    saveDBAccessList.Add(saveDBAccessItem);
                                    // The save list holds this single item and goes to the main
                                    // database queue; the callback receives the city as its only
                                    // parameter.
                                    DbAccessPool.MainDbAccess.Push(saveDBAccessList);
                                    PlayerInfo targetPlayer = PlayerManager.Instance.GetPlayer(targetEmperor.UserID);
                                    targetCityInfo.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(targetPlayer, targetCityInfo);
                                }
                            }
                            else
                            {
                                // As on open fields, only the first stationed city army is
                                // considered. An army of the attacker's own user sends the army
                                // back with FightResult 3, and any other owner leads to the fight.
                                targetArmy = (ArmyInfo)tArmyList[0];
                                if (targetArmy != null && targetArmy.City != null && targetArmy.City.Emperor.UserID == army.City.Emperor.UserID)
                                {
                                    army.FightResult = 3;
                                    attReportData = attReportData + "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("204") + "</Result>";
                                    defReportData = defReportData + "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("205") + "</Result>";
                                    army.Status = EnumArmyStatus.Return;
                                    army.TaskStartTime = army.ArriveTime;
                                    army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                                }
                            }
                        }
                    }
                    else
                    {
                        // A city field whose city could not be loaded sends the army back with
                        // Value 2 for the attacker and clears the defender text.
                        attReportData = attReportData + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("206") + "</Result>";
                        defReportData = "";
                        army.Status = EnumArmyStatus.Return;
                        army.TaskStartTime = army.ArriveTime;
                        army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                    }
                }
            }
            // Both reports get their root elements only now, after every branch has appended its
            // parts.
            attReportData = "<RobReport>" + attReportData + "\n</RobReport>";
            defReportData = "<RobDefenceReport>" + defReportData + "\n</RobDefenceReport>";
            // Every non-fighting outcome ends here. The army is saved asynchronously with
            // OnSaveArmyRobArriaveFinish and itself as the only callback parameter, its return
            // timer is armed, and both sides' clients receive the army and refreshed emperor and
            // city data.
            if (army.Status == EnumArmyStatus.Return)
            {
                ArrayList saveDBAccessList = new ArrayList();
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(saveDBAccessList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyRobArriaveFinish), new object[1] { army }, true);
                DbAccessPool.MainDbAccess.Push(saveDBAccessList);
                AddArmyReturnTimer(army, false);
                ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);
                ArmyManager.Instance.SendArmyInformation(targetEmperor, army);
                RefreshEmperorAndCityInfoAfterFightToClient(targetEmperor, targetCityInfo);
                // Plunder is recorded as an operation for the attacker, keyed by city type for a
                // city or by field level for a plain field. Plundering an adventure field records
                // nothing.
                if (isPlunder)
                {
                    if (targetField.HasBuildCity)
                        OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "PlunderCity-" + targetField.CityType.ToString(), "Plunder", "");
                    else if(targetAdvField == null)
                        OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "PlunderField-" + targetField.Level.ToString(), "Plunder", "");
                }
                // With a target emperor and a non-empty attacker league, the target's UserID is
                // passed as an extra argument and the target is named by city or by field type
                // with its formatted level. Otherwise the adventure field name is also considered.
                if (targetEmperor != null && army.City.Emperor.League != "")
                    Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1",
                                                        StringConfig.Instance.GetString("207"), army.City.CityName,
                                                        army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                                                        targetField.HasBuildCity && targetCityInfo != null ? targetCityInfo.CityName : 
                                                        targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level, StringConfig.Instance.GetString("4018")),
                                                        army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(),
                                                        attReportData, targetEmperor.UserID);
                else
                    Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1",
                                                        StringConfig.Instance.GetString("207"), army.City.CityName,
                                                        army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                                                        targetField.HasBuildCity && targetCityInfo != null ? targetCityInfo.CityName : 
                                                        (targetAdvField != null ? targetAdvField.AdvFieldName : targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level, StringConfig.Instance.GetString("4018"))),
                                                        army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(),
                                                        attReportData);
                // Defender reports go only to non-NPC target emperors and name the target by city
                // or by field type with level. The attacker's UserID is passed along when the
                // defender has a league.
                if (targetEmperor != null && !targetEmperor.IsNPC && defReportData != "")
                {
                    if (targetEmperor.League != "")
                        Singleton<ReportTable>.Instance.AddReport(targetEmperor.UserID, "1",
                                              StringConfig.Instance.GetString("208"), army.City.CityName,
                                              army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                                              targetField.HasBuildCity && targetCityInfo != null ? targetCityInfo.CityName : 
                                               targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level, StringConfig.Instance.GetString("4018")),
                                              army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(),
                                              defReportData, army.City.Emperor.UserID);
                    else
                        Singleton<ReportTable>.Instance.AddReport(targetEmperor.UserID, "1",
                                              StringConfig.Instance.GetString("208"), army.City.CityName,
                                              army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                                              targetField.HasBuildCity && targetCityInfo != null ? targetCityInfo.CityName : 
                                              targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level, StringConfig.Instance.GetString("4018")),
                                              army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(),
                                              defReportData);
                }
                // A fight already running at the target means OtherArmyArriave is not called for
                // this army.
                if (isExistFight)
                    return;
            }
            else if (targetArmy == null)
            {
                // A non-returning army without a defender only logs here and then continues to
                // OtherArmyArriave below.
                SvLogger.Debug("ArmyRobArriave NoTargetArmy: ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", army.ArmyID,
                               army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y);
            }
            else
            {
                // For the fight, the attacker's previous status is kept in LastStatus and its work
                // start becomes the arrival time. All generals on both sides are set to Fight.
                army.LastStatus = army.Status;
                army.Status = EnumArmyStatus.Fight;
                army.WorkStartTime = army.ArriveTime;
                foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
                    generalLead.General.State = EnumGeneralStatus.Fight;
                targetArmy.LastStatus = targetArmy.Status;
                targetArmy.Status = EnumArmyStatus.Fight;
                // A defender busy with a task keeps its previous work start and end in the
                // _SaveBeforeFight fields; an idle defender saves nothing.
                if (targetArmy.Task != EnumArmyTask.Idle)
                {
                    targetArmy._SaveBeforeFightstart = targetArmy.WorkStartTime;
                    targetArmy._SaveBeforeFightend = targetArmy.WorkEndTime;
                }
                targetArmy.WorkStartTime = targetArmy.WorkStartTime;
                foreach (ArmyGeneralLeadInfo generalLead in targetArmy.GeneralLeadList.Values)
                    generalLead.General.State = EnumGeneralStatus.Fight;
                // The attacker is the active side. The defender is InactiveFigth when idle and
                // NieUnactiveFigth otherwise, and each army points to the other through
                // AdverseArmy.
                army.FigthType = (int)EnumFightRelationType.ActiveFigth;
                army.AdverseArmy = targetArmy;
                targetArmy.FigthType = (int)(targetArmy.Task == EnumArmyTask.Idle ? EnumFightRelationType.InactiveFigth : EnumFightRelationType.NieUnactiveFigth);
                targetArmy.AdverseArmy = army;
                // Both armies are sent to the target field's owner. When the defending army's city
                // belongs to another emperor, or the field has no owner, that emperor also
                // receives both armies, with the extra false argument.
                ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                ArmyManager.Instance.SendArmyInformation(targetEmperor, army);
                ArmyManager.Instance.SendArmyInformation(targetEmperor, targetArmy);
                if (targetArmy != null && targetArmy.City != null && (targetEmperor == null || targetArmy.City.Emperor.UserID != targetEmperor.UserID))
                {
                    ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, army, false);
                    ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, targetArmy, false);
                }
                SvLogger.Debug("ArmyRobFight Go : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, TargetArmyID = {5}, TargetArmyTask = {6}.", army.ArmyID,
                               army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, targetArmy.ArmyID, targetArmy.Task);
                // Both armies are prepared before FightManager.InitFight, which gets user ID 0 for
                // a defender without a city. The return then skips OtherArmyArriave.
                InitArmyBeforeFight(army);
                InitArmyBeforeFight(targetArmy);
                Singleton<FightManager>.Instance.InitFight(army.City.Emperor.UserID, army, targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0, targetArmy);
                return;
            }

            // Reached by returning armies outside an existing fight and by the no-defender case,
            // using the arrival time computed at the start.
            OtherArmyArriave(army, army.TargetPos, arriveTime);
        }
    }
}
