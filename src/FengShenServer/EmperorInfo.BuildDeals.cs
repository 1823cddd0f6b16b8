/*
 * Handles the building actions a city owner can take on the official building, the rampart and
 * general (resource or manage) buildings: starting an upgrade, cancelling it, backing out,
 * cancelling a backout, and speeding up with goods. Every public method changes the in-memory city
 * first, then queues a DbAccessItem on DbAccessPool.MainDbAccess. The matching private callback
 * unpacks FinishParams by position and only logs when the save reports a non-zero ErrCode; it
 * never undoes the in-memory change. Timed actions tie a SortedParamTimer to the city. Start and
 * backout register it, cancel kills it and resets its id to -1, and accelerate moves it to the new
 * finish time. When ConfigInfo.Instance.NoSave is set, most methods return early, after the state
 * change but before queuing the save.
 */
using System;
using System.Collections;
using System.Data;

using ServerUtility;

namespace FengShenServer
{
	public partial class EmperorInfo
	{
		//
		// For OfficialBuild
		//
		public ErrInfo OfficialBuildBackoutDeal(PlayerCityInfo city, Boolean directBackout)
		{
			// Starts as a plain ErrInfo; it is returned unchanged as the success result when no
			// branch overwrites it.
			ErrInfo errInfo = new ErrInfo();
			// Only the timed branch uses this, as the start time of the backout.
			DateTime currDateTime = FengShenNetwork.Instance.GetTime(0);
			
			// A direct backout pays with bag goods and drops the level to 0 at once. Otherwise a
			// timed backout is scheduled and the level is not touched here.
			if(directBackout)
			{
				// The goods come from this player's bag; with no player object there is nothing to
				// consume, so the method returns code 1 without changing the city.
				PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
				
				if(player == null)
				{
					errInfo.ErrCode = 1;
					errInfo.ErrMsg = StringConfig.Instance.GetString("127");
					return errInfo;
				}
                // Fixed goods ID charged for any direct backout; the same ID appears in the
                // rampart and general backout methods.
                int index = 4918;
                GoodsInfo goods = GoodsManager.Instance.GetGoods(index);
                // The amount comes from the goods' maintenance data, not from the caller.
                int goodsNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, null);
                // The text argument is a tag describing city, building and position. Official uses
                // Pos=1 and rampart Pos=0, while general buildings use their real Position.
                errInfo = player.AsyncConsumeBagGoods(index, goodsNum, 0, "City=" + city.CityID.ToString() + ",Build=Official,Pos=" + 1.ToString(), true);

				// Only a zero code from the consume call lets the level reset go ahead; any other
				// code leaves the city untouched.
				if(errInfo.ErrCode == 0)
				{
					// Under NoSave the goods have already been requested but the level is left as
					// it was.
					if (ConfigInfo.Instance.NoSave) return errInfo;
					int officialLevelBackUp = city.BaseInfo.OfficialLevel;
					// The whole building goes at once, so the level goes straight to 0 rather than
					// one step down.
					city.BaseInfo.OfficialLevel = 0;
					
					// Reset MapField Info----
					MapFieldInfo mapField = MapManager.Instance.GetField(city.Position);
					// The map field holds its own copy of the official level, so it is refreshed
					// after the city value so that both read 0.
					mapField.CityOfficialLevel = city.BaseInfo.OfficialLevel;

					// FinishParams order (city, new level 0, directBackout) must match the indexes
					// read in OnSaveOfficialBuildBackoutDealFinish.
					DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveOfficialBuildUpgradeDealItem(city, null, new DbAccessItem.OnFinishAsync(OnSaveOfficialBuildBackoutDealFinish), new object[] { city, city.BaseInfo.OfficialLevel, directBackout }, true);
					DbAccessPool.MainDbAccess.Push(dbAccessItem);
				}
				else
				{
					// Adding 10 keeps consume failures apart from this method's own code 1; a
					// consume code of 3 becomes 13. The message puts the goods name, via format
					// string 128, in front of the consume message and closes it with ")".
					errInfo.ErrCode += 10;
					errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goods.GoodsName) + errInfo.ErrMsg + ")";
				}
			}
			else
			{
				// Timed backout: status, start time and duration are set together, and the
				// duration depends on the current level. The level itself stays as it is for now.
				city.BaseInfo.OfficialBuildStatus = EnumBuildStatus.BackOuting;
				city.BaseInfo.OfficialBuildStartTime = currDateTime;
				city.BaseInfo.OfficialBuildSpend = city.GetOfficialBackoutTimeSpend(city.BaseInfo.OfficialLevel);
				if (ConfigInfo.Instance.NoSave) return errInfo;
				// The level passed here is only for the failure log. For example, level 3 logs a
				// target of 2.
				DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveOfficialBuildUpgradeDealItem(city, null, new DbAccessItem.OnFinishAsync(OnSaveOfficialBuildBackoutDealFinish), new object[] { city, city.BaseInfo.OfficialLevel - 1, directBackout }, true);
				DbAccessPool.MainDbAccess.Push(dbAccessItem);
				// The timer is added after the save is queued. Under NoSave the method returned
				// above, so no timer is set.
				city.Emperor.AddOfficialBuildTimer(city, false);
			}
			return errInfo;
		}

		/// <summary>
		/// Reads FinishParams by index in the order built by OfficialBuildBackoutDeal; a different
		/// order or count throws on the casts.
		/// </summary>
		private void OnSaveOfficialBuildBackoutDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			int targetLevel = (int)dbAccessItem.FinishParams[1];
			Boolean directBackout = (Boolean)dbAccessItem.FinishParams[2];
				
			// A failed save is only logged. The in-memory level or status set by the caller stays
			// as it is.
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveOfficialBuildBackoutDeal Fail : CityID = {0}, TargetLevel = {1}, directBackout = {2}, ErrCode = {3}, ErrMsg = {4}.",
					city.CityID, targetLevel, directBackout, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		/// <summary>
		/// Returns the official building to Normal, saves that, kills its timer and releases the
		/// build slot. Unlike the rampart upgrade cancel, there is no NoSave check and no refund.
		/// </summary>
		public ErrInfo CancelOfficialBuildBackoutDeal(PlayerCityInfo city)
		{
			EnumBuildStatus oldStatus = city.BaseInfo.OfficialBuildStatus;
			city.BaseInfo.OfficialBuildStatus = EnumBuildStatus.Normal;

			// Level - 1 is the level the timed backout was heading for; here it serves only as the
			// logged target.
			DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveCancelOfficialBuildUpgradeDealItem(city, new DbAccessItem.OnFinishAsync(OnSaveCancelOfficialBuildBackoutDealFinish), new object[] { city, city.BaseInfo.OfficialLevel - 1 }, true);
			DbAccessPool.MainDbAccess.Push(dbAccessItem);

			// The timer must be killed before its id is overwritten; clearing the id first would
			// leave the running timer unreachable.
			SortedParamTimer.GetInstance().KillTimer(city.BaseInfo.OfficialBuildTimerID);
			city.BaseInfo.OfficialBuildTimerID = -1;

			// Each call lowers CurrBuildUpgradeNum by one, so calling cancel twice for one action
			// lowers it twice.
			city.CurrBuildUpgradeNum--;

			return new ErrInfo();
		}

		private void OnSaveCancelOfficialBuildBackoutDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			int targetLevel = (int)dbAccessItem.FinishParams[1];
				
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveCancelOfficialBuildBackoutDeal Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.",
					city.CityID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		/// <summary>
		/// Speeds up the running official build with goods cimeliaID. First CalcInteriorSpeedUp
		/// shortens the remaining spend in milliseconds. Only if that succeeds are the goods
		/// consumed, the spend stored and the timer moved. prolongTime reports how many
		/// milliseconds were removed.
		/// </summary>
		public ErrInfo OfficialBuildAccelerateDeal(PlayerCityInfo city, int cimeliaID, out int prolongTime)
		{
			ErrInfo errInfo = new ErrInfo();
			// Set before any check so that every error return reports 0 ms gained.
			prolongTime = 0;
			
			PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
			
			if(player == null)
			{
				errInfo.ErrCode = 1;
				errInfo.ErrMsg = StringConfig.Instance.GetString("127");
				return errInfo;
			}

			GoodsInfo goods = GoodsManager.Instance.GetGoods(cimeliaID);
			int goodsNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, null);
			// Working in milliseconds lets the speed-up helper change a single long value in
			// place.
			long lastSpendMilliseconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(city.BaseInfo.OfficialBuildSpend);
			long currSpendMilliseconds = lastSpendMilliseconds;
			
			// The helper rewrites currSpendMilliseconds through ref. When it returns false the
			// goods cannot shorten this build, and the method returns code 2 without consuming
			// anything.
			if(GoodsMaintenanceInfo.CalcInteriorSpeedUp(goods, 1, ref currSpendMilliseconds))
			{
				errInfo = player.AsyncConsumeBagGoods(cimeliaID, goodsNum, 0, "City=" + city.CityID.ToString() + ",Build=Official,Oper=" + city.BaseInfo.OfficialBuildStatus.ToString() + ",Level=" + city.BaseInfo.OfficialLevel.ToString() + ",Pos=" + 1.ToString(), true);
				
				if(errInfo.ErrCode == 0)
				{
					if (ConfigInfo.Instance.NoSave) return errInfo;
					// For example, a spend of 600000 ms reduced to 420000 ms gives prolongTime
					// 180000. The int cast holds while the difference stays below 2147483647 ms,
					// about 24.8 days.
					prolongTime = (int)(lastSpendMilliseconds - currSpendMilliseconds);
					city.BaseInfo.OfficialBuildSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(currSpendMilliseconds);

					// OfficialLevel + 1 is passed only as the logged target level.
					DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveOfficialBuildAccelerateDealItem(city, new DbAccessItem.OnFinishAsync(OnSaveOfficialBuildAccelerateDealFinish), new object[] { city, city.BaseInfo.OfficialLevel + 1 }, true);
					DbAccessPool.MainDbAccess.Push(dbAccessItem);

					// The new finish time is the unchanged start time plus the shortened spend, so
					// it has to be computed after the spend is stored above.
					DateTime lastExceedTime = city.BaseInfo.OfficialBuildSpend.CalcTargetTime(city.BaseInfo.OfficialBuildStartTime);
					SortedParamTimer.GetInstance().ProlongTimer(city.BaseInfo.OfficialBuildTimerID, lastExceedTime);
				}
				else
				{
					errInfo.ErrCode += 10;
					errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goods.GoodsName) + errInfo.ErrMsg + ")";
				}
			}
			else
			{
				errInfo.ErrCode = 2;
				errInfo.ErrMsg = StringConfig.Instance.GetString("129");
			}

			return errInfo;
		}

		/// <summary>
		/// Logs a failed accelerate save. FinishParams holds city and the logged target level, in
		/// that order.
		/// </summary>
		private void OnSaveOfficialBuildAccelerateDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			int targetLevel = (int)dbAccessItem.FinishParams[1];

			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveOfficialBuildAccelerateDeal Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.",
					city.CityID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		//
		// For Rampart
		//
		public ErrInfo RampartBuildUpgradeDeal(PlayerCityInfo city, int doubleNum)
		{
            #region 限制城墙最大等级
            // The effective cap is the smaller of the level table's maximum and a per-city-type
            // limit from config. The rampart reads field 0 of that comma-separated entry.
            int maxLevel = OfficialLevelInfoManager.Instance.GetMaxLevel();
            string cityTypeLimit = HTBaseFunc.DepartStr((HTBaseFunc.GetParmStr(ConfigInfo.Instance.BuildLevelLimitForCityType, city.CityType.ToString())), ",", 0);
            // Prefixing "0" gives the parser a digit string even when the field is empty, so a
            // missing field yields 0.
            int param = HTBaseFunc.StringToInt32("0" + cityTypeLimit);

			// Only for city type 0, grade 17 adds 5 and any grade above 17 adds 10 through both
			// checks. For example, a limit of 20 at grade 18 becomes 30.
			if (city.Emperor.OfficialPos.Grade >= 17 && city.CityType == 0)
				param += 5;
			if (city.Emperor.OfficialPos.Grade > 17 && city.CityType == 0)
				param += 5;
            #endregion

			// If the table max is 25 and param is 30, the cap is 25, and a rampart at level 25 is
			// refused with code 101. A param of 0 refuses every upgrade.
			maxLevel = Math.Min(maxLevel, param);
			if (!(city.BaseInfo.RampartLevel < maxLevel))
				return new ErrInfo(101, StringConfig.Instance.GetString("130"));

			// Level 0 means the rampart is being built for the first time; otherwise it is an
			// upgrade. The level itself is not raised here.
			if(city.BaseInfo.RampartLevel == 0)
				city.BaseInfo.RampartBuildStatus = EnumBuildStatus.Building;
			else
				city.BaseInfo.RampartBuildStatus = EnumBuildStatus.Upgrading;
			city.BaseInfo.RampartBuildStartTime = FengShenNetwork.Instance.GetTime(0);
			// Duration for the next level, with doubleNum passed to the time calculation.
			city.BaseInfo.RampartBuildSpend = city.GetRampartBuildTimeSpend(city.BaseInfo.RampartLevel + 1, doubleNum);

			RampartLevelInfo rampartLevelInfo = RampartLevelInfoManager.Instance.GetItem(city.BaseInfo.RampartLevel + 1);
			ArrayList mineConsumeInfo;
			// Resources for the next level are deducted now, before the save. Cancelling later
			// refunds only part of them, at GetCancelBackRate.
			ResourceConsumeDeal(city, rampartLevelInfo, 1, doubleNum, out mineConsumeInfo);

			ArrayList cimeliaConsumInfo;
			// Ramparts always pay the cimelia cost; general buildings pay it only in city type 0.
			CimeliaConsumeDeal(city, rampartLevelInfo, 1, doubleNum, out cimeliaConsumInfo);

			// Under NoSave, status and cost changes stand, but no save or timer follows.
			if (ConfigInfo.Instance.NoSave) return new ErrInfo();
			// FinishParams order (city, doubleNum, target level) matches
			// OnSaveRampartBuildUpgradeDealFinish.
			DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveRampartBuildUpgradeDealItem(city, null, new DbAccessItem.OnFinishAsync(OnSaveRampartBuildUpgradeDealFinish), new object[] { city, doubleNum, city.BaseInfo.RampartLevel + 1 }, true);
			DbAccessPool.MainDbAccess.Push(dbAccessItem);

			// Registered only after the save item is queued.
			city.Emperor.AddRampartBuildTimer(city, false);

			return new ErrInfo();
		}

		/// <summary>
		/// Unpacks the three FinishParams by index; doubleNum is read but not logged.
		/// </summary>
		private void OnSaveRampartBuildUpgradeDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			int doubleNum = (int)dbAccessItem.FinishParams[1];
			int targetLevel = (int)dbAccessItem.FinishParams[2];

			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveRampartBuildUpgradeDeal Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.",
					city.CityID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		/// <summary>
		/// Reverts a rampart upgrade to Normal and refunds part of its cost. Under NoSave it
		/// returns right after the status change, so no refund, save, timer kill or counter change
		/// happens.
		/// </summary>
		public ErrInfo CancelRampartBuildUpgradeDeal(PlayerCityInfo city)
		{
			EnumBuildStatus oldStatus = city.BaseInfo.RampartBuildStatus;
			city.BaseInfo.RampartBuildStatus = EnumBuildStatus.Normal;

			if (ConfigInfo.Instance.NoSave) return new ErrInfo();
			// The level is not raised until completion, so Level + 1 is the level whose cost was
			// paid and is now refunded.
			RampartLevelInfo rampartLevelInfo = RampartLevelInfoManager.Instance.GetItem(city.BaseInfo.RampartLevel + 1);
			// The share of the cost that comes back is decided by the city.
			double backRate = city.GetCancelBackRate();
			ArrayList mineBackInfo;
			ResourceBackDeal(city, rampartLevelInfo, backRate, out mineBackInfo);

			DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveCancelRampartBuildUpgradeDealItem(city, new DbAccessItem.OnFinishAsync(OnSaveCancelRampartBuildUpgradeDealFinish), new object[] { city, city.BaseInfo.RampartLevel + 1 }, true);
			DbAccessPool.MainDbAccess.Push(dbAccessItem);

			// Kill before clearing the id, for the same reason as in the official cancel.
			SortedParamTimer.GetInstance().KillTimer(city.BaseInfo.RampartBuildTimerID);
			city.BaseInfo.RampartBuildTimerID = -1;

			// Frees the slot counted for this build.
			city.CurrBuildUpgradeNum--;

			return new ErrInfo();
		}

		/// <summary>
		/// Logs a failed rampart cancel save with the level that was being built.
		/// </summary>
		private void OnSaveCancelRampartBuildUpgradeDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			int targetLevel = (int)dbAccessItem.FinishParams[1];

			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveCancelRampartBuildUpgradeDeal Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.",
					city.CityID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		/// <summary>
		/// Same flow as the official backout, except that no map field is updated and the log tag
		/// uses Pos=0.
		/// </summary>
		public ErrInfo RampartBuildBackoutDeal(PlayerCityInfo city, Boolean directBackout)
		{
			ErrInfo errInfo = new ErrInfo();
			DateTime currDateTime = FengShenNetwork.Instance.GetTime(0);
			
			if(directBackout)
			{
				PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
				
				if(player == null)
				{
					errInfo.ErrCode = 1;
					errInfo.ErrMsg = StringConfig.Instance.GetString("127");
					return errInfo;
				}
                int index = 4918;
                GoodsInfo goods = GoodsManager.Instance.GetGoods(index);
                int goodsNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, null);
                // Same fixed goods and amount as the official direct backout.
                errInfo = player.AsyncConsumeBagGoods(index, goodsNum, 0, "City=" + city.CityID.ToString() + ",Build=Rampart,Pos=" + 0.ToString(), true);

				if(errInfo.ErrCode == 0)
				{
					if (ConfigInfo.Instance.NoSave) return errInfo;
					int rampartLevelBackUp = city.BaseInfo.RampartLevel;
					// The rampart disappears in one step. The save below then records level 0 as
					// its target.
					city.BaseInfo.RampartLevel = 0;

					// The upgrade save generator is reused for backouts, with the backout
					// callback.
					DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveRampartBuildUpgradeDealItem(city, null, new DbAccessItem.OnFinishAsync(OnSaveRampartBuildBackoutDealFinish), new object[] { city, city.BaseInfo.RampartLevel, directBackout }, true);
					DbAccessPool.MainDbAccess.Push(dbAccessItem);
				}
				else
				{
					errInfo.ErrCode += 10;
					errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goods.GoodsName) + errInfo.ErrMsg + ")";
				}
			}
			else
			{
				// Timed backout: status, start and duration are set, and the level stays until the
				// timer ends.
				city.BaseInfo.RampartBuildStatus = EnumBuildStatus.BackOuting;
				city.BaseInfo.RampartBuildStartTime = currDateTime;
				city.BaseInfo.RampartBuildSpend = city.GetRampartBackoutTimeSpend(city.BaseInfo.RampartLevel);
				if (ConfigInfo.Instance.NoSave) return errInfo;
				// Level - 1 is only the logged target; at level 1 this logs 0.
				DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveRampartBuildUpgradeDealItem(city, null, new DbAccessItem.OnFinishAsync(OnSaveRampartBuildBackoutDealFinish), new object[] { city, city.BaseInfo.RampartLevel - 1, directBackout }, true);
				DbAccessPool.MainDbAccess.Push(dbAccessItem);
				city.Emperor.AddRampartBuildTimer(city, false);
			}
			return errInfo;
		}

		/// <summary>
		/// Unpacks city, target level and directBackout by index, in the order built by
		/// RampartBuildBackoutDeal.
		/// </summary>
		private void OnSaveRampartBuildBackoutDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			int targetLevel = (int)dbAccessItem.FinishParams[1];
			Boolean directBackout = (Boolean)dbAccessItem.FinishParams[2];
				
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveRampartBuildBackoutDeal Fail : CityID = {0}, TargetLevel = {1}, directBackout = {2}, ErrCode = {3}, ErrMsg = {4}.",
					city.CityID, targetLevel, directBackout, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		/// <summary>
		/// Stops a timed rampart backout: the status goes back to Normal, nothing is refunded, and
		/// the save, timer kill and counter decrement run without a NoSave check.
		/// </summary>
		public ErrInfo CancelRampartBuildBackoutDeal(PlayerCityInfo city)
		{
			EnumBuildStatus oldStatus = city.BaseInfo.RampartBuildStatus;
			city.BaseInfo.RampartBuildStatus = EnumBuildStatus.Normal;

			// Level - 1 is the level the backout was heading for, passed only for the log.
			DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveCancelRampartBuildUpgradeDealItem(city, new DbAccessItem.OnFinishAsync(OnSaveCancelRampartBuildBackoutDealFinish), new object[] { city, city.BaseInfo.RampartLevel - 1 }, true);
			DbAccessPool.MainDbAccess.Push(dbAccessItem);

			SortedParamTimer.GetInstance().KillTimer(city.BaseInfo.RampartBuildTimerID);
			city.BaseInfo.RampartBuildTimerID = -1;

			city.CurrBuildUpgradeNum--;

			return new ErrInfo();
		}

		/// <summary>
		/// Logs a failed save of a cancelled rampart backout.
		/// </summary>
		private void OnSaveCancelRampartBuildBackoutDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			int targetLevel = (int)dbAccessItem.FinishParams[1];
				
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveCancelRampartBuildBackoutDeal Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.",
					city.CityID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		/// <summary>
		/// Same flow as OfficialBuildAccelerateDeal, applied to the rampart spend, start time and
		/// timer.
		/// </summary>
		public ErrInfo RampartBuildAccelerateDeal(PlayerCityInfo city, int cimeliaID, out int prolongTime)
		{
			ErrInfo errInfo = new ErrInfo();
			prolongTime = 0;
			
			PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
			
			if(player == null)
			{
				errInfo.ErrCode = 1;
				errInfo.ErrMsg = StringConfig.Instance.GetString("127");
				return errInfo;
			}

			GoodsInfo goods = GoodsManager.Instance.GetGoods(cimeliaID);
			int goodsNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, null);
			long lastSpendMilliseconds = TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(city.BaseInfo.RampartBuildSpend);
			long currSpendMilliseconds = lastSpendMilliseconds;
			
			// False from the helper gives code 2 and leaves the bag and timer as they were.
			if(GoodsMaintenanceInfo.CalcInteriorSpeedUp(goods, 1, ref currSpendMilliseconds))
			{
				errInfo = player.AsyncConsumeBagGoods(cimeliaID, goodsNum, 0, "City=" + city.CityID.ToString() + ",Build=Rampart,Oper=" + city.BaseInfo.RampartBuildStatus.ToString() + ",Level=" + city.BaseInfo.RampartLevel.ToString() + ",Pos=" + 0.ToString(), true);
				
				if(errInfo.ErrCode == 0)
				{
					if (ConfigInfo.Instance.NoSave) return errInfo;
					// Milliseconds removed from the remaining build time, returned to the caller.
					prolongTime = (int)(lastSpendMilliseconds - currSpendMilliseconds);
					city.BaseInfo.RampartBuildSpend = TimeSpendInfo.ConvertTimeSpendInfoFromMilliseconds(currSpendMilliseconds);

					DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveRampartBuildAccelerateDealItem(city, new DbAccessItem.OnFinishAsync(OnSaveRampartBuildAccelerateDealFinish), new object[] { city, city.BaseInfo.RampartLevel + 1 }, true);
					DbAccessPool.MainDbAccess.Push(dbAccessItem);

					// The finish time is recomputed from the original start plus the reduced
					// spend.
					DateTime lastExceedTime = city.BaseInfo.RampartBuildSpend.CalcTargetTime(city.BaseInfo.RampartBuildStartTime);
					SortedParamTimer.GetInstance().ProlongTimer(city.BaseInfo.RampartBuildTimerID, lastExceedTime);
				}
				else
				{
					errInfo.ErrCode += 10;
					errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goods.GoodsName) + errInfo.ErrMsg + ")";
				}
			}
			else
			{
				errInfo.ErrCode = 2;
				errInfo.ErrMsg = StringConfig.Instance.GetString("129");
			}

			return errInfo;
		}

		/// <summary>
		/// Logs a failed rampart accelerate save.
		/// </summary>
		private void OnSaveRampartBuildAccelerateDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			int targetLevel = (int)dbAccessItem.FinishParams[1];

			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveRampartBuildAccelerateDeal Fail : CityID = {0}, TargetLevel = {1}, ErrCode = {2}, ErrMsg = {3}.",
					city.CityID, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		//
		// For General Cities Build
		//

		// Must call in State Normal
		public ErrInfo GeneralBuildUpgradeDeal(PlayerCityInfo city, CityBuildInfoBase cityBuild, int doubleNum)
		{
			#region 检查权限
			// Same capping as the rampart, but the config field depends on the building kind.
			int maxLevel = OfficialLevelInfoManager.Instance.GetMaxLevel();

			string temp = HTBaseFunc.GetParmStr(ConfigInfo.Instance.BuildLevelLimitForCityType, city.CityType.ToString());
			string gap = ",";
			int pos = 0;
			// Resource buildings read field 1 and all others field 0. With an entry of "15,20",
			// manage buildings cap at 15 and resource buildings at 20.
			if (cityBuild is CityResourceBuildInfo)
				pos = 1;

            string cityTypeLimit = HTBaseFunc.DepartStr(temp, gap, pos);
            int param = HTBaseFunc.StringToInt32("0" + cityTypeLimit);
			if (city.Emperor.OfficialPos.Grade >= 17 && city.CityType == 0)
				param += 5;
			if (city.Emperor.OfficialPos.Grade > 17 && city.CityType == 0)
				param += 5;
			maxLevel = Math.Min(maxLevel, param);

			// The refusal names the building in message 131.
			if (cityBuild.Level >= maxLevel)
				return new ErrInfo(101, string.Format(StringConfig.Instance.GetString("131"), cityBuild.BuildItem.BuildName));
			#endregion

			// The level itself stays until completion. A target of 1 means a new building, which
			// must also be added to the city below.
			int RealTargetLevel = cityBuild.Level + 1;
			if (RealTargetLevel == 1)
				cityBuild.BuildStatus = EnumBuildStatus.Building;
			else
				cityBuild.BuildStatus = EnumBuildStatus.Upgrading;
			cityBuild.BuildStartTime = FengShenNetwork.Instance.GetTime(0);
			cityBuild.BuildSpend = city.GetGeneralBuildTimeSpend(cityBuild.BuildItem, RealTargetLevel, doubleNum);

			// Cleared so that no stale id is left before AddGeneralBuildTimer runs at the end.
			cityBuild.BuildTimerID = -1;

			BuildLevelInfoBase buildLevelInfo = cityBuild.BuildItem.GetLevelInfo(RealTargetLevel);
			ArrayList mineConsumeInfo;
			ResourceConsumeDeal(city, buildLevelInfo, 1, doubleNum, out mineConsumeInfo);

			ArrayList cimeliaConsumInfo;
			// Cimelia cost applies only in city type 0; other types get an empty consume list.
			if(city.CityType==0)
			    CimeliaConsumeDeal(city, buildLevelInfo, 1, doubleNum, out cimeliaConsumInfo);
		    else
			    cimeliaConsumInfo = new ArrayList();

			if (ConfigInfo.Instance.NoSave) return new ErrInfo();
			// Each cast checks the runtime type, so a build that is neither a resource nor a
			// manage build throws InvalidCastException here.
			CityBuildInfoBase tempCityBuild = null;
			if (cityBuild is CityResourceBuildInfo)
				tempCityBuild = (CityResourceBuildInfo)cityBuild;
			else
				tempCityBuild = (CityManageBuildInfo)cityBuild;
			// FinishParams order (city, build, isResource, doubleNum, target level) matches the
			// indexes in OnSaveGeneralBuildUpgradeDealFinish.
			DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveGeneralBuildUpgradeDealItem(city, tempCityBuild, null, new DbAccessItem.OnFinishAsync(OnSaveGeneralBuildUpgradeDealFinish), new object[] { city, cityBuild, cityBuild is CityResourceBuildInfo, doubleNum, RealTargetLevel }, true);
			DbAccessPool.MainDbAccess.Push(dbAccessItem);

			// A new building is added to the city only after its save is queued. Under NoSave the
			// method returned above, so it is never added.
			if (RealTargetLevel == 1)
			{
				if (cityBuild is CityResourceBuildInfo)
					city.AddResourceBuild((CityResourceBuildInfo)cityBuild);
				else
					city.AddManageBuild((CityManageBuildInfo)cityBuild);
			}

			AddGeneralBuildTimer(city, cityBuild, false);

			return new ErrInfo();
		}

		/// <summary>
		/// Unpacks five FinishParams by index and logs the building's NamedID and Position on
		/// failure.
		/// </summary>
		private void OnSaveGeneralBuildUpgradeDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			CityBuildInfoBase cityBuild = (CityBuildInfoBase)dbAccessItem.FinishParams[1];
			Boolean isResourceBuild = (Boolean)dbAccessItem.FinishParams[2];
			int doubleNum = (int)dbAccessItem.FinishParams[3];
			int targetLevel = (int)dbAccessItem.FinishParams[4];

			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveGeneralBuildUpgradeDeal Fail : CityID = {0}, CityBuild = {1}, BuildPos = {2}, TargetLevel = {3}, ErrCode = {4}, ErrMsg = {5}.",
					 city.CityID, cityBuild.BuildItem.NamedID, cityBuild.Position, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		/// <summary>
		/// Reverts a general upgrade to Normal, refunds part of the next-level cost and, for a
		/// first-time build, removes the building. Under NoSave it stops right after the status
		/// change.
		/// </summary>
		public ErrInfo CancelGeneralBuildUpgradeDeal(PlayerCityInfo city, CityBuildInfoBase cityBuild)
		{
			EnumBuildStatus oldStatus = cityBuild.BuildStatus;
			cityBuild.BuildStatus = EnumBuildStatus.Normal;

			if (ConfigInfo.Instance.NoSave) return new ErrInfo();
			// Level + 1 is the level being built, since the level is not raised until completion.
			BuildLevelInfoBase buildLevelInfo = cityBuild.BuildItem.GetLevelInfo(cityBuild.Level + 1);
			double backRate = city.GetCancelBackRate();
			ArrayList mineBackInfo;
			ResourceBackDeal(city, buildLevelInfo, backRate, out mineBackInfo);

			CityBuildInfoBase tempCityBuild = null;
			if (cityBuild is CityResourceBuildInfo)
				tempCityBuild = (CityResourceBuildInfo)cityBuild;
			else
				tempCityBuild = (CityManageBuildInfo)cityBuild;
			DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveCancelGeneralBuildUpgradeDealItem(city, tempCityBuild, new DbAccessItem.OnFinishAsync(OnSaveCancelGeneralBuildUpgradeDealFinish), new object[] { city, cityBuild, cityBuild is CityResourceBuildInfo, cityBuild.Level + 1 }, true);
			DbAccessPool.MainDbAccess.Push(dbAccessItem);

			// Level 0 means the cancelled action was the first construction, so the unfinished
			// building is taken out of the city by its Position.
			if (cityBuild.Level == 0)
			{
				if (cityBuild is CityResourceBuildInfo)
					city.RemoveResourceBuild(cityBuild.Position);
				else
					city.RemoveManageBuild(cityBuild.Position);
			}

			// Kill the timer while its id is still set, then mark it unset.
			SortedParamTimer.GetInstance().KillTimer(cityBuild.BuildTimerID);
			cityBuild.BuildTimerID = -1;

			city.CurrBuildUpgradeNum--;

			return new ErrInfo();
		}

		/// <summary>
		/// Logs a failed save of a cancelled general upgrade with the level that was being built.
		/// </summary>
		private void OnSaveCancelGeneralBuildUpgradeDealFinish(DbAccessItem dbAccessItem)
		{
			PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
			CityBuildInfoBase cityBuild = (CityBuildInfoBase)dbAccessItem.FinishParams[1];
			Boolean isResourceBuild = (Boolean)dbAccessItem.FinishParams[2];
			int targetLevel = (int)dbAccessItem.FinishParams[3];

			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("SaveCancelGeneralBuildUpgradeDeal Fail : CityID = {0}, CityBuild = {1}, BuildPos = {2}, TargetLevel = {3}, ErrCode = {4}, ErrMsg = {5}.",
					 city.CityID, cityBuild.BuildItem.NamedID, cityBuild.Position, targetLevel, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}

		// Must call in State Normal
		public ErrInfo GeneralBuildBackoutDeal(PlayerCityInfo city, CityBuildInfoBase cityBuild, Boolean directBackout)
		{
			// Default result, returned as success when no branch sets an error.
			ErrInfo errInfo = new ErrInfo();
			DateTime currDateTime = FengShenNetwork.Instance.GetTime(0);
			
			if(directBackout)
			{
				PlayerInfo player = PlayerManager.Instance.GetPlayer(city.Emperor.UserID);
				
				if(player == null)
				{
					errInfo.ErrCode = 1;
					errInfo.ErrMsg = StringConfig.Instance.GetString("127");
					return errInfo;
				}
                 int index = 4918;
                 GoodsInfo goods = GoodsManager.Instance.GetGoods(index);
                 int goodsNum = GoodsMaintenanceInfo.GetGoodsConsumeNum(goods, null);
                 // The tag uses the building's name and real Position, unlike the fixed positions
                 // of the official building and rampart.
                 errInfo = player.AsyncConsumeBagGoods(index, goodsNum, 0, "City=" + city.CityID.ToString() + ",Build=" + cityBuild.BuildItem.BuildName + ",Pos=" + cityBuild.Position.ToString(), true);

				if(errInfo.ErrCode == 0)
				{
					if (ConfigInfo.Instance.NoSave) return errInfo;
					int tempLevel = cityBuild.Level;
					// Setting the level to 0 first means the save below records 0 as its target.
					cityBuild.Level = 0;

					CityBuildInfoBase tempCityBuild = null;
					if (cityBuild is CityResourceBuildInfo)
						tempCityBuild = (CityResourceBuildInfo)cityBuild;
					else
						tempCityBuild = (CityManageBuildInfo)cityBuild;
					// FinishParams order (city, build, isResource, level, directBackout) must
					// match the indexes read by OnSaveGeneralBuildBackoutDealFinish.
					DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveGeneralBuildBackoutDealItem(city, tempCityBuild, new DbAccessItem.OnFinishAsync(OnSaveGeneralBuildBackoutDealFinish), new object[] { city, cityBuild, cityBuild is CityResourceBuildInfo, cityBuild.Level, directBackout }, true);
					DbAccessPool.MainDbAccess.Push(dbAccessItem);

					// Remove
					if (cityBuild is CityResourceBuildInfo)
						city.RemoveResourceBuild(cityBuild.Position);
					else
						city.RemoveManageBuild(cityBuild.Position);
				}
				else
				{
					// The error code is shifted by 10 and the message wrapped, as in the official
					// and rampart backouts.
					errInfo.ErrCode += 10;
					errInfo.ErrMsg = string.Format(StringConfig.Instance.GetString("128"), goods.GoodsName) + errInfo.ErrMsg + ")";
				}
			}
			else
			{
				// Timed backout: the level stays at its current value, and duration depends on
				// building type and level.
				cityBuild.BuildStatus = EnumBuildStatus.BackOuting;
				cityBuild.BuildStartTime = currDateTime;
				cityBuild.BuildSpend = city.GetGeneralBackoutTimeSpend(cityBuild.BuildItem, cityBuild.Level);
				if (ConfigInfo.Instance.NoSave) return errInfo;
				CityBuildInfoBase tempCityBuild = null;
				if (cityBuild is CityResourceBuildInfo)
					tempCityBuild = (CityResourceBuildInfo)cityBuild;
				else
					tempCityBuild = (CityManageBuildInfo)cityBuild;
				// Level - 1 is the logged target; for example, a level-4 building logs 3.
				DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenSaveGeneralBuildBackoutDealItem(city, tempCityBuild, new DbAccessItem.OnFinishAsync(OnSaveGeneralBuildBackoutDealFinish), new object[] { city, cityBuild, cityBuild is CityResourceBuildInfo, cityBuild.Level - 1, directBackout }, true);
				DbAccessPool.MainDbAccess.Push(dbAccessItem);
				// Registered after the save is queued; under NoSave the method has already
				// returned.
				city.Emperor.AddGeneralBuildTimer(city, cityBuild, false);
			}
			return errInfo;
		}
	}
}
