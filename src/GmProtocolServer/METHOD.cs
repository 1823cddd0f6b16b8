/*
 * Integer method IDs for the GM protocol, grouped by prefix into RequestID_, CallbackID_ and
 * ReturnID_ entries. The values are fixed, mixed in sign and listed in no order, so look them up
 * by name. Because they are const, each value is compiled into every assembly that reads it, and
 * changing one means rebuilding those assemblies. Two entries sharing a value would be rejected by
 * the compiler as duplicate case labels in a C# switch.
 */
namespace GmProtocolServer
{
	public class METHOD
	{
		/// <summary>
		/// Most requests have OK and Fail callbacks of matching name, as this one has
		/// OnSetConsumeGoodsInWorldChatOK and OnSetConsumeGoodsInWorldChatFail.
		/// </summary>
		public const int RequestID_SetConsumeGoodsInWorldChat = -1966509981;
		public const int CallbackID_OnPingPayServer = 983517263;
		public const int CallbackID_OnKickOffOK = 1976788595;
		public const int CallbackID_OnGmUpdateQuestOK = -1901789267;
		/// <summary>
		/// The ReturnID_ entries have no OK or Fail counterparts and match no request name.
		/// </summary>
		public const int ReturnID_AppException = 1926371055;
		public const int CallbackID_OnGmQueryGeneralOK = -138094903;
		/// <summary>
		/// No callback matches this request's name, and the same holds for DelOutTimeReports,
		/// GmUpdateUsersReputation and OnePlayerRecharge.
		/// </summary>
		public const int RequestID_DelOfflineReports = -496485772;
		public const int CallbackID_OnGmCallbackArmyFail = 895749985;
		public const int CallbackID_OnReloadGoodsFail = 636068119;
		public const int RequestID_GetGuildReputationList = 1865108887;
		public const int ReturnID_SysException = -832147179;
		public const int RequestID_ForbidChat = -293588644;
		public const int CallbackID_OnRemoveBulletinFail = -1520117529;
		public const int RequestID_GmCallbackArmy = -769322453;
		public const int RequestID_RemoveBulletin = 825513368;
		public const int CallbackID_OnSendInstantBulletinOK = 990615523;
		public const int CallbackID_OnGmUpdateQuestFail = 732191752;
		public const int CallbackID_OnSendBulletinList = -1509081893;
		public const int CallbackID_OnGmQueryArmyOK = 1426917667;
		public const int RequestID_GmReleaseCaptiveGeneral = -18922931;
		public const int CallbackID_OnGmReleaseCaptiveGeneralFail = 177034158;
		/// <summary>
		/// Some requests have a single Result callback instead, as RechargeGift, RechargeMoney,
		/// PresentGoods and CheckAccount do.
		/// </summary>
		public const int CallbackID_OnRechargeGiftResult = 335819081;
		/// <summary>
		/// PresendGoods, PresentGoods and PresendGoods2 are three separate requests with different
		/// values and callbacks, and the two spellings are not interchangeable.
		/// </summary>
		public const int RequestID_PresendGoods = -794240852;
		/// <summary>
		/// The callback with the closest name is OnSendBulletinList, not an OnGetBulletinList.
		/// </summary>
		public const int RequestID_GetBulletinList = -1705161181;
		public const int CallbackID_OnGetGuildReputationList = 427258803;
		public const int RequestID_CancelForbidChat = 1647274932;
		public const int RequestID_QueryConsumeGoodsInWorldChat = 1669076272;
		public const int RequestID_GmQueryEmperor = 2121804887;
		public const int ReturnID_ReturnValue = -1050137448;
		public const int RequestID_ReloadDirtyWords = -1783822517;
		public const int CallbackID_OnSendBulletinOK = 979757102;
		public const int CallbackID_OnForbidChatFail = -1649546538;
		public const int CallbackID_OnReloadDirtyWordsOK = 1756758419;
		/// <summary>
		/// A callback with no request of the same name, like OnKickedOff and OnForbidedChat.
		/// </summary>
		public const int CallbackID_OnPayServerRegister = 2025959651;
		public const int CallbackID_OnCancelForbidChatFail = 1512968855;
		public const int RequestID_CheckAccount = -179488910;
		public const int CallbackID_OnSetServerShutDownTimeFail = 2012615318;
		public const int ReturnID_InvalidParameter = -1310754785;
		public const int CallbackID_OnGmQueryEmperorFail = 886394257;
		public const int RequestID_ReloadGoods = 1452557529;
		public const int RequestID_RechargeGift = -1337295983;
		public const int RequestID_PresentGoods = -794241380;
		public const int RequestID_SetServerShutDownTime = 1903296225;
		/// <summary>
		/// PingPayServer's callback has exactly its name, with no OK or Fail suffix.
		/// </summary>
		public const int RequestID_PingPayServer = -1907717530;
		public const int RequestID_GmQueryArmy = 151886534;
		/// <summary>
		/// The only callback entry without the On prefix after CallbackID_.
		/// </summary>
		public const int CallbackID_GMSendMailResult = -157845820;
		public const int CallbackID_OnSetServerShutDownTimeOK = -1658431645;
		public const int CallbackID_OnKickedOff = -2075635838;
		public const int CallbackID_OnPresendGoods2OK = 340354510;
		public const int CallbackID_OnGmCallbackGeneralFail = -1658689562;
		public const int CallbackID_OnKickOffFail = 2080989356;
		public const int CallbackID_OnRemoveBulletinOK = -258443083;
		public const int RequestID_SendInstantBulletin = 32833439;
		public const int ReturnID_UnkownMethod = 2008059688;
		public const int CallbackID_OnGmCallbackGeneralOK = -968715722;
		public const int CallbackID_OnSendBulletinFail = 33396747;
		public const int CallbackID_OnGmReleaseCaptiveGeneralOK = 80276118;
		public const int CallbackID_OnPresendGoodsOK = 2143523682;
		public const int RequestID_GmUpdateUsersReputation = 1121884718;
		public const int RequestID_GmQueryGeneral = 1268744953;
		public const int RequestID_GetServerShutDownTime = -2007718770;
		public const int RequestID_SendBulletin = 1942683364;
		public const int RequestID_DelOutTimeReports = -1755277891;
		public const int CallbackID_OnCancelForbidChatOK = 661854395;
		public const int CallbackID_OnSendInstantBulletinFail = -1359281188;
		public const int CallbackID_OnRechargeMoneyResult = 1388272899;
		public const int CallbackID_OnGmQueryArmyFail = 1233260088;
		public const int CallbackID_OnGmQueryGeneralFail = 1796969975;
		public const int CallbackID_OnCheckAccoutResult = -1284508139;
		public const int CallbackID_OnReloadDirtyWordsFail = 1241892080;
		public const int RequestID_GmCallbackGeneral = 47340682;
		public const int CallbackID_OnSetConsumeGoodsInWorldChatFail = 1221529517;
		public const int CallbackID_OnPresendGoods2Fail = -1676741013;
		public const int CallbackID_OnReloadGoodsOK = -1756858907;
		public const int RequestID_OnePlayerRecharge = 372437796;
		public const int RequestID_RechargeMoney = 900821145;
		public const int CallbackID_OnPresendGoodsFail = -185989827;
		public const int CallbackID_OnQueryConsumeGoodsInWorldChatOK = 1049372067;
		public const int CallbackID_OnPresentGoodsResult = -1654244267;
		public const int CallbackID_OnGetServerShutDownTimeOK = -753748675;
		public const int CallbackID_OnGmCallbackArmyOK = -1094982362;
		public const int CallbackID_OnForbidedChat = 513955414;
		public const int RequestID_GMSendMail = -1741384396;
		public const int CallbackID_OnSetConsumeGoodsInWorldChatOK = 1734559480;
		public const int RequestID_GmUpdateQuest = 1718146870;
		public const int CallbackID_OnForbidChatOK = 12508551;
		public const int RequestID_PresendGoods2 = 1048092680;
		public const int CallbackID_OnGmQueryEmperorOK = 1746680119;
		/// <summary>
		/// KickOff has OK and Fail callbacks plus the separate OnKickedOff.
		/// </summary>
		public const int RequestID_KickOff = 19240985;

	}
}
