/*
 * Starts and cancels look-for and cultivate tasks for the armies residing on one of a city's
 * fields, and pushes army information to players. Each start method marks the field's gather
 * status and start time and gives every resident army the same work window and a status. It then
 * registers a timer through the emperor for the first army only. Each cancel method puts the army
 * back to Residence; if a task timer is running, it kills the timer, resets the field, credits
 * experience for the whole hours worked and files a report. It then always queues database updates
 * for the generals, the field and the armies. The SendArmyInformation overloads resolve a
 * position, emperor or player down to a player and then send each army separately.
 */
using System;
using System.Collections ;
using System.Text ;
using FengShenServer;
using FengShenServer.Game;

namespace FengShenServer
{
	public partial class ArmyManager
	{
		/// <summary>
		/// Starts a look-for task on one of the city's fields for the armies residing there,
		/// lasting 1, 4, 8, 12 or 24 hours. On success it returns the ErrInfo as constructed. It
		/// returns 101 for a bad hold time or an unknown field, and 102 when no army resides there.
		/// </summary>
		public ErrInfo ArmyLookForFieldDeal(PlayerCityInfo city, MapPosInfo fieldPos, int holdTime)
		{
			ErrInfo err = new ErrInfo();

			// Any other hold time, including 0 or a negative value, is refused before any state
			// changes. ArmyCultivateDeal repeats this check, but its overload with the pay flag
			// does not.
			if( holdTime != 1 && holdTime != 4 && holdTime != 8 && holdTime != 12 && holdTime != 24 )
			{
				err.ErrCode = 101;
				err.ErrMsg = StringConfig.Instance.GetString("1072"); //非法操作！ N:101
				SvLogger.Debug("ArmyLookForFieldDeal Warning : Use WaiGua EmperName = {0}.", city.Emperor.EmperorName);
				return err;
			}
			// The time is read once, so the field and every army share exactly the same start
			// time.
			DateTime nowTime = DateTime.Now;
			
			// city.GetField returns null when the position is not one of this city's fields, so
			// the task can only start on the city's own fields.
			CityFieldInfo cityField = city.GetField( fieldPos );
			if (cityField != null)
			{
				cityField.GatherStatus = EnumGatherStatus.LookFor;
				cityField.GatherStartTime = nowTime;
			}
			else
			{
				err.ErrCode = 101;
				err.ErrMsg = StringConfig.Instance.GetString("107"); //找不到該野地
				return err;
			}
			// Every army listed for the position gets the same window; for example, a start at
			// 10:00 with holdTime 8 gives each army a WorkEndTime of 18:00.
			ArrayList armys = GetFieldResidenceArmyList( fieldPos );
			if ( armys.Count != 0 )
			{
				foreach( ArmyInfo arInfo in armys )
				{
					arInfo.WorkStartTime = nowTime;
					arInfo.WorkEndTime = arInfo.WorkStartTime.AddHours(holdTime);
					arInfo.Status = EnumArmyStatus.LookForField;
				}
			}
			else
			{
				err.ErrCode = 102;
				err.ErrMsg = StringConfig.Instance.GetString("116"); //找不到合适的部隊
				return err;
			}
			
			// Only the first army in the list is passed to AddArmyLookForFieldTimer. The other
			// armies carry the same times and status but get no timer here, and the returned id is
			// not kept.
			long gatherTimerId = city.Emperor.AddArmyLookForFieldTimer(armys[0] as ArmyInfo,false);
			
			return err;
		}
		
		/// <summary>
		/// Cancels a look-for task for one army. The army returns to Residence in memory first. The
		/// map refresh, experience and report happen only when TaskTimerID is not -1, while the
		/// database updates below run in both cases.
		/// </summary>
		public ErrInfo ArmyAnnulLookForFieldDeal(PlayerCityInfo city, ArmyInfo armyInfo, MapPosInfo fieldPos)
		{
			ErrInfo err = new ErrInfo();
			
			armyInfo.Status = EnumArmyStatus.Residence;
			
			// The field is looked up by the army's TargetPos, whereas the report position and the
			// SQL below use the fieldPos argument.
			CityFieldInfo cityField = city.GetField( armyInfo.TargetPos );
										
			if (armyInfo.TaskTimerID != -1)
			{//中断该任务
				ServerUtility.SortedParamTimer.GetInstance().KillTimer(armyInfo.TaskTimerID);

				if (cityField != null)
				{
					cityField.GatherStatus = EnumGatherStatus.Normal;
					//刷新客户端地图
					MapFieldInfo mapField = MapManager.Instance.GetField(armyInfo.TargetPos);
					city.Emperor.RefreshMapFieldToPlayer(city.Emperor.UserID, mapField);
					SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", city.Emperor.UserID, armyInfo.TargetPos.X, armyInfo.TargetPos.Y);
				}
				
				//得到相应的经验
				TimeSpan nowWorkTime = DateTime.Now - armyInfo.WorkStartTime;
				// TotalHours is the whole span in hours, truncated, so a full 24-hour run counts
				// as 24 here.
				int workHours = (int)nowWorkTime.TotalHours;
				
				TimeSpan planWorkTime = armyInfo.WorkEndTime - armyInfo.WorkStartTime;
				int planWorkHours = (int)planWorkTime.TotalHours;
				
				int get_exp_total = 0;
				string expDesc = "";
				foreach (ArmyGeneralLeadInfo armyGLInfo in armyInfo.GeneralLeadList.Values)
				{
					int level = armyGLInfo.General.Level;
					// Experience grows roughly with the square of the hours worked. The first
					// factor uses integer arithmetic, and the product is then scaled by
					// (0.3+0.1h)*0.2*h*0.7 and truncated. For level 10 and 5 hours: 5000/25 = 200,
					// and 200*0.8*0.2*5*0.7 = 112. Any run under one hour gives 0.
					int exp = (int)((level * level * 50 /(20 + level / 2)) * (0.3 + workHours * 0.1) * 0.2 * workHours * 0.7);
					// Generals whose experience comes to 0 are left untouched and add nothing to
					// the report text.
					if (exp != 0)
					{
						// The value returned by TopExp, not the raw formula result, is what gets
						// added to CurrExp, to the total and to the report line.
						exp = armyGLInfo.General.TopExp(exp);
						get_exp_total += exp;
						armyGLInfo.General.CurrExp += exp;
						expDesc += string.Format(StringConfig.Instance.GetString("109"), armyGLInfo.General.ShowName, exp.ToString());
						//武将体力值计算
						armyGLInfo.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime(0);
						armyGLInfo.General.CurrStrength = armyGLInfo.General.CurrStrength;
						SvLogger.Debug("AnnulLookFor Get Exp : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.", armyInfo.ArmyID, armyInfo.City.Emperor.UserID, armyGLInfo.General.Name, exp);
					}
				}
				// The army information is sent right after the experience loop, before the report
				// and the database work.
				Instance.SendArmyInformation(armyInfo.City.Emperor, armyInfo);
				
				//任务状态
				string result = "";

				string resultDes = "";
				// A zero total, for example a cancel within the first hour, produces the
				// no-experience message; both branches write Result Value="1".
				if (get_exp_total == 0)
				{
					resultDes = string.Format(StringConfig.Instance.GetString("117")); //任務失敗，無經驗獲得。
					result += "\n<Result Value=\"1\">" + resultDes + "</Result>";
				}
				else
				{
					resultDes = string.Format(StringConfig.Instance.GetString("112"), get_exp_total);
					result += "\n<Result Value=\"1\">" + resultDes + "\n" + expDesc + "</Result>";
				}
				
				// The report body is a small XML fragment with one Result element. When experience
				// was gained, the per-general lines built from string 109 follow the total.
				result = "<GatherFieldReport>" + result + "\n</GatherFieldReport>";			
				
				//发送报告
				string posStr = string.Format("{0},{1}", fieldPos.X, fieldPos.Y);
				// The report reads cityField.MapField, so it is sent only when the army's target
				// field belongs to the city.
				if (cityField != null)
				{
				Singleton< FengShenServer.Game.ReportTable >.Instance.AddReport(armyInfo.City.Emperor.UserID, "4", StringConfig.Instance.GetString("118"),
				                                                                cityField.MapField.FieldTypeName, posStr,
				                                                                cityField.MapField.FieldTypeName + 
				                                                                string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, cityField.MapField.Level, StringConfig.Instance.GetString("4018")),
				                                                                posStr, result);
				}
				// This log uses the army's MapPos, not the target field's position.
				SvLogger.Debug("SendReport : 寻访中断, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.", city.Emperor.UserID, armyInfo.MapPos.X, armyInfo.MapPos.Y);
			}
			
			//数据库
			ArrayList sqlList = new ArrayList();
			string sql = "";
			
			//更新武将属性
			foreach (ArmyGeneralLeadInfo armyGLInfo in armyInfo.GeneralLeadList.Values)
			{				
				// Each general gets its own update keyed by Name, with single quotes doubled so
				// the name stays inside the SQL string literal. The values are the in-memory ones
				// after any experience change, so this also runs when no task was active.
				sql = string.Format(	"update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, "
									+ "CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} "
				      				+ "where Name = '{5}'",
				                 		  armyGLInfo.General.CurrExp,
										  armyGLInfo.General.CurrStrength,
										  armyGLInfo.General.CurrEnergy,
										  armyGLInfo.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"),
										  armyGLInfo.General.Devotion,
				                 		  (armyGLInfo.General.Name ?? "").Replace("'", "''"));
				string _sql = sql;
				DbAccessItem.OnFinishAsync finishParam = new DbAccessItem.OnFinishAsync(OnUpdateGeneralInfoFinish);
                // The general object travels as the callback parameter; OnUpdateGeneralInfoFinish
                // reads it back from FinishParams[0] for its log.
                DbAccessItem item = new DbAccessItem(_sql, finishParam, new object[] { armyGLInfo }, false);
				sqlList.Add(item);
			}
			if(sqlList.Count > 0)
			{
                // The general updates go out as one batch, separate from the field and army batch
                // built next.
                DbAccessPool.MainDbAccess.Push(sqlList);
			}
			//野地状态
			sqlList = new ArrayList();
	        // The stored gather status is reset by the city id and the fieldPos argument.
	        sql = string.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}", city.CityID, fieldPos.X, fieldPos.Y);
			string _sql2 = sql;
			DbAccessItem.OnFinishAsync finishParam2 = new DbAccessItem.OnFinishAsync(OnUpdateFieldStatesFinish);
            DbAccessItem item2 = new DbAccessItem(_sql2, finishParam2, new object[] { city, armyInfo }, false);
			sqlList.Add(item2);
			
			//部隊状态
			sql = string.Format("update armyinfo set `Status` = 0 where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}", 
			                    armyInfo.City.CityID, fieldPos.X, fieldPos.Y);
			// This matches by target position within the city, so every stored army row of this
			// city aimed at this field gets status 0, not just armyInfo.
			string _sql1 = sql;
			DbAccessItem.OnFinishAsync finishParam1 = new DbAccessItem.OnFinishAsync(OnUpdateArmyStatesFinish);
            DbAccessItem item1 = new DbAccessItem(_sql1, finishParam1, new object[] { armyInfo, fieldPos }, false);
			sqlList.Add(item1);
			if(sqlList.Count > 0)
	        {
                // The field and army updates are pushed together as a second batch, after the
                // generals' batch.
                DbAccessPool.MainDbAccess.Push(sqlList);
	        }
			return err;
		}
		
		private void OnArmyAnnulLookForDealFinish(DbAccessItem dbAccessItem)
		{
		}
		
		/// <summary>
		/// Called when a general update finishes. A nonzero ErrCode is only logged, with the
		/// general's name, city and the item's ID; nothing in memory is changed.
		/// </summary>
		private void OnUpdateGeneralInfoFinish(DbAccessItem dbAccessItem)
		{
            ArmyGeneralLeadInfo armyGLInfo = (ArmyGeneralLeadInfo)dbAccessItem.FinishParams[0];
			if (dbAccessItem.Result.ErrCode != 0)
			{
				SvLogger.Error("UpdateGeneralInfo Fail : GeneralName = {0}, CityID = {1}, FuncID = {2}, ErrCode = {3}, ErrMsg = {4}.", 
				               armyGLInfo.General.Name, armyGLInfo.General.CityID, dbAccessItem.ID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
			}
		}
		
		/// <summary>
		/// Follows the same steps as ArmyLookForFieldDeal, but marks the field Cultivate and the
		/// armies CultivateField, uses strings 120 and 121, and registers the timer through
		/// AddArmyCultivateTimer.
		/// </summary>
		public ErrInfo ArmyCultivateDeal(PlayerCityInfo city, MapPosInfo fieldPos, int holdTime)
		{
			ErrInfo err = new ErrInfo();

			if( holdTime != 1 && holdTime != 4 && holdTime != 8 && holdTime != 12 && holdTime != 24 )
			{
				err.ErrCode = 101;
				err.ErrMsg = StringConfig.Instance.GetString("1072"); //非法操作！ N:101
				SvLogger.Debug("ArmyLookForFieldDeal Warning : Use WaiGua EmperName = {0}.", city.Emperor.EmperorName);
				return err;
			}
			DateTime nowTime = DateTime.Now;
			
			CityFieldInfo cityField = city.GetField( fieldPos );
			if (cityField != null)
			{
				cityField.GatherStatus = EnumGatherStatus.Cultivate;
				cityField.GatherStartTime = nowTime;
			}
			else
			{
				err.ErrCode = 101;
				err.ErrMsg = StringConfig.Instance.GetString("120"); //找不到該野地
				return err;
			}
			ArrayList armys = GetFieldResidenceArmyList( fieldPos );
			if ( armys.Count != 0 )
			{
				foreach( ArmyInfo arInfo in armys )
				{
					arInfo.WorkStartTime = nowTime;
					arInfo.WorkEndTime = arInfo.WorkStartTime.AddHours(holdTime);
					arInfo.Status = EnumArmyStatus.CultivateField;
				}
			}
			else
			{
				err.ErrCode = 102;
				err.ErrMsg = StringConfig.Instance.GetString("121"); //找不到合适的部隊
				return err;
			}
			
			// As with look-for, only armys[0] is handed to the timer call.
			long gatherTimerId = city.Emperor.AddArmyCultivateTimer(armys[0] as ArmyInfo,false);
			
			return err;
		}
		
		/// <summary>
		/// 元宝武将修炼野地
		/// </summary>
		/// <param name="city"></param>
		/// <param name="fieldPos"></param>
		/// <param name="holdTime"></param>
		/// <param name="_bPayUser"></param>
		/// <returns></returns>
		public ErrInfo ArmyCultivateDeal(PlayerCityInfo city, MapPosInfo fieldPos, int holdTime,bool _bPayUser)
		{
			// This overload has no hold-time check, so holdTime goes straight into AddHours. The
			// armies get PayMoneyCultivateField, and _bPayUser is passed on to
			// AddArmyCultivateTimer.
			ErrInfo err = new ErrInfo();
			DateTime nowTime = DateTime.Now;
			
			CityFieldInfo cityField = city.GetField( fieldPos );
			if (cityField != null)
			{
				cityField.GatherStatus = EnumGatherStatus.Cultivate;
				cityField.GatherStartTime = nowTime;
			}
			else
			{
				err.ErrCode = 101;
				err.ErrMsg = StringConfig.Instance.GetString("120"); //找不到該野地
				return err;
			}
			ArrayList armys = GetFieldResidenceArmyList( fieldPos );
			if ( armys.Count != 0 )
			{
				foreach( ArmyInfo arInfo in armys )
				{
					arInfo.WorkStartTime = nowTime;
					arInfo.WorkEndTime = arInfo.WorkStartTime.AddHours(holdTime);
					arInfo.Status = EnumArmyStatus.PayMoneyCultivateField;
				}
			}
			else
			{
				err.ErrCode = 102;
				err.ErrMsg = StringConfig.Instance.GetString("121"); //找不到合适的部隊
				return err;
			}
			
			long gatherTimerId = city.Emperor.AddArmyCultivateTimer(armys[0] as ArmyInfo,false,_bPayUser);
			
			return err;
		}
		
		/// <summary>
		/// Cancels a normal cultivate task in the same order as ArmyAnnulLookForFieldDeal, with two
		/// differences. The army information is sent after the general batch is pushed, and the
		/// new-player rate can change the experience.
		/// </summary>
		public ErrInfo ArmyAnnulCultivateDeal(PlayerCityInfo city, ArmyInfo armyInfo, MapPosInfo fieldPos)
		{
			ErrInfo err = new ErrInfo();
			
			armyInfo.Status = EnumArmyStatus.Residence;
			
			CityFieldInfo cityField = city.GetField( armyInfo.TargetPos );
										
			if (armyInfo.TaskTimerID != -1)
			{//中断该任务
				ServerUtility.SortedParamTimer.GetInstance().KillTimer(armyInfo.TaskTimerID);

				if (cityField != null)
				{
					cityField.GatherStatus = EnumGatherStatus.Normal;
					//刷新客户端地图
					MapFieldInfo mapField = MapManager.Instance.GetField(armyInfo.TargetPos);
					city.Emperor.RefreshMapFieldToPlayer(city.Emperor.UserID, mapField);
					SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", city.Emperor.UserID, armyInfo.TargetPos.X, armyInfo.TargetPos.Y);
				}
				
				//得到相应的经验
				TimeSpan nowWorkTime = DateTime.Now - armyInfo.WorkStartTime;
				int workHours = (int)nowWorkTime.TotalHours;
				
				TimeSpan planWorkTime = armyInfo.WorkEndTime - armyInfo.WorkStartTime;
				int planWorkHours = (int)planWorkTime.TotalHours;
				
				int get_exp_total = 0;
				string expDesc = "";
				foreach (ArmyGeneralLeadInfo armyGLInfo in armyInfo.GeneralLeadList.Values)
				{
					int level = armyGLInfo.General.Level;
					// Cultivating uses 100 instead of 50 and drops the 0.2 factor.
					int exp = (int)((level * level * 100 /(20 + level / 2)) * (0.3 + workHours * 0.1) * workHours * 0.7);
					// For a player in New status, the result is scaled by
					// NewBuffExperienceSpeedRate read as a percentage; 1120 at a rate of 150
					// becomes 1680. This scaling happens before the zero check.
					if (city.Emperor.PlayerStatus == EnumPlayerStatus.New)
					{
						exp = (int)(exp * ConfigInfo.Instance.NewBuffExperienceSpeedRate / 100.0);
					}
					if (exp != 0)
					{
						exp = armyGLInfo.General.TopExp(exp);
						get_exp_total += exp;
						armyGLInfo.General.CurrExp += exp;
						expDesc += string.Format(StringConfig.Instance.GetString("109"), armyGLInfo.General.ShowName, exp.ToString());
						//武将体力值计算
						armyGLInfo.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime(0);
						armyGLInfo.General.CurrStrength = armyGLInfo.General.CurrStrength;
						SvLogger.Debug("AnnulCultivate Get Exp : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.", armyInfo.ArmyID, armyInfo.City.Emperor.UserID, armyGLInfo.General.Name, exp);
					}
				}
				
				//任务状态
				string result = "";

				string resultDes = "";
				// Uses the cultivate strings 1056 and 1057. A cancel within the first hour leaves
				// every exp at 0 and takes this branch.
				if (get_exp_total == 0)
				{
					resultDes = string.Format(StringConfig.Instance.GetString("1056")); //修炼中断，无经验获得。
					result += "\n<Result Value=\"1\">" + resultDes + "</Result>";
				}
				else
				{
					resultDes = string.Format(StringConfig.Instance.GetString("1057"), get_exp_total);
					result += "\n<Result Value=\"1\">" + resultDes + "\n" + expDesc + "</Result>";
				}
				
				result = "<GatherFieldReport>" + result + "\n</GatherFieldReport>";			
				
				//发送报告
				string posStr = string.Format("{0},{1}", fieldPos.X, fieldPos.Y);
				// Without braces, this if covers only the AddReport call; the log line below runs
				// whether or not the field was found.
				if (cityField != null)
				Singleton< FengShenServer.Game.ReportTable >.Instance.AddReport(armyInfo.City.Emperor.UserID, "4", StringConfig.Instance.GetString("123"),
				                                                                cityField.MapField.FieldTypeName, posStr,
				                                                                cityField.MapField.FieldTypeName + 
				                                                                string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, cityField.MapField.Level, StringConfig.Instance.GetString("4018")),
				                                                                posStr, result);
				SvLogger.Debug("SendReport : 修炼中断, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.", city.Emperor.UserID, armyInfo.MapPos.X, armyInfo.MapPos.Y);
			}
			
			//数据库
			ArrayList sqlList = new ArrayList();
			string sql = "";		
			
			//更新武将属性
			foreach (ArmyGeneralLeadInfo armyGLInfo in armyInfo.GeneralLeadList.Values)
			{				
				sql = string.Format(	"update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, "
									+ "CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} "
				      				+ "where Name = '{5}'",
				                 		  armyGLInfo.General.CurrExp,
										  armyGLInfo.General.CurrStrength,
										  armyGLInfo.General.CurrEnergy,
										  armyGLInfo.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"),
										  armyGLInfo.General.Devotion,
				                 		  (armyGLInfo.General.Name ?? "").Replace("'", "''"));
				string _sql = sql;
				DbAccessItem.OnFinishAsync finishParam = new DbAccessItem.OnFinishAsync(OnUpdateGeneralInfoFinish);
                DbAccessItem item = new DbAccessItem(_sql, finishParam, new object[] { armyGLInfo }, false);
				sqlList.Add(item);
			}
			if(sqlList.Count > 0)
			{
                DbAccessPool.MainDbAccess.Push(sqlList);
			}
			
			// Here the army information goes out after the general updates are queued, not right
			// after the experience loop.
			Instance.SendArmyInformation(armyInfo.City.Emperor, armyInfo);
			
			//野地状态
			sqlList = new ArrayList();
	        sql = string.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}", city.CityID, fieldPos.X, fieldPos.Y);
			string _sql2 = sql;
			DbAccessItem.OnFinishAsync finishParam2 = new DbAccessItem.OnFinishAsync(OnUpdateFieldStatesFinish);
            DbAccessItem item2 = new DbAccessItem(_sql2, finishParam2, new object[] { city, armyInfo }, false);
			sqlList.Add(item2);
			
			//部隊状态
			sql = string.Format("update armyinfo set `Status` = 0 where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}", 
			                    armyInfo.City.CityID, fieldPos.X, fieldPos.Y);
			string _sql1 = sql;
			DbAccessItem.OnFinishAsync finishParam1 = new DbAccessItem.OnFinishAsync(OnUpdateArmyStatesFinish);
            DbAccessItem item1 = new DbAccessItem(_sql1, finishParam1, new object[] { armyInfo, fieldPos }, false);
			sqlList.Add(item1);
			if(sqlList.Count > 0)
	        {
                DbAccessPool.MainDbAccess.Push(sqlList);
	        }
			return err;
		}
		
		/// <summary>
		/// Cancels a paid cultivate task. The steps and the database work match
		/// ArmyAnnulCultivateDeal; only the experience formula differs.
		/// </summary>
		public ErrInfo ArmyAnnulCultivateDealPayUser(PlayerCityInfo city, ArmyInfo armyInfo, MapPosInfo fieldPos)
		{
			ErrInfo err = new ErrInfo();
			
			armyInfo.Status = EnumArmyStatus.Residence;
			
			CityFieldInfo cityField = city.GetField( armyInfo.TargetPos );
										
			if (armyInfo.TaskTimerID != -1)
			{//中断该任务
				ServerUtility.SortedParamTimer.GetInstance().KillTimer(armyInfo.TaskTimerID);

				if (cityField != null)
				{
					cityField.GatherStatus = EnumGatherStatus.Normal;
					//刷新客户端地图
					MapFieldInfo mapField = MapManager.Instance.GetField(armyInfo.TargetPos);
					city.Emperor.RefreshMapFieldToPlayer(city.Emperor.UserID, mapField);
					SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.", city.Emperor.UserID, armyInfo.TargetPos.X, armyInfo.TargetPos.Y);
				}
				
				//得到相应的经验
				TimeSpan nowWorkTime = DateTime.Now - armyInfo.WorkStartTime;
				// Days and Hours are components of the span, so ihours below counts whole hours
				// and drops the minutes: 1 day 3 h 50 min gives 24 + 3 = 27.
				int workDays = nowWorkTime.Days;
				int workHours = nowWorkTime.Hours;
				//小時會四捨五入，所以先把天數轉成小時，改成無條件捨去。
				int ihours = 0;
				if (workDays != 0)
				{
					ihours = workDays * 24;
				}
				if( workHours != 0)
				{
					ihours += workHours;
				}
				int get_exp_total = 0;
				string expDesc = "";
				//公式
				//级别*级别*100/(20+级别/2)*2.7*元宝修练时长（小时）
				foreach (ArmyGeneralLeadInfo armyGLInfo in armyInfo.GeneralLeadList.Values)
				{			
					int level = armyGLInfo.General.Level;
					double middleLevel = level/2.0;
					double wherelFactor = 20+middleLevel;
					// Uses floating-point division, unlike the other two formulas: level 11 gives
					// 121*100/25.5, about 474.5, instead of an integer quotient.
					double dLevelFactor = (double)level*(double)level*100.0/wherelFactor;
					// Experience here is linear in hours: level 10 for 27 hours gives 400.0*2.7*27
					// = 29160. Under one hour, ihours is 0 and so is exp.
					int exp = (int)(dLevelFactor*2.7*ihours);
					if (city.Emperor.PlayerStatus == EnumPlayerStatus.New)
					{
						exp = (int)(exp * ConfigInfo.Instance.NewBuffExperienceSpeedRate / 100.0);
					}
					if (exp != 0)
					{
						exp = armyGLInfo.General.TopExp(exp);
						get_exp_total += exp;
						armyGLInfo.General.CurrExp += exp;
						expDesc += string.Format(StringConfig.Instance.GetString("109"), armyGLInfo.General.ShowName, exp.ToString());
						//武将体力值计算
						armyGLInfo.General.LastSaveCurrTime = FengShenNetwork.Instance.GetTime(0);
						armyGLInfo.General.CurrStrength = armyGLInfo.General.CurrStrength;
						SvLogger.Debug("AnnulCultivate Get Exp : armyID = {0}, userID = {1}, generalName = {2}, exp = {3}.", armyInfo.ArmyID, armyInfo.City.Emperor.UserID, armyGLInfo.General.Name, exp);
					}
					
				}
				
				//任务状态
				string result = "";
				string resultDes = "";
				if (get_exp_total == 0)
				{
					resultDes = string.Format(StringConfig.Instance.GetString("1056")); //修炼中断，无经验获得。
					result += "\n<Result Value=\"1\">" + resultDes + "</Result>";
				}
				else
				{
					resultDes = string.Format(StringConfig.Instance.GetString("1057"), get_exp_total);
					result += "\n<Result Value=\"1\">" + resultDes + "\n" + expDesc + "</Result>";
				}

				result = "<GatherFieldReport>" + result + "\n</GatherFieldReport>";			
				
				//发送报告
				string posStr = string.Format("{0},{1}", fieldPos.X, fieldPos.Y);
				// The same brace-less form as in ArmyAnnulCultivateDeal, so only AddReport depends
				// on cityField.
				if (cityField != null)
				Singleton< FengShenServer.Game.ReportTable >.Instance.AddReport(armyInfo.City.Emperor.UserID, "4", StringConfig.Instance.GetString("123"),
				                                                                cityField.MapField.FieldTypeName, posStr,
				                                                                cityField.MapField.FieldTypeName + 
				                                                                string.Format(ConfigInfo.Instance.FieldLevelFmtStrInReport, cityField.MapField.Level, StringConfig.Instance.GetString("4018")),
				                                                                posStr, result);
				SvLogger.Debug("SendReport : 修炼中断, UserID = {0}, TargetFieldPosX = {1}, TargetFieldPosY = {2}.", city.Emperor.UserID, armyInfo.MapPos.X, armyInfo.MapPos.Y);
			}
			
			//数据库
			ArrayList sqlList = new ArrayList();
			string sql = "";		
			
			//更新武将属性
			foreach (ArmyGeneralLeadInfo armyGLInfo in armyInfo.GeneralLeadList.Values)
			{				
				sql = string.Format(	"update citygeneralinfo set CurrExp = {0}, CurrStrength = {1}, "
									+ "CurrEnergy = {2}, LastSaveCurrTime = '{3}', Devotion = {4} "
				      				+ "where Name = '{5}'",
				                 		  armyGLInfo.General.CurrExp,
										  armyGLInfo.General.CurrStrength,
										  armyGLInfo.General.CurrEnergy,
										  armyGLInfo.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff"),
										  armyGLInfo.General.Devotion,
				                 		  (armyGLInfo.General.Name ?? "").Replace("'", "''"));
				string _sql = sql;
				DbAccessItem.OnFinishAsync finishParam = new DbAccessItem.OnFinishAsync(OnUpdateGeneralInfoFinish);
                DbAccessItem item = new DbAccessItem(_sql, finishParam, new object[] { armyGLInfo }, false);
				sqlList.Add(item);
			}
			if(sqlList.Count > 0)
			{
                DbAccessPool.MainDbAccess.Push(sqlList);
			}
			// As in ArmyAnnulCultivateDeal, the army information is sent after the general batch
			// is pushed.
			Instance.SendArmyInformation(armyInfo.City.Emperor, armyInfo);
			
			//野地状态
			sqlList = new ArrayList();
	        sql = string.Format("update cityfieldinfo set GatherStatus = 0 where CityID = {0} and PosX = {1} and PosY = {2}", city.CityID, fieldPos.X, fieldPos.Y);
			string _sql2 = sql;
			DbAccessItem.OnFinishAsync finishParam2 = new DbAccessItem.OnFinishAsync(OnUpdateFieldStatesFinish);
            DbAccessItem item2 = new DbAccessItem(_sql2, finishParam2, new object[] { city, armyInfo }, false);
			sqlList.Add(item2);
			
			//部隊状态
			sql = string.Format("update armyinfo set `Status` = 0 where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}", 
			                    armyInfo.City.CityID, fieldPos.X, fieldPos.Y);
			string _sql1 = sql;
			DbAccessItem.OnFinishAsync finishParam1 = new DbAccessItem.OnFinishAsync(OnUpdateArmyStatesFinish);
            DbAccessItem item1 = new DbAccessItem(_sql1, finishParam1, new object[] { armyInfo, fieldPos }, false);
			sqlList.Add(item1);
			if(sqlList.Count > 0)
	        {
                DbAccessPool.MainDbAccess.Push(sqlList);
	        }
			return err;
		}
		
		private void OnArmyAnnulCultivateDealFinish(DbAccessItem dbAccessItem)
		{
		}
		
		/// <summary>
		/// Resolves the emperor to its player through PlayerManager; nothing is sent if either one
		/// is null.
		/// </summary>
		public void SendArmyInformation(EmperorInfo emperor)
		{
			if (emperor != null)
			{
				PlayerInfo player = PlayerManager.Instance.GetPlayer(emperor.UserID);
				if (player != null) SendArmyInformation(player);
			}
		}
		
		/// <summary>
		/// Sends the army data of every city of the player's emperor, one city at a time.
		/// </summary>
		public void SendArmyInformation(PlayerInfo player)
		{
			if (player != null && player.Emperor != null)
			{
				foreach (PlayerCityInfo city in player.Emperor.CityList.Values)
				{
					SendArmyInformationOfCity(player, city);
				}
			}
		}
		
		/// <summary>
		/// The field's OwnerID picks the emperor. If the field has a city, the player gets that
		/// city's army data; otherwise only the armies heading to that field are sent.
		/// </summary>
		public void SendArmyInformation(MapPosInfo mapPos)
		{
			MapFieldInfo field = MapManager.Instance.GetField(mapPos);
			EmperorInfo emperor = EmperorManager.Instance.GetEmperor(field.OwnerID);
			if (emperor != null)
			{
				PlayerInfo player = PlayerManager.Instance.GetPlayer(emperor.UserID);
				if (player != null)
				{
					if (field.HasBuildCity)
					{
						PlayerCityInfo city = emperor.GetCity(field.CityID);
						if (city != null) SendArmyInformationOfCity(player, city);
					}
					else
					{
						SendArmyInformationOfField(player, field);
					}
				}
			}
		}
		
		/// <summary>
		/// Sends, in order, the armies belonging to the city's position, the armies heading to it,
		/// and the armies of other cities heading to any of the city's fields.
		/// </summary>
		public void SendArmyInformationOfCity(PlayerInfo player, PlayerCityInfo city)
		{
			if (city != null)
			{
				ArrayList armyList = Instance.GetArmyListBelongToField(city.Position);
				ArmyInfo armyInfo;
				foreach (object _armyInfo in armyList)
				{
					armyInfo = (ArmyInfo)_armyInfo;
					SendArmyInformation(player, armyInfo);
				}
				armyList = Instance.GetArmyListGotoField(city.Position);
				foreach (object _armyInfo in armyList)
				{
					armyInfo = (ArmyInfo)_armyInfo;
					SendArmyInformation(player, armyInfo);
				}
				if (city.FieldList != null)
				{
					foreach (CityFieldInfo cityField in city.FieldList.Values)
					{
						// 该城建筑完成后，该城所有野地可见范围内的敌方部队也应当取消隐藏
						armyList = Instance.GetArmyListGotoField(cityField.MapField.MapPos);
						foreach (object _armyInfo in armyList)
						{	
							armyInfo = (ArmyInfo)_armyInfo;
							// The city's own armies are skipped in this last pass by comparing
							// CityID.
							if (!(armyInfo.City.CityID == city.CityID)) SendArmyInformation(player, armyInfo);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Only armies heading to the field are sent; unlike the city case, there is no belongs-to
		/// pass.
		/// </summary>
		public void SendArmyInformationOfField(PlayerInfo player, MapFieldInfo field)
		{
			ArrayList armyList = Instance.GetArmyListGotoField(field.MapPos);
			foreach (ArmyInfo armyInfo in armyList)
			{
				SendArmyInformation(player, armyInfo);
			}
		}
		
		/// <summary>
		/// Resolves the position to the field's owner and forwards; a null emperor then stops in
		/// the EmperorInfo overload.
		/// </summary>
		public void SendArmyInformation(MapPosInfo mapPos, ArmyInfo army)
		{
			MapFieldInfo field = MapManager.Instance.GetField(mapPos);
			EmperorInfo emperor = EmperorManager.Instance.GetEmperor(field.OwnerID);
			SendArmyInformation(emperor, army);
		}
		
		/// <summary>
		/// Uses showFight = true by default.
		/// </summary>
		public void SendArmyInformation(EmperorInfo emperor, ArmyInfo army)
		{
			SendArmyInformation(emperor, army, true);
		}
		
		/// <summary>
		/// Sends nothing for a null emperor; otherwise it looks up the player by UserID and passes
		/// showFight through unchanged.
		/// </summary>
		public void SendArmyInformation(EmperorInfo emperor, ArmyInfo army, bool showFight)
		{
			if (emperor == null) return;
			PlayerInfo player = PlayerManager.Instance.GetPlayer(emperor.UserID);
			SendArmyInformation(player, army, showFight);
		}
		
		/// <summary>
		/// Uses showFight = true by default, like the EmperorInfo overload.
		/// </summary>
		public void SendArmyInformation(PlayerInfo player, ArmyInfo army)
		{
			SendArmyInformation(player, army, true);
		}
	}
}
