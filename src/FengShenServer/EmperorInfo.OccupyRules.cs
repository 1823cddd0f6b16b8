/*
 * Restores a dormant city from the database, checks the rules for conquering, taking fields and
 * occupying cities, freezes a player's city, logs failures from queued database writes, and
 * schedules an army's revolt arrival. BackFamousCity runs four loads in turn and copies the
 * results into the city only after all four succeed; then it re-registers the city's interior
 * timer. The three check methods return an empty string when every rule passes, or the first
 * failing rule's message. DealCityFrozen validates the city, changes its state in memory, queues
 * the database update with a completion callback, and then refreshes the owner's client.
 */
using System;
using System.Diagnostics;
using System.Data;

using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 玩家信息
    /// </summary>
    public partial class EmperorInfo
    {
        #region CityFrozen          //城池冻结处理类

        //恢复沉睡城池的信息，验证其可用性
        private void BackFamousCity(PlayerCityInfo city)
        {
            int userID = city.Emperor.UserID;
            int cityID = city.CityID;
            SvLogger.Debug("BackFamousCity Start : userID = {0}, cityID = {1}, cityName = {2}.", userID, city.CityID, city.CityName);

            // Each of the four loads below overwrites errInfo. Only ErrCode -9999 is treated as
            // failure here; any other code lets the method carry on with the table that was
            // returned.
            ErrInfo errInfo = new ErrInfo();

            DataTable dataTable = new DataTable();
            // The city row is loaded first. If no row comes back, the method returns silently
            // before loading the resource or building tables, so the in-memory city is left
            // exactly as it was.
            errInfo = DbAccess.Instance.LoadAndChangeFamousCityInfo(userID, cityID, out dataTable);
            if (errInfo.ErrCode == -9999)
            {
                SvLogger.Debug("BackFamousCity Fail : UserID = {0}, CityID = {1}, ErrMsg = {2}.", userID, cityID, errInfo.ErrMsg);
                return;
            }
            else
            {
                if (dataTable.Rows.Count == 0)
                {
                    return;
                }
            }

            // The resource, resource-building and manage-building loads follow the same pattern.
            // Because nothing is written to the city until all four loads have returned, a failure
            // in any one of them logs and exits with the city untouched.
            DataTable resourceTable = new DataTable();
            errInfo = DbAccess.Instance.LoadAndChangeFamousCityResInfo(userID, cityID, out resourceTable);
            if (errInfo.ErrCode == -9999)
            {
                SvLogger.Debug("BackFamousCity Fail : UserID = {0}, CityID = {1}, ErrMsg = {2}.", userID, cityID, errInfo.ErrMsg);
                return;
            }

            DataTable resourceBuildTable = new DataTable();
            errInfo = DbAccess.Instance.LoadAndChangeFamousResBuildInfo(userID, cityID, out resourceBuildTable);
            if (errInfo.ErrCode == -9999)
            {
                SvLogger.Debug("BackFamousCity Fail : UserID = {0}, CityID = {1}, ErrMsg = {2}.", userID, cityID, errInfo.ErrMsg);
                return;
            }

            DataTable manageBuildTable = new DataTable();
            errInfo = DbAccess.Instance.LoadAndChangeFamousCityManageBuildInfo(userID, cityID, out manageBuildTable);
            if (errInfo.ErrCode == -9999)
            {
                SvLogger.Debug("BackFamousCity Fail : UserID = {0}, CityID = {1}, ErrMsg = {2}.", userID, cityID, errInfo.ErrMsg);
                return;
            }

            // Scalar fields are copied only when exactly one city row exists; with several rows
            // this block is skipped, but the three lists below are still rebuilt.
            if (dataTable != null && dataTable.Rows.Count == 1)
            {
                city.CityName = HTBaseFunc.NullToStr(dataTable.Rows[0]["CityName"]);
                // TakeTime is not read from the row; it is reset to the moment of restoration.
                city.TakeTime = DateTime.Now;
                city.BuildTime = HTBaseFunc.NullToDateTime(dataTable.Rows[0]["BuildTime"]);
                city.LastUpdateTime = HTBaseFunc.NullToDateTime(dataTable.Rows[0]["LastUpdateTime"]);
                city.LastSaveCityGuardExpTime = HTBaseFunc.NullToDateTime(dataTable.Rows[0]["LastSaveCityGuardExpTime"]);
                city.State = HTBaseFunc.NullToInt(dataTable.Rows[0]["State"]);
                city.StateChangeTime = HTBaseFunc.NullToDateTime(dataTable.Rows[0]["StateChangeTime"]);
                city.EnslaveFreeType = HTBaseFunc.NullToInt(dataTable.Rows[0]["EnslaveFreeType"]);
                city.EnslaveFreeTime = HTBaseFunc.NullToDateTime(dataTable.Rows[0]["EnslaveFreeTime"]);
                
                city.BaseInfo.OfficialLevel = HTBaseFunc.NullToInt(dataTable.Rows[0]["OfficialLevel"]);
                // Build status is stored as an integer column and cast back to EnumBuildStatus, so
                // stored values must match the enum's numbering.
                city.BaseInfo.OfficialBuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dataTable.Rows[0]["OfficialBuildStatus"]);
                city.BaseInfo.OfficialBuildStartTime = HTBaseFunc.NullToDateTime(dataTable.Rows[0]["OfficialBuildStartTime"]);
                // The official-building spend is kept as four columns: day, hour, minute and
                // second. They are written into the existing OfficialBuildSpend object, while each
                // list item below gets a new TimeSpendInfo.
                city.BaseInfo.OfficialBuildSpend.Day = HTBaseFunc.NullToInt(dataTable.Rows[0]["OfficialBuildSpendDay"]);
                city.BaseInfo.OfficialBuildSpend.Hour = HTBaseFunc.NullToInt(dataTable.Rows[0]["OfficialBuildSpendHour"]);
                city.BaseInfo.OfficialBuildSpend.Minute = HTBaseFunc.NullToInt(dataTable.Rows[0]["OfficialBuildSpendMinute"]);
                city.BaseInfo.OfficialBuildSpend.Second = HTBaseFunc.NullToInt(dataTable.Rows[0]["OfficialBuildSpendSecond"]);
                city.BaseInfo.RampartLevel = HTBaseFunc.NullToInt(dataTable.Rows[0]["RampartLevel"]);
                city.BaseInfo.RampartBuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(dataTable.Rows[0]["RampartBuildStatus"]);
                city.BaseInfo.RampartBuildStartTime = HTBaseFunc.NullToDateTime(dataTable.Rows[0]["RampartBuildStartTime"]);
                city.BaseInfo.RampartBuildSpend.Day = HTBaseFunc.NullToInt(dataTable.Rows[0]["RampartBuildSpendDay"]);
                city.BaseInfo.RampartBuildSpend.Hour = HTBaseFunc.NullToInt(dataTable.Rows[0]["RampartBuildSpendHour"]);
                city.BaseInfo.RampartBuildSpend.Minute = HTBaseFunc.NullToInt(dataTable.Rows[0]["RampartBuildSpendMinute"]);
                city.BaseInfo.RampartBuildSpend.Second = HTBaseFunc.NullToInt(dataTable.Rows[0]["RampartBuildSpendSecond"]);
                
                city.BaseInfo.Morale = HTBaseFunc.NullToInt(dataTable.Rows[0]["Morale"]);
                city.BaseInfo.Complain = HTBaseFunc.NullToInt(dataTable.Rows[0]["Complain"]);
                city.BaseInfo.TaxRate = HTBaseFunc.NullToInt(dataTable.Rows[0]["TaxRate"]);

                city.BaseInfo.Population = HTBaseFunc.NullToInt(dataTable.Rows[0]["Population"]);
                city.BaseInfo.Gold = HTBaseFunc.NullToInt(dataTable.Rows[0]["Gold"]);
                city.BaseInfo.FeteNum = HTBaseFunc.NullToInt(dataTable.Rows[0]["FeteNum"]);

                city.LastRobbedTime = HTBaseFunc.NullToDateTime(dataTable.Rows[0]["LastRobbedTime"]);
                city.RobbedCountToday = HTBaseFunc.NullToInt(dataTable.Rows[0]["RobbedCountToday"]);
                city.Endurance = HTBaseFunc.NullToInt(dataTable.Rows[0]["Endurance"]);
                city.EnduranceChangeTime = HTBaseFunc.NullToDateTime(dataTable.Rows[0]["EnduranceChangeTime"]);
            }

            // Every list is cleared before it is refilled, so a reload replaces the old entries
            // instead of appending to them. An empty table leaves the city with an empty list.
            city.BaseInfo.ResourceList.Clear();
            if (resourceTable != null && resourceTable.Rows.Count != 0)
            {
                for (int i = 0; i < resourceTable.Rows.Count; i++)
                {
                    CityResourceInfo newItem = new CityResourceInfo();
                    int namedID = HTBaseFunc.NullToInt(resourceTable.Rows[i]["NamedID"]);
                    // The stored NamedID is cast to EnumNamed and resolved through
                    // ResourceInfoManager. Each row becomes a new CityResourceInfo added through
                    // AddResource.
                    newItem.ResourceItem = ResourceInfoManager.Instance.GetResourceInfo((EnumNamed)namedID);
                    newItem.Num = HTBaseFunc.NullToInt(resourceTable.Rows[i]["Num"]);
                    newItem.WorkOpenRate = HTBaseFunc.NullToInt(resourceTable.Rows[i]["WorkOpenRate"]);
                    city.BaseInfo.AddResource(newItem);
                }
            }

            city.ResourceBuildList.Clear();
            for (int i = 0; i < resourceBuildTable.Rows.Count; i++)
            {
                CityResourceBuildInfo newItem = new CityResourceBuildInfo();
                int namedID = HTBaseFunc.NullToInt(resourceBuildTable.Rows[i]["NamedID"]);
                // Resource buildings are resolved with GetResourceBuild, and manage buildings
                // below with GetManageBuild, so the same NamedID column is looked up in different
                // catalogues.
                newItem.BuildItem = BuildItemInfoManager.Instance.GetResourceBuild((EnumNamed)namedID);
                newItem.Position = HTBaseFunc.NullToInt(resourceBuildTable.Rows[i]["Position"]);
                newItem.Level = HTBaseFunc.NullToInt(resourceBuildTable.Rows[i]["Level"]);
                newItem.BuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(resourceBuildTable.Rows[i]["BuildStatus"]);
                newItem.BuildStartTime = HTBaseFunc.NullToDateTime(resourceBuildTable.Rows[i]["BuildStartTime"]);
                newItem.BuildSpend = new TimeSpendInfo();
                newItem.BuildSpend.Day = HTBaseFunc.NullToInt(resourceBuildTable.Rows[i]["BuildSpendDay"]);
                newItem.BuildSpend.Hour = HTBaseFunc.NullToInt(resourceBuildTable.Rows[i]["BuildSpendHour"]);
                newItem.BuildSpend.Minute = HTBaseFunc.NullToInt(resourceBuildTable.Rows[i]["BuildSpendMinute"]);
                newItem.BuildSpend.Second = HTBaseFunc.NullToInt(resourceBuildTable.Rows[i]["BuildSpendSecond"]);

                city.AddResourceBuild(newItem);
            }

            city.ManageBuildList.Clear();
            for (int i = 0; i < manageBuildTable.Rows.Count; i++)
            {
                CityManageBuildInfo newItem = new CityManageBuildInfo();
                int namedID = HTBaseFunc.NullToInt(manageBuildTable.Rows[i]["NamedID"]);
                newItem.BuildItem = BuildItemInfoManager.Instance.GetManageBuild((EnumNamed)namedID);
                newItem.Position = HTBaseFunc.NullToInt(manageBuildTable.Rows[i]["Position"]);
                newItem.Level = HTBaseFunc.NullToInt(manageBuildTable.Rows[i]["Level"]);
                // OperData is kept as the raw stored string, with no parsing at this point.
                newItem.OperData = HTBaseFunc.NullToStr(manageBuildTable.Rows[i]["OperData"]);
                newItem.BuildStatus = (EnumBuildStatus)HTBaseFunc.NullToInt(manageBuildTable.Rows[i]["BuildStatus"]);
                newItem.BuildStartTime = HTBaseFunc.NullToDateTime(manageBuildTable.Rows[i]["BuildStartTime"]);
                newItem.BuildSpend = new TimeSpendInfo();
                newItem.BuildSpend.Day = HTBaseFunc.NullToInt(manageBuildTable.Rows[i]["BuildSpendDay"]);
                newItem.BuildSpend.Hour = HTBaseFunc.NullToInt(manageBuildTable.Rows[i]["BuildSpendHour"]);
                newItem.BuildSpend.Minute = HTBaseFunc.NullToInt(manageBuildTable.Rows[i]["BuildSpendMinute"]);
                newItem.BuildSpend.Second = HTBaseFunc.NullToInt(manageBuildTable.Rows[i]["BuildSpendSecond"]);

                city.AddManageBuild(newItem);
            }

            // The interior timer is registered last, after the city's state and building lists
            // have been reloaded. Any early return above skips it. DealCityFrozen removes this
            // same timer when a city is frozen.
            AddInteriorTimer(city);

            SvLogger.Debug("BackFamousCity Done : userID = {0}, cityID = {1}, cityName = {2}.", userID, city.CityID, city.CityName);
        }

        //存储城池冻结状态的异步回调
        private void OnSaveFrozenCityStateFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] is the city placed in the object array when the write was queued. A
            // nonzero ErrCode is only logged, and the in-memory change made before the write is
            // kept.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveFrozenCityState Fail : UserID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.", city.Emperor.UserID, city.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        //存储部队占领到达的异步回调
        private void OnSaveArmyOccupyArriaveFinish(DbAccessItem dbAccessItem)
        {
            // The army is logged with its target position, printed as X*Y, so that a failed
            // arrival write can be traced to the map.
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveArmyOccupyArriave Fail : ArmyID = {0}, CityID = {1}, TargetPos = {2}*{3}, ErrCode = {4}, ErrMsg = {5}.",
                    army.ArmyID, army.City.CityID, army.TargetPos.X, army.TargetPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        //存储武将派遣的异步回调
        private void OnSaveGeneralDispatchAfterOcuppy(DbAccessItem dbAccessItem)
        {
            // The casts must match the order of the object array supplied when the item was
            // queued: from-city name, to-city name, then the general count as an int.
            string fromCity = (string)dbAccessItem.FinishParams[0];
            string toCity = (string)dbAccessItem.FinishParams[1];
            int generalNum = (int)dbAccessItem.FinishParams[2];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("OnSaveGeneralDispatchAfterOcuppy Fail : fromCity = {0}, toCity = {1}, generalNum = {2}, ErrCode = {3}, ErrMsg = {4}.",
                                fromCity, toCity, generalNum, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        //检测征服的条件
        private string CheckEnslaveRequire(PlayerCityInfo city, PlayerCityInfo targetCity, DateTime dtTime)
        {
            // Rules are checked in a fixed order, and the first failure returns its message.
            // Conquest can only be launched from the attacker's main city.
            if (!city.IsMainCity)
            {
                return StringConfig.Instance.GetString("240"); //出兵征服只能在主城进行操作。
            }
            // The target's official level must be at least the configured minimum, and the
            // attacker's own level must be strictly above it (checked further down). For example,
            // with a minimum of 5, the target needs 5 or more, the attacker needs 6 or more, and
            // the message shows 6.
            if (targetCity.BaseInfo.OfficialLevel < ConfigInfo.Instance.EnslavedMinOfficialLevel)
            {
                return string.Format(StringConfig.Instance.GetString("241"), ConfigInfo.Instance.EnslavedMinOfficialLevel.ToString()); //领地的官府等级未达到x级。
            }
            // Free types 2 and 3 each protect the target for a configured number of hours counted
            // from EnslaveFreeTime. For example, if the target was freed at 08:00 with 12 safe
            // hours and the check runs at 14:00, 21,600,000 ms remain and are formatted into the
            // message.
            if (targetCity.EnslaveFreeType == 2 && targetCity.EnslaveFreeTime.AddHours(ConfigInfo.Instance.EnslaveFree2SafeHours) > dtTime)
            {
                int milliseconds = (int)(targetCity.EnslaveFreeTime.AddHours(ConfigInfo.Instance.EnslaveFree2SafeHours) - dtTime).TotalMilliseconds;
                return string.Format(StringConfig.Instance.GetString("242"), FengShenNetwork.Instance.GetTimeSpendLogStr(TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(milliseconds)));
                //目标君主处在x的圣光保护下，出兵征服将被撤离。
            }
            if (targetCity.EnslaveFreeType == 3 && targetCity.EnslaveFreeTime.AddHours(ConfigInfo.Instance.EnslaveFree3SafeHours) > dtTime)
            {
                int milliseconds = (int)(targetCity.EnslaveFreeTime.AddHours(ConfigInfo.Instance.EnslaveFree3SafeHours) - dtTime).TotalMilliseconds;
                return string.Format(StringConfig.Instance.GetString("242"), FengShenNetwork.Instance.GetTimeSpendLogStr(TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(milliseconds)));
                //目标君主处在x的圣光保护下，出兵征服将被撤离。
            }
            // A lower Grade than the target's blocks conquest; equal grades are allowed through.
            if (city.Emperor.OfficialPos.Grade < targetCity.Emperor.OfficialPos.Grade)
            {
                return StringConfig.Instance.GetString("243"); //对方官职等级比己方高，无法进行征服操作。
            }
            if (city.BaseInfo.OfficialLevel <= ConfigInfo.Instance.EnslavedMinOfficialLevel)
            {
                return string.Format(StringConfig.Instance.GetString("244"), (ConfigInfo.Instance.EnslavedMinOfficialLevel + 1).ToString());
                //己方官府等级未达到x级，
            }
            OfficialLevelInfo lvInfo = OfficialLevelInfoManager.Instance.GetItem(city.BaseInfo.OfficialLevel);
            if (lvInfo != null)
            {
                // A null EnslaveCityList counts as zero cities. The limit is reached once the
                // count equals EnslaveCityLimit. If the attacker's level has no entry in the
                // official-level configuration, conquest is refused.
                if (lvInfo.EnslaveCityLimit <= (city.EnslaveCityList != null ? city.EnslaveCityList.Count : 0))
                {
                    return StringConfig.Instance.GetString("245"); //已达帝国城市数上限，无法进行征服操作。
                }
            }
            else
            {
                return StringConfig.Instance.GetString("246"); //官职配置中找不到对应的项。
            }


            // Operation records are keyed by the target's UserID plus a key string. The
            // per-attacker key stops the same attacker from conquering the same target twice on
            // one calendar day. Only the Date part is compared, so a record from an earlier day
            // does not block.
            OperateInfo operateInfo = OperateManager.Instance.GetOperate(targetCity.Emperor.UserID, "CityEnslaved-" + city.Emperor.UserID.ToString());
            if (operateInfo != null && operateInfo.OperateTime.Date == dtTime.Date)
            {
                return StringConfig.Instance.GetString("247"); //正被你征服。
            }

            operateInfo = OperateManager.Instance.GetOperate(targetCity.Emperor.UserID, "CityEnslaved");
            if (operateInfo != null && operateInfo.OperateTime.Date == dtTime.Date)
            {
                // The "0" prefix means an empty Data string parses as "0" instead of an empty
                // value. Three or more conquests of the target on the same day block further
                // attempts.
                int count = HTBaseFunc.StringToInt32("0" + operateInfo.Data);
                if (count >= 3)
                {
                    return StringConfig.Instance.GetString("248"); //领地被征服次数已达上限。
                }
            }

            return "";
        }

        //检测采邑的条件
        private string CheckFieldOccupyRequire(PlayerCityInfo city)
        {
            OfficialLevelInfo lvInfo = OfficialLevelInfoManager.Instance.GetItem(city.BaseInfo.OfficialLevel);
            if (lvInfo != null)
            {
                // The field limit starts from the level configuration and gains one at each grade
                // threshold of 6, 9 and 11. For example, grade 10 with a TakeFieldLimit of 3 gives
                // 5 fields.
                int limit = lvInfo.TakeFieldLimit;
                if (city.Emperor.OfficialPos.Grade >= 6) limit++;
                if (city.Emperor.OfficialPos.Grade >= 9) limit++;
                if (city.Emperor.OfficialPos.Grade >= 11) limit++;

                if (limit <= (city.FieldList != null ? city.FieldList.Count : 0))
                {
                    return StringConfig.Instance.GetString("249");
                    //已达采邑数上限，无法占领更多的采邑。
                }
            }
            else
            {
                return StringConfig.Instance.GetString("246"); //官职配置中找不到对应的项。
            }

            return "";
        }
        //检测占领的条件
        private string CheckCityOccupyRequire(PlayerCityInfo city, out bool takeCityLimited)
        {
            takeCityLimited = false;
            // When OfficialPos is null the limit is taken as 0, so the check blocks whenever the
            // available count is zero or more. When CityList is null the whole check is skipped.
            // takeCityLimited is set to true only on this path.
            if (city.Emperor.CityList != null && (city.Emperor.OfficialPos != null ? city.Emperor.OfficialPos.TakeCityLimit : 0) <= city.Emperor.GetAvailableCityCount())
            {
                takeCityLimited = true;
                return string.Format(StringConfig.Instance.GetString("251"), // "你的城池数已达官职等级允许的上限（x城），无法占领更多的城池。",
                    (city.Emperor.OfficialPos != null ? city.Emperor.OfficialPos.TakeCityLimit.ToString() : "0"));
            }
            return "";
        }

        //处理冻结城池操作
        public string DealCityFrozen(EmperorInfo emperor, int frozenCityID, DateTime dtTime)
        {

            // A frozenCityID of zero or less returns an empty string without changing anything.
            if (frozenCityID > 0)
            {
                PlayerCityInfo city = emperor.GetCity(frozenCityID);
                if (city == null)
                {
                    return StringConfig.Instance.GetString("252"); // "该城池不存在。";
                }
                // Main cities, and any city whose type is not MyCity, cannot be frozen.
                if (city.IsMainCity || city.CityType != EnumCityType.MyCity)
                {
                    return StringConfig.Instance.GetString("253"); // "不能冻结主城和己城。";
                }

                //检测冻结操作的条件
                if (ArmyManager.Instance.IsExistFight(city.Position))
                {
                    return StringConfig.Instance.GetString("254"); // "该城发生战斗，不能进行冻结操作。";
                }
                // Freezing is refused while a fight is underway at the city's position, while
                // armies are stationed on that field, while armies elsewhere are headed there to
                // take up residence, or while the city still owns fields.
                if (ArmyManager.Instance.GetArmyListBelongToField(city.Position).Count > 0)
                {
                    return StringConfig.Instance.GetString("255"); // "该城有军队驻扎，不能进行冻结操作。";
                }
                if (ArmyManager.Instance.GetCityResidenceArmyList(city).Count > 0)
                {
                    return StringConfig.Instance.GetString("256"); //"该城有军队在其它处到达后，马上就会驻扎于这个城池。";
                }
                if (city.FieldList != null && city.FieldList.Count > 0)
                {
                    return StringConfig.Instance.GetString("257"); // "该城池下有采邑，不能进行冻结操作。";
                }

                // Frozen state is 1, and StateChangeTime is set three days ahead of dtTime. For
                // example, a city frozen at 14:00 gets a change time of 14:00 three days later.
                city.State = 1;
                city.StateChangeTime = dtTime.AddDays(3);

                // Any technology currently being researched in this city is cancelled, so no
                // research remains tied to a frozen city.
                if (emperor.TechnologyList != null)
                {
                    foreach (EmperorTechnologyInfo eti in emperor.TechnologyList.Values)
                    {
                        if (eti.ResearchStatus == EnumResearchStatus.Researching && eti.ResearchCityID == city.CityID)
                            CancelTechnologyResearchDeal(city, eti, false);
                    }
                }
                // Removing the interior timer stops the frozen city's timed interior processing.
                // BackFamousCity adds the timer back when a city is restored.
                DelCityInteriorTimer(city);

                // The in-memory state has already changed before this update is queued. The write
                // runs asynchronously on MainDbAccess, and its outcome is only reported through
                // OnSaveCityFrozenFinish. The timestamp keeps millisecond precision.
                string execString = string.Format("update cityinfo set State=1, StateChangeTime='{0}' where cityid={1};",
                                     city.StateChangeTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), city.CityID);
                DbAccessItem dbItem = new DbAccessItem(execString, OnSaveCityFrozenFinish, new object[] { city }, true);
                DbAccessPool.MainDbAccess.Push(dbItem);

                // The frozen-city timer is added after the write is queued. The operation record
                // uses the key "FrozenCity-" followed by the city ID.
                AddFrozenCityTimer(city);
                //记录冻结城池的操作数据
                OperateManager.Instance.AddOperate(emperor.UserID, "FrozenCity-" + frozenCityID.ToString(), "FrozenCity", "");
                //刷新客户端接收的信息
                PlayerInfo player = PlayerManager.Instance.GetPlayer(emperor.UserID);
                // The client refresh happens only when the player is found online; the freeze
                // itself still applies if the player is offline.
                if (player != null)
                {
                    emperor.RefreshEmperorAndCityInfoAfterFightToClient(player, city);
                    RefreshMapFieldToPlayer(player, MapManager.Instance.GetField(city.Position));
                }
            }
            // An empty string means success, the same convention the check methods use.
            return "";
        }

        //存储城池冻结操作的异步回调
        private void OnSaveCityFrozenFinish(DbAccessItem dbAccessItem)
        {
            // A failed freeze write is only logged; the city stays frozen in memory and its timer
            // stays registered.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveCityFrozen Fail : UserID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.", city.Emperor.UserID, city.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion

        #region Revolt          //重心叛乱处理类

        /// <summary>
        /// 添加部队叛乱到达的定时器
        /// </summary>
        /// <param name="army">部队的实例</param>
        /// <param name="canImmediateFinish">是否可以立即完成</param>
        /// <returns></returns>
        public long AddArmyRevoltTimer(ArmyInfo army, bool canImmediateFinish)
        {
            // Only armies whose task is Revolt and whose status is GoUpTo are scheduled; anything
            // else returns -1 and does nothing.
            if (army.Task == EnumArmyTask.Revolt && army.Status == EnumArmyStatus.GoUpTo)
            {
                // ArriveTime is derived from TaskStartTime plus TaskTimeSpend and is stored on the
                // army before it is used.
                army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

                // A timer is added when the arrival is still in the future, or when immediate
                // finishing is not allowed. Otherwise the arrival handler runs right away with
                // zero timer arguments, so -1 is returned both when nothing was scheduled and when
                // the arrival was already handled.
                if (army.ArriveTime > FengShenNetwork.Instance.GetTime(0) || canImmediateFinish == false)
                {
                    // The timer ID is saved in TaskTimerID so that other code can refer to the
                    // scheduled arrival later.
                    army.TaskTimerID = ServerUtility.SortedParamTimer.GetInstance().AddTimer(ArmyRevoltArriave, army.ArriveTime, new object[] { army });
                    return army.TaskTimerID;
                }
                else
                {
                    ArmyRevoltArriave(0, 0, -1, new object[] { army });
                    return -1;
                }
            }
            return -1;
        }
        #endregion

    }
}
