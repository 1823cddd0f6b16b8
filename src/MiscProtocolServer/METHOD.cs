//this is auto-generated file don't modify it!
using System;
using VirtualWorld;
using FengShenServer;
namespace MiscProtocolServer
{
    /// <summary>
    /// Holds the wire codes for the deal enumerations and the integer message identifiers; every
    /// member is static, so the class is used without an instance.
    /// </summary>
    public class METHOD {
        /// <summary>
        /// Each DealType member is sent as its own fixed int code rather than the enum's numeric
        /// value, so reordering or renumbering the enum leaves the wire format unchanged.
        /// </summary>
        static public void DealType_Write(InStream ins, DealType v)
        {
            switch(v)
            {
            case DealType.Buy:
				ins.WriteInt(-1693646725);	// Buy
				break;				
            case DealType.Sell:
				ins.WriteInt(1201580043);	// Sell
				break;				
            }
        }
        /// <summary>
        /// Reverse of DealType_Write: reads one int and maps it back to the member whose code
        /// matches.
        /// </summary>
        static public void DealType_Read(OutStream os, out DealType v)
        {
            // _tmp_ holds the raw code so the switch can compare it against each known literal.
            int _tmp_ = os.ReadInt();
            switch(_tmp_)
            {
            case -1693646725:			
				v = DealType.Buy;
				break;
            case 1201580043:			
				v = DealType.Sell;
				break;
			// Any other code throws, so an unexpected value, or a stream read out of step, stops
			// here instead of producing an undefined DealType.
			default: throw new System.Exception("unknown enumeration member!");
            }
        }
        /// <summary>
        /// Same scheme as DealType: each DealStatus member has a fixed int code, and the read side
        /// must list the same codes.
        /// </summary>
        static public void DealStatus_Write(InStream ins, DealStatus v)
        {
            switch(v)
            {
            case DealStatus.Wait:
				ins.WriteInt(-1160492490);	// Wait
				break;				
            case DealStatus.Dealing:
				ins.WriteInt(230525943);	// Dealing
				break;				
            }
        }
        /// <summary>
        /// Reads one int and maps it to Wait or Dealing; the codes must match those in
        /// DealStatus_Write one to one.
        /// </summary>
        static public void DealStatus_Read(OutStream os, out DealStatus v)
        {
            // Exactly one int is consumed for the status, the same width that DealStatus_Write
            // produces.
            int _tmp_ = os.ReadInt();
            switch(_tmp_)
            {
            case -1160492490:			
				v = DealStatus.Wait;
				break;
            case 230525943:			
				v = DealStatus.Dealing;
				break;
			// Unknown codes throw a plain System.Exception whose message does not include the code
			// that was read.
			default: throw new System.Exception("unknown enumeration member!");
            }
        }
        /// <summary>
        /// Integer identifiers grouped by prefix: RequestID_, CallbackID_ and ReturnID_. As const
        /// fields, their values are compiled into every assembly that uses them, so changing one
        /// requires rebuilding those callers as well.
        /// </summary>
        public const int RequestID_Trade = -837292581;
        public const int CallbackID_DirectSellResult = 1583160613;
        public const int CallbackID_CancelTradeResult = -737190542;
        public const int CallbackID_CityRanksResult = 1702810462;
        public const int RequestID_GetAllRank = 455430980;
        public const int RequestID_GetHeroRankForceByName = -2136933722;
        /// <summary>
        /// The prefixes are interleaved and the listing order has no effect; only each constant's
        /// value matters to code that compares against it.
        /// </summary>
        public const int ReturnID_AppException = 1926371055;
        public const int RequestID_GetHeroRankInteriorByRank = -1303959654;
        public const int CallbackID_AddBlackResult = -81093257;
        public const int RequestID_CancelTrade = -1603073963;
        public const int RequestID_GetHeroRankForce = 999289566;
        public const int CallbackID_TradeResult = 1346319713;
        public const int RequestID_GetTradeConfig = -936244063;
        public const int ReturnID_SysException = -832147179;
        public const int RequestID_GetHeroRankLevelByNamePage = 1929384341;
        public const int RequestID_GetSelfRank = 1741494250;
        public const int RequestID_FriendList = -921365175;
        public const int RequestID_GetHeroRankGenGuByRank = -2087753053;
        public const int RequestID_GetHeroRankGenGuByName = -139332084;
        public const int CallbackID_RemoveFriendResult = 1754897124;
        public const int RequestID_GetUserDetail = -974456406;
        public const int CallbackID_RefreshEmperorInfo = -680579378;
        public const int RequestID_GetHeroRankInteriorByName = 934184980;
        public const int RequestID_AddBlack = -1697308324;
        public const int CallbackID_FBListResult = 1196457837;
        public const int RequestID_GetHeroRankBrainsByRank = 971744778;
        /// <summary>
        /// RequestID_DirectSell and RequestID_DirectBuy differ in value; a handler keyed on these
        /// constants tells the two apart by value alone.
        /// </summary>
        public const int RequestID_DirectSell = 38444041;
        public const int RequestID_GetGuild = -249793122;
        public const int CallbackID_GuildRanksResult = -771905796;
        public const int CallbackID_HeroRanksResult = -540326307;
        public const int RequestID_GetHeroRankBrains = -1646268375;
        public const int RequestID_GetCityRankByRank = -903962529;
        public const int RequestID_GetHeroRankInterior = 994601054;
        public const int CallbackID_SelfTradeListCallback = 1671904587;
        public const int CallbackID_GetGuildResult = -361646084;
        public const int CallbackID_ApplyFriendResult = -881553307;
        public const int RequestID_TalkII = -12285934;
        public const int CallbackID_RemoveBlackResult = 1564706385;
        public const int RequestID_DirectBuy = 1037774001;
        public const int ReturnID_UnkownMethod = 2008059688;
        public const int CallbackID_GetFreeQueueResult = 1261974155;
        public const int ReturnID_InvalidParameter = -1310754785;
        public const int RequestID_GetHeroRankForceByRank = 649632969;
        public const int CallbackID_AllBlackList = 860302384;
        public const int RequestID_GetFreeQueue = -699817257;
        public const int CallbackID_BuyGoodsResult = -495922057;
        public const int RequestID_GetRank = -949158313;
        public const int RequestID_GetHeroRankLevelByRank = 1019700797;
        public const int RequestID_SelfTradeList = -1767072480;
        public const int CallbackID_PlayResult = -754053057;
        public const int CallbackID_CanGiftResult = -532550905;
        public const int CallbackID_TradeListCallback = -1242996871;
        public const int CallbackID_UseItemResult = 1455360259;
        /// <summary>
        /// Request and callback constants with similar names, such as RequestID_TradeList and
        /// CallbackID_TradeListCallback, carry different values, so one cannot stand in for the
        /// other.
        /// </summary>
        public const int RequestID_TradeList = 879334634;
        public const int CallbackID_TalkIIResult = 2004927598;
        public const int RequestID_BuyGoods = -1599923138;
        public const int RequestID_GetGuildRankByRank = 476806084;
        public const int CallbackID_DealResult = 457485285;
        public const int CallbackID_RanksResult = 989581975;
        public const int RequestID_GetHeroRankBrainsByName = -576281080;
        public const int CallbackID_DirectBuyResult = -417706971;
        public const int RequestID_GetGuildRankByGuild = 883863420;
        public const int CallbackID_GetUserDetailResult = -1632518459;
        public const int RequestID_BlackList = -117572570;
        public const int RequestID_GetUserRank = 1429796524;
        public const int RequestID_GetGuildRankAll = -1538193006;
        public const int RequestID_RemoveFriend = -2053022431;
        public const int RequestID_TalkI = 1447135250;
        public const int CallbackID_RefreshArmy = 1776468402;
        public const int RequestID_UseItem = -1578131835;
        public const int RequestID_AddFriend = 523556543;
        public const int RequestID_GetHeroRankLevelByName = -90574418;
        public const int RequestID_RemoveBlack = 1491927418;
        public const int RequestID_Deal = -2124926319;
        public const int CallbackID_AddFriendResult = -2025887351;
        public const int RequestID_GetCityRankByName = 1865320853;
        public const int RequestID_ApplyFriend = -1711918316;
        public const int CallbackID_TalkIResult = -408038761;
        public const int RequestID_CanGift = -191744004;
        public const int CallbackID_TradeConfigCallback = -543857298;
        public const int RequestID_Play = -440199563;
        public const int RequestID_GetCityRank = -1542653986;
        public const int CallbackID_Notify = -495212827;
        public const int ReturnID_ReturnValue = -1050137448;
        /// <summary>
        /// The last constant; a new identifier added here must not reuse any value already listed,
        /// or handlers keyed on values could no longer tell them apart.
        /// </summary>
        public const int RequestID_GetHeroRankLevel = 1058813758;
    }
}
