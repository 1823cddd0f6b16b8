/*
 * Resolves armies that reach their targets on revolt and elfland-explore tasks, and starts elfland
 * floor challenges. ArmyRevoltArriave validates the revolt. It then sends the army back, frees the
 * army's city from its laird when no residence army is listed, or pairs the army with the first
 * listed defender and hands both to FightManager. AddArmyExploreTimer either schedules
 * ArmyExploreArriave on SortedParamTimer or calls it at once. ArmyExploreArriave and
 * ArmyChallengeElflandFloor keep the per-elfland ElflandExploreInfo floor progress. Saves go as
 * DbAccessItem batches to DbAccessPool.MainDbAccess, whose finish callbacks only log errors.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Reflection;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// 势力类定义
    /// </summary>
    public partial class EmperorInfo
    {
        /// <summary>
        /// 时间到，军队到达目标(造反)
        /// </summary>
        public void ArmyRevoltArriave(int times, long elapsed, long TimerID, Object param)
        {
            // The timer parameter is an object array: element 0 is the arriving army, and an
            // optional element 1 overrides the computed arrival time.
            Object[] p = (Object[])param;

            ArmyInfo a = (ArmyInfo)p[0];

            // The field at the target position supplies the TargetName fallback and the field name
            // and level used in the stored reports.
            MapFieldInfo field = MapManager.Instance.GetField(a.TargetPos);

            // The opponent is the laird of the army's own city. When LairdUserID is 0,
            // targetEmperor stays null and the check below fails with code 1000.
            EmperorInfo targetEmperor = null;
            if (a != null && a.City != null && a.City.LairdUserID > 0)
            {
                targetEmperor = EmperorManager.Instance.GetEmperor(a.City.LairdUserID);
            }

            // targetCity refers to the army's own city, so the city name, residence armies and
            // freed enslave fields below all come from a.City.
            PlayerCityInfo targetCity = a.City;


            // a.City.Emperor is dereferenced here, so the army must have a city with an emperor
            // before anything else runs.
            SvLogger.Debug("ArmyRevoltArriave : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}.", a.ArmyID, a.City.Emperor.EmperorName, a.City.CityID, a.TargetPos.X, a.TargetPos.Y);
            // lastRevoltArriaveArmyID holds the ID of the previous army processed here; a second
            // arrival for the same ID also logs the call stack.
            if (lastRevoltArriaveArmyID == a.ArmyID)
            {
                SvLogger.Debug("ArmyRevoltArriave StackTrace : {0}", Environment.StackTrace);
            }
            else lastRevoltArriaveArmyID = a.ArmyID;
            // TaskTimerID -1 marks the arrival timer as consumed; it is set before any early
            // return below.
            a.TaskTimerID = -1;		//执行后将ID设为负值

            // ArriveTime is rebuilt as start plus time spend; when the caller passes an explicit
            // time in p[1], that value wins.
            a.ArriveTime = a.TaskTimeSpend.CalcTargetTime(a.TaskStartTime);
            if (p.Length > 1) a.ArriveTime = Convert.ToDateTime(p[1]);
            // The arrival time is captured here for OtherArmyArriave, before status changes later
            // adjust the army.
            DateTime armyArriveTime = a.ArriveTime;
            ArmyInfo defenceArmy = null;
            bool isCityEmpty = false;

            // reportIntro starts the revolter's report and selfReportIntro (copied next) starts
            // the laird's; they differ only in the Result line appended later.
            string reportIntro = (
                string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" Task=\"{6}\"/>",
                FengShenNetwork.Instance.ConvertXmlSpecialChar(a.City.CityName), a.MapPos.X, a.MapPos.Y,
                FengShenNetwork.Instance.ConvertXmlSpecialChar(field.HasBuildCity && targetCity != null ? targetCity.CityName : field.FieldTypeName), a.TargetPos.X, a.TargetPos.Y, (int)a.Task));

            string selfReportIntro = reportIntro;
            ErrInfo checkErr = null;
            // With no laird there is nothing to revolt against, so a fixed error with code 1000
            // takes the place of CheckArmyGoWarTarget.
            if (targetEmperor == null) checkErr = new ErrInfo(1000, StringConfig.Instance.GetString("1105"));
            else checkErr = ArmyManager.Instance.CheckArmyGoWarTarget(a, true);

            // On a failed check, only the revolter's report gets Result 2 with the error text. The
            // army turns back, with its return trip timed from ArriveTime at its current go-war
            // speed.
            if (checkErr.ErrCode != 0)
            {
                reportIntro += ("\n<Result Value=\"2\">" + StringConfig.Instance.GetString("258") + "(" +
                    FengShenNetwork.Instance.ConvertXmlSpecialChar(checkErr.ErrMsg) + ")</Result>");
                a.Status = EnumArmyStatus.Return;					//及时大元叛乱失败，则军队返回
                a.TaskStartTime = a.ArriveTime;
                a.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(
                    a, ArmyManager.Instance.GetArmyGoWarSpeed(a.City, a.TargetPos, a.GeneralLeadList));
            }
            else
            {
                // When a fight already runs at the target position, the method returns without
                // saving, reporting or rescheduling, leaving the army's status unchanged.
                if (ArmyManager.Instance.IsExistFight(a.TargetPos))
                {
                    return;
                }

                if (targetCity != null)
                {
                    // No listed residence army counts as a revolt win: FightResult 1, Result 1 in
                    // the revolter's report and Result 2 in the laird's report.
                    ArrayList defenceArmyList = ArmyManager.Instance.GetCityResidenceArmyList(targetCity, a);
                    if (defenceArmyList.Count == 0)
                    {	//没有防御军队则视为进攻胜利					
                        isCityEmpty = true;
                        a.FightResult = 1;
                        reportIntro += ("\n<Result Value=\"1\">" + StringConfig.Instance.GetString("259") + "</Result>");
                        selfReportIntro += ("\n<Result Value=\"2\">" + StringConfig.Instance.GetString("260") + "</Result>");
                        // A successful revolter also goes back home, with the return trip timed
                        // from ArriveTime like the failure branch.
                        a.Status = EnumArmyStatus.Return;					//叛乱胜利发起军队开始返程
                        a.TaskStartTime = a.ArriveTime;
                        a.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(
                            a, ArmyManager.Instance.GetArmyGoWarSpeed(a.City, a.TargetPos, a.GeneralLeadList));

                        //战斗报告
                        string attackReport = "";
                        // Each leading general becomes one Item. LeadNum is soldiers left plus
                        // lost, so 800 left and 200 lost give 1000. ExpAdd subtracts CurrExp from
                        // itself and is always written as 0.
                        string generalAttackReprot = "";

                        foreach (ArmyGeneralLeadInfo leadInfo in a.GeneralLeadList.Values)
                        {
                            ArmyGeneralLeadInfo info = leadInfo;
                            generalAttackReprot +=
                                string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                                    info.General.Name,
                                    FengShenNetwork.Instance.ConvertXmlSpecialChar(info.General.ShowName),
                                    info.ExpectLeadSoldier.SoldierID, info.ExpectLeadSoldier.Name,
                                    info.Num + info.LossNum, info.LossNum, info.InjuredRate, info.InjuredNum, info.Num,
                                    info.General.CurrExp - info.General.CurrExp, info.General.Level, info.General.Icon,
                                    info.OrderID, info.General.Gender);
                        }
                        generalAttackReprot = "\n<General>" + generalAttackReprot + "\n</General>";
                        // Carried resources are listed by ID, name and count truncated to int.
                        // Gold takes its name from string 154, and every other resource takes it
                        // from ResourceInfoManager.
                        string takeResource = "";
                        if (a.TakeResourceList != null)
                        {
                            foreach (EnumNamed resource in a.TakeResourceList.Keys)
                            {
                                string resourceName = null;
                                if (resource == EnumNamed.Gold)
                                {
                                    resourceName = StringConfig.Instance.GetString("154");
                                }
                                else
                                {
                                    ResourceInfo resourceInfo = ResourceInfoManager.Instance.GetResourceInfo(resource);
                                    resourceName = resourceInfo.ResourceName;
                                }

                                takeResource += string.Format("\n<Item ID=\"{0}\" Name=\"{1}\" Num=\"{2}\"/>", ((int)resource).ToString(), resourceName, (int)a.TakeResourceList[resource]);
                            }
                            // The Resource wrapper is added only when at least one item was
                            // written, so an empty list leaves no element.
                            if (takeResource != "") takeResource = "\n<Resource>" + takeResource + "</Resource>";
                        }
                        // The attacker block always reports ReputationAdd 0 and places the
                        // resource list before the generals.
                        attackReport = string.Format("\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
                            a.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(a.City.Emperor.EmperorName), 0,
                            a.City.Emperor.Icon, a.City.Emperor.Gender) + takeResource + generalAttackReprot + "\n</Attacker>";


                        string defenceReport = "";
                        // The defender block has no generals and always reports result 2 and
                        // ReputationAdd 0. The null checks fall back to an empty name and icon and
                        // gender 0.
                        defenceReport = string.Format("\n<Defencer Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
                            2, FengShenNetwork.Instance.ConvertXmlSpecialChar(targetEmperor != null ? targetEmperor.EmperorName : ""), 0,
                            targetEmperor != null ? targetEmperor.Icon : 0,
                            targetEmperor != null ? targetEmperor.Gender : 0) + "\n</Defencer>";

                        // Both reports receive identical attacker and defender blocks; only their
                        // Result lines differ.
                        reportIntro += (attackReport + defenceReport);

                        selfReportIntro += (attackReport + defenceReport);
                    }
                    else
                    {	// 存在驻城军队
                        // Only the first listed residence army defends; any others take no part in
                        // this arrival.
                        defenceArmy = (ArmyInfo)defenceArmyList[0];
                    }
                }
                else
                {
                    // Without a target city, selfReportIntro is cleared so that the check before
                    // the laird's report skips it, and the army returns.
                    reportIntro += ("\n<Result Value=\"2\">" + StringConfig.Instance.GetString("206") + "</Result>");
                    selfReportIntro = "";
                    a.Status = EnumArmyStatus.Return;					//最好不要出现这种异常情况
                    a.TaskStartTime = a.ArriveTime;
                    a.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(
                        a, ArmyManager.Instance.GetArmyGoWarSpeed(a.City, a.TargetPos, a.GeneralLeadList));
                }
            }

            reportIntro = "<RevoltReport>" + reportIntro + "\n</RevoltReport>";
            selfReportIntro = "<RevoltDefenceReport>" + selfReportIntro + "\n</RevoltDefenceReport>";

            PlayerCityInfo lairdCity = null;
            // The laird city is looked up by LairdCityID now, because the success branch below
            // resets that ID to 0.
            if (targetEmperor != null) lairdCity = targetEmperor.GetCity(a.City.LairdCityID);
            // Return covers a failed check, an empty city and a missing target city. A listed
            // defender leads instead to the fight branch.
            if (a.Status == EnumArmyStatus.Return)
            {
                ArrayList dbAccessList = new ArrayList();

                // The army save goes first into the batch with this file's logging callback; the
                // batch is pushed only after all items are added.
                ArmyManager.Instance.SaveArmyInfoAsyncDeal(dbAccessList, a,
                    new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltArriaveFinish), new Object[] { a }, true);

                if (isCityEmpty)
                {
                    // On an empty city, the revolt success save joins the same batch. It gets the
                    // laird city and arrival time before the laird fields are cleared in memory.
                    DbAccessItem item = DbAccessItemGen.Instance.GenSaveArmyRevoltSuccItem(
                        a.City, lairdCity, a.ArriveTime,
                        new DbAccessItem.OnFinishAsync(OnSaveArmyRevoltArriaveFinish), new Object[] { a }, true);
                    dbAccessList.Add(item);
                }

                DbAccessPool.MainDbAccess.Push(dbAccessList);

                //成功后需要把城池从对方的城池中脱离(如果有典型的话)
                if (isCityEmpty)
                {
                    CityEnslaveInfo cityEnslave = lairdCity != null ? lairdCity.GetEnslaveCity(a.City.CityID) : null;
                    // The enslave record is removed from the laird city while a.City.CityID still
                    // identifies it, before the city's own laird fields are reset.
                    if (lairdCity != null) lairdCity.RemoveEnslaveCity(a.City.CityID);
                    // The city is freed: laird ID 0, empty names, default position, EnslaveTime
                    // 1900-01-01, free type Revolt and free time set to the current server time.
                    a.City.LairdUserID = 0;
                    a.City.LairdEmperorName = "";
                    a.City.LairdCityID = 0;
                    a.City.LairdCityPos = new MapPosInfo();
                    a.City.FeudName = "";
                    a.City.EnslaveTime = Convert.ToDateTime("1900-01-01");
                    a.City.EnslaveFreeType = (int)EnumEnslaveFreeType.Revolt;
                    a.City.EnslaveFreeTime = FengShenNetwork.Instance.GetTime(0);			//添加解放时间

                    // The map field copies the values just cleared on the city, so the field and
                    // the city agree that no laird holds it.
                    MapFieldInfo mapField = MapManager.Instance.GetField(a.City.Position);
                    mapField.LairdUserID = a.City.LairdUserID;
                    mapField.LairdCityID = a.City.LairdCityID;
                    mapField.FeudName = a.City.FeudName;
                    mapField.EnslaveTime = a.City.EnslaveTime;
                    // The pending auto-free timer on the field is killed and its ID set to -1,
                    // since the city is already free.
                    ServerUtility.SortedParamTimer.GetInstance().KillTimer(mapField.EnslaveAutoFreeTimerID);
                    mapField.EnslaveAutoFreeTimerID = -1;
                }
                // The return timer is added only after status, return start and return time spend
                // have all been set above.
                AddArmyReturnTimer(a, false);		//添加军队返回给皇帝的定时器

                //向玩家返回信息
                ArmyManager.Instance.SendArmyInformation(a.City.Emperor, a);
                // The revolter's emperor and city are refreshed on the client; the laird side is
                // refreshed only when its laird city was found.
                RefreshEmperorAndCityInfoAfterFightToClient(a.City.Emperor, a.City);
                if (targetEmperor != null)
                {
                    if (lairdCity != null)
                        RefreshEmperorAndCityInfoAfterFightToClient(targetEmperor, lairdCity);
                }
                // Operation log entry keyed by "EnslaveRevolt-" plus the city ID.
                OperateManager.Instance.AddOperate(a.City.Emperor.UserID, "EnslaveRevolt-" + targetCity.CityID.ToString(), "EnslaveRevolt", "");


                // The revolter always gets a report titled by string 262. The laird's user ID is
                // passed as an extra argument only when a laird exists and the revolter's League
                // is not empty.
                if (targetEmperor != null && a.City.Emperor.League != "")
                    Singleton<ReportTable>.Instance.AddReport(a.City.Emperor.UserID,
                    "1",
                    StringConfig.Instance.GetString("262"),
                    a.City.CityName,
                    a.MapPos.X.ToString() + "," + a.MapPos.Y.ToString(),
                    (field.HasBuildCity && targetCity != null ? targetCity.CityName :
                        field.FieldTypeName + String.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018"))),
                    a.TargetPos.X.ToString() + "," + a.TargetPos.Y.ToString(),
                    reportIntro, targetEmperor.UserID);
                else
                    Singleton<ReportTable>.Instance.AddReport(a.City.Emperor.UserID,
                    "1",
                    StringConfig.Instance.GetString("262"),
                    a.City.CityName,
                    a.MapPos.X.ToString() + "," + a.MapPos.Y.ToString(),
                    (field.HasBuildCity && targetCity != null ? targetCity.CityName :
                        field.FieldTypeName + String.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018"))),
                    a.TargetPos.X.ToString() + "," + a.TargetPos.Y.ToString(),
                    reportIntro);

                // The laird gets report 263 only when it exists, is not an NPC and selfReportIntro
                // was not cleared. The revolter's user ID is added when the laird's League is not
                // empty.
                if (targetEmperor != null && !targetEmperor.IsNPC && selfReportIntro != "")
                {
                    if (targetEmperor.League != "")
                    Singleton<ReportTable>.Instance.AddReport(targetEmperor.UserID,
                        "1",
                        StringConfig.Instance.GetString("263"),
                        a.City.CityName,
                        a.MapPos.X.ToString() + "," + a.MapPos.Y.ToString(),
                        (field.HasBuildCity && targetCity != null ? targetCity.CityName :
                            field.FieldTypeName + String.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018"))),
                        a.TargetPos.X.ToString() + "," + a.TargetPos.Y.ToString(),
                        selfReportIntro, a.City.Emperor.UserID);
                    else
                    Singleton<ReportTable>.Instance.AddReport(targetEmperor.UserID,
                        "1",
                        StringConfig.Instance.GetString("263"),
                        a.City.CityName,
                        a.MapPos.X.ToString() + "," + a.MapPos.Y.ToString(),
                        (field.HasBuildCity && targetCity != null ? targetCity.CityName :
                            field.FieldTypeName + String.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, field.Level, StringConfig.Instance.GetString("4018"))),
                        a.TargetPos.X.ToString() + "," + a.TargetPos.Y.ToString(),
                        selfReportIntro);
                }
            }
            else if (defenceArmy != null)
            {	//双方都开始备战
                // Both sides switch to Fight and keep their prior status in LastStatus. All
                // leading generals on each side switch to Fight too.
                a.LastStatus = a.Status;
                a.Status = EnumArmyStatus.Fight;
                a.WorkStartTime = a.ArriveTime;
                foreach (ArmyGeneralLeadInfo leadInfo in a.GeneralLeadList.Values)
                {
                    ArmyGeneralLeadInfo info = leadInfo;
                    info.General.State = EnumGeneralStatus.Fight;
                }

                defenceArmy.LastStatus = defenceArmy.Status;
                defenceArmy.Status = EnumArmyStatus.Fight;
                // The defender's WorkStartTime is assigned its own value, so it keeps whatever it
                // already held, while the attacker's becomes ArriveTime.
                defenceArmy.WorkStartTime = defenceArmy.WorkStartTime;
                foreach (ArmyGeneralLeadInfo leadInfo in defenceArmy.GeneralLeadList.Values)
                {
                    ArmyGeneralLeadInfo info = leadInfo;
                    info.General.State = EnumGeneralStatus.Fight;
                }

                // FigthType 0 marks the attacker. The defender gets 1 when its task is Defence and
                // 2 otherwise, and AdverseArmy links each army to the other.
                a.FigthType = 0;
                a.AdverseArmy = defenceArmy;

                defenceArmy.FigthType = defenceArmy.Task == EnumArmyTask.Defence ? 1 : 2;
                defenceArmy.AdverseArmy = a;

                //向玩家返回信息
                ArmyManager.Instance.SendArmyInformation(a.City.Emperor, a);
                // When the defender belongs to an emperor other than the laird, that emperor is
                // sent both armies; otherwise the laird receives them.
                if (defenceArmy != null && defenceArmy.City != null &&
                    (targetEmperor == null || defenceArmy.City.Emperor.UserID != targetEmperor.UserID))
                {
                    ArmyManager.Instance.SendArmyInformation(defenceArmy.City.Emperor, a);
                    ArmyManager.Instance.SendArmyInformation(defenceArmy.City.Emperor, defenceArmy);
                }
                else
                {
                    ArmyManager.Instance.SendArmyInformation(targetEmperor, a);
                    ArmyManager.Instance.SendArmyInformation(targetEmperor, defenceArmy);
                }

                SvLogger.Debug("ArmyRevoltFight Go : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, TargetArmyID = {5}, TargetArmyTask = {6}.",
                    a.ArmyID, a.City.Emperor.EmperorName, a.City.CityID, a.TargetPos.X, a.TargetPos.Y, defenceArmy.ArmyID, defenceArmy.Task);

                // Both armies are prepared before InitFight. A defender without a city is entered
                // with user ID 0.
                InitArmyBeforeFight(a);
                InitArmyBeforeFight(defenceArmy);
                Singleton<FightManager>.Instance.InitFight(
                    a.City.Emperor.UserID,
                    a,
                    defenceArmy.City != null ? defenceArmy.City.Emperor.UserID : 0,
                    defenceArmy);
            }
            else
            {
                // Reached when the status is not Return and no defender was taken;
                // OtherArmyArriave receives the arrival time captured before any change.
                OtherArmyArriave(a, a.TargetPos, armyArriveTime);
            }
        }
        /// <summary>
        /// Finish callback for revolt saves; FinishParams[0] is the army. Failures are only logged,
        /// and the in-memory changes already made stay as they are.
        /// </summary>
        private void OnSaveArmyRevoltArriaveFinish(DbAccessItem dbAccessItem)
        {
            ArmyInfo a = (ArmyInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveArmyRevoltArriave Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.",
                    a.ArmyID, a.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Works only for an army going up to an explore target; any other task or status returns
        /// -1. A future arrival, or canImmediateFinish false, schedules ArmyExploreArriave and
        /// returns its timer ID. If the arrival time has already passed and immediate finish is
        /// allowed, the arrival runs now and -1 is returned.
        /// </summary>
        public long AddArmyExploreTimer(ArmyInfo army, bool canImmediateFinish)
        {
            if (army.Task == EnumArmyTask.Explore && army.Status == EnumArmyStatus.GoUpTo)//探险异常情况考虑一下      
            {
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
                if (army.ArriveTime > FengShenNetwork.Instance.GetTime(0) || !canImmediateFinish)
                {
                    army.TaskTimerID = ServerUtility.SortedParamTimer.GetInstance().AddTimer(ArmyExploreArriave, army.ArriveTime, new object[] { army });
                    return army.TaskTimerID;
                }
                else
                {
                    // A direct call copies the timer's parameter shape, with times 0 and TimerID
                    // -1, so ArmyExploreArriave does not care how it was reached.
                    ArmyExploreArriave(0, 0, -1, new object[] { army });
                    return -1;
                }
            }
            else
                return -1;
        }

        /// <summary>
        /// The army in element 0 of the parameter array arrives either at a mountain or at an
        /// elfland field. Elfland arrivals become a residence or a return, and they are reported
        /// and saved.
        /// </summary>
        public void ArmyExploreArriave(int times, long elapsed, long TimerID, Object param)
        {
            object[] p = (object[])param;
            ArmyInfo a = (ArmyInfo)p[0];
            MapFieldInfo field = MapManager.Instance.GetField(a.TargetPos);
            // Mountain targets, or armies already tracked by IsInBuZhouMountainManager, simply
            // station there; this branch writes no report and saves nothing.
            if (field.bMountain || a.IsInBuZhouMountainManager)
            {
                SvLogger.Debug("ArmyExploreArriaveBuZhouMountain : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}", a.ArmyID, a.City.Emperor.EmperorName, a.City.CityID, a.TargetPos.X, a.TargetPos.Y);
                a.TaskTimerID = -1;
                a.ArriveTime = a.TaskTimeSpend.CalcTargetTime(a.TaskStartTime);
                // A failed check is only logged, and the army keeps the status it arrived with.
                ErrInfo checkErr = ArmyManager.Instance.CheckArmyGoWarTarget(a, true);
                if (checkErr.ErrCode != 0)
                {
                    SvLogger.Debug("ArmyExploreArriaveBuZhouMountain  erro");
                }
                else
                {
                    // A passing check stations the army: status Residence, start time ArriveTime
                    // and every leading general set to ResidenceGuard.
                    a.Status = EnumArmyStatus.Residence;
                    a.TaskStartTime = a.ArriveTime;
                    if (a.GeneralLeadList != null)
                    {
                        foreach (ArmyGeneralLeadInfo glInfo in a.GeneralLeadList.Values)
                        {
                            glInfo.General.State = EnumGeneralStatus.ResidenceGuard;
                        }
                    }
                }
                // This branch never sets Return itself, so the return timer is added only when the
                // army already carried that status.
                if (a.Status == EnumArmyStatus.Return)  //探险返回
                {
                    AddArmyReturnTimer(a, false);
                }
                ArmyManager.Instance.SendArmyInformation(a.City.Emperor, a);
            }
            else
            {
                // When no elfland matches the field's ElflandID, the arrival is logged and nothing
                // else changes, including TaskTimerID.
                ElflandInfo targetElfland = ElflandManager.Instance.GetElflandInfo(field.ElflandID);
                if (targetElfland == null)
                {
                    SvLogger.Debug("Elfland ==  null , ElflandID = {0} .", field.ElflandID);
                }
                else
                {
                    // A first visit creates progress at explored floor 0 and residence floor 1,
                    // with LastExploreTime 1900-01-01. Saved progress is clamped to the elfland's
                    // floor count, so residence floor 12 with FloorNum 10 becomes 10.
                    ElflandExploreInfo explore = GetElflandExplore(field.ElflandID);
                    if (explore == null)
                    {
                        explore = new ElflandExploreInfo();
                        explore.Elfland = targetElfland;
                        explore.ExploredFloor = 0;
                        explore.ResidenceFloor = 1;
                        explore.LastExploreTime = Convert.ToDateTime("1900-01-01");
                        AddElflandExplore(explore);
                    }
                    else
                    {
                        if (explore.ExploredFloor > targetElfland.FloorNum) explore.ExploredFloor = targetElfland.FloorNum;
                        if (explore.ResidenceFloor > targetElfland.FloorNum) explore.ResidenceFloor = targetElfland.FloorNum;
                    }
                    ElflandFloorInfo residenceFloorInfo = targetElfland.GetFloor(explore.ResidenceFloor);

                    SvLogger.Debug("ArmyExploreArriave : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, ElflandID = {5}, ElflandName = {6}, FloorID = {7}.",
                        a.ArmyID, a.City.Emperor.EmperorName, a.City.CityID, a.TargetPos.X, a.TargetPos.Y,
                        targetElfland.ElflandID, targetElfland.ElflandName, explore.ResidenceFloor);

                    // The timer ID is cleared only after the elfland and floor are settled for the
                    // log line.
                    a.TaskTimerID = -1;		//执行后将ID设为负值

                    a.ArriveTime = a.TaskTimeSpend.CalcTargetTime(a.TaskStartTime);

                    string reportIntro = (
                        string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" FloorID=\"{6}\" Task=\"{7}\"/>",
                        FengShenNetwork.Instance.ConvertXmlSpecialChar(a.City.CityName), a.MapPos.X, a.MapPos.Y,
                        field.ElflandName, a.TargetPos.X, a.TargetPos.Y, explore.ResidenceFloor, (int)a.Task));

                    // A failed check yields Result 2 with string 264 and the error text, and the
                    // army returns at its go-war speed.
                    ErrInfo checkErr = ArmyManager.Instance.CheckArmyGoWarTarget(a, true);

                    if (checkErr.ErrCode != 0)
                    {
                        reportIntro += ("\n<Result Value=\"2\">" + StringConfig.Instance.GetString("264") + "(" +
                            FengShenNetwork.Instance.ConvertXmlSpecialChar(checkErr.ErrMsg) + ")</Result>");
                        a.Status = EnumArmyStatus.Return;
                        a.TaskStartTime = a.ArriveTime;
                        a.TaskTimeSpend = ArmyManager.Instance.CalcArmyGoWarTimeSpend(
                            a, ArmyManager.Instance.GetArmyGoWarSpeed(a.City, a.TargetPos, a.GeneralLeadList));
                    }
                    else
                    {	//无条件占领该位置
                        // A passing check stations the army at the elfland with no fight; all
                        // leading generals become ResidenceGuard.
                        a.Status = EnumArmyStatus.Residence;
                        a.TaskStartTime = a.ArriveTime;
                        if (a.GeneralLeadList != null)
                        {
                            foreach (ArmyGeneralLeadInfo glInfo in a.GeneralLeadList.Values)
                            {
                                glInfo.General.State = EnumGeneralStatus.ResidenceGuard;
                            }
                        }


                        //战斗报告
                        string attackReport = "";
                        string generalAttackReprot = "";

                        // General items follow the revolt report's layout. No resource list or
                        // defender block is added, and Attacker Result is whatever FightResult the
                        // army already holds.
                        foreach (ArmyGeneralLeadInfo leadInfo in a.GeneralLeadList.Values)
                        {
                            ArmyGeneralLeadInfo info = leadInfo;
                            generalAttackReprot +=
                                string.Format("\n<Item Name=\"{0}\" ShowName=\"{1}\" Level=\"{10}\" Icon=\"{11}\" OrderID = \"{12}\" Gender=\"{13}\" LeadSoldierID=\"{2}\" LeadSoldierName=\"{3}\" LeadNum=\"{4}\" LossNum=\"{5}\" InjuredRate=\"{6}\" InjuredNum=\"{7}\" LeftNum=\"{8}\" ExpAdd=\"{9}\" />",
                                    info.General.Name,
                                    FengShenNetwork.Instance.ConvertXmlSpecialChar(info.General.ShowName),
                                    info.ExpectLeadSoldier.SoldierID, info.ExpectLeadSoldier.Name,
                                    info.Num + info.LossNum, info.LossNum, info.InjuredRate, info.InjuredNum, info.Num,
                                    info.General.CurrExp - info.General.CurrExp, info.General.Level, info.General.Icon,
                                    info.OrderID, info.General.Gender);
                        }
                        generalAttackReprot = "\n<General>" + generalAttackReprot + "\n</General>";

                        attackReport = string.Format("\n<Attacker Result=\"{0}\" Emperor=\"{1}\" ReputationAdd=\"{2}\" Icon=\"{3}\" Gender=\"{4}\">",
                            a.FightResult, FengShenNetwork.Instance.ConvertXmlSpecialChar(a.City.Emperor.EmperorName), 0,
                            a.City.Emperor.Icon, a.City.Emperor.Gender) + generalAttackReprot + "\n</Attacker>";

                        reportIntro += attackReport;
                    }

                    // The Explore report is wrapped here so that both outcomes share one root
                    // element.
                    reportIntro = "<ExploreReport>" + reportIntro + "\n</ExploreReport>";

                    ArrayList dbAccessList = new ArrayList();

                    // Both callbacks receive the army and the explore record so that a failed save
                    // can log the elfland and residence floor.
                    ArmyManager.Instance.SaveArmyInfoAsyncDeal(dbAccessList, a,
                        new DbAccessItem.OnFinishAsync(OnSaveArmyExploreArriaveFinish), new Object[] { a, explore }, true);

                    // Explore progress is saved only when the army stays; a returning army saves
                    // just itself.
                    if (a.Status == EnumArmyStatus.Residence)
                    {
                        DbAccessItem item = DbAccessItemGen.Instance.GenSaveElflandExploreInfoItem(
                            a.City, explore,
                            new DbAccessItem.OnFinishAsync(OnSaveArmyExploreArriaveFinish), new Object[] { a, explore }, true);
                        dbAccessList.Add(item);
                    }

                    DbAccessPool.MainDbAccess.Push(dbAccessList);

                    // The return timer is started only after Return status and the return time
                    // spend are set above.
                    if (a.Status == EnumArmyStatus.Return)  //探险返回
                    {
                        AddArmyReturnTimer(a, false);
                    }
                    //向玩家返回信息
                    ArmyManager.Instance.SendArmyInformation(a.City.Emperor, a);

                    // Report titled by string 265, with the target named by the elfland name plus
                    // its level through the configured format.
                    Singleton<ReportTable>.Instance.AddReport(a.City.Emperor.UserID,
                        "1",
                        StringConfig.Instance.GetString("265"),
                        a.City.CityName,
                        a.MapPos.X.ToString() + "," + a.MapPos.Y.ToString(),
                        field.ElflandName + String.Format(ConfigInfo.Instance.ElflandLevelFmtStrInReport, field.ElflandLevel),
                        a.TargetPos.X.ToString() + "," + a.TargetPos.Y.ToString(),
                        reportIntro);
                }
            }
        }
        /// <summary>
        /// Finish callback for explore saves; FinishParams holds the army and the explore record.
        /// It only logs failures.
        /// </summary>
        private void OnSaveArmyExploreArriaveFinish(DbAccessItem dbAccessItem)
        {
            ArmyInfo a = (ArmyInfo)dbAccessItem.FinishParams[0];
            ElflandExploreInfo explore = (ElflandExploreInfo)dbAccessItem.FinishParams[1];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveArmyExploreArriave Fail : ArmyID = {0}, CityID = {1}, ElflandPos = {2}*{3}, ElflandID = {4}, ResidenceFloor = {5}, ErrCode = {6}, ErrMsg = {7}.",
                    a.ArmyID, a.City.CityID, a.TargetPos.X, a.TargetPos.Y, explore.Elfland.ElflandID, explore.ResidenceFloor, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 军队突破幻境层
        /// </summary>
        public ErrInfo ArmyChallengeElflandFloor(ArmyInfo army, ElflandInfo elfland, ElflandFloorInfo elflandFloor, ElflandExploreInfo elflandExplore)
        {
            // err is returned unchanged when a floor guard army exists and a fight starts.
            ErrInfo err = new ErrInfo();


            // BuildElflandFloorArmy supplies the floor's guard army; null means the floor has no
            // guard to fight.
            ArmyInfo sideArmy = elfland.BuildElflandFloorArmy(elflandFloor.FloorID);

            if (sideArmy != null)
            {
                army.LastStatus = army.Status;
                army.Status = EnumArmyStatus.Fight;
                // The challenger's WorkStartTime becomes ArriveTime. The guard keeps its own,
                // since that assignment writes the same value back.
                army.WorkStartTime = army.ArriveTime;
                foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
                {
                    ArmyGeneralLeadInfo info = leadInfo;
                    info.General.State = EnumGeneralStatus.Fight;
                }

                sideArmy.LastStatus = sideArmy.Status;
                sideArmy.Status = EnumArmyStatus.Fight;
                sideArmy.WorkStartTime = sideArmy.WorkStartTime;
                foreach (ArmyGeneralLeadInfo leadInfo in sideArmy.GeneralLeadList.Values)
                {
                    ArmyGeneralLeadInfo info = leadInfo;
                    info.General.State = EnumGeneralStatus.Fight;
                }

                // The challenger is FigthType 0 and the guard 1, and each points at the other
                // through AdverseArmy.
                army.FigthType = 0;
                army.AdverseArmy = sideArmy;

                sideArmy.FigthType = 1;
                sideArmy.AdverseArmy = army;

                //向玩家返回信息
                ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);

                SvLogger.Debug("ArmyExploreFight Go : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, ElflandID = {5}, ElflandName = {6}, FloorID = {7}, TargetArmyID = {8}.",
                    army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y,
                    elfland.ElflandID, elfland.ElflandName, elflandExplore.ResidenceFloor, sideArmy.ArmyID);

                InitArmyBeforeFight(army);
                InitArmyBeforeFight(sideArmy);
                // The guard has no owning emperor, so user ID 0 is passed for the defending side.
                Singleton<FightManager>.Instance.InitFight(army.City.Emperor.UserID, army, 0, sideArmy);
            }
            else
            {
                // ExploredFloor only moves upward: explored 3 with challenge floor 5 becomes 5,
                // while challenge floor 2 leaves it at 3.
                if (elflandExplore.ExploredFloor < elflandFloor.FloorID) elflandExplore.ExploredFloor = elflandFloor.FloorID;

                DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveElflandExploreInfoItem(
                    army.City, elflandExplore,
                    new DbAccessItem.OnFinishAsync(OnSaveArmyChallengeElflandFinish),
                    new Object[] { army, elflandExplore }, true);

                // Here a single item is pushed, not a batch, with the challenge callback.
                DbAccessPool.MainDbAccess.Push(dbAccessItem);
                // Without a guard the call returns ErrCode 1 with string 266, even though progress
                // was recorded and saved.
                err.ErrCode = 1;
                err.ErrMsg = StringConfig.Instance.GetString("266");
            }

            return err;
        }
    }
}
