/*
 * Turns a request to send a city's army out to rob, occupy or revolt into a marching army, and
 * also builds the idle defence army that stays in a city. Each of the three dispatch methods
 * follows the same steps: create the army, check the target, swap each general's led soldiers to
 * the requested type and count through the city's soldier pools, pay the march cost, optionally
 * use the speed-up item, then assign an ID, register the army, queue the database saves, start the
 * task timer and send out the army. Every in-memory change is recorded in three hashtables as it
 * is made: resources spent, pool counts before first touch, and generals' previous soldiers. Any
 * failure after the target check passes these records to RestoreArmyGoWarDeal, which puts the city
 * and generals back and dismisses the army. The database callbacks only log failures and do not
 * undo a dispatch that is already live in memory.
 */
using System;
using System.Collections;
using System.Text;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 管理所有军队
    /// </summary>
    public partial class ArmyManager
    {
        #region 军队出征处理

        /// <summary>
        /// 执行抢劫处理
        /// </summary>
        /// <param name="city">所属城池</param>
        /// <param name="targetPos">目标城池的坐标</param>
        /// <param name="generalLeadList">带兵武将列表</param>
        /// <param name="encampmentTimeSpend">扎营持续时间</param>
        /// <param name="speedUp">是否立即到达</param>
        /// <param name="army">出征的军队</param>
        /// <returns>错误信息</returns>
        public ErrInfo ArmyRobDeal(PlayerCityInfo city, MapPosInfo targetPos, Hashtable generalLeadList, TimeSpendInfo encampmentTimeSpend, bool speedUp, out ArmyInfo army)
        {
            // 处理结果
            ErrInfo errInfo = new ErrInfo();
            //结果，集结解散的资源
            Hashtable retHTable = new Hashtable();
            //结果，集结解散的士兵
            Hashtable retHTable2 = new Hashtable();
            //结果，集结扣留的武将
            Hashtable retHTable3 = new Hashtable();

            // 创建出征军队
            army = CreateGoWarArmy(city, targetPos, EnumArmyTask.Rob, generalLeadList, new Hashtable(), encampmentTimeSpend);
            // 检查出征军队信息
            errInfo = CheckArmyGoWarTarget(army, false);
            // A failed target check returns before any city, soldier or general state has changed,
            // so no restore is needed here; the created army is still handed back through the out
            // parameter.
            if (errInfo.ErrCode != 0)
                return errInfo;

            // Each city soldier pool touched by the swap, added once on first touch, so the
            // adjustment save writes only those pools.
            ArrayList listUpdateSoldier = new ArrayList();//修改过的士兵
            // Generals whose led soldiers are rewritten by the swap, passed to the same adjustment
            // save.
            ArrayList listLockedGenerals = new ArrayList();//锁定的武将
            //检查武将所带士兵的调整
            bool bSoldierAdjust = false;
            // With no lead list there is nothing to swap, and the flow goes straight to paying the
            // march cost.
            if(army.GeneralLeadList != null)
            {
                foreach(var ii in army.GeneralLeadList.Values)
                {
                    ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)ii;
                    // A single general whose current soldier type or count differs from the
                    // request is enough to turn on the full release-and-draw swap for every
                    // general in the list, not just for that one.
                    if(leadInfo.General.LeadSoldier != leadInfo.ExpectLeadSoldier || leadInfo.General.LeadSoldierNum != leadInfo.Num)
                        bSoldierAdjust = true;
                    // Every general is marked as on the march here, before any check that can
                    // fail; RestoreArmyGoWarDeal sets them all back to Idle.
                    leadInfo.General.State = EnumGeneralStatus.Warpath;
                }
                if(bSoldierAdjust)
                {
                    //准备士兵的解散，保存解散信息
                    foreach(var rr in army.GeneralLeadList.Values)
                    {
                        // Release pass: each general's current soldiers go back into the city's
                        // pool of that type. For example, a general leading 100 of a type whose
                        // pool holds 80 raises that pool to 180.
                        ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)rr;
                        if(leadInfo.General.LeadSoldier != null)
                        {
                            CitySoldierInfo soldierInfo = army.City.GetHoldedSoldier(leadInfo.General.LeadSoldier.SoldierID);
                            // A city with no pool for this soldier type gets an empty one added,
                            // so the released soldiers have a place to go and the restore can
                            // later find the pool by soldier ID.
                            if(soldierInfo == null)
                            {
                                soldierInfo = new CitySoldierInfo();
                                soldierInfo.City = army.City;
                                soldierInfo.SoldierItem = leadInfo.General.LeadSoldier;
                                soldierInfo.Num = 0;
                                soldierInfo.InjuredNum = 0;
                                soldierInfo.FleeNum = 0;
                                army.City.AddHoldedSoldier(soldierInfo);
                            }
                            // Only the first touch of a pool records its count, so the snapshot
                            // keeps the value from before this call even when several generals
                            // lead the same type.
                            if(!retHTable2.Contains(soldierInfo.SoldierItem.SoldierID))
                            {
                                retHTable2.Add(soldierInfo.SoldierItem.SoldierID, soldierInfo.Num);
                                listUpdateSoldier.Add(soldierInfo);
                            }
                            // The count is added on top of the pool after the snapshot, so the
                            // snapshot value (80 in the example above) is what a restore writes
                            // back.
                            soldierInfo.Num += leadInfo.General.LeadSoldierNum;
                        }
                        // A name seen twice means the same general appears twice in the list. The
                        // call stops with code 201, and everything recorded so far, including
                        // generals already cleared in this pass, is undone.
                        if(retHTable3.Contains(leadInfo.General.Name))
                        {
                            errInfo.ErrCode = 201;
                            errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("106"), leadInfo.General.ShowName);
                            RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                            return errInfo;
                        }
                        else
                        {
                            // The general's soldier type and count are stored before being
                            // cleared, keyed by name, and the restore writes them back on failure.
                            retHTable3.Add(leadInfo.General.Name,  new Object[] { leadInfo.General, leadInfo.General.LeadSoldier, leadInfo.General.LeadSoldierNum });
                            listLockedGenerals.Add(leadInfo.General);
                        }
                        // The general leads nothing between the two passes, so the draw pass
                        // starts from empty generals and full pools.
                        leadInfo.General.LeadSoldier = null;
                        leadInfo.General.LeadSoldierNum = 0;
                    }
                    //准备士兵的征调，保存征调信息
                    foreach(var rm in army.GeneralLeadList.Values)
                    {
                        // Draw pass: each general takes the requested count of the requested type
                        // from the pool, which now includes everything released above.
                        ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)rm;
                        CitySoldierInfo soldierInfo = army.City.GetHoldedSoldier(leadInfo.ExpectLeadSoldier.SoldierID);
                        // A type the city has never held gets an empty pool, so a request for it
                        // fails the count check below unless the requested count is zero.
                        if(soldierInfo == null)
                        {
                            soldierInfo = new CitySoldierInfo();
                            soldierInfo.City = army.City;
                            soldierInfo.SoldierItem = leadInfo.ExpectLeadSoldier;
                            soldierInfo.Num = 0;
                            soldierInfo.InjuredNum = 0;
                            soldierInfo.FleeNum = 0;
                            army.City.AddHoldedSoldier(soldierInfo);
                        }
                        // A pool first touched here, a type no general was leading before, is also
                        // recorded with its current count.
                        if(!retHTable2.Contains(soldierInfo.SoldierItem.SoldierID))
                        {
                            retHTable2.Add(soldierInfo.SoldierItem.SoldierID, soldierInfo.Num);
                            listUpdateSoldier.Add(soldierInfo);
                        }
                        // Worked case: a pool at 180 after release and a request of 150 leaves 30,
                        // and the general now leads 150. A request of 200 instead fails with code
                        // 202.
                        if(soldierInfo.Num >= leadInfo.Num)
                        {
                            soldierInfo.Num -= leadInfo.Num;
                            leadInfo.General.LeadSoldier = leadInfo.ExpectLeadSoldier;
                            leadInfo.General.LeadSoldierNum = leadInfo.Num;
                        }
                        else
                        {
                            // The restore resets every recorded pool and every recorded general,
                            // so soldiers already drawn by earlier generals in this loop are given
                            // back as well.
                            errInfo.ErrCode = 202;
                            errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("104"), soldierInfo.SoldierItem.Name);
                            RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                            return errInfo;
                        }
                    }
                }
            }

            // 计算出征所需花销
            int perWarExpend = CalcArmyGoWarResourceExpend(army);
            // The march cost is paid in gold when the configured cost resource is gold, and
            // otherwise from the city's stock of that resource.
            if(ConfigInfo.Instance.ArmyGoWarExpendResource == (int)EnumNamed.Gold)
            {//检查本城的金币是否够
                // Not enough gold gives code 301 and undoes the soldier swap through the restore.
                if(city.BaseInfo.Gold < perWarExpend)
                {
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = StringConfig.Instance.GetString("101");
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }
                // The amount paid is added to the resource record under the gold key, so the
                // restore can refund it if a later step fails.
                city.BaseInfo.Gold -= perWarExpend;
                retHTable[EnumNamed.Gold] = HTBaseFunc.NullToInt(retHTable[EnumNamed.Gold]) + perWarExpend;
            }
            else
            {//检查本城其他资源是否够
                CityResourceInfo cityResource = city.BaseInfo.GetResource((EnumNamed)ConfigInfo.Instance.ArmyGoWarExpendResource);
                // A city with no entry for the cost resource cannot pay; the message then takes
                // the resource name from the global resource table instead of the city entry.
                if(cityResource == null)
                {
                    ResourceInfo resource = ResourceInfoManager.Instance.GetResourceInfo(ConfigInfo.Instance.ArmyGoWarExpendResource);
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), resource.ResourceName);
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }
                // A stock below the cost gives the same code 301 as missing gold.
                if(cityResource.Num < perWarExpend)
                {
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), cityResource.ResourceItem.ResourceName);
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }
                cityResource.Num -= perWarExpend;
                // The refund key is the resource's NamedID, which the restore casts back to
                // EnumNamed to find the city's entry.
                retHTable[cityResource.ResourceItem.NamedID] = HTBaseFunc.NullToInt(retHTable[cityResource.ResourceItem.NamedID]) + perWarExpend;
            }

            //加速出征
            if(speedUp)
            {
                // Goods ID of the march speed-up item.
                int goodsSpeedUpMarch = 4933;//立即出征
                GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsSpeedUpMarch);
                // Number of items to use, as GetGoodsConsumeNum gives it for one use.
                int num = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, 1);
                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                // The item is used only after the cost has been paid, so a failure here refunds
                // the cost and undoes the soldier swap through the restore.
                errInfo = player.AsyncConsumeBagGoods(goodsSpeedUpMarch, num, 0, "", true);
                if(errInfo.ErrCode != 0)
                {
                    // The error from using the item is kept but shifted by 500, for example 3
                    // becomes 503, which keeps it apart from this method's own 201, 202, 301 and
                    // 401 codes; its message is wrapped in the speed-up text.
                    errInfo.ErrCode += 500;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goods.GoodsName) +
                        errInfo.ErrMsg + ")";
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }

                // Data1 of the item gives the percentage taken off the march time; the leading "0"
                // leaves a plain number as it is, for example "30" reads as 30.
                int goodSpeed = HTBaseFunc.StringToInt32("0" + goods.Data1);
                long durMillisecond = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
                // Integer percentage cut: 600000 ms at 30 gives 600000 - 180000 = 420000 ms, and
                // 100 brings the march to zero.
                durMillisecond -= durMillisecond * goodSpeed / 100;
                army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(durMillisecond);
                // Arrival is worked out again from the original start time with the shortened
                // duration.
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
                army.SpeedUp = true;
            }

            // 生成军队ID
            army.ArmyID = GenArmyID(city.Emperor.UserID);
            // The army ID is generated only now, after every check has passed. When no ID comes
            // back or AddArmy fails, the army is not registered, code 401 is returned, and all
            // in-memory changes are undone.
            if(army.ArmyID == "" || !AddArmy(army))
            {
                errInfo.ErrCode = 401;
                errInfo.ErrMsg = StringConfig.Instance.GetString("103");
                RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//清除武将，士兵 等 状态
            }
            else
            {
                // 保存军队信息
                ArrayList allItems = new ArrayList();
                // The army insert is built with OnSaveArmyRobFinish as its callback and collected
                // in allItems instead of being run on its own.
                SaveArmyInfoAsyncDeal(allItems, army, new DbAccessItem.OnFinishAsync(OnSaveArmyRobFinish), new Object[] { army }, true);//插数据
                // Soldier pools and generals are saved only when the swap ran, since otherwise
                // their in-memory values did not change.
                if(bSoldierAdjust)
                {
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(
                        army.City, listUpdateSoldier, listLockedGenerals,
                        new DbAccessItem.OnFinishAsync(OnSaveArmyRobFinish), new Object[] { army }, true);
                    allItems.Add(dbAccessItem);//插数据
                }
                // The collected items go to the main database queue together, after the army is
                // already live in memory, so a database failure is only logged by the callback.
                DbAccessPool.MainDbAccess.Push(allItems);
                // 创建军队行动计时器
                city.Emperor.AddArmyRobTimer(army, false);

                // 传送军队
                SendArmyInformation(army.TargetPos, army);
            }
            // On the 401 path errInfo carries that error; on success it holds the result of the
            // last step that passed, whose ErrCode is zero.
            return errInfo;
        }
        /// <summary>
        /// Callback for both rob save items: it reads the army from FinishParams and only logs a
        /// failed save with the army and city IDs and the database error.
        /// </summary>
        private void OnSaveArmyRobFinish(DbAccessItem dbAccessItem)
        {
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            if(dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveArmyRob Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    new Object[] { army.ArmyID, army.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg });
            }
        }
        
        /// <summary>
        /// 创建城防军队
        /// </summary>
        /// <param name="city">所属城池</param>
        /// <param name="generalLeadList">带兵武将列表</param>
        /// <returns>创建的军队</returns>
        public ArmyInfo CreateCityDefenceArmy(
            PlayerCityInfo city, Hashtable generalLeadList)
        {
            // Builds a stationary army for the city: idle task, residence status, with both
            // position and target set to the city, zero task and encampment times, arrival equal
            // to start, and both work times at the same fixed early date. The method only builds
            // the object; it does not call AddArmy, save it or start a timer.
            ArmyInfo army = new ArmyInfo();
            // The ID is generated at once here, unlike the dispatch methods, which generate it
            // only after all their checks pass.
            army.ArmyID = GenArmyID(city.Emperor.UserID);
            army.MapPos = city.Position;
            army.City = city;
            army.Task = EnumArmyTask.Idle;
            army.Status = EnumArmyStatus.Residence;
            army.TargetPos = city.Position;
            // The start time comes from the network clock; arrival below copies it, so this army's
            // task has no duration.
            army.TaskStartTime = FengShenNetwork.Instance.GetTime(0);
            army.EncampmentTimeSpend = new TimeSpendInfo();
            // The given hashtable is stored as the lead list as it is, with no swap of soldiers
            // and no change to the generals' state.
            army.GeneralLeadList = generalLeadList;
            army.TakeResourceList = new Hashtable();
            army.TaskTimeSpend = new TimeSpendInfo();
            army.ArriveTime = army.TaskStartTime;
            army.WorkStartTime = Convert.ToDateTime("1900-01-01");
            army.WorkEndTime = Convert.ToDateTime("1900-01-01");
            army.FightResult = 0;
            return army;
        }


        /// <summary>
        /// 执行占领处理
        /// </summary>
        /// <param name="city">所属城池</param>
        /// <param name="targetPos">目标城池的坐标</param>
        /// <param name="generalLeadList">带兵武将列表</param>
        /// <param name="encampmentTimeSpend">扎营持续时间</param>
        /// <param name="speedUp">是否立即到达</param>
        /// <param name="frozenCityID">被冻结的城池ID</param>
        /// <param name="army">出征的军队</param>
        /// <returns>错误信息</returns>
        public ErrInfo ArmyOccupyDeal(PlayerCityInfo city, MapPosInfo targetPos, 
            Hashtable generalLeadList, TimeSpendInfo encampmentTimeSpend, bool speedUp, int frozenCityID, out ArmyInfo army)
        {
            // 处理结果
            ErrInfo errInfo = new ErrInfo();
            //结果，集结解散的资源
            Hashtable retHTable = new Hashtable();
            //结果，集结解散的士兵
            Hashtable retHTable2 = new Hashtable();
            //结果，集结扣留的武将
            Hashtable retHTable3 = new Hashtable();

            // 创建出征军队
            army = CreateGoWarArmy(city, targetPos, EnumArmyTask.Occupy, generalLeadList, new Hashtable(), encampmentTimeSpend);
            // The frozen city ID is set before CheckArmyGoWarTarget runs, so the army is complete
            // when it is checked.
            army.FrozenCityID = frozenCityID;
            // 检查出征军队信息
            errInfo = CheckArmyGoWarTarget(army, false);
            // As in the rob flow, a failed check returns before any city, soldier or general state
            // changes.
            if(errInfo.ErrCode != 0)
                return errInfo;

            ArrayList listUpdateSoldier = new ArrayList();//修改过的士兵
            ArrayList listLockedGenerals = new ArrayList();//锁定的武将
            //检查武将所带士兵的调整
            bool bSoldierAdjust = false;
            if(army.GeneralLeadList != null)
            {
                foreach(var ii in army.GeneralLeadList.Values)
                {
                    ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)ii;
                    // Same swap trigger as the rob flow: one mismatched general makes every
                    // general release and draw again.
                    if(leadInfo.General.LeadSoldier != leadInfo.ExpectLeadSoldier || leadInfo.General.LeadSoldierNum != leadInfo.Num)
                        bSoldierAdjust = true;
                    // Marked Warpath before any failing step; the restore returns every listed
                    // general to Idle.
                    leadInfo.General.State = EnumGeneralStatus.Warpath;
                }
                if(bSoldierAdjust)
                {
                    //准备士兵的解散，保存解散信息
                    foreach(var rr in army.GeneralLeadList.Values)
                    {
                        ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)rr;
                        if(leadInfo.General.LeadSoldier != null)
                        {
                            // Each general's soldiers are released into the pool of their type,
                            // and a pool is created if the city has none.
                            CitySoldierInfo soldierInfo = army.City.GetHoldedSoldier(leadInfo.General.LeadSoldier.SoldierID);
                            if(soldierInfo == null)
                            {
                                soldierInfo = new CitySoldierInfo();
                                soldierInfo.City = army.City;
                                soldierInfo.SoldierItem = leadInfo.General.LeadSoldier;
                                soldierInfo.Num = 0;
                                soldierInfo.InjuredNum = 0;
                                soldierInfo.FleeNum = 0;
                                army.City.AddHoldedSoldier(soldierInfo);
                            }
                            // First touch only, so the recorded count is the one from before this
                            // call.
                            if(!retHTable2.Contains(soldierInfo.SoldierItem.SoldierID))
                            {
                                retHTable2.Add(soldierInfo.SoldierItem.SoldierID, soldierInfo.Num);
                                listUpdateSoldier.Add(soldierInfo);
                            }
                            soldierInfo.Num += leadInfo.General.LeadSoldierNum;
                        }
                        // A general listed twice aborts with 201, and the restore undoes the
                        // earlier generals of this pass.
                        if(retHTable3.Contains(leadInfo.General.Name))
                        {
                            errInfo.ErrCode = 201;
                            errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("106"), leadInfo.General.ShowName);
                            RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                            return errInfo;
                        }
                        else
                        {
                            retHTable3.Add(leadInfo.General.Name,  new Object[] { leadInfo.General, leadInfo.General.LeadSoldier, leadInfo.General.LeadSoldierNum });
                            listLockedGenerals.Add(leadInfo.General);
                        }
                        // Clearing the general here is what the recorded entry above lets the
                        // restore undo.
                        leadInfo.General.LeadSoldier = null;
                        leadInfo.General.LeadSoldierNum = 0;
                    }
                    //准备士兵的征调，保存征调信息
                    foreach(var rm in army.GeneralLeadList.Values)
                    {
                        ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)rm;
                        // The requested type is drawn from the pool, which now holds the released
                        // soldiers as well.
                        CitySoldierInfo soldierInfo = army.City.GetHoldedSoldier(leadInfo.ExpectLeadSoldier.SoldierID);
                        if(soldierInfo == null)
                        {
                            soldierInfo = new CitySoldierInfo();
                            soldierInfo.City = army.City;
                            soldierInfo.SoldierItem = leadInfo.ExpectLeadSoldier;
                            soldierInfo.Num = 0;
                            soldierInfo.InjuredNum = 0;
                            soldierInfo.FleeNum = 0;
                            army.City.AddHoldedSoldier(soldierInfo);
                        }
                        if(!retHTable2.Contains(soldierInfo.SoldierItem.SoldierID))
                        {
                            retHTable2.Add(soldierInfo.SoldierItem.SoldierID, soldierInfo.Num);
                            listUpdateSoldier.Add(soldierInfo);
                        }
                        // A pool short of the request aborts with 202; the restore returns all
                        // pools to their recorded counts.
                        if(soldierInfo.Num >= leadInfo.Num)
                        {
                            soldierInfo.Num -= leadInfo.Num;
                            leadInfo.General.LeadSoldier = leadInfo.ExpectLeadSoldier;
                            leadInfo.General.LeadSoldierNum = leadInfo.Num;
                        }
                        else
                        {
                            errInfo.ErrCode = 202;
                            errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("104"), soldierInfo.SoldierItem.Name);
                            RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                            return errInfo;
                        }
                    }
                }
            }

            // 计算出征所需花销
            int perWarExpend = CalcArmyGoWarResourceExpend(army);
            // The march cost is paid in gold or in the configured resource, and each payment is
            // recorded for refund.
            if(ConfigInfo.Instance.ArmyGoWarExpendResource == (int)EnumNamed.Gold)
            {//检查本城的金币是否够
                if(city.BaseInfo.Gold < perWarExpend)
                {
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = StringConfig.Instance.GetString("101");
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }
                city.BaseInfo.Gold -= perWarExpend;
                retHTable[EnumNamed.Gold] = HTBaseFunc.NullToInt(retHTable[EnumNamed.Gold]) + perWarExpend;
            }
            else
            {//检查本城其他资源是否够
                CityResourceInfo cityResource = city.BaseInfo.GetResource((EnumNamed)ConfigInfo.Instance.ArmyGoWarExpendResource);
                // A missing city entry for the cost resource gives 301, with the name taken from
                // the global resource table.
                if(cityResource == null)
                {
                    ResourceInfo resource = ResourceInfoManager.Instance.GetResourceInfo(ConfigInfo.Instance.ArmyGoWarExpendResource);
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), resource.ResourceName);
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }
                if(cityResource.Num < perWarExpend)
                {
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), cityResource.ResourceItem.ResourceName);
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }
                cityResource.Num -= perWarExpend;
                // Recorded under NamedID so the restore can find the same city entry again.
                retHTable[cityResource.ResourceItem.NamedID] = HTBaseFunc.NullToInt(retHTable[cityResource.ResourceItem.NamedID]) + perWarExpend;
            }

            //加速出征
            if(speedUp)
            {
                int goodsSpeedUpMarch = 4933;//立即出征
                GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsSpeedUpMarch);
                int num = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, 1);
                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                // The item is used after the cost is paid, so on failure the restore refunds the
                // cost and undoes the swap.
                errInfo = player.AsyncConsumeBagGoods(goodsSpeedUpMarch, num, 0, "", true);
                if(errInfo.ErrCode != 0)
                {
                    // Item errors are shifted by 500 to keep them apart from this method's own
                    // codes.
                    errInfo.ErrCode += 500;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goods.GoodsName) +
                        errInfo.ErrMsg + ")";
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }

                int goodSpeed = HTBaseFunc.StringToInt32("0" + goods.Data1);
                long durMillisecond = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
                // Same percentage cut as the rob flow, truncated by integer division: 1000 ms at
                // 33 takes off 330 ms and leaves 670.
                durMillisecond -= durMillisecond * goodSpeed / 100;
                army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(durMillisecond);
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
                army.SpeedUp = true;
            }

            // 生成军队ID
            army.ArmyID = GenArmyID(city.Emperor.UserID);
            // A missing ID or a failed AddArmy gives 401 and a full restore; the army is never
            // registered.
            if(army.ArmyID == "" || !AddArmy(army))
            {
                errInfo.ErrCode = 401;
                errInfo.ErrMsg = StringConfig.Instance.GetString("103");
                RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//清除武将，士兵 等 状态
            }
            else
            {
                // 保存军队信息
                ArrayList allItems = new ArrayList();
                // Occupy saves use OnSaveArmyOccupyFinish, which only logs failures.
                SaveArmyInfoAsyncDeal(allItems, army, new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFinish), new Object[] { army }, true);//插数据
                if(bSoldierAdjust)
                {
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(
                        army.City, listUpdateSoldier, listLockedGenerals,
                        new DbAccessItem.OnFinishAsync(OnSaveArmyOccupyFinish), new Object[] { army }, true);
                    allItems.Add(dbAccessItem);//插数据
                }
                // The army insert and, if the swap ran, the adjustment save go to the queue as one
                // batch.
                DbAccessPool.MainDbAccess.Push(allItems);
                // 创建军队行动计时器
                city.Emperor.AddArmyOccupyTimer(army, false);

                // 传送军队
                SendArmyInformation(army.TargetPos, army);
            }
            return errInfo;
        }
        /// <summary>
        /// Callback for both occupy save items; it logs a failed save and leaves the in-memory army
        /// untouched.
        /// </summary>
        private void OnSaveArmyOccupyFinish(DbAccessItem dbAccessItem)
        {
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            if(dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveArmyOccupy Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    new Object[] { army.ArmyID, army.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg });
            }
        }

        /// <summary>
        /// 执行反抗处理
        /// </summary>
        /// <param name="city">所属城池</param>
        /// <param name="targetPos">目标城池的坐标</param>
        /// <param name="generalLeadList">带兵武将列表</param>
        /// <param name="encampmentTimeSpend">扎营持续时间</param>
        /// <param name="speedUp">是否立即到达</param>
        /// <param name="army">出征的军队</param>
        /// <returns>错误信息</returns>
        public ErrInfo ArmyRevoltDeal(PlayerCityInfo city, MapPosInfo targetPos, Hashtable generalLeadList, 
            TimeSpendInfo encampmentTimeSpend, bool speedUp, out ArmyInfo army)
        {
            // 处理结果
            ErrInfo errInfo = new ErrInfo();
            //结果，集结解散的资源
            Hashtable retHTable = new Hashtable();
            //结果，集结解散的士兵
            Hashtable retHTable2 = new Hashtable();
            //结果，集结扣留的武将
            Hashtable retHTable3 = new Hashtable();

            // 创建出征军队
            army = CreateGoWarArmy(city, targetPos, EnumArmyTask.Revolt, generalLeadList, new Hashtable(), encampmentTimeSpend);
            // 检查出征军队信息
            errInfo = CheckArmyGoWarTarget(army, false);
            // Same early return as the other flows: nothing has been changed yet.
            if(errInfo.ErrCode != 0)
                return errInfo;

            ArrayList listUpdateSoldier = new ArrayList();//修改过的士兵
            ArrayList listLockedGenerals = new ArrayList();//锁定的武将
            //检查武将所带士兵的调整
            bool bSoldierAdjust = false;
            if(army.GeneralLeadList != null)
            {
                foreach(var ii in army.GeneralLeadList.Values)
                {
                    ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)ii;
                    // One general whose type or count differs from the request turns on the swap
                    // for all generals.
                    if(leadInfo.General.LeadSoldier != leadInfo.ExpectLeadSoldier || leadInfo.General.LeadSoldierNum != leadInfo.Num)
                        bSoldierAdjust = true;
                    // Reset to Idle by the restore on any later failure.
                    leadInfo.General.State = EnumGeneralStatus.Warpath;
                }
                if(bSoldierAdjust)
                {
                    //准备士兵的解散，保存解散信息
                    foreach(var rr in army.GeneralLeadList.Values)
                    {
                        ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)rr;
                        if(leadInfo.General.LeadSoldier != null)
                        {
                            CitySoldierInfo soldierInfo = army.City.GetHoldedSoldier(leadInfo.General.LeadSoldier.SoldierID);
                            if(soldierInfo == null)
                            {
                                soldierInfo = new CitySoldierInfo();
                                soldierInfo.City = army.City;
                                soldierInfo.SoldierItem = leadInfo.General.LeadSoldier;
                                soldierInfo.Num = 0;
                                soldierInfo.InjuredNum = 0;
                                soldierInfo.FleeNum = 0;
                                army.City.AddHoldedSoldier(soldierInfo);
                            }
                            if(!retHTable2.Contains(soldierInfo.SoldierItem.SoldierID))
                            {
                                retHTable2.Add(soldierInfo.SoldierItem.SoldierID, soldierInfo.Num);
                                listUpdateSoldier.Add(soldierInfo);
                            }
                            // Released soldiers are added after the pool's count was recorded, so
                            // the restore returns the pool to its count from before the call.
                            soldierInfo.Num += leadInfo.General.LeadSoldierNum;
                        }
                        // A duplicate general aborts with 201.
                        if(retHTable3.Contains(leadInfo.General.Name))
                        {
                            errInfo.ErrCode = 201;
                            errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("106"), leadInfo.General.ShowName);
                            RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                            return errInfo;
                        }
                        else
                        {
                            retHTable3.Add(leadInfo.General.Name,  new Object[] { leadInfo.General, leadInfo.General.LeadSoldier, leadInfo.General.LeadSoldierNum });
                            listLockedGenerals.Add(leadInfo.General);
                        }
                        leadInfo.General.LeadSoldier = null;
                        leadInfo.General.LeadSoldierNum = 0;
                    }
                    //准备士兵的征调，保存征调信息
                    foreach(var rm in army.GeneralLeadList.Values)
                    {
                        ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)rm;
                        CitySoldierInfo soldierInfo = army.City.GetHoldedSoldier(leadInfo.ExpectLeadSoldier.SoldierID);
                        if(soldierInfo == null)
                        {
                            soldierInfo = new CitySoldierInfo();
                            soldierInfo.City = army.City;
                            soldierInfo.SoldierItem = leadInfo.ExpectLeadSoldier;
                            soldierInfo.Num = 0;
                            soldierInfo.InjuredNum = 0;
                            soldierInfo.FleeNum = 0;
                            army.City.AddHoldedSoldier(soldierInfo);
                        }
                        if(!retHTable2.Contains(soldierInfo.SoldierItem.SoldierID))
                        {
                            retHTable2.Add(soldierInfo.SoldierItem.SoldierID, soldierInfo.Num);
                            listUpdateSoldier.Add(soldierInfo);
                        }
                        // The draw fails with 202 when the pool, including released soldiers,
                        // holds fewer than requested.
                        if(soldierInfo.Num >= leadInfo.Num)
                        {
                            soldierInfo.Num -= leadInfo.Num;
                            leadInfo.General.LeadSoldier = leadInfo.ExpectLeadSoldier;
                            leadInfo.General.LeadSoldierNum = leadInfo.Num;
                        }
                        else
                        {
                            errInfo.ErrCode = 202;
                            errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("104"), soldierInfo.SoldierItem.Name);
                            RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                            return errInfo;
                        }
                    }
                }
            }

            // 计算出征所需花销
            int perWarExpend = CalcArmyGoWarResourceExpend(army);
            // Gold or the configured resource pays the march cost, and the amount is recorded for
            // refund.
            if(ConfigInfo.Instance.ArmyGoWarExpendResource == (int)EnumNamed.Gold)
            {//检查本城的金币是否够
                if(city.BaseInfo.Gold < perWarExpend)
                {
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = StringConfig.Instance.GetString("101");
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }
                city.BaseInfo.Gold -= perWarExpend;
                retHTable[EnumNamed.Gold] = HTBaseFunc.NullToInt(retHTable[EnumNamed.Gold]) + perWarExpend;
            }
            else
            {//检查本城其他资源是否够
                CityResourceInfo cityResource = city.BaseInfo.GetResource((EnumNamed)ConfigInfo.Instance.ArmyGoWarExpendResource);
                if(cityResource == null)
                {
                    ResourceInfo resource = ResourceInfoManager.Instance.GetResourceInfo(ConfigInfo.Instance.ArmyGoWarExpendResource);
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), resource.ResourceName);
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }
                if(cityResource.Num < perWarExpend)
                {
                    errInfo.ErrCode = 301;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), cityResource.ResourceItem.ResourceName);
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }
                cityResource.Num -= perWarExpend;
                retHTable[cityResource.ResourceItem.NamedID] = HTBaseFunc.NullToInt(retHTable[cityResource.ResourceItem.NamedID]) + perWarExpend;
            }

            //加速出征
            if(speedUp)
            {
                int goodsSpeedUpMarch = 4933;//立即出征
                GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsSpeedUpMarch);
                int num = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, 1);
                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                // Uses the speed-up item only after the cost is paid, so a failure refunds
                // everything through the restore.
                errInfo = player.AsyncConsumeBagGoods(goodsSpeedUpMarch, num, 0, "", true);
                if(errInfo.ErrCode != 0)
                {
                    // Shifted by 500 like the other flows.
                    errInfo.ErrCode += 500;
                    errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goods.GoodsName) +
                        errInfo.ErrMsg + ")";
                    RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//结束处理
                    return errInfo;
                }

                int goodSpeed = HTBaseFunc.StringToInt32("0" + goods.Data1);
                long durMillisecond = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
                // Percentage cut by integer division, for example 600000 ms at 50 leaves 300000
                // ms.
                durMillisecond -= durMillisecond * goodSpeed / 100;
                army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(durMillisecond);
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
                army.SpeedUp = true;
            }

            // 生成军队ID
            army.ArmyID = GenArmyID(city.Emperor.UserID);
            // ID and registration come last; failure gives 401 and a full restore.
            if(army.ArmyID == "" || !AddArmy(army))
            {
                errInfo.ErrCode = 401;
                errInfo.ErrMsg = StringConfig.Instance.GetString("103");
                RestoreArmyGoWarDeal(city, army, retHTable, retHTable2, retHTable3);//清除武将，士兵 等 状态
            }
            else
            {
                // 保存军队信息
                ArrayList allItems = new ArrayList();
                // Revolt saves use OnSaveArmyRevoltFinish as their callback.
                SaveArmyInfoAsyncDeal(allItems, army, new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFinish), new Object[] { army }, true);//插数据
                if(bSoldierAdjust)
                {
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(
                        army.City, listUpdateSoldier, listLockedGenerals,
                        new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltFinish), new Object[] { army }, true);
                    allItems.Add(dbAccessItem);//插数据
                }
                // Queued as one batch after the army is live in memory.
                DbAccessPool.MainDbAccess.Push(allItems);
                // 创建军队行动计时器
                city.Emperor.AddArmyRevoltTimer(army, false);

                // 传送军队
                SendArmyInformation(army.TargetPos, army);
            }
            // Zero ErrCode on success, 401 when registration failed.
            return errInfo;
        }

        /// <summary>
        /// 出征出错时恢复城池的资源、士兵和武将的状态，并解散军队
        /// </summary>
        /// <param name="city">所属城池</param>
        /// <param name="army">出征的军队</param>
        /// <param name="retHTable">集结解散的资源</param>
        /// <param name="retHTable2">集结解散的士兵</param>
        /// <param name="retHTable3">集结扣留的武将</param>
        private void RestoreArmyGoWarDeal(PlayerCityInfo city, ArmyInfo army,
            Hashtable retHTable, Hashtable retHTable2, Hashtable retHTable3)
        {
            // Refunds each amount recorded during the cost step: gold goes back to the city's
            // gold, and anything else to the city's matching resource entry.
            foreach(DictionaryEntry kvp in retHTable)
            {
                EnumNamed resourceNameID = (EnumNamed)kvp.Key;
                // The amounts were accumulated as int in the cost step.
                int num = Convert.ToInt32(kvp.Value);
                if(resourceNameID == EnumNamed.Gold)
                {
                    city.BaseInfo.Gold += num;
                }
                else
                {
                    CityResourceInfo cityResource = city.BaseInfo.GetResource(resourceNameID);
                    cityResource.Num += num;
                }
            }
            // Soldier pools are set back, not added to: each pool gets exactly the count recorded
            // on first touch, which undoes both the release and the draw pass at once. Pools
            // created during the call stay in the city with their recorded count of zero.
            foreach(DictionaryEntry kvp in retHTable2)
            {
                int soldierID = (int)kvp.Key;
                int num = (int)kvp.Value;
                CitySoldierInfo soldierInfo = army.City.GetHoldedSoldier(soldierID);
                soldierInfo.Num = num;
            }
            // Each general recorded in the release pass gets back its old soldier type and count.
            // Generals the pass never reached, such as those after a duplicate name, were not
            // changed and are not touched.
            foreach(DictionaryEntry kvp in retHTable3)
            {
                string name = kvp.Key.ToString();
                Object[] vv = (Object[])kvp.Value;
                GeneralInfo general = (GeneralInfo)vv[0];
                SoldierInfo lesdier = (SoldierInfo)vv[1];
                int num = (int)vv[2];
                general.LeadSoldier = lesdier;
                general.LeadSoldierNum = num;
            }
            // Every listed general goes back to Idle, including those whose soldiers were never
            // swapped, which undoes the Warpath mark set at the start.
            if(army.GeneralLeadList != null)
            {
                foreach(var uu in army.GeneralLeadList.Values)
                {
                    ArmyGeneralLeadInfo leadInfo = (ArmyGeneralLeadInfo)uu;
                    leadInfo.General.State = EnumGeneralStatus.Idle;
                }
            }
            // A timer ID of zero or more is treated as a live task timer, so it is killed and the
            // ID is reset to -1.
            if(army.TaskTimerID >= 0)
            {
                SortedParamTimer.GetInstance().KillTimer(army.TaskTimerID);
                army.TaskTimerID = -1;
            }
            // The army is dismissed last, after the city and generals are back in their earlier
            // state.
            DismissCityArmy(army);//清除武将，士兵 等 状态
        }
        #endregion
    }
}
