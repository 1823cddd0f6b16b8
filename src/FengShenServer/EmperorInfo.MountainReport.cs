/*
 * Settles one finished challenge fight on a mountain explore floor and, when the attacker wins,
 * starts the next fight at once. First it takes snapshots of each general's experience and of both
 * sides' total troop size. It then applies the results: injuries, surviving soldiers, strength
 * loss, experience split by squared level, devotion loss and desertion, equipment wear, reputation
 * and explore progress. Database saves go into one batch and are pushed after all items are
 * queued. The XML challenge report is built from the snapshots, so they must be taken before
 * experience is added. On an attacker win the same army gets a fresh ArmyID, is registered again
 * and is sent into a fight against targetArmy_1.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;

using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// army is the attacker and targetArmy the defeated or winning defender; report is the raw
        /// fight transcript, which gets wrapped into the challenge report. targetArmy_1 is the
        /// follow-up opponent. Its generals have their soldiers zeroed along with same-named
        /// defenders, and on an attacker win it becomes the army's new adversary.
        /// </summary>
        public void FightBuZhouMoutaionReport(ArmyInfo army, ArmyInfo targetArmy, ArmyInfo targetArmy_1, string report)
        {
            #region
            // Selects which held mountain and explore record are read here and which explore
            // record is deleted on defeat.
            int type = 1;

            #region
            // mountain and exploreInfo are dereferenced from the intro onward without checks, so
            // the emperor must hold both records of this type.
            BuZhouMountainInfo mountain = army.City.Emperor.GetHoldBuZhouMountainInfo(type);

            // exploreInfo is shared state for the whole method. ResidenceFloor names the floor
            // fought on, and ExploredFloor is raised on a win.
            BuZhouMountainExploreInfo exploreInfo = army.City.Emperor.GetBuZhouMountainExplore(type);

            // Both lists are read when the report is built. Only FallDownGeneralShowNameList is
            // filled here, with generals who desert after a defeat.
            ArrayList CaptiveGeneralShowNameList = new ArrayList();
            ArrayList FallDownGeneralShowNameList = new ArrayList();
            int reputationAdd = 0;

            Random rd = FengShenNetwork.Instance._rdm;

            DateTime now = FengShenNetwork.Instance.GetTime(0);

            // The explore time is stamped with the server time before any result processing, so
            // every later timestamp in the method uses the same now.
            exploreInfo.LastExploreTime = now;

            // Snapshot of each attacker's experience before it is raised below; the report shows
            // ExpAdd as current minus snapshot. Hashtable.Add throws on a repeated key, so general
            // names must be unique within an army.
            Hashtable attHash = new Hashtable();
            foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
            {
                attHash.Add(info.General.Name, info.General.CurrExp);
            }

            // The defender snapshot is used only to pick which defender generals appear in the
            // report, since their ExpAdd is written as 0.
            Hashtable deHash = new Hashtable();
            foreach (ArmyGeneralLeadInfo info in targetArmy.GeneralLeadList.Values)
            {
                deHash.Add(info.General.Name, info.General.CurrExp);
            }

            // TargetName joins the mountain description with the floor number, and FloorID repeats
            // that floor. The city name is XML-escaped because it is free text.
            String intro = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" FloorID=\"{6}\" Task=\"{7}\"/>";
            intro = string.Format(intro,
                FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.MapPos.X, army.MapPos.Y,
                mountain.describe + "第" + exploreInfo.ResidenceFloor.ToString() + "层", army.TargetPos.X, army.TargetPos.Y,
                exploreInfo.ResidenceFloor, (int)army.Task);

            // The transcript sits inside FightReport, after the Intro element. Later sections are
            // appended after it.
            report = intro + "\n<FightReport>\n" + report + "\n</FightReport>";

            SvLogger.Debug("ArmyChallengeFightReport: ArmyID = {0}, EmperorName = {1}, CityID = {2}, MountainID = {3}, FloorID = {4}, TargetArmyID = {5}, Result = {6}.",
                army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, mountain.mountainID, exploreInfo.ResidenceFloor, targetArmy.ArmyID, army.FightResult);

            // Troop size counts soldiers times population per soldier, e.g. 100 soldiers of
            // population 2 give 200. It is read before the loop below overwrites LeadSoldierNum
            // with info.Num.
            int attTotalnum = 0;
            foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
            {
                if (info.General != null && info.General.LeadSoldier != null)
                {
                    attTotalnum = attTotalnum + info.General.LeadSoldierNum * info.General.LeadSoldier.Population;
                }
            }

            // The defender total is taken before LeadSoldierNum is zeroed on the opponent side. It
            // feeds the reputation ratio.
            int deTotalnum = 0;
            foreach (ArmyGeneralLeadInfo info in targetArmy.GeneralLeadList.Values)
            {
                if (info.General != null && info.General.LeadSoldier != null)
                {
                    deTotalnum = deTotalnum + info.General.LeadSoldierNum * info.General.LeadSoldier.Population;
                }
            }

            #region 考虑到连续作战后带兵数不能是负值的问题
            // WorkEndTime marks the end of this fight at the same instant as the explore time.
            army.WorkEndTime = now;

            #region
            // state comes from GetLimitState and stays 0 if the emperor is null. States 1 and 2
            // cap reputation, only state 0 reaches the goods block, and GetLimitReportInfo(state)
            // is appended to the result text.
            int state = 0;
            if (null != army.City.Emperor)
            {
                long buzhouReput = 0;
                state = GetLimitState(army.City.Emperor);
            }
            #endregion

            // injureRate is a percentage: the configured rate plus battlefield effect 3. For a
            // rate of 30 and an effect of 10 the rate is 40, so a LossNum of 55 gives 55*40/100 =
            // 22 injured under integer division.
            int injureRate = ConfigInfo.Instance.ArmyInjureRate + (int)(army.City.Emperor.GetCumulateEffect_BattleField(3, 100));
            foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
            {
                info.InjuredRate = injureRate;
                info.InjuredNum = info.LossNum * info.InjuredRate / 100;

                if (info.General.LeadSoldier != null)
                {
                    // Injured soldiers are credited to the city's holding of that soldier type. If
                    // the city holds none, a record with zero counts is created and added first.
                    CitySoldierInfo csinfo = army.City.GetHoldedSoldier(info.General.LeadSoldier.SoldierID);
                    if (null == csinfo)
                    {
                        csinfo = new CitySoldierInfo();
                        csinfo.SoldierItem = info.General.LeadSoldier;
                        csinfo.City = army.City;
                        csinfo.Num = 0;
                        csinfo.InjuredNum = 0;
                        csinfo.FleeNum = 0;

                        army.City.AddHoldedSoldier(csinfo);
                    }

                    csinfo.InjuredNum += info.InjuredNum;
                }
            }

            bool IsLost = false;
            foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
            {
                // The general keeps only the survivors. A general left with zero soldiers loses 20
                // current strength, floored at 0, so 35 becomes 15 and 15 becomes 0.
                info.General.LeadSoldierNum = info.Num;

                if (0 == info.General.LeadSoldierNum)
                {
                    if (info.General.CurrStrength >= 20)
                        info.General.CurrStrength -= 20;
                    else
                        info.General.CurrStrength = 0;

                    info.General.CurrStrength = info.General.CurrStrength;

                    info.General.LastSaveCurrTime = now;
                }
                else
                {
                    IsLost = true;
                }
            }
            #endregion


            long addExp = 0;

            int expectLeadSoldierLevelSqrSum = 0;
            int killNum = 0;

            #region
            // A nonzero battlefield effect 5 sets the flag. The flag and the raw value are both
            // passed into every CalcKillSoldierExp call.
            double buzhouReputAdd = army.City.Emperor.GetCumulateEffect_BattleField(5, 100);
            bool isBuZhouReputExist = false;
            if (buzhouReputAdd != 0)
            {
                isBuZhouReputExist = true;
            }
            #endregion

            // Sums squared levels for the experience split and totals experience from KillList,
            // which maps soldier ID to kill count. Unknown soldier IDs add neither experience nor
            // kills. When FightResult is 2, each general whose name does not start with an
            // underscore and whose devotion is above 0 loses one devotion.
            foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
            {
                if (info.General != null)
                    expectLeadSoldierLevelSqrSum += info.General.Level * info.General.Level;

                foreach (DictionaryEntry entry in info.KillList)
                {
                    int soldierID = (int)entry.Key;
                    int killNumePerSoldier = (int)entry.Value;

                    SoldierInfo soldier = SoldierInfoManager.Instance.GetItem(soldierID);
                    if (null != soldier)
                    {
                        #region
                        addExp += CalcKillSoldierExp(soldier, (int)System.Math.Floor(killNumePerSoldier * 1.0), true, isBuZhouReputExist, buzhouReputAdd, army.City.Emperor);
                        #endregion

                        // Kills are counted in population units, so 30 kills of a population-2
                        // soldier add 60.
                        killNum += soldier.Population * killNumePerSoldier;
                    }
                }

                //武将忠诚
                if (army.FightResult == 2 && info.General.Devotion > 0 && !info.General.Name.StartsWith("_"))
                    info.General.Devotion -= 1;
            }

            SvLogger.Debug("ChallengeAttArmyGeneral ExpAllot Begin : totalAttGetExp = {0}, totalAttGenLvl = {1}.", addExp, expectLeadSoldierLevelSqrSum);
            foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
            {
                if (info.General != null)
                {
                    // Each general's share is addExp times level squared over the sum of squares.
                    // For 1000 experience and generals of level 10 and 20 the sum is 500, so they
                    // get 200 and 800. The value is computed as a long before the cast to int.
                    int addExpe = (int)(addExp * info.General.Level * info.General.Level / expectLeadSoldierLevelSqrSum);

                    #region
                    // In NoSave mode no experience is granted. Otherwise the share passes through
                    // TopExp, and only its returned value is added.
                    if ((ConfigInfo.Instance.NoSave))
                        addExpe = 0;

                    addExpe = info.General.TopExp(addExpe);
                    #endregion

                    SvLogger.Debug("ChallengeAttArmyGeneral ExpAllot Step : General = {0}, ShowName = {1}, Level = {2}, BeforeCurrExp = {3}, addExp = {4}.",
                        info.General.Name, info.General.ShowName, info.General.Level, info.General.CurrExp, addExpe);
                    // CurrExp rises here, after the snapshot, which is what makes the ExpAdd
                    // difference in the report non-zero.
                    info.General.CurrExp += addExpe;


                    
                }
            }
            SvLogger.Debug("ChallengeAttArmyGeneral ExpAllot End.");
            //将领状态 及 忠诚修改

            if (army.FightResult == (int)EnumFightResult.pass || army.FightResult == (int)EnumFightResult.attackerSuccessfully)
            {
            }
            else if (army.FightResult == (int)EnumFightResult.defencerSuccessfully)
            {
                // On a defender win, every general with zero devotion deserts. The general is
                // recorded for the report and the fire-general save, removed from the city and set
                // to state None.
                ArrayList arrFled = new ArrayList();

                foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
                {
                    if (0 == info.General.Devotion)
                    {
                        arrFled.Add(info.General);
                        // 将领离开

                        FallDownGeneralShowNameList.Add(info.General);

                        army.City.RemoveGeneral(info.General, false);

                        info.General.State = EnumGeneralStatus.None;

                        SvLogger.Debug("GeneralFleed After ChanllengeFight : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                            army.City.Emperor.UserID, army.City.CityID, info.General.Name, info.General.ShowName);
                    }


                    // Generals that did not desert and are not captive go back to Idle. Deserters
                    // keep None.
                    if (info.General.State != EnumGeneralStatus.Captive && info.General.State != EnumGeneralStatus.None)
                        info.General.State = EnumGeneralStatus.Idle;
                }

                #region
                // Emperors that are not NPCs get a separate disaster report naming the deserters.
                if (arrFled.Count > 0 && 
                    !army.City.Emperor.IsNPC
                    )
                {
                    String report2 = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>";
                    report2 = string.Format(report2,
                        army.City.CityName, army.City.Position.X, army.City.Position.Y,
                        army.City.CityName, army.City.Position.X, army.City.Position.Y);

                    // Names are joined with "、", with no separator after the last, so A and B give
                    // "A、B".
                    String fleedNames = "";
                    int iFlee = 0;
                    foreach (GeneralInfo info in arrFled)
                    {
                        iFlee++;

                        if (iFlee == arrFled.Count)
                        {
                            fleedNames += info.ShowName;
                        }
                        else
                            fleedNames = fleedNames + info.ShowName + "、";
                    }

                    // The deserter names fill a configured message format, wrapped as Message
                    // inside DisasterReport.
                    report2 += string.Format(StringConfig.Instance.GetString("10001"), fleedNames);
                    report2 = "\n<Message>" + report2 + "</Message>";

                    report2 = "<DisasterReport>" + report2 + "</DisasterReport>";

                    ReportTable.Instance.AddReport(army.City.Emperor.UserID, "4", StringConfig.Instance.GetString("137"), army.City.CityName,
                        army.City.Position.X.ToString() + "," + army.City.Position.Y.ToString(), "", "", report2);
                }
                #endregion

                // A defeat ends the explore of this mountain type for the emperor.
                army.City.Emperor.DelBuZhouMountainExplore(type);
            }

            // Strength cost depends on the result. A win or a pass costs 3% of maximum Strength
            // and a defeat costs 20%, truncated. If that would leave zero or less, strength is set
            // to 1. With Strength 100 and CurrStrength 10, a defeat gives 1. Other results leave
            // strength as it is.
            foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
            {
                switch (army.FightResult)
                {
                    case (int)EnumFightResult.attackerSuccessfully:
                        if (info.General.CurrStrength - (Int32)(info.General.Strength * (1 * 0.03)) > 0)
                        {
                            info.General.CurrStrength -= (Int32)(info.General.Strength * (1 * 0.03));
                        }
                        else
                        {
                            info.General.CurrStrength = 1;
                        }
                        break;
                    case (int)EnumFightResult.defencerSuccessfully:
                        if (info.General.CurrStrength - (Int32)(info.General.Strength * (1 * 0.2)) > 0)
                        {
                            info.General.CurrStrength -= (Int32)(info.General.Strength * (1 * 0.2));
                        }
                        else
                        {
                            info.General.CurrStrength = 1;
                        }
                        break;
                    case (int)EnumFightResult.pass:
                        if (info.General.CurrStrength - (Int32)(info.General.Strength * (1 * 0.03)) > 0)
                        {
                            info.General.CurrStrength -= (Int32)(info.General.Strength * (1 * 0.03));
                        }
                        else
                        {
                            info.General.CurrStrength = 1;
                        }
                        break;
                }
                info.General.CurrStrength = info.General.CurrStrength;
                info.General.CurrEnergy = info.General.CurrEnergy;
                // LastSaveCurrTime is set to the same now for every general, whatever the result.
                info.General.LastSaveCurrTime = now;

                if (null != info.General.EquipList)
                {
                    foreach (DictionaryEntry entry in info.General.EquipList)
                    {
                        GeneralEquipInfo equip = (GeneralEquipInfo)entry.Value;

                        // Each piece of equipment loses 5 endurance on a defeat and 1 otherwise,
                        // floored at 0.
                        equip.Endure -= army.FightResult == (int)EnumFightResult.defencerSuccessfully ? 5 : 1;

                        if (equip.Endure < 0)
                            equip.Endure = 0;
                    }
                }
            }


            // Reputation on a win is killNum times min(defender total / attacker total, 1). On a
            // defeat it is killNum times 0.25, and 0 for other results. With 60 kills, a defender
            // total of 100 and an attacker total of 200, a win gives 30 and a defeat gives 15.
            reputationAdd = (int)((killNum * (army.FightResult == (int)EnumFightResult.attackerSuccessfully ?
                1 * Math.Min((double)deTotalnum / (double)attTotalnum, 1) : (army.FightResult == (int)EnumFightResult.defencerSuccessfully ?
                0.25 : 0))));

            if (null != army.City.Emperor)
            {
                long buzhouReput = 0;
                // Under limit states 1 and 2 the gain is replaced by whatever GetLimitDealNum
                // returns for it.
                if (1 == state || 2 == state)
                {
                    buzhouReput = GetLimitDealNum(state, reputationAdd);
                    reputationAdd = (int)buzhouReput;
                }
            }

            army.City.Emperor.Reputation += reputationAdd;

            // Reputation never stays negative after this update.
            if (army.City.Emperor.Reputation < 0)
                army.City.Emperor.Reputation = 0;

            // A win raises ExploredFloor to the floor just fought, never lowering it, and puts the
            // army in residence with an idle task.
            if (army.FightResult == (int)EnumFightResult.attackerSuccessfully)
            {
                if (exploreInfo.ExploredFloor < exploreInfo.ResidenceFloor)
                    exploreInfo.ExploredFloor = exploreInfo.ResidenceFloor;

                army.Status = EnumArmyStatus.Residence;
                army.Task = EnumArmyTask.Idle;
                army.LastStatus = EnumArmyStatus.Residence;
            }
            else if (army.FightResult == (int)EnumFightResult.pass)
            {
                // A pass sends the army home. Travel time is computed from a fresh go-war speed
                // over the army's target position.
                army.Status = EnumArmyStatus.Return;

                army.TaskStartTime = now;
                double s = ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList);
                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, (int)s);
            }
            else if (army.FightResult == (int)EnumFightResult.defencerSuccessfully)
            {
                army.Status = EnumArmyStatus.Disband;
            }

            // A disbanded army is dismissed at once, and a returning army gets a return timer.
            if (army.Status == EnumArmyStatus.Disband)
                ArmyManager.Instance.DismissCityArmy(army);
            else if (army.Status == EnumArmyStatus.Return)
                AddArmyReturnTimer(army, false);

            if (army.FightResult != (int)EnumFightResult.attackerSuccessfully)
                army.City.Emperor.DelBuZhouMountainExplore(type);

            #region 处理对手的属性
            // Opponent side: every defender general ends with no soldiers. So does the same-named
            // general in targetArmy_1, matched by name.
            targetArmy.WorkEndTime = now;

            foreach (ArmyGeneralLeadInfo info in targetArmy.GeneralLeadList.Values)
            {
                info.General.LeadSoldierNum = 0;

                foreach (ArmyGeneralLeadInfo info2 in targetArmy_1.GeneralLeadList.Values)
                {
                    if (info.General.Name == info2.General.Name)
                    {
                        info2.General.LeadSoldierNum = 0;
                        break;
                    }
                }
            }

            //处理逃跑将领
            if (targetArmy.FightResult == (int)EnumFightResult.pass
                || targetArmy.FightResult == (int)EnumFightResult.attackerSuccessfully)
            {
                // When the defender's own result is pass or attackerSuccessfully, each defender
                // general is marked Yield and removed from GeneralManager.
                foreach (ArmyGeneralLeadInfo info in targetArmy.GeneralLeadList.Values)
                {
                    info.General.State = EnumGeneralStatus.Yield;
                    GeneralManager.Instance.RemoveGeneral(info.General, false);

                    foreach (ArmyGeneralLeadInfo info2 in targetArmy_1.GeneralLeadList.Values)
                    {
                        if (info.General.Name == info2.General.Name)
                        {
                            info.General.State = EnumGeneralStatus.Yield;
                            break;
                        }
                    }
                }
            }
            #endregion

            // The client is sent the army state and the refreshed emperor and city values before
            // the army is dismissed.
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);

            ArmyManager.Instance.DismissCityArmy(army);
            #endregion

            // The counter goes up on every settlement and is set back to 0 further down on any
            // result other than a win, so it counts consecutive wins.
            army.City.Emperor.bzmBattleCount++;

            #region 随机物品
            Dictionary<int, int> dictGetGoodsNum = new Dictionary<int, int>();

            if (army.FightResult == (int)EnumFightResult.attackerSuccessfully && state == 0)
            {
                bool bweekend = (now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday || now.DayOfWeek == DayOfWeek.Monday) ? true : false;
                int bweekend_open = 0;
                List<int> cfglist = FightGetGoodsTimeCfgInfoManager.Instance.GetCfgClass(now);
                if (null != cfglist && cfglist.Count > 0)
                {
                }
            }
            #endregion

            // RegularityCalc runs with the same now after the fight state changes and before the
            // saves are queued.
            army.City.Emperor.RegularityCalc(army.City, now);

            #region 更新状态
            // Each queued item calls OnSaveArmyChallengeFightFinish when it finishes. The context
            // array is army and targetArmy, plus the related general entry for per-general items.
            ArrayList dbList = new ArrayList();
            DbAccessItem dbi;
            dbi = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(army, EnumGeneralStatus.Idle, null,
                this.OnSaveArmyChallengeFightFinish, new object[2] { army, targetArmy });
            dbList.Add(dbi);

            // New ArrayLists are filled from the city's soldier holdings and the army's generals.
            // The save gets lists separate from the live collections, though the elements are the
            // same objects.
            ArrayList armySoldierListcopy = new ArrayList();
            if (army.City.HoldedSoldierList != null)
            {
                foreach (CitySoldierInfo soldier in army.City.HoldedSoldierList.Values)
                {
                    armySoldierListcopy.Add(soldier);
                }
            }

            ArrayList armyGeneralListcopy = new ArrayList();
            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo gl in army.GeneralLeadList.Values)
                {
                    armyGeneralListcopy.Add(gl.General);
                }
            }

            dbi = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(
                army.City, armySoldierListcopy, armyGeneralListcopy,
                this.OnSaveArmyChallengeFightFinish, new object[2] { army, targetArmy });
            dbList.Add(dbi);

            dbi = DbAccessItemGen.Instance.GenSaveArmyGeneralExpAndDevotionItem(
                army.City, army.GeneralLeadList, Convert.ToDateTime("1900-01-01"),
                this.OnSaveArmyChallengeFightFinish, new object[2] { army, targetArmy });
            dbList.Add(dbi);
            // One endurance save is queued per general, each built from that general's
            // DbSaveClone.
            foreach (ArmyGeneralLeadInfo armyInfo in army.GeneralLeadList.Values)
            {
                dbi = DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(
                army.City, armyInfo.General.DbSaveClone(),
                this.OnSaveArmyChallengeFightFinish,
                new object[3] { army, targetArmy,armyInfo });
                dbList.Add(dbi);
            }

            // Famous generals who deserted become free to be captured and generated again. The
            // in-memory flags are reset, and IsCaptive is written by a direct update with single
            // quotes in the name doubled. Failures are only logged.
            if (FallDownGeneralShowNameList.Count > 0 && army.FightResult == (int)EnumFightResult.defencerSuccessfully)
            {
                foreach (GeneralInfo info in FallDownGeneralShowNameList)
                {
                    //被开除的名将重新可以被俘虜和产生
                    OnlyFamousGenaralInfo findInfo = GeneralManager.Instance.GetOnlyGeneralItem(info.ShowName);
                    if (findInfo != null)
                    {
                        findInfo.IsCaptive = 0;
                        findInfo.IsRefresh = 0;
                        String sqlStr2 = String.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ",
                                                            findInfo.IsCaptive,
                                                            (findInfo.FamGeneral.Name ?? "").Replace("'", "''"));
                        DbAccessItem dbi000 = new DbAccessItem(sqlStr2, delegate(DbAccessItem ldbi)
                        {
                            if (ldbi.Result.ErrCode != 0)
                            {
                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.",
                                    ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                            }
                        });// NA_不绑定数据库,没有做多个数据库处理
                        DbAccessPool.MainDbAccess.Push(dbi000);

                        SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.", findInfo.FamGeneral.Name);
                    }

                    // The fire-general save is queued for every deserter, whether or not a
                    // famous-general record was found.
                    dbi = DbAccessItemGen.Instance.GenSaveFireGeneralItem(army.City, info.DbSaveClone(),
                        this.OnSaveArmyChallengeFightFinish, new object[3] { army, targetArmy, info });
                    dbList.Add(dbi);

                    
                }
            }

            // The whole batch is pushed in one call after all items are queued.
            DbAccessPool.MainDbAccess.Push(dbList);
            #endregion			

            ArrayList realFallDownGoods = new ArrayList();
            // Drops go to the attacker's emperor on a win and otherwise to the defender city's
            // emperor. If the defender has no city the value is 0 and the block is skipped.
            int userid = (army.FightResult == (int)EnumFightResult.attackerSuccessfully ? army.City.Emperor.UserID : (targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0));
            
            #region 落下物品
            if (userid > 0)
            {
                PlayerInfo player = PlayerManager.Instance.GetPlayer(userid);
                {
                    #region 落下物品
                    if (dictGetGoodsNum.Count > 0)
                    {
                        // Goods are encoded as id=count pairs joined by semicolons, so {101:2,
                        // 205:1} becomes "101=2;205=1".
                        String goodsStr = "";
                        foreach (KeyValuePair<int, int> pair in dictGetGoodsNum)
                        {
                            if (goodsStr != "")
                                goodsStr += ";";

                            goodsStr += pair.Key.ToString() + "=" + pair.Value.ToString();
                        }

                        ErrInfo info;
                        if (!ConfigInfo.Instance.NoSave)
                        {
                            // Outside NoSave the goods go to the bag and the actual items come
                            // back in realFallDownGoods. In NoSave mode the result is an empty
                            // list and a fresh ErrInfo.
                            info = PlayerInfo.ReceiptMoreBagGoods(userid, goodsStr, false, 7, out realFallDownGoods);
                        }
                        else
                        {
                            realFallDownGoods = new ArrayList();
                            info = new ErrInfo();
                        }

                        //客户端线程会取数据
                        if (ErrCode.ERR_OK == info.ErrCode)
                        {
                            String strGetGoods = "";

                            PtBagGoodsList ptGoods = new PtBagGoodsList();

                            if (null != realFallDownGoods)
                            {
                                // Every received item is sent to the client. Items flagged for
                                // broadcast are also formatted into strGetGoods with the count
                                // requested for that GoodsID.
                                foreach (PlayerBagGoodsInfo bInfo in realFallDownGoods)
                                {
                                    ptGoods.Add(FengShenNetwork.Instance.ConvertBagGoodsInfo(bInfo));

                                    if (bInfo.Goods != null && bInfo.Goods.NeedBroad == (int)ConstantInfo.EnumNeedBroad.NeedBroad)
                                    {
                                        if (strGetGoods != "")
                                            strGetGoods += "，";

                                        strGetGoods += String.Format(StringConfig.Instance.GetString("1060"), bInfo.Goods.GoodsName, ServerUtility.HTBaseFunc.NullToInt(dictGetGoodsNum[bInfo.GoodsID]));
                                    }
                                }
                            }

                            //通知客户端
                            if (null != player)
                                FengShenNetwork.Instance.SvSendMsg(player.SessionID, FengShenProtocolServer.MallCallback.SendCallback.OnReceiveBagGoods(ptGoods));
                        }

                        SvLogger.Debug("FallDown After ChallengeFight : GetUserID = {0},GoodsStr = {1}.", userid , goodsStr);
                    }
                    #endregion
                }
            }
            #endregion

            #region 保存当层搜荒状态
            // The floor outcome is saved only when the attacker did not win. The callback gets the
            // user, floor, result and time as its context.
            if (null != exploreInfo && null != mountain && army.FightResult != (int)EnumFightResult.attackerSuccessfully)
            {
                DbAccessItem dbi2 = DbAccessItemGen.Instance.SaveBzmOperate(army.City.Emperor.UserID, exploreInfo.ResidenceFloor,
                army.FightResult, now,
                this.OnSaveBzmOperateOver, new object[4] { army.City.Emperor.UserID, exploreInfo.ResidenceFloor, army.FightResult, now });// NA_不绑定数据库,没有做多个数据库处理
                DbAccessPool.MainDbAccess.Push(dbi2);
            }
            #endregion

            #region 战报
            // The fight result is recorded with the goods actually received, which is empty when
            // nothing dropped.
            RecordFightResultInfo(army, targetArmy, null, eFightFor.Rob, realFallDownGoods, false);

            String attString = "";
            String defString = "";
            // Only attacker generals present in the experience snapshot get an Item. LeadNum is
            // survivors plus losses, and ExpAdd is current experience minus the snapshot, so 500
            // before and 700 after show 200.
            foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
            {
                foreach (String attKey in attHash.Keys)
                {
                    if (attKey == info.General.Name)
                    {
                        attString += string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                                                            info.General.Name, 
                                                            FengShenNetwork.Instance.ConvertXmlSpecialChar(info.General.ShowName),
                                                            info.ExpectLeadSoldier.SoldierID, info.ExpectLeadSoldier.Name,
                                                            info.Num + info.LossNum, info.LossNum, info.InjuredRate, info.InjuredNum, info.Num,
                                                            (info.General.CurrExp - Convert.ToInt64(attHash[attKey])),
                                                            info.General.Level, info.General.Icon, info.OrderID, info.General.Gender);
                        break;
                    }
                }
            }

            attString = "\n<General>" + attString + "\n</General>";

            // The Attacker element carries the final reputationAdd, after any limit adjustment.
            attString = string.Format("\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
                army.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.Emperor.EmperorName), reputationAdd, army.City.Emperor.Icon, army.City.Emperor.Gender) +
                attString + "\n</Attacker>";

            defString = "";
            String defGeneralString = "";
            // Defender items use the same layout as the attacker's, but with ExpAdd fixed at 0.
            foreach (ArmyGeneralLeadInfo info in targetArmy.GeneralLeadList.Values)
            {
                foreach (String defKey in deHash.Keys)
                {
                    if (defKey == info.General.Name)
                    {
                        defGeneralString += string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                                                            info.General.Name, 
                                                            FengShenNetwork.Instance.ConvertXmlSpecialChar(info.General.ShowName),
                                                            info.ExpectLeadSoldier.SoldierID, info.ExpectLeadSoldier.Name,
                                                            info.Num + info.LossNum, info.LossNum, info.InjuredRate, info.InjuredNum, info.Num,
                                                            0,
                                                            info.General.Level, info.General.Icon, info.OrderID, info.General.Gender);
                        break;
                    }
                }
            }

            defGeneralString = "\n<General>" + defGeneralString + "\n</General>";

            defString = string.Format("\n<Defencer Result=\"{0}\">", targetArmy.FightResult) +
                defGeneralString + "\n</Defencer>";

            String captiveString = "";
            if (CaptiveGeneralShowNameList.Count > 0)
            {
                foreach (GeneralInfo info in CaptiveGeneralShowNameList)
                {
                    captiveString += string.Format("\n<CaptivedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                                                        info.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(info.ShowName),
                                                        info.Level, info.Icon, info.Gender);
                }
            }

            // Deserters are listed as FleedGeneral elements, with the show name XML-escaped.
            String fleedString = "";
            if (FallDownGeneralShowNameList.Count > 0)
            {
                foreach (GeneralInfo info in FallDownGeneralShowNameList)
                {
                    fleedString += string.Format("\n<FleedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                                                        info.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(info.ShowName),
                                                        info.Level, info.Icon, info.Gender);
                }
            }

            String fallDownGoodsString = "";
            if (realFallDownGoods != null && realFallDownGoods.Count > 0)
            {
                foreach (PlayerBagGoodsInfo info in realFallDownGoods)
                {
                    fallDownGoodsString += string.Format("\n<Item GoodsID=\"{0}\" GoodsName=\"{1}\" Num=\"{2}\"/>", 
                        info.GoodsID, info.Goods.GoodsName, info.Num);
                }

                fallDownGoodsString = "\n<FallDownGoods>" + fallDownGoodsString + "\n</FallDownGoods>";
            }

            // Report order is transcript, attacker, defender, captives, then deserters, followed
            // by goods and the Result element.
            report += attString + defString + captiveString + fleedString;
            if (army.FightResult == (int)EnumFightResult.attackerSuccessfully)
            {
                report += fallDownGoodsString;
                // Result Value is 1 for an attacker win and 2 for every other outcome. Each text
                // gets the limit-state suffix.
                report += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("341") + GetLimitReportInfo(state) + "</Result>";
            }
            else
            {
                report += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("342") + GetLimitReportInfo(state) + "</Result>";
            }
            
            report = "<ChanllengeReport>" + report + "\n</ChanllengeReport>";

            // The target field formats the mountain's FloorID and the residence floor with the
            // configured floor format string.
            ReportTable.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("343"), army.City.CityName,
                army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(), mountain.describe + string.Format(ConfigInfo.Instance.ElflandFloorLevelFmtStrInReport, mountain.FloorID, exploreInfo.ResidenceFloor), 
                army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), report);
            #endregion

            //客户端线程会取数据
            if (army.FightResult == (int)EnumFightResult.attackerSuccessfully)
            {
                // After a win, an online player is sent the mountain, the current floor with the
                // explored floor, and the remaining explore count.
                PlayerInfo player = PlayerManager.Instance.GetPlayer(army.City.Emperor.UserID);
                if (null != player)
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, FengShenProtocolServer.ArmyCallback.SendCallback.OnRequestVisitBuZhouMountainOK(
                    army.ArmyID, FengShenNetwork.Instance.ConvertBuZhouMountainInfo(mountain), FengShenNetwork.Instance.ConvertBuZhouMountainFloorInfo(mountain.GetFloor(exploreInfo.ResidenceFloor), exploreInfo.ExploredFloor), exploreInfo.leaveExploreCnt, 1));
            }

            foreach (GeneralInfo info in CaptiveGeneralShowNameList)
            {
                info.LeadSoldier = null;
            }

            #endregion

            #region 计数
            //本层搜荒胜利重置失败计数
            if (army.FightResult != (int)EnumFightResult.attackerSuccessfully)
            {
                army.City.Emperor.bzmBattleCount = 0;
            }
            #endregion

            #region 继续搜索 ****
            // Continues the explore. The same army is reset to fight again with attack type and
            // order 1, with targetArmy_1 as its adversary and every general set to Fight.
            if (army.FightResult == (int)EnumFightResult.attackerSuccessfully)
            {
                army.WorkStartTime = now;
                army.LastStatus = army.Status;
                army.WorkStartTime = now;
                army.IsInBuZhouMountainManager = true;
                #region 战斗
                army.WorkEndTime = Convert.ToDateTime("1900-01-01");
                army.FightResult = (int)EnumFightResult.none;
                army.FigthType = (int)EnumFigthType.attack;
                army.FightOrder = 1;
                army.LastStatus = EnumArmyStatus.PayMoneyCultivateField;
                army.AdverseArmy = targetArmy_1;
                army.Task = EnumArmyTask.Explore;

                foreach (ArmyGeneralLeadInfo info in army.GeneralLeadList.Values)
                {
                    info.General.State = EnumGeneralStatus.Fight;
                }

                //修改对手参数 然后进行战斗
                targetArmy_1.FigthType = (int)EnumFigthType.defend;
                targetArmy_1.AdverseArmy = army;
                targetArmy_1.FightOrder = 1;
                targetArmy_1.LastStatus = army.Status;
                targetArmy_1.Status = EnumArmyStatus.Fight;
                targetArmy_1.WorkStartTime = targetArmy_1.WorkStartTime;
                foreach (ArmyGeneralLeadInfo info in targetArmy_1.GeneralLeadList.Values)
                {
                    info.General.State = EnumGeneralStatus.Fight;
                }

                    // 开始战斗前清除一些数据，并同步客户端显示
                    InitArmyBeforeFight(army);
                    InitArmyBeforeFight(targetArmy_1);

                //保证战役唯一性
                String sGuid = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                // The new ArmyID is the user ID joined to a timestamp down to milliseconds. The
                // opponent's ID joins its map X and Y to the same timestamp.
                if (army.City != null && army.City.Emperor != null)
                {
                    army.ArmyID = army.City.Emperor.UserID + "_" + sGuid;
                }
                else
                {
                    // Random.Next(1, 10) excludes 10, so the appended digit is 1 through 9.
                    int val = rd.Next(1, 10);
                    army.ArmyID = army.ArmyID + val;
                }
                targetArmy_1.ArmyID = targetArmy_1.MapPos.X.ToString() + targetArmy_1.MapPos.Y.ToString() + sGuid;
                army.IsInBuZhouMountainManager = true;
                // 执行"本层完成"动作放到修改ArmyID之后，传入串联项进数据库
                ArmyManager.Instance.AddArmy(army);
                // Residence is the status stored by the save queued next. Status is set to Fight
                // only afterwards, for the client message.
                army.Status = EnumArmyStatus.Residence;
                
                // 保存选择本层挑战数据
                dbList = new ArrayList();
                // SaveArmyInfoAsyncDeal fills a new batch for the re-registered army, and the
                // batch is pushed right away.
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(dbList, army, this.OnSaveArmyChallengeFightFinish, new object[2] { army, targetArmy_1 });
                DbAccessPool.MainDbAccess.Push(dbList);

                //客户端显示用
                army.Status = EnumArmyStatus.Fight;
                ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                // 发起战斗请求
                FightManager.Instance.InitFight(army.City.Emperor.UserID, army, 0, targetArmy_1);
                #endregion
            }
            #endregion
        }
    }
}
