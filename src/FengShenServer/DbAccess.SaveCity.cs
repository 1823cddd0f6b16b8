/*
 * Persists and loads game data through stored procedures and plain SQL, all run on the shared
 * helper _htdbf. The synchronous methods take lock(this), fill an ArrayList of parameters, run one
 * procedure and turn its return code into an ErrInfo: -9999 takes the helper's last error text,
 * and any other nonzero code becomes "ErrCode=" text. SaveCityInfo writes the city row, then its
 * resources through SaveCityResourceInfo, and decides commit or rollback for both together. The
 * goods-receipt and famous-city methods instead build DbAccessItem work, push it to
 * DbAccessPool.MainDbAccess and return at once; their finish callbacks unpack FinishParams and log
 * any failure.
 */
using System;
using System.Collections;
using System.Data;
using ServerUtility;

namespace FengShenServer
{
	/// <summary>
	/// Do DataBase!
	/// </summary>
	public partial class DbAccess
	{
		/// <summary>
		/// 保存城市
		/// </summary>
		/// <param name="city"></param>
		/// <param name="notCommit">不提交数据</param>
		/// <returns></returns>
		public ErrInfo SaveCityInfo(PlayerCityInfo city, bool notCommit)
		{
			// Starts as the success result and is returned as is when both the city procedure and
			// every resource save return 0.
			ErrInfo ei = new ErrInfo();
			// The lock covers the city save and the nested resource saves, so two threads cannot
			// interleave procedure calls on _htdbf within one city's transaction.
			lock(this)
			{
				// 保存城市信息
				ArrayList arrSPParam = new ArrayList();
				// One parameter object is reused for each field: every GenStoredProcedureParam
				// result is appended in turn, so the list order is the order the fields are added
				// below.
				HTDBBaseFunc.StoredProcedureParam SPParam;
				SPParam = _htdbf.GenStoredProcedureParam("p_cityID", "int", city.CityID);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_userID", "int", city.Emperor.UserID);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_cityName", "varchar", city.CityName);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_posX", "smallint", city.Position.X);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_posY", "smallint", city.Position.Y);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_cityType", "tinyint", city.CityType);
				arrSPParam.Add(SPParam);
				// The bool goes to a tinyint column as 1 or 0.
				SPParam = _htdbf.GenStoredProcedureParam("p_isMainCity", "tinyint", (city.IsMainCity?1:0));
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_takeTime", "datetime", city.TakeTime);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_buildTime", "datetime", city.BuildTime);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_lastUpdateTime", "datetime", city.LastUpdateTime);
				arrSPParam.Add(SPParam);
				// Status is always sent as 1, whatever state the city object holds.
				SPParam = _htdbf.GenStoredProcedureParam("p_status", "tinyint", 1);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_officialLevel", "tinyint", city.BaseInfo.OfficialLevel);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_officialBuildStatus", "tinyint", (int)city.BaseInfo.OfficialBuildStatus);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_officialBuildStartTime", "datetime", city.BaseInfo.OfficialBuildStartTime);
				arrSPParam.Add(SPParam);
				// A build duration is stored as four separate tinyint columns taken from
				// OfficialBuildSpend's Day, Hour, Minute and Second parts, not as one value.
				SPParam = _htdbf.GenStoredProcedureParam("p_officialBuildSpendDay", "tinyint", city.BaseInfo.OfficialBuildSpend.Day);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_officialBuildSpendHour", "tinyint", city.BaseInfo.OfficialBuildSpend.Hour);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_officialBuildSpendMinute", "tinyint", city.BaseInfo.OfficialBuildSpend.Minute);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_officialBuildSpendSecond", "tinyint", city.BaseInfo.OfficialBuildSpend.Second);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_rampartLevel", "tinyint", city.BaseInfo.RampartLevel);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_rampartBuildStatus", "tinyint", (int)city.BaseInfo.RampartBuildStatus);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_rampartBuildStartTime", "datetime", city.BaseInfo.RampartBuildStartTime);
				arrSPParam.Add(SPParam);
				// The rampart duration is split into Day, Hour, Minute and Second columns in the
				// same way as the official build duration.
				SPParam = _htdbf.GenStoredProcedureParam("p_rampartBuildSpendDay", "tinyint", city.BaseInfo.RampartBuildSpend.Day);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_rampartBuildSpendHour", "tinyint", city.BaseInfo.RampartBuildSpend.Hour);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_rampartBuildSpendMinute", "tinyint", city.BaseInfo.RampartBuildSpend.Minute);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_rampartBuildSpendSecond", "tinyint", city.BaseInfo.RampartBuildSpend.Second);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_morale", "tinyint", city.BaseInfo.Morale);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_complain", "tinyint", city.BaseInfo.Complain);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_taxRate", "tinyint", city.BaseInfo.TaxRate);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_population", "int", city.BaseInfo.Population);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_gold",	"int", city.BaseInfo.Gold);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_feteNum",	"int", city.BaseInfo.FeteNum);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_lastRobbedTime", "datetime", city.LastRobbedTime);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_robbedCountToday", "int", city.RobbedCountToday);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_state", "tinyint", city.State);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_stateChangeTime", "datetime", city.StateChangeTime);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_enslaveFreeType", "tinyint", city.EnslaveFreeType);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_enslaveFreeTime", "datetime", city.EnslaveFreeTime);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_Endurance", "int", city.Endurance);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_EnduranceChangeTime", "datetime", city.EnduranceChangeTime);
				arrSPParam.Add(SPParam);

				// The flag is raised before the call. This method then ends the work itself with
				// CommitTransaction or RollbackTransaction, unless notCommit is set.
				_htdbf.HoldDbTransNoCommit = true;

				// A return of 0 is success. Any other value is an error code from the procedure or
				// the helper.
				int ret = _htdbf.ExecStoredProcedure("xsp_SaveCityInfo", ref arrSPParam, "");
				if(ret != 0)
				{
					ei.ErrCode = ret;
					switch(ret)
					{
						// -9999 means the helper's own error text is available. For example, ret 3
						// falls to the default branch and gives "ErrCode=3".
						case -9999:
							ei.ErrMsg = _htdbf.GetLastError();
							break;
						default:
							ei.ErrMsg = "ErrCode="+ret;
							break;
					}
					// With notCommit true, even a failed city save is not rolled back here, so the
					// caller must end the work.
					if(!notCommit)
						_htdbf.RollbackTransaction();
				}
				else
				{
					// 保存城市资源
					ei = SaveCityResourceInfo(city);
					
					if(!notCommit)
					{
						// City and resources are committed or rolled back as one unit: a single
						// failing resource rolls back the city row too.
						if(ei.ErrCode == 0)
							_htdbf.CommitTransaction();
						else
							_htdbf.RollbackTransaction();
					}
				}
			}
			return ei;
		}
		/// <summary>
		/// 保存城市资源
		/// </summary>
		/// <param name="city"></param>
		/// <returns></returns>
		private ErrInfo SaveCityResourceInfo(PlayerCityInfo city)
		{
			// With an empty ResourceList the loop never runs and this fresh ErrInfo comes back
			// untouched.
			ErrInfo ei = new ErrInfo();
			// 保存城市资源
			foreach(CityResourceInfo cri in city.BaseInfo.ResourceList.Values)
			{
				// A fresh parameter list is built for each resource, because each resource is a
				// separate procedure call.
				ArrayList arrSPParam = new ArrayList();
				HTDBBaseFunc.StoredProcedureParam SPParam = _htdbf.GenStoredProcedureParam("p_cityID", "int", city.CityID);
				arrSPParam.Add(SPParam);
				// NamedID is cast to int before it is sent as a smallint.
				SPParam = _htdbf.GenStoredProcedureParam("p_namedID", "smallint", (int)cri.ResourceItem.NamedID);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_num", "bigint", cri.Num);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_workOpenRate", "tinyint", cri.WorkOpenRate);
				arrSPParam.Add(SPParam);
				
				// The flag is raised again before every resource call, just as before the city
				// call.
				_htdbf.HoldDbTransNoCommit = true;

				int ret = _htdbf.ExecStoredProcedure("xsp_SaveCityResourceInfo", ref arrSPParam, "");
				if(ret != 0)
				{
					ei.ErrCode = ret;
					switch(ret)
					{
						case -9999:
							ei.ErrMsg = _htdbf.GetLastError();
							break;
						default:
							ei.ErrMsg = "ErrCode="+ret;
							break;
					}
					// Stops at the first failing resource. Resources already written in this loop
					// stay pending until the caller rolls back.
					break;
				}
			}
			return ei;
		}
		// 保存周期性数据
		private ErrInfo SaveRegularityData(PlayerCityInfo city)
		{
			// Writes the user's reputation and several city figures in one procedure call. It
			// takes no lock and never commits or rolls back, so whoever calls it owns both.
			ErrInfo ei = new ErrInfo();
			// 保存周期性数据
			ArrayList arrSPParam = new ArrayList();
			HTDBBaseFunc.StoredProcedureParam SPParam = _htdbf.GenStoredProcedureParam("p_userID", "int", city.Emperor.UserID);
			arrSPParam.Add(SPParam);
			SPParam = _htdbf.GenStoredProcedureParam("p_cityID", "int", city.CityID);
			arrSPParam.Add(SPParam);
			// Reputation comes from the city's Emperor, not from BaseInfo, and is sent as bigint.
			SPParam = _htdbf.GenStoredProcedureParam("p_reputation", "bigint", city.Emperor.Reputation);
			arrSPParam.Add(SPParam);
			SPParam = _htdbf.GenStoredProcedureParam("p_morale", "tinyint", city.BaseInfo.Morale);
			arrSPParam.Add(SPParam);
			SPParam = _htdbf.GenStoredProcedureParam("p_complain", "tinyint", city.BaseInfo.Complain);
			arrSPParam.Add(SPParam);
			SPParam = _htdbf.GenStoredProcedureParam("p_population", "int", city.BaseInfo.Population);
			arrSPParam.Add(SPParam);
			SPParam = _htdbf.GenStoredProcedureParam("p_gold",	"int", city.BaseInfo.Gold);
			arrSPParam.Add(SPParam);
				
			// The flag is set here too, but this method neither commits nor rolls back.
			_htdbf.HoldDbTransNoCommit = true;

			int ret = _htdbf.ExecStoredProcedure("xsp_SaveRegularityData", ref arrSPParam, "");
			if(ret != 0)
			{
				ei.ErrCode = ret;
				switch(ret)
				{
					case -9999:
						ei.ErrMsg = _htdbf.GetLastError();
						break;
					default:
						ei.ErrMsg = "ErrCode="+ret;
						break;
				}
			}

			// Only the procedure's return code is reflected. A nonzero code is reported, not
			// thrown.
			return ei;
		}
		/// <summary>
		/// 只保存等级变化的MapFieldInfo
		/// </summary>
		/// <param name="fieldList"></param>
		public int SaveFieldLevel(Hashtable fieldList)
		{
			// Counts attempted saves, not successful ones. Example: 5 fields, 3 with OwnerID and
			// CityID above zero, 1 of which fails, returns 3.
			int result = 0;
			lock(this)
			{
				ErrInfo ei = new ErrInfo();
				// Counts every field visited, owned or not, so the progress line moves through the
				// whole table.
				int nCount = 0;
				
				// Progress is drawn on one console line: resetting CursorLeft to 0 makes each
				// Write overwrite the previous one.
				Console.Write("{0} [1]DEBUG  - SaveFieldLevel...{1}/{2}", 
					FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
					0,
					fieldList.Count);
				Console.CursorLeft = 0;
				foreach(MapFieldInfo fi in fieldList.Values)
				{
					nCount++;
					// Fields without both an owner and a city are skipped, with no database call.
					if(fi.OwnerID > 0 && fi.CityID > 0)
					{
						Console.CursorLeft = 0;
						Console.Write("{0} [1]DEBUG  - SaveFieldLevel...{1}/{2}", 
							FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
							nCount,
							fieldList.Count);
						Console.CursorLeft = 0;
						ArrayList arrSPParam = new ArrayList();
						HTDBBaseFunc.StoredProcedureParam SPParam = _htdbf.GenStoredProcedureParam("p_posX", "smallint", fi.MapPos.X);
						arrSPParam.Add(SPParam);
						SPParam = _htdbf.GenStoredProcedureParam("p_posY", "smallint", fi.MapPos.Y);
						arrSPParam.Add(SPParam);
						SPParam = _htdbf.GenStoredProcedureParam("p_level", "tinyint", fi.Level);
						arrSPParam.Add(SPParam);
						// Incremented before the call, so a failed save still counts toward the
						// returned total.
						result++;
						// This method does not set HoldDbTransNoCommit or commit, unlike the city
						// save.
						int ret = _htdbf.ExecStoredProcedure("xsp_SaveFieldLevel", ref arrSPParam, "");
						// A failure is logged with the field's position, level and owner, and the
						// loop carries on with the next field. Nothing is returned to the caller
						// except the count.
						if(ret != 0)
						{
							ei.ErrCode = ret;
							switch(ret)
							{
								case -9999:
									ei.ErrMsg = _htdbf.GetLastError();
									break;
								default:
									ei.ErrMsg = "ErrCode="+ret;
									break;
							}
							SvLogger.Error("SaveFieldLevel Fail : PosX = {0}, PosY = {1}, Level = {2}, OwnerID = {3}, ErrCode = {4}, ErrMsg = {5}.",
								fi.MapPos.X, fi.MapPos.Y, fi.Level, fi.OwnerID, ei.ErrCode, ei.ErrMsg);
						}
					}
				}
				Console.CursorLeft = 0;
				// The final write shows total/total even when some fields were skipped.
				Console.Write("{0} [1]DEBUG  - SaveFieldLevel...{1}/{2}", 
					FengShenNetwork.Instance.GetTime(0).ToString("yyyy-MM-dd HH:mm:ss,fff"),
					fieldList.Count,
					fieldList.Count);
				Console.CursorLeft = 0;
				// A row of spaces erases the progress text, and the cursor is put back at column 0
				// for the next console output.
				Console.Write("                                                                               ");
				Console.CursorLeft = 0;
			}
			return result;
		}

		/// <summary>
		/// 加载玩家军队
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		public ErrInfo LoadArmyInfo(out DataSet ds)
		{
			ErrInfo ei = new ErrInfo();
			lock(this)
			{
				// The procedure takes no parameters, so the list is passed empty.
				ArrayList arrSPParam = new ArrayList();
				// The DataSet is created before the call, so the out parameter is assigned even
				// when the procedure fails.
				ds = new DataSet();
				int ret = _htdbf.ExecStoredProcedure("xsp_LoadArmyInfo", ref arrSPParam, ref ds, "");
				if(ret != 0)
				{
					ei.ErrCode = ret;
					switch(ret)
					{
						case -9999:
							ei.ErrMsg = _htdbf.GetLastError();
							break;
						default:
							ei.ErrMsg = "ErrCode="+ret;
							break;
					}
				}
			}
			return ei;
		}
		/// <summary>
		/// 加载系统公告信息
		/// </summary>
		/// <param name="loadTime"></param>
		/// <param name="dt"></param>
		/// <returns></returns>
		public ErrInfo LoadBulletinInfo(DateTime loadTime, out DataTable dt)
		{
			ErrInfo ei = new ErrInfo();
			lock(this)
			{
				ArrayList arrSPParam = new ArrayList();
				// loadTime is passed to the procedure as p_now.
				HTDBBaseFunc.StoredProcedureParam SPParam = _htdbf.GenStoredProcedureParam("p_now", "datetime", loadTime);
				arrSPParam.Add(SPParam);
				// As in LoadArmyInfo, dt exists before the call so the caller always gets a table,
				// which may be empty after a failure.
				dt = new DataTable();
				int ret = _htdbf.ExecStoredProcedure("xsp_LoadBulletinInfo", ref arrSPParam, ref dt, "");
				if(ret != 0)
				{
					ei.ErrCode = ret;
					switch(ret)
					{
						case -9999:
							ei.ErrMsg = _htdbf.GetLastError();
							break;
						default:
							ei.ErrMsg = "ErrCode="+ret;
							break;
					}
				}
			}
			return ei;
		}
		/// <summary>
		/// 领取商城物品，原始使用DbAccess
		/// </summary>
		/// <param name="giftCertificateBuyed"></param>
		/// <param name="receiptTime"></param>
		/// <returns></returns>
		public ErrInfo ReceiptMoreBagGoods_old(int userID, string goodsStr, bool giftCertificateBuyed, DateTime receiptTime, int receiptMode)
		{
			// Synchronous version: one procedure receives the whole goods string, and the method
			// commits or rolls back itself.
			ErrInfo ei = new ErrInfo();
			lock(this)
			{
				ArrayList arrSPParam = new ArrayList();
				HTDBBaseFunc.StoredProcedureParam SPParam = _htdbf.GenStoredProcedureParam("p_userID", "int", userID);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_goodsStr", "varchar", goodsStr);
				arrSPParam.Add(SPParam);
				// The flag goes to a bit column as 1 or 0.
				SPParam = _htdbf.GenStoredProcedureParam("p_giftCertificateBuyed", "bit", (giftCertificateBuyed?1:0));
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_receiptTime", "datetime", receiptTime);
				arrSPParam.Add(SPParam);
				// The caller's receiptMode goes in as p_buyMode.
				SPParam = _htdbf.GenStoredProcedureParam("p_buyMode", "tinyint", receiptMode);
				arrSPParam.Add(SPParam);
				 
				_htdbf.HoldDbTransNoCommit = true;

				int ret = _htdbf.ExecStoredProcedure("xsp_ReceiptMoreBagGoods", ref arrSPParam, "");
				if(ret != 0)
				{
					ei.ErrCode = ret;
					switch(ret)
					{
						case -9999:
							ei.ErrMsg = _htdbf.GetLastError();
							break;
						default:
							ei.ErrMsg = "ErrCode="+ret;
							break;
					}
					// Unlike SaveCityInfo, there is no notCommit option: the outcome is always
					// ended here.
					_htdbf.RollbackTransaction();
				}
				else
					_htdbf.CommitTransaction();
			}
			return ei;
		}
		/// <summary>
		/// 领取商城物品
		/// </summary>
		/// <param name="giftCertificateBuyed"></param>
		/// <param name="receiptTime"></param>
		/// <returns></returns>
		public ErrInfo ReceiptMoreBagGoods(int userID, string goodsStr, bool giftCertificateBuyed, DateTime receiptTime, int receiptMode)
		{
			// Returned at once, without waiting for the queued work. This success result does not
			// mean the goods were received.
			ErrInfo ei = new ErrInfo();
			ArrayList arrDbItem = new ArrayList();
			// goodsStr is a ';'-separated list of id=count pairs. Example: "101=2;102=5" queues
			// two items, (101, 2) and (102, 5).
			string[] arrStrGoods = goodsStr.Split(';');
			if(arrStrGoods != null)
			{
				for(int i=0; i<arrStrGoods.Length; i++)
				{
					// "0" is placed in front of whatever DepartStr returns, so an empty part
					// becomes the text "0" rather than an empty string.
					int goodsID = HTBaseFunc.StringToInt32("0"+HTBaseFunc.DepartStr(arrStrGoods[i], "=", 0));
					int goodsNum = HTBaseFunc.StringToInt32("0"+HTBaseFunc.DepartStr(arrStrGoods[i], "=", 1));
					// Every item carries the full original arguments, goodsStr included, so the
					// failure log for any one item shows the whole request.
					DbAccessItem dbItem = DbAccessItemGen.Instance.GenReceiptBagGoodsItem(userID, goodsID, goodsNum,
						0, giftCertificateBuyed, receiptTime, receiptMode,
						new DbAccessItem.OnFinishAsync(OnSaveReceiptMoreBagGoodsFinish),
						new object[]{userID, goodsStr, giftCertificateBuyed, receiptTime, receiptMode}, true);
					arrDbItem.Add(dbItem);
				}
			}
			// Nothing is pushed when no items were built. All items of one call are pushed
			// together as one list.
			if(arrDbItem.Count > 0)
				DbAccessPool.MainDbAccess.Push(arrDbItem);
			return ei;
		}
		/// <summary>
		/// Runs when queued receipt work finishes. FinishParams is read by index in the order the
		/// object array was packed in ReceiptMoreBagGoods, so both places must change together.
		/// </summary>
		private void OnSaveReceiptMoreBagGoodsFinish(DbAccessItem dbAccessItem)
		{
			int	userID = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[0]);
			string goodsStr = HTBaseFunc.NullToStr(dbAccessItem.FinishParams[1]);
			bool giftCertificateBuyed =	HTBaseFunc.NullToBool(dbAccessItem.FinishParams[2]);
			DateTime receiptTime = HTBaseFunc.NullToDateTime(dbAccessItem.FinishParams[3]);
			int		receiptMode = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[4]);
			// Failure is only logged: nothing is retried, and the original caller has already
			// returned.
			if(dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("ReciveMoreBagGoods Fail : UserID = {0}, giftCertificateBuyed = {1}, receiptTime = {2}, receiptMode = {3}, goodsStr = {4}.", 
					userID, giftCertificateBuyed, receiptTime.ToString("yyyy-MM-dd HH:mm:ss"), receiptMode, goodsStr);
			}
		}

		/// <summary>
		/// 领取商城物品
		/// </summary>
		/// <param name="giftCertificateBuyed"></param>
		/// <param name="receiptTime"></param>
		/// <returns></returns>
		public ErrInfo ReceiptMoreBagGoods(string account, string goodsStr, bool giftCertificateBuyed, DateTime receiptTime, int receiptMode)
		{
			// Same flow as the userID overload, keyed by account name. It needs its own callback
			// because FinishParams[0] is a string here.
			ErrInfo ei = new ErrInfo();
			ArrayList arrDbItem = new ArrayList();
			string[] arrStrGoods = goodsStr.Split(';');
			if(arrStrGoods != null)
			{
				for(int i=0; i<arrStrGoods.Length; i++)
				{
					int goodsID = HTBaseFunc.StringToInt32("0"+HTBaseFunc.DepartStr(arrStrGoods[i], "=", 0));
					int goodsNum = HTBaseFunc.StringToInt32("0"+HTBaseFunc.DepartStr(arrStrGoods[i], "=", 1));
					// The account string takes the place of userID in the generated item.
					DbAccessItem dbItem = DbAccessItemGen.Instance.GenReceiptBagGoodsItem(account, goodsID, goodsNum,
						0, giftCertificateBuyed, receiptTime, receiptMode, 
						new DbAccessItem.OnFinishAsync(OnSaveReceiptMoreBagGoodsFinish2), 
						new object[]{account, goodsStr, giftCertificateBuyed, receiptTime, receiptMode}, true);
					arrDbItem.Add(dbItem);
				}
			}
			if(arrDbItem.Count > 0)
				DbAccessPool.MainDbAccess.Push(arrDbItem);
			return ei;
		}
		/// <summary>
		/// Unpacks the account-based FinishParams in the same order they were packed, with index 0
		/// read as a string.
		/// </summary>
		private void OnSaveReceiptMoreBagGoodsFinish2(DbAccessItem dbAccessItem)
		{
			string	account = HTBaseFunc.NullToStr(dbAccessItem.FinishParams[0]);
			string goodsStr = HTBaseFunc.NullToStr(dbAccessItem.FinishParams[1]);
			bool giftCertificateBuyed =	HTBaseFunc.NullToBool(dbAccessItem.FinishParams[2]);
			DateTime receiptTime = HTBaseFunc.NullToDateTime(dbAccessItem.FinishParams[3]);
			int		receiptMode = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[4]);
			if(dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("ReciveMoreBagGoods Fail : Account = {0}, giftCertificateBuyed = {1}, receiptTime = {2}, receiptMode = {3}, goodsStr = {4}.", 
					account, giftCertificateBuyed, receiptTime.ToString("yyyy-MM-dd HH:mm:ss"), receiptMode, goodsStr);
			}
		}
		/// <summary>
		/// 验证登陆名
		/// </summary>
		/// <param name="loginName"></param>
		/// <returns></returns>
		public ErrInfo VerifyLoginName(string loginName)
		{
			// Runs xsp_VerifyLoginName. The outcome is carried only in ErrCode and ErrMsg.
			ErrInfo ei = new ErrInfo();
			lock(this)
			{
				ArrayList arrSPParam = new ArrayList();
				HTDBBaseFunc.StoredProcedureParam SPParam =
					_htdbf.GenStoredProcedureParam("p_LoginName", "varchar", loginName);
				arrSPParam.Add(SPParam);
				int ret = _htdbf.ExecStoredProcedure("xsp_VerifyLoginName", ref arrSPParam, "");
				if(ret != 0)
				{
					ei.ErrCode = ret;
					switch(ret)
					{
						case -9999:
							ei.ErrMsg = _htdbf.GetLastError();
							break;
						default:
							ei.ErrMsg = "ErrCode="+ret;
							break;
					}
				}
			}
			return ei;
		}
		/// <summary>
		/// 玩家注册
		/// </summary>
		/// <param name="loginName"></param>
		/// <param name="password"></param>
		/// <param name="gender"></param>
		/// <param name="age"></param>
		/// <param name="birthday"></param>
		/// <param name="constellation"></param>
		/// <param name="bloodType"></param>
		/// <param name="birthCity"></param>
		/// <param name="bideCity"></param>
		/// <returns></returns>
		public ErrInfo PlayerRegister(string loginName, string password,
			bool gender, byte age, string birthday, string constellation,
			string bloodType, string birthCity, string bideCity)
		{
			// The procedure's return code decides the outcome. Only code 1 gets a message of its
			// own.
			ErrInfo ei = new ErrInfo();
			lock(this)
			{
				ArrayList arrSPParam = new ArrayList();
				HTDBBaseFunc.StoredProcedureParam SPParam = 
					_htdbf.GenStoredProcedureParam("p_LoginName", "varchar", loginName);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_Password", "varchar", password);
				arrSPParam.Add(SPParam);
				// gender goes to a bit column as 1 or 0, and the byte age is sent as int.
				SPParam = _htdbf.GenStoredProcedureParam("p_Gender", "bit", (gender?1:0));
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_Age", "int", age);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_Birthday", "varchar", birthday);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_Constellation", "varchar", constellation);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_BloodType", "varchar", bloodType);
				arrSPParam.Add(SPParam);
				SPParam = _htdbf.GenStoredProcedureParam("p_BirthCity", "varchar", birthCity);
				arrSPParam.Add(SPParam);
				SPParam = 
					_htdbf.GenStoredProcedureParam("p_BideCity", "varchar", bideCity);
				arrSPParam.Add(SPParam);
				int ret = _htdbf.ExecStoredProcedure("xsp_PlayerRegister", ref arrSPParam, "");
				if(ret != 0)
				{
					ei.ErrCode = ret;
					switch(ret)
					{
						case -9999:
							ei.ErrMsg = _htdbf.GetLastError();
							break;
						// Code 1 takes its message from StringConfig entry "2" instead of the
						// generic "ErrCode=" text.
						case 1:
							ei.ErrMsg = StringConfig.Instance.GetString("2");	// 登陆名已经存在
							break;
						default:
							ei.ErrMsg = "ErrCode="+ret;
							break;
					}
				}
			}
			return ei;
		}

		/// <summary>
		/// 玩家注册
		/// </summary>
		/// <param name="loginName"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public ErrInfo PlayerRegister(string loginName, string password)
		{
			// Fills the profile fields with false, age 0 and empty strings, and leaves all
			// handling to the full overload.
			return PlayerRegister(loginName, password, false, 0, "", "", "", "", "");
		}

		/// <summary>
		/// 加载一个名将，同时把正确的数据保存到cityinfo表中。
		/// </summary>
		/// <returns></returns>
		public ErrInfo LoadAndChangeFamousCityInfo(int the_UserID, int the_CityID, out DataTable dt)
		{
			// ErrCode reflects only the read. The queued copy reports failure through
			// OnSaveFamousCityFinish alone.
			ErrInfo ei = new ErrInfo();
			lock(this)
			{
				// UserID and CityID are int parameters formatted straight into the SQL text.
				string sql = string.Format("select * from famouscityinfo_unite where UserID = {0} and CityID = {1}",
					the_UserID, the_CityID);
				dt = new DataTable();
				// When the read fails, the error is recorded but the code below still inspects dt.
				if(!_htdbf.OpenDataTable(ref dt, sql, ""))
				{
					ei.ErrCode = -9999;
					ei.ErrMsg = _htdbf.GetLastError();
				}
				// The copy into cityinfo is queued only when exactly one row was read. Zero or
				// several rows leave cityinfo unchanged.
				if(dt != null && dt.Rows.Count == 1)
				{
					// The delete and the insert are queued together as one transaction, so a failed
					// insert rolls the delete back; a failure is only logged.
					sql = string.Format("delete from cityinfo where cityid = {0};", the_CityID);
					ArrayList arrDbItem = new ArrayList();
					sql += string.Format("insert into cityinfo select * from famouscityinfo_unite where UserID = {0} and CityID = {1}",
						the_UserID, the_CityID);
					// The delete and insert go as one SQL string in a single DbAccessItem, and the
					// ids are packed for the callback.
					DbAccessItem dbItem = new DbAccessItem(sql, 
						new DbAccessItem.OnFinishAsync(OnSaveFamousCityFinish), 
						new object[]{the_UserID, the_CityID}, true);
					arrDbItem.Add(dbItem);
					DbAccessPool.MainDbAccess.Push(arrDbItem);
				}
			}
			return ei;
		}
		private void OnSaveFamousCityFinish(DbAccessItem dbAccessItem)
		{
			// Index 0 is the user id and index 1 the city id, matching the object array packed
			// when the work was queued.
			int	the_UserID = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[0]);
			int the_CityID = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[1]);
			if(dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("LoadAndChangeFamousCityInfo Fail : UserID = {0}, CityID = {1}.", 
					the_UserID, the_CityID);
			}
		}
		/// <summary>
		/// 加载一个名将城市资源信息，同时把正确的数据保存到CityResourceInfo表中。
		/// </summary>
		/// <returns></returns>
		public ErrInfo LoadAndChangeFamousCityResInfo(int the_UserID, int the_CityID, out DataTable dt)
		{
			// Follows the same read-then-queue flow as LoadAndChangeFamousCityInfo for the city's
			// resources.
			ErrInfo ei = new ErrInfo();
			lock(this)
			{
				string sql = string.Format("select * from famouscityresourceinfo_unite where UserID = {0} and CityID = {1}",
					the_UserID, the_CityID);
				dt = new DataTable();
				if(!_htdbf.OpenDataTable(ref dt, sql, ""))
				{
					ei.ErrCode = -9999;
					ei.ErrMsg = _htdbf.GetLastError();
				}
				// Only a null table is checked, so the copy is queued even when no rows were read.
				if(dt != null)
				{
					// The delete is queued with the insert as one transaction.
					sql = string.Format("delete from cityresourceinfo where cityid = {0};", the_CityID);
					ArrayList arrDbItem = new ArrayList();
					// Only the four named columns are copied. The UserID used to select rows from
					// the source table is not written into cityresourceinfo.
					sql += string.Format("insert into cityresourceinfo(CityID, NamedID, Num, WorkOpenRate) select CityID, NamedID, Num, WorkOpenRate from famouscityresourceinfo_unite where UserID = {0} and CityID = {1}",
						the_UserID, the_CityID);
					DbAccessItem dbItem = new DbAccessItem(sql, 
						new DbAccessItem.OnFinishAsync(OnSaveFamousCityRseFinish), 
						new object[]{the_UserID, the_CityID}, true);
					arrDbItem.Add(dbItem);
					DbAccessPool.MainDbAccess.Push(arrDbItem);
				}
			}
			return ei;
		}
		private void OnSaveFamousCityRseFinish(DbAccessItem dbAccessItem)
		{
			// Unpacks the user and city ids in the order they were queued, and logs only when the
			// work's ErrCode is nonzero.
			int	the_UserID = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[0]);
			int the_CityID = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[1]);
			if(dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("LoadAndChangeFamousCityResInfo Fail : UserID = {0}, CityID = {1}.", 
					the_UserID, the_CityID);
			}
		}
		/// <summary>
		/// 加载一个名将城市内政信息信息，同时把正确的数据保存到CityManageBuildInfo表中。
		/// </summary>
		/// <returns></returns>
		public ErrInfo LoadAndChangeFamousCityManageBuildInfo(int the_UserID, int the_CityID, out DataTable dt)
		{
			// Same read-then-queue flow, for the city's internal buildings.
			ErrInfo ei = new ErrInfo();
			lock(this)
			{
				string sql = string.Format("select * from famouscitymanagebuildinfo_unite where UserID = {0} and CityID = {1}",
					the_UserID, the_CityID);
				dt = new DataTable();
				if(!_htdbf.OpenDataTable(ref dt, sql, ""))
				{
					ei.ErrCode = -9999;
					ei.ErrMsg = _htdbf.GetLastError();
				}
				// Existing buildings are deleted whatever the row count, in the same queued
				// transaction as the copy, which reports failure only through
				// OnSaveFamousCityManageBuildFinish.
				if(dt != null)
				{
					sql = string.Format("delete from citymanagebuildinfo where cityid = {0};", the_CityID);
					ArrayList arrDbItem = new ArrayList();
					// The insert lists its eleven target columns explicitly, and the select reads
					// the same columns in the same order, so both lists must change together.
					sql += string.Format("insert into citymanagebuildinfo"+
					"(CityID,Position,NamedID,Level,OperData,BuildStatus,BuildStartTime,BuildSpendDay,BuildSpendHour,BuildSpendMinute,BuildSpendSecond)"+
					" select CityID,Position,NamedID,Level,OperData,BuildStatus,BuildStartTime,BuildSpendDay,BuildSpendHour,BuildSpendMinute,BuildSpendSecond"+
					" from famouscitymanagebuildinfo_unite where UserID = {0} and CityID = {1}",
						the_UserID, the_CityID);
					DbAccessItem dbItem = new DbAccessItem(sql, 
						new DbAccessItem.OnFinishAsync(OnSaveFamousCityManageBuildFinish), 
						new object[]{the_UserID, the_CityID}, true);
					arrDbItem.Add(dbItem);
					DbAccessPool.MainDbAccess.Push(arrDbItem);
				}
			}
			return ei;
		}
		private void OnSaveFamousCityManageBuildFinish(DbAccessItem dbAccessItem)
		{
			// Unpacks the ids in the order they were packed. A nonzero result is only logged.
			int	the_UserID = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[0]);
			int the_CityID = HTBaseFunc.NullToInt(dbAccessItem.FinishParams[1]);
			if(dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("LoadAndChangeFamousCityManageBuildInfo Fail : UserID = {0}, CityID = {1}.", 
					the_UserID, the_CityID);
			}
		}
	}
}
