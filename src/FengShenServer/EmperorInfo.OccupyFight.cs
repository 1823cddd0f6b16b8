/*
 * Settles what follows an occupation battle between an attacking army and the army holding the
 * target map field or city. The combat itself has already produced, for each side, per-general
 * losses, kill lists and a FightResult. The single method takes the attacker and then the defender
 * through the same stages: injured soldiers go back to the city's soldier stock, survivor counts
 * are written back, kill experience is split by squared level, generals may be captured or desert,
 * and strength, equipment wear and reputation are updated. It then settles each army's status,
 * transfers the field, the city or the vassal tie on a held win, and rolls item drops. Last come
 * the database saves, the client refreshes and two XML battle reports, or, if another hostile
 * garrison remains, a quick follow-up fight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
using FengShenProtocolServer;
using FengShenServer.Game;
using FengShenServer.Stat;
using FengShenServer.InfoDefine;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// Takes the attacking army, the army it fought at army.TargetPos, and the combat log text,
        /// which is placed raw inside the report XML. The parameter is later reused to build the
        /// attacker's report. Several steps depend on their order. Experience snapshots come before
        /// any experience is added, so the report can show the gain. Soldier totals are read before
        /// LeadSoldierNum is overwritten with survivors. The attacker's status must be final before
        /// the save batch is built, because a Disband status changes which save items are queued.
        /// </summary>
        public void ArmyOccupyFightOver(ArmyInfo army, ArmyInfo targetArmy, string fightReport)
        {
            // The field is found by the attacker's target position, and its OwnerID and CityID
            // name the defending emperor and city. fromEmperor is null for a field with no owner,
            // and fromCity stays null whenever there is no owning emperor.
            MapFieldInfo field = MapManager.Instance.GetField(army.TargetPos);
            EmperorInfo fromEmperor = EmperorManager.Instance.GetEmperor(field.OwnerID);
            PlayerCityInfo fromCity = null;
            if (fromEmperor != null)
            {
                fromCity = fromEmperor.GetCity(field.CityID);
            }
            // captiveList collects generals captured on either side and fleeHonourList collects
            // generals who deserted. Later blocks choose which direction to save them in by
            // checking which side's FightResult is Lost, and both lists also feed the report.
            ArrayList captiveList = new ArrayList();
            ArrayList fleeHonourList = new ArrayList();
            // Reputation gains are computed after all soldier and kill bookkeeping and are printed
            // in the report's Attacker and Defencer elements. The defender's gain stays 0 unless
            // the defending army belongs to a player's city.
            int attackerReputationAdd = 0, defenderReputationAdd = 0;
            // One Random instance and one game-clock reading are shared across the whole
            // settlement, so every work time, take time and timestamp set from nowTime within one
            // call carries the same value.
            Random rdm = FengShenNetwork.Instance._rdm;
            DateTime nowTime = FengShenNetwork.Instance.GetTime();
            // A non-empty conquerTips or loseTips means the occupation was refused. The report's
            // result line later picks its success or refusal text by testing these for the empty
            // string.
            string conquerTips = "";
            string loseTips = "";
            // Each general's CurrExp is recorded by Name before any experience is granted, and the
            // report prints CurrExp minus this snapshot as ExpAdd. Hashtable.Add throws on a
            // duplicate key, so the general names within one army must be distinct for this to
            // run.
            Hashtable attArmyGenNameExpList = new Hashtable();
            foreach (ArmyGeneralLeadInfo armyGen in army.GeneralLeadList.Values)
            {
                attArmyGenNameExpList.Add(armyGen.General.Name, armyGen.General.CurrExp);
            }
            // The defender's snapshot is taken the same way, before kill experience and any pay
            // for interrupted work are added, so the defender report's ExpAdd covers both.
            Hashtable defArmyGenNameExpList = new Hashtable();
            foreach (ArmyGeneralLeadInfo armyGen in targetArmy.GeneralLeadList.Values)
            {
                defArmyGenNameExpList.Add(armyGen.General.Name, armyGen.General.CurrExp);
            }
            // Game statistics are recorded against the attacker's user. The city-conquest counters
            // are used when the tile has a city and the defending city could be resolved, and the
            // field-conquest counters in every other case. A FightResult outside Win, Draw and
            // Lost records nothing.
            if (field.HasBuildCity && fromCity != null)
            {
                switch (army.FightResult)
                {
                    case EnumArmyCombatResult.Win:
                        Singleton<GameStat>.Instance.ConquerCitiesWin(army.City.Emperor.UserID);
                        break;
                    case EnumArmyCombatResult.Draw:
                        Singleton<GameStat>.Instance.ConquerCitiesDraw(army.City.Emperor.UserID);
                        break;
                    case EnumArmyCombatResult.Lost:
                        Singleton<GameStat>.Instance.ConquerCitiesLose(army.City.Emperor.UserID);
                        break;
                }
            }
            else
            {
                switch (army.FightResult)
                {
                    case EnumArmyCombatResult.Win:
                        Singleton<GameStat>.Instance.ConquerFieldsWin(army.City.Emperor.UserID);
                        break;
                    case EnumArmyCombatResult.Draw:
                        Singleton<GameStat>.Instance.ConquerFieldsDraw(army.City.Emperor.UserID);
                        break;
                    case EnumArmyCombatResult.Lost:
                        Singleton<GameStat>.Instance.ConquerFieldsLose(army.City.Emperor.UserID);
                        break;
                }
            }
            SvLogger.Debug("ArmyOccupyFight Over : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, TargetArmyID = {5}, TargetArmyTask = {6}, Result = {7}.",
                army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, targetArmy.ArmyID, targetArmy.Task, army.FightResult);
            // FightReport
            string source = StringConfig.Instance.GetString("212");
            // Builds the report header shared by both reports. It holds the attacker's city and
            // position, and the target name: the defending city's name when there is one,
            // otherwise the field type name. It also holds the target position, the level (-1 for
            // a city tile) and the army's task as an integer. Names go through
            // ConvertXmlSpecialChar because they sit inside XML attribute values.
            string fightReportHead = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" TargetLevel=\"{6}\" Task=\"{7}\"/>",
                FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.MapPos.X, army.MapPos.Y,
                FengShenNetwork.Instance.ConvertXmlSpecialChar(field.HasBuildCity && fromCity != null ? fromCity.CityName : field.FieldTypeName),
                army.TargetPos.X, army.TargetPos.Y, field.HasBuildCity ? -1 : field.Level, (int)army.Task);
            // The combat log is wrapped in a FightReport element inside the header, so both the
            // attacker's and the defender's reports carry the same blow-by-blow text.
            fightReportHead += "\n<FightReport>\n" + fightReport + "\n</FightReport>";
            // 胜利后,查找其他驻扎部队
            ArmyInfo previousArmy = null;
            if (army.FightResult == EnumArmyCombatResult.Win)
            {
                ArrayList armyList;
                // The garrison list comes from the defending city for a city tile, otherwise from
                // the field position. fromCity can be null when passed to
                // GetCityResidenceArmyList.
                if (field.HasBuildCity)
                    armyList = ArmyManager.Instance.GetCityResidenceArmyList(fromCity);
                else
                    armyList = ArmyManager.Instance.GetFieldResidenceArmyList(field.MapPos);
                // The loop stops at the first garrisoned army that is neither the army just beaten
                // nor owned by the attacker's own emperor, or that has no City at all.
                // previousArmy then points at it. If nothing qualifies, each pass resets
                // previousArmy to null and it ends null. Example: the list holds the beaten army
                // and then a stranger's army, so the loop breaks on the second one.
                for (int i = 0; i < armyList.Count; i++)
                {
                    previousArmy = ((ArmyInfo)armyList[i]);
                    if (previousArmy.ArmyID != targetArmy.ArmyID &&
                        (previousArmy.City == null || previousArmy.City.Emperor != army.City.Emperor))
                        break;
                    previousArmy = null;
                }
            }
            // End
            
            // 恢复伤亡率,计算伤亡数量
            int attOldSoldierSumLeftNum = 0;
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
            {
                if (armyGeneralLeadInfo.General != null && armyGeneralLeadInfo.General.LeadSoldier != null)
                    attOldSoldierSumLeftNum += armyGeneralLeadInfo.General.LeadSoldierNum * armyGeneralLeadInfo.General.LeadSoldier.Population;
            }
            int defOldSoldierSumLeftNum = 0;
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
            {
                if (armyGeneralLeadInfo.General != null && armyGeneralLeadInfo.General.LeadSoldier != null)
                    defOldSoldierSumLeftNum += armyGeneralLeadInfo.General.LeadSoldierNum * armyGeneralLeadInfo.General.LeadSoldier.Population;
            }
            army.WorkEndTime = nowTime;
            // Limit states come from GetLimitState for each side's emperor. In the code below, a
            // value of 2 stops that side from capturing any generals, and 1 keeps the capture roll
            // but drops that side's bonus percent. The new-user and captive-player states pass
            // reputation through GetLimitDealNum. The attacker's state must also be 0 for item
            // drops, and each state adds text to its side's report through GetLimitReportInfo.
            int attLimitState = 0, defLimitState = 0;
            if (army.City.Emperor != null)
            {
                long tips = 0;
                attLimitState = GetLimitState(army.City.Emperor);
            }
            if (fromEmperor != null)
            {
                long tips = 0;
                defLimitState = GetLimitState(fromEmperor);
            }
            // The injury rate is the configured base plus the attacker emperor's ArmyInjure_BF_018
            // battlefield effect. Each general's InjuredNum is LossNum times the rate over 100 in
            // integer math: 120 lost at a rate of 30 gives 36. The count is added to the attacker
            // city's held entry for that soldier type, and a zero-count entry is created first
            // when the city holds none, so the injured are recorded against the city's stock.
            int armyInjureRate = ConfigInfo.Instance.ArmyInjureRate + (int)army.City.Emperor.GetCumulateEffect_BattleField(EnumCumulateType.ArmyInjure_BF_018, 100);
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
            {
                armyGeneralLeadInfo.InjuredRate = armyInjureRate;
                armyGeneralLeadInfo.InjuredNum = armyGeneralLeadInfo.LossNum * armyGeneralLeadInfo.InjuredRate / 100;
                if (armyGeneralLeadInfo.General.LeadSoldier != null)
                {
                    CitySoldierInfo soldierInfo = army.City.GetHoldedSoldier(armyGeneralLeadInfo.General.LeadSoldier.SoldierID);
                    if (soldierInfo == null)
                    {
                        soldierInfo = new CitySoldierInfo();
                        soldierInfo.SoldierItem = armyGeneralLeadInfo.General.LeadSoldier;
                        soldierInfo.City = army.City;
                        soldierInfo.Num = 0;
                        soldierInfo.InjuredNum = 0;
                        soldierInfo.FleeNum = 0;
                        army.City.AddHoldedSoldier(soldierInfo);
                    }
                    soldierInfo.InjuredNum += armyGeneralLeadInfo.InjuredNum;
                }
            }
            
            bool isAttArmyHasSoldier = false;
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
            {
                // Each general's LeadSoldierNum becomes its survivor count Num. From here on,
                // LeadSoldierNum reflects the army after the battle, and the save items built
                // later use it.
                armyGeneralLeadInfo.General.LeadSoldierNum = armyGeneralLeadInfo.Num;
                if (armyGeneralLeadInfo.General.LeadSoldierNum == 0)
                {
                }
                else
                    isAttArmyHasSoldier = true;
            }
            // 武将军队状态结算,军队伤亡计算

            // 武将成长点分配
            long totalAttGetExp = 0;
            // Kill experience is pooled for the whole army and then shared out. isDevelopLimit is
            // true unless the field has an owner who is not an NPC, and it goes to
            // CalcKillSoldierExp for the attacker only. The defender side passes false.
            // addExpPercent is the attacker's DevelopByFight_BF_023 battlefield effect, and
            // haveLvlUpRateValues just flags whether it is nonzero.
            int totalAttGenLvl = 0;
            bool isDevelopLimit = true;
            if (fromEmperor != null && !fromEmperor.IsNPC)
                isDevelopLimit = false;
            double addExpPercent = army.City.Emperor.GetCumulateEffect_BattleField(EnumCumulateType.DevelopByFight_BF_023, 100);
            bool haveLvlUpRateValues = false;
            if (addExpPercent != 0)
            {
                haveLvlUpRateValues = true;
            }
            int totalAttKillCount = 0;
            // Each general adds its squared level to totalAttGenLvl, which becomes the divisor of
            // the split. Each KillList entry maps a soldier ID to a number killed. Experience
            // comes from CalcKillSoldierExp, and the kill count is weighted by the soldier type's
            // Population, so 50 kills of a population-3 type add 150. Entries whose soldier ID has
            // no SoldierInfo add nothing.
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
            {
                if (armyGeneralLeadInfo.General != null)
                    totalAttGenLvl += armyGeneralLeadInfo.General.Level * armyGeneralLeadInfo.General.Level;
                foreach (DictionaryEntry de in armyGeneralLeadInfo.KillList)
                {
                    int soldierID = (int)de.Key;
                    int soldierNum = (int)de.Value;
                    SoldierInfo soldierInfo = SoldierInfoManager.Instance.GetItem(soldierID);
                    if (soldierInfo != null)
                    {
                        totalAttGetExp += CalcKillSoldierExp(soldierInfo, soldierNum, isDevelopLimit, haveLvlUpRateValues, addExpPercent, army.City.Emperor);
                        totalAttKillCount += soldierInfo.Population * soldierNum;
                    }
                }
                // A losing attacker costs each general one Devotion point, as long as Devotion is
                // above zero and the general's Name does not start with an underscore. Devotion
                // drives what happens next in the losing branch: below 30 the general can be
                // captured, and at exactly 0 it deserts.
                if (army.FightResult == EnumArmyCombatResult.Lost && armyGeneralLeadInfo.General.Devotion > 0 &&
                    !armyGeneralLeadInfo.General.Name.StartsWith("_"))
                    armyGeneralLeadInfo.General.Devotion -= 1;
            }
            SvLogger.Debug("OccupyAttArmyGeneral ExpAllot Begin : totalAttGetExp = {0}, totalAttGenLvl = {1}.", totalAttGetExp, totalAttGenLvl);
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
            {
                if (armyGeneralLeadInfo.General != null)
                {
                    // Each general's share is the pooled experience times its squared level over
                    // the sum of squared levels, computed as a long and then cast. With 1000
                    // pooled and generals at levels 10 and 20 (100 + 400 = 500), the shares are
                    // 200 and 800. An emperor with New player status then has the share scaled by
                    // NewBuffExperienceSpeedRate percent.
                    int addExp = (int)(totalAttGetExp * armyGeneralLeadInfo.General.Level * armyGeneralLeadInfo.General.Level / totalAttGenLvl);
                    if (army.City != null)
                    {
                        if (army.City.Emperor != null)
                        {
                            if (army.City.Emperor.PlayerStatus == EnumPlayerStatus.New)
                            {
                                addExp = addExp * ConfigInfo.Instance.NewBuffExperienceSpeedRate / 100;
                            }
                        }
                    }
                    // The share passes through General.TopExp before it is logged and added.
                    // NoSave is applied after TopExp, so under NoSave the logged addExp is 0 and
                    // CurrExp does not change.
                    addExp = armyGeneralLeadInfo.General.TopExp(addExp);
                    if (ConfigInfo.Instance.NoSave)
                        addExp = 0;
                    SvLogger.Debug("OccupyAttArmyGeneral ExpAllot Step : General = {0}, ShowName = {1}, Level = {2}, BeforeCurrExp = {3}, addExp = {4}.",
                        armyGeneralLeadInfo.General.Name, armyGeneralLeadInfo.General.ShowName, armyGeneralLeadInfo.General.Level, armyGeneralLeadInfo.General.CurrExp, addExp);
                    armyGeneralLeadInfo.General.CurrExp += addExp;
                }
            }
            SvLogger.Debug("OccupyAttArmyGeneral ExpAllot End.");
            
            // General states after the attacker's fight. A draw puts them on the warpath, a win
            // with no remaining garrison makes them residence guards, and a loss runs the capture
            // and desertion pass. A win that leads into another fight leaves their states alone
            // here, because the chained fight sets them to Fight at the end.
            if (army.FightResult == EnumArmyCombatResult.Draw)
            {
                foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
                {
                    armyGeneralLeadInfo.General.State = EnumGeneralStatus.Warpath;
                }
            }
            else if (army.FightResult == EnumArmyCombatResult.Win && previousArmy == null)
            {
                foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
                {
                    armyGeneralLeadInfo.General.State = EnumGeneralStatus.ResidenceGuard;
                }
            }
            else if (army.FightResult == EnumArmyCombatResult.Lost)
            {
                ArrayList fleeList = new ArrayList();
                foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
                {
                    // 武将被俘虏
                    bool captived = false;
                    // An attacking general can be captured only when its Devotion is below 30, the
                    // defending army belongs to a non-NPC emperor's city, and the defender's limit
                    // state is not 2.
                    if (armyGeneralLeadInfo.General.Devotion < 30 &&
                        targetArmy.City != null && !targetArmy.City.Emperor.IsNPC &&
                        defLimitState != 2)
                    {
                        // The roll is 1 to 100. Unless the defender's limit state is 1, the roll
                        // is scaled down by the defender's two VIP bonuses and its PVP defence
                        // bonus. With a total bonus of 25, a roll of 50 becomes 50 * 100 / 125 =
                        // 40. Capture happens when the roll is below GetCaptiveRate, so a larger
                        // bonus makes capture more likely.
                        int rdmVal = rdm.Next(1, 101);
                        if (targetArmy.City != null &&
                            defLimitState != 1)
                        {
                            int vipPercent = 0;
                            vipPercent = targetArmy.City.Emperor.GetCumulateEffect_VipAdd(EnumCumulateType.Vip_67, 2);
                            vipPercent += targetArmy.City.Emperor.GetCumulateEffect_VipAdd(EnumCumulateType.Vip_CaptiveData, 4);
                            vipPercent += targetArmy.City.Emperor.GetCumulateEffect_PVPAdd(EnumCumulateType.Pvp_DefenceData);
                            rdmVal = rdmVal * 100 / (100 + vipPercent);
                        }
                        // 如果是己方武将，那么判断是否被俘虏
                        if (rdmVal < GetCaptiveRate(armyGeneralLeadInfo.General, army, targetArmy))
                        {
                            // No capture happens when CheckEmperorHoldGeneral reports that the
                            // capturing emperor already holds this general. Otherwise the general
                            // leaves the attacker's city, is marked Captive and is added to the
                            // defender's city. It is then queued in captiveList for the save
                            // batch, the report and the chat notice.
                            if (!GeneralManager.Instance.CheckEmperorHoldGeneral(targetArmy.City.Emperor, armyGeneralLeadInfo.General))
                            {
                                captived = true;
                                captiveList.Add(armyGeneralLeadInfo.General);
                                army.City.RemoveGeneral(armyGeneralLeadInfo.General, true);
                                armyGeneralLeadInfo.General.State = EnumGeneralStatus.Captive;
                                targetArmy.City.AddGeneral(armyGeneralLeadInfo.General);

                                SvLogger.Debug("GeneralCaptived After OccupyFight : FromUserId = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                    army.City.Emperor.UserID, army.City.CityID, targetArmy.City.Emperor.UserID, targetArmy.City.CityID, 
                                    armyGeneralLeadInfo.General.Name, armyGeneralLeadInfo.General.ShowName, rdmVal, armyGeneralLeadInfo.General.CaptiveRate); 
                            }
                        }
                    }
                    // A general at zero Devotion that was not captured deserts. It is removed from
                    // the attacker's city with RemoveGeneral(…, false), whereas captures pass
                    // true, and its state becomes None. It goes into fleeList for the disaster
                    // report and into fleeHonourList for the unique-general release and the
                    // fire-general save.
                    if (armyGeneralLeadInfo.General.Devotion == 0 && !captived)
                    {
                        fleeList.Add(armyGeneralLeadInfo.General);
                        fleeHonourList.Add(armyGeneralLeadInfo.General);
                        army.City.RemoveGeneral(armyGeneralLeadInfo.General, false);
                        armyGeneralLeadInfo.General.State = EnumGeneralStatus.None;
                        SvLogger.Debug("GeneralFleed After OccupyFight : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                            army.City.Emperor.UserID, army.City.CityID, armyGeneralLeadInfo.General.Name, armyGeneralLeadInfo.General.ShowName); 
                    }
                    // Generals that were neither captured nor deserted go back to Idle. The test
                    // relies on Captive and None having just been set by the two blocks above.
                    if (armyGeneralLeadInfo.General.State != EnumGeneralStatus.Captive &&
                        armyGeneralLeadInfo.General.State != EnumGeneralStatus.None)
                        armyGeneralLeadInfo.General.State = EnumGeneralStatus.Idle;
                }
                // When any attacking general deserted and the attacker is a player, that player
                // gets a separate disaster report whose Intro uses the player's own city as both
                // source and target. The names are joined with the ideographic comma, with none
                // after the last, and inserted into configured text 10001.
                if (fleeList.Count > 0 && !army.City.Emperor.IsNPC)
                {
                    string des = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>",
                        army.City.CityName, army.City.Position.X, army.City.Position.Y, army.City.CityName, army.City.Position.X, army.City.Position.Y);
                    string generals = "";
                    int index = 0;
                    foreach (GeneralInfo general in fleeList)
                    {
                        index++;
                        if (index == fleeList.Count)
                        {
                            generals += general.ShowName;
                        }
                        else
                            generals += general.ShowName + "、";
                    }
                    des += string.Format(StringConfig.Instance.GetString("10001"), generals);
                    des = "\n<Message>" + des + "</Message>";
                    des = "<DisasterReport>" + des + "</DisasterReport>";
                    // 增加战报
                    Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "4", StringConfig.Instance.GetString("137"), army.City.CityName, army.City.Position.X.ToString() + "," + army.City.Position.Y.ToString(), "", "", des);
                    // End
                }
            }
            // Strength wear: a win or a draw costs 3 percent of the general's base Strength, and a
            // loss costs 20 percent, each truncated to an int. If the cost would leave
            // CurrStrength at zero or below, CurrStrength is set to 1 instead.
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
            {
                switch (army.FightResult)
                {
                    case EnumArmyCombatResult.Win:
                        // Example: Strength 150 and CurrStrength 25. A win costs (int)4.5 = 4,
                        // leaving 21. A loss would cost 30, and since 25 - 30 is not above zero,
                        // CurrStrength would become 1.
                        if (armyGeneralLeadInfo.General.CurrStrength - (int)(armyGeneralLeadInfo.General.Strength * 0.03) > 0)
                            armyGeneralLeadInfo.General.CurrStrength -= (int)(armyGeneralLeadInfo.General.Strength * 0.03);
                        else
                            armyGeneralLeadInfo.General.CurrStrength = 1;
                        break;
                    case EnumArmyCombatResult.Lost:
                        if (armyGeneralLeadInfo.General.CurrStrength - (int)(armyGeneralLeadInfo.General.Strength * 0.2) > 0)
                            armyGeneralLeadInfo.General.CurrStrength -= (int)(armyGeneralLeadInfo.General.Strength * 0.2);
                        else
                            armyGeneralLeadInfo.General.CurrStrength = 1;
                        break;
                    case EnumArmyCombatResult.Draw:
                        if (armyGeneralLeadInfo.General.CurrStrength - (int)(armyGeneralLeadInfo.General.Strength * 0.03) > 0)
                            armyGeneralLeadInfo.General.CurrStrength -= (int)(armyGeneralLeadInfo.General.Strength * 0.03);
                        else
                            armyGeneralLeadInfo.General.CurrStrength = 1;
                        break;
                }
                armyGeneralLeadInfo.General.CurrStrength = armyGeneralLeadInfo.General.CurrStrength;
                armyGeneralLeadInfo.General.CurrEnergy = armyGeneralLeadInfo.General.CurrEnergy;
                // LastSaveCurrTime is set to the shared nowTime, so the stamp saved with the
                // general matches the battle's timestamps.
                armyGeneralLeadInfo.General.LastSaveCurrTime = nowTime;
                if (armyGeneralLeadInfo.General.EquipList != null)
                {
                    foreach (DictionaryEntry de in armyGeneralLeadInfo.General.EquipList)
                    {
                        GeneralEquipInfo equip = (GeneralEquipInfo)de.Value;
                        // Each equipped item loses 5 Endurance on a loss and 1 on a win or draw,
                        // floored at 0. The attacker's values reach the database later through the
                        // equipment endurance save items.
                        equip.Endure -= (army.FightResult == EnumArmyCombatResult.Lost ? 5 : 1);
                        if (equip.Endure < 0)
                            equip.Endure = 0;
                    }
                }
            }
            // Attacker reputation is the population-weighted kill count times a factor. On a win
            // the factor is the defender's starting total over the attacker's, capped at 1. On a
            // loss it is a flat 0.25, and on a draw it is 0. Example: 400 weighted kills in a win
            // where the defender led 700 against 1400 gives 400 * 0.5 = 200.
            attackerReputationAdd = (int)(totalAttKillCount * (army.FightResult == EnumArmyCombatResult.Win ? 1.0 * Math.Min((double)defOldSoldierSumLeftNum / (double)attOldSoldierSumLeftNum, 1) : army.FightResult == EnumArmyCombatResult.Lost ? 0.25 : 0));
            if (army.City.Emperor != null)
            {
                long tips = 0;
                // For the new-user and captive-player limit states, the gain is replaced by
                // GetLimitDealNum's result. Other states keep the computed value.
                if (attLimitState == (int)EnumLimitState.ReadLimit_NewUser || attLimitState == (int)EnumLimitState.RealLimit_CatpivePlayer)
                {
                    tips = GetLimitDealNum(attLimitState, attackerReputationAdd);
                    attackerReputationAdd = (int)tips;
                }
            }
            // After the gain is added, Reputation is floored at 0.
            army.City.Emperor.Reputation += attackerReputationAdd;
            if (army.City.Emperor.Reputation < 0)
                army.City.Emperor.Reputation = 0;
            string complainText = "";
            bool occupyLimited;
            // The attacker's outcome. Only a win with no remaining garrison tries to hold the
            // target. The army is first set to Residence and then turned back with Return status
            // when an occupation requirement fails. A win with a remaining garrison leaves the
            // status for the chained fight. A draw always returns and a loss always disbands.
            if (army.FightResult == EnumArmyCombatResult.Win)
            {
                if (field.HasBuildCity)
                {
                    if (previousArmy == null)
                    {
                        army.Status = EnumArmyStatus.Residence;
                        army.WorkStartTime = nowTime;
                        // The target is a non-main city. If its morale minus OccupyDelMorale would
                        // still be positive, the conquest is refused with configured text 291, so
                        // morale has to be worn down by earlier lost defences first. Otherwise
                        // CheckCityOccupyRequire decides.
                        if (fromEmperor.MainCity.CityID != fromCity.CityID)  // 非主城
                        {
                            if ((int)(fromCity.BaseInfo.Morale - ConfigInfo.Instance.OccupyDelMorale) > 0)
                            {
                                conquerTips += StringConfig.Instance.GetString("291");
                            } 
                            else
                            {
                                conquerTips = CheckCityOccupyRequire(army.City, out occupyLimited);
                                // A refusal that CheckCityOccupyRequire marks as limited gets one
                                // more chance, but only when the target city has CityType above 0
                                // and the army carries a FrozenCityID. DealCityFrozen runs first,
                                // and when it returns empty the requirement is checked again, so
                                // the second check's text decides.
                                if (conquerTips != "" && occupyLimited != false && fromCity.CityType > 0 && army.FrozenCityID > 0)
                                {
                                    conquerTips = DealCityFrozen(army.City.Emperor, army.FrozenCityID, nowTime);
                                    if (conquerTips == "")
                                        conquerTips = CheckCityOccupyRequire(army.City, out occupyLimited);
                                }
                            }
                            // On a refusal, CalcRobbedResource supplies complainText for the
                            // report. The army then returns at once, with its travel time from
                            // CalcArmyGoWarTimeSpend at the speed GetArmyGoWarSpeed computes from
                            // its generals.
                            if (conquerTips != "")
                            {
                                complainText = CalcRobbedResource(army);
                                army.Status = EnumArmyStatus.Return;
                                army.TaskStartTime = nowTime;
                                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                            }
                        }
                        else // 主城
                        {
                            // A main city is not taken but made a vassal further down. A complaint
                            // level below 50 refuses with configured text 227, otherwise
                            // CheckEnslaveRequire decides. A refusal sends the army home the same
                            // way as a refused conquest.
                            if (fromCity.BaseInfo.Complain < 50)
                            {
                                loseTips = StringConfig.Instance.GetString("227");
                            }
                            else
                            {
                                loseTips = CheckEnslaveRequire(army.City, fromCity, nowTime);
                            }
                            if (loseTips != "")
                            {
                                complainText = CalcRobbedResource(army);
                                army.Status = EnumArmyStatus.Return;
                                army.TaskStartTime = nowTime;
                                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                            }
                        }
                    }
                }
                else
                {
                    // On a plain field, CheckFieldOccupyRequire alone decides. On a refusal, the
                    // return trip's TaskStartTime is the army's ArriveTime rather than nowTime.
                    if (previousArmy == null)
                    {
                        army.Status = EnumArmyStatus.Residence;
                        army.WorkStartTime = nowTime;
                        conquerTips = CheckFieldOccupyRequire(army.City);
                        if (conquerTips != "")
                        {
                            complainText = CalcRobbedResource(army);
                            army.Status = EnumArmyStatus.Return;
                            army.TaskStartTime = army.ArriveTime;
                            army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                        }
                    }
                }
            }
            else if (army.FightResult == EnumArmyCombatResult.Draw)
            {
                army.Status = EnumArmyStatus.Return;
                army.TaskStartTime = nowTime;
                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
            }
            else if (army.FightResult == EnumArmyCombatResult.Lost)
                army.Status = EnumArmyStatus.Disband;
            // A Disband status dismisses the attacker through ArmyManager at once. Return puts
            // every general back on the warpath and starts the return timer. Residence needs
            // neither here, and the chained-fight case keeps whatever status it had.
            if (army.Status == EnumArmyStatus.Disband)
                ArmyManager.Instance.DismissCityArmy(army);
            else if (army.Status == EnumArmyStatus.Return)
            {
                foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
                {
                    armyGeneralLeadInfo.General.State = EnumGeneralStatus.Warpath;
                }
                AddArmyReturnTimer(army, false);
            }
            // 武将军队状态结算
            targetArmy.WorkEndTime = nowTime;
            if (targetArmy.City != null)
            {
                // The defender gets the same injury bookkeeping, with the defending emperor's
                // ArmyInjure_BF_018 effect, but only when the army belongs to a city. A cityless
                // army keeps its earlier InjuredRate and InjuredNum, and the report shows those
                // values.
                int oldArmyInjureRate = ConfigInfo.Instance.ArmyInjureRate + (int)targetArmy.City.Emperor.GetCumulateEffect_BattleField(EnumCumulateType.ArmyInjure_BF_018, 100);
                foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
                {
                    armyGeneralLeadInfo.InjuredRate = oldArmyInjureRate;
                    armyGeneralLeadInfo.InjuredNum = armyGeneralLeadInfo.LossNum * armyGeneralLeadInfo.InjuredRate / 100;
                    if (armyGeneralLeadInfo.General.LeadSoldier != null)
                    {
                        CitySoldierInfo soldierInfo = targetArmy.City.GetHoldedSoldier(armyGeneralLeadInfo.General.LeadSoldier.SoldierID);
                        if (soldierInfo == null)
                        {
                            soldierInfo = new CitySoldierInfo();
                            soldierInfo.SoldierItem = armyGeneralLeadInfo.General.LeadSoldier;
                            soldierInfo.City = targetArmy.City;
                            soldierInfo.Num = 0;
                            soldierInfo.InjuredNum = 0;
                            soldierInfo.FleeNum = 0;
                            targetArmy.City.AddHoldedSoldier(soldierInfo);
                        }
                        soldierInfo.InjuredNum += armyGeneralLeadInfo.InjuredNum;
                    }
                }
            }
            // 武将军队状态结算
            bool isDefArmyHasSoldier = false;
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
            {
                // The defender's LeadSoldierNum becomes its survivor count. isDefArmyHasSoldier
                // decides below whether a drawn defender can keep its post.
                armyGeneralLeadInfo.General.LeadSoldierNum = armyGeneralLeadInfo.Num;
                if (armyGeneralLeadInfo.General.LeadSoldierNum == 0)
                {
                }
                else
                    isDefArmyHasSoldier = true;
            }
            // 武将成长点分配
            long totalDefGetExp = 0;
            int totalDefGenLvl = 0;
            int totalDefKillCount = 0;
            // cityGuardExpTime stays at 1900-01-01 unless a city-guard general fought. In that
            // case the guard's experience is settled up to nowTime first, and that time is later
            // passed to the defender's experience save item.
            DateTime cityGuardExpTime = Convert.ToDateTime("1900-01-01");
            addExpPercent = 0;
            haveLvlUpRateValues = false;
            // The defender's bonus values are taken from the field owner's DevelopByFight_BF_023
            // effect. When the field has no owner they stay at zero and false, and no develop
            // limit is passed.
            if (fromEmperor != null)
            {
                addExpPercent = fromEmperor.GetCumulateEffect_BattleField(EnumCumulateType.DevelopByFight_BF_023, 100);
                if (addExpPercent != 0)
                {
                    haveLvlUpRateValues = true;
                }
            }
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
            {
                if (armyGeneralLeadInfo.General.IsCityGuard)
                {
                    cityGuardExpTime = nowTime;
                    // CalcCityGuardExp runs once for each guard general found, before kill
                    // experience is pooled. The general's IsCityGuard is read before the null
                    // check on the next line.
                    targetArmy.City.CalcCityGuardExp(cityGuardExpTime);
                }
                if (armyGeneralLeadInfo.General != null)
                    totalDefGenLvl += armyGeneralLeadInfo.General.Level * armyGeneralLeadInfo.General.Level;

                foreach (DictionaryEntry de in armyGeneralLeadInfo.KillList)
                {
                    int soldierID = (int)de.Key;
                    int soldierNum = (int)de.Value;
                    SoldierInfo soldierInfo = SoldierInfoManager.Instance.GetItem(soldierID);
                    if (soldierInfo != null)
                    {
                        // Defender kill experience is computed for fromEmperor, the field owner,
                        // which can differ from the emperor of the defending army's own city.
                        totalDefGetExp += CalcKillSoldierExp(soldierInfo, soldierNum, false, haveLvlUpRateValues, addExpPercent, fromEmperor);
                        totalDefKillCount += soldierInfo.Population * soldierNum;
                    }
                }
                // Losing defenders lose one Devotion each under the same rule as attackers: only
                // while above zero, and not for names that start with an underscore.
                if (targetArmy.FightResult == EnumArmyCombatResult.Lost && armyGeneralLeadInfo.General.Devotion > 0 && !armyGeneralLeadInfo.General.Name.StartsWith("_"))
                    armyGeneralLeadInfo.General.Devotion -= 1;
            }
            SvLogger.Debug("OccupyDefArmyGeneral ExpAllot Begin : totalDefGetExp = {0}, totalDefGenLvl = {1}.", totalDefGetExp, totalDefGenLvl);
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
            {
                if (armyGeneralLeadInfo.General != null)
                {
                    // The same squared-level split as the attacker's. The new-player multiplier
                    // here checks the field owner's PlayerStatus rather than the defending army's
                    // emperor.
                    int addExp = (int)(totalDefGetExp * armyGeneralLeadInfo.General.Level * armyGeneralLeadInfo.General.Level / totalDefGenLvl);
                    if (fromEmperor != null)
                    {
                        if (fromEmperor.PlayerStatus == EnumPlayerStatus.New)
                        {
                            addExp = addExp * ConfigInfo.Instance.NewBuffExperienceSpeedRate / 100;
                        }
                    }
                    addExp = armyGeneralLeadInfo.General.TopExp(addExp);
                    if (ConfigInfo.Instance.NoSave)
                    {
                        addExp = 0;
                    }
                    SvLogger.Debug("OccupyDefArmyGeneral ExpAllot Step : General = {0}, ShowName = {1}, Level = {2}, BeforeCurrExp = {3}, addExp = {4}.",
                        armyGeneralLeadInfo.General.Name, armyGeneralLeadInfo.General.ShowName, armyGeneralLeadInfo.General.Level, armyGeneralLeadInfo.General.CurrExp, addExp);
                    armyGeneralLeadInfo.General.CurrExp += addExp;
                }
            }
            SvLogger.Debug("OccupyDefArmyGeneral ExpAllot End.");
            // 武将成长点分配
            // 武将状态结算
            if (targetArmy.FightResult == EnumArmyCombatResult.Draw || targetArmy.FightResult == EnumArmyCombatResult.Win)
            {
                foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
                {
                    if (field.HasBuildCity && targetArmy.Task == EnumArmyTask.Idle)
                    {
                        if (armyGeneralLeadInfo.General.IsCityGuard)
                            armyGeneralLeadInfo.General.State = EnumGeneralStatus.CityGuard;
                        else
                            armyGeneralLeadInfo.General.State = EnumGeneralStatus.Idle;
                    }
                    else
                    {
                        if (fromCity == null)
                        {
                            armyGeneralLeadInfo.General.State = EnumGeneralStatus.Yield;
                        }
                        else
                            armyGeneralLeadInfo.General.State = EnumGeneralStatus.ResidenceGuard;
                    }
                }
            }
            else
            {
                ArrayList fleeList = new ArrayList();
                foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
                {
                    // Defenders can be captured when the field has no owner city, the owner city's
                    // CityType is 0, or the city's emperor is a player, and the attacker's limit
                    // state is not 2. Generals of an NPC-owned city with CityType above 0 skip
                    // capture and desertion entirely.
                    if ((fromCity == null || fromCity.CityType == 0 || !fromCity.Emperor.IsNPC) && attLimitState != 2)
                    {
                        bool captived = false;

                        if (armyGeneralLeadInfo.General.Devotion < 30 && army.City != null)
                        {
                            // The roll follows the same rule as for attackers. The attacker's VIP
                            // and PVP bonuses scale it unless the attacker's limit state is 1, and
                            // GetCaptiveRate is called with the two armies swapped.
                            int rdmVal = rdm.Next(1, 101);
                            if (army.City.Emperor != null &&
                                attLimitState != 1)
                            {
                                int vipPercent = 0;
                                vipPercent = army.City.Emperor.GetCumulateEffect_VipAdd(EnumCumulateType.Vip_67, 2);
                                vipPercent += army.City.Emperor.GetCumulateEffect_VipAdd(EnumCumulateType.Vip_CaptiveData, 4);
                                vipPercent += army.City.Emperor.GetCumulateEffect_PVPAdd(EnumCumulateType.Pvp_DefenceData);
                                rdmVal = rdmVal * 100 / (100 + vipPercent);
                            }
                            if (rdmVal < GetCaptiveRate(armyGeneralLeadInfo.General, targetArmy, army))
                            {
                                if (!GeneralManager.Instance.CheckEmperorHoldGeneral(army.City.Emperor, armyGeneralLeadInfo.General))
                                {
                                    // A general that GetOnlyGeneralItem finds by ShowName and that
                                    // fights without a city is a unique famous general. It can be
                                    // captured only when CheckOnlyGeneralInfo returns 0, and
                                    // otherwise it stays free.
                                    if (GeneralManager.Instance.GetOnlyGeneralItem(armyGeneralLeadInfo.General.ShowName) != null && targetArmy.City == null)
                                    {
                                        if (GeneralManager.Instance.CheckOnlyGeneralInfo(armyGeneralLeadInfo.General.ShowName) == 0)
                                        {
                                            captived = true;
                                            captiveList.Add(armyGeneralLeadInfo.General);
                                            // A cityless unique general is removed through
                                            // GeneralManager, marked Captive and added to the
                                            // attacker's city. The capture is also written to its
                                            // unique-general record below.
                                            GeneralManager.Instance.RemoveGeneral(armyGeneralLeadInfo.General, true);
                                            armyGeneralLeadInfo.General.State = EnumGeneralStatus.Captive;
                                            army.City.AddGeneral(armyGeneralLeadInfo.General);
                                            SvLogger.Debug("GeneralCaptived After RobFight : FromUserID = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                                targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0, targetArmy.City != null ? targetArmy.City.CityID : 0, army.City.Emperor.UserID, army.City.CityID, 
                                                armyGeneralLeadInfo.General.Name, armyGeneralLeadInfo.General.ShowName, rdmVal, armyGeneralLeadInfo.General.CaptiveRate);
                                            // The unique record's IsCaptive becomes 1 and is
                                            // stored in memory. The same value is queued as a SQL
                                            // update on onlygeneraliteminfo, with single quotes in
                                            // the name doubled inside the string literal, and a
                                            // failed write is only logged.
                                            OnlyFamousGenaralInfo onlyGeneralInfo = GeneralManager.Instance.GetOnlyGeneralItem(armyGeneralLeadInfo.General.ShowName);
                                            onlyGeneralInfo.IsCaptive = 1;
                                            GeneralManager.Instance.SetOnlyGeneralItem(onlyGeneralInfo);
                                            string sql = string.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", onlyGeneralInfo.IsCaptive, (onlyGeneralInfo.FamGeneral.Name ?? "").Replace("'", "''"));
                                            DbAccessItem _saveOnlyGeneralInfoItem = new DbAccessItem(sql, delegate(DbAccessItem ldbi)
                                            {
                                                if (ldbi.Result.ErrCode != (int)Stat.EnumErrorReturn.OK)
                                                {
                                                    SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.",
                                                        ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                                                }
                                            }, null, true);
                                            DbAccessPool.MainDbAccess.Push(_saveOnlyGeneralInfoItem);
                                            MapFieldInfo mapfield = MapManager.Instance.GetField(army.TargetPos);
                                            // 通知全服玩家
                                            string tipContent = StringConfig.Instance.GetString("12006");
                                            tipContent = string.Format(tipContent, army.City.Emperor.EmperorName, mapfield.Level, mapfield.FieldTypeName, onlyGeneralInfo.FamGeneral.Name);
                                            if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                                                FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + tipContent));
                                            // End
                                        }
                                    }
                                    else
                                    {
                                        // Any other general passing the roll is captured outright.
                                        // It is removed from its city when it has one, otherwise
                                        // from GeneralManager, then marked Captive and added to
                                        // the attacker's city.
                                        captived = true;
                                        captiveList.Add(armyGeneralLeadInfo.General);
                                        if (targetArmy.City != null)
                                            targetArmy.City.RemoveGeneral(armyGeneralLeadInfo.General, true);
                                        else
                                            GeneralManager.Instance.RemoveGeneral(armyGeneralLeadInfo.General, true);
                                        armyGeneralLeadInfo.General.State = EnumGeneralStatus.Captive;
                                        army.City.AddGeneral(armyGeneralLeadInfo.General);
                                        SvLogger.Debug("GeneralCaptived After RobFight : FromUserID = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                            targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0, targetArmy.City != null ? targetArmy.City.CityID : 0, army.City.Emperor.UserID, army.City.CityID,
                                            armyGeneralLeadInfo.General.Name, armyGeneralLeadInfo.General.ShowName, rdmVal, armyGeneralLeadInfo.General.CaptiveRate);
                                    }
                                }
                            }
                            // A cityless unique general that escaped capture has IsRefresh set to
                            // 0 in memory. Nothing is written to the database for it here.
                            OnlyFamousGenaralInfo onlyGeneral = GeneralManager.Instance.GetOnlyGeneralItem(armyGeneralLeadInfo.General.ShowName);
                            if (!captived && onlyGeneral != null && targetArmy.City == null)
                            {
                                onlyGeneral.IsRefresh = 0;
                                GeneralManager.Instance.SetOnlyGeneralItem(onlyGeneral);
                            }
                        }
                        // Desertion at zero Devotion applies only to defenders that belong to a
                        // city. Cityless armies are never removed this way.
                        if (armyGeneralLeadInfo.General.Devotion == 0 && targetArmy.City != null && !captived)
                        {
                            fleeList.Add(armyGeneralLeadInfo.General);
                            fleeHonourList.Add(armyGeneralLeadInfo.General);
                            targetArmy.City.RemoveGeneral(armyGeneralLeadInfo.General, false);
                            armyGeneralLeadInfo.General.State = EnumGeneralStatus.None;
                            SvLogger.Debug("GeneralFleed After OccupyFight : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                                targetArmy.City.Emperor.UserID, targetArmy.City.CityID, armyGeneralLeadInfo.General.Name, armyGeneralLeadInfo.General.ShowName);
                        }
                    }
                    // Defenders neither captured nor deserted get the same placement as in the
                    // winning branch, with one difference: on a field with an owner city they
                    // become Idle rather than ResidenceGuard.
                    if (armyGeneralLeadInfo.General.State != EnumGeneralStatus.Captive && armyGeneralLeadInfo.General.State != EnumGeneralStatus.None)
                    {
                        if (field.HasBuildCity && targetArmy.Task == EnumArmyTask.Idle)
                        {
                            if (armyGeneralLeadInfo.General.IsCityGuard)
                                armyGeneralLeadInfo.General.State = EnumGeneralStatus.CityGuard;
                            else
                                armyGeneralLeadInfo.General.State = EnumGeneralStatus.Idle;
                        }
                        else
                        {
                            if (fromCity == null)
                                armyGeneralLeadInfo.General.State = EnumGeneralStatus.Yield;
                            else
                                armyGeneralLeadInfo.General.State = EnumGeneralStatus.Idle;
                        }
                    }
                }
                // fleeList can be non-empty only when the defending army has a city, since
                // desertion requires one. When it is non-empty and the owner is a player, the
                // defender gets the same disaster report built for its own city.
                if (fleeList.Count > 0 && !targetArmy.City.Emperor.IsNPC)
                {
                    string des = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>",
                        targetArmy.City.CityName, targetArmy.City.Position.X, targetArmy.City.Position.Y, targetArmy.City.CityName, targetArmy.City.Position.X, targetArmy.City.Position.Y);
                    string generals = "";
                    int index = 0;
                    foreach (GeneralInfo general in fleeList)
                    {
                        index++;
                        if (index == fleeList.Count)
                        {
                            generals += general.ShowName;
                        }
                        else
                            generals += general.ShowName + "、";
                    }
                    des += string.Format(StringConfig.Instance.GetString("10001"), generals);
                    des = "\n<Message>" + des + "</Message>";
                    des = "<DisasterReport>" + des + "</DisasterReport>";
                    Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "4", StringConfig.Instance.GetString("137"), targetArmy.City.CityName, targetArmy.City.Position.X.ToString() + "," + targetArmy.City.Position.Y.ToString(), "", "", des);
                }
            }
            // The defender pays the same strength and equipment wear as the attacker: 3 percent of
            // base Strength on a win or draw, 20 percent on a loss, with CurrStrength kept at
            // least 1, and 5 or 1 Endurance per item.
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
            {
                switch (targetArmy.FightResult)
                {
                    case EnumArmyCombatResult.Win:
                        if (armyGeneralLeadInfo.General.CurrStrength - (int)(armyGeneralLeadInfo.General.Strength * 0.03) > 0)
                            armyGeneralLeadInfo.General.CurrStrength -= (int)(armyGeneralLeadInfo.General.Strength * 0.03);
                        else
                            armyGeneralLeadInfo.General.CurrStrength = 1;
                        break;
                    case EnumArmyCombatResult.Lost:
                        if (armyGeneralLeadInfo.General.CurrStrength - (int)(armyGeneralLeadInfo.General.Strength * 0.2) > 0)
                            armyGeneralLeadInfo.General.CurrStrength -= (int)(armyGeneralLeadInfo.General.Strength * 0.2);
                        else
                            armyGeneralLeadInfo.General.CurrStrength = 1;
                        break;
                    case EnumArmyCombatResult.Draw:
                        if (armyGeneralLeadInfo.General.CurrStrength - (int)(armyGeneralLeadInfo.General.Strength * 0.03) > 0)
                            armyGeneralLeadInfo.General.CurrStrength -= (int)(armyGeneralLeadInfo.General.Strength * 0.03);
                        else
                            armyGeneralLeadInfo.General.CurrStrength = 1;
                        break;
                }

                armyGeneralLeadInfo.General.CurrStrength = armyGeneralLeadInfo.General.CurrStrength;
                armyGeneralLeadInfo.General.CurrEnergy = armyGeneralLeadInfo.General.CurrEnergy;
                armyGeneralLeadInfo.General.LastSaveCurrTime = nowTime;
                if (armyGeneralLeadInfo.General.EquipList != null)
                {
                    foreach (DictionaryEntry de in armyGeneralLeadInfo.General.EquipList)
                    {
                        GeneralEquipInfo equip = (GeneralEquipInfo)de.Value;
                        equip.Endure -= (targetArmy.FightResult == EnumArmyCombatResult.Lost ? 5 : 1);
                        if (equip.Endure < 0)
                            equip.Endure = 0;
                    }
                }
            }
            // A player-owned city tile loses 2 Endurance each time its defenders lose, or drops to
            // 0 when Endurance is 1 or less: 5 becomes 3, 1 becomes 0. The city is saved
            // asynchronously and the owner's client refreshed, which needs fromCity set because
            // the tile has a city.
            if (fromEmperor != null && field.HasBuildCity && !fromEmperor.IsNPC)
            {
                if (targetArmy.FightResult == EnumArmyCombatResult.Lost)
                {
                    if (fromCity.Endurance > 1)
                    {
                        fromCity.Endurance -= 2;
                    }
                    else
                        fromCity.Endurance = 0;
                    ArrayList dbItemList = new ArrayList();
                    DbAccessItem _saveCityInfoItem = DbAccessItemGen.Instance.GenSaveCityInfoItem(fromCity, new DbAccessItem.OnFinishAsync(OnSaveCityInfoFinish), 
                    new object[]{fromCity}, true);
                    dbItemList.Add(_saveCityInfoItem);
                    DbAccessPool.MainDbAccess.Push(dbItemList);
                    PlayerInfo targetPlayer = PlayerManager.Instance.GetPlayer(fromEmperor.UserID);
                    fromCity.Emperor.RefreshEmperorAndCityInfoAfterFightToClient(targetPlayer, fromCity);
                }
            }
            if (targetArmy.City != null && !targetArmy.City.Emperor.IsNPC)
            {
                // Defender reputation mirrors the attacker's. A win multiplies by the attacker's
                // starting total over the defender's, capped at 1, a loss by 0.25, and a draw
                // gives 0. Cityless or NPC defenders get 0. Example: 300 weighted kills in a win
                // where the attacker led 500 against the defender's 1000 gives 150.
                defenderReputationAdd = (int)(totalDefKillCount * (targetArmy.FightResult == EnumArmyCombatResult.Win ? 1.0 * Math.Min((double)attOldSoldierSumLeftNum / (double)defOldSoldierSumLeftNum, 1) : targetArmy.FightResult == EnumArmyCombatResult.Lost ? 0.25 : 0));
                if (fromEmperor != null)
                {
                    long tips = 0;
                    if (defLimitState == (int)EnumLimitState.ReadLimit_NewUser || defLimitState == (int)EnumLimitState.RealLimit_CatpivePlayer)
                    {
                        tips = GetLimitDealNum(defLimitState, defenderReputationAdd);
                        defenderReputationAdd = (int)tips;
                    }
                }
                targetArmy.City.Emperor.Reputation += defenderReputationAdd;
                if (targetArmy.City.Emperor.Reputation < 0)
                    targetArmy.City.Emperor.Reputation = 0;
            }
            else
                defenderReputationAdd = 0;
            // When the defenders lost and no other garrison remains, the owner city takes the
            // occupation hit. Only a city tile changes anything: morale drops by OccupyDelMorale,
            // floored at 0, and complaint rises by OccupyAddComplain, capped at 100. Example:
            // morale 40 and complaint 30 with deltas 20 and 25 become 20 and 55. The Complain
            // element is appended to the shared header, so both reports show it.
            if (targetArmy.FightResult == EnumArmyCombatResult.Lost && previousArmy == null && fromCity != null)
            {
                int[] eventPara = new int[6];
                eventPara[0] = (int)fromCity.BaseInfo.Morale;
                eventPara[1] = (int)fromCity.BaseInfo.Complain;
                fromCity.BaseInfo.Morale -= (field.HasBuildCity ? ConfigInfo.Instance.OccupyDelMorale : 0);
                if (fromCity.BaseInfo.Morale < 0)
                    fromCity.BaseInfo.Morale = 0;
                eventPara[2] = (field.HasBuildCity ? ConfigInfo.Instance.OccupyDelMorale : 0);
                fromCity.BaseInfo.Complain += (field.HasBuildCity ? ConfigInfo.Instance.OccupyAddComplain : 0);
                if (fromCity.BaseInfo.Complain > 100)
                    fromCity.BaseInfo.Complain = 100;
                eventPara[3] = (field.HasBuildCity ? ConfigInfo.Instance.OccupyAddComplain : 0);
                eventPara[4] = (int)fromCity.BaseInfo.Morale;
                eventPara[5] = (int)fromCity.BaseInfo.Complain;
                fightReportHead += string.Format("\n<Complain OldMorale=\"{0}\" OldComplain=\"{1}\" DelMorale=\"{2}\" AddComplain=\"{3}\" NewMorale=\"{4}\" NewComplain=\"{5}\"/>",
                    eventPara[0], eventPara[1], eventPara[2], eventPara[3], eventPara[4], eventPara[5]);
            }
            if (targetArmy.FightResult == EnumArmyCombatResult.Win ||
                targetArmy.FightResult == EnumArmyCombatResult.Draw)
            {
                // A draw that left the defender with no soldiers sends a non-idle army home with
                // Return status and a fresh travel time, and disbands an idle one.
                if (targetArmy.FightResult == EnumArmyCombatResult.Draw && !isDefArmyHasSoldier)
                {
                    if (targetArmy.Task != EnumArmyTask.Idle)
                    {
                        targetArmy.Status = EnumArmyStatus.Return;
                        targetArmy.TaskStartTime = nowTime;
                        targetArmy.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(targetArmy, ArmyManager.Instance.GetArmyGoWarSpeed(targetArmy.City, targetArmy.TargetPos, targetArmy.GeneralLeadList));
                    }
                    else
                        targetArmy.Status = EnumArmyStatus.Disband;
                }
                else
                {
                    // A defender that is not the idle army of a city tile stays in Residence. If
                    // the owner city's field at that position was being cultivated, explored or
                    // looked for, the army returns to the matching work status. Cultivation
                    // resumes only when LastStatus was one of the two cultivate statuses. The idle
                    // army of a city tile is set to Disband here.
                    if (!(field.HasBuildCity && targetArmy.Task == EnumArmyTask.Idle))
                    {
                        targetArmy.Status = EnumArmyStatus.Residence;
                        if (fromEmperor != null)
                        {
                            PlayerCityInfo city = fromEmperor.GetCity(field.CityID);
                            if (city != null)
                            {
                                CityFieldInfo cityField = city.GetField(targetArmy.TargetPos);
                                if (cityField != null)
                                {
                                    if (cityField.GatherStatus == EnumGatherStatus.Cultivate || cityField.GatherStatus == EnumGatherStatus.Explore || cityField.GatherStatus == EnumGatherStatus.LookFor)
                                    {
                                        switch (cityField.GatherStatus)
                                        {
                                            case EnumGatherStatus.Cultivate:
                                                if (targetArmy.LastStatus == EnumArmyStatus.CultivateField)
                                                {
                                                    targetArmy.Status = EnumArmyStatus.CultivateField;
                                                }
                                                if (targetArmy.LastStatus == EnumArmyStatus.PayMoneyCultivateField)
                                                {
                                                    targetArmy.Status = EnumArmyStatus.PayMoneyCultivateField;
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
                        targetArmy.Status = EnumArmyStatus.Disband;
                }
            } 
            else
                targetArmy.Status = EnumArmyStatus.Disband;
            // A defender that won a quick fight gets its work timer rebuilt. The old TaskTimerID
            // is killed, and the work window saved before the fight is restored. A new cultivate,
            // explore or look-for timer is started for a matching status, and the field is
            // refreshed to the owner. Any other status gets no new timer.
            if (targetArmy.FightResult == EnumArmyCombatResult.Win && targetArmy.FigthType == FengShenProtocolServer.EnumFightQuickOrNormal.Quick)
            {
                ServerUtility.SortedParamTimer.GetInstance().KillTimer(targetArmy.TaskTimerID);
                PlayerCityInfo workCity = fromEmperor.GetCity(field.CityID);
                targetArmy.WorkStartTime = targetArmy._SaveBeforeFightstart;
                targetArmy.WorkEndTime = targetArmy._SaveBeforeFightend;
                long timerID;
                switch (targetArmy.Status)
                {
                    case EnumArmyStatus.CultivateField:
                        timerID = workCity.Emperor.AddArmyCultivateTimer(targetArmy, false);
                        break;
                    case EnumArmyStatus.ExploreField:
                        timerID = workCity.Emperor.AddArmyExploreFieldTimer(targetArmy, false);
                        break;
                    case EnumArmyStatus.LookForField:
                        timerID = workCity.Emperor.AddArmyLookForFieldTimer(targetArmy, false);
                        break;
                }
                workCity.Emperor.RefreshMapFieldToPlayer(workCity.Emperor.UserID, field);
            }
            // A defender that lost or drew while a work timer was running (TaskTimerID not -1) has
            // its work cut short. The timer is killed, the owner city's field at that position has
            // its gather status reset to Normal in memory, and the generals are paid experience
            // for the time already worked.
            if (targetArmy.FightResult == EnumArmyCombatResult.Lost || targetArmy.FightResult == EnumArmyCombatResult.Draw)
            {
                if (targetArmy.TaskTimerID != -1)
                {
                    ServerUtility.SortedParamTimer.GetInstance().KillTimer(targetArmy.TaskTimerID);
                    PlayerCityInfo workCity = fromEmperor.GetCity(field.CityID);
                    CityFieldInfo workingfield = workCity.GetField(targetArmy.TargetPos);
                    EnumGatherStatus oldGatherStatus = EnumGatherStatus.Normal;
                    if (workingfield != null)
                    {
                        oldGatherStatus = workingfield.GatherStatus;
                        workingfield.GatherStatus = EnumGatherStatus.Normal;
                    }
                    TimeSpan timeSpan = DateTime.Now - targetArmy.WorkStartTime;
                    // TotalHours is the whole span in hours, truncated. A span of 26 hours gives
                    // 26 here, so interrupted explore, look-for and plain cultivate pay for every
                    // full hour worked.
                    int hour = (int)timeSpan.TotalHours;
                    timeSpan = army.WorkEndTime - targetArmy.WorkStartTime;
                    int hour1 = (int)timeSpan.TotalHours;

                    int giveExp = 0;
                    string tipsContent = "";
                    foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
                    {
                        int generalLevel = armyGeneralLeadInfo.General.Level;
                        int Exp = 0;
                        // Explore and look-for pay level squared times 50, divided by 20 plus half
                        // the level in integer division, then multiplied by (0.3 + 0.1 per hour),
                        // by 0.2, by the hours and by 0.7. For level 10 after 3 hours: 5000 / 25 =
                        // 200, then 200 * 0.6 * 0.2 * 3 * 0.7 = 50.4, truncated to 50.
                        if (oldGatherStatus == EnumGatherStatus.Explore || oldGatherStatus == EnumGatherStatus.LookFor)
                        {
                            Exp = (int)(generalLevel * generalLevel * 50 / (20 + generalLevel / 2) * (0.3 + (hour * 0.1)) * 0.2 * hour * 0.7);
                        }
                        else
                        {
                            if (targetArmy.LastStatus == EnumArmyStatus.PayMoneyCultivateField)
                            {
                                TimeSpan time_Span = DateTime.Now - targetArmy.WorkStartTime;
                                int Day = time_Span.Days;
                                int tHour = time_Span.Hours;
                                int paymoneyCultivateTime = 0;//消费修行时间

                                if (Day != 0)
                                {
                                    paymoneyCultivateTime = Day * 24;
                                }

                                if (tHour != 0)
                                {
                                    paymoneyCultivateTime += tHour;
                                }
                                double divisionResult = 0;
                                double allDivision = 0;
                                double allComplexFunction = 0;
                                // Paid cultivation counts whole elapsed hours as days*24 plus
                                // hours. For level 10: 100*100 / 25.0 = 400, and 400*2.7*3 hours
                                // = 3240.
                                divisionResult = generalLevel / 2.00000000000;
                                allDivision = 20 + divisionResult;
                                allComplexFunction = generalLevel * generalLevel * 100 / allDivision;
                                Exp = (int)(allComplexFunction * 2.7 * paymoneyCultivateTime);
                            }
                            else
                            {
                                // Plain cultivation uses twice the explore base and leaves out the
                                // 0.2 factor. For level 10 after 3 hours: 10000 / 25 = 400, then
                                // 400 * 0.6 * 3 * 0.7 = 504. At 0 hours the pay is 0 and the
                                // general is skipped below.
                                Exp = (int)(generalLevel * generalLevel * 100 / (20 + generalLevel / 2) * (0.3 + hour * 0.1) * hour * 0.7);

                            }
                        }

                        // Only nonzero pay is applied. It passes through TopExp, is added to
                        // giveExp for the report total, is listed per general through configured
                        // text 109, and stamps LastSaveCurrTime with the game time.
                        if (Exp != 0)
                        {
                            Exp = armyGeneralLeadInfo.General.TopExp(Exp);
                            giveExp += Exp;
                            armyGeneralLeadInfo.General.CurrExp += Exp;
                            tipsContent += string.Format(StringConfig.Instance.GetString("109"), armyGeneralLeadInfo.General.ShowName, Exp.ToString());
                            armyGeneralLeadInfo.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                            armyGeneralLeadInfo.General.CurrStrength = armyGeneralLeadInfo.General.CurrStrength;
                            SvLogger.Debug("Explore LookFor Cultivate be Stop : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.",
                                targetArmy.ArmyID, targetArmy.City.Emperor.UserID, armyGeneralLeadInfo.General.Name, Exp);
                        }
                    }
                    
                    ArrayList dbItemList = new ArrayList();
                    string sql = string.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}", workCity.CityID, army.TargetPos.X, army.TargetPos.Y);
                    DbAccessItem _updateFieldStates = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateFieldStatesFinish), new object[] { workCity, targetArmy }, false);
                    dbItemList.Add(_updateFieldStates);
                    // 进入战斗状态的探索，寻访，修炼后，将地图地块刷新至玩家
                    RefreshMapFieldToPlayer(army.City.Emperor.UserID, field);
                    RefreshMapFieldToPlayer(fromEmperor.UserID, field);
                    SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", army.City.Emperor.UserID, field.MapPos.X, field.MapPos.Y);
                    // An interrupted job sends the defending army's owner a gather report. The
                    // result line uses one text when no experience was earned, and another,
                    // formatted with the total and followed by the per-general lines, when some
                    // was. Explore, look-for and cultivate each use their own title and texts, and
                    // only a defender with a city gets the report.
                    if (oldGatherStatus == EnumGatherStatus.Explore)
                    {
                        string fightReporttip = "";
                        string tipsresult = "";
                        if (giveExp == 0)
                        {
                            tipsresult = string.Format(StringConfig.Instance.GetString("110"));
                            fightReporttip += "\n<Result Value=\"1\">" + tipsresult + "</Result>";
                        }
                        else
                        {
                            tipsresult = string.Format(StringConfig.Instance.GetString("111"), giveExp);
                            fightReporttip += "\n<Result Value=\"1\">" + tipsresult + "\n" + tipsContent + "</Result>";
                        }
                        fightReporttip = "<GatherFieldReport>" + fightReporttip + "\n</GatherFieldReport>";
                        string targetPos = string.Format("{0},{1}", field.MapPos.X, field.MapPos.Y);
                        if (targetArmy.City != null)
                        {
                            Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "4", StringConfig.Instance.GetString("114"), field.FieldTypeName,
                            targetPos, field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), targetPos, fightReporttip);
                            SvLogger.Debug("SendReport : 探索中断, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.",
                                targetArmy.City.Emperor.UserID, army.MapPos.X, army.MapPos.Y);
                        }
                    }
                    else if (oldGatherStatus == EnumGatherStatus.LookFor)
                    {
                        string fightReporttip = "";
                        string tipsresult = "";
                        if (giveExp == 0)
                        {
                            tipsresult = string.Format(StringConfig.Instance.GetString("117"));
                            fightReporttip += "\n<Result Value=\"1\">" + tipsresult + "</Result>";
                        }
                        else
                        {
                            tipsresult = string.Format(StringConfig.Instance.GetString("1058"), giveExp);
                            fightReporttip += "\n<Result Value=\"1\">" + tipsresult + "\n" + tipsContent + "</Result>";
                        }
                        fightReporttip = "<GatherFieldReport>" + fightReporttip + "\n</GatherFieldReport>";
                        string targetPos = string.Format("{0},{1}", field.MapPos.X, field.MapPos.Y);
                        if (targetArmy.City != null)
                        {
                            Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "4", StringConfig.Instance.GetString("118"), field.FieldTypeName,
                                targetPos, field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), targetPos, fightReporttip);
                            SvLogger.Debug("SendReport : 寻访中断, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.",
                                targetArmy.City.Emperor.UserID, army.MapPos.X, army.MapPos.Y);
                        }
                    }
                    else if (oldGatherStatus == EnumGatherStatus.Cultivate)
                    {
                        string fightReporttip = "";
                        string tipsresult = "";
                        if (giveExp == 0)
                        {
                            tipsresult = string.Format(StringConfig.Instance.GetString("1056"));
                            fightReporttip += "\n<Result Value=\"1\">" + tipsresult + "</Result>";
                        }
                        else
                        {
                            tipsresult = string.Format(StringConfig.Instance.GetString("1059"), giveExp);
                            fightReporttip += "\n<Result Value=\"1\">" + tipsresult + "\n" + tipsContent + "</Result>";
                        }
                        fightReporttip = "<GatherFieldReport>" + fightReporttip + "\n</GatherFieldReport>";
                        string targetPos = string.Format("{0},{1}", field.MapPos.X, field.MapPos.Y);
                        if (targetArmy.City != null)
                        {
                            Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "4", StringConfig.Instance.GetString("123"), field.FieldTypeName,
                            targetPos, field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), targetPos, fightReporttip);
                            SvLogger.Debug("SendReport : 修炼中断, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.",
                                targetArmy.City.Emperor.UserID, army.MapPos.X, army.MapPos.Y);
                        }
                    }

                    // 连线战斗造成的武将经验将从这出
                    {
                        // The interrupted generals' experience, strength, energy, save time and
                        // devotion are written by general name in a fresh batch, with
                        // LastSaveCurrTime formatted to milliseconds and single quotes in the name
                        // doubled. The batch is pushed only when it holds at least one item.
                        dbItemList = new ArrayList();
                        foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
                        {
                            sql = string.Format("update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} where Name = '{5}'",
                                armyGeneralLeadInfo.General.CurrExp, armyGeneralLeadInfo.General.CurrStrength, armyGeneralLeadInfo.General.CurrEnergy, armyGeneralLeadInfo.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                armyGeneralLeadInfo.General.Devotion, (armyGeneralLeadInfo.General.Name ?? "").Replace("'", "''"));
                            DbAccessItem _saveArmyOccupyFight_SaveGeneralItem = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateGeneralInfoFinish), new object[] { armyGeneralLeadInfo }, false);
                            dbItemList.Add(_saveArmyOccupyFight_SaveGeneralItem);
                        }
                        if (dbItemList.Count > 0)
                        {
                            DbAccessPool.MainDbAccess.Push(dbItemList);
                        }
                    }
                }
            }
            // 删除占领后兵力为零的驻扎军
            if (targetArmy.Status == EnumArmyStatus.Disband)
            {
                // A disbanded defender is dismissed: a city army through DismissCityArmy, a
                // cityless army by clearing the field with DismissFieldArmy.
                if (targetArmy.City != null)
                    ArmyManager.Instance.DismissCityArmy(targetArmy);
                else
                    ArmyManager.Instance.DismissFieldArmy(field);
            }
            else
            {
                if (targetArmy.City == null)
                {
                    // A surviving cityless army is still dismissed when none of its generals has
                    // soldiers left, or when it has no GeneralLeadList. A surviving city army with
                    // Return status starts its return timer.
                    bool allSoldierLost = true;
                    if (targetArmy.GeneralLeadList != null)
                    {
                        foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
                        {
                            if (armyGeneralLeadInfo.Num > 0)
                            {
                                allSoldierLost = false;
                                break;
                            }
                        }
                    }
                    if (allSoldierLost)
                        ArmyManager.Instance.DismissFieldArmy(field);
                }
                else
                {
                    if (targetArmy.Status == EnumArmyStatus.Return)
                        AddArmyReturnTimer(targetArmy, false);
                }
            }
            Dictionary<int, int> eventPara22 = new Dictionary<int, int>();
            // eventPara22 accumulates item drops as goods ID to count, and drops are rolled only
            // when the attacker beat a cityless army with limit state 0. Counts for the same goods
            // ID from different tables are added together.
            if (targetArmy.City == null && army.FightResult == EnumArmyCombatResult.Win && attLimitState == 0)
            {
                bool isWeekEnd = nowTime.DayOfWeek == DayOfWeek.Saturday || nowTime.DayOfWeek == DayOfWeek.Sunday
                    || nowTime.DayOfWeek == DayOfWeek.Monday;
                int fallDownTimeLmtIndex = 0;
                // The normal drop table is picked by field level and by whether the game day is
                // Saturday, Sunday or Monday. One special table per class that
                // FightGetGoodsTimeCfgInfoManager reports as active for nowTime is rolled on top.
                FieldFightGetGoodsCfgInfo fallDownCfg = FieldFightGetGoodsCfgInfoManager.Instance.GetNormalItem(field.Level, isWeekEnd);
                if (fallDownCfg != null)
                {
                    Dictionary<int, int> fellDownDic = fallDownCfg.FallDown(rdm, fallDownTimeLmtIndex);
                    foreach (KeyValuePair<int, int> kp in fellDownDic)
                    {
                        if (eventPara22.ContainsKey(kp.Key))
                            eventPara22[kp.Key] += kp.Value;
                        else
                            eventPara22.Add(kp.Key, kp.Value);
                    }
                }
                List<int> indexClass = FightGetGoodsTimeCfgInfoManager.Instance.GetCfgClass(nowTime);
                if (indexClass != null && indexClass.Count > 0)
                {
                    foreach (int index in indexClass)
                    {
                        FieldFightGetGoodsCfgInfo specFallDownCfg = FieldFightGetGoodsCfgInfoManager.Instance.GetSpecialItem(index, field.Level);
                        if (specFallDownCfg != null)
                        {
                            Dictionary<int, int> specFellDownDic = specFallDownCfg.FallDown(rdm, fallDownTimeLmtIndex);
                            foreach (KeyValuePair<int, int> kp in specFellDownDic)
                            {
                                if (eventPara22.ContainsKey(kp.Key))
                                    eventPara22[kp.Key] += kp.Value;
                                else
                                    eventPara22.Add(kp.Key, kp.Value);
                            }
                        }
                    }
                }
                bool isNeedCheck = false;
                if (army.City != null && army.City.Emperor != null)
                {
                    // VIP drop bonus: when VipFallDownGoodsJiLv accepts the attacker's VIP value,
                    // special table 999 for the field level is rolled once, or twice when the
                    // attacker has any Pvp_GoodsProb bonus.
                    isNeedCheck = VipFallDownGoodsJiLv(army.City.Emperor.Vip());
                }
                if (army.City != null && army.City.Emperor != null && isNeedCheck)
                {
                    int pvpAddRate = army.City.Emperor.GetCumulateEffect_PVPAdd(EnumCumulateType.Pvp_GoodsProb);
                    int fallDownCheckTimeSpan = pvpAddRate == 0 ? 1 : 2;
                    for (int i = 0; i < fallDownCheckTimeSpan; i++)
                    {
                        FieldFightGetGoodsCfgInfo specFallDownCfg = FieldFightGetGoodsCfgInfoManager.Instance.GetSpecialItem(999, field.Level);
                        if (specFallDownCfg != null)
                        {
                            Dictionary<int, int> specFellDownDic = specFallDownCfg.FallDown(rdm, fallDownTimeLmtIndex);
                            foreach (KeyValuePair<int, int> kp in specFellDownDic)
                            {
                                if (eventPara22.ContainsKey(kp.Key))
                                    eventPara22[kp.Key] += kp.Value;
                                else
                                    eventPara22.Add(kp.Key, kp.Value);
                            }
                        }
                    }
                }
            }
            // A drop of class Loot is kept only if the attacker's quest table lists its goods ID
            // as lootable. Entries are collected first and removed afterwards, because a
            // Dictionary cannot be changed while it is being enumerated.
            if (eventPara22.Count > 0)
            {
                int[] lootableList = null;
                try
                {
                    // Any exception while reading the lootable list is swallowed. A missing list
                    // becomes a one-element array holding 0, so loot goods are dropped unless
                    // their ID is 0.
                    lootableList = Singleton<QuestTable>.Instance.GetLootableList(army.City.Emperor.UserID);
                }
                catch { }
                if (lootableList == null)
                    lootableList = new int[1];
                ArrayList delEntryList = new ArrayList();
                foreach (KeyValuePair<int, int> entry in eventPara22)
                {
                    GoodsInfo goods = GoodsManager.Instance.GetGoods(entry.Key);
                    if (goods != null && goods.GoodsClass == EnumGoodsClass.Loot &&
                        Array.IndexOf(lootableList, goods.GoodsID) < 0)
                        delEntryList.Add(entry.Key);
                }
                foreach (int delKey in delEntryList)
                {
                    eventPara22.Remove(delKey);
                }
            }
            // questEmp is the defending army's emperor, or null for a cityless army. The defender
            // element of the report uses it for the name, icon and gender.
            EmperorInfo questEmp = null;
            if (targetArmy.City != null)
                questEmp = targetArmy.City.Emperor;
            // RegularityCalc runs with nowTime for every city involved: the attacker's, the field
            // owner's, and the defending army's own.
            army.City.Emperor.RegularityCalc(army.City, nowTime);
            if (fromCity != null)
                fromCity.Emperor.RegularityCalc(fromCity, nowTime);
            if (targetArmy.City != null)
                targetArmy.City.Emperor.RegularityCalc(targetArmy.City, nowTime);
            EmperorInfo fromEmpInfo = null;
            PlayerCityInfo fromCityInfo = null;
            CityEnslaveInfo cityEnslaveInfo = null;
            // dbItemList2 gathers most of the saves from here on and is pushed as one batch. That
            // batch holds army records, soldier stock, general experience and devotion, equipment
            // endurance, captures, desertions and the occupation result. Each item calls back
            // OnSaveArmyOccupyFightFinish with both armies, plus the general where one is
            // involved.
            ArrayList dbItemList2 = new ArrayList();
            DbAccessItem _saveArmyInfoItem2 = null;
            DbAccessItem _saveUserInfoItem = null;
            // A surviving attacker army is saved through SaveArmyInfoAsyncDeal, which adds to the
            // batch itself. A disbanded one gets a removal item that puts its generals back to
            // Idle.
            if (army.Status != EnumArmyStatus.Disband)
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(dbItemList2, army, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish), new object[] { army, targetArmy }, true);
            else
                _saveArmyInfoItem2 = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(army, EnumGeneralStatus.Idle, null, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish), new object[] { army, targetArmy }, true);
            if (_saveArmyInfoItem2 != null)
                dbItemList2.Add(_saveArmyInfoItem2);
            // 一本用于存储部队士兵状态的sql语句
            bool isSoldierSuccess = false;
            // The attacker's soldier adjust item receives every held soldier entry of its city,
            // including the injured counts added earlier, and every general in the army with its
            // updated LeadSoldierNum.
            ArrayList attCitySoldier = new ArrayList(), attArmySoldier = new ArrayList();
            if (army.City.HoldedSoldierList != null)
            {
                foreach (CitySoldierInfo citySoldier in army.City.HoldedSoldierList.Values)
                {
                    attCitySoldier.Add(citySoldier);
                }
            }
            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo general in army.GeneralLeadList.Values)
                {
                    attArmySoldier.Add(general.General);
                }
            }
            _saveArmyInfoItem2 = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(army.City, attCitySoldier, attArmySoldier, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                new object[] { army, targetArmy }, true);
            dbItemList2.Add(_saveArmyInfoItem2);
            // The attacker's experience and devotion save always passes 1900-01-01 as the
            // city-guard experience time, unlike the defender's, which passes cityGuardExpTime.
            _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyGeneralExpAndDevotionItem(army.City, army.GeneralLeadList, Convert.ToDateTime("1900-01-01"), new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                new object[] { army, targetArmy }, true);
            dbItemList2.Add(_saveUserInfoItem);
            foreach (ArmyGeneralLeadInfo equipArmyGen in army.GeneralLeadList.Values)
            {
                // The attacker's equipment endurance is saved from a DbSaveClone snapshot of each
                // general, while the defender block below passes the live GeneralInfo objects.
                GeneralInfo damagedGen = equipArmyGen.General.DbSaveClone();
                _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(army.City, damagedGen, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                new object[] { army, targetArmy, equipArmyGen }, true);
                dbItemList2.Add(_saveUserInfoItem);
            }
            // This block handles attackers taken by the defender, which happens only when the
            // attacker lost. Each captive gets RaptiveTime and its timer set up, and a captive
            // save from the attacker's city to the defender's city. A GeneralType 1 captive also
            // gets a server-wide notice when the field has an owner.
            if (captiveList.Count > 0 && army.FightResult == EnumArmyCombatResult.Lost)
            {
                foreach (GeneralInfo general in captiveList)
                {
                    general.RaptiveTime = DateTime.Now;
                    general.DeelRaptiveGeneralTimer();
                    _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(army.City, targetArmy.City, general, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                        new object[] { army, targetArmy, general }, true);
                    dbItemList2.Add(_saveUserInfoItem);
                    if (fromEmperor != null && general.GeneralType == 1)
                    {
                        string msg = string.Format(StringConfig.Instance.GetString("309"), targetArmy.City.Emperor.EmperorName, army.City.Emperor.EmperorName, general.ShowName);
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + msg));
                    }
                }
            }
            // For each deserted attacker: a unique famous general is released in memory (IsCaptive
            // and IsRefresh set to 0, with IsCaptive written through SQL), and a player's general
            // is deleted from FengShenTowerManager by name. A fire-general save is then queued for
            // the attacker's city.
            if (fleeHonourList.Count > 0 && army.FightResult == EnumArmyCombatResult.Lost)
            {
                foreach (GeneralInfo general in fleeHonourList)
                {
                    OnlyFamousGenaralInfo onlyGeneralInfo = GeneralManager.Instance.GetOnlyGeneralItem(general.ShowName);
                    if (onlyGeneralInfo != null)
                    {
                        onlyGeneralInfo.IsCaptive = 0;
                        onlyGeneralInfo.IsRefresh = 0;
                        string sql = string.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", onlyGeneralInfo.IsCaptive, (onlyGeneralInfo.FamGeneral.Name ?? "").Replace("'", "''"));
                        DbAccessItem _saveOnlyGeneralInfoItem = new DbAccessItem(sql, delegate(DbAccessItem ldbi)
                        {
                            if (ldbi.Result.ErrCode != (int)Stat.EnumErrorReturn.OK)
                            {
                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.",
                                    ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                            }
                        }, null, true);
                        DbAccessPool.MainDbAccess.Push(_saveOnlyGeneralInfoItem);
                        SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.", onlyGeneralInfo.FamGeneral.Name);
                    }
                    EmperorInfo tower = EmperorManager.Instance.GetEmperor(general.UserID);
                    if (tower != null && !tower.IsNPC)
                    {
                        FengShenTowerManager.Instance.DeleteGeneral(general.Name);
                    }
                    _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveFireGeneralItem(army.City, general, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                        new object[] { army, targetArmy, general }, true);
                    dbItemList2.Add(_saveUserInfoItem);
                }
            }
            // Defender saves are added only for a city with CityType 0. A non-idle defending army
            // is saved or, when disbanded, removed with the city's guard passed along, and an idle
            // army gets no army record here. The soldier, experience and equipment saves mirror
            // the attacker's.
            if (targetArmy.City != null && targetArmy.City.CityType == 0)
            {
                if (targetArmy.Task != EnumArmyTask.Idle)
                {
                    if (targetArmy.Status != EnumArmyStatus.Disband)
                        ArmyManager.Instance.SaveArmyInfoAsyncDeal(dbItemList2, targetArmy, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish), new object[] { army, targetArmy }, true);
                    else
                    {
                        GeneralInfo cityGuard = targetArmy.City.GetCityGuard();
                        _saveArmyInfoItem2 = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(targetArmy, EnumGeneralStatus.Idle, cityGuard, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish), new object[] { army, targetArmy }, true);
                        dbItemList2.Add(_saveArmyInfoItem2);
                    }
                }
                isSoldierSuccess = false;
                attCitySoldier = new ArrayList();
                attArmySoldier = new ArrayList();
                if (targetArmy.City.HoldedSoldierList != null)
                {
                    foreach (CitySoldierInfo citySoldier in targetArmy.City.HoldedSoldierList.Values)
                    {
                        attCitySoldier.Add(citySoldier);
                    }
                }
                if (targetArmy.GeneralLeadList != null)
                {
                    foreach (ArmyGeneralLeadInfo general in targetArmy.GeneralLeadList.Values)
                    {
                        attArmySoldier.Add(general.General);
                    }
                }
                _saveArmyInfoItem2 = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(targetArmy.City, attCitySoldier, attArmySoldier, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                    new object[] { army, targetArmy }, true);
                dbItemList2.Add(_saveArmyInfoItem2);
                _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyGeneralExpAndDevotionItem(targetArmy.City, targetArmy.GeneralLeadList, cityGuardExpTime, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                    new object[] { army, targetArmy }, true);
                dbItemList2.Add(_saveUserInfoItem);
                foreach (ArmyGeneralLeadInfo equipArmyGen in targetArmy.GeneralLeadList.Values)
                {
                    GeneralInfo damagedGen = equipArmyGen.General;
                    _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(targetArmy.City, damagedGen, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                    new object[] { army, targetArmy, equipArmyGen }, true);
                    dbItemList2.Add(_saveUserInfoItem);
                }
            }
            // Captured defenders are saved as moving from the defending city to the attacker's
            // city, with the same captive timer setup. The chat notice uses the same text with the
            // two emperor names swapped.
            if (captiveList.Count > 0 && targetArmy.FightResult == EnumArmyCombatResult.Lost)
            {
                foreach (GeneralInfo general in captiveList)
                {
                    general.RaptiveTime = DateTime.Now;
                    general.DeelRaptiveGeneralTimer();
                    _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(targetArmy.City, army.City, general, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                        new object[] { army, targetArmy, general }, true);
                    dbItemList2.Add(_saveUserInfoItem);
                    if (fromEmperor != null && general.GeneralType == 1)
                    {
                        string msg = string.Format(StringConfig.Instance.GetString("309"), army.City.Emperor.EmperorName, targetArmy.City.Emperor.EmperorName, general.ShowName);
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + msg));
                    }
                }
            }
            // Deserted defenders are handled like deserted attackers. Here the tower deletion
            // happens only for generals that have a unique-general record.
            if (fleeHonourList.Count > 0 && targetArmy.FightResult == EnumArmyCombatResult.Lost)
            {
                foreach (GeneralInfo general in fleeHonourList)
                {
                    OnlyFamousGenaralInfo onlyGeneralInfo = GeneralManager.Instance.GetOnlyGeneralItem(general.ShowName);
                    if (onlyGeneralInfo != null)
                    {
                        onlyGeneralInfo.IsCaptive = 0;
                        onlyGeneralInfo.IsRefresh = 0;
                        EmperorInfo tower = EmperorManager.Instance.GetEmperor(general.UserID);
                        if (tower != null && !tower.IsNPC)
                        {
                            FengShenTowerManager.Instance.DeleteGeneral(general.Name);
                        }
                        string sql = string.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", onlyGeneralInfo.IsCaptive, (onlyGeneralInfo.FamGeneral.Name ?? "").Replace("'", "''"));
                        DbAccessItem _saveOnlyGeneralInfoItem = new DbAccessItem(sql, delegate(DbAccessItem ldbi)
                        {
                            if (ldbi.Result.ErrCode != (int)Stat.EnumErrorReturn.OK)
                            {
                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.",
                                    ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                            }
                        }, null, true);
                        DbAccessPool.MainDbAccess.Push(_saveOnlyGeneralInfoItem);
                        SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.", onlyGeneralInfo.FamGeneral.Name);
                    }
                    _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveFireGeneralItem(targetArmy.City, general, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish),
                        new object[] { army, targetArmy, general }, true);
                    dbItemList2.Add(_saveUserInfoItem);
                }
            }
            // 部队与领地
            if (army.Status == EnumArmyStatus.Residence)
            {
                // Once the attacker holds the target, an occupation result row is queued by target
                // kind: FieldRob for a plain field, CityRob for a non-main city, CityConquer for a
                // main city. NoSave drops the row but not the chat notice.
                if (!field.HasBuildCity) // 普通领地
                {
                    _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyOccupySuccItem((int)EnumOccupySucc.FieldRob, army.City, field.MapPos, nowTime, field.Level, 
                    new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish), new object[] { army, targetArmy, (int)EnumOccupySucc.FieldRob }, true);
                    if (!(ConfigInfo.Instance.NoSave))
                        dbItemList2.Add(_saveUserInfoItem);
                }
                else
                {
                    if (fromEmperor.MainCity.CityID != fromCity.CityID)  // 占领城池
                    {
                        _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyOccupySuccItem((int)EnumOccupySucc.CityRob, army.City, field.MapPos, nowTime, field.Level, 
                        new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish), new object[] { army, targetArmy, (int)EnumOccupySucc.CityRob }, true);
                        if (!(ConfigInfo.Instance.NoSave))
                            dbItemList2.Add(_saveUserInfoItem);
                        // 通知全服玩家
                        if (fromCity.CityType > 0)
                        {
                            string tipContent = StringConfig.Instance.GetString("237");
                            tipContent = string.Format(tipContent, fromCity.CityName, fromCity.Position.X, fromCity.Position.Y,
                              army.City.Emperor.EmperorName);
                            if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                                FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + tipContent));
                        }
                        // End
                    }
                    else
                    {
                        _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyOccupySuccItem((int)EnumOccupySucc.CityConquer, army.City, field.MapPos, nowTime, field.Level, 
                        new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFightFinish), new object[] { army, targetArmy, (int)EnumOccupySucc.CityConquer }, true);
                        if (!(ConfigInfo.Instance.NoSave))
                            dbItemList2.Add(_saveUserInfoItem);
                    }
                }
            }
            // The whole batch goes to the main database queue in one push. The in-memory ownership
            // changes below come after this push.
            DbAccessPool.MainDbAccess.Push(dbItemList2);
            if (army.Status == EnumArmyStatus.Residence)
            {
                if (!field.HasBuildCity)
                {
                    CityFieldInfo cityField;

                    // A plain field with no owner city gets a fresh CityFieldInfo, taken now and
                    // with Normal gathering. An owned field is taken from its old city and
                    // detached from it.
                    if (fromCity == null)
                    {
                        cityField = new CityFieldInfo();
                        cityField.MapField = field;
                        cityField.TakeTime = nowTime;
                        cityField.GatherStartTime = cityField.TakeTime;
                        cityField.GatherStatus = EnumGatherStatus.Normal;
                    }
                    else
                    {
                        cityField = fromCity.GetField(field.MapPos);
                        fromCity.RemoveField(field.MapPos);
                    }
                    // The map field is restamped with the attacker's owner ID, city, name,
                    // official level, emperor name and gender, flag, reputation and league, then
                    // added to the attacker's city, so later map refreshes show the new owner.
                    cityField.MapField.OwnerID = army.City.Emperor.UserID;
                    cityField.MapField.CityID = army.City.CityID;
                    cityField.MapField.TakeTime = cityField.TakeTime;
                    cityField.MapField.CityName = army.City.CityName;
                    cityField.MapField.CityOfficialLevel = army.City.BaseInfo.OfficialLevel;
                    cityField.MapField.EmperorName = army.City.Emperor.EmperorName;
                    cityField.MapField.EmperorGender = army.City.Emperor.Gender;
                    cityField.MapField.FlagName = army.City.Emperor.FlagName;
                    cityField.MapField.Reputation = army.City.Emperor.Reputation;
                    cityField.MapField.League = army.City.Emperor.League;
                    army.City.AddField(cityField);
                }
                else
                {
                    if (fromEmperor.MainCity.CityID != fromCity.CityID) // 占领城池
                    {
                        // Before the non-main city changes hands, the old owner's gathers in it
                        // are annulled. The armies residing in its fields are listed now, so they
                        // can be called back after ChangeArmyCity.
                        fromEmperor.AnnulAllGather(fromCity);
                        ArrayList residArmyList = ArmyManager.Instance.GetArmyListResidenceInFieldByCity(fromCity);
                        GeneralInfo cityGuard = fromCity.GetCityGuard();
                        // A city guard that is not in a fight is set Idle, its guard experience is
                        // settled to the current game time, and a DbSaveClone snapshot is saved.
                        // The old owner's client, if online, gets OnRequestSetCityGuardOK.
                        if (cityGuard != null && cityGuard.State != EnumGeneralStatus.Fight)
                        {
                            cityGuard.State = EnumGeneralStatus.Idle;
                            fromCity.CalcCityGuardExp(FengShenNetwork.Instance.GetTime());
                            _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveSetCityGuardItem(fromCity, cityGuard.DbSaveClone(), null, new DbAccessItem.OnFinishAsync(FengShenNetwork.Instance.OnSaveSetCityGuardFinish),
                            new object[] { fromCity, cityGuard, null }, true);
                            DbAccessPool.MainDbAccess.Push(_saveUserInfoItem);
                            if (PlayerManager.Instance.GetPlayer(fromEmperor.UserID) != null)
                            {
                                FengShenNetwork.Instance.SvSendMsg(PlayerManager.Instance.GetPlayer(fromEmperor.UserID).SessionID,
                                FengShenProtocolServer.GeneralCallback.SendCallback.OnRequestSetCityGuardOK(fromCity.CityID, ""));
                            }
                        }
                        // Every general still in the city is sent to the old owner's main city.
                        // One dispatch save covers the whole list, and the in-memory move loops
                        // over a copy because RemoveGeneral changes GeneralList.
                        if (fromCity.GeneralList.Count > 0)
                        {
                            _saveUserInfoItem = DbAccessItemGen.Instance.GenSaveArmyGeneralDispatchInItemAfterOcuppy(fromCity, fromEmperor.MainCity, fromCity.GeneralList, new DbAccessItem.OnFinishAsync(OnSaveGeneralDispatchAfterOcuppy),
                            new object[] { fromCity.CityName, fromEmperor.MainCity.CityName, fromCity.GeneralList.Count }, true);
                            DbAccessPool.MainDbAccess.Push(_saveUserInfoItem);
                        }
                        List<GeneralInfo> generalList = new List<GeneralInfo>();
                        foreach (GeneralInfo general in fromCity.GeneralList.Values)
                        {
                            generalList.Add(general);
                        }
                        foreach (GeneralInfo general in generalList)
                        {
                            fromCity.RemoveGeneral(general, true);
                            fromEmperor.MainCity.AddGeneral(general);
                        }
                        // ChangeArmyCity runs for the old owner and this city, and then each army
                        // listed from the city's fields is called back.
                        ArmyManager.Instance.ChangeArmyCity(fromEmperor, fromCity);
                        foreach (ArmyInfo fieldArmy in residArmyList)
                        {
                            CallBackAllArmy(fieldArmy);
                        }
                        // Any technology research the old owner was running in this city is
                        // cancelled. The current city falls back to the main city when it pointed
                        // here.
                        if (fromCity.CurrTechnologyResearchNum > 0 && fromEmperor.TechnologyList != null && fromEmperor.TechnologyList.Count > 0)
                        {
                            foreach (EmperorTechnologyInfo info in fromEmperor.TechnologyList.Values)
                            {
                                if (info.ResearchStatus == EnumResearchStatus.Researching && info.ResearchCityID == fromCity.CityID)
                                    fromEmperor.CancelTechnologyResearchDeal(fromCity, info, false);
                            }
                        }
                        if (fromEmperor.CurrentCity.CityID == fromCity.CityID)
                            fromEmperor.CurrentCity = fromEmperor.MainCity;
                        // Ownership switches. The old emperor drops the city, and the attacker's
                        // emperor becomes its Emperor with TakeTime set to now, complaint cleared
                        // and morale reset to TargetMorale, then adds it to their own cities.
                        fromEmperor.DelCity(fromCity.CityID);
                        fromCity.Emperor = army.City.Emperor;
                        fromCity.TakeTime = nowTime;
                        fromCity.BaseInfo.Complain = 0;
                        fromCity.BaseInfo.Morale = fromCity.TargetMorale;
                        army.City.Emperor.AddCity(fromCity);
                        // 冰封城池功能的相关处理
                        if (fromCity.State != (int)EnumCityStatus.Normal)
                        {
                            // 改变城池的状态为正常况
                            fromCity.State = (int)EnumCityStatus.Normal;
                            // 清除该城池的城市状态改变计时器
                            ServerUtility.SortedParamTimer.GetInstance().KillTimer(fromCity.StateChangeTimerID);
                            // 将清除过后的Timer的Id
                            fromCity.StateChangeTimerID = -1;
                            // 清除该城池的意外发生倒计时提示计时器
                            ServerUtility.SortedParamTimer.GetInstance().KillTimer(fromCity.StateChangeWarn1TimerID);
                            // 将清除过后的Timer的Id
                            fromCity.StateChangeWarn1TimerID = -1;
                            // 清除该城池的意外发生倒计时提示计时器
                            ServerUtility.SortedParamTimer.GetInstance().KillTimer(fromCity.StateChangeWarn2TimerID);
                            // 将清除过后的Timer的Id
                            fromCity.StateChangeWarn2TimerID = -1;
                            // The timers of a non-Normal city have been killed and its timer IDs
                            // set to -1 just above. Here State 0 is written to the city row by
                            // SQL.
                            string sql = string.Format("update cityinfo set State=0 where cityid={0};", fromCity.CityID);
                            DbAccessItem _saveFrozenCityStateItem = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnSaveFrozenCityStateFinish), new object[] { fromCity }, true);
                            DbAccessPool.MainDbAccess.Push(_saveFrozenCityStateItem);
                        }
                        // 冰封城池功能的相关处理
                        field.OwnerID = fromCity.Emperor.UserID;
                        // The city tile's map field takes the new owner's details, and every
                        // subfield of the city is reset to Normal gathering and restamped with the
                        // new emperor's name, gender, flag, reputation and league.
                        field.CityID = fromCity.CityID;
                        field.TakeTime = fromCity.TakeTime;
                        field.CityName = fromCity.CityName;
                        field.CityOfficialLevel = fromCity.BaseInfo.OfficialLevel;
                        field.EmperorName = fromCity.Emperor.EmperorName;
                        field.EmperorGender = fromCity.Emperor.Gender;
                        field.FlagName = fromCity.Emperor.FlagName;
                        field.Reputation = fromCity.Emperor.Reputation;
                        field.League = fromCity.Emperor.League;
                        foreach (CityFieldInfo subField in fromCity.FieldList.Values)
                        {
                            subField.GatherStatus = EnumGatherStatus.Normal;
                            subField.MapField.OwnerID = army.City.Emperor.UserID;
                            subField.MapField.EmperorName = army.City.Emperor.EmperorName;
                            subField.MapField.EmperorGender = army.City.Emperor.Gender;
                            subField.MapField.FlagName = army.City.Emperor.FlagName;
                            subField.MapField.Reputation = army.City.Emperor.Reputation;
                            subField.MapField.League = army.City.Emperor.League;
                        }

                        RefreshMapFieldToPlayer(army.City.Emperor.UserID, field);
                        // Taking a city with CityType above 0 from an NPC removes all its generals
                        // and all its captive generals with RemoveGeneral(…, false), each over a
                        // copied list. BackFamousCity is then called on the city.
                        if (fromCity.CityType > 0 && fromEmperor.IsNPC)
                        {
                            if (fromCity.GeneralList != null)
                            {
                                List<GeneralInfo> removeList = new List<GeneralInfo>();
                                foreach (GeneralInfo general in fromCity.GeneralList.Values)
                                {
                                    removeList.Add(general);
                                }
                                foreach (GeneralInfo general in removeList)
                                {
                                    fromCity.RemoveGeneral(general, false);
                                }
                            }
                            if (fromCity.CaptivedGeneralList != null)
                            {
                                List<GeneralInfo> removeList = new List<GeneralInfo>();
                                foreach (GeneralInfo general in fromCity.CaptivedGeneralList.Values)
                                {
                                    removeList.Add(general);
                                }
                                foreach (GeneralInfo general in removeList)
                                {
                                    fromCity.RemoveGeneral(general, false);
                                }
                            }
                            BackFamousCity(fromCity);
                        }
                    }
                    else // 封地城池
                    {
                        // The target is a main city, so it becomes a vassal. If it already had a
                        // lord, that lord's enslave record for it is fetched and removed from the
                        // lord's city, so the record can be reused below.
                        if (fromCity.LairdUserID > 0)
                        {
                            fromEmpInfo = EmperorManager.Instance.GetEmperor(fromCity.LairdUserID);
                            if (fromEmpInfo != null)
                            {
                                fromCityInfo = fromEmpInfo.GetCity(fromCity.LairdCityID);
                                if (fromCityInfo != null)
                                {
                                    cityEnslaveInfo = fromCityInfo.GetEnslaveCity(fromCity.CityID);
                                    fromCityInfo.RemoveEnslaveCity(fromCity.CityID);
                                }
                            }
                        }
                        // The city and its map field record the attacker as lord, with vassal time
                        // now, an empty feud name, free type 0 and free time 1900-01-01.
                        // MapManager then starts the automatic freeing timer for the field.
                        fromCity.LairdUserID = army.City.Emperor.UserID;
                        fromCity.LairdEmperorName = army.City.Emperor.EmperorName;
                        fromCity.LairdCityID = army.City.CityID;
                        fromCity.LairdCityPos = army.City.Position;
                        fromCity.FeudName = "";
                        fromCity.EnslaveTime = nowTime;
                        fromCity.EnslaveFreeType = 0;
                        fromCity.EnslaveFreeTime = Convert.ToDateTime("1900-01-01");
                        field.LairdUserID = fromCity.LairdUserID;
                        field.LairdCityID = fromCity.LairdCityID;
                        field.FeudName = fromCity.FeudName;
                        field.EnslaveTime = fromCity.EnslaveTime;
                        MapManager.Instance.AddEnslaveAutoFreeTimer(field);
                        // The enslave record, reused or new, is filled with the vassal owner's
                        // user, emperor name and city details and a LastLevyTime of 1900-01-01,
                        // then added to the attacker's city.
                        if (cityEnslaveInfo == null)
                            cityEnslaveInfo = new CityEnslaveInfo();
                        cityEnslaveInfo.UserID = fromEmperor.UserID;
                        cityEnslaveInfo.EmperorName = fromEmperor.EmperorName;
                        cityEnslaveInfo.CityID = fromCity.CityID;
                        cityEnslaveInfo.CityName = fromCity.CityName;
                        cityEnslaveInfo.Position = fromCity.Position;
                        cityEnslaveInfo.FeudName = fromCity.FeudName;
                        cityEnslaveInfo.OfficialLevel = fromCity.BaseInfo.OfficialLevel;
                        cityEnslaveInfo.EnslaveTime = fromCity.EnslaveTime;
                        cityEnslaveInfo.LastLevyTime = Convert.ToDateTime("1900-01-01");
                        army.City.AddEnslaveCity(cityEnslaveInfo);
                        // fromCity.Emperor is still the old owner here, since a main city never
                        // changes hands. Its CityEnslaved counter is carried over only if it was
                        // last written on today's game date, so the count restarts each day. The
                        // incremented value is stored together with a second record keyed by the
                        // conqueror's user ID.
                        int oldPeopleCounter = 0;
                        OperateInfo operate = OperateManager.Instance.GetOperate(fromEmperor.UserID, "CityEnslaved");
                        if (operate != null && operate.OperateTime.Date == FengShenNetwork.Instance.GetTime().Date)
                            oldPeopleCounter = ServerUtility.HTBaseFunc.StringToInt32("0" + operate.Data);
                        oldPeopleCounter++;
                        OperateManager.Instance.AddOperate(fromEmperor.UserID, "CityEnslaved", "CityEnslaved", oldPeopleCounter.ToString());
                        OperateManager.Instance.AddOperate(fromEmperor.UserID, "CityEnslaved-" + army.City.Emperor.UserID.ToString(), "CityEnslaved", "");
                        string msg = string.Format(StringConfig.Instance.GetString("230"), army.City.Emperor.EmperorName, fromCity.Emperor.EmperorName);
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + msg));
                    }
                }
            }
            ArrayList receiveGoodsList = new ArrayList();
            // Drops go to the attacker on a win, otherwise to the defending city's user, or to
            // nobody (0) when the defender has no city. Drops are rolled only on attacker wins, so
            // in practice the attacker receives them.
            int userID = army.FightResult == EnumArmyCombatResult.Win ? army.City.Emperor.UserID : targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0;
            if (eventPara22.Count > 0 && userID > 0)
            {
                PlayerInfo player = PlayerManager.Instance.GetPlayer(userID);
                string param = "";
                // The goods string is ID=count pairs joined by semicolons. Goods 7 with count 2
                // and goods 9 with count 1 give 7=2;9=1.
                foreach (KeyValuePair<int, int> entry in eventPara22)
                {
                    if (param != "")
                        param += ";";
                    param += entry.Key.ToString() + "=" + entry.Value.ToString();
                }
                ErrInfo error = null;
                // NoSave skips ReceiptMoreBagGoods and leaves an empty goods list with a new
                // ErrInfo. Otherwise the goods are added to the bag with ParticipateInTheWar as
                // their source.
                if (ConfigInfo.Instance.NoSave)
                {
                    receiveGoodsList = new ArrayList();
                    error = new ErrInfo();
                }
                else
                    error = PlayerInfo.ReceiptMoreBagGoods(userID, param, false, (int)EnumBagGoodsSource.ParticipateInTheWar, out receiveGoodsList);
                if (error.ErrCode == (int)EnumErrorReturn.OK)
                {
                    string itemID = "";
                    PtBagGoodsList ptBagGoodsList = new PtBagGoodsList();
                    if (receiveGoodsList != null)
                    {
                        foreach (PlayerBagGoodsInfo goodsInfo in receiveGoodsList)
                        {
                            ptBagGoodsList.Add(FengShenNetwork.Instance.ConvertBagGoodsInfo(goodsInfo));
                            // When the grant succeeds, the online client gets the received goods.
                            // Goods flagged NeedBroad are listed by name and by the count rolled
                            // in eventPara22, and that list is announced server-wide only for
                            // plain fields.
                            if (goodsInfo.Goods != null && goodsInfo.Goods.NeedBroad == 1)
                            {
                                if (itemID != "")
                                    itemID += "，";
                                itemID += string.Format(StringConfig.Instance.GetString("1060"), goodsInfo.Goods.GoodsName, ServerUtility.HTBaseFunc.NullToInt(eventPara22[goodsInfo.GoodsID]));
                            }
                        }
                    }
                    if (player != null)
                        FengShenNetwork.Instance.SvSendMsg(player.SessionID, FengShenProtocolServer.MallCallback.SendCallback.OnReceiveBagGoods(ptBagGoodsList));
                    if (itemID != "" && !field.HasBuildCity)
                    {
                        string tipContent = StringConfig.Instance.GetString("281");
                        tipContent = string.Format(tipContent, army.City.Emperor.EmperorName, field.Level, field.FieldTypeName, itemID);
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + tipContent));
                    }
                }
                // 记录落地物品的事件
                SvLogger.Debug("FallDown After OccupyFight : GetUserID = {0}, GoodsStr = {1}.", userID, param);
            }
            SvLogger.Debug("ArmyOccupyFight Over DataSave : ArmyID = {0}.", army.ArmyID);
            // The fight result is recorded as an Occupy fight with the goods actually received.
            // The army is then sent to the attacker's client.
            RecordFightResultInfo(army, targetArmy, fromEmperor, eFightFor.Occupy, receiveGoodsList, false);
            // 将战斗结果和战报发往客户端
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            // The attacker's emperor is refreshed with its own city, plus the conquered city when
            // that city now belongs to it. The field owner then gets both armies and its city.
            RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);
            if (fromCity != null && fromCity.Emperor.UserID == army.City.Emperor.UserID)
                RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, fromCity);
            ArmyManager.Instance.SendArmyInformation(fromEmperor, army);
            ArmyManager.Instance.SendArmyInformation(fromEmperor, targetArmy);
            RefreshEmperorAndCityInfoAfterFightToClient(fromEmperor, fromCity);
            // The defending army's emperor also gets both armies and its own city when it is not
            // the field owner.
            if (targetArmy != null && targetArmy.City != null && (fromEmperor == null || targetArmy.City.Emperor.UserID != fromEmperor.UserID))
            {
                ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, army);
                ArmyManager.Instance.SendArmyInformation(targetArmy.City.Emperor, targetArmy);
                RefreshEmperorAndCityInfoAfterFightToClient(targetArmy.City.Emperor, targetArmy.City);
            }
            // Ownership-change notices. For a taken non-main city, the attacker's client gets
            // OnCityOwnerChange and the old owner's client gets every army heading to that city's
            // position. For a newly enslaved main city, the previous lord, if any and online, gets
            // OnLairdOwnerChange with the moved record, and the victim gets OnSlaveSucc.
            if (army.Status == EnumArmyStatus.Residence)
            {
                if (field.HasBuildCity)
                {
                    if (fromEmperor.MainCity.CityID != fromCity.CityID) // 占领城池
                    {
                        PlayerInfo clientPlayer = PlayerManager.Instance.GetPlayer(army.City.Emperor.UserID);
                        if (clientPlayer != null)
                        {
                            FengShenNetwork.Instance.SvSendMsg(clientPlayer.SessionID, FengShenProtocolServer.ArmyCallback.SendCallback.OnCityOwnerChange(fromEmperor.UserID,
                            FengShenNetwork.Instance.ConvertCityInfo(fromCity), army.ArmyID));
                        }
                        clientPlayer = PlayerManager.Instance.GetPlayer(fromEmperor.UserID);
                        if (clientPlayer != null)
                        {
                            ArrayList onRoadArmyList = ArmyManager.Instance.GetArmyListGotoField(fromCity.Position);
                            foreach (ArmyInfo armyTmp in onRoadArmyList)
                            {
                                ArmyManager.Instance.SendArmyInformation(clientPlayer, armyTmp);
                            }
                        }
                    }
                    else // 占领属领城池
                    {
                        PlayerInfo LairdPlayer = null;
                        if (fromEmpInfo != null)
                            LairdPlayer = PlayerManager.Instance.GetPlayer(fromEmpInfo.UserID);
                        if (LairdPlayer != null)
                            FengShenNetwork.Instance.SvSendMsg(LairdPlayer.SessionID, FengShenProtocolServer.ArmyCallback.SendCallback.OnLairdOwnerChange(fromEmperor.UserID, fromCity.CityID,
                                fromEmpInfo != null ? fromEmpInfo.UserID : 0, fromCityInfo != null ? fromCityInfo.CityID : 0, FengShenNetwork.Instance.ConvertCityEnslaveInfo(cityEnslaveInfo), army.ArmyID));
                        PlayerInfo clientPlayer = PlayerManager.Instance.GetPlayer(fromEmperor.UserID);
                        if (clientPlayer != null)
                        {
                            FengShenNetwork.Instance.SvSendMsg(clientPlayer.SessionID, FengShenProtocolServer.ArmyCallback.SendCallback.OnSlaveSucc());
                        }
                    }
                }
            }
            // 战斗报告
            string attBaseInfo = "", attGenInfo = "", defBaseInfo, defGenInfo, fightReact, fallDownInfo;
            // The attacker's report starts from the shared header, which by now also holds the
            // Complain element when one was added.
            fightReport = fightReportHead;
            
            // 攻方
            attGenInfo = "";
            // Each attacker row shows survivors plus losses as LeadNum, the loss and injury
            // figures, and ExpAdd as current experience minus the snapshot from the start.
            // Generals are matched to the snapshot by Name.
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in army.GeneralLeadList.Values)
            {
                foreach (string attArmyGenName in attArmyGenNameExpList.Keys)
                {
                    if (attArmyGenName == armyGeneralLeadInfo.General.Name)
                    {
                        attGenInfo += string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />", 
                            armyGeneralLeadInfo.General.Name,
                            FengShenNetwork.Instance.ConvertXmlSpecialChar(armyGeneralLeadInfo.General.ShowName),
                            armyGeneralLeadInfo.ExpectLeadSoldier != null ? armyGeneralLeadInfo.ExpectLeadSoldier.SoldierID : 0,
                            armyGeneralLeadInfo.ExpectLeadSoldier != null ? armyGeneralLeadInfo.ExpectLeadSoldier.Name : "",
                            armyGeneralLeadInfo.Num + armyGeneralLeadInfo.LossNum,
                            armyGeneralLeadInfo.LossNum, armyGeneralLeadInfo.InjuredRate, armyGeneralLeadInfo.InjuredNum,
                            armyGeneralLeadInfo.Num,
                            armyGeneralLeadInfo.General.CurrExp - Convert.ToInt64(attArmyGenNameExpList[attArmyGenName]),
                            armyGeneralLeadInfo.General.Level, armyGeneralLeadInfo.General.Icon, armyGeneralLeadInfo.OrderID, armyGeneralLeadInfo.General.Gender);
                        break;
                    }
                }
            }
            attGenInfo = "\n<General>" + attGenInfo + "\n</General>";
            string resource = "";
            // The resources the army carries are listed by ID, name and amount. Gold uses
            // configured text 154 and other kinds use the ResourceInfo name. The Resource element
            // is added only when at least one entry exists.
            if (army.TakeResourceList != null)
            {
                foreach (EnumNamed key in army.TakeResourceList.Keys)
                {
                    string name;
                    if (key == EnumNamed.Gold)
                        name = StringConfig.Instance.GetString("154"); // 银币
                    else
                    {
                        ResourceInfo info = ResourceInfoManager.Instance.GetResourceInfo(key);
                        name = info.ResourceName;
                    }
                    resource += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Num=\"{2}\"/>",
                        ((int)key).ToString(), name, (int)army.TakeResourceList[key]);
                }
                if (resource != "")
                    resource = "\n<Resource>" + resource + "</Resource>";
            }
            // The Attacker element carries the integer fight result, the escaped emperor name, the
            // reputation gain after limit handling, the icon and gender, then the General and
            // Resource blocks.
            attBaseInfo = string.Format("\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
                (int)army.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.Emperor.EmperorName), attackerReputationAdd, army.City.Emperor.Icon, army.City.Emperor.Gender) + attGenInfo + resource + "\n</Attacker>";
            // 守方
            defGenInfo = "";
            // Defender rows are built the same way, so a defender's ExpAdd also includes any pay
            // for interrupted work.
            foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in targetArmy.GeneralLeadList.Values)
            {
                foreach (string defArmyGenName in defArmyGenNameExpList.Keys)
                {
                    if (defArmyGenName == armyGeneralLeadInfo.General.Name)
                    {
                        defGenInfo += string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                            armyGeneralLeadInfo.General.Name,
                            FengShenNetwork.Instance.ConvertXmlSpecialChar(armyGeneralLeadInfo.General.ShowName),
                            armyGeneralLeadInfo.ExpectLeadSoldier != null ? armyGeneralLeadInfo.ExpectLeadSoldier.SoldierID : 0,
                            armyGeneralLeadInfo.ExpectLeadSoldier != null ? armyGeneralLeadInfo.ExpectLeadSoldier.Name : "",
                            armyGeneralLeadInfo.Num + armyGeneralLeadInfo.LossNum,
                            armyGeneralLeadInfo.LossNum, armyGeneralLeadInfo.InjuredRate, armyGeneralLeadInfo.InjuredNum,
                            armyGeneralLeadInfo.Num,
                            armyGeneralLeadInfo.General.CurrExp - Convert.ToInt64(defArmyGenNameExpList[defArmyGenName]),
                            armyGeneralLeadInfo.General.Level, armyGeneralLeadInfo.General.Icon, armyGeneralLeadInfo.OrderID, armyGeneralLeadInfo.General.Gender);
                        break;
                    }
                }
            }
            defGenInfo = "\n<General>" + defGenInfo + "\n</General>";
            // The Defencer element uses questEmp, so a cityless defender shows an empty name and 0
            // for icon and gender.
            defBaseInfo = string.Format("\n<Defencer Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
                (int)targetArmy.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(questEmp != null ? questEmp.EmperorName : ""), defenderReputationAdd, questEmp != null ? questEmp.Icon : 0, questEmp != null ? questEmp.Gender : 0) + defGenInfo + "\n</Defencer>";
            fightReact = "";
            // Captured and deserted generals from either side are listed once and added to both
            // reports.
            if (captiveList.Count > 0)
            {
                foreach (GeneralInfo general in captiveList)
                {
                    fightReact += string.Format("\n<CaptivedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                        general.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(general.ShowName), general.Level, general.Icon, general.Gender);
                }
            }
            fallDownInfo = "";
            if (fleeHonourList.Count > 0)
            {
                foreach (GeneralInfo general in fleeHonourList)
                {
                    fallDownInfo += string.Format("\n<FleedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                        general.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(general.ShowName), general.Level, general.Icon, general.Gender);
                }
            }
            // The dropped goods block is built from the goods actually received. It is added only
            // to the winning side's report.
            string fallDownGoods = "";
            if (receiveGoodsList != null && receiveGoodsList.Count > 0)
            {
                foreach (PlayerBagGoodsInfo goodsInfo in receiveGoodsList)
                {
                    fallDownGoods += string.Format("\n<Item GoodsID=\"{0}\" GoodsName=\"{1}\" Num=\"{2}\"/>",
                        goodsInfo.GoodsID, goodsInfo.Goods.GoodsName, goodsInfo.Num);
                }
                fallDownGoods = "\n<FallDownGoods>" + fallDownGoods + "\n</FallDownGoods>";
            }
            fightReport += attBaseInfo + defBaseInfo + fightReact + fallDownInfo;

            // Attacker result. Value 1 is a win that took, or tried to take, the target, with
            // success or refusal text chosen by conquerTips or loseTips, and the refusal also
            // carries complainText. Value 4 is a win that leads into another fight, and value 2 is
            // a draw or a loss. Each result line ends with the limit text from GetLimitReportInfo.
            if (army.FightResult == EnumArmyCombatResult.Win)
            {
                fightReport += fallDownGoods;
                if (previousArmy == null)
                {
                    if (field.HasBuildCity)
                    {
                        if (fromEmperor.MainCity.CityID != fromCity.CityID) // 占领城池
                        {
                            if (conquerTips == "")
                                fightReport += "\n<Result Value=\"1\">" + source + StringConfig.Instance.GetString("297") + GetLimitReportInfo(attLimitState) + "</Result>";
                            else
                                fightReport += "\n<Result Value=\"1\">" + string.Format(StringConfig.Instance.GetString("298"), FengShenNetwork.Instance.ConvertXmlSpecialChar(conquerTips), source) + FengShenNetwork.Instance.ConvertXmlSpecialChar(complainText) + GetLimitReportInfo(attLimitState) + "</Result>";
                        }
                        else // 占领属领城池
                        {
                            if (loseTips == "")
                                fightReport += "\n<Result Value=\"1\">" + source + StringConfig.Instance.GetString("299") + GetLimitReportInfo(attLimitState) + "</Result>";
                            else
                                fightReport += "\n<Result Value=\"1\">" + string.Format(StringConfig.Instance.GetString("300"), FengShenNetwork.Instance.ConvertXmlSpecialChar(loseTips), source) + FengShenNetwork.Instance.ConvertXmlSpecialChar(complainText) + GetLimitReportInfo(attLimitState) + "</Result>";
                        }
                    }
                    else
                    {
                        if (conquerTips == "")
                            fightReport += "\n<Result Value=\"1\">" + source + StringConfig.Instance.GetString("297") + GetLimitReportInfo(attLimitState) + "</Result>";
                        else
                            fightReport += "\n<Result Value=\"1\">" + string.Format(StringConfig.Instance.GetString("298"), FengShenNetwork.Instance.ConvertXmlSpecialChar(conquerTips), source) + FengShenNetwork.Instance.ConvertXmlSpecialChar(complainText) + GetLimitReportInfo(attLimitState) + "</Result>";
                    }
                }
                else
                    fightReport += "\n<Result Value=\"4\">" + StringConfig.Instance.GetString("283") + GetLimitReportInfo(attLimitState) + "</Result>";
            }
            else
                fightReport += "\n<Result Value=\"2\">" + source + StringConfig.Instance.GetString("302") + GetLimitReportInfo(attLimitState) + "</Result>";
            
            // The attacker's report is wrapped in an OccupyReport element before it is stored.
            fightReport = "<OccupyReport>" + fightReport + "\n</OccupyReport>";
            // End
            // 守方
            fightReportHead += attBaseInfo + defBaseInfo + fightReact + fallDownInfo;
            // The defender's report reuses the header plus the same attacker, defender, captive
            // and flight blocks. Its result is 1 on a defender win or draw and 2 on a loss, with
            // the loss text depending on whether another garrison remains.
            if (targetArmy.FightResult == EnumArmyCombatResult.Win || targetArmy.FightResult == EnumArmyCombatResult.Draw)
            {
                if (targetArmy.FightResult == EnumArmyCombatResult.Win)
                    fightReportHead += fallDownGoods;
                fightReportHead += "\n<Result Value=\"1\">" + source + StringConfig.Instance.GetString("303") + GetLimitReportInfo(defLimitState) + "</Result>";
            }
            else
            {
                if (previousArmy == null)
                    fightReportHead += "\n<Result Value=\"2\">" + source + StringConfig.Instance.GetString("304") + GetLimitReportInfo(defLimitState) + "</Result>";
                else
                    fightReportHead += "\n<Result Value=\"2\">" + source + StringConfig.Instance.GetString("305") + GetLimitReportInfo(defLimitState) + "</Result>";
            }
            fightReportHead = "<OccupyDefenceReport>" + fightReportHead + "\n</OccupyDefenceReport>";
            // The attacker always receives its report. When it belongs to a league (League not
            // empty) and the field has an owner, the owner's user ID is passed as an extra
            // argument.
            if (fromEmperor != null && army.City.Emperor.League != "")
                Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("238"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                !field.HasBuildCity || fromCity == null ? field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")) : fromCity.CityName,
                army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), fightReport, fromEmperor.UserID);
            else
                Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("238"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                !field.HasBuildCity || fromCity == null ? field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")) : fromCity.CityName,
                army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), fightReport);
            // A player field owner gets the defence report. The defending army's emperor gets it
            // too when it is neither the owner nor the attacker, and each receiver in a league is
            // passed the attacker's user ID.
            if (fromEmperor != null && !fromEmperor.IsNPC)
            {
                if (fromEmperor.League != "")
                    Singleton<ReportTable>.Instance.AddReport(fromEmperor.UserID, "1", StringConfig.Instance.GetString("239"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                     !field.HasBuildCity || fromCity == null ? field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")) : fromCity.CityName,
                    army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), fightReportHead, army.City.Emperor.UserID);
                else
                    Singleton<ReportTable>.Instance.AddReport(fromEmperor.UserID, "1", StringConfig.Instance.GetString("239"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                     !field.HasBuildCity || fromCity == null ? field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")) : fromCity.CityName,
                    army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), fightReportHead);
                SvLogger.Debug("SendReport : 征服阻止, SourceUserID = {0}, SoureCityID = {1}, TargetUserID = {2}, TargetCityID = {3}.",
                    army.City.Emperor.UserID, army.City.CityID, fromEmperor.UserID, fromCity.CityID);
            }
            if (targetArmy.City != null && (fromEmperor == null || fromEmperor.UserID != targetArmy.City.Emperor.UserID) && targetArmy.City.Emperor.UserID != army.City.Emperor.UserID)
            {
                if (targetArmy.City.Emperor.League != "")
                    Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "1", StringConfig.Instance.GetString("239"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                     !field.HasBuildCity || fromCity == null ? field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")) : fromCity.CityName,
                    army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), fightReportHead, army.City.Emperor.UserID);
                else
                    Singleton<ReportTable>.Instance.AddReport(targetArmy.City.Emperor.UserID, "1", StringConfig.Instance.GetString("239"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                     !field.HasBuildCity || fromCity == null ? field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")) : fromCity.CityName,
                    army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), fightReportHead);
            }
            // End
            SvLogger.Debug("ArmyOccupyFight Over SendReport : ArmyID = {0}.", army.ArmyID);
            // Once the reports are built from their data, captured generals stop leading any
            // soldier type.
            foreach (GeneralInfo general in captiveList)
            {
                general.LeadSoldier = null;
            }
            // Chained fight: the attacker won, but previousArmy still garrisons the target. Both
            // armies are set to Fight as each other's opponents, and the garrison's FigthType
            // becomes Quick. The field owner, and the garrison's emperor when different, are told
            // about both armies.
            if (army.FightResult == EnumArmyCombatResult.Win && previousArmy != null)
            {
                army.WorkStartTime = nowTime;
                previousArmy.Status = EnumArmyStatus.Fight;
                previousArmy.WorkStartTime = army.WorkStartTime;
                foreach (ArmyGeneralLeadInfo armyGeneralLeadInfo in previousArmy.GeneralLeadList.Values)
                {
                    armyGeneralLeadInfo.General.State = EnumGeneralStatus.Fight;
                }
                army.AdverseArmy = previousArmy;
                previousArmy.FigthType = FengShenProtocolServer.EnumFightQuickOrNormal.Quick;
                previousArmy.AdverseArmy = army;
                ArmyManager.Instance.SendArmyInformation(fromEmperor, previousArmy);
                if (previousArmy != null && previousArmy.City != null && (fromEmperor == null || previousArmy.City.Emperor.UserID != fromEmperor.UserID))
                {
                    ArmyManager.Instance.SendArmyInformation(previousArmy.City.Emperor, army, false);
                    ArmyManager.Instance.SendArmyInformation(previousArmy.City.Emperor, previousArmy, false);
                }
                SvLogger.Debug("ArmyOccupyFight Go : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, TargetArmyID = {5}, TargetArmyTask = {6}.",
                      army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, previousArmy.ArmyID, previousArmy.Task); 
                // The attacker's FightOrder is advanced and the new opponent's is set to 1. Both
                // armies are reinitialised, and FightManager starts the next round with each
                // side's user ID, or 0 for a cityless garrison.
                army.FightOrder++;
                InitArmyBeforeFight(army);
                previousArmy.FightOrder = 1;
                InitArmyBeforeFight(previousArmy);
                Singleton<FightManager>.Instance.InitFight(army.City.Emperor.UserID, army, previousArmy.City != null ? previousArmy.City.Emperor.UserID : 0, previousArmy);
            }
            else if (army.FightResult == EnumArmyCombatResult.Win && previousArmy == null)
            {
                // A win that holds the target adds a Conquer operate record keyed by city type or
                // field level. A plain field whose OwnerID and CityID are both 0 at this point
                // gets OpenTime set to now.
                if (field.HasBuildCity)
                    OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "ConquerCity-" + field.CityType.ToString(), "Conquer", "");
                else
                {
                    if (field.OwnerID == 0 && field.CityID == 0)
                        field.OpenTime = nowTime;
                    OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "ConquerField-" + field.Level.ToString(), "Conquer", "");
                }
            }
            // Unless a chained fight is pending, the field is refreshed to the attacker and
            // OtherArmyArriave is called with the target position and nowTime.
            if (previousArmy == null)
            {
                RefreshMapFieldToPlayer(army.City.Emperor.UserID, field);
                OtherArmyArriave(army, army.TargetPos, nowTime);
            }
            SvLogger.Debug("ArmyOccupyFight Over End : ArmyID = {0}.", army.ArmyID);
        }
    }
}
