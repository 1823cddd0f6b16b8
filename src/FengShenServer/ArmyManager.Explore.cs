/*
 * Manages army dispatch and field exploration: sending an army home, launching an exploring army,
 * and starting or cancelling an exploration on a held field. Each dispatch method changes
 * in-memory city, general and army state first, then queues its database writes on
 * DbAccessPool.MainDbAccess, then registers a timer on the emperor. The explore launch draws
 * soldiers from the city's held pool, charges a resource and may consume a speed-up item. It
 * snapshots every value it changes so that a failure at any step can restore the city, the
 * generals and the soldier counts and dismiss the army. Field exploration keeps its work window on
 * each resident army; cancelling turns elapsed whole hours into general experience, files a report
 * and resets the stored field and army status.
 */
using System;
using System.Collections;
using System.Diagnostics;
using FengShenServer;
using FengShenServer.Game;
using ServerUtility;

namespace FengShenServer
{
	/// <summary>
	/// ArmyManager 的摘要说明。
	/// </summary>
	public partial class ArmyManager
	{
		/// <summary>
		/// Finish callback for an asynchronous army save; FinishParams[0] must be the ArmyInfo. A
		/// failed write is only logged, and in-memory state is left as it is.
		/// </summary>
		private void OnSaveArmyRevoltFinish(DbAccessItem dbAccessItem)
		{
			ArmyInfo armyInfo = (ArmyInfo)dbAccessItem.FinishParams[0];
			if (dbAccessItem.Result.ErrCode != 0)
				SvLogger.Error("SaveArmyRevolt Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.",
					armyInfo.ArmyID, armyInfo.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
		}

		/// <summary>
		/// Turns an army around toward home; city is an optional second party whose emperor is also
		/// notified, and null skips that notice. The method never sets an error itself and returns
		/// a fresh ErrInfo.
		/// </summary>
		public ErrInfo ArmyRepatriateDeal(PlayerCityInfo city, ArmyInfo army)
		{
			ErrInfo errInfo = new ErrInfo();
			if (army.GeneralLeadList != null)
				foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
				{
					// Generals stay on the warpath while returning, so they are not free for other
					// orders until the army gets back.
					generalLead.General.State = EnumGeneralStatus.Warpath;
				}
			army.Status = EnumArmyStatus.Return;
			// Travel time is measured from the army's home city to its current TargetPos at the
			// speed its generals allow; TaskTimeSpend must be set before ArriveTime, which is
			// derived from it.
			army.TaskStartTime = FengShenNetwork.Instance.GetTime();
			army.TaskTimeSpend = Instance.CalcArmyGoWarTimeSpend(army, Instance.GetArmyGoWarSpeed(army.City, army.TargetPos, army.GeneralLeadList));
			army.ArriveTime = army.TaskStartTime.AddMilliseconds(TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend));

			ArrayList opItemList = new ArrayList();
			// The save is queued into opItemList and only sent by Push, so the database write
			// happens after the in-memory update above.
			SaveArmyInfoAsyncDeal(opItemList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyRepatriateFinish), new object[] { army }, true);
			DbAccessPool.MainDbAccess.Push(opItemList);
			// The return timer is registered after the save is queued.
			army.City.Emperor.AddArmyReturnTimer(army, false);

			Instance.SendArmyInformation(army.City.Emperor, army);
			// The owner is always notified; the other city's emperor is notified only when one is
			// given.
			if (city != null) Instance.SendArmyInformation(city.Emperor, army);
			return errInfo;
		}

		/// <summary>
		/// Finish callback for the repatriation save; it expects the ArmyInfo in FinishParams[0]
		/// and only logs failures.
		/// </summary>
		private void OnSaveArmyRepatriateFinish(DbAccessItem dbAccessItem)
		{
			ArmyInfo armyInfo = (ArmyInfo)dbAccessItem.FinishParams[0];
			if (dbAccessItem.Result.ErrCode != 0)
				SvLogger.Error("SaveArmyRepatriate Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.",
					armyInfo.ArmyID, armyInfo.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
		}

		/// <summary>
		/// 添加一个探索大军的详细处理（资源与消耗，检查，数据库存储，创建等）
		/// </summary>
		/// <param name="army">将要创建的大军的数据结构的对象引用</param>
		/// <param name="elfland">将被探索的秘境</param>
		/// <param name="generalLeadList">统帅列表</param>
		/// <param name="encampmentTimeSpend">大军在目标地的驻扎时间</param>
		/// <param name="speedUp">是否使用加速道具缩短行军时间</param>
		public ErrInfo ArmyExploreDeal(PlayerCityInfo city, ElflandInfo elfland, Hashtable generalLeadList, TimeSpendInfo encampmentTimeSpend, bool speedUp, out ArmyInfo army)
		{
			// The three tables below are the undo log read by the rollback block at the end.
			// incResList maps a resource to the amount deducted. incSoldierList maps a SoldierID
			// to the pool count before its first change. addGeneralList maps a general's Name to
			// {general, old LeadSoldier, old LeadSoldierNum}.
			ErrInfo errInfo = new ErrInfo();
			Hashtable incResList = new Hashtable();
			Hashtable incSoldierList = new Hashtable();
			Hashtable addGeneralList = new Hashtable();

			army = CreateGoWarArmy(city, elfland.MapPos, EnumArmyTask.Explore, generalLeadList, new Hashtable(), encampmentTimeSpend);
			// 赶路检查
			errInfo = CheckArmyGoWarTarget(army, false);
			// The target check runs before this method changes any soldier, resource or general,
			// so an early return here has nothing of its own to undo.
			if (errInfo.ErrCode != 0) return errInfo;

			ArrayList changedHoldedSoldierList = new ArrayList();
			ArrayList changedGeneralList = new ArrayList();
			bool mustAdjSoldier = false;
			if (army.GeneralLeadList != null)
			{
				// First pass: every general is put on the warpath, and one mismatch is enough to
				// force re-equipping every general. A mismatch is a different troop object or a
				// different count; e.g. leading 80 archers when the army expects 100 archers sets
				// the flag.
				foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
				{
					if (!object.ReferenceEquals(generalLead.General.LeadSoldier, generalLead.ExpectLeadSoldier) ||
						generalLead.General.LeadSoldierNum != generalLead.Num)
						mustAdjSoldier = true;
					generalLead.General.State = EnumGeneralStatus.Warpath;
				}
				if (mustAdjSoldier)
				{
					// Release pass: every general hands its current troops back to the city pool
					// before any are drawn, so troops freed by one general can be given to another
					// in the draw pass.
					foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
					{
						if (generalLead.General.LeadSoldier != null)
						{
							CitySoldierInfo citySoldier = army.City.GetHoldedSoldier(generalLead.General.LeadSoldier.SoldierID);
							if (citySoldier == null)
							{
								// The city has no pool entry for this troop type yet, so an empty
								// one is added for the released troops to land in.
								citySoldier = new CitySoldierInfo();
								citySoldier.City = army.City;
								citySoldier.SoldierItem = generalLead.General.LeadSoldier;
								citySoldier.Num = 0;
								citySoldier.InjuredNum = 0;
								citySoldier.FleeNum = 0;
								army.City.AddHoldedSoldier(citySoldier);
							}
							// Only the first touch of a troop type records its count, so rollback
							// restores the value from before this call even when several generals
							// share a type.
							if (!incSoldierList.Contains(citySoldier.SoldierItem.SoldierID))
							{
								incSoldierList.Add(citySoldier.SoldierItem.SoldierID, citySoldier.Num);
								changedHoldedSoldierList.Add(citySoldier);
							}
							citySoldier.Num += generalLead.General.LeadSoldierNum;
						}
						if (addGeneralList.Contains(generalLead.General.Name))
						{
							// A general listed twice is rejected with 201; the break leaves the
							// remaining generals unprocessed, and rollback restores only those
							// already recorded.
							errInfo.ErrCode = 201;
							errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("106"), generalLead.General.ShowName);
							break;
						}
						else
						{
							// The general's current troops are saved here, before being cleared,
							// so rollback can put them back.
							addGeneralList.Add(generalLead.General.Name,
								new object[3] { generalLead.General, generalLead.General.LeadSoldier, generalLead.General.LeadSoldierNum });
							changedGeneralList.Add(generalLead.General);
							generalLead.General.LeadSoldier = null;
							generalLead.General.LeadSoldierNum = 0;
						}
					}
					if (errInfo.ErrCode == 0)
						foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
						{
							// Draw pass: each general takes its expected troops from the pool,
							// which now also holds everything released above.
							CitySoldierInfo citySoldier = army.City.GetHoldedSoldier(generalLead.ExpectLeadSoldier.SoldierID);
							if (citySoldier == null)
							{
								citySoldier = new CitySoldierInfo();
								citySoldier.City = army.City;
								citySoldier.SoldierItem = generalLead.ExpectLeadSoldier;
								citySoldier.Num = 0;
								citySoldier.InjuredNum = 0;
								citySoldier.FleeNum = 0;
								army.City.AddHoldedSoldier(citySoldier);
							}
							if (!incSoldierList.Contains(citySoldier.SoldierItem.SoldierID))
							{
								incSoldierList.Add(citySoldier.SoldierItem.SoldierID, citySoldier.Num);
								changedHoldedSoldierList.Add(citySoldier);
							}
							// E.g. a pool of 150 with Num 100 leaves 50 and gives the general 100.
							// A pool of 80 fails with 202 and stops the loop, and troops already
							// handed out are undone by rollback.
							if (citySoldier.Num >= generalLead.Num)
							{
								citySoldier.Num -= generalLead.Num;
								generalLead.General.LeadSoldier = generalLead.ExpectLeadSoldier;
								generalLead.General.LeadSoldierNum = generalLead.Num;
							}
							else
							{
								errInfo.ErrCode = 202;
								errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("104"), citySoldier.SoldierItem.Name);
								break;
							}
						}
				}
			}
			if (errInfo.ErrCode == 0)
			{
				// The march cost comes from the army and is charged to gold or to one city
				// resource, depending on configuration.
				int num = CalcArmyGoWarResourceExpend(army);
				// A configured value of 4 selects the city's gold balance; any other value is cast
				// to EnumNamed and looked up as a city resource.
				if (ConfigInfo.Instance.ArmyGoWarExpendResource == 4)
				{
					if (city.BaseInfo.Gold < num)
					{
						errInfo.ErrCode = 301;
						errInfo.ErrMsg = StringConfig.Instance.GetString("101");
					}
					else
					{
						city.BaseInfo.Gold -= num;
						// The deduction is added to the undo log, so a later failure refunds
						// exactly this amount.
						incResList[EnumNamed.Gold] = HTBaseFunc.NullToInt(incResList[EnumNamed.Gold]) + num;
					}
				}
				else
				{
					CityResourceInfo cityResource = city.BaseInfo.GetResource((EnumNamed)ConfigInfo.Instance.ArmyGoWarExpendResource);
					if (cityResource == null)
					{
						// The city holds none of the configured resource, so its display name is
						// taken from the global resource catalogue for the 301 message.
						ResourceInfo resourceInfo = ResourceInfoManager.Instance.GetResourceInfo(ConfigInfo.Instance.ArmyGoWarExpendResource);
						errInfo.ErrCode = 301;
						errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), resourceInfo.ResourceName);
					}
					else if (cityResource.Num < num)
					{
						errInfo.ErrCode = 301;
						errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("102"), cityResource.ResourceItem.ResourceName);
					}
					else
					{
						cityResource.Num -= num;
						incResList[cityResource.ResourceItem.NamedID] = HTBaseFunc.NullToInt(incResList[cityResource.ResourceItem.NamedID]) + num;
					}
				}
			}
			if (errInfo.ErrCode == 0 && speedUp)
			{
				// The speed-up item is a fixed goods ID, and the number of units to use comes from
				// its maintenance settings.
				int goodsID = 4933;	// 大军加速口令
				GoodsInfo goodsItem = GoodsManager.Instance.GetGoods(goodsID);
				int goodsNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goodsItem, 1);
				PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
				// The consume result replaces errInfo. A failure code is shifted by 500 so callers
				// can tell item errors from the 2xx–4xx codes above, and the item's message is
				// wrapped in the configured text.
				errInfo = player.AsyncConsumeBagGoods(goodsID, goodsNum, 0, "", true);
				if (errInfo.ErrCode != 0)
				{
					errInfo.ErrCode += 500;
					errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goodsItem.GoodsName)
						+ errInfo.ErrMsg + ")";
				}
				else
				{
					// Data1 of the item is read as a percentage cut in travel time.
					int ratio = HTBaseFunc.StringToInt32("0" + goodsItem.Data1);
					long times = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
					// Integer arithmetic truncates; e.g. 60,000 ms with ratio 25 gives 60,000 −
					// 15,000 = 45,000 ms.
					times -= times * ratio / 100;
					army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(times);
					// ArriveTime is recomputed from the unchanged start time, so only the arrival
					// moves earlier.
					army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
					army.SpeedUp = true;
				}
			}
			if (errInfo.ErrCode == 0)
			{
				army.ArmyID = GenArmyID(city.Emperor.UserID);
				// An empty generated ID or a refused AddArmy both give 401, and the rollback below
				// then undoes everything.
				if (army.ArmyID == "" || !AddArmy(army))
				{
					errInfo.ErrCode = 401;
					errInfo.ErrMsg = StringConfig.Instance.GetString("103");
				}
				else
				{
					ArrayList dbAccessItemList = new ArrayList();
					// The army save and, when troops were reassigned, the soldier-adjust write are
					// pushed together as one list, and both report to the same finish callback.
					SaveArmyInfoAsyncDeal(dbAccessItemList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyExploreFinish), new object[] { army }, true);
					if (mustAdjSoldier)
					{
						DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(army.City, changedHoldedSoldierList, changedGeneralList, new DbAccessItem.OnFinishAsync(OnSaveArmyExploreFinish), new object[] { army }, true);
						dbAccessItemList.Add(dbAccessItem);
					}
					DbAccessPool.MainDbAccess.Push(dbAccessItemList);

					ElflandExploreInfo elflandExploreInfo = city.Emperor.GetElflandExplore(elfland.ElflandID);
					// The explore timer is registered only after the army was added and its writes
					// queued.
					city.Emperor.AddArmyExploreTimer(army, false);
				}
			}
			// Rollback for any failure after the target check: refund resources, restore pool
			// counts to their snapshots, give each general back its old troops, free the generals,
			// cancel any timer and dismiss the army.
			if (errInfo.ErrCode != 0)
			{
				foreach (DictionaryEntry de in incResList)
				{
					EnumNamed key = (EnumNamed)de.Key;
					int value = System.Convert.ToInt32(de.Value);
					if (key == EnumNamed.Gold)
					{
						// Gold lives on BaseInfo directly rather than in the resource list, so it
						// is refunded separately.
						city.BaseInfo.Gold += value;
					}
					else
					{
						CityResourceInfo cityResource = city.BaseInfo.GetResource(key);
						cityResource.Num += value;
					}
				}
				foreach (DictionaryEntry de in incSoldierList)
				{
					int key = (int)de.Key;
					int num1 = (int)de.Value;
					CitySoldierInfo citySoldier = army.City.GetHoldedSoldier(key);
					// The count is set back to the snapshot taken at first touch, not adjusted by
					// a difference, so repeated changes are undone in one step.
					citySoldier.Num = num1;
				}
				foreach (DictionaryEntry de in addGeneralList)
				{
					string key = de.Key.ToString();
					object[] value = (object[])de.Value;
					GeneralInfo general = (GeneralInfo)value[0];
					SoldierInfo soldierItem = (SoldierInfo)value[1];
					int num1 = (int)value[2];
					general.LeadSoldier = soldierItem;
					general.LeadSoldierNum = num1;
				}
				if (army.GeneralLeadList != null)
					foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
					{
						// Every listed general is set idle, including any skipped after a break,
						// since the first pass put all of them on the warpath.
						generalLead.General.State = EnumGeneralStatus.Idle;
					}
				// A TaskTimerID of −1 means no timer is registered; otherwise it is killed and
				// cleared before the army is dismissed.
				if (army.TaskTimerID >= 0)
				{
					SortedParamTimer.GetInstance().KillTimer(army.TaskTimerID);
					army.TaskTimerID = -1;
				}
				DismissCityArmy(army);
			}
			return errInfo;
		}


		/// <summary>
		/// 添加一个探索大军的详细处理（资源与消耗，检查，数据库存储，创建等）
		/// </summary>
		/// <param name="army">将要创建的大军的数据结构的对象引用</param>
		/// <param name="pos">地图座标对象</param>
		/// <param name="generalLeadList">统帅列表</param>
		/// <param name="encampmentTimeSpend">大军在目标地的驻扎时间</param>
		/// <param name="speedUp">是否使用加速道具缩短行军时间</param>
		public ErrInfo ArmyExploreDeal(PlayerCityInfo city, MapPosInfo pos, Hashtable generalLeadList, TimeSpendInfo encampmentTimeSpend, bool speedUp, out ArmyInfo army, bool b)
		{
			ErrInfo errInfo = new ErrInfo();
			Hashtable incResList = new Hashtable();
			Hashtable incSoldierList = new Hashtable();
			Hashtable addGeneralList = new Hashtable();

			// The army is created toward a raw map position and flagged IsInBuZhouMountainManager.
			// Unlike the elfland overload, this one runs no CheckArmyGoWarTarget before
			// reassigning troops.
			army = CreateGoWarArmy(city, pos, EnumArmyTask.Explore, generalLeadList, new Hashtable(), encampmentTimeSpend);
			army.IsInBuZhouMountainManager=true;

			ArrayList changedHoldedSoldierList = new ArrayList();
			ArrayList changedGeneralList = new ArrayList();
			bool mustAdjSoldier = false;
			if (army.GeneralLeadList != null)
			{
				// Same two-pass reassignment as the elfland overload: release every general's
				// troops into the pool, then draw the expected ones, logging first-touch values
				// for rollback.
				foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
				{
					if (!object.ReferenceEquals(generalLead.General.LeadSoldier, generalLead.ExpectLeadSoldier) ||
						generalLead.General.LeadSoldierNum != generalLead.Num)
						mustAdjSoldier = true;
					generalLead.General.State = EnumGeneralStatus.Warpath;
				}
				if (mustAdjSoldier)
				{
					foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
					{
						if (generalLead.General.LeadSoldier != null)
						{
							CitySoldierInfo citySoldier = army.City.GetHoldedSoldier(generalLead.General.LeadSoldier.SoldierID);
							if (citySoldier == null)
							{
								citySoldier = new CitySoldierInfo();
								citySoldier.City = army.City;
								citySoldier.SoldierItem = generalLead.General.LeadSoldier;
								citySoldier.Num = 0;
								citySoldier.InjuredNum = 0;
								citySoldier.FleeNum = 0;
								army.City.AddHoldedSoldier(citySoldier);
							}
							if (!incSoldierList.Contains(citySoldier.SoldierItem.SoldierID))
							{
								incSoldierList.Add(citySoldier.SoldierItem.SoldierID, citySoldier.Num);
								changedHoldedSoldierList.Add(citySoldier);
							}
							citySoldier.Num += generalLead.General.LeadSoldierNum;
						}
						if (addGeneralList.Contains(generalLead.General.Name))
						{
							errInfo.ErrCode = 201;
							errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("106"), generalLead.General.ShowName);
							break;
						}
						else
						{
							addGeneralList.Add(generalLead.General.Name,
								new object[3] { generalLead.General, generalLead.General.LeadSoldier, generalLead.General.LeadSoldierNum });
							changedGeneralList.Add(generalLead.General);
							generalLead.General.LeadSoldier = null;
							generalLead.General.LeadSoldierNum = 0;
						}
					}
					if (errInfo.ErrCode == 0)
						foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
						{
							CitySoldierInfo citySoldier = army.City.GetHoldedSoldier(generalLead.ExpectLeadSoldier.SoldierID);
							if (citySoldier == null)
							{
								citySoldier = new CitySoldierInfo();
								citySoldier.City = army.City;
								citySoldier.SoldierItem = generalLead.ExpectLeadSoldier;
								citySoldier.Num = 0;
								citySoldier.InjuredNum = 0;
								citySoldier.FleeNum = 0;
								army.City.AddHoldedSoldier(citySoldier);
							}
							if (!incSoldierList.Contains(citySoldier.SoldierItem.SoldierID))
							{
								incSoldierList.Add(citySoldier.SoldierItem.SoldierID, citySoldier.Num);
								changedHoldedSoldierList.Add(citySoldier);
							}
							if (citySoldier.Num >= generalLead.Num)
							{
								citySoldier.Num -= generalLead.Num;
								generalLead.General.LeadSoldier = generalLead.ExpectLeadSoldier;
								generalLead.General.LeadSoldierNum = generalLead.Num;
							}
							else
							{
								errInfo.ErrCode = 202;
								errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("104"), citySoldier.SoldierItem.Name);
								break;
							}
						}
				}
			}
			if (errInfo.ErrCode == 0)
			{
				int num = CalcArmyGoWarResourceExpend(army);
			}

			// Same speed-up handling as the elfland overload: item errors are shifted by 500, and
			// success cuts travel time by the item's percentage.
			if (errInfo.ErrCode == 0 && speedUp)
			{
				int goodsID = 4933;	// 大军加速口令
				GoodsInfo goodsItem = GoodsManager.Instance.GetGoods(goodsID);
				int goodsNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goodsItem, 1);
				PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
				errInfo = player.AsyncConsumeBagGoods(goodsID, goodsNum, 0, "", true);
				if (errInfo.ErrCode != 0)
				{
					errInfo.ErrCode += 500;
					errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goodsItem.GoodsName)
						+ errInfo.ErrMsg + ")";
				}
				else
				{
					int ratio = HTBaseFunc.StringToInt32("0" + goodsItem.Data1);
					long times = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend);
					times -= times * ratio / 100;
					army.TaskTimeSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(times);
					army.ArriveTime = army.TaskTimeSpend.CalcTargetTime(army.TaskStartTime);
					army.SpeedUp = true;
				}
			}
			if (errInfo.ErrCode == 0)
			{
				// The army is registered and persisted as in the elfland overload, but no elfland
				// explore record is read before the timer is set.
				army.ArmyID = GenArmyID(city.Emperor.UserID);
				if (army.ArmyID == "" || !AddArmy(army))
				{
					errInfo.ErrCode = 401;
					errInfo.ErrMsg = StringConfig.Instance.GetString("103");
				}
				else
				{
					ArrayList dbAccessItemList = new ArrayList();
					SaveArmyInfoAsyncDeal(dbAccessItemList, army, new DbAccessItem.OnFinishAsync(OnSaveArmyExploreFinish), new object[] { army }, true);
					if (mustAdjSoldier)
					{
						DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveArmySoldierAdjustItem(army.City, changedHoldedSoldierList, changedGeneralList, new DbAccessItem.OnFinishAsync(OnSaveArmyExploreFinish), new object[] { army }, true);
						dbAccessItemList.Add(dbAccessItem);
					}
					DbAccessPool.MainDbAccess.Push(dbAccessItemList);

					city.Emperor.AddArmyExploreTimer(army, false);
				}
			}
			if (errInfo.ErrCode != 0)
			{
				// No resource is ever charged in this overload, so incResList stays empty and this
				// refund loop has nothing to do.
				foreach (DictionaryEntry de in incResList)
				{
					EnumNamed key = (EnumNamed)de.Key;
					int value = System.Convert.ToInt32(de.Value);
					if (key == EnumNamed.Gold)
					{
						city.BaseInfo.Gold += value;
					}
					else
					{
						CityResourceInfo cityResource = city.BaseInfo.GetResource(key);
						cityResource.Num += value;
					}
				}
				foreach (DictionaryEntry de in incSoldierList)
				{
					int key = (int)de.Key;
					int num1 = (int)de.Value;
					CitySoldierInfo citySoldier = army.City.GetHoldedSoldier(key);
					citySoldier.Num = num1;
				}
				foreach (DictionaryEntry de in addGeneralList)
				{
					string key = de.Key.ToString();
					object[] value = (object[])de.Value;
					GeneralInfo general = (GeneralInfo)value[0];
					SoldierInfo soldierItem = (SoldierInfo)value[1];
					int num1 = (int)value[2];
					general.LeadSoldier = soldierItem;
					general.LeadSoldierNum = num1;
				}
				if (army.GeneralLeadList != null)
					foreach (ArmyGeneralLeadInfo generalLead in army.GeneralLeadList.Values)
					{
						generalLead.General.State = EnumGeneralStatus.Idle;
					}
				if (army.TaskTimerID >= 0)
				{
					SortedParamTimer.GetInstance().KillTimer(army.TaskTimerID);
					army.TaskTimerID = -1;
				}
				DismissCityArmy(army);
			}
			return errInfo;
		}

		/// <summary>
		/// Finish callback shared by the army save and the soldier-adjust write of both explore
		/// launches; it only logs failures.
		/// </summary>
		private void OnSaveArmyExploreFinish(DbAccessItem dbAccessItem)
		{
			ArmyInfo armyInfo = (ArmyInfo)dbAccessItem.FinishParams[0];
			if (dbAccessItem.Result.ErrCode != 0)
				SvLogger.Error("SaveArmyExplore Fail : ArmyID = {0}, CityID = {1}, ErrCode = {2}, ErrMsg = {3}.",
					armyInfo.ArmyID, armyInfo.City.CityID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
		}

		/// <summary>
		/// Starts exploring a field the city holds, using the armies stationed there; holdTime is
		/// the work length in hours.
		/// </summary>
		public ErrInfo ArmyExploreFieldDeal(PlayerCityInfo city, MapPosInfo fieldPos, int holdTime)
		{
			ErrInfo errInfo = new ErrInfo();
			// Only 1, 4, 8, 12 or 24 hours are accepted; any other value returns 101 and logs the
			// emperor's name at debug level.
			if (holdTime != 1 && holdTime != 4 && holdTime != 8 && holdTime != 12 && holdTime != 24)
			{
				errInfo.ErrCode = 101;
				errInfo.ErrMsg = StringConfig.Instance.GetString("1072");
				SvLogger.Debug("ArmyLookForFieldDeal Warning : Use WaiGua EmperName = {0}.", city.Emperor.EmperorName);
				return errInfo;
			}

			DateTime currTime = DateTime.Now;
			// The field must belong to this city; otherwise 107 is returned and nothing is
			// changed.
			CityFieldInfo cityFieldInfo = city.GetField(fieldPos);
			if (cityFieldInfo != null)
			{
				cityFieldInfo.GatherStatus = EnumGatherStatus.Explore;
				cityFieldInfo.GatherStartTime = currTime;
			}
			else
			{
				errInfo.ErrCode = 101;
				errInfo.ErrMsg = StringConfig.Instance.GetString("107");
				return errInfo;
			}

			ArrayList armyList = GetFieldResidenceArmyList(fieldPos);
			if (armyList.Count != 0)
			{
				// Every army stationed on the field gets the same window; e.g. holdTime 8 from
				// 10:00 sets WorkEndTime to 18:00.
				foreach (ArmyInfo armyInfo in armyList)
				{
					armyInfo.WorkStartTime = currTime;
					armyInfo.WorkEndTime = armyInfo.WorkStartTime.AddHours(holdTime);
					armyInfo.Status = EnumArmyStatus.ExploreField;
				}
			}
			else
			{
				errInfo.ErrCode = 102;
				errInfo.ErrMsg = StringConfig.Instance.GetString("108");
				return errInfo;
			}

			// One timer is registered, on the first resident army only, even when several armies
			// share the field.
			long timerId = city.Emperor.AddArmyExploreFieldTimer((ArmyInfo)armyList[0], false);
			return errInfo;
		}

		/// <summary>
		/// Cancels a field exploration. Experience, field reset and report happen only while a task
		/// timer is live, but the general, field and army database updates are queued in every
		/// case.
		/// </summary>
		public ErrInfo ArmyAnnulExploreFieldDeal(PlayerCityInfo city, ArmyInfo armyInfo, MapPosInfo fieldPos)
		{
			ErrInfo errInfo = new ErrInfo();
			// The army falls back to plain residence before the timer is checked, so the status
			// changes even when no timer is found.
			armyInfo.Status = EnumArmyStatus.Residence;
			CityFieldInfo cityFieldInfo = city.GetField(armyInfo.TargetPos);
			if (armyInfo.TaskTimerID != -1)
			{
				SortedParamTimer.GetInstance().KillTimer(armyInfo.TaskTimerID);

				cityFieldInfo = city.GetField(armyInfo.TargetPos);
				if (cityFieldInfo != null)
				{
					// The field's gather status is reset in memory and the updated map field is
					// pushed to the owner's client.
					cityFieldInfo.GatherStatus = EnumGatherStatus.Normal;
					MapFieldInfo mapFieldInfo = MapManager.Instance.GetField(armyInfo.TargetPos);
					city.Emperor.RefreshMapFieldToPlayer(city.Emperor.UserID, mapFieldInfo);
					SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.",
						city.Emperor.UserID, armyInfo.TargetPos.X, armyInfo.TargetPos.Y);
				}
				// TotalHours is the whole span in hours, truncated, days included.
				TimeSpan span = DateTime.Now - armyInfo.WorkStartTime;
				// Whole elapsed hours drive the reward, so cancelling within the first hour yields
				// 0 and no general gains experience.
				int timeSpan = (int)span.TotalHours;
				span = armyInfo.WorkEndTime - armyInfo.WorkStartTime;
				int allTime = (int)span.TotalHours;
				int totalExp = 0;
				string expText = "";
				foreach (ArmyGeneralLeadInfo generalLead in armyInfo.GeneralLeadList.Values)
				{
					int level = generalLead.General.Level;
					// E.g. level 10 after 2 hours: 5000/25 = 200 (integer division), × (0.3 + 0.2)
					// = 100, × 0.2 = 20, × 2 = 40, × 0.7 = 28; the cast truncates toward zero.
					int exp = (int)((level * level * 50) / (20 + level / 2) * (0.3 + timeSpan * 0.1) * 0.2 * timeSpan * 0.7);

                    if (exp != 0)
                    {
						// The amount TopExp returns is what gets added and reported, so any limit
						// it applies is reflected in totalExp.
						exp = generalLead.General.TopExp(exp);
						totalExp += exp;
						generalLead.General.CurrExp += exp;
						expText += string.Format(StringConfig.Instance.GetString("109"), generalLead.General.ShowName, exp.ToString());
						// The server clock stamps the general so the later database update stores
						// when its current values were saved.
						generalLead.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime();
						generalLead.General.CurrStrength = generalLead.General.CurrStrength;
						SvLogger.Debug("AnnulExplore Get Exp : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.",
							armyInfo.ArmyID, armyInfo.City.Emperor.UserID, generalLead.General.Name, exp);
					}
				}

				Instance.SendArmyInformation(armyInfo.City.Emperor, armyInfo);

				string reportText = "", reportTitle = "";
				// The report body is XML-style text with one Result element: a "no gain" title
				// when totalExp is 0, otherwise the total followed by one line per general.
				if (totalExp == 0)
				{
					reportTitle = string.Format(StringConfig.Instance.GetString("110"));
					reportText = reportText + "\n<Result Value=\"1\">" + reportTitle + "</Result>";
				}
				else
				{
					reportTitle = string.Format(StringConfig.Instance.GetString("111"), totalExp);
					reportText = reportText + "\n<Result Value=\"1\">" + reportTitle + "\n" + expText + "</Result>";
				}
				reportText = "<GatherFieldReport>" + reportText + "\n</GatherFieldReport>";
                string fieldPosText = string.Format("{0},{1}", fieldPos.X, fieldPos.Y);
                // A report is filed only when the field is still held by the city, since its type
                // name and level fill the report fields.
                if (cityFieldInfo != null)
                FengShenServer.Game.ReportTable.Instance.AddReport(city.Emperor.UserID, "4",
					StringConfig.Instance.GetString("114"),
					cityFieldInfo.MapField.FieldTypeName,
					fieldPosText,
					cityFieldInfo.MapField.FieldTypeName + string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, cityFieldInfo.MapField.Level, StringConfig.Instance.GetString("4018")),
					fieldPosText,
					reportText);
				SvLogger.Debug("SendReport : 探索中断, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.",
					city.Emperor.UserID, armyInfo.MapPos.X, armyInfo.MapPos.Y);
			}

			ArrayList dbAccessItemList = new ArrayList();
			string sql = "";
			foreach (ArmyGeneralLeadInfo generalLead in armyInfo.GeneralLeadList.Values)
			{
				// Values are formatted straight into the SQL text; the name has backslashes
				// doubled and single quotes doubled before it is inserted.
				sql = "update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} where Name = '{5}'";
				sql = string.Format(
					sql,
					generalLead.General.CurrExp,
					generalLead.General.CurrStrength,
					generalLead.General.CurrEnergy,
					generalLead.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"),
					generalLead.General.Devotion,
					(generalLead.General.Name ?? "").Replace("\\", "\\\\").Replace("'", "''"));
				// One update per general is queued, saving current experience, strength, energy,
				// save time and devotion even when no experience was gained.
				DbAccessItem dbAccessItem = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateGeneralInfoFinish), new object[] { generalLead }, false);
				dbAccessItemList.Add(dbAccessItem);
			}
			if (dbAccessItemList.Count > 0)
			{
				DbAccessPool.MainDbAccess.Push(dbAccessItemList);
			}

			dbAccessItemList = new ArrayList();
			// The stored gather status of this city's field at fieldPos is reset.
			sql = string.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}", city.CityID, fieldPos.X, fieldPos.Y);
			DbAccessItem dbAccessItem1 = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateFieldStatesFinish), new object[] { city, armyInfo }, false);
			dbAccessItemList.Add(dbAccessItem1);

			// This update matches every army of the city targeting the field position, not just
			// the cancelled one; both writes go out in one push.
			sql = string.Format("update armyinfo set `Status` = 0 where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}", armyInfo.City.CityID, fieldPos.X, fieldPos.Y);
			DbAccessItem dbAccessItem2 = new DbAccessItem(sql, new DbAccessItem.OnFinishAsync(OnUpdateArmyStatesFinish), new object[] { armyInfo, fieldPos }, false);
			dbAccessItemList.Add(dbAccessItem2);
			if (dbAccessItemList.Count > 0) DbAccessPool.MainDbAccess.Push(dbAccessItemList);

			return errInfo;
		}
		/// <summary>
		/// Finish
		/// </summary>
		private void OnArmyAnnulExploreFieldDealFinish(DbAccessItem dbAccessItem)
		{

		}
		/// <summary>
		/// FinishFieldDeal
		/// </summary>
		private void OnUpdateFieldStatesFinish(DbAccessItem dbAccessItem)
		{
			//city, armyInfo 
			PlayerCityInfo cityInfo = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			// FinishParams must be {city, army} in that order, as queued for the field-status
			// update; failures are logged at debug level only.
			ArmyInfo armyInfo = (ArmyInfo)dbAccessItem.FinishParams[1];
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Debug("UpdateFieldStatesFinish Fail : cityID = {0}, FieldPosX = {1}, FieldPosY = {2}, ErrCode = {3}, ErrMsg = {4}.",
					cityInfo.CityID, armyInfo.TargetPos.X, armyInfo.TargetPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}
		/// <summary>
		/// FinishArmyDeal
		/// </summary>
		private void OnUpdateArmyStatesFinish(DbAccessItem dbAccessItem)
		{
			// FinishParams must be {army, fieldPos}, as queued for the army-status update;
			// failures are logged at debug level only.
			ArmyInfo cityArmy = (ArmyInfo)dbAccessItem.FinishParams[0];
			MapPosInfo fieldPos = (MapPosInfo)dbAccessItem.FinishParams[1];
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Debug("UpdateArmyStatesFinish Fail : armyID = {0}, FieldPosX = {1}, FieldPosY = {2}, ErrCode = {3}, ErrMsg = {4}.",
					cityArmy.ArmyID, fieldPos.X, fieldPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}
	}
}
