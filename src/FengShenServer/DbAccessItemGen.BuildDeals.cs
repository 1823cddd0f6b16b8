/*
 * Builds database requests for saving city names, storage protection rates, feud names, card
 * exchanges, building upgrades, cancels, demolitions, accelerations and technology research, plus
 * one request that reads a user's money. Each method fills an ArrayList with parameter objects
 * made by a pool's DbComponent. It then wraps that list, a stored-procedure name and the caller's
 * completion arguments into a DbAccessItem, which it returns without running. Every procedure goes
 * through DbAccessPool.MainDbAccess except Proc_card, which goes through CardDbAccess and changes
 * its parameter names to match that connection's type. The onFinish, finishParam and
 * onFinishOnlyDealError arguments pass through untouched, so executing the item and handling its
 * result belong to whoever receives it.
 */
using System;
using System.Collections;
using ServerUtility;

namespace FengShenServer
{
    public partial class DbAccessItemGen
    {
        //保存城池名字,
        public DbAccessItem GenSaveCityNameItem(int cityID, string cityName,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Parameters are collected in the order they are added. The name and SQL type strings
            // below go to GenStoredProcedureParam verbatim, so they must agree with what the
            // stored procedure declares.
            ArrayList arrPermetersList = new ArrayList();
            // The fourth argument is false here, as it is for every parameter in this file except
            // the three Ret entries of Proc_card.
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    cityID,
                    false);
            arrPermetersList.Add(parameter);

            // cityName is passed exactly as given. No null check, trimming or length limit is
            // applied here, so any limit is left to the database side.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityName",
                    "varchar",
                    cityName,
                    false);
            arrPermetersList.Add(parameter);

            // The item only packages the call: the procedure name, the parameter list, and the
            // three completion arguments passed straight through. Nothing in this method executes
            // it.
            DbAccessItem item = new DbAccessItem(
                "xsp_SaveCityName",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }

        //保存城池仓库保护比例,
        public DbAccessItem GenSaveCityDepotSaveRateItem(int cityID, int foodSaveRate, int woodSaveRate, int stoneSaveRate, int ironSaveRate,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The city id comes first, then the four resource rates in food, wood, stone, iron
            // order.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    cityID,
                    false);
            arrPermetersList.Add(parameter);

            // Each rate arrives as an int but is declared tinyint. No clamping happens here, so a
            // rate outside the tinyint range reaches the database unchanged.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_foodSaveRate",
                    "tinyint",
                    foodSaveRate,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_woodSaveRate",
                    "tinyint",
                    woodSaveRate,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_stoneSaveRate",
                    "tinyint",
                    stoneSaveRate,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_ironSaveRate",
                    "tinyint",
                    ironSaveRate,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveCityDepotSaveRate",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }

        //保存封国名称,
        public DbAccessItem GenSaveFeudNameItem(int cityID, int enslavedCityID, string newFeudName,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Both the owning city id and the enslaved city id are sent, in that order, ahead of
            // the new feud name.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    cityID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_enslavedCityID",
                    "int",
                    enslavedCityID,
                    false);
            arrPermetersList.Add(parameter);

            // newFeudName goes through unchecked, just like the city name in the first method.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_newFeudName",
                    "varchar",
                    newFeudName,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveFeudName",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }
        //  保存存储过程Proc_card
        public DbAccessItem GenSaveWebExchangeNewCardItem(string loginName, string cardNo, string areaName,
            DateTime dtNow, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Proc_card is built against the card database pool, not the main one, and its
            // parameter names depend on that pool's connection type.
            ArrayList arrPermetersList = new ArrayList();
            // SQL Server parameters take the @ prefix, and the MySQL branch below sends the same
            // seven values under p_ names. For any other connection type no parameter is added,
            // and the item is still created with an empty list.
            if (DbAccessPool.CardDbAccess.DbComponent.ConnectionType == HTDBBaseFunc.ConnectionTypeEnum.SqlServer)
            {
                HTDBBaseFunc.StoredProcedureParam parameter;
                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                       "@AccountName",
                       "varchar",
                       loginName,
                       false);
                arrPermetersList.Add(parameter);

                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                       "@CardID",
                       "varchar",
                       cardNo,
                       false);
                arrPermetersList.Add(parameter);

                // The areaName argument is the value bound to @IpAddress. The MySQL branch maps it
                // the same way to p_IpAddress.
                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "@IpAddress",
                        "varchar",
                        areaName,
                        false);
                arrPermetersList.Add(parameter);

                // The activation time is the dtNow value supplied by the caller, not a clock read
                // taken here.
                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "@ActivTime",
                        "datetime",
                        dtNow,
                        false);
                arrPermetersList.Add(parameter);

                // The three Ret parameters are the only ones in the file created with the flag set
                // to true. Each is seeded with 0, and none of them takes a value from the caller's
                // arguments.
                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "@RetValue",
                        "int",
                        0,
                        true);
                arrPermetersList.Add(parameter);

                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "@RetBox",
                        "int",
                        0,
                        true);
                arrPermetersList.Add(parameter);

                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "@RetCouponsID",
                        "int",
                        0,
                        true);
                arrPermetersList.Add(parameter);

            }
            else if (DbAccessPool.CardDbAccess.DbComponent.ConnectionType == HTDBBaseFunc.ConnectionTypeEnum.MySQL)
            {
                // Mirrors the SQL Server branch value for value and in the same order, differing
                // only in the p_ prefix. A change to one branch has to be repeated in the other to
                // keep both connection types consistent.
                HTDBBaseFunc.StoredProcedureParam parameter;
                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                          "p_AccountName",
                          "varchar",
                          loginName,
                          false);
                arrPermetersList.Add(parameter);

                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "p_CardID",
                        "varchar",
                        cardNo,
                        false);
                arrPermetersList.Add(parameter);

                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "p_IpAddress",
                        "varchar",
                        areaName,
                        false);
                arrPermetersList.Add(parameter);

                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "p_ActivTime",
                        "datetime",
                        dtNow,
                        false);
                arrPermetersList.Add(parameter);

                // These are the same three true-flagged entries as @RetValue, @RetBox and
                // @RetCouponsID, again seeded with 0.
                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "p_RetValue",
                        "int",
                        0,
                        true);
                arrPermetersList.Add(parameter);

                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "p_RetBox",
                        "int",
                        0,
                        true);
                arrPermetersList.Add(parameter);

                parameter = DbAccessPool.CardDbAccess.DbComponent.GenStoredProcedureParam(
                        "p_RetCouponsID",
                        "int",
                        0,
                        true);
                arrPermetersList.Add(parameter);
            }
            // The procedure name is the same for both connection types; only the parameter names
            // differ between them.
            DbAccessItem item = new DbAccessItem("Proc_card", arrPermetersList, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        //  保存随机数兑换码，
        public DbAccessItem GenSaveExchangeNewCardItem(int userID, string cardNo, DateTime dtExchangeTime, int presentGoodsChestID, int presentGiftCertificate,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Unlike Proc_card, this redemption record goes through the main database with fixed
            // p_ names, and the connection type is not checked.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_userID",
                    "int",
                    userID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cardNo",
                    "varchar",
                    cardNo,
                    false);
            arrPermetersList.Add(parameter);

            // The exchange time is whatever the caller passes; no clock is read in this method.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_exchangeTime",
                    "datetime",
                    dtExchangeTime,
                    false);
            arrPermetersList.Add(parameter);

            // The goods chest id and gift certificate amount are passed as plain ints with no
            // range check.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_presentGoodsChestID",
                    "int",
                    presentGoodsChestID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_presentGiftCertificate",
                    "int",
                    presentGiftCertificate,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveExchangeNewCard",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }
        //  获取金钱和礼券
        public DbAccessItem GenGetMoneyAndGiftCertificateItem(int userid, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Only one value is sent. Its name is the lowercase p_userid, where the other methods
            // use p_userID, and the procedure called is xsp_GetMoney.
            ArrayList arrPermetersList = new ArrayList();

            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_userid",
                    "int",
                    userid,
                    false);
            arrPermetersList.Add(parameter);

            // The result comes back only through onFinish; this method returns just the request
            // item.
            DbAccessItem item = new DbAccessItem(
            "xsp_GetMoney",
             arrPermetersList,
             onFinish,
             finishParam,
             onFinishOnlyDealError);
            return item;
        }
        //保存升级官府,
        public DbAccessItem GenSaveOfficialBuildUpgradeDealItem(PlayerCityInfo city, GeneralInfo cityGuard,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The official building's state is copied from city.BaseInfo when this method runs.
            // Changes made to BaseInfo afterwards are not reflected in the item, so the caller
            // must finish updating the city first.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            // The level comes from BaseInfo.OfficialLevel, not from a building object, because the
            // official building is tracked on the city itself.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_level",
                    "tinyint",
                    city.BaseInfo.OfficialLevel,
                    false);
            arrPermetersList.Add(parameter);

            // The status enum is cast to int, so its numeric member value is what reaches the
            // tinyint parameter.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildStatus",
                    "tinyint",
                    (int)city.BaseInfo.OfficialBuildStatus,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildStartTime",
                    "datetime",
                    city.BaseInfo.OfficialBuildStartTime,
                    false);
            arrPermetersList.Add(parameter);

            // The build spend is split into four tinyint fields rather than sent as one duration.
            // A spend of Day 1, Hour 2, Minute 30, Second 0 goes out as 1, 2, 30, 0 in day, hour,
            // minute, second order.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendDay",
                    "tinyint",
                    city.BaseInfo.OfficialBuildSpend.Day,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendHour",
                    "tinyint",
                    city.BaseInfo.OfficialBuildSpend.Hour,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendMinute",
                    "tinyint",
                    city.BaseInfo.OfficialBuildSpend.Minute,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendSecond",
                    "tinyint",
                    city.BaseInfo.OfficialBuildSpend.Second,
                    false);
            arrPermetersList.Add(parameter);

            // With no city guard, an empty string is sent instead of null, so the name parameter
            // always has a value.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityGuardName",
                    "varchar",
                    cityGuard != null ? cityGuard.Name : "",
                    false);
            arrPermetersList.Add(parameter);

            // Experience is sent as 0 when there is no guard and also when
            // ConfigInfo.Instance.NoSave is set. The guard's CurrExp is only read when it exists
            // and NoSave is off.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_currExp",
                    "int",
                    (cityGuard != null && !ConfigInfo.Instance.NoSave) ? cityGuard.CurrExp : 0L,
                    false);
            arrPermetersList.Add(parameter);

            // This time is read from the city, not from cityGuard, so it is sent even when
            // cityGuard is null.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_lastSaveExpTime",
                    "datetime",
                    city.LastSaveCityGuardExpTime,
                    false);
            arrPermetersList.Add(parameter);

            // The same eleven-parameter layout is used again by the rampart save below.
            DbAccessItem item = new DbAccessItem(
                "xsp_SaveOfficialBuildUpgradeDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }

        //保存升级城墙,
        public DbAccessItem GenSaveRampartBuildUpgradeDealItem(PlayerCityInfo city, GeneralInfo cityGuard,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Sends the same eleven parameters as the official-building save, read from the
            // Rampart fields of BaseInfo instead of the Official ones.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_level",
                    "tinyint",
                    city.BaseInfo.RampartLevel,
                    false);
            arrPermetersList.Add(parameter);

            // The rampart status enum is cast to int, as in the official-building save.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildStatus",
                    "tinyint",
                    (int)city.BaseInfo.RampartBuildStatus,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildStartTime",
                    "datetime",
                    city.BaseInfo.RampartBuildStartTime,
                    false);
            arrPermetersList.Add(parameter);

            // The rampart spend is split into day, hour, minute and second, as in the
            // official-building save.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendDay",
                    "tinyint",
                    city.BaseInfo.RampartBuildSpend.Day,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendHour",
                    "tinyint",
                    city.BaseInfo.RampartBuildSpend.Hour,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendMinute",
                    "tinyint",
                    city.BaseInfo.RampartBuildSpend.Minute,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendSecond",
                    "tinyint",
                    city.BaseInfo.RampartBuildSpend.Second,
                    false);
            arrPermetersList.Add(parameter);

            // With no guard, an empty name is sent here too, just as in the official-building
            // save.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityGuardName",
                    "varchar",
                    cityGuard != null ? cityGuard.Name : "",
                    false);
            arrPermetersList.Add(parameter);

            // The same zeroing rule applies: 0 is sent for a missing guard or when NoSave is on.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_currExp",
                    "int",
                    (cityGuard != null && !ConfigInfo.Instance.NoSave) ? cityGuard.CurrExp : 0L,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_lastSaveExpTime",
                    "datetime",
                    city.LastSaveCityGuardExpTime,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveRampartBuildUpgradeDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }

        //保存升级一般建筑,
        public DbAccessItem GenSaveGeneralBuildUpgradeDealItem(PlayerCityInfo city, CityBuildInfoBase cityBuild, GeneralInfo cityGuard,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The city comes from city, but every building field comes from cityBuild. The
            // building is identified by the resource flag, named id and position, which are sent
            // before its level and timing.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            // The flag is 1 only when cityBuild's runtime type is CityResourceBuildInfo or derives
            // from it; every other CityBuildInfoBase sends 0. A null cityBuild yields 0 here, but
            // the next parameter then throws when reading BuildItem.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_isresourcebuild",
                    "bit",
                    cityBuild is CityResourceBuildInfo ? 1 : 0,
                    false);
            arrPermetersList.Add(parameter);

            // The named id is cast to int for a smallint parameter, so its numeric value has to
            // fit smallint's range.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_namedID",
                    "smallint",
                    (int)cityBuild.BuildItem.NamedID,
                    false);
            arrPermetersList.Add(parameter);

            // Position is sent as tinyint and, together with the named id and the resource flag,
            // picks out one building in the city.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_position",
                    "tinyint",
                    cityBuild.Position,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_level",
                    "tinyint",
                    cityBuild.Level,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildStatus",
                    "tinyint",
                    (int)cityBuild.BuildStatus,
                    false);
            arrPermetersList.Add(parameter);

            // Start time and spend come from the building object itself, not from city.BaseInfo as
            // in the official-building and rampart saves.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildStartTime",
                    "datetime",
                    cityBuild.BuildStartTime,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendDay",
                    "tinyint",
                    cityBuild.BuildSpend.Day,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendHour",
                    "tinyint",
                    cityBuild.BuildSpend.Hour,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendMinute",
                    "tinyint",
                    cityBuild.BuildSpend.Minute,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendSecond",
                    "tinyint",
                    cityBuild.BuildSpend.Second,
                    false);
            arrPermetersList.Add(parameter);

            // The guard fields are added exactly as in the official-building and rampart saves,
            // including the empty-name and zero-experience fallbacks.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityGuardName",
                    "varchar",
                    cityGuard != null ? cityGuard.Name : "",
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_currExp",
                    "int",
                    (cityGuard != null && !ConfigInfo.Instance.NoSave) ? cityGuard.CurrExp : 0L,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_lastSaveExpTime",
                    "datetime",
                    city.LastSaveCityGuardExpTime,
                    false);
            arrPermetersList.Add(parameter);

            // This item carries thirteen parameters, two more than the official-building and
            // rampart saves because of the resource flag and the named id.
            DbAccessItem item = new DbAccessItem(
                "xsp_SaveGeneralBuildUpgradeDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }


        //保存取消升级官府,
        public DbAccessItem GenSaveCancelOfficialBuildUpgradeDealItem(PlayerCityInfo city,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Cancelling an official-building upgrade sends only the city id, since there is a
            // single official building per city record here.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveCancelOfficialBuildUpgradeDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }


        //保存取消升级城墙,
        public DbAccessItem GenSaveCancelRampartBuildUpgradeDealItem(PlayerCityInfo city,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Cancelling a rampart upgrade likewise sends only the city id.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveCancelRampartBuildUpgradeDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }


        //保存取消升级一般建筑,
        public DbAccessItem GenSaveCancelGeneralBuildUpgradeDealItem(PlayerCityInfo city, CityBuildInfoBase cityBuild,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The building is identified by the resource flag, named id, position and level. No
            // status, start time or spend is sent, so whatever the cancel resets is decided by the
            // procedure.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            // Same resource-flag rule as the upgrade save: 1 only for CityResourceBuildInfo
            // instances.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_isresourcebuild",
                    "bit",
                    cityBuild is CityResourceBuildInfo ? 1 : 0,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_namedID",
                    "smallint",
                    (int)cityBuild.BuildItem.NamedID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_position",
                    "tinyint",
                    cityBuild.Position,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_level",
                    "tinyint",
                    cityBuild.Level,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                 "xsp_SaveCancelGeneralBuildUpgradeDeal",
                 arrPermetersList,
                 onFinish,
                 finishParam,
                 onFinishOnlyDealError);
            return item;
        }

        //保存拆除建筑,
        public DbAccessItem GenSaveGeneralBuildBackoutDealItem(PlayerCityInfo city, CityBuildInfoBase cityBuild,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Sends the same building identity, status, start time and spend as the upgrade save,
            // but no guard name, experience or last-save time.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_isresourcebuild",
                    "bit",
                    cityBuild is CityResourceBuildInfo ? 1 : 0,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_namedID",
                    "smallint",
                    (int)cityBuild.BuildItem.NamedID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_position",
                    "tinyint",
                    cityBuild.Position,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_level",
                    "tinyint",
                    cityBuild.Level,
                    false);
            arrPermetersList.Add(parameter);

            // The status is sent as it stands on cityBuild, so the caller must already have
            // changed it to reflect the demolition before building the item.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildStatus",
                    "tinyint",
                    (int)cityBuild.BuildStatus,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildStartTime",
                    "datetime",
                    cityBuild.BuildStartTime,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendDay",
                    "tinyint",
                    cityBuild.BuildSpend.Day,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendHour",
                    "tinyint",
                    cityBuild.BuildSpend.Hour,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendMinute",
                    "tinyint",
                    cityBuild.BuildSpend.Minute,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendSecond",
                    "tinyint",
                    cityBuild.BuildSpend.Second,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveGeneralBuildBackoutDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }


        //保存官府加速,
        public DbAccessItem GenSaveOfficialBuildAccelerateDealItem(PlayerCityInfo city,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Only the city id and the four parts of OfficialBuildSpend are sent. Level, status
            // and start time are not part of this save, so they stay as the last upgrade save left
            // them.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            // The spend is split the same way as in the upgrade save. For example, Hour 0, Minute
            // 5, Second 40 with Day 0 is sent as 0, 0, 5, 40.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendDay",
                    "tinyint",
                    city.BaseInfo.OfficialBuildSpend.Day,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendHour",
                    "tinyint",
                    city.BaseInfo.OfficialBuildSpend.Hour,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendMinute",
                    "tinyint",
                    city.BaseInfo.OfficialBuildSpend.Minute,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendSecond",
                    "tinyint",
                    city.BaseInfo.OfficialBuildSpend.Second,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveOfficialBuildAccelerateDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }

        //保存城墙加速,
        public DbAccessItem GenSaveRampartBuildAccelerateDealItem(PlayerCityInfo city,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // This is the rampart counterpart of the official-building acceleration: the city id
            // plus the four RampartBuildSpend parts.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendDay",
                    "tinyint",
                    city.BaseInfo.RampartBuildSpend.Day,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendHour",
                    "tinyint",
                    city.BaseInfo.RampartBuildSpend.Hour,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendMinute",
                    "tinyint",
                    city.BaseInfo.RampartBuildSpend.Minute,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendSecond",
                    "tinyint",
                    city.BaseInfo.RampartBuildSpend.Second,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveRampartBuildAccelerateDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }

        //保存一般建筑加速,
        public DbAccessItem GenSaveGeneralBuildAccelerateDealItem(PlayerCityInfo city, CityBuildInfoBase cityBuild,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The building is identified by the resource flag, named id and position, without a
            // level, and then its four spend parts follow.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_cityID",
                    "int",
                    city.CityID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_isresourcebuild",
                    "bit",
                    cityBuild is CityResourceBuildInfo ? 1 : 0,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_namedID",
                    "smallint",
                    (int)cityBuild.BuildItem.NamedID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_position",
                    "tinyint",
                    cityBuild.Position,
                    false);
            arrPermetersList.Add(parameter);

            // The spend parts are read from cityBuild.BuildSpend, so they reflect the building's
            // value at the time of the call.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendDay",
                    "tinyint",
                    cityBuild.BuildSpend.Day,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendHour",
                    "tinyint",
                    cityBuild.BuildSpend.Hour,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendMinute",
                    "tinyint",
                    cityBuild.BuildSpend.Minute,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_buildSpendSecond",
                    "tinyint",
                    cityBuild.BuildSpend.Second,
                    false);
            arrPermetersList.Add(parameter);

            DbAccessItem item = new DbAccessItem(
                "xsp_SaveGeneralBuildAccelerateDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }

        //保存研究科技,
        public DbAccessItem GenSaveTechnologyResearchDealItem(EmperorInfo emperor, EmperorTechnologyInfo tech,
            DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Technology rows are keyed by the emperor's user id and the technology's named id
            // rather than by a city. The city doing the research is sent last, as
            // p_researchCityID.
            ArrayList arrPermetersList = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_userID",
                    "int",
                    emperor.UserID,
                    false);
            arrPermetersList.Add(parameter);

            // The named id is cast to int into a smallint, as in the building saves.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_namedID",
                    "smallint",
                    (int)tech.TechnologyItem.NamedID,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_level",
                    "tinyint",
                    tech.Level,
                    false);
            arrPermetersList.Add(parameter);

            // The research status enum is cast to int, in the same way as the build status enums.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_researchStatus",
                    "tinyint",
                    (int)tech.ResearchStatus,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_researchStartTime",
                    "datetime",
                    tech.ResearchStartTime,
                    false);
            arrPermetersList.Add(parameter);

            // The research spend is split into four tinyint parts, just like building spend.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_researchSpendDay",
                    "tinyint",
                    tech.ResearchSpend.Day,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_researchSpendHour",
                    "tinyint",
                    tech.ResearchSpend.Hour,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_researchSpendMinute",
                    "tinyint",
                    tech.ResearchSpend.Minute,
                    false);
            arrPermetersList.Add(parameter);

            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_researchSpendSecond",
                    "tinyint",
                    tech.ResearchSpend.Second,
                    false);
            arrPermetersList.Add(parameter);

            // ResearchCityID is read from the technology object, not from any city passed in,
            // because this method takes no city argument.
            parameter = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam(
                    "p_researchCityID",
                    "int",
                    tech.ResearchCityID,
                    false);
            arrPermetersList.Add(parameter);

            // All ten parameters are read from emperor and tech when this method runs. A null
            // emperor or tech throws before the item is created.
            DbAccessItem item = new DbAccessItem(
                "xsp_SaveTechnologyResearchDeal",
                arrPermetersList,
                onFinish,
                finishParam,
                onFinishOnlyDealError);
            return item;
        }
    }
}
