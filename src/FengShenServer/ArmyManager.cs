/*
 * Keeps the in-memory registry of field armies: a table from army ID to ArmyInfo, plus two
 * position indexes that hold army IDs, one for armies belonging to a map position (MapPos) and one
 * for armies heading to a position (TargetPos). Init rebuilds the registry from three DataSet
 * tables (armies, general leads, carried resources). It checks each row against the map and
 * emperor managers, registers it through AddArmy and then starts the owning emperor's timer that
 * fits its status or task. The Buildup methods create stationary garrison armies. The query
 * methods walk a position index and resolve each ID back through the ID table. The Dismiss methods
 * and ChangeArmyCity keep the ID table and both indexes in step when armies are removed or moved
 * to another city.
 */
namespace FengShenServer
{
    /// <summary>
    /// 野战军管理器
    /// </summary>
    public partial class ArmyManager
    {

        /// <summary>
        /// 取得野战军管理器Instance
        /// </summary>
        /// <returns>
        /// 野战军管理器
        /// </returns>
        public static ArmyManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// 野战军管理器初始化
        /// </summary>
        /// <param name="ds"><see cref="System.Data.DataSet"/>数据集</param>
        /// <returns>
        ///     <para>true初始化成功</para>
        ///     <para>false初始化失败</para>
        /// </returns>
        public bool Init(System.Data.DataSet ds)
        {
            // A null dataset is the only input that makes Init return false. With any non-null set
            // it returns true, even when rows are skipped or logged as errors. Tables[0] holds one
            // row per army, Tables[1] the general leads and Tables[2] the carried resources, and
            // the last two are matched to an army by ArmyID.
            if (ds != null)
            {
                System.Data.DataTable armyTable = ds.Tables[0];

                // The progress line is written once with 0 of the total. Each loop pass then sets
                // CursorLeft to 0 and overwrites the same console line rather than adding new
                // ones.
                System.Console.Write(@"{0} [1]DEBUG  - LoadArmyInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString(@"yyyy-MM-dd HH:mm:ss,fff"), 0, armyTable.Rows.Count);

                for (int i = 0; i < armyTable.Rows.Count; i++)
                {
                    System.Console.CursorLeft = 0;
                    System.Console.Write(@"{0} [1]DEBUG  - LoadArmyInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString(@"yyyy-MM-dd HH:mm:ss,fff"), i, armyTable.Rows.Count);

                    // 野战军基本信息
                    ArmyInfo army = new ArmyInfo();
                    // ArmyID is used as the key in the ID table and as the quoted value in the
                    // DataView filters for the lead and resource tables.
                    army.ArmyID = ServerUtility.HTBaseFunc.NullToStr(armyTable.Rows[i][@"ArmyID"]);
                    army.MapPos = new MapPosInfo();
                    army.MapPos.X = ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i][@"BasePosX"]);
                    army.MapPos.Y = ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i][@"BasePosY"]);
                    // The stored CityID is not looked up directly. It is resolved through the
                    // emperor who owns the field at the base position (MapPos).
                    int cityID = ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i][@"CityID"]);
                    army.IsInBuZhouMountainManager = ServerUtility.HTBaseFunc.NullToBool(armyTable.Rows[i][@"IsInBuZhouMountainManager"]);
                    // City starts as null and stays null unless the base field and its owner
                    // emperor are both found. A null City makes the row be skipped below.
                    army.City = null;
                    // A base position with no map field, or a field whose owner is not loaded in
                    // EmperorManager, is logged and the row is dropped with continue, so that army
                    // is never registered.
                    MapFieldInfo baseField = MapManager.Instance.GetField(army.MapPos);
                    EmperorInfo baesEmperor = null;
                    if (baseField != null)
                    {
                        baesEmperor = EmperorManager.Instance.GetEmperor(baseField.OwnerID);
                        if (baesEmperor == null)
                        {
                            SvLogger.Error(@"LoadSpecialEmperor fail : UserID = {0}, ArmyID = {1}, ErrMsg = {2}.",
                                baseField.OwnerID, army.ArmyID, @"进攻方君主信息不存在");

                            continue;
                        }
                        // GetCity can give null when the owner emperor does not hold that city ID.
                        // The null check below then skips the row without logging it.
                        army.City = baesEmperor.GetCity(cityID);
                    }
                    else
                    {
                        SvLogger.Error(@"LoadSpecialEmperor fail : ArmyID = {0}, ErrCode = {1}, ErrMsg = {2}.",
                            army.ArmyID, 2, @"出发地坐标无法获取野地信息");

                        continue;
                    }

                    if (army.City == null)
                    {
                        continue;
                    }

                    // Task and Status are cast straight from the stored integers. A value outside
                    // the enum still casts, but it matches none of the timer branches further
                    // down, so no timer is started for it.
                    army.Task = (EnumArmyTask)(ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i][@"Task"]));
                    army.Status = (EnumArmyStatus)(ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i][@"Status"]));
                    army.TargetPos = new MapPosInfo();
                    army.TargetPos.X = ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i][@"TargetPosX"]);
                    army.TargetPos.Y = ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i][@"TargetPosY"]);

                    // A missing target field is only logged, and loading continues. A target field
                    // with OwnerID above 0 must have its emperor loaded, or the row is skipped.
                    // Targets with OwnerID 0 or less pass without any owner check.
                    MapFieldInfo targetField = MapManager.Instance.GetField(army.TargetPos);
                    if (targetField == null)
                    {
                        SvLogger.Error(@"ArmyManager EXCEPTION armyID = {0}, cityID = {1}, targetPosX = {2}, targetPosY = {3}.",
                            army.ArmyID, army.City.CityID, army.TargetPos.X, army.TargetPos.Y);
                    }
                    else if (targetField.OwnerID > 0)
                    {
                        EmperorInfo targetEmperor = null;
                        targetEmperor = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
                        if (targetEmperor == null)
                        {
                            SvLogger.Error(@"LoadSpecialEmperor fail : UserID = {0}, ArmyID = {1}, ErrMsg = {2}.",
                                targetField.OwnerID, army.ArmyID, @"防守方君主信息不存在");

                            continue;
                        }
                    }
                    // TaskStartTime and both time spans are read from the row. ArriveTime is not
                    // stored: it is derived from the task span and the start time through
                    // CalcTargetTime.
                    army.TaskStartTime = ServerUtility.HTBaseFunc.NullToDateTime(armyTable.Rows[i][@"TaskStartTime"]);
                    int timeSpendMS = ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i][@"EncampmentTimeSpend"]);
                    // The encampment span is stored as milliseconds and converted into a
                    // TimeSpendInfo.
                    army.EncampmentTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(timeSpendMS);

                    // Both collections are created fresh for each loaded army before they are
                    // filled from Tables[1] and Tables[2].
                    army.GeneralLeadList = new System.Collections.Hashtable();
                    army.TakeResourceList = new System.Collections.Hashtable();

                    int armyTimeSpendMS = ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i]["TaskTimeSpend"]);
                    army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(armyTimeSpendMS);
                    army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
                    army.WorkStartTime = ServerUtility.HTBaseFunc.NullToDateTime(armyTable.Rows[i]["WorkStartTime"]);
                    army.WorkEndTime = ServerUtility.HTBaseFunc.NullToDateTime(armyTable.Rows[i]["WorkEndTime"]);
                    // TaskTimerID starts at -1 before any of the Add...Timer calls below run for
                    // this army.
                    army.TaskTimerID = -1;
                    // The SpeedUp flag is true only when the Alarmed column converts to exactly 1.
                    // Any other value gives false.
                    army.SpeedUp = ((ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i]["Alarmed"]) == 1) ? true : false);
                    army.FightResult = ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i]["FightResult"]);
                    army.FrozenCityID = ServerUtility.HTBaseFunc.NullToInt(armyTable.Rows[i]["FrozenCityID"]);
                    // The filter string selects the Tables[1] rows whose ArmyID equals this army's
                    // ID. The empty sort string keeps the table's own row order.
                    System.Data.DataView dvGeneralLead = new System.Data.DataView(ds.Tables[1], "ArmyID='" + army.ArmyID + "'", "", System.Data.DataViewRowState.CurrentRows);
                    for (int j = 0; j < dvGeneralLead.Count; j++)
                    {
                        ArmyGeneralLeadInfo generalLead = new ArmyGeneralLeadInfo();
                        generalLead.OrderID = ServerUtility.HTBaseFunc.NullToInt(dvGeneralLead[j]["OrderID"]);
                        string generalName = ServerUtility.HTBaseFunc.NullToStr(dvGeneralLead[j]["General"]);
                        // The General column means different things by task. For every task except
                        // Translate it holds a general's name, which is resolved against the
                        // city's recruited generals, and leads whose general is not recruited
                        // there are dropped. For Translate it holds a soldier type ID, which is
                        // parsed and looked up in SoldierInfoManager, and General is left unset.
                        if (army.Task != EnumArmyTask.Translate)
                        {
                            generalLead.General = army.City.GetRecruitedGeneral(generalName);
                            if (generalLead.General == null) continue;
                            // The expected soldier type is copied from the general's current
                            // LeadSoldier, not read from the stored row.
                            generalLead.ExpectLeadSoldier = generalLead.General.LeadSoldier;
                        }
                        else
                        {
                            generalLead.ExpectLeadSoldier = SoldierInfoManager.Instance.GetItem(ServerUtility.HTBaseFunc.StringToInt32(generalName));
                        }

                        generalLead.MagicUse = ServerUtility.HTBaseFunc.NullToInt(dvGeneralLead[j]["MagicUse"]);
                        generalLead.Num = ServerUtility.HTBaseFunc.NullToInt(dvGeneralLead[j]["Num"]);
                        generalLead.LossNum = ServerUtility.HTBaseFunc.NullToInt(dvGeneralLead[j]["LossNum"]);
                        generalLead.InjuredRate = ServerUtility.HTBaseFunc.NullToInt(dvGeneralLead[j]["InjuredRate"]);
                        generalLead.InjuredNum = ServerUtility.HTBaseFunc.NullToInt(dvGeneralLead[j]["InjuredNum"]);

                        // The lead is keyed by the raw General column value. Hashtable.Add throws
                        // on a duplicate key, so each General value must appear only once per
                        // army.
                        army.GeneralLeadList.Add(generalName, generalLead);
                    }
                    // An army with no surviving leads is dropped, unless its task is Spy or
                    // Transit. Those two tasks are the only ones allowed to exist without
                    // generals.
                    if (army.GeneralLeadList.Count == 0 && (army.Task != EnumArmyTask.Spy && army.Task != EnumArmyTask.Transit))
                    {
                        continue;
                    }
                    System.Data.DataView dv = new System.Data.DataView(ds.Tables[2], "ArmyID='" + army.ArmyID + "'", "", System.Data.DataViewRowState.CurrentRows);
                    for (int j = 0; j < dv.Count; j++)
                    {
                        EnumNamed resourceID = (EnumNamed)(ServerUtility.HTBaseFunc.NullToInt(dv[j]["ResourceID"]));
                        int num = ServerUtility.HTBaseFunc.NullToInt(dv[j]["Num"]);
                        // Each resource ID is a Hashtable key, so as with the leads, Hashtable.Add
                        // throws if one army has two rows with the same ResourceID.
                        army.TakeResourceList.Add(resourceID, num);
                    }

                    // AddArmy rejects a null army, a duplicate ID, or an ID already present in the
                    // target position's index. A rejected army is logged and gets no timer.
                    if (AddArmy(army) == false)
                    {
                        SvLogger.Error(@"ArmyManager Init Fail : Info define error, ArmyID = {0}.", army.ArmyID);
                    }
                    else
                    {

                        // The status checks come before the task checks. For example, an army with
                        // Task Rob and Status Return gets the return timer and not the rob timer.
                        // Every call passes false as its second argument. PayMoneyCultivateField
                        // uses the cultivate timer with an extra true argument.
                        if (army.Status == EnumArmyStatus.Return)
                        {
                            baesEmperor.AddArmyReturnTimer(army, false);
                        }
                        else if (army.Status == EnumArmyStatus.ExploreField)
                        {
                            baesEmperor.AddArmyExploreFieldTimer(army, false);
                        }
                        else if (army.Status == EnumArmyStatus.LookForField)
                        {
                            baesEmperor.AddArmyLookForFieldTimer(army, false);
                        }
                        else if (army.Status == EnumArmyStatus.CultivateField)
                        {
                            baesEmperor.AddArmyCultivateTimer(army, false);
                        }
                        else if (army.Status == EnumArmyStatus.PayMoneyCultivateField)
                        {
                            baesEmperor.AddArmyCultivateTimer(army, false, true);
                        }
                        else if (army.Task == EnumArmyTask.Spy)
                        {
                            baesEmperor.AddArmySpyTimer(army, false);
                        }
                        else if (army.Task == EnumArmyTask.Transit)
                        {
                            baesEmperor.AddArmyTransitTimer(army, false);
                        }
                        else if (army.Task == EnumArmyTask.Dispatch)
                        {
                            baesEmperor.AddArmyDispatchTimer(army, false);
                        }
                        else if (army.Task == EnumArmyTask.Rob)
                        {
                            baesEmperor.AddArmyRobTimer(army, false);
                        }
                        else if (army.Task == EnumArmyTask.Occupy)
                        {
                            baesEmperor.AddArmyOccupyTimer(army, false);
                        }
                        else if (army.Task == EnumArmyTask.Translate)
                        {
                            baesEmperor.AddArmyTranslateTimer(army, false);
                        }
                        else if (army.Task == EnumArmyTask.Revolt)
                        {
                            baesEmperor.AddArmyRevoltTimer(army, false);
                        }
                        else if (army.Task == EnumArmyTask.Explore)
                        {
                            baesEmperor.AddArmyExploreTimer(army, false);
                        }
                    }
                }

                // The final progress line shows total of total. The line is then blanked with
                // spaces and the cursor is returned to column 0, so the next console output starts
                // on a clean line.
                System.Console.CursorLeft = 0;
                System.Console.Write(@"{0} [1]DEBUG  - LoadArmyInfo...{1}/{2}", FengShenNetwork.Instance.GetTime().ToString(@"yyyy-MM-dd HH:mm:ss,fff"), armyTable.Rows.Count, armyTable.Rows.Count);

                System.Console.CursorLeft = 0;
                System.Console.Write(@"                                                                               ");

                System.Console.CursorLeft = 0;
                return true;
            }
            else
            {
                SvLogger.Error(@"ArmyManager Init Fail : Cannot init with empty dataset.");
                return false;
            }
        }

        /// <summary>
        /// 建立野战军
        /// </summary>
        /// <param name="field">野战地</param>
        /// <param name="generalList">将领队列</param>
        /// <returns>新建的野战军(返回null表示创建失败)</returns>
        public ArmyInfo BuildupFieldArmy(MapFieldInfo field, System.Collections.ArrayList generalList)
        {
            // Only fields with OwnerID 0 get a garrison. Any owned field returns null before any
            // army is built.
            if (field.OwnerID == 0)
            {
                ArmyInfo fieldArmy = new ArmyInfo();
                // The ID is built from the field position, for example position (123, 130) gives
                // "123_130". AddArmy rejects duplicate IDs, so at most one such garrison per
                // position can be registered.
                fieldArmy.ArmyID = this.GenArmyID(field.MapPos);
                fieldArmy.MapPos = field.MapPos;
                // City stays null, and Task and Status mark the army as idle and resident. Several
                // query methods check City before reaching City.Emperor, and those checks exclude
                // these garrisons.
                fieldArmy.City = null;
                fieldArmy.Task = EnumArmyTask.Idle;
                fieldArmy.Status = EnumArmyStatus.Residence;
                // TargetPos equals MapPos, so the army belongs to and heads for the same position
                // and has no journey.
                fieldArmy.TargetPos = field.MapPos;
                fieldArmy.TaskStartTime = FengShenNetwork.Instance.GetTime();
                fieldArmy.EncampmentTimeSpend = new TimeSpendInfo();
                fieldArmy.GeneralLeadList = new System.Collections.Hashtable();
                fieldArmy.TakeResourceList = new System.Collections.Hashtable();

                // The soldier setup comes from the entry for the field's level. If no entry
                // exists, or GenSoldier returns false, no leads are added and the method ends by
                // returning null.
                FieldArmyGenLevelInfo fieldArmyGenLevel = FieldArmyGenLevelInfoManager.Instance.GetItem(field.Level);
                if (fieldArmyGenLevel != null)
                {
                    if (fieldArmyGenLevel.GenSoldier(generalList) == true)
                    {
                        int order = 0;
                        foreach (GeneralInfo general in generalList)
                        {
                            // Only generals with a soldier type and a positive count are added.
                            // OrderID counts added leads only. For example, with generals A (0
                            // soldiers), B and C, B gets order 0 and C gets order 1.
                            if (general.LeadSoldier != null && general.LeadSoldierNum > 0)
                            {
                                ArmyGeneralLeadInfo generalLead = new ArmyGeneralLeadInfo();
                                generalLead.OrderID = order;
                                order++;
                                generalLead.General = general;
                                generalLead.ExpectLeadSoldier = general.LeadSoldier;
                                generalLead.Num = general.LeadSoldierNum;
                                generalLead.LossNum = 0;
                                generalLead.InjuredRate = 0;
                                generalLead.InjuredNum = 0;
                                // Leads are keyed by general name, and Hashtable.Add throws if two
                                // generals in generalList share a name.
                                fieldArmy.GeneralLeadList.Add(generalLead.General.Name, generalLead);
                            }
                        }
                    }
                }
                // Arrival and work start are set to the creation time and the task span is empty,
                // because the army does not travel.
                fieldArmy.TaskTimeSpend = new TimeSpendInfo();
                fieldArmy.ArriveTime = fieldArmy.TaskStartTime;
                fieldArmy.WorkStartTime = fieldArmy.TaskStartTime;
                fieldArmy.WorkEndTime = System.Convert.ToDateTime(@"1900-01-01");
                fieldArmy.FightResult = 0;

                // An army without any lead is never returned. The caller receives null, just as it
                // does for an owned field.
                if (fieldArmy.GeneralLeadList.Count > 0)
                    return fieldArmy;
                else
                    return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 建立特殊野战军（夷番地、妖魔地、反贼地）
        /// </summary>
        /// <param name="advField">野战地</param>
        /// <param name="generalList">将领队列</param>
        /// <returns>新建的野战军(返回null表示创建失败)</returns>
        public ArmyInfo BuildupAdvFieldArmy(AdvFieldInfo advField, System.Collections.ArrayList generalList)
        {
            // Unlike BuildupFieldArmy, there is no owner check here. The army is always built from
            // the given generals.
            ArmyInfo fieldArmy = new ArmyInfo();
            fieldArmy.ArmyID = this.GenArmyID(advField.MapPos);
            fieldArmy.MapPos = advField.MapPos;
            fieldArmy.City = null;
            fieldArmy.Task = EnumArmyTask.Idle;
            fieldArmy.Status = EnumArmyStatus.Residence;
            fieldArmy.TargetPos = advField.MapPos;
            fieldArmy.TaskStartTime = FengShenNetwork.Instance.GetTime();
            fieldArmy.EncampmentTimeSpend = new TimeSpendInfo();
            fieldArmy.GeneralLeadList = new System.Collections.Hashtable();
            fieldArmy.TakeResourceList = new System.Collections.Hashtable();

            // The field's CurrTotalPopulation is reset before the loop and rebuilt from the
            // generals. This happens even when the method ends by returning null.
            advField.CurrTotalPopulation = 0;
            int order = 0;
            foreach (GeneralInfo general in generalList)
            {
                // A general is included whenever it has a soldier type, even with a count of 0.
                // BuildupFieldArmy also requires a positive count.
                if (general.LeadSoldier != null)
                {
                    ArmyGeneralLeadInfo generalLead = new ArmyGeneralLeadInfo();
                    generalLead.OrderID = order;
                    order++;
                    generalLead.General = general;
                    generalLead.ExpectLeadSoldier = general.LeadSoldier;
                    generalLead.Num = general.LeadSoldierNum;
                    generalLead.LossNum = 0;
                    generalLead.InjuredRate = 0;
                    generalLead.InjuredNum = 0;
                    fieldArmy.GeneralLeadList.Add(generalLead.General.Name, generalLead);

                    // The population sum is soldier count times the soldier type's Population. For
                    // example, 100 soldiers of population 1 plus 50 of population 3 give 100 + 150
                    // = 250.
                    advField.CurrTotalPopulation += general.LeadSoldierNum * general.LeadSoldier.Population;
                }
            }
            fieldArmy.TaskTimeSpend = new TimeSpendInfo();
            fieldArmy.ArriveTime = fieldArmy.TaskStartTime;
            fieldArmy.WorkStartTime = fieldArmy.TaskStartTime;
            fieldArmy.WorkEndTime = System.Convert.ToDateTime(@"1900-01-01");
            fieldArmy.FightResult = 0;

            // With no general that has a soldier type, no army is returned, and
            // CurrTotalPopulation stays at 0.
            if (fieldArmy.GeneralLeadList.Count > 0)
                return fieldArmy;
            else
                return null;
        }

        /// <summary>
        /// 生成唯一野战军ID 格式 123_20070529211034123
        /// </summary>
        /// <returns>野战军唯一ID</returns>
        private string GenArmyID(int userid)
        {
            // The ID is the user ID, an underscore, and the current time written to the
            // millisecond.
            System.DateTime dt = FengShenNetwork.Instance.GetTime();
            string stringID = dt.ToString(@"yyyyMMddHHmmssfff");
            string serialID = userid.ToString() + @"_" + stringID;
            // If the ID is already in the ID table, the timestamp is moved forward 1 ms and the ID
            // rebuilt until it is free. For example, two calls in the same millisecond for user
            // 123 differ in the last digit of the time part.
            while (_armyList.Contains(serialID) == true)
            {
                dt = dt.AddMilliseconds(1);
                stringID = dt.ToString(@"yyyyMMddHHmmssfff");
                serialID = userid.ToString() + @"_" + stringID;
            }
            return serialID;
        }

        /// <summary>
        /// 生成唯一野战军ID 格式 123_130
        /// </summary>
        /// <returns>野战军唯一ID</returns>
        private string GenArmyID(MapPosInfo pos)
        {
            // Negative coordinates keep their sign, so position (-5, 7) gives "-5_7". Equal
            // positions always give equal IDs.
            return pos.X.ToString() + @"_" + pos.Y.ToString();
        }

        /// <summary>
        /// 将野战军加入到野战管理器
        /// </summary>
        /// <param name="army">野战军</param>
        /// <returns>
        ///     <para>true成功</para>
        ///     <para>false失败</para>
        /// </returns>
        public bool AddArmy(ArmyInfo army)
        {
            // All rejections happen before any of the three Adds at the end. A rejected army's ID
            // is therefore added to no list and no table.
            if (army == null) return false;
            if (_armyList.Contains(army.ArmyID) == true) return false;

            System.Collections.ArrayList belongList;
            // Lookups use the MapPosInfo object as a Hashtable key, so matching positions depends
            // on how MapPosInfo compares as a key.
            if (_armyBelongList.Contains(army.MapPos) == true)
                belongList = (System.Collections.ArrayList)_armyBelongList[army.MapPos];
            else
            {
                // A new empty list is stored in the belong index before the remaining checks. It
                // stays there even if a later check rejects the army.
                belongList = new System.Collections.ArrayList();
                _armyBelongList.Add(army.MapPos, belongList);
            }
            if (belongList.Contains(army.ArmyID) == true) return false;

            System.Collections.ArrayList gotoList;
            if (_armyGotoList.Contains(army.TargetPos) == true)
                gotoList = (System.Collections.ArrayList)_armyGotoList[army.TargetPos];
            else
            {
                gotoList = new System.Collections.ArrayList();
                _armyGotoList.Add(army.TargetPos, gotoList);
            }

            // Each army ID appears at most once in the belong list for its MapPos and in the goto
            // list for its TargetPos.
            if (gotoList.Contains(army.ArmyID) == true) return false;
            gotoList.Add(army.ArmyID);
            belongList.Add(army.ArmyID);
            _armyList.Add(army.ArmyID, army);
            return true;
        }

        /// <summary>
        /// 从野战管理器中取得野战军
        /// </summary>
        /// <param name="armyID">野战军ID</param>
        /// <returns>野战军（返回null表示无野战军）</returns>
        public ArmyInfo GetArmy(string armyID)
        {
            // The Hashtable indexer returns null for an unknown ID, so a missing army gives null
            // rather than an exception.
            return (ArmyInfo)_armyList[armyID];
        }

        /// <summary>
        /// 从野战管理器中取得归属野地野战军列表
        /// </summary>
        /// <param name="pos">坐标</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListBelongToField(MapPosInfo pos)
        {
            // A new list is returned each time. Callers can change it without touching the index,
            // and an unknown position gives an empty list.
            System.Collections.ArrayList retList = new System.Collections.ArrayList();
            System.Collections.ArrayList orginList = (System.Collections.ArrayList)_armyBelongList[pos];
            if (orginList != null)
            {
                foreach (string armyID in orginList)
                {
                    // Each stored ID is resolved through the ID table, so the result holds
                    // ArmyInfo objects in the order they were added to the index.
                    retList.Add((ArmyInfo)_armyList[armyID]);
                }
            }
            return retList;
        }
        /// <summary>
        /// 从野战管理器中取得要前往野地野战军列表
        /// </summary>
        /// <param name="pos">坐标</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListGotoField(MapPosInfo pos)
        {
            System.Collections.ArrayList retList = new System.Collections.ArrayList();
            // This walks the goto index, so it finds armies whose TargetPos is pos, wherever they
            // are based.
            System.Collections.ArrayList orginList = (System.Collections.ArrayList)_armyGotoList[pos];
            if (orginList != null)
            {
                foreach (string armyID in orginList)
                {
                    ArmyInfo army = (ArmyInfo)_armyList[armyID];
                    retList.Add(army);
                }
            }
            return retList;
        }

        /// <summary>
        /// 从野战管理器中取得前往步周山野战军列表
        /// </summary>
        /// <param name="cityID">城池ID</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListGotoBuZhouMountain(int cityID)
        {
            System.Collections.ArrayList retList = new System.Collections.ArrayList();
            // The lookup uses a separate index keyed by city ID. Nothing in this class adds to it.
            System.Collections.ArrayList orginList = (System.Collections.ArrayList)_armyBuZhouMountainList[cityID];
            if (orginList != null)
            {
                foreach (string armyID in orginList)
                {
                    ArmyInfo army = (ArmyInfo)_armyList[armyID];
                    retList.Add(army);
                }
            }
            return retList;
        }

        /// <summary>
        /// 从野战管理器中取得要前往野地的行军军队列表
        /// </summary>
        /// <param name="pos">坐标</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListGowarToField(MapPosInfo pos)
        {
            System.Collections.ArrayList retList = new System.Collections.ArrayList();
            System.Collections.ArrayList orginList = (System.Collections.ArrayList)_armyGotoList[pos];
            if (orginList != null)
            {
                foreach (string armyID in orginList)
                {
                    ArmyInfo army = (ArmyInfo)_armyList[armyID];
                    // Only Spy, Rob or Occupy armies that are still marching (GoUpTo) or fighting
                    // (Fight) are kept. Armies resident at the target or returning are left out.
                    if (((army.Task == EnumArmyTask.Spy) || (army.Task == EnumArmyTask.Rob) ||
                         (army.Task == EnumArmyTask.Occupy)) &&
                        ((army.Status == EnumArmyStatus.Fight) || (army.Status == EnumArmyStatus.GoUpTo)))
                        retList.Add(army);
                }
            }
            return retList;
        }
        /// <summary>
        /// 从野战管理器中取得目的地为转移的而要到达指定前往野地野战军列表
        /// </summary>
        /// <param name="pos">坐标</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListTransitToField(MapPosInfo pos)
        {
            System.Collections.ArrayList retList = new System.Collections.ArrayList();
            System.Collections.ArrayList orginList = (System.Collections.ArrayList)_armyGotoList[pos];
            if (orginList != null)
            {
                foreach (string armyID in orginList)
                {
                    ArmyInfo army = (ArmyInfo)_armyList[armyID];
                    // From the same goto index, only armies with the Transit task are kept,
                    // whatever their status.
                    if (army.Task == EnumArmyTask.Transit)
                        retList.Add(army);
                }
            }
            return retList;
        }

        /// <summary>
        /// 在野战管理器中取得反叛军队
        /// </summary>
        /// <param name="revoltCityPos">反叛城池坐标</param>
        /// <param name="userID">用户ID</param>
        /// <returns>反叛的野战军</returns>
        public ArmyInfo GetArmyRevolt(MapPosInfo revoltCityPos, int userID)
        {
            // This searches armies that belong to the revolting city's position and returns the
            // first non-disbanded Revolt army of that user.
            System.Collections.ArrayList armyList = GetArmyListBelongToField(revoltCityPos);
            foreach (ArmyInfo armyInfo in armyList)
            {
                if (armyInfo.Task == EnumArmyTask.Revolt && armyInfo.City != null
                    && armyInfo.City.Emperor.UserID == userID && armyInfo.Status != EnumArmyStatus.Disband)
                    return armyInfo;
            }
            return null;
        }

        /// <summary>
        /// 在野战管理器中取得回城的同盟军
        /// </summary>
        /// <param name="emperor">君主</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListResidenceInLeagueFromPlayer(EmperorInfo emperor)
        {
            System.Collections.ArrayList armyList = new System.Collections.ArrayList();

            // An empty league string means the emperor has no league, and an empty list is
            // returned without scanning.
            if (emperor.League == @"")
                return armyList;

            if (emperor.CityList != null)
            {
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                {
                    // Armies based at each of the player's cities are kept when they are resident
                    // and the owner of their target field is in the same league. A target field
                    // with no loaded owner, such as OwnerID 0, is skipped.
                    System.Collections.ArrayList list = this.GetArmyListBelongToField(city.Position);
                    foreach (ArmyInfo army in list)
                    {
                        if (army.Status == EnumArmyStatus.Residence)
                        {
                            MapFieldInfo targetField = MapManager.Instance.GetField(army.TargetPos);
                            if (targetField != null)
                            {
                                EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
                                if (targetEmperor != null && targetEmperor.League == emperor.League)
                                {
                                    armyList.Add(army);
                                }
                            }
                        }
                    }
                }
            }

            return armyList;
        }

        /// <summary>
        /// 在野战管理器中取得驻留的其他君主的同盟军
        /// </summary>
        /// <param name="emperor">君主</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListResidenceInPlayerFromLeague(EmperorInfo emperor)
        {
            System.Collections.ArrayList armyList = new System.Collections.ArrayList();

            if (emperor.League == @"")
                return armyList;

            if (emperor.CityList != null)
            {
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                {
                    // At each city position, resident armies heading there from same-league
                    // emperors are collected. Here the emperor's own armies are not filtered out
                    // by user ID.
                    System.Collections.ArrayList list = this.GetArmyListGotoField(city.Position);
                    foreach (ArmyInfo army in list)
                    {
                        if ((army.Status == EnumArmyStatus.Residence) && army.City != null && army.City.Emperor.League == emperor.League)
                        {
                            armyList.Add(army);
                        }
                    }

                    if (city.FieldList != null)
                    {
                        foreach (CityFieldInfo cf in city.FieldList.Values)
                        {
                            // At each field attached to the city, the same league test applies,
                            // and the emperor's own armies are also excluded by user ID.
                            System.Collections.ArrayList vllist = this.GetArmyListGotoField(cf.MapField.MapPos);
                            foreach (ArmyInfo vlarmy in vllist)
                            {
                                if ((vlarmy.Status == EnumArmyStatus.Residence) && (vlarmy.City != null) && (vlarmy.City.Emperor.UserID != emperor.UserID) && (vlarmy.City.Emperor.League == emperor.League))
                                {
                                    armyList.Add(vlarmy);
                                }
                            }
                        }
                    }
                }
            }

            return armyList;
        }

        /// <summary>
        /// 在野战管理器中取得同盟友好城市回城的军队
        /// </summary>
        /// <param name="emperor">君主</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListResidenceInFriendLeagueFromPlayer(EmperorInfo emperor)
        {
            System.Collections.ArrayList armyList = new System.Collections.ArrayList();

            if (emperor.League == @"")
                return armyList;

            if (emperor.CityList != null)
            {
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                {
                    System.Collections.ArrayList list = this.GetArmyListBelongToField(city.Position);
                    foreach (ArmyInfo army in list)
                    {
                        if (army.Status == EnumArmyStatus.Residence)
                        {
                            MapFieldInfo targetField = MapManager.Instance.GetField(army.TargetPos);
                            if (targetField != null)
                            {
                                EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(targetField.OwnerID);
                                // This mirrors the league version, but the target owner must be in
                                // a different league and be a friend of this emperor according to
                                // GuildTable.
                                if (targetEmperor != null && targetEmperor.League != emperor.League
                                    && (Game.GuildTable.Instance.IsFriend(emperor.UserID, targetEmperor.UserID)))
                                {
                                    armyList.Add(army);
                                }
                            }
                        }
                    }
                }
            }

            return armyList;
        }

        /// <summary>
        /// 在野战管理器中取得同盟友好城市中驻留的军队
        /// </summary>
        /// <param name="emperor">君主</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListResidenceInPlayerFromFriendLeague(EmperorInfo emperor)
        {
            System.Collections.ArrayList armyList = new System.Collections.ArrayList();

            if (emperor.League == @"")
                return armyList;

            if (emperor.CityList != null)
            {
                foreach (PlayerCityInfo city in emperor.CityList.Values)
                {
                    System.Collections.ArrayList list = this.GetArmyListGotoField(city.Position);
                    foreach (ArmyInfo army in list)
                    {
                        // This mirrors the league version for incoming armies: the sender must be
                        // in another league and be a friend of this emperor.
                        if ((army.Status == EnumArmyStatus.Residence) && army.City != null
                            && army.City.Emperor.League != emperor.League
                                && (Game.GuildTable.Instance.IsFriend(emperor.UserID, army.City.Emperor.UserID)))
                        {
                            armyList.Add(army);
                        }
                    }

                    if (city.FieldList != null)
                    {
                        foreach (CityFieldInfo cf in city.FieldList.Values)
                        {
                            System.Collections.ArrayList vllist = this.GetArmyListGotoField(cf.MapField.MapPos);
                            foreach (ArmyInfo vlarmy in vllist)
                            {
                                // On attached fields, the emperor's own armies are excluded as
                                // well, through the user ID check.
                                if ((vlarmy.Status == EnumArmyStatus.Residence) && (vlarmy.City != null) && (vlarmy.City.Emperor.UserID != emperor.UserID)
                                    && (vlarmy.City.Emperor.League != emperor.League) && (Game.GuildTable.Instance.IsFriend(emperor.UserID, vlarmy.City.Emperor.UserID)))
                                {
                                    armyList.Add(vlarmy);
                                }
                            }
                        }
                    }
                }
            }

            return armyList;
        }

        /// <summary>
        /// 从野战管理器中取得具有驻留正在探索妖魔地军队
        /// </summary>
        /// <param name="elflandMainPos">妖魔地坐标</param>
        /// <param name="userID">用户ID</param>
        /// <returns>野战军（返回空表示无野战军）</returns>
        public ArmyInfo GetArmyExploreElfland(MapPosInfo elflandMainPos, int userID)
        {
            // The search runs only when an elfland is registered at that position. Otherwise it
            // returns null without scanning.
            ElflandInfo elflandInfo = ElflandManager.Instance.GetElflandInfo(elflandMainPos);
            if (elflandInfo != null)
            {
                System.Collections.ArrayList armyList = GetArmyListGotoField(elflandMainPos);
                foreach (ArmyInfo armyInfo in armyList)
                {
                    // This returns the first Explore army of the user that is heading to the
                    // elfland, resident there or fighting there. Any later matches are ignored.
                    if (armyInfo.Task == EnumArmyTask.Explore && armyInfo.City != null
                        && armyInfo.City.Emperor.UserID == userID
                        && (armyInfo.Status == EnumArmyStatus.GoUpTo || armyInfo.Status == EnumArmyStatus.Residence
                         || armyInfo.Status == EnumArmyStatus.Fight))
                        return armyInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// 从野战管理器中取得步周山中驻留的军队
        /// </summary>
        /// <param name="emperorInfo">君主</param>
        /// <param name="mountainID">步周山ID</param>
        /// <param name="currentCity">步周山所在城池</param>
        /// <returns>野战军</returns>
        public ArmyInfo GetArmyExploreBuZhouMountain(EmperorInfo emperorInfo, int mountainID, PlayerCityInfo currentCity)
        {
            // The emperor must hold this mountain ID. The matching army is then searched among
            // those heading to the position of currentCity.
            BuZhouMountainInfo buZhouMountainInfo = emperorInfo.GetHoldBuZhouMountainInfo(mountainID);
            if (buZhouMountainInfo != null)
            {
                System.Collections.ArrayList armyList = GetArmyListGotoField(currentCity.Position);
                foreach (ArmyInfo armyInfo in armyList)
                {
                    if (armyInfo.Task == EnumArmyTask.Explore && armyInfo.City != null
                        && armyInfo.City.Emperor.UserID == emperorInfo.UserID
                        && (armyInfo.Status == EnumArmyStatus.GoUpTo || armyInfo.Status == EnumArmyStatus.Residence
                         || armyInfo.Status == EnumArmyStatus.Fight))
                    {
                        // Finding the army also sets IsInBuZhouMountainManager to true, so this
                        // query changes the army it returns.
                        if (armyInfo.IsInBuZhouMountainManager == false)
                        {
                            armyInfo.IsInBuZhouMountainManager = true;
                        }
                        return armyInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 从野战管理器中取得在妖魔地内探索某层的军队
        /// </summary>
        /// <param name="elflandMainPos">妖魔地坐标</param>
        /// <param name="floor">层数</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListExploreElfland(MapPosInfo elflandMainPos, int floor)
        {
            System.Collections.ArrayList armyAry = new System.Collections.ArrayList();
            ElflandInfo elflandInfo = ElflandManager.Instance.GetElflandInfo(elflandMainPos);
            if (elflandInfo != null)
            {
                System.Collections.ArrayList orginList = GetArmyListGotoField(elflandMainPos);
                foreach (ArmyInfo army in orginList)
                {
                    if (army.Task == EnumArmyTask.Explore && (army.Status == EnumArmyStatus.Residence
                     || army.Status == EnumArmyStatus.Fight))
                    {
                        // The floor comes from the army owner's explore record for this elfland.
                        // Armies count only when that record's ResidenceFloor equals the requested
                        // floor.
                        ElflandExploreInfo elflandExplore = army.City.Emperor.GetElflandExplore(elflandInfo.ElflandID);

                        if (elflandExplore.ResidenceFloor == floor)
                            armyAry.Add(army);
                    }
                }
            }

            return armyAry;
        }

        /// <summary>
        /// 从野战管理器中取得具有时间最早的占领/拆迁军队
        /// </summary>
        /// <param name="pos">坐标</param>
        /// <param name="dtTime">时间</param>
        /// <returns>野战军（返回空表示无野战军）</returns>
        public ArmyInfo GetNextGoWarArmy(MapPosInfo pos, System.DateTime dtTime)
        {
            ArmyInfo armyInfo = null;
            System.Collections.ArrayList orginList = (System.Collections.ArrayList)_armyGotoList[pos];
            if (orginList != null)
            {
                foreach (string armyID in orginList)
                {
                    ArmyInfo army = (ArmyInfo)_armyList[armyID];
                    // Candidates are Rob, Occupy or Revolt armies still marching whose arrival
                    // time is at or before dtTime. Arrival is computed from the start time and the
                    // task span.
                    if ((army.Task == EnumArmyTask.Rob || army.Task == EnumArmyTask.Occupy || army.Task == EnumArmyTask.Revolt) 
                        && army.Status == EnumArmyStatus.GoUpTo
                        && army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime) <= dtTime)
                    {
                        // The earliest arrival wins. For example, with arrivals at t+5 and t+2
                        // minutes and dtTime at t+3, only the t+2 army qualifies. On a tie, the
                        // army found first in the list is kept, because the comparison is strict.
                        if (armyInfo == null)
                            armyInfo = army;
                        else if (armyInfo.TaskTimeSpend.CalcTargetTime(armyInfo.TaskStartTime) >
                            army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime))
                            armyInfo = army;
                    }
                }
            }

            return armyInfo;
        }

        /// <summary>
        /// 解散野战军
        /// </summary>
        /// <param name="field">野地数据</param>
        public void DismissFieldArmy(MapFieldInfo field)
        {
            // Every army belonging to the field position is dismissed, and then the whole belong
            // entry for that position is removed.
            if (_armyBelongList.Contains(field.MapPos) == true)
            {
                System.Collections.ArrayList armyIDList = (System.Collections.ArrayList)_armyBelongList[field.MapPos];
                // The ID list is only read inside the loop, so indexing by i stays valid. The
                // entries are removed from the ID table and from each army's goto list.
                for (int i = 0; i < armyIDList.Count; i++)
                {
                    string armyID = armyIDList[i].ToString();
                    ArmyInfo army = (ArmyInfo)_armyList[armyID];
                    _armyList.Remove(armyID);

                    System.Collections.ArrayList gotoArmyIDList = (System.Collections.ArrayList)_armyGotoList[army.TargetPos];
                    if (gotoArmyIDList != null)
                        gotoArmyIDList.Remove(armyID);

                    if (army.GeneralLeadList != null)
                    {
                        foreach (ArmyGeneralLeadInfo vl in army.GeneralLeadList.Values)
                        {
                            // Generals leading the army are removed through GeneralManager, except
                            // those whose state is Captive, which are kept.
                            if (vl.General != null && vl.General.State != EnumGeneralStatus.Captive)
                                GeneralManager.Instance.RemoveGeneral(vl.General, false);
                        }
                    }
                }
                _armyBelongList.Remove(field.MapPos);
            }
        }

        /// <summary>
        /// 解散城内军
        /// </summary>
        /// <param name="army">野战军</param>
        public void DismissCityArmy(ArmyInfo army)
        {
            // An empty ArmyID skips all removal. Otherwise the ID is removed from the belong
            // index, the goto index and the ID table. Unlike DismissFieldArmy, the generals are
            // left alone.
            if (army.ArmyID != @"")
            {
                System.Collections.ArrayList armyIDList = (System.Collections.ArrayList)_armyBelongList[army.MapPos];
                if (armyIDList != null)
                    armyIDList.Remove(army.ArmyID);

                armyIDList = (System.Collections.ArrayList)_armyGotoList[army.TargetPos];
                if (armyIDList != null)
                    armyIDList.Remove(army.ArmyID);

                _armyList.Remove(army.ArmyID);
            }
        }

        /// <summary>
        /// 君主是否被使用过
        /// </summary>
        /// <param name="emperor">君主数据</param>
        /// <returns>
        ///     <para>true被使用</para>
        ///     <para>false未使用</para>
        /// </returns>
        public bool EmperorUsed(EmperorInfo emperor)
        {
            // The emperor counts as used when any of its city positions has a non-empty belong
            // list or goto list, meaning some army is based at or heading for one of its cities.
            if (emperor.CityList != null)
            {
                foreach (System.Collections.DictionaryEntry kvp in emperor.CityList)
                {
                    PlayerCityInfo city = (PlayerCityInfo)kvp.Value;

                    System.Collections.ArrayList armyList = (System.Collections.ArrayList)_armyBelongList[city.Position];
                    if (armyList != null)
                        if (armyList.Count > 0)
                            return true;

                    armyList = (System.Collections.ArrayList)_armyGotoList[city.Position];
                    if (armyList != null)
                        if (armyList.Count > 0)
                            return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 修改野战管理器中君主的城池
        /// </summary>
        /// <param name="emperor">君主数据</param>
        /// <param name="city">城池数据</param>
        public void ChangeArmyCity(EmperorInfo emperor, PlayerCityInfo city)
        {
            // Only _armyBelongList is added to while looping, and the loop runs over
            // _armyList.Values, so the collection being enumerated does not change.
            foreach (ArmyInfo army in this._armyList.Values)
            {
                if (army.City != null && army.City.CityID == city.CityID)
                {
                    // Each army's ID is moved on its own from the belong list under its MapPos to
                    // the belong list of the emperor's main city.
                    if (this._armyBelongList.ContainsKey(army.MapPos) && ((System.Collections.ArrayList)_armyBelongList[army.MapPos]).Contains(army.ArmyID))
                    {
                        System.Collections.ArrayList sourceList = (System.Collections.ArrayList)this._armyBelongList[army.MapPos];

                        System.Collections.ArrayList targetList;
                        if (this._armyBelongList.ContainsKey(emperor.MainCity.Position))
                        {
                            targetList = (System.Collections.ArrayList)this._armyBelongList[emperor.MainCity.Position];
                        }
                        else
                        {
                            targetList = new System.Collections.ArrayList();
                            this._armyBelongList.Add(emperor.MainCity.Position, targetList);
                        }

                        sourceList.Remove(army.ArmyID);
                        targetList.Add(army.ArmyID);
                    }
                    // City and MapPos are reassigned after the move, so the lookups above still
                    // use the old position. Both are updated even when the ID was not in the old
                    // list. TargetPos and the goto index are left unchanged.
                    army.City = emperor.MainCity;
                    army.MapPos = emperor.MainCity.Position;
                }
            }
        }

        /// <summary>
        /// 取得驻留在野地的军队
        /// </summary>
        /// <param name="city">城池</param>
        /// <returns>野战军列表（返回空列表表示无野战军）</returns>
        public System.Collections.ArrayList GetArmyListResidenceInFieldByCity(PlayerCityInfo city)
        {
            System.Collections.ArrayList retList = new System.Collections.ArrayList();
            // A null city returns an empty list instead of throwing.
            if (city == null)
                return retList;

            // The empty default list makes the loop run zero times when the city position has no
            // belong entry.
            System.Collections.ArrayList orginList = new System.Collections.ArrayList();

            if (_armyBelongList.ContainsKey(city.Position))
            {
                orginList = (System.Collections.ArrayList)_armyBelongList[city.Position];
            }

            foreach (string armyID in orginList)
            {
                ArmyInfo army = GetArmy(armyID);
                // This keeps armies based at the city position that belong to this same city and
                // are resident, cultivating (free or paid), exploring a field or looking for one.
                if (army.City.CityID == city.CityID &&
                        (army.Status == EnumArmyStatus.Residence || army.Status == EnumArmyStatus.CultivateField ||
                        army.Status == EnumArmyStatus.PayMoneyCultivateField ||
                        army.Status == EnumArmyStatus.ExploreField || army.Status == EnumArmyStatus.LookForField))
                {
                    retList.Add(army);
                }
            }
            return retList;
        }
    }
}
