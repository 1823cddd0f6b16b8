/*
 * Turns game-side values (purchases, armies, cities, bulletins, defence tactics, enslavement, chat
 * bans) into ready-to-run stored-procedure requests for the main database. Every method follows
 * the same path: it asks DbAccessPool.MainDbAccess.DbComponent to build one named, SQL-typed
 * parameter per value, appends each to an ArrayList, and wraps that list in a new DbAccessItem
 * with a procedure name and the caller's onFinish callback, finishParam and onFinishOnlyDealError
 * flag. Nothing is executed here; the returned item only describes the call, so whoever receives
 * it decides when it runs. The methods keep no state of their own and need no particular call
 * order.
 */
namespace FengShenServer
{
    using ServerUtility;
    using System;
    using System.Collections;

    public partial class DbAccessItemGen
    {
        /// <summary>
        /// Builds the xsp_BuyGoods request for a player buying for themselves: the same userID
        /// fills both p_userID and p_receiveUserID, so buyer and recipient are always one player
        /// here. p_leftMoney is the only parameter in this request built with the final flag set to
        /// true, and it is seeded with 0 instead of a caller value.
        /// </summary>
        public DbAccessItem GenBuyGoodsItem(int userID, int goodsID, int buyNum, bool useGiftCertificate, int moneyConsume, DateTime buyTime, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            // Each GenStoredProcedureParam call takes the parameter name, a SQL type name, the
            // value and a flag; in this file the flag is false for every value that comes from the
            // caller or a game object, and true only for parameters seeded with 0.
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_receiveUserID", "int", userID, false);
            parameters.Add(item);
            // goodsID is a C# int but is declared smallint, so it has to fit the 16-bit range
            // -32768 to 32767.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_goodsID", "smallint", goodsID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyNum", "int", buyNum, false);
            parameters.Add(item);
            // The bit parameter receives the bool as 1 or 0 rather than as a bool; true becomes 1.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_useGiftCertificate", "bit", useGiftCertificate ? 1 : 0, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_moneyConsume", "int", moneyConsume, false);
            parameters.Add(item);
            // buyTime is supplied by the caller rather than read from a clock here, so the stored
            // purchase time is whatever moment the caller captured.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyTime", "datetime", buyTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_leftMoney", "int", 0, true);
            parameters.Add(item);
            // Similar requests differ only by procedure name and parameter list; the item returned
            // has not been run yet.
            return new DbAccessItem("xsp_BuyGoods", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Same layout as GenBuyGoodsItem except that the second id comes from userID2 under the
        /// name p_userID2, instead of repeating userID as p_receiveUserID, and the request targets
        /// xsp_BuyGoods2.
        /// </summary>
        public DbAccessItem GenBuyGoods2Item(int userID, int userID2, int goodsID, int buyNum, bool useGiftCertificate, int moneyConsume, DateTime buyTime, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false);
            parameters.Add(item);
            // Unlike the single-user variant, this id has its own argument, so it may differ from
            // userID.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID2", "int", userID2, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_goodsID", "smallint", goodsID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyNum", "int", buyNum, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_useGiftCertificate", "bit", useGiftCertificate ? 1 : 0, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_moneyConsume", "int", moneyConsume, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyTime", "datetime", buyTime, false);
            parameters.Add(item);
            // As in GenBuyGoodsItem, p_leftMoney is flagged true and seeded with 0.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_leftMoney", "int", 0, true);
            parameters.Add(item);
            return new DbAccessItem("xsp_BuyGoods2", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Builds xsp_BuyGoodsUseBouns: it adds a leading p_guildID, has no gift-certificate flag,
        /// and ends with three flagged-true parameters (p_leftMoney, p_buyNumWeek, p_buyNumToday),
        /// each seeded with 0.
        /// </summary>
        public DbAccessItem GenBuyGoodsUseBounsItem(int guildID, int userID, int goodsID, int buyNum, int moneyConsume, DateTime buyTime, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_guildID", "int", guildID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false);
            parameters.Add(item);
            // As in GenBuyGoodsItem, the buyer is also the recipient.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_receiveUserID", "int", userID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_goodsID", "smallint", goodsID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyNum", "int", buyNum, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_moneyConsume", "int", moneyConsume, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyTime", "datetime", buyTime, false);
            parameters.Add(item);
            // From here to the end of the list are the only parameters in this request flagged
            // true; each starts at 0.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_leftMoney", "int", 0, true);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyNumWeek", "int", 0, true);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyNumToday", "int", 0, true);
            parameters.Add(item);
            return new DbAccessItem("xsp_BuyGoodsUseBouns", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Besides the user id, this load request sends the server's current time as p_now.
        /// </summary>
        public DbAccessItem GenLoadPlayerCumulateEffectInfoItem(int userID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", userID, false);
            parameters.Add(item);
            // The time is read when the item is built, not when it runs, so a request that waits
            // before execution still carries the earlier moment.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_now", "datetime", FengShenNetwork.Instance.GetTime(0), false);
            parameters.Add(item);
            return new DbAccessItem("xsp_LoadPlayerCumulateEffectInfo", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// The smallest request shape in this file: a single user id parameter for
        /// xsp_LoadEmperorTechnology.
        /// </summary>
        public DbAccessItem GenLoadEmperorTechnologyItem(int userID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", userID, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_LoadEmperorTechnology", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Builds xsp_RemoveArmyInfo from the army's id and a general state; army must be non-null
        /// because ArmyID is read unconditionally. onFinishOnlyDealError defaults to false here,
        /// whereas the other methods require callers to pass it.
        /// </summary>
        public DbAccessItem GenRemoveArmyInfoItem(ArmyInfo army, EnumGeneralStatus generalState, GeneralInfo cityGuard, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_armyID", "varchar", army.ArmyID, false);
            parameters.Add(item);
            // The enum goes through an int cast and is sent as tinyint, so every EnumGeneralStatus
            // value used here must fit that one-byte type.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalState", "tinyint", (int) generalState, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_RemoveArmyInfo", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Saves one general slot of an army, identified by armyID plus the slot's OrderID. A slot
        /// may have no general; then p_generalName carries the expected soldier id as text and
        /// p_state is 0.
        /// </summary>
        public DbAccessItem GenSaveArmyGeneralInfoItem(string armyID, ArmyGeneralLeadInfo armySoldier, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_armyID", "varchar", armyID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_orderID", "tinyint", armySoldier.OrderID, false);
            parameters.Add(item);
            // Example: with General null and ExpectLeadSoldier.SoldierID 12, p_generalName is
            // "12"; with a general named X it is "X". When General is null, ExpectLeadSoldier must
            // be set, or reading SoldierID throws.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", (armySoldier.General != null) ? armySoldier.General.Name : armySoldier.ExpectLeadSoldier.SoldierID.ToString(), false);
            parameters.Add(item);
            // State falls back to 0 when the slot has no general, matching the name fallback
            // above.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_state", "tinyint", (armySoldier.General != null) ? ((int) armySoldier.General.State) : 0, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_magicUse", "smallint", armySoldier.MagicUse, false);
            parameters.Add(item);
            // Num, LossNum and InjuredNum are sent as int, while InjuredRate is tinyint and has to
            // fit one byte.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_num", "int", armySoldier.Num, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lossNum", "int", armySoldier.LossNum, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_injuredRate", "tinyint", armySoldier.InjuredRate, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_injuredNum", "int", armySoldier.InjuredNum, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveArmyGeneralInfo", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Writes an army's persistent state in one xsp_SaveArmyInfo request: location, task,
        /// status, target, timings and flags, eighteen parameters in all. army must be non-null,
        /// since its members are read without checks.
        /// </summary>
        public DbAccessItem GenSaveArmyInfoItem(ArmyInfo army, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_armyID", "varchar", army.ArmyID, false);
            parameters.Add(item);
            // An army with no City is stored with p_cityID -1, so -1 marks the no-city case in the
            // saved row.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", (army.City != null) ? army.City.CityID : -1, false);
            parameters.Add(item);
            // Map coordinates are sent as smallint, so each axis of MapPos and TargetPos must stay
            // within -32768 to 32767.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_sourcePosX", "smallint", army.MapPos.X, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_sourcePosY", "smallint", army.MapPos.Y, false);
            parameters.Add(item);
            // Task and Status go through int casts into tinyint, so their enum values must fit
            // that type.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_task", "tinyint", (int) army.Task, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_status", "tinyint", (int) army.Status, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_targetPosX", "smallint", army.TargetPos.X, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_targetPosY", "smallint", army.TargetPos.Y, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_taskStartTime", "datetime", army.TaskStartTime, false);
            parameters.Add(item);
            // Both time spends are converted to milliseconds and declared int; a 32-bit int holds
            // at most 2,147,483,647 ms, about 24.8 days.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_encampmentTimeSpend", "int", TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.EncampmentTimeSpend), false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_taskTimeSpend", "int", TimeSpendInfo.ConvertTimeSpendInfoToMilliseconds(army.TaskTimeSpend), false);
            parameters.Add(item);
            // p_alarmed is filled from army.SpeedUp, sent as 1 or 0.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_alarmed", "bit", army.SpeedUp ? 1 : 0, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_arriveTime", "datetime", army.ArriveTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_workStartTime", "datetime", army.WorkStartTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_workEndTime", "datetime", army.WorkEndTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_fightResult", "tinyint", army.FightResult, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_frozenCityID", "int", army.FrozenCityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_IsInBuZhouMountainManager", "bit", army.IsInBuZhouMountainManager, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveArmyInfo", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Saves the amount of one resource carried by an army; each request covers a single
        /// resourceID, declared smallint, with its count as int.
        /// </summary>
        public DbAccessItem GenSaveArmyResourceInfoItem(string armyID, int resourceID, int num, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_armyID", "varchar", armyID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_resourceID", "smallint", resourceID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_num", "int", num, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveArmyResourceInfo", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Records which generals go with a city-building action: old and new city ids, the names
        /// of the generals in armyGeneralLeadList joined with ';', and the city guard's name.
        /// </summary>
        public DbAccessItem GenSaveBuildCityGeneralItem(PlayerCityInfo oldCity, PlayerCityInfo newCity, Hashtable armyGeneralLeadList, GeneralInfo cityGuard, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Starts empty, so a null list, or one where no entry has a general, yields "" for
            // p_generalStr.
            string str = "";
            if (armyGeneralLeadList != null)
            {
                // Hashtable.Values has no defined order, so the order of names in the joined
                // string is not guaranteed to follow insertion or slot order.
                foreach (ArmyGeneralLeadInfo info in armyGeneralLeadList.Values)
                {
                    // Entries that are null or have no General are skipped entirely, so they leave
                    // no empty field between separators.
                    if ((info != null) && (info.General != null))
                    {
                        // A separator goes only before the second and later names. Example:
                        // entries with generals A, none, B yield "A;B", not ";A;;B".
                        if (str != "")
                        {
                            str = str + ";";
                        }
                        str = str + info.General.Name;
                    }
                }
            }
            ArrayList parameters = new ArrayList();
            // oldCity and newCity must both be non-null; their CityID values are read
            // unconditionally.
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_oldCityID", "int", oldCity.CityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newCityID", "int", newCity.CityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalStr", "varchar", str, false);
            parameters.Add(item);
            // A missing guard is sent as an empty string, not as null.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityGuardName", "varchar", (cityGuard != null) ? cityGuard.Name : "", false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveBuildCityGeneral", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Maps a BulletinInfo field for field into xsp_SaveBulletinInfo; the bulletin's own
        /// BulletinID identifies it, and its start and end times, send interval, issue time and
        /// issuer go along.
        /// </summary>
        public DbAccessItem GenSaveBulletinInfoItem(BulletinInfo bulletin, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_BulletinID", "int", bulletin.BulletinID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Context", "varchar", bulletin.Context, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_StartTime", "datetime", bulletin.StartTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_EndTime", "datetime", bulletin.EndTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_SendInterval", "int", bulletin.SendInterval, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_IssueTime", "datetime", bulletin.IssueTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_IssueGm", "varchar", bulletin.IssueGm, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveBulletinInfo", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Removes a bulletin by id alone, using the same p_BulletinID name as the save request.
        /// </summary>
        public DbAccessItem GenRemoveBulletinInfoItem(int bulletinID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_BulletinID", "int", bulletinID, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_RemoveBulletinInfo", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Saves a city's defence tactics: defence class, tactics type, war order, whether soldiers
        /// go along, and five general slots each followed by that slot's magic use.
        /// </summary>
        public DbAccessItem GenSaveDefenceTacticsItem(PlayerCityInfo city, CityDefenceTacticsInfo tactics, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_DefenceClass", "tinyint", tactics.DefenceClass, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_TacticsType", "tinyint", tactics.TacticsType, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GoWarOrder", "tinyint", tactics.GoWarOrder, false);
            parameters.Add(item);
            // Only the soldier flag is converted from bool to 1 or 0; the other values are passed
            // as the tactics object holds them.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GoWarWithSoldier", "bit", tactics.GoWarWithSoldier ? 1 : 0, false);
            parameters.Add(item);
            // Slots come in pairs, GeneralN then MagicUseN for N from 1 to 5; changing the slot
            // count means adding or removing a whole pair here.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_General1", "varchar", tactics.General1, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_MagicUse1", "smallint", tactics.MagicUse1, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_General2", "varchar", tactics.General2, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_MagicUse2", "smallint", tactics.MagicUse2, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_General3", "varchar", tactics.General3, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_MagicUse3", "smallint", tactics.MagicUse3, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_General4", "varchar", tactics.General4, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_MagicUse4", "smallint", tactics.MagicUse4, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_General5", "varchar", tactics.General5, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_MagicUse5", "smallint", tactics.MagicUse5, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveDefenceTactics", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Records an automatic release from enslavement: both sides are identified by user id and
        /// city id, together with the release time and the reputation to add.
        /// </summary>
        public DbAccessItem GenSaveEnslaveAutoFreeItem(int lairdUserID, int lairdCityID, int enslaveUserID, int enslaveCityID, DateTime dtFreeTime, int addReputation, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lairdUserID", "int", lairdUserID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lairdCityID", "int", lairdCityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_enslaveUserID", "int", enslaveUserID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_enslaveCityID", "int", enslaveCityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_freeTime", "datetime", dtFreeTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_addReputation", "int", addReputation, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveEnslaveAutoFree", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Same four-id layout as the auto-free request, but carries a ransom time and a
        /// gift-certificate amount instead of a free time and reputation.
        /// </summary>
        public DbAccessItem GenSaveEnslaveRansomItem(int lairdUserID, int lairdCityID, int enslaveUserID, int enslaveCityID, DateTime ransomTime, int presentGiftCertificate, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lairdUserID", "int", lairdUserID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lairdCityID", "int", lairdCityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_enslaveUserID", "int", enslaveUserID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_enslaveCityID", "int", enslaveCityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ransomTime", "datetime", ransomTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_presentGiftCertificate", "int", presentGiftCertificate, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveEnslaveRansom", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// The chat ban is keyed by emperor name rather than a user id; it starts at startTime and
        /// lasts forbidMinutes minutes.
        /// </summary>
        public DbAccessItem GenSaveForbidChatItem(string emperorName, DateTime startTime, int forbidMinutes, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_emperorName", "varchar", emperorName, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_startTime", "datetime", startTime, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_forbidMinutes", "int", forbidMinutes, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveForbidChat", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// When no new emperor is given, p_newEmperorID is sent as 0.
        /// </summary>
        public DbAccessItem GenSaveGiveupCityItem(PlayerCityInfo city, EmperorInfo newEmperor, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEmperorID", "int", (newEmperor != null) ? newEmperor.UserID : 0, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveGiveupCity", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// Identifies the field only by its map coordinates; cityField and its MapField must be
        /// non-null, and both axes are sent as smallint.
        /// </summary>
        public DbAccessItem GenSaveGiveupFieldItem(PlayerCityInfo city, CityFieldInfo cityField, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_fieldPosX", "smallint", cityField.MapField.MapPos.X, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_fieldPosY", "smallint", cityField.MapField.MapPos.Y, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveGiveupField", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }

        /// <summary>
        /// The spy-queue request sends the city id, a fixed barrack id and the number consumed.
        /// </summary>
        public DbAccessItem GenSaveResumeSpyQueueItem(PlayerCityInfo city, int consumeNum, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList parameters = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            parameters.Add(item);
            // The barrack id is a constant, not taken from city or any argument, so every request
            // carries the same value.
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_spyBarrackNamedID", "smallint", 0x18, false);
            parameters.Add(item);
            item = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_consumeNum", "int", consumeNum, false);
            parameters.Add(item);
            return new DbAccessItem("xsp_SaveResumeSpyQueue", parameters, onFinish, finishParam, onFinishOnlyDealError);
        }
    }
}
