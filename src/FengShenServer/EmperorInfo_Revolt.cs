/*
 * Settles a revolt battle between a city's army and the army that fought it. It runs in two
 * passes, attacker first and defender second. Each pass books injured soldiers into the city's
 * stock, shares kill experience among the generals weighted by level squared, and lowers devotion
 * after a forced retreat. It then rolls captures and desertions, drains strength and equipment
 * durability, and sets the next army status. After that it queues one batch of database writes,
 * clears the attacking city's laird and enslave links when the attacker's result is Success or
 * Faild, and pushes army and city refreshes and XML battle reports to every emperor involved.
 * Finally it either starts a follow-up fight against another army stationed at the city or lets
 * the march end. Captured and deserting generals from both passes share two lists that later drive
 * the saves and the report elements.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Timers;
using FengShenServer.Game;
using FengShenServer.InfoDefine;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// army is the revolting side and targetArmy its opponent. Both armies must already hold
        /// their FightResult, GeneralLeadList losses, KillList and survivor counts when this method
        /// is called. fightReport is placed verbatim between FightReport tags in the report XML.
        /// </summary>
        public void ArmyRevoltFightOver(ArmyInfo army, ArmyInfo targetArmy, string fightReport)
        {
            // The field at the attacker's target position. Its HasBuildCity flag picks general
            // states, army statuses and report target names, and it is the argument to
            // DismissFieldArmy when the defender has no city.
            MapFieldInfo mapInfo = MapManager.Instance.GetField(army.TargetPos);
            // The emperor who owns the attacker city's laird city. It stays null when LairdUserID
            // is 0 or the lookup finds nobody. It supplies the defender's kill-experience bonus
            // and leaderLimitState, and it receives its own reports and refreshes.
            EmperorInfo leaderEmperor = null;
            if (army != null && army.City != null && army.City.LairdUserID > 0)
            {
                leaderEmperor = EmperorManager.Instance.GetEmperor(army.City.LairdUserID);
            }
            // targetCity is the attacking army's own city, not the defender's. The residence-army
            // search, the RegularityCalc call and the EnslaveRevolt operate key all refer to that
            // city.
            PlayerCityInfo targetCity = army.City;

            // Generals who desert in either pass go here. The list drives the fire-general saves
            // and the FleedGeneral report elements.
            ArrayList expireList = new ArrayList();
            // Generals captured in either pass go here. Because the list is shared, each later
            // save loop checks its own side's FightResult to decide whether it applies.
            ArrayList captiveList = new ArrayList();
            // One shared random source feeds every capture roll in this method.
            Random rdm = FengShenNetwork.Instance._rdm;
            // One timestamp is used for every work time, task start and strength save time set
            // here, so all records of this battle agree.
            DateTime now = FengShenNetwork.Instance.GetTime(0);
            int tmpLairdCityID = army.City.LairdCityID;
            // Snapshot of each attacker general's experience, keyed by Name, taken before any
            // experience is granted. The report later subtracts it to show ExpAdd. Hashtable.Add
            // throws on a duplicate key, so general names must be unique within one army.
            Hashtable totalAttGeneralOldExp = new Hashtable();
            foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
            {
                totalAttGeneralOldExp.Add(agli.General.Name, agli.General.CurrExp);
            }
            // Same snapshot for the defender's generals, used for the defender's ExpAdd column.
            Hashtable totalDefGeneralOldExp = new Hashtable();
            foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
            {
                totalDefGeneralOldExp.Add(agli.General.Name, agli.General.CurrExp);
            }

            {
                // Logs the battle outcome with both army IDs before any state is changed.
                SvLogger.Debug( "ArmyRevoltFight Over : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, TargetArmyID = {5}, TargetArmyTask = {6}, Result = {7}.",
                    army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, targetArmy.ArmyID, targetArmy.Task, army.FightResult);
            }

            //准备战报提示信息
            string intro = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" Task=\"{6}\"/>";
            // Builds the report intro. The target name is the attacker's own city name when the
            // field has a city and targetCity is set; otherwise it is the field type name. Names
            // pass through ConvertXmlSpecialChar before being placed in the attributes.
            intro = string.Format(intro, FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.MapPos.X, army.MapPos.Y,
                                FengShenNetwork.Instance.ConvertXmlSpecialChar(mapInfo.HasBuildCity && targetCity != null ? targetCity.CityName : mapInfo.FieldTypeName),
                                army.TargetPos.X, army.TargetPos.Y,(int)(army.Task));
            // The battle narrative is appended as is, inside a FightReport element.
            intro += "\n<FightReport>\n"+fightReport+"\n</FightReport>";

            // Set only when the attacker won and another hostile army is still stationed at the
            // city. A non-null value means a second fight starts at the end of this method instead
            // of the march ending.
            ArmyInfo targetOccupyArmy = null;
            // The search runs only on Success; for any other result targetOccupyArmy stays null.
            if (army.FightResult == (int)EnumBattleFieldFightResult.Success)
            {
                // Residence armies at the attacker's own city, checked in list order.
                ArrayList objList = ArmyManager.Instance.GetCityResidenceArmyList(targetCity);
                for (int i = 0; i < objList.Count; i++)
                {
                    // The first army that is not the defeated defender and is either cityless or
                    // owned by a different emperor than the attacker is kept. For example, with
                    // [targetArmy, X owned by the laird], X is chosen.
                    targetOccupyArmy = (ArmyInfo)objList[i];
                    if (targetOccupyArmy.ArmyID != targetArmy.ArmyID && (targetOccupyArmy.City == null || (targetOccupyArmy.City != null && targetOccupyArmy.City.Emperor != army.City.Emperor)))
                    {
                        break;
                    }
                    // Reset on every miss, so the variable is null after the loop when no army
                    // qualifies.
                    targetOccupyArmy = null;
                }
            }

            int totalAttGenLvl = 0;
            foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
            {
                if (agli.General != null && agli.General.LeadSoldier != null)
                    totalAttGenLvl += agli.General.LeadSoldierNum * agli.General.LeadSoldier.Population;
            }
            int totalDefGenLvl = 0;
            foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
            {
                if (agli.General != null && agli.General.LeadSoldier != null)
                    totalDefGenLvl += agli.General.LeadSoldierNum * agli.General.LeadSoldier.Population;
            }
            // Marks the end of the attacker's current work at the shared timestamp.
            army.WorkEndTime = now;
            // Limit states gate the capture rules below and pick the limit text appended to each
            // report. limitState belongs to the attacker's emperor and leaderLimitState to the
            // laird.
            int limitState = 0;
            if (army.City.Emperor != null)
            {
                limitState = GetLimitState(army.City.Emperor);
            }

            int leaderLimitState = 0;
            if (leaderEmperor != null)
            {
                leaderLimitState = GetLimitState(leaderEmperor);
            }

            // The injury percentage is the configured base plus the attacker emperor's battlefield
            // bonus, computed with a denominator of 100 and truncated to int.
            int injureRate = ConfigInfo.Instance.ArmyInjureRate + (int)army.City.Emperor.GetCumulateEffect_BattleField((int)EnumCumulateEffectBattleFieldType.InjuryRateAdd, 100);
            foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
            {
                agli.InjuredRate = injureRate;
                // Integer percentage of the losses; for example, LossNum 250 at a rate of 30 gives
                // 75 injured. The fraction is dropped, so 3 losses at 30% give 0.
                agli.InjuredNum = agli.LossNum * agli.InjuredRate / 100;
               if (agli.General.LeadSoldier != null)
                {
                    // Injured soldiers are added to the city's held-soldier record for the led
                    // soldier type.
                    CitySoldierInfo csi1 = army.City.GetHoldedSoldier(agli.General.LeadSoldier.SoldierID);
                    if (csi1 == null)
                    {
                        // When the city has no record for that soldier type yet, an empty one is
                        // registered first so the injured count has somewhere to go.
                        csi1 = new CitySoldierInfo();
                        csi1.SoldierItem = agli.General.LeadSoldier;
                        csi1.City = army.City;
                        csi1.Num = 0;
                        csi1.InjuredNum = 0;
                        csi1.FleeNum = 0;
                        army.City.AddHoldedSoldier(csi1);
                    }
                    csi1.InjuredNum += agli.InjuredNum;
                }
            }
            bool hasSoldier = false;
            foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
            {
                // LeadSoldierNum becomes the survivor count. The totals computed above used the
                // pre-battle value, so they had to run first.
                agli.General.LeadSoldierNum = agli.Num;
                if (agli.General.LeadSoldierNum == 0) { }
                else hasSoldier = true;
            }
            long getAtkArmyExp = 0;
            int totalAttGenLvLvl = 0;
            int totalKillSoldierQty = 0;
            // Kill experience is computed as against an NPC unless a laird emperor exists and is a
            // player.
            bool isEnemyNpc = true;
            if (leaderEmperor != null && !leaderEmperor.IsNPC)
                isEnemyNpc = false;
            // The attacker emperor's kill-experience bonus. The flag below tells
            // CalcKillSoldierExp whether to apply it; any non-zero value switches it on.
            double addKillTroopExpEffect = army.City.Emperor.GetCumulateEffect_BattleField((int)EnumCumulateEffectBattleFieldType.KillTroopExpAdd, 100);
            Boolean isKillTroopExpAdd = false;
            if (addKillTroopExpEffect != 0)
            {
                isKillTroopExpAdd = true;
            }
            foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
            {
                if (agli.General != null)
                    totalAttGenLvLvl += agli.General.Level * agli.General.Level;
                // KillList maps soldier IDs to kill counts. IDs with no known SoldierInfo add
                // neither experience nor population.
                foreach (DictionaryEntry de in agli.KillList)
                {
                    int killSoldierId = (int)de.Key;
                    int killNum = (int)de.Value;
                    SoldierInfo killSoldier = SoldierInfoManager.Instance.GetItem(killSoldierId);
                    if (killSoldier != null)
                    {
                        getAtkArmyExp += CalcKillSoldierExp(killSoldier, killNum, isEnemyNpc, isKillTroopExpAdd, addKillTroopExpEffect, army.City.Emperor);
                        totalKillSoldierQty += killSoldier.Population * killNum;
                    }
                }
                // After a forced retreat, each attacker general loses 1 devotion if it has any
                // left and its Name does not start with an underscore. A general at 1 reaches 0
                // here and can then desert in the retreat branch below.
                if (army.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack && agli.General.Devotion > 0
                    && !agli.General.Name.StartsWith("_"))
                    agli.General.Devotion -= 1;
            }

            SvLogger.Debug("RevoltAttArmyGeneral ExpAllot Begin : totalAttGetExp = {0}, totalAttGenLvl = {1}.", getAtkArmyExp, totalAttGenLvLvl);
            foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
            {
                if (agli.General != null)
                {
                    // Each general's share is total experience times level squared over the sum of
                    // level squares, computed in long before the cast. For example, 1000
                    // experience with levels 10 and 20 gives a divisor of 500, so the shares are
                    // 200 and 800.
                    int addExp = (int)((getAtkArmyExp * agli.General.Level * agli.General.Level) / totalAttGenLvLvl);
                    // TopExp may reduce the share before it is added. When NoSave is configured
                    // the grant becomes 0, but the line is still logged.
                    addExp = agli.General.TopExp(addExp);
                    if (ConfigInfo.Instance.NoSave)
                        addExp = 0;
                    SvLogger.Debug("RevoltAttArmyGeneral ExpAllot Step : General = {0}, ShowName = {1}, Level = {2}, BeforeCurrExp = {3}, addExp = {4}.",
                        agli.General.Name, agli.General.ShowName, agli.General.Level, agli.General.CurrExp, addExp);
                    // The ExpAdd value in the report is taken from this increase.
                    agli.General.CurrExp += addExp;
                }
            }
            SvLogger.Debug("RevoltAttArmyGeneral ExpAllot End.");

            // After a plain defeat, or after a win with no follow-up fight, attacker generals go
            // to Warpath, matching the return march set below. A win with a follow-up leaves the
            // states to the follow-up block at the end.
            if (army.FightResult == (int)EnumBattleFieldFightResult.Faild || (army.FightResult == (int)EnumBattleFieldFightResult.Success && targetOccupyArmy == null))
            {
                foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
                {
                    agli.General.State = EnumGeneralStatus.Warpath;
                }
            }
            else if (army.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack)
            {
                // Collects this side's deserters for the disaster report sent to the attacker.
                ArrayList gList = new ArrayList();
                foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
                {
                    bool isPassive = false;
                    // A capture is only attempted when devotion is below 30, the defender has a
                    // city owned by a non-NPC emperor, and the laird's limit state is not
                    // LimitDefence.
                    if (agli.General.Devotion < 30 && targetArmy.City != null
                        && !targetArmy.City.Emperor.IsNPC && leaderLimitState != (int)EnumPVPBattlefieldState.LimitDefence)
                    {
                        // The roll is uniform over 1 to 100 inclusive. A smaller value favours
                        // capture.
                        int addKillGeneralFledRateEffect = rdm.Next(1, 101);
                        // Unless the laird is under LimitAttack, the defender emperor's VIP and
                        // PVP capture bonuses shrink the roll to roll*100/(100+bonus). For
                        // example, a roll of 60 with a bonus of 20 becomes 6000/120 = 50.
                        if (targetArmy.City != null && leaderLimitState != (int)EnumPVPBattlefieldState.LimitAttack)
                        {
                            int guardAddCaptiveRate = 0;
                            guardAddCaptiveRate = targetArmy.City.Emperor.GetCumulateEffect_VipAdd((int)EnumCumulateEffectVIPType.AddCaptiveRateInBattleField, 2);
                            guardAddCaptiveRate += targetArmy.City.Emperor.GetCumulateEffect_VipAdd((int)EnumCumulateEffectVIPType.AddCaptiveRateInBossBattle, 4);
                            guardAddCaptiveRate += targetArmy.City.Emperor.GetCumulateEffect_PVPAdd((int)EnumBufferActionType.ADD_OCCUPY_CAPTIVE_RATE);
                            addKillGeneralFledRateEffect = (addKillGeneralFledRateEffect * 100) / (100 + guardAddCaptiveRate);
                        }
                        // Capture happens when the adjusted roll is below GetCaptiveRate, but only
                        // if the defender's emperor does not already hold this general.
                        if (addKillGeneralFledRateEffect < GetCaptiveRate(agli.General, army, targetArmy))
                        {
                            if (!GeneralManager.Instance.CheckEmperorHoldGeneral(targetArmy.City.Emperor, agli.General))
                            {
                                isPassive = true;
                                captiveList.Add(agli.General);
                                // The general leaves the attacker city and joins the defender city
                                // in Captive state. isPassive stops the same general from also
                                // being treated as a deserter.
                                army.City.RemoveGeneral(agli.General, true);
                                agli.General.State = EnumGeneralStatus.Captive;
                                targetArmy.City.AddGeneral(agli.General);
                                SvLogger.Debug("GeneralCaptived After RevoltFight : FromUserId = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                    army.City.Emperor.UserID, army.City.CityID, targetArmy.City.Emperor.UserID, targetArmy.City.CityID, agli.General.Name, agli.General.ShowName, addKillGeneralFledRateEffect, agli.General.CaptiveRate);
                            }
                        }
                    }
                    // Any general left with zero devotion who was not captured deserts. It is
                    // removed from the city with the false flag, set to None, and listed for both
                    // the report and the fire-general saves.
                    if (agli.General.Devotion == 0 && !isPassive)
                    {
                        gList.Add(agli.General);
                        expireList.Add(agli.General);

                        army.City.RemoveGeneral(agli.General, false);
                        agli.General.State = EnumGeneralStatus.None;
                        SvLogger.Debug("GeneralFleed After RevoltFight : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                            army.City.Emperor.UserID, army.City.CityID, agli.General.Name, agli.General.ShowName);
                    }
                    // Everyone who was neither captured nor deserted goes back to Idle.
                    if (agli.General.State != EnumGeneralStatus.Captive && agli.General.State != EnumGeneralStatus.None)
                        agli.General.State = EnumGeneralStatus.Idle;
                }
                // Player emperors get a disaster report naming the deserters; NPC emperors get
                // none. The intro repeats the attacker city as both source and target.
                if (gList.Count > 0 && !army.City.Emperor.IsNPC)
                {
                    string tmpContent2 = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>";
                    tmpContent2 = string.Format(tmpContent2, army.City.CityName, army.City.Position.X, army.City.Position.Y, army.City.CityName, army.City.Position.X, army.City.Position.Y);
                    string gStr = "";
                    int totalNum = 0;
                    // Names are joined with the 、 separator and none after the last one, so [A, B,
                    // C] becomes "A、B、C".
                    foreach (GeneralInfo tmpGeneral in gList)
                    {
                        totalNum++;
                        if (totalNum == gList.Count)
                        {
                            gStr += tmpGeneral.ShowName;
                        }
                        else
                            gStr += tmpGeneral.ShowName + "、";
                    }
                    // The joined names fill string 10001. The message is wrapped in Message and
                    // DisasterReport elements and filed under the Fire report type.
                    tmpContent2 += string.Format(StringConfig.Instance.GetString("10001"), gStr);
                    tmpContent2 = "\n<Message>" + tmpContent2 + "</Message>";
                    tmpContent2 = "<DisasterReport>" + tmpContent2 + "</DisasterReport>";
                    Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID
                        , ((int)RePortType.Fire).ToString(), StringConfig.Instance.GetString("137"), army.City.CityName, army.City.Position.X.ToString() + "," + army.City.Position.Y.ToString(), "", "", tmpContent2);
                }
            }
            // Strength drain by result: Success and Faild take 3% of base Strength, a forced
            // retreat takes 20%, and each amount is truncated. If the drain would leave 0 or less,
            // strength is set to 1. For example, Strength 150 with CurrStrength 20 after a forced
            // retreat loses 30, goes to -10 and is set to 1.
            foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
            {
                switch (army.FightResult)
                {
                    case (int)EnumBattleFieldFightResult.Success:
                        if (agli.General.CurrStrength - (int)(agli.General.Strength * 0.03) > 0)
                        {
                            agli.General.CurrStrength -= (int)(agli.General.Strength * 0.03);
                        }
                        else
                        {
                            agli.General.CurrStrength = 1;
                        }
                        break;
                    case (int)EnumBattleFieldFightResult.AttackerFailForcedBack:
                        if (agli.General.CurrStrength - (int)(agli.General.Strength * 0.2) > 0)
                        {
                            agli.General.CurrStrength -= (int)(agli.General.Strength * 0.2);
                        }
                        else
                        {
                            agli.General.CurrStrength = 1;
                        }
                        break;
                    case (int)EnumBattleFieldFightResult.Faild:
                        if (agli.General.CurrStrength - (int)(agli.General.Strength * 0.03) > 0)
                        {
                            agli.General.CurrStrength -= (int)(agli.General.Strength * 0.03);
                        }
                        else
                        {
                            agli.General.CurrStrength = 1;
                        }
                        break;
                }

                agli.General.CurrStrength = agli.General.CurrStrength;
                agli.General.CurrEnergy = agli.General.CurrEnergy;
                // Stamps the strength save time with the battle timestamp.
                agli.General.LastSaveCurrTime = now;
                if (agli.General.EquipList != null)
                {
                    foreach (DictionaryEntry de in agli.General.EquipList)
                    {
                        GeneralEquipInfo gei = (GeneralEquipInfo)de.Value;
                        // Every equipped item loses 5 durability after a forced retreat and 1
                        // otherwise, and is clamped at 0.
                        gei.Endure -= army.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack ? 5 : 1;
                        if (gei.Endure < 0)
                            gei.Endure = 0;
                    }
                }
            }
            string tmpContent = "";
            // A win with a follow-up fight leaves the army's status untouched, so it stays in
            // place for the next battle.
            if (army.FightResult == (int)EnumBattleFieldFightResult.Success)
            {
                if (targetOccupyArmy == null)
                {
                    army.Status = EnumArmyStatus.Return;
                    army.TaskStartTime = now;
                    // The return travel time is derived from the army's go-war speed between its
                    // city and the target position, measured from now.
                    army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                }
            }
            else if (army.FightResult == (int)EnumBattleFieldFightResult.Faild)
            {
                // A plain defeat also sends the army home with a travel time computed the same
                // way.
                army.Status = EnumArmyStatus.Return;
                army.TaskStartTime = now;
                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
            }
            else if (army.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack)
                army.Status = EnumArmyStatus.Disband;

            // A forced retreat dismisses the army. A returning army gets a timer that fires when
            // the march back ends.
            if (army.Status == EnumArmyStatus.Disband)
                ArmyManager.Instance.DismissCityArmy(army);
            else if (army.Status == EnumArmyStatus.Return)
                AddArmyReturnTimer(army, false);

            targetArmy.WorkEndTime = now;
            // Injured soldiers are booked for the defender only when it belongs to a city. A
            // cityless field army records no injured here.
            if (targetArmy.City != null)
            {
                //1.更新队伍中参战武将的伤兵状态
                int injureRate1 = ConfigInfo.Instance.ArmyInjureRate + (int)targetArmy.City.Emperor.GetCumulateEffect_BattleField((int)EnumCumulateEffectBattleFieldType.InjuryRateAdd, 100);
                // Same as the attacker pass: the rate includes the defender emperor's bonus, and
                // the injured count is LossNum*rate/100, truncated.
                foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
                {
                    agli.InjuredRate = injureRate1;
                    agli.InjuredNum = agli.LossNum * agli.InjuredRate / 100;
                    if (agli.General.LeadSoldier != null)
                    {
                        CitySoldierInfo csi2 = targetArmy.City.GetHoldedSoldier(agli.General.LeadSoldier.SoldierID);
                        if (csi2 == null)
                        {
                            csi2 = new CitySoldierInfo();
                            csi2.SoldierItem = agli.General.LeadSoldier;
                            csi2.City = targetArmy.City;
                            csi2.Num = 0;
                            csi2.InjuredNum = 0;
                            csi2.FleeNum = 0;
                            targetArmy.City.AddHoldedSoldier(csi2);
                        }
                        csi2.InjuredNum += agli.InjuredNum;
                    }

                }
            }
            // hasSoldier1 records whether any defender general still leads soldiers. A defeated
            // defender with none left is disbanded below.
            bool hasSoldier1 = false;
            foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
            {
                agli.General.LeadSoldierNum = agli.Num;
                if (agli.General.LeadSoldierNum == 0) { }
                else hasSoldier1 = true;
            }
            // The attacker's counters are reused for the defender. The kill-experience bonus now
            // comes from the laird emperor and stays 0 when no laird exists.
            long getDefArmyExp = 0;
            totalKillSoldierQty = 0;
            totalAttGenLvLvl = 0;
            // The 1900-01-01 value is used when no city guard fought. Otherwise it becomes now and
            // is passed to the defender's experience save.
            DateTime penultimateScheduleCallTime = Convert.ToDateTime("1900-01-01");
            addKillTroopExpEffect = 0;
            isKillTroopExpAdd = false;
            if (leaderEmperor != null)
            {
                addKillTroopExpEffect = leaderEmperor.GetCumulateEffect_BattleField((int)EnumCumulateEffectBattleFieldType.KillTroopExpAdd, 100);
                if (addKillTroopExpEffect != 0)
                {
                    isKillTroopExpAdd = true;
                }
            }
            foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
            {
                // City guard experience is recalculated at the battle timestamp, once for each
                // guard general in the army.
                if (agli.General.IsCityGuard)
                {
                    penultimateScheduleCallTime = now;
                    targetArmy.City.CalcCityGuardExp(penultimateScheduleCallTime);
                }
                if (agli.General != null)
                    totalAttGenLvLvl += agli.General.Level * agli.General.Level;
                foreach (DictionaryEntry de in agli.KillList)
                {
                    int killSoldierId = (int)de.Key;
                    int killNum = (int)de.Value;
                    SoldierInfo killSoldier = SoldierInfoManager.Instance.GetItem(killSoldierId);
                    if (killSoldier != null)
                    {
                        // Defender kills are always priced with the non-NPC flag, whatever the
                        // attacker's owner is.
                        getDefArmyExp += CalcKillSoldierExp(killSoldier, killNum, false, isKillTroopExpAdd, addKillTroopExpEffect, leaderEmperor);
                        totalKillSoldierQty += killSoldier.Population * killNum;
                    }
                }
                // The defender's devotion loss follows the same rule as the attacker's, but is
                // keyed on the defender's own FightResult.
                if (targetArmy.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack
                    && agli.General.Devotion > 0 && !agli.General.Name.StartsWith("_"))
                    agli.General.Devotion -= 1;
            }
            SvLogger.Debug("RevoltDefArmyGeneral ExpAllot Begin : totalDefGetExp = {0}, totalDefGenLvl = {1}.", getDefArmyExp, totalAttGenLvLvl);
            foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
            {
                if (agli.General != null)
                {
                    // Same level-squared split as the attacker pass. For example, 600 experience
                    // shared by levels 5 and 5 gives 300 each.
                    int addExp = (int)((getDefArmyExp * agli.General.Level * agli.General.Level) / totalAttGenLvLvl);
                    addExp = agli.General.TopExp(addExp);
                    if (ConfigInfo.Instance.NoSave)
                        addExp = 0;
                    SvLogger.Debug("RevoltDefArmyGeneral ExpAllot Step : General = {0}, ShowName = {1}, Level = {2}, BeforeCurrExp = {3}, addExp = {4}.",
                        agli.General.Name, agli.General.ShowName, agli.General.Level, agli.General.CurrExp, addExp);
                    agli.General.CurrExp += addExp;
                }
            }
            SvLogger.Debug("RevoltDefArmyGeneral ExpAllot End.");

            // A winning defender at a city field with an Idle task goes back to CityGuard or Idle.
            // Otherwise it becomes Yield when targetCity is null and ResidenceGuard when it is
            // set.
            if (targetArmy.FightResult == (int)EnumBattleFieldFightResult.Success)
            {
                foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
                {
                    if (mapInfo.HasBuildCity && targetArmy.Task == EnumArmyTask.Idle)
                    {
                        if (agli.General.IsCityGuard)
                            agli.General.State = EnumGeneralStatus.CityGuard;
                        else
                            agli.General.State = EnumGeneralStatus.Idle;
                    }
                    else
                    {
                        if (targetCity == null)
                            agli.General.State = EnumGeneralStatus.Yield;
                        else
                            agli.General.State = EnumGeneralStatus.ResidenceGuard;
                    }
                }
            }
            else
            {
                ArrayList gList = new ArrayList();
                //执行被俘虏武将处理流程和武将逃离逻辑
                foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
                {
                    bool isPassive = false;
                    // The capture test mirrors the attacker pass with roles swapped. It uses the
                    // attacker's limitState and the attacker emperor's bonuses, and it does not
                    // check whether the capturing emperor is an NPC.
                    if (agli.General.Devotion < 30 && army.City != null
                        && limitState != (int)EnumPVPBattlefieldState.LimitDefence)
                    {
                        int addKillGeneralFledRateEffect = rdm.Next(1, 101);
                        if (army.City.Emperor != null && limitState != (int)EnumPVPBattlefieldState.LimitAttack)
                        {
                            int guardAddCaptiveRate = 0;
                            guardAddCaptiveRate = army.City.Emperor.GetCumulateEffect_VipAdd((int)EnumCumulateEffectVIPType.AddCaptiveRateInBattleField, 2);
                            guardAddCaptiveRate += army.City.Emperor.GetCumulateEffect_VipAdd((int)EnumCumulateEffectVIPType.AddCaptiveRateInBossBattle, 4);
                            guardAddCaptiveRate += army.City.Emperor.GetCumulateEffect_PVPAdd((int)EnumBufferActionType.ADD_OCCUPY_CAPTIVE_RATE);
                            addKillGeneralFledRateEffect = (addKillGeneralFledRateEffect * 100) / (100 + guardAddCaptiveRate);
                        }
                        if (addKillGeneralFledRateEffect < GetCaptiveRate(agli.General, targetArmy, army))
                        {
                            if (!GeneralManager.Instance.CheckEmperorHoldGeneral(army.City.Emperor, agli.General))
                            {
                                isPassive = true;
                                captiveList.Add(agli.General);
                                // A cityless defender general is removed through GeneralManager
                                // instead of a city before it joins the attacker's city as a
                                // captive.
                                if (targetArmy.City != null)
                                    targetArmy.City.RemoveGeneral(agli.General, true);
                                else
                                    GeneralManager.Instance.RemoveGeneral(agli.General, true);
                                agli.General.State = EnumGeneralStatus.Captive;
                                army.City.AddGeneral(agli.General);
                                // User and city IDs are logged as 0 when the defender has no city.
                                SvLogger.Debug("GeneralCaptived After RevoltFight : FromUserID = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                    targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0, targetArmy.City != null ? targetArmy.City.CityID : 0, army.City.Emperor.UserID, army.City.CityID, agli.General.Name, agli.General.ShowName, addKillGeneralFledRateEffect, agli.General.CaptiveRate);
                            }
                        }
                    }
                    // Desertion is only processed for defenders that belong to a city.
                    if (agli.General.Devotion == 0 && targetArmy.City != null && !isPassive)
                    {
                        gList.Add(agli.General);
                        expireList.Add(agli.General);
                        targetArmy.City.RemoveGeneral(agli.General, false);
                        agli.General.State = EnumGeneralStatus.None;
                        SvLogger.Debug("GeneralFleed After RevoltFight : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                            targetArmy.City.Emperor.UserID, targetArmy.City.CityID, agli.General.Name, agli.General.ShowName);
                    }
                    // Surviving defender generals use the same field rule as on a win, except that
                    // the fallback for a set targetCity is Idle instead of ResidenceGuard.
                    if (agli.General.State != EnumGeneralStatus.Captive && agli.General.State != EnumGeneralStatus.None)
                    {
                        if (mapInfo.HasBuildCity && targetArmy.Task == EnumArmyTask.Idle)
                        {
                            if (agli.General.IsCityGuard)
                                agli.General.State = EnumGeneralStatus.CityGuard;
                            else
                                agli.General.State = EnumGeneralStatus.Idle;
                        }
                        else
                        {
                            if (targetCity == null)
                                agli.General.State = EnumGeneralStatus.Yield;
                            else
                                agli.General.State = EnumGeneralStatus.Idle;
                        }
                    }
                }
                // Deserter report for a player-owned defender, built the same way as the
                // attacker's.
                if (gList.Count > 0 && !targetArmy.City.Emperor.IsNPC)
                {
                    string tmpContent2 = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>";
                    tmpContent2 = string.Format(tmpContent2, targetArmy.City.CityName, targetArmy.City.Position.X, targetArmy.City.Position.Y, targetArmy.City.CityName, targetArmy.City.Position.X, targetArmy.City.Position.Y);
                    string gStr = "";
                    int totalNum = 0;
                    foreach (GeneralInfo tmpGeneral in gList)
                    {
                        totalNum++;
                        if (totalNum == gList.Count)
                        {
                            gStr += tmpGeneral.ShowName;
                        }
                        else
                            gStr += tmpGeneral.ShowName + "、";
                    }
                    tmpContent2 += string.Format(StringConfig.Instance.GetString("10001"), gStr);
                    tmpContent2 = "\n<Message>" + tmpContent2 + "</Message>";
                    tmpContent2 = "<DisasterReport>" + tmpContent2 + "</DisasterReport>";
                    Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID
                        , ((int)RePortType.Fire).ToString(), StringConfig.Instance.GetString("137"), targetArmy.City.CityName, targetArmy.City.Position.X.ToString() + "," + targetArmy.City.Position.Y.ToString(), "", "", tmpContent2);
                }
            }
            // The strength and durability drain uses the same percentages as the attacker pass,
            // keyed on the defender's result.
            foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
            {
                switch (targetArmy.FightResult)
                {
                    case (int)EnumBattleFieldFightResult.Success:
                        if (agli.General.CurrStrength - (int)(agli.General.Strength * 0.03) > 0)
                        {
                            agli.General.CurrStrength -= (int)(agli.General.Strength * 0.03);
                        }
                        else
                        {
                            agli.General.CurrStrength = 1;
                        }
                        break;
                    case (int)EnumBattleFieldFightResult.AttackerFailForcedBack:
                        if (agli.General.CurrStrength - (int)(agli.General.Strength * 0.2) > 0)
                        {
                            agli.General.CurrStrength -= (int)(agli.General.Strength * 0.2);
                        }
                        else
                        {
                            agli.General.CurrStrength = 1;
                        }
                        break;
                    case (int)EnumBattleFieldFightResult.Faild:
                        if (agli.General.CurrStrength - (int)(agli.General.Strength * 0.03) > 0)
                        {
                            agli.General.CurrStrength -= (int)(agli.General.Strength * 0.03);
                        }
                        else
                        {
                            agli.General.CurrStrength = 1;
                        }
                        break;
                }

                agli.General.CurrStrength = agli.General.CurrStrength;
                agli.General.CurrEnergy = agli.General.CurrEnergy;
                agli.General.LastSaveCurrTime = now;
                if (agli.General.EquipList != null)
                {
                    foreach (DictionaryEntry de in agli.General.EquipList)
                    {
                        GeneralEquipInfo gei = (GeneralEquipInfo)de.Value;
                        gei.Endure -= targetArmy.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack ? 5 : 1;
                        if (gei.Endure < 0)
                            gei.Endure = 0;
                    }
                }
            }

            // Defender status table. Faild with no survivors disbands, whatever the task. Success,
            // or Faild with survivors, disbands on a city field with an Idle task and otherwise
            // stays as Residence. Any other result disbands. For example, Faild with survivors on
            // a field without a city gives Residence.
            if (targetArmy.FightResult == (int)EnumBattleFieldFightResult.Success || targetArmy.FightResult == (int)EnumBattleFieldFightResult.Faild)
            {
                if (targetArmy.FightResult == (int)EnumBattleFieldFightResult.Faild && !hasSoldier1)
                {
                    if (targetArmy.Task == EnumArmyTask.Idle)
                    {
                        targetArmy.Status = EnumArmyStatus.Disband;
                    }
                    else
                        targetArmy.Status = EnumArmyStatus.Disband;
                }
                else
                {
                    if (mapInfo.HasBuildCity && targetArmy.Task == EnumArmyTask.Idle)
                        targetArmy.Status = EnumArmyStatus.Disband;
                    else
                        targetArmy.Status = EnumArmyStatus.Residence;
                }
            }
            else
                targetArmy.Status = EnumArmyStatus.Disband;

            // A city army is dismissed through its city. A cityless army is cleared from the field
            // at mapInfo.
            if (targetArmy.Status == EnumArmyStatus.Disband)
            {
                if (targetArmy.City != null)
                    ArmyManager.Instance.DismissCityArmy(targetArmy);
                else
                    ArmyManager.Instance.DismissFieldArmy(mapInfo);
            }
            else if (targetArmy.Status == EnumArmyStatus.Return)
                AddArmyReturnTimer(targetArmy, false);
            // Used only for the Defencer report header, which falls back to an empty name and icon
            // and gender 0 when the defender has no city.
            EmperorInfo defEmperor = null;
            if (targetArmy.City != null)
                defEmperor = targetArmy.City.Emperor;

            //执行平衡性计算
            army.City.Emperor.RegularityCalc(army.City, now);
            // RegularityCalc runs for the attacker city, for targetCity and for the defender's
            // city, each with the battle timestamp.
            if (targetCity != null)
                targetCity.Emperor.RegularityCalc(targetCity, now);
            if (targetArmy.City != null)
                targetArmy.City.Emperor.RegularityCalc(targetArmy.City, now);

            //执行数据库操作
            ArrayList dbaiList = new ArrayList();
            // Every save item below is collected into dbaiList and pushed as one batch later. A
            // surviving attacker army is saved; a disbanded one gets a remove-army item with
            // NPCIdle as the release state.
            if (army.Status != EnumArmyStatus.Disband)
            {
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(dbaiList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy }, true);
            }
            else
            {
                DbAccessItem odbai1 = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(army, EnumGeneralStatus.NPCIdle, null, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy }, true);
                dbaiList.Add(odbai1);
            }

            //调整参战部队中的士兵（损失的 和 伤兵的）
            bool hasSoldier2 = false;
            // Snapshots the city's held soldiers, which now include the injured counts added
            // above, and the army's generals for the soldier-adjust save.
            ArrayList cshList = new ArrayList();
            if (army.City.HoldedSoldierList != null)
            {
                foreach (CitySoldierInfo csi in army.City.HoldedSoldierList.Values)
                {
                    cshList.Add(csi);
                }
            }
            ArrayList gshList = new ArrayList();
            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
                {
                    gshList.Add(agli.General);
                }
            }
            DbAccessItem odbai11 = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(army.City, cshList, gshList, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy }, true);
            dbaiList.Add(odbai11);

            //处理部队将领经验 保存将领经验
            DbAccessItem odbai2 = DbAccessItemGen.Instance.GenSaveArmyGeneralExpAndDevotionItem(army.City, army.GeneralLeadList, Convert.ToDateTime("1900-01-01"), new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy }, true);
            // The attacker's experience and devotion save passes the 1900-01-01 value, since
            // attacker guards are not recalculated here.
            dbaiList.Add(odbai2);

            //处理装备耐久和将领体力
            foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
            {
                // One durability and strength item is built per general from DbSaveClone(). Each
                // item carries that general's lead entry in its callback arguments.
                DbAccessItem odbai3 = DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(army.City, agli.General.DbSaveClone(), new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy, agli }, true);
                dbaiList.Add(odbai3);
            }

            //被俘虏武将数据库保存
            if (captiveList.Count > 0 && army.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack)
            {
                // Only captures made while the attacker was forced back are saved here, from the
                // attacker city to the defender city. RaptiveTime uses DateTime.Now, not the
                // battle timestamp.
                foreach (GeneralInfo tmpGeneral in captiveList)
                {
                    tmpGeneral.RaptiveTime = DateTime.Now;
                    tmpGeneral.DeelRaptiveGeneralTimer();
                    DbAccessItem odbai5 = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(army.City, targetArmy.City, tmpGeneral, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy, tmpGeneral }, true);
                    dbaiList.Add(odbai5);
                    // When a laird exists and the captured general is a CityGeneral, a chat
                    // broadcast is sent, but only if a chat server session ID of 0 or more is
                    // available. String 309 is formatted with the capturer's name, the loser's
                    // name and the general, and the text is prefixed with "0".
                    if(leaderEmperor != null && tmpGeneral.GeneralType == (int)EnumGeneralType.CityGeneral)
                    {
                        string alias = string.Format(StringConfig.Instance.GetString("309"), targetArmy.City.Emperor.EmperorName, army.City.Emperor.EmperorName,tmpGeneral.ShowName);
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0"+alias));
                    }
                }
            }
            // Deserters are processed when the attacker was forced back. A matching unique-general
            // record is reset to Normal with IsRefresh 0.
            if (expireList.Count > 0 && army.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack)
            {
                foreach (GeneralInfo tmpGeneral in expireList)
                {
                    OnlyFamousGenaralInfo onlygen = GeneralManager.Instance.GetOnlyGeneralItem(tmpGeneral.ShowName);
                    if (onlygen != null)
                    {
                        onlygen.IsCaptive = (int)OnlyGeneralState.Normal;
                        onlygen.IsRefresh = 0;
                        // Backslashes are doubled and single quotes are doubled before the name is
                        // put into the SQL text. A null name becomes an empty string.
                        string str = string.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", onlygen.IsCaptive, (onlygen.FamGeneral.Name ?? "").Replace("\\", "\\\\").Replace("'", "''"));
                        DbAccessItem at = new DbAccessItem(str, (ldbi) =>
                        {
                            if (ldbi.Result.ErrCode != (int)HintInfo.SUCCESS)
                            {
                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.",
                                    ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                            }
                        }, null, true);
                        // This update is pushed on its own right away, not through dbaiList. Its
                        // callback only logs a non-success error code.
                        DbAccessPool.MainDbAccess.Push(at);
                        SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.",onlygen.FamGeneral.Name);
                    }
                    EmperorInfo tmpEmperorInfo = EmperorManager.Instance.GetEmperor(tmpGeneral.UserID);
                    if (tmpEmperorInfo != null && !tmpEmperorInfo.IsNPC)
                    {
                            // For generals owned by a player emperor, the general is also deleted
                            // from FengShenTowerManager by its Name.
                            FengShenTowerManager.Instance.DeleteGeneral(tmpGeneral.Name);
                        
                    }
                    DbAccessItem odbai4 = DbAccessItemGen.Instance.GenSaveFireGeneralItem(army.City, tmpGeneral.DbSaveClone(), new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy, tmpGeneral }, true);
                    dbaiList.Add(odbai4);
                }
            }


            // Defender saves run only for city armies. An army with an Idle task gets no save or
            // remove of its army record. A disbanded non-idle army is removed together with the
            // city's guard.
            if (targetArmy.City != null)
            {
                if (targetArmy.Task != EnumArmyTask.Idle)
                {
                    if (targetArmy.Status != EnumArmyStatus.Disband)
                    {
                        ArmyManager.Instance.SaveArmyInfoAsyncDeal(dbaiList, targetArmy, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy }, true);
                    }
                    else
                    {
                        GeneralInfo cg = targetArmy.City.GetCityGuard();
                        DbAccessItem odbai7 = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(targetArmy, EnumGeneralStatus.NPCIdle, cg, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy }, true);
                        dbaiList.Add(odbai7);
                    }
                }
                hasSoldier2 = false;
                ArrayList cshList1 = new ArrayList();
                if (targetArmy.City.HoldedSoldierList != null)
                {
                    foreach (CitySoldierInfo csi in targetArmy.City.HoldedSoldierList.Values)
                    {
                        cshList1.Add(csi);
                    }
                }
                ArrayList gshList1 = new ArrayList();
                if (targetArmy.GeneralLeadList != null)
                {
                    foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
                    {
                        gshList1.Add(agli.General);
                    }
                }
                DbAccessItem odbai12 = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(targetArmy.City, cshList1, gshList1, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy }, true);
                dbaiList.Add(odbai12);

                //处理部队将领经验 保存将领经验
                DbAccessItem odbai4 = DbAccessItemGen.Instance.GenSaveArmyGeneralExpAndDevotionItem(targetArmy.City, targetArmy.GeneralLeadList, penultimateScheduleCallTime, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy }, true);
                // The defender's experience save receives penultimateScheduleCallTime, which is
                // now when a city guard fought and 1900-01-01 otherwise.
                dbaiList.Add(odbai4);

                //处理装备耐久和将领体力
                foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
                {
                    // Unlike the attacker pass, the live general object is passed instead of
                    // DbSaveClone().
                    DbAccessItem odbai6 = DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(targetArmy.City, agli.General, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy, agli }, true);
                    dbaiList.Add(odbai6);
                }
            }

            //被俘虏武将数据库保存
            if (captiveList.Count > 0 && targetArmy.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack)
            {
                // Captures made while the defender was forced back are saved here, from the
                // defender city to the attacker city. String 309 takes the emperor names in the
                // opposite order to the attacker case.
                foreach (GeneralInfo tmpGeneral in captiveList)
                {
                    tmpGeneral.RaptiveTime = DateTime.Now;
                    tmpGeneral.DeelRaptiveGeneralTimer();
                    DbAccessItem odbai5 = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(targetArmy.City, army.City, tmpGeneral, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy, tmpGeneral }, true);
                    dbaiList.Add(odbai5);
                    if (leaderEmperor != null && tmpGeneral.GeneralType == (int)EnumGeneralType.CityGeneral)
                    {
                        string alias = string.Format(StringConfig.Instance.GetString("309"),army.City.Emperor.EmperorName,targetArmy.City.Emperor.EmperorName,  tmpGeneral.ShowName);
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + alias));
                    }
                }
            }
            // Deserter handling for a defender that was forced back, the same as the attacker's.
            if (expireList.Count > 0 && targetArmy.FightResult == (int)EnumBattleFieldFightResult.AttackerFailForcedBack)
            {
                foreach (GeneralInfo tmpGeneral in expireList)
                {
                    OnlyFamousGenaralInfo onlygen = GeneralManager.Instance.GetOnlyGeneralItem(tmpGeneral.ShowName);
                    if (onlygen != null)
                    {
                        onlygen.IsCaptive = (int)OnlyGeneralState.Normal;
                        onlygen.IsRefresh = 0;
                        string str = string.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", onlygen.IsCaptive, (onlygen.FamGeneral.Name ?? "").Replace("\\", "\\\\").Replace("'", "''"));
                        DbAccessItem at = new DbAccessItem(str, (ldbi) =>
                        {
                            if (ldbi.Result.ErrCode != (int)HintInfo.SUCCESS)
                            {
                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.",
                                    ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                            }
                        }, null, true);
                        DbAccessPool.MainDbAccess.Push(at);
                        SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.", onlygen.FamGeneral.Name);
                    }
                    EmperorInfo tmpEmperorInfo = EmperorManager.Instance.GetEmperor(tmpGeneral.UserID);
                    if (tmpEmperorInfo != null && !tmpEmperorInfo.IsNPC)
                    {
                            FengShenTowerManager.Instance.DeleteGeneral(tmpGeneral.Name);
                        
                    }
                    DbAccessItem odbai7 = DbAccessItemGen.Instance.GenSaveFireGeneralItem(targetArmy.City, tmpGeneral, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy, tmpGeneral }, true);
                    dbaiList.Add(odbai7);
                }
            }
            // Runs when the attacker's result is Success or Faild, not only Success. The
            // revolt-success item is queued, and the city is then taken off the laird city's
            // enslave list.
            if (army.FightResult == (int)EnumBattleFieldFightResult.Success || army.FightResult == (int)EnumBattleFieldFightResult.Faild)
            {
                //执行叛乱成功善后逻辑
                DbAccessItem odbai8 = DbAccessItemGen.Instance.GenSaveArmyRevoltSuccItem(army.City, targetArmy.City, now, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFightFinish), new object[] { army, targetArmy }, true);
                dbaiList.Add(odbai8);
                // LairdCityID is read here before the fields below are cleared, so this order must
                // be kept.
                PlayerCityInfo targetCity1 = leaderEmperor.GetCity(army.City.LairdCityID);
                CityEnslaveInfo cesi = targetCity1.GetEnslaveCity(army.City.CityID);
                targetCity1.RemoveEnslaveCity(army.City.CityID);
                // All laird fields are cleared. The enslave time is set to the 1900-01-01 value,
                // and the free type Three is stamped with the current time.
                army.City.LairdUserID = 0;
                army.City.LairdEmperorName = "";
                army.City.LairdCityID = 0;
                army.City.LairdCityPos = new MapPosInfo();
                army.City.FeudName = "";
                army.City.EnslaveTime = Convert.ToDateTime("1900-01-01");
                army.City.EnslaveFreeType = (int)EnumEnslaveFreeType.Three;
                army.City.EnslaveFreeTime = FengShenNetwork.Instance.GetTime(0);
                // The map field at the city's position is cleared the same way. Its automatic-free
                // timer is killed and its ID is set to -1 so nothing refers to it.
                MapFieldInfo tmpMap = MapManager.Instance.GetField(army.City.Position);
                tmpMap.LairdUserID = 0;
                tmpMap.LairdCityID = 0;
                tmpMap.FeudName = "";
                tmpMap.EnslaveTime = Convert.ToDateTime("1900-01-01");
                ServerUtility.SortedParamTimer.GetInstance().KillTimer(tmpMap.EnslaveAutoFreeTimerID);
                tmpMap.EnslaveAutoFreeTimerID = -1;
            }

            // Pushes every collected save item in a single batch. Each item reports back through
            // OnSaveArmyRevoltFightFinish.
            DbAccessPool.MainDbAccess.Push(dbaiList);

            // Records the result with the laird as the third party, under the Revolt purpose.
            RecordFightResultInfo(army, targetArmy, leaderEmperor, eFightFor.Revolt, null, false);

            //通知发起方阵型变化
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            // The attacker's emperor is sent both armies and a refresh of its city, and the laird
            // is sent the same. The defender's owner is only notified when it is not the laird, so
            // nobody gets the same update twice.
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, targetArmy);
            RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);

            ArmyManager.Instance.SendArmyInformation(leaderEmperor, army);
            ArmyManager.Instance.SendArmyInformation(leaderEmperor, targetArmy);
            if (leaderEmperor != null)
            {
                RefreshEmperorAndCityInfoAfterFightToClient(leaderEmperor, leaderEmperor.MainCity);
            }

            if (targetArmy  != null && targetArmy.City != null && (leaderEmperor == null ||  targetArmy.City.Emperor.UserID != leaderEmperor.UserID))
            {
                ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, army);
                ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, targetArmy);
                RefreshEmperorAndCityInfoAfterFightToClient(targetArmy.City.Emperor, targetArmy.City);
            }

            string tempContent1 = "";

            string tempContent11 = "";
            string tempContent111 = "";
            // Builds one Item per attacker general found in the experience snapshot. LeadNum is
            // survivors plus losses, and ExpAdd is the current experience minus the snapshot, so
            // capped or zeroed grants show as they were applied.
            foreach (ArmyGeneralLeadInfo agli in army.GeneralLeadList.Values)
            {
                foreach (string s in totalAttGeneralOldExp.Keys)
                {
                    if (s == agli.General.Name)
                    {
                        tempContent111 += string.Format(@"
<Item Name=""{0}"" ShowName=""{1}"" Level=""{10}"" Icon=""{11}"" OrderID = ""{12}"" Gender=""{13}"" LeadSoldierID=""{2}"" LeadSoldierName=""{3}"" LeadNum=""{4}"" LossNum=""{5}"" InjuredRate=""{6}"" InjuredNum=""{7}"" LeftNum=""{8}"" ExpAdd=""{9}"" />", agli.General.Name,
                            FengShenNetwork.Instance.ConvertXmlSpecialChar(agli.General.ShowName), agli.ExpectLeadSoldier.SoldierID, agli.ExpectLeadSoldier.Name, agli.Num + agli.LossNum, agli.LossNum, agli.InjuredRate, agli.InjuredNum, agli.Num, ((agli.General.CurrExp) - Convert.ToInt64(totalAttGeneralOldExp[s])), agli.General.Level,agli.General.Icon,agli.OrderID,agli.General.Gender);
                        break;
                    }
                }
            }
            tempContent11 += "\n<General>" + tempContent111 + "\n</General>";

            string resourceLoss = "";
            // Carried resources are listed with gold named from string 154 and other resources by
            // their ResourceInfo. The Resource wrapper is added only when at least one item was
            // written.
            if (army.TakeResourceList != null)
            {
                foreach (EnumNamed tr in army.TakeResourceList.Keys)
                {
                    string resourceName = "";
                    if (tr == EnumNamed.Gold)
                        resourceName = StringConfig.Instance.GetString("154");
                    else
                    {
                        ResourceInfo tmpRInfo = ResourceInfoManager.Instance.GetResourceInfo(tr);
                        resourceName = tmpRInfo.ResourceName;
                    }
                    resourceLoss += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Num=\"{2}\"/>", ((int)tr).ToString(), resourceName, (int)army.TakeResourceList[tr]);

                }
                if (resourceLoss != "")
                    resourceLoss = "\n<Resource>" + resourceLoss + "</Resource>";
            }
            // ReputationAdd is always written as 0.
            string tempContent0 = string.Format("\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">{5}{6}\n</Attacker>", army.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.Emperor.EmperorName), 0, army.City.Emperor.Icon,army.City.Emperor.Gender, tempContent11, resourceLoss);
            string tempContent3 = "";
            tempContent11 = "";
            tempContent111 = "";
            // The defender's General section is built the same way from its own snapshot, after
            // the shared buffers are reset.
            foreach (ArmyGeneralLeadInfo agli in targetArmy.GeneralLeadList.Values)
            {
                foreach (string s in totalDefGeneralOldExp.Keys)
                {
                    if (s == agli.General.Name)
                    {
                        tempContent111 += string.Format(@"
<Item Name=""{0}"" ShowName=""{1}"" Level=""{10}"" Icon=""{11}"" OrderID = ""{12}"" Gender=""{13}"" LeadSoldierID=""{2}"" LeadSoldierName=""{3}"" LeadNum=""{4}"" LossNum=""{5}"" InjuredRate=""{6}"" InjuredNum=""{7}"" LeftNum=""{8}"" ExpAdd=""{9}"" />", agli.General.Name,
                            FengShenNetwork.Instance.ConvertXmlSpecialChar(agli.General.ShowName), agli.ExpectLeadSoldier.SoldierID, agli.ExpectLeadSoldier.Name, agli.Num + agli.LossNum, agli.LossNum, agli.InjuredRate, agli.InjuredNum, agli.Num, ((agli.General.CurrExp) - Convert.ToInt64(totalDefGeneralOldExp[s])), agli.General.Level, agli.General.Icon, agli.OrderID, agli.General.Gender);
                        break;
                    }
                }
            }
            tempContent11 += "\n<General>" + tempContent111 + "\n</General>";
            string tempContent2 = string.Format("\n<Defencer Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">{5}\n</Defencer>", targetArmy.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(defEmperor != null ? defEmperor.EmperorName : ""), 0, defEmperor != null ? defEmperor.Icon : 0, defEmperor != null ? defEmperor.Gender : 0,tempContent11);

            tempContent3 = "";
            // Captured and deserted generals from both passes are listed in the shared part of
            // both reports.
            if (captiveList.Count > 0)
            {
                foreach (GeneralInfo tmpGeneral in captiveList)
                {
                    tempContent3 += string.Format("\n<CaptivedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>", tmpGeneral.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(tmpGeneral.ShowName), tmpGeneral.Level, tmpGeneral.Icon, tmpGeneral.Gender); ;
                }
            }
            string tempContent4 = "";
            if (expireList.Count > 0)
            {
                foreach (GeneralInfo tmpGeneral in expireList)
                {
                    tempContent4 += string.Format("\n<FleedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>", tmpGeneral.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(tmpGeneral.ShowName), tmpGeneral.Level, tmpGeneral.Icon, tmpGeneral.Gender); ;
                }
            }
            // tmpContent is the common body for both the attacker report and the defender report.
            tmpContent = intro + tempContent0 + tempContent2 + tempContent3 + tempContent4;
            string reportArmyRevoltResultInfo;

            // Attacker result codes: a Success or Faild without a follow-up gives value 1 with
            // string 310, and with a follow-up gives value 4 with string 283. Any other result
            // gives value 2 with string 333.
            if (army.FightResult == (int)EnumBattleFieldFightResult.Success || army.FightResult == (int)EnumBattleFieldFightResult.Faild)
            {
                if (targetOccupyArmy == null)
                {
                    reportArmyRevoltResultInfo = tmpContent + "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("310")
                        + GetLimitReportInfo(limitState) + "</Result>";
                }
                else
                {
                    reportArmyRevoltResultInfo = tmpContent + "\n<Result Value=\"4\">" + StringConfig.Instance.GetString("283")
                        + GetLimitReportInfo(limitState) + "</Result>";
                }
            }
            else
                reportArmyRevoltResultInfo = tmpContent + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("333") + GetLimitReportInfo(limitState) + "</Result>";//攻方失败

            reportArmyRevoltResultInfo = "<RevoltReport>" + reportArmyRevoltResultInfo + "\n</RevoltReport>";

            string reportArmyRevoltResultInfo1 = tmpContent;//防御方的

            // Defender result codes: a win gives value 1 with string 334. A loss gives value 2,
            // with string 335 when no follow-up fight starts and 336 when one does. The limit text
            // comes from the laird's state.
            if (targetArmy.FightResult == (int)EnumBattleFieldFightResult.Success)
            {
                reportArmyRevoltResultInfo1 = tmpContent + "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("334") + GetLimitReportInfo(leaderLimitState) + "</Result>";
            }
            else if (targetOccupyArmy == null)
            {
                reportArmyRevoltResultInfo1 = tmpContent + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("335") + GetLimitReportInfo(leaderLimitState) + "</Result>";
            }
            else
            {
                reportArmyRevoltResultInfo1 = tmpContent + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("336") + GetLimitReportInfo(leaderLimitState) + "</Result>";
            }

            reportArmyRevoltResultInfo1 = "<RevoltDefenceReport>" + reportArmyRevoltResultInfo1 + "\n</RevoltDefenceReport>";

            // When a laird exists and the attacker's League is not empty, the laird's user ID is
            // added as an extra argument. In the target name, the level suffix is joined only to
            // FieldTypeName, because the + binds tighter than the conditional expression.
            if (leaderEmperor != null && army.City.Emperor.League != "")
                Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID
                    , ((int)RePortType.BattleField).ToString(), StringConfig.Instance.GetString("262"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                    mapInfo.HasBuildCity && targetCity != null ? targetCity.CityName : mapInfo.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, mapInfo.Level, StringConfig.Instance.GetString("4018")),
                    army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), reportArmyRevoltResultInfo, leaderEmperor.UserID);
            else
                Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID
                    , ((int)RePortType.BattleField).ToString(), StringConfig.Instance.GetString("262"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                    mapInfo.HasBuildCity && targetCity != null ? targetCity.CityName : mapInfo.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, mapInfo.Level, StringConfig.Instance.GetString("4018")),
                    army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), reportArmyRevoltResultInfo);
            // The laird gets the defender report only when it is a player, with the attacker's
            // user ID added when the laird's League is not empty.
            if (leaderEmperor != null && !leaderEmperor.IsNPC)
            {
                if(leaderEmperor.League != "")
                    Singleton<ReportTable>.Instance.AddReport(leaderEmperor.UserID
                        , ((int)RePortType.BattleField).ToString(), StringConfig.Instance.GetString("263"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                        mapInfo.HasBuildCity && targetCity != null ? targetCity.CityName : mapInfo.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, mapInfo.Level, StringConfig.Instance.GetString("4018")),
                        army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), reportArmyRevoltResultInfo1, army.City.Emperor.UserID);
                else
                Singleton<ReportTable>.Instance.AddReport(leaderEmperor.UserID
                    , ((int)RePortType.BattleField).ToString(), StringConfig.Instance.GetString("263"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                    mapInfo.HasBuildCity && targetCity != null ? targetCity.CityName : mapInfo.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, mapInfo.Level, StringConfig.Instance.GetString("4018")),
                    army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), reportArmyRevoltResultInfo1);
            }
            // The defender's own emperor gets the defender report when it is not the laird.
            if (targetArmy.City != null && leaderEmperor.UserID != targetArmy.City.Emperor.UserID)
            {
                if(targetArmy.City.Emperor.League != "")
                    Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID
                        , ((int)RePortType.BattleField).ToString(), StringConfig.Instance.GetString("263"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                        mapInfo.HasBuildCity && targetCity != null ? targetCity.CityName : mapInfo.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, mapInfo.Level, StringConfig.Instance.GetString("4018")),
                        army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), reportArmyRevoltResultInfo1, army.City.Emperor.UserID);
                else
                Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID
                    , ((int)RePortType.BattleField).ToString(), StringConfig.Instance.GetString("263"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                    mapInfo.HasBuildCity && targetCity != null ? targetCity.CityName : mapInfo.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, mapInfo.Level, StringConfig.Instance.GetString("4018")),
                    army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), reportArmyRevoltResultInfo1);
            }



            // Captives lose their led soldier only after the saves and reports above have been
            // built.
            foreach (GeneralInfo tmpGeneral in captiveList)
            {
                tmpGeneral.LeadSoldier = null;
            }

            // Follow-up fight: both armies get the same start time, the stationed army and its
            // generals go to Fight, and each army is set as the other's AdverseArmy.
            if (army.FightResult == (int)EnumBattleFieldFightResult.Success && targetOccupyArmy != null)
            {
                army.WorkStartTime = now;
                targetOccupyArmy.Status = EnumArmyStatus.Fight;
                targetOccupyArmy.WorkStartTime = army.WorkStartTime;
                foreach (ArmyGeneralLeadInfo agli in targetOccupyArmy.GeneralLeadList.Values)
                {
                    agli.General.State = EnumGeneralStatus.Fight;
                }
                army.AdverseArmy = targetOccupyArmy;
                targetOccupyArmy.FigthType = 2;
                targetOccupyArmy.AdverseArmy = army;
                ArmyManager.Instance.SendArmyInformation(leaderEmperor, targetOccupyArmy);
                if (targetOccupyArmy != null && targetOccupyArmy.City != null && (leaderEmperor == null || targetOccupyArmy.City.Emperor.UserID != leaderEmperor.UserID))
                {
                    // The stationed army's owner is notified only when it differs from the laird.
                    ArmyManager.Instance.SendArmyInformation(targetOccupyArmy.City.Emperor, army, false);
                    ArmyManager.Instance.SendArmyInformation(targetOccupyArmy.City.Emperor, targetOccupyArmy, false);
                }
                SvLogger.Debug("ArmyRevoltFight Go : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, TargetArmyID = {5}, TargetArmyTask = {6}.",
                    army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, targetOccupyArmy.ArmyID, targetOccupyArmy.Task);
                // The attacker's FightOrder goes up by one while the new opponent starts at 1, and
                // both armies are reset before InitFight. A cityless opponent is passed owner ID
                // 0.
                army.FightOrder++;
                InitArmyBeforeFight(army);
                targetOccupyArmy.FightOrder = 1;
                InitArmyBeforeFight(targetOccupyArmy);
                Singleton<FightManager>.Instance.InitFight(army.City.Emperor.UserID, army, targetOccupyArmy.City != null ? targetOccupyArmy.City.Emperor.UserID : 0, targetOccupyArmy);
            }
            else if ((army.FightResult == (int)EnumBattleFieldFightResult.Success || army.FightResult == (int)EnumBattleFieldFightResult.Faild) && targetOccupyArmy == null)
            {
                // Records an EnslaveRevolt operation keyed by the city ID. Laird-owned armies
                // still stationed in the now released city are then sent back.
                OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "EnslaveRevolt-" + targetCity.CityID.ToString(), "EnslaveRevolt", "");
                ArrayList residenceArmyList = ArmyManager.Instance.GetCityResidenceArmyList(army.City);
                if (residenceArmyList != null && residenceArmyList.Count > 0)
                {
                    foreach (ArmyInfo residenceArmy in residenceArmyList)
                    {
                        if (residenceArmy.City.Emperor.UserID == leaderEmperor.UserID)
                        {
                            FengShenNetwork.Instance.RepatriateArmy(army.City, army.City.Position, residenceArmy);
                        }
                    }
                }
            }

            // When no follow-up fight starts, the arrival handling for other armies at the target
            // position runs.
            if (targetOccupyArmy == null)
                OtherArmyArriave(army, army.TargetPos, now);
        }
    }
}
