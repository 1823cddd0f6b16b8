/*
 * Gives each mall, bag, field, emperor, temp and misc reply a fixed int id. Every member has an
 * explicit value, so adding, removing or reordering members leaves the other ids unchanged.
 */
namespace FengShenProtocolServer.MallCallback
{
    /// <summary>
    /// Ids of the shop, bag, city-move, recycle and spell replies (the first int of each message
    /// that MallCallback.SendCallback builds). Each id is distinct from every request id.
    /// </summary>
    public enum EnumProtocol
    {
        EnumProtocol_MallReceive_SendMallGoods = 764500534,
        EnumProtocol_MallReceive_SendHotSellMallGoods = -1933005039,
        EnumProtocol_MallReceive_SendNewGoodsMallGoods = 436937569,
        EnumProtocol_MallReceive_SendDiscountMallGoods = -1367188255,
        EnumProtocol_MallReceive_SendBagGoods = -2014262316,
        EnumProtocol_MallReceive_SendBagEquip = -744295754,
        /// <summary>
        /// Buying goods answers with one of two ids, OK or Fail, so the outcome is known from the
        /// first int alone.
        /// </summary>
        EnumProtocol_MallReceive_BugGoodsOK = -1138540488,
        EnumProtocol_MallReceive_BugGoodsFail = -364757767,
        EnumProtocol_MallReceive_SendCumulateEffect = 2034783696,
        EnumProtocol_BagReceive_UseBagGoodsOK = -539433371,
        EnumProtocol_BagReceive_UseBagGoodsFail = 905599756,
        EnumProtocol_FieldReceive_MoveCityOK = 306755956,
        EnumProtocol_FieldReceive_MoveCityFail = -556757653,
        /// <summary>
        /// A failed advance move has an id apart from the plain MoveCityFail, so the two failures
        /// can be told apart.
        /// </summary>
        EnumProtocol_FieldReceive_AdvanceMoveCityFail = -527952545,
        EnumProtocol_EmperorReceive_ReclaimGoodsOK = 1434307325,
        EnumProtocol_EmperorReceive_ReclaimGoodsFail = 146962905,
        EnumProtocol_EmperorReceive_ReclaimEquipOK = 1868950904,
        EnumProtocol_EmperorReceive_ReclaimEquipFail = 801032614,
        EnumProtocol_TempReceive_ReceiveBagGoods = -531958742,
        EnumProtocol_BagReceive_RequestCityPosSucceed = -402830306,
        EnumProtocol_BagReceive_RequestCityPosFailed = 932108879,
        EnumProtocol_FieldReceice_SendCityGuardInfo = 1627590625,
        EnumProtocol_FieldReceive_UseTheurgySucceed = 443684877,
        EnumProtocol_FieldReceive_UseTheurgyFailed = 730100940,
        EnumProtocol_MiscReceive_SendCityState = 972552350,
        /// <summary>
        /// Renaming a member keeps its value on the wire; changing the number changes the id
        /// written into every such message.
        /// </summary>
        EnumProtocol_MiscReceive_SendQuestRewardGeneralInfo = 868726926
    }
}
