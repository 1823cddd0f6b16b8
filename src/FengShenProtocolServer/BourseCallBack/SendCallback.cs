/*
 * Builds byte payloads for bourse replies. Each static method creates a fresh InStream and writes
 * a fixed integer constant that differs from method to method. It then writes cityID, then its
 * remaining arguments in parameter order, and returns the result of GetByteStream. The methods
 * share no state and can be called in any order. Success replies that carry a structured record
 * pass it to that type's static Write after the scalar header.
 */
using VirtualWorld;

namespace FengShenProtocolServer.BourseCallBack
{
    /// <summary>
    /// Every member is static and builds its own InStream, so no two calls share a buffer.
    /// </summary>
    public class SendCallback
    {
        /// <summary>
        /// After the constant the layout is cityID, type, index, pageNum, then the list record, so
        /// a decoder has to read these four ints before it reaches the list bytes.
        /// </summary>
        public static byte[] OnRequestMerchandiseListOK(int cityID, int type, int index, int pageNum, FengShenServer.PtMerchandiseList merchandiseList)
        {
            InStream misInStream = new InStream();
            // This constant is the only field that sets this payload apart from
            // OnRequestUserMerchandiseListOK, which has the same shape of four ints plus a list.
            // Each constant in this class therefore has to stay distinct.
            misInStream.WriteInt(-2102745635);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(type);
            misInStream.WriteInt(index);
            misInStream.WriteInt(pageNum);
            // The list comes after the scalars, so adding or removing a header int shifts where
            // the list bytes begin.
            FengShenServer.PtMerchandiseList.Write(misInStream, merchandiseList);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// Only cityID and errCode are sent, and none of the paging arguments of the success reply
        /// are echoed back.
        /// </summary>
        public static byte[] OnRequestMerchandiseListFail(int cityID, int errCode)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(1062791478);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(errCode);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// In this layout PosID takes the second slot, totalNum the third and index the fourth. It
        /// looks like OnRequestMerchandiseListOK but the slots mean different things.
        /// </summary>
        public static byte[] OnRequestUserMerchandiseListOK(int cityID, int PosID, int totalNum, int index, FengShenServer.PtMerchandiseList merchandiseList)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-1986039382);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(PosID);
            misInStream.WriteInt(totalNum);
            misInStream.WriteInt(index);
            FengShenServer.PtMerchandiseList.Write(misInStream, merchandiseList);
            return misInStream.GetByteStream();
        }

        public static byte[] OnRequestUserMerchandiseListFail(int cityID, int PosID, int errCode)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-2131274379);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(PosID);
            misInStream.WriteInt(errCode);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// The equipment record is written by PtBagEquipInfo.Write after cityID and bourseID.
        /// </summary>
        public static byte[] OnRequestBourseEquipInfoOK(int cityID, int bourseID, FengShenServer.PtBagEquipInfo equipInfo)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-994301617);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(bourseID);
            FengShenServer.PtBagEquipInfo.Write(misInStream, equipInfo);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// Following parameter order, errCode is written before bourseID. OnRequestCancelSellFail
        /// and OnRequestBuyMerchandiseFail put bourseID first instead. Both values are ints, so
        /// arguments swapped at a call site would go unnoticed.
        /// </summary>
        public static byte[] OnRequestBourseEquipInfoFail(int cityID, int errCode, int bourseID)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(425623202);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(errCode);
            misInStream.WriteInt(bourseID);
            return misInStream.GetByteStream();
        }

        public static byte[] OnRequestBourseGeneralInfoOK(int cityID, int bourseID, FengShenServer.PtGeneralInfo generalInfo)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(500042653);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(bourseID);
            FengShenServer.PtGeneralInfo.Write(misInStream, generalInfo);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// This has the same layout as OnRequestBourseEquipInfoFail: cityID, errCode, bourseID.
        /// </summary>
        public static byte[] OnRequestBourseGeneralInfoFail(int cityID, int errCode, int bourseID)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-1441421559);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(errCode);
            misInStream.WriteInt(bourseID);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// The merchandise record follows cityID directly, and PtMerchandise.Write lays out its
        /// sixteen fields.
        /// </summary>
        public static byte[] OnRequestSellMerchandiseOK(int cityID, FengShenServer.PtMerchandise merchandise)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-1237847881);
            misInStream.WriteInt(cityID);
            FengShenServer.PtMerchandise.Write(misInStream, merchandise);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// The attempted sale is echoed back after errCode. Name is the only string, and every int
        /// after it starts at an offset that depends on how long that string is.
        /// </summary>
        public static byte[] OnRequestSellMerchandiseFail(int cityID, int errCode, int type, int goodsID, string name, int num, int money, int waitTime)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-2098354111);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(errCode);
            misInStream.WriteInt(type);
            misInStream.WriteInt(goodsID);
            misInStream.WriteString(name);
            misInStream.WriteInt(num);
            misInStream.WriteInt(money);
            misInStream.WriteInt(waitTime);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// The OK replies for cancel and buy both have the shape cityID, bourseID, so only the
        /// leading constant tells them apart.
        /// </summary>
        public static byte[] OnRequestCancelSellOK(int cityID, int bourseID)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-1915685331);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(bourseID);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// Here bourseID comes before errCode, the reverse of OnRequestBourseEquipInfoFail.
        /// </summary>
        public static byte[] OnRequestCancelSellFail(int cityID, int bourseID, int errCode)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-682873153);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(bourseID);
            misInStream.WriteInt(errCode);
            return misInStream.GetByteStream();
        }

        public static byte[] OnRequestBuyMerchandiseOK(int cityID, int bourseID)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(1925083584);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(bourseID);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// Money is written before GeneralName, and this reply carries no bourseID.
        /// </summary>
        public static byte[] OnRequestSellGeneralOK(int cityID, int Money,string GeneralName)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-932798076);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(Money);
            misInStream.WriteString(GeneralName);
            return misInStream.GetByteStream();
        }
        public static byte[] OnRequestBuyMerchandiseFail(int cityID, int bourseID, int errCode)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-95454870);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(bourseID);
            misInStream.WriteInt(errCode);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// PtExpenseInfo.Write serializes the expense record right after cityID.
        /// </summary>
        public static byte[] OnRequestMerchandiseTaxOK(int cityID, FengShenServer.PtExpenseInfo expenseInfo)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(1880239824);
            misInStream.WriteInt(cityID);
            FengShenServer.PtExpenseInfo.Write(misInStream, expenseInfo);
            return misInStream.GetByteStream();
        }

        /// <summary>
        /// errCode is written last, after the guildBuy bool, whereas OnRequestSellMerchandiseFail
        /// places it right after cityID.
        /// </summary>
        public static byte[] OnRequestMerchandiseTaxFail(int cityID, int type, int goodsID, string name, int num, int times, bool guildBuy, int errCode)
        {
            InStream misInStream = new InStream();
            misInStream.WriteInt(-1032988199);
            misInStream.WriteInt(cityID);
            misInStream.WriteInt(type);
            misInStream.WriteInt(goodsID);
            misInStream.WriteString(name);
            misInStream.WriteInt(num);
            misInStream.WriteInt(times);
            misInStream.WriteBool(guildBuy);
            misInStream.WriteInt(errCode);
            return misInStream.GetByteStream();
        }
    }
}
