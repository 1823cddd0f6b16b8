/*
 * Handles army marches that carry resources (Transit) or move troops to another city (Translate)
 * when they arrive, and schedules their arrival timers. It also schedules Dispatch marches and
 * holds database-completion callbacks that only log failures. Each Add...Timer method recalculates
 * ArriveTime from TaskStartTime and TaskTimeSpend. It then either registers a SortedParamTimer
 * callback that carries the army in a one-element object array, or calls the arrival handler at
 * once. An arrival handler looks up the target field, owner and city, checks the target, builds an
 * XML report, updates the army, pushes its database writes as one batch, changes the target city,
 * notifies clients and files reports.
 */
using System;
using System.Text;
using System.Collections;
using ServerUtility;
using FengShenServer.Game;
using FengShenServer;

namespace FengShenServer 
{
    /// <summary>
    /// 皇帝的数据
    /// </summary>
    public partial class EmperorInfo {
    
        /// <summary>
        /// Completion callback for a queued spy-arrival save. FinishParams[0] must be the ArmyInfo
        /// given when the item was queued. It only writes an error log on failure and changes no
        /// in-memory state.
        /// </summary>
        private void OnSaveArmySpyArriave1Finish(DbAccessItem dbAccessItem)
        {
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.ERR_SUCCEED)
            {
                SvLogger.Error("SaveArmySpyArriave1 Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    army.ArmyID, army.City.CityID,
                    dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        /// <summary>
        /// Works like the first spy-arrival callback, but its log line also records the army's
        /// target coordinates. The army must again be FinishParams[0].
        /// </summary>
        private void OnSaveArmySpyArriave2Finish(DbAccessItem dbAccessItem)
        {
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.ERR_SUCCEED)
            {
                SvLogger.Error("SaveArmySpyArriave2 Fail : ArmyID = {0}, CityID = {1}, TargetPos = {2}*{3}, ErrCode = {4}, ErrMsg = {5}.",
                    army.ArmyID, army.City.CityID,
                    army.TargetPos.X, army.TargetPos.Y,
                    dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        /// <summary>
        /// Expects three FinishParams in queue order: the city, the manage-build record and the
        /// operation data, which is turned into text with ToString. On failure it logs the owner's
        /// UserID with the build position and that data, and nothing else.
        /// </summary>
        private void OnSaveManageBuildOperDataFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo cityInfo = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityManageBuildInfo manageBuildInfo = (CityManageBuildInfo)dbAccessItem.FinishParams[1];
            string operData = dbAccessItem.FinishParams[2].ToString();

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.ERR_SUCCEED)
            {
                SvLogger.Error("SaveManageBuildOperData Fail : UserID = {0}, CityID = {1}, SpyBarrackPos = {2}, OperData = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    cityInfo.Emperor.UserID, cityInfo.CityID,
                    manageBuildInfo.Position,
                    operData,
                    dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        /// <summary>
        /// Schedules the arrival of a transit march. It acts only when Task is Transit and Status
        /// is GoUpTo; otherwise it changes nothing and returns -1. It returns the new timer ID, or
        /// -1 when the arrival ran at once.
        /// </summary>
        public long AddArmyTransitTimer(ArmyInfo army, bool canImmediateFinish)
        {
            if (army.Task == EnumArmyTask.Transit && army.Status == EnumArmyStatus.GoUpTo)
            {
                // 刷新行军时间
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

                // A timer is used when the arrival is still in the future or when
                // canImmediateFinish is false. Passing false therefore forces a timer even for a
                // time already past, so the arrival runs from the timer rather than inside the
                // caller. With true and a past time, the arrival runs synchronously.
                if (army.ArriveTime > FengShenNetwork.Instance.GetTime() || !canImmediateFinish)
                {
                    army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(this.ArmyTransitArriave), army.ArriveTime, new object[] { army });

                    return army.TaskTimerID;
                }
                else
                {
                    // Direct call with zero times and elapsed and TimerID -1; the handler reads
                    // only param, so these values only mark that no timer fired.
                    ArmyTransitArriave(0, 0, -1, new object[] { army });

                    return -1;
                }
            }

            return -1;
        }
        /// <summary>
        /// Arrival handler for a transit march, used both as the timer callback and for direct
        /// calls. param must be an object[] whose index 0 holds the ArmyInfo, as registered by
        /// AddArmyTransitTimer. On a valid target it empties the army's carried resources into the
        /// target city, then sends the army home. On an invalid target it sends the army home with
        /// its load untouched.
        /// </summary>
        public void ArmyTransitArriave(int times, long elapsed, long TimerID, object param)
        {
            object[] args = (object[])param;
            ArmyInfo army = (ArmyInfo)args[0];
            MapFieldInfo targetField = MapManager.Instance.GetField(army.TargetPos);

            
            // targetCity stays null when the owner lookup gives null or the owner has no such
            // city. The resource transfer and the target city refresh then have nothing to work
            // on.
            EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
            PlayerCityInfo targetCity = null;

            if (targetEmperor != null)
            {
                targetCity = targetEmperor.GetCity(targetField.CityID);
            }

            SvLogger.Debug("ArmyTransitArriave : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.",
                army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID,
                army.TargetPos.X, army.TargetPos.Y);

            // The timer has fired, so its ID is cleared. ArriveTime is recomputed from the
            // scheduled start so the return leg begins at the planned arrival time, even if the
            // callback ran late.
            army.TaskTimerID = -1;
            army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

            Hashtable takeResourceTable = new Hashtable();
            // The Intro element escapes the source and target names with ConvertXmlSpecialChar and
            // writes coordinates and the task as numbers. The target name is the city name only
            // when the field has a built city and that city was found; otherwise it is the field
            // type name.
            string attackHead = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" Task=\"{6}\"/>",
                                              FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.MapPos.X, army.MapPos.Y,
                                              FengShenNetwork.Instance.ConvertXmlSpecialChar(targetField.HasBuildCity && targetCity != null ? targetCity.CityName : targetField.FieldTypeName),
                                              army.TargetPos.X, army.TargetPos.Y, (int)army.Task);
            string record = attackHead;

            // 检查目的地有效性
            ErrInfo err = ArmyManager.Instance.CheckArmyGoWarTarget(army, true);
            // An invalid target gives Result value 2 with the escaped error text. No resources
            // move, and the army still turns to Return below, keeping its TakeResourceList as it
            // was.
            if (err.ErrCode != (int)EnumErrorCode.ERR_SUCCEED)
            {
                record += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("178")
                          + "(" + FengShenNetwork.Instance.ConvertXmlSpecialChar(err.ErrMsg) + ")</Result>";
            }
            else
            {
                string takeResource = "";

                // Resources move only when a target city was found and the army carries a list.
                if (targetCity != null && army.TakeResourceList != null)
                {
                    // Each carried entry becomes an Item element and is copied into
                    // takeResourceTable. Zeroing happens in a second loop because changing a
                    // Hashtable while enumerating its Keys throws InvalidOperationException.
                    foreach (EnumNamed resType in army.TakeResourceList.Keys)
                    {
                        string resName;

                        // Gold takes its display name from a configured string; every other type
                        // takes it from ResourceInfoManager.
                        if (resType == EnumNamed.Gold)
                        {
                            resName = StringConfig.Instance.GetString("154");
                        }
                        else
                        {
                            ResourceInfo resInfo = ResourceInfoManager.Instance.GetResourceInfo(resType);
                            resName = resInfo.ResourceName;
                        }
                        takeResource += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Num=\"{2}\"/>",
                            (int)resType, resName, (int)army.TakeResourceList[resType]);

                        // Keys come from another Hashtable, so Add never meets a duplicate. For
                        // example, a load of {Gold: 500, Wood: 200} yields two Item elements, the
                        // same two entries in the table, and {Gold: 0, Wood: 0} left on the army.
                        takeResourceTable.Add(resType, (int)army.TakeResourceList[resType]);
                    }
                    foreach (EnumNamed resType in takeResourceTable.Keys)
                    {
                        army.TakeResourceList[resType] = 0;
                    }
                }
                
                // The Resource element is always written, so a march with nothing delivered
                // reports an empty <Resource></Resource>.
                takeResource = "\n<Resource>" + takeResource + "</Resource>";
                record += takeResource;

                record += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("179") + "</Result>";
            }

            record = "<TransitReport>" + record + "\n</TransitReport>";

            // 刷新行军数据
            army.Status = EnumArmyStatus.Return;
            // The return leg starts at the arrival time. Its length comes from the home city's
            // transit speed, and ArriveTime is that start plus the length in milliseconds.
            army.TaskStartTime = army.ArriveTime;
            army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetTransitSpeed(army.City));
            army.ArriveTime = army.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend));
            // SaveArmyInfoAsyncDeal appends its database items to list, and Push sends the batch.
            // Failures reach OnSaveArmyTransitArriaveFinish, which only logs them.
            ArrayList list = new ArrayList();
            ArmyManager.Instance.SaveArmyInfoAsyncDeal(list, army, new DbAccessItem.OnFinishAsync(this.OnSaveArmyTransitArriaveFinish), new object[] { army }, true);
            DbAccessPool.MainDbAccess.Push(list);

            // false makes the return always go through a timer, even if its end time has already
            // passed.
            AddArmyReturnTimer(army, false);

            //发送军队数据给我
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            // RegularityCalc runs on the target city at the current time before the delivered
            // amounts are added to its gold or resource counts.
            if (targetCity != null && takeResourceTable != null)
            {
                targetCity.Emperor.RegularityCalc(targetCity, FengShenNetwork.Instance.GetTime());
                foreach (EnumNamed resType in takeResourceTable.Keys)
                {
                    // Reads back the int stored in takeResourceTable and adds it to Gold or to the
                    // matching CityResourceInfo.Num.
                    int num = HTBaseFunc.NullToInt(takeResourceTable[resType]);
                    if (resType == EnumNamed.Gold)
                    {
                        targetCity.BaseInfo.Gold += num;
                    }
                    else
                    {
                        CityResourceInfo info = targetCity.BaseInfo.GetResource(resType);
                        info.Num += num;
                    }
                }
            }
            //发送玩家城池数据给被攻击方
            ArmyManager.Instance.SendArmyInformation(targetEmperor, army);
            // The target side is refreshed after the deposit, so its client receives the updated
            // gold and resource counts.
            RefreshEmperorAndCityInfoAfterFightToClient(targetEmperor, targetCity);
            //产生汇报
            Game.Singleton<Game.ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "0", StringConfig.Instance.GetString("180"), army.City.CityName,
                                        army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                                        (targetField.HasBuildCity && targetCity != null) ? targetCity.CityName : targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level, StringConfig.Instance.GetString("4018")),
                                        army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), record);
            // The sender always gets a report. The target owner gets a copy only when one exists
            // and is a different user, so a transit to one's own city files one report. The
            // report's target is the city name, or else the field type name with its level in the
            // configured format.
            if (targetEmperor != null && targetEmperor.UserID != army.City.Emperor.UserID)
            {
                Game.Singleton<Game.ReportTable>.Instance.AddReport(targetEmperor.UserID, "0", StringConfig.Instance.GetString("180"), army.City.CityName,
                                        army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                                        (targetField.HasBuildCity && targetCity != null) ? targetCity.CityName : targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level, StringConfig.Instance.GetString("4018")),
                                        army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), record);
            }
            
        }


        /// <summary>
        /// 关于移兵的回调
        /// </summary>
        /// <param name="dbAccessItem"></param>
        private void OnSaveArmyTransitArriaveFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] is the army queued by ArmyTransitArriave. A failure is only logged,
            // and the army's new Return state stays in memory.
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.ERR_SUCCEED)
            {
                SvLogger.Error("SaveArmyTransitArriave Fail : ArmyID = {0}, CityID = {1}, TargetPos = {2}*{3}, ErrCode = {4}, ErrMsg = {5}.",
                    army.ArmyID, army.City.CityID,
                    army.TargetPos.X, army.TargetPos.Y,
                    dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }


        /// <summary>
        /// Schedules the arrival of a translate march using the same rules as AddArmyTransitTimer,
        /// but only for Task Translate with Status GoUpTo. The callback is ArmyTranslateArriave.
        /// </summary>
        public long AddArmyTranslateTimer(ArmyInfo army, bool canImmediateFinish)
        {
            if (army.Task == EnumArmyTask.Translate && army.Status == EnumArmyStatus.GoUpTo)
            {
                // 刷新远征时间
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

                if (army.ArriveTime > FengShenNetwork.Instance.GetTime() || !canImmediateFinish)
                {
                    army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(this.ArmyTranslateArriave), army.ArriveTime, new object[] { army });

                    return army.TaskTimerID;
                }
                else
                {
                    ArmyTranslateArriave(0, 0, -1, new object[] { army });

                    return -1; ;
                }
            }

            return -1;
        }
        /// <summary>
        /// Arrival handler for a translate march; param must be an object[] holding the army at
        /// index 0. On a valid target it delivers carried resources, moves every led soldier into
        /// the target city's held soldiers and disbands the army. On an invalid target it sends the
        /// army home.
        /// </summary>
        public void ArmyTranslateArriave(int times, long elapsed, long TimerID, object param)
        {
            object[] args = (object[])param;
            ArmyInfo army = (ArmyInfo)args[0];
            MapFieldInfo targetField = MapManager.Instance.GetField(army.TargetPos);

            EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
            PlayerCityInfo targetCity = null;

            if (targetEmperor != null)
            {
                targetCity = targetEmperor.GetCity(targetField.CityID);
            }

            SvLogger.Debug("ArmyTranslateArriave : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.",
                army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID,
                army.TargetPos.X, army.TargetPos.Y);

            army.TaskTimerID = -1;
            army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

            Hashtable takeResourceTable = new Hashtable();
            string attackHead = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" Task=\"{6}\"/>",
                                              FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName), army.MapPos.X, army.MapPos.Y,
                                              FengShenNetwork.Instance.ConvertXmlSpecialChar(targetField.HasBuildCity && targetCity != null ? targetCity.CityName : targetField.FieldTypeName),
                                              army.TargetPos.X, army.TargetPos.Y, (int)army.Task);
            string record = attackHead;
            // Collects each distinct CitySoldierInfo record changed by this arrival, so the
            // database adjustment below writes every record once.
            ArrayList holdSoldierList = new ArrayList();

            // 检查目的地有效性
            ErrInfo err = ArmyManager.Instance.CheckArmyGoWarTarget(army, true);
            // An invalid target gives Result value 2. The army returns at once, with its return
            // time computed from a translate speed that depends on the home city, the target
            // position and the led generals.
            if (err.ErrCode != (int)EnumErrorCode.ERR_SUCCEED)
            {
                record += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("181")
                          + "(" + FengShenNetwork.Instance.ConvertXmlSpecialChar(err.ErrMsg) + ")</Result>";

                // 刷新远征数据
                army.Status = EnumArmyStatus.Return;
                army.TaskStartTime = army.ArriveTime;
                army.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(army, ArmyManager.Instance.GetArmyTranslateSpeed(army.City, army.TargetPos, army.GeneralLeadList));
                army.ArriveTime = army.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend));
            }
            else
            {
                string takeResource = "";

                if (targetCity != null && army.TakeResourceList != null)
                {
                    foreach (EnumNamed resType in army.TakeResourceList.Keys)
                    {
                        string resName;

                        if (resType == EnumNamed.Gold)
                        {
                            resName = StringConfig.Instance.GetString("154");
                        }
                        else
                        {
                            ResourceInfo resInfo = ResourceInfoManager.Instance.GetResourceInfo(resType);
                            resName = resInfo.ResourceName;
                        }
                        takeResource += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Num=\"{2}\"/>",
                            (int)resType, resName, (int)army.TakeResourceList[resType]);

                        takeResourceTable.Add(resType, (int)army.TakeResourceList[resType]);
                    }
                    foreach (EnumNamed resType in takeResourceTable.Keys)
                    {
                        army.TakeResourceList[resType] = 0;
                    }
                }

                takeResource = "\n<Resource>" + takeResource + "</Resource>";
                record += takeResource;

                string soldierInfo = "";
                // The Soldier element lists each lead's soldier type, name and count, taken before
                // the soldiers are merged into the city.
                foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
                {
                    soldierInfo += string.Format("\n<Item SoldierID=\"{0}\" SoldierName=\"{1}\" Num=\"{2}\" />",
                                                 leadInfo.ExpectLeadSoldier.SoldierID, leadInfo.ExpectLeadSoldier.Name, leadInfo.Num);
                }
                soldierInfo = "\n<Soldier>" + soldierInfo + "\n</Soldier>";
                record += soldierInfo;

                record += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("182") + "</Result>";

                // 刷新远征数据
                army.Status = EnumArmyStatus.Disband;

                // 插入包括领兵将领的兵
                if (army.GeneralLeadList != null && targetCity != null)
                {
                    // For each lead, the target city's held record of that soldier type is reused,
                    // or created with zero counts and added. For example, two leads of one type
                    // with 100 and 50 soldiers give one record raised by 150, listed once thanks
                    // to the Contains check.
                    foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
                    {
                        CitySoldierInfo soldierInfo1 = targetCity.GetHoldedSoldier(leadInfo.ExpectLeadSoldier.SoldierID);
                        if (soldierInfo1 == null)
                        {
                            soldierInfo1 = new CitySoldierInfo();

                            soldierInfo1.City = targetCity;
                            soldierInfo1.SoldierItem = leadInfo.ExpectLeadSoldier;
                            soldierInfo1.Num = 0;
                            soldierInfo1.InjuredNum = 0;
                            soldierInfo1.FleeNum = 0;

                            targetCity.AddHoldedSoldier(soldierInfo1);
                        }

                        soldierInfo1.Num += leadInfo.Num;

                        if (!holdSoldierList.Contains(soldierInfo1))
                            holdSoldierList.Add(soldierInfo1);
                    }
                }
            }

            record = "<TranslateReport>" + record + "\n</TranslateReport>";
            ArrayList list = new ArrayList();

            // The database work depends on the status set above. Return saves the army. Disband
            // removes the army record, passing EnumGeneralStatus.BeThere, and adds a
            // soldier-adjustment item only when soldiers were merged.
            if (army.Status != EnumArmyStatus.Disband)
            {
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(list, army, new DbAccessItem.OnFinishAsync(this.OnSaveArmyTranslateArriave1Finish), new object[] { army }, true);
            }
            else
            {
                // 军队数据移除
                DbAccessItem item = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(army, EnumGeneralStatus.BeThere, null, new DbAccessItem.OnFinishAsync(this.OnSaveArmyTranslateArriave2Finish), new object[] { army }, true);
                list.Add(item);

                // 领兵的兵加入留守
                if (holdSoldierList.Count > 0 && targetCity != null)
                {
                    // Saves the changed held-soldier records of the target city; this item and the
                    // removal item share OnSaveArmyTranslateArriave2Finish.
                    item = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(targetCity, holdSoldierList, new ArrayList(), new DbAccessItem.OnFinishAsync(this.OnSaveArmyTranslateArriave2Finish), new object[] { army }, true);
                    list.Add(item);
                }
            }

            // All items go to the database as one batch before the in-memory resource changes
            // below.
            DbAccessPool.MainDbAccess.Push(list);

            // Resources are deposited only on a valid target; after a failure the load stays on
            // the returning army.
            if (err.ErrCode == (int)EnumErrorCode.ERR_SUCCEED)
            {
                if (targetCity != null && takeResourceTable != null)
                {
                    targetCity.Emperor.RegularityCalc(targetCity, FengShenNetwork.Instance.GetTime());
                    foreach (EnumNamed resType in takeResourceTable.Keys)
                    {
                        int num = HTBaseFunc.NullToInt(takeResourceTable[resType]);
                        if (resType == EnumNamed.Gold)
                        {
                            targetCity.BaseInfo.Gold += num;
                        }
                        else
                        {
                            CityResourceInfo info = targetCity.BaseInfo.GetResource(resType);
                            info.Num += num;
                        }
                    }
                }
            }
            // The branches above set Status only to Return or Disband, so exactly one of these
            // runs: a return timer, forced even if already due, or DismissCityArmy.
            if (army.Status == EnumArmyStatus.Return)
            {
                AddArmyReturnTimer(army, false);
            }
            else if (army.Status == EnumArmyStatus.Disband)
            {
                ArmyManager.Instance.DismissCityArmy(army);
            }
             // Both sides get the army data and the target city is refreshed. Only the sender gets
             // a report, filed with type "1" where transit uses "0".
             ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            ArmyManager.Instance.SendArmyInformation(targetEmperor, army);
            RefreshEmperorAndCityInfoAfterFightToClient(targetEmperor, targetCity);
            //产生汇报
            Game.Singleton<Game.ReportTable>.Instance.AddReport(army.City.Emperor.UserID, "1", StringConfig.Instance.GetString("183"), army.City.CityName,
                                        army.MapPos.X.ToString() + "," + army.MapPos.Y.ToString(),
                                        (targetField.HasBuildCity && targetCity != null) ? targetCity.CityName : targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level, StringConfig.Instance.GetString("4018")),
                                        army.TargetPos.X.ToString() + "," + army.TargetPos.Y.ToString(), record);
        }

        /// <summary>
        /// Callback for the army save made after a failed translate; it only logs the army, city
        /// and target on failure.
        /// </summary>
        private void OnSaveArmyTranslateArriave1Finish(DbAccessItem dbAccessItem)
        {
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.ERR_SUCCEED)
            {
                SvLogger.Error("SaveArmyTranslateArriave1 Fail : ArmyID = {0}, CityID = {1}, TargetPos = {2}*{3}, ErrCode = {4}, ErrMsg = {5}.",
                    army.ArmyID, army.City.CityID,
                    army.TargetPos.X, army.TargetPos.Y,
                    dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Shared by the army-removal item and the soldier-adjustment item, so the log line does
        /// not tell which of the two failed.
        /// </summary>
        private void OnSaveArmyTranslateArriave2Finish(DbAccessItem dbAccessItem)
        {
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];


            if (dbAccessItem.Result.ErrCode != (int)EnumErrorCode.ERR_SUCCEED)
            {
                SvLogger.Error("SaveArmyTranslateArriave2 Fail : ArmyID = {0}, CityID = {1}, TargetPos = {2}*{3}, ErrCode = {4}, ErrMsg = {5}.",
                    army.ArmyID, army.City.CityID,
                    army.TargetPos.X, army.TargetPos.Y,
                    dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);

            }
        }

        #region 调动军队

        /// <summary>
        /// Schedules the arrival of a dispatch march with the same rules as the transit and
        /// translate schedulers, but only for Task Dispatch with Status GoUpTo. It hands the army
        /// to ArmyDispatchArriave.
        /// </summary>
        public long AddArmyDispatchTimer(ArmyInfo army, bool canImmediateFinish)
        {
            if (army.Task == EnumArmyTask.Dispatch && army.Status == EnumArmyStatus.GoUpTo)
            {
                // 刷新调动时间
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

                // A future arrival or canImmediateFinish false gives a timer; otherwise
                // ArmyDispatchArriave runs at once with TimerID -1 and this returns -1.
                if (army.ArriveTime > FengShenNetwork.Instance.GetTime() || !canImmediateFinish)
                {
                    army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(new SortedParamTimer.ParamTimerCallback(this.ArmyDispatchArriave), army.ArriveTime, new object[] { army });

                    return army.TaskTimerID;
                }
                else
                {
                    ArmyDispatchArriave(0, 0, -1, new object[] { army });

                    return -1; ;
                }
            }

            return -1;
        }
        #endregion
    }
}
