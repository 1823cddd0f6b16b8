/*
 * Validates and launches a dispatch army from a city, and answers questions about march speed,
 * march cost and which armies stand at a city or field. ArmyDispatchDeal builds the army with
 * CreateGoWarArmy, which uses GetArmyGoWarSpeed, and that takes the lowest GetSoldierMarchSpeed
 * over the generals. It then reassigns soldiers to generals and deducts carried resources and the
 * march cost from CalcArmyGoWarResourceExpend. It may also consume a speed-up item, and finally
 * registers the army and queues database saves, whose completion OnSaveArmyDispatchFinish logs.
 * Every failure after the target check jumps to one label that restores gold, resources, held
 * soldier counts and general assignments from backup tables before dismissing the army. The
 * remaining methods filter the army lists kept for a map position by task and status.
 */
using System;
using System.Collections;
using ServerUtility;

namespace FengShenServer
{
	public partial class ArmyManager
    {
        /// <summary>
        /// ErrCode 0 means success; otherwise 201 is a repeated general, 202 too few held soldiers,
        /// 301 a gold or resource shortage, 401 an ID or registration failure, and bag-consume
        /// codes come back offset by 500. The army out value is assigned on every path, because it
        /// is created before any check.
        /// </summary>
        public ErrInfo ArmyDispatchDeal(
			PlayerCityInfo city, 
			MapPosInfo targetPos, 
			Hashtable generalLeadList, 
			Hashtable resourceTakeList, 
			TimeSpendInfo encampmentTimeSpend,
			bool speedUp,
			out ArmyInfo army)
		{
			ErrInfo errInfo = new ErrInfo();
			
			// Despite its name, this records every amount deducted per resource key, gold
			// included, so the failure path can add each one back; taking 100 gold and then paying
			// a 30-gold march cost leaves Gold -> 130.
			Hashtable costGoldList = new Hashtable();
			// Maps soldier ID to the city's held count before this call first changed it; only the
			// first sighting is stored, so a restore returns the original count.
			Hashtable holdSoldierBakList = new Hashtable();
			// Maps general Name to {general, previous soldier type, previous count}; it also
			// detects the same general name appearing twice in the lead list.
			Hashtable generalLeadBakList = new Hashtable();
			
			army = CreateGoWarArmy(city, targetPos, EnumArmyTask.Dispatch, generalLeadList, resourceTakeList, encampmentTimeSpend);
			
			// This check runs before any state is changed, so a failure here returns directly
			// without the restore block.
			errInfo = CheckArmyGoWarTarget(army, false);
			if (errInfo.ErrCode != 0)
			{
				return errInfo;
			}
			
			ArrayList saveHoldSoldier = new ArrayList();
			ArrayList saveGeneralList = new ArrayList();
			bool saveArmyLead = false;
			
			// The first pass marks each general as on the warpath and notes whether any general's
			// current troop type or count differs from what the army asks for; troops are
			// reshuffled and saved only in that case.
			if (army.GeneralLeadList != null)
			{
				foreach (ArmyGeneralLeadInfo generalLeadInfo in army.GeneralLeadList.Values)
				{
					if (generalLeadInfo.General.LeadSoldier != generalLeadInfo.ExpectLeadSoldier ||
					    generalLeadInfo.General.LeadSoldierNum != generalLeadInfo.Num)
					{
						saveArmyLead = true;
					}
					generalLeadInfo.General.State = EnumGeneralStatus.Warpath;
					
				}
				if (saveArmyLead)
				{
					// The second pass returns each general's current troops to the city's held
					// pool and clears the general's assignment. Returning all troops before any
					// are drawn lets one general take soldiers that another general has just
					// released.
					foreach (ArmyGeneralLeadInfo generalLeadInfo in army.GeneralLeadList.Values)
					{
						if (generalLeadInfo.General.LeadSoldier != null)
						{
							CitySoldierInfo holdSoldier = army.City.GetHoldedSoldier(generalLeadInfo.General.LeadSoldier.SoldierID);
							// A soldier type the city does not yet hold gets an empty pool entry,
							// so the returned troops have somewhere to go.
							if (holdSoldier == null)
							{
								holdSoldier = new CitySoldierInfo();
								holdSoldier.City = army.City;
								holdSoldier.SoldierItem = generalLeadInfo.General.LeadSoldier;
								holdSoldier.Num = 0;
								holdSoldier.InjuredNum = 0;
								holdSoldier.FleeNum = 0;
								
								army.City.AddHoldedSoldier(holdSoldier);
							}
							if (!holdSoldierBakList.Contains(holdSoldier.SoldierItem.SoldierID))
							{
								holdSoldierBakList.Add(holdSoldier.SoldierItem.SoldierID, holdSoldier.Num);
								saveHoldSoldier.Add(holdSoldier);
							}
							
							holdSoldier.Num += generalLeadInfo.General.LeadSoldierNum;
						}
						
						// A name that is already backed up means the lead list holds the same
						// general twice; the call fails with 201.
						if (generalLeadBakList.Contains(generalLeadInfo.General.Name))
						{
							errInfo.ErrCode = 201;
							errInfo.ErrMsg = string.Format(
								StringConfig.Instance.GetString("106"),
								generalLeadInfo.General.ShowName);
							
							goto Result;
						}
						generalLeadBakList.Add(generalLeadInfo.General.Name, new object[] {generalLeadInfo.General, generalLeadInfo.General.LeadSoldier, generalLeadInfo.General.LeadSoldierNum});
						saveGeneralList.Add(generalLeadInfo.General);
						
						generalLeadInfo.General.LeadSoldier = null;
						generalLeadInfo.General.LeadSoldierNum = 0;
					}
					// The third pass draws each general's expected count of the expected type from
					// the pool. With 500 held, a general wanting 300 leaves 200, and a second
					// general wanting 300 then fails with 202. ExpectLeadSoldier is read here
					// without a null check.
					foreach (ArmyGeneralLeadInfo generalLeadInfo in army.GeneralLeadList.Values)
					{
						CitySoldierInfo citySoldier = army.City.GetHoldedSoldier(generalLeadInfo.ExpectLeadSoldier.SoldierID);
						if (citySoldier == null)
						{
							citySoldier = new CitySoldierInfo();
							citySoldier.City = army.City;
							citySoldier.SoldierItem = generalLeadInfo.ExpectLeadSoldier;
							citySoldier.Num = 0;
							citySoldier.InjuredNum = 0;
							citySoldier.FleeNum = 0;
							
							army.City.AddHoldedSoldier(citySoldier);
						}
						if (!holdSoldierBakList.Contains(citySoldier.SoldierItem.SoldierID))
						{
							holdSoldierBakList.Add(citySoldier.SoldierItem.SoldierID, citySoldier.Num);
							saveHoldSoldier.Add(citySoldier);
						}
						
						if (citySoldier.Num >= generalLeadInfo.Num)
						{
							citySoldier.Num -= generalLeadInfo.Num;
							
							generalLeadInfo.General.LeadSoldier = generalLeadInfo.ExpectLeadSoldier;
							generalLeadInfo.General.LeadSoldierNum = generalLeadInfo.Num;
						}
						else
						{
							errInfo.ErrCode = 202;
							errInfo.ErrMsg = string.Format(
								StringConfig.Instance.GetString("104"),
								citySoldier.SoldierItem.Name);
							
							goto Result;
						}
					}
				}
			}
			
			// Carried resources are deducted one at a time. Gold lives directly on BaseInfo, and
			// other resources are looked up with GetResource. Each deduction is recorded before
			// the next entry, so a later shortage can undo the earlier ones. Entry values are cast
			// straight to int.
			foreach (DictionaryEntry entry in army.TakeResourceList)
			{
				EnumNamed resourceID = (EnumNamed)entry.Key;
				int resourceNum = (int)entry.Value;
				
				if (resourceID == EnumNamed.Gold)
				{
					if (city.BaseInfo.Gold < resourceNum)
					{
						errInfo.ErrCode = 301;
						errInfo.ErrMsg = StringConfig.Instance.GetString("101");
						
						goto Result;
					}
					army.City.BaseInfo.Gold -= resourceNum;
					
					// This adds to any gold already recorded, because the march cost below may
					// also be charged in gold.
					costGoldList[EnumNamed.Gold] = ServerUtility.HTBaseFunc.NullToInt(costGoldList[EnumNamed.Gold]) + resourceNum;
				}
				else
				{
					CityResourceInfo cityResource = army.City.BaseInfo.GetResource(resourceID);
					if (cityResource == null)
					{
						// A resource the city has no entry for is reported with its catalog name
						// from ResourceInfoManager.
						ResourceInfo tmpResource = ResourceInfoManager.Instance.GetResourceInfo(resourceID);

						errInfo.ErrCode = 301;
						errInfo.ErrMsg = string.Format(
							StringConfig.Instance.GetString("102"),
							tmpResource.ResourceName);
						
						goto Result;
					}
					if (cityResource.Num < resourceNum)
					{
						errInfo.ErrCode = 301;
						errInfo.ErrMsg = string.Format(
							StringConfig.Instance.GetString("102"),
							cityResource.ResourceItem.ResourceName);
						
						goto Result;
					}
					
					cityResource.Num -= resourceNum;
					
					costGoldList[resourceID] = ServerUtility.HTBaseFunc.NullToInt(costGoldList[resourceID]) + resourceNum;
				}
			}
			
			// This has to run after the reassignment, because CalcArmyGoWarResourceExpend reads
			// each general's LeadSoldier and LeadSoldierNum. The cost is charged in whichever
			// resource ConfigInfo.ArmyGoWarExpendResource names.
			int costGold = CalcArmyGoWarResourceExpend(army);
			if (ConfigInfo.Instance.ArmyGoWarExpendResource == (int)EnumNamed.Gold)
			{
				if (city.BaseInfo.Gold < costGold)
				{
					errInfo.ErrCode = 301;
					errInfo.ErrMsg = StringConfig.Instance.GetString("101");

					goto Result;
				}
				city.BaseInfo.Gold -= costGold;

				costGoldList[EnumNamed.Gold] = ServerUtility.HTBaseFunc.NullToInt(costGoldList[EnumNamed.Gold]) + costGold;
			}
			else
			{
				CityResourceInfo cityResource = city.BaseInfo.GetResource((EnumNamed)ConfigInfo.Instance.ArmyGoWarExpendResource);
				if (cityResource == null)
				{
					ResourceInfo tmpResource = ResourceInfoManager.Instance.GetResourceInfo(ConfigInfo.Instance.ArmyGoWarExpendResource);
					
					errInfo.ErrCode = 301;
					errInfo.ErrMsg = string.Format(
						StringConfig.Instance.GetString("102"),
						tmpResource.ResourceName);

					goto Result;
				}
				if (cityResource.Num < costGold)
				{
					errInfo.ErrCode = 301;
					errInfo.ErrMsg = string.Format(
						StringConfig.Instance.GetString("102"),
						cityResource.ResourceItem.ResourceName);

					goto Result;
				}
				cityResource.Num -= costGold;

				costGoldList[cityResource.ResourceItem.NamedID] = ServerUtility.HTBaseFunc.NullToInt(costGoldList[cityResource.ResourceItem.NamedID]) + costGold;
			}
			
			// Speed-up consumes goods from the player's bag. A failure adds 500 to the code and
			// wraps the goods name around the returned message.
			if (speedUp)
			{
				int speedUpGoodsID = 4933;
				GoodsInfo speedUpGoodsInfo = GoodsManager.Instance.GetGoods(speedUpGoodsID);
				int speedUpGoodsNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(speedUpGoodsInfo, 1);
				
				PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
				
				errInfo = player.AsyncConsumeBagGoods(speedUpGoodsID, speedUpGoodsNum, 0, "", true);
				if (errInfo.ErrCode != 0)
				{
					errInfo.ErrCode += 500;
					errInfo.ErrMsg = String.Format(StringConfig.Instance.GetString("128"), speedUpGoodsInfo.GoodsName) + errInfo.ErrMsg + ")";
					
					goto Result;
				}
				
				// Data1 is parsed as a whole-number percentage cut in travel time.
				int speedUpPercent = ServerUtility.HTBaseFunc.StringToInt32("0" + speedUpGoodsInfo.Data1);
				long goWarTime = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
				// This uses long integer arithmetic with truncation: 600000 ms at 20 percent loses
				// 120000, leaving 480000 ms. ArriveTime is then recomputed from the unchanged
				// TaskStartTime.
				goWarTime -= goWarTime * speedUpPercent / 100;
				
				army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(goWarTime);
				army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
				army.SpeedUp = true;
			}
			
			// An empty generated ID or an AddArmy that returns false fails with 401, and the
			// restore block then dismisses the army.
			army.ArmyID = GenArmyID(city.Emperor.UserID);
			if (army.ArmyID == "" || !AddArmy(army))
			{
				errInfo.ErrCode = 401;
				errInfo.ErrMsg = StringConfig.Instance.GetString("103");
				
				goto Result;
			}
			
			// saveParaList is passed to SaveArmyInfoAsyncDeal and, when troops were reshuffled,
			// gets the soldier adjustment item as well, so both go to the main database queue in
			// one Push.
			ArrayList saveParaList = new ArrayList();
			
			SaveArmyInfoAsyncDeal(saveParaList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyDispatchFinish), new object[] {army}, true);
			
			if (saveArmyLead)
			{
				// Only the held-soldier entries and generals touched in this call, collected in
				// saveHoldSoldier and saveGeneralList, are saved.
				DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(army.City, saveHoldSoldier, 
				                                                                                  saveGeneralList, new DbAccessItem.OnFinishAsync(OnSaveArmyDispatchFinish), new object[] {army}, true);
				saveParaList.Add(dbAccessItem);
			}
			
			DbAccessPool.MainDbAccess.Push(saveParaList);
			
			// The dispatch timer and the broadcast happen only after the army is registered and
			// its saves are queued.
			city.Emperor.AddArmyDispatchTimer(army, false);
			
			SendArmyInformation(army.TargetPos, army);
			
			return errInfo;
			
		// Shared failure path: it undoes deductions, soldier counts, general assignments and
		// general states in turn, then removes the army.
		Result:
			
			foreach (DictionaryEntry entry in costGoldList)
			{
				EnumNamed resourceID = (EnumNamed)entry.Key;
				int resourceNum = Convert.ToInt32(entry.Value);
				
				if (resourceID == EnumNamed.Gold)
				{
					city.BaseInfo.Gold += resourceNum;
				}
				else
				{
					// Each non-gold key was recorded only after GetResource returned an entry for
					// it.
					CityResourceInfo cityResource = city.BaseInfo.GetResource(resourceID);
					
					cityResource.Num += resourceNum;
				}
			}
			// Each touched soldier type goes back to its pre-call count. A pool entry created
			// during this call stays in the city with count 0.
			foreach (DictionaryEntry entry in holdSoldierBakList)
			{
				int soldierID = (int)entry.Key;
				int num = (int)entry.Value;
				
				CitySoldierInfo holdSoldier = army.City.GetHoldedSoldier(soldierID);
				
				holdSoldier.Num = num;
			}
			// Each general backed up in the second pass gets its previous troop type and count
			// back, which also covers assignments changed in the third pass.
			foreach (DictionaryEntry entry in generalLeadBakList)
			{
				string key = entry.Key.ToString();
				object[] objStr = (object[])entry.Value;
				GeneralInfo general = (GeneralInfo)objStr[0];
				SoldierInfo soldier = (SoldierInfo)objStr[1];
				int num = (int)objStr[2];
				
				general.LeadSoldier = soldier;
				general.LeadSoldierNum = num;
			}
			// This undoes the Warpath state set in the first pass, whether or not troops were
			// reshuffled.
			if (army.GeneralLeadList != null)
			{
				foreach (ArmyGeneralLeadInfo generalLeadInfo in army.GeneralLeadList.Values)
				{
					generalLeadInfo.General.State = EnumGeneralStatus.Idle;
				}
			}
			// Resetting the ID to -1 after KillTimer keeps a later cleanup from killing the same
			// timer again.
			if (army.TaskTimerID >= 0)
			{
				ServerUtility.SortedParamTimer.GetInstance().KillTimer(army.TaskTimerID);
				army.TaskTimerID = -1;					
			}
			
			DismissCityArmy(army);
			
			return errInfo;
		}
		
		/// <summary>
		/// Completion callback shared by both queued saves. It only logs a failed save and leaves
		/// the in-memory dispatch as it is.
		/// </summary>
		private void OnSaveArmyDispatchFinish(DbAccessItem dbAccessItem)
		{
			ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
			
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveArmyDispatch Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}."
				               					, army.ArmyID, army.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}
		
		/// <summary>
		/// Builds the army in memory only. ArmyID stays empty until ArmyDispatchDeal generates one,
		/// and the army starts at the city's position with status GoUpTo.
		/// </summary>
		private ArmyInfo CreateGoWarArmy(
			PlayerCityInfo city, 
			MapPosInfo targetPos, 
			EnumArmyTask task, 
			System.Collections.Hashtable generalLeadList, 
			System.Collections.Hashtable resourceTakeList, 
			TimeSpendInfo encampmentTimeSpend)
		{
			ArmyInfo army = new ArmyInfo();
			army.ArmyID = "";
			army.MapPos = city.Position;
			army.City = city;
			army.Task = task;
			army.Status = EnumArmyStatus.GoUpTo;
			
			army.TargetPos = targetPos;
			
			army.TaskStartTime = FengShenNetwork.Instance.GetTime(0);
			army.EncampmentTimeSpend = encampmentTimeSpend;
			
			army.GeneralLeadList = generalLeadList;
			army.TakeResourceList = resourceTakeList;
			
			// Speed is computed from each general's ExpectLeadSoldier rather than the troops
			// currently led, so the travel time reflects the army after reassignment.
			army.TaskTimeSpend = CalcArmyGoWarTimeSpend(city, targetPos, GetArmyGoWarSpeed(city, targetPos, generalLeadList), encampmentTimeSpend);
			army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
			
			army.WorkStartTime = Convert.ToDateTime("1900-01-01");
			army.WorkEndTime = Convert.ToDateTime("1900-01-01");
			
			army.FightResult = 0;
			
			return army;
		}
		
		//获得行军速度
        public int GetArmyGoWarSpeed(PlayerCityInfo city, MapPosInfo targetPos, Hashtable generalLeadList)
        {
            //计算行军速度(以最慢的武将为主)
            int armyGoWarSpeed = 0;
            // The result is the minimum speed over generals that have an expected soldier type and
            // a positive count: speeds 12, 8 and 10 give 8. A null list, or no qualifying general,
            // gives 0.
            if (generalLeadList != null)
            {
                bool targetIsSelfOrLeagueCity = false;

                //目标地是否为自己或联盟成员的城池
                MapFieldInfo field = MapManager.Instance.GetField(targetPos);
                EmperorInfo holdEmperor = field != null ? EmperorManager.Instance.GetEmperor(field.OwnerID) : null;
                // The target counts as friendly only when the field has a city owned by this
                // emperor or by another emperor in the same non-empty league.
                if (field != null && field.HasBuildCity && (field.OwnerID == city.Emperor.UserID || (field.OwnerID != city.Emperor.UserID && holdEmperor != null && holdEmperor.League == city.Emperor.League && city.Emperor.League != "")))
                {
                    targetIsSelfOrLeagueCity = true;
                }

                foreach (ArmyGeneralLeadInfo generalLead in generalLeadList.Values)
                {
                    if (generalLead.ExpectLeadSoldier != null && generalLead.Num > 0)
                    {
                        int soldierSpeed = GetSoldierMarchSpeed(city, generalLead.ExpectLeadSoldier, generalLead.General, targetIsSelfOrLeagueCity);
						// The == 0 test lets the first qualifying general seed the minimum.
						if (soldierSpeed < armyGoWarSpeed || armyGoWarSpeed == 0)
						{
							armyGoWarSpeed = soldierSpeed;
						}
                    }
                }
            }

            return armyGoWarSpeed;
        }

        //获得兵种的行军速度
        private int GetSoldierMarchSpeed(PlayerCityInfo city, SoldierInfo soldier, GeneralInfo general, bool targetIsSelfOrLeagueCity)
        {
            // Bonuses are applied in sequence, and most are percentages of the running value, so
            // their order changes the result. With base 10, a 20 percent tech bonus gives 12, and
            // king rank then doubles it to 24. The final value is truncated to int.
            double marchSpeed = soldier.Speed;

            //马科技
            if (city != null)
            {
                EmperorTechnologyInfo techHorse = city.Emperor.GetTechnology(EnumNamed.RackTech);
                if (techHorse != null)
                {
                    int techEffect = techHorse.GetAddNum(city, EnumNamed.None);
                    marchSpeed = marchSpeed + marchSpeed * techEffect / 100.0;
                }
            }

            //进厩(只有在自己或联盟成员的城池中进厩才有效)
            if (city != null && targetIsSelfOrLeagueCity)
            {
                // The Dak building bonus applies only when the target is friendly, as decided in
                // GetArmyGoWarSpeed.
                CityManageBuildInfo manageBuild = city.GetManageBuild(EnumNamed.Dak);
                if (manageBuild != null)
                {
                    ManageBuildLevelInfo manageBuildLevel = (ManageBuildLevelInfo)manageBuild.BuildItem.GetLevelInfo(manageBuild.Level);
                    if (manageBuildLevel != null)
                    {
                        marchSpeed = marchSpeed + marchSpeed * manageBuildLevel.SupperNumber / 100.0;
                    }
                }
            }

            //王帝的行军速度有2倍的增加
            if (city != null && city.Emperor != null && city.Emperor.OfficialPos != null)
            {
                if (city.Emperor.OfficialPos.Grade >= (int)EnumOfficialPos.KING)
                {
                    marchSpeed = marchSpeed * 2;
                }
            }

            if (general != null)
            {
                if (general.TransformWorkTimes == 2 && general.ProfessionType == (int)EnumProfessionType.StaffOfficial)
                {
                    // These general bonuses are based on the soldier's base Speed, not the running
                    // value; the skill rate is divided by 1000, not 100.
                    marchSpeed = marchSpeed + (soldier.Speed / 10);
                }
                marchSpeed = marchSpeed + soldier.Speed * general.AddRateSkill((int)EnumGeneralSkill.Raska) / 1000;
            }

            //战场 -> 行军加成
            if (city != null)
            {
                //战场
                marchSpeed = marchSpeed + (int)city.Emperor.GetCumulateEffect_BattleField((int)EnumEffectTarget.MarchSpeedAddPercent, marchSpeed);
            }

            //VIP 军队行军速度增加
            if (city != null && city.Emperor != null)
            {
                int vipRate = 0;
                // Two VIP effects are summed into one percentage that is applied once.
                vipRate = city.Emperor.GetCumulateEffect_VipAdd((int)EnumVipAddition.MarchSpeedAddPercent, 5);
                vipRate += city.Emperor.GetCumulateEffect_VipAdd((int)EnumVipAddition.AddAllEquipRate, 2);
                marchSpeed = marchSpeed + marchSpeed * vipRate / 100.0;
            }

            //宝石套装行军速度
            if (soldier.SoldierClass == EnumSoldierClass.Vehicle && general != null)
            {
                int effectValue = 0;
                int percent = 0;
                general.GetGemSuitEffectAdd((int)EnumGemEffect.AddMarchSpeedPercent, "", "", out effectValue, out percent);
                marchSpeed = marchSpeed + marchSpeed * effectValue / 100.0;
            }

            //宝石套装行军速度
            if (general != null)
            {
                int effectValue = 0;
                int percent = 0;
                general.GetGemSuitEffectAdd((int)EnumGemEffect.AddAllMarchSpeedPercent, "", "", out effectValue, out percent);
                marchSpeed = marchSpeed + marchSpeed * effectValue / 100.0;
            }

            //魔法 行军速度减少
            if (city != null && city.Emperor != null)
            {
                // The theurgy value here is used as a fraction, not a percentage: 0.1 removes a
                // tenth of the speed.
                marchSpeed = marchSpeed - marchSpeed * TheurgyManager.Instance.GetMarchTheurgyReduce(city.Emperor.UserID);
            }

            //坐骑 增加行军速度
            if (general != null)
            {
                if (general.EquipList != null)
                { 
                    double equipSpeed = 0;
                    // The horse bonus is a percentage of the current speed, and the gem horse
                    // effect adds a percentage of that bonus. At speed 20, a 10 percent horse
                    // gives 2, and a 50 percent gem adds 1, for 23.
                    foreach(GeneralEquipInfo  generalEquip in general.EquipList.Values)
                    {
                        if(generalEquip.EquipPos == (int)EnumBagType.Horse)
                        {
                            HorseInfo horseInfo = HorseManager.Instance.GetHorseInfo(generalEquip.GoodsID);
                            equipSpeed = marchSpeed * horseInfo.speedAdd / 100.0;
                            
                        }                            
                    }
                    int effectValue = 0;
                    int percent = 0;
                    general.GetGemSuitEffectAdd((int)EnumGemEffect.AddHorseSpeedPercent, "", "", out effectValue, out percent);
                    marchSpeed = marchSpeed+equipSpeed + equipSpeed* effectValue / 100.0;
                }
            }
            //神将之术 行军速度
            if (general != null)
            {
                // Here the theurgy effect is a percentage, and the reduction is truncated to int
                // before it is subtracted.
                marchSpeed = marchSpeed - (int)(marchSpeed * TheurgyManager.Instance.GetTheurgyEffect((int)EnumTheurgy.March, city.CityID) / 100.0);
            }

            return (int)marchSpeed;
        }
        
        //获得城池行军中的队伍列表
        public ArrayList GetGoWarArmyList(PlayerCityInfo city)
        {
            // Takes the armies attached to the city's own field whose task is Dispatch, Occupy or
            // Rob; their status is not checked.
            ArrayList armyList = new ArrayList();
            ArrayList tmpArmyList = GetArmyListBelongToField(city.Position);
            if (tmpArmyList != null)
            {
                foreach (ArmyInfo army in tmpArmyList)
                {
                    if (army.Task == EnumArmyTask.Dispatch || army.Task == EnumArmyTask.Occupy || army.Task == EnumArmyTask.Rob)
                    {
                        armyList.Add(army);
                    }
                }
            }

            return armyList;
        }
        
        private int CalcArmyGoWarResourceExpend(ArmyInfo army)
        {           
            double goWarExpend = 0.0;
            // The cost rate grows with Manhattan distance: 3 + 4 = 7 steps with an adjust value of
            // 10 gives 0.1 * 1.7 = 0.17. 200 soldiers with GoWarExpend 5 then cost 1000 * 0.17 =
            // 170.
            double disrate = 0.1*(1+(Math.Abs(army.MapPos.X - army.TargetPos.X) + Math.Abs(army.MapPos.Y - army.TargetPos.Y))/(ConfigInfo.Instance.ArmyGoWayExpendAdjust*1.00));
            if (army.GeneralLeadList != null)
            {
                foreach (ArmyGeneralLeadInfo generalLeadInfo in army.GeneralLeadList.Values)
                {
                    if (generalLeadInfo.General.LeadSoldier != null)
						goWarExpend += (generalLeadInfo.General.LeadSoldier.GoWarExpend * generalLeadInfo.General.LeadSoldierNum ) * disrate;
                }
            }
            // An army with no troops, or no cost, still pays 1; the result is truncated to int.
            if (goWarExpend <= 0)
                goWarExpend = 1;

            return (int)goWarExpend;
        }

        //获得城池所在位置的驻扎远征军队
        public ArrayList GetCityResidenceArmyList(PlayerCityInfo city, bool leagueArmy)
        {
        	// Expedition armies stationed at the city, with no revolting army excluded.
        	return GetCityResidenceArmyList(city, leagueArmy, null);
       	}
        
        //获得城池所在位置的驻扎反抗军队
        public ArrayList GetCityResidenceArmyList(PlayerCityInfo city, ArmyInfo revoltArmy)
        {
        	// Armies at the city that are hostile to the given revolting army, league armies not
        	// restricted.
        	return GetCityResidenceArmyList(city, false, revoltArmy);
       	}
       	
       	//获得城池所在位置的驻扎远征军队
        public ArrayList GetCityResidenceArmyList(PlayerCityInfo city, bool leagueArmy, ArmyInfo revoltArmy)
        {
            // Scans armies headed to the city's position. Armies owned by the revolting army's
            // emperor, or by anyone in the same league, are skipped.
            ArrayList armyList = new ArrayList();
            ArrayList gotoArmyList = GetArmyListGotoField(city.Position);
            if (gotoArmyList != null)
            {
                foreach (ArmyInfo army in gotoArmyList)
                {
                	if (revoltArmy != null
                        && revoltArmy.City != null 
                        && revoltArmy.City.Emperor != null
                        && army.City != null
                        && army.City.Emperor != null
                        && (revoltArmy.City.Emperor.UserID == army.City.Emperor.UserID || revoltArmy.City.Emperor.League == army.City.Emperor.League))
                	{
                		continue;
                	}
                	
                    if (army.Task == EnumArmyTask.Dispatch &&
                        (army.Status == EnumArmyStatus.Residence || army.Status == EnumArmyStatus.Fight))
                    {
                        // With leagueArmy set, only dispatch armies of other emperors in the city
                        // owner's non-empty league count, and only those for which
                        // IsHoldEnslave(city.Position) is false. Occupy armies are never included
                        // in that mode.
                        if (!leagueArmy || (leagueArmy && army.City !=null  && army.City.Emperor.League == city.Emperor.League  && city.Emperor.League != "" && army.City.Emperor.UserID != city.Emperor.UserID && !army.City.Emperor.IsHoldEnslave(city.Position)))
                        {
                            armyList.Add(army);
                        }
                    }
                    else if (army.Task == EnumArmyTask.Occupy && !leagueArmy)
                    {
                        if (army.Status == EnumArmyStatus.Residence)
                        {
                            armyList.Add(army);
                        }
                        else if (army.Status == EnumArmyStatus.Fight)
                        {
                            // A fighting occupy army counts only if its emperor owns the city or
                            // IsHoldEnslave holds for its position.
                            if (army.City.Emperor.IsHoldEnslave(city.Position) || army.City.Emperor.UserID == city.Emperor.UserID)
                                armyList.Add(army);
                        }
                    }
                }
            }
            return armyList;
        }
        
        //获得城池所在位置的驻扎军队
        public ArrayList GetCityResidenceArmyList(PlayerCityInfo city)
        {
        	// Every stationed or fighting dispatch army plus the qualifying occupy armies, with no
        	// league filter.
        	return GetCityResidenceArmyList(city, false);
        }                                                              

        //获取野地的驻扎军队/活动中的军队
        public ArrayList GetFieldResidenceArmyList(MapPosInfo fieldPos)
        {
            // Idle armies count in any status. Dispatch and Occupy armies count in the working
            // statuses listed below, and fighting occupy armies count only when their emperor
            // holds the field.
            ArrayList armyList = new ArrayList();
            ArrayList gotoArmyList = GetArmyListGotoField(fieldPos);
            if (gotoArmyList != null)
            {
                foreach (ArmyInfo army in gotoArmyList)
                {
                    if (army.Task == EnumArmyTask.Idle)
                    {
                        armyList.Add(army);
                    }
                    else if (army.Task == EnumArmyTask.Dispatch &&
                             (army.Status == EnumArmyStatus.Residence || army.Status == EnumArmyStatus.Gather || 
                              army.Status == EnumArmyStatus.Fight || army.Status == EnumArmyStatus.ExploreField ||
                              army.Status == EnumArmyStatus.LookForField || army.Status == EnumArmyStatus.CultivateField || army.Status == EnumArmyStatus.PayMoneyCultivateField))
                    {
                        armyList.Add(army);
                    }
                    else if (army.Task == EnumArmyTask.Occupy)
                    {
                        if (army.Status == EnumArmyStatus.Residence || army.Status == EnumArmyStatus.Gather ||
                            army.Status == EnumArmyStatus.ExploreField || army.Status == EnumArmyStatus.CultivateField || army.Status == EnumArmyStatus.PayMoneyCultivateField || army.Status == EnumArmyStatus.LookForField)
                        {
                            armyList.Add(army);
                        }
                        else if (army.Status == EnumArmyStatus.Fight)
                        {
                            if (army.City.Emperor.IsHoldField(fieldPos))
                                armyList.Add(army);
                        }
                    }
                }
            }
            return armyList;
        }
        
        //是否存在战斗
        public bool IsExistFight(MapPosInfo fieldPos)
        {
            // True as soon as any army headed to the position is fighting, whatever its task.
            ArrayList tmpArmyList = GetArmyListGotoField(fieldPos);
            if (tmpArmyList != null)
            {
                foreach (ArmyInfo army in tmpArmyList)
                {
                    if (army.Status == EnumArmyStatus.Fight)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
	}
}
