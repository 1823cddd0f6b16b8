/*
 * Builds DbAccessItem objects, each describing one stored procedure call, for PVP general records,
 * fight-time refreshes, the BzmOperate save, recharges, goods sending and the pay-log flow. Every
 * builder follows the same pattern: it creates a new ArrayList, asks
 * DbAccessPool.MainDbAccess.DbComponent to make one StoredProcedureParam per value from a name, a
 * SQL type string, the value and a final flag, adds them in the order the procedure expects, and
 * wraps the list with the procedure name. No builder executes anything; the caller submits the
 * returned item, and onFinish, finishParam and onFinishDeal are passed through to it unchanged.
 */
using System;
using System.Collections;
using System.Data.Common;
using ServerUtility;
using static ServerUtility.HTDBBaseFunc;
using FengShenServer;

namespace FengShenServer
{
    /// <summary>
    /// 生成dbaccessitem的方法，集中放入此文件中
    /// </summary>
    public partial class DbAccessItemGen
    {
        #region 刷新DbAccessItem

        /// <summary>
        /// Sends the general's name, credit, fight count, win count and skill list, in that order,
        /// to xspz_AddPVPGeneralInfo.
        /// </summary>
        public DbAccessItem GenSavePVPGeneralInfo(string p_Name
            , Int64 p_Credit
            , int p_Fighttimes
            , int p_Wintimes
            , string p_SkillList
            , DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            // A new list is made on every call, so no two returned items share one parameter list.
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", p_Name, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Credit", "int", p_Credit, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Fighttimes", "int", p_Fighttimes, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Wintimes", "int", p_Wintimes, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_SkillList", "varchar", p_SkillList, false);
            storedParam.Add(param);
            DbAccessItem item = new DbAccessItem("xspz_AddPVPGeneralInfo", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        /// <summary>
        /// The general's name is the only value sent, so xspz_DeletePVPGeneralInfo receives nothing
        /// else to identify the row.
        /// </summary>
        public DbAccessItem GenDeletePVPGeneralInfo(string p_Name
            , DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", p_Name, false);
            storedParam.Add(param);
            DbAccessItem item = new DbAccessItem("xspz_DeletePVPGeneralInfo", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        /// <summary>
        /// Sends the user id and a money amount, under the lower-case names p_userid and p_money,
        /// to xspz_ReflashFightTimes.
        /// </summary>
        public DbAccessItem GenReflashFightTime(int p_UserID
            , int p_Money
            , DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", p_UserID, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_money", "int", p_Money, false);
            storedParam.Add(param);
            DbAccessItem item = new DbAccessItem("xspz_ReflashFightTimes", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        /// <summary>
        /// Six values are sent; p_SkillList is taken by the signature but is not added to the list.
        /// </summary>
        public DbAccessItem GenUpdatePVPGeneralFightInfo(int p_UserID
            , Int64 p_PVPCredit
            , string p_Name
            , Int64 p_Credit
            , int p_Fighttimes
            , int p_Wintimes
            , string p_SkillList
            , DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_UserID", "int", p_UserID, false);
            storedParam.Add(param);
            // The PVP credit is typed bigint, so a value above the int range, such as 3000000000,
            // is carried whole.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_PVPCredit", "bigint", p_PVPCredit, false);
            storedParam.Add(param);
            // The general's name goes out under the name p_generalname rather than p_Name, so
            // callers of the procedure see it by that name.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalname", "varchar", p_Name, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_credit", "int", p_Credit, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_fighttimes", "int", p_Fighttimes, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_wintimes", "int", p_Wintimes, false);
            storedParam.Add(param);
            DbAccessItem item = new DbAccessItem("xspz_UpdatePVPGeneralFightInfo", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        /// <summary>
        /// Updates a general's skill list keyed by the general's name alone; no user id is passed.
        /// </summary>
        public DbAccessItem GenUpdatePVPGeneralSkill(string p_Name
            , string p_SkillList
            , DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_name", "varchar", p_Name, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_skilllist", "varchar", p_SkillList, false);
            storedParam.Add(param);
            DbAccessItem item = new DbAccessItem("xspz_UpdatePVPGeneralSkill", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        /// <summary>
        /// Sends the user id, a money amount, the general's name, an effect id and the effect's end
        /// time to xspz_UpdatePVPGeneralEffect.
        /// </summary>
        public DbAccessItem GenUpdatePVPGeneralEffect(int p_UserID
            , int p_Money
            , string p_Name
            , int p_EffectID
            , DateTime p_EffectEndTime
            , DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", p_UserID, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Money", "int", p_Money, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_name", "varchar", p_Name, false);
            storedParam.Add(param);
            // The effect id and end time are sent as p_HoldEffectID and p_HoldEffectEndTime, names
            // that differ from the C# arguments.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_HoldEffectID", "int", p_EffectID, false);
            storedParam.Add(param);
            // The end time is passed as the caller gives it; this method does not convert or
            // adjust it.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_HoldEffectEndTime", "datetime", p_EffectEndTime, false);
            storedParam.Add(param);
            DbAccessItem item = new DbAccessItem("xspz_UpdatePVPGeneralEffect", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        /// <summary>
        /// The only builder here whose onFinishDeal has a default of false, so callers may leave it
        /// out; the time is supplied by the caller as dtNow instead of being read inside.
        /// </summary>
        public DbAccessItem SaveBzmOperate(int UserID, int ExploredFloor, int FightResult, DateTime dtNow
            , DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal = false)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", UserID, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ExploredFloor", "int", ExploredFloor, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_FightResult", "varchar", FightResult, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_dtNow", "datetime", dtNow, false);
            storedParam.Add(param);

            DbAccessItem item = new DbAccessItem("xspz_SaveBzmOperate", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }


        /// <summary>
        /// Seven parameters come from the arguments or are derived here, and an eighth,
        /// ResultValut, is added last with a starting value.
        /// </summary>
        public DbAccessItem DoRecharge(string t_SeverName, string t_LoginName, int t_Money, int t_Gift, int t_Type, bool t_ByWeb, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_SeverName", "varchar", t_SeverName, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_LoginName", "varchar", t_LoginName, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Money", "int", t_Money, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Gift", "int", t_Gift, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Type", "int", t_Type, false);
            storedParam.Add(param);
            // DateTime.Now is read when the item is built, not when the procedure runs, so an item
            // that waits in a queue still carries its build time, in the server's local time.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Times", "datetime", DateTime.Now, false);
            storedParam.Add(param);
            // The bool is sent as an int: true becomes 1 and false becomes 0.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ByWeb", "int", t_ByWeb ? 1 : 0, false);
            storedParam.Add(param);
            // The only parameter in this file built with the final flag set to true; it starts at
            // 0, while every other parameter here passes false.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("ResultValut", "int", 0, true);
            storedParam.Add(param);
            DbAccessItem item = new DbAccessItem("xspz_Recharge", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        /// <summary>
        /// Sends a login name, a goods id and a count to xspz_PresendGoods.
        /// </summary>
        public DbAccessItem DoPresendGoods(string p_LoginName, int p_GoodsID, int p_Num, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_loginname", "varchar", p_LoginName, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_goodsid", "int", p_GoodsID, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_num", "int", p_Num, false);
            storedParam.Add(param);
            // p_bygift is fixed at 0 here, so callers of this method cannot set it.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_bygift", "int", 0, false);
            storedParam.Add(param);
            DbAccessItem item = new DbAccessItem("xspz_PresendGoods", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }


        #region 充值new



        /// <summary>
        /// Sends only the account string to xspp_CheckAccount; unlike the builders above, these
        /// last three procedures use the xspp_ prefix.
        /// </summary>
        public DbAccessItem CheckAccount(string p_account, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_account", "varchar", p_account, false);
            storedParam.Add(param);
           

            DbAccessItem item = new DbAccessItem("xspp_CheckAccount", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        /// <summary>
        /// Sends pay type, source, order id, account and amount, then a bit built from checkOrder,
        /// to xspp_SavePlayerPayLog.
        /// </summary>
        public DbAccessItem SavePlayerPayLog(int p_payType, string p_userFrom, string p_orderId,string p_account,int p_amount,bool checkOrder, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_payType", "int", p_payType, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userFrom", "varchar", p_userFrom, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_orderId", "varchar", p_orderId, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_account", "varchar", p_account, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_amount", "int", p_amount, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_checkOrder", "bit", (checkOrder?0:1), false);
            storedParam.Add(param);

            
            DbAccessItem item = new DbAccessItem("xspp_SavePlayerPayLog", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        /// <summary>
        /// Takes the same four identifying values as SavePlayerPayLog, in the same order and with
        /// the same names, followed by a status given as a short.
        /// </summary>
        public DbAccessItem UpdatePlayerPayStatus(int p_payType, string p_userFrom, string p_orderId, string p_account, short p_status, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishDeal)
        {
            ArrayList storedParam = new ArrayList();
            StoredProcedureParam param = null;
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_payType", "int", p_payType, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userFrom", "varchar", p_userFrom, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_orderId", "varchar", p_orderId, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_account", "varchar", p_account, false);
            storedParam.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_status", "p_status", p_status, false);
            storedParam.Add(param);


            DbAccessItem item = new DbAccessItem("xspp_UpdatePlayerPayStatus", storedParam, onFinish, finishParam, onFinishDeal);
            return item;
        }

        #endregion


        #endregion

        private static DbAccessItemGen _instance = new DbAccessItemGen();

    }
}
