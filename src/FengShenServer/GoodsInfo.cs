/*
 * Data record for one goods definition; GoodsManager.InitGoodsList fills it column by column from
 * a table row and indexes it by ID, group and class.
 */
using VirtualWorld;

namespace FengShenServer
{
    public class GoodsInfo
    {
        public int GoodsID = 0;
        public int memberPrice = 0; //VIP会员价格

        public string GoodsName = "";
        public string Describe = "";
        public EnumGoodsClass GoodsClass = EnumGoodsClass.Other;
        public string BagClass = "";
        public int Price = 0;
        /// <summary>
        /// Set only when the GiftCertificateBuy column holds 1; any other value gives false.
        /// </summary>
        public bool GiftCertificateBuy = false;

        public int BackPrice = 0;
        public int BackMinDukeGrade = 0;
        public int BackMinMarketLevel = 0;

        public int LimitUsePerDay = 0;
        public int UseInterval = 0;

        public int GroupID = 0;
        /// <summary>
        /// Resolved from GroupID when the row is loaded; it stays null if no cumulate group with
        /// that ID was loaded first.
        /// </summary>
        public CumulateGroupInfo CumulateGroup = null;
        public EnumGoodsUseType UseType = EnumGoodsUseType.None;
        public string UsePrompt = "";

        /// <summary>
        /// Data1 to Data20 hold trimmed raw strings; for Equip goods, GetEquipList parses Data1,
        /// Data2 and Data3 as part, quality and profession type.
        /// </summary>
        public string Data1 = "";
        public string Data2 = "";
        public string Data3 = "";
        public string Data4 = "";
        public string Data5 = "";
        public string Data6 = "";
        public string Data7 = "";
        public string Data8 = "";
        public string Data9 = "";
        public string Data10 = "";
        public string Data11 = "";
        public string Data12 = "";
        public string Data13 = "";
        public string Data14 = "";
        public string Data15 = "";
        public string Data16 = "";
        public string Data17 = "";
        public string Data18 = "";
        public string Data19 = "";
        public string Data20 = "";

        public int NeedBroad = 0;
        public int CanPresent = 0;//是否可以赠送
    }
}
