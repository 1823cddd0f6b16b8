/*
 * Holds the integer IDs that tag each guild request, callback and return message, and converts
 * three enums to and from fixed integer codes on a VirtualWorld stream. Each Write emits one Int32
 * for the given member, and the matching Read takes one Int32 and maps it back. Both sides of a
 * connection must use identical code–member pairs. Read throws when the code matches no member.
 */
using System;

namespace GuildProtocolServer
{
	public class METHOD
	{
		/// <summary>
		/// RequestID constants identify messages sent to the server, and CallbackID constants
		/// identify replies and notifications sent back. The values are opaque and must match the
		/// peer exactly; renaming a constant is harmless, but changing a value breaks the protocol.
		/// </summary>
		public const Int32 RequestID_GetGuildReport = -1656304714;
		public const Int32 CallbackID_GetGuildReportResult = 1522834622;
		public const Int32 RequestID_GuildCreate = -1312305563;
		public const Int32 RequestID_GetGuildHRLog = -597842549;
		public const Int32 RequestID_ViewGuildReport = -1656145544;
		public const Int32 CallbackID_GuildRevokeResult = 1491446031;
		public const Int32 RequestID_GuildReject = 1461123383;
		public const Int32 CallbackID_MakeGuildSkillResult = -1164806959;
		/// <summary>
		/// The ReturnID values in this class are the same numbers as the ReturnID constants in
		/// MailProtocolServer.METHOD.
		/// </summary>
		public const Int32 ReturnID_AppException = 1926371055;
		public const Int32 CallbackID_GuildRemoveRelationResult = -1184684121;
		public const Int32 RequestID_GuildQuit = -943239626;
		public const Int32 CallbackID_GuildApplyResult = 1853400285;
		public const Int32 RequestID_ChangeGuildElohimReq = 327649140;
		public const Int32 CallbackID_GetGuidElohimRsp = 192335943;
		public const Int32 CallbackID_BuyElohimBuffFail = 757241838;
		public const Int32 CallbackID_GuildMemberListRetrieve = 382158819;
		public const Int32 ReturnID_SysException = -832147179;
		public const Int32 RequestID_GuildLogView = 8932351;
		public const Int32 RequestID_GuildRemoveRelation = 568046317;
		public const Int32 CallbackID_ExElohimFriendValueFail = -1943220497;
		public const Int32 CallbackID_GuildUserInviteListRetrieve = -258959931;
		public const Int32 CallbackID_GetGuildExtraInfoResult = 126452571;
		public const Int32 RequestID_SetGuildSkillPrice = 1922163903;
		public const Int32 CallbackID_GuildProfitResult = -229669695;
		public const Int32 RequestID_GetGuildExtraInfo = -2009125167;
		public const Int32 RequestID_GetMemberSkill = 226863287;
		public const Int32 RequestID_GuildGiveChairman = 799571576;
		public const Int32 CallbackID_GuildGiveChairmanResult = 782995008;
		public const Int32 RequestID_GetGuildIncomeManifest = -681438114;
		public const Int32 CallbackID_SetGuildSkillPriceResult = 1086698459;
		public const Int32 RequestID_GuildProfit = 785084579;
		public const Int32 RequestID_GuildInviteAccept = -1276561503;
		public const Int32 CallbackID_GuildLevelUpResult = 485603947;
		public const Int32 RequestID_GetGuildPayoutManifest = 665416798;
		public const Int32 RequestID_CancelAudit = 1905699888;
		public const Int32 ReturnID_ReturnValue = -1050137448;
		public const Int32 RequestID_ExEloHimFriendData = 526608702;
		public const Int32 RequestID_GuildChangeLevel = 336605803;
		public const Int32 CallbackID_ViewGuildReportResult = 1741759026;
		public const Int32 RequestID_GetGuildUp = 380368570;
		public const Int32 RequestID_GuildInviteReject = -564497109;
		public const Int32 CallbackID_UpdateElohimFriendValue = 1994502711;
		public const Int32 RequestID_GetGuilEloHimInfo = -937697056;
		public const Int32 CallbackID_GetGuildUpResult = -1871043672;
		public const Int32 CallbackID_GuildAcceptResult = -234205856;
		public const Int32 RequestID_GetGuildSkill = -1742147628;
		public const Int32 CallbackID_GuildFireResult = -183652290;
		public const Int32 RequestID_GuildInvite = 1222584329;
		public const Int32 ReturnID_InvalidParameter = -1310754785;
		public const Int32 RequestID_GuildDiplomatismView = -650454670;
		public const Int32 CallbackID_GetGuildManifestResult = -140228628;
		public const Int32 RequestID_GuildModifyInfo = 1517577956;
		public const Int32 CallbackID_GuildContributeResult = 743404172;
		public const Int32 RequestID_GuildListView = 1777837242;
		public const Int32 RequestID_GuildInviteListView = -2026259154;
		public const Int32 CallbackID_GuildAuditListRetrieve = 1879217454;
		public const Int32 CallbackID_GuildInfoRetrieve = -232523029;
		public const Int32 RequestID_GuildView = -1212896253;
		public const Int32 CallbackID_GetMemberSkillResult = 1734339433;
		public const Int32 CallbackID_ChangeGuildElohimRsp = 578756064;
		public const Int32 RequestID_GuildFire = -947422947;
		public const Int32 RequestID_MakeGuildSkill = -2040249731;
		public const Int32 RequestID_GuildMemberListView = -785882373;
		public const Int32 CallbackID_GuildAddRelationResult = 1834292127;
		public const Int32 RequestID_ShowOblationExInfo = -1865119142;
		public const Int32 CallbackID_GuildForbidden = 68339286;
		public const Int32 CallbackID_GuildInviteRejectResult = -167022478;
		public const Int32 CallbackID_CancelAuditResult = 454601996;
		public const Int32 RequestID_GuildContribute = -2134779509;
		public const Int32 RequestID_GuildAccept = -1025115655;
		public const Int32 ReturnID_UnkownMethod = 2008059688;
		public const Int32 RequestID_BuyElohimBuffRq = 242006710;
		public const Int32 RequestID_GuildAddRelation = 2000871044;
		public const Int32 CallbackID_MyAuditResult = 79990276;
		public const Int32 CallbackID_GuildDiplomatismRetrieve = -930603835;
		public const Int32 CallbackID_GuildCreateResult = 1306901904;
		public const Int32 CallbackID_GuildQuitResult = -743390840;
		public const Int32 RequestID_GuildRevoke = -541180508;
		public const Int32 RequestID_GuildEnter = -1513850602;
		public const Int32 RequestID_GetGuildMemberContributeHistory = -479442112;
		public const Int32 CallbackID_BuyElohimBuffSucc = -1187444243;
		public const Int32 CallbackID_GuildInviteAcceptResult = -883596613;
		public const Int32 CallbackID_GuildInviteResult = -958631621;
		public const Int32 CallbackID_GuildLogRetrieve = -202214256;
		public const Int32 RequestID_GuildApply = -30515279;
		public const Int32 RequestID_MyAudit = -1820064352;
		public const Int32 CallbackID_GetGuildSkillResult = 1244971601;
		public const Int32 RequestID_GetGuildContributeHistory = 840847363;
		public const Int32 CallbackID_ShowOblationExInfoRsp = -1596716947;
		public const Int32 RequestID_GuildAuditListView = 1829817502;
		public const Int32 RequestID_GetGuildContributes = -2100363097;
		public const Int32 CallbackID_GuildRejectResult = 2020109427;
		public const Int32 CallbackID_GuildModifyInfoResult = 236304118;
		public const Int32 RequestID_GuildLevelUp = 599128342;
		public const Int32 CallbackID_GuildInviteListRetrieve = 1001845008;
		public const Int32 RequestID_GuildUserInviteListView = 259907508;
		public const Int32 CallbackID_MyGuildResult = 268179916;
		public const Int32 RequestID_MyGuild = 1236207643;
		public const Int32 CallbackID_GuildChangeLevelResult = -1881187522;
		public const Int32 CallbackID_GetGuildContributeHistoryResult = -341155093;
		public const Int32 RequestID_ResearchGuildSkill = 432447091;
		public const Int32 CallbackID_GuildListRetrieve = 1645999224;
		public const Int32 CallbackID_ResearchGuildSkillResult = 1300974039;
		public const Int32 CallbackID_GetGuildContributesResult = -817690277;

		/// <summary>
		/// Friend, Neutral and Enemy are each written as a fixed Int32. Adding a member to
		/// GuildDiplomatismType needs a case here and in GuildDiplomatismType_Read using the same
		/// code.
		/// </summary>
		public static void GuildDiplomatismType_Write(VirtualWorld.InStream ins, GuildDiplomatismType v)
		{
			switch(v) {
			case GuildDiplomatismType.GuildDiplomatismType_Friend:
				ins.WriteInt(2046532533);
				break;
			case GuildDiplomatismType.GuildDiplomatismType_Neutral:
				ins.WriteInt(604016920);
				break;
			case GuildDiplomatismType.GuildDiplomatismType_Enemy:
				ins.WriteInt(-742371649);
				break;
			}
		}

		/// <summary>
		/// The case order differs from Write, which is harmless; only the code-to-member pairs must
		/// agree. Because v is an out parameter, each case returns right after assigning it.
		/// </summary>
		public static void GuildDiplomatismType_Read(VirtualWorld.OutStream os, out GuildDiplomatismType v)
		{
			Int32 tmp = os.ReadInt();
			switch(tmp) {
			case -742371649:
				v = GuildDiplomatismType.GuildDiplomatismType_Enemy;
				return;
			case 2046532533:
				v = GuildDiplomatismType.GuildDiplomatismType_Friend;
				return;
			case 604016920:
				v = GuildDiplomatismType.GuildDiplomatismType_Neutral;
				return;
			}
			// Reached only when the code matches none of the three cases, so a corrupted or
			// mismatched stream fails here instead of yielding a default member.
			throw new Exception("unknown enumeration member!");
		}

		/// <summary>
		/// Encodes the four EnumElohim members, each with its own Int32. The numbers must equal
		/// those tested in EnumElohim_Read.
		/// </summary>
		public static void EnumElohim_Write(VirtualWorld.InStream ins, EnumElohim v)
		{
			switch(v) {
			case EnumElohim.TianZun:
				ins.WriteInt(-688937171);
				break;
			case EnumElohim.XianWen:
				ins.WriteInt(-689985380);
				break;
			case EnumElohim.ZhuJiao:
				ins.WriteInt(1727511453);
				break;
			case EnumElohim.DaoRen:
				ins.WriteInt(-950549948);
				break;
			}
		}

		/// <summary>
		/// Reads one Int32 and returns the EnumElohim member whose code matches, throwing for any
		/// other value.
		/// </summary>
		public static void EnumElohim_Read(VirtualWorld.OutStream os, out EnumElohim v)
		{
			Int32 tmp = os.ReadInt();
			switch(tmp) {
			case -689985380:
				v = EnumElohim.XianWen;
				return;
			case -688937171:
				v = EnumElohim.TianZun;
				return;
			case 1727511453:
				v = EnumElohim.ZhuJiao;
				return;
			case -950549948:
				v = EnumElohim.DaoRen;
				return;
			}
			throw new Exception("unknown enumeration member!");
		}

		/// <summary>
		/// Each of the five guild ranks, from chairman down to member, has its own fixed code. The
		/// codes carry no ordering, so comparing the raw integers says nothing about rank.
		/// </summary>
		public static void GuildLevel_Write(VirtualWorld.InStream ins, GuildLevel v)
		{
			switch(v) {
			case GuildLevel.GuildLevel_Chairman:
				ins.WriteInt(1931847960);
				break;
			case GuildLevel.GuildLevel_ViceChairman:
				ins.WriteInt(1008318871);
				break;
			case GuildLevel.GuildLevel_Official:
				ins.WriteInt(1285733972);
				break;
			case GuildLevel.GuildLevel_Leader:
				ins.WriteInt(-1192340705);
				break;
			case GuildLevel.GuildLevel_Member:
				ins.WriteInt(1673924289);
				break;
			}
		}

		/// <summary>
		/// Reverses GuildLevel_Write. A code not produced there reaches the throw, and the stream
		/// is left positioned after the consumed Int32.
		/// </summary>
		public static void GuildLevel_Read(VirtualWorld.OutStream os, out GuildLevel v)
		{
			Int32 tmp = os.ReadInt();
			switch(tmp) {
			case 1285733972:
				v = GuildLevel.GuildLevel_Official;
				return;
			case -1192340705:
				v = GuildLevel.GuildLevel_Leader;
				return;
			case 1008318871:
				v = GuildLevel.GuildLevel_ViceChairman;
				return;
			case 1673924289:
				v = GuildLevel.GuildLevel_Member;
				return;
			case 1931847960:
				v = GuildLevel.GuildLevel_Chairman;
				return;
			}
			throw new Exception("unknown enumeration member!");
		}
	}
}
