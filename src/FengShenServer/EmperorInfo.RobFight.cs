/*
 * Settles a plunder fight after combat has already filled in each side's FightResult and each
 * general's LossNum, Num and KillList. It applies injuries, experience, loyalty loss, captures and
 * desertions, stamina and equipment wear, and reputation, then decides where each army goes next.
 * It also stops any gathering the defender was doing and rolls item drops. All of this runs in
 * memory first and is then saved as one queued database batch. After that the method grants the
 * drops, refreshes clients, and writes and sends the battle reports. If a further hostile garrison
 * remains at the target, the same method chains straight into a new fight against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
using FengShenProtocolServer;
using FengShenServer.Game;
using FengShenServer.InfoDefine;
using FengShenServer.Stat;
using MallCallback = FengShenProtocolServer.MallCallback;

namespace FengShenServer
{
    public partial class EmperorInfo
    {

        //抢夺战斗结束
        public void ArmyRobFightOver(ArmyInfo army, ArmyInfo targetArmy, string fightReport)
        {
            // The target field at army.TargetPos decides the rest. Its OwnerID gives the defending
            // emperor, its CityID gives the player city, and its position gives the AdvFieldInfo.
            // Any of emperor, playerCity and advField may be null, and later branches test each
            // one.
            MapFieldInfo field = MapManager.Instance.GetField(army.TargetPos);
            EmperorInfo emperor = EmperorManager.Instance.GetEmperor(field.OwnerID);
            AdvFieldInfo advField = AdvFieldManager.Instance.GetAdvFieldInfo(army.TargetPos);
            PlayerCityInfo playerCity = null;
            // An unowned field leaves playerCity null. That null later selects the field-name
            // report title and the Yield general state, and it skips the morale and complaint
            // update.
            if (emperor != null) playerCity = emperor.GetCity(field.CityID);

            // Both capture passes add to this list. Later code reads it to save the captures,
            // announce them in chat, list them in both reports and clear their LeadSoldier at the
            // very end.
            ArrayList captivedGeneralList = new ArrayList();
            // Both desertion passes add to this list. Later code reads it to release
            // unique-general flags, queue the fire-general saves and list the deserters in both
            // reports.
            ArrayList fleedGeneralList = new ArrayList();
            // These are declared up front because the report headers near the end print the
            // reputation each side finally received. That value is taken after GetLimitDealNum has
            // run.
            int getReputation = 0;
            int tarGetReputation = 0;

            #region 抢夺计算准备

            // The capture rolls and the drop rolls all draw from the network singleton's shared
            // Random.
            Random rdm = FengShenNetwork.Instance._rdm;
            // This single timestamp is used for WorkEndTime, stamina save time, the return timers,
            // the weekday drop check and the advanced-field restore hour.
            DateTime currTime = FengShenNetwork.Instance.GetTime(0);

            //记录战前经验
            Hashtable attOldExpList = new Hashtable();
            // Each general's CurrExp is snapshotted by Name before any experience is added, so the
            // report can print ExpAdd as current minus old. Hashtable.Add throws on a duplicate
            // key, so general names within one army must be distinct.
            foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
            {
                attOldExpList.Add(armyGeneralLead.General.Name, armyGeneralLead.General.CurrExp);
            }
            Hashtable defOldExpList = new Hashtable();
            // The defender's snapshot works the same way. The report loop later skips any
            // defending general whose name is missing from it.
            foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
            {
                defOldExpList.Add(armyGeneralLead.General.Name, armyGeneralLead.General.CurrExp);
            }

            // The attacker's statistics are split by whether the target field holds a player city.
            // Result 1 is recorded as a win, 3 as a draw and 2 as a loss. Any other FightResult
            // records nothing.
            if (field.HasBuildCity && playerCity != null)
            {
                switch (army.FightResult)
                {
                    case 1:
                        {
                            Singleton<GameStat>.Instance.LootCitiesWin(army.City.Emperor.UserID);
                        }
                        break;
                    case 3:
                        {
                            Singleton<GameStat>.Instance.LootCitiesDraw(army.City.Emperor.UserID);
                        }
                        break;
                    case 2:
                        {
                            Singleton<GameStat>.Instance.LootCitiesLose(army.City.Emperor.UserID);
                        }
                        break;
                }
            }
            else
            {
                switch (army.FightResult)
                {
                    case 1:
                        {
                            Singleton<GameStat>.Instance.LootFieldsWin(army.City.Emperor.UserID);
                        }
                        break;
                    case 3:
                        {
                            Singleton<GameStat>.Instance.LootFieldsDraw(army.City.Emperor.UserID);
                        }
                        break;
                    case 2:
                        {
                            Singleton<GameStat>.Instance.LootFieldsLose(army.City.Emperor.UserID);
                        }
                        break;
                }
            }


            //更新log
            SvLogger.Debug("ArmyRobFight Over : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, TargetArmyID = {5}, TargetArmyTask = {6}, Result = {7}.",
                army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, targetArmy.ArmyID, targetArmy.Task, army.FightResult);

            #region 保存战报
            // The report intro picks a target name in this order: the player city's name, then the
            // AdvField name, then the field type name. TargetLevel is -1 for a field with a city
            // and the field level otherwise. Names go through ConvertXmlSpecialChar because they
            // land inside XML attribute values.
            string strReport = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" TargetLevel=\"{6}\" Task=\"{7}\"/>";
            strReport = String.Format(strReport,
                           FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), 
                           army.MapPos.X, army.MapPos.Y, 
                           FengShenNetwork.Instance.ConvertXmlSpecialChar(field.HasBuildCity && playerCity != null ? playerCity.CityName : (advField != null ? advField.AdvFieldName : field.FieldTypeName)),
                           army.TargetPos.X, army.TargetPos.Y, 
                           field.HasBuildCity ? -1 : field.Level, (int)army.Task);
            // The combat log is inserted as-is between FightReport tags. It becomes the shared
            // opening of both the attack report and the defence report.
            strReport += "\n<FightReport>\n" + fightReport + "\n</FightReport>";
            #endregion

            //查找他到达时，可否与守兵战斗
            ArmyInfo targetDefArmy = null;
            // A search for another garrison runs only when the attacker won. If one is found, the
            // plunder is not complete: no resources are taken, no return is started, and a
            // follow-up fight begins at the end of the method.
            if (army.FightResult == 1)
            {
                ArrayList armyList;
                // A field with a city uses that city's residence list, while a plain field uses
                // the residence list at the field's position.
                if (field.HasBuildCity)
                    armyList = ArmyManager.Instance.GetCityResidenceArmyList(playerCity);
                else
                    armyList = ArmyManager.Instance.GetFieldResidenceArmyList(field.MapPos);
                for (int i = 0; i < armyList.Count; i++)
                {
                    targetDefArmy = (ArmyInfo)armyList[i];
                    // The loop takes the first army that is not the one just beaten and not owned
                    // by the attacker's own emperor. A field army with no City counts as hostile.
                    // For example, the list [targetArmy, own ally, enemy X] yields X.
                    if (targetDefArmy.ArmyID != targetArmy.ArmyID && (targetDefArmy.City == null || (targetDefArmy.City != null && targetDefArmy.City.Emperor != army.City.Emperor)))
                    {
                        break;
                    }
                    // The variable is cleared at the end of each rejected iteration. A loop that
                    // finishes without a break, or an empty list, therefore leaves targetDefArmy
                    // null.
                    targetDefArmy = null;
                }
            }

            // Troop strength is LeadSoldierNum times soldier Population, summed over the army. It
            // must be read before LeadSoldierNum is overwritten with the survivors, so it reflects
            // pre-fight numbers. For example, 100 soldiers with Population 2 count as 200. The
            // reputation ratio uses both sides' totals.
            int leadAttSoldierNum = 0;
            foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
            {
                if (armyGeneralLead.General != null && armyGeneralLead.General.LeadSoldier != null)
                    leadAttSoldierNum += (armyGeneralLead.General.LeadSoldierNum * armyGeneralLead.General.LeadSoldier.Population);
            }
            int leadDefSoldierNum = 0;
            foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
            {
                if (armyGeneralLead.General != null && armyGeneralLead.General.LeadSoldier != null)
                    leadDefSoldierNum += (armyGeneralLead.General.LeadSoldierNum * armyGeneralLead.General.LeadSoldier.Population);
            }

            // The attacker's work ends now. If a follow-up fight is chained, WorkStartTime is
            // reset to this same time at the end of the method.
            army.WorkEndTime = currTime;  //作战结束时间

            #endregion

            //攻击方与防守方的上限状态
            int limitReg = 0;
            // GetLimitState gives each side a value of 0, 1 or 2. Value 2 blocks captures, value 1
            // skips the VIP/PVP capture scaling, values 1 and 2 route reputation through
            // GetLimitDealNum, and only 0 lets drops be rolled. A defender with no emperor keeps
            // 0.
            if (army.City.Emperor != null)
            {
                limitReg = GetLimitState(army.City.Emperor);
            }
            int tarLimitReg = 0;
            if (emperor != null)
            {
                tarLimitReg = GetLimitState(emperor);
            }

            ///攻击更新过程
            int injureRate_Def = ConfigInfo.Instance.ArmyInjureRate + (int)army.City.Emperor.GetCumulateEffect_BattleField(3, 100d);  //伤兵率
            foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
            {
                armyGeneralLead.InjuredRate = injureRate_Def;
                armyGeneralLead.InjuredNum = armyGeneralLead.LossNum * armyGeneralLead.InjuredRate / 100;

                //加入损伤兵				
                if (armyGeneralLead.General.LeadSoldier != null)
                {
                    // Injured soldiers are added to the city's holding record for that soldier
                    // type. A zeroed record is created and registered first if the city has none,
                    // so the injured always have somewhere to land and are saved with the soldier
                    // adjustment item.
                    CitySoldierInfo soldierHolded = army.City.GetHoldedSoldier(armyGeneralLead.General.LeadSoldier.SoldierID);
                    if (soldierHolded == null)
                    {
                        soldierHolded = new CitySoldierInfo();
                        soldierHolded.SoldierItem = armyGeneralLead.General.LeadSoldier;
                        soldierHolded.City = army.City;
                        soldierHolded.Num = 0;
                        soldierHolded.InjuredNum = 0;
                        soldierHolded.FleeNum = 0;
                        army.City.AddHoldedSoldier(soldierHolded);
                    }
                    soldierHolded.InjuredNum += armyGeneralLead.InjuredNum;
                }
            }

            // Only now does each general's led count shrink to the survivors (Num). Moving this
            // above the strength sums would make the reputation ratio use post-fight numbers.
            foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
            {
                armyGeneralLead.General.LeadSoldierNum = armyGeneralLead.Num;
            }

            #region 攻击方经验计算
            //攻击方的总经验数
            long totalAttGetExp = 0L;
            //攻击方的总武将等级
            int totalAttGenLvl = 0;
            int totalAttKillSoldierNum = 0;  //杀死对方的总兵士数 

            // The flag stays true when the field has no owner or an NPC owner, and turns false
            // against a real player. CalcKillSoldierExp receives it for every attacker kill.
            bool canKillCompPopSoldier = true;
            if (emperor != null && !emperor.IsNPC)
                canKillCompPopSoldier = false;

            // The emperor's battle-field effect 5 is passed to CalcKillSoldierExp as a rate. A
            // nonzero rate also sets isTitle.
            double rate = army.City.Emperor.GetCumulateEffect_BattleField(5, 100d);
            bool isTitle = false;
            if (rate != 0.0)
            {
                isTitle = true;
            }
            // The sum of squared general levels becomes the denominator when the experience pool
            // is split. For example, generals at levels 10 and 20 add up to 100 + 400 = 500.
            foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
            {
                if (armyGeneralLead.General != null)
                    totalAttGenLvl += armyGeneralLead.General.Level * armyGeneralLead.General.Level;

                // KillList maps a soldier ID to a kill count. An ID unknown to SoldierInfoManager
                // is skipped, so it adds neither experience nor kill population.
                foreach (DictionaryEntry kv in armyGeneralLead.KillList)
                {
                    int soldierID = (int)kv.Key;
                    int killNum = (int)kv.Value;
                    SoldierInfo soldier = SoldierInfoManager.Instance.GetItem(soldierID);
                    if (soldier == null)
                        continue;
                    totalAttGetExp += CalcKillSoldierExp(soldier, killNum, canKillCompPopSoldier, isTitle, rate, army.City.Emperor);
                    // Killed population, not the raw kill count, feeds the reputation formula. For
                    // example, 30 kills of a type with Population 3 add 90.
                    totalAttKillSoldierNum += soldier.Population * killNum;
                }

                // A lost fight costs each general one point of Devotion. This never goes below 0
                // because the check requires Devotion above 0. Names starting with "_" are exempt.
                // It runs before the capture check, so the lowered value counts there.
                if (army.FightResult == 2 && armyGeneralLead.General.Devotion > 0 && armyGeneralLead.General.Name.StartsWith("_") == false)
                    armyGeneralLead.General.Devotion -= 1;//战败就减少一点忠诚
            }
            ///特殊领地经验加成
            if (advField != null && advField.ExpAdd > 0)
                totalAttGetExp += totalAttGetExp * advField.ExpAdd / 100;

            //保存记录
            SvLogger.Debug("RobAttArmyGeneral ExpAllot Begin : totalAttGetExp = {0}, totalAttGenLvl = {1}.", totalAttGetExp, totalAttGenLvl);
            foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
            {
                if (armyGeneralLead.General != null)
                {
                    // Each general's share is pool * level² / total level². With a pool of 1000
                    // and levels 10 and 20 (total 500), the shares are 1000 * 100 / 500 = 200 and
                    // 1000 * 400 / 500 = 800. The multiplication happens in long before the cast.
                    int addExp = (int)(totalAttGetExp * (armyGeneralLead.General.Level * armyGeneralLead.General.Level) / totalAttGenLvl);
                    if (army.City != null && army.City.Emperor != null && army.City.Emperor.PlayerStatus == EnumPlayerStatus.New)
                    {
                        // An emperor with New status has the share scaled by a percentage. For
                        // example, 200 at a rate of 150 becomes 300.
                        addExp = addExp * ConfigInfo.Instance.NewBuffExperienceSpeedRate / 100;
                    }

                    // TopExp runs after the New-status scaling, and its return value replaces
                    // addExp. NoSave then zeroes it, and the log line shows the final amount.
                    addExp = armyGeneralLead.General.TopExp(addExp);

                    //如果不记录数据，则不加经验
                    if (ConfigInfo.Instance.NoSave)
                        addExp = 0;

                    SvLogger.Debug("RobAttArmyGeneral ExpAllot Step : General = {0}, ShowName = {1}, Level = {2}, BeforeCurrExp = {3}, addExp = {4}.",
                        armyGeneralLead.General.Name, armyGeneralLead.General.ShowName, armyGeneralLead.General.Level, armyGeneralLead.General.CurrExp, addExp);

                    armyGeneralLead.General.CurrExp += addExp;
                }
            }
            SvLogger.Debug("RobAttArmyGeneral ExpAllot End.");
            #endregion


            //攻击方平局或者胜利且没有守军
            if ((army.FightResult == 3 || (army.FightResult == 1 && targetDefArmy == null)))
            {
                foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
                {
                    armyGeneralLead.General.State = EnumGeneralStatus.Warpath;
                }
            }
            //攻击失败
            else if (army.FightResult == 2)
            {
                #region 活捉与逃离 攻击方
                // This local list only feeds the disaster message below, while fleedGeneralList
                // collects deserters for saving and reporting.
                ArrayList fleedGenerals = new ArrayList();

                foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
                {
                    bool isCaptived = false;
                    // A capture is possible only when the general's Devotion is below 30, the
                    // defending army has a City whose emperor is not an NPC, and the defender's
                    // limit state is not 2.
                    if (armyGeneralLead.General.Devotion < 30 && targetArmy.City != null && !targetArmy.City.Emperor.IsNPC && tarLimitReg != 2)
                    {
                        // Random.Next(1, 101) excludes the upper bound, so the roll is 1 to 100
                        // inclusive.
                        int captivatedRandomVal = rdm.Next(1, 101);

                        #region 英雄叛变概率/PVP中尝试计算
                        // The captor's VIP and PVP bonuses shrink the roll instead of raising the
                        // rate. For example, a roll of 60 with a bonus of 20 gives 60 * 100 / 120
                        // = 50. Limit state 1 skips this scaling.
                        if (targetArmy.City != null && tarLimitReg != 1)
                        {
                            int captivatedRate = 0;
                            captivatedRate = targetArmy.City.Emperor.GetCumulateEffect_VipAdd(2, 2);
                            captivatedRate += targetArmy.City.Emperor.GetCumulateEffect_VipAdd(4, 4);//VIP俘虏率提升。

                            captivatedRate += targetArmy.City.Emperor.GetCumulateEffect_PVPAdd(0);
                            captivatedRandomVal = captivatedRandomVal * 100 / (100 + captivatedRate);
                        }
                        #endregion
                        //随机值 < 几率值 --> 叛变
                        if (captivatedRandomVal < GetCaptiveRate(armyGeneralLead.General, army, targetArmy))
                        {
                            //检查玩家是否已经拥有该武将， 如果没有则有机会被捉
                            if (GeneralManager.Instance.CheckEmperorHoldGeneral(targetArmy.City.Emperor, armyGeneralLead.General) == false)
                            {
                                isCaptived = true;
                                captivedGeneralList.Add(armyGeneralLead.General);
                                // The general is removed from the loser's city before being marked
                                // Captive and added to the captor's city. Both city lists are
                                // updated in memory now, and the database write follows in the
                                // batch.
                                army.City.RemoveGeneral(armyGeneralLead.General, true);
                                armyGeneralLead.General.State = EnumGeneralStatus.Captive;
                                targetArmy.City.AddGeneral(armyGeneralLead.General);

                                //更新Log
                                SvLogger.Debug("GeneralCaptived After RobFight : FromUserId = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                    army.City.Emperor.UserID, army.City.CityID, targetArmy.City.Emperor.UserID, targetArmy.City.CityID, 
                                    armyGeneralLead.General.Name, armyGeneralLead.General.ShowName, captivatedRandomVal, armyGeneralLead.General.CaptiveRate);
                            }
                        }

                    }

                    #region 忠诚为0则逃走
                    // A general with Devotion 0 who was not captured deserts. RemoveGeneral is
                    // called with false here, where a capture passes true. The general's State
                    // becomes None, which the step below preserves.
                    if (armyGeneralLead.General.Devotion == 0 && !isCaptived)
                    {
                        //fleedGenerals在下面的统一进行处理
                        fleedGenerals.Add(armyGeneralLead.General);
                        fleedGeneralList.Add(armyGeneralLead.General);
                        army.City.RemoveGeneral(armyGeneralLead.General, false);
                        armyGeneralLead.General.State = EnumGeneralStatus.None;

                        //更新Log
                        SvLogger.Debug("GeneralFleed After RobFight : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                            army.City.Emperor.UserID, army.City.CityID, armyGeneralLead.General.Name, armyGeneralLead.General.ShowName);
                    }
                    #endregion

                    // Every general who was neither captured nor deserted returns to Idle.
                    if (armyGeneralLead.General.State != EnumGeneralStatus.Captive
                        && armyGeneralLead.General.State != EnumGeneralStatus.None)
                        armyGeneralLead.General.State = EnumGeneralStatus.Idle;
                }
                #region 逃离武将发送消息
                // Only a non-NPC attacker receives the desertion message. Its intro uses the home
                // city as both source and target, because the loss happened to that city.
                if (fleedGenerals.Count > 0 && !army.City.Emperor.IsNPC)
                {
                    string strMessageGenerals = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>";
                    strMessageGenerals = string.Format(strMessageGenerals,
                        army.City.CityName, army.City.Position.X, army.City.Position.Y, army.City.CityName, army.City.Position.X, army.City.Position.Y);

                    // The deserters' names are joined with "、" and no trailing separator. For
                    // example, A, B and C become "A、B、C".
                    string showName = "";
                    int n = 0;
                    foreach (GeneralInfo fleedGeneral in fleedGenerals)
                    {
                        n++;
                        if (n == fleedGenerals.Count)
                        {
                            showName += fleedGeneral.ShowName;
                        }
                        else
                            showName += fleedGeneral.ShowName + "、";
                    }

                    // The joined names are inserted into configured text, and the result is
                    // wrapped in Message and then DisasterReport tags.
                    strMessageGenerals += String.Format(StringConfig.Instance.GetString("10001"), showName);
                    strMessageGenerals = "\n<Message>" + strMessageGenerals + "</Message>";
                    strMessageGenerals = "<DisasterReport>" + strMessageGenerals + "</DisasterReport>";

                    // The message is stored as a report of type "4" for the attacker's user,
                    // positioned at the home city.
                    Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "4", StringConfig.Instance.GetString("137"), army.City.CityName,
                        army.City.Position.X.ToString() + "," + army.City.Position.Y.ToString(), "", "", strMessageGenerals);
                }
                #endregion

                #endregion
            }

            ///武将体力降低
            foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
            {
                // Stamina drops by 3% of Strength on a win or draw and by 20% on a loss. If the
                // result would be 0 or less, CurrStrength becomes 1. For example, Strength 100 and
                // CurrStrength 10: a win leaves 7, while a loss (10 - 20 ≤ 0) leaves 1. Other
                // result values change nothing.
                switch (army.FightResult)
                {
                    case 1:
                        if ((armyGeneralLead.General.CurrStrength - (int)(armyGeneralLead.General.Strength * 0.03)) > 0)
                        {
                            armyGeneralLead.General.CurrStrength -= (int)(armyGeneralLead.General.Strength * 0.03);
                        }
                        else
                        {
                            armyGeneralLead.General.CurrStrength = 1;
                        }
                        break;
                    case 2:
                        if ((armyGeneralLead.General.CurrStrength - (int)(armyGeneralLead.General.Strength * 0.2)) > 0)
                        {
                            armyGeneralLead.General.CurrStrength -= (int)(armyGeneralLead.General.Strength * 0.2);
                        }
                        else
                        {
                            armyGeneralLead.General.CurrStrength = 1;
                        }
                        break;
                    case 3:
                        if ((armyGeneralLead.General.CurrStrength - (int)(armyGeneralLead.General.Strength * 0.03)) > 0)
                        {
                            armyGeneralLead.General.CurrStrength -= (int)(armyGeneralLead.General.Strength * 0.03);
                        }
                        else
                        {
                            armyGeneralLead.General.CurrStrength = 1;
                        }
                        break;
                }
                armyGeneralLead.General.CurrEnergy = armyGeneralLead.General.CurrEnergy;
                armyGeneralLead.General.CurrStrength = armyGeneralLead.General.CurrStrength;
                // The save time is stamped so that later stamina calculations start from the
                // fight's end.
                armyGeneralLead.General.LastSaveCurrTime = currTime;

                ///磨损武将装备
                if (armyGeneralLead.General.EquipList != null)
                {
                    // Every piece of equipment loses 5 Endure on a loss and 1 otherwise, with a
                    // floor of 0. For example, Endure 3 after a loss becomes 0.
                    foreach (DictionaryEntry kv in armyGeneralLead.General.EquipList)
                    {
                        GeneralEquipInfo thisEquip = (GeneralEquipInfo)kv.Value;
                        thisEquip.Endure -= (army.FightResult == 2) ? 5 : 1;
                        if (thisEquip.Endure < 0)
                            thisEquip.Endure = 0;
                    }
                }
            }

            #region 攻击方声望
            // On a win, reputation is killed population times min(defender strength / attacker
            // strength, 1). On a loss it is a quarter of killed population, and on a draw nothing.
            // For example, 500 killed with 300 against 600 gives 250 on a win. A loss gives 125.
            getReputation = (int)(totalAttKillSoldierNum * (army.FightResult == 1 ? 1.0 * Math.Min((double)leadDefSoldierNum / leadAttSoldierNum, 1) : (army.FightResult == 2 ? 0.25 : 0.0)));

            if (army.City.Emperor != null)
            {
                if (limitReg == 1 || limitReg == 2)
                {
                    // Limit states 1 and 2 pass the earned reputation through GetLimitDealNum, and
                    // the result is truncated to int.
                    getReputation = (int)GetLimitDealNum(limitReg, getReputation);
                }
            }

            // Reputation is added, including any negative adjustment, and clamped at 0.
            army.City.Emperor.Reputation += getReputation;
            if (army.City.Emperor.Reputation < 0) army.City.Emperor.Reputation = 0;
            #endregion

            #region 攻击方胜利
            string strAttWinRobValue = "";
            if (army.FightResult == 1 && targetDefArmy == null)
            {
                // Resources are taken only on a clean win. CalcRobbedResource returns text that
                // the Result line of the attack report shows after escaping.
                strAttWinRobValue = CalcRobbedResource(army);
            }

            // A draw or clean win sends the army home. The return trip is timed from the go-war
            // speed toward the same TargetPos. A loss disbands the army. A win with a garrison
            // remaining keeps the army in place for the next fight.
            if (army.FightResult == 3 || (army.FightResult == 1 && targetDefArmy == null))
            {
                army.Status = EnumArmyStatus.Return;
                army.TaskStartTime = currTime;
                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
            }
            else if (army.FightResult == 2)
                army.Status = EnumArmyStatus.Disband;
            #endregion

            #region 防守方

            targetArmy.WorkEndTime = currTime;
            // Injuries are recorded only for a defending army that belongs to a city. A field army
            // with no City skips this block, so its InjuredRate and InjuredNum are not set here.
            if (targetArmy.City != null)
            {
                // This uses the same injury formula as the attacker, but with the defending city's
                // emperor effect. For example, a base of 30 with no effect and LossNum 10 gives 3
                // injured.
                int injureRate_Tar = ConfigInfo.Instance.ArmyInjureRate + (int)targetArmy.City.Emperor.GetCumulateEffect_BattleField(3, 100d);
                foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
                {
                    armyGeneralLead.InjuredRate = injureRate_Tar;
                    armyGeneralLead.InjuredNum = armyGeneralLead.LossNum * armyGeneralLead.InjuredRate / 100;

                    //加入损伤兵
                    if (armyGeneralLead.General.LeadSoldier != null)
                    {
                        CitySoldierInfo soldierHolded = targetArmy.City.GetHoldedSoldier(armyGeneralLead.General.LeadSoldier.SoldierID);
                        if (soldierHolded == null)
                        {
                            soldierHolded = new CitySoldierInfo();
                            soldierHolded.SoldierItem = armyGeneralLead.General.LeadSoldier;
                            soldierHolded.City = targetArmy.City;
                            soldierHolded.Num = 0;
                            soldierHolded.InjuredNum = 0;
                            soldierHolded.FleeNum = 0;
                            targetArmy.City.AddHoldedSoldier(soldierHolded);
                        }
                        soldierHolded.InjuredNum += armyGeneralLead.InjuredNum;
                    }
                }
            }

            // The advanced field's live population is rebuilt from the surviving defenders. For
            // example, 40 survivors with Population 2 give 80. A total of 0 later triggers the
            // cleared-field announcement and the extra flag on OtherArmyArriave.
            if (advField != null) advField.CurrTotalPopulation = 0;
            bool targetHaveSoldierLeft = false;
            foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
            {
                if (advField != null && armyGeneralLead.General != null && armyGeneralLead.General.LeadSoldier != null)
                    advField.CurrTotalPopulation += armyGeneralLead.Num * armyGeneralLead.General.LeadSoldier.Population;
                // Survivors replace the led count. targetHaveSoldierLeft turns true as soon as any
                // general has soldiers left, and it separates the two draw outcomes below.
                armyGeneralLead.General.LeadSoldierNum = armyGeneralLead.Num;
                if (armyGeneralLead.General.LeadSoldierNum == 0)
                    continue;
                targetHaveSoldierLeft = true;
            }

            #region 防守方经验计算
            long totalDefGetExp = 0L;
            int totalDefGenLvl = 0;
            int totalDefKillSoldierNum = 0;
            // The value 1900-01-01 marks that no city guard fought. It changes to currTime when a
            // guard general is present and is passed to the defender's experience save item.
            DateTime cityGuardExpTime = Convert.ToDateTime("1900-01-01");
            // The rate and isTitle are reset and recomputed from the field owner. With no owner
            // they stay 0 and false.
            rate = 0.0;
            isTitle = false;
            if (emperor != null)
            {
                rate = emperor.GetCumulateEffect_BattleField(5, 100d);
                if (rate != 0.0)
                {
                    isTitle = true;
                }
            }
            foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
            {
                if (armyGeneralLead.General.IsCityGuard)
                {
                    cityGuardExpTime = currTime;
                    // CalcCityGuardExp runs on the defending city once for each guard general in
                    // the army.
                    targetArmy.City.CalcCityGuardExp(cityGuardExpTime);
                }
                if (armyGeneralLead.General != null)
                    totalDefGenLvl += armyGeneralLead.General.Level * armyGeneralLead.General.Level;

                foreach (DictionaryEntry kv in armyGeneralLead.KillList)
                {
                    int soldierID = (int)kv.Key;
                    int killNum = (int)kv.Value;
                    SoldierInfo soldier = SoldierInfoManager.Instance.GetItem(soldierID);
                    if (soldier == null)
                        continue;
                    // Defender kills always pass false for canKillCompPopSoldier, whatever the
                    // attacker is.
                    totalDefGetExp += CalcKillSoldierExp(soldier, killNum, false, isTitle, rate, emperor);
                    totalDefKillSoldierNum += soldier.Population * killNum;
                }

                // The defender's loyalty loss follows the same rule as the attacker's: one point
                // on a loss, never below 0, and names starting with "_" are exempt.
                if (targetArmy.FightResult == 2 && armyGeneralLead.General.Devotion > 0 && armyGeneralLead.General.Name.StartsWith("_") == false)
                    armyGeneralLead.General.Devotion -= 1;//战败就减少一点忠诚
            }

            SvLogger.Debug("RobDefArmyGeneral ExpAllot Begin : totalDefGetExp = {0}, totalDefGenLvl = {1}.", totalDefGetExp, totalDefGenLvl);
            foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
            {
                if (armyGeneralLead.General != null)
                {
                    // The defender's pool is split by squared levels the same way, but without the
                    // advanced-field bonus. The New-status scaling checks the field owner, not the
                    // army's own city.
                    int addExp = (int)(totalDefGetExp * (armyGeneralLead.General.Level * armyGeneralLead.General.Level) / totalDefGenLvl);
                    if (emperor != null && emperor.PlayerStatus == EnumPlayerStatus.New)
                    {
                        addExp = addExp * ConfigInfo.Instance.NewBuffExperienceSpeedRate / 100;
                    }

                    addExp = armyGeneralLead.General.TopExp(addExp);

                    //如果不记录数据，则不加经验
                    if (ConfigInfo.Instance.NoSave)
                        addExp = 0;

                    SvLogger.Debug("RobDefArmyGeneral ExpAllot Step : General = {0}, ShowName = {1}, Level = {2}, BeforeCurrExp = {3}, addExp = {4}.",
                        armyGeneralLead.General.Name, armyGeneralLead.General.ShowName, armyGeneralLead.General.Level, armyGeneralLead.General.CurrExp, addExp);

                    armyGeneralLead.General.CurrExp += addExp;
                }
            }
            SvLogger.Debug("RobDefArmyGeneral ExpAllot End.");
            #endregion

            #region 防守方通用
            // When the defender won or drew, each general's state depends on the situation. On a
            // city field whose army task is Idle, guards become CityGuard and the others Idle.
            // Elsewhere they become Yield when the field has no player city, or ResidenceGuard
            // otherwise.
            if (targetArmy.FightResult == 3 || targetArmy.FightResult == 1)
            {
                foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
                {
                    if (field.HasBuildCity && targetArmy.Task == EnumArmyTask.Idle)
                    {
                        if (armyGeneralLead.General.IsCityGuard)
                            armyGeneralLead.General.State = EnumGeneralStatus.CityGuard;
                        else
                            armyGeneralLead.General.State = EnumGeneralStatus.Idle;
                    }
                    else
                    {
                        if (playerCity == null)
                        {
                            armyGeneralLead.General.State = EnumGeneralStatus.Yield;
                        }
                        else
                            armyGeneralLead.General.State = EnumGeneralStatus.ResidenceGuard;
                    }
                }
            }
            else
            {
                #region 活捉与逃离 防守方 NPC 不俘虏和开溜、怪也不开溜
                ArrayList fleedGenerals = new ArrayList();
                foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
                {
                    //NPC城池被占领不产生叛变
                    if ((playerCity == null || playerCity.CityType == 0 || playerCity.Emperor.IsNPC == false) && limitReg != 2)
                    {
                        bool isCaptived = false;
                        // Generals on an advanced field are never captured. The attacker must also
                        // have a City to receive the general.
                        if (armyGeneralLead.General.Devotion < 30 && army.City != null && advField == null)
                        {
                            int captivatedRandomVal = rdm.Next(1, 101);

                            #region 英雄叛变概率/PVP中尝试计算
                            // This is the same roll scaling as the attacker pass but uses the
                            // capturing attacker's bonuses. Limit state 1 skips it.
                            if (army.City.Emperor != null && limitReg != 1)
                            {
                                int captivatedRate = 0;
                                captivatedRate = army.City.Emperor.GetCumulateEffect_VipAdd(2, 2);
                                captivatedRate += army.City.Emperor.GetCumulateEffect_VipAdd(4, 4);//VIP俘虏率提升。

                                captivatedRate += army.City.Emperor.GetCumulateEffect_PVPAdd(0);

                                captivatedRandomVal = captivatedRandomVal * 100 / (100 + captivatedRate);
                            }
                            #endregion

                            //随机值 < 几率值 --> 叛变
                            if (captivatedRandomVal < GetCaptiveRate(armyGeneralLead.General, targetArmy, army))
                            {
                                if (GeneralManager.Instance.CheckEmperorHoldGeneral(army.City.Emperor, armyGeneralLead.General) == false)
                                {
                                    //检查武将是否系统武将
                                    if (GeneralManager.Instance.GetOnlyGeneralItem(armyGeneralLead.General.ShowName) != null && targetArmy.City == null)
                                    {
                                        //如果是，检查是否已有玩家拥有该武将， 如果没有则有机会被捉
                                        if (GeneralManager.Instance.CheckOnlyGeneralInfo(armyGeneralLead.General.ShowName) == 0)
                                        {
                                            isCaptived = true;
                                            captivedGeneralList.Add(armyGeneralLead.General);
                                            // There is no city to remove the general from, so
                                            // GeneralManager drops it. The unique-general entry is
                                            // then marked IsCaptive = 1 both in memory and by a
                                            // queued SQL update.
                                            GeneralManager.Instance.RemoveGeneral(armyGeneralLead.General, true);
                                            armyGeneralLead.General.State = EnumGeneralStatus.Captive;
                                            army.City.AddGeneral(armyGeneralLead.General);

                                            SvLogger.Debug("GeneralCaptived After RobFight : FromUserID = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                                targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0,
                                                targetArmy.City != null ? targetArmy.City.CityID : 0,
                                                army.City.Emperor.UserID, army.City.CityID, armyGeneralLead.General.Name, armyGeneralLead.General.ShowName, captivatedRandomVal, armyGeneralLead.General.CaptiveRate);
                                            OnlyFamousGenaralInfo fgi = GeneralManager.Instance.GetOnlyGeneralItem(armyGeneralLead.General.ShowName);
                                            fgi.IsCaptive = 1;
                                            GeneralManager.Instance.SetOnlyGeneralItem(fgi);

                                            // Apostrophes in the name are doubled for the SQL
                                            // literal. The callback only logs a nonzero ErrCode,
                                            // so a failed update leaves the in-memory flag set.
                                            String SqlCmd2 = String.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", fgi.IsCaptive, (fgi.FamGeneral.Name ?? "").Replace("'", "''"));
                                            DbAccessItem fga_2 = new DbAccessItem(SqlCmd2, delegate(DbAccessItem ldbi)
                                            {
                                                if (ldbi.Result.ErrCode != 0)
                                                {
                                                    SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.",
                                                        ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                                                }
                                            }, null, true);
                                            DbAccessPool.MainDbAccess.Push(fga_2);

                                            #region 喇叭消息
                                            // The chat broadcast is sent only while a chat server
                                            // session ID of 0 or more exists. Otherwise it is
                                            // skipped silently.
                                            MapFieldInfo tmpField = MapManager.Instance.GetField(army.TargetPos);
                                            String temStr = StringConfig.Instance.GetString("12006");
                                            String tmpStr = String.Format(temStr, army.City.Emperor.EmperorName, tmpField.Level, tmpField.FieldTypeName, fgi.FamGeneral.Name);
                                            if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                                                FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(),
                                                    ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(
                                                    StringConfig.Instance.GetString("1"), -1, "0" + tmpStr));
                                            #endregion
                                        }
                                    }
                                    else
                                    {
                                        // In an ordinary capture, the general leaves the defending
                                        // city, or GeneralManager when there is no city. It is
                                        // then marked Captive and added to the attacker's city.
                                        isCaptived = true;
                                        captivedGeneralList.Add(armyGeneralLead.General);
                                        if (targetArmy.City != null)
                                            targetArmy.City.RemoveGeneral(armyGeneralLead.General, true);
                                        else
                                            GeneralManager.Instance.RemoveGeneral(armyGeneralLead.General, true);
                                        armyGeneralLead.General.State = EnumGeneralStatus.Captive;
                                        army.City.AddGeneral(armyGeneralLead.General);

                                        SvLogger.Debug("GeneralCaptived After RobFight : FromUserID = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                            targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0,
                                            targetArmy.City != null ? targetArmy.City.CityID : 0,
                                            army.City.Emperor.UserID, army.City.CityID, armyGeneralLead.General.Name, armyGeneralLead.General.ShowName, captivatedRandomVal, armyGeneralLead.General.CaptiveRate);
                                    }
                                }
                            }

                            // A unique field general who survives a capture attempt without being
                            // taken has IsRefresh reset to 0. This is reached only inside the
                            // Devotion-below-30 block.
                            OnlyFamousGenaralInfo onlyGeneraliteminfo = GeneralManager.Instance.GetOnlyGeneralItem(armyGeneralLead.General.ShowName);
                            //系统武将未被俘，刷新属性置零
                            if (!isCaptived && onlyGeneraliteminfo != null && targetArmy.City == null)
                            {
                                onlyGeneraliteminfo.IsRefresh = 0;
                                GeneralManager.Instance.SetOnlyGeneralItem(onlyGeneraliteminfo);
                            }
                        }
                        #region 忠诚为0则逃走
                        // Desertion at Devotion 0 applies only to city-owned defenders outside
                        // advanced fields. Field and advanced-field armies never lose generals
                        // this way.
                        if (armyGeneralLead.General.Devotion == 0 && targetArmy.City != null && !isCaptived && advField == null)
                        {
                            //fleedGenerals在下面的统一进行处理
                            fleedGenerals.Add(armyGeneralLead.General);
                            fleedGeneralList.Add(armyGeneralLead.General);

                            targetArmy.City.RemoveGeneral(armyGeneralLead.General, false);
                            armyGeneralLead.General.State = EnumGeneralStatus.None;

                            SvLogger.Debug("GeneralFleed After RobFight : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                                targetArmy.City.Emperor.UserID, targetArmy.City.CityID, armyGeneralLead.General.Name, armyGeneralLead.General.ShowName);
                        }
                        #endregion
                    }

                    // Survivors who were not captured or deserted get the same state rule as a
                    // win. The exception is a non-city-field general with a City, who becomes Idle
                    // instead of ResidenceGuard.
                    if (armyGeneralLead.General.State != EnumGeneralStatus.Captive
                        && armyGeneralLead.General.State != EnumGeneralStatus.None)
                    {
                        if (field.HasBuildCity && targetArmy.Task == EnumArmyTask.Idle)
                        {
                            if (armyGeneralLead.General.IsCityGuard)
                                armyGeneralLead.General.State = EnumGeneralStatus.CityGuard;
                            else armyGeneralLead.General.State = EnumGeneralStatus.Idle;
                        }
                        else
                        {
                            if (targetArmy.City == null)
                                armyGeneralLead.General.State = EnumGeneralStatus.Yield;
                            else
                                armyGeneralLead.General.State = EnumGeneralStatus.Idle;
                        }
                    }
                }

                //武将逃跑后发送消息
                if (fleedGenerals.Count > 0 && !targetArmy.City.Emperor.IsNPC)
                {
                    string strMessageGenerals = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>";
                    strMessageGenerals = @String.Format(strMessageGenerals,
                       targetArmy.City.CityName, targetArmy.City.Position.X, targetArmy.City.Position.Y, targetArmy.City.CityName, targetArmy.City.Position.X, targetArmy.City.Position.Y);

                    // The names are joined with "、" exactly as on the attacker side, so "A" and
                    // "B" become "A、B".
                    String strShowName = "";
                    int n = 0;
                    foreach (GeneralInfo fleedGeneral in fleedGenerals)
                    {
                        n++;
                        if (n == fleedGenerals.Count)
                        {
                            strShowName += fleedGeneral.ShowName;
                        }
                        else
                            strShowName = strShowName + fleedGeneral.ShowName + "、";
                    }
                    strMessageGenerals += String.Format(StringConfig.Instance.GetString("10001"), strShowName);
                    strMessageGenerals = "\n<Message>" + strMessageGenerals + "</Message>";
                    strMessageGenerals = "<DisasterReport>" + strMessageGenerals + "</DisasterReport>";

                    Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "4", StringConfig.Instance.GetString("137"), targetArmy.City.CityName,
                        targetArmy.City.Position.X.ToString() + "," + targetArmy.City.Position.Y.ToString(), "", "", strMessageGenerals);
                }
                #endregion
            }

            // The defender's stamina and equipment wear follow the same rule as the attacker's: 3%
            // or 20% of Strength with a floor of 1, and Endure -5 on a loss or -1 otherwise,
            // floored at 0.
            foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
            {
                switch (targetArmy.FightResult)
                {
                    case 1:
                        if ((armyGeneralLead.General.CurrStrength - (int)(armyGeneralLead.General.Strength * 0.03)) > 0)
                        {
                            armyGeneralLead.General.CurrStrength -= (int)(armyGeneralLead.General.Strength * 0.03);
                        }
                        else
                        {
                            armyGeneralLead.General.CurrStrength = 1;
                        }
                        break;
                    case 2:
                        if ((armyGeneralLead.General.CurrStrength - (int)(armyGeneralLead.General.Strength * 0.2)) > 0)
                        {
                            armyGeneralLead.General.CurrStrength -= (int)(armyGeneralLead.General.Strength * 0.2);
                        }
                        else
                        {
                            armyGeneralLead.General.CurrStrength = 1;
                        }
                        break;
                    case 3:
                        if ((armyGeneralLead.General.CurrStrength - (int)(armyGeneralLead.General.Strength * 0.03)) > 0)
                        {
                            armyGeneralLead.General.CurrStrength -= (int)(armyGeneralLead.General.Strength * 0.03);
                        }
                        else
                        {
                            armyGeneralLead.General.CurrStrength = 1;
                        }
                        break;
                }
                armyGeneralLead.General.CurrEnergy = armyGeneralLead.General.CurrEnergy;
                armyGeneralLead.General.CurrStrength = armyGeneralLead.General.CurrStrength;
                armyGeneralLead.General.LastSaveCurrTime = currTime;

                ///磨损武将装备
                if (armyGeneralLead.General.EquipList != null)
                {
                    foreach (DictionaryEntry kv in armyGeneralLead.General.EquipList)
                    {
                        GeneralEquipInfo thisEquip = (GeneralEquipInfo)kv.Value;
                        thisEquip.Endure -= (targetArmy.FightResult == 2) ? 5 : 1;
                        if (thisEquip.Endure < 0)
                            thisEquip.Endure = 0;
                    }
                }
            }

            #region 消耗都城体力
            // City endurance falls only for a non-NPC owner of a field with a city whose defender
            // lost. It drops by 2, or to 0 when it is 1 or less. For example, 5 becomes 3, 2
            // becomes 0 and 1 becomes 0. It is saved in its own batch right away and pushed to the
            // owner's client.
            if (emperor != null && field.HasBuildCity && !emperor.IsNPC)
            {
                if (targetArmy.FightResult == 2)
                {
                    if (playerCity.Endurance > 1)
                    {
                        playerCity.Endurance -= 2;
                    }
                    else
                    {
                        playerCity.Endurance = 0;
                    }
                    ArrayList fieldFightEndDbList = new ArrayList();
                    //修改都城体力
                    DbAccessItem da_0 = DbAccessItemGen.Instance.GenSaveCityInfoItem(playerCity, OnSaveCityInfoFinish, new object[] { playerCity }, true);
                    fieldFightEndDbList.Add(da_0);
                    DbAccessPool.MainDbAccess.Push(fieldFightEndDbList);
                    PlayerInfo capPlayer = PlayerManager.Instance.GetPlayer(emperor.UserID);
                    playerCity.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(capPlayer, playerCity);
                }
            }
            #endregion
            #endregion 防守方通用


            #region 防守方声望
            // Reputation is granted only to a non-NPC city defender, with the strength ratio
            // inverted. For example, 200 killed with the attacker at 300 and the defender at 600
            // gives 200 * 0.5 = 100 on a win. Field and NPC armies get 0.
            if (targetArmy.City != null && !targetArmy.City.Emperor.IsNPC)
            {
                tarGetReputation = (int)(totalDefKillSoldierNum * (targetArmy.FightResult == 1 ? 1.0 * Math.Min((double)leadAttSoldierNum / leadDefSoldierNum, 1) : (targetArmy.FightResult == 2 ? 0.25 : 0.0)));
                if (emperor != null)
                {
                    if (tarLimitReg == 1 || tarLimitReg == 2)
                    {
                        tarGetReputation = (int)GetLimitDealNum(tarLimitReg, tarGetReputation);
                    }
                }
                targetArmy.City.Emperor.Reputation += tarGetReputation;
                if (targetArmy.City.Emperor.Reputation < 0) targetArmy.City.Emperor.Reputation = 0;
            }
            else tarGetReputation = 0;
            #endregion

            #region 民心士气下降和民怨上升，防守武将全部阵亡
            // Morale and complaints change only when the defender lost, no further garrison
            // remains, and a player city owns the field. On a field without a city both deltas are
            // 0 but the Complain element is still written.
            if (targetArmy.FightResult == 2 &&
                targetDefArmy == null && playerCity != null)
            {
                #region 战报民忠、民怨信息
                // The array holds old morale, old complaint, morale delta, complaint delta, new
                // morale and new complaint, in that order. Note that the deltas are the configured
                // amounts, not the clamped change.
                int[] complainmore = {(int)playerCity.BaseInfo.Morale, (int)playerCity.BaseInfo.Complain, 0, 0, 0, 0};

                // Morale is clamped at 0 and complaints at 100. For example, morale 10 minus 15
                // gives 0, and complaint 95 plus 10 gives 100.
                playerCity.BaseInfo.Morale -= field.HasBuildCity ? ConfigInfo.Instance.RobDelMorale : 0;
                if (playerCity.BaseInfo.Morale < 0) playerCity.BaseInfo.Morale = 0;
                complainmore[2] = field.HasBuildCity ? ConfigInfo.Instance.RobDelMorale : 0;

                playerCity.BaseInfo.Complain += field.HasBuildCity ? ConfigInfo.Instance.RobAddComplain : 0;
                if (playerCity.BaseInfo.Complain > 100) playerCity.BaseInfo.Complain = 100;
                complainmore[3] = field.HasBuildCity ? ConfigInfo.Instance.RobAddComplain : 0;
                complainmore[4] = (int)playerCity.BaseInfo.Morale;
                complainmore[5] = (int)playerCity.BaseInfo.Complain;
                strReport += String.Format("\n<Complain OldMorale=\"{0}\" OldComplain=\"{1}\" DelMorale=\"{2}\" AddComplain=\"{3}\" NewMorale=\"{4}\" NewComplain=\"{5}\"/>", complainmore[0], complainmore[1], complainmore[2], complainmore[3], complainmore[4], complainmore[5]);
                #endregion
            }
            #endregion

            #region 防守方状态

            PlayerCityInfo fieldCity = null;
            CityFieldInfo cityField = null;
            // A draw that left the defender with no soldiers sends a tasked army home and disbands
            // an Idle one. Any other win or draw keeps the army in Residence unless it is an Idle
            // army on a city field, which disbands. A loss always disbands.
            if (targetArmy.FightResult == 3 || targetArmy.FightResult == 1)
            {
                //平局且已无兵
                if (targetArmy.FightResult == 3 && !targetHaveSoldierLeft)
                {
                    if (targetArmy.Task != EnumArmyTask.Idle)
                    {
                        targetArmy.Status = EnumArmyStatus.Return;
                        targetArmy.TaskStartTime = currTime;
                        targetArmy.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(targetArmy, ArmyManager.Instance.GetArmyGoWarSpeed(targetArmy.City, targetArmy.TargetPos, targetArmy.GeneralLeadList));
                    }
                    else
                    {
                        targetArmy.Status = EnumArmyStatus.Disband;
                    }
                }
                else
                {
                    //如果符合条件则驻留
                    if (!field.HasBuildCity || targetArmy.Task != EnumArmyTask.Idle)
                    {
                        targetArmy.Status = EnumArmyStatus.Residence;
                        //如果玩家正在采集，战斗胜利后恢复之前的采集状态
                        if (emperor != null)
                        {
                            // The army was sitting on one of the owner's city fields. If that
                            // field was being gathered, the matching working status is restored so
                            // the gathering can resume.
                            fieldCity = emperor.GetCity(field.CityID);
                            if (fieldCity != null)
                            {
                                cityField = fieldCity.GetField(targetArmy.TargetPos);
                                if (cityField != null)
                                {
                                    if (cityField.GatherStatus == EnumGatherStatus.Cultivate ||
                                        cityField.GatherStatus == EnumGatherStatus.Explore ||
                                        cityField.GatherStatus == EnumGatherStatus.LookFor)
                                    {
                                        switch (cityField.GatherStatus)
                                        {
                                            case EnumGatherStatus.Cultivate:
                                                {
                                                    // Cultivation restores whichever of the two
                                                    // cultivation statuses LastStatus held. If
                                                    // LastStatus is neither, the army stays in
                                                    // Residence.
                                                    if (targetArmy.LastStatus == EnumArmyStatus.CultivateField)
                                                    {
                                                        targetArmy.Status = EnumArmyStatus.CultivateField;
                                                    }
                                                    if (targetArmy.LastStatus == EnumArmyStatus.PayMoneyCultivateField)
                                                    {
                                                        targetArmy.Status = EnumArmyStatus.PayMoneyCultivateField;
                                                    }
                                                }
                                                break;
                                            case EnumGatherStatus.Explore:
                                                targetArmy.Status = EnumArmyStatus.ExploreField;
                                                break;
                                            case EnumGatherStatus.LookFor:
                                                targetArmy.Status = EnumArmyStatus.LookForField;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        targetArmy.Status = EnumArmyStatus.Disband;
                    }
                }
            }
            else
            {
                targetArmy.Status = EnumArmyStatus.Disband;
            }

            #endregion
            #endregion
            #region 活动恢复
            //反击胜利后恢复原先的采集计时
            if (targetArmy.FightResult == 1 && targetArmy.FigthType == 2)
            {
                SortedParamTimer.GetInstance().KillTimer(targetArmy.TaskTimerID);
                fieldCity = emperor.GetCity(field.CityID);
                targetArmy.WorkStartTime = targetArmy._SaveBeforeFightstart;
                targetArmy.WorkEndTime = targetArmy._SaveBeforeFightend;
                switch (targetArmy.Status)
                {
                    case EnumArmyStatus.CultivateField:
                        {
                            fieldCity.Emperor.AddArmyCultivateTimer(targetArmy, false);
                        }
                        break;
                    case EnumArmyStatus.ExploreField:
                        {
                            fieldCity.Emperor.AddArmyExploreFieldTimer(targetArmy, false);
                        }
                        break;
                    case EnumArmyStatus.LookForField:
                        {
                            fieldCity.Emperor.AddArmyLookForFieldTimer(targetArmy, false);
                        }
                        break;
                }
                fieldCity.Emperor.RefreshMapFieldToPlayer(fieldCity.Emperor.UserID, field);  //显示采集/探索
            }
            #endregion

            //特殊领地的守军不解散
            if (advField != null && targetArmy.Status == EnumArmyStatus.Disband)
                targetArmy.Status = EnumArmyStatus.Residence;

            #region 活动中断
            // A lost or drawn defender with a running task timer (TaskTimerID other than -1) has
            // its gathering cut short. The timer is killed, and the field's GatherStatus is saved
            // before being reset to Normal, because the old value picks the experience formula and
            // the report.
            if (targetArmy.FightResult == 2 || targetArmy.FightResult == 3)
            {
                if (targetArmy.TaskTimerID != -1)
                {
                    SortedParamTimer.GetInstance().KillTimer(targetArmy.TaskTimerID);
                    fieldCity = emperor.GetCity(field.CityID);
                    cityField = fieldCity.GetField(targetArmy.TargetPos);
                    EnumGatherStatus oldGatherStatus = EnumGatherStatus.Normal;
                    if (cityField != null)
                    {
                        oldGatherStatus = cityField.GatherStatus;
                        cityField.GatherStatus = EnumGatherStatus.Normal;
                    }
                    // TotalHours is the whole span in hours, truncated. A 26 hour span gives 26
                    // here, as the paid cultivation branch below does with Days * 24 + Hours.
                    int workHours = (int)(DateTime.Now - targetArmy.WorkStartTime).TotalHours;

                    int totalGatherExp = 0;
                    string gatherExpInfo = "";
                    foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
                    {
                        int level = armyGeneralLead.General.Level;
                        int gatherExp = 0;
                        // Explore and LookFor use an exploration formula, paid cultivation uses
                        // LastStatus, and everything else uses the cultivation formula. For level
                        // 20 and 3 hours, explore gives 40000 / 30 = 666 (integer), then × 0.6 ×
                        // 0.2 × 3 × 0.7 = 167.
                        if (oldGatherStatus == EnumGatherStatus.Explore || oldGatherStatus == EnumGatherStatus.LookFor)
                        {
                            gatherExp = (int)(level * level * 50 / (20 + level / 2) * (0.3 + workHours * 0.1) * 0.2 * workHours * 0.7);
                        }
                        else if (targetArmy.LastStatus == EnumArmyStatus.PayMoneyCultivateField)
                        {
                            TimeSpan workSpan = DateTime.Now - targetArmy.WorkStartTime;
                            int totalHours = workSpan.Days * 24 + workSpan.Hours;
                            // Paid cultivation divides in double, so it gets no truncation there.
                            // For level 20 and 3 whole hours: 40000 / 30 = 1333.33, then × 2.7 × 3
                            // = 10800.
                            double baseExp = level * level * 100 / (20d + level / 2d);
                            gatherExp = (int)(baseExp * 2.7 * totalHours);
                        }
                        else
                        {
                            // The integer division happens before the doubles. For level 20 and 3
                            // hours: 1333 × 0.6 × 3 × 0.7 = 1679. Zero hours gives 0, and that
                            // general is skipped.
                            gatherExp = (int)(level * level * 100 / (20 + level / 2) * (0.3 + workHours * 0.1) * workHours * 0.7);
                        }

                        // A general with no gathering experience adds no line to the report and is
                        // not stamped. Its state is still saved by the general SQL below.
                        if (gatherExp != 0)
                        {
                            gatherExp = armyGeneralLead.General.TopExp(gatherExp);
                            totalGatherExp += gatherExp;
                            armyGeneralLead.General.CurrExp += gatherExp;
                            gatherExpInfo += String.Format(StringConfig.Instance.GetString("109"), armyGeneralLead.General.ShowName, gatherExp.ToString());
                            armyGeneralLead.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime(0);
                            armyGeneralLead.General.CurrStrength = armyGeneralLead.General.CurrStrength;
                            SvLogger.Debug("Explore LookFor Cultivate be Stop : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.",
                                targetArmy.ArmyID, targetArmy.City.Emperor.UserID, armyGeneralLead.General.Name, gatherExp);
                        }
                    }

                    ArrayList gatherDbList = new ArrayList();
                    // The field's GatherStatus is written back as 0, keyed by the owner city and
                    // army.TargetPos. The callback receives fieldCity and targetArmy.
                    String fieldSql = String.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}", fieldCity.CityID, army.TargetPos.X, army.TargetPos.Y);
                    gatherDbList.Add(new DbAccessItem(fieldSql, OnUpdateFieldStatesFinish, new object[] { fieldCity, targetArmy }, false));
                    // Both the attacker and the field owner get the updated field, so the
                    // gathering marker disappears on both clients.
                    RefreshMapFieldToPlayer(army.City.Emperor.UserID, field);
                    RefreshMapFieldToPlayer(emperor.UserID, field);
                    SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", army.City.Emperor.UserID, field.MapPos.X, field.MapPos.Y);

                    //中断战报
                    string titleKey = null;
                    string noExpKey = null;
                    string expKey = null;
                    string stopName = null;
                    // Each interrupted activity has its own title key and its own no-experience
                    // and with-experience text keys. stopName appears only in the log. A Normal
                    // old status leaves titleKey null, so no report is sent.
                    switch (oldGatherStatus)
                    {
                        case EnumGatherStatus.Explore:
                            titleKey = "114"; noExpKey = "110"; expKey = "111"; stopName = "探索中断";
                            break;
                        case EnumGatherStatus.LookFor:
                            titleKey = "118"; noExpKey = "117"; expKey = "1058"; stopName = "寻访中断";
                            break;
                        case EnumGatherStatus.Cultivate:
                            titleKey = "123"; noExpKey = "1056"; expKey = "1059"; stopName = "修炼中断";
                            break;
                    }
                    // The report shows either the no-experience text or the total followed by the
                    // per-general lines. It is sent only when the interrupted army belongs to a
                    // city.
                    if (titleKey != null)
                    {
                        string strGatherReport;
                        if (totalGatherExp == 0)
                            strGatherReport = "\n<Result Value=\"1\">" + String.Format(StringConfig.Instance.GetString(noExpKey)) + "</Result>";
                        else
                            strGatherReport = "\n<Result Value=\"1\">" + String.Format(StringConfig.Instance.GetString(expKey), totalGatherExp) + "\n" + gatherExpInfo + "</Result>";
                        strGatherReport = "<GatherFieldReport>" + strGatherReport + "\n</GatherFieldReport>";
                        string fieldPos = String.Format("{0},{1}", field.MapPos.X, field.MapPos.Y);
                        if (targetArmy.City != null)
                        {
                            Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "4", StringConfig.Instance.GetString(titleKey), field.FieldTypeName, fieldPos,
                                field.FieldTypeName + String.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), fieldPos, strGatherReport);
                            SvLogger.Debug("SendReport : {0}, UserID = {1}, TargetFieldPosX = {2}, TargetFieldPosY = {3}.",
                                stopName, targetArmy.City.Emperor.UserID, army.MapPos.X, army.MapPos.Y);
                        }
                    }

                    // Each defender's experience, stamina, energy, save time (to the millisecond)
                    // and devotion is written by name, with apostrophes doubled. The field reset
                    // and these updates go out together as one batch.
                    foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
                    {
                        String generalSql = String.Format("update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} where Name = '{5}'",
                            armyGeneralLead.General.CurrExp, armyGeneralLead.General.CurrStrength, armyGeneralLead.General.CurrEnergy,
                            armyGeneralLead.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), armyGeneralLead.General.Devotion,
                            (armyGeneralLead.General.Name ?? "").Replace("'", "''"));
                        gatherDbList.Add(new DbAccessItem(generalSql, OnUpdateGeneralInfoFinish, new object[] { armyGeneralLead }, false));
                    }
                    if (gatherDbList.Count > 0)
                    {
                        DbAccessPool.MainDbAccess.Push(gatherDbList);
                    }
                }
            }
            #endregion

            #region 掉落物品
            Dictionary<int, int> fallDownDict = new Dictionary<int, int>();
            // The merge adds counts for goods already present. For example, one config giving
            // goods 7 × 2 and another giving 7 × 3 leave 7 → 5.
            System.Action<Dictionary<int, int>> addFallDown = delegate(Dictionary<int, int> fallList)
            {
                foreach (KeyValuePair<int, int> fall in fallList)
                {
                    if (fallDownDict.ContainsKey(fall.Key))
                        fallDownDict[fall.Key] = fallDownDict[fall.Key] + fall.Value;
                    else
                        fallDownDict.Add(fall.Key, fall.Value);
                }
            };
            // Drops are rolled only when the attacker won against a field army with no City and
            // the attacker's limit state is 0. This includes a win where another garrison still
            // remains.
            if (targetArmy.City == null && army.FightResult == 1 && limitReg == 0)
            {
                // Saturday, Sunday and Monday select the alternate variant of the normal drop
                // table for the field's level.
                bool isHolidayFall = currTime.DayOfWeek == DayOfWeek.Saturday || currTime.DayOfWeek == DayOfWeek.Sunday || currTime.DayOfWeek == DayOfWeek.Monday;
                int fallAdd = 0;
                if (advField == null)
                {
                    FieldFightGetGoodsCfgInfo normalCfg = FieldFightGetGoodsCfgInfoManager.Instance.GetNormalItem(field.Level, isHolidayFall);
                    if (normalCfg != null)
                        addFallDown(normalCfg.FallDown(rdm, fallAdd));

                    // Each configuration class active at currTime adds one more roll from its
                    // special table for this field level.
                    List<int> cfgClassList = FightGetGoodsTimeCfgInfoManager.Instance.GetCfgClass(currTime);
                    if (cfgClassList != null && cfgClassList.Count > 0)
                    {
                        foreach (int cfgClass in cfgClassList)
                        {
                            FieldFightGetGoodsCfgInfo specialCfg = FieldFightGetGoodsCfgInfoManager.Instance.GetSpecialItem(cfgClass, field.Level);
                            if (specialCfg != null)
                                addFallDown(specialCfg.FallDown(rdm, fallAdd));
                        }
                    }

                    bool isVipFall = false;
                    if (army.City != null && army.City.Emperor != null)
                    {
                        // VipFallDownGoodsJiLv decides from the VIP value whether the extra roll
                        // happens. A nonzero PVP effect 1 doubles it to two rolls from special
                        // class 999.
                        isVipFall = VipFallDownGoodsJiLv(army.City.Emperor.Vip());
                    }
                    if (army.City != null && army.City.Emperor != null && isVipFall)
                    {
                        int pvpAdd = army.City.Emperor.GetCumulateEffect_PVPAdd(1);
                        int vipFallTimes = pvpAdd == 0 ? 1 : 2;
                        for (int i = 0; i < vipFallTimes; i++)
                        {
                            FieldFightGetGoodsCfgInfo vipCfg = FieldFightGetGoodsCfgInfoManager.Instance.GetSpecialItem(999, field.Level);
                            if (vipCfg != null)
                                addFallDown(vipCfg.FallDown(rdm, fallAdd));
                        }
                    }
                }
                else
                {
                    // Advanced fields ignore the normal tables and roll only from their own
                    // FallCfgClass at level 0 through AdvFieldFallDown.
                    FieldFightGetGoodsCfgInfo advCfg = FieldFightGetGoodsCfgInfoManager.Instance.GetSpecialItem(advField.FallCfgClass, 0);
                    if (advCfg != null)
                        addFallDown(advCfg.AdvFieldFallDown(rdm, fallAdd, army.City.Emperor, 2));
                }
            }

            //去掉任务中不可拾取的物品
            if (fallDownDict.Count > 0)
            {
                // Goods of class Loot are kept only if the attacker's quests allow them. Any
                // exception from the quest lookup is swallowed. A null result becomes a
                // one-element default array, so the filter still runs.
                int[] lootableList = null;
                try
                {
                    lootableList = Singleton<QuestTable>.Instance.GetLootableList(army.City.Emperor.UserID);
                }
                catch
                {
                }
                if (lootableList == null)
                    lootableList = new int[1];

                ArrayList lootCutList = new ArrayList();
                foreach (KeyValuePair<int, int> fall in fallDownDict)
                {
                    GoodsInfo goods = GoodsManager.Instance.GetGoods(fall.Key);
                    if (goods != null && goods.GoodsClass == EnumGoodsClass.Loot && Array.IndexOf<int>(lootableList, goods.GoodsID) < 0)
                        lootCutList.Add(fall.Key);
                }
                string lootCutStr = "";
                // IDs are collected first and removed afterwards, because removing from a
                // Dictionary while enumerating it throws. The cut list is logged only outside
                // advanced fields.
                foreach (int goodsID in lootCutList)
                {
                    if (lootCutStr != "") lootCutStr += ",";
                    lootCutStr += goodsID;
                    fallDownDict.Remove(goodsID);
                }
                if (lootCutStr != "" && advField == null)
                    SvLogger.Debug("FallDown LootCut : {0}.", lootCutStr);
            }
            #endregion

            // RegularityCalc runs for the attacker's city, and for the defending player city when
            // there is one, at the fight time.
            army.City.Emperor.RegularityCalc(army.City, currTime);
            if (playerCity != null) playerCity.Emperor.RegularityCalc(playerCity, currTime);

            #region 保存数据
            // Every save below goes into one list pushed at the end. A surviving attacker army is
            // saved, while a disbanded one gets a removal item that frees its generals as Idle.
            ArrayList robFightDbList = new ArrayList();
            DbAccessItem dbItem;
            if (army.Status != EnumArmyStatus.Disband)
            {
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(robFightDbList, army, OnSaveArmyRobFightFinish, new object[] { army, targetArmy }, true);
            }
            else
            {
                dbItem = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(army, EnumGeneralStatus.Idle, null, OnSaveArmyRobFightFinish, new object[] { army, targetArmy }, true);
                robFightDbList.Add(dbItem);
            }

            // The city's soldier holdings, which now include the injured, are saved together with
            // the lead generals. The experience and devotion item uses the 1900-01-01 marker, so
            // no city-guard time applies.
            ArrayList holdedSoldierList = new ArrayList();
            if (army.City.HoldedSoldierList != null)
            {
                foreach (CitySoldierInfo soldierHolded in army.City.HoldedSoldierList.Values)
                    holdedSoldierList.Add(soldierHolded);
            }
            ArrayList leadGeneralList = new ArrayList();
            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
                    leadGeneralList.Add(armyGeneralLead.General);
            }
            dbItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(army.City, holdedSoldierList, leadGeneralList, OnSaveArmyRobFightFinish, new object[] { army, targetArmy }, true);
            robFightDbList.Add(dbItem);
            dbItem = DbAccessItemGen.Instance.GenSaveArmyGeneralExpAndDevotionItem(army.City, army.GeneralLeadList, Convert.ToDateTime("1900-01-01"), OnSaveArmyRobFightFinish, new object[] { army, targetArmy }, true);
            robFightDbList.Add(dbItem);
            foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
            {
                // Equipment wear is saved per general from a DbSaveClone snapshot. The general
                // itself travels in the callback state.
                dbItem = DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(army.City, armyGeneralLead.General.DbSaveClone(), OnSaveArmyRobFightFinish, new object[] { army, targetArmy, armyGeneralLead }, true);
                robFightDbList.Add(dbItem);
            }

            //攻击方被俘武将
            if (captivedGeneralList.Count > 0 && army.FightResult == 2)
            {
                foreach (GeneralInfo captivedGeneral in captivedGeneralList)
                {
                    captivedGeneral.RaptiveTime = DateTime.Now;
                    captivedGeneral.DeelRaptiveGeneralTimer();
                    dbItem = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(army.City, targetArmy.City, captivedGeneral, OnSaveArmyRobFightFinish, new object[] { army, targetArmy, captivedGeneral }, true);
                    robFightDbList.Add(dbItem);
                    if (emperor != null && captivedGeneral.GeneralType == 1)
                    {
                        string chatStr = String.Format(StringConfig.Instance.GetString("280"), targetArmy.City.Emperor.EmperorName, army.City.Emperor.EmperorName, captivedGeneral.ShowName);
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(),
                                ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + chatStr));
                    }
                }
            }
            //攻击方逃走武将
            if (fleedGeneralList.Count > 0 && army.FightResult == 2)
            {
                foreach (GeneralInfo fleedGeneral in fleedGeneralList)
                {
                    OnlyFamousGenaralInfo onlyGeneral = GeneralManager.Instance.GetOnlyGeneralItem(fleedGeneral.ShowName);
                    if (onlyGeneral != null)
                    {
                        onlyGeneral.IsCaptive = 0;
                        onlyGeneral.IsRefresh = 0;
                        String onlySql = String.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", onlyGeneral.IsCaptive, (onlyGeneral.FamGeneral.Name ?? "").Replace("'", "''"));
                        DbAccessItem onlyItem = new DbAccessItem(onlySql, delegate(DbAccessItem ldbi)
                        {
                            if (ldbi.Result.ErrCode != 0)
                            {
                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.",
                                    ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                            }
                        }, null, true);
                        DbAccessPool.MainDbAccess.Push(onlyItem);
                        SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.", onlyGeneral.FamGeneral.Name);
                    }
                    EmperorInfo generalOwner = EmperorManager.Instance.GetEmperor(fleedGeneral.UserID);
                    if (generalOwner != null && !generalOwner.IsNPC)
                    {
                        FengShenTowerManager.Instance.DeleteGeneral(fleedGeneral.Name);
                    }
                    dbItem = DbAccessItemGen.Instance.GenSaveFireGeneralItem(army.City, fleedGeneral.DbSaveClone(), OnSaveArmyRobFightFinish, new object[] { army, targetArmy, fleedGeneral }, true);
                    robFightDbList.Add(dbItem);
                }
            }

            //防守方为玩家城市军队
            if (targetArmy.City != null && targetArmy.City.CityType == 0)
            {
                if (targetArmy.Task != EnumArmyTask.Idle)
                {
                    if (targetArmy.Status != EnumArmyStatus.Disband)
                    {
                        ArmyManager.Instance.SaveArmyInfoAsyncDeal(robFightDbList, targetArmy, OnSaveArmyRobFightFinish, new object[] { army, targetArmy }, true);
                    }
                    else
                    {
                        GeneralInfo cityGuard = targetArmy.City.GetCityGuard();
                        dbItem = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(targetArmy, EnumGeneralStatus.Idle, cityGuard, OnSaveArmyRobFightFinish, new object[] { army, targetArmy }, true);
                        robFightDbList.Add(dbItem);
                    }
                }
                holdedSoldierList = new ArrayList();
                if (targetArmy.City.HoldedSoldierList != null)
                {
                    foreach (CitySoldierInfo soldierHolded in targetArmy.City.HoldedSoldierList.Values)
                        holdedSoldierList.Add(soldierHolded);
                }
                leadGeneralList = new ArrayList();
                if (targetArmy.GeneralLeadList != null)
                {
                    foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
                        leadGeneralList.Add(armyGeneralLead.General);
                }
                dbItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(targetArmy.City, holdedSoldierList, leadGeneralList, OnSaveArmyRobFightFinish, new object[] { army, targetArmy }, true);
                robFightDbList.Add(dbItem);
                dbItem = DbAccessItemGen.Instance.GenSaveArmyGeneralExpAndDevotionItem(targetArmy.City, targetArmy.GeneralLeadList, cityGuardExpTime, OnSaveArmyRobFightFinish, new object[] { army, targetArmy }, true);
                robFightDbList.Add(dbItem);
                foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
                {
                    dbItem = DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(targetArmy.City, armyGeneralLead.General, OnSaveArmyRobFightFinish, new object[] { army, targetArmy, armyGeneralLead }, true);
                    robFightDbList.Add(dbItem);
                }
            }

            //防守方被俘武将
            if (captivedGeneralList.Count > 0 && targetArmy.FightResult == 2)
            {
                foreach (GeneralInfo captivedGeneral in captivedGeneralList)
                {
                    captivedGeneral.RaptiveTime = DateTime.Now;
                    captivedGeneral.DeelRaptiveGeneralTimer();
                    dbItem = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(targetArmy.City, army.City, captivedGeneral, OnSaveArmyRobFightFinish, new object[] { army, targetArmy, captivedGeneral }, true);
                    robFightDbList.Add(dbItem);
                    if (emperor != null && captivedGeneral.GeneralType == 1)
                    {
                        string chatStr = String.Format(StringConfig.Instance.GetString("309"), army.City.Emperor.EmperorName, targetArmy.City.Emperor.EmperorName, captivedGeneral.ShowName);
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(),
                                ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + chatStr));
                    }
                }
            }
            //防守方逃走武将
            if (fleedGeneralList.Count > 0 && targetArmy.FightResult == 2)
            {
                // Defender deserters get the same release, tower removal and fire-general item as
                // the attacker's. They are queued against the defending city.
                foreach (GeneralInfo fleedGeneral in fleedGeneralList)
                {
                    OnlyFamousGenaralInfo onlyGeneral = GeneralManager.Instance.GetOnlyGeneralItem(fleedGeneral.ShowName);
                    if (onlyGeneral != null)
                    {
                        onlyGeneral.IsCaptive = 0;
                        onlyGeneral.IsRefresh = 0;
                        String onlySql = String.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", onlyGeneral.IsCaptive, (onlyGeneral.FamGeneral.Name ?? "").Replace("'", "''"));
                        DbAccessItem onlyItem = new DbAccessItem(onlySql, delegate(DbAccessItem ldbi)
                        {
                            if (ldbi.Result.ErrCode != 0)
                            {
                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.",
                                    ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                            }
                        }, null, true);
                        DbAccessPool.MainDbAccess.Push(onlyItem);
                        SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.", onlyGeneral.FamGeneral.Name);
                    }
                    EmperorInfo generalOwner = EmperorManager.Instance.GetEmperor(fleedGeneral.UserID);
                    if (generalOwner != null && !generalOwner.IsNPC)
                    {
                        FengShenTowerManager.Instance.DeleteGeneral(fleedGeneral.Name);
                    }
                    dbItem = DbAccessItemGen.Instance.GenSaveFireGeneralItem(targetArmy.City, fleedGeneral, OnSaveArmyRobFightFinish, new object[] { army, targetArmy, fleedGeneral }, true);
                    robFightDbList.Add(dbItem);
                }
            }

            //特殊领地守军剩余兵数
            if (advField != null)
            {
                if (targetArmy.GeneralLeadList != null)
                {
                    String advSql = "";
                    foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
                    {
                        advSql += String.Format("update advfieldgeneralinfo set LeftSoldierNum={0} where AdvFieldID={1} and GeneralName='{2}';",
                            armyGeneralLead.Num, advField.AdvFieldID, (armyGeneralLead.General.ShowName ?? "").Replace("'", "''"));
                    }
                    dbItem = new DbAccessItem(advSql, OnSaveArmyRobFightFinish, new object[] { army, targetArmy }, true);
                    robFightDbList.Add(dbItem);
                }
            }
            // The whole batch is queued in one push. Every item except the separately pushed
            // unique-general updates reports back through OnSaveArmyRobFightFinish with the army
            // pair.
            DbAccessPool.MainDbAccess.Push(robFightDbList);
            #endregion

            #region 发放掉落物品
            ArrayList fallDownGoodsList = new ArrayList();
            // Drops go to the attacker on a win, or otherwise to the defending army's emperor.
            // Without a City the recipient is 0, and nothing is granted. Drops are only rolled on
            // an attacker win, so other cases arrive here with an empty dictionary.
            int fallDownUserID = army.FightResult == 1 ? army.City.Emperor.UserID : (targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0);
            if (fallDownUserID > 0)
            {
                PlayerInfo fallDownPlayer = PlayerManager.Instance.GetPlayer(fallDownUserID);
                if (fallDownDict.Count > 0)
                {
                    // Drops are serialised as "id=count" pairs joined by ";". For example, goods 7
                    // × 5 and goods 9 × 1 give "7=5;9=1".
                    string goodsStr = "";
                    foreach (KeyValuePair<int, int> fall in fallDownDict)
                    {
                        if (goodsStr != "") goodsStr += ";";
                        goodsStr += fall.Key.ToString() + "=" + fall.Value.ToString();
                    }
                    ErrInfo err;
                    // NoSave skips granting and leaves the granted list empty, so the bag update,
                    // broadcast and report list stay empty.
                    if (ConfigInfo.Instance.NoSave)
                    {
                        fallDownGoodsList = new ArrayList();
                        err = new ErrInfo();
                    }
                    else
                        err = PlayerInfo.ReceiptMoreBagGoods(fallDownUserID, goodsStr, false, 7, out fallDownGoodsList);
                    if (err.ErrCode == 0)
                    {
                        string broadcastStr = "";
                        PtBagGoodsList bagGoodsList = new PtBagGoodsList();
                        if (fallDownGoodsList != null)
                        {
                            foreach (PlayerBagGoodsInfo goods in fallDownGoodsList)
                            {
                                bagGoodsList.Add(FengShenNetwork.Instance.ConvertBagGoodsInfo(goods));
                                // Goods flagged NeedBroad 1 are collected into a broadcast line
                                // joined with "，". The count shown is the rolled count from
                                // fallDownDict, not the granted quantity.
                                if (goods.Goods != null && goods.Goods.NeedBroad == 1)
                                {
                                    if (broadcastStr != "") broadcastStr += "，";
                                    broadcastStr += String.Format(StringConfig.Instance.GetString("1060"), goods.Goods.GoodsName, HTBaseFunc.NullToInt(fallDownDict[goods.GoodsID]));
                                }
                            }
                        }
                        // The bag update is sent only while the recipient is online. The goods
                        // themselves were already granted by ReceiptMoreBagGoods.
                        if (fallDownPlayer != null)
                            FengShenNetwork.Instance.SvSendMsg(fallDownPlayer.SessionID, MallCallback.SendCallback.OnReceiveBagGoods(bagGoodsList));
                        // The server-wide drop broadcast goes out only for a plain field, never
                        // for a city or advanced field.
                        if (broadcastStr != "" && !field.HasBuildCity && advField == null)
                        {
                            broadcastStr = String.Format(StringConfig.Instance.GetString("281"), army.City.Emperor.EmperorName, field.Level, field.FieldTypeName, broadcastStr);
                            if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                                FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(),
                                    ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + broadcastStr));
                        }
                    }
                    SvLogger.Debug("FallDown After RobFight : GetUserID = {0}, GoodsStr = {1}.", fallDownUserID, goodsStr);
                }
            }
            #endregion

            #region 攻击方
            // A disbanded attacker is dismissed, and a returning one gets its return timer. An
            // attacker heading into the chained fight gets neither.
            if (army.Status == EnumArmyStatus.Disband)
            {
                ArmyManager.Instance.DismissCityArmy(army);
            }
            else if (army.Status == EnumArmyStatus.Return)
            {
                AddArmyReturnTimer(army, false);
            }
            #endregion

            #region 防守方

            // A disbanded defender is dismissed as a city army or a field army. A field army left
            // with no soldiers is dismissed even without Disband, unless it guards an advanced
            // field. A returning city army gets its timer.
            if (targetArmy.Status == EnumArmyStatus.Disband)
            {
                if (targetArmy.City != null)
                    ArmyManager.Instance.DismissCityArmy(targetArmy);
                else ArmyManager.Instance.DismissFieldArmy(field);
            }
            else if (targetArmy.City == null) //如果是野地的军队
            {
                bool IsAllLossSoldier = true;  //是否全部士兵损失完
                if (targetArmy.GeneralLeadList != null)
                {
                    foreach (ArmyGeneralLeadInfo item in targetArmy.GeneralLeadList.Values)
                    {
                        if (item.Num > 0)
                        {
                            IsAllLossSoldier = false;
                            break;
                        }
                    }
                }
                if (IsAllLossSoldier && advField == null)
                    ArmyManager.Instance.DismissFieldArmy(field);
            }
            else if (targetArmy.Status == EnumArmyStatus.Return)
            {
                AddArmyReturnTimer(targetArmy, false);
            }
            #endregion
            SvLogger.Debug("ArmyRobFight Over DataSave : ArmyID = {0}.", army.ArmyID);

            #region 保存战斗结果
            // The fight result is recorded with the goods actually granted and a flag for whether
            // the target was an advanced field.
            RecordFightResultInfo(army, targetArmy, emperor, eFightFor.Rob, fallDownGoodsList, advField != null ? true : false);
            #endregion


            #region 向前台发送数据
            // The attacker and the field owner receive both armies and their own city state. A
            // defending army whose emperor differs from the field owner also has its emperor
            // informed.
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);
            ArmyManager.Instance.SendArmyInformation(emperor, army);
            ArmyManager.Instance.SendArmyInformation(emperor, targetArmy);
            RefreshEmperorAndCityInfoAfterFightToClient(emperor, playerCity);
            //更改抵抗方状态
            if (targetArmy != null && targetArmy.City != null && (emperor == null || targetArmy.City.Emperor.UserID != emperor.UserID))
            {
                ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, army);
                ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, targetArmy);
                RefreshEmperorAndCityInfoAfterFightToClient(targetArmy.City.Emperor, targetArmy.City);
            }
            #endregion

            #region 发送战报
            string strAttWin = "";
            string strTarWin = "";

            // Only generals snapshotted before the fight are listed. LeadNum is survivors plus
            // losses, and ExpAdd is the experience gained. The format placeholders {10} to {13}
            // appear before {2} in the string, so argument order matters.
            foreach (ArmyGeneralLeadInfo armyGeneralLead in army.GeneralLeadList.Values)
            {
                if (!attOldExpList.ContainsKey(armyGeneralLead.General.Name))
                    continue;
                strAttWin += String.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                        armyGeneralLead.General.Name,
                        FengShenNetwork.Instance.ConvertXmlSpecialChar(armyGeneralLead.General.ShowName),
                        armyGeneralLead.ExpectLeadSoldier != null ? armyGeneralLead.ExpectLeadSoldier.SoldierID : 0,
                        armyGeneralLead.ExpectLeadSoldier != null ? armyGeneralLead.ExpectLeadSoldier.Name : "",
                        armyGeneralLead.Num + armyGeneralLead.LossNum,
                        armyGeneralLead.LossNum,
                        armyGeneralLead.InjuredRate,
                        armyGeneralLead.InjuredNum,
                        armyGeneralLead.Num,
                        armyGeneralLead.General.CurrExp - Convert.ToInt64(attOldExpList[armyGeneralLead.General.Name]),
                        armyGeneralLead.General.Level, armyGeneralLead.General.Icon, armyGeneralLead.OrderID, armyGeneralLead.General.Gender);
            }
            strAttWin = "\n<General>" + strAttWin + "\n</General>";

            #region 攻击方资源抢夺
            String gatherResource = "";
            // Taken resources are listed only on a win. Gold takes its name from a fixed text key,
            // and every other resource takes ResourceInfo's name. Amounts are cast to int.
            if (army.TakeResourceList != null && army.FightResult == 1)
            {
                String strData = "";
                foreach (EnumNamed resource in army.TakeResourceList.Keys)
                {
                    String resourceName;
                    if (resource == EnumNamed.Gold)
                        resourceName = StringConfig.Instance.GetString("154");
                    else
                    {
                        ResourceInfo resourceInfo = ResourceInfoManager.Instance.GetResourceInfo(resource);
                        resourceName = resourceInfo.ResourceName;
                    }
                    strData += String.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Num=\"{2}\"/>",
                      ((int)resource).ToString(),
                      resourceName,
                      (int)army.TakeResourceList[resource]);
                }
                if (strData != "")
                    strData = "\n<Resource>" + strData + "</Resource>";
                gatherResource = strData;
            }
            #endregion

            // The attacker section wraps the general list and the resources, and shows the
            // reputation actually added after the limit adjustment.
            strAttWin = String.Format("\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
                army.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.Emperor.EmperorName), getReputation,
                army.City.Emperor.Icon, army.City.Emperor.Gender) + strAttWin + gatherResource + "\n</Attacker>";

            #region 防守方
            foreach (ArmyGeneralLeadInfo armyGeneralLead in targetArmy.GeneralLeadList.Values)
            {
                if (!defOldExpList.ContainsKey(armyGeneralLead.General.Name))
                    continue;
                strTarWin += String.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                        armyGeneralLead.General.Name,
                        FengShenNetwork.Instance.ConvertXmlSpecialChar(armyGeneralLead.General.ShowName),
                        armyGeneralLead.ExpectLeadSoldier != null ? armyGeneralLead.ExpectLeadSoldier.SoldierID : 0,
                        armyGeneralLead.ExpectLeadSoldier != null ? armyGeneralLead.ExpectLeadSoldier.Name : "",
                        armyGeneralLead.Num + armyGeneralLead.LossNum,
                        armyGeneralLead.LossNum,
                        armyGeneralLead.InjuredRate,
                        armyGeneralLead.InjuredNum,
                        armyGeneralLead.Num,
                        armyGeneralLead.General.CurrExp - Convert.ToInt64(defOldExpList[armyGeneralLead.General.Name]),
                        armyGeneralLead.General.Level, armyGeneralLead.General.Icon, armyGeneralLead.OrderID, armyGeneralLead.General.Gender);
            }
            #endregion
            strTarWin = "\n<General>" + strTarWin + "\n</General>";

            // A defender with no City shows an empty emperor name and 0 for icon and gender.
            strTarWin = String.Format("\n<Defencer Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">", targetArmy.FightResult,
                FengShenNetwork.Instance.ConvertXmlSpecialChar(targetArmy.City != null ? targetArmy.City.Emperor.EmperorName : ""), tarGetReputation
                , targetArmy.City != null ? targetArmy.City.Emperor.Icon : 0, targetArmy.City != null ? targetArmy.City.Emperor.Gender : 0) + strTarWin + "\n</Defencer>";

            // Captured and deserted generals are listed in both the attack and defence reports.
            string strCaptivedGeneral = "";
            if (captivedGeneralList.Count > 0)
            {
                foreach (GeneralInfo captivedGeneral in captivedGeneralList)
                {
                    strCaptivedGeneral += String.Format("\n<CaptivedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                                        captivedGeneral.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(captivedGeneral.ShowName), captivedGeneral.Level, captivedGeneral.Icon, captivedGeneral.Gender);
                }
            }
            string strFleedGeneral = "";
            if (fleedGeneralList.Count > 0)
            {
                foreach (GeneralInfo fleedGeneral in fleedGeneralList)
                {
                    strFleedGeneral += String.Format("\n<FleedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                        fleedGeneral.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(fleedGeneral.ShowName), fleedGeneral.Level, fleedGeneral.Icon, fleedGeneral.Gender);
                }
            }

            //格式化掉落信息
            string fallDownStr = "";
            // The drop list is built from the goods actually granted, not from the rolled
            // dictionary.
            if (fallDownGoodsList != null && fallDownGoodsList.Count > 0)
            {
                foreach (PlayerBagGoodsInfo goods in fallDownGoodsList)
                {
                    fallDownStr += string.Format("\n<Item GoodsID=\"{0}\" GoodsName=\"{1}\" Num=\"{2}\"/>",
                                                     goods.GoodsID, goods.Goods.GoodsName, goods.Num);
                }
                fallDownStr = "\n<FallDownGoods>" + fallDownStr + "\n</FallDownGoods>";
            }


            // On a win the attack report gets the drops and Result 1 with the taken resources, or
            // Result 4 when a garrison remains. A loss or draw gets Result 2. Each Result line
            // ends with the limit-state note.
            string strRobReport = strReport + strAttWin + strTarWin + strCaptivedGeneral + strFleedGeneral;
            if (army.FightResult == 1)
            {
                strRobReport = strRobReport + fallDownStr;
                if (targetDefArmy == null)
                    strRobReport = strRobReport + "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("282") + FengShenNetwork.Instance.ConvertXmlSpecialChar(strAttWinRobValue) + GetLimitReportInfo(limitReg) + "</Result>";
                else
                    strRobReport = strRobReport + "\n<Result Value=\"4\">" + StringConfig.Instance.GetString("283") + GetLimitReportInfo(limitReg) + "</Result>";
            }
            else
            {
                strRobReport = strRobReport + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("284") + GetLimitReportInfo(limitReg) + "</Result>";
            }
            strRobReport = @"<RobReport>" + strRobReport + "\n</RobReport>";
            // The defence report shows Result 1 on a win or draw, with drops only on a win. On a
            // loss it shows Result 2, using a different text depending on whether another garrison
            // remains.
            string strRobReportDef = strReport + strAttWin + strTarWin + strCaptivedGeneral + strFleedGeneral;
            if (targetArmy.FightResult == 1 || targetArmy.FightResult == 3)
            {
                if (targetArmy.FightResult == 1)
                    strRobReportDef = strRobReportDef + fallDownStr;
                strRobReportDef = strRobReportDef + "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("285") + GetLimitReportInfo(tarLimitReg) + "</Result>";
            }
            else
            {
                if (targetDefArmy == null)
                    strRobReportDef = strRobReportDef + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("286") + GetLimitReportInfo(tarLimitReg) + "</Result>";
                else
                    strRobReportDef = strRobReportDef + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("287") + GetLimitReportInfo(tarLimitReg) + "</Result>";
            }
            strRobReportDef = @"<RobDefenceReport>" + strRobReportDef + "\n</RobDefenceReport>";

            string reportSourcePos = army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString();
            string reportTargetPos = army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString();
            // The plain target name uses the formatted field name with its level. The alternate
            // name prefers the AdvField name, and only the attacker's report without a League uses
            // it.
            string reportTargetName = (field.HasBuildCity && playerCity != null) ? playerCity.CityName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018"));
            string reportTargetNameAdv = (field.HasBuildCity && playerCity != null) ? playerCity.CityName : (advField != null ? advField.AdvFieldName : field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")));

            // A non-empty League adds the opponent's user ID to the report. For the attacker this
            // also requires the field to have an owner.
            if (emperor != null && army.City.Emperor.League != "")
                Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("207"), army.City.CityName,
                    reportSourcePos, reportTargetName, reportTargetPos, strRobReport, emperor.UserID);
            else
                Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("207"), army.City.CityName,
                    reportSourcePos, reportTargetNameAdv, reportTargetPos, strRobReport);
            // The field owner gets the defence report unless it is an NPC.
            if (emperor != null && !emperor.IsNPC)
            {
                if (emperor.League != "")
                    Singleton<ReportTable>.Instance.AddReport(emperor.UserID, "1", StringConfig.Instance.GetString("208"), army.City.CityName,
                        reportSourcePos, reportTargetName, reportTargetPos, strRobReportDef, army.City.Emperor.UserID);
                else
                    Singleton<ReportTable>.Instance.AddReport(emperor.UserID, "1", StringConfig.Instance.GetString("208"), army.City.CityName,
                        reportSourcePos, reportTargetName, reportTargetPos, strRobReportDef);
            }
            // A defending army owned by someone other than the field owner sends that owner the
            // same defence report.
            if (targetArmy.City != null && (emperor == null || emperor.UserID != targetArmy.City.Emperor.UserID))
            {
                if (targetArmy.City.Emperor.League != "")
                    Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "1", StringConfig.Instance.GetString("208"), army.City.CityName,
                        reportSourcePos, reportTargetName, reportTargetPos, strRobReportDef, army.City.Emperor.UserID);
                else
                    Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "1", StringConfig.Instance.GetString("208"), army.City.CityName,
                        reportSourcePos, reportTargetName, reportTargetPos, strRobReportDef);
            }



            // Clearing an advanced field is announced with the granted goods and the hours until
            // its refresh hour. For example, with a refresh hour of 5, hour 3 gives 2 and hour 10
            // gives 24 - 10 + 5 = 19. The refresh hour itself gives 24.
            if (advField != null && advField.CurrTotalPopulation <= 0 && army.FightResult == 1)
            {
                string fallDownStr2 = "";
                if (fallDownGoodsList != null && fallDownGoodsList.Count > 0)
                {
                    foreach (PlayerBagGoodsInfo goods in fallDownGoodsList)
                    {
                        if (fallDownStr2 != "") fallDownStr2 += ",";
                        fallDownStr2 += String.Format(StringConfig.Instance.GetString("1060"), goods.Goods.GoodsName, HTBaseFunc.NullToInt(fallDownDict[goods.GoodsID]));
                    }
                }
                int advDefRestoreTime = 0;
                //复活时间
                if (currTime.Hour < ConfigInfo.Instance.AdvFieldRefreshTime)
                    advDefRestoreTime = ConfigInfo.Instance.AdvFieldRefreshTime - currTime.Hour;
                else
                    advDefRestoreTime = 24 - currTime.Hour + ConfigInfo.Instance.AdvFieldRefreshTime;
                string strTemp = StringConfig.Instance.GetString("2120");
                string showStr = String.Format(strTemp, army.City.Emperor.EmperorName, advField.AdvFieldName, advField.MapPos.X, advField.MapPos.Y, fallDownStr2, advDefRestoreTime);
                if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                    FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(),
                        ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(
                        StringConfig.Instance.GetString("1"), -1, "0" + showStr));
            }

            SvLogger.Debug("ArmyRobFight Over SendReport : ArmyID = {0}.", army.ArmyID);
            #endregion

            #region 被俘武将清理
            // Captured generals lose their LeadSoldier only after all reports and saves have read
            // them.
            foreach (GeneralInfo capturedGeneral in captivedGeneralList)
            {
                capturedGeneral.LeadSoldier = null;
            }
            #endregion

            #region 攻击方胜利，与剩余守军继续战斗
            // The chained fight starts here. Statuses are set, each army becomes the other's
            // AdverseArmy, and FigthType 2 marks the garrison as counterattacking, which lets a
            // win in its own settlement resume gathering. The attacker's FightOrder is incremented
            // while the garrison's restarts at 1. Both armies are reinitialised before InitFight.
            if (army.FightResult == 1 && targetDefArmy != null)
            {
                army.WorkStartTime = currTime;

                targetDefArmy.Status = EnumArmyStatus.Fight;

                targetDefArmy.WorkStartTime = army.WorkStartTime;
                foreach (ArmyGeneralLeadInfo item in targetDefArmy.GeneralLeadList.Values)
                {
                    item.General.State = EnumGeneralStatus.Fight;
                }
                army.AdverseArmy = targetDefArmy;
                targetDefArmy.FigthType = 2;//反击
                targetDefArmy.AdverseArmy = army;
                ArmyManager.Instance.SendArmyInformation(emperor, targetDefArmy);
                if (targetDefArmy != null && targetDefArmy.City != null && (emperor == null || targetDefArmy.City.Emperor.UserID != emperor.UserID))
                {
                    ArmyManager.Instance.SendArmyInformation(targetDefArmy.City.Emperor, army, false);//已经是交战状态
                    ArmyManager.Instance.SendArmyInformation(targetDefArmy.City.Emperor, targetDefArmy, false);
                }
                // 启动战斗信息
                SvLogger.Debug("ArmyRobFight Go : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, TargetArmyID = {5}, TargetArmyTask = {6}.",
                   army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, targetDefArmy.ArmyID, targetDefArmy.Task);

                army.FightOrder++;
                InitArmyBeforeFight(army);
                targetDefArmy.FightOrder = 1;//被迫防守，重新开始
                InitArmyBeforeFight(targetDefArmy);
                Singleton<FightManager>.Instance.InitFight(army.City.Emperor.UserID, army, targetDefArmy.City != null ? targetDefArmy.City.Emperor.UserID : 0, targetDefArmy);
            }
            else if (army.FightResult == 1 && targetDefArmy == null)
            {
                //添加操作记录
                if (field.HasBuildCity) OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "PlunderCity-" + field.CityType.ToString(), "Plunder", "");
                else
                {
                    if (field.OwnerID == 0 && field.CityID == 0) field.OpenTime = currTime;
                    OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "PlunderField-" + field.Level.ToString(), "Plunder", "");
                }
            }
            #endregion

            #region 刷新抢夺后目标的野地/城市信息，并且发送给客户端
            // Only when no garrison remains is the map refreshed for the attacker and arrival
            // processing run. The extra true flag is passed when an advanced field's population
            // has reached 0.
            if (targetDefArmy == null)
            {
                RefreshMapFieldToPlayer(army.City.Emperor.UserID, field);

                if (advField == null || advField.CurrTotalPopulation > 0)
                    OtherArmyArriave(army, army.TargetPos, currTime);
                else
                    OtherArmyArriave(army, army.TargetPos, currTime, true);
            }
            #endregion
            SvLogger.Debug("ArmyRobFight Over End : ArmyID = {0}.", army.ArmyID);
        }

    }
}
