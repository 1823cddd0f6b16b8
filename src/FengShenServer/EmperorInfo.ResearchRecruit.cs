/*
 * Handles city actions for an emperor: cancelling a building backout, speeding up building,
 * research and recruiting with a treasure item, starting and cancelling research, recruiting,
 * cancelling and dismissing soldiers, and queuing defence builds. Each public method first changes
 * the in-memory city and item objects. Unless ConfigInfo.NoSave returns early, it then pushes a
 * DbAccessItem onto DbAccessPool.MainDbAccess, with an object[] of finish parameters and a
 * matching callback. Each callback reads those parameters back by position and only logs when
 * ErrCode is nonzero, so the in-memory changes stay in place. SortedParamTimer timers are started,
 * prolonged or killed along the way, and a timer ID of -1 means no timer is held.
 */
#region 引用命名空间
using System;
using System.Collections;
using ServerUtility;
using FengShenServer;
#endregion
namespace FengShenServer
{
    // 皇帝类
    public partial class EmperorInfo
    {
        #region 城市建造

        // 数据库访问回调：城市建造回退
        private void OnSaveGeneralBuildBackoutDealFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams is read by position, so each index must match the object[] built when
            // the item was created: city, build, resource flag, target level, then a
            // direct-backout flag at index 4.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityBuildInfoBase cityBuild = (CityBuildInfoBase)dbAccessItem.FinishParams[1];
            bool resourceBuild = (bool)dbAccessItem.FinishParams[2];
            int targetLevel = (int)dbAccessItem.FinishParams[3];
            bool directBackout = (bool)dbAccessItem.FinishParams[4];
            // Zero means the save succeeded. On failure this only writes the log entry and does
            // not undo any in-memory change.
            if( dbAccessItem.Result.ErrCode != 0 )
            {
                SvLogger.Error("SaveGeneralBuildBackoutDeal Fail : CityID = {0}, CityBuild = {1}, BuildPos = {2}, TargetLevel = {3}, directBackout = {4}, ErrCode = {5}, ErrMsg = {6}.",
                    city.CityID, cityBuild.BuildItem.NamedID, cityBuild.Position, targetLevel, directBackout, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        // 城市建造【回退】
        public ErrInfo CancelGeneralBuildBackoutDeal(PlayerCityInfo city, CityBuildInfoBase cityBuild)
        {
            // Status goes back to Normal before the save is queued. This method has no NoSave
            // check, so the cancel is always persisted.
            ErrInfo errInfo = new ErrInfo();
            EnumBuildStatus originalBuildStatus = cityBuild.BuildStatus;
            cityBuild.BuildStatus = EnumBuildStatus.Normal;

            // The cast only fixes the runtime type for the generator call. Any CityBuildInfoBase
            // that is neither resource nor manage type reaches the else branch and throws
            // InvalidCastException.
            CityBuildInfoBase resCityBuild = null;
            if( cityBuild is CityResourceBuildInfo )
                resCityBuild = (CityResourceBuildInfo)cityBuild;
            else
                resCityBuild = (CityManageBuildInfo)cityBuild;
            // The finish parameters carry the resource flag and Level - 1 as the target level for
            // the failure log, e.g. a level 5 build records 4.
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveCancelGeneralBuildUpgradeDealItem(city, resCityBuild, OnSaveCancelGeneralBuildBackoutDealFinish, new object[] { city, cityBuild, cityBuild is CityResourceBuildInfo, cityBuild.Level - 1 }, true);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);
            // The timer is killed after the save is queued. The ID is then set to -1 so later code
            // sees no running timer.
            SortedParamTimer.GetInstance().KillTimer(cityBuild.BuildTimerID);
            cityBuild.BuildTimerID = -1;
			//城市正在建造数量
            city.CurrBuildUpgradeNum--;
            return errInfo;
        }

        // 数据库访问回调：城市建造取消回退
        private void OnSaveCancelGeneralBuildBackoutDealFinish(DbAccessItem dbAccessItem)
        {
            // Reads four entries in the same order the cancel call packed them: city, build,
            // resource flag, Level - 1.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityBuildInfoBase cityBuild = (CityBuildInfoBase)dbAccessItem.FinishParams[1];
            bool resourceBuild = (bool)dbAccessItem.FinishParams[2];
            int targetLevel = (int)dbAccessItem.FinishParams[3];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveCancelGeneralBuildBackoutDeal Fail : CityID = {0}, CityBuild = {1}, BuildPos = {2}, TargetLevel = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    city.CityID, cityBuild.BuildItem.NamedID, cityBuild.Position, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        // 城市建造【加速】
        public ErrInfo GeneralBuildAccelerateDeal(PlayerCityInfo city, CityBuildInfoBase cityBuild, int cimeliaID, out int prolongTime)
        {
            // Error codes: 1 when the player is not found, 2 when the item gives no speed-up, and
            // the bag-consume code plus 10 when consumption fails. prolongTime returns the
            // milliseconds removed.
            ErrInfo errInfo = new ErrInfo();
            prolongTime = 0;
            // The player is looked up through the city's emperor UserID. If it is missing, nothing
            // is consumed or changed.
            PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
            // 获取玩家
            if (player == null)
            {
                errInfo.ErrCode = 1;
                errInfo.ErrMsg = StringConfig.Instance.GetString("127");
                return errInfo;
            }

            // 取得道具信息
            GoodsInfo cimelia = GoodsManager.Instance.GetGoods(cimeliaID);
            // 计算宝物消耗
            int consumeNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(cimelia, null);

            // 获取建造时间
            long trainMilliseconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds( cityBuild.BuildSpend );
            // CalcInteriorSpeedUp shortens this copy in place, with category 1 used for buildings.
            // The difference from the untouched total becomes prolongTime.
            long afterTrainMilliseconds = trainMilliseconds;
            // A false return means the item cannot speed up this kind of work, and the method
            // fails with code 2 without consuming anything.
            if( GoodsMaintenanceInfo.CalcInteriorSpeedUp( cimelia, 1, ref afterTrainMilliseconds ) )
            {
                // 宝物扣除
                errInfo = player.AsyncConsumeBagGoods(cimeliaID, consumeNum, 0, "City=" + city.CityID.ToString() + ",Build=" + cityBuild.BuildItem.NamedID.ToString() + ",Oper=" + cityBuild.BuildStatus.ToString() + ",Level=" + cityBuild.Level.ToString() + ",Pos=" + cityBuild.Position.ToString(), true);
                if (errInfo.ErrCode == 0)
                {
                    // Under NoSave the item has already been consumed but BuildSpend and the timer
                    // are left unchanged.
                    if( ConfigInfo.Instance.NoSave )
                        return errInfo;

                    // This is the full build duration minus the shortened duration, e.g. 600000 ms
                    // cut to 420000 ms gives 180000. The int cast holds up to about 24.8 days.
                    prolongTime = (int)(trainMilliseconds - afterTrainMilliseconds);
                    cityBuild.BuildSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(afterTrainMilliseconds);
                    CityBuildInfoBase resCityBuild = null;
                    if (cityBuild is CityResourceBuildInfo)
                        resCityBuild = (CityResourceBuildInfo)cityBuild;
                    else
                        resCityBuild = (CityManageBuildInfo)cityBuild;
                    // Level + 1 is packed as the target level, which only appears in the failure
                    // log.
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveGeneralBuildAccelerateDealItem(city, resCityBuild, OnSaveGeneralBuildAccelerateDealFinish, new object[]{ city, cityBuild, cityBuild is CityResourceBuildInfo, cityBuild.Level + 1 }, true);
                    DbAccessPool.MainDbAccess.Push(dbAccessItem);

                    // 延长计时器时间到达时间
                    DateTime targetTime = cityBuild.BuildSpend.CalcTargetTime(cityBuild.BuildStartTime);
                    SortedParamTimer.GetInstance().ProlongTimer(cityBuild.BuildTimerID, targetTime);
                }
                else
                {
                    // Adding 10 keeps a consume failure apart from codes 1 and 2, e.g. a bag code
                    // of 3 becomes 13. The message wraps the goods name and the original text,
                    // closed by ")".
                    errInfo.ErrCode += 10;
                    errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("128"), cimelia.GoodsName) + errInfo.ErrMsg + ")";
                }
            }
            else
            {
                // The speed-up was not applicable, so no goods were taken.
                errInfo.ErrCode = 2;
                errInfo.ErrMsg = StringConfig.Instance.GetString("129");
            }

            return errInfo;
        }

        // 数据库访问回调：城市建造加速
        private void OnSaveGeneralBuildAccelerateDealFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityBuildInfoBase cityBuild = (CityBuildInfoBase)dbAccessItem.FinishParams[1];
            bool resourceBuild = (bool)dbAccessItem.FinishParams[2];
            int targetLevel = (int)dbAccessItem.FinishParams[3];
            if( dbAccessItem.Result.ErrCode != 0 )
            {
                SvLogger.Error("SaveGeneralBuildAccelerateDeal Fail : CityID = {0}, CityBuild = {1}, BuildPos = {2}, TargetLevel = {3}, ErrCode = {4}, ErrMsg = {5}.",
                    city.CityID, cityBuild.BuildItem.NamedID, cityBuild.Position, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion

        #region 科研

        // 科研研究【研究】
        public ErrInfo TechnologyResearchDeal(PlayerCityInfo city, EmperorTechnologyInfo cityTech, int doubleNum)
        {
			// 分城科技上限
            if ((city.CityType == 1 && cityTech.Level >= 30) || ((city.CityType == 2 || city.CityType == 3) && cityTech.Level >= 25))
                return new ErrInfo(101, String.Format(StringConfig.Instance.GetString("131"), cityTech.TechnologyItem.TechnologyName));

			// 主堡科技上限
            if( city.CityType == 0 )
            {
                // The main city (type 0) starts at a cap of 20, reaches 25 at official grade 17
                // and 30 at grade 18 or above. City type 1 is capped at 30 and types 2 and 3 at
                // 25. The check is Level >= cap, so level 29 in a type 1 city may still research
                // to 30. Other types have no cap here.
                int maxTechLevel = 20;
                if( city.Emperor != null && city.Emperor.OfficialPos.Grade >= 17 )
                    maxTechLevel += 5;
                if( city.Emperor != null && city.Emperor.OfficialPos.Grade >= 18 )
                    maxTechLevel += 5;
                if (cityTech.Level >= maxTechLevel)
                    return new ErrInfo(101, String.Format(StringConfig.Instance.GetString("131"), cityTech.TechnologyItem.TechnologyName));
            }

			// 开始研究
            int targetLevel = cityTech.Level + 1;
            // The research target is the next level, and cityTech.Level itself is not raised in
            // this method. The timer ID stays -1 until AddTechnologyResearchTimer runs at the end.
            cityTech.ResearchStatus = EnumResearchStatus.Researching;
            cityTech.ResearchStartTime = FengShenNetwork.Instance.GetTime(0);
            // The spend comes from the city for the target level and doubleNum, and the start time
            // is the network clock.
            cityTech.ResearchSpend = city.GetTechnologyResearchTimeSpend(cityTech.TechnologyItem, targetLevel, doubleNum);
            cityTech.ResearchCityID = city.CityID;
            cityTech.ResearchTimerID = -1;

			//消耗
            TechnologyLevelInfo cityTechLevel = cityTech.TechnologyItem.GetLevelInfo(targetLevel);
            ArrayList resourceConsumeList = null;
            // Resources and treasure items for one unit of the target level are deducted. The
            // lists of what was consumed are not used further here.
            ResourceConsumeDeal(city, cityTechLevel, 1, doubleNum, out resourceConsumeList);
            ArrayList cimeliaConsumeList = null;
            CimeliaConsumeDeal(city, cityTechLevel, 1, doubleNum, out cimeliaConsumeList);

			// 不保存数据库
            if( ConfigInfo.Instance.NoSave )
                return new ErrInfo();

            // Under NoSave the method returned above after state and consumption, so no save, no
            // registration and no timer happen. When targetLevel is 1, the technology is new to
            // the emperor and is added to its collection after the save is queued.
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveTechnologyResearchDealItem(city.Emperor, cityTech, OnSaveTechnologyResearchDealFinish, new object[] { city, cityTech, doubleNum, targetLevel }, true);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);
			//添加到玩家科技集合，持久化
            if (targetLevel == 1)
                city.Emperor.AddTechnology(cityTech);
			//开始计时
            AddTechnologyResearchTimer(cityTech, false);

            return new ErrInfo();
        }

        // 数据库访问回调：科研研究
        private void OnSaveTechnologyResearchDealFinish(DbAccessItem dbAccessItem)
        {
            // Unpacks city, technology, doubleNum and target level in the order
            // TechnologyResearchDeal packed them.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            EmperorTechnologyInfo cityTech = (EmperorTechnologyInfo)dbAccessItem.FinishParams[1];
            int doubleNum = (int)dbAccessItem.FinishParams[2];
            int targetLevel = (int)dbAccessItem.FinishParams[3];
            if( dbAccessItem.Result.ErrCode != 0 )
            {
                SvLogger.Error("SaveTechnologyResearchDeal Fail : CityID = {0}, CityTech = {1}, TargetLevel = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    city.CityID, cityTech.TechnologyItem.NamedID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        // 科研研究【取消】
        public ErrInfo CancelTechnologyResearchDeal(PlayerCityInfo city, EmperorTechnologyInfo cityTech, bool needBackRes)
        {
            // Status is reset even under NoSave, and in that mode nothing is refunded or
            // persisted.
            cityTech.ResearchStatus = EnumResearchStatus.Normal;

            // 不保存数据库
            if (ConfigInfo.Instance.NoSave)
                return new ErrInfo();

            // 返还研究资源
            if( needBackRes )
            {
                // The refund is based on the level being researched (Level + 1), scaled by the
                // city's cancel back rate.
                TechnologyLevelInfo cityTechLevel = cityTech.TechnologyItem.GetLevelInfo(cityTech.Level + 1);
                double backRate = city.GetCancelBackRate();
                ArrayList resourceConsumeList = null;
                ResourceBackDeal(city, cityTechLevel, backRate, out resourceConsumeList);
            }

            // A technology still at level 0 was only added when its first level started, so it is
            // removed again after the save is queued.
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveCancelTechnologyResearchDealItem(city.Emperor, cityTech, OnSaveCancelTechnologyResearchDealFinish, new object[] { city, cityTech, cityTech.Level + 1 }, true);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);
			//移除科技
            if (cityTech.Level == 0)
                city.Emperor.RemoveTechnology(cityTech.TechnologyItem.NamedID);
			//杀死计时
            SortedParamTimer.GetInstance().KillTimer(cityTech.ResearchTimerID);
            // The timer is killed and the ID and research city are cleared, so this technology no
            // longer counts as in progress.
            cityTech.ResearchTimerID = -1;
            cityTech.ResearchCityID = 0;
			// 城市正在研究数量
            city.CurrTechnologyResearchNum--;

            return new ErrInfo();
        }

        // 数据库访问回调：科研研究取消
        private void OnSaveCancelTechnologyResearchDealFinish(DbAccessItem dbAccessItem)
        {
            // Reads city, technology and target level (Level + 1 at cancel time).
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            EmperorTechnologyInfo cityTech = (EmperorTechnologyInfo)dbAccessItem.FinishParams[1];
            int targetLevel = (int)dbAccessItem.FinishParams[2];
            if( dbAccessItem.Result.ErrCode != 0 )
            {
                SvLogger.Error("SaveCancelTechnologyResearchDeal Fail : CityID = {0}, CityTech = {1}, TargetLevel = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    city.CityID, cityTech.TechnologyItem.NamedID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        // 科研研究【加速】
        public ErrInfo TechnologyResearchAccelerateDeal(PlayerCityInfo city, EmperorTechnologyInfo cityTech, int cimeliaID, out int prolongTime)
        {
            // Same flow and error codes as GeneralBuildAccelerateDeal, with category 2 passed to
            // CalcInteriorSpeedUp and ResearchSpend as the duration shortened.
            ErrInfo errInfo = new ErrInfo();
            prolongTime = 0;
            PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
            // 获取玩家
            if (player == null)
            {
                errInfo.ErrCode = 1;
                errInfo.ErrMsg = StringConfig.Instance.GetString("127");
                return errInfo;
            }

            // 取得道具信息
            GoodsInfo cimelia = GoodsManager.Instance.GetGoods(cimeliaID);
            // 计算宝物消耗
            int consumeNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(cimelia, null);

            // 获取研究时间
            long trainMilliseconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(cityTech.ResearchSpend);
            // The whole ResearchSpend is shortened, not only the time left, and the timer is moved
            // to start time plus the new spend.
            long afterTrainMilliseconds = trainMilliseconds;
            if( GoodsMaintenanceInfo.CalcInteriorSpeedUp( cimelia, 2, ref afterTrainMilliseconds ) )
            {
                // 宝物扣除
                errInfo = player.AsyncConsumeBagGoods(cimeliaID, consumeNum, 0, "City=" + city.CityID.ToString() + ",Tech=" + cityTech.TechnologyItem.NamedID.ToString() + ",Oper=" + cityTech.ResearchStatus.ToString() + ",Level=" + cityTech.Level.ToString(), true);
                if (errInfo.ErrCode == 0)
                {
                    if( ConfigInfo.Instance.NoSave )
                        return errInfo;

                    // For example, a 7200000 ms research cut to 5400000 ms returns 1800000 in
                    // prolongTime.
                    prolongTime = (int)(trainMilliseconds - afterTrainMilliseconds);
                    cityTech.ResearchSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(afterTrainMilliseconds);
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveTechnologyResearchAccelerateDealItem(city.Emperor, cityTech, OnSaveTechnologyResearchAccelerateDealFinish, new object[]{ city, cityTech, cityTech.Level + 1 }, true);
                    DbAccessPool.MainDbAccess.Push(dbAccessItem);

                    // 延长计时器时间到达时间
                    DateTime targetTime = cityTech.ResearchSpend.CalcTargetTime(cityTech.ResearchStartTime);
                    SortedParamTimer.GetInstance().ProlongTimer(cityTech.ResearchTimerID, targetTime);
                }
                else
                {
                    errInfo.ErrCode += 10;
                    errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("128"), cimelia.GoodsName) + errInfo.ErrMsg + ")";
                }
            }
            else
            {
                errInfo.ErrCode = 2;
                errInfo.ErrMsg = StringConfig.Instance.GetString("129");
            }

            return errInfo;
        }

        // 数据库访问回调：科研研究加速
        private void OnSaveTechnologyResearchAccelerateDealFinish(DbAccessItem dbAccessItem)
        {
            // Reads city, technology and target level, in the order of the accelerate call.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            EmperorTechnologyInfo cityTech = (EmperorTechnologyInfo)dbAccessItem.FinishParams[1];
            int targetLevel = (int)dbAccessItem.FinishParams[2];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Error("SaveTechnologyResearchAccelerateDeal Fail : CityID = {0}, CityTech = {1}, TargetLevel = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    city.CityID, cityTech.TechnologyItem.NamedID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion

        #region 士兵

        // 士兵【征召】
        public ErrInfo SoliderRecruitDeal(PlayerCityInfo city, CityManageBuildInfo barrack, CitySoldierTrainInfo soldierTrain, int recruitSequenceNum, int recruitWaitSequenceNum, int doubleNum)
        {
            // 计算征召相关
            soldierTrain.RecruitTime = FengShenNetwork.Instance.GetTime(0);
            // If fewer recruits are running at this barrack position than recruitSequenceNum,
            // training starts now. Otherwise the 1900-01-01 start marks the entry as waiting in
            // the queue.
            if( city.CurrRecruitNum(soldierTrain.Barracks.Position) < recruitSequenceNum )
                soldierTrain.TrainStartTime = soldierTrain.RecruitTime;
            else
                soldierTrain.TrainStartTime = Convert.ToDateTime("1900-01-01");
            // The spend is per soldier and is multiplied by RecruitNum, e.g. 30000 ms for 10
            // soldiers gives 300000 ms.
            soldierTrain.TrainSpend = city.GetSoldierTrainTimeSpend( soldierTrain.SoldierItem, doubleNum, barrack );
            long recruitMilliseconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(soldierTrain.TrainSpend) * soldierTrain.RecruitNum;
            //新手buff产兵时间加速
            if (PlayerStatus == EnumPlayerStatus.New)
            {
                // The new-player buff divides by the rate as a percentage, e.g. a rate of 200
                // turns 300000 ms into 150000 ms, and 100 leaves it unchanged.
                recruitMilliseconds = (long)(recruitMilliseconds / (ConfigInfo.Instance.NewBuffProduceSoldierSpeedRate / 100.0));
            }
            if (city != null && city.Emperor != null)
            {
                double effectValue = 0.0;
                effectValue = city.Emperor.GetCumulateEffect_VipAdd(5, 3);//e5_VIP征兵加速=5%*VIP

                // The VIP effect value is applied through SoldierTrainSpendAdd after the
                // new-player buff.
                recruitMilliseconds = SoldierTrainSpendAdd(recruitMilliseconds, effectValue);
               
            }

            // A floor of one second keeps the stored spend above zero, whatever the buffs do.
            if (recruitMilliseconds < 1000)
                recruitMilliseconds = 1000;
            soldierTrain.TrainSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(recruitMilliseconds);
            // -1 means no timer yet. A timer is only added below for a recruit that starts now.
            soldierTrain.TrainTimerID = -1;
			//征兵ID
            soldierTrain.RecruitID = city.GenSoldierRecruitID(soldierTrain.Barracks.Position);
			//判断是否相同
            bool isSame = false;
            // The generated ID is checked against every barrack's training list. On a clash, the
            // text after the position DownPosStr reports for "_" is parsed and incremented, and
            // the scan repeats until no match is found. The new ID is a plain number with no "_"
            // part. A non-numeric tail makes Convert.ToInt32 throw FormatException.
            if (city.SoldierTrainingList != null)
            {
                while (true)
                {
                    isSame = false;
                    foreach (ArrayList tempList in city.SoldierTrainingList.Values)
                    {
                        if (tempList != null)
                        {
                            foreach (CitySoldierTrainInfo tempRecruit in tempList)
                            {
                                if (tempRecruit.RecruitID == soldierTrain.RecruitID)
                                {
                                    isSame = true;
                                    break;
                                }
                                
                            }
                            if (isSame)
                            {
                                break;
                            }
                        }
                    }
                    if (!isSame)
                    {//如果不相同就退出
                        break;
                    }
                    soldierTrain.RecruitID = Convert.ToString(Convert.ToInt32(HTBaseFunc.MidStr(soldierTrain.RecruitID, HTBaseFunc.DownPosStr(soldierTrain.RecruitID, "_") + 1)) + 1);//重新计算ID
                }
            }
            // The population cost is RecruitNum times the per-soldier Population, e.g. 10 soldiers
            // at 2 each take 20.
            city.AddSoldierTrain(soldierTrain);

            // 扣除人口
            city.BaseInfo.Population -= soldierTrain.RecruitNum * soldierTrain.SoldierItem.Population;

            // 消耗
            ArrayList resourceConsumeList = null;
            // Resources and treasure items are deducted with RecruitNum as the count. Under NoSave
            // the entry is already in the city and paid for but gets no timer or wait count.
            ResourceConsumeDeal(city, soldierTrain.SoldierItem, soldierTrain.RecruitNum, doubleNum, out resourceConsumeList);
            ArrayList cimeliaConsumeList = null;
            CimeliaConsumeDeal(city, soldierTrain.SoldierItem, soldierTrain.RecruitNum, doubleNum, out cimeliaConsumeList);

			// 不保存数据库
            if( ConfigInfo.Instance.NoSave )
                return new ErrInfo();

            // 记数据库
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveSoliderRecruitDealItem(city, soldierTrain, OnSaveSoliderRecruitDealFinish, new object[] { city, soldierTrain, doubleNum }, true);
            // A recruit with a real start time gets its timer. A queued one only raises the
            // barrack's wait counter, which CancelSoliderRecruitDeal lowers again when it promotes
            // a queued entry.
            DbAccessPool.MainDbAccess.Push(dbAccessItem);

            // 判断状态，如果处于正在征召状态，开始计时
            if( soldierTrain.TrainStartTime > Convert.ToDateTime("1900-01-01") )
            {
                AddSoldierTrainTimer(city, soldierTrain, false);
            }
            // 如果等待征召，修改数据(请注意计数器的修改，如果产生修改，必须修改相关逻辑)
            else
                city.CurrRecruitWaitNumAdd(soldierTrain.Barracks.Position);

            return new ErrInfo();
        }

        // 数据库访问回调：士兵征召
        private void OnSaveSoliderRecruitDealFinish(DbAccessItem dbAccessItem)
        {
            // Unpacks city, recruit entry and doubleNum in the order SoliderRecruitDeal packed
            // them.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CitySoldierTrainInfo soldierTrain = (CitySoldierTrainInfo)dbAccessItem.FinishParams[1];
            int doubleNum = (int)dbAccessItem.FinishParams[2];
            if( dbAccessItem.Result.ErrCode != 0 )
            {
                SvLogger.Error("SaveSoliderRecruitDeal Fail : CityID = {0}, RecruitID = {1}, SoldierID = {2}, RecruitNum = {3}, doubleNum = {4}, ErrCode = {5}, ErrMsg = {6}.",
                    city.CityID, soldierTrain.RecruitID, soldierTrain.SoldierItem.SoldierID, soldierTrain.RecruitNum, doubleNum, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        // 士兵【征召取消】
        public ErrInfo CancelSoliderRecruitDeal(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain, out string nextRecruitID)
        {
            // Under NoSave the method returns before CancelSoldierTrain, so nothing is cancelled
            // and nextRecruitID stays empty.
            nextRecruitID = "";

            // 不保存数据库
            if( ConfigInfo.Instance.NoSave )
                return new ErrInfo();

            CitySoldierTrainInfo nextSoldierTrain = null;
			//取消征兵
            if (city.CancelSoldierTrain(soldierTrain.Barracks, soldierTrain.RecruitID, out nextSoldierTrain))
            {
                // 返还征召资源
                double backRate = city.GetCancelBackRate();
                ArrayList resourceConsumeList = null;
                // The refund is the cost of RecruitNum soldiers scaled by the cancel back rate,
                // while population comes back in full.
                ResourceBackDeal(city, soldierTrain.SoldierItem, soldierTrain.RecruitNum, backRate, out resourceConsumeList);
                // 返还人口
                city.BaseInfo.Population += soldierTrain.RecruitNum * soldierTrain.SoldierItem.Population;
                if( nextSoldierTrain != null )
                {
                    // The promoted entry starts training now and its ID is returned to the caller.
                    nextRecruitID = nextSoldierTrain.RecruitID;
                    nextSoldierTrain.TrainStartTime = FengShenNetwork.Instance.GetTime(0);
                }

                DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveCancelSoliderRecruitDealItem(city, soldierTrain, nextSoldierTrain, OnSaveCancelSoliderRecruitDealFinish, new object[] { city, soldierTrain, nextSoldierTrain }, true);
                // The save carries both the cancelled entry and the promoted one, which may be
                // null.
                DbAccessPool.MainDbAccess.Push(dbAccessItem);
                // 杀死旧的计时器
                SortedParamTimer.GetInstance().KillTimer(soldierTrain.TrainTimerID);
                if( nextSoldierTrain != null )
                {
                    // The promoted entry leaves the wait count and gets its own timer after the
                    // old timer is killed.
                    city.CurrRecruitWaitNumDel( nextSoldierTrain.Barracks.Position );
                    AddSoldierTrainTimer( city, nextSoldierTrain, false );
                }
                return new ErrInfo();
            }
            else
                return new ErrInfo( 101, StringConfig.Instance.GetString("132") );
        }

        // 数据库访问回调Soldier：士兵征召取消
        private void OnSaveCancelSoliderRecruitDealFinish(DbAccessItem dbAccessItem)
        {
            // newSoldierTrain is null when no queued entry was promoted, hence the conditional in
            // the log.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CitySoldierTrainInfo oldSoldierTrain = (CitySoldierTrainInfo)dbAccessItem.FinishParams[1];
            CitySoldierTrainInfo newSoldierTrain = (CitySoldierTrainInfo)dbAccessItem.FinishParams[2];
            if( dbAccessItem.Result.ErrCode != 0 )
            {
                SvLogger.Error("SaveCancelSoliderRecruitDeal Fail : CityID = {0}, RecruitID = {1}, NextRecruitID = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    city.CityID, oldSoldierTrain.RecruitID, newSoldierTrain != null ? newSoldierTrain.RecruitID : "", dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        // 士兵【征召加速】
        public ErrInfo RecruitSoliderAccelerateDeal(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain, int cimeliaID, out int prolongTime)
        {
            // Same error codes as the other accelerate methods, with category 3. Unlike them, the
            // time left is shortened rather than the whole spend.
            ErrInfo errInfo = new ErrInfo();
            prolongTime = 0;
            PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
            // 获取玩家
            if (player == null)
            {
                errInfo.ErrCode = 1;
                errInfo.ErrMsg = StringConfig.Instance.GetString("127");
                return errInfo;
            }

            // 取得道具信息
            GoodsInfo cimelia = GoodsManager.Instance.GetGoods(cimeliaID);
            // 计算宝物消耗
            int consumeNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(cimelia, null);

			//征兵加速
            DateTime now = FengShenNetwork.Instance.GetTime(0);
            DateTime finishTime = soldierTrain.TrainSpend.CalcTargetTime(soldierTrain.TrainStartTime);
            long trainMilliseconds = 0;
            // A running recruit (timer ID 0 or above) uses finish time minus now, floored at 0. A
            // queued one uses its full stored spend.
            if( soldierTrain.TrainTimerID >= 0 )
                trainMilliseconds = Math.Max((long)(finishTime - now).TotalMilliseconds, 0);
            else
                trainMilliseconds = Math.Max(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(soldierTrain.TrainSpend), 0);
            long afterTrainMilliseconds = trainMilliseconds;
            if (GoodsMaintenanceInfo.CalcInteriorSpeedUp(cimelia, 3, ref afterTrainMilliseconds))
            {
                // 宝物扣除
                errInfo = player.AsyncConsumeBagGoods(cimeliaID, consumeNum, 0, "City=" + city.CityID.ToString() + ",BarrackPos=" + soldierTrain.Barracks.Position.ToString() + ",Soldier=" + soldierTrain.SoldierItem.Name + ",Num=" + soldierTrain.RecruitNum.ToString(), true);
                if (errInfo.ErrCode == 0)
                {
                    if( ConfigInfo.Instance.NoSave )
                        return errInfo;

                    // Example: started 10:00 with a 60 min spend, now 10:20, so 40 min are left.
                    // If the item cuts this to 25 min, prolongTime is 15 min in milliseconds.
                    prolongTime = (int)(trainMilliseconds - afterTrainMilliseconds);
                    // 计算新的征召时间
                    DateTime newTrainStartTime = now.AddMilliseconds(afterTrainMilliseconds);
                    long newTrainMilliseconds = 0;
                    if( soldierTrain.TrainTimerID >= 0 )
                        newTrainMilliseconds = (long)(newTrainStartTime - soldierTrain.TrainStartTime).TotalMilliseconds;
                    else
                        newTrainMilliseconds = afterTrainMilliseconds;
                    soldierTrain.TrainSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(newTrainMilliseconds);

                    //更新征兵时间
                    DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveRecruitSoliderAccelerateDealItem(city, soldierTrain, OnSaveRecruitSoliderAccelerateDealFinish, new object[] { city, soldierTrain, prolongTime }, true);
                    DbAccessPool.MainDbAccess.Push(dbAccessItem);

                    // 延长计时器时间到达时间
                    if( soldierTrain.TrainTimerID >= 0 )
                    {
                        // Only a running recruit has a timer to move. A queued one gets its
                        // shortened spend when it is later started.
                        DateTime targetTime = soldierTrain.TrainSpend.CalcTargetTime(soldierTrain.TrainStartTime);
                        SortedParamTimer.GetInstance().ProlongTimer(soldierTrain.TrainTimerID, targetTime);
                    }

                    // 置为已加速
                    soldierTrain.Accelerated = 1;
                }
                else
                {
                    errInfo.ErrCode += 10;
                    errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("128"), cimelia.GoodsName) + errInfo.ErrMsg + ")";
                }
            }
            else
            {
                errInfo.ErrCode = 2;
                errInfo.ErrMsg = StringConfig.Instance.GetString("129");
            }

            return errInfo;
        }

        // 数据库访问回调Soldier：士兵征召加速
        private void OnSaveRecruitSoliderAccelerateDealFinish(DbAccessItem dbAccessItem)
        {
            // Reads city, recruit entry and the milliseconds removed.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CitySoldierTrainInfo soldierTrain = (CitySoldierTrainInfo)dbAccessItem.FinishParams[1];
            int prolongTime = (int)dbAccessItem.FinishParams[2];
            if( dbAccessItem.Result.ErrCode != 0 )
            {
                SvLogger.Error("SaveRecruitSoliderAccelerateDeal Fail : CityID = {0}, RecruitID = {1}, prolongTime = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    city.CityID, soldierTrain.RecruitID, prolongTime, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        // 士兵【遣散】
        public ErrInfo SoldierDismissDeal(PlayerCityInfo city, CitySoldierInfo citySoldier, int dismissNum)
        {
            // 减掉士兵
            citySoldier.Num -= dismissNum;

            // 不保存数据库
            if( ConfigInfo.Instance.NoSave )
                return new ErrInfo();

            // 返还征召资源
            double backRate = 1.0 / 3;
            ArrayList resourceConsumeList = null;
			//遣散士兵，返回部分粮草
            ResourceBackDeal(city, citySoldier.SoldierItem, dismissNum, backRate, out resourceConsumeList);
            city.BaseInfo.Population += dismissNum * citySoldier.SoldierItem.Population;

            // The save names the soldier ID and dismissNum rather than the remaining count.
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveSoldierDismissItem(city, citySoldier.SoldierItem.SoldierID, dismissNum, OnSaveSoldierDismissFinish, new object[]{ city, citySoldier, dismissNum }, true);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);

            // The holding is only removed when the count is exactly zero.
            if (citySoldier.Num == 0)
                city.RemoveHoldedSoldier(citySoldier.SoldierItem.SoldierID);
                    
            return new ErrInfo();
        }

        // 数据库访问回调：遣散士兵
        private void OnSaveSoldierDismissFinish(DbAccessItem dbAccessItem)
        {
            // Reads city, soldier holding and dismissNum, in the order SoldierDismissDeal packed
            // them.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CitySoldierInfo citySoldier = (CitySoldierInfo)dbAccessItem.FinishParams[1];
            int dismissNum = (int)dbAccessItem.FinishParams[2];
            if( dbAccessItem.Result.ErrCode != 0 )
            {
                SvLogger.Error("SaveSoldierDismiss Fail : CityID = {0}, SoldierID = {1}, dismissNum = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    city.CityID, citySoldier.SoldierItem.SoldierID, dismissNum, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        #endregion

        #region 防御

        // 防御建造【建造】
        public ErrInfo DefenceBuildDeal(PlayerCityInfo city, CityDefenceBuildInfo defenceBuild, int defenceBuildSequenceNum, int defenceBuildWaitSequenceNum, int doubleNum)
        {
            // 计算建造相关
            defenceBuild.LayoutTime = FengShenNetwork.Instance.GetTime(0);
            // This follows the recruit pattern but uses the city-wide CurrDefenceBuildNum. Below
            // the sequence limit the build starts now, otherwise 1900-01-01 marks it as waiting.
            if( city.CurrDefenceBuildNum < defenceBuildSequenceNum )
                defenceBuild.BuildStartTime = defenceBuild.LayoutTime;
            else
                defenceBuild.BuildStartTime = Convert.ToDateTime("1900-01-01");
            defenceBuild.BuildSpend = city.GetDefenceBuildTimeSpend(defenceBuild.DefenceItem, doubleNum);
            // Per-unit spend times BuildNum, floored at 1000 ms, with no new-player or VIP
            // adjustment.
            long layoutMilliseconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(defenceBuild.BuildSpend) * defenceBuild.BuildNum;
            if( layoutMilliseconds < 1000 )
                layoutMilliseconds = 1000;
            defenceBuild.BuildSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds( layoutMilliseconds );
            defenceBuild.BuildTimerID = -1;
            defenceBuild.BuildID = city.GenDefenceBuildID();
			//判断是否相同
            bool isSame = false;
            // Uniqueness uses the same increment-after-"_" scheme as recruit IDs, checked against
            // this city's defence building list only.
            if (city.DefenceBuildingList != null)
            {
                while (true)
                {
                    isSame = false;
                    foreach (CityDefenceBuildInfo tempBuild in city.DefenceBuildingList)
                    {
                        if (tempBuild.BuildID == defenceBuild.BuildID)
                        {
                            isSame = true;
                            break;
                        }
                    }
                    if (!isSame)
                    {//如果不相同就退出,否则进入下一次循环
                        break;
                    }
                    defenceBuild.BuildID = Convert.ToString(Convert.ToInt32(HTBaseFunc.MidStr(defenceBuild.BuildID, HTBaseFunc.DownPosStr(defenceBuild.BuildID, "_") + 1)) + 1);
                }
            }
            city.AddDefenceBuild(defenceBuild);
            
            // 消耗
            ArrayList resourceConsumeList = null;
            // Resources and treasure items are deducted with BuildNum as the count. This method
            // has no NoSave check, so the save is always queued.
            ResourceConsumeDeal(city, defenceBuild.DefenceItem, defenceBuild.BuildNum, doubleNum, out resourceConsumeList);
            ArrayList cimeliaConsumeList = null;
            CimeliaConsumeDeal(city, defenceBuild.DefenceItem, defenceBuild.BuildNum, doubleNum, out cimeliaConsumeList);

            // 记数据库
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveDefenceBuildDealItem(city, defenceBuild, OnSaveDefenceBuildDealFinish, new object[]{ city, defenceBuild, doubleNum }, true);
            // A started build gets its timer, while a waiting one only raises
            // CurrDefenceBuildWaitNum.
            DbAccessPool.MainDbAccess.Push(dbAccessItem);

            // 判断状态，如果处于正在建造状态，开始计时
            if( defenceBuild.BuildStartTime > Convert.ToDateTime("1900-01-01") )
            {
                AddDefenceBuildTimer( city, defenceBuild, false );
            }
            // 如果等待建造，修改数据
            else
                city.CurrDefenceBuildWaitNum++;

            return new ErrInfo();
        }

        // 数据库访问回调：防御建造
        private void OnSaveDefenceBuildDealFinish(DbAccessItem dbAccessItem)
        {
            // Unpacks city, defence build and doubleNum in the order DefenceBuildDeal packed them.
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            CityDefenceBuildInfo defenceBuild = (CityDefenceBuildInfo)dbAccessItem.FinishParams[1];
            int doubleNum = (int)dbAccessItem.FinishParams[2];
            if( dbAccessItem.Result.ErrCode != 0 )
            {
                SvLogger.Error("SaveDefenceBuildDeal Fail : CityID = {0}, BuildID = {1}, DefenceID = {2}, BuildNum = {3}, DoubleNum = {4}, Errcode = {5}, ErrMsg = {6}.",
                    city.CityID, defenceBuild.BuildID, defenceBuild.DefenceItem.DefenceID, defenceBuild.BuildNum, doubleNum, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }
        #endregion
    }
}
