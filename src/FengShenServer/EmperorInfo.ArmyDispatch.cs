/*
 * Runs when a dispatched army reaches its target tile. It re-checks the target and builds an XML
 * dispatch report. It then chooses one of three outcomes: the army turns back, disbands and moves
 * its generals into the owner's own city, or stays as a resident garrison. Database writes are
 * queued, memory is updated without waiting for them, both players' clients are refreshed and the
 * report is stored. AddArmyRobTimer either schedules a timer for a rob army's arrival or runs the
 * arrival at once.
 */
using System.Text;
using ServerUtility;
using System.Collections;
using FengShenServer.Game;

namespace FengShenServer
{
    //皇帝角色模型类
    public partial class EmperorInfo
    {



        /// <summary>
        /// 部队PID抵达
        /// </summary>
        public void ArmyDispatchArriave(int times, long elapsed, long TimerID, object param)
        {
            // The timer parameter must be an object[] holding the ArmyInfo at index 0, the same
            // shape AddArmyRobTimer passes when it schedules an arrival.
            object[] args = (object[])param;
            ArmyInfo MyArmy = (ArmyInfo)args[0];
            // The owner is looked up by the field's OwnerID. If no emperor is found, targetEmperor
            // stays null and so does MyTargetCity, which steers the branches below.
            MapFieldInfo targetField = MapManager.Instance.GetField(MyArmy.TargetPos);
            EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
            PlayerCityInfo MyTargetCity = null;
            if (targetEmperor != null)
            {
                MyTargetCity = targetEmperor.GetCity(targetField.CityID);
            }

            // Logging already dereferences MyArmy.City.Emperor, so the army must have a city and
            // an emperor before anything else runs.
            SvLogger.Debug("ArmyDispatchArriave : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", MyArmy.ArmyID, MyArmy.City.Emperor.EmperorName, MyArmy.City.CityID, MyArmy.TargetPos.X, MyArmy.TargetPos.Y);

            // The timer that called this has fired, so the army no longer holds a pending task
            // timer.
            MyArmy.TaskTimerID = -1;
            // ArriveTime is recomputed from TaskStartTime plus TaskTimeSpend, so it is the
            // scheduled arrival, not the moment the timer fired. Each later branch starts its
            // return trip or garrison work from this value.
            MyArmy.ArriveTime = MyArmy.TaskTimeSpend.CalcTargetTime(MyArmy.TaskStartTime);

            // Maps resource type to amount. It is filled only when the check passes, the target
            // has a city record and the army carries resources, and it is credited to the target
            // city further down.
            Hashtable fieldResourceNumList = new Hashtable();   //抢夺地块资源统计
            //战报开始
            string reportContent = "\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" TargetLevel=\"{6}\" Task=\"{7}\"/>";
            // For a built city with a known record, TargetName is the city name; otherwise it is
            // the field type name. TargetLevel is -1 for cities and the field level otherwise.
            // User-entered names are escaped because they go inside XML attributes.
            reportContent = string.Format(reportContent, FengShenNetwork.Instance.ConvertXmlSpecialChar(MyArmy.City.CityName), MyArmy.MapPos.X, MyArmy.MapPos.Y
                                                        , FengShenNetwork.Instance.ConvertXmlSpecialChar(targetField.HasBuildCity && MyTargetCity != null ? MyTargetCity.CityName : targetField.FieldTypeName), MyArmy.TargetPos.X, MyArmy.TargetPos.Y
                                                        , targetField.HasBuildCity ? -1 : targetField.Level, (int)MyArmy.Task);
            //战报结束
            
            ErrInfo resErr = ArmyManager.Instance.CheckArmyGoWarTarget(MyArmy, true);
            // A failed target check ends the report with Result 2, message 184 and the error text
            // in brackets, and turns the army around. Resources are not transferred in that case.
            if (resErr.ErrCode != (int)ErrorCodes.OP_SUCCESS) //如果不满足条件，则返回
            {
                reportContent += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("184") + "("+FengShenNetwork.Instance.ConvertXmlSpecialChar(resErr.ErrMsg)+")</Result>";
                ///返回请求
                MyArmy.Status = EnumArmyStatus.Return;
                // The return trip starts at the arrival time. The time spend is recomputed from
                // the speed toward TargetPos with the current generals, and the new ArriveTime is
                // start plus that span. For example, an arrival at 10:00:00 with a span of 90,000
                // ms gives a return at 10:01:30. The same three lines recur in every return branch
                // below.
                MyArmy.TaskStartTime = MyArmy.ArriveTime;
                MyArmy.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(MyArmy, ArmyManager.Instance.GetArmyGoWarSpeed(MyArmy.City, MyArmy.TargetPos, MyArmy.GeneralLeadList));
                MyArmy.ArriveTime = MyArmy.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(MyArmy.TaskTimeSpend));
            }
            else  //如果没有不满足条件
            {
                string takeResourceInfo = "";
                // Without a target city record or a carried-resource list, the report still gets
                // an empty Resource element and nothing is transferred.
                if (MyTargetCity != null && MyArmy.TakeResourceList != null) //如果目标有城池并且被抢走的资源类表非空
                {
                    foreach (EnumNamed resourceType in MyArmy.TakeResourceList.Keys) //抢走资源列
                    {
                        string resourceName = "";
                        // Gold takes its display name from string config; every other type takes
                        // it from its ResourceInfo entry.
                        if (resourceType == EnumNamed.Gold)
                        {
                            resourceName = StringConfig.Instance.GetString("154");
                        }
                        else
                        {
                            ResourceInfo myResource = ResourceInfoManager.Instance.GetResourceInfo(resourceType);
                            resourceName = myResource.ResourceName;
                        }
                        takeResourceInfo += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Num=\"{2}\"/>", ((int)resourceType).ToString(), resourceName, (int)MyArmy.TakeResourceList[resourceType]);
                        // The keys come from TakeResourceList's own keys, so Add never meets a
                        // duplicate here.
                        fieldResourceNumList.Add(resourceType, (int)MyArmy.TakeResourceList[resourceType]);  //当前土地资源量为抢来的资源数量
                    }
                    // The zeroing runs in a separate loop over the copy. Writing to
                    // TakeResourceList while enumerating its own Keys can invalidate that
                    // enumerator.
                    foreach (EnumNamed resourceType in fieldResourceNumList.Keys)
                    {
                        MyArmy.TakeResourceList[resourceType] = 0; //部队抢到的资源资源数量为0
                    }
                }

                takeResourceInfo = "\n<Resource>" + takeResourceInfo + "</Resource>";
                reportContent += takeResourceInfo;                  //抢走资源类表加入战报

                string armyGeneralInfo = "";
                foreach (ArmyGeneralLeadInfo generalLead in MyArmy.GeneralLeadList.Values)
                {
                    // LeadNum reports Num plus LossNum. For example, Num 80 and LossNum 20 give
                    // 100.
                    armyGeneralInfo += string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{5}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" />", generalLead.General.Name, FengShenNetwork.Instance.ConvertXmlSpecialChar(generalLead.General.ShowName), generalLead.ExpectLeadSoldier.SoldierID, generalLead.ExpectLeadSoldier.Name, generalLead.Num + generalLead.LossNum, generalLead.General.Level);
                }
                armyGeneralInfo = "\n<General>" + armyGeneralInfo + "\n</General>";
                reportContent += armyGeneralInfo;                   //将军详情加入战报

                // The target tile belongs to the army's own emperor, so the army either joins that
                // city or garrisons the empty field.
                if (targetField.OwnerID == MyArmy.City.Emperor.UserID)
                {
                    PlayerCityInfo TargetCity = MyTargetCity;
                    if (targetField.HasBuildCity)    //如果土地建有城池，判断目标工厂个数
                    {
                        CityManageBuildInfo myRecruitHouse = TargetCity.GetManageBuild(EnumNamed.RecruitHouse);

                        // The army turns back when the city has no recruit house, or when the
                        // city's generals plus the arriving generals exceed the house level's
                        // SupperAmout. For example, with a capacity of 10 and 8 generals already
                        // present, 3 arrivals give 11 > 10 and the army returns. With 2 arrivals
                        // the total is exactly 10, so the army disbands.
                        if (myRecruitHouse == null || (TargetCity != null && TargetCity.GeneralList != null && TargetCity.GeneralList.Count + (MyArmy.GeneralLeadList != null ? MyArmy.GeneralLeadList.Count : 0) > ((ManageBuildLevelInfo)myRecruitHouse.BuildItem.GetLevelInfo(myRecruitHouse.Level)).SupperAmout))
                        {
                            reportContent += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("185") + "</Result>";
                            //返回请求
                            MyArmy.Status = EnumArmyStatus.Return;
                            MyArmy.TaskStartTime = MyArmy.ArriveTime;
                            MyArmy.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(MyArmy, ArmyManager.Instance.GetArmyGoWarSpeed(MyArmy.City, MyArmy.TargetPos, MyArmy.GeneralLeadList));
                            MyArmy.ArriveTime = MyArmy.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(MyArmy.TaskTimeSpend));
                        }
                        else
                        {
                            reportContent += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("186") + "</Result>";
                            // In a disband the generals become Idle, matching the status given to
                            // GenRemoveArmyInfoItem. Moving them into the target city in memory
                            // happens later, after the database items are queued.
                            MyArmy.Status = EnumArmyStatus.Disband;
                            if (MyArmy.GeneralLeadList != null) foreach (object generalLead in MyArmy.GeneralLeadList.Values)
                                {
                                    ArmyGeneralLeadInfo myGeneralLead = (ArmyGeneralLeadInfo)generalLead;
                                    myGeneralLead.General.State = EnumGeneralStatus.Idle;
                                }
                        }
                    }
                    else   //如果目标土地没有城池
                    {
                        // An unbuilt own field accepts only ConfigInfo.FieldResdienceArmyMaxNum
                        // resident armies. For example, with a maximum of 3 and 3 already there,
                        // the army returns.
                        if (ArmyManager.Instance.GetFieldResidenceArmyList(targetField.MapPos).Count >= ConfigInfo.Instance.FieldResdienceArmyMaxNum)
                        {
                            reportContent += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("187") + "</Result>";
                            //返回请求
                            MyArmy.Status = EnumArmyStatus.Return;
                            MyArmy.TaskStartTime = MyArmy.ArriveTime;
                            MyArmy.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(MyArmy, ArmyManager.Instance.GetArmyGoWarSpeed(MyArmy.City, MyArmy.TargetPos, MyArmy.GeneralLeadList));
                            MyArmy.ArriveTime = MyArmy.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(MyArmy.TaskTimeSpend));
                        }
                        else
                        {
                            reportContent += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("186") + "</Result>";
                            // Residence work is timed from the arrival time, not the current time,
                            // and every general is marked ResidenceGuard.
                            MyArmy.Status = EnumArmyStatus.Residence;
                            MyArmy.WorkStartTime = MyArmy.ArriveTime;
                            if (MyArmy.GeneralLeadList != null)
                            {
                                foreach (object generalLead in MyArmy.GeneralLeadList.Values)
                                {
                                    ArmyGeneralLeadInfo myGeneralLead = (ArmyGeneralLeadInfo)generalLead;
                                    myGeneralLead.General.State = EnumGeneralStatus.ResidenceGuard;
                                }
                            }
                        }
                    }
                }
                else   //如果目标土地不是我的
                {
                    // The league temple is null when there is no target city record. Both temple
                    // checks below rely on that.
                    CityManageBuildInfo targetLeagueTemple = MyTargetCity != null ? MyTargetCity.GetManageBuild(EnumNamed.LeagueTemple) : null;
                    // The first matching condition decides the outcome, so the order matters:
                    // vacation, then a missing city or non-zero State, then the free-garrison
                    // flag, then temple capacity.
                    if (targetEmperor != null && targetEmperor.PlayerStatus == EnumPlayerStatus.Vacation)
                    {
                        reportContent += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("189") + "</Result>";
                        //返回请求
                        MyArmy.Status = EnumArmyStatus.Return;
                        MyArmy.TaskStartTime = MyArmy.ArriveTime;
                        MyArmy.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(MyArmy, ArmyManager.Instance.GetArmyGoWarSpeed(MyArmy.City, MyArmy.TargetPos, MyArmy.GeneralLeadList));
                        MyArmy.ArriveTime = MyArmy.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(MyArmy.TaskTimeSpend));

                    }
                    else if (MyTargetCity == null || MyTargetCity.State != 0)
                    {
                        // This catches foreign fields with no resolved city record as well as
                        // cities whose State is not 0.
                        reportContent += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("190") + "</Result>";
                        //返回请求
                        MyArmy.Status = EnumArmyStatus.Return;
                        MyArmy.TaskStartTime = MyArmy.ArriveTime;
                        MyArmy.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(MyArmy, ArmyManager.Instance.GetArmyGoWarSpeed(MyArmy.City, MyArmy.TargetPos, MyArmy.GeneralLeadList));
                        MyArmy.ArriveTime = MyArmy.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(MyArmy.TaskTimeSpend));
                    }
                    else if (!MyArmy.City.Emperor.IsHoldEnslave(MyTargetCity.Position) &&
                            targetLeagueTemple != null && ServerUtility.HTBaseFunc.StringToInt32("0" + targetLeagueTemple.OperData) != 0) //非奴役城并且盟吏馆开启免驻守
                    {
                        // Reached when the army's emperor does not hold the target city as
                        // enslaved and the temple's OperData parses to non-zero. The "0" prefix
                        // makes an empty OperData parse as 0, and "05" still parses as 5.
                        reportContent += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("191") + "</Result>";
                        //返回请求
                        MyArmy.Status = EnumArmyStatus.Return;
                        MyArmy.TaskStartTime = MyArmy.ArriveTime;
                        MyArmy.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(MyArmy, ArmyManager.Instance.GetArmyGoWarSpeed(MyArmy.City, MyArmy.TargetPos, MyArmy.GeneralLeadList));
                        MyArmy.ArriveTime = MyArmy.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(MyArmy.TaskTimeSpend));
                    }
                    else if (!MyArmy.City.Emperor.IsHoldEnslave(MyTargetCity.Position) && (targetLeagueTemple == null || targetLeagueTemple.Level <= 0 || ArmyManager.Instance.GetCityResidenceArmyList(MyTargetCity, true).Count >= ((ManageBuildLevelInfo)targetLeagueTemple.BuildItem.GetLevelInfo(targetLeagueTemple.Level)).SupperNumber))
                    {
                        // For a city that is not enslaved, the army returns if there is no temple,
                        // the temple level is 0 or less, or the resident armies already reach the
                        // level's SupperNumber. For example, with SupperNumber 2 and 2 armies
                        // resident, it returns. An enslaved city skips both temple checks and
                        // always accepts residence.
                        reportContent += "\n<Result Value=\"2\">" + StringConfig.Instance.GetString("192") + "</Result>";
                        //返回请求
                        MyArmy.Status = EnumArmyStatus.Return;
                        MyArmy.TaskStartTime = MyArmy.ArriveTime;
                        MyArmy.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(MyArmy, ArmyManager.Instance.GetArmyGoWarSpeed(MyArmy.City, MyArmy.TargetPos, MyArmy.GeneralLeadList));
                        MyArmy.ArriveTime = MyArmy.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(MyArmy.TaskTimeSpend));
                    }
                    else
                    {
                        // Foreign residence is set up the same way as own-field residence:
                        // WorkStartTime is the arrival time and the generals become
                        // ResidenceGuard.
                        reportContent += "\n<Result Value=\"1\">" + StringConfig.Instance.GetString("186") + "</Result>";
                        MyArmy.Status = EnumArmyStatus.Residence;
                        MyArmy.WorkStartTime = MyArmy.ArriveTime;
                        if (MyArmy.GeneralLeadList != null)
                        {
                            foreach (object generalLead in MyArmy.GeneralLeadList.Values)
                            {
                                ArmyGeneralLeadInfo myGeneralLead = (ArmyGeneralLeadInfo)generalLead;
                                myGeneralLead.General.State = EnumGeneralStatus.ResidenceGuard;
                            }
                        }
                    }
                }
            } 

            // Every outcome leaves exactly one Result element under this root.
            reportContent = "<DispatchReport>" + reportContent + "\n</DispatchReport>";
            //战报结束

            //数据改变开始
            ArrayList opItemList = new ArrayList();

            // Every state except Disband needs only a single save of the army. A disband instead
            // removes the army record and, when there are generals, records them being dispatched
            // into the target city. The queued items are pushed in one call.
            if (MyArmy.Status != EnumArmyStatus.Disband)
            {
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(opItemList, MyArmy, new DbAccessItem.OnFinishAsync(OnSaveArmyDispatchArriave1Finish), new object[] { MyArmy }, true);
            }
            else
            {

                // Both disband items share one completion callback, so a failure in either is
                // logged under the same message.
                DbAccessItem saveKeepArmyItem = DbAccessItemGen.Instance.GenRemoveArmyInfoItem(MyArmy, EnumGeneralStatus.Idle, null, new DbAccessItem.OnFinishAsync(OnSaveArmyDispatchArriave2Finish), new object[] { MyArmy }, true);
                opItemList.Add(saveKeepArmyItem);

                if (MyArmy.GeneralLeadList != null)
                {
                    DbAccessItem saveDispatchKeepItem = DbAccessItemGen.Instance.GenSaveArmyGeneralDispatchInItem(MyArmy.City, MyTargetCity, MyArmy.GeneralLeadList, new DbAccessItem.OnFinishAsync(OnSaveArmyDispatchArriave2Finish), new object[] { MyArmy }, true);
                    opItemList.Add(saveDispatchKeepItem);
                }
            }

            // The push is asynchronous. The memory changes below run immediately, and the
            // completion callbacks only log, so a failed write is not undone in memory.
            DbAccessPool.MainDbAccess.Push(opItemList);
            //数据改变结束


            //变动数据内存开始
            if (resErr.ErrCode == (int)ErrorCodes.OP_SUCCESS)
            {
                // Resources are credited whenever the target check passed and a target city
                // exists, even if the army then returns because of a later capacity or vacation
                // check. The list is never null here, only empty when nothing was taken.
                if (MyTargetCity != null && fieldResourceNumList != null)
                {
                    // RegularityCalc runs on the target city with the current server time before
                    // the captured amounts are added.
                    MyTargetCity.Emperor.RegularityCalc(MyTargetCity, FengShenNetwork.Instance.GetTime());
                    foreach (EnumNamed resourceType in fieldResourceNumList.Keys)
                    {
                        // NullToInt unboxes the stored amount. The values were stored as int when
                        // the list was filled.
                        int resourceNum = ServerUtility.HTBaseFunc.NullToInt(fieldResourceNumList[resourceType]);

                        if (resourceType == EnumNamed.Gold)
                        {
                            MyTargetCity.BaseInfo.Gold += resourceNum;
                        }
                        else
                        {
                            CityResourceInfo tgtCtctResource = MyTargetCity.BaseInfo.GetResource(resourceType);
                            tgtCtctResource.Num += resourceNum;
                        }
                    }
                }
            }

            // Only the Return and Disband outcomes change memory here. A Residence army keeps its
            // state, which was already set in the branch above.
            if (MyArmy.Status == EnumArmyStatus.Return)
            {
                AddArmyReturnTimer(MyArmy, false);
            }
            else if (MyArmy.Status == EnumArmyStatus.Disband)
            {
                // Each general is removed from the source city and then added to the target city,
                // and afterwards the army itself is dismissed.
                if (MyArmy.GeneralLeadList != null)
                {
                    foreach (ArmyGeneralLeadInfo generalLead in MyArmy.GeneralLeadList.Values)
                    {
                        MyArmy.City.RemoveGeneral(generalLead.General, true);
                        MyTargetCity.AddGeneral(generalLead.General);
                    }
                }
                ArmyManager.Instance.DismissCityArmy(MyArmy);
            }
            //变动数据内存结束

            //数据发往客户端开始
            ArmyManager.Instance.SendArmyInformation(MyArmy.City.Emperor, MyArmy);
                
            // Army data and the post-fight refresh go first to the army's own emperor with its
            // source city, then to the target emperor with the target city.
            RefreshEmperorAndCityInfoAfterFightToClient(MyArmy.City.Emperor, MyArmy.City);

            ArmyManager.Instance.SendArmyInformation(targetEmperor, MyArmy);

            RefreshEmperorAndCityInfoAfterFightToClient(targetEmperor, MyTargetCity);

            //保存战报
            ReportTable.Instance.AddReport(MyArmy.City.Emperor.UserID, "1", StringConfig.Instance.GetString("194"), MyArmy.City.CityName, MyArmy.MapPos.X.ToString() + "," + MyArmy.MapPos.Y.ToString(),
                                                targetField.HasBuildCity && MyTargetCity != null ? MyTargetCity.CityName : targetField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, targetField.Level,StringConfig.Instance.GetString("4018")), MyArmy.TargetPos.X.ToString() + "," + MyArmy.TargetPos.Y.ToString(), reportContent);
        }

        /// <summary>
        /// Completion callback for the single army save. It only logs a failure with the army, city
        /// and target identifiers.
        /// </summary>
        private void OnSaveArmyDispatchArriave1Finish(DbAccessItem dbAccessItem)
        {
            ArmyInfo MyArmy = (ArmyInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != (int)ErrorCodes.OP_SUCCESS)
            {
                SvLogger.Error("SaveArmyDispatchArriave1 Fail : ArmyID = {0}, CityID = {1}, TargetPos = {2}*{3}, ErrCode = {4}, ErrMsg = {5}.", MyArmy.ArmyID, MyArmy.City.CityID, MyArmy.TargetPos.X, MyArmy.TargetPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        /// <summary>
        /// Completion callback for the disband items: it logs failures and changes no state.
        /// </summary>
        private void OnSaveArmyDispatchArriave2Finish(DbAccessItem dbAccessItem)
        {
            ArmyInfo MyArmy = (ArmyInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != (int)ErrorCodes.OP_SUCCESS)
            {
                SvLogger.Error("SaveArmyDispatchArriave2 Fail : ArmyID = {0}, CityID = {1}, TargetPos = {2}*{3}, ErrCode = {4}, ErrMsg = {5}.", MyArmy.ArmyID, MyArmy.City.CityID, MyArmy.TargetPos.X, MyArmy.TargetPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 添加部队攻打长途跋涉的计时器，canImmediateFinish为true前提下，如果arriveDT早于当前时间则刻立刻完成，返回-1
        /// </summary>
        public long AddArmyRobTimer(ArmyInfo army, bool canImmediateFinish)
        {
            // An army that is not a rob task in GoUpTo status is left untouched, and the method
            // returns -1.
            if (army.Task == EnumArmyTask.Rob && army.Status == EnumArmyStatus.GoUpTo)
            {
                // ArriveTime is always recomputed from TaskStartTime and TaskTimeSpend before it
                // is compared with the clock.
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

                // A timer is scheduled when arrival is still in the future, or when immediate
                // finishing is not allowed even though the time has passed. The returned ID is
                // also kept in TaskTimerID.
                if (army.ArriveTime > FengShenNetwork.Instance.GetTime() || !canImmediateFinish)
                {
                    army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(ArmyRobArriave, army.ArriveTime, new object[] { army });
                    return army.TaskTimerID;
                }
                else
                {
                    // An overdue arrival is handled at once with times 0, elapsed 0 and TimerID
                    // -1. The -1 return therefore matches the ineligible-army result above, so
                    // callers cannot tell the two cases apart by the return value.
                    ArmyRobArriave(0, 0, -1, new object[] { army });
                    return -1;
                }
            }

            return -1;
        }
    }
}
