/*
 * Settles a finished challenge fight at an elfland between an attacking army and the defending
 * army at the target position. It snapshots both sides' general experience, then applies the
 * outcome to the attacker in order: injuries, surviving troops, experience shares, devotion loss
 * and desertion, strength and equipment wear, reputation, and the army's next status. Next it
 * settles the defender: defender generals may be captured. On a victory it rolls item drops and
 * strips loot items that no quest needs. It then batches the database saves, grants the goods and
 * sends chat broadcasts. Finally it appends sections to the fight report XML and stores it. The
 * lists of captured and fled generals, limitState and goods carry results from the early steps to
 * the saves and reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
using System.Net.Sockets;
using System.Text;
using System.Runtime.InteropServices;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        #region 精灵地穿指类型战役战斗结束后的处理
        //精灵地穿针类型战役战斗结束后的处理
        public void ArmyChallengeFightOver(ArmyInfo army, ArmyInfo targetArmy, string fightReport)
        {
            // The elfland is found by the defender's map position, and the exploration record by
            // the attacker emperor's elfland ID; neither result is checked for null before it is
            // used.
            ElflandInfo elflandInfo = ElflandManager.Instance.GetElflandInfo(targetArmy.MapPos);
            ElflandExploreInfo residenceInfo = army.City.Emperor.GetElflandExplore(elflandInfo.ElflandID);

            ArrayList captivedGeneralList = new ArrayList();
            ArrayList fleeGeneralList = new ArrayList();
            int getReputation = 0;

            // The shared random generator drives the capture rolls and item drops; the single now
            // value stamps every time field written in this method.
            Random rdm = FengShenNetwork.Instance._rdm;
            DateTime now = FengShenNetwork.Instance.GetTime(0);
            residenceInfo.LastExploreTime = now;

            // Holds each attacker general's experience before the fight, keyed by Name, so the
            // report can show ExpAdd as a difference after experience is added below;
            // Hashtable.Add throws if two generals share a Name.
            Hashtable exGenPreList = new Hashtable();
            foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
            {
                exGenPreList.Add(genLeadInfo.General.Name, genLeadInfo.General.CurrExp);
            }

            // The defender snapshot serves only to match names when the report rows are built,
            // because defender rows always report ExpAdd as 0.
            Hashtable tExGenPreList = new Hashtable();
            foreach (ArmyGeneralLeadInfo tgenLeadInfo in targetArmy.GeneralLeadList.Values)
            {
                tExGenPreList.Add(tgenLeadInfo.General.Name, tgenLeadInfo.General.CurrExp);
            }

            SvLogger.Debug("ArmyChallengeFight Over : ArmyID = {0}, EmperorName = {1}, CityID = {2}, ElflandID = {3}, ElflandName = {4}, FloorID = {5}, TargetArmyID = {6}, Result = {7}.",
                army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, elflandInfo.ElflandID, elflandInfo.ElflandName, residenceInfo.ResidenceFloor, targetArmy.ArmyID, army.FightResult);

            //增加战斗拼接信息
            string reportIntro = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" FloorID=\"{6}\" Task=\"{7}\"/>",
                FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.MapPos.X, army.MapPos.Y, elflandInfo.ElflandName, army.TargetPos.X, army.TargetPos.Y, residenceInfo.ResidenceFloor, (int)(army.Task));
            // The incoming report is wrapped in FightReport after the Intro element; later
            // sections are appended after it, and the whole is wrapped in ChanllengeReport near
            // the end.
            fightReport = reportIntro + "\n<FightReport>\n" + fightReport + "\n</FightReport>";

            int expectTotalNum = 0;
            foreach (ArmyGeneralLeadInfo genLead in army.GeneralLeadList.Values)
            {
                if (genLead.General != null && genLead.General.LeadSoldier != null)
                    expectTotalNum += genLead.General.LeadSoldierNum * genLead.General.LeadSoldier.Population;
            }

            // The defender's strength is computed the same way; the victory reputation formula
            // compares it with the attacker's.
            int expectTotalTGenNum = 0;
            foreach (ArmyGeneralLeadInfo genLead in targetArmy.GeneralLeadList.Values)
            {
                if (genLead.General != null && genLead.General.LeadSoldier != null)
                    expectTotalTGenNum += genLead.General.LeadSoldierNum * genLead.General.LeadSoldier.Population;
            }

            army.WorkEndTime = now;
            int limitState = 0;

            if (army.City.Emperor != null)
            {
                long Reputation = 0;
                // limitState is used below with values 0, 1 and 2. A value of 1 or 2 routes
                // reputation through GetLimitDealNum, 2 blocks captures, and any nonzero value
                // removes the VIP capture bonus and all item drops.
                limitState = GetLimitState(army.City.Emperor);
            }
            // The injury percentage is the configured base plus a battlefield effect, truncated to
            // int: a base of 30 plus an effect of 10 gives 40.
            int injureRate = (int)ConfigInfo.Instance.ArmyInjureRate
                + (int)(army.City.Emperor.GetCumulateEffect_BattleField(3, 100d));

            //计算受伤比例
            foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
            {
                genLeadInfo.InjuredRate = injureRate;
                // Integer division truncates the result: with 57 losses at 40 percent, 57*40/100 =
                // 22 soldiers count as injured.
                genLeadInfo.InjuredNum = genLeadInfo.LossNum * genLeadInfo.InjuredRate / 100;

                if (genLeadInfo.General.LeadSoldier != null)
                {
                    // Injured soldiers are credited to the city's holding record for that soldier
                    // type. If the city has no record yet, a zero-count record is created and
                    // registered first so the count has a place to go.
                    CitySoldierInfo holdedSoldierItem = army.City.GetHoldedSoldier(genLeadInfo.General.LeadSoldier.SoldierID);
                    if (holdedSoldierItem == null)
                    {
                        holdedSoldierItem = new CitySoldierInfo();
                        holdedSoldierItem.SoldierItem = genLeadInfo.General.LeadSoldier;
                        holdedSoldierItem.City = army.City;
                        holdedSoldierItem.Num = 0;
                        holdedSoldierItem.InjuredNum = 0;
                        holdedSoldierItem.FleeNum = 0;
                        army.City.AddHoldedSoldier(holdedSoldierItem);
                    }
                    holdedSoldierItem.InjuredNum += genLeadInfo.InjuredNum;
                }
            }

            bool existSurplusNum = false;
            // Each general now leads only its surviving Num. A general left with no soldiers gets
            // its strength-save time stamped here.
            foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
            {
                genLeadInfo.General.LeadSoldierNum = genLeadInfo.Num;
                if (genLeadInfo.General.LeadSoldierNum == 0)
                {
                    genLeadInfo.General.CurrStrength = genLeadInfo.General.CurrStrength;
                    genLeadInfo.General.LastSaveCurrTime = now;
                }
                else
                    existSurplusNum = true;
            }

            long totalAttGetExp = 0;

            //总等级
            int totalAttGenLvl = 0;

            //总击杀数
            int totalKillNum = 0;

            // A nonzero value of this battlefield effect sets the flag that, together with the
            // value itself, changes how CalcKillSoldierExp prices each kill.
            double odd = army.City.Emperor.GetCumulateEffect_BattleField(5, 100d);
            bool FightEndCalcExp = false;
            if (odd != 0) { FightEndCalcExp = true; }

            foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
            {
                // Experience is later split in proportion to the square of each general's level,
                // so this total is the sum of those squares.
                if (genLeadInfo.General != null) totalAttGenLvl += genLeadInfo.General.Level * genLeadInfo.General.Level;

                // KillList maps a soldier ID to the number killed; unknown soldier IDs are
                // skipped. The kill count is weighted by population, so 10 kills of a population-3
                // type add 30.
                foreach (DictionaryEntry de in genLeadInfo.KillList)
                {
                    int soldierID = (int)de.Key;
                    int num = (int)de.Value;
                    SoldierInfo soldierInfo = SoldierInfoManager.Instance.GetItem(soldierID);
                    if (soldierInfo != null)
                    {
                        totalAttGetExp += CalcKillSoldierExp(soldierInfo, num, true, FightEndCalcExp, odd, army.City.Emperor);
                        totalKillNum += soldierInfo.Population * num;
                    }
                }
                //如果攻打地穿失败则减少忠诚
                if (army.FightResult == (int)EnumArmyFightResult.Fail && genLeadInfo.General.Devotion > 0)
                    if(!genLeadInfo.General.Name.StartsWith("_"))
                        genLeadInfo.General.Devotion -= 1;
            }
            SvLogger.Debug("ChallengeAttArmyGeneral ExpAllot Begin : totalAttGetExp = {0}, totalAttGenLvl = {1}.", totalAttGetExp, totalAttGenLvl);
            foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
            {
                if (genLeadInfo.General != null)
                {
                    // Each general's share is total × level² / sum of level², multiplied in long
                    // before dividing. With 1000 experience and levels 10 and 20, the weights are
                    // 100 and 400 out of 500, so the shares are 200 and 800. TopExp may then lower
                    // the share, and NoSave zeroes it.
                    int exp = (int)(totalAttGetExp * genLeadInfo.General.Level * genLeadInfo.General.Level / totalAttGenLvl);
                    exp = genLeadInfo.General.TopExp(exp);
                    if (ConfigInfo.Instance.NoSave)
                    {
                        exp = 0;
                    }
                    SvLogger.Debug("ChallengeAttArmyGeneral ExpAllot Step : General = {0}, ShowName = {1}, Level = {2}, BeforeCurrExp = {3}, addExp = {4}.",
                        genLeadInfo.General.Name, genLeadInfo.General.ShowName, genLeadInfo.General.Level, genLeadInfo.General.CurrExp, exp);
                    genLeadInfo.General.CurrExp = genLeadInfo.General.CurrExp + exp;
                }
            }
            SvLogger.Debug("ChallengeAttArmyGeneral ExpAllot End.");

            //走出战弄胜利或者打和
            if (army.FightResult == (int)EnumArmyFightResult.Victory || army.FightResult == (int)EnumArmyFightResult.Draw)
            {
                // After a victory or draw the generals stay in the field state, because the army
                // either remains at the elfland or marches home.
                foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
                    genLeadInfo.General.State = EnumGeneralStatus.Warpath;
            }
            else if (army.FightResult == (int)EnumArmyFightResult.Fail)
            {
                //获取出走武弄的东东，
                ArrayList fleeList = new ArrayList();
                // On a defeat, generals with Devotion 0 leave: each is removed from the city and
                // set to None, and is recorded both for the message below and for the saves and
                // report later. Every other general not Captive or None becomes Idle.
                foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
                {
                    //进行出走概率的判断////在计算完经验之后计算出走概率
                    if (genLeadInfo.General.Devotion == 0)
                    {
                        fleeList.Add(genLeadInfo.General);
                        fleeGeneralList.Add(genLeadInfo.General);
                        army.City.RemoveGeneral(genLeadInfo.General, false);
                        genLeadInfo.General.State = EnumGeneralStatus.None;
                        SvLogger.Debug("GeneralFleed After ChanllengeFight : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                            army.City.Emperor.UserID, army.City.CityID, genLeadInfo.General.Name, genLeadInfo.General.ShowName);

                    }
                    if (genLeadInfo.General.State != EnumGeneralStatus.Captive && genLeadInfo.General.State != EnumGeneralStatus.None)
                        genLeadInfo.General.State = EnumGeneralStatus.Idle;
                }

                //发送xml到报表并且通知玩家
                if (fleeList.Count > 0)
                {
                    // Only non-NPC emperors receive the disaster report that names the generals
                    // who left.
                    if (!army.City.Emperor.IsNPC)
                    {
                        string reportDisasterIntro = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\"/>",
                                                     army.City.CityName, army.City.Position.X, army.City.Position.Y, army.City.CityName, army.City.Position.X, army.City.Position.Y);
                        string message = "";
                        int jd = 0;
                        // Names are joined with "、" between them and nothing after the last one.
                        foreach (GeneralInfo gen in fleeList)
                        {
                            jd++;
                            if (jd == fleeList.Count)
                            {
                                message += gen.ShowName;
                            }
                            else
                                message += gen.ShowName + "、";
                        }
                        reportDisasterIntro += string.Format(StringConfig.Instance.GetString("10001"), message);
                        reportDisasterIntro = "\n<Message>" + reportDisasterIntro + "</Message>";

                        reportDisasterIntro = "<DisasterReport>" + reportDisasterIntro + "</DisasterReport>";
                        Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, ((int)EnumReportType.Disaster).ToString(), StringConfig.Instance.GetString("137"), army.City.CityName,
                            army.City.Position.X.ToString() + "," + army.City.Position.Y.ToString(), "", "", reportDisasterIntro);
                    }
                }
            }
            // Strength loss is 3 percent of Strength after a draw or victory and 20 percent after
            // a defeat, truncated. If the result would not stay positive, strength is set to 1.
            // With Strength 500 and CurrStrength 80, a defeat costs 100 and leaves 1, while a
            // victory costs 15 and leaves 65.
            foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
            {
                switch (army.FightResult)
                {
                    case (int)EnumArmyFightResult.Draw://平局
                        if ((genLeadInfo.General.CurrStrength - (int)(genLeadInfo.General.Strength * 0.03)) > 0)
                        {
                            genLeadInfo.General.CurrStrength -= (int)(genLeadInfo.General.Strength * 0.03);
                        }
                        else
                        {
                            genLeadInfo.General.CurrStrength = 1;
                        }
                        break;
                    case (int)EnumArmyFightResult.Fail:
                        if ((genLeadInfo.General.CurrStrength - (int)(genLeadInfo.General.Strength * 0.2)) > 0)
                        {
                            genLeadInfo.General.CurrStrength -= (int)(genLeadInfo.General.Strength * 0.2);
                        }
                        else
                        {
                            genLeadInfo.General.CurrStrength = 1;
                        }
                        break;
                    case (int)EnumArmyFightResult.Victory:
                        if ((genLeadInfo.General.CurrStrength - (int)(genLeadInfo.General.Strength * 0.03)) > 0)
                        {
                            genLeadInfo.General.CurrStrength -= (int)(genLeadInfo.General.Strength * 0.03);
                        }
                        else
                        {
                            genLeadInfo.General.CurrStrength = 1;
                        }
                        break;
                }
                genLeadInfo.General.CurrStrength = genLeadInfo.General.CurrStrength;
                genLeadInfo.General.CurrEnergy = genLeadInfo.General.CurrEnergy;
                // The strength-save time is stamped with the same now so later regeneration counts
                // from the end of the fight.
                genLeadInfo.General.LastSaveCurrTime = now;

                if (genLeadInfo.General.EquipList != null)
                {
                    foreach (DictionaryEntry de in genLeadInfo.General.EquipList)
                    {
                        GeneralEquipInfo equip = (GeneralEquipInfo)de.Value;
                        // Endurance falls by 5 per item after a defeat and by 1 otherwise, and is
                        // floored at 0.
                        equip.Endure -= army.FightResult == (int)EnumArmyFightResult.Fail ? 5 : 1;  //失利的时候扣除5，其余扣除1
                        if (equip.Endure < 0) equip.Endure = 0;
                    }
                }
            }

            //增加声望
            getReputation = (int)(totalKillNum * (army.FightResult == (int)EnumArmyFightResult.Victory ? 1.0d * Math.Min((double)expectTotalTGenNum / (double)expectTotalNum, 1.0d) : army.FightResult == (int)EnumArmyFightResult.Fail ? 0.25d : 0.0d));// 根据胜负获取声望 
            if (army.City.Emperor != null)
            {
                long Reputation = 0;
                // In limit states 1 and 2 the gained reputation is replaced by the value
                // GetLimitDealNum returns for that state.
                if (limitState == 1 || limitState == 2) // 判断玩家当前 声望上限状态；
                {
                    Reputation = GetLimitDealNum(limitState, getReputation );// 获得限制情况下的声望处理；
                    getReputation = (int)Reputation;
                }
            }
            army.City.Emperor.Reputation = army.City.Emperor.Reputation + getReputation;
            // The total is clamped so reputation never goes below zero.
            if (army.City.Emperor.Reputation < 0) army.City.Emperor.Reputation = 0;

            //处理结果
            if (army.FightResult == (int)EnumArmyFightResult.Victory)
            {
                // ExploredFloor only rises to the floor just won and never drops. The army then
                // stays at the elfland in the Residence status.
                if (residenceInfo.ExploredFloor < residenceInfo.ResidenceFloor)
                    residenceInfo.ExploredFloor = residenceInfo.ResidenceFloor;

                army.Status = EnumArmyStatus.Residence;
            }
            else if (army.FightResult == (int)EnumArmyFightResult.Draw)
            {
                // After a draw the army marches back, with travel time recomputed from now using
                // the speed toward the target position.
                army.Status = EnumArmyStatus.Return;
                army.TaskStartTime = now;
                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
            }
            else if (army.FightResult == (int)EnumArmyFightResult.Fail)
                army.Status = EnumArmyStatus.Disband;

            // A defeat dismisses the army immediately, a draw starts the return timer, and a
            // victory does neither.
            if (army.Status == EnumArmyStatus.Disband)
                ArmyManager.Instance.DismissCityArmy(army);
            else if (army.Status == EnumArmyStatus.Return)
                AddArmyReturnTimer(army, false);

            //战役失利玩家被打死俘虏武将
            targetArmy.WorkEndTime = now;

            // Defender generals lose all their troops whatever the outcome.
            foreach (ArmyGeneralLeadInfo genLeadInfo in targetArmy.GeneralLeadList.Values)
            {
                genLeadInfo.General.LeadSoldierNum = 0;
            }
            // If the defender drew or won, its generals are removed as Yield and none of them can
            // be captured.
            if (targetArmy.FightResult == (int)EnumArmyFightResult.Draw || targetArmy.FightResult == (int)EnumArmyFightResult.Victory)
            {
                foreach (ArmyGeneralLeadInfo genLeadInfo in targetArmy.GeneralLeadList.Values)
                {
                    genLeadInfo.General.State = EnumGeneralStatus.Yield;
                    GeneralManager.Instance.RemoveGeneral(genLeadInfo.General, false);
                }
            }
            else
            {
                foreach (ArmyGeneralLeadInfo genLeadInfo in targetArmy.GeneralLeadList.Values)
                {
                    // A capture is attempted for a defender general only when its Devotion is
                    // below 30, the attacker has a city, and limitState is not 2.
                    bool captived = false;// 是否从地穿点中被抓在标志；

                    //判断忠诚度小于30 并且 城市不为空 并且未达声望上限；
                    if (genLeadInfo.General.Devotion < 30 && army.City != null && limitState !=2)
                    {
                        // The roll is 1 to 100. In limit state 0, VIP and PvP bonuses scale it
                        // down, making capture likelier: a roll of 60 with a bonus of 20 becomes
                        // 6000/120 = 50. The general is captured when the roll is below
                        // GetCaptiveRate.
                        int captiveRdmVal = rdm.Next(1, 101);
                        if (army.City.Emperor != null && limitState == 0)
                        {
                            //获取玩家在Vip上的随机加成（减项数大）
                            int vipAddon = 0;
                            vipAddon = army.City.Emperor.GetCumulateEffect_VipAdd(2, 2);

                            vipAddon += army.City.Emperor.GetCumulateEffect_VipAdd(4, 4);
                            vipAddon = vipAddon + army.City.Emperor.GetCumulateEffect_PVPAdd(0);

                            captiveRdmVal = captiveRdmVal * 100 / (100 + vipAddon);
                        }
                        if (captiveRdmVal < GetCaptiveRate(genLeadInfo.General, targetArmy, army))
                        {
                            // No capture happens if the attacking emperor already holds this
                            // general.
                            if (!GeneralManager.Instance.CheckEmperorHoldGeneral(army.City.Emperor, genLeadInfo.General))
                            {
                                //获取武将的详细信息
                                OnlyFamousGenaralInfo onlyGeneral = GeneralManager.Instance.GetOnlyGeneralItem(genLeadInfo.General.ShowName);
                                //判断一下，如果为唯一放武将则俘虏
                                if (onlyGeneral != null && targetArmy.City == null)
                                {
                                    if (GeneralManager.Instance.GetOnlyGeneralItem(genLeadInfo.General.ShowName) != null
                                        && onlyGeneral.IsCaptive == 0)
                                    {
                                        // The captured general leaves the global registry, becomes
                                        // Captive and joins the attacker's city, and is listed for
                                        // the save, rumor and report steps.
                                        captived = true;

                                        //捉到的武将添加到未被招募武将的表中
                                        captivedGeneralList.Add(genLeadInfo.General);

                                        //移除武将
                                        GeneralManager.Instance.RemoveGeneral(genLeadInfo.General, true);
                                        genLeadInfo.General.State = EnumGeneralStatus.Captive;

                                        //添加新武将到攻击方那里
                                        army.City.AddGeneral(genLeadInfo.General);

                                        SvLogger.Debug("GeneralCaptived After RobFight : FromUserID = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                            targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0, targetArmy.City != null ? targetArmy.City.CityID : 0,
                                            army.City.Emperor.UserID, army.City.CityID, genLeadInfo.General.Name, genLeadInfo.General.ShowName, captiveRdmVal, genLeadInfo.General.CaptiveRate);

                                        //目标唯一武将也一起走;开始倒计时
                                        OnlyFamousGenaralInfo fgi = GeneralManager.Instance.GetOnlyGeneralItem(genLeadInfo.General.ShowName);
                                        // The unique record is marked captive and refreshing in
                                        // memory, and its own database update is pushed at once,
                                        // apart from the batch below; its callback only logs a
                                        // failure.
                                        fgi.IsRefresh = 1;
                                        fgi.IsCaptive = 1;
                                        GeneralManager.Instance.SetOnlyGeneralItem(fgi);
                                        //处理唯一武将的数据
                                        string confString = String.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", fgi.IsCaptive, (fgi.FamGeneral.Name ?? "").Replace("'", "''"));
                                        DbAccessItem dai = new DbAccessItem(confString, delegate(DbAccessItem ldbi)
                                        {
                                            if (ldbi.Result.ErrCode != (int)EnumErrorCode.ERR_OK)
                                            {
                                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.", ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                                            }
                                        }, null, true);
                                        DbAccessPool.MainDbAccess.Push(dai);
                                    }
                                }
                                else
                                {
                                    // Here the general is removed from the defender's city if the
                                    // defender has one, and from the global registry otherwise.
                                    captived = true;

                                    //添加武将到未被招募武将的表中
                                    captivedGeneralList.Add(genLeadInfo.General);

                                    //从原城池武将表中删除武将
                                    if (targetArmy.City != null)
                                        targetArmy.City.RemoveGeneral(genLeadInfo.General, true);
                                    else
                                        GeneralManager.Instance.RemoveGeneral(genLeadInfo.General, true);
                                    genLeadInfo.General.State = EnumGeneralStatus.Captive;

                                    army.City.AddGeneral(genLeadInfo.General);

                                    SvLogger.Debug("GeneralCaptived After RobFight : FromUserID = {0}, FromCityID = {1}, ToUserID = {2}, ToCityID = {3}, GeneralName = {4}, ShowName = {5}, CaptiveRdmVal = {6}, GeneralCaptiveRate = {7}.",
                                        targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0, targetArmy.City != null ? targetArmy.City.CityID : 0,
                                        army.City.Emperor.UserID, army.City.CityID, genLeadInfo.General.Name, genLeadInfo.General.ShowName, captiveRdmVal, genLeadInfo.General.CaptiveRate);
                                }
                            }
                        }
                    }
                    // Defender generals that were neither captured nor already None become Idle
                    // and are removed from the global registry.
                    if (genLeadInfo.General.State != EnumGeneralStatus.Captive && genLeadInfo.General.State != EnumGeneralStatus.None)
                    {
                        genLeadInfo.General.State = EnumGeneralStatus.Idle;
                        GeneralManager.Instance.RemoveGeneral(genLeadInfo.General, false);
                    }
                }
            }
            // The defender army is always disbanded, whatever the result.
            targetArmy.Status = EnumArmyStatus.Disband;

            // Accumulates item ID to count across all drop sources; counts for the same ID are
            // summed.
            Dictionary<int, int> goods = new Dictionary<int, int>();
            //挑战私有的自己地穿不掉落道具
            if (army.FightResult == (int)EnumArmyFightResult.Victory && limitState == 0)
            {
                bool isSpecial = false;
                int templateRate = 0;
                // The special flag is set on Saturday, Sunday and Monday by server time, and
                // selects a different normal drop table.
                if (now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday)
                {
                    isSpecial = true;
                }
                else if (now.DayOfWeek == DayOfWeek.Monday)
                {
                    isSpecial = true;
                }

                ElflandFightGetGoodsCfgInfo goodsCfgInfoNormal = ElflandFightGetGoodsCfgInfoManager.Instance.GetNormalItem(elflandInfo.ElflandLevel, residenceInfo.ResidenceFloor, isSpecial);
                if (goodsCfgInfoNormal != null)
                {
                    Dictionary<int, int> tempDictionary = goodsCfgInfoNormal.FallDown(rdm);
                    foreach (KeyValuePair<int, int> _tempPone in tempDictionary)
                    {
                        if (goods.ContainsKey(_tempPone.Key))
                        {
                            goods[_tempPone.Key] += _tempPone.Value;
                        }
                        else
                            goods.Add(_tempPone.Key, _tempPone.Value);
                    }
                }
                //战胜后 判断是否有对应的活动可以掉落道具
                List<int> fightGetGoodsType = FightGetGoodsTimeCfgInfoManager.Instance.GetCfgClass(now);
                if (fightGetGoodsType != null && fightGetGoodsType.Count > 0)
                {
                    foreach (int id in fightGetGoodsType)
                    {
                        ElflandFightGetGoodsCfgInfo goodsCfgInfo = ElflandFightGetGoodsCfgInfoManager.Instance.GetSpecialItem(id, elflandInfo.ElflandLevel, residenceInfo.ResidenceFloor);
                        if (goodsCfgInfo != null)
                        {
                            Dictionary<int, int> tempDictionary = goodsCfgInfo.FallDown(rdm);
                            foreach (KeyValuePair<int, int> _temp in tempDictionary)
                            {
                                if (goods.ContainsKey(_temp.Key))
                                {
                                    goods[_temp.Key] += _temp.Value;
                                }
                                else
                                    goods.Add(_temp.Key, _temp.Value);
                            }
                        }
                    }
                }
                //Vip 掉落道具概率加成
                bool isFire = false;
                if (army.City != null && army.City.Emperor != null)
                {
                    // When the VIP check fires, the special table with ID 999 is rolled once, or
                    // twice if the emperor has a nonzero PvP effect of type 1.
                    isFire = VipFallDownGoodsJiLv(army.City.Emperor.Vip());
                }
                if (army.City != null && army.City.Emperor != null && isFire == true)
                {
                    //vip掉落道具次数+1
                    int pvpAdd = army.City.Emperor.GetCumulateEffect_PVPAdd(1);

                    int isNotVipAdd = pvpAdd == 0 ? 1 : 2;
                    for (int i = 0; i < isNotVipAdd; i++)
                    {
                        //获取加成道具数量
                        ElflandFightGetGoodsCfgInfo goodsCfg = ElflandFightGetGoodsCfgInfoManager.Instance.GetSpecialItem(999, elflandInfo.ElflandLevel, residenceInfo.ResidenceFloor);
                        if (goodsCfg != null)
                        {
                            Dictionary<int, int> tempDictionary = goodsCfg.FallDown(rdm);
                            foreach (KeyValuePair<int, int> _temp in tempDictionary)
                            {
                                if (goods.ContainsKey(_temp.Key))
                                {
                                    goods[_temp.Key] += _temp.Value;
                                }
                                else
                                    goods.Add(_temp.Key, _temp.Value);
                            }
                        }
                    }
                }
            }

            //玩家有任务关联 你采集的资源是任务需求物品
            if (goods.Count > 0)
            {
                int[] lootableList=null;
                try
                {
                    // Any exception from the quest lookup is swallowed. A null list becomes {0},
                    // so without quest data every Loot-class item is dropped, while items of other
                    // classes are kept.
                    lootableList = Singleton<QuestTable>.Instance.GetLootableList(army.City.Emperor.UserID);
                }
                catch
                { }
                if (lootableList == null)
                    lootableList = new int[] { 0 };
                //非任务需求的战利品不发放
                ArrayList totalGoodsNoQuest = new ArrayList();
                foreach (KeyValuePair<int, int> _temp in goods)
                {
                    GoodsInfo good = GoodsManager.Instance.GetGoods(_temp.Key);
                    if (good != null && good.GoodsClass == EnumGoodsClass.Loot &&
                        Array.IndexOf(lootableList, good.GoodsID)<0)
                        totalGoodsNoQuest.Add(_temp.Key);
                }
                foreach (int _temp2 in totalGoodsNoQuest)
                {
                    goods.Remove(_temp2);
                }
            }

            army.City.Emperor.RegularityCalc(army.City, now);
            //保存数据处理
            ArrayList dtList = new ArrayList();

            // A surviving army is saved; a disbanded army's row is removed, with its generals
            // going back as Idle.
            if (army.Status != EnumArmyStatus.Disband)
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(dtList, army, OnSaveArmyChallengeFightFinish, new object[] { army, targetArmy }, true);
            else
            {
                //删除军队
                DbAccessItem dai = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(army, EnumGeneralStatus.Idle, null, OnSaveArmyChallengeFightFinish, new object[] { army, targetArmy }, true);
                dtList.Add(dai);
            }

            //保存武将士兵战损
            ArrayList holdedSoldierList = new ArrayList();
            if (army.City.HoldedSoldierList != null)
            {
                foreach (CitySoldierInfo _temo in army.City.HoldedSoldierList.Values)
                {
                    holdedSoldierList.Add(_temo);
                }
            }

            ArrayList generalList = new ArrayList();
            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
                {
                    generalList.Add(genLeadInfo.General);
                }
            }

            DbAccessItem dsai = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(army.City, holdedSoldierList, generalList, OnSaveArmyChallengeFightFinish, new object[] { army, targetArmy }, true);
            dtList.Add(dsai);

            DbAccessItem dagei = DbAccessItemGen.Instance.GenSaveArmyGeneralExpAndDevotionItem(army.City, army.GeneralLeadList, Convert.ToDateTime("1900-01-01"), OnSaveArmyChallengeFightFinish, new object[] { army, targetArmy }, true);
            dtList.Add(dagei);

            foreach (ArmyGeneralLeadInfo _temp in army.GeneralLeadList.Values)
            {
                // Each general is saved from a DbSaveClone, so the queued item works on a copy
                // taken at this moment.
                DbAccessItem dagei2 = DbAccessItemGen.Instance.GenSaveArmyGeneralEquipEndureItem(army.City, _temp.General.DbSaveClone(), OnSaveArmyChallengeFightFinish, new object[] { army, targetArmy, _temp }, true);
                dtList.Add(dagei2);
            }

            //出走武将
            if (fleeGeneralList.Count > 0 && army.FightResult == (int)EnumArmyFightResult.Fail)
            {
                foreach (GeneralInfo gen in fleeGeneralList)
                {
                    //若为唯一 武将 则 申请解雇
                    OnlyFamousGenaralInfo fgi = GeneralManager.Instance.GetOnlyGeneralItem(gen.ShowName);
                    if (fgi != null )
                    {
                        fgi.IsCaptive = 0;
                        fgi.IsRefresh = 0;
                        string confString = String.Format("update onlygeneraliteminfo set IsCaptive = {0} where Name = '{1}' ", fgi.IsCaptive, (fgi.FamGeneral.Name ?? "").Replace("'", "''"));
                        DbAccessItem dai1 = new DbAccessItem(confString, delegate(DbAccessItem ldbi)
                        {
                            if (ldbi.Result.ErrCode != (int)EnumErrorCode.ERR_OK)
                            {
                                SvLogger.Error("AddOnlyFamousGeneralItem Fail : ErrCode = {0}, ErrMsg = {1}.", ldbi.Result.ErrCode, ldbi.Result.ErrMsg);
                            }
                        }, null, true);
                        DbAccessPool.MainDbAccess.Push(dai1);
                        SvLogger.Debug("OnRequestFireOnlyGeneral Done :Name = {0}.", fgi.FamGeneral.Name);
                    }
                    DbAccessItem dagei1 = DbAccessItemGen.Instance.GenSaveFireGeneralItem(army.City, gen.DbSaveClone(), OnSaveArmyChallengeFightFinish, new object[] { army, targetArmy, gen }, true);
                    dtList.Add(dagei1);
                }
            }

            //被抓武将
            if (captivedGeneralList.Count > 0 && targetArmy.FightResult == (int)EnumArmyFightResult.Fail)
            {
                // Each captured general gets its capture time and capture timer set before its
                // save item is queued.
                foreach (GeneralInfo gen in captivedGeneralList)
                {
                    gen.RaptiveTime = DateTime.Now;
                    gen.DeelRaptiveGeneralTimer();

                    DbAccessItem dagei1 = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(null, army.City, gen.DbSaveClone(), OnSaveArmyChallengeFightFinish, new object[] { army, targetArmy, gen }, true);
                    dtList.Add(dagei1);

                    //传闻
                    if (gen.GeneralType == 1)
                    {
                        string word = null;
                        //当前武将是否是唯一武将
                        if(GeneralManager.Instance.GetOnlyGeneralItem(gen.ShowName) != null)
                            word = string.Format(StringConfig.Instance.GetString("12007"), army.City.Emperor.EmperorName, elflandInfo.ElflandLevel, elflandInfo.ElflandName, residenceInfo.ResidenceFloor, gen.ShowName);
                        else
                            word = string.Format(StringConfig.Instance.GetString("339"), army.City.Emperor.EmperorName, elflandInfo.ElflandLevel, elflandInfo.ElflandName, residenceInfo.ResidenceFloor, gen.ShowName);
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + word));
                    }
                }
            }
            // The dagei variable is reused for the exploration save, which records the new
            // LastExploreTime and ExploredFloor.
            dagei = DbAccessItemGen.Instance.GenSaveElflandExploreInfoItem(army.City, residenceInfo, OnSaveArmyChallengeFightFinish, new object[] { army, targetArmy }, true);
            dtList.Add(dagei);

            DbAccessPool.MainDbAccess.Push(dtList);

            ArrayList changeGoodsList = new ArrayList();

            //给玩家和 NPC 增加 道具
            int goodsUserId = army.FightResult == (int)EnumArmyFightResult.Victory ? army.City.Emperor.UserID : (targetArmy.City != null ? targetArmy.City.Emperor.UserID : 0);
            if (goodsUserId > 0)
            {
                PlayerInfo player = PlayerManager.Instance.GetPlayer(goodsUserId);
                if (goods.Count > 0)
                {
                    // Builds "id=count" pairs joined by ";": {101:2, 205:1} becomes "101=2;205=1".
                    string goodsStr = "";
                    foreach (KeyValuePair<int, int> _temp in goods)
                    {
                        if (goodsStr != "") goodsStr += ";";
                        goodsStr = goodsStr + _temp.Key.ToString() + "=" + _temp.Value.ToString();
                    }

                    ErrInfo error;
                    // In NoSave mode nothing is granted, changeGoodsList stays empty, and a fresh
                    // ErrInfo takes the place of the grant result.
                    if (ConfigInfo.Instance.NoSave)
                    {
                        changeGoodsList = new ArrayList();
                        error = new ErrInfo();
                    }
                    else
                        error = PlayerInfo.ReceiptMoreBagGoods(goodsUserId, goodsStr, false, (int)EnumBagChangeReason.ElflandFightGet, out changeGoodsList);

                    // Changed bag entries are sent to the player if online. Entries flagged
                    // NeedBroad are gathered into one broadcast, each with the count rolled for
                    // that GoodsID.
                    if (error.ErrCode == ((int)EnumErrorCode.ERR_OK))
                    {
                        string broadMessage = "";
                        PtBagGoodsList receiveBagGoodsList = new PtBagGoodsList();
                        if (changeGoodsList != null)
                        {
                            foreach (PlayerBagGoodsInfo goodsItem in changeGoodsList)
                            {
                                receiveBagGoodsList.Add(FengShenNetwork.Instance.ConvertBagGoodsInfo(goodsItem));

                                if (goodsItem.Goods != null && goodsItem.Goods.NeedBroad == 1)
                                {
                                    if (broadMessage != "")
                                        broadMessage += "，";
                                    broadMessage += string.Format(StringConfig.Instance.GetString("1060"), goodsItem.Goods.GoodsName, HTBaseFunc.NullToInt(goods[goodsItem.GoodsID]));
                                }
                            }
                        }

                        if (player != null)
                            FengShenNetwork.Instance.SvSendMsg(player.SessionID, FengShenProtocolServer.MallCallback.SendCallback.OnReceiveBagGoods(receiveBagGoodsList));

                        if (broadMessage != "")
                        {
                            broadMessage = string.Format(StringConfig.Instance.GetString("340"),
                                army.City.Emperor.EmperorName, elflandInfo.ElflandLevel, elflandInfo.ElflandName, residenceInfo.ResidenceFloor, broadMessage);
                            if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                                FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + broadMessage));
                        }
                    }
                    SvLogger.Debug("FallDown After ChallengeFight : GetUserID = {0},GoodsStr = {1}.", goodsUserId, goodsStr);
                }
            }

            // The operation is tagged with the explored floor, which now includes the floor just
            // won.
            if (army.FightResult == (int)EnumArmyFightResult.Victory)
                if (residenceInfo != null && elflandInfo != null)
                    OperateManager.Instance.AddOperate(army.City.Emperor.UserID, "ElflandChallenge-" + residenceInfo.ExploredFloor, "ElflandChallenge", "");

            //战斗记录
            RecordFightResultInfo(army, targetArmy, null, eFightFor.Rob, changeGoodsList, false);

            //同步武将经验和血量
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);

            //生成返回报表XML信息
            string xmlAttackArmyInfo = "", xmlAttackGeneralInfo = "", xmlDefendArmyInfo = "", xmlDefendGeneralInfo = "", xmlGeneralCaptivedInfo = "", xmlGeneralFleedInfo = "", xmlFallDownGoods = "";

            // Attacker rows are written only for generals found in the snapshot. LeadNum adds
            // losses back to survivors, and ExpAdd is CurrExp minus the pre-fight snapshot.
            foreach (ArmyGeneralLeadInfo genLeadInfo in army.GeneralLeadList.Values)
            {
                foreach (string general in exGenPreList.Keys)
                {
                    if (general == genLeadInfo.General.Name)
                    {
                        xmlAttackGeneralInfo += string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                            genLeadInfo.General.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(genLeadInfo.General.ShowName),
                            genLeadInfo.ExpectLeadSoldier.SoldierID, genLeadInfo.ExpectLeadSoldier.Name,
                            genLeadInfo.Num + genLeadInfo.LossNum, genLeadInfo.LossNum, genLeadInfo.InjuredRate, genLeadInfo.InjuredNum, genLeadInfo.Num,
                            genLeadInfo.General.CurrExp - Convert.ToInt64(exGenPreList[general]), genLeadInfo.General.Level, genLeadInfo.General.Icon, genLeadInfo.OrderID, genLeadInfo.General.Gender);
                        break;
                    }
                }
            }
            xmlAttackGeneralInfo = "\n<General>" + xmlAttackGeneralInfo + "\n</General>";
            xmlAttackArmyInfo = string.Format("\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
                army.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.Emperor.EmperorName), getReputation, army.City.Emperor.Icon, army.City.Emperor.Gender) + xmlAttackGeneralInfo + "\n</Attacker>";

            // Defender rows use the same layout, with ExpAdd fixed at 0.
            foreach (ArmyGeneralLeadInfo genLeadInfo in targetArmy.GeneralLeadList.Values)
            {
                foreach (string general in tExGenPreList.Keys)
                {
                    if (general == genLeadInfo.General.Name)
                    {
                        xmlDefendGeneralInfo += string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                            genLeadInfo.General.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(genLeadInfo.General.ShowName),
                            genLeadInfo.ExpectLeadSoldier.SoldierID, genLeadInfo.ExpectLeadSoldier.Name,
                            genLeadInfo.Num + genLeadInfo.LossNum, genLeadInfo.LossNum, genLeadInfo.InjuredRate, genLeadInfo.InjuredNum, genLeadInfo.Num,
                            0, genLeadInfo.General.Level, genLeadInfo.General.Icon, genLeadInfo.OrderID, genLeadInfo.General.Gender);
                        break;
                    }
                }
            }
            xmlDefendGeneralInfo = "\n<General>" + xmlDefendGeneralInfo + "\n</General>";
            xmlDefendArmyInfo = string.Format("\n<Defencer Result=\"{0}\">", targetArmy.FightResult) + xmlDefendGeneralInfo + "\n</Defencer>";

            if (captivedGeneralList.Count > 0)
            {
                foreach (GeneralInfo gen in captivedGeneralList)
                {
                    xmlGeneralCaptivedInfo += string.Format("\n<CaptivedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                        gen.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(gen.ShowName), gen.Level, gen.Icon, gen.Gender);
                }
            }
            if (fleeGeneralList.Count > 0)
            {
                foreach (GeneralInfo gen in fleeGeneralList)
                {
                    xmlGeneralFleedInfo += string.Format("\n<FleedGeneral Name=\"{0}\" ShowName=\"{1}\" Level=\"{2}\" Icon=\"{3}\" Gender=\"{4}\"/>",
                        gen.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(gen.ShowName), gen.Level, gen.Icon, gen.Gender);
                }
            }
            // Lists what actually entered the bag, not the rolled goods, so items filtered out or
            // not granted do not appear.
            if (changeGoodsList != null && changeGoodsList.Count > 0)
            {
                foreach (PlayerBagGoodsInfo goodsItem in changeGoodsList)
                {
                    xmlFallDownGoods += string.Format("\n<Item GoodsID=\"{0}\" GoodsName=\"{1}\" Num=\"{2}\"/>", goodsItem.GoodsID,goodsItem.Goods.GoodsName, goodsItem.Num);
                }
                xmlFallDownGoods = "\n<FallDownGoods>" + xmlFallDownGoods + "\n</FallDownGoods>";
            }

            // Sections follow the wrapped fight in this order: attacker, defender, captured
            // generals, fled generals; drop goods come next, and only on a victory.
            fightReport = fightReport + xmlAttackArmyInfo + xmlDefendArmyInfo + xmlGeneralCaptivedInfo + xmlGeneralFleedInfo;

            if (army.FightResult == (int)EnumArmyFightResult.Victory)
            {
                fightReport += xmlFallDownGoods;
                // Result Value is 1 only for a victory; a draw and a defeat both get 2. Each
                // result adds the text for limitState.
                fightReport = fightReport + "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("341") + GetLimitReportInfo(limitState) + "</Result>";
            }
            else
                fightReport = fightReport + "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("342") + GetLimitReportInfo(limitState) + "</Result>";

            fightReport = "<ChanllengeReport>" + fightReport + "\n</ChanllengeReport>";

            // The report is filed under the attacker only, with the floor text formatted from the
            // configured pattern.
            Singleton<ReportTable>.Instance.AddReport(army.City.Emperor.UserID, ((int)EnumReportType.ChallengeElfland).ToString(), StringConfig.Instance.GetString("343"), army.City.CityName,
                army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(), elflandInfo.ElflandName + string.Format(ConfigInfo.Instance.ElflandFloorLevelFmtStrInReport,elflandInfo.ElflandLevel,residenceInfo.ResidenceFloor), army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), fightReport);

            if (army.FightResult == (int)EnumArmyFightResult.Victory)
            {
                // After a victory the online attacker is sent the elfland and current floor state,
                // since the army now resides there.
                PlayerInfo player = PlayerManager.Instance.GetPlayer(army.City.Emperor.UserID);
                if (player != null)
                    FengShenNetwork.Instance.SvSendMsg(player.SessionID, FengShenProtocolServer.ArmyCallback.SendCallback.OnRequestVisitElflandOK(army.ArmyID,
                        FengShenNetwork.Instance.ConvertElflandInfo(elflandInfo),
                        FengShenNetwork.Instance.ConvertElflandFloorInfo(elflandInfo.GetFloor(residenceInfo.ResidenceFloor), residenceInfo.ExploredFloor),
                        (int)EnumFightAll.Challenge));
            }

            //将被俘武将的士兵置空
            foreach (GeneralInfo gen in captivedGeneralList)
            {
                gen.LeadSoldier = null;
            }
        }

        #endregion
    }
}
