/*
 * Settles a finished Buzhou Mountain battle between a player's army and a floor's defending army,
 * then applies every consequence of the result in one pass. It updates injuries, surviving troops,
 * experience, devotion, stamina, equipment durability and reputation for the attacker, and sets
 * the army's next status (stay on the floor, return or disband). Defending generals may be
 * captured or generated as captives, and item drops are rolled, filtered and delivered on a win.
 * Database writes are gathered into one batch, and the method finishes by building the XML battle
 * report, sending client updates and posting chat broadcasts. Several totals must be read before
 * later steps overwrite the fields they come from.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Net.Sockets;
using ServerUtility;
using ChatProtocolClient;
using FengShenProtocolServer;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// 封装玩家信息
    /// </summary>
    public partial class EmperorInfo
    {

        /// <summary>
        /// army is the attacking player army and targetArmy the floor's defender; army.FightResult
        /// must already be set by the battle. Several branches compare FightResult with the literal
        /// 1 and treat it as an attacker win; fightReport is embedded verbatim in the report XML.
        /// </summary>
        public void ArmyChallengerFightOverBybzm(ArmyInfo army, ArmyInfo targetArmy, string fightReport)
        {
            // The mountain ID is fixed at 1, so the held-mountain lookup and the explore-record
            // lookup both use mountain 1.
            int mountainID = 1;
            // The map field at the army's target position is read, and its OwnerID is used to look
            // up the owning emperor.
            MapFieldInfo mfInfo = MapManager.Instance.GetField(army.TargetPos);
            EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(mfInfo.OwnerID);
            BuZhouMountainInfo buzhoushanInfo = army.City.Emperor.GetHoldBuZhouMountainInfo(mountainID);
            BuZhouMountainExploreInfo buZhouMountainExplore = army.City.Emperor.GetBuZhouMountainExplore(mountainID);

            // normalRaptiveGenList collects the generals the attacker gains as captives;
            // disappearingGenList collects attacking generals who leave after a loss. Both lists
            // feed the database batch, the broadcasts and the report.
            ArrayList normalRaptiveGenList = new ArrayList();
            ArrayList disappearingGenList = new ArrayList();
            int newRep = 0;
            // The shared server Random drives the capture rolls, root-value rolls and item drops;
            // currTime is the game clock value stamped on everything this method saves.
            Random rdm = FengShenNetwork.Instance._rdm;
            DateTime currTime = FengShenNetwork.Instance.GetTime(0);

            // The explore record's last-explore time is set to the battle end time.
            if (buZhouMountainExplore != null)
            {
                buZhouMountainExplore.LastExploreTime = currTime;
            }
            //攻击者武将初始经验表
            Hashtable armyCityExpList = new Hashtable();
            // Starting experience is recorded before any experience is granted, so the report can
            // later show ExpAdd as CurrExp minus this value. Hashtable.Add throws
            // ArgumentException on a duplicate key, so General.Name has to be unique within each
            // army.
            foreach (ArmyGeneralLeadInfo localItem in army.GeneralLeadList.Values)
            {
                armyCityExpList.Add(localItem.General.Name, localItem.General.CurrExp);
            }
            //防御者武将初始经验表            
            Hashtable targetArmyCityExpList = new Hashtable();
            foreach (ArmyGeneralLeadInfo localItem in targetArmy.GeneralLeadList.Values)
            {
                targetArmyCityExpList.Add(localItem.General.Name, localItem.General.CurrExp);
            }

            // Writes a debug line identifying the attacker, city, mountain, floor, defender and
            // result before any state changes.
            SvLogger.Debug("ArmyChallengeFight Over : ArmyID = {0}, EmperorName = {1}, CityID = {2}, MountainID = {3}, FloorID = {4}, TargetArmyID = {5}, Result = {6}.",
                army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, buzhoushanInfo.mountainID, buZhouMountainExplore.ResidenceFloor, targetArmy.ArmyID, army.FightResult);

            // Starts the report XML with the source city and position, the floor label built as
            // the mountain description plus "第N层", the target position, the floor and the task.
            // Only the city name is escaped here; the fight report is wrapped in its own element.
            string TaskIntro = String.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" FloorID=\"{6}\" Task=\"{7}\"/>",
                FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.MapPos.X, army.MapPos.Y, buzhoushanInfo.describe + "第" + buZhouMountainExplore.ResidenceFloor.ToString() + "层", army.TargetPos.X, army.TargetPos.Y, buZhouMountainExplore.ResidenceFloor, (int)army.Task);
            TaskIntro += "\n<FightReport>\n" + fightReport + "\n</FightReport>";


            // Only an attacker result of 1 changes the defender's result, setting it to 2; for
            // other results targetArmy.FightResult keeps whatever value it already had.
            if (army.FightResult == 1)
                targetArmy.FightResult = 2;
            
            // temppop1 and temppop2 are the troop populations each side led into battle:
            // LeadSoldierNum times the soldier type's Population, summed over generals that have a
            // soldier type. They must be taken here, because LeadSoldierNum is later overwritten
            // with survivors for the attacker and zeroed for the defender.
            int limitstate = 0;
            int temppop1 = 0;
            foreach (ArmyGeneralLeadInfo localItem in army.GeneralLeadList.Values)
            {
                if (localItem.General != null && localItem.General.LeadSoldier != null)
                    temppop1 += localItem.General.LeadSoldierNum * localItem.General.LeadSoldier.Population;
            }
            int temppop2 = 0;
            foreach (ArmyGeneralLeadInfo localItem in targetArmy.GeneralLeadList.Values)
            {
                if (localItem.General != null && localItem.General.LeadSoldier != null)
                    temppop2 += localItem.General.LeadSoldierNum * localItem.General.LeadSoldier.Population;
            }

            // The army's work end time is set to the battle end time.
            army.WorkEndTime = currTime;
            // limitstate holds the limit state returned by GetLimitState. Later it scales
            // reputation, blocks captures when it equals Dead, allows drops only when it is 0, and
            // selects the limit text appended to the report result.
            if (army.City.Emperor != null)
            {
                Int64 reputationDeal = 0;
                //获取上一个的战报状态
                limitstate = GetLimitState(army.City.Emperor);
            }
            // The injury rate is a percentage: the configured base plus the emperor's battlefield
            // InjureRdm effect.
            int injureRate = ConfigInfo.Instance.ArmyInjureRate + (int)(army.City.Emperor.GetCumulateEffect_BattleField((int)EnumEmperorEffect.InjureRdm, 100));
            // Each general's injured count is its losses times the rate over 100, using integer
            // division. For example, 50 losses at a rate of 30 gives 1500 / 100 = 15 injured.
            foreach (ArmyGeneralLeadInfo genInfo in army.GeneralLeadList.Values)
            {
                genInfo.InjuredRate = injureRate;
                genInfo.InjuredNum = (genInfo.LossNum * genInfo.InjuredRate / 100);

                // Injured troops are credited to the city's stock of the same soldier type. If the
                // city has no record for that type yet, an empty one is created and registered
                // first so the injured count has somewhere to accumulate.
                if (genInfo.General.LeadSoldier != null)
                {
                    CitySoldierInfo citySoldierInfo = army.City.GetHoldedSoldier(genInfo.General.LeadSoldier.SoldierID);
                    if (citySoldierInfo == null)
                    {
                        citySoldierInfo = new CitySoldierInfo();
                        citySoldierInfo.SoldierItem = genInfo.General.LeadSoldier;
                        citySoldierInfo.City = army.City;
                        citySoldierInfo.Num = 0;
                        citySoldierInfo.InjuredNum = 0;
                        citySoldierInfo.FleeNum = 0;
                        army.City.AddHoldedSoldier(citySoldierInfo);
                    }
                    citySoldierInfo.InjuredNum += genInfo.InjuredNum;
                }
            }

            // After the battle, each attacking general leads only its survivors (localItem.Num).
            // Generals left with zero troops get a fresh save time, and hasLeftSoldier records
            // whether any general still has troops.
            bool hasLeftSoldier = false;
            foreach (ArmyGeneralLeadInfo localItem in army.GeneralLeadList.Values)
            {
                localItem.General.LeadSoldierNum = localItem.Num;
                //兵力为0的武将设置状态为不携带兵
                if (localItem.General.LeadSoldierNum ==0)
                {
                    localItem.General.CurrStrength = localItem.General.CurrStrength;
                    localItem.General.LastSaveCurrTime = currTime;
                }
                else
                    hasLeftSoldier = true;
            }

            //给参战武将增加经验值
            Int64 totalAttGetExp = 0;
            int totalAttGenLvl = 0;
            int totalKillPop = 0;
            // The emperor's CaptiveExp effect changes how kill experience is computed;
            // isKillChange flags whether that effect is nonzero, and both values are passed to
            // CalcKillSoldierExp.
            double EmperorKillSoldierExpRateAdd = army.City.Emperor.GetCumulateEffect_BattleField((int)EnumEmperorEffect.CaptiveExp, 100);
            bool isKillChange = false;
            if (EmperorKillSoldierExpRateAdd != 0)
            {
                isKillChange = true;
            }
            // The first pass totals three values: kill experience over every entry in each
            // general's KillList (soldier ID mapped to count, skipping IDs with no SoldierInfo),
            // killed population for reputation, and the sum of squared general levels used as the
            // sharing weight.
            foreach (ArmyGeneralLeadInfo localItem in army.GeneralLeadList.Values)
            {
                if (localItem.General != null) totalAttGenLvl += localItem.General.Level * localItem.General.Level;
                foreach (DictionaryEntry soldierItem in localItem.KillList)
                {
                    int soldierID = (int)soldierItem.Key;
                    int killNum = (int)soldierItem.Value;
                    SoldierInfo soldierInfo = SoldierInfoManager.Instance.GetItem(soldierID);
                    if (soldierInfo != null)
                    {
                        totalAttGetExp += CalcKillSoldierExp(soldierInfo, killNum, true, isKillChange, EmperorKillSoldierExpRateAdd, army.City.Emperor);
                        totalKillPop += soldierInfo.Population * killNum;
                    }
                }
                // On an attacker loss each general loses one devotion, unless its devotion is
                // already 0 or its Name starts with an underscore; a general that reaches 0 here
                // is picked up by the flee step below.
                if (army.FightResult == (int)EnumChallengeBattleResult.AttackerLost
                    && localItem.General.Devotion > 0 && !localItem.General.Name.StartsWith("_"))
                    localItem.General.Devotion -= 1;
            }

            SvLogger.Debug("ChallengeAttArmyGeneral ExpAllot Begin : totalAttGetExp = {0}, totalAttGenLvl = {1}.", 
                totalAttGetExp, totalAttGenLvl);

            // Experience is shared in proportion to level squared, so totalAttGenLvl has to be
            // nonzero. For example, with levels 2 and 4 the weights are 4 and 16 out of 20, and a
            // pool of 100 splits into 20 and 80, truncated to integers.
            foreach (ArmyGeneralLeadInfo localItem in army.GeneralLeadList.Values)
            {
                if (localItem.General != null)
                {
                    int addExp = (int)((totalAttGetExp * localItem.General.Level * localItem.General.Level / totalAttGenLvl));
                    // The share is passed through the general's TopExp before it is added. The
                    // NoSave setting zeroes it, though the debug line is still written.
                    addExp = localItem.General.TopExp(addExp);
                    if (ConfigInfo.Instance.NoSave) addExp = 0;
                    SvLogger.Debug("ChallengeAttArmyGeneral ExpAllot Step : General = {0}, ShowName = {1}, Level = {2}, BeforeCurrExp = {3}, addExp = {4}.",
                        localItem.General.Name, localItem.General.ShowName, localItem.General.Level, localItem.General.CurrExp, addExp);
                    localItem.General.CurrExp += addExp;
                }
            }
            SvLogger.Debug("ChallengeAttArmyGeneral ExpAllot End.");

            //设置攻击者其他武将状态
            if (army.FightResult == ((int)EnumChallengeBattleResult.AttackerEscape) || army.FightResult == ((int)EnumChallengeBattleResult.AttackerGain))
            {
                foreach (ArmyGeneralLeadInfo localItem in army.GeneralLeadList.Values)
                {
                    localItem.General.State = EnumGeneralStatus.Warpath;
                }
            }
            else
                if (army.FightResult == ((int)EnumChallengeBattleResult.AttackerLost))
                {
                    ArrayList attFledGenList = new ArrayList();

                    foreach (ArmyGeneralLeadInfo localItem in army.GeneralLeadList.Values)
                    {                       
                        if (localItem.General.Devotion == 0)
                        {
                            attFledGenList.Add(localItem.General);

                            disappearingGenList.Add(localItem.General);

                            army.City.RemoveGeneral(localItem.General, false);
                            localItem.General.State = EnumGeneralStatus.None;
                            SvLogger.Debug("GeneralFleed After ChanllengeFight : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                                army.City.Emperor.UserID, army.City.CityID, localItem.General.Name, localItem.General.ShowName);
                        }
                        if (localItem.General.State != EnumGeneralStatus.Captive && localItem.General.State != EnumGeneralStatus.None)
                            localItem.General.State = EnumGeneralStatus.Idle;
                    }
                    //如果自动拉走武将，进行消息广播
                    if (attFledGenList.Count > 0 && !army.City.Emperor.IsNPC)
                    {
                        string TaskIntroStr = String.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>",
                            army.City.CityName, army.City.Position.X, army.City.Position.Y, army.City.CityName, army.City.Position.X, army.City.Position.Y);
                        string allShowName = "";
                        int ii = 0;
                        foreach (GeneralInfo gen in attFledGenList)
                        {
                            ii++;
                            if (ii == attFledGenList.Count)
                            {
                                allShowName += gen.ShowName;
                            }
                            else
                                allShowName += gen.ShowName + "、";
                        }
                        TaskIntroStr += String.Format(StringConfig.Instance.GetString("10001"), allShowName);
                        TaskIntroStr = "\n<Message>" + TaskIntroStr + "</Message>";
                        TaskIntroStr = "<DisasterReport>" + TaskIntroStr + "</DisasterReport>";

                        Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, ((int)EnumReportType.System).ToString()
                    , StringConfig.Instance.GetString("137"), army.City.CityName, army.City.Position.X.ToString() + "," + army.City.Position.Y.ToString()
                    , "", "", TaskIntroStr);
                    }
                }
            // Every result except an attacker win deletes the emperor's explore record for
            // mountain 1. Later code still reads the local buZhouMountainExplore object.
            if (army.FightResult != ((int)EnumChallengeBattleResult.AttackerGain))
                army.City.Emperor.DelBuZhouMountainExplore(mountainID);
            //设置出兵方己方武将的兵力值，体力， 状态， 宝物 
            foreach (ArmyGeneralLeadInfo localItem in army.GeneralLeadList.Values)
            {
                    // Stamina loss is a percentage of maximum Strength: 3% after a win or escape
                    // and 20% after a loss. If the subtraction would not leave a positive value,
                    // stamina is set to 1 instead. For example, with Strength 100 and CurrStrength
                    // 3, the 3% cut would give 0, so the result is 1.
                    switch (army.FightResult)
                    {
                        case ((int)EnumChallengeBattleResult.AttackerGain):
                            if (localItem.General.CurrStrength - (int)(localItem.General.Strength * (double)(3 * 0.01)) > 0)
                            {
                                localItem.General.CurrStrength -= (int)(localItem.General.Strength * (double)(3 * 0.01));
                            }
                            else
                            {
                                localItem.General.CurrStrength = 1;
                            }
                            break;
                        case ((int)EnumChallengeBattleResult.AttackerLost):
                            if (localItem.General.CurrStrength - (int)(localItem.General.Strength * (double)(20 * 0.01)) > 0)
                            {
                                localItem.General.CurrStrength -= (int)(localItem.General.Strength * (double)(20 * 0.01));
                            }
                            else
                            {
                                localItem.General.CurrStrength = 1;
                            }
                            break;
                        case ((int)EnumChallengeBattleResult.AttackerEscape):
                            if (localItem.General.CurrStrength - (int)(localItem.General.Strength * (double)(3 * 0.01)) > 0)
                            {
                                localItem.General.CurrStrength -= (int)(localItem.General.Strength * (double)(3 * 0.01));
                            }
                            else
                            {
                                localItem.General.CurrStrength = 1;
                            }
                            break;

                    }
                localItem.General.CurrStrength = localItem.General.CurrStrength;
                localItem.General.CurrEnergy = localItem.General.CurrEnergy;
                // The general's save time is set to the battle end time so the adjusted stamina
                // and energy are saved with it.
                localItem.General.LastSaveCurrTime = currTime;
                // Every equipped item loses 5 durability after a loss and 1 otherwise, and
                // durability never goes below 0.
                if(localItem.General.EquipList != null)
                {
                    foreach (DictionaryEntry item in localItem.General.EquipList)
                    {
                        GeneralEquipInfo generalEquipInfo = (GeneralEquipInfo)item.Value;
                        generalEquipInfo.Endure -= army.FightResult == (int)EnumChallengeBattleResult.AttackerLost ? 5 : 1;
                        if (generalEquipInfo.Endure < 0) generalEquipInfo.Endure = 0;
                    }
                }  
            }

            // 声望
            newRep = (int)(totalKillPop 
                * (army.FightResult == (int)EnumChallengeBattleResult.AttackerGain? 1 * Math.Min((double)temppop2 / (double)temppop1, 1): army.FightResult == (int)EnumChallengeBattleResult.AttackerLost ? 0.25 : 0));
            // 如果处于十佳奖封闭期，则少量封闭声望收获
            if (army.City.Emperor != null)
            {
                Int64 reputationDeal = 0;
                // When limitstate is 1 or 2, GetLimitDealNum replaces the gain with its reduced
                // value. The emperor's total is then raised and clamped so it never drops below 0.
                if (limitstate == 1 || limitstate == 2)
                {
                    reputationDeal = GetLimitDealNum(limitstate, newRep);
                    newRep = (int)reputationDeal;
                }
            }
            army.City.Emperor.Reputation += newRep;
            if (army.City.Emperor.Reputation < 0)
                army.City.Emperor.Reputation = 0;

            //设置出兵方武将在君主那里的状态
            if (army.FightResult == ((int)EnumChallengeBattleResult.AttackerGain))
            {
                if (buZhouMountainExplore.ExploredFloor < buZhouMountainExplore.ResidenceFloor)
                    buZhouMountainExplore.ExploredFloor = buZhouMountainExplore.ResidenceFloor;

                army.Status = EnumArmyStatus.Residence;
            }
            else
                if (army.FightResult == ((int)EnumChallengeBattleResult.AttackerEscape))
                {
                    army.Status = EnumArmyStatus.Return;
                    army.TaskStartTime = currTime;
                    army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                }
                else
                    if (army.FightResult == ((int)EnumChallengeBattleResult.AttackerLost))
                    {
                        army.Status = EnumArmyStatus.Disband;
                    }

            // Dismissal or the return timer is triggered from the status set just above. After
            // that, a status other than Disband is overwritten with Residence/Explore before it is
            // sent to the client.
            if (army.Status == EnumArmyStatus.Disband)
                ArmyManager.Instance.DismissCityArmy(army);
            else
                if (army.Status == EnumArmyStatus.Return)
                {
                    AddArmyReturnTimer(army, false);
                }

            if (army.Status != EnumArmyStatus.Disband)
                army.Status = EnumArmyStatus.Residence;            
            army.Task = EnumArmyTask.Explore;
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);

            // The emperor's Buzhou Mountain battle counter is reset to 0 after every fight.
            army.City.Emperor.bzmBattleCount = 0;
            //设置防御方武将的状态

            targetArmy.WorkEndTime = currTime;
            // Defending generals are left with no troops. If the defender's result is escape or
            // gain, each general is marked as yielded and removed from the general manager.
            foreach (ArmyGeneralLeadInfo localItem in targetArmy.GeneralLeadList.Values)
            {
                localItem.General.LeadSoldierNum = 0;
            }

            // 设置防御方武将在君主那里的状态
            if (targetArmy.FightResult == (int)EnumChallengeBattleResult.AttackerEscape || targetArmy.FightResult == ((int)EnumChallengeBattleResult.AttackerGain))
            {
                foreach (ArmyGeneralLeadInfo localItem in targetArmy.GeneralLeadList.Values)
                {
                    localItem.General.State = EnumGeneralStatus.Yield;
                    GeneralManager.Instance.RemoveGeneral(localItem.General, false);
                }
            }

            //上缴
            PlayerInfo playerInfo = PlayerManager.Instance.GetPlayer(army.City.Emperor.UserID);
            // Captives are produced only when the player's cultivation type is 1 and limitstate is
            // not Dead. The same Dead check is repeated inside the loop.
            if (playerInfo != null && playerInfo.buzhoushanXiuLianType == 1 && limitstate != (int)EnumCaptermLimitState.Dead)
            {
                String raptiveGenMark = "";

                int raptiveGenCount = 0;
                foreach (ArmyGeneralLeadInfo genInfo in targetArmy.GeneralLeadList.Values)
                {

                    if (limitstate != (int)EnumCaptermLimitState.Dead)
                    {
                        //生成一个随机数
                        int rate = rdm.Next(1, 51);
                        if (army.City.Emperor != null && limitstate == (int)EnumCaptermLimitState.Normal)
                        {
                            int cumulativeCatchGeneralRateAdd = 0;
                            rate = (rate * 100 / (100 + cumulativeCatchGeneralRateAdd));
                        }
                        // On floors 1 to 3, a defending general is captured when the roll beats
                        // GetCaptiveRate and the emperor does not already hold it. Once one
                        // captive is in the list, break leaves the whole loop, so later defending
                        // generals skip the Idle reset and the generation steps below.
                        if (buZhouMountainExplore.ResidenceFloor <= 3)
                        {
                            if (rate > GetCaptiveRate(genInfo.General, targetArmy, army))
                            {
                                bool hasCaptived = GeneralManager.Instance.CheckEmperorHoldGeneral(army.City.Emperor, genInfo.General);

                                if (!hasCaptived)
                                {
                                    if (normalRaptiveGenList.Count == 1)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        normalRaptiveGenList.Add(genInfo.General);

                                        // The captive is detached from the defender's city if it
                                        // has one, otherwise from the general manager, and then
                                        // marked Captive.
                                        if (targetArmy.City != null)
                                            targetArmy.City.RemoveGeneral(genInfo.General, true);
                                        else
                                            GeneralManager.Instance.RemoveGeneral(genInfo.General, true);

                                        genInfo.General.State = EnumGeneralStatus.Captive;
                                        // The floor's bonus multipliers are divided out of the
                                        // captive's base interior, force, brains, stamina and
                                        // energy as value × 100 / multiplier. For example,
                                        // BaseForce 150 with addyongwu 150 becomes 100. These
                                        // multipliers have to be nonzero, and the captive's
                                        // equipment list is cleared.
                                        BuZhouMountainInfo bzsadd = BuZhouMountainManager.Instance.GetBuZhouMoutainInfoAdd(buZhouMountainExplore.ResidenceFloor);
                                        genInfo.General.BaseInterior = genInfo.General.BaseInterior * 100 / bzsadd.adddaofa;
                                        genInfo.General.BaseForce = genInfo.General.BaseForce * 100 / bzsadd.addyongwu;
                                        genInfo.General.BaseBrains = genInfo.General.BaseBrains * 100 / bzsadd.addmouliu;
                                        genInfo.General.CurrStrength = genInfo.General.CurrStrength * 100 / bzsadd.addCurrStrength;
                                        genInfo.General.CurrEnergy = genInfo.General.CurrEnergy * 100 / bzsadd.addInterior;
                                        if (genInfo.General.EquipList != null)
                                            genInfo.General.EquipList.Clear();
                                        // If the captive's GenGu is outside the floor's band, it
                                        // is rerolled into the band: 20–25 on floor 1, 21–26 on
                                        // floor 2 and 22–27 on floor 3. Each band is inclusive,
                                        // because Next excludes its upper bound.
                                        if (buZhouMountainExplore.ResidenceFloor == 1)
                                        {
                                            if (genInfo.General.GenGu < 20 || genInfo.General.GenGu > 25)
                                            {
                                                int gugu = rdm.Next(20, 26);
                                                genInfo.General.GenGu = gugu;
                                            }
                                        }
                                        if (buZhouMountainExplore.ResidenceFloor == 2)
                                        {
                                            if (genInfo.General.GenGu < 21 || genInfo.General.GenGu > 26)
                                            {
                                                int gugu = rdm.Next(21, 27);
                                                genInfo.General.GenGu = gugu;
                                            }
                                        }
                                        if (buZhouMountainExplore.ResidenceFloor == 3)
                                        {
                                            if (genInfo.General.GenGu < 22 || genInfo.General.GenGu > 27)
                                            {
                                                int gugu = rdm.Next(22, 28);
                                                genInfo.General.GenGu = gugu;
                                            }
                                        }
                                        // The captive joins the attacking city and counts toward
                                        // raptiveGenCount, which stops the generation steps for
                                        // the rest of the loop.
                                        army.City.AddGeneral(genInfo.General);
                                        raptiveGenCount++;
                                        SvLogger.Debug("GeneralCaptived After ChallengeFight : FromUserID = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                            targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0, targetArmy.City != null ? targetArmy.City.CityID : 0, army.City.Emperor.UserID, army.City.CityID,
                                            genInfo.General.Name, genInfo.General.ShowName, rate, genInfo.General.CaptiveRate);
                                    }
                                }
                            }
                        }
                        // A defending general that was not captured and is not None is set Idle
                        // and removed from the general manager.
                        if (genInfo.General.State != EnumGeneralStatus.Captive && genInfo.General.State != EnumGeneralStatus.None)
                        {

                            genInfo.General.State = EnumGeneralStatus.Idle;
                            GeneralManager.Instance.RemoveGeneral(genInfo.General, false);
                        }
                    }
                    // On floor 4 or above, if nothing has been captured yet, a roll of 1–100 that
                    // is 97 or less creates a fresh captive through RefreshCommonGeneral. The call
                    // uses one argument set for floor 4 and another for floor 5, and other floors
                    // get nothing from this block.
                    if (raptiveGenCount == 0 && buZhouMountainExplore.ResidenceFloor >= 4)
                    {
                        int catchIdentity = rdm.Next(1, 101);
                        if ((catchIdentity <= 97))
                        {
                            if (buZhouMountainExplore.ResidenceFloor == 4)
                            {
                                if (raptiveGenCount == 0)
                                {
                                    GeneralInfo bzmgen = GeneralManager.Instance.RefreshCommonGeneral(80, 89, 23, 28);
                                    bzmgen.State = EnumGeneralStatus.Captive;
                                    army.City.AddGeneral(bzmgen);
                                    normalRaptiveGenList.Add(bzmgen);
                                    raptiveGenCount++;
                                }
                            }
                            if (buZhouMountainExplore.ResidenceFloor == 5)
                            {
                                if (raptiveGenCount == 0)
                                {
                                    GeneralInfo bzmgen = GeneralManager.Instance.RefreshCommonGeneral(90, 99, 25, 30);
                                    bzmgen.State = EnumGeneralStatus.Captive;
                                    army.City.AddGeneral(bzmgen);
                                    normalRaptiveGenList.Add(bzmgen);
                                    raptiveGenCount++;
                                }
                            }
                        }

                    }
                    // If there is still no captive, MakeGeneralInfo builds one for the floor. Its
                    // Name is "bzm_" plus its ShowName plus the battle time formatted as
                    // yyyyMMddHHmmssfff. Because the count becomes nonzero, one captive results
                    // per call once this loop has run.
                    if (raptiveGenCount == 0)
                    {
                        GeneralInfo captivateGenInfo = MakeGeneralInfo(buZhouMountainExplore.ResidenceFloor, army.MapPos);
                        raptiveGenMark = currTime.ToString("yyyyMMddHHmmssfff");
                        captivateGenInfo.Name = "bzm_" + captivateGenInfo.ShowName + raptiveGenMark;

                        captivateGenInfo.UserID = normalRaptiveGenList.Add(captivateGenInfo);
                        army.City.AddGeneral(captivateGenInfo);
                        raptiveGenCount++;
                    }
                }     
            }


            
            // The defending army is always marked for disbanding, whatever the result.
            targetArmy.Status = EnumArmyStatus.Disband;

            //额外坠落物品呦
            Dictionary<int, int> guaiWuDiaoLuo = new Dictionary<int, int>();
            // Drops are rolled only when FightResult is 1 and limitstate is 0. Saturday, Sunday
            // and Monday count as special days for the normal-item table.
            if (army.FightResult == 1 && limitstate == 0)
            {
                bool isSpecialDay = ((currTime.DayOfWeek == DayOfWeek.Saturday || currTime.DayOfWeek == DayOfWeek.Sunday || currTime.DayOfWeek == DayOfWeek.Monday));
                int specialrateadd = 0;
                // Cultivation type 0 receives exactly one normal item for the floor and day type,
                // with quantity 1.
                if (playerInfo != null && playerInfo.buzhoushanXiuLianType == 0)
                {
                    //战役获得物品（当前层；当前时间）val
                    BuZhouMountainFightGetGoodsCfgInfo normalItem = new BuZhouMountainFightGetGoodsCfgInfo();
                    normalItem = BuzhouMountaionFightGetGoodsCfgInfoManager.Instance.GetNormalItem2(buZhouMountainExplore.ResidenceFloor, isSpecialDay);
                    guaiWuDiaoLuo.Add(normalItem.goodsId, 1);
                }
                // Cultivation type 2 rolls the floor's base equipment table (type 0). Its results
                // merge into the drop map only while the map holds at most 2 distinct IDs; an ID
                // already present just has its count increased.
                if (playerInfo != null && playerInfo.buzhoushanXiuLianType == 2)
                {
                    BuZhouMountainFightGetEquipmentCfgInfo specialItem;
                    specialItem = BuZhouMountainFightGetEquipmentCfgInfoManager.Instance.GetSpecialItem(0, buZhouMountainExplore.ResidenceFloor);
                    if (specialItem != null)
                    {
                        Dictionary<int, int> getGood = specialItem.FallDown(rdm);
                        if (getGood.Count > 3)
                        {
                            for (int ii = 0; ii <= getGood.Count; ii++)
                            {
                                int iii = rdm.Next(0, 3);
                                getGood.Remove(iii);
                                if (getGood.Count <= 3)
                                {
                                    break;
                                }
                            }
                        }
                        foreach (KeyValuePair<int, int> pair in getGood)
                        {
                            if (guaiWuDiaoLuo.Count <=2)
                            {
                                if (guaiWuDiaoLuo.ContainsKey(pair.Key))
                                    guaiWuDiaoLuo[pair.Key] += pair.Value;
                                else
                                    guaiWuDiaoLuo.Add(pair.Key, pair.Value);
                            }
                        }
                    }
                    //非狩猎时间给特殊装备的掉落
                    List<int> lst = FightGetGoodsTimeCfgInfoManager.Instance.GetCfgClass(currTime);
                    if (lst != null && lst.Count > 0)
                    {
                        foreach (int itemType in lst)
                        {
                            specialItem = BuZhouMountainFightGetEquipmentCfgInfoManager.Instance.GetSpecialItem(itemType, buZhouMountainExplore.ResidenceFloor);
                            if (specialItem != null)
                            {
                                Dictionary<int, int> getGood = specialItem.FallDown(rdm);
                                //不进行数量检查处理
                                foreach (KeyValuePair<int, int> pair in getGood)
                                {
                                    if (guaiWuDiaoLuo.ContainsKey(pair.Key))
                                        guaiWuDiaoLuo[pair.Key] += pair.Value;
                                    else
                                        guaiWuDiaoLuo.Add(pair.Key, pair.Value);
                                }
                            }
                        }
                    }

                    
                }
            }
            // Goods whose class is Loot are kept only if the quest table lists their ID as
            // lootable for this user. If that lookup throws or returns null, the list becomes { 0
            // }, so every Loot good is dropped unless its ID is 0. Keys are gathered first and
            // removed afterwards, because a Dictionary cannot be changed while it is being
            // enumerated.
            if (guaiWuDiaoLuo.Count > 0)
            {
                int[] cannotLodList = null;
                try
                {
                    cannotLodList =  Singleton<QuestTable>.Instance.GetLootableList(army.City.Emperor.UserID);
                }
                catch(Exception)
                {
                    // none to handle.
                }
                if (cannotLodList == null)
                {
                    int[] dummy = { 0 };
                    cannotLodList = dummy;
                }
                // get list of those not lootable.
                ArrayList tempArray = new ArrayList();
                foreach (KeyValuePair<int, int> pair in guaiWuDiaoLuo)
                {
                    GoodsInfo good = GoodsManager.Instance.GetGoods(pair.Key);
                    if (good != null && good.GoodsClass == EnumGoodsClass.Loot
                        && Array.IndexOf(cannotLodList, good.GoodsID) < 0)
                        tempArray.Add(pair.Key);
                }
                // remove them.
                foreach (int key in tempArray)
                {
                    guaiWuDiaoLuo.Remove(key);
                }
            }
           
            if (army.City.Emperor != null)
                army.City.Emperor.RegularityCalc(army.City, currTime);    //计算遭遇系数和闲散系数
            SvLogger.Debug("ArmyChallengerFightOverBybzm  ResidenceFloor: player={0},ResidenceFloor={1}",
                     (playerInfo != null ? playerInfo.LoginName : ""), buZhouMountainExplore.ResidenceFloor);

            ErrInfo returnCityErr = null;
            // Clearing floor 5 ends the expedition. The army is called back at its march speed,
            // dismissed, and its mountain-1 explore record is deleted; the callback result is kept
            // in returnCityErr.
            if (buZhouMountainExplore.ResidenceFloor == 5)
            {
                int speed = ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList);
                returnCityErr = ArmyManager.Instance.ArmyCallbackDeal(army, speed);
                ArmyManager.Instance.DismissCityArmy(army);
                army.City.Emperor.DelBuZhouMountainExplore(1);
                SvLogger.Debug("ArmyChallengerFightOverBybzm  ReturnCity: player={0},ResidenceFloor={1}",
                       (playerInfo != null ? playerInfo.LoginName : ""), buZhouMountainExplore.ResidenceFloor);
            }

            //保存到数据库
            ArrayList dbSaveItem = new ArrayList();

            if (!(army.Status == EnumArmyStatus.Disband))
            {
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(
                    dbSaveItem, army, OnSaveArmyChallengeFightFinish, new Object[] { army, targetArmy }, true
                );
            }
            else
            {
                DbAccessItem dbItem = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(army, EnumGeneralStatus.None, null, OnSaveArmyChallengeFightFinish, new Object[] { army, targetArmy });
                dbSaveItem.Add(dbItem);
            }

            //保存城的士兵量信息
            ArrayList bufferCityArmyInfo = new ArrayList();
            if (army.City.HoldedSoldierList != null)
            {
                foreach (CitySoldierInfo item in army.City.HoldedSoldierList.Values)
                {                    
                    bufferCityArmyInfo.Add(item);                    
                }
            }
            ArrayList bufferArmyGeneralInfo = new ArrayList();
            if(army.GeneralLeadList != null)
                foreach (ArmyGeneralLeadInfo item in army.GeneralLeadList.Values)
                {
                    bufferArmyGeneralInfo.Add(item.General);
                }
            DbAccessItem dbSaveItem1 = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(
                                    army.City, bufferCityArmyInfo, bufferArmyGeneralInfo, OnSaveArmyChallengeFightFinish, new Object[] { army, targetArmy });
            dbSaveItem.Add(dbSaveItem1);

            // Experience and devotion for all attacking generals are saved in one item, which is
            // passed the fixed 1900-01-01 date.
            DbAccessItem dbSaveItem2 = DbAccessItemGen.Instance.GenSaveArmyGeneralExpAndDevotionItem(
                                    army.City, army.GeneralLeadList, Convert.ToDateTime("1900-01-01"), OnSaveArmyChallengeFightFinish, new Object[] { army, targetArmy });
            dbSaveItem.Add(dbSaveItem2);

            // Each attacking general's equipment durability is saved from a DbSaveClone snapshot,
            // and that general's lead entry is included in the callback arguments.
            foreach (ArmyGeneralLeadInfo item in army.GeneralLeadList.Values)
            {
                DbAccessItem dbSaveItem3 = DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(
                                   army.City, item.General.DbSaveClone(), OnSaveArmyChallengeFightFinish, new Object[] { army, targetArmy, item });
                dbSaveItem.Add(dbSaveItem3);
            }

            //攻击方武将逃离
            if (disappearingGenList.Count > 0 && army.FightResult == (int)EnumChallengeBattleResult.AttackerLost)
            {
                foreach (GeneralInfo gen in disappearingGenList)
                {
                    OnlyFamousGenaralInfo item = GeneralManager.Instance.GetOnlyGeneralItem(gen.ShowName);
                    if (item != null)
                    {
                        item.IsCaptive = 0;
                        item.IsRefresh = 0;

                        String sql = string.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", item.IsCaptive, (item.FamGeneral.Name ?? "").Replace("'", "''"));
                        DbAccessItem dbItem = new DbAccessItem(sql, delegate(DbAccessItem ldbi)
                        {
                            if (ldbi.Result.ErrCode != ErrorCode.EC_SUCCESS)
                            {
                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.", ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                            }
                        });
                        DbAccessPool.MainDbAccess.Push(dbItem);
                        SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.", item.FamGeneral.Name);
                    }
                    DbAccessItem dbSaveItem51 = DbAccessItemGen.Instance.GenSaveFireGeneralItem(
                                        army.City, gen.DbSaveClone(), OnSaveArmyChallengeFightFinish, new Object[] { army, targetArmy, gen });
                    dbSaveItem.Add(dbSaveItem51);
                }
            }

            //将被俘虏的武将状态设置为被俘虏
            if (normalRaptiveGenList.Count > 0 && targetArmy.FightResult == (int)EnumChallengeBattleResult.AttackerLost)
            {
                foreach (GeneralInfo gen in normalRaptiveGenList)
                {
                    gen.RaptiveTime = DateTime.Now;
                    gen.DeelRaptiveGeneralTimer();
                    DbAccessItem dbSaveItem5 = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(
                                           null, army.City, gen.DbSaveClone(), OnSaveArmyChallengeFightFinish, new Object[] { army, targetArmy, gen });
                    dbSaveItem.Add(dbSaveItem5);

                    if (army != null)
                    {
                        if (gen.GeneralType == 1)
                        {
                            string challengePlayerBroadCast = string.Format(StringConfig.Instance.GetString("2130"), army.City.Emperor.EmperorName, gen.ShowName);
                            if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                                FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(),
                                    ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + challengePlayerBroadCast));
                        }
                    }
                }
            }



            //记录战役结果
            DbAccessPool.MainDbAccess.Push(dbSaveItem);
            // At this point the batch has already been pushed. Drops go to the attacker on a win;
            // otherwise they go to the defending city's emperor, or to nobody when the defender
            // has no city and toUserId is 0.
            ArrayList guaiWuDiaoLuoGood = new ArrayList();
            int toUserId = (army.FightResult == (int)EnumChallengeBattleResult.AttackerGain) ? army.City.Emperor.UserID : ((targetArmy.City != null) ? targetArmy.City.Emperor.UserID : 0);
            if (toUserId > 0)
            {
                PlayerInfo tempPlayerInfo = PlayerManager.Instance.GetPlayer(toUserId);
                if (guaiWuDiaoLuo.Count > 0)
                {
                    //发给进攻方掉落物品
                    string guaiWuDiaoLuoInfo = "";

                    // The drop map is serialized as "id=count" pairs joined by semicolons, for
                    // example "A=1;B=3". This is the form ReceiptMoreBagGoods accepts.
                    foreach (KeyValuePair<int, int> pair in guaiWuDiaoLuo)

                        {
                            
                        if (guaiWuDiaoLuoInfo != "")
                            guaiWuDiaoLuoInfo += ";";
                        guaiWuDiaoLuoInfo += pair.Key.ToString() + "=" + pair.Value.ToString();
                    }

                    if (ConfigInfo.Instance.NoSave)
                    {
                        guaiWuDiaoLuoGood = new ArrayList();
                        returnCityErr = new ErrInfo();
                    }
                    else
                        returnCityErr = PlayerInfo.ReceiptMoreBagGoods(toUserId, guaiWuDiaoLuoInfo, false, (int)EnumGoodsGetWay.BeatMonster, out guaiWuDiaoLuoGood);
                    // When delivery succeeds, the owner's online session gets the received goods.
                    // Goods flagged NeedBroad are listed in one world-chat message, string 2133,
                    // together with the emperor name and explored floor, separated by full-width
                    // commas.
                    if (returnCityErr.ErrCode == ErrorCode.EC_SUCCESS)
                    {
                        String crossBroadCast = "";

                        PtBagGoodsList ptGood = new PtBagGoodsList();
                        if (guaiWuDiaoLuoGood != null)
                        {
                            foreach (PlayerBagGoodsInfo good in guaiWuDiaoLuoGood)
                            {
                                ptGood.Add(FengShenNetwork.Instance.ConvertBagGoodsInfo(good));
                                if (good.Goods != null && good.Goods.NeedBroad == 1)
                                {
                                    if (crossBroadCast != "")
                                        crossBroadCast += "，";
                                    crossBroadCast += String.Format(StringConfig.Instance.GetString("1060"), good.Goods.GoodsName, ((int)guaiWuDiaoLuo[good.GoodsID]));
                                }
                            }
                        }
                        if (tempPlayerInfo != null)
                            FengShenNetwork.Instance.SvSendMsg(tempPlayerInfo.SessionID, FengShenProtocolServer.MallCallback.SendCallback.OnReceiveBagGoods(ptGood));

                        if (crossBroadCast != "")
                        {
                            crossBroadCast = String.Format(StringConfig.Instance.GetString("2133"), army.City.Emperor.EmperorName, buZhouMountainExplore.ExploredFloor, crossBroadCast);
                            if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                                FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(),
                                    ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + crossBroadCast));
                        }
                    }
                    SvLogger.Debug("FallDown After ChallengeFight : GetUserID = {0},GoodsStr = {1}.", toUserId, guaiWuDiaoLuoInfo);
                }
            }

            // When both mountain records were found, the floor, result and time of this Buzhou
            // Mountain operation are saved.
            if ((buZhouMountainExplore != null) && (buzhoushanInfo != null))
            {
                DbAccessItem dbItem = DbAccessItemGen.Instance.SaveBzmOperate(army.City.Emperor.UserID,
                    buZhouMountainExplore.ResidenceFloor,
                    army.FightResult,
                    currTime,
                    OnSaveBzmOperateOver, new Object[] { army.City.Emperor.UserID, buZhouMountainExplore.ResidenceFloor, army.FightResult, currTime });
                DbAccessPool.MainDbAccess.Push(dbItem);
            }


            RecordFightResultInfo(army, targetArmy, null, eFightFor.Rob, guaiWuDiaoLuoGood, false);

            //战报

            String attGensXMLStr = "";
            String attGenIntro = "";
            String defGensXMLStr = "";
            String defGenIntro = "";
            String captivedGenStr = "";
            String fledGenStr = "";
            String fallDownGoods = "";
            // Report rows are produced only for generals whose Name appears in the
            // starting-experience table. Troops led are shown as survivors plus losses; an
            // attacker's ExpAdd is its gain in this battle, while a defender's is always 0.
            foreach (ArmyGeneralLeadInfo item in army.GeneralLeadList.Values)
                foreach (String item1 in armyCityExpList.Keys)
                    if (item1 == item.General.Name)
                    {

                        attGenIntro += String.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                            item.General.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(item.General.ShowName), item.ExpectLeadSoldier.SoldierID, item.ExpectLeadSoldier.Name, item.Num + item.LossNum, item.LossNum, item.InjuredRate, item.InjuredNum, item.Num, item.General.CurrExp - Convert.ToInt64(armyCityExpList[item1]), item.General.Level, item.General.Icon, item.OrderID, item.General.Gender);
                        break;
                    }
            attGenIntro = "\n<General>" + attGenIntro + "\n</General>";
            // The attacker element carries the result, the escaped emperor name, the reputation
            // actually granted after limit handling, and the emperor's icon and gender.
            attGensXMLStr = String.Format("\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">", army.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.Emperor.EmperorName), newRep, army.City.Emperor.Icon, army.City.Emperor.Gender) + attGenIntro + "\n</Attacker>";

            foreach (ArmyGeneralLeadInfo item in targetArmy.GeneralLeadList.Values)
                foreach (String item1 in targetArmyCityExpList.Keys)
                    if (item1 == item.General.Name)
                    {

                        defGenIntro += String.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                            item.General.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(item.General.ShowName), item.ExpectLeadSoldier.SoldierID, item.ExpectLeadSoldier.Name, item.Num + item.LossNum, item.LossNum, item.InjuredRate, item.InjuredNum, item.Num, 0, item.General.Level, item.General.Icon, item.OrderID, item.General.Gender);
                        break;
                    }

            defGenIntro = "\n<General>" + defGenIntro + "\n</General>";
            defGensXMLStr = String.Format("\n<Defencer Result=\"{0}\">", targetArmy.FightResult) + defGenIntro + "\n</Defencer>";

            // Captured generals and generals who left are each listed as their own report
            // elements, with escaped ShowNames.
            if (normalRaptiveGenList.Count > 0)
            {
                foreach (GeneralInfo item in normalRaptiveGenList)
                {
                    captivedGenStr += String.Format("\n<CaptivedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                        item.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(item.ShowName), item.Level, item.Icon, item.Gender);
                }
            }

            if (disappearingGenList.Count > 0)
            {
                foreach (GeneralInfo item in disappearingGenList)
                {
                    fledGenStr += String.Format("\n<FleedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                        item.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(item.ShowName), item.Level, item.Icon, item.Gender);
                }
            }

            // Delivered goods are listed only when the receipt returned items; NoSave leaves that
            // list empty.
            if (guaiWuDiaoLuoGood != null && guaiWuDiaoLuoGood.Count > 0)
            {
                foreach (PlayerBagGoodsInfo item in guaiWuDiaoLuoGood)
                {
                    fallDownGoods += String.Format("\n<Item GoodsID=\"{0}\" GoodsName=\"{1}\" Num=\"{2}\"/>",
                        item.GoodsID, item.Goods.GoodsName, item.Num);
                }
                fallDownGoods = "\n<FallDownGoods>" + fallDownGoods + "\n</FallDownGoods>";
            }


            TaskIntro += attGensXMLStr + defGensXMLStr + captivedGenStr + fledGenStr;
            // Drops and the success text (string 341) appear only when the result is 1. Every
            // other result gets string 342, and both append the limit-state note from
            // GetLimitReportInfo.
            if (army.FightResult == 1)
            {
                TaskIntro += fallDownGoods;
                TaskIntro += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("341") + GetLimitReportInfo(limitstate) + ("</Result>");
            }
            else
            {
                TaskIntro += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("342") + GetLimitReportInfo(limitstate) + ("</Result>");
            }
            TaskIntro = "<ChanllengeReport>" + TaskIntro + "\n</ChanllengeReport>";



            // The completed report is filed as a campaign log entry, titled by string 343 and
            // labelled with the mountain description plus the formatted floor text.
            Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, ((int)EnumReportType.CampaignLog).ToString()
                , StringConfig.Instance.GetString("343"), army.City.CityName, army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString()
                , buzhoushanInfo.describe + string.Format(ConfigInfo.Instance.ElflandFloorLevelFmtStrInReport,buzhoushanInfo.FloorID,buZhouMountainExplore.ResidenceFloor), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString()
                , TaskIntro);

            // After a win, an online player is sent the updated mountain and floor data, together
            // with the explored floor and the remaining explore count, as a normal explore.
            if (army.FightResult == 1)      //出兵方胜利
            {
                PlayerInfo aiplayerInfo = PlayerManager.Instance.GetPlayer(army.City.Emperor.UserID);
                if (aiplayerInfo != null) FengShenNetwork.Instance.SvSendMsg(aiplayerInfo.SessionID,
                    FengShenProtocolServer.ArmyCallback.SendCallback.OnRequestVisitBuZhouMountainOK(army.ArmyID,
                    FengShenNetwork.Instance.ConvertBuZhouMountainInfo(buzhoushanInfo),
                    FengShenNetwork.Instance.ConvertBuZhouMountainFloorInfo(buzhoushanInfo.GetFloor(buZhouMountainExplore.ResidenceFloor), buZhouMountainExplore.ExploredFloor),buZhouMountainExplore.leaveExploreCnt,(int)EnumBuZhouMountainExploreType.Normal));

            }
            // The captives' lead soldier type is cleared last, after the report rows and saves
            // above have used them.
            foreach (GeneralInfo item in normalRaptiveGenList)
            {
                item.LeadSoldier = null;
            }

        }


    }
}
