/*
 * Builds DbAccessItem objects that describe stored-procedure calls against the main database for
 * city, city resource, bag, activity, logout, new-character, tutorial, hostage, naming and
 * player-status data. Every method follows one pattern. A fresh ArrayList is filled, in order,
 * with parameters made by DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam from a
 * name, an SQL type string, a value and a flag. That list is then wrapped, together with the
 * procedure name, the completion callback, its arguments and onFinishOnlyDealError, in a new
 * DbAccessItem. The methods only construct and return the item and none of them runs it; they keep
 * no state of their own, reading only the shared DbAccessPool.MainDbAccess component.
 */
using System;
using System.Collections;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 数据库异步访问方法生成器，此类的方法专为生成 DbAccessItem
    /// </summary>
    public partial class DbAccessItemGen
    {
#region CityInfo
        //保存城池信息(PlayerCityInfo)
        /// <summary>
        /// 产生数据库:保存城池信息的异步方法访问
        /// </summary>
        /// <param name="city">保存的城池信息对象</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenSaveCityInfoItem(PlayerCityInfo city,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError = false)
        {
            // One item carries the city's full state in 39 parameters. city, city.Emperor,
            // city.Position and city.BaseInfo are all dereferenced while the list is built, so a
            // null in any of them throws NullReferenceException before any item is created.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_cityID",
                "int", city.CityID, false);
            // Each parameter is appended right after it is built and the list keeps that order;
            // the single param variable is then reused for the next parameter.
            p.Add(param);
            // The owner's user ID is read from city.Emperor instead of being passed in, so a city
            // must have its Emperor set before it can be saved.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userID",
                "int", city.Emperor.UserID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_cityName",
                "varchar", city.CityName, false);
            p.Add(param);
            // The position is split into two smallint parameters, X first and then Y.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_posX",
                "smallint", city.Position.X, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_posY",
                "smallint", city.Position.Y, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_cityType",
                "tinyint", city.CityType, false);
            p.Add(param);

            // The bool IsMainCity is turned into a number by hand for the tinyint parameter: a
            // main city sends 1, any other city sends 0.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_isMainCity",
                "tinyint", (city.IsMainCity ? 1 : 0), false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_takeTime",
                "datetime", city.TakeTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_buildTime",
                "datetime", city.BuildTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_lastUpdateTime",
                "datetime", city.LastUpdateTime, false);
            p.Add(param);
            // p_status is not read from the city: every save built by this method sends the
            // constant 1.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_status",
                "tinyint", 1, false);
            p.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_officialLevel",
                "tinyint", city.BaseInfo.OfficialLevel, false);
            p.Add(param);
            // OfficialBuildStatus is cast to int, so GenStoredProcedureParam receives its numeric
            // value; RampartBuildStatus further down is cast the same way.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_officialBuildStatus",
                "tinyint", (int)city.BaseInfo.OfficialBuildStatus, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_officialBuildStartTime",
                "datetime", city.BaseInfo.OfficialBuildStartTime, false);
            p.Add(param);

            // The official building's spend is not sent as one value but as four tinyint
            // parameters, its Day, Hour, Minute and Second parts in that order; the rampart spend
            // below is split in exactly the same way.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_officialBuildSpendDay",
                "tinyint", city.BaseInfo.OfficialBuildSpend.Day, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_officialBuildSpendHour",
                "tinyint", city.BaseInfo.OfficialBuildSpend.Hour, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_officialBuildSpendMinute",
                "tinyint", city.BaseInfo.OfficialBuildSpend.Minute, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_officialBuildSpendSecond",
                "tinyint", city.BaseInfo.OfficialBuildSpend.Second, false);
            p.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_rampartLevel",
                "tinyint", city.BaseInfo.RampartLevel, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_rampartBuildStatus",
                "tinyint", (int)city.BaseInfo.RampartBuildStatus, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_rampartBuildStartTime",
                "datetime", city.BaseInfo.RampartBuildStartTime, false);
            p.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_rampartBuildSpendDay",
                "tinyint", city.BaseInfo.RampartBuildSpend.Day, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_rampartBuildSpendHour",
                "tinyint", city.BaseInfo.RampartBuildSpend.Hour, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_rampartBuildSpendMinute",
                "tinyint", city.BaseInfo.RampartBuildSpend.Minute, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_rampartBuildSpendSecond",
                "tinyint", city.BaseInfo.RampartBuildSpend.Second, false);
            p.Add(param);

            // Morale, Complain and TaxRate go as tinyint, while Population, Gold and FeteNum that
            // follow go as int.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_morale",
                "tinyint", city.BaseInfo.Morale, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_complain",
                "tinyint", city.BaseInfo.Complain, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_taxRate",
                "tinyint", city.BaseInfo.TaxRate, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_population",
                "int", city.BaseInfo.Population, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_gold",
                "int", city.BaseInfo.Gold, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_feteNum",
                "int", city.BaseInfo.FeteNum, false);
            p.Add(param);

            // From here on the values are read from the city object itself rather than from
            // city.BaseInfo.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_lastRobbedTime",
                "datetime", city.LastRobbedTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_robbedCountToday",
                "int", city.RobbedCountToday, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_state",
                "tinyint", city.State, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_stateChangeTime",
                "datetime", city.StateChangeTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_enslaveFreeType",
                "tinyint", city.EnslaveFreeType, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_enslaveFreeTime",
                "datetime", city.EnslaveFreeTime, false);
            p.Add(param);
            // Endurance is sent as int alongside its own change time, just as RobbedCountToday
            // travels with LastRobbedTime and State with StateChangeTime.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_Endurance",
                "int", city.Endurance, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_EnduranceChangeTime",
                "datetime", city.EnduranceChangeTime, false);
            p.Add(param);  

            // The caller's callback, its arguments and the error-only flag are passed through
            // unchanged; here onFinishOnlyDealError defaults to false, whereas every other method
            // in this class requires it explicitly.
            DbAccessItem dbi = new DbAccessItem("xsp_SaveCityInfo",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
        #endregion

#region CityResourceInfo
        //保存城池资源信息(CityResourceInfo)
        /// <summary>
        /// 产生数据库:保存城池资源信息的异步方法访问
        /// </summary>
        /// <param name="city">资源所在的城池信息对象</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenSaveCityResourceInfoItem(EmperorInfo emperor, PlayerCityInfo city,
            CityResourceInfo resource,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // The city ID and the resource's NamedID come first, followed by Num and WorkOpenRate.
            // NamedID is read through resource.ResourceItem, so that must be set, and it is cast
            // to int before being sent as smallint.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_cityID",
                "int", city.CityID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_namedID",
                "smallint", (int)resource.ResourceItem.NamedID, false);
            p.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_num",
                "int", resource.Num, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_workOpenRate",
                "tinyint", resource.WorkOpenRate, false);
            p.Add(param);

            DbAccessItem dbi = new DbAccessItem("xsp_SaveCityResourceInfo",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
        #endregion

#region BagInfo
        //加载玩家背包信息，物品
        /// <summary>
        /// 产生数据库:加载玩家背包信息，物品的异步方法访问
        /// </summary>
        /// <param name="userID">玩家ID</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenLoadPlayerBagGoodsInfoItem(int userID, 
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // Only the user ID is sent. Goods and equipment come from two separate procedures, so
            // each needs its own item.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userid",
                "int", userID, false);
            p.Add(param);
          
            DbAccessItem dbi = new DbAccessItem("xsp_LoadPlayerBagGoodsInfo",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }

        //加载玩家背包信息，装备
        /// <summary>
        /// 产生数据库:加载玩家背包信息，装备的异步方法访问
        /// </summary>
        /// <param name="userID">玩家ID</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenLoadPlayerBagEquipInfoItem(int userID,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // This is identical to the goods load except for the procedure name, and it uses the
            // same lower-case p_userid parameter name.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userid",
                "int", userID, false);
            p.Add(param);

            DbAccessItem dbi = new DbAccessItem("xsp_LoadPlayerBagEquipInfo",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
        #endregion

#region OperateInfo
        //加载玩家的活动信息
        /// <summary>
        /// 产生数据库:加载玩家的活动信息的异步方法访问
        /// </summary>
        /// <param name="userID">玩家ID</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenLoadPlayerOperateItem(int userID,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // The activity load also takes nothing but the user ID, under the same lower-case
            // p_userid name that the bag loads use.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userid",
                "int", userID, false);
            p.Add(param);

            DbAccessItem dbi = new DbAccessItem("xsp_LoadPlayerOperate",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }

        //保存玩家活动记录
        /// <summary>
        /// 产生数据库:保存玩家活动记录的异步方法访问
        /// </summary>
        /// <param name="operate">操作数据</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenSavePlayerOperateItem(PlayerInfo player, OperateInfo operate,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // The user ID sent is operate.UserID, taken from the operation record itself.
            // OperateID, OperateClass and Data all go as varchar, and OperateTime goes as
            // datetime.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userID",
                "int", operate.UserID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_operateID",
                "varchar", operate.OperateID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_operateClass",
                "varchar", operate.OperateClass, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_operateTime",
                "datetime", operate.OperateTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_data",
                "varchar", operate.Data, false);
            p.Add(param);

            DbAccessItem dbi = new DbAccessItem("xsp_SavePlayerOperate",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
        #endregion

#region 玩家退出时的动作
        //玩家退出时的动作
        /// <summary>
        /// 产生数据库:玩家退出时的异步方法访问
        /// </summary>
        /// <param name="player">玩家信息</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenPlayerLogoutItem(short sessionID,
            PlayerInfo player, DateTime dtTime,
            string cityGuardExpStr, string remark,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // The online duration is the number of seconds from player.LoginTime to dtTime,
            // truncated toward zero by the int cast. For example, a login at 10:00:00 and a dtTime
            // of 10:05:30.7 give 330.7 seconds, which is sent as 330.
            int onlineTime = (int)(dtTime - player.LoginTime).TotalSeconds;
            // A dtTime earlier than LoginTime gives a negative span; it is clamped to 0, so
            // p_onlineTime is never negative.
            if (onlineTime < 0)
                onlineTime = 0;
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userID",
                "int", player.UserID, false);
            p.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_onlineTime",
                "int", onlineTime, false);
            p.Add(param);
            // cityGuardExpStr and remark are passed through exactly as given, as varchar.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_cityGuardExpStr",
                "varchar", cityGuardExpStr, false);
            p.Add(param);
            // The same dtTime that ends the online span is also sent as p_lastSaveExpTime, so both
            // values refer to one instant.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_lastSaveExpTime",
                "datetime", dtTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_remark",
                "varchar", remark, false);
            p.Add(param);

            DbAccessItem dbi = new DbAccessItem("xsp_UserLogoutSystem",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
        #endregion

        #region 保存选择的初始玩家数据
        //保存选择的初始玩家数据
        /// <summary>
        /// 产生数据库:保存皇帝信息的异步方法访问
        /// </summary>
        /// <param name="emperor">产生皇帝信息</param>	
        /// <param name="presentMoney">赠送的金钱数量</param>	
        /// <param name="presentGiftCertificate">赠送的点券数量</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenSaveInitEmperorItem(EmperorInfo emperor, 
            int presentMoney, int presentGiftCertificate,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // The first 17 parameters, from p_userid through p_peaceStatus, match those sent by
            // GenSaveEmperorInfoItem. After them come the two gift amounts, PVPCredit, the
            // tutorial flag and step, HortationMessage and NumFavor, for 24 parameters in all.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userid",
                "int", emperor.UserID, false);
            p.Add(param);
            // IsNPC is converted to 1 or 0 for the bit parameter, while Gender and NewInduct are
            // handed over without conversion.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_isNPC",
                "bit", emperor.IsNPC ? 1 : 0, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_emperorName",
                "varchar", emperor.EmperorName, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_gender",
                "bit", emperor.Gender, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_icon",
                "int", emperor.Icon, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_flagName",
                "varchar", emperor.FlagName, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_reputation",
                "bigint", emperor.Reputation, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_camp",
                "tinyint", emperor.Camp, false);
            p.Add(param);
            // An emperor with no official post sends an empty string instead of a name; the duke
            // post below follows the same rule, so neither parameter ever receives null.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_officialPos",
                "varchar", emperor.OfficialPos != null ? emperor.OfficialPos.Name : "", false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_dukePos",
                "varchar", emperor.BaseDukePos != null ? emperor.BaseDukePos.Name : "", false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_league",
                "varchar", emperor.League, false);
            p.Add(param);
            // LeagueOfficialPos, PlayerStatus and PeaceStatus are each cast to int before being
            // sent as tinyint.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_leagueOfficialPos",
                "tinyint", (int)emperor.LeagueOfficialPos, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_leagueProffer",
                "int", emperor.LeagueProffer, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_pointBouns",
                "bigint", emperor.PointBouns, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_playerStatus",
                "tinyint", (int)emperor.PlayerStatus, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_playerStatusEndTime",
                "datetime", emperor.PlayerStatusEndTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_peaceStatus",
                "tinyint", (int)emperor.PeaceStatus, false);
            p.Add(param);

            //派赠送给每个新角色的初始化数据
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_presentMoney",
                "int", presentMoney, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_presentGiftCertificate",
                "int", presentGiftCertificate, false);
            p.Add(param);
            // PVPCredit goes as bigint, like Reputation and PointBouns above.
            param = DbAccessPool.MainDbAccess.DbComponent.
              GenStoredProcedureParam("p_PVPCredit",
              "bigint", emperor.PVPCredit, false);
            p.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_NewInduct",
                "bit", emperor.NewInduct, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_InductStep",
                "varchar", emperor.InductStep, false);
            p.Add(param);
             param = DbAccessPool.MainDbAccess.DbComponent.
               GenStoredProcedureParam("p_Hortation",
               "varchar", emperor.HortationMessage, false);
            p.Add(param);
             param = DbAccessPool.MainDbAccess.DbComponent.
              GenStoredProcedureParam("p_numfavor",
              "int", emperor.NumFavor, false);
             p.Add(param);


            // This procedure differs from the one GenSaveEmperorInfoItem calls. It is the one that
            // receives the present money and gift certificate amounts.
            DbAccessItem dbi = new DbAccessItem("xsp_SaveInitEmperorInfo_New",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
        #endregion

        #region 刷新玩家的开关为关闭
        /// <summary>
        /// Switches the tutorial flag off for one user. p_NewInduct is always sent as 0, and the
        /// user ID alone selects the row; emperorName is not sent.
        /// </summary>
        public DbAccessItem GenSaveEmperorDisInductItem(int userID,string emperorName,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userid",
                "int", userID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_NewInduct",
                "bit", 0, false);
            p.Add(param);
            DbAccessItem dbi = new DbAccessItem("xsp_SaveEmperorDisInduct",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }

        /// <summary>
        /// Records the user's current tutorial step. step is passed through unchanged as varchar,
        /// and nothing in this call touches the NewInduct flag.
        /// </summary>
        public DbAccessItem GenSaveEmperorInductItem(int userID,string step,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userid",
                "int", userID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_InductStep",
                "varchar", step, false);
            p.Add(param);
            
            DbAccessItem dbi = new DbAccessItem("xsp_SaveEmperorInductStep",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }

		#endregion

        #region 保存领主喂养人质物品
        //保存领主喂养人质物品
        /// <summary>
        /// 产生数据库:保存领主喂养人质物品的异步方法
        /// </summary>
        /// <param name="city">城池信息</param>	
        /// <param name="cityEnslave">人质城池信息</param>	
        /// <param name="dtLevyTime">喂养时间</param>	
        /// <param name="resourceNamedID">喂养的资源</param>	
        /// <param name="levyNum">喂养的资源数量</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenSaveEnslaveLevyUponItem(PlayerCityInfo city, CityEnslaveInfo cityEnslave,
            DateTime dtLevyTime, EnumNamed resourceNamedID, int levyNum, 
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // The laird's user ID and city ID come from city.Emperor and city, and the hostage's
            // come from cityEnslave, followed by the levy time. A null city, city.Emperor or
            // cityEnslave throws NullReferenceException here.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_lairdUserID",
                "int", city.Emperor.UserID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_lairdCityID",
                "int", city.CityID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_enslaveUserID",
                "int", cityEnslave.UserID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_enslaveCityID",
                "int", cityEnslave.CityID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_levyTime",
                "datetime", dtLevyTime, false);
            p.Add(param);

            DbAccessItem dbi = new DbAccessItem("xsp_SaveEnslaveLevyUpon",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }

        //保存领主施舍人质物品
        /// <summary>
        /// 产生数据库:保存领主施舍人质物品的异步方法
        /// </summary>
        /// <param name="city">城池信息</param>	
        /// <param name="cityEnslave">人质城池信息</param>	
        /// <param name="dtAlmsgivingTime">施舍时间</param>	
        /// <param name="resourceNamedID">施舍的资源</param>	
        /// <param name="almsgivingNum">施舍的资源数量</param>	
        /// <param name="onFinish">完成回调</param>
        /// <param name="finishParam">完成回调参数</param>
        public DbAccessItem GenSaveEnslaveAlmsgivingItem(PlayerCityInfo city, CityEnslaveInfo cityEnslave,
            DateTime dtAlmsgivingTime, EnumNamed resourceNamedID, int almsgivingNum, int addReputation,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // The four IDs are the same as in the levy item and in the same order, followed by the
            // almsgiving time and addReputation as int.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_lairdUserID",
                "int", city.Emperor.UserID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_lairdCityID",
                "int", city.CityID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_enslaveUserID",
                "int", cityEnslave.UserID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_enslaveCityID",
                "int", cityEnslave.CityID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_almsgivingTime",
                "datetime", dtAlmsgivingTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_addReputation",
                "int", addReputation, false);
            p.Add(param);
            DbAccessItem dbi = new DbAccessItem("xsp_SaveEnslaveAlmsgiving",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
        #endregion
        #region 修改皇帝名或将领住
        //修改皇帝名与将领名
        /// <summary>
        /// 产生数据库皇帝名与将领名
        /// </summary>
        public DbAccessItem GenSaveEmperorNameItem(int userID, string emperorName, GeneralInfo emperorGeneral,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            ArrayList p = new ArrayList();
            // emperorGeneral may be null; in that case an empty string is sent as
            // p_emperorGeneralName, so the emperor name can be saved without a general.
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userID",
                "int", userID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_emperorName",
                "varchar", emperorName, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_emperorGeneralName",
                "varchar", emperorGeneral != null ? emperorGeneral.Name : "", false);
            p.Add(param);
            DbAccessItem dbi = new DbAccessItem("xsp_SaveEmperorName",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }

        /// <summary>
        /// 产生数据库使用绰号
        /// </summary>

        //保存使用绰号
        public DbAccessItem GenSaveFlagNameItem(int userID, string flagName,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // flagName is sent exactly as given. Unlike the general name above, a null flagName is
            // not replaced by an empty string.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userID",
                "int", userID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_flagName",
                "varchar", flagName, false);
            p.Add(param);
            DbAccessItem dbi = new DbAccessItem("xsp_SaveFlagName",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
        #endregion

        #region 修改玩家的官状态
        //保存玩家的官状态(EmperorInfo) 修改
        public DbAccessItem GenSavePlayerStatusItem(int userID, EnumPlayerStatus playerStatus,
            int num, DateTime playerStatusEndTime, int saveMoney,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam,
            bool onFinishOnlyDealError)
        {
            // playerStatus is cast to int for the tinyint parameter. num and playerStatusEndTime
            // follow, then saveMoney, which is sent under the name p_consumeMoney.
            ArrayList p = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_userID",
                "int", userID, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_playerStatus",
                "tinyint", (int)playerStatus, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_num",
                "int", num, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_playerStatusEndTime",
                "datetime", playerStatusEndTime, false);
            p.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_consumeMoney",
                "int", saveMoney, false);
            p.Add(param);
            // p_leftMoney is the only parameter in this class built with true as the last
            // GenStoredProcedureParam argument, and its value is fixed at 0 rather than taken from
            // any input.
            param = DbAccessPool.MainDbAccess.DbComponent.
                GenStoredProcedureParam("p_leftMoney",
                "int",0,true);
            p.Add(param);


            DbAccessItem dbi = new DbAccessItem("xsp_SavePlayerStatus",
                p, onFinish, finishParam, onFinishOnlyDealError);
            return dbi;
        }
        #endregion
    }
}
