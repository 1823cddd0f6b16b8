/*
 * Tracks the economy of an emperor's cities over time and enforces upgrade requirements.
 * RegularityCalc advances each city from its LastUpdateTime to a given moment. It moves morale,
 * complaint, population, gold and four resources toward their targets or caps at rates given per
 * 360 seconds or per hour, then hands the city to the loss and endurance timers. The Check*Require
 * methods add one reason item per requirement to a PtUpgradeQueryResultItem and set its Result to
 * 1 on any shortfall, while ResourceConsumeDeal and ResourceBackDeal deduct or refund amounts and
 * record them as (EnumNamed, amount) pairs in a backList. OfficialBuildUpgradeDeal and
 * CancelOfficialBuildUpgradeDeal drive the official building's job through these helpers, queue a
 * database save and log save failures in their completion callbacks.
 */
namespace FengShenServer
{
    using ServerUtility;
    using System;
    using System.Collections;

    public partial class EmperorInfo
    {
        /// <summary>
        /// Reports whether any unexpired cumulate effect grants a soldier book covering soldierID.
        /// For each such effect it fetches the effect's goods group and reads the first SoldierBook
        /// item, whose Data2 and Data3 parse to an inclusive ID range; for example Data2 "100",
        /// Data3 "199" and soldierID 150 give true. The outer loop keeps running after a match, but
        /// nothing ever clears num, so one matching effect is enough.
        /// </summary>
        public bool GetCumulateEffect_SoldierBook(int soldierID)
        {
            int num = 0;
            if (this.CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo iteminfo in this.CumulateEffectList.Values)
                {
                    // Only effects whose ExpireTime is still ahead of the current network time
                    // count; expired entries stay in the list and are skipped here.
                    if (iteminfo.ExpireTime > FengShenNetwork.Instance.GetTime(0))
                    {
                        Hashtable groupGoodsList = GoodsManager.Instance.GetGroupGoodsList(iteminfo.GroupID);
                        if (groupGoodsList != null)
                        {
                            int minIndex = 0;
                            int maxIndex = 0;
                            foreach (GoodsInfo iteminfo3 in groupGoodsList.Values)
                            {
                                if (iteminfo3.GoodsClass == EnumGoodsClass.SoldierBook)
                                {
                                    minIndex = HTBaseFunc.StringToInt32(iteminfo3.Data2);
                                    maxIndex = HTBaseFunc.StringToInt32(iteminfo3.Data3);
                                    if ((soldierID >= minIndex) && (soldierID <= maxIndex))
                                    {
                                        num = 1;
                                    }
                                    // Only the first SoldierBook item of a group is checked,
                                    // whether or not its range matched; later SoldierBook items in
                                    // the same group are never read.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return (num != 0);
        }

        /// <summary>
        /// Returns true as soon as one unexpired cumulate effect has group ID 0x67, and false when
        /// the list is null, empty or holds only expired or other groups.
        /// </summary>
        public bool GetCumulateEffect_TimeLock()
        {
            if (this.CumulateEffectList != null)
            {
                foreach (PlayerCumulateEffectInfo iteminfo in this.CumulateEffectList.Values)
                {
                    if ((iteminfo.ExpireTime > FengShenNetwork.Instance.GetTime(0)) && (0x67 == iteminfo.GroupID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Brings one city forward from LastUpdateTime to dtCalc. If dtCalc is not later than
        /// LastUpdateTime, or the emperor's status is Vacation, it returns without touching the
        /// city, LastUpdateTime included.
        /// </summary>
        public void RegularityCalc(PlayerCityInfo city, DateTime dtCalc)
        {
            if ((dtCalc > city.LastUpdateTime) && (this._playerStatus != EnumPlayerStatus.Vacation))
            {
                // span is the full elapsed time. totalSeconds below can be cut by the online limit
                // and is used only for gold surplus and resource growth, while morale, complaint,
                // population and gold deficits use the full span.
                TimeSpan span = dtCalc - city.LastUpdateTime;
                ResourceProduceInfo info = null;
                int num = 0;
                if ((city.Emperor != null) && (ConfigInfo.Instance.LimitTime2 != 0))
                {
                    // GetLimitState is asked only when the city has an emperor and LimitTime2 is
                    // configured non-zero; otherwise num stays 0 and no cut is made.
                    num = this.GetLimitState(city.Emperor);
                }
                double totalSeconds = span.TotalSeconds;
                if (num == 2)
                {
                    // In limit state 2, the amount by which LimiteOnLineTime exceeds LimitTime2 is
                    // taken off the productive seconds: a 3600 s span with 5000 and 4000 leaves
                    // 2600. The floor at 0 keeps growth from turning negative.
                    totalSeconds -= city.Emperor.LimiteOnLineTime - ConfigInfo.Instance.LimitTime2;
                    if (totalSeconds < 0.0)
                    {
                        totalSeconds = 0.0;
                    }
                }
                if (city.MoraleChangeTrend == EnumChangeTrend.Up)
                {
                    // Morale moves by ChangeNumPerCalcIntervalForMorale per 360 seconds, so a
                    // setting of 6 over 720 s adds 12. It stops at TargetMorale, so a long span
                    // cannot overshoot.
                    city.BaseInfo.Morale += ((ConfigInfo.Instance.ChangeNumPerCalcIntervalForMorale / 360.0) * span.TotalSeconds);
                    if (city.BaseInfo.Morale > city.TargetMorale)
                    {
                        city.BaseInfo.Morale = city.TargetMorale;
                    }
                }
                else if (city.MoraleChangeTrend == EnumChangeTrend.Down)
                {
                    city.BaseInfo.Morale -= ((ConfigInfo.Instance.ChangeNumPerCalcIntervalForMorale / 360.0) * span.TotalSeconds);
                    if (city.BaseInfo.Morale < city.TargetMorale)
                    {
                        city.BaseInfo.Morale = city.TargetMorale;
                    }
                }
                // Complaint changes only for cities that have a laird. num2 sums the soldier
                // population of resident armies whose own city belongs to the laird; armies of
                // other owners, or without a city or emperor, are not counted.
                if (city.LairdUserID != 0)
                {
                    int num2 = 0;
                    foreach (ArmyInfo info2 in ArmyManager.Instance.GetCityResidenceArmyList(city))
                    {
                        if (((info2.City != null) && (info2.City.Emperor != null)) && (info2.City.Emperor.UserID == city.LairdUserID))
                        {
                            num2 += info2.GetAllSoldierPopulation();
                        }
                    }
                    // If that garrison is under 1.25 times the city's used soldier population, or
                    // is zero, complaint falls toward a floor of 20 at the morale rate. A
                    // complaint already at or below 20 is left alone.
                    if (((city.GetUsedSoldierPopulation() != 0) && ((((float) num2) / ((float) city.GetUsedSoldierPopulation())) < 1.25f)) || (0 == num2))
                    {
                        if (city.BaseInfo.Complain > 20.0)
                        {
                            city.BaseInfo.Complain -= ((ConfigInfo.Instance.ChangeNumPerCalcIntervalForMorale / 360.0) * span.TotalSeconds);
                            if (city.BaseInfo.Complain < 20.0)
                            {
                                city.BaseInfo.Complain = 20.0;
                            }
                        }
                    }
                    else if ((((city.GetUsedSoldierPopulation() != 0) && ((((float) num2) / ((float) city.GetUsedSoldierPopulation())) > 1.25)) || (0 == city.GetUsedSoldierPopulation())) && (city.BaseInfo.Complain < 60.0))
                    {
                        // The rising branch runs when the garrison is above 1.25 times the used
                        // population, or when the used population is zero while some garrison
                        // exists, and only while complaint is below 60; it rises toward a cap of
                        // 60. A ratio of exactly 1.25 matches neither branch and leaves complaint
                        // unchanged.
                        city.BaseInfo.Complain += ((ConfigInfo.Instance.ChangeNumPerCalcIntervalForMorale / 360.0) * span.TotalSeconds);
                        if (city.BaseInfo.Complain > 60.0)
                        {
                            city.BaseInfo.Complain = 60.0;
                        }
                    }
                }
                // Population, gold and resources change only while the city state is Normal.
                // Otherwise info stays null and LastUpdateTime still advances, so that time is not
                // made up later.
                if (city.State == EnumCityState.Normal)
                {
                    if (city.PopulationChangeTrend == EnumChangeTrend.Up)
                    {
                        // Growth per 360 s is min(0.02, 0.004 × target / (|population| + 1)) times
                        // the target. For target 10000 and population 1000 the inner term is about
                        // 0.04, so the 0.02 cap gives 200 per 360 s; cities grow more slowly as
                        // population approaches the target.
                        double num5 = Math.Min(0.02, (city.TargetPopulation * 0.004) / (Math.Abs(city.BaseInfo.Population) + 1.0)) * city.TargetPopulation;
                        city.BaseInfo.Population += (num5 / 360.0) * span.TotalSeconds;
                        if (city.BaseInfo.Population > city.TargetPopulation)
                        {
                            city.BaseInfo.Population = city.TargetPopulation;
                        }
                    }
                    else if (city.PopulationChangeTrend == EnumChangeTrend.Down)
                    {
                        double num6 = 0.0;
                        // Decline per 360 s is 10% of the current population when it is at or over
                        // PopulationUpperLimit, 0.5% of that limit while morale is positive, and
                        // 2% of the limit when morale is zero or below.
                        if (city.BaseInfo.Population >= city.PopulationUpperLimit)
                        {
                            num6 = -0.1 * Math.Abs(city.BaseInfo.Population);
                        }
                        else if (city.BaseInfo.Morale > 0.0)
                        {
                            num6 = -0.005 * city.PopulationUpperLimit;
                        }
                        else
                        {
                            num6 = -0.02 * city.PopulationUpperLimit;
                        }
                        city.BaseInfo.Population += (num6 / 360.0) * span.TotalSeconds;
                        // Decline stops at TargetPopulation, and the check below keeps population
                        // from going negative.
                        if (city.BaseInfo.Population < city.TargetPopulation)
                        {
                            city.BaseInfo.Population = city.TargetPopulation;
                        }
                    }
                    if (city.BaseInfo.Population < 0.0)
                    {
                        city.BaseInfo.Population = 0.0;
                    }
                    double num7 = city.GoldUpperLimit;
                    double num8 = 0.0;
                    // num9 is the net gold per hour: output minus general salaries plus laird
                    // income minus slave gold, for example 1000 - 300 + 50 - 150 = 600.
                    int num9 = ((city.GoldOutput - city.GeneralSalary) + city.LairdGold) - city.SlaveGold;
                    // A deficit is charged over the full span, but a surplus accrues only over the
                    // limit-adjusted totalSeconds, so the online limit can stop income but not
                    // costs. A surplus of 600 per hour over 1800 s gives 300.
                    if (num9 < 0)
                    {
                        num8 = (1.0 * num9) / 3600.0;
                        num8 = num8 * span.TotalSeconds;
                    }
                    else
                    {
                        num8 = (1.0 * num9) / 3600.0;
                        num8 = num8 * totalSeconds;
                    }
                    if (num8 >= 0.0)
                    {
                        // Income is added only while gold is below GoldUpperLimit and is clamped
                        // to it; gold already above the cap is neither raised nor cut.
                        if (city.BaseInfo.Gold < num7)
                        {
                            city.BaseInfo.Gold += num8;
                            if (city.BaseInfo.Gold > num7)
                            {
                                city.BaseInfo.Gold = num7;
                            }
                        }
                    }
                    else
                    {
                        // A deficit is always applied, and gold bottoms out at 0.
                        city.BaseInfo.Gold += num8;
                        if (city.BaseInfo.Gold < 0.0)
                        {
                            city.BaseInfo.Gold = 0.0;
                        }
                    }
                    if (city.BaseInfo.Gold < 0.0)
                    {
                        city.BaseInfo.Gold = 0.0;
                    }
                    // info holds the hourly output of every resource and is passed to the
                    // soldier-loss and rampart timers below.
                    info = city.GetResourceProduceInfo();
                    // Food, wood, stone and iron are handled the same way. A resource the city has
                    // no entry for is skipped; otherwise its hourly total output is spread over
                    // the limit-adjusted seconds and kept between 0 and GetResourceUpperLimit for
                    // that resource.
                    CityResourceInfo info3 = city.BaseInfo.GetResource(EnumNamed.Food);
                    if (info3 != null)
                    {
                        num7 = city.GetResourceUpperLimit(info3.ResourceItem);
                        num9 = info.FoodTotalOutput;
                        num8 = 0.0;
                        if (num8 < 0.0)
                        {
                            num8 = (1.0 * num9) / 3600.0;
                            num8 = num8 * span.TotalSeconds;
                        }
                        else
                        {
                            num8 = (1.0 * num9) / 3600.0;
                            num8 = num8 * totalSeconds;
                        }
                        if (num8 >= 0.0)
                        {
                            // As with gold, growth stops at the resource's upper limit, and a
                            // stock already above the limit is kept.
                            if (info3.Num < num7)
                            {
                                info3.Num += num8;
                                if (info3.Num > num7)
                                {
                                    info3.Num = num7;
                                }
                            }
                        }
                        else
                        {
                            info3.Num += num8;
                            if (info3.Num < 0.0)
                            {
                                info3.Num = 0.0;
                            }
                        }
                        if (info3.Num < 0.0)
                        {
                            info3.Num = 0.0;
                        }
                    }
                    // Same procedure as food, using WoodTotalOutput.
                    info3 = city.BaseInfo.GetResource(EnumNamed.Wood);
                    if (info3 != null)
                    {
                        num7 = city.GetResourceUpperLimit(info3.ResourceItem);
                        num9 = info.WoodTotalOutput;
                        num8 = 0.0;
                        if (num8 < 0.0)
                        {
                            num8 = (1.0 * num9) / 3600.0;
                            num8 = num8 * span.TotalSeconds;
                        }
                        else
                        {
                            num8 = (1.0 * num9) / 3600.0;
                            num8 = num8 * totalSeconds;
                        }
                        if (num8 >= 0.0)
                        {
                            if (info3.Num < num7)
                            {
                                info3.Num += num8;
                                if (info3.Num > num7)
                                {
                                    info3.Num = num7;
                                }
                            }
                        }
                        else
                        {
                            info3.Num += num8;
                            if (info3.Num < 0.0)
                            {
                                info3.Num = 0.0;
                            }
                        }
                        if (info3.Num < 0.0)
                        {
                            info3.Num = 0.0;
                        }
                    }
                    // Same procedure as food, using StoneTotalOutput.
                    info3 = city.BaseInfo.GetResource(EnumNamed.Stone);
                    if (info3 != null)
                    {
                        num7 = city.GetResourceUpperLimit(info3.ResourceItem);
                        num9 = info.StoneTotalOutput;
                        num8 = 0.0;
                        if (num8 < 0.0)
                        {
                            num8 = (1.0 * num9) / 3600.0;
                            num8 = num8 * span.TotalSeconds;
                        }
                        else
                        {
                            num8 = (1.0 * num9) / 3600.0;
                            num8 = num8 * totalSeconds;
                        }
                        if (num8 >= 0.0)
                        {
                            if (info3.Num < num7)
                            {
                                info3.Num += num8;
                                if (info3.Num > num7)
                                {
                                    info3.Num = num7;
                                }
                            }
                        }
                        else
                        {
                            info3.Num += num8;
                            if (info3.Num < 0.0)
                            {
                                info3.Num = 0.0;
                            }
                        }
                        if (info3.Num < 0.0)
                        {
                            info3.Num = 0.0;
                        }
                    }
                    // Same procedure as food, using IronTotalOutput.
                    info3 = city.BaseInfo.GetResource(EnumNamed.Iron);
                    if (info3 != null)
                    {
                        num7 = city.GetResourceUpperLimit(info3.ResourceItem);
                        num9 = info.IronTotalOutput;
                        num8 = 0.0;
                        if (num8 < 0.0)
                        {
                            num8 = (1.0 * num9) / 3600.0;
                            num8 = num8 * span.TotalSeconds;
                        }
                        else
                        {
                            num8 = (1.0 * num9) / 3600.0;
                            num8 = num8 * totalSeconds;
                        }
                        if (num8 >= 0.0)
                        {
                            if (info3.Num < num7)
                            {
                                info3.Num += num8;
                                if (info3.Num > num7)
                                {
                                    info3.Num = num7;
                                }
                            }
                        }
                        else
                        {
                            info3.Num += num8;
                            if (info3.Num < 0.0)
                            {
                                info3.Num = 0.0;
                            }
                        }
                        if (info3.Num < 0.0)
                        {
                            info3.Num = 0.0;
                        }
                    }
                }
                // LastUpdateTime advances by the span just processed, bringing it up to dtCalc, so
                // the next call covers only later time.
                city.LastUpdateTime = city.LastUpdateTime.AddSeconds(span.TotalSeconds);
                // The timers run after the city is updated, and they still run when the state is
                // not Normal, in which case info is null.
                this.DealSoldierLossTimer(city, info);
                this.DealGeneralLossTimer(city);
                this.DealRampartEnduranceDownTimer(city, info);
            }
        }

        /// <summary>
        /// Advances every city of this emperor to the same moment. Each city is compared with its
        /// own LastUpdateTime, so cities already at or past dtCalc are left unchanged.
        /// </summary>
        public void RegularityCalc(DateTime dtCalc)
        {
            if (this.CityList != null)
            {
                foreach (PlayerCityInfo info in this.CityList.Values)
                {
                    this.RegularityCalc(info, dtCalc);
                }
            }
        }

        /// <summary>
        /// Checks the emperor and city properties a requirement lists, and only for cities whose
        /// CityType is 0; other cities add no items. Each requirement adds one reason item with
        /// Reason 0 when met. A shortfall sets Reason to 1 for amounts or 2 for official or duke
        /// grade, and sets Result to 1. Result is never cleared here, so when everything is met it
        /// keeps the value given by the caller or an earlier check.
        /// </summary>
        public void CheckProperityRequire(PlayerCityInfo city, LevelRequireBase requireLevel, ref PtUpgradeQueryResultItem ptQueryResultItem)
        {
            if (((city.CityType == 0) && (requireLevel != null)) && (requireLevel.ProperityRequireList != null))
            {
                foreach (ProperityRequireInfo info in requireLevel.ProperityRequireList)
                {
                    PtUpgradeDissatisfyReasonItem item2 = new PtUpgradeDissatisfyReasonItem {
                        NamedID = (int) info.NamedID,
                        RequireType = EnumRequireType.Properity,
                        RequireNum = info.RequireNum
                    };
                    switch (info.NamedID)
                    {
                        case EnumNamed.Reputation:
                            // Reputation and morale are truncated to int for CurrentNum, but the
                            // comparison uses the unrounded value.
                            item2.CurrentNum = (int) city.Emperor.Reputation;
                            if (city.Emperor.Reputation < info.RequireNum)
                            {
                                ptQueryResultItem.Result = 1;
                                item2.Reason = 1;
                            }
                            else
                            {
                                item2.Reason = 0;
                            }
                            break;
                        case EnumNamed.OfficialPos:
                            item2.CurrentNum = city.Emperor.OfficialPos.Grade;
                            if (city.Emperor.OfficialPos.Grade < info.RequireNum)
                            {
                                ptQueryResultItem.Result = 1;
                                item2.Reason = 2;
                            }
                            else
                            {
                                item2.Reason = 0;
                            }
                            break;
                        case EnumNamed.DukePos:
                            item2.CurrentNum = city.Emperor.DukePos.Grade;
                            if (city.Emperor.DukePos.Grade < info.RequireNum)
                            {
                                ptQueryResultItem.Result = 1;
                                item2.Reason = 2;
                            }
                            else
                            {
                                item2.Reason = 0;
                            }
                            break;
                        case EnumNamed.Morale:
                            item2.CurrentNum = (int) city.BaseInfo.Morale;
                            if (city.BaseInfo.Morale < info.RequireNum)
                            {
                                ptQueryResultItem.Result = 1;
                                item2.Reason = 1;
                            }
                            else
                            {
                                item2.Reason = 0;
                            }
                            break;
                        case EnumNamed.Complain:
                            item2.CurrentNum = (int) city.BaseInfo.Complain;
                            // A positive RequireNum is a minimum complaint and a negative one is a
                            // maximum equal to its absolute value, so -30 fails at complaint 35
                            // and passes at 30. A RequireNum of 0 never fails.
                            if ((info.RequireNum > 0) && (city.BaseInfo.Complain < info.RequireNum))
                            {
                                ptQueryResultItem.Result = 1;
                                item2.Reason = 1;
                            }
                            else if ((info.RequireNum < 0) && (city.BaseInfo.Complain > -info.RequireNum))
                            {
                                ptQueryResultItem.Result = 1;
                                item2.Reason = 1;
                            }
                            else
                            {
                                item2.Reason = 0;
                            }
                            break;
                        case EnumNamed.Population:
                            // Population is truncated to a whole number for both CurrentNum and
                            // the comparison.
                            int num = (int) city.BaseInfo.Population;
                            item2.CurrentNum = num;
                            if (num < info.RequireNum)
                            {
                                ptQueryResultItem.Result = 1;
                                item2.Reason = 1;
                            }
                            else
                            {
                                item2.Reason = 0;
                            }
                            break;
                    }
                    // The item is added even when the requirement is met. For a NamedID the switch
                    // does not handle, the item is added with Reason and CurrentNum left at their
                    // defaults.
                    ptQueryResultItem.DissatisfyReasonList.Add(item2);
                }
            }
        }

        /// <summary>
        /// Compares building levels with required levels and marks a level that is too low with
        /// Reason 2. Unlike the property check, it applies to every city type.
        /// </summary>
        public void CheckBuildRequire(PlayerCityInfo city, LevelRequireBase requireLevel, ref PtUpgradeQueryResultItem ptQueryResultItem)
        {
            if ((requireLevel != null) && (requireLevel.BuildRequireList != null))
            {
                foreach (BuildRequireInfo info in requireLevel.BuildRequireList)
                {
                    bool flag = false;
                    PtUpgradeDissatisfyReasonItem item = new PtUpgradeDissatisfyReasonItem {
                        NamedID = (int) info.NamedID,
                        RequireType = EnumRequireType.Build,
                        RequireNum = info.RequireLevel
                    };
                    if (info.NamedID == EnumNamed.Official)
                    {
                        item.CurrentNum = city.BaseInfo.OfficialLevel;
                        if (info.RequireLevel > city.BaseInfo.OfficialLevel)
                        {
                            ptQueryResultItem.Result = 1;
                            item.Reason = 2;
                        }
                        else
                        {
                            item.Reason = 0;
                        }
                    }
                    else if (info.NamedID == EnumNamed.Rampart)
                    {
                        item.CurrentNum = city.BaseInfo.RampartLevel;
                        if (info.RequireLevel > city.BaseInfo.RampartLevel)
                        {
                            ptQueryResultItem.Result = 1;
                            item.Reason = 2;
                        }
                        else
                        {
                            item.Reason = 0;
                        }
                    }
                    else
                    {
                        // Other buildings are looked up first as manage buildings, then as
                        // resource buildings, and flag picks which max-level query runs. A NamedID
                        // found in neither list falls to the manage-building query.
                        BuildItemInfo build = BuildItemInfoManager.Instance.GetManageBuild(info.NamedID);
                        if (build == null)
                        {
                            build = BuildItemInfoManager.Instance.GetResourceBuild(info.NamedID);
                            if (build != null)
                            {
                                flag = true;
                            }
                        }
                        int num = 0;
                        if (flag)
                        {
                            num = city.GetResourceBuildMaxLevel(info.NamedID);
                        }
                        else
                        {
                            num = city.GetManageBuildMaxLevel(info.NamedID);
                        }
                        item.CurrentNum = num;
                        if (info.RequireLevel > num)
                        {
                            ptQueryResultItem.Result = 1;
                            item.Reason = 2;
                        }
                        else
                        {
                            item.Reason = 0;
                        }
                    }
                    ptQueryResultItem.DissatisfyReasonList.Add(item);
                }
            }
        }

        /// <summary>
        /// Same check with doubleNum 1.
        /// </summary>
        public void CheckResourceRequire(PlayerCityInfo city, LevelRequireBase requireLevel, ref PtUpgradeQueryResultItem ptQueryResultItem)
        {
            this.CheckResourceRequire(city, requireLevel, 1, ref ptQueryResultItem);
        }

        /// <summary>
        /// The required amount is doubleNum × RequireNum, reduced by the build-saving percentage
        /// for requireLevel.Level and truncated: 500 at doubleNum 2 with a 10% saving gives 900.
        /// Soldier and defence requirements are then multiplied by the target level.
        /// </summary>
        public void CheckResourceRequire(PlayerCityInfo city, LevelRequireBase requireLevel, int doubleNum, ref PtUpgradeQueryResultItem ptQueryResultItem)
        {
            if ((requireLevel != null) && (requireLevel.ResourceRequireList != null))
            {
                // This check applies the saving to every requirement type and takes no league
                // discount, so the amount it reports can differ from what ResourceConsumeDeal
                // later deducts.
                int num = this.GetCumulateEffect_BuildSaving(requireLevel.Level);
                foreach (ResourceRequireInfo info in requireLevel.ResourceRequireList)
                {
                    PtUpgradeDissatisfyReasonItem item = new PtUpgradeDissatisfyReasonItem {
                        NamedID = (int) info.NamedID,
                        RequireType = EnumRequireType.Resource
                    };
                    int num2 = ((doubleNum * info.RequireNum) * (100 - num)) / 100;
                    if ((requireLevel is SoldierInfo) || (requireLevel is DefenceInfo))
                    {
                        num2 *= ptQueryResultItem.TargetLevel;
                    }
                    item.RequireNum = num2;
                    if (info.NamedID == EnumNamed.Gold)
                    {
                        // Gold is compared unrounded against the requirement, while CurrentNum
                        // shows it truncated.
                        item.CurrentNum = (int) city.BaseInfo.Gold;
                        if (city.BaseInfo.Gold < num2)
                        {
                            ptQueryResultItem.Result = 1;
                            item.Reason = 1;
                        }
                        else
                        {
                            item.Reason = 0;
                        }
                    }
                    else
                    {
                        CityResourceInfo info2 = city.BaseInfo.GetResource(info.NamedID);
                        // A resource the city has no entry for counts as 0 and fails only when the
                        // requirement is positive.
                        item.CurrentNum = (info2 == null) ? 0 : ((int) info2.Num);
                        if (((info2 == null) && (num2 > 0)) || ((info2 != null) && (num2 > info2.Num)))
                        {
                            ptQueryResultItem.Result = 1;
                            item.Reason = 1;
                        }
                        else
                        {
                            item.Reason = 0;
                        }
                    }
                    ptQueryResultItem.DissatisfyReasonList.Add(item);
                }
            }
        }

        /// <summary>
        /// Same deduction with doubleNum 1.
        /// </summary>
        public bool ResourceConsumeDeal(PlayerCityInfo city, LevelRequireBase requireLevel, int num, out ArrayList backList)
        {
            return this.ResourceConsumeDeal(city, requireLevel, num, 1, out backList);
        }

        /// <summary>
        /// Deducts each required resource, multiplied by num and doubleNum, on an all-or-nothing
        /// basis. At the first shortfall, every deduction already made is restored through
        /// ResourceConsumeBack and false is returned. On success, backList holds one (EnumNamed,
        /// amount) pair per deduction so the caller can undo it. A null requirement or list deducts
        /// nothing and returns true.
        /// </summary>
        public bool ResourceConsumeDeal(PlayerCityInfo city, LevelRequireBase requireLevel, int num, int doubleNum, out ArrayList backList)
        {
            backList = new ArrayList();
            if ((requireLevel != null) && (requireLevel.ResourceRequireList != null))
            {
                int savingRate = 0;
                // The build saving applies only to building-level requirements; soldiers, defences
                // and other types get only the league discount.
                if (((requireLevel is OfficialLevelInfo) || (requireLevel is RampartLevelInfo)) || (((requireLevel is BuildLevelInfoBase) || (requireLevel is ManageBuildLevelInfo)) || (requireLevel is ResourceBuildLevelInfo)))
                {
                    savingRate = this.GetCumulateEffect_BuildSaving(requireLevel.Level);
                }
                int num2 = 0;
                if (this.GetLeaguelevel() >= 5)
                {
                    // When the emperor's league is level 5 or higher, an extra discount of 15
                    // times the league buff rate, truncated to whole percent, is taken off.
                    num2 = (int) (15.0 * this.GetEmperorLeagueBuffRate());
                }
                foreach (ResourceRequireInfo info in requireLevel.ResourceRequireList)
                {
                    // The amount is computed in long before dividing: RequireNum 1000, num 2,
                    // doubleNum 1, a 10% saving and a 15% league discount give 2000 × 75 / 100 =
                    // 1500.
                    long num3 = ((((long) doubleNum) * ((long) info.RequireNum)) * num) * ((100L - ((long) savingRate)) - ((long) num2)) / 100L;
                    if (info.NamedID == EnumNamed.Gold)
                    {
                        if (city.BaseInfo.Gold < num3)
                        {
                            this.ResourceConsumeBack(city, backList);
                            return false;
                        }
                        city.BaseInfo.Gold -= num3;
                        backList.Add(new object[] { info.NamedID, num3 });
                    }
                    else
                    {
                        CityResourceInfo info2 = city.BaseInfo.GetResource(info.NamedID);
                        // A missing resource entry fails only for a positive amount. With an
                        // amount of zero it is skipped and not recorded in backList.
                        if (((info2 == null) && (num3 > 0L)) || ((info2 != null) && (num3 > info2.Num)))
                        {
                            this.ResourceConsumeBack(city, backList);
                            return false;
                        }
                        if (info2 != null)
                        {
                            info2.Num -= num3;
                            backList.Add(new object[] { info.NamedID, num3 });
                        }
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Charges the requirement once, with num and doubleNum both 1.
        /// </summary>
        public bool ResourceConsumeDeal(PlayerCityInfo city, LevelRequireBase requireLevel, out ArrayList backList)
        {
            return this.ResourceConsumeDeal(city, requireLevel, 1, out backList);
        }

        /// <summary>
        /// Undoes deductions by adding each recorded amount back, converted to int. If a resource
        /// entry is no longer there, it is recreated with the configured initial work-open rate.
        /// </summary>
        private void ResourceConsumeBack(PlayerCityInfo city, ArrayList backList)
        {
            foreach (object[] objArray in backList)
            {
                EnumNamed key = (EnumNamed) objArray[0];
                int num = Convert.ToInt32(objArray[1]);
                if (key == EnumNamed.Gold)
                {
                    city.BaseInfo.Gold += num;
                }
                else
                {
                    CityResourceInfo iteminfo2 = city.BaseInfo.GetResource(key);
                    if (iteminfo2 != null)
                    {
                        iteminfo2.Num += num;
                    }
                    else
                    {
                        iteminfo2 = new CityResourceInfo {
                            ResourceItem = ResourceInfoManager.Instance.GetResourceInfo(key),
                            WorkOpenRate = ConfigInfo.Instance.ResourceWorkOpenRateForInitEmperor,
                            Num = num
                        };
                        city.BaseInfo.AddResource(iteminfo2);
                    }
                }
            }
        }

        /// <summary>
        /// Same refund with doubleNum 1.
        /// </summary>
        public void ResourceBackDeal(PlayerCityInfo city, LevelRequireBase requireLevel, int num, double backRate, out ArrayList backList)
        {
            this.ResourceBackDeal(city, requireLevel, num, 1, backRate, out backList);
        }

        /// <summary>
        /// Refunds each required resource times num, doubleNum and backRate, truncated to int:
        /// RequireNum 1000 at backRate 0.5 returns 500. No saving or league discount is considered,
        /// and amounts are added without any upper-limit check. Every refund, gold included, is
        /// recorded in backList.
        /// </summary>
        public void ResourceBackDeal(PlayerCityInfo city, LevelRequireBase requireLevel, int num, int doubleNum, double backRate, out ArrayList backList)
        {
            backList = new ArrayList();
            if ((requireLevel != null) && (requireLevel.ResourceRequireList != null))
            {
                foreach (ResourceRequireInfo info in requireLevel.ResourceRequireList)
                {
                    int backNum = (int) (((doubleNum * info.RequireNum) * num) * backRate);
                    if (info.NamedID == EnumNamed.Gold)
                    {
                        city.BaseInfo.Gold += backNum;
                        backList.Add(new object[] { info.NamedID, backNum });
                    }
                    else
                    {
                        CityResourceInfo iteminfo2 = city.BaseInfo.GetResource(info.NamedID);
                        if (iteminfo2 != null)
                        {
                            iteminfo2.Num += backNum;
                        }
                        else
                        {
                            // A resource the city lacks is created holding the refunded amount,
                            // with the configured initial work-open rate.
                            iteminfo2 = new CityResourceInfo {
                                ResourceItem = ResourceInfoManager.Instance.GetResourceInfo(info.NamedID),
                                WorkOpenRate = ConfigInfo.Instance.ResourceWorkOpenRateForInitEmperor,
                                Num = backNum
                            };
                            city.BaseInfo.AddResource(iteminfo2);
                        }
                        backList.Add(new object[] { info.NamedID, backNum });
                    }
                }
            }
        }

        /// <summary>
        /// Refunds one unit of the requirement at backRate.
        /// </summary>
        public void ResourceBackDeal(PlayerCityInfo city, LevelRequireBase requireLevel, double backRate, out ArrayList backList)
        {
            this.ResourceBackDeal(city, requireLevel, 1, backRate, out backList);
        }

        /// <summary>
        /// Reverses a ResourceBackDeal from its backList by subtracting each recorded amount. A
        /// resource entry that no longer exists is skipped, and results are not clamped at zero.
        /// </summary>
        private void ResourceBackBack(PlayerCityInfo city, ArrayList backList)
        {
            foreach (object[] objArray in backList)
            {
                EnumNamed key = (EnumNamed) objArray[0];
                int num = Convert.ToInt32(objArray[1]);
                if (key == EnumNamed.Gold)
                {
                    city.BaseInfo.Gold -= num;
                }
                else
                {
                    CityResourceInfo info = city.BaseInfo.GetResource(key);
                    if (info != null)
                    {
                        info.Num -= num;
                    }
                }
            }
        }

        /// <summary>
        /// A technology the emperor does not have counts as level 0. A shortfall is marked with
        /// Reason 2 and sets Result to 1.
        /// </summary>
        public void CheckTechnologyRequire(PlayerCityInfo city, LevelRequireBase requireLevel, ref PtUpgradeQueryResultItem ptQueryResultItem)
        {
            if ((requireLevel != null) && (requireLevel.TechnologyRequireList != null))
            {
                foreach (TechnologyRequireInfo info in requireLevel.TechnologyRequireList)
                {
                    PtUpgradeDissatisfyReasonItem item = new PtUpgradeDissatisfyReasonItem {
                        NamedID = (int) info.NamedID,
                        RequireType = EnumRequireType.Technology,
                        RequireNum = info.RequireLevel
                    };
                    EmperorTechnologyInfo technology = city.Emperor.GetTechnology(info.NamedID);
                    item.CurrentNum = (technology == null) ? 0 : technology.Level;
                    if (((technology == null) && (info.RequireLevel > 0)) || ((technology != null) && (info.RequireLevel > technology.Level)))
                    {
                        ptQueryResultItem.Result = 1;
                        item.Reason = 2;
                    }
                    else
                    {
                        item.Reason = 0;
                    }
                    ptQueryResultItem.DissatisfyReasonList.Add(item);
                }
            }
        }

        /// <summary>
        /// Same check with doubleNum 1.
        /// </summary>
        public void CheckCimeliaRequire(PlayerCityInfo city, LevelRequireBase requireLevel, ref PtUpgradeQueryResultItem ptQueryResultItem)
        {
            this.CheckCimeliaRequire(city, requireLevel, 1, ref ptQueryResultItem);
        }

        /// <summary>
        /// Compares the required bag goods with what the emperor's player holds, found by the city
        /// emperor's UserID. If no player is returned, every holding counts as 0 and any positive
        /// requirement fails. The required count is doubleNum × RequireNum, times the target level
        /// for soldier and defence requirements.
        /// </summary>
        public void CheckCimeliaRequire(PlayerCityInfo city, LevelRequireBase requireLevel, int doubleNum, ref PtUpgradeQueryResultItem ptQueryResultItem)
        {
            if ((requireLevel != null) && (requireLevel.CimeliaRequireList != null))
            {
                int num = 0;
                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                foreach (CimeliaRequireInfo info in requireLevel.CimeliaRequireList)
                {
                    PtUpgradeDissatisfyReasonItem item = new PtUpgradeDissatisfyReasonItem {
                        NamedID = info.CimeliaID,
                        RequireType = EnumRequireType.Cimelia
                    };
                    int num2 = ((doubleNum * info.RequireNum) * (100 - num)) / 100;
                    if ((requireLevel is SoldierInfo) || (requireLevel is DefenceInfo))
                    {
                        num2 *= ptQueryResultItem.TargetLevel;
                    }
                    item.RequireNum = num2;
                    int num3 = 0;
                    if (player != null)
                    {
                        PlayerBagGoodsInfo iteminfo3 = player.GetBagGoods(info.CimeliaID);
                        if (iteminfo3 != null)
                        {
                            num3 = iteminfo3.Num;
                        }
                    }
                    item.CurrentNum = num3;
                    if (num3 < num2)
                    {
                        ptQueryResultItem.Result = 1;
                        item.Reason = 1;
                    }
                    else
                    {
                        item.Reason = 0;
                    }
                    ptQueryResultItem.DissatisfyReasonList.Add(item);
                }
            }
        }

        /// <summary>
        /// Same consumption with doubleNum 1.
        /// </summary>
        public bool CimeliaConsumeDeal(PlayerCityInfo city, LevelRequireBase requireLevel, int num, out ArrayList backList)
        {
            return this.CimeliaConsumeDeal(city, requireLevel, num, 1, out backList);
        }

        /// <summary>
        /// Returns false without consuming anything when the emperor's player cannot be found.
        /// Otherwise it asks the player to consume doubleNum × RequireNum × num of each required
        /// item through AsyncConsumeBagGoods and returns true. Holdings are not compared with the
        /// requirement here, so any check has to happen before this call.
        /// </summary>
        public bool CimeliaConsumeDeal(PlayerCityInfo city, LevelRequireBase requireLevel, int num, int doubleNum, out ArrayList backList)
        {
            backList = new ArrayList();
            PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
            if (player == null)
            {
                return false;
            }
            if ((requireLevel != null) && (requireLevel.CimeliaRequireList != null))
            {
                int savingRate = 0;
                foreach (CimeliaRequireInfo info in requireLevel.CimeliaRequireList)
                {
                    int num2 = (((doubleNum * info.RequireNum) * num) * (100 - savingRate)) / 100;
                    player.AsyncConsumeBagGoods(info.CimeliaID, num2, 0, "", true);
                }
            }
            return true;
        }

        /// <summary>
        /// Consumes the requirement once, with num 1.
        /// </summary>
        public bool CimeliaConsumeDeal(PlayerCityInfo city, LevelRequireBase requireLevel, out ArrayList backList)
        {
            return this.CimeliaConsumeDeal(city, requireLevel, 1, out backList);
        }

        /// <summary>
        /// Starts building or upgrading the official building by one level. The cap is the lower of
        /// the table's max level and the city-type limit. That limit is the first comma field of
        /// the BuildLevelLimitForCityType entry for this CityType, plus 5 for a type-0 city whose
        /// emperor's official grade is at least 0x11, and another 5 if the grade is above 0x11; a
        /// limit of 20 with grade 0x12 gives 30.
        /// </summary>
        public ErrInfo OfficialBuildUpgradeDeal(PlayerCityInfo city, int doubleNum)
        {
            int maxLevel = OfficialLevelInfoManager.Instance.GetMaxLevel();
            string openConditionCity = HTBaseFunc.DepartStr(HTBaseFunc.GetParmStr(ConfigInfo.Instance.BuildLevelLimitForCityType, city.CityType.ToString()), ",", 0);
            int value = HTBaseFunc.StringToInt32("0" + openConditionCity);
            if ((city.Emperor.OfficialPos.Grade >= 0x11) && (city.CityType == 0))
            {
                value += 5;
            }
            if ((city.Emperor.OfficialPos.Grade > 0x11) && (city.CityType == 0))
            {
                value += 5;
            }
            maxLevel = Math.Min(maxLevel, value);
            // At or above the cap, it returns error 0x65 with string "126" and changes nothing.
            if (city.BaseInfo.OfficialLevel >= maxLevel)
            {
                return new ErrInfo(0x65, StringConfig.Instance.GetString("126"));
            }
            // Level 0 means the building does not exist yet, so the status is Building rather than
            // Upgrading.
            if (city.BaseInfo.OfficialLevel == 0)
            {
                city.BaseInfo.OfficialBuildStatus = EnumBuildStatus.Building;
            }
            else
            {
                city.BaseInfo.OfficialBuildStatus = EnumBuildStatus.Upgrading;
            }
            city.BaseInfo.OfficialBuildStartTime = FengShenNetwork.Instance.GetTime(0);
            // Start time and duration are set before resources are taken;
            // GetOfficialBuildTimeSpend receives the target level and doubleNum.
            city.BaseInfo.OfficialBuildSpend = city.GetOfficialBuildTimeSpend(city.BaseInfo.OfficialLevel + 1, doubleNum);
            // Costs come from the next level's entry and are charged once with doubleNum applied,
            // for both resources and cimelia.
            OfficialLevelInfo item = OfficialLevelInfoManager.Instance.GetItem(city.BaseInfo.OfficialLevel + 1);
            ArrayList backList = null;
            this.ResourceConsumeDeal(city, item, 1, doubleNum, out backList);
            ArrayList list2 = null;
            this.CimeliaConsumeDeal(city, item, 1, doubleNum, out list2);
            // When NoSave is set, nothing is written and no build timer is added, although status,
            // times and resources have already changed in memory.
            if (!ConfigInfo.Instance.NoSave)
            {
                // FinishParams carry the city, doubleNum and target level in that order, and the
                // callback reads them by index.
                DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveOfficialBuildUpgradeDealItem(city, null, new DbAccessItem.OnFinishAsync(this.OnSaveOfficialBuildUpgradeDealFinish), new object[] { city, doubleNum, city.BaseInfo.OfficialLevel + 1 }, true);
                DbAccessPool.MainDbAccess.Push(dbAccessItem);
                city.Emperor.AddOfficialBuildTimer(city, false);
            }
            return new ErrInfo();
        }

        private void OnSaveOfficialBuildUpgradeDealFinish(DbAccessItem dbAccessItem)
        {
            // It only logs when the save reports a non-zero ErrCode; the in-memory upgrade state
            // is not changed back.
            PlayerCityInfo finishParam = (PlayerCityInfo) dbAccessItem.FinishParams[0];
            int num2 = (int) dbAccessItem.FinishParams[2];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveOfficialBuildUpgradeDeal Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.", new object[] { finishParam.CityID, num2, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg });
            }
        }

        /// <summary>
        /// Cancels the official building job. The status returns to Normal in every case, but the
        /// refund, the save, the timer kill and the decrement of CurrBuildUpgradeNum happen only
        /// when NoSave is off.
        /// </summary>
        public ErrInfo CancelOfficialBuildUpgradeDeal(PlayerCityInfo city)
        {
            city.BaseInfo.OfficialBuildStatus = EnumBuildStatus.Normal;
            if (!ConfigInfo.Instance.NoSave)
            {
                OfficialLevelInfo item = OfficialLevelInfoManager.Instance.GetItem(city.BaseInfo.OfficialLevel + 1);
                // The refund is based on the next level's requirements at the city's cancel back
                // rate, through the overload that uses num and doubleNum of 1.
                double cancelBackRate = city.GetCancelBackRate();
                ArrayList backList = null;
                this.ResourceBackDeal(city, item, cancelBackRate, out backList);
                DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveCancelOfficialBuildUpgradeDealItem(city, new DbAccessItem.OnFinishAsync(this.OnSaveCancelOfficialBuildUpgradeDealFinish), new object[] { city, city.BaseInfo.OfficialLevel + 1 }, true);
                DbAccessPool.MainDbAccess.Push(dbAccessItem);
                // The pending build timer is killed, and its ID is reset to -1.
                SortedParamTimer.GetInstance().KillTimer(city.BaseInfo.OfficialBuildTimerID);
                city.BaseInfo.OfficialBuildTimerID = -1L;
                city.CurrBuildUpgradeNum--;
            }
            return new ErrInfo();
        }

        /// <summary>
        /// Logs a failed cancel save with the city ID and the target level from FinishParams[1];
        /// nothing is rolled back.
        /// </summary>
        private void OnSaveCancelOfficialBuildUpgradeDealFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo finishParam = (PlayerCityInfo) dbAccessItem.FinishParams[0];
            int num = (int) dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveCancelOfficialBuildUpgradeDeal Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.", new object[] { finishParam.CityID, num, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg });
            }
        }
    }
}
