/*
 * Handles a scouting army's arrival at its map target. It resolves the target field and its owner,
 * city and adventure field, then checks whether the mission may go ahead. It weighs a defender
 * count from signal fire data against an attacker base from the scout's home barrack, and rolls up
 * to three independent report sections whose content depends on whether the target is a strong
 * point, a city or an open field. The sections are joined into an XML SpyReport. If any section
 * succeeded, or the mission was blocked, the scout is saved and sent home on a return timer.
 * Otherwise it is removed, its barrack loss counter is raised and a human defender is notified.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using ServerUtility;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// This timer callback runs when a scouting army reaches its target. It rolls a separate
        /// detection chance for each report section, builds an XML report, then either returns or
        /// disbands the scout and files the reports.
        /// </summary>
        public void ArmySpyArriave(int times, long elapsed, long TimerID, object param)
        {
            // The timer parameter must be an object array whose first element is the scouting
            // ArmyInfo.
            object[] objs = (object[])param;
            // objs[0] is cast without a type check, so any other object in that slot throws an
            // InvalidCastException before any army state is changed.
            ArmyInfo army = (ArmyInfo)objs[0];
            // The field at the target position is used throughout without a null check, so a field
            // entry for TargetPos is a precondition of this callback.
            MapFieldInfo targetField = MapManager.Instance.GetField(army.TargetPos);
            // advField is null for ordinary fields. When present, it supplies a display name and
            // adds its SignalFireLevel to the defender count.
            AdvFieldInfo advField = AdvFieldManager.Instance.GetAdvFieldInfo(army.TargetPos);
            // When no emperor is found for the field's OwnerID, targetEmperor is null. That skips
            // the stealth check and leaves targetCity null.
            EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
            // targetCity stays null unless the owner has a city with the field's CityID. Many
            // steps below use it to choose between city and field behaviour.
            PlayerCityInfo targetCity = null;
            if (targetEmperor != null)
                targetCity = targetEmperor.GetCity(targetField.CityID);
            // The sender's name, city and target coordinates are logged at debug level before any
            // army state is changed.
            SvLogger.Debug("ArmySpyArriave : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y);
            // The task timer has fired, so it is cleared before a new return timer may be set.
            army.TaskTimerID = -1;
            // ArriveTime is recomputed from TaskStartTime and TaskTimeSpend rather than read from
            // the clock. The return trip below starts from this value.
            army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

            // text is the shared Intro element. TargetName takes the first that applies: the city
            // name when the field has a city and targetCity was found, then the strong point name,
            // then the adventure field name, then the field type name. TargetLevel is -1 for city
            // fields and the field level otherwise, and Task is the numeric army task. Only the
            // two names pass through ConvertXmlSpecialChar.
            string text = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" TargetLevel=\"{6}\" Task=\"{7}\"/>",
                FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName),
                army.MapPos.X, army.MapPos.Y, FengShenNetwork.Instance.ConvertXmlSpecialChar(
                ((targetField.HasBuildCity && targetCity != null) ? targetCity.CityName : targetField.PointID>0?targetField.PointName:((advField!=null)?advField.AdvFieldName:targetField.FieldTypeName))),
                army.TargetPos.X, army.TargetPos.Y, targetField.HasBuildCity ? -1 : targetField.Level, (int)army.Task);
            // text2 grows into the sender's report. text keeps only the Intro element, so the
            // defender's notice can reuse it without the sender's findings.
            string text2 = text;
            // result ends as 0 when every section failed or was skipped, or as the count of
            // successful sections (1 to 3). It is set to 2 when the mission is blocked. Only 0
            // leads to the scout's loss.
            int result = 0;
            // The check is called with true for this scouting mission. A non-zero ErrCode blocks
            // all rolls, and its ErrMsg is shown in the sender's report.
            ErrInfo err = ArmyManager.Instance.CheckArmyGoWarTarget(army, true);
            //判断是否开启了太上老君的天机星图
            bool starEmperorTrick=false;
            // The stealth check runs only when the target field has an owner. If the scouting city
            // has theurgy effect 60 at level 1, the whole roll and reporting block is skipped and
            // the code takes the same branch as a failed target check.
            if (targetEmperor != null && army!=null && army.City != null)
            {
                // Effect 60 is looked up for the scouting city alone. Any value other than exactly
                // 1, including higher values, leaves the flag false.
                if (TheurgyManager.Instance.GetTheurgyEffect(60, army.City.CityID) == 1)
                {
                    starEmperorTrick = true;
                }
                else {
                    starEmperorTrick = false;   
                }
            }
            // A scouting attempt goes ahead only if CheckArmyGoWarTarget returned ErrCode 0 and
            // the stealth flag is off. Otherwise the report carries Result Value 2 with the error
            // text, and result is set to 2. That sends the scout home, not into the loss branch.
            if (err.ErrCode == 0 && starEmperorTrick==false)
            {
                // skirmisherCount is the defender's resistance and is subtracted from every
                // section's chance. It stays 0 for targets that have neither a found city nor an
                // adventure field.
                int skirmisherCount = 0;
                // Only a found target city contributes signal fire data. An owned field without a
                // matching city contributes nothing here.
                if (targetCity != null)
                {
                    // The signal fire is looked up among the defending city's managed buildings. A
                    // city without one adds nothing.
                    CityManageBuildInfo buildInfo = targetCity.GetManageBuild(EnumNamed.SignalFire);
                    if (buildInfo != null)
                    {
                        // The level data for the building's current level supplies SupperNumber,
                        // which becomes the base defence value.
                        ManageBuildLevelInfo levelInfo = (ManageBuildLevelInfo)buildInfo.BuildItem.GetLevelInfo(buildInfo.Level);
                        if (levelInfo != null)
                        {
                            // The defender's resistance comes from the signal fire building level
                            // data, plus the signal fire level of an adventure field.
                            skirmisherCount = levelInfo.SupperNumber;
                        }
                    }
                }
                // The adventure field bonus is added on top of any city signal fire value, so a
                // target that has both contributes both.
                if (advField != null)
                {
                    skirmisherCount += advField.SignalFireLevel;
                }
                if (army.City != null && army.City.Emperor != null && targetCity!=null)
                {
                    // Theurgy effect 59 raises the defender's count by a whole percentage, using
                    // integer division. For example, with a count of 7 and an effect of 30, the
                    // result is 7 + 7*30/100 = 7 + 2 = 9. This applies only when a target city
                    // exists, so advField-only targets never get the bonus.
                    skirmisherCount = skirmisherCount + skirmisherCount * TheurgyManager.Instance.GetTheurgyEffect(59, army.City.CityID, targetEmperor.UserID, targetCity.CityID)/100;
                }
                // skirmisherElimRate is the attacker's base percentage shared by every section,
                // before each section adds its own technology bonus.
                int skirmisherElimRate = 0;
                // The barrack is read from the scouting city, so the attacker's base depends on
                // the army's home city.
                CityManageBuildInfo buildInfo2 = army.City.GetManageBuild(EnumNamed.SkirmisherBarrack);
                if (buildInfo2 != null)
                {
                    // This uses the same level lookup as the signal fire, applied to the
                    // attacker's barrack.
                    ManageBuildLevelInfo levelInfo2 = (ManageBuildLevelInfo)buildInfo2.BuildItem.GetLevelInfo(buildInfo2.Level);
                    if (levelInfo2 != null)
                    {
                        // The attacker's base chance comes from the skirmisher barrack level data.
                        // It is 0 if the attacker has no such building.
                        skirmisherElimRate = levelInfo2.SupperNumber;
                    }
                }

                // One shared generator supplies every roll. Each section that passes the percent
                // check draws exactly one value from it.
                Random rdm = FengShenNetwork.Instance._rdm;
                // percent is recomputed before each section, so the success test and the 50
                // threshold for exact counts always use that section's own value.
                int percent = 0;
                // infoReport collects the joined section XML of whichever target branch runs. It
                // is appended after the Result line only when result is above zero.
                string infoReport = "";

                // Target kinds are checked in order: strong point first, then a city, then any
                // other field. A field with a PointID is treated as a point even if it also
                // reports HasBuildCity.
                if (targetField.PointID > 0)
                {
                    // martialReport ends in one of three forms: a filled Martial element, an empty
                    // success marker, or the failure marker added after the roll.
                    string martialReport = "";
                    // martialItemStr gathers Item elements for the point's troops. It is wrapped
                    // in a Soldier element only when non-empty.
                    string martialItemStr = "";

                    // A strong point reveals only martial information, so only one roll and one
                    // technology bonus apply to it.
                    EmperorTechnologyInfo technologyInfo = army.City.Emperor.GetTechnology(EnumNamed.ClairaudientTech);
                    // Each report section rolls on its own: percent = own barrack value + tech
                    // bonus - defender count. If percent is zero or below, the section cannot
                    // succeed, and no random number is drawn for it. For example, barrack 20 +
                    // tech 15 - defence 10 gives 25, so a roll of 1..25 out of 1..100 succeeds.
                    percent = skirmisherElimRate + ((technologyInfo != null) ? technologyInfo.GetAddNum(army.City, EnumNamed.None) : 0) - skirmisherCount;
                    if (percent > 0)
                    {
                        // Next(1, 101) returns 1..100 inclusive, so a percent of 100 or more
                        // always succeeds.
                        int randVal = rdm.Next(1, 101);
                        if (randVal <= percent)
                        {
                            // result counts the sections that succeeded. Any value above zero,
                            // even from a single section, decides that the scout survives and
                            // returns.
                            result++;
                            // When no strong point is found for the PointID, or it has no owner
                            // guild or chairman, the success still counts. martialItemStr then
                            // stays empty, which gives string 163.
                            StrongPointInfo strongPoint = StrongPointManager.Instance.GetStrongPointInfo(targetField.PointID);
                            if (strongPoint != null)
                            {
                                if (strongPoint.OwnerGuild != null)
                                {
                                    // The point's holder is resolved through the owner guild's
                                    // Chairman. That emperor's IsNPC flag decides which troop
                                    // source is read.
                                    EmperorInfo holder = EmperorManager.Instance.GetEmperor(strongPoint.OwnerGuild.Chairman);
                                    if (holder != null)
                                    {
                                        // Troops of an NPC-held point are summed per soldier type
                                        // across the point's held generals. A player guild's point
                                        // lists the guild's soldier pool instead.
                                        if (holder.IsNPC)
                                        {
                                            // Every soldier type in the soldier table is visited,
                                            // and one Item is emitted for each type whose summed
                                            // count is above zero. For example, two held generals
                                            // leading 300 and 200 of the same type give a single
                                            // Item with Count 500.
                                            Hashtable soldierList = SoldierInfoManager.Instance.GetSoldierList();
                                            foreach (SoldierInfo soldier in soldierList.Values)
                                            {
                                                int num = 0;
                                                // A held general whose LeadSoldier is missing, or
                                                // who leads another type, adds nothing to this
                                                // type's total.
                                                foreach (KeyValuePair<string, GeneralInfo> pair in strongPoint.HoldedGeneralList)
                                                {
                                                    if (pair.Value != null && pair.Value.LeadSoldier != null && pair.Value.LeadSoldier.SoldierID == soldier.SoldierID)
                                                        num += pair.Value.LeadSoldierNum;
                                                }
                                                if (num > 0)
                                                {
                                                    string strNum;
                                                    // At 50 percent or more the exact count is shown.
                                                    // Below that, GetSoldierBlearNum's text is shown
                                                    // instead. The same threshold is used in every count
                                                    // in this method.
                                                    if (percent >= 50)
                                                        strNum = num.ToString();
                                                    else
                                                        strNum = ArmyManager.Instance.GetSoldierBlearNum(num);
                                                    martialItemStr += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Count=\"{2}\"/>",
                                                        soldier.SoldierID, soldier.Name, strNum);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The result of GetGuildPointInfo is dereferenced
                                            // without a check, so this branch relies on an entry
                                            // existing for OwnerGuildID.
                                            Dictionary<int, GuildSoldierInfo> guildSoldierList = GuildPointManager.Instance.GetGuildPointInfo(strongPoint.OwnerGuildID).GetGuildSoldierList();
                                            // A null soldier list from the guild point yields no
                                            // Items. Entries without a SoldierItem, or with Num of
                                            // zero or less, are skipped.
                                            if (guildSoldierList != null)
                                            {
                                                foreach (KeyValuePair<int, GuildSoldierInfo> pair in guildSoldierList)
                                                {
                                                    if (pair.Value != null && pair.Value.SoldierItem != null && pair.Value.Num > 0)
                                                    {
                                                        string strNum;
                                                        if (percent >= 50)
                                                            strNum = pair.Value.Num.ToString();
                                                        else
                                                            strNum = ArmyManager.Instance.GetSoldierBlearNum(pair.Value.Num);
                                                        martialItemStr += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Count=\"{2}\"/>",
                                                            pair.Value.SoldierItem.SoldierID, pair.Value.SoldierItem.Name, strNum);
                                                    }
                                                }
                                            }
                                        }
                                        // The Soldier wrapper is added only when at least one Item
                                        // exists, so a troop scan that finds nothing still leads
                                        // to the 163 marker.
                                        if (martialItemStr != "")
                                            martialItemStr = "\n<Soldier>" + martialItemStr + "\n</Soldier>";
                                    }
                                }
                            }
                            // Three outcomes map to three strings. 162 means the roll succeeded
                            // and found items. 163 means it succeeded but found nothing. 164, set
                            // below, means no roll or a failed roll. The technology (150/151/152)
                            // and interior (159/160/161) sections follow the same pattern.
                            martialReport = martialItemStr;
                            if (martialReport != "")
                                martialReport = "\n<Martial Result=\"" + StringConfig.Instance.GetString("162") + "\">" + martialReport + "\n</Martial>";
                            else
                                martialReport = "\n<Martial Result=\"" + StringConfig.Instance.GetString("163") + "\"/>";
                        }
                    }
                    if (martialReport == "")
                        martialReport = "\n<Martial Result=\"" + StringConfig.Instance.GetString("164") + "\"/>";

                    // For a strong point, infoReport holds only this Martial element.
                    infoReport = martialReport;
                }
                else if (targetField.HasBuildCity)
                {
                    // technologyReport is the first of three city sections. Each is built the same
                    // way with its own roll, so a city report can mix successes and failures.
                    string technologyReport = "";
                    // FeelTech's GetAddNum, evaluated for the scouting city, is the bonus added to
                    // the shared base for this section. Without the technology, the bonus is 0.
                    EmperorTechnologyInfo technologyInfo = army.City.Emperor.GetTechnology(EnumNamed.FeelTech);
                    // For example, a base of 20 with no FeelTech against a defence of 25 gives -5.
                    // No number is drawn, and the section shows string 152.
                    percent = skirmisherElimRate + ((technologyInfo != null) ? technologyInfo.GetAddNum(army.City, EnumNamed.None) : 0) - skirmisherCount;
                    // Technology is revealed through FeelTech, interior through ClairvoyanceTech,
                    // and martial information through ClairaudientTech. Each adds its bonus on top
                    // of the shared base.
                    if (percent > 0)
                    {
                        int randVal = rdm.Next(1, 101);
                        if (randVal <= percent)
                        {
                            result++;
                            // This branch assumes a non-null targetCity and targetEmperor whenever
                            // HasBuildCity is true, because both are dereferenced without checks.
                            if (targetCity.Emperor.TechnologyList != null)
                            {
                                // Every technology the defending emperor owns is scanned, and
                                // those at level 0 are omitted.
                                foreach (EmperorTechnologyInfo technology in targetCity.Emperor.TechnologyList.Values)
                                {
                                    // The Level attribute comes from GetAvailableLevel for the
                                    // target city, not from the stored Level used in the filter.
                                    if (technology.Level > 0)
                                        technologyReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Level=\"{2}\"/>",
                                            (int)technology.TechnologyItem.NamedID, technology.TechnologyItem.TechnologyName, technology.GetAvailableLevel(targetCity));
                                }
                            }
                            if (technologyReport != "")
                                technologyReport = "\n<Technology Result=\"" + StringConfig.Instance.GetString("150") + "\">" + technologyReport + "\n</Technology>";
                            else
                                technologyReport = "\n<Technology Result=\"" + StringConfig.Instance.GetString("151") + "\"/>";
                        }
                    }
                    if (technologyReport == "")
                        technologyReport = "\n<Technology Result=\"" + StringConfig.Instance.GetString("152") + "\"/>";

                    // interiorReport is assembled from three parts in fixed order: resources,
                    // resource buildings and managed buildings.
                    string interiorReport = "";
                    string resourceReport = "";
                    string resourceBuildReport = "";
                    string manageBuildReport = "";
                    // technologyInfo is reused to hold ClairvoyanceTech, which supplies this
                    // section's bonus.
                    technologyInfo = army.City.Emperor.GetTechnology(EnumNamed.ClairvoyanceTech);
                    percent = skirmisherElimRate + ((technologyInfo != null) ? technologyInfo.GetAddNum(army.City, EnumNamed.None) : 0) - skirmisherCount;
                    if (percent > 0)
                    {
                        int randVal = rdm.Next(1, 101);
                        if (randVal <= percent)
                        {
                            result++;
                            // Resource values are brought up to the current time before they are
                            // read, so the report shows current stock rather than the last stored
                            // value.
                            targetEmperor.RegularityCalc(targetCity, FengShenNetwork.Instance.GetTime(0));
                            // Each resource with stock above zero becomes an Item. Its value is
                            // cast to int, which drops any fractional part.
                            if (targetCity.BaseInfo.ResourceList != null)
                            {
                                foreach (CityResourceInfo resource in targetCity.BaseInfo.ResourceList.Values)
                                {
                                    if (resource.Num > 0)
                                        resourceReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Value=\"{2}\"/>",
                                            (int)resource.ResourceItem.NamedID, resource.ResourceItem.ResourceName, (int)resource.Num);
                                }
                            }
                            // Population, gold and morale are truncated to int the same way. Each
                            // is listed only when the truncated value is above zero, under the
                            // names in strings 153, 154 and 155.
                            int res = (int)targetCity.BaseInfo.Population;
                            if (res > 0)
                                resourceReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Value=\"{2}\"/>",
                                    (int)EnumNamed.Population, StringConfig.Instance.GetString("153"), res);
                            res = (int)targetCity.BaseInfo.Gold;
                            if (res > 0)
                                resourceReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Value=\"{2}\"/>",
                                    (int)EnumNamed.Gold, StringConfig.Instance.GetString("154"), res);
                            res = (int)targetCity.BaseInfo.Morale;
                            if (res > 0)
                                resourceReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Value=\"{2}\"/>",
                                    (int)EnumNamed.Morale, StringConfig.Instance.GetString("155"), res);

                            // The Resource wrapper is always added, even when empty. This makes
                            // interiorReport non-empty, so a successful interior roll always
                            // produces string 159, never 160.
                            resourceReport = "\n<Resource>" + resourceReport + "\n</Resource>";

                            // The resource building catalogue supplies every building type to
                            // check. Only types with an available count above zero in the target
                            // city are listed.
                            Hashtable buildList = BuildItemInfoManager.Instance.GetResourceBuildList();
                            if (buildList != null)
                            {
                                foreach (BuildItemInfo buildInfo in buildList.Values)
                                {
                                    // availableNum is reported as Count. List is built separately
                                    // from the city's resource build entries whose level is above
                                    // 0.
                                    int availableNum = targetCity.GetResourceBuildAvailableNum(buildInfo.NamedID);
                                    // levelStr is reset for each building type, so levels of one
                                    // type never appear in another type's List.
                                    string levelStr = "";
                                    if (availableNum > 0)
                                    {
                                        // All of the city's resource build entries are scanned for
                                        // each type, matching on the building's NamedID.
                                        foreach (CityResourceBuildInfo cityBuild in targetCity.ResourceBuildList.Values)
                                        {
                                            if (cityBuild.Level > 0 && cityBuild.BuildItem.NamedID == buildInfo.NamedID)
                                            {
                                                levelStr += "," + cityBuild.Level.ToString();
                                            }
                                        }
                                        // The level list starts with a leading comma on each
                                        // level. MidStr(levelStr, 1) is applied to the joined
                                        // string, so a city with two level-3 farms and one level-5
                                        // gives ",3,3,5", which is emitted as List="3,3,5".
                                        resourceBuildReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Count=\"{2}\" List=\"{3}\"/>",
                                            (int)buildInfo.NamedID, buildInfo.BuildName, availableNum, HTBaseFunc.MidStr(levelStr, 1));
                                    }
                                }
                                // The ResourceBuild wrapper is added whenever the catalogue
                                // exists, even if no Item was produced.
                                resourceBuildReport = "\n<ResourceBuild>" + resourceBuildReport + "\n</ResourceBuild>";
                            }
                            // The official residence and ramparts are stored as single levels on
                            // BaseInfo rather than as build entries, so each is listed with Count
                            // 1.
                            if (targetCity.BaseInfo.OfficialLevel > 0)
                            {
                                manageBuildReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Count=\"{2}\" List=\"{3}\"/>",
                                    (int)EnumNamed.Official, StringConfig.Instance.GetString("156"), 1, targetCity.BaseInfo.OfficialLevel.ToString());
                            }
                            if (targetCity.BaseInfo.RampartLevel > 0)
                            {
                                manageBuildReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Count=\"{2}\" List=\"{3}\"/>",
                                    (int)EnumNamed.Ramparts, StringConfig.Instance.GetString("157"), 1, targetCity.BaseInfo.RampartLevel.ToString());
                            }
                            // The managed building catalogue is scanned the same way, using
                            // GetManageBuildAvailableNum and the city's ManageBuildList.
                            buildList = BuildItemInfoManager.Instance.GetManageBuildList();
                            if (buildList != null)
                            {
                                foreach (BuildItemInfo buildInfo in buildList.Values)
                                {
                                    int availableNum = targetCity.GetManageBuildAvailableNum(buildInfo.NamedID);
                                    string levelStr = "";
                                    if (availableNum > 0)
                                    {
                                        foreach (CityManageBuildInfo cityBuild in targetCity.ManageBuildList.Values)
                                        {
                                            if (cityBuild.Level > 0 && cityBuild.BuildItem.NamedID == buildInfo.NamedID)
                                            {
                                                levelStr += "," + cityBuild.Level.ToString();
                                            }
                                        }
                                        manageBuildReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Count=\"{2}\" List=\"{3}\"/>",
                                            (int)buildInfo.NamedID, buildInfo.BuildName, availableNum, HTBaseFunc.MidStr(levelStr, 1));
                                    }
                                }
                            }
                            // The ManageBuild wrapper is applied even when the catalogue is null,
                            // so this part is never empty.
                            manageBuildReport = "\n<ManageBuild>" + manageBuildReport + "\n</ManageBuild>";

                            // The three parts are joined in fixed order. The managed part always
                            // holds its wrapper, so the joined string is never empty here.
                            interiorReport = resourceReport + resourceBuildReport + manageBuildReport;
                            if (interiorReport != "")
                                interiorReport = "\n<Interior Result=\"" + StringConfig.Instance.GetString("159") + "\">" + interiorReport + "\n</Interior>";
                            else
                                interiorReport = "\n<Interior Result=\"" + StringConfig.Instance.GetString("160") + "\"/>";
                        }
                    }
                    if (interiorReport == "")
                        interiorReport = "\n<Interior Result=\"" + StringConfig.Instance.GetString("161") + "\"/>";

                    // The city's martial section combines defences, soldiers and generals under
                    // one Martial element.
                    string martialReport = "";
                    string defenceReport = "";
                    string soldierReport = "";
                    string generalReport = "";
                    // ClairaudientTech supplies this section's bonus, as it does for the martial
                    // section of points and open fields.
                    technologyInfo = army.City.Emperor.GetTechnology(EnumNamed.ClairaudientTech);
                    percent = skirmisherElimRate + ((technologyInfo != null) ? technologyInfo.GetAddNum(army.City, EnumNamed.None) : 0) - skirmisherCount;
                    if (percent > 0)
                    {
                        int randVal = rdm.Next(1, 101);
                        if (randVal <= percent)
                        {
                            result++;
                            // Every defence type in the catalogue is looked up among the city's
                            // held defences. Types the city does not hold are skipped, and a held
                            // entry is listed even when its Num is 0.
                            Hashtable defenceList = DefenceInfoManager.Instance.GetDefenceList();
                            if (defenceList != null)
                            {
                                foreach (DefenceInfo defence in defenceList.Values)
                                {
                                    CityDefenceInfo holdedDefence = targetCity.GetHoldedDefence(defence.DefenceID);
                                    if (holdedDefence != null)
                                    {
                                        string strNum;
                                        if (percent >= 50)
                                            strNum = holdedDefence.Num.ToString();
                                        else
                                            strNum = ArmyManager.Instance.GetSoldierBlearNum(holdedDefence.Num);
                                        defenceReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Count=\"{2}\"/>",
                                            holdedDefence.DefenceItem.DefenceID, holdedDefence.DefenceItem.Name, strNum);
                                    }
                                }
                                // The Defence wrapper is added whenever the catalogue exists. In
                                // that case martialReport is non-empty, and a success always
                                // yields string 162.
                                defenceReport = "\n<Defence>" + defenceReport + "\n</Defence>";
                            }
                            // An NPC city with CityType above 0 reports its configured famous
                            // generals. Every other city reports its own soldiers, generals and
                            // stationed armies.
                            if (targetCity.Emperor.IsNPC && targetCity.CityType > 0)
                            {
                                // A null FamousCityGeneralList produces no General element,
                                // leaving only the Defence part.
                                if (targetCity.FamousCityGeneralList != null)
                                {
                                    foreach (FamousCityGeneralInfo cityGeneral in targetCity.FamousCityGeneralList.Values)
                                    {
                                        // Famous generals are matched by name to their item data
                                        // and by LeadSoldierID to a soldier type. Entries missing
                                        // either, or leading no soldiers, are left out.
                                        FamousGeneralItemInfo general = GeneralManager.Instance.GetFamousGeneralItemInfo(cityGeneral.GeneralName);
                                        SoldierInfo leadSoldier = SoldierInfoManager.Instance.GetItem(cityGeneral.LeadSoldierID);
                                        if (general != null && leadSoldier != null && cityGeneral.LeadSoldierNum>0)
                                        {
                                            string strNum;
                                            if (percent >= 50)
                                                strNum = cityGeneral.LeadSoldierNum.ToString();
                                            else
                                                strNum = ArmyManager.Instance.GetSoldierBlearNum(cityGeneral.LeadSoldierNum);
                                            // Both ID and Name come from general.Name. Only the
                                            // Name attribute is XML-escaped.
                                            generalReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Level=\"{2}\" LeadSoldierID=\"{3}\" LeadSoldierName=\"{4}\" LeadSoldierNum=\"{5}\"/>",
                                                general.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(general.Name),
                                                general.Level, cityGeneral.LeadSoldierID, leadSoldier.Name, strNum);
                                        }
                                    }
                                }
                                // The famous-general branch produces no Soldier element, so only
                                // Defence and General can appear.
                                if (generalReport != "")
                                    generalReport = "\n<General>" + generalReport + "\n</General>";
                            }
                            else
                            {
                                // The stationed-army list is fetched once and walked twice: once
                                // per soldier type for the totals, and once for the list of
                                // generals.
                                ArrayList residenceArmyList = ArmyManager.Instance.GetCityResidenceArmyList(targetCity);

                                Hashtable soldierList = SoldierInfoManager.Instance.GetSoldierList();
                                foreach (SoldierInfo soldier in soldierList.Values)
                                {
                                    int num = 0;
                                    // The total per soldier type combines the city's own held
                                    // soldiers with those led by qualifying stationed armies.
                                    CitySoldierInfo holdedSoldier = targetCity.GetHoldedSoldier(soldier.SoldierID);
                                    // A city holding none of this type starts its total from 0.
                                    if (holdedSoldier != null)
                                        num = holdedSoldier.Num;

                                    // A null stationed-army list leaves each total at the city's
                                    // own held count.
                                    if (residenceArmyList != null)
                                    {
                                        foreach (ArmyInfo resArmy in residenceArmyList)
                                        {
                                            // A stationed army counts toward the defence when it
                                            // has no task, or when it is dispatched or occupying
                                            // and is currently in Residence status. Moving armies
                                            // are excluded.
                                            if (resArmy.Task == EnumArmyTask.None ||
                                                ((resArmy.Task == EnumArmyTask.Dispatch || resArmy.Task == EnumArmyTask.Occupy) &&
                                                resArmy.Status == EnumArmyStatus.Residence))
                                            {
                                                if (resArmy.GeneralLeadList != null)
                                                {
                                                    foreach (ArmyGeneralLeadInfo generalLead in resArmy.GeneralLeadList.Values)
                                                    {
                                                        // Each lead adds its Num to the type that its
                                                        // general's LeadSoldier matches. A general leading
                                                        // no soldier type adds to no total.
                                                        if (generalLead.General.LeadSoldier != null &&
                                                            generalLead.General.LeadSoldier.SoldierID == soldier.SoldierID)
                                                            num += generalLead.Num;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Types whose combined total is 0 are omitted.
                                    if (num > 0)
                                    {
                                        string strNum;
                                        if (percent >= 50)
                                            strNum = num.ToString();
                                        else
                                            strNum = ArmyManager.Instance.GetSoldierBlearNum(num);
                                        soldierReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Count=\"{2}\"/>",
                                            soldier.SoldierID, soldier.Name, strNum);
                                    }
                                }
                                // The Soldier wrapper appears only when some type has a positive
                                // total.
                                if (soldierReport != "")
                                    soldierReport = "\n<Soldier>" + soldierReport + "\n</Soldier>";

                                // City generals are listed before stationed-army generals within
                                // the General element.
                                if (targetCity.GeneralList != null)
                                {
                                    foreach (GeneralInfo general in targetCity.GeneralList.Values)
                                    {
                                        // Only generals that are idle or on city guard are listed.
                                        // Generals away with armies are counted through the
                                        // stationed armies loop below, or not at all.
                                        if (general.State == EnumGeneralStatus.Idle || general.State == EnumGeneralStatus.CityGuard)
                                        {
                                            string strNum;
                                            if (percent >= 50)
                                                strNum = general.LeadSoldierNum.ToString();
                                            else
                                                strNum = ArmyManager.Instance.GetSoldierBlearNum(general.LeadSoldierNum);
                                            // ID carries general.Name unescaped, while Name
                                            // carries the escaped ShowName. LeadSoldierID is 0 and
                                            // LeadSoldierName is empty when the general leads no
                                            // soldier type.
                                            generalReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Level=\"{2}\" LeadSoldierID=\"{3}\" LeadSoldierName=\"{4}\" LeadSoldierNum=\"{5}\"/>",
                                                general.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(general.ShowName),
                                                general.Level, ((general.LeadSoldier != null) ? general.LeadSoldier.SoldierID : 0),
                                                ((general.LeadSoldier != null) ? general.LeadSoldier.Name : ""), strNum);
                                        }
                                    }
                                }

                                // The second pass lists each lead in qualifying stationed armies
                                // whose general is present and whose Num is above zero. It uses
                                // the same task and status filter as the soldier totals.
                                if (residenceArmyList != null)
                                {
                                    foreach (ArmyInfo resArmy in residenceArmyList)
                                    {
                                        if (resArmy.Task == EnumArmyTask.None ||
                                            ((resArmy.Task == EnumArmyTask.Dispatch || resArmy.Task == EnumArmyTask.Occupy) &&
                                            resArmy.Status == EnumArmyStatus.Residence))
                                        {
                                            if (resArmy.GeneralLeadList != null)
                                            {
                                                foreach (ArmyGeneralLeadInfo generalLead in resArmy.GeneralLeadList.Values)
                                                {
                                                    if (generalLead.General != null && generalLead.Num > 0)
                                                    {
                                                        string strNum;
                                                        if (percent >= 50)
                                                            strNum = generalLead.Num.ToString();
                                                        else
                                                            strNum = ArmyManager.Instance.GetSoldierBlearNum(generalLead.Num);
                                                        generalReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Level=\"{2}\" LeadSoldierID=\"{3}\" LeadSoldierName=\"{4}\" LeadSoldierNum=\"{5}\"/>",
                                                            generalLead.General.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(generalLead.General.ShowName),
                                                            generalLead.General.Level, ((generalLead.General.LeadSoldier != null) ? generalLead.General.LeadSoldier.SoldierID : 0),
                                                            ((generalLead.General.LeadSoldier != null) ? generalLead.General.LeadSoldier.Name : ""), strNum);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The General wrapper is added only when at least one city or
                                // stationed-army general was listed.
                                if (generalReport != "")
                                    generalReport = "\n<General>" + generalReport + "\n</General>";
                            }
                            // Defence, Soldier and General parts are joined in that order. An
                            // empty join gives string 163.
                            martialReport = defenceReport + soldierReport + generalReport;
                            if (martialReport != "")
                                martialReport = "\n<Martial Result=\"" + StringConfig.Instance.GetString("162") + "\">" + martialReport + "\n</Martial>";
                            else
                                martialReport = "\n<Martial Result=\"" + StringConfig.Instance.GetString("163") + "\"/>";
                        }
                    }
                    if (martialReport == "")
                        martialReport = "\n<Martial Result=\"" + StringConfig.Instance.GetString("164") + "\"/>";

                    infoReport = technologyReport + interiorReport + martialReport;
                }
                else
                {
                    // technologyInfo is declared without a value because each later use assigns it
                    // first.
                    EmperorTechnologyInfo technologyInfo;
                    string technologyReport = "";
                    // For a field that is not a city and not a point, the technology roll only
                    // happens when the field's owner has a city matching CityID. It still counts
                    // toward result.
                    if (targetCity != null)
                    {
                        // FeelTech supplies this roll's bonus exactly as in the city branch.
                        technologyInfo = army.City.Emperor.GetTechnology(EnumNamed.FeelTech);
                        percent = skirmisherElimRate + ((technologyInfo != null) ? technologyInfo.GetAddNum(army.City, EnumNamed.None) : 0) - skirmisherCount;
                        if (percent > 0)
                        {
                            int randVal = rdm.Next(1, 101);
                            if (randVal <= percent)
                            {
                                result++;

                                if (targetCity.Emperor.TechnologyList != null)
                                {
                                    foreach (EmperorTechnologyInfo technology in targetCity.Emperor.TechnologyList.Values)
                                    {
                                        // On open fields, only this fixed set of military-related
                                        // technologies can be listed.
                                        if (technology.Level > 0 && (
                                            technology.TechnologyItem.NamedID == EnumNamed.TrainingTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.AttackTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.GeneralHabitusTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.GeneralStrainTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.ProtectTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.LeadSoldierTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.FeelTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.ClairvoyanceTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.ClairaudientTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.RackTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.CityProtectTech ||
                                            technology.TechnologyItem.NamedID == EnumNamed.GodmanTech))
                                            technologyReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Level=\"{2}\"/>",
                                                (int)technology.TechnologyItem.NamedID, technology.TechnologyItem.TechnologyName, technology.GetAvailableLevel(targetCity));
                                    }
                                    if (technologyReport != "")
                                        technologyReport = "\n<Technology Result=\"" + StringConfig.Instance.GetString("150") + "\">" + technologyReport + "\n</Technology>";
                                    else
                                        technologyReport = "\n<Technology Result=\"" + StringConfig.Instance.GetString("151") + "\"/>";
                                }
                            }
                        }
                        if (technologyReport == "")
                            technologyReport = "\n<Technology Result=\"" + StringConfig.Instance.GetString("152") + "\"/>";
                    }
                    // The technology text built above is cleared here. The combined report for an
                    // open field therefore carries only the martial section, while a successful
                    // technology roll has still raised result.
                    technologyReport = "";

                    // For an open field, martialReport joins only soldiers and generals. No
                    // Defence element is built here.
                    string martialReport = "";
                    string soldierReport = "";
                    string generalReport = "";
                    technologyInfo = army.City.Emperor.GetTechnology(EnumNamed.ClairaudientTech);
                    percent = skirmisherElimRate + ((technologyInfo != null) ? technologyInfo.GetAddNum(army.City, EnumNamed.None) : 0) - skirmisherCount;
                    if (percent > 0)
                    {
                        int randVal = rdm.Next(1, 101);
                        if (randVal <= percent)
                        {
                            result++;
                            // Armies are gathered by the target position rather than by city, so
                            // this section does not depend on targetCity.
                            ArrayList residenceArmyList = ArmyManager.Instance.GetFieldResidenceArmyList(army.TargetPos);
                            // A null list leaves both soldierReport and generalReport empty, so a
                            // successful roll then shows string 163.
                            if (residenceArmyList != null)
                            {
                                // Each soldier type's count is the sum over all qualifying armies
                                // on the field. No city-held stock is added here.
                                Hashtable soldierList = SoldierInfoManager.Instance.GetSoldierList();
                                foreach (SoldierInfo soldier in soldierList.Values)
                                {
                                    int num = 0;
                                    foreach (ArmyInfo resArmy in residenceArmyList)
                                    {
                                        // On open fields, armies in Gather status also count,
                                        // unlike in cities.
                                        if (resArmy.Task == EnumArmyTask.None ||
                                            ((resArmy.Task == EnumArmyTask.Dispatch || resArmy.Task == EnumArmyTask.Occupy) &&
                                            (resArmy.Status == EnumArmyStatus.Residence || resArmy.Status == EnumArmyStatus.Gather)))
                                        {
                                            if (resArmy.GeneralLeadList != null)
                                            {
                                                foreach (ArmyGeneralLeadInfo generalLead in resArmy.GeneralLeadList.Values)
                                                {
                                                    if (generalLead.General.LeadSoldier != null &&
                                                        generalLead.General.LeadSoldier.SoldierID == soldier.SoldierID)
                                                        num += generalLead.Num;
                                                }
                                            }
                                        }
                                    }

                                    if (num > 0)
                                    {
                                        string strNum;
                                        if (percent >= 50)
                                            strNum = num.ToString();
                                        else
                                            strNum = ArmyManager.Instance.GetSoldierBlearNum(num);
                                        soldierReport += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Count=\"{2}\"/>",
                                            soldier.SoldierID, soldier.Name, strNum);
                                    }
                                }
                                if (soldierReport != "")
                                    soldierReport = "\n<Soldier>" + soldierReport + "\n</Soldier>";
                            }
                            // The general pass applies the same task and status filter as the
                            // soldier totals above.
                            if (residenceArmyList != null)
                            {
                                foreach (ArmyInfo resArmy in residenceArmyList)
                                {
                                    if (resArmy.Task == EnumArmyTask.None ||
                                        ((resArmy.Task == EnumArmyTask.Dispatch || resArmy.Task == EnumArmyTask.Occupy) &&
                                        (resArmy.Status == EnumArmyStatus.Residence || resArmy.Status == EnumArmyStatus.Gather)))
                                    {
                                        if (resArmy.GeneralLeadList != null)
                                        {
                                            // Each army's leads are sorted in their own list, so
                                            // the ordering applies within one army, not across
                                            // armies.
                                            List<ArmyGeneralLeadInfo> generalLeadList = new List<ArmyGeneralLeadInfo>();
                                            foreach (ArmyGeneralLeadInfo generalLead in resArmy.GeneralLeadList.Values)
                                            {
                                                // This is an insertion sort into descending OrderID.
                                                // The new entry goes before the first existing entry
                                                // whose OrderID is lower. For example, OrderIDs 2,
                                                // 5, 3 produce the list 5, 3, 2.
                                                int orderIndex = 0;
                                                // The scan stops at the first entry with a lower
                                                // OrderID. Equal OrderIDs do not stop it, so a later
                                                // lead with the same OrderID lands after the earlier
                                                // one.
                                                for (int i = 0; i < generalLeadList.Count; i++)
                                                {
                                                    ArmyGeneralLeadInfo generalLead1 = generalLeadList[i];
                                                    if (generalLead1.OrderID < generalLead.OrderID)
                                                    {
                                                        break;
                                                    }
                                                    orderIndex++;
                                                }

                                                // When no lower entry was found, the new lead
                                                // belongs at the end and is appended.
                                                if (orderIndex >= generalLeadList.Count)
                                                {
                                                    generalLeadList.Add(generalLead);
                                                }
                                                else
                                                {
                                                    generalLeadList.Insert(orderIndex, generalLead);
                                                }
                                            }
                                            // Combined with the prepending below, one army's
                                            // generals appear in ascending OrderID. For example,
                                            // the sorted list 5, 3, 2 is emitted as 2, 3, 5.
                                            // Generals of later armies appear before those of
                                            // earlier armies.
                                            foreach (ArmyGeneralLeadInfo generalLead in generalLeadList)
                                            {
                                                string strNum;
                                                if (percent >= 50)
                                                    strNum = generalLead.Num.ToString();
                                                else
                                                    strNum = ArmyManager.Instance.GetSoldierBlearNum(generalLead.Num);
                                                // Each item is prepended, so the emitted order is
                                                // the reverse of the sorted list.
                                                generalReport = string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Level=\"{2}\" LeadSoldierID=\"{3}\" LeadSoldierName=\"{4}\" LeadSoldierNum=\"{5}\" OrderID = \"{6}\" />",
                                                    generalLead.General.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(generalLead.General.ShowName),
                                                    generalLead.General.Level, ((generalLead.General.LeadSoldier != null) ? generalLead.General.LeadSoldier.SoldierID : 0),
                                                    ((generalLead.General.LeadSoldier != null) ? generalLead.General.LeadSoldier.Name : ""), strNum, generalLead.OrderID)
                                                    + generalReport;
                                            }
                                        }
                                    }
                                }
                                if (generalReport != "")
                                    generalReport = "\n<General>" + generalReport + "\n</General>";
                            }

                            martialReport = soldierReport + generalReport;
                            if (martialReport != "")
                                martialReport = "\n<Martial Result=\"" + StringConfig.Instance.GetString("162") + "\">" + martialReport + "\n</Martial>";
                            else
                                martialReport = "\n<Martial Result=\"" + StringConfig.Instance.GetString("163") + "\"/>";
                        }
                    }
                    if (martialReport == "")
                        martialReport = "\n<Martial Result=\"" + StringConfig.Instance.GetString("164") + "\"/>";

                    infoReport = technologyReport + martialReport;
                }

                // When any section succeeded, string 171 is shown with the details, or 172 if
                // infoReport is empty. When all rolls failed, string 173 is shown with Result
                // Value 0.
                if (result > 0)
                {
                    if (infoReport != "")
                        text2 += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("171") + "</Result>" + infoReport;
                    else
                        text2 += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("172") + "</Result>";
                }
                else
                {
                    text2 += "\n<Result Value=\"0\">" + StringConfig.Instance.GetString("173") + "</Result>";
                }
            }
            else
            {
                // The blocked report uses string 174 with the target check's ErrMsg in
                // parentheses. When the stealth effect caused the block, that ErrMsg comes from an
                // ErrCode of 0.
                text2 += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("174") + "(" + err.ErrMsg + ")</Result>";
                result = 2;
            }

            // The same intro text, without result lines, is reused for the defender's report.
            text2 = "<SpyReport>" + text2 + "</SpyReport>";

            // result above zero covers at least one successful section and the blocked case. It is
            // 0 only when every roll failed or no section had a positive percent.
            if (result > 0)
            {
                //探报完毕
                army.Status = EnumArmyStatus.Return;
                // The return trip starts at the arrival time rather than at the current time, so
                // timing stays consistent if the timer fires late.
                army.TaskStartTime = army.ArriveTime;
                // The return time uses the configured spy speed and is converted to milliseconds
                // to find the arrival.
                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ConfigInfo.Instance.ArmySpySpeed);
                // Adding the time spend in milliseconds to TaskStartTime gives the arrival time at
                // home.
                army.ArriveTime = army.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend));
                // sqlList collects the statements produced for saving the army, so they reach the
                // database as one pushed batch.
                ArrayList sqlList = new ArrayList();
                // The save is queued into sqlList and pushed as a single batch. The return timer
                // is then armed without waiting for the database callback.
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(sqlList, army, OnSaveArmySpyArriave1Finish, new object[] { army });
                // The batch goes to the main database queue. OnSaveArmySpyArriave1Finish is the
                // callback registered for this save, with the army as its parameter.
                CommandItemInfo cmdInfo = DbAccessPool.MainDbAccess.Push(sqlList);
                // The return timer is added only after Status, TaskStartTime, TaskTimeSpend and
                // ArriveTime have been updated above.
                AddArmyReturnTimer(army, false);

                // The updated army is sent to the sending emperor through SendArmyInformation
                // before the operation is logged.
                ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                // Operation logging is keyed by target kind: city type, point, or field level.
                if (targetField.HasBuildCity)
                    OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "SpyCity-" + targetField.CityType.ToString(), "SpyCity", "");
                else if (targetField.PointID > 0)
                    OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "SpyPoint", "SpyPoint", "");
                else
                    OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "SpyField-" + targetField.Level.ToString(), "SpyField", "");
            }
            else
            {
                //探子阵亡
                army.Status = EnumArmyStatus.Disband;
                // On loss, the arrival time becomes now and the army record is removed. This
                // happens before DismissCityArmy releases the army in memory.
                army.ArriveTime = FengShenNetwork.Instance.GetTime(0);
                // The removal item is built with EnumGeneralStatus.Idle and
                // OnSaveArmySpyArriave2Finish as its callback, and the army is passed in the
                // callback parameters.
                DbAccessItem accessItem = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(army, EnumGeneralStatus.Idle, null, OnSaveArmySpyArriave2Finish, new object[] { army });
                CommandItemInfo cmdInfo = DbAccessPool.MainDbAccess.Push(accessItem);

                // DismissCityArmy releases the army in memory. The later steps still read
                // army.City and army.MapPos from the same object.
                ArmyManager.Instance.DismissCityArmy(army);

                // The loss counter lives on the sending city's scout barrack. A city without that
                // building keeps no count.
                CityManageBuildInfo buildInfo = army.City.GetManageBuild(EnumNamed.SkirmisherBarrack);
                if (buildInfo != null)
                {
                    // OperData on the scout barrack is used as a loss counter. Prefixing "0" turns
                    // an empty value into 0, so the first loss stores "1".
                    buildInfo.OperData = (HTBaseFunc.StringToInt32("0" + buildInfo.OperData) + 1).ToString();
                    // The new OperData value is saved with the city and building, and the same
                    // value is passed in the callback parameters.
                    accessItem = DbAccessItemGen.Instance.GenSaveManageBuildOperDataItem(army.City, buildInfo, OnSaveManageBuildOperDataFinish, new object[] { army.City, buildInfo, buildInfo.OperData });
                    cmdInfo = DbAccessPool.MainDbAccess.Push(accessItem);
                }

                // Only human defenders are told that a scout was caught. NPC owners get no report.
                if (targetCity != null && !targetCity.Emperor.IsNPC)
                {
                    // The defender's notice is the Intro text plus a Result line with string 175.
                    // None of the sender's findings are included.
                    string reportTitle = text + "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("175") + "</Result>\n";
                    reportTitle = "<SpyDefence>" + reportTitle + "</SpyDefence>";
                    // The defender's report is filed under string 176. The target name is the city
                    // name for a city field, otherwise the field type name with the level format,
                    // so point and adventure field names are not used here.
                    Game.Singleton<Game.ReportTable>.Instance.AddReport(targetCity.Emperor.UserID, "1",
                        StringConfig.Instance.GetString("176"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                        ((targetField.HasBuildCity && targetCity != null) ? targetCity.CityName : (targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level, StringConfig.Instance.GetString("4018")))),
                        army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), reportTitle);
                }

                // The disbanded army state is sent to the sending emperor, as in the return
                // branch.
                ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                // After a loss, client state is refreshed because the army and building data have
                // changed.
                RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);
            }

            // The sender always gets the full report, whether the scout returned, was lost, or was
            // blocked by the target check.
            Game.Singleton<Game.ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1",
                StringConfig.Instance.GetString("177"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                ((targetField.HasBuildCity && targetCity != null) ? targetCity.CityName : ((targetField.PointID > 0) ? targetField.PointName : ((advField != null) ? advField.AdvFieldName :
                targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level, StringConfig.Instance.GetString("4018"))))),
                army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), text2);
        }
    }
}
