/*
 * Finishes an army's search of a map tile as a timer callback whose param is an object array of
 * city, trigger count and army. It first puts the army and the city's tile back to their idle
 * states in memory, queues the matching database updates, and refreshes the tile and army for the
 * owning player. It then grants experience to each led general, may capture a newly generated
 * general into the city, and may roll one random tile event. That event pays resources or goods,
 * changes general stats, adds timed effects or makes a low-devotion general leave. Each outcome
 * appends a Result fragment to a report string, and general stats are queued for saving in one
 * batch. If anything throws, the catch logs, requeues the status resets and refreshes the tile,
 * and the report built so far is still wrapped and sent as a system report.
 */
using System;
using System.Reflection;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// 玩家（皇帝）信息
    /// </summary>
    public partial class EmperorInfo
    {
		/// <summary>
		/// 军队寻访完成事件
		/// </summary>
		/// <param name="times">第几次触发</param>
		/// <param name="elapsed">间隔时间</param>
		/// <param name="TimerID">定时器ID</param>
		/// <param name="param">参数</param>
		public void ArmyLookForFieldFinish(int times, long elapsed, long TimerID, object param)
        {
            // Collects report fragments: experience goes in a Result element with Value 1, a
            // capture attempt in Value 2, and a general-state or effect event in Value 3. Resource
            // and drop messages come back from the helper calls. The string is wrapped in
            // GatherFieldReport at the end, after either the try or the catch.
            string recorditemResult = "";
            // The timer parameter must be an object array laid out as city, trigger count, army.
            // Any other shape throws here, before the try, so the catch's cleanup does not run.
            object[] args = (object[])param;
            PlayerCityInfo city = (PlayerCityInfo)args[0];
            // The times argument is replaced by the count stored in the parameter array; that
            // stored count later adds 1.5 per unit to the capture chance.
            times = (int)args[1];
            // The army supplies the target position, the led generals and the work times used
            // throughout; its City.Emperor is the player who receives experience, refreshes and
            // the report.
            ArmyInfo armyItem = (ArmyInfo)args[2];

            // The tile and its owner are resolved before the try because the catch and the final
            // report use field. The emperor found by field.OwnerID, not the army's emperor,
            // receives the timed effects of event classes 2 to 6.
            MapFieldInfo field = MapManager.Instance.GetField(armyItem.TargetPos);
            EmperorInfo field_owner = EmperorManager.Instance.GetEmperor(field.OwnerID);
            try
            {
                //上限类型
                ArrayList changedListOfGeneral = new ArrayList();
                // limitType comes from the army emperor's limit state. It is passed to
                // GetLimitDealNum to adjust granted experience, and only a value of 0 lets the
                // capture roll below succeed.
                int limitType = armyItem.City.Emperor.GetLimitState(armyItem.City.Emperor);
                SvLogger.Debug("ArmyLookForFieldFinish Done: ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", armyItem.ArmyID, armyItem.City.Emperor.EmperorName, armyItem.City.CityID, armyItem.TargetPos.X, armyItem.TargetPos.Y);

                //结束定时器
				armyItem.TaskTimerID = -1;
                //清空数据
                armyItem.Status = EnumArmyStatus.Residence;
                //解锁
                CityFieldInfo cityField = city.GetField(armyItem.TargetPos);
                //城池领地
                cityField.GatherStatus = EnumGatherStatus.Normal;
                // The in-memory resets above are mirrored in the database: both updates set the
                // status column to 0 and go out as one batch through the main pool.
                // OnUpdateFieldStatesFinish and OnUpdateArmyStatesFinish receive the object arrays
                // given with each item.
                ArrayList slqList = new ArrayList();
                // Matches the tile row by city and position, so only this city's entry for the
                // searched tile is reset.
                string sql = string.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}", city.CityID, armyItem.TargetPos.X, armyItem.TargetPos.Y);
                DbAccessItem item = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateFieldStatesFinish), new object[] { city, armyItem }, false);
                slqList.Add(item);
                //军队
                sql = string.Format("update armyinfo set `Status` = 0 where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}", armyItem.City.CityID, armyItem.TargetPos.X, armyItem.TargetPos.Y);
                // The army row is matched by city and target position, not by ArmyID, so any army
                // row of this city aimed at the same tile has its Status set to 0 as well.
                item = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateArmyStatesFinish), new object[] { armyItem, armyItem.TargetPos }, false);
                slqList.Add(item);

                if (slqList.Count > 0) DbAccessPool.MainDbAccess.Push(slqList);

                //刷新地图格子信息
                RefreshMapFieldToPlayer(armyItem.City.Emperor.UserID, field);
                SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", armyItem.City.Emperor.UserID, field.MapPos.X, field.MapPos.Y);

                //刷新军队状态
                ArmyManager.Instance.SendArmyInformation(armyItem.City.Emperor, armyItem);

                #region 解析寻访结果，获得经验，发送给客户端
                // Running totals for the experience section: soldierNum feeds the capture bonus,
                // totalExp is the emperor-level figure shown in the report, and the three
                // attribute sums become averages that weight the event table lookup.
                int soldierNum = 0;
                int totalExp = 0;
                double totalForce = 0;
                double totalInterior = 0;
                double totalBrains = 0;
                // msg gathers one formatted line per general that earns experience and is placed
                // after the emperor line in the Value 1 section.
                string msg = "";
                // The search length is used both as a multiplier in the experience formula and as
                // a bonus to the event chance.
                TimeSpan ts = armyItem.WorkEndTime - armyItem.WorkStartTime;
                // The whole hours of the span are used, days included, so a 25-hour search counts
                // as 25. A negative span is logged below but still flows into the formula.
                int config = (int)ts.TotalHours;
                // Every led general contributes its troop count and attributes, whether or not it
                // earns experience.
                foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                {
                    soldierNum += item2.Num;
                    // The level is the only per-general input to the formula; the hours value is
                    // shared by all generals of the army.
                    int generalLevel = item2.General.Level;
                    // With a negative span the error is written once per general in this loop.
                    if (config < 0)
                    {
                        SvLogger.Error("ArmyLookForFieldFinish Error: time < 0: startTime = {0}; endTime = {1}.", armyItem.WorkStartTime.ToString(), armyItem.WorkEndTime.ToString());
                    }
                    // The level part uses integer division before the doubles. For level 10 and 2
                    // hours, 10*10*50 = 5000, divided by 20 + 5 gives 200, times (0.3 + 0.2) gives
                    // 100, times 0.2 gives 20, and times 2 hours gives 40. Any span under one hour
                    // makes config 0 and the result 0.
                    int baseExp = (int)(((((generalLevel * generalLevel * 50)) / (20 + (((int)(generalLevel / 2))))) * (0.3 + config * 0.1)) * 0.2 * config);
                    // A zero result skips the report line and all stat changes for this general.
                    if (baseExp != 0)
                    {
                        // The value returned by TopExp replaces the amount, and this returned
                        // value is what the report line shows and what goes into totalExp.
                        baseExp = item2.General.TopExp(baseExp);
                        // Each general's line uses the string keyed 109, filled with its ShowName
                        // and the amount.
                        msg += string.Format(StringConfig.Instance.GetString("109"), item2.General.ShowName, baseExp.ToString());
                        totalExp += baseExp;
                        // The limit adjustment is applied to the running total after each
                        // addition, so with several generals it also applies to amounts already
                        // adjusted on earlier passes.
                        totalExp = armyItem.City.Emperor.GetLimitDealNum(limitType, totalExp);
                        // The general's CurrExp grows by its limit-adjusted share, while the
                        // report line formatted above shows the amount before this adjustment.
                        item2.General.CurrExp += armyItem.City.Emperor.GetLimitDealNum(limitType, baseExp);
                        item2.General.CurrStrength = item2.General.CurrStrength;
                        // The save timestamp comes from the network clock and is written to
                        // LastSaveCurrTime in the database batch at the end.
                        item2.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                        SvLogger.Debug("LookFor Get Exp : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.", armyItem.ArmyID, armyItem.City.Emperor.UserID, item2.General.Name, baseExp);
                    }
                    // Attributes are summed for every led general, including those with zero
                    // experience.
                    totalForce += item2.General.Force;
                    totalInterior += item2.General.Interior;
                    totalBrains += item2.General.Brains;
                }

                // Averages over all led generals; forces of 90 and 70 average 80. The three
                // averages weight the event-table lookup further down.
                totalForce = totalForce / armyItem.GeneralLeadList.Count;
                totalInterior = totalInterior / armyItem.GeneralLeadList.Count;
                totalBrains = totalBrains / armyItem.GeneralLeadList.Count;

                // The emperor experience line, from the string keyed 358, opens the Value 1
                // section, followed by the per-general lines held in msg.
                string emperorExp = string.Format(StringConfig.Instance.GetString("358"), totalExp);
                // The char arguments format as newline characters, so each section starts on its
                // own line in the report.
                recorditemResult += string.Format("{0}{1}{2}{3}{4}", '\n', "<Result Value=\"1\">", emperorExp, '\n', msg);
                recorditemResult += "</Result>";

                #region 处理将领被俘
                // One shared Random instance from the network object serves every roll in this
                // method.
                Random rdm = FengShenNetwork.Instance._rdm;
                string captiveMsg = "";
                // goodTable collects goods from a single drop and is replaced after each save.
                Dictionary<int, int> goodTable = new Dictionary<int, int>();
                ErrInfo backErr = new ErrInfo();
                // Next(1, 101) returns 1 to 100 inclusive, since the upper bound is exclusive.
                int probability = rdm.Next(1, 101);
                // One point per 2000 soldiers, truncated and capped at 15: 20000 soldiers give 10,
                // and 35000 give 15.
                int bonus = (int)(soldierNum * 0.0005);
                if (bonus > 15)
                    bonus = 15;

                // Capture chance in percent. With 3 generals, a level 2 tile, a bonus of 10 and a
                // stored count of 1, 10 + 3 + 2 + 10 + 1.5 = 26.5 truncates to 26. The strict
                // comparison then succeeds for rolls 1 to 25, a 25 percent chance.
                int resultProbability = (int)(10 + armyItem.GeneralLeadList.Count + field.Level + bonus + times * 1.5);
                string captiveGeneralMsg = "";
                // No capture is attempted unless limitType is 0, and a failed roll writes no Value
                // 2 section.
                if (resultProbability > probability && limitType == 0)
                {
                    // When no general is generated, the outer else reports the string keyed 368
                    // and nothing is captured.
                    GeneralInfo addGeneral = GeneralManager.Instance.RefreshCommonGeneral(5, 25, 25, 30);
                    if (addGeneral != null)
                    {
                        #region 俘虏种子将领
                        // The city's emperor must be found by PlayerManager; otherwise the same
                        // 368 text used for a missing general is reported.
                        PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
                        if (player != null)
                        {
                            // A capture needs a RecruitHouse building. The checks run in order:
                            // missing building, level 0 or below, no BuildItem, no level info,
                            // capacity full. The first failing check writes a Value 2 section with
                            // the general's name and its reason, then logs it.
                            CityManageBuildInfo jiuGuan = city.GetManageBuild(EnumNamed.RecruitHouse);
                            if (jiuGuan == null)
                            {
                                string captiveFailMsg = StringConfig.Instance.GetString("359");
                                captiveGeneralMsg = string.Format(StringConfig.Instance.GetString("360"), addGeneral.ShowName);
                                // Each failure section formats the string keyed 360 with the
                                // general's ShowName, followed by the reason text and the closing
                                // tag in the same call.
                                recorditemResult += string.Format("{0}{1}{2}{3}{4}", '\n', "<Result Value=\"2\">", captiveGeneralMsg, captiveFailMsg, "</Result>");

                                SvLogger.Debug("ArmyLookForFieldFinish Fail : LoginName = {0}, CityID = {1}, ErrCode = 6, ErrMsg = {2}.",
                                           player.LoginName, city.CityID, captiveFailMsg);
                            }
                            else if (jiuGuan.Level <= 0)
                            {
                                string captiveFailMsg = StringConfig.Instance.GetString("362");
                                captiveGeneralMsg = string.Format(StringConfig.Instance.GetString("360"), addGeneral.ShowName);
                                recorditemResult += string.Format("{0}{1}{2}{3}{4}", '\n', "<Result Value=\"2\">", captiveGeneralMsg, captiveFailMsg, "</Result>");

                                SvLogger.Debug("ArmyLookForFieldFinish Fail : LoginName = {0}, CityID = {1}, ErrCode = 6, ErrMsg = {2}.",
                                           player.LoginName, city.CityID, captiveFailMsg);
                            }
                            else if (jiuGuan.BuildItem == null)
                            {
                                string captiveFailMsg = StringConfig.Instance.GetString("364");
                                captiveGeneralMsg = string.Format(StringConfig.Instance.GetString("360"), addGeneral.ShowName);
                                recorditemResult += string.Format("{0}{1}{2}{3}{4}", '\n', "<Result Value=\"2\">", captiveGeneralMsg, captiveFailMsg, "</Result>");

                                SvLogger.Debug("ArmyLookForFieldFinish Fail : LoginName = {0}, CityID = {1}, ErrCode = 6, ErrMsg = {2}.",
                                           player.LoginName, city.CityID, captiveFailMsg);
                            }
                            else if (city.GeneralList != null)
                            {
                                // When GeneralList is null none of these branches run and the
                                // attempt ends with no report section. Otherwise the level info of
                                // the building's current level supplies the capacity.
                                ManageBuildLevelInfo mbIevelInfo = (ManageBuildLevelInfo)jiuGuan.BuildItem.GetLevelInfo(jiuGuan.Level);
                                if (mbIevelInfo == null)
                                {
                                    // The reason text carries the building level in parentheses
                                    // after the string keyed 365.
                                    string captiveFailMsg = StringConfig.Instance.GetString("365") + "(" + jiuGuan.Level.ToString() + ")";
                                    captiveGeneralMsg = string.Format(StringConfig.Instance.GetString("360"), addGeneral.ShowName);
                                    recorditemResult += string.Format("{0}{1}{2}{3}{4}", '\n', "<Result Value=\"2\">", captiveGeneralMsg, captiveFailMsg, "</Result>");

                                    SvLogger.Debug("ArmyLookForFieldFinish Fail : LoginName = {0}, CityID = {1}, ErrCode = 6, ErrMsg = {2}.",
                                               player.LoginName, city.CityID, captiveFailMsg);
                                }
                                else if (mbIevelInfo.SupperAmout <= (city.GeneralList.Count + (city.CaptivedGeneralList != null ? city.CaptivedGeneralList.Count : 0)))
                                {
                                    // Capacity counts both the city's generals and its captives,
                                    // and a null captive list counts as 0. With SupperAmout 5,
                                    // three generals and two captives give 5, and 5 <= 5 rejects
                                    // the capture.
                                    string captiveFailMsg = StringConfig.Instance.GetString("366");
                                    captiveGeneralMsg = string.Format(StringConfig.Instance.GetString("360"), addGeneral.ShowName);
                                    recorditemResult += string.Format("{0}{1}{2}{3}{4}", '\n', "<Result Value=\"2\">", captiveGeneralMsg, captiveFailMsg, "</Result>");

                                    SvLogger.Debug("ArmyLookForFieldFinish Fail : LoginName = {0}, CityID = {1}, ErrCode = 6, ErrMsg = {2}.",
                                           player.LoginName, city.CityID, captiveFailMsg);
                                }
                                else
                                {
                                    // The new general becomes a captive owned by the player,
                                    // placed in the army's city and at the city's position, then
                                    // added to the city's list.
                                    addGeneral.State = EnumGeneralStatus.Captive;
                                    // RaptiveTime uses the local clock, unlike the network time
                                    // used for the generals' save timestamps.
                                    addGeneral.RaptiveTime = DateTime.Now;
                                    addGeneral.UserID = player.UserID;
                                    addGeneral.CityID = armyItem.City.CityID;
                                    addGeneral.MapPos = armyItem.City.Position;
                                    armyItem.City.AddGeneral(addGeneral);
                                    // Devotion starts at the configured value for recruit-house
                                    // generals, set after the general has joined the city.
                                    addGeneral.Devotion = ConfigInfo.Instance.InitDevotionForRecruitInHotelGeneral;

                                    ArrayList leaveCitySqlList = new ArrayList();
                                    // The captive is saved through a generated item with a null
                                    // first argument and the OnSaveArmyRobFightFinish callback;
                                    // its state array carries null, the army and the new general.
                                    DbAccessItem leaveCityDb = DbAccessItemGen.Instance.GenSaveArmyGeneralCaptivedItem(null, armyItem.City, addGeneral,
                                            OnSaveArmyRobFightFinish, new object[] { null, armyItem, addGeneral }, true);
                                    leaveCitySqlList.Add(leaveCityDb);
                                    if (leaveCitySqlList.Count > 0) DbAccessPool.MainDbAccess.Push(leaveCitySqlList);

                                    // Success is reported with the string keyed 367 and no reason
                                    // text.
                                    captiveGeneralMsg = string.Format(StringConfig.Instance.GetString("367"), addGeneral.ShowName);
                                    recorditemResult += '\n' + "<Result Value=\"2\">" + captiveGeneralMsg + "</Result>";
                                }
                            }
                        }
                        else
                        {
                            // Reached when the player lookup fails; the same text as for a missing
                            // general is used.
                            captiveGeneralMsg = string.Format(StringConfig.Instance.GetString("368"));
                            recorditemResult += '\n' + "<Result Value=\"2\">" + captiveGeneralMsg + "</Result>";
                        }
                        #endregion
                    }
                    else
                    {
                        captiveGeneralMsg = string.Format(StringConfig.Instance.GetString("368"));
                        recorditemResult += '\n' + "<Result Value=\"2\">" + captiveGeneralMsg + "</Result>";
                    }
                }
                #endregion
                #region 处理寻访事件
                // The event roll reuses probability and bonus. The event fires when a 1 to 100
                // roll is strictly below 3 + tile level + hours. A level 2 tile searched for 4
                // hours gives 9, which fires on rolls 1 to 8, an 8 percent chance.
                probability = rdm.Next(1, 101);
                bonus = 3 + field.Level + config;
                if (probability < bonus)
                {
                    //随机事件大类型
                    int fieldType = (int)field.FieldType;
                    //随机数
                    bonus = (int)(30.0 + totalForce * 0.1 + totalInterior * 0.05 + totalBrains * 0.05);
                    // bonus now holds an attribute score: 30 plus a tenth of the average force and
                    // a twentieth of each of interior and brains. Averages of 80, 60 and 40 give
                    // 30 + 8 + 3 + 2 = 43. A 1 to 1000 roll, the field type and this score select
                    // the event entry, and a null result means no event.
                    probability = rdm.Next(1, 1001);
                    //获取命中的事件指向配置实例
                    FieldRandEventCfgInfo fieldCfg = FieldRandEventCfgInfoManager.Instance.GetSpecialItem(probability, fieldType, bonus);

                    // The entry with id 0 supplies the replacement amount in the resource branches
                    // when the parity roll is odd.
                    FieldRandEventCfgInfo lookForConfig = FieldRandEventCfgInfoManager.Instance.GetFiledItemInfo(0);
                    if (fieldCfg != null)
                    {
                        // n is 0 here and is passed unchanged to every FallDown call.
                        int n = 0;
                        // iType picks the event family: 0 resources, 1 to 3 goods drops from
                        // different categories, and 4 general state or timed effects. Other values
                        // do nothing.
                        switch (fieldCfg.iType)
                        {
                        case 0:
                            {
                                // Gold is the default type. CfgClass 0, unknown classes, and odd
                                // rolls in classes 2, 3, 6 (and class 4 when RandEventBegin is not
                                // 0) all pay gold.
                                EnumNamed eNamed = EnumNamed.Gold;
                                int eValue = 0;
                                //资源点
                                eValue = rdm.Next(fieldCfg.EffectBegin, fieldCfg.EffectEnd);
                                eValue *= fieldCfg.RandEventBegin;
                                //资源类型
                                probability = rdm.Next(1, 1001);
                                switch (fieldCfg.CfgClass)
                                {
                                case 0://金币
                                    break;
                                case 2://木材
                                    if (probability % 2 == 0)
                                        eNamed = EnumNamed.Wood;
                                    else
                                    {
                                        // Odd roll: the amount is redrawn from the id 0 entry's
                                        // range and multiplier while the type stays gold.
                                        eValue = rdm.Next(lookForConfig.EffectBegin, lookForConfig.EffectEnd);
                                        eValue *= lookForConfig.RandEventBegin;
                                    }
                                    break;
                                case 3://铁石
                                    if (probability % 2 == 0)
                                        eNamed = EnumNamed.Iron;
                                    else
                                    {
                                        eValue = rdm.Next(lookForConfig.EffectBegin, lookForConfig.EffectEnd);
                                        eValue *= lookForConfig.RandEventBegin;
                                    }
                                    break;
                                case 4://花岗石
                                    // A RandEventBegin of 0 turns class 4 into a goods drop from
                                    // category 3 with -1 as the level argument, instead of stone
                                    // or gold.
                                    if (fieldCfg.RandEventBegin == 0)//没有资源
                                    {
                                        FieldFightGetGoodsCfgInfo dropInfo = FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.GetSpecialItem(3, -1);
                                        if (dropInfo != null)
                                        {
                                            // Drops are merged into goodTable, adding the counts
                                            // of item ids that appear more than once.
                                            Dictionary<int, int> fallGoodTable = dropInfo.FallDown(rdm, n);
                                            foreach (KeyValuePair<int, int> fallGood in fallGoodTable)
                                            {
                                                if (goodTable.ContainsKey(fallGood.Key))
                                                    goodTable[fallGood.Key] += fallGood.Value;
                                                else
                                                    goodTable.Add(fallGood.Key, fallGood.Value);
                                            }
                                        }
                                        captiveMsg = "";
                                        backErr = new ErrInfo();
                                        // SaveFallGoods receives the army, tile and merged table;
                                        // its message is appended only when it returns no error
                                        // and is not empty.
                                        backErr = SaveFallGoods(armyItem, field, goodTable, true, true, out captiveMsg);
                                        if (backErr.ErrCode == (int)GS_ERR_CODE.ERR_CODE_NO_ERROR)
                                        {
                                            if (captiveMsg != "")
                                            {
                                                recorditemResult += captiveMsg;
                                            }
                                        }
                                        // The table is replaced so it is empty again after this
                                        // drop.
                                        goodTable = new Dictionary<int, int>();
                                    }
                                    else if (probability % 2 == 0)
                                        eNamed = EnumNamed.Stone;
                                    else
                                    {
                                        eValue = rdm.Next(lookForConfig.EffectBegin, lookForConfig.EffectEnd);
                                        eValue *= lookForConfig.RandEventBegin;
                                    }
                                    break;
                                case 6://食物
                                    // Food follows the same parity rule as wood and iron.
                                    if (probability % 2 == 0)
                                        eNamed = EnumNamed.Food;
                                    else
                                    {
                                        eValue = rdm.Next(lookForConfig.EffectBegin, lookForConfig.EffectEnd);
                                        eValue *= lookForConfig.RandEventBegin;
                                    }
                                    break;
                                default:
                                    break;
                                }
                                // UpdateResource is skipped only for class 4 with EffectBegin 0.
                                // The drop branch above is chosen by RandEventBegin instead, so
                                // each decision reads its own field.
                                if (!(fieldCfg.CfgClass == 4 && fieldCfg.EffectBegin == 0))//没有资源
                                {
                                    string resourceMsg = "";
                                    // The resource type and amount chosen above go to
                                    // UpdateResource, and its message joins the report when not
                                    // empty.
                                    UpdateResource(armyItem, eNamed, eValue, false, out resourceMsg);
                                    if (resourceMsg != "")
                                    {
                                        recorditemResult += resourceMsg;
                                    }
                                }
                            }
                            break;
                        case 1://兵种
                            {
                                // Drops from category 0, filtered by the tile level, are merged,
                                // saved and reported the same way as the class 4 drop.
                                FieldFightGetGoodsCfgInfo dropInfo = FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.GetSpecialItem(0, field.Level);
                                if (dropInfo != null)
                                {
                                    Dictionary<int, int> fallGoodTable = dropInfo.FallDown(rdm, n);
                                    foreach (KeyValuePair<int, int> fallGood in fallGoodTable)
                                    {
                                        if (goodTable.ContainsKey(fallGood.Key))
                                            goodTable[fallGood.Key] += fallGood.Value;
                                        else
                                            goodTable.Add(fallGood.Key, fallGood.Value);
                                    }
                                }
                                captiveMsg = "";
                                backErr = new ErrInfo();
                                backErr = SaveFallGoods(armyItem, field, goodTable, true, true, out captiveMsg);
                                if (backErr.ErrCode == (int)GS_ERR_CODE.ERR_CODE_NO_ERROR)
                                {
                                    if (captiveMsg != "")
                                    {
                                        recorditemResult += captiveMsg;
                                    }
                                }
                                goodTable = new Dictionary<int, int>();
                            }
                            break;
                        case 2://图纸
                            {
                                // Same drop flow, using category 4 and the tile level.
                                FieldFightGetGoodsCfgInfo dropInfo = FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.GetSpecialItem(4, field.Level);
                                if (dropInfo != null)
                                {
                                    Dictionary<int, int> fallGoodTable = dropInfo.FallDown(rdm, n);
                                    foreach (KeyValuePair<int, int> fallGood in fallGoodTable)
                                    {
                                        if (goodTable.ContainsKey(fallGood.Key))
                                            goodTable[fallGood.Key] += fallGood.Value;
                                        else
                                            goodTable.Add(fallGood.Key, fallGood.Value);
                                    }
                                }
                                captiveMsg = "";
                                backErr = new ErrInfo();
                                backErr = SaveFallGoods(armyItem, field, goodTable, true, true, out captiveMsg);
                                if (backErr.ErrCode == (int)GS_ERR_CODE.ERR_CODE_NO_ERROR)
                                {
                                    if (captiveMsg != "")
                                    {
                                        recorditemResult += captiveMsg;
                                    }
                                }
                                goodTable = new Dictionary<int, int>();
                            }
                            break;
                        case 3://锦囊
                            {
                                // Same drop flow, using category 2 and the tile level.
                                FieldFightGetGoodsCfgInfo dropInfo = FieldExploreAndLookForGetGoodsCfgInfoManager.Instance.GetSpecialItem(2, field.Level);
                                if (dropInfo != null)
                                {
                                    Dictionary<int, int> fallGoodTable = dropInfo.FallDown(rdm, n);
                                    foreach (KeyValuePair<int, int> fallGood in fallGoodTable)
                                    {
                                        if (goodTable.ContainsKey(fallGood.Key))
                                            goodTable[fallGood.Key] += fallGood.Value;
                                        else
                                            goodTable.Add(fallGood.Key, fallGood.Value);
                                    }
                                }
                                captiveMsg = "";
                                backErr = new ErrInfo();
                                backErr = SaveFallGoods(armyItem, field, goodTable, true, true, out captiveMsg);
                                if (backErr.ErrCode == (int)GS_ERR_CODE.ERR_CODE_NO_ERROR)
                                {
                                    if (captiveMsg != "")
                                    {
                                        recorditemResult += captiveMsg;
                                    }
                                }
                                goodTable = new Dictionary<int, int>();
                            }
                            break;
                        case 4://将领状态与加成效果
                            {
                                // sResult stays empty unless a class sets it. Class 10, unknown
                                // classes and a desertion with no candidate add nothing to the
                                // report.
                                string sResult = "";
                                string sType = "";
                                int value = 0;
                                GoodsInfo goodsItem = null;
                                PlayerCumulateEffectInfo effect = null;
                                PlayerCumulateEffectInfo OldEff = null;
                                switch (fieldCfg.CfgClass)
                                {
                                // EffectBegin selects the strength change: 2 restores every led
                                // general to full Strength, 1 removes a random percentage of
                                // maximum Strength, and anything else sets it to 1. The report
                                // text is built once, then the loop applies the change.
                                case 0://体力
                                    if (fieldCfg.EffectBegin == 2)//所有出征将领体力恢复满值
                                    {
                                        sType = StringConfig.Instance.GetString("369");
                                        sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + sType + "</Result>";
                                    }
                                    else if (fieldCfg.EffectBegin == 1)//所有出征将领体力值按百分比减少
                                    {
                                        // For EffectBegin 1 the percentage is drawn from 1 up to
                                        // EffectEnd minus 1.
                                        value = rdm.Next(fieldCfg.EffectBegin, fieldCfg.EffectEnd);
                                        sType = string.Format(StringConfig.Instance.GetString("370"), value);
                                        sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + sType + "</Result>";
                                    }
                                    else//所有出征将领体力值变为1
                                    {
                                        sType = StringConfig.Instance.GetString("371");
                                        sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + sType + "</Result>";
                                    }
                                    foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                                    {
                                        if (fieldCfg.EffectBegin == 2)//所有出征将领体力恢复满值
                                        {
                                            item2.General.CurrStrength = item2.General.Strength;
                                            item2.General.CurrStrength = item2.General.CurrStrength;
                                            item2.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                        }
                                        else if (fieldCfg.EffectBegin == 1)//所有出征将领体力按百分比减少，最低为1
                                        {
                                            // The cut is a percentage of maximum Strength, not of
                                            // the current value, with a floor of 1. Strength 100
                                            // at 20 percent gives 20, so a current 50 becomes 30
                                            // and a current 15 becomes 1.
                                            int tempnum = item2.General.Strength * value / 100;
                                            if ((item2.General.CurrStrength - tempnum) < 1)
                                            {
                                                item2.General.CurrStrength = 1;
                                            }
                                            else
                                            {
                                                item2.General.CurrStrength -= tempnum;
                                            }
                                            item2.General.CurrStrength = item2.General.CurrStrength;
                                            item2.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                        }
                                        else//将领体力变为1
                                        {
                                            item2.General.CurrStrength = 1;
                                            item2.General.CurrStrength = item2.General.CurrStrength;
                                            item2.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                        }
                                    }
                                    break;
                                // Energy follows the same three cases as strength, using Energy
                                // and CurrEnergy with a floor of 1.
                                case 1://精神
                                    if (fieldCfg.EffectBegin == 2)//所有出征将领精神恢复满值
                                    {
                                        sType = StringConfig.Instance.GetString("320");
                                        sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + sType + "</Result>";
                                    }
                                    else if (fieldCfg.EffectBegin == 1)//所有出征将领精神值按百分比减少
                                    {
                                        value = rdm.Next(fieldCfg.EffectBegin, fieldCfg.EffectEnd);
                                        sType = string.Format(StringConfig.Instance.GetString("321"), value);
                                        sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + sType + "</Result>";
                                    }
                                    else//所有出征将领精神值变为1
                                    {
                                        sType = StringConfig.Instance.GetString("322");
                                        sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + sType + "</Result>";
                                    }
                                    foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                                    {
                                        if (fieldCfg.EffectBegin == 2)//所有出征将领精神恢复满值
                                        {
                                            // The full restore sets CurrEnergy to the maximum
                                            // Energy; the timestamp is refreshed as in the
                                            // strength branch.
                                            item2.General.CurrEnergy = item2.General.Energy;
                                            item2.General.CurrStrength = item2.General.CurrStrength;
                                            item2.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                        }
                                        else if (fieldCfg.EffectBegin == 1)//所有出征将领精神按百分比减少，最低为1
                                        {
                                            // Same percentage-of-maximum cut for energy: Energy 80
                                            // at 25 percent removes 20.
                                            int tempnum = item2.General.Energy * value / 100;
                                            if ((item2.General.CurrEnergy - tempnum) < 1)
                                            {
                                                item2.General.CurrEnergy = 1;
                                            }
                                            else
                                            {
                                                item2.General.CurrEnergy -= tempnum;
                                            }
                                            item2.General.CurrStrength = item2.General.CurrStrength;
                                            item2.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                        }
                                        else//将领精神变为1
                                        {
                                            item2.General.CurrEnergy = 1;
                                            item2.General.CurrStrength = item2.General.CurrStrength;
                                            item2.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                        }
                                    }
                                    break;
                                // Timed effects go to the tile owner's emperor. An existing effect
                                // of the same type extends from its own expiry; otherwise the new
                                // one starts now. Either way it runs for Data3 hours, parsed as a
                                // double, and Data3 is also shown as text in the message.
                                case 2://跑商时间加成
                                    goodsItem = GoodsManager.Instance.GetGoods((int)EnumHotelShopCumulateCard.BusinessTime);
                                    effect = new PlayerCumulateEffectInfo();
                                    effect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsItem.GroupID);
                                    effect.GroupID = goodsItem.GroupID;
                                    effect.Target = "";
                                    effect.UseType = 0;
                                    // Looks up an existing effect with an empty target, so the
                                    // extension stacks on the emperor-wide effect of this type.
                                    OldEff = field_owner.GetCumulateEffect((int)EnumCumulateEffectType.RideHalfMileEffect, "");
                                    if (OldEff != null)
                                    {
                                        // For example, an old expiry 10 hours ahead plus a Data3
                                        // of 24 gives an expiry 34 hours ahead.
                                        effect.ExpireTime = OldEff.ExpireTime.AddHours(double.Parse(goodsItem.Data3));

                                    }
                                    else
                                    {
                                        effect.ExpireTime = System.DateTime.Now.AddHours(double.Parse(goodsItem.Data3));
                                    }

                                    field_owner.AddCumulateEffect(effect);

                                    sType = string.Format(StringConfig.Instance.GetString("323"), goodsItem.Data3);
                                    sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + sType + "</Result>";
                                    break;
                                // Same flow as the class above, using the level-up card and the
                                // train level-up effect type.
                                case 3://练级时间加成
                                    goodsItem = GoodsManager.Instance.GetGoods((int)EnumHotelShopCumulateCard.LevelUpTime);
                                    effect = new PlayerCumulateEffectInfo();
                                    effect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsItem.GroupID);
                                    effect.GroupID = goodsItem.GroupID;
                                    effect.Target = "";
                                    effect.UseType = 0;
                                    OldEff = field_owner.GetCumulateEffect((int)EnumCumulateEffectType.TrainLevelUpEffect, "");
                                    if (OldEff != null)
                                    {
                                        effect.ExpireTime = OldEff.ExpireTime.AddHours(double.Parse(goodsItem.Data3));

                                    }
                                    else
                                    {
                                        effect.ExpireTime = System.DateTime.Now.AddHours(double.Parse(goodsItem.Data3));
                                    }

                                    field_owner.AddCumulateEffect(effect);

                                    sType = string.Format(StringConfig.Instance.GetString("324"), goodsItem.Data3);
                                    sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + sType + "</Result>";
                                    break;
                                // Classes 4 to 6 repeat the timed-effect flow once per led
                                // general, targeting the general by Name with UseType General, so
                                // each general's own effect is extended or started.
                                case 4://战斗双倍经验
                                    foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                                    {
                                        goodsItem = GoodsManager.Instance.GetGoods((int)EnumHotelShopCumulateCard.RtIDMaxExpInZhengZhan);
                                        effect = new PlayerCumulateEffectInfo();
                                        effect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsItem.GroupID);
                                        effect.GroupID = goodsItem.GroupID;
                                        effect.Target = item2.General.Name;
                                        effect.UseType = (int)EnumTargetType.General;
                                        OldEff = field_owner.GetCumulateEffect((int)EnumCumulateEffectType.FightDoubleExp, item2.General.Name);
                                        if (OldEff != null)
                                        {
                                            effect.ExpireTime = OldEff.ExpireTime.AddHours(double.Parse(goodsItem.Data3));

                                        }
                                        else
                                        {
                                            effect.ExpireTime = System.DateTime.Now.AddHours(double.Parse(goodsItem.Data3));
                                        }

                                        field_owner.AddCumulateEffect(effect);
                                    }

                                    // The message uses Data3 from the goods item read on the last
                                    // loop pass.
                                    sType = string.Format(StringConfig.Instance.GetString("325"), goodsItem.Data3);
                                    sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + sType + "</Result>";
                                    break;
                                case 5://生产双倍经验
                                    foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                                    {
                                        // Same per-general flow, using the production card and the
                                        // produce double-experience effect type.
                                        goodsItem = GoodsManager.Instance.GetGoods((int)EnumHotelShopCumulateCard.RtIDMaxExpInShengChan);
                                        effect = new PlayerCumulateEffectInfo();
                                        effect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsItem.GroupID);
                                        effect.GroupID = goodsItem.GroupID;
                                        effect.Target = item2.General.Name;
                                        effect.UseType = (int)EnumTargetType.General;
                                        OldEff = field_owner.GetCumulateEffect((int)EnumCumulateEffectType.ProduceDoubleExp, item2.General.Name);
                                        if (OldEff != null)
                                        {
                                            effect.ExpireTime = OldEff.ExpireTime.AddHours(double.Parse(goodsItem.Data3));

                                        }
                                        else
                                        {
                                            effect.ExpireTime = System.DateTime.Now.AddHours(double.Parse(goodsItem.Data3));
                                        }

                                        field_owner.AddCumulateEffect(effect);
                                    }

                                    sType = string.Format(StringConfig.Instance.GetString("326"), goodsItem.Data3);
                                    sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + sType + "</Result>";
                                    break;
                                case 6://跑商双倍经验
                                    foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                                    {
                                        // Same per-general flow, using the business card and the
                                        // business double-experience effect type.
                                        goodsItem = GoodsManager.Instance.GetGoods((int)EnumHotelShopCumulateCard.RtIDMaxExpInShangTu);
                                        effect = new PlayerCumulateEffectInfo();
                                        effect.CumulateGroup = GoodsManager.Instance.GetCumulateGroup(goodsItem.GroupID);
                                        effect.GroupID = goodsItem.GroupID;
                                        effect.Target = item2.General.Name;
                                        effect.UseType = (int)EnumTargetType.General;
                                        OldEff = field_owner.GetCumulateEffect((int)EnumCumulateEffectType.BusinessDoubleExp, item2.General.Name);
                                        if (OldEff != null)
                                        {
                                            effect.ExpireTime = OldEff.ExpireTime.AddHours(double.Parse(goodsItem.Data3));

                                        }
                                        else
                                        {
                                            effect.ExpireTime = System.DateTime.Now.AddHours(double.Parse(goodsItem.Data3));
                                        }

                                        field_owner.AddCumulateEffect(effect);
                                    }

                                    sType = string.Format(StringConfig.Instance.GetString("327"), goodsItem.Data3);
                                    sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + sType + "</Result>";
                                    break;
                                case 7://乱气
                                    // The devotion change is drawn from RandEventBegin up to
                                    // RandEventEnd minus 1. EffectBegin 1 makes it a gain; any
                                    // other value negates it and switches the message to the loss
                                    // wording.
                                    int devotion = rdm.Next(fieldCfg.RandEventBegin, fieldCfg.RandEventEnd);
                                    sType = string.Format(StringConfig.Instance.GetString("328"), devotion);
                                    sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + sType + "</Result>";
                                    if (!(fieldCfg.EffectBegin == 1))
                                    {
                                        sType = string.Format(StringConfig.Instance.GetString("394"), devotion);
                                        devotion *= -1;
                                        sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + sType + "</Result>";
                                    }
                                    foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                                    {
                                        int devotionSum = item2.General.Devotion + devotion;
                                        // Only the upper bound is clamped: 95 plus 10 becomes 100,
                                        // while 20 minus 30 is stored as -10.
                                        if (devotionSum > 100)
                                        {
                                            item2.General.Devotion = 100;
                                        }
                                        else
                                        {
                                            item2.General.Devotion = devotionSum;
                                        }
                                        item2.General.CurrStrength = item2.General.CurrStrength;
                                        item2.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                    }
                                    break;
                                case 8://怒气
                                    // Same gain-or-loss choice as devotion; the drawn value is a
                                    // percentage of each general's UpgradeExp, added as
                                    // experience.
                                    int Energy = rdm.Next(fieldCfg.RandEventBegin, fieldCfg.RandEventEnd);
                                    sType = string.Format(StringConfig.Instance.GetString("330"), Energy);
                                    sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("315") + sType + "</Result>";
                                    if (!(fieldCfg.EffectBegin == 1))
                                    {
                                        sType = string.Format(StringConfig.Instance.GetString("331"), Energy);
                                        Energy *= -1;
                                        sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + sType + "</Result>";
                                    }
                                    foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                                    {
                                        // Integer percentage: UpgradeExp 500 at 12 gives 60, and
                                        // at -12 gives -60, which still passes through TopExp
                                        // before being added.
                                        int exptotle = item2.General.UpgradeExp * Energy / 100;
                                        exptotle = item2.General.TopExp(exptotle);
                                        item2.General.CurrExp += exptotle;
                                        item2.General.CurrStrength = item2.General.CurrStrength;
                                        item2.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
                                    }
                                    break;
                                case 9://逃跑
                                    // Finds the led general with the lowest devotion below 30. The
                                    // value 100 means none qualified, and on ties the first one
                                    // found is kept because the comparison is strict.
                                    int minDevotion = 100;
                                    GeneralInfo minDoGeneral = new GeneralInfo();
                                    foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                                    {
                                        if (item2.General.Devotion < 30)
                                        {
                                            if (item2.General.Devotion < minDevotion)
                                            {
                                                minDevotion = item2.General.Devotion;
                                                minDoGeneral = item2.General;
                                            }
                                        }
                                    }
                                    // A qualifying general is removed from the city, recorded for
                                    // the save batch below and given state None; the report names
                                    // it with the string keyed 344.
                                    if (minDevotion != 100)
                                    {
                                        armyItem.City.RemoveGeneral(minDoGeneral, false);
                                        changedListOfGeneral.Add(minDoGeneral);
                                        armyItem.City.RemoveGeneral(minDoGeneral, false);
                                        minDoGeneral.State = EnumGeneralStatus.None;

                                        SvLogger.Debug("GeneralFleed After Explore : FromUserID = {0}, FromCityID = {1}, GeneralName = {2}, ShowName = {3}.",
                                             armyItem.City.Emperor.UserID, city.CityID, minDoGeneral.Name, minDoGeneral.ShowName);
                                        sType = string.Format(StringConfig.Instance.GetString("344"), minDoGeneral.ShowName);
                                        sResult = "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("318") + sType + "</Result>";
                                    }
                                    break;
                                case 10:
                                    break;
                                default:
                                    break;
                                }
                                // Exactly one class runs, so at most one Value 3 section is
                                // appended per search.
                                recorditemResult += sResult;
                            }
                            break;
                        default:
                            break;
                        }
                    }
                }
                #endregion
                #region 保存逃跑的将领


                // Generals who left are saved through the fire-general item using a DbSaveClone
                // snapshot, with OnSaveArmyRobFightFinish as the callback.
                if (changedListOfGeneral.Count > 0)
                {
                    slqList = new ArrayList();
                    foreach (GeneralInfo ci in changedListOfGeneral)
                    {
                        // The state array passes the army and the in-memory general, while the
                        // item itself is built from the snapshot.
                        DbAccessItem leaveCityDb = DbAccessItemGen.Instance.GenSaveFireGeneralItem(armyItem.City, ci.DbSaveClone()
                                                             , OnSaveArmyRobFightFinish, new object[] { armyItem, ci }, true);
                        slqList.Add(leaveCityDb);
                    }
                    if (slqList.Count > 0) DbAccessPool.MainDbAccess.Push(slqList);
                }
                #endregion
                #region 更新武将的体力状态
                    // Every led general's experience, strength, energy, save time and devotion are
                    // written in one batch, matched by Name. This persists the changes made above
                    // in memory.
                    slqList = new ArrayList();
                    foreach (ArmyGeneralLeadInfo item2 in armyItem.GeneralLeadList.Values)
                    {
                        sql = "update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} where Name = '{5}'";
                        // The save time is formatted down to milliseconds. A null name becomes
                        // empty, and the name is escaped for the quoted literal by doubling
                        // backslashes and single quotes.
                        sql = string.Format(sql, item2.General.CurrExp, item2.General.CurrStrength, item2.General.CurrEnergy, item2.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), item2.General.Devotion, (item2.General.Name ?? "").Replace("\\", "\\\\").Replace("'", "''"));
                        // Each update's callback receives the lead entry it was built from.
                        item = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateGeneralInfoFinish), new object[] { item2 }, false);
                        slqList.Add(item);
                    }
                    if (slqList.Count > 0)
                    {
                        DbAccessPool.MainDbAccess.Push(slqList);
                    } 
                #endregion
                #endregion
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The field and army resets are queued again
                // so they reach the database even when the failure came before the first batch was
                // pushed; a later failure queues them a second time.
                SvLogger.Error(e.Message);
                ArrayList slqList = new ArrayList();
                string sql = string.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}", city.CityID, armyItem.TargetPos.X, armyItem.TargetPos.Y);
                DbAccessItem item = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateFieldStatesFinish), new object[] { city, armyItem }, false);
                slqList.Add(item);
                //军队
                sql = string.Format("update armyinfo set `Status` = 0 where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}", armyItem.City.CityID, armyItem.TargetPos.X, armyItem.TargetPos.Y);
                item = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateArmyStatesFinish), new object[] { armyItem, armyItem.TargetPos }, false);
                slqList.Add(item);

                if (slqList.Count > 0) DbAccessPool.MainDbAccess.Push(slqList);
                //刷新地图格子信息
                RefreshMapFieldToPlayer(armyItem.City.Emperor.UserID, field);
                SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", armyItem.City.Emperor.UserID, field.MapPos.X, field.MapPos.Y);
            }
            // Runs after both the normal path and the catch, so a report is sent even after a
            // failure, holding whatever sections were appended.
            recorditemResult = "<GatherFieldReport>" + recorditemResult + "\n</GatherFieldReport>";

            // The tile position is formatted as X,Y and used for both position arguments of the
            // report.
            string fieldPos = string.Format("{0},{1}", field.MapPos.X, field.MapPos.Y);
            // The report goes to the army emperor's user as a System report, titled with the
            // string keyed 118 and the field type name. Its heading is built from
            // FieldLevelFmtStrInReport with the tile level and the string keyed 4018.
            FengShenServer.Game.ReportTable.Instance.AddReport(armyItem.City.Emperor.UserID, ((int)ReportType.System).ToString(), StringConfig.Instance.GetString("118"), field.FieldTypeName, fieldPos,
            field.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018")), fieldPos, recorditemResult);

            // The log records the army's MapPos, while the report above uses the tile's position.
            SvLogger.Debug("SendReport : 寻访完成, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.", armyItem.City.Emperor.UserID, armyItem.MapPos.X, armyItem.MapPos.Y);

        }
      }
}
