/*
 * Turns one byte array from a guild session into one call on an IReceiveRequest. Parse reads the
 * leading int id, switches on it, and hands the same OutStream to the matching __parse method,
 * which reads that request's body from where the id ended. Each __parse method boxes the decoded
 * values into object arrays for the hooks and looks up the handler's MethodInfo by name through
 * reflection on the receiver's runtime type. The object that BeforeCall returns is passed back to
 * AfterCall, so the two hooks can share state for one call. Apart from the stream's read position,
 * no state is kept between calls.
 */
namespace GuildProtocolServer.GuildRequest {
    /// <summary>
    /// Decodes guild requests: the int id, then the fields in the order of the handler's
    /// parameters, and runs each handler between the receiver's BeforeCall and AfterCall hooks.
    /// A null from BeforeCall cancels the request, so neither the handler nor AfterCall runs.
    /// </summary>
    public sealed class ReceiveRequest {
        /// <summary>
        /// Body after the id: one ExInfo, filled by ExInfo.Read through an out parameter from the
        /// current stream position. Here, as in every method below, the body is decoded before
        /// BeforeCall runs. The hook therefore sees finished values rather than the stream, and an
        /// exception while decoding ends the request before either hook is called.
        /// </summary>
        public static void __parseExEloHimFriendData(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            ExInfo exInfoPackage;
            ExInfo.Read(os, out exInfoPackage);
            // GetMethod(string) searches the public methods of the receiver's runtime type by
            // name. If that name has more than one public overload, it throws
            // AmbiguousMatchException. If no public method has that name, it returns null, and
            // BeforeCall receives that null as it is. The lookup is made again for AfterCall
            // instead of being reused.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnExEloHimFriendData"), new object[] { exInfoPackage });
            // Any non-null object from BeforeCall is kept in sk___fun and given back to AfterCall.
            // This is the only channel between the two hooks for one request.
            if (sk___fun == null) return;
            // The handler receives the local variable, not the array element. If BeforeCall
            // replaces an element of its argument array, the handler still gets the decoded value.
            receiver.OnExEloHimFriendData(exInfoPackage, sessionID);
            // AfterCall receives a new array built from the same locals. It runs only if the
            // handler returns normally. If the handler throws, nothing here catches the exception,
            // so AfterCall is skipped and the exception leaves Parse.
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnExEloHimFriendData"), new object[] { exInfoPackage });
        }

        /// <summary>
        /// No body fields: nothing is read past the id, and both hooks get an empty array. The
        /// session id never appears in any hook array. Handlers receive it as their last parameter
        /// instead.
        /// </summary>
        public static void __parseShowOblationExInfo(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnShowOblationExInfo"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnShowOblationExInfo(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnShowOblationExInfo"), new object[] { });
        }

        /// <summary>
        /// Body: one int, buffID. Boxing copies the int into the array, so a hook can read it but
        /// cannot change the value the handler receives.
        /// </summary>
        public static void __parseBuyElohimBuffRq(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int buffID = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnBuyElohimBuffRq"), new object[] { buffID });
            if (sk___fun == null) return;
            receiver.OnBuyElohimBuffRq(buffID, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnBuyElohimBuffRq"), new object[] { buffID });
        }

        /// <summary>
        /// Body: string Name, int Faction, string GuilderQQ, in that order. The reads are
        /// positional, each starting where the previous one ended. Swapping two of them would
        /// misread every later field and leave the stream at a different position.
        /// </summary>
        public static void __parseGuildCreate(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            int Faction = os.ReadInt();
            string GuilderQQ = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildCreate"), new object[] { Name, Faction, GuilderQQ });
            if (sk___fun == null) return;
            receiver.OnGuildCreate(Name, Faction, GuilderQQ, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildCreate"), new object[] { Name, Faction, GuilderQQ });
        }

        /// <summary>
        /// No body fields. The request is only the id, and the handler gets just the session id.
        /// </summary>
        public static void __parseGuildEnter(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildEnter"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGuildEnter(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildEnter"), new object[] { });
        }

        /// <summary>
        /// Body: one int, GuildId, passed unchanged to both hooks and to the handler.
        /// </summary>
        public static void __parseGuildView(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int GuildId = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildView"), new object[] { GuildId });
            if (sk___fun == null) return;
            receiver.OnGuildView(GuildId, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildView"), new object[] { GuildId });
        }

        /// <summary>
        /// Body: one GuildDiplomatismType, decoded by METHOD.GuildDiplomatismType_Read into an out
        /// local. GuildAddRelation and GuildRemoveRelation use the same reader after their Name
        /// string.
        /// </summary>
        public static void __parseGuildDiplomatismView(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            GuildDiplomatismType Type;
            METHOD.GuildDiplomatismType_Read(os, out Type);
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildDiplomatismView"), new object[] { Type });
            if (sk___fun == null) return;
            receiver.OnGuildDiplomatismView(Type, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildDiplomatismView"), new object[] { Type });
        }

        /// <summary>
        /// Body: int Page, then int Size. Nothing here checks their range, so zero or negative
        /// values reach BeforeCall and the handler as sent. Several paging requests below use the
        /// same pair.
        /// </summary>
        public static void __parseGuildLogView(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildLogView"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnGuildLogView(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildLogView"), new object[] { Page, Size });
        }

        /// <summary>
        /// Body: int Rank, string Name, int Page, int Size. Example: a body holding 2, "abc", 1, 10
        /// gives BeforeCall the array {2, "abc", 1, 10}. If the hook returns an object, the next
        /// call is OnGuildListView(2, "abc", 1, 10, sessionID).
        /// </summary>
        public static void __parseGuildListView(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Rank = os.ReadInt();
            string Name = os.ReadString();
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildListView"), new object[] { Rank, Name, Page, Size });
            if (sk___fun == null) return;
            receiver.OnGuildListView(Rank, Name, Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildListView"), new object[] { Rank, Name, Page, Size });
        }

        /// <summary>
        /// Body: int Page, then int Size, the same layout as GuildLogView. Only the id decides
        /// which handler receives them.
        /// </summary>
        public static void __parseGuildMemberListView(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildMemberListView"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnGuildMemberListView(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildMemberListView"), new object[] { Page, Size });
        }

        /// <summary>
        /// Body: int Page, then int Size. Decoding and hooks match GuildMemberListView; only the
        /// handler name differs.
        /// </summary>
        public static void __parseGuildAuditListView(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildAuditListView"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnGuildAuditListView(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildAuditListView"), new object[] { Page, Size });
        }

        /// <summary>
        /// No body fields. The request carries nothing but its id.
        /// </summary>
        public static void __parseGuildInviteListView(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildInviteListView"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGuildInviteListView(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildInviteListView"), new object[] { });
        }

        /// <summary>
        /// No body fields. This differs from GuildInviteListView only in the handler it reaches.
        /// </summary>
        public static void __parseGuildUserInviteListView(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildUserInviteListView"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGuildUserInviteListView(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildUserInviteListView"), new object[] { });
        }

        /// <summary>
        /// Body: one string, User, read with ReadString and passed to the hooks and handler as
        /// read.
        /// </summary>
        public static void __parseGuildInvite(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string User = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildInvite"), new object[] { User });
            if (sk___fun == null) return;
            receiver.OnGuildInvite(User, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildInvite"), new object[] { User });
        }

        /// <summary>
        /// Body: one int, Guild. GuildInviteReject and GuildApply have the same one-int body and
        /// differ only in their id.
        /// </summary>
        public static void __parseGuildInviteAccept(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Guild = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildInviteAccept"), new object[] { Guild });
            if (sk___fun == null) return;
            receiver.OnGuildInviteAccept(Guild, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildInviteAccept"), new object[] { Guild });
        }

        /// <summary>
        /// Body: one int, Guild. It has the same layout as GuildInviteAccept, so only the id tells
        /// the two apart.
        /// </summary>
        public static void __parseGuildInviteReject(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Guild = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildInviteReject"), new object[] { Guild });
            if (sk___fun == null) return;
            receiver.OnGuildInviteReject(Guild, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildInviteReject"), new object[] { Guild });
        }

        /// <summary>
        /// Body: one int, Guild, decoded before BeforeCall and handed to OnGuildApply if the hook
        /// returns non-null.
        /// </summary>
        public static void __parseGuildApply(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Guild = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildApply"), new object[] { Guild });
            if (sk___fun == null) return;
            receiver.OnGuildApply(Guild, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildApply"), new object[] { Guild });
        }

        /// <summary>
        /// Body: one int, UserId. GuildReject uses the same layout.
        /// </summary>
        public static void __parseGuildAccept(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int UserId = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildAccept"), new object[] { UserId });
            if (sk___fun == null) return;
            receiver.OnGuildAccept(UserId, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildAccept"), new object[] { UserId });
        }

        /// <summary>
        /// Body: one int, UserId. It has the same layout as GuildAccept; the id selects the
        /// handler.
        /// </summary>
        public static void __parseGuildReject(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int UserId = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildReject"), new object[] { UserId });
            if (sk___fun == null) return;
            receiver.OnGuildReject(UserId, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildReject"), new object[] { UserId });
        }

        /// <summary>
        /// Body: int UserId, then a GuildLevel read by METHOD.GuildLevel_Read. The plain int must
        /// come first, because the level reader starts wherever ReadInt stopped.
        /// </summary>
        public static void __parseGuildChangeLevel(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int UserId = os.ReadInt();
            GuildLevel Level;
            METHOD.GuildLevel_Read(os, out Level);
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildChangeLevel"), new object[] { UserId, Level });
            if (sk___fun == null) return;
            receiver.OnGuildChangeLevel(UserId, Level, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildChangeLevel"), new object[] { UserId, Level });
        }

        /// <summary>
        /// Body: one string, User. The layout matches GuildInvite and GuildFire.
        /// </summary>
        public static void __parseGuildGiveChairman(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string User = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildGiveChairman"), new object[] { User });
            if (sk___fun == null) return;
            receiver.OnGuildGiveChairman(User, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildGiveChairman"), new object[] { User });
        }

        /// <summary>
        /// No body fields. The handler gets only the session id.
        /// </summary>
        public static void __parseGuildRevoke(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildRevoke"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGuildRevoke(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildRevoke"), new object[] { });
        }

        /// <summary>
        /// No body fields. Like GuildRevoke, the request is the id alone.
        /// </summary>
        public static void __parseGuildQuit(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildQuit"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGuildQuit(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildQuit"), new object[] { });
        }

        /// <summary>
        /// Body: one string, User, read and passed on unchanged.
        /// </summary>
        public static void __parseGuildFire(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string User = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildFire"), new object[] { User });
            if (sk___fun == null) return;
            receiver.OnGuildFire(User, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildFire"), new object[] { User });
        }

        /// <summary>
        /// Body: three strings, Name, Brief, Bulletin. All three reads have the same type, so
        /// swapping two of them still compiles but hands the handler the wrong texts. The order
        /// here must match the sender's order.
        /// </summary>
        public static void __parseGuildModifyInfo(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            string Brief = os.ReadString();
            string Bulletin = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildModifyInfo"), new object[] { Name, Brief, Bulletin });
            if (sk___fun == null) return;
            receiver.OnGuildModifyInfo(Name, Brief, Bulletin, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildModifyInfo"), new object[] { Name, Brief, Bulletin });
        }

        /// <summary>
        /// Body: string Name, then a GuildDiplomatismType from METHOD.GuildDiplomatismType_Read.
        /// The string is read first, so the type reader starts right after it.
        /// </summary>
        public static void __parseGuildAddRelation(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            GuildDiplomatismType Type;
            METHOD.GuildDiplomatismType_Read(os, out Type);
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildAddRelation"), new object[] { Name, Type });
            if (sk___fun == null) return;
            receiver.OnGuildAddRelation(Name, Type, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildAddRelation"), new object[] { Name, Type });
        }

        /// <summary>
        /// Body: string Name, then a GuildDiplomatismType. The layout is the same as
        /// GuildAddRelation; only the id and the handler differ.
        /// </summary>
        public static void __parseGuildRemoveRelation(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            GuildDiplomatismType Type;
            METHOD.GuildDiplomatismType_Read(os, out Type);
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildRemoveRelation"), new object[] { Name, Type });
            if (sk___fun == null) return;
            receiver.OnGuildRemoveRelation(Name, Type, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildRemoveRelation"), new object[] { Name, Type });
        }

        /// <summary>
        /// No body fields. The hooks get an empty array.
        /// </summary>
        public static void __parseMyAudit(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnMyAudit"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnMyAudit(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnMyAudit"), new object[] { });
        }

        /// <summary>
        /// Body: one int, GuildId, the same layout as GuildView.
        /// </summary>
        public static void __parseCancelAudit(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int GuildId = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnCancelAudit"), new object[] { GuildId });
            if (sk___fun == null) return;
            receiver.OnCancelAudit(GuildId, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnCancelAudit"), new object[] { GuildId });
        }

        /// <summary>
        /// No body fields. The request is just its id.
        /// </summary>
        public static void __parseMyGuild(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnMyGuild"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnMyGuild(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnMyGuild"), new object[] { });
        }

        /// <summary>
        /// Body: int Page, then int Size. The values are passed without range checks, like the
        /// other paged requests.
        /// </summary>
        public static void __parseGetGuildReport(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildReport"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnGetGuildReport(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildReport"), new object[] { Page, Size });
        }

        /// <summary>
        /// Body: one int, Id, given to both hooks and to OnViewGuildReport.
        /// </summary>
        public static void __parseViewGuildReport(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Id = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnViewGuildReport"), new object[] { Id });
            if (sk___fun == null) return;
            receiver.OnViewGuildReport(Id, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnViewGuildReport"), new object[] { Id });
        }

        /// <summary>
        /// No body fields. The handler receives only the session id.
        /// </summary>
        public static void __parseGetGuildExtraInfo(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildExtraInfo"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGetGuildExtraInfo(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildExtraInfo"), new object[] { });
        }

        /// <summary>
        /// Body: int Page, then int Size, decoded in that order before the hooks run.
        /// </summary>
        public static void __parseGetGuildHRLog(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildHRLog"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnGetGuildHRLog(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildHRLog"), new object[] { Page, Size });
        }

        /// <summary>
        /// Body: int Page, then int Size. The layout is the same as GetGuildHRLog.
        /// </summary>
        public static void __parseGetGuildContributes(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildContributes"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnGetGuildContributes(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildContributes"), new object[] { Page, Size });
        }

        /// <summary>
        /// No body fields. GuildLevelUp is also id-only.
        /// </summary>
        public static void __parseGetGuildUp(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildUp"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGetGuildUp(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildUp"), new object[] { });
        }

        /// <summary>
        /// No body fields. If BeforeCall returns null, OnGuildLevelUp is never called.
        /// </summary>
        public static void __parseGuildLevelUp(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildLevelUp"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGuildLevelUp(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildLevelUp"), new object[] { });
        }

        /// <summary>
        /// Body: int Gold, then int Money. Both are ints, so only the read order decides which
        /// value lands in which parameter.
        /// </summary>
        public static void __parseGuildContribute(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Gold = os.ReadInt();
            int Money = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildContribute"), new object[] { Gold, Money });
            if (sk___fun == null) return;
            receiver.OnGuildContribute(Gold, Money, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildContribute"), new object[] { Gold, Money });
        }

        /// <summary>
        /// Body: int Gold, then int Money, the same layout as GuildContribute. The id alone picks
        /// OnGuildProfit.
        /// </summary>
        public static void __parseGuildProfit(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Gold = os.ReadInt();
            int Money = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGuildProfit"), new object[] { Gold, Money });
            if (sk___fun == null) return;
            receiver.OnGuildProfit(Gold, Money, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGuildProfit"), new object[] { Gold, Money });
        }

        /// <summary>
        /// No body fields. The request carries only its id.
        /// </summary>
        public static void __parseGetGuildSkill(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildSkill"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGetGuildSkill(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildSkill"), new object[] { });
        }

        /// <summary>
        /// Body: int Id, then int Price. The two ints are told apart only by their position in the
        /// stream.
        /// </summary>
        public static void __parseSetGuildSkillPrice(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Id = os.ReadInt();
            int Price = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnSetGuildSkillPrice"), new object[] { Id, Price });
            if (sk___fun == null) return;
            receiver.OnSetGuildSkillPrice(Id, Price, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnSetGuildSkillPrice"), new object[] { Id, Price });
        }

        /// <summary>
        /// Body: one int, Id. The layout matches MakeGuildSkill and ViewGuildReport.
        /// </summary>
        public static void __parseResearchGuildSkill(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Id = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnResearchGuildSkill"), new object[] { Id });
            if (sk___fun == null) return;
            receiver.OnResearchGuildSkill(Id, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnResearchGuildSkill"), new object[] { Id });
        }

        /// <summary>
        /// Body: int Page, then int Size, boxed in that order for both hooks.
        /// </summary>
        public static void __parseGetGuildIncomeManifest(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildIncomeManifest"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnGetGuildIncomeManifest(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildIncomeManifest"), new object[] { Page, Size });
        }

        /// <summary>
        /// Body: int Page, then int Size. The layout is the same as GetGuildIncomeManifest.
        /// </summary>
        public static void __parseGetGuildPayoutManifest(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildPayoutManifest"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnGetGuildPayoutManifest(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildPayoutManifest"), new object[] { Page, Size });
        }

        /// <summary>
        /// Body: int Page, then int Size. This is the guild-wide form;
        /// GetGuildMemberContributeHistory puts a UserId before the same pair.
        /// </summary>
        public static void __parseGetGuildContributeHistory(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildContributeHistory"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnGetGuildContributeHistory(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildContributeHistory"), new object[] { Page, Size });
        }

        /// <summary>
        /// Body: int UserId, int Page, int Size. Example: the ints 7, 2, 20 give the hook array {7,
        /// 2, 20} and then the call OnGetGuildMemberContributeHistory(7, 2, 20, sessionID).
        /// </summary>
        public static void __parseGetGuildMemberContributeHistory(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int UserId = os.ReadInt();
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildMemberContributeHistory"), new object[] { UserId, Page, Size });
            if (sk___fun == null) return;
            receiver.OnGetGuildMemberContributeHistory(UserId, Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildMemberContributeHistory"), new object[] { UserId, Page, Size });
        }

        /// <summary>
        /// Body: one int, Id, read before BeforeCall and passed through unchanged.
        /// </summary>
        public static void __parseMakeGuildSkill(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Id = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnMakeGuildSkill"), new object[] { Id });
            if (sk___fun == null) return;
            receiver.OnMakeGuildSkill(Id, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnMakeGuildSkill"), new object[] { Id });
        }

        /// <summary>
        /// No body fields. The hooks get an empty array.
        /// </summary>
        public static void __parseGetMemberSkill(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetMemberSkill"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGetMemberSkill(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetMemberSkill"), new object[] { });
        }

        /// <summary>
        /// No body fields. The request is the id alone.
        /// </summary>
        public static void __parseGetGuilEloHimInfo(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuilEloHimInfo"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGetGuilEloHimInfo(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuilEloHimInfo"), new object[] { });
        }

        /// <summary>
        /// Body: one EnumElohim, decoded by METHOD.EnumElohim_Read into the local elohimName. The
        /// hooks receive the enum value boxed.
        /// </summary>
        public static void __parseChangeGuildElohimReq(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            EnumElohim elohimName;
            METHOD.EnumElohim_Read(os, out elohimName);
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnChangeGuildElohimReq"), new object[] { elohimName });
            if (sk___fun == null) return;
            receiver.OnChangeGuildElohimReq(elohimName, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnChangeGuildElohimReq"), new object[] { elohimName });
        }

        /// <summary>
        /// Returns true once a known id has been dispatched, even when BeforeCall cancels the
        /// handler; false for an unknown id.
        /// </summary>
        public static bool Parse(IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            // Wraps the whole buffer in one stream. The id and the body are both read from it, so
            // wherever it stands after the id is where the chosen __parse method starts.
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);
            int id = 0;
            // Every message starts with its int request id. The value 0 set on the line above is
            // always overwritten here.
            id = os.ReadInt();

            // C# case labels must be compile-time constants, so each METHOD.RequestID value is a
            // constant. Two equal ids would be a compile error rather than a silent shadowing.
            switch (id)
            {
                // Each case hands over the same receiver, stream and session id. Its __parse
                // method then decides from the id alone which fields to read.
                case METHOD.RequestID_ExEloHimFriendData:
                    __parseExEloHimFriendData(receiver, os, sessionID);
                    // True is returned once the __parse method returns, whether the hook cancelled
                    // or the handler ran. Bytes left after the last field are not examined.
                    return true;
                case METHOD.RequestID_ShowOblationExInfo:
                    __parseShowOblationExInfo(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_BuyElohimBuffRq:
                    __parseBuyElohimBuffRq(receiver, os, sessionID);
                    return true;
                // GuildCreate is the only request whose body mixes two strings around an int. Its
                // decoding order is shown in __parseGuildCreate.
                case METHOD.RequestID_GuildCreate:
                    __parseGuildCreate(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildEnter:
                    __parseGuildEnter(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildView:
                    __parseGuildView(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildDiplomatismView:
                    __parseGuildDiplomatismView(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildLogView:
                    __parseGuildLogView(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildListView:
                    __parseGuildListView(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildMemberListView:
                    __parseGuildMemberListView(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildAuditListView:
                    __parseGuildAuditListView(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildInviteListView:
                    __parseGuildInviteListView(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildUserInviteListView:
                    __parseGuildUserInviteListView(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildInvite:
                    __parseGuildInvite(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildInviteAccept:
                    __parseGuildInviteAccept(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildInviteReject:
                    __parseGuildInviteReject(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildApply:
                    __parseGuildApply(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildAccept:
                    __parseGuildAccept(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildReject:
                    __parseGuildReject(receiver, os, sessionID);
                    return true;
                // GuildChangeLevel pairs a plain int with a METHOD reader. Its fields must stay in
                // the order that __parseGuildChangeLevel reads them.
                case METHOD.RequestID_GuildChangeLevel:
                    __parseGuildChangeLevel(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildGiveChairman:
                    __parseGuildGiveChairman(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildRevoke:
                    __parseGuildRevoke(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildQuit:
                    __parseGuildQuit(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildFire:
                    __parseGuildFire(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildModifyInfo:
                    __parseGuildModifyInfo(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildAddRelation:
                    __parseGuildAddRelation(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildRemoveRelation:
                    __parseGuildRemoveRelation(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_MyAudit:
                    __parseMyAudit(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_CancelAudit:
                    __parseCancelAudit(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_MyGuild:
                    __parseMyGuild(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildReport:
                    __parseGetGuildReport(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_ViewGuildReport:
                    __parseViewGuildReport(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildExtraInfo:
                    __parseGetGuildExtraInfo(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildHRLog:
                    __parseGetGuildHRLog(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildContributes:
                    __parseGetGuildContributes(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildUp:
                    __parseGetGuildUp(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildLevelUp:
                    __parseGuildLevelUp(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildContribute:
                    __parseGuildContribute(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GuildProfit:
                    __parseGuildProfit(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildSkill:
                    __parseGetGuildSkill(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_SetGuildSkillPrice:
                    __parseSetGuildSkillPrice(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_ResearchGuildSkill:
                    __parseResearchGuildSkill(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildIncomeManifest:
                    __parseGetGuildIncomeManifest(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildPayoutManifest:
                    __parseGetGuildPayoutManifest(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildContributeHistory:
                    __parseGetGuildContributeHistory(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildMemberContributeHistory:
                    __parseGetGuildMemberContributeHistory(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_MakeGuildSkill:
                    __parseMakeGuildSkill(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetMemberSkill:
                    __parseGetMemberSkill(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuilEloHimInfo:
                    __parseGetGuilEloHimInfo(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_ChangeGuildElohimReq:
                    __parseChangeGuildElohimReq(receiver, os, sessionID);
                    return true;
                // For an unknown id, nothing past the id is read, no hook runs and no handler is
                // called. The caller learns of it only through the false result.
                default:
                    return false;
            }
        }
    }
}
