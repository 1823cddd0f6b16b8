/*
 * Builds descriptions of stored-procedure calls for bag item consumption and receipt, city moves,
 * account login and verification, and password lookup; none of the methods runs a query. Every
 * method fills an ArrayList with parameters made by a database component's
 * GenStoredProcedureParam, then wraps the procedure name, that list, the caller's OnFinishAsync
 * callback, its finishParam array and the onFinishOnlyDealError flag in a new DbAccessItem and
 * returns it. Most methods use the main database component; the two web-login builders use the web
 * database component and pick parameter names by its connection type. Parameter names and the
 * order they are added form the list the returned item carries, so both must stay in step with the
 * procedure they target. No instance fields are read or written by the builders, so each call
 * yields an independent item and the methods need no set call order.
 */
using System;
using System.Collections;
using ServerUtility;

namespace FengShenServer
{
    public partial class DbAccessItemGen
    {
        /// <summary>
        /// Shared access point for the builders below; the getter only returns whatever the
        /// _instance field currently holds and creates nothing itself.
        /// </summary>
        public static DbAccessItemGen Instance { get { return _instance; } }

        #region 统一存储过程调用

        /// <summary>
        /// 统一消费背包内物品
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="goods"></param>
        /// <param name="consumeNum"></param>
        /// <param name="keyID"></param>
        /// <param name="consumeTime"></param>
        /// <param name="useTarget"></param>
        /// <param name="effectTimeLong"></param>
        /// <param name="expireTime"></param>
        /// <param name="useMode"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenConsumeBagGoodsItem(int userID, GoodsInfo goods, int consumeNum, int keyID, DateTime consumeTime, string useTarget, int effectTimeLong, DateTime expireTime, int useMode, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false);
            paras.Add(param);

            // Goods ID and key ID are declared "smallint" though passed as int, so callers should
            // keep them within −32768 to 32767; group ID and use mode below are declared
            // "tinyint", a narrower range still.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_goodsID", "smallint", goods.GoodsID, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_groupID", "tinyint", goods.GroupID, false);
            paras.Add(param);

            // consumeNum is sent exactly as given; nothing here checks that it is positive or
            // within what the bag holds, so any such rule lives on the database side of
            // xsp_ConsumeBagGoods.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_num", "int", consumeNum, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_keyID", "smallint", keyID, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_consumeTime", "datetime", consumeTime, false);
            paras.Add(param);

            // useTarget is passed as varchar without a null check or length limit here; whatever
            // string the caller gives, including null, is handed to the parameter builder
            // unchanged.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_useTarget", "varchar", useTarget, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_effectTimeLong", "int", effectTimeLong, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_expireTime", "datetime", expireTime, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_useMode", "tinyint", useMode, false);
            paras.Add(param);

            // The only parameter in this method whose last argument is true; unlike the others it
            // carries a fixed 0 rather than caller data, so the caller has no way to set it
            // through this method.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_giftCertificateBuyed", "bit", 0, true);
            paras.Add(param);

            // The item bundles the procedure name with the callback and its arguments; finishParam
            // is stored as the same array reference the caller passed, so changing that array
            // afterwards is visible to whoever later invokes onFinish.
            DbAccessItem item = new DbAccessItem("xsp_ConsumeBagGoods", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// 统一消费背包内装备
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="bagEquip"></param>
        /// <param name="consumeTime"></param>
        /// <param name="useTarget"></param>
        /// <param name="useMode"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenConsumeBagEquipItem(int userID, PlayerBagEquipInfo bagEquip, DateTime consumeTime, string useTarget, int useMode, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // An equipment piece is identified by its unique ID alone, not by goods ID and group
            // as in the goods version above; a null bagEquip throws on the EquipUniqueID read
            // before the item is created.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false);
            paras.Add(param);

            // EquipUniqueID is declared "int" here, matching the wider type used for the same
            // column in GenReceiptBagEquipItem below.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_equipUniqueID", "int", bagEquip.EquipUniqueID, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_consumeTime", "datetime", consumeTime, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_useTarget", "varchar", useTarget, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_useMode", "tinyint", useMode, false);
            paras.Add(param);

            // Only five parameters go to xsp_ConsumeBagEquip, all flagged false; there is no
            // amount, since a single equipment piece is consumed per call.
            DbAccessItem item = new DbAccessItem("xsp_ConsumeBagEquip", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// 统一购买物品接收到背包
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="goodsID"></param>
        /// <param name="num"></param>
        /// <param name="keyID"></param>
        /// <param name="giftCertificateBuyed"></param>
        /// <param name="receiptTime"></param>
        /// <param name="receiptMode"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenReceiptBagGoodsItem(int userID, int goodsID, int num, int keyID, bool giftCertificateBuyed, DateTime receiptTime, int receiptMode, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Receives goods into the bag of the player with this numeric userID; the overload
            // that takes a string account below builds the same list but keys it by account and
            // calls a different procedure.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_goodsID", "smallint", goodsID, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_num", "int", num, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_keyID", "smallint", keyID, false);
            paras.Add(param);

            // The bool is turned into the bit value by hand: true gives 1 and false gives 0, so a
            // call with giftCertificateBuyed = true sends p_giftCertificateBuyed = 1.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_giftCertificateBuyed", "bit", (giftCertificateBuyed ? 1 : 0), false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_receiptTime", "datetime", receiptTime, false);
            paras.Add(param);

            // The C# argument is named receiptMode but the procedure parameter is p_buyMode; the
            // value passes through unchanged as a "tinyint", so keep it within that type's range.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyMode", "tinyint", receiptMode, false);
            paras.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_ReceiptBagGoods", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// 统一指定账号玩家购买物品接收到背包 5.0
        /// </summary>
        /// <param name="account"></param>
        /// <param name="goodsID"></param>
        /// <param name="num"></param>
        /// <param name="keyID"></param>
        /// <param name="giftCertificateBuyed"></param>
        /// <param name="receiptTime"></param>
        /// <param name="receiptMode"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenReceiptBagGoodsItem(string account, int goodsID, int num, int keyID, bool giftCertificateBuyed, DateTime receiptTime, int receiptMode, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Overload resolution picks this version when the first argument is a string:
            // GenReceiptBagGoodsItem("name", ...) reaches xsp_ReceiptBagGoodsByAccount, while an
            // int first argument reaches xsp_ReceiptBagGoods.
            ArrayList paras = new ArrayList();
            // The account name replaces p_userID as the first parameter; the remaining six
            // parameters match the userID overload in name, type and order.
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_account", "varchar", account, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_goodsID", "smallint", goodsID, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_num", "int", num, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_keyID", "smallint", keyID, false);
            paras.Add(param);

            // Same bool-to-bit mapping as the userID overload: true becomes 1, false becomes 0.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_giftCertificateBuyed", "bit", (giftCertificateBuyed ? 1 : 0), false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_receiptTime", "datetime", receiptTime, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyMode", "tinyint", receiptMode, false);
            paras.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_ReceiptBagGoodsByAccount", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// 统一购买物品接收到背包(打开礼券装备)
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="bagEquip"></param>
        /// <param name="receiptTime"></param>
        /// <param name="receiptMode"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenReceiptBagEquipItem(int userID, PlayerBagEquipInfo bagEquip, DateTime receiptTime, int receiptMode, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Unlike consumption, receiving equipment sends the piece's full state, so every field
            // read below must already be set on bagEquip before this is called.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false);
            paras.Add(param);

            // The unique ID comes from bagEquip as-is; this method does not create or look one up.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_equipUniqueID", "int", bagEquip.EquipUniqueID, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_goodsID", "smallint", bagEquip.GoodsID, false);
            paras.Add(param);

            // Forge level goes as "tinyint" and both durability values as "smallint", so values
            // outside those types' ranges would not fit the declared parameter types.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_forgeLevel", "tinyint", bagEquip.ForgeLevel, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_endure", "smallint", bagEquip.Endure, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_currMaxEndure", "smallint", bagEquip.CurrMaxEndure, false);
            paras.Add(param);

            // GiftCertificateOpen is mapped to a bit: true sends 1, false sends 0.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_giftCertificateOpen", "bit", (bagEquip.GiftCertificateOpen ? 1 : 0), false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_receiptTime", "datetime", receiptTime, false);
            paras.Add(param);

            // As in the goods receipt methods, receiptMode is sent under the name p_buyMode.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_buyMode", "tinyint", receiptMode, false);
            paras.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_ReceiptBagEquip", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// 统一迁移城市
        /// </summary>
        /// <param name="player"></param>
        /// <param name="city"></param>
        /// <param name="newField"></param>
        /// <param name="cimeliaID"></param>
        /// <param name="consumeNum"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenSaveMoveCityItem(PlayerInfo player, PlayerCityInfo city, MapFieldInfo newField, int cimeliaID, int consumeNum
            , DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The move is keyed by city.CityID; a null city or newField throws when its member is
            // read, before any item exists.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paras.Add(param);

            // The target position is split into two "smallint" parameters taken from
            // newField.MapPos, X first then Y; coordinates must fit the smallint range.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newPosX", "smallint", newField.MapPos.X, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newPosY", "smallint", newField.MapPos.Y, false);
            paras.Add(param);

            // The item carries xsp_SaveMoveCity with exactly the three parameters added above.
            DbAccessItem item = new DbAccessItem("xsp_SaveMoveCity", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }


        /// <summary>
        /// 统一账号登陆
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="loginname"></param>
        /// <param name="md5password"></param>
        /// <param name="loginip"></param>
        /// <param name="age"></param>
        /// <param name="CardID"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenPlayerLoginItem(short sessionID, string loginname, string md5password, string loginip, int age, string CardID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Login parameters go in the order user, password, IP, age, card ID; every one is
            // flagged false, so none is set up to bring a value back.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paras.Add(param);

            // The password goes as "char" rather than "varchar", unlike the other string
            // parameters here, and is passed through exactly as the caller supplies it; no hashing
            // or trimming is done in this method.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pass", "char", md5password, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_loginIP", "varchar", loginip, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_age", "int", age, false);
            paras.Add(param);

            // Card ID is named p_cardID here; GenPlayerLoginItem_verifyNew below spells it
            // p_cardid, so each name must be kept as its own procedure expects.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cardID", "varchar", CardID, false);
            paras.Add(param);

            // Completion is reported only through onFinish with finishParam; whether it runs on
            // success as well as error is governed by onFinishOnlyDealError, which is stored on
            // the item unchanged.
            DbAccessItem item = new DbAccessItem("xsp_UserLoginSystem", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        /// <summary>
        /// 验证新账号
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="loginname"></param>
        /// <param name="md5password"></param>
        /// <param name="loginip"></param>
        /// <param name="age"></param>
        /// <param name="CardID"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenPlayerLoginItem_verifyNew(short sessionID, string loginname, string md5password, string loginip, int age, string CardID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Logs the session ID, login name and IP at debug level before building; the password
            // and card ID are not written to this log line.
            SvLogger.Debug("DbAccessItem GenPlayerLoginItem_verifyNew : SessionID = {0}, LoginName = {1}, loginip = {2}.", sessionID, loginname, loginip);
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pass", "char", md5password, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_loginIP", "varchar", loginip, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_age", "int", age, false);
            paras.Add(param);

            // Same five parameters as GenPlayerLoginItem, but the card ID name is all lower case
            // and the target is xsp_userLoginNewVerify.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cardid", "varchar", CardID, false);
            paras.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_userLoginNewVerify", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// 验证新账号 _new(有合服)
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="loginname"></param>
        /// <param name="md5password"></param>
        /// <param name="loginip"></param>
        /// <param name="age"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenPlayerLoginItem_verify_New(short sessionID, string loginname, string md5password, string loginip, int age, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Differs from GenPlayerLoginItem_verifyNew by having no card ID parameter at all and
            // by calling xsp_userLoginNewVerifyMergerServer.
            SvLogger.Debug("DbAccessItem GenPlayerLoginItem_verify_New : SessionID = {0}, LoginName = {1}, loginip = {2}.", sessionID, loginname, loginip);
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pass", "char", md5password, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_loginIP", "varchar", loginip, false);
            paras.Add(param);

            // Age is the last of only four parameters; a procedure expecting a card ID would get
            // none from this builder.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_age", "int", age, false);
            paras.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_userLoginNewVerifyMergerServer", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        /// <summary>
        /// 统一账号登陆_new
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="loginname"></param>
        /// <param name="md5password"></param>
        /// <param name="loginip"></param>
        /// <param name="notAutoReg"></param>
        /// <param name="age"></param>
        /// <param name="CardID"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenPlayerLoginItem_new(short sessionID, string loginname, string md5password, string loginip, int notAutoReg, int age, string CardID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Same parameters as GenPlayerLoginItem with p_notAutoReg inserted between IP and age;
            // because order is part of the list, that insertion point matters.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pass", "char", md5password, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_loginIP", "varchar", loginip, false);
            paras.Add(param);

            // notAutoReg is an int flag passed straight through; this method gives no meaning to
            // particular values and sends whatever number the caller supplies.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_notAutoReg", "int", notAutoReg, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_age", "int", age, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cardID", "varchar", CardID, false);
            paras.Add(param);

            // Calls xsp_UserLoginSystem_new, not xsp_UserLoginSystem, so it is a separate
            // procedure from the one GenPlayerLoginItem uses.
            DbAccessItem item = new DbAccessItem("xsp_UserLoginSystem_new", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// 走新模式 _new
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
       
        public DbAccessItem GenNewWebLoginVerify(string loginName, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Logs the login name at debug level, then builds an item with that name as its only
            // parameter.
            SvLogger.Debug("GenNewWebLoginVerify :P_LoginName ={0} .", loginName);
            ArrayList paras = new ArrayList();
            // The parameter name starts with a capital P ("P_LoginName"), unlike the "p_" prefix
            // used elsewhere in this file.
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("P_LoginName", "varchar", loginName, false);
            paras.Add(param);



            // xsp_getAuthKey receives just the login name; anything it returns reaches the caller
            // only through the onFinish callback.
            DbAccessItem item = new DbAccessItem("xsp_getAuthKey", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        /// <summary>
        /// 获取密码 _web
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="loginname"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenGetPlayerPwdWeb(short sessionID, string loginname, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The web variant of the password lookup sends the login name plus one flagged
            // parameter, @Pwd.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paras.Add(param);

            // @Pwd is the only parameter here flagged true and is seeded with a run of spaces
            // instead of caller data; the name uses the "@" prefix even though the input above
            // uses "p_".
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("@Pwd", "varchar", "                                        ", true);
            paras.Add(param);
            
            // Shares xsp_getPlayerPwd with GenGetPlayerPwd; the two differ only in how many
            // flagged parameters follow the user name (one here, three there).
            DbAccessItem item = new DbAccessItem("xsp_getPlayerPwd", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        /// <summary>
        /// 获取密码
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="loginname"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenGetPlayerPwd(short sessionID, string loginname, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Same procedure as GenGetPlayerPwdWeb but with three flagged parameters after the
            // user name: password, age and card ID, in that order.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("@Pwd", "varchar", "                                        ", true);
            paras.Add(param);

            // @iAge is seeded with 0 and @vCardID with a run of spaces, matching the placeholder
            // pattern used for @Pwd.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("@iAge", "int", 0, true);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("@vCardID", "varchar", "                                        ", true);
            paras.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_getPlayerPwd", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        public DbAccessItem GenGetPlayerPwdFromUnit(short sessionID, string loginname, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Mirrors GenGetPlayerPwdWeb's two parameters but targets xsp_getPlayerPwdFromUnit; it
            // carries no documentation comment, unlike its neighbours.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paras.Add(param);

            // The flagged @Pwd is seeded with spaces exactly as in the other lookup builders.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("@Pwd", "varchar", "                                        ", true);
            paras.Add(param);
            
            DbAccessItem item = new DbAccessItem("xsp_getPlayerPwdFromUnit", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        /// <summary>
        /// WEB用户登陆 _new
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="md5password"></param>
        /// <param name="serverName"></param>
        /// <param name="randomKey"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenWebUserLoginItem(string loginName, string md5password, string serverName, string randomKey, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The parameter set depends on the web database's ConnectionType: SQL Server gets
            // names prefixed "@", MySQL gets names prefixed "p_", otherwise the lists are the same
            // in content and order. For any other connection type neither branch runs and the item
            // is built with an empty list.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param;
            // Unlike the methods above, every parameter here is made by DbAccessPool.WebDbAccess's
            // component, so it follows the web database's connection settings rather than the main
            // database's.
            if (DbAccessPool.WebDbAccess.DbComponent.ConnectionType == HTDBBaseFunc.ConnectionTypeEnum.SQLServer)
            {

                // The four caller inputs come first, in the order account name, password, server
                // name, random code; all are flagged false.
                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@Accountname", "varchar", loginName, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@AccountPwd", "varchar", md5password, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@ServerName", "varchar", serverName, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@Rancode", "varchar", randomKey, false);
                paras.Add(param);

                // Every flagged parameter from here on is seeded with a placeholder built by
                // HTBaseFunc.FillStr or with 0, not with caller data.
                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@RetPassword", "varchar", HTBaseFunc.FillStr(" ", 32), true);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@NickName", "varchar", HTBaseFunc.FillStr(" ", 30), true);
                paras.Add(param);

                // Which extra flagged parameter is added depends on
                // ConfigInfo.Instance.IsOccurCardID: 0 adds @CardID, 2 adds @Age, and any other
                // value, 1 for example, adds neither, so the list is one parameter shorter.
                if (ConfigInfo.Instance.IsOccurCardID == 0)
                {
                    param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@CardID", "varchar", HTBaseFunc.FillStr(" ", 20), true);
                    paras.Add(param);
                }
                else if (ConfigInfo.Instance.IsOccurCardID == 2)
                {
                    param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@Age", "int", 0, true);
                    paras.Add(param);
                }


                // @Recommender and @RetValue are added for every IsOccurCardID value, so they
                // always end the list, after whichever optional parameter was chosen.
                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@Recommender", "varchar", HTBaseFunc.FillStr(" ", 30), true);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@RetValue", "int", 0, true);
                paras.Add(param);
            }
            else if (DbAccessPool.WebDbAccess.DbComponent.ConnectionType == HTDBBaseFunc.ConnectionTypeEnum.MySQL)
            {

                // The MySQL branch repeats the SQL Server sequence one for one with "p_" names; a
                // change to one branch must be made in the other to keep both databases receiving
                // the same list.
                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_Accountname", "varchar", loginName, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_AccountPwd", "varchar", md5password, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_ServerName", "varchar", serverName, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_Rancode", "varchar", randomKey, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_RetPassword", "varchar", HTBaseFunc.FillStr(" ", 32), true);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_NickName", "varchar", HTBaseFunc.FillStr(" ", 30), true);
                paras.Add(param);

                // Same IsOccurCardID rule as the SQL Server branch: 0 adds p_CardID, 2 adds p_Age,
                // any other value adds neither.
                if (ConfigInfo.Instance.IsOccurCardID == 0)
                {
                    param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_CardID", "varchar", HTBaseFunc.FillStr(" ", 20), true);
                    paras.Add(param);
                }
                else if (ConfigInfo.Instance.IsOccurCardID == 2)
                {
                    param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_Age", "int", 0, true);
                    paras.Add(param);
                }


                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_Recommender", "varchar", HTBaseFunc.FillStr(" ", 30), true);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_RetValue", "int", 0, true);
                paras.Add(param);
            }


            // Proc_Account_Check_New is named the same whichever branch ran; only the parameter
            // names differ between connection types.
            DbAccessItem item = new DbAccessItem("Proc_Account_Check_New", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        /// <summary>
        /// WEB用户登陆
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="md5password"></param>
        /// <param name="serverName"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenWebUserLoginItemOld(string loginName, string md5password, string serverName, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // The older web login: same branching on connection type as GenWebUserLoginItem, but
            // without the random-code input and without the returned-password parameter, and it
            // calls Proc_Account_Check.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param;
            if (DbAccessPool.WebDbAccess.DbComponent.ConnectionType == HTDBBaseFunc.ConnectionTypeEnum.SQLServer)
            {
                // Three caller inputs here instead of four, so the first flagged parameter comes
                // right after the server name.
                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@Accountname", "varchar", loginName, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@AccountPwd", "varchar", md5password, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@ServerName", "varchar", serverName, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@NickName", "varchar", HTBaseFunc.FillStr(" ", 30), true);
                paras.Add(param);

                // IsOccurCardID picks the optional flagged parameter exactly as in
                // GenWebUserLoginItem: 0 adds @CardID, 2 adds @Age, anything else adds nothing.
                if (ConfigInfo.Instance.IsOccurCardID == 0)
                {
                    param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@CardID", "varchar", HTBaseFunc.FillStr(" ", 20), true);
                    paras.Add(param);
                }
                else if (ConfigInfo.Instance.IsOccurCardID == 2)
                {
                    param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@Age", "int", 0, true);
                    paras.Add(param);
                }


                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@Recommender", "varchar", HTBaseFunc.FillStr(" ", 30), true);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("@RetValue", "int", 0, true);
                paras.Add(param);
            }
            else if (DbAccessPool.WebDbAccess.DbComponent.ConnectionType == HTDBBaseFunc.ConnectionTypeEnum.MySQL)
            {
                // MySQL names use the "p_" prefix; the sequence otherwise matches the SQL Server
                // branch above.
                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_Accountname", "varchar", loginName, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_AccountPwd", "varchar", md5password, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_ServerName", "varchar", serverName, false);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_NickName", "varchar", HTBaseFunc.FillStr(" ", 30), true);
                paras.Add(param);

                // Same three-way choice on IsOccurCardID as every other branch in the two
                // web-login builders.
                if (ConfigInfo.Instance.IsOccurCardID == 0)
                {
                    param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_CardID", "varchar", HTBaseFunc.FillStr(" ", 20), true);
                    paras.Add(param);
                }
                else if (ConfigInfo.Instance.IsOccurCardID == 2)
                {
                    param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_Age", "int", 0, true);
                    paras.Add(param);
                }

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_Recommender", "varchar", HTBaseFunc.FillStr(" ", 30), true);
                paras.Add(param);

                param = DbAccessPool.WebDbAccess.DbComponent.GenStoredProcedureParam("p_RetValue", "int", 0, true);
                paras.Add(param);
            }


            // If the connection type was neither SQL Server nor MySQL, this item still names
            // Proc_Account_Check but carries no parameters.
            DbAccessItem item = new DbAccessItem("Proc_Account_Check", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// 用户登录(http)
        /// </summary>
        /// <param name="loginname"></param>
        /// <param name="md5password"></param>
        /// <param name="loginip"></param>
        /// <param name="recommender"></param>
        /// <param name="age"></param>
        /// <param name="CardID"></param>
        /// <param name="onFinish"></param>
        /// <param name="finishParam"></param>
        /// <param name="onFinishOnlyDealError"></param>
        /// <returns></returns>
        public DbAccessItem GenPlayerLoginAfterWebOKItem(string loginname, string md5password, string loginip, string recommender, int age, string CardID, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            // Login on the main database after a web check, with eight parameters in a fixed
            // order: user, password, IP, recommender, two present amounts, age and card ID.
            ArrayList paras = new ArrayList();
            HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pass", "char", md5password, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_loginIP", "varchar", loginip, false);
            paras.Add(param);

            // recommender is sent as given from the caller; this method adds no placeholder or
            // default for it.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_recommender", "varchar", recommender, false);
            paras.Add(param);

            // Both present amounts are fixed at 0 and flagged false, so callers of this builder
            // cannot send a different money or gift-certificate amount.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newUserPresentMoney", "int", 0, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newUserPresentGiftCertificate", "int", 0, false);
            paras.Add(param);

            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_age", "int", age, false);
            paras.Add(param);

            // Card ID uses the lower-case name p_cardid here, matching
            // GenPlayerLoginItem_verifyNew rather than GenPlayerLoginItem.
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cardid", "varchar", CardID, false);
            paras.Add(param);

            // The finished item is returned with no query run, so no database side effect happens
            // until that item is acted on.
            DbAccessItem item = new DbAccessItem("xsp_UserLoginSystemAfterWebOK", paras, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        #endregion
    }
}
