/*
 * Sends armies out of a player city in two ways: a transit that carries only resources, and a
 * translate that also moves soldiers under generals. Each deal method builds an ArmyInfo with its
 * travel time and checks the target. It then deducts the carried goods and a distance-based
 * expense from the city. On success it assigns an ID, registers the army, queues asynchronous
 * database saves, starts a timer and broadcasts the army. Every deduction is recorded as it
 * happens, so a later failure can return it and dismiss the army.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using ServerUtility;

namespace FengShenServer
{
	/// <summary>
	/// 部队管理类
	/// </summary>
	public partial class ArmyManager
	{
        /// <summary>
		/// 调动
		/// </summary>
		/// <param name="city">城市</param>
		/// <param name="targetPos">目标位置</param>
		/// <param name="resourceTakeList">需要消费的资源列表</param>
		/// <param name="encampmentTimeSpend">扎营时间</param>
		/// <param name="army">产生的部队</param>
		/// <returns>错误信息</returns>
		public ErrInfo ArmyTransitDeal(PlayerCityInfo city, MapPosInfo targetPos, Hashtable resourceTakeList, TimeSpendInfo encampmentTimeSpend, out ArmyInfo army)
		{
			// ErrCode 0 means success everywhere below, and each later step runs only while it is
			// still 0.
			ErrInfo errInfo = new ErrInfo();

			// Totals every amount taken from the city, keyed by resource ID, so the failure path
			// can return exactly that much. The key is shared when the carried load and the
			// expense use the same resource: carrying 100 gold with a 20-gold expense stores Gold
			// = 120.
			Hashtable returnResourceList = new Hashtable();

			// The army is built before any check, with its travel time already computed. Its
			// TakeResourceList is the caller's hashtable itself.
			army = this.CreateTransitArmy(city, targetPos, resourceTakeList, encampmentTimeSpend);

			// On a failed target check nothing has been deducted yet, so the method returns at
			// once. The out parameter still holds the unregistered army.
			errInfo = this.CheckArmyGoWarTarget(army, false);
			if (errInfo.ErrCode != 0)
			{
				return errInfo;
			}

			//资源是否足够处理，如果不够的话，那么直接给失败
			foreach (DictionaryEntry de in army.TakeResourceList)
			{
				// Keys must be boxed EnumNamed values and values boxed ints; any other type throws
				// InvalidCastException here.
				EnumNamed resourceID = (EnumNamed)de.Key;
				int resourceNum = (int)de.Value;

				// A negative amount would add to the city's stock, so it fails. Entries deducted
				// before the break stay in returnResourceList and are refunded below.
				if (resourceNum < 0)
				{
					errInfo.ErrCode = 301;
					errInfo.ErrMsg = StringConfig.Instance.GetString("101");
					break;
				}

				if (resourceID == EnumNamed.Gold)	//金钱
				{
                    // The check reads city but the deduction writes army.City; these are the same
                    // object because CreateTransitArmy sets army.City = city.
                    if ( city.BaseInfo.Gold < resourceNum )
					{
						errInfo.ErrCode = 301;
                        errInfo.ErrMsg = StringConfig.Instance.GetString("101");
						break;
					}
					
					army.City.BaseInfo.Gold -= resourceNum;
					returnResourceList[EnumNamed.Gold] = HTBaseFunc.NullToInt( returnResourceList[ EnumNamed.Gold ] ) + resourceNum;
				}
				else
				{
					// Non-gold resources live in per-resource records, and a null record means the
					// city has none of that type. The error text then takes the resource name from
					// the global resource table.
					CityResourceInfo cityResInfo = army.City.BaseInfo.GetResource(resourceID);
					if (cityResInfo == null)
					{
						errInfo.ErrCode = 301;
                        ResourceInfo resInfo = ResourceInfoManager.Instance.GetResourceInfo(resourceID);
                        errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("102"), resInfo.ResourceName);
						break;
					}
					else if (cityResInfo.Num < resourceNum)
					{
						errInfo.ErrCode = 301;
                        errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("102"), cityResInfo.ResourceItem.ResourceName);
						break;
					}
					
					cityResInfo.Num -= resourceNum;
					returnResourceList[resourceID] = HTBaseFunc.NullToInt( returnResourceList[ resourceID ] ) + resourceNum;
				}
			}

			//消费部队财政
			int resourceExpendNum = this.CalcArmyTransitResourceExpend(army.MapPos, army.TargetPos);
			// The expense depends only on the straight-line grid distance and is computed even
			// after an error, but it is charged only while ErrCode is 0. The configured
			// ArmyGoWarExpendResource decides whether gold or a named resource pays it.
			if (errInfo.ErrCode == 0 && ConfigInfo.Instance.ArmyGoWarExpendResource == (int)EnumNamed.Gold)	//消费货币
			{
				if (city.BaseInfo.Gold < resourceExpendNum)		//资源不足
				{
					errInfo.ErrCode = 301;
                    errInfo.ErrMsg = StringConfig.Instance.GetString("101");
				}
				else
				{
					city.BaseInfo.Gold -= resourceExpendNum;
					returnResourceList[EnumNamed.Gold] = HTBaseFunc.NullToInt( returnResourceList[ EnumNamed.Gold ] ) + resourceExpendNum;
				}
			}
			else if (errInfo.ErrCode == 0)	//消费资源
			{
				// The configured integer is cast to EnumNamed to look up the city's record for the
				// expense resource.
				CityResourceInfo cityResInfo = city.BaseInfo.GetResource((EnumNamed)ConfigInfo.Instance.ArmyGoWarExpendResource);
				if (cityResInfo == null)
				{
					errInfo.ErrCode = 301;
                    ResourceInfo resInfo = ResourceInfoManager.Instance.GetResourceInfo(ConfigInfo.Instance.ArmyGoWarExpendResource);
                    errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("102"), resInfo.ResourceName);
				}
				else if (cityResInfo.Num < resourceExpendNum)
				{
					errInfo.ErrCode = 301;
                    errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("102"), cityResInfo.ResourceItem.ResourceName);
				}
				else
				{
					cityResInfo.Num -= resourceExpendNum;
					// Keyed by the record's own NamedID, so the refund loop can look the same
					// record up again with GetResource.
					returnResourceList[cityResInfo.ResourceItem.NamedID] = HTBaseFunc.NullToInt( returnResourceList[ cityResInfo.ResourceItem.NamedID ] ) + resourceExpendNum;
				}
			}

			if (errInfo.ErrCode == 0)
			{
				// The ID is made only after every deduction has succeeded. An empty ID or a failed
				// AddArmy becomes error 401, which leads to the refund.
				army.ArmyID = this.GenArmyID(city.Emperor.UserID);
				if ( army.ArmyID == "" || !this.AddArmy(army) )
				{
                    errInfo.ErrCode = 401;
                    errInfo.ErrMsg = StringConfig.Instance.GetString("103");
				}
				else
				{
					ArrayList asyncDealList = new ArrayList();

					// The save is queued and pushed to the main database pool. Its callback only
					// logs failures, so a failed write does not undo the in-memory army or the
					// deductions.
					this.SaveArmyInfoAsyncDeal(asyncDealList, army, new DbAccessItem.OnFinishAsync(this.OnSaveArmyTransitFinish), new object[] { army }, true);

					DbAccessPool.MainDbAccess.Push(asyncDealList);

					// The timer and the broadcast come after registration, so they only run for an
					// army that has an ID.
					city.Emperor.AddArmyTransitTimer(army, false);
					this.SendArmyInformation(army.TargetPos, army);
				}
			}

			//如果有错误就把资源也要还回去
			if (errInfo.ErrCode != 0)
			{
				// Each recorded total is added back: gold to BaseInfo.Gold, anything else to the
				// record GetResource returns for that key.
				foreach (DictionaryEntry de in returnResourceList)
				{
					EnumNamed resourceID = (EnumNamed)de.Key;
					int resourceNum = Convert.ToInt32(de.Value);

					if (resourceID == EnumNamed.Gold)
					{
						city.BaseInfo.Gold += resourceNum;
					}
					else
					{
						CityResourceInfo cityResInfo = city.BaseInfo.GetResource(resourceID);
						cityResInfo.Num += resourceNum;
					}
				}
				// A non-negative TaskTimerID marks a scheduled timer. It is cancelled and reset to
				// -1 before the army is dismissed.
				if (army.TaskTimerID >= 0)
				{
					ServerUtility.SortedParamTimer.GetInstance().KillTimer(army.TaskTimerID);
					army.TaskTimerID = -1;
				}
				//解散部队
				this.DismissCityArmy(army);
			}

			return errInfo;
		}

		/// <summary>
		/// Runs when the queued save finishes. FinishParams[0] is the army passed in the object
		/// array at queue time.
		/// </summary>
		private void OnSaveArmyTransitFinish(DbAccessItem dbAccessItem)
		{
			ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];

			//记录日志
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveArmyTransit Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.", army.ArmyID, army.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		//创建一个调动部队
		private ArmyInfo CreateTransitArmy(PlayerCityInfo city, MapPosInfo targetPos, Hashtable resourceTakeList, TimeSpendInfo encampmentTimeSpend)
		{
			// Starts at the city's position with status GoUpTo and an empty general list. The base
			// time comes from the transit speed, then the league and strongpoint reductions below
			// shorten it.
			ArmyInfo army = new ArmyInfo();
			army.ArmyID = "";
			army.MapPos = city.Position;
			army.City = city;
			army.Task = EnumArmyTask.Transit;
			army.Status = EnumArmyStatus.GoUpTo;
			army.TargetPos = targetPos;
			// GetTime(0) supplies the start time, and ArriveTime is computed from it.
			army.TaskStartTime = FengShenNetwork.Instance.GetTime(0);
			army.EncampmentTimeSpend = encampmentTimeSpend;
			army.GeneralLeadList = new Hashtable();
			army.TakeResourceList = resourceTakeList;

			//计算时间
			int speed = this.GetTransitSpeed(city);
			army.TaskTimeSpend = this.CalcArmyGoWarTimeSpend(city, targetPos, speed, encampmentTimeSpend);
			// This arrival time is provisional; it is recomputed at the end from the reduced
			// TaskTimeSpend.
			army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

			army.WorkStartTime = Convert.ToDateTime( "1900-01-01" );
			army.WorkEndTime = Convert.ToDateTime( "1900-01-01" );

			army.FightResult = 0;
			
            //同盟加成，所在势力在目标势力相同的同盟，缩短行军时间
            MapFieldInfo targetField;
            // The league reduction applies only if the target field holds a city owned by another
            // user in the same league, and the emperor's league level is at least 4.
            if (city != null && city.Emperor != null)
            {
                targetField = MapManager.Instance.GetField(targetPos);
                if (targetField != null && targetField.HasBuildCity)
                {
                    if (city.Emperor.UserID != targetField.OwnerID)
                    {
                        if (city.Emperor.League == targetField.League)
                        {
                            if (city.Emperor.GetLeaguelevel() >= 4)
                            {
                                Int64 buffTime = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
                                // The factor subtracts a quarter of the league buff rate and the
                                // district theurgy bonus. Example: 3,600,000 ms, buff rate 0.4,
                                // district 0.1: 1 − 0.1 − 0.1 = 0.8, giving 2,880,000 ms. A result
                                // below zero is clamped to 0.
                                buffTime = (int)(buffTime * (1 - 0.25 * city.Emperor.GetEmperorLeagueBuffRate() - TheurgyManager.Instance.DistrictAdd(city.CityID, (int)THEURGY_TYPE.DEC_ATTACK_CITY_TIME)));
                                if(buffTime < 0)
                                {
                                    buffTime = 0;
                                }
                                army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(buffTime);
                            }

                        }
                    }
                }
            }

            //据点加成，缩短15%行军时间
			if (city != null && city.Emperor != null)
			{
				Int64 buffTime = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
				// Any strongpoint count of 1 or more cuts the time by 15% once. Example: 2,880,000
				// ms becomes 2,448,000 ms. Without a strongpoint the time is only converted and
				// stored back.
				if (city.GetStrongPointCnt() >= 1)
				{
					buffTime = (int)(buffTime * 0.85);
				}
				if (buffTime < 0)
				{
					buffTime = 0;
				}
				army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(buffTime);
			}
			// ArriveTime is now based on the time after both reductions.
			army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
				return army;
		}

        /// <summary>
        /// 取得调动军队行军速度
        /// </summary>
        /// <param name="city"></param>
        /// <returns></returns>
        public int GetTransitSpeed(PlayerCityInfo city)
        {
            // The configured base speed gets the technology percentage, then the building
            // percentage on the already raised value, both in integer arithmetic. A grade of 8 or
            // more doubles it. Example: 100, tech 20 → 120, building 10 → 132, grade 8 → 264.
            int speed = ConfigInfo.Instance.ArmyTransitSpeed;
            int num = 0; 
            
            //科技加成
            EmperorTechnologyInfo emperorTech = city.Emperor.GetTechnology(EnumNamed.ReinTech);
            if ( emperorTech != null )
            {
                num = emperorTech.GetAddNum(city, EnumNamed.None);
                speed += speed * num / 100;
            }
            //内政官职相关
            CityManageBuildInfo manageBuild = city.GetManageBuild(EnumNamed.Dak);
            if ( manageBuild != null && manageBuild.BuildItem != null )
            {
                // The building's level entry supplies SupperNumber, its percentage bonus. A
                // missing entry adds nothing.
                ManageBuildLevelInfo mrleveldInfo = (ManageBuildLevelInfo)manageBuild.BuildItem.GetLevelInfo(manageBuild.Level);
                if ( mrleveldInfo != null )
                {
                    num = mrleveldInfo.SupperNumber;
                    speed += speed * num / 100;
                }
            }

            if ( city.Emperor.OfficialPos.Grade >= 8 )
            {
                speed *= 2;
            }
            return speed;
        }

		/// <summary>
		/// 取得指定地点军队
		/// </summary>
		/// <param name="city">城市</param>
		/// <returns>军队列表</returns>
		public ArrayList GetTransitArmyList(PlayerCityInfo city)
		{
			ArrayList armyList = new ArrayList();

			// Filters the armies at the city's own field down to the transit ones. It returns an
			// empty list, not null, when there are none.
			ArrayList armyList2 = this.GetArmyListBelongToField(city.Position);
			if (armyList2 != null)
			{
				foreach (ArmyInfo army in armyList2)
				{
					if (army.Task == EnumArmyTask.Transit)
						armyList.Add(army);
				}
			}

			return armyList;
		}

		private int CalcArmyTransitResourceExpend_old(TimeSpendInfo timeSpend)
		{
			//这里的军费是按1点军队每小时指定的值来计算的，如果移动时间小于1小时部队还是会消费对应的军队
			Int64 ms = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(timeSpend);
			int resNum = (int)(ConfigInfo.Instance.ArmyTransitResourceExpend * ms / 3600000);
            if (resNum <= 0)
                resNum = 1;
			return resNum;
		}
        private int CalcArmyTransitResourceExpend(MapPosInfo startPos, MapPosInfo endPos)
        {
            // Expense = rate × 0.1 × (1 + Manhattan distance / adjust), truncated, with a minimum
            // of 1. Example: rate 100, distance 3 + 4 = 7, adjust 10: 10 × 1.7 = 17.
            double num = ConfigInfo.Instance.ArmyTransitResourceExpend * 0.1 * (1 + (Math.Abs(startPos.X - endPos.X)+Math.Abs(startPos.Y - endPos.Y)) / ( ConfigInfo.Instance.ArmyGoWayExpendAdjust * 1.0 ));
            if ( num <= 0 )
                num =1 ;
            return (int)num;
        }

        /// <summary>
        /// 调遣
        /// </summary>
        /// <param name="city">城市</param>
        /// <param name="targetPos">目标位置</param>
        /// <param name="generalLeadList">出征将领列表</param>
        /// <param name="resourceTakeList">需要消费的资源列表</param>
        /// <param name="encampmentTimeSpend">扎营时间</param>
        /// <param name="speedUp">是否加速移动</param>
        /// <param name="army">产生的部队</param>
        /// <returns>错误信息</returns>
		public ErrInfo ArmyTranslateDeal(PlayerCityInfo city, MapPosInfo targetPos, Hashtable generalLeadList, Hashtable resourceTakeList, TimeSpendInfo encampmentTimeSpend, bool speedUp, out ArmyInfo army)
		{
			// Works like ArmyTransitDeal, but it first deducts the soldiers of each general lead
			// and can spend a speed-up item. It also saves the soldier changes with the army.
			ErrInfo errInfo = new ErrInfo();

			Hashtable returnResourceList = new Hashtable();
			// Maps each soldier ID to the city's count before deduction. The refund restores that
			// count by assignment, and a repeated soldier type in another lead is rejected as
			// error 202.
			Hashtable removeSoldierList = new Hashtable();

            army = this.CreateTranslateArmy(city, targetPos, generalLeadList, resourceTakeList, encampmentTimeSpend);
            
            errInfo = CheckArmyGoWarTarget(army, false);
			if ( errInfo.ErrCode != 0 )
			{
				return errInfo;
			}

			// Holds the soldier records changed here; they go into the soldier-adjust database
			// item on success.
			ArrayList removeSoldierItemList = new ArrayList();

			//士兵是否足够处理，如果不够的话，那么直接给失败
			if (army.GeneralLeadList != null)
			{
				foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
				{
					CitySoldierInfo citySoldier = army.City.GetHoldedSoldier(generalLead.ExpectLeadSoldier.SoldierID);
					// Error 201 covers a soldier type the city lacks, a negative count, or too few
					// soldiers. The message uses the city's soldier name if the record exists,
					// else the expected soldier's name.
					if (citySoldier == null || generalLead.Num < 0 || citySoldier.Num < generalLead.Num)
					{
						errInfo.ErrCode = 201;
                        errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("104"), citySoldier != null ? citySoldier.SoldierItem.Name : generalLead.ExpectLeadSoldier.Name);
						break;
					}
					else if (removeSoldierList.Contains(citySoldier.SoldierItem.SoldierID))
					{
						errInfo.ErrCode = 202;
						errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("105"), citySoldier.SoldierItem.Name);
						break;
					}

					// The pre-deduction count is saved before subtracting. Example: the city holds
					// 500 and the lead takes 200, so 500 is stored and Num becomes 300; a failure
					// sets it back to 500.
					removeSoldierList.Add(citySoldier.SoldierItem.SoldierID, citySoldier.Num);
					removeSoldierItemList.Add(citySoldier);
					citySoldier.Num -= generalLead.Num;
				}
			}

			//资源是否足够处理，如果不够的话，那么直接给失败
			foreach (DictionaryEntry de in army.TakeResourceList)
			{
				// Stops the resource step after a soldier error. Soldiers already deducted are
				// restored in the failure path.
				if (errInfo.ErrCode != 0)
					break;

				if ((int)de.Value < 0)
				{
					errInfo.ErrCode = 301;
					errInfo.ErrMsg = StringConfig.Instance.GetString("101");
					break;
				}

				EnumNamed resourceID = (EnumNamed)de.Key;
				int resourceNum = (int)de.Value;

				if (resourceID == EnumNamed.Gold)	//金钱
				{
					if (city.BaseInfo.Gold < resourceNum)
					{
						errInfo.ErrCode = 301;
                        errInfo.ErrMsg = StringConfig.Instance.GetString("101");
						break;
					}

					army.City.BaseInfo.Gold -= resourceNum;
					returnResourceList[EnumNamed.Gold] = HTBaseFunc.NullToInt( returnResourceList[ EnumNamed.Gold ] ) + resourceNum;
				}
				else
				{
					CityResourceInfo cityResInfo = army.City.BaseInfo.GetResource(resourceID);
					if (cityResInfo == null)
					{
						errInfo.ErrCode = 301;
                        ResourceInfo resInfo = ResourceInfoManager.Instance.GetResourceInfo(resourceID);
                        errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("102"), resInfo.ResourceName);
						break;
					}
					else if (cityResInfo.Num < resourceNum)
					{
						errInfo.ErrCode = 301;
                        errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("102"), cityResInfo.ResourceItem.ResourceName);
						break;
					}

					cityResInfo.Num -= resourceNum;
					returnResourceList[resourceID] = HTBaseFunc.NullToInt( returnResourceList[ resourceID ] ) + resourceNum;
				}
			}

			//消费部队财政
			int resourceExpendNum = this.CalcArmyTranslateResourceExpend(army);
			// The expense scales with the soldiers' GoWarExpend and the distance, and is paid the
			// same way as in the transit path.
			if (errInfo.ErrCode == 0 && ConfigInfo.Instance.ArmyGoWarExpendResource == (int)EnumNamed.Gold)	//消费货币
			{
				if (city.BaseInfo.Gold < resourceExpendNum)		//资源不足
				{
					errInfo.ErrCode = 301;
                    errInfo.ErrMsg = StringConfig.Instance.GetString("101");
				}
				else
				{
					city.BaseInfo.Gold -= resourceExpendNum;
					returnResourceList[EnumNamed.Gold] = HTBaseFunc.NullToInt( returnResourceList[ EnumNamed.Gold ] ) + resourceExpendNum;
				}
			}
			else if (errInfo.ErrCode == 0)	//消费资源
			{
				CityResourceInfo cityResInfo = city.BaseInfo.GetResource((EnumNamed)ConfigInfo.Instance.ArmyGoWarExpendResource);
				if (cityResInfo == null)
				{
					errInfo.ErrCode = 301;
                    ResourceInfo resInfo = ResourceInfoManager.Instance.GetResourceInfo(ConfigInfo.Instance.ArmyGoWarExpendResource);
                    errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("102"), resInfo.ResourceName);
				}
				else if (cityResInfo.Num < resourceExpendNum)
				{
					errInfo.ErrCode = 301;
                    errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("102"), cityResInfo.ResourceItem.ResourceName);
				}
				else
				{
					cityResInfo.Num -= resourceExpendNum;
					returnResourceList[cityResInfo.ResourceItem.NamedID] = HTBaseFunc.NullToInt( returnResourceList[ cityResInfo.ResourceItem.NamedID ] ) + resourceExpendNum;
				}
			}

			//加速消耗（消耗加速药品）
			if (speedUp && errInfo.ErrCode == 0)
			{
                // The item ID is fixed here. The required count comes from GoodsMaintenanceInfo,
                // and the player's bag is charged through AsyncConsumeBagGoods, whose result
                // replaces errInfo.
                int goodsID = 4933;
                GoodsInfo goods = GoodsManager.Instance.GetGoods(goodsID);
                int needNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, 1);
                PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);

                errInfo = player.AsyncConsumeBagGoods(goodsID, needNum, 0, "", true);
                if (errInfo.ErrCode != 0)
                {
                    // Bag errors are shifted by 500 to keep them apart from this method's own
                    // codes. The message wraps the goods name and the inner message, closed with a
                    // parenthesis.
                    errInfo.ErrCode += 500;
                    errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("128"), goods.GoodsName) + errInfo.ErrMsg + ")";
                }
                else
                {
                    // Data1 holds the percentage to cut from the travel time. Example: 20 turns
                    // 3,600,000 ms into 3,600,000 − 720,000 = 2,880,000 ms.
                    int pointNum = HTBaseFunc.StringToInt32("0"+goods.Data1);
                    //调整时间
                    Int64 msecond = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
                    msecond -= msecond * pointNum / 100;
                    army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(msecond);
                    // ArriveTime has to follow the shortened time, since it was fixed when the
                    // army was created.
                    army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

                    army.SpeedUp = true;
                }
            }

			if (errInfo.ErrCode == 0)
			{
				army.ArmyID = this.GenArmyID(city.Emperor.UserID);
				if ( army.ArmyID == "" || !this.AddArmy(army) )
				{
                    errInfo.ErrCode = 401;
                    errInfo.ErrMsg = StringConfig.Instance.GetString("103");
				}
				else
				{
					ArrayList asyncDealList = new ArrayList();

					this.SaveArmyInfoAsyncDeal(asyncDealList, army, new DbAccessItem.OnFinishAsync(this.OnSaveArmyTranslateFinish), new object[] { army }, true);

					// A second item saves the reduced soldier records, with an empty added list,
					// and shares the army's callback. Both items are pushed together in one batch.
					DbAccessItem subDbAccess = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(army.City, removeSoldierItemList, new ArrayList(), new DbAccessItem.OnFinishAsync(this.OnSaveArmyTranslateFinish), new object[] { army }, true);
					asyncDealList.Add(subDbAccess);

					DbAccessPool.MainDbAccess.Push(asyncDealList);

					city.Emperor.AddArmyTranslateTimer(army, false);
					this.SendArmyInformation(army.TargetPos, army);
				}
			}

			//如果有错误就把资源也要还回去
			if (errInfo.ErrCode != 0)
			{
				foreach (DictionaryEntry de in returnResourceList)
				{
					EnumNamed resourceID = (EnumNamed)de.Key;
					int resourceNum = Convert.ToInt32(de.Value);

					if (resourceID == EnumNamed.Gold)
					{
						city.BaseInfo.Gold += resourceNum;
					}
					else
					{
						CityResourceInfo cityResInfo = city.BaseInfo.GetResource(resourceID);
						cityResInfo.Num += resourceNum;
					}
				}

				// Soldier counts go back by assigning the saved original value, not by adding, so
				// a lead that failed partway leaves no change behind.
				foreach (DictionaryEntry de in removeSoldierList)
				{
					int soldierID = (int)de.Key;
					int soldierNum = (int)de.Value;
					CitySoldierInfo citySoldier = army.City.GetHoldedSoldier(soldierID);
					citySoldier.Num = soldierNum;
				}
				if (army.TaskTimerID >= 0)
				{
					ServerUtility.SortedParamTimer.GetInstance().KillTimer(army.TaskTimerID);
					army.TaskTimerID = -1;
				}
				//解散部队
				this.DismissCityArmy(army);
			}

			return errInfo;
		}

		/// <summary>
		/// Runs for each of the two queued items and logs only a non-zero result code.
		/// </summary>
		private void OnSaveArmyTranslateFinish(DbAccessItem dbAccessItem)
		{
			ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];

			//记录日志
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveArmyTranslate Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.", army.ArmyID, army.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		//创建一个调遣部队
        private ArmyInfo CreateTranslateArmy(PlayerCityInfo city, MapPosInfo targetPos, Hashtable generalLeadList, Hashtable resourceTakeList, TimeSpendInfo encampmentTimeSpend)
		{
			// Unlike the transit army, it keeps the given general leads and applies no league or
			// strongpoint reduction. Its speed is that of the slowest lead.
			ArmyInfo army = new ArmyInfo();
			army.ArmyID = "";
			army.MapPos = city.Position;
			army.City = city;
			army.Task = EnumArmyTask.Translate;
			army.Status = EnumArmyStatus.GoUpTo;
			army.TargetPos = targetPos;
			army.TaskStartTime = FengShenNetwork.Instance.GetTime(0);
			army.EncampmentTimeSpend = encampmentTimeSpend;
			army.GeneralLeadList = generalLeadList;
			army.TakeResourceList = resourceTakeList;

			//计算时间
			int speed = this.GetArmyTranslateSpeed(city, targetPos, generalLeadList);
			army.TaskTimeSpend = this.CalcArmyGoWarTimeSpend(city, targetPos,speed, encampmentTimeSpend);
			army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);

			army.WorkStartTime = Convert.ToDateTime( "1900-01-01" );
			army.WorkEndTime = Convert.ToDateTime( "1900-01-01" );

			army.FightResult = 0;

			return army;
		}

		/// <summary>
		/// 取得部队调动行军速度
		/// </summary>
		/// <param name="city">城市</param>
		/// <param name="generalLeadList">统领部队列表</param>
		/// <returns>行军速度</returns>
		public int GetArmyTranslateSpeed(PlayerCityInfo city, MapPosInfo targetPos, Hashtable generalLeadList)
		{
			// Returns the lowest march speed among leads that have a soldier type and a positive
			// count, and 0 if there are none or the list is null. Example: leads at 30, 20 and 25
			// give 20.
			int speed=0;

			if (generalLeadList != null)
			{
				bool b = false;//是否是同盟地区
				MapFieldInfo targetField;
				EmperorInfo targetEmperor;

				targetField = MapManager.Instance.GetField(targetPos);
				targetEmperor = targetField == null ? null : EmperorManager.Instance.GetEmperor(targetField.OwnerID);
				// The flag passed on is true when the target field holds a city owned by this
				// player, or by another emperor in the same non-empty league.
				if (targetField != null && targetField.HasBuildCity && (targetField.OwnerID == city.Emperor.UserID  ||
					(targetField.OwnerID != city.Emperor.UserID && targetEmperor != null && 
					targetEmperor.League == city.Emperor.League && city.Emperor.League != ""))) 
					b = true;

				int speed2;
				foreach (ArmyGeneralLeadInfo generalLead in generalLeadList.Values)
				{
					if (generalLead.ExpectLeadSoldier != null && generalLead.Num > 0)
					{
						speed2 = this.GetSoldierMarchSpeed(city, generalLead.ExpectLeadSoldier, generalLead.General, b);
						// A speed of 0 means no lead has been taken yet, so the first valid lead
						// sets the starting minimum.
						if (speed2 < speed || speed == 0)
							speed = speed2;
					}
				}
			}

			return speed;
		}

		/// <summary>
		/// 取得调动军队
		/// </summary>
		/// <param name="city">城市</param>
		/// <returns>军队列表</returns>
		public ArrayList GetTranslateArmyList(PlayerCityInfo city)
		{
			ArrayList armyList = new ArrayList();

			// Same filter as GetTransitArmyList, but it keeps the translate armies.
			ArrayList armyList2 = this.GetArmyListBelongToField(city.Position);
			if (armyList2 != null)
			{
				foreach (ArmyInfo army in armyList2)
				{
					if (army.Task == EnumArmyTask.Translate)
						armyList.Add(army);
				}
			}

			return armyList;
		}

		private int CalcArmyTranslateResourceExpend_old(ArmyInfo army)
		{
			//这里的军费是按1点军队每小时指定的值来计算的，如果移动时间小于1小时部队还是会消费对应的军队
			Int64 ms = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
			double resNum = 0;
			if (army.GeneralLeadList != null)
			{
				foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
				{
					if (generalLead.ExpectLeadSoldier != null)
						resNum += (generalLead.ExpectLeadSoldier.GoWarExpend * generalLead.Num * ms) / 3600000.0;
				}
			}
            if (resNum <= 0)
                resNum = 1;
            return (int)resNum;
		}

        private int CalcArmyTranslateResourceExpend(ArmyInfo army)
        {
            double resNum = 0;
            // Distance factor = 0.1 × (1 + Manhattan distance / adjust). Each lead adds
            // GoWarExpend × Num × factor, the total is truncated, and the minimum is 1. Example:
            // expend 2, 100 soldiers, distance 10, adjust 10: factor 0.2, expense 40.
            double num = 0.1 * (1 + (Math.Abs(army.MapPos.X - army.TargetPos.X) + Math.Abs(army.MapPos.Y - army.TargetPos.Y)) / (ConfigInfo.Instance.ArmyGoWayExpendAdjust * 1.0));
            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
                {
                    if (generalLead.ExpectLeadSoldier != null)
                        resNum += generalLead.ExpectLeadSoldier.GoWarExpend * generalLead.Num * num;
                }
            }
            if (resNum <= 0)
                resNum = 1;
            return (int)resNum;
        }
	}
}
