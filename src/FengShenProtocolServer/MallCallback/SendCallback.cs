/*
 * Builds the byte packets the server sends back for mall, bag, field, emperor and misc replies.
 * Each static method starts a new InStream, writes its EnumProtocol code as an int, writes its
 * payload fields in a fixed order, and returns GetByteStream(). No state is shared, so the methods
 * can be called in any order. The receiver tells packets apart only by that leading code and must
 * read the fields in exactly the order written. Most failure packets write errCode and errMsg
 * right after the code and then repeat the request's identifiers; OnRequestCityPosFailed puts them
 * last instead.
 */
using System;
using VirtualWorld;
using VirtualWorld.SocketFramework;
using FengShenServer;

namespace FengShenProtocolServer.MallCallback
{
    public class SendCallback
    {
        /// <summary>
        /// The layout is code, mallClass, the goods list, then vipType. vipType comes after the
        /// list, so a reader has to consume the whole list before it can reach vipType.
        /// </summary>
        public static byte[] OnSendMallGoods(String mallClass, PtMallGoodsList mallGoodsList, int vipType)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MallReceive_SendMallGoods);
            os.WriteString(mallClass);
            PtMallGoodsList.Write(os, mallGoodsList);
            os.WriteInt(vipType);
            return os.GetByteStream();
        }

        /// <summary>
        /// The hot-sell, new-goods and discount packets below share one layout (code, then a goods
        /// list), so the protocol code alone says which shelf the list belongs to.
        /// </summary>
        public static byte[] OnSendHotSellMallGoods(PtMallGoodsList mallGoodsList)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MallReceive_SendHotSellMallGoods);
            PtMallGoodsList.Write(os, mallGoodsList);
            return os.GetByteStream();
        }

        public static byte[] OnSendNewGoodsMallGoods(PtMallGoodsList mallGoodsList)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MallReceive_SendNewGoodsMallGoods);
            PtMallGoodsList.Write(os, mallGoodsList);
            return os.GetByteStream();
        }

        public static byte[] OnSendDiscountMallGoods(PtMallGoodsList mallGoodsList)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MallReceive_SendDiscountMallGoods);
            PtMallGoodsList.Write(os, mallGoodsList);
            return os.GetByteStream();
        }

        /// <summary>
        /// bagClass is written before the list, the same way mallClass leads in OnSendMallGoods.
        /// </summary>
        public static byte[] OnSendBagGoods(String bagClass, PtBagGoodsList bagGoodsList)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MallReceive_SendBagGoods);
            os.WriteString(bagClass);
            PtBagGoodsList.Write(os, bagGoodsList);
            return os.GetByteStream();
        }

        public static byte[] OnSendBagEquip(PtBagEquipList bagEquipList)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MallReceive_SendBagEquip);
            PtBagEquipList.Write(os, bagEquipList);
            return os.GetByteStream();
        }

        /// <summary>
        /// The purchase request values (goodsID, buyNum, useGiftCertificate) are sent back,
        /// followed by the resulting bag item and then leftMoney as the last field.
        /// </summary>
        public static byte[] OnBugGoodsOK(int goodsID, int buyNum, bool useGiftCertificate, PtBagGoodsInfo buyedGoods, int leftMoney)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MallReceive_BugGoodsOK);
            os.WriteInt(goodsID);
            os.WriteInt(buyNum);
            os.WriteBool(useGiftCertificate);
            PtBagGoodsInfo.Write(os, buyedGoods);
            os.WriteInt(leftMoney);
            return os.GetByteStream();
        }

        /// <summary>
        /// Carries the same three request values as OnBugGoodsOK, but after the error pair and with
        /// no item or money fields.
        /// </summary>
        public static byte[] OnBugGoodsFail(int errCode, String errMsg, int goodsID, int buyNum, bool useGiftCertificate)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MallReceive_BugGoodsFail);
            os.WriteInt(errCode);
            os.WriteString(errMsg);
            os.WriteInt(goodsID);
            os.WriteInt(buyNum);
            os.WriteBool(useGiftCertificate);
            return os.GetByteStream();
        }

        public static byte[] OnSendCumulateEffect(PtCumulateEffectList cumulateEffectList)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MallReceive_SendCumulateEffect);
            PtCumulateEffectList.Write(os, cumulateEffectList);
            return os.GetByteStream();
        }

        /// <summary>
        /// The code is from the BagReceive group. Both lists are written, equip list first and
        /// goods list second. vipType is last, after both lists.
        /// </summary>
        public static byte[] OnUseBagGoodsOK(int goodsID, int cityID, int keyID, String expireTime, PtBagEquipList bagEquipList, PtBagGoodsList bagGoodsList, int vipType)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_BagReceive_UseBagGoodsOK);
            os.WriteInt(goodsID);
            os.WriteInt(cityID);
            os.WriteInt(keyID);
            os.WriteString(expireTime);
            PtBagEquipList.Write(os, bagEquipList);
            PtBagGoodsList.Write(os, bagGoodsList);
            os.WriteInt(vipType);
            return os.GetByteStream();
        }

        /// <summary>
        /// Only goodsID and cityID are repeated after the error pair. The expiry and list fields of
        /// the success packet are left out.
        /// </summary>
        public static byte[] OnUseBagGoodsFail(int errCode, String errMsg, int goodsID, int cityID)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_BagReceive_UseBagGoodsFail);
            os.WriteInt(errCode);
            os.WriteString(errMsg);
            os.WriteInt(goodsID);
            os.WriteInt(cityID);
            return os.GetByteStream();
        }

        /// <summary>
        /// The field before the move is written ahead of the field after it. A reader that swaps
        /// the two reads the move backwards.
        /// </summary>
        public static byte[] OnMoveCityOK(int cityID, int goodsID, int useNum, PtMapFieldInfo oldField, PtMapFieldInfo newField)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_FieldReceive_MoveCityOK);
            os.WriteInt(cityID);
            os.WriteInt(goodsID);
            os.WriteInt(useNum);
            PtMapFieldInfo.Write(os, oldField);
            PtMapFieldInfo.Write(os, newField);
            return os.GetByteStream();
        }

        /// <summary>
        /// OnMoveCityFail and OnAdvanceMoveCityFail have the same layout (error pair, then cityID)
        /// and differ only in their protocol codes.
        /// </summary>
        public static byte[] OnMoveCityFail(int errCode, String errMsg, int cityID)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_FieldReceive_MoveCityFail);
            os.WriteInt(errCode);
            os.WriteString(errMsg);
            os.WriteInt(cityID);
            return os.GetByteStream();
        }

        public static byte[] OnAdvanceMoveCityFail(int errCode, String errMsg, int cityID)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_FieldReceive_AdvanceMoveCityFail);
            os.WriteInt(errCode);
            os.WriteString(errMsg);
            os.WriteInt(cityID);
            return os.GetByteStream();
        }

        /// <summary>
        /// addGold is the last field, after the reclaimed goods, the count and the city.
        /// </summary>
        public static byte[] OnReclaimGoodsOK(int goodsID, int reclaimNum, int cityID, int addGold)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_EmperorReceive_ReclaimGoodsOK);
            os.WriteInt(goodsID);
            os.WriteInt(reclaimNum);
            os.WriteInt(cityID);
            os.WriteInt(addGold);
            return os.GetByteStream();
        }

        public static byte[] OnReclaimGoodsFail(int errCode, String errMsg, int goodsID, int reclaimNum, int cityID)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_EmperorReceive_ReclaimGoodsFail);
            os.WriteInt(errCode);
            os.WriteString(errMsg);
            os.WriteInt(goodsID);
            os.WriteInt(reclaimNum);
            os.WriteInt(cityID);
            return os.GetByteStream();
        }

        /// <summary>
        /// Equipment is identified by its unique instance id, not by a goods id and count as in
        /// OnReclaimGoodsOK.
        /// </summary>
        public static byte[] OnReclaimEquipOK(int equipUniqueID, int cityID, int addGold)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_EmperorReceive_ReclaimEquipOK);
            os.WriteInt(equipUniqueID);
            os.WriteInt(cityID);
            os.WriteInt(addGold);
            return os.GetByteStream();
        }

        public static byte[] OnReclaimEquipFail(int errCode, String errMsg, int equipUniqueID, int cityID)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_EmperorReceive_ReclaimEquipFail);
            os.WriteInt(errCode);
            os.WriteString(errMsg);
            os.WriteInt(equipUniqueID);
            os.WriteInt(cityID);
            return os.GetByteStream();
        }

        /// <summary>
        /// Uses a TempReceive code but the same goods-list body as OnSendBagGoods, minus the
        /// bagClass string.
        /// </summary>
        public static byte[] OnReceiveBagGoods(PtBagGoodsList bagGoodsList)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_TempReceive_ReceiveBagGoods);
            PtBagGoodsList.Write(os, bagGoodsList);
            return os.GetByteStream();
        }

        public static byte[] OnRequestCityPosSucceed(String targetName, int GoodID)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_BagReceive_RequestCityPosSucceed);
            os.WriteString(targetName);
            os.WriteInt(GoodID);
            return os.GetByteStream();
        }

        /// <summary>
        /// Unlike the other failure packets, errCode and errMeg come after the name and id rather
        /// than straight after the protocol code.
        /// </summary>
        public static byte[] OnRequestCityPosFailed(String TagetName, int GoodID, int errCode, String errMeg)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_BagReceive_RequestCityPosFailed);
            os.WriteString(TagetName);
            os.WriteInt(GoodID);
            os.WriteInt(errCode);
            os.WriteString(errMeg);
            return os.GetByteStream();
        }

        //同步发送守护城 信息
        public static byte[] OnSendCityGuardInfo(FengShenServer.PtGeneralInfo general)
        {
            // The body is one full PtGeneralInfo record. OnSendQuestRewardGeneralInfo uses the
            // same body with a different code.
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_FieldReceice_SendCityGuardInfo);
            PtGeneralInfo.Write(os, general);
            return os.GetByteStream();
        }

        public static byte[] OnUseTheurgySucceed(int TheurgyCardID)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_FieldReceive_UseTheurgySucceed);
            os.WriteInt(TheurgyCardID);
            return os.GetByteStream();
        }

        /// <summary>
        /// No card id is written, so the client cannot tell from this packet alone which card
        /// failed.
        /// </summary>
        public static byte[] OnUseTheurgyFailed(int errCode, String errMeg)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_FieldReceive_UseTheurgyFailed);
            os.WriteInt(errCode);
            os.WriteString(errMeg);
            return os.GetByteStream();
        }

        /// <summary>
        /// The target user and city come before the int list of states.
        /// </summary>
        public static byte[] OnSendCityState(int targetUserID, int targetCityID, PtIntList theurgyStateList)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MiscReceive_SendCityState);
            os.WriteInt(targetUserID);
            os.WriteInt(targetCityID);
            PtIntList.Write(os, theurgyStateList);
            return os.GetByteStream();
        }


        /// <summary>
        /// Same body as OnSendCityGuardInfo; only the protocol code differs.
        /// </summary>
        public static byte[] OnSendQuestRewardGeneralInfo(PtGeneralInfo generalInfo)
        {
            InStream os = new InStream();
            os.WriteInt((int)EnumProtocol.EnumProtocol_MiscReceive_SendQuestRewardGeneralInfo);
            PtGeneralInfo.Write(os, generalInfo);
            return os.GetByteStream();
        }
    }
}
