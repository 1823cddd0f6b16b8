/*
 * Builds the outgoing byte messages for guild replies, one static method per message kind. Each
 * method first hands its own MethodBase and its arguments to the optional BeforeCallback hook. It
 * then writes a METHOD callback ID followed by its arguments into a fresh InStream and returns the
 * resulting bytes. The static hook is the only state shared across these methods. Nothing here
 * sends bytes or keeps the stream, so each call stands alone and can be made in any order.
 */
namespace GuildProtocolServer.GuildCallback
{
    using System;
    using System.Reflection;
    using VirtualWorld;

    /// <summary>
    /// Every member is static and no instance state exists, so callers use the class only as a set
    /// of message builders plus one hook slot.
    /// </summary>
    public class SendCallback
    {
        #region Function
        /// <summary>
        /// Layout is two ints, the callback ID and then Result; for example, GuildCreateResult(5)
        /// passes (method, [5]) to the hook and then writes the ID followed by 5.
        /// </summary>
        public static byte[] GuildCreateResult(int Result)
        {
            // The null check matters because invoking a null delegate throws
            // NullReferenceException; with no hook assigned, the method goes straight to
            // serialization. GetCurrentMethod returns this builder's own MethodBase, so one shared
            // handler can tell which message is being built. Value-type arguments are boxed into
            // the params array. If the handler throws, the exception leaves this method before any
            // bytes are produced.
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            // The ID is always written first so the receiver can choose how to read the rest;
            // every later field must be written in the same order the receiver reads it.
            o_Ret.WriteInt(METHOD.CallbackID_GuildCreateResult);
            o_Ret.WriteInt(Result);
            // A new InStream is made per call, so no bytes carry over between messages.
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// The Guild structure's layout is decided by Guild.Write; this method adds only the
        /// leading ID.
        /// </summary>
        public static byte[] GuildInfoRetrieve(Guild GuildInfo)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), GuildInfo);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildInfoRetrieve);
            Guild.Write(o_Ret, GuildInfo);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// The diplomacy type is written through METHOD.GuildDiplomatismType_Write rather than
        /// WriteInt, so its encoding is set there; it must come before the list so the receiver
        /// knows which relation the list describes.
        /// </summary>
        public static byte[] GuildDiplomatismRetrieve(GuildDiplomatismType Type, GuildList Diplomatisms)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Type, Diplomatisms);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildDiplomatismRetrieve);
            METHOD.GuildDiplomatismType_Write(o_Ret, Type);
            GuildList.Write(o_Ret, Diplomatisms);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Layout is ID, Page, then the serialized log list; paged replies in this class that carry
        /// no page count put the page number ahead of the collection.
        /// </summary>
        public static byte[] GuildLogRetrieve(int Page, GuildLogList Logs)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Page, Logs);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildLogRetrieve);
            o_Ret.WriteInt(Page);
            GuildLogList.Write(o_Ret, Logs);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Same layout as GuildLogRetrieve, with a GuildList payload instead of a log list.
        /// </summary>
        public static byte[] GuildListRetrieve(int Page, GuildList Guilds)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Page, Guilds);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildListRetrieve);
            o_Ret.WriteInt(Page);
            GuildList.Write(o_Ret, Guilds);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildMemberListRetrieve(int Page, GuildMemberList GuildMembers)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Page, GuildMembers);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildMemberListRetrieve);
            o_Ret.WriteInt(Page);
            GuildMemberList.Write(o_Ret, GuildMembers);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Writes exactly the same fields as GuildMemberListRetrieve; only the callback ID tells
        /// the receiver that the list holds audit entries.
        /// </summary>
        public static byte[] GuildAuditListRetrieve(int Page, GuildMemberList GuildMembers)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Page, GuildMembers);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildAuditListRetrieve);
            o_Ret.WriteInt(Page);
            GuildMemberList.Write(o_Ret, GuildMembers);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Unlike GuildMemberListRetrieve, no page number is written; the ID is followed directly
        /// by the member list.
        /// </summary>
        public static byte[] GuildInviteListRetrieve(GuildMemberList GuildMembers)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), GuildMembers);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildInviteListRetrieve);
            GuildMemberList.Write(o_Ret, GuildMembers);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Carries a GuildList like GuildListRetrieve but without a page number, so the two layouts
        /// differ by one int after the ID.
        /// </summary>
        public static byte[] GuildUserInviteListRetrieve(GuildList Guilds)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Guilds);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildUserInviteListRetrieve);
            GuildList.Write(o_Ret, Guilds);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// This and the following Result builders down to GuildRemoveRelationResult share one
        /// two-int layout; the ID alone says which operation Result belongs to.
        /// </summary>
        public static byte[] GuildInviteResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildInviteResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildInviteAcceptResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildInviteAcceptResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildInviteRejectResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildInviteRejectResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildApplyResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildApplyResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildAcceptResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildAcceptResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildRejectResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildRejectResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildChangeLevelResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildChangeLevelResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// The meaning of each Result value is not set here; the int is copied through unchanged.
        /// </summary>
        public static byte[] GuildGiveChairmanResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildGiveChairmanResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildRevokeResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildRevokeResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildQuitResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildQuitResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildFireResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildFireResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildModifyInfoResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildModifyInfoResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildAddRelationResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildAddRelationResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildRemoveRelationResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildRemoveRelationResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Writes only the callback ID; the hook receives an empty arguments array.
        /// </summary>
        public static byte[] GuildForbidden()
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod());
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildForbidden);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Layout is ID, GuildId, then GuildName as a string; string encoding is left to
        /// InStream.WriteString.
        /// </summary>
        public static byte[] MyAuditResult(int GuildId, string GuildName)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), GuildId, GuildName);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_MyAuditResult);
            o_Ret.WriteInt(GuildId);
            o_Ret.WriteString(GuildName);
            return o_Ret.GetByteStream();
        }
        public static byte[] CancelAuditResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_CancelAuditResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Here the structure comes first and the int after it (ID, Guild, Level), the reverse of
        /// the paged replies, so the reader must not reuse their field order.
        /// </summary>
        public static byte[] MyGuildResult(Guild GuildInfo, int Level)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), GuildInfo, Level);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_MyGuildResult);
            Guild.Write(o_Ret, GuildInfo);
            o_Ret.WriteInt(Level);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Writes Pages before Page; for example, GetGuildReportResult(4, 2, list) yields ID, 4, 2,
        /// then the report list. The mail MailList builder uses the opposite order, Page before
        /// Pages.
        /// </summary>
        public static byte[] GetGuildReportResult(int Pages,int Page,GuildReportList List)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Pages, Page, List);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GetGuildReportResult);
            o_Ret.WriteInt(Pages);
            o_Ret.WriteInt(Page);
            GuildReportList.Write(o_Ret, List);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// A single GuildReportDetail follows the ID, with its layout set by
        /// GuildReportDetail.Write.
        /// </summary>
        public static byte[] ViewGuildReportResult(GuildReportDetail Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_ViewGuildReportResult);
            GuildReportDetail.Write(o_Ret, Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GetGuildExtraInfoResult(GuildExtraInfo Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GetGuildExtraInfoResult);
            GuildExtraInfo.Write(o_Ret, Result);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Same Pages-then-Page layout as GetGuildReportResult, with a contribution list as the
        /// payload.
        /// </summary>
        public static byte[] GetGuildContributesResult(int Pages, int Page, GuildMemberContributeList List)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Pages, Page, List);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GetGuildContributesResult);
            o_Ret.WriteInt(Pages);
            o_Ret.WriteInt(Page);
            GuildMemberContributeList.Write(o_Ret, List);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// No paging fields; the whole GuildUpList follows the ID.
        /// </summary>
        public static byte[] GetGuildUpResult(GuildUpList List)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), List);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GetGuildUpResult);
            GuildUpList.Write(o_Ret, List);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildLevelUpResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildLevelUpResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildContributeResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildContributeResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GuildProfitResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GuildProfitResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Shares its GuildSkillList payload with GetMemberSkillResult, and only the ID separates
        /// the two.
        /// </summary>
        public static byte[] GetGuildSkillResult(GuildSkillList List)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), List);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GetGuildSkillResult);
            GuildSkillList.Write(o_Ret, List);
            return o_Ret.GetByteStream();
        }
        public static byte[] SetGuildSkillPriceResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_SetGuildSkillPriceResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] ResearchGuildSkillResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_ResearchGuildSkillResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Same Pages, Page, list order as the other report-style builders.
        /// </summary>
        public static byte[] GetGuildManifestResult(int Pages, int Page, GuildManifestList List)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Pages, Page, List);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GetGuildManifestResult);
            o_Ret.WriteInt(Pages);
            o_Ret.WriteInt(Page);
            GuildManifestList.Write(o_Ret, List);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Same Pages, Page, list order, with a contribution-history list as the payload.
        /// </summary>
        public static byte[] GetGuildContributeHistoryResult(int Pages, int Page, GuildContributeHistoryList List)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Pages, Page, List);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GetGuildContributeHistoryResult);
            o_Ret.WriteInt(Pages);
            o_Ret.WriteInt(Page);
            GuildContributeHistoryList.Write(o_Ret, List);
            return o_Ret.GetByteStream();
        }
        public static byte[] MakeGuildSkillResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_MakeGuildSkillResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] GetMemberSkillResult(GuildSkillList List)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), List);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GetMemberSkillResult);
            GuildSkillList.Write(o_Ret, List);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Despite the parameter name, the payload is a single GuildElohimBuffInfo written by its
        /// own Write method.
        /// </summary>
        public static byte[] GetGuidElohimRsp(GuildElohimBuffInfo List)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), List);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_GetGuidElohimRsp);
            GuildElohimBuffInfo.Write(o_Ret, List);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// One OblationExResourceInfo follows the ID.
        /// </summary>
        public static byte[] ShowOblationExInfoRsp(OblationExResourceInfo ExInfo)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), ExInfo);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_ShowOblationExInfoRsp);
            OblationExResourceInfo.Write(o_Ret, ExInfo);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Four fields follow the ID in the order int, string, string, int; the receiver must read
        /// lev, value, succMsg and money in exactly this order.
        /// </summary>
        public static byte[] UpdateElohimFriendValue(int lev, string value, string succMsg, int money)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), lev, value, succMsg, money);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_UpdateElohimFriendValue);
            o_Ret.WriteInt(lev);
            o_Ret.WriteString(value);
            o_Ret.WriteString(succMsg);
            o_Ret.WriteInt(money);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// This and the next three builders share an int-then-string layout after their IDs, so a
        /// receiver can decode them with one routine keyed by the ID.
        /// </summary>
        public static byte[] ExElohimFriendValueFail(int errID, string errMsg)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), errID, errMsg);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_ExElohimFriendValueFail);
            o_Ret.WriteInt(errID);
            o_Ret.WriteString(errMsg);
            return o_Ret.GetByteStream();
        }
        public static byte[] BuyElohimBuffFail(int errID, string errMsg)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), errID, errMsg);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_BuyElohimBuffFail);
            o_Ret.WriteInt(errID);
            o_Ret.WriteString(errMsg);
            return o_Ret.GetByteStream();
        }
        public static byte[] BuyElohimBuffSucc(int succID, string scuuMsg)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), succID, scuuMsg);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_BuyElohimBuffSucc);
            o_Ret.WriteInt(succID);
            o_Ret.WriteString(scuuMsg);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Same int-then-string layout as the three builders above.
        /// </summary>
        public static byte[] ChangeGuildElohimRsp(int rspID, string rspMsg)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), rspID, rspMsg);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_ChangeGuildElohimRsp);
            o_Ret.WriteInt(rspID);
            o_Ret.WriteString(rspMsg);
            return o_Ret.GetByteStream();
        }
        #endregion

        #region BeforeCallback
        /// <summary>
        /// The params array lets one handler signature take every builder's argument list, from
        /// zero arguments in GuildForbidden to four in UpdateElohimFriendValue.
        /// </summary>
        public delegate void BeforeCallbackHandler(MethodBase method, params object[] arguments);
        /// <summary>
        /// A single static slot is shared by all builders in this class. Assigning with = replaces
        /// any earlier handler, while += chains handlers. The mail SendCallback has its own
        /// separate field, so setting this one does not affect mail messages.
        /// </summary>
        public static BeforeCallbackHandler BeforeCallback;
        #endregion
    }
}
