/*
 * Handles an army's return home as a timer callback. It disbands the army and frees its generals.
 * For a Translate task it also folds the led soldiers back into the home city's held troops.
 * Plundered resources are added to the home city, and the army removal plus any soldier adjustment
 * are queued to the main database pool in one batch; OnSaveArmyReturnFinish logs any failure. The
 * home owner, and a distinct target owner, are then sent fresh army and city data. AddArmySpyTimer
 * schedules the spy arrival for a spy army still going out, or runs it at once.
 */
using System;
using System.Text;
using System.Collections;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Web;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// Timer callback: param must be an object[] whose first element is the returning ArmyInfo.
        /// The times, elapsed and TimerID arguments are not read here.
        /// </summary>
        public void ArmyReturn(int times, long elapsed, long TimerID, object param)
        {
            object[] paramArray = (object[])param;
            ArmyInfo army = (ArmyInfo)paramArray[0];

            // The target field's owner may not resolve to an emperor. In that case targetCity
            // stays null and the target side is skipped when notifying at the end.
            MapFieldInfo mapField = MapManager.Instance.GetField(army.TargetPos);
            EmperorInfo targetEmperor = EmperorManager.Instance.GetEmperor(mapField.OwnerID);
            PlayerCityInfo targetCity = null;
            if (targetEmperor != null)
                targetCity = targetEmperor.GetCity(mapField.CityID);

            SvLogger.Debug("ArmyReturn : ArmyID = {0}, EmperorName = {1}, CityID = {2}, TargetPos = {3}*{4}, Task = {5}.",
                army.ArmyID, army.City.Emperor.EmperorName, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, army.Task);

            // Disband status and a TaskTimerID of -1 mark the army as having no pending task
            // timer. ArriveTime records the moment of return.
            army.Status = EnumArmyStatus.Disband;
            army.TaskTimerID = -1;
            army.ArriveTime = FengShenNetwork.Instance.GetTime(0);
            // Collects each distinct city soldier entry changed by the Translate merge below; it
            // is handed to the soldier adjustment save.
            ArrayList spyQuerySoldierList = new ArrayList();

            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo leadInfo in army.GeneralLeadList.Values)
                {
                    // For every task except Translate, only the general is freed; the led soldiers
                    // are not merged back here.
                    if (army.Task != EnumArmyTask.Translate)
                    {
                        if (leadInfo.General != null && leadInfo.General.State != EnumGeneralStatus.Captive)//叛逃的武将状态不用调整
                            leadInfo.General.State = EnumGeneralStatus.Idle;

                        continue;
                    }

                    if (leadInfo.General != null && leadInfo.General.State != EnumGeneralStatus.Captive)//叛逃的武将状态不用调整
                        leadInfo.General.State = EnumGeneralStatus.Idle;

                    // If the city holds no entry for this soldier ID, a zeroed one is created and
                    // registered first. Example: a lead of 300 with no existing entry gives a new
                    // entry with Num 0, which then becomes 300.
                    CitySoldierInfo soldier = army.City.GetHoldedSoldier(leadInfo.ExpectLeadSoldier.SoldierID);//注意存在相同兵种的情况
                    if (soldier == null)
                    {
                        soldier = new CitySoldierInfo();
                        soldier.City = army.City;
                        soldier.SoldierItem = leadInfo.ExpectLeadSoldier;
                        soldier.Num = 0;
                        soldier.InjuredNum = 0;
                        soldier.FleeNum = 0;

                        army.City.AddHoldedSoldier(soldier);
                    }

                    soldier.Num += leadInfo.Num;

                    // Two leads with the same soldier type resolve to the same entry. Contains
                    // keeps it in the list once, so it is saved once with the summed count.
                    if (!spyQuerySoldierList.Contains(soldier))
                        spyQuerySoldierList.Add(soldier);
                }
            }

            //将掠夺的资源添加到基地
            if (army.TakeResourceList != null)
            {
                // Called with the current time before any loot is added, so the additions come
                // after it.
                army.City.Emperor.RegularityCalc(army.City, FengShenNetwork.Instance.GetTime(0));

                foreach (DictionaryEntry entry in army.TakeResourceList)
                {
                    // Gold goes straight to BaseInfo.Gold. Other keys go to the matching city
                    // resource, and a key with no resource entry is dropped. Each value must be a
                    // boxed int, or the cast throws.
                    if ((EnumNamed)entry.Key == EnumNamed.Gold)
                    {
                        army.City.BaseInfo.Gold += (int)entry.Value;
                    }
                    else
                    {
                        CityResourceInfo cityResource = army.City.BaseInfo.GetResource((EnumNamed)entry.Key);
                        if (cityResource != null)
                        {
                            cityResource.Num += (int)entry.Value;
                        }
                    }
                }
            }

            ArrayList paramList = new ArrayList();
            DbAccessItem dbAccessItem;
            // Both database items share OnSaveArmyReturnFinish and pass the army, so a failure in
            // either is logged with the army's details.
            dbAccessItem = DbAccessItemGen.Instance.
                GenRemoveArmyInfoItem(army, EnumGeneralStatus.Idle, null, new DbAccessItem.OnFinishAsync(OnSaveArmyReturnFinish), new object[] { army }, true);
            paramList.Add(dbAccessItem);

            // The soldier save is queued only for Translate, matching the only branch that changed
            // city soldier counts. An empty list is passed as the second list.
            if (army.Task == EnumArmyTask.Translate)
            {
                dbAccessItem = DbAccessItemGen.Instance.
                    GenSaveArmySoldierAdjustItem(army.City, spyQuerySoldierList, new ArrayList(), new DbAccessItem.OnFinishAsync(OnSaveArmyReturnFinish), new object[] { army }, true);
                paramList.Add(dbAccessItem);
            }

            // Both items are pushed together as one list.
            DbAccessPool.MainDbAccess.Push(paramList);

            // Runs after the database work is queued.
            ArmyManager.Instance.DismissCityArmy(army);

            // The target name is the city name if the field has a built city and that city was
            // found. Otherwise it is the elfland name when ElflandID is above 0, else the field
            // type name. Names are escaped for XML.
            string strXml = string.Format("\n<Intro SourceCity=\"{0}\" SourcePos=\"{1},{2}\" TargetName=\"{3}\" TargetPos=\"{4},{5}\" Task=\"{6}\"/>",
                FengShenNetwork.Instance.ConvertXmlSpecialChar(army.City.CityName),
                army.MapPos.X, army.MapPos.Y,
                FengShenNetwork.Instance.ConvertXmlSpecialChar(mapField.HasBuildCity && targetCity != null ? targetCity.CityName : mapField.ElflandID > 0 ? mapField.ElflandName : mapField.FieldTypeName),
                army.TargetPos.X, army.TargetPos.Y,
                (int)army.Task);
            strXml += "\n<Result Value=\"1\">已经返回</Result>\n";
            strXml = "<ArmyReturn>" + strXml + "\n</ArmyReturn>";

            string strTitle, strValidIntroTxt;

            // Picks a title string by task, keys 141 to 148, with 149 as the fallback.
            // strValidIntroTxt is "0" only for Transit.
            switch (army.Task)
            {
                #region 转移城市
                case EnumArmyTask.Translate:
                    strTitle = StringConfig.Instance.GetString("141");
                    strValidIntroTxt = "1";
                    break;
                #endregion

                #region 派遣march
                case EnumArmyTask.Dispatch:
                    strTitle = StringConfig.Instance.GetString("142");
                    strValidIntroTxt = "1";
                    break;
                #endregion

                #region 占领领地
                case EnumArmyTask.Occupy:
                    strTitle = StringConfig.Instance.GetString("143");
                    strValidIntroTxt = "1";
                    break;
                #endregion

                #region 掠夺
                case EnumArmyTask.Rob:
                    strTitle = StringConfig.Instance.GetString("144");
                    strValidIntroTxt = "1";
                    break;
                #endregion

                #region 侦查
                case EnumArmyTask.Spy:
                    strTitle = StringConfig.Instance.GetString("145");
                    strValidIntroTxt = "1";
                    break;
                #endregion

                #region 驻防
                case EnumArmyTask.Transit:
                    strTitle = StringConfig.Instance.GetString("146");
                    strValidIntroTxt = "0";
                    break;
                #endregion

                #region 叛乱
                case EnumArmyTask.Revolt:
                    strTitle = StringConfig.Instance.GetString("147");
                    strValidIntroTxt = "1";
                    break;
                #endregion

                #region 探索
                case EnumArmyTask.Explore:
                    strTitle = StringConfig.Instance.GetString("148");
                    strValidIntroTxt = "1";
                    break;
                #endregion

                default:
                    strTitle = StringConfig.Instance.GetString("149");
                    strValidIntroTxt = "1";
                    break;
            }

            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);

            RefreshEmperorAndCityInfoAfterFightToClient(army.City.Emperor, army.City);
            // The target owner is notified only if one exists and is a different user, so an army
            // returning from the owner's own field is not sent twice.
            if (targetEmperor != null && targetEmperor.UserID != army.City.Emperor.UserID)
            {
                ArmyManager.Instance.SendArmyInformation(targetEmperor, army);
                RefreshEmperorAndCityInfoAfterFightToClient(targetEmperor, targetCity);
            }

        }

        void OnSaveArmyReturnFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] is the army given when the item was built in ArmyReturn.
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveArmyReturn Fail : ArmyID = {0}, CityID = {1}, TargetPos = {2}*{3}, ErrCode = {4}, ErrMsg = {5}.",
                    army.ArmyID, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 在开始侦查的时候加入了侦查任务的驻扎到达计时器
        /// </summary>
        /// <param name="army"></param>
        /// <param name="canImmediateFinish">是否可以立刻完成,重起服务器的时候恢复时不能立刻完成任务，因为状态没有恢复为正确状态</param>
        public long AddArmySpyTimer(ArmyInfo army, bool canImmediateFinish)//服务器起动的时候，要重新恢复该timer
        {
            // Only a spy army still in GoUpTo gets a timer; anything else returns -1 with nothing
            // scheduled.
            if (army.Task == EnumArmyTask.Spy && army.Status == EnumArmyStatus.GoUpTo)
            {
                // Arrival is derived from TaskStartTime through TaskTimeSpend.
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
                // A timer is added if arrival is still in the future, or if immediate finish is
                // not allowed, as during restore after a restart. The timer ID is both stored in
                // TaskTimerID and returned.
                if (army.ArriveTime > FengShenNetwork.Instance.GetTime(0) || !canImmediateFinish)
                    return army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(ArmySpyArriave, army.ArriveTime, new object[] { army });
                else
                {
                    // Arrival already passed and immediate finish is allowed, so the arrival
                    // handler runs now with timer ID -1, and -1 is returned because no timer
                    // exists.
                    ArmySpyArriave(0, 0, -1, new object[] { army });
                    return -1;
                }
            }
            return -1;
        }

    }
}
