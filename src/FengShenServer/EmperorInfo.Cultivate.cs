/*
 * Manages an army that cultivates on a map field, from starting its timer to paying out general
 * experience when it ends. Each AddArmyCultivateTimer overload resolves the target field and the
 * emperor's city that owns it, checks the army status, and then either schedules a finish callback
 * or runs that callback at once. Both paths write the field and army rows through
 * DbAccessPool.MainDbAccess. The finish handlers reset the army and field, push that state to the
 * client, and credit experience to each led general. They then save the generals and file a gather
 * report, while the small DB callbacks only log failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ServerUtility;
using FengShenServer.Game;


namespace FengShenServer
{
    /// <summary>
    /// 君主信息
    /// </summary>

    public partial class EmperorInfo
    {
        /// <summary>
        /// 内部函数
        /// </summary>
        private void OnArmyLookForFieldFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams must be in the order city then general, as the caller packed them;
            // another order makes these casts throw. A zero ErrCode means success, and nothing
            // else happens.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            GeneralInfo general = (GeneralInfo)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("ArmyLookForFieldFinish Fail : CityID = {0}, GeneralName = {1}, ErrCode = {2}, ErrMsg = {3}.", city.CityID, general.Name, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        /// <summary>
        /// Same pattern as the callback above, with a third FinishParams item holding the
        /// equipment; a failure log carries both its unique ID and its GoodsID.
        /// </summary>
        private void OnSaveEquipForArmyLookForFieldFinishFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            GeneralInfo general = (GeneralInfo)dbAccessItem.FinishParams[1];
            GeneralEquipInfo equip = (GeneralEquipInfo)dbAccessItem.FinishParams[2];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveEquipForArmyLookForFieldFinishFinish Fail : CityID = {0}, GeneralName = {1}, EquipUniqueID = {2}, EquipID = {3}, ErrCode = {4}, ErrMsg = {5}.", city.CityID, general.Name, equip.EquipUniqueID, equip.GoodsID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Escapes text for a quoted SQL literal by doubling each backslash and each single quote,
        /// so O'Neil becomes O''Neil and a\b becomes a\\b. A null input comes back as null, and
        /// string.Format renders it as an empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }


        /// <summary>
        /// Starts or completes a free cultivation. It returns the new timer ID, or -1 when the
        /// field or city lookup fails, the status is wrong, AddTimer fails, or the work was
        /// completed on the spot.
        /// </summary>
        public long AddArmyCultivateTimer(ArmyInfo army, bool canImmediateFinish)
        {
            // The field is looked up by the army's target position. If no field is there, the
            // method logs and returns -1 without changing the army or writing anything.
            MapFieldInfo mapFieldInfo = MapManager.Instance.GetField(army.TargetPos);
            if (null == mapFieldInfo)
            {
                SvLogger.Error("AddArmyCultivateTimer Error: mapFieldInfo == null; cityID = {0}, armyID = {1}, targetPosX = {2}, targetPosY = {3}.", army.City.CityID, army.ArmyID, army.TargetPos.X, army.TargetPos.Y);
                return -1;
            }

            // The field's CityID must name one of this army's emperor's cities, though not
            // necessarily the city the army came from. Later writes to the field row use this
            // city's ID.
            PlayerCityInfo city = army.City.Emperor.GetCity(mapFieldInfo.CityID);
            if (city == null)
            {
                SvLogger.Error("AddArmyCultivateTimer Error: the field not belong to city: UserID = {0}, ArmyCityID = {1}, FieldCityID = {2}, FieldPosX = {3}, FieldPosY = {4}.", army.City.Emperor.UserID, army.City.CityID, mapFieldInfo.CityID, army.TargetPos.X, army.TargetPos.Y);
                return -1;
            }


            SvLogger.Debug("AddArmyCultivateTimer Done: UserID = {0}; ArmyCityID = {1}; FieldCityID = {2}; FieldPosX = {3}; FieldPoY = {4}.", army.City.Emperor.UserID, army.City.CityID, mapFieldInfo.CityID, army.TargetPos.X, army.TargetPos.Y);


            //计算采集时间

            TimeSpan ts = army.WorkEndTime - army.WorkStartTime;
            // Whole hours of the span, truncated, stored as GatherHoldTime and carried in the
            // timer payload.
            int hours = (int)ts.TotalHours;
            // Only an army already in CultivateField status is accepted. The paid overload below
            // requires PayMoneyCultivateField instead.
            if (army.Status == EnumArmyStatus.CultivateField)
            {
                // A timer is scheduled while the end time is still ahead, or whenever immediate
                // finishing is disallowed. Only an end time that has passed together with
                // canImmediateFinish true takes the immediate branch.
                if (army.WorkEndTime > FengShenNetwork.Instance.GetTime() || canImmediateFinish == false)
                {
                    // ArmyCultivateFinish reads this payload by index as city, hours, army, so the
                    // order must stay fixed. The timer fires at WorkEndTime.
                    army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(ArmyCultivateFinish, army.WorkEndTime, new object[] { city, hours, army });
                    // Client messages and DB writes happen only when AddTimer gives a real ID. On
                    // -1 the method still returns army.TaskTimerID, which is then -1.
                    if (army.TaskTimerID != -1)
                    {
                        ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                        RefreshMapFieldToPlayer(army.City.Emperor.UserID, mapFieldInfo);
                        SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", army.City.Emperor.UserID, army.TargetPos.X, army.TargetPos.Y);

                        // The field row gets GatherStatus 4, the army's start time, and the
                        // truncated hour count as its hold time. Timestamps use a 24-hour format
                        // with no fractional seconds.
                        ArrayList dbList = new ArrayList();

                        string sql = string.Format("update cityfieldinfo set GatherStatus = 4, GatherStartTime = '{0}', GatherHoldTime = {1} where CityID = {2} and PosX = {3} and PosY = {4}",
                                                        army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                                        hours,
                                                        city.CityID,
                                                        army.TargetPos.X,
                                                        army.TargetPos.Y);
                        // This list is pushed on its own, so the field update and the army update
                        // below go to MainDbAccess as two separate batches.
                        DbAccessItem dbItem = new DbAccessItem(sql, OnUpdateFieldStatesFinish, new object[] { city, army }, false);
                        dbList.Add(dbItem);
                        if (dbList.Count > 0)
                            DbAccessPool.MainDbAccess.Push(dbList);

                        dbList = new ArrayList();
                        // The army row is matched by city and target position, not by ArmyID, so
                        // every row of that city aimed at the same cell is updated. Placeholders
                        // {3} and {4} take the start and end times, which follow the three key
                        // values in the argument list.
                        sql = string.Format("update armyinfo set `Status` = 8, WorkStartTime = '{3}', WorkEndTime = '{4}' where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}",
                                                        army.City.CityID,
                                                        army.TargetPos.X,
                                                        army.TargetPos.Y,
                                                        army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                                        army.WorkEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        dbItem = new DbAccessItem(sql, OnUpdateArmyStatesFinish, new object[] { army, army.TargetPos }, false);
                        dbList.Add(dbItem);
                        if (dbList.Count > 0)
                        {
                            DbAccessPool.MainDbAccess.Push(dbList);
                        }
                    }
                }
                else
                {
                    // An already elapsed job is finished inline. The handler gets the same
                    // arguments a timer would pass, with zero counts and TimerID -1.
                    int times = 0;
                    long elapsed = 0;
                    long TimerID = -1;
                    // This call resets the army and field, saves them, and credits experience
                    // before the method returns.
                    ArmyCultivateFinish(times, elapsed, TimerID, new object[] { city, hours, army });
                    // -1 here means finished rather than failed, so callers cannot tell the two
                    // apart from the return value alone.
                    return -1;
                }
            }
            else
            {
                SvLogger.Error("AddArmyCultivateTimer Error: army.Status != EnumArmyStatus.CultivateField: UserID = {0}, ArmyCityID = {1}, FieldCityID = {2}, FieldPosX = {3}, FieldPosY = {4}.", army.City.Emperor.UserID, army.City.CityID, mapFieldInfo.CityID, army.TargetPos.X, army.TargetPos.Y);
                return -1;
            }

            return army.TaskTimerID;
        }
        /// <summary>
        /// Paid counterpart of the overload above. It requires PayMoneyCultivateField, writes army
        /// Status 9 instead of 8, and routes the finish to ArmyCultivateFinishPayUser with
        /// _bPayUser as a fourth payload item that picks the experience formula.
        /// </summary>
        public long AddArmyCultivateTimer(ArmyInfo army, bool canImmediateFinish, bool _bPayUser)
        {
            MapFieldInfo mapFieldInfo = MapManager.Instance.GetField(army.TargetPos);
            if (null == mapFieldInfo)
            {
                SvLogger.Error("AddArmyCultivateTimer Error: mapFieldInfo == null; cityID = {0}, armyID = {1}, targetPosX = {2}, targetPosY = {3}.", army.City.CityID, army.ArmyID, army.TargetPos.X, army.TargetPos.Y);
                return -1;
            }

            PlayerCityInfo city = army.City.Emperor.GetCity(mapFieldInfo.CityID);
            if (city == null)
            {
                SvLogger.Error("AddArmyCultivateTimer Error: the field not belong to city: UserID = {0}, ArmyCityID = {1}, FieldCityID = {2}, FieldPosX = {3}, FieldPosY = {4}.", army.City.Emperor.UserID, army.City.CityID, mapFieldInfo.CityID, army.TargetPos.X, army.TargetPos.Y);
                return -1;
            }


            SvLogger.Debug("AddArmyCultivateTimer Done: UserID = {0}; ArmyCityID = {1}; FieldCityID = {2}; FieldPosX = {3}; FieldPoY = {4}.", army.City.Emperor.UserID, army.City.CityID, mapFieldInfo.CityID, army.TargetPos.X, army.TargetPos.Y);


            //计算采集时间

            TimeSpan ts = army.WorkEndTime - army.WorkStartTime;
            // Whole hours, truncated: a span of 3 h 40 min gives 3. This value goes into
            // GatherHoldTime and the timer payload.
            int hours = (int)ts.TotalHours;
            if (army.Status == EnumArmyStatus.PayMoneyCultivateField)
            {
                if (army.WorkEndTime > FengShenNetwork.Instance.GetTime() || canImmediateFinish == false)
                {
                    // The payload now has four items. ArmyCultivateFinishPayUser casts par[3] to
                    // bool, so this slot must always be filled.
                    army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(ArmyCultivateFinishPayUser, army.WorkEndTime, new object[] { city, hours, army,_bPayUser });
                    if (army.TaskTimerID != -1)
                    {
                        ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
                        RefreshMapFieldToPlayer(army.City.Emperor.UserID, mapFieldInfo);
                        SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", army.City.Emperor.UserID, army.TargetPos.X, army.TargetPos.Y);

                        ArrayList dbList = new ArrayList();

                        string sql = string.Format("update cityfieldinfo set GatherStatus = 4, GatherStartTime = '{0}', GatherHoldTime = {1} where CityID = {2} and PosX = {3} and PosY = {4}",
                                                        army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                                        hours,
                                                        city.CityID,
                                                        army.TargetPos.X,
                                                        army.TargetPos.Y);
                        DbAccessItem dbItem = new DbAccessItem(sql, OnUpdateFieldStatesFinish, new object[] { city, army }, false);
                        dbList.Add(dbItem);
                        if (dbList.Count > 0)
                            DbAccessPool.MainDbAccess.Push(dbList);

                        dbList = new ArrayList();
                        // Same matching by city and target cell as the free path, with a different
                        // status literal.
                        sql = string.Format("update armyinfo set `Status` = 9, WorkStartTime = '{3}', WorkEndTime = '{4}' where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}",
                                                        army.City.CityID,
                                                        army.TargetPos.X,
                                                        army.TargetPos.Y,
                                                        army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                                        army.WorkEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        dbItem = new DbAccessItem(sql, OnUpdateArmyStatesFinish, new object[] { army, army.TargetPos }, false);
                        dbList.Add(dbItem);
                        if (dbList.Count > 0)
                        {
                            DbAccessPool.MainDbAccess.Push(dbList);
                        }
                    }
                }
                else
                {
                    int times = 0;
                    long elapsed = 0;
                    long TimerID = -1;
                    // Direct completion with the same four-item payload the timer would have
                    // carried.
                    ArmyCultivateFinishPayUser(times, elapsed, TimerID, new object[] { city, hours, army,_bPayUser });
                    return -1;
                }
            }
            else
            {
                // Reached for any status other than PayMoneyCultivateField. Nothing is scheduled
                // or written.
                SvLogger.Error("AddArmyCultivateTimer Error: army.Status != EnumArmyStatus.CultivateField: UserID = {0}, ArmyCityID = {1}, FieldCityID = {2}, FieldPosX = {3}, FieldPosY = {4}.", army.City.Emperor.UserID, army.City.CityID, mapFieldInfo.CityID, army.TargetPos.X, army.TargetPos.Y);
                return -1;
            }

            return army.TaskTimerID;
        }

        /// <summary>
        /// Timer callback, or direct call, ending a paid cultivation. It restores army and field
        /// state in memory and in the DB, refreshes the client, grants experience by the formula
        /// chosen through par[3], saves each general, and files a gather report. It must be given a
        /// payload built by the paid AddArmyCultivateTimer.
        /// </summary>
        public void ArmyCultivateFinishPayUser(int times, long elapsed, long TimerID, object param)
        {
            object[] par  = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)(par[0]);
            // The incoming times argument is replaced by the hour count from the payload. The
            // hours used for experience are later recomputed from the army's own start and end
            // times.
            times = (int)(par[1]);
            ArmyInfo army = (ArmyInfo)par[2];

            MapFieldInfo mapFieldInfo = MapManager.Instance.GetField(army.TargetPos);
            EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(mapFieldInfo.OwnerID);
            ArrayList dbList = new ArrayList();
            // par[3] must be a boxed bool. A three-item payload from the free overload would make
            // this index fail.
            bool payUser = (bool)par[3];

            SvLogger.Debug("ArmyCultivateFinish : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", army.ArmyID, army.City.Emperor.EmperorName, city.CityID, army.TargetPos.X, army.TargetPos.Y);
            // 更新采集队信息
            army.TaskTimerID = -1;
            // In-memory state is reset before the DB writes are queued, so later readers on this
            // server see the army in Residence right away.
            army.Status = EnumArmyStatus.Residence;

            // 更新采集点信息
            CityFieldInfo cityField = city.GetField(army.TargetPos);
            // Normal in memory is written as 0 in the SQL below.
            cityField.GatherStatus = EnumGatherStatus.Normal;

            dbList = new ArrayList();

            // Unlike the start path, the field reset and the army reset share one list and go to
            // MainDbAccess as a single push.
            string sql1 = string.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}",
                                            city.CityID,
                                            army.TargetPos.X,
                                            army.TargetPos.Y);
            DbAccessItem dbItem1 = new DbAccessItem(sql1, OnUpdateFieldStatesFinish, new object[] { city, army }, false);
            dbList.Add(dbItem1);

            string sql = string.Format("update armyinfo set `Status` = 0 where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}",
                                             army.City.CityID,
                                             army.TargetPos.X,
                                             army.TargetPos.Y);
            DbAccessItem dbItem = new DbAccessItem(sql, OnUpdateArmyStatesFinish, new object[] { army, army.TargetPos }, false);
            dbList.Add(dbItem);
            if (dbList.Count > 0)
                DbAccessPool.MainDbAccess.Push(dbList);

            //通知客户端 采集点 和军队信息 

            RefreshMapFieldToPlayer(army.City.Emperor.UserID, mapFieldInfo);
            SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", army.City.Emperor.UserID, mapFieldInfo.MapPos.X, mapFieldInfo.MapPos.Y);
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            // 发送报告
            int totalNum = 0;
            // reportStr starts as null. Concatenating "\n" onto null yields "\n", so the report
            // body always begins with a newline.
            string reportStr = null;
            int totalExp = 0;
            string lsExpLogStr = null;
            foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
            {
                totalNum += leadInfo.Num;
                int generalLevel = leadInfo.General.Level;
                // The span comes from the army's times, so every general in the loop gets the same
                // duration.
                TimeSpan ts = army.WorkEndTime - army.WorkStartTime;
                int days = ts.Days;
                int hours = ts.Hours;
                // Whole days times 24 plus the leftover hour component, with minutes dropped. For
                // example, 1 day 2 h 45 min gives 24 + 2 = 26.
                int timespintotal = 0;
                if (days != 0)
                {
                    timespintotal = days * 24;
                }
                if (hours != 0)
                {
                    timespintotal += hours;
                }
                // A negative span is only logged. Experience is still computed from the negative
                // value.
                if (timespintotal < 0)
                {
                    SvLogger.Error("ArmyCultivateFinish Error: time < 0: startTime = {0}, EndTime = {1}.", army.WorkStartTime, army.WorkEndTime);
                }
                int expGet = 0;

                // Paid formula, in floating point: level 10 gives 10 * 10 * 100 / 25.0 = 400. Over
                // 3 hours that yields 400 * 2.7 * 3 = 3240.
                if (payUser)
                {
                    double lv1 = generalLevel / 2d;
                    double lv2 = 20 + lv1;
                    double baseValue = generalLevel * generalLevel * 100 / lv2; // 经验系数
                    expGet = (int)(baseValue * 2.7 * timespintotal);
                }
                else
                {
                    // Integer division applies before the double factor. Level 10 over 3 hours
                    // gives 10000 / 25 = 400, then 400 * 0.6 * 3 = 720. For level 11, 11 / 2 is 5,
                    // so the divisor is also 25.
                    expGet = (int)(generalLevel * generalLevel * 100 / (20 + generalLevel / 2) * (0.3 + timespintotal * 0.1) * timespintotal);
                }
                // A zero result, such as from zero hours or level 0, skips the credit, the log
                // line and the timestamp update for this general.
                if (expGet != 0)
                {
                    // Whatever TopExp returns is the amount added to the general and to the report
                    // total.
                    expGet = leadInfo.General.TopExp(expGet);
                    totalExp += expGet;
                    leadInfo.General.CurrExp += expGet;
                    // lsExpLogStr also starts null, so the first append yields just this general's
                    // formatted line, built from string key "109".
                    lsExpLogStr += string.Format(StringConfig.Instance.GetString("109"),leadInfo.General.ShowName, expGet.ToString());
                    leadInfo.General.CurrStrength = leadInfo.General.CurrStrength;
                    // This timestamp is written to citygeneralinfo below with millisecond
                    // precision.
                    leadInfo.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                    SvLogger.Debug("Cultivate Get Exp : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.",army.ArmyID, army.City.Emperor.UserID, leadInfo.General.Name, expGet);
                }
            }
            // String key "373" formats the total experience of all generals for the report.
            string str = string.Format(StringConfig.Instance.GetString("373"), totalExp);
            reportStr += "\n";
            // The result element holds the total line, a newline, then the per-general lines. That
            // list is empty when no general gained experience.
            reportStr += "<Result Value=\"1\">" + str + "\n" + lsExpLogStr + "</Result>";

            // Every led general is saved, including any that gained nothing, all in one batch.
            dbList = new ArrayList();
            foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
            {
                // The row is matched by general name, with quotes and backslashes escaped first.
                string sql3 = string.Format("update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} where Name = '{5}'",
                                                leadInfo.General.CurrExp,
                                                leadInfo.General.CurrStrength,
                                                leadInfo.General.CurrEnergy,
                                                leadInfo.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                                leadInfo.General.Devotion,
                                                EscapeSqlText(leadInfo.General.Name));
                DbAccessItem dbItem3 = new DbAccessItem(sql3, OnUpdateGeneralInfoFinish, new object[] { leadInfo }, false);
                dbList.Add(dbItem3);
            }
            if (dbList.Count > 0)
            {
                DbAccessPool.MainDbAccess.Push(dbList);
            }

            // The accumulated body is wrapped in a GatherFieldReport element before it is filed.
            reportStr = "<GatherFieldReport>" + reportStr + "\n</GatherFieldReport>";
            string posStr = string.Format("{0},{1}", mapFieldInfo.MapPos.X, mapFieldInfo.MapPos.Y);
            // Files a type "4" report for the army's owner. It uses the field's type name and
            // level text, with the position as "X,Y" in two argument slots.
            Game.ReportTable.Instance.AddReport(army.City.Emperor.UserID, "4", StringConfig.Instance.GetString("123"), mapFieldInfo.FieldTypeName, posStr, mapFieldInfo.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, mapFieldInfo.Level, StringConfig.Instance.GetString("4018")), posStr, reportStr);
            SvLogger.Debug("SendReport : 修炼完成, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.", army.City.Emperor.UserID, army.MapPos.X, army.MapPos.Y);
        }

        /// <summary>
        /// Timer callback, or direct call, ending a free cultivation. It follows the same steps as
        /// the paid handler but has a single experience formula and no fourth payload item. Its
        /// hours come from TotalHours rather than from days and hours.
        /// </summary>
        public void ArmyCultivateFinish(int times, long elapsed, long TimerID, object param)
        {
            object[] par = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)(par[0]);
            times = (int)(par[1]);
            ArmyInfo army = (ArmyInfo)par[2];
            MapFieldInfo mapFieldInfo = MapManager.Instance.GetField(army.TargetPos);
            EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(mapFieldInfo.OwnerID);
            ArrayList dbList = new ArrayList();

            SvLogger.Debug("ArmyCultivateFinish : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", army.ArmyID, army.City.Emperor.EmperorName, city.CityID, army.TargetPos.X, army.TargetPos.Y);
            // 更新采集队信息
            army.TaskTimerID = -1;
            army.Status = EnumArmyStatus.Residence;

            // 更新采集点信息
            CityFieldInfo cityField = city.GetField(army.TargetPos);
            cityField.GatherStatus = EnumGatherStatus.Normal;

            dbList = new ArrayList();

            string sql1 = string.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}",
                                            city.CityID,
                                            army.TargetPos.X,
                                            army.TargetPos.Y);
            DbAccessItem dbItem1 = new DbAccessItem(sql1, OnUpdateFieldStatesFinish, new object[] { city, army }, false);
            dbList.Add(dbItem1);

            string sql = string.Format("update armyinfo set `Status` = 0 where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}",
                                             army.City.CityID,
                                             army.TargetPos.X,
                                             army.TargetPos.Y);
            DbAccessItem dbItem = new DbAccessItem(sql, OnUpdateArmyStatesFinish, new object[] { army, army.TargetPos }, false);
            dbList.Add(dbItem);
            if (dbList.Count > 0)
                DbAccessPool.MainDbAccess.Push(dbList);

            //通知客户端 采集点 和军队信息 
            RefreshMapFieldToPlayer(army.City.Emperor.UserID, mapFieldInfo);
            SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", army.City.Emperor.UserID, mapFieldInfo.MapPos.X, mapFieldInfo.MapPos.Y);
            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);
            // 发送报告
            int totalNum = 0;
            string reportStr = null;
            int totalExp = 0;
            string lsExpLogStr = null;
            foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
            {
                totalNum += leadInfo.Num;
                int generalLevel = leadInfo.General.Level;
                TimeSpan ts = army.WorkEndTime - army.WorkStartTime;
                // Whole hours of the span, truncated, as the paid handler counts with days * 24.
                int hours = (int)ts.TotalHours;
                if (hours < 0)
                {
                    SvLogger.Error("ArmyCultivateFinish Error: time < 0: startTime = {0}, EndTime = {1}.", army.WorkStartTime, army.WorkEndTime);
                }
                // Example: level 20 for 5 hours gives 20 * 20 * 100 = 40000, divided by 30 as an
                // integer is 1333. Then 1333 * (0.3 + 0.5) * 5 = 5332.
                int expGet = (int)(generalLevel * generalLevel * 100 / (20 + generalLevel / 2) * (0.3 + hours * 0.1) * hours);
                if (expGet != 0)
                {
                    expGet = leadInfo.General.TopExp(expGet);
                    totalExp += expGet;
                    leadInfo.General.CurrExp += expGet;
                    lsExpLogStr += string.Format(StringConfig.Instance.GetString("109"), leadInfo.General.ShowName, expGet.ToString());
                    leadInfo.General.CurrStrength = leadInfo.General.CurrStrength;
                    leadInfo.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                    SvLogger.Debug("Cultivate Get Exp : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.", army.ArmyID, army.City.Emperor.UserID, leadInfo.General.Name, expGet);
                }
            }
            // Built the same way as in the paid handler, with key "373" holding the total.
            string str = string.Format(StringConfig.Instance.GetString("373"), totalExp); 
            reportStr += "\n";
            reportStr += "<Result Value=\"1\">" + str + "\n" + lsExpLogStr + "</Result>";

            dbList = new ArrayList();
            foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
            {
                // Each general row is matched by its escaped name and saved whether or not it
                // gained experience.
                string sql3 = string.Format("update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} where Name = '{5}'",
                                                leadInfo.General.CurrExp,
                                                leadInfo.General.CurrStrength,
                                                leadInfo.General.CurrEnergy,
                                                leadInfo.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                                leadInfo.General.Devotion,
                                                EscapeSqlText(leadInfo.General.Name));
                DbAccessItem dbItem3 = new DbAccessItem(sql3, OnUpdateGeneralInfoFinish, new object[] { leadInfo }, false);
                dbList.Add(dbItem3);
            }
            if (dbList.Count > 0)
            {
                DbAccessPool.MainDbAccess.Push(dbList);
            }

            reportStr = "<GatherFieldReport>" + reportStr + "\n</GatherFieldReport>";
            string posStr = string.Format("{0},{1}", mapFieldInfo.MapPos.X, mapFieldInfo.MapPos.Y);
            // The report type, string keys and position format match the paid handler, so both
            // kinds of cultivation produce the same report shape.
            Game.ReportTable.Instance.AddReport(army.City.Emperor.UserID, "4", StringConfig.Instance.GetString("123"), mapFieldInfo.FieldTypeName, posStr, mapFieldInfo.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, mapFieldInfo.Level, StringConfig.Instance.GetString("4018")), posStr, reportStr);
            SvLogger.Debug("SendReport : 修炼完成, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.", army.City.Emperor.UserID, army.MapPos.X, army.MapPos.Y);
        }

        /// <summary>
        /// NPC君主标识
        /// </summary>
        public bool IsNPC = false;

        /// <summary>
        /// Set to local time when the object is created.
        /// </summary>
        public DateTime LoadTime = DateTime.Now;

        //是否成功读出用户信息:用于判断是否需要更新数据库
        public DateTime UpdateTime = DateTime.Now;
        /// <summary>
        /// Starts true and is changed only by code outside these members.
        /// </summary>
        public bool UpdateComplete = true;

        /// <summary>
        /// 用户登录下线时间
        /// </summary>
        private DateTime _LogoutTime = Convert.ToDateTime("1900-01-01");

        /// <summary>
        /// Empty rather than null until assigned.
        /// </summary>
        public string EmperorName = "";              // 君主名字

        public int Gender = 0x00;                    // 君主性别

        public int Icon = 0x00;                      // 君主头像

        public string FlagName = "";                 // 君主名族

        // 可以被Update的参数
        public long Reputation = 0x00;               // 君主名声

        //声望
        public int Repute = 0;        

        /// <summary>
        /// Null until an official position is assigned.
        /// </summary>
        public OfficialPosInfo OfficialPos = null;   // 君主官衔

        public DukePosInfo BaseDukePos = null;       // 君主爵位

        public string League = "";                   // 君主联盟

        public EnumLeagueOfficialPos LeagueOfficialPos = EnumLeagueOfficialPos.None; // 在联盟里的地位

        /// <summary>
        /// Starts at zero.
        /// </summary>
        public long PointBouns = 0x00;

        public Hashtable CityList = null;  // 元素类型为 PlayerCityInfo

        /// <summary>
        /// Private and null until set elsewhere.
        /// </summary>
        private PlayerCityInfo _CurrentCity = null;  // 记忆上次登录的城市,内部变量

        /// <summary>
        /// Like CityList, this list and the lists below are left null by the constructor and must
        /// be assigned before use.
        /// </summary>
        public Hashtable TechnologyList = null;

        // 君主作用科技列表信息：能帮助查看哪些城市拥有该科技
        // key为科技id，value为PlayerCityInfo列表
        public Hashtable CumulateEffectList = null;

        /// <summary>
        /// Non-generic Hashtable, so reads need casts.
        /// </summary>
        public Hashtable ElflandExploreList = null; //探索过的精灵之地

        public Hashtable FavoriteInfoList = null; //提及来的君主

        /// <summary>
        /// Private, starting at New.
        /// </summary>
        private EnumPlayerStatus _playerStatus = EnumPlayerStatus.New;
        /// <summary>
        /// 1900-01-01 serves as the default until a real end time is set.
        /// </summary>
        public DateTime PlayerStatusEndTime = Convert.ToDateTime("1900-01-01");
        /// <summary>
        /// -1 matches the no-timer value this file uses for TaskTimerID.
        /// </summary>
        public long PlayerStatusEndTimerID = -1;

        /// <summary>
        /// Defaults to Peace.
        /// </summary>
        public EnumPeaceStatus PeaceStatus = EnumPeaceStatus.Peace;

        // 玩家功勋 buff集合
        public Hashtable ElohimBuffList = new Hashtable();

        /// <summary>
        /// Initialized to 1900-01-01 00:00:00 until set.
        /// </summary>
        public DateTime LastChangeOnlineTime = Convert.ToDateTime("1900-01-01 00:00:00");
        public int OnlineTimeToday = 0;                           // 单位 秒

        /// <summary>
        /// Private and created here, unlike mountainExploreList, which starts null.
        /// </summary>
        private Hashtable mountainList = new Hashtable();//巡视列表
        public Hashtable mountainExploreList = null; //探索过的不周山城市列表

        /// <summary>
        /// A typed dictionary keyed by int, unlike the Hashtables around it.
        /// </summary>
        private Dictionary<int, BuZhouMountainInfo> holdMountainListById = new Dictionary<int, BuZhouMountainInfo>();//占领的山的列表

        /// <summary>
        /// -1 means no timer is set, as with the other timer IDs here.
        /// </summary>
        public long AutoCleanAfterLogoutTimerID = -1;

        public long PVPCredit = 0;            // PVP积分
        public int PVPFightTimes = 0;         // PVP每日战斗次数，满5次不能再进行PVP
        public int PVPReflashTimes = 0;       // PVP刷新敌方次数，每次离开比武场会+1，限制最多5次
        public bool IsPVPFirst = false;       // 是否第一名
        public bool IsPVPSecond = false;      // 是否第二名
        public bool IsPVPThird = false;       // 是否第三
        public DateTime PVPLastFightTime = Convert.ToDateTime("1900-01-01 00:00:00");      // 上次PVP战斗时间
        public DateTime PVPStartFightTime = Convert.ToDateTime("1900-01-01 00:00:00");

        /// <summary>
        /// Zero until set.
        /// </summary>
        public int PvPRanking = 0;

        //玩家个人需要标记问题

        public int NewInduct = 0;

        /// <summary>
        /// Empty rather than null until set.
        /// </summary>
        public string InductStep = "";

        /// <summary>
        /// Empty rather than null until set.
        /// </summary>
        public string HortationMessage = "";



        public bool IsGm = false;//是否为GM临时用

        /// <summary>
        /// Zero until set.
        /// </summary>
        public int bzmIntoTime = 0;//玩家进入补州山次数

        public int bzmIntoCout = 0;//玩家进入的指定7次

        public int playerTobzmCountOfFree = 0;//三个已经免费的补州山次数

        public int playerBuyCountOfbzm = 0;//购买的总次数

        public int playerBuyTimeOfbzm = 0;//总购买时间次数

        public int bzmBattleCount = 0;//补州山战斗次数

        public int Age = 0; //用户年龄

        /// <summary>
        /// Private, starting at zero.
        /// </summary>
        private int _limitstate = 0; //玩家防沉迷状态
        public int LimiteOnLineTime = 0; //玩家防沉迷计时临时变量

        /// <summary>
        /// Starts at 1.
        /// </summary>
        public int NumPlayer = 1;  // 在线收费玩家计数 用作开关

        /// <summary>
        /// Public despite its leading underscore, starting at zero.
        /// </summary>
        public int _PLCMessage = 0; // 隐私政策是否打开

        public int NumFavor = 0;  //用来控制当天免费提及君主次数不能超过1， 每日凌晨清0
        public int IsShowFavor = 0; //新手引导用师徒，每名玩家仅提及一次

        //记录最近一支奔袭军、偷袭军、叛军的armyID
        //用于客户端处理在美人计伏击时不要播放动画
        private string lastRobArriaveArmyID = "";
        /// <summary>
        /// Starts empty, like the other last-arrival ID fields.
        /// </summary>
        private string lastOccupyArriaveArmyID = "";
        private string lastRevoltArriaveArmyID = "";

        /// <summary>
        /// Has no body: every field gets its value from its own initializer. This leaves CityList,
        /// TechnologyList and the other Hashtables declared as null still null.
        /// </summary>
        public EmperorInfo()
        {
        }
    }
}
