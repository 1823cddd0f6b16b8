/*
 * Works out what an arriving army takes from its target, builds a city's defence army, tops up
 * generals' soldiers from the city's stock, resets a force before a fight and schedules occupy
 * arrivals. CalcRobbedResource reads the target field, turns the army's carrying capacity into
 * amounts in army.TakeResourceList and subtracts them from a robbed player city in memory.
 * CreateCityDefenceArmy picks generals named in the defence tactics first, then calls the list
 * overload of AutoSupplyGeneralLeadSoldier and fills the remaining slots by a strength ranking.
 * Each AutoSupplyGeneralLeadSoldier overload changes general and stock counts in memory at once,
 * then pushes one save item to MainDbAccess. The save callbacks only log failures and leave those
 * in-memory changes in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// 保存抢劫资源到达事件完成
        /// </summary>
        private void OnSaveArmyRobArriaveFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] must be the ArmyInfo given when the save item was built, or the cast
            // throws. On a failed save only a log line is written; nothing set on the army or
            // field is reverted.
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            if(dbAccessItem.Result.ErrCode != DbAccessError.EE_SUCCESS)
            {
                SvLogger.Error("SaveArmyRobArriave Fail : ArmyID = {0}, CityID = {1}, TargetPos = {2}*{3}, ErrCode = {4}, ErrMsg = {5}.", army.ArmyID, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                return ;
            }
        }
        /// <summary>
        /// 计算抢劫的资源,并写入数据库帐里
        /// </summary>
        private string CalcRobbedResource(ArmyInfo army)
        {
            // The field at the target position drives every branch below: whether it holds a city,
            // its type and level, its last rob time and its owner.
            MapFieldInfo targetField = MapManager.Instance.GetField(army.TargetPos);
            DateTime now = FengShenNetwork.Instance.GetTime(DateTimeKind.Unspecified);

            // Only rob, revolt, and occupy aimed at a field with a city take resources. Occupying
            // an empty field, or any other task, skips the whole block and returns an empty
            // string.
            if (army.Task == EnumArmyTask.Rob ||               //抢资源
                (army.Task == EnumArmyTask.Occupy && targetField.HasBuildCity) ||   //占领城池
                army.Task == EnumArmyTask.Revolt)              //募兵
            {
                //计算抢资源的量
                int robbedValue = 0;
                // Carrying capacity is the sum of Num times soldier heft over all leads. Example:
                // 100 soldiers of heft 2.0 plus 50 of heft 1.5 give 200 + 75 = 275. A general with
                // no LeadSoldier adds nothing, and a null lead table leaves the capacity at 0.
                if (army.GeneralLeadList != null)
                {
                    double totalSoldierHeft = robbedValue;
                    foreach (ArmyGeneralLeadInfo lead in army.GeneralLeadList.Values)
                    {
                        if (lead.General.LeadSoldier != null)
                            totalSoldierHeft += lead.Num * army.GetSoldierHeft(lead.General.LeadSoldier, lead.General);
                    }
                    // The cast truncates toward zero, so a capacity of 274.9 becomes 274.
                    robbedValue = (int)totalSoldierHeft;
                }
                // A null list is replaced by an empty one, so the resource loops below simply run
                // zero times.
                ArrayList arrNeedProduceResources = ResourceInfoManager.Instance.GetNeedProduceResourceList();
                if (arrNeedProduceResources == null)
                    arrNeedProduceResources = new ArrayList();
                if (!targetField.HasBuildCity)
                { 
                    // An empty field can be robbed at most once per hour, strictly after
                    // LastRobTime plus one hour. Example: last rob at 10:00 rejects at 10:59 with
                    // message "209" and allows at 11:00:01. LastRobTime is reset before the yield
                    // is known, so an attempt that takes nothing still starts the cooldown.
                    if (targetField.LastRobTime.AddHours(1) < now)
                    {
                        //计算资源+带走重量
                        targetField.LastRobTime = now;
                        // The first producible resource whose FieldAddTypes contains the field
                        // type's integer written as text wins. If none matches, the army takes
                        // nothing, but the cooldown was still reset.
                        EnumNamed robbedResource = EnumNamed.None;
                        foreach (ResourceInfo resource in arrNeedProduceResources)
                        {
                            if (resource.FieldAddTypes.Contains(((int)targetField.FieldType).ToString()))
                            {
                                robbedResource = resource.NamedID;
                                break;
                            }
                        }
                        // Capacity is capped by the field level's ResourceNum. Example: capacity
                        // 275 against ResourceNum 200 gives 200. With no level entry the cap stays
                        // 0, so nothing is taken.
                        int maxResource = 0;
                        MapFieldLevelInfo fieldLevel = MapFieldLevelInfoManager.Instance.GetItem(targetField.FieldType, targetField.Level);
                        if (fieldLevel != null)
                            maxResource = fieldLevel.ResourceNum;
                        if (robbedValue > maxResource)
                            robbedValue = maxResource;

                        if (robbedResource != EnumNamed.None)
                        {
                            if (robbedValue > 0)
                            {
                                //需要考虑受惠人物品对此次出征的影响
                                if (army.City.Emperor != null)
                                {
                                    // GetLimitState is asked about the robbing emperor. Only
                                    // results 1 and 2 change the amount, through GetLimitDealNum,
                                    // and the long result is cast back to int. Any other result
                                    // keeps the capped amount.
                                    long actualRobbedValue = 0;
                                    int ret = GetLimitState(army.City.Emperor);
                                    if(ret == 1 || ret == 2)
                                    {
                                        actualRobbedValue = GetLimitDealNum(ret, robbedValue);
                                        robbedValue = (int)actualRobbedValue;
                                    }                             
                                }

                                // The indexer overwrites any earlier entry for the same resource
                                // rather than adding to it.
                                army.TakeResourceList[robbedResource] = robbedValue;
                            }
                        }
                    }
                    else
                    {
                        // A non-empty return is a refusal message taken from StringConfig. Every
                        // path that does not refuse returns the empty string at the end.
                        return StringConfig.Instance.GetString("209");
                    }
                }
                else
                { 
                    //抢劫玩家家的
                    EmperorInfo ei = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
                    // If the owning emperor or the city is not found, nothing is taken and the
                    // method falls through to the empty-string return.
                    PlayerCityInfo city = null;

                    if (ei != null)
                    {
                        city = ei.GetCity(targetField.CityID);

                        // RegularityCalc is run with the same now before the daily count check and
                        // the stock reads. The amounts read below are therefore those left after
                        // that call.
                        if (city != null)
                        {
                            //计算收到物品
                            ei.RegularityCalc(city, now);

                            //检查是否抢劫超过三次
                            int count = city.GetRobbedCountToday(army.City.Emperor.UserID, now);
                            // Robberies are counted per robbing UserID per day. Reaching
                            // ConfigInfo.CityRobbedCountEveryDay refuses with message "210" before
                            // anything is subtracted.
                            if (count >= ConfigInfo.Instance.CityRobbedCountEveryDay)
                            {
                                return StringConfig.Instance.GetString("210");
                            }

                            //声望比算系数
                            double reputationK = (ei.Reputation + 1) * 1.0 /  (army.City.Emperor.Reputation + 1);
                            reputationK = Math.Max(Math.Min(reputationK, 1),0.25);
                            long totalRobbedValue = 0;
                            // The capacity is kept in carryValue because robbedValue is reused as
                            // scratch for each resource share below.
                            int carryValue = robbedValue;
                            Dictionary<EnumNamed, int> robbedResources = new Dictionary<EnumNamed, int>();
                            // Occupying a city takes only gold, scaled by K. Example: Gold 1000
                            // with K 0.5 gives a share of 500.
                            if (army.Task == EnumArmyTask.Occupy)
                            {
                                robbedValue = (int)(city.BaseInfo.Gold * reputationK);
                                totalRobbedValue += robbedValue;
                                robbedResources[EnumNamed.Gold] = robbedValue;
                            }

                            // Rob and revolt take each producible resource, but only the part
                            // above the depot-protected amount, scaled by K. Example: Num 800,
                            // saved 300, K 0.5 gives (800 - 300) * 0.5 = 250. Stock at or below
                            // saved gives 0. Gold is not taken on this path.
                            if (army.Task != EnumArmyTask.Occupy)
                            {
                                foreach (ResourceInfo resource in arrNeedProduceResources)
                                {
                                    int saved = city.GetResourceDepotSaved(resource);
                                    CityResourceInfo cityResource = city.BaseInfo.GetResource(resource.NamedID);
                                    int num = (cityResource == null ? 0 : (int)cityResource.Num);

                                    robbedValue = (int)((num > saved ? (num - saved) : 0) * reputationK);
                                    totalRobbedValue += robbedValue;
                                    robbedResources[resource.NamedID] = robbedValue;
                                }
                            }

                            //减去该城市资源
                            int takedValueTotal = 0;

                            //需要考虑受惠人物品对此次出征的影响
                            long actualRobbedValue = 0;
                            // The limit state is read once and applied to every resource in the
                            // loop. If the robber has no emperor, ret stays 0 and no limit is
                            // applied.
                            int ret = 0;
                            if (army.City.Emperor != null)
                            {
                                ret = GetLimitState(army.City.Emperor);
                            }

                            
                            foreach(KeyValuePair<EnumNamed, int> kvp in robbedResources)
                            {
                                // Each share is scaled by min(carry / total, 1), so the sum fits
                                // the capacity. Example: shares 250 and 150 (total 400) with carry
                                // 200 give ratio 0.5, so 125 and 75. When carry is at least the
                                // total, the full shares are taken. Each product is truncated
                                // separately.
                                robbedValue = (int)(kvp.Value * Math.Min(carryValue * 1.0 / (totalRobbedValue), 1));

                                // The limit is applied after the proportional scaling, per
                                // resource, so it can only change the already-scaled amount.
                                if (ret == 1 || ret == 2)
                                {
                                    actualRobbedValue = GetLimitDealNum(ret, robbedValue);
                                    robbedValue = (int)actualRobbedValue;
                                }     

                                // The amount is recorded on the army and subtracted from the city
                                // in memory; this method issues no save of the city. Gold comes
                                // out of BaseInfo.Gold, and other resources out of their record
                                // only when one exists.
                                army.TakeResourceList[kvp.Key] = robbedValue;
                                // takedValueTotal decides below whether the attack counts toward
                                // the daily limit. If the total is 0, the method returns message
                                // "211" and records no robbery; every subtraction was 0 in that
                                // case.
                                takedValueTotal += robbedValue;
                                if (kvp.Key == EnumNamed.Gold)
                                    city.BaseInfo.Gold -= robbedValue;
                                else
                                { 
                                    CityResourceInfo cityResource = city.BaseInfo.GetResource(kvp.Key);
                                    if (cityResource != null)
                                        cityResource.Num -= robbedValue;
                                }
                            }    

                                
                            //抢劫次数+1
                            if (takedValueTotal > 0)
                                city.RecRobbed(army.City.Emperor.UserID, now);
                            else
                                return StringConfig.Instance.GetString("211");
                        }
                    }   
                }
            }
            // Reached on success and on every case that took nothing without a refusal message.
            return "";
        }

        /// <summary>
        /// 创建一个城池的防御部队
        /// </summary>
        private ArmyInfo CreateCityDefenceArmy(PlayerCityInfo city, CityDefenceTacticsInfo targetDefenceTactics, ArrayList targetGeneralList)
        {
            // Leads get consecutive OrderIDs from 0 upward: tactics generals first in slot order 1
            // to 5, then the auto-picked generals in ranking order.
            int orderID = 0;
            // Counts non-empty tactics slots, even when the named general is not found. Example:
            // three names with two found gives a limit of 3, two leads, and room for one
            // auto-picked general.
            int maxGeneralCount = 0;
            Hashtable generalLeadList = new Hashtable();
            ArmyGeneralLeadInfo lead;
            GeneralInfo general;
            // With no tactics, this block is skipped and the limit falls back to 5 below.
            if (targetDefenceTactics != null)
            {
                //守城策略中的武将
                if (targetDefenceTactics.General1 != "")
                {
                    maxGeneralCount ++;
                    lead = null;
                    // The first general in targetGeneralList whose name matches slot 1 becomes a
                    // lead. The loop stops at that match.
                    foreach (object obj in targetGeneralList)
                    {
                        general = (GeneralInfo)obj;
                        if (general.Name == targetDefenceTactics.General1)
                        {
                            // The lead starts with the general's current soldier type and count,
                            // the slot's MagicUse and all loss and injury counters at zero.
                            lead = new ArmyGeneralLeadInfo();
                            lead.OrderID = orderID;
                            ++orderID;
                            lead.General = general;
                            lead.ExpectLeadSoldier = general.LeadSoldier;
                            lead.MagicUse = targetDefenceTactics.MagicUse1;
                            lead.Num = general.LeadSoldierNum;
                            lead.LossNum = 0;
                            lead.InjuredRate = 0;
                            lead.InjuredNum = 0;
                            generalLeadList.Add(general.Name, lead);
                            break;
                        }
                    }
                    // The removal happens after the loop because changing an ArrayList while a
                    // foreach enumerates it throws. It also changes the caller's list, and keeps
                    // the matched general from being matched again by a later slot.
                    if (lead != null)
                        targetGeneralList.Remove(lead.General);
                }
                // Slot 2 repeats the slot 1 steps with General2 and MagicUse2.
                if (targetDefenceTactics.General2 != "")
                {
                    maxGeneralCount ++;
                    lead = null;
                    foreach (object obj in targetGeneralList)
                    {
                        general = (GeneralInfo)obj;
                        if (general.Name == targetDefenceTactics.General2)
                        {
                            lead = new ArmyGeneralLeadInfo();
                            lead.OrderID = orderID;
                            ++orderID;
                            lead.General = general;
                            lead.ExpectLeadSoldier = general.LeadSoldier;
                            lead.MagicUse = targetDefenceTactics.MagicUse2;
                            lead.Num = general.LeadSoldierNum;
                            lead.LossNum = 0;
                            lead.InjuredRate = 0;
                            lead.InjuredNum = 0;
                            generalLeadList.Add(general.Name, lead);
                            break;
                        }
                    }
                    if (lead != null)
                        targetGeneralList.Remove(lead.General);
                }
                // Slot 3 repeats the same steps with General3 and MagicUse3.
                if (targetDefenceTactics.General3 != "")
                {
                    maxGeneralCount ++;
                    lead = null;
                    foreach (object obj in targetGeneralList)
                    {
                        general = (GeneralInfo)obj;
                        if (general.Name == targetDefenceTactics.General3)
                        {
                            lead = new ArmyGeneralLeadInfo();
                            lead.OrderID = orderID;
                            ++orderID;
                            lead.General = general;
                            lead.ExpectLeadSoldier = general.LeadSoldier;
                            lead.MagicUse = targetDefenceTactics.MagicUse3;
                            lead.Num = general.LeadSoldierNum;
                            lead.LossNum = 0;
                            lead.InjuredRate = 0;
                            lead.InjuredNum = 0;
                            generalLeadList.Add(general.Name, lead);
                            break;
                        }
                    }
                    if (lead != null)
                        targetGeneralList.Remove(lead.General);
                }
                // Slot 4 repeats the same steps with General4 and MagicUse4.
                if (targetDefenceTactics.General4 != "")
                {
                    maxGeneralCount ++;
                    lead = null;
                    foreach (object obj in targetGeneralList)
                    {
                        general = (GeneralInfo)obj;
                        if (general.Name == targetDefenceTactics.General4)
                        {
                            lead = new ArmyGeneralLeadInfo();
                            lead.OrderID = orderID;
                            ++orderID;
                            lead.General = general;
                            lead.ExpectLeadSoldier = general.LeadSoldier;
                            lead.MagicUse = targetDefenceTactics.MagicUse4;
                            lead.Num = general.LeadSoldierNum;
                            lead.LossNum = 0;
                            lead.InjuredRate = 0;
                            lead.InjuredNum = 0;
                            generalLeadList.Add(general.Name, lead);
                            break;
                        }
                    }
                    if (lead != null)
                        targetGeneralList.Remove(lead.General);
                }
                // Slot 5 repeats the same steps with General5 and MagicUse5.
                if (targetDefenceTactics.General5 != "")
                {
                    maxGeneralCount ++;
                    lead = null;
                    foreach (object obj in targetGeneralList)
                    {
                        general = (GeneralInfo)obj;
                        if (general.Name == targetDefenceTactics.General5)
                        {
                            lead = new ArmyGeneralLeadInfo();
                            lead.OrderID = orderID;
                            ++orderID;
                            lead.General = general;
                            lead.ExpectLeadSoldier = general.LeadSoldier;
                            lead.MagicUse = targetDefenceTactics.MagicUse5;
                            lead.Num = general.LeadSoldierNum;
                            lead.LossNum = 0;
                            lead.InjuredRate = 0;
                            lead.InjuredNum = 0;
                            generalLeadList.Add(general.Name, lead);
                            break;
                        }
                    }
                    if (lead != null)
                        targetGeneralList.Remove(lead.General);
                }
            }
            // No tactics, or all five slots empty, lets up to 5 generals be auto-picked. The
            // auto-pick below runs only while the lead table is short of this limit.
            if (maxGeneralCount <= 0)
                maxGeneralCount = 5;

            //选择城中武将
            if (generalLeadList.Count < maxGeneralCount)
            {
                //选取武将
                ArrayList list = new ArrayList();
                // First pass: idle or guarding generals with a soldier type and auto-supply
                // switched on. Any general named in a tactics slot is excluded by name, even if
                // that general was not found earlier.
                foreach (object obj in city.GeneralList.Values)
                {
                    general = (GeneralInfo)obj;
                    if ((general.State == EnumGeneralStatus.Idle || general.State == EnumGeneralStatus.CityGuard) &&
                        general.LeadSoldier != null && general.AutoSupplySoldier > 0)
                    {
                        if (targetDefenceTactics == null ||
                            (targetDefenceTactics.General1 != general.Name &&
                            targetDefenceTactics.General2 != general.Name &&
                            targetDefenceTactics.General3 != general.Name &&
                            targetDefenceTactics.General4 != general.Name &&
                            targetDefenceTactics.General5 != general.Name))
                        {
                            list.Add(general);
                        }
                    }
                }

                // These generals are topped up from city stock before ranking, so the counts
                // compared below are the counts after supply. This call also queues its own save.
                AutoSupplyGeneralLeadSoldier(city, list);

                // Second pass adds eligible generals with auto-supply off that already hold
                // soldiers. Auto-supply generals still at zero after topping up remain in the list
                // and are dropped by the count check below.
                foreach (object obj in city.GeneralList.Values)
                {
                    general = (GeneralInfo)obj;
                    if ((general.State == EnumGeneralStatus.Idle || general.State == EnumGeneralStatus.CityGuard) &&
                        general.LeadSoldier != null && general.AutoSupplySoldier <= 0 && general.LeadSoldierNum>0)
                    {
                        if (targetDefenceTactics == null ||
                            (targetDefenceTactics.General1 != general.Name &&
                            targetDefenceTactics.General2 != general.Name &&
                            targetDefenceTactics.General3 != general.Name &&
                            targetDefenceTactics.General4 != general.Name &&
                            targetDefenceTactics.General5 != general.Name))
                        {
                            list.Add(general);
                        }
                    }
                }
                //按照兵种 *（4个兵种克制 * 当前人数）排序
                ArrayList list2 = new ArrayList();
                // Insertion sort into list2, strongest first. Strength is the table value at the
                // new general's camp and its own soldier class, times its soldier count.
                foreach (object obj in list)
                {
                    general = (GeneralInfo)obj;
                    if (general.LeadSoldier != null && general.LeadSoldierNum>0)
                    {
                        //计算好武将的兵种排序
                        int index = 0;
                        foreach (GeneralInfo item in list2)
                        {
                            // The table is indexed [camp, soldier class] and rebuilt on each
                            // comparison. An out-of-range camp or class stops the scan, so the
                            // general goes in at the current index, which is the front when it is
                            // compared first.
                            double[,] StrengthCitySoldier = { { 0, 2.0, 1.0, 2.2, 6.5 }, { 0, 2.3, 1.3, 2.1, 6.8 }, { 0, 1.8, 0.8, 2.4, 6.3 }, { 0, 2.2, 1.2, 2.3, 6.7 } };
                            //循环4种兵例的攻击能力
                            if (StrengthCitySoldier.GetUpperBound(0) < general.LeadSoldier.Camp
                                || StrengthCitySoldier.GetUpperBound(1) < (int)general.LeadSoldier.SoldierClass)
                            {
                                break;
                            }
                            // Both sides use the new general's camp row but each side's own class
                            // column. Example: camp 0, class 2 (1.0) with 100 soldiers scores 100,
                            // against class 1 (2.0) with 40 soldiers scoring 80, so the new
                            // general is placed before that one. Equal scores do not break, so
                            // ties keep arrival order.
                            if (StrengthCitySoldier[general.LeadSoldier.Camp, (int)general.LeadSoldier.SoldierClass] * general.LeadSoldierNum
                                > StrengthCitySoldier[general.LeadSoldier.Camp, (int)item.LeadSoldier.SoldierClass] * item.LeadSoldierNum)
                            {
                                break;
                            }
                            ++index;
                        }
                        if (index >= list2.Count)
                            list2.Add(general);
                        else
                            list2.Insert(index,general);

                    }
                }
                // Ranked generals are added until the table reaches the limit, counting tactics
                // generals. Example: limit 5 with 2 tactics leads adds at most 3 more. Auto-picked
                // leads use no magic.
                foreach (object obj in list2)
                {
                    general = (GeneralInfo)obj;
                    lead = new ArmyGeneralLeadInfo();
                    lead.OrderID = orderID;
                    ++orderID;
                    lead.General = general;
                    lead.ExpectLeadSoldier = general.LeadSoldier;
                    lead.MagicUse = 0;
                    lead.Num = general.LeadSoldierNum;
                    lead.LossNum = 0;
                    lead.InjuredRate = 0;
                    lead.InjuredNum = 0;
                    // Keyed by general name; Hashtable.Add throws if the name is already a key.
                    // Tactics names were excluded above, so the two phases do not overlap.
                    generalLeadList.Add(general.Name, lead);

                    if (generalLeadList.Count >= maxGeneralCount)
                        break;
                }
            }


            // Returns null when no general could be assigned. Otherwise ArmyManager builds the
            // army from the lead table.
            if (generalLeadList.Count > 0)
            {
                return ArmyManager.Instance.CreateCityDefenceArmy(city, generalLeadList);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 自动补充标记武将的兵量
        /// </summary>
        private void AutoSupplyGeneralLeadSoldier(PlayerCityInfo city)
        {
            // Covers all idle or guarding generals in the city. leadList records each change as
            // general, stock and amount, but here it is only checked for being non-empty.
            ArrayList leadList = new ArrayList();
            ArrayList citySoldierList = new ArrayList();
            ArrayList leadSoldierList = new ArrayList();

            if (city.GeneralList != null)
            {
                ArrayList arrGeneral = new ArrayList();
                foreach (object obj in city.GeneralList.Values)
                {
                    GeneralInfo general = (GeneralInfo)obj;
                    // Eligible generals are insertion-sorted by Level, then Command, then GenGu,
                    // all descending. A later general equal on all three goes after the earlier
                    // ones.
                    if (general.State == EnumGeneralStatus.Idle || general.State == EnumGeneralStatus.CityGuard)
                    {
                        if (general.LeadSoldier != null && general.AutoSupplySoldier > 0)
                        {
                            int index = 0;
                            foreach (GeneralInfo item in arrGeneral)
                            {
                                if (general.Level > item.Level)
                                {
                                    break;
                                }
                                else if (general.Level == item.Level)
                                {
                                    if (general.Command > item.Command)
                                    {
                                        break;
                                    }
                                    else if (general.Command == item.Command)
                                    {
                                        if (general.GenGu > item.GenGu)
                                        {
                                            break;
                                        }
                                    }
                                }
                                ++index;
                            }
                            if (index >= arrGeneral.Count)
                                arrGeneral.Add(general);
                            else
                                arrGeneral.Insert(index, general);
                        }
                    }
                }

                foreach (object obj in arrGeneral)
                {
                    GeneralInfo general = (GeneralInfo)obj;
                    if (general.State == EnumGeneralStatus.Idle || general.State == EnumGeneralStatus.CityGuard)
                    {
                        if (general.LeadSoldier != null && general.AutoSupplySoldier > 0)
                        {
                            // The general draws from the city's held stock of its own soldier ID.
                            // Higher-ranked generals draw first, so a short stock leaves the
                            // lower-ranked ones with less or nothing.
                            CitySoldierInfo citySoldier = city.GetHoldedSoldier(general.LeadSoldier.SoldierID);
                            if (citySoldier != null && citySoldier.Num > 0)
                            {
                                // The target is Command / Population, truncated, minus what the
                                // general holds, capped by the stock. Example: Command 500,
                                // Population 2 gives 250; holding 180 with 50 in stock adds
                                // min(70, 50) = 50. Holding 300 gives -50, which moves 50 soldiers
                                // back into stock; this path needs stock above 0.
                                int addNum = Math.Min((int)(general.Command / citySoldier.SoldierItem.Population) - general.LeadSoldierNum, citySoldier.Num);
                                if (addNum != 0)
                                {
                                    general.LeadSoldierNum += addNum;
                                    citySoldier.Num -= addNum;

                                    // Several generals can share one stock entry, so stocks are
                                    // listed once each. Every changed general is listed once.
                                    if (!citySoldierList.Contains(citySoldier))
                                        citySoldierList.Add(citySoldier);
                                    leadSoldierList.Add(general);
                                    leadList.Add(new object[] { general, citySoldier, addNum });
                                }
                                
                            }
                        }
                    }
                }
                if (leadList.Count > 0)
                {
                    // All changes go into one save item on MainDbAccess. The callback receives the
                    // city and both lists. The counts were already changed in memory before the
                    // save runs.
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(city, citySoldierList, leadSoldierList, new DbAccessItem.OnFinishAsync(OnSaveArmySoldierAdjustForAutoSupplyFinish), new object[] { city, citySoldierList, leadSoldierList }, true);
                    DbAccessPool.MainDbAccess.Push(dbAccessItem);
                }
            }
        }

        /// <summary>
        /// 自动补充标记武将的兵量
        /// </summary>
        private void AutoSupplyGeneralLeadSoldier(PlayerCityInfo city, CityDefenceTacticsInfo targetDefenceTactics)
        {
            // Variant limited to generals named in one of the five tactics slots, taken in the
            // city's GeneralList enumeration order with no ranking. A null tactics object or a
            // null general list does nothing.
            ArrayList leadList = new ArrayList();
            ArrayList citySoldierList = new ArrayList();
            ArrayList leadSoldierList = new ArrayList();

            if (city.GeneralList != null && targetDefenceTactics !=null)
            {
                foreach (GeneralInfo general in city.GeneralList.Values)
                {
                    if (general.State == EnumGeneralStatus.Idle || general.State == EnumGeneralStatus.CityGuard)
                    {
                        if (targetDefenceTactics.General1 == general.Name ||
                            targetDefenceTactics.General2 == general.Name ||
                            targetDefenceTactics.General3 == general.Name ||
                            targetDefenceTactics.General4 == general.Name ||
                            targetDefenceTactics.General5 == general.Name)
                        {
                            if (general.LeadSoldier != null && general.AutoSupplySoldier > 0)
                            {
                                CitySoldierInfo citySoldier = city.GetHoldedSoldier(general.LeadSoldier.SoldierID);
                                if (citySoldier != null && citySoldier.Num > 0)
                                {
                                    // Uses the same arithmetic as the whole-city overload: the
                                    // Command / Population target minus the current count, capped
                                    // by stock, so the amount can be negative.
                                    int addNum = Math.Min((int)(general.Command / citySoldier.SoldierItem.Population) - general.LeadSoldierNum, citySoldier.Num);
                                    if (addNum != 0)
                                    {
                                        general.LeadSoldierNum += addNum;
                                        citySoldier.Num -= addNum;

                                        if (!citySoldierList.Contains(citySoldier))
                                            citySoldierList.Add(citySoldier);
                                        leadSoldierList.Add(general);
                                        leadList.Add(new object[] { general, citySoldier, addNum });
                                    }
                                }
                            }
                        }
                    }
                }
                if (leadList.Count > 0)
                {
                    // Changed stocks and generals are saved together in one item, as in the other
                    // overloads.
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(city, citySoldierList, leadSoldierList, new DbAccessItem.OnFinishAsync(OnSaveArmySoldierAdjustForAutoSupplyFinish), new object[] { city, citySoldierList, leadSoldierList }, true);
                    DbAccessPool.MainDbAccess.Push(dbAccessItem);
                }
            }
        }

        /// <summary>
        /// Topping-up over a caller-supplied list, ranked by Level, Command and GenGu as in the
        /// whole-city overload. It does not check that the generals belong to the city. An empty
        /// list does nothing. CreateCityDefenceArmy calls this before ranking its candidates.
        /// </summary>
        private void AutoSupplyGeneralLeadSoldier(PlayerCityInfo city, System.Collections.ArrayList generalList)
        {
            System.Collections.ArrayList leadList = new System.Collections.ArrayList();
            System.Collections.ArrayList citySoldierList = new System.Collections.ArrayList();
            System.Collections.ArrayList leadSoldierList = new System.Collections.ArrayList();

            if (generalList.Count > 0)
            {
                ArrayList arrGeneral = new ArrayList();
                foreach (object obj in generalList)
                {
                    GeneralInfo general = (GeneralInfo)obj;
                    if (general.State == EnumGeneralStatus.Idle || general.State == EnumGeneralStatus.CityGuard)
                    {
                        if (general.LeadSoldier != null && general.AutoSupplySoldier > 0)
                        {
                            int index = 0;
                            foreach (GeneralInfo item in arrGeneral)
                            {
                                if (general.Level > item.Level)
                                {
                                    break;
                                }
                                else if (general.Level == item.Level)
                                {
                                    if (general.Command > item.Command)
                                    {
                                        break;
                                    }
                                    else if (general.Command == item.Command)
                                    {
                                        if (general.GenGu > item.GenGu)
                                        {
                                            break;
                                        }
                                    }
                                }
                                ++index;
                            }
                            if (index >= arrGeneral.Count)
                                arrGeneral.Add(general);
                            else
                                arrGeneral.Insert(index, general);
                        }
                    }
                }

                foreach (object obj in arrGeneral)
                {
                    GeneralInfo general = (GeneralInfo)obj;
                    if (general.State == EnumGeneralStatus.Idle || general.State == EnumGeneralStatus.CityGuard)
                    {
                        if (general.LeadSoldier != null && general.AutoSupplySoldier > 0)
                        {
                            CitySoldierInfo citySoldier = city.GetHoldedSoldier(general.LeadSoldier.SoldierID);
                            if (citySoldier != null && citySoldier.Num > 0)
                            {
                                // With the same formula, for example Command 300, Population 3 and
                                // holding 90 with 4 in stock gives min(10, 4) = 4.
                                int addNum = Math.Min( (int)(general.Command / citySoldier.SoldierItem.Population) - general.LeadSoldierNum, citySoldier.Num);
                                if (addNum != 0)
                                {
                                    general.LeadSoldierNum += addNum;
                                    citySoldier.Num -= addNum;
                                    
                                    if(!citySoldierList.Contains(citySoldier))
                                        citySoldierList.Add(citySoldier);
                                    leadSoldierList.Add(general);
                                    leadList.Add(new object[]{general, citySoldier, addNum});
                                }
                            }
                        }
                    }
                }
                if (leadList.Count > 0)
                {
                    // The save is queued only if at least one general changed.
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(city, citySoldierList, leadSoldierList, new DbAccessItem.OnFinishAsync(OnSaveArmySoldierAdjustForAutoSupplyFinish), new object[]{city, citySoldierList, leadSoldierList}, true);
                    DbAccessPool.MainDbAccess.Push(dbAccessItem);
                }
            }
        }

        /// <summary>
        /// 保存自动兵力补充操作到达事件
        /// </summary>
        private void OnSaveArmySoldierAdjustForAutoSupplyFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] is the city placed there by the AutoSupply overloads. On failure the
            // error is logged, and the in-memory soldier counts are not rolled back.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            if(dbAccessItem.Result.ErrCode != DbAccessError.EE_SUCCESS)
            {
                SvLogger.Error("SaveAutoSupplyGeneralLeadSoldier Fail : CityID = {0}, ErrCode = {1}, ErrCode = {2}.", city.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                return ;
            }
        }

        /// <summary>
        /// 战斗前，军队各项结果的初始化
        /// </summary>
        private void InitArmyBeforeFight(ArmyInfo army)
        {
            // Clears per-fight results on each lead: losses, injuries, a new empty KillList and
            // fightType. Soldier counts are left as they are. A null lead table does nothing.
            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo lead in army.GeneralLeadList.Values)
                {
                    lead.LossNum = 0;
                    lead.InjuredRate = 0;
                    lead.InjuredNum = 0;
                    lead.KillList = new Hashtable();
                    lead.fightType = false;
                }
            }
        }
        /// <summary>
        /// 为特定的部队添加出发占领已经没有占领者的地表的定时器
        /// </summary>
        public long AddArmyOccupyTimer(ArmyInfo army, bool canImmediateFinish)
        {
            // Only an occupy army that is still in GoUpTo status is scheduled. Any other army
            // returns -1 without changes.
            if (army.Task == EnumArmyTask.Occupy && army.Status == EnumArmyStatus.GoUpTo)
            {
                //计算任务时间
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
                //如果时间小于当前时间则立即执行
                if (army.ArriveTime > FengShenNetwork.Instance.GetTime(DateTimeKind.Unspecified) || !canImmediateFinish)
                {
                    //推迟该任务的执行时间
                    army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(ArmyOccupyArriave), army.ArriveTime, new object[] { army });
                    return army.TaskTimerID;
                }
                else
                {
                    // Otherwise the arrival handler runs synchronously with 0, 0 and -1 as its
                    // leading arguments. This case also returns -1, so the return value alone does
                    // not separate it from an army that was not scheduled.
                    ArmyOccupyArriave(0, 0, -1, new object[] { army });
                    return -1;
                }
            }
            return -1;
        }
    }
}
