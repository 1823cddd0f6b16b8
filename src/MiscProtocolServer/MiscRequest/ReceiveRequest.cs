/*
 * Turns one raw misc request buffer into a typed call on an IReceiveRequest implementation. Parse
 * wraps the bytes in a VirtualWorld.OutStream, reads the leading int and switches to the matching
 * __parse helper. It hands that helper the same stream object, so the helper's reads pick up right
 * after the id. Each helper reads its own fields into locals, gets a token from BeforeCall, calls
 * the On... handler with those locals plus sessionID, and then passes the token to AfterCall.
 * Nothing is stored between requests: the stream, the token and the argument arrays last for one
 * call only. The read order inside each helper is therefore the wire layout for that request.
 */
namespace MiscProtocolServer.MiscRequest {
    /// <summary>
    /// Decodes misc requests (ranks, trade, friends, guild profile, games): the int id, then the
    /// fields in the order of the handler's parameters, and runs each handler between the
    /// receiver's BeforeCall and AfterCall hooks. A null from BeforeCall cancels the request.
    /// </summary>
    public sealed class ReceiveRequest {
        /// <summary>
        /// Every helper below follows this pattern. The stream is already past the id, so the first
        /// read takes the first field. Name is read before any hook runs, so a request that
        /// BeforeCall cancels has still consumed its field from the stream.
        /// </summary>
        public static void __parseGetUserDetail(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            // GetMethod looks the handler up by name on the receiver's runtime type, so the
            // MethodInfo describes the concrete class's public OnGetUserDetail. If no public
            // method has that name, the result is null. If several public overloads share it,
            // GetMethod throws AmbiguousMatchException. The array holds only the decoded fields;
            // sessionID travels as its own argument.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetUserDetail"), new object[] { Name });
            // Any non-null token lets the request through, whatever its type. Null returns here,
            // so neither the handler nor AfterCall runs.
            if (sk___fun == null) return;
            // The handler gets the local Name, not the array element, so a change BeforeCall makes
            // inside its array never reaches the handler.
            receiver.OnGetUserDetail(Name, sessionID);
            // AfterCall receives the exact token BeforeCall returned, a second lookup of the same
            // method and a new array with the same values. It is reached only if the handler
            // returns normally, because nothing here catches an exception from OnGetUserDetail.
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetUserDetail"), new object[] { Name });
        }

        /// <summary>
        /// Layout after the id is a single int, passed as Page. It is boxed into each object[] for
        /// the hooks.
        /// </summary>
        public static void __parseGetAllRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // The value is decoded before BeforeCall, so the hook sees it in its array and can
            // decide on it before the handler runs.
            int Page = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetAllRank"), new object[] { Page });
            if (sk___fun == null) return;
            receiver.OnGetAllRank(Page, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetAllRank"), new object[] { Page });
        }

        /// <summary>
        /// Reads nothing after the id; the handler is called with sessionID alone.
        /// </summary>
        public static void __parseGetSelfRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // An empty array is passed rather than null, so the hooks can rely on a zero-length
            // argument list for this request.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetSelfRank"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGetSelfRank(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetSelfRank"), new object[] { });
        }

        /// <summary>
        /// Layout after the id is one int, passed as Rank. It has the same shape as GetAllRank but
        /// a different handler and id.
        /// </summary>
        public static void __parseGetRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Rank = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetRank"), new object[] { Rank });
            if (sk___fun == null) return;
            receiver.OnGetRank(Rank, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetRank"), new object[] { Rank });
        }

        /// <summary>
        /// Layout after the id is one string, read with ReadString and passed as Name.
        /// </summary>
        public static void __parseGetUserRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetUserRank"), new object[] { Name });
            if (sk___fun == null) return;
            receiver.OnGetUserRank(Name, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetUserRank"), new object[] { Name });
        }

        /// <summary>
        /// One int, passed as Page to the guild page handler.
        /// </summary>
        public static void __parseGetGuildRankAll(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildRankAll"), new object[] { Page });
            if (sk___fun == null) return;
            receiver.OnGetGuildRankAll(Page, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildRankAll"), new object[] { Page });
        }

        /// <summary>
        /// One int, passed as Rank; the same shape as GetGuildRankAll, so only the request id tells
        /// them apart.
        /// </summary>
        public static void __parseGetGuildRankByRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Rank = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildRankByRank"), new object[] { Rank });
            if (sk___fun == null) return;
            receiver.OnGetGuildRankByRank(Rank, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildRankByRank"), new object[] { Rank });
        }

        /// <summary>
        /// One string, passed as Guild, so the guild is picked by its string value rather than by a
        /// number.
        /// </summary>
        public static void __parseGetGuildRankByGuild(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Guild = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuildRankByGuild"), new object[] { Guild });
            if (sk___fun == null) return;
            receiver.OnGetGuildRankByGuild(Guild, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuildRankByGuild"), new object[] { Guild });
        }

        /// <summary>
        /// One int Page. The four hero page requests (Level, Force, Brains, Interior) share this
        /// layout and differ only in id and handler.
        /// </summary>
        public static void __parseGetHeroRankLevel(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankLevel"), new object[] { Page });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankLevel(Page, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankLevel"), new object[] { Page });
        }

        /// <summary>
        /// One int Page, laid out like GetHeroRankLevel.
        /// </summary>
        public static void __parseGetHeroRankForce(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankForce"), new object[] { Page });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankForce(Page, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankForce"), new object[] { Page });
        }

        /// <summary>
        /// One int Page, laid out like the other hero page requests.
        /// </summary>
        public static void __parseGetHeroRankBrains(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankBrains"), new object[] { Page });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankBrains(Page, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankBrains"), new object[] { Page });
        }

        /// <summary>
        /// One int Page, the last of the four hero page requests with this layout.
        /// </summary>
        public static void __parseGetHeroRankInterior(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankInterior"), new object[] { Page });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankInterior(Page, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankInterior"), new object[] { Page });
        }

        /// <summary>
        /// One int Rank. Each ByRank hero request below reads just this int; its paired ByName
        /// request reads a single string instead.
        /// </summary>
        public static void __parseGetHeroRankLevelByRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Rank = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankLevelByRank"), new object[] { Rank });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankLevelByRank(Rank, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankLevelByRank"), new object[] { Rank });
        }

        /// <summary>
        /// One string Name; the counterpart of GetHeroRankLevelByRank with a string key in place of
        /// the int.
        /// </summary>
        public static void __parseGetHeroRankLevelByName(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankLevelByName"), new object[] { Name });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankLevelByName(Name, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankLevelByName"), new object[] { Name });
        }

        /// <summary>
        /// One int Rank, laid out like GetHeroRankLevelByRank.
        /// </summary>
        public static void __parseGetHeroRankForceByRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Rank = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankForceByRank"), new object[] { Rank });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankForceByRank(Rank, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankForceByRank"), new object[] { Rank });
        }

        /// <summary>
        /// One string Name, laid out like GetHeroRankLevelByName.
        /// </summary>
        public static void __parseGetHeroRankForceByName(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankForceByName"), new object[] { Name });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankForceByName(Name, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankForceByName"), new object[] { Name });
        }

        /// <summary>
        /// One int Rank for the Brains variant.
        /// </summary>
        public static void __parseGetHeroRankBrainsByRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Rank = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankBrainsByRank"), new object[] { Rank });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankBrainsByRank(Rank, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankBrainsByRank"), new object[] { Rank });
        }

        /// <summary>
        /// One string Name for the Brains variant.
        /// </summary>
        public static void __parseGetHeroRankBrainsByName(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankBrainsByName"), new object[] { Name });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankBrainsByName(Name, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankBrainsByName"), new object[] { Name });
        }

        /// <summary>
        /// One int Rank for the Interior variant.
        /// </summary>
        public static void __parseGetHeroRankInteriorByRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Rank = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankInteriorByRank"), new object[] { Rank });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankInteriorByRank(Rank, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankInteriorByRank"), new object[] { Rank });
        }

        /// <summary>
        /// One string Name for the Interior variant.
        /// </summary>
        public static void __parseGetHeroRankInteriorByName(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankInteriorByName"), new object[] { Name });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankInteriorByName(Name, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankInteriorByName"), new object[] { Name });
        }

        /// <summary>
        /// One int Rank for the GenGu variant. Unlike the other hero groups, GenGu has no page-only
        /// request in this class.
        /// </summary>
        public static void __parseGetHeroRankGenGuByRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Rank = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankGenGuByRank"), new object[] { Rank });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankGenGuByRank(Rank, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankGenGuByRank"), new object[] { Rank });
        }

        /// <summary>
        /// One string Name for the GenGu variant.
        /// </summary>
        public static void __parseGetHeroRankGenGuByName(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankGenGuByName"), new object[] { Name });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankGenGuByName(Name, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankGenGuByName"), new object[] { Name });
        }

        /// <summary>
        /// One int Page for the city ranking.
        /// </summary>
        public static void __parseGetCityRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetCityRank"), new object[] { Page });
            if (sk___fun == null) return;
            receiver.OnGetCityRank(Page, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetCityRank"), new object[] { Page });
        }

        /// <summary>
        /// One int Rank for the city ranking.
        /// </summary>
        public static void __parseGetCityRankByRank(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Rank = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetCityRankByRank"), new object[] { Rank });
            if (sk___fun == null) return;
            receiver.OnGetCityRankByRank(Rank, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetCityRankByRank"), new object[] { Rank });
        }

        /// <summary>
        /// Two fields: a string, then an int. The reads must stay in this order; swapping them
        /// would make ReadInt start on the string's bytes and misread both fields. The hook arrays
        /// keep the same order, Name then Page.
        /// </summary>
        public static void __parseGetCityRankByName(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Read first because it comes first on the wire, before the int.
            string Name = os.ReadString();
            int Page = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetCityRankByName"), new object[] { Name, Page });
            if (sk___fun == null) return;
            receiver.OnGetCityRankByName(Name, Page, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetCityRankByName"), new object[] { Name, Page });
        }

        /// <summary>
        /// Same two-field layout as GetCityRankByName, string Name then int Page, routed to a
        /// different handler.
        /// </summary>
        public static void __parseGetHeroRankLevelByNamePage(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            int Page = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHeroRankLevelByNamePage"), new object[] { Name, Page });
            if (sk___fun == null) return;
            receiver.OnGetHeroRankLevelByNamePage(Name, Page, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHeroRankLevelByNamePage"), new object[] { Name, Page });
        }

        /// <summary>
        /// No fields after the id; the handler is called with sessionID alone.
        /// </summary>
        public static void __parseGetTradeConfig(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Like GetSelfRank, the hooks get a zero-length array, not null.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetTradeConfig"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGetTradeConfig(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetTradeConfig"), new object[] { });
        }

        /// <summary>
        /// One int, passed as City.
        /// </summary>
        public static void __parseSelfTradeList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int City = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnSelfTradeList"), new object[] { City });
            if (sk___fun == null) return;
            receiver.OnSelfTradeList(City, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnSelfTradeList"), new object[] { City });
        }

        /// <summary>
        /// Six fields in the order City, Page, Resource, Name, Guild, Size. The string is fourth,
        /// between ints, so every read before it must match the wire exactly for Name and the last
        /// two ints to land correctly. For example, id, 3, 1, 2, a name, 0, 20 decodes to City 3,
        /// Page 1, Resource 2, Guild 0 and Size 20.
        /// </summary>
        public static void __parseTradeList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int City = os.ReadInt();
            int Page = os.ReadInt();
            int Resource = os.ReadInt();
            // The only string in this request; Guild and Size are read after it, so they depend on
            // ReadString consuming exactly the string's bytes.
            string Name = os.ReadString();
            int Guild = os.ReadInt();
            int Size = os.ReadInt();
            // The array keeps the wire order, so a hook reading by position finds Name at index 3.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnTradeList"), new object[] { City, Page, Resource, Name, Guild, Size });
            if (sk___fun == null) return;
            receiver.OnTradeList(City, Page, Resource, Name, Guild, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnTradeList"), new object[] { City, Page, Resource, Name, Guild, Size });
        }

        /// <summary>
        /// Six ints in the order City, Resource, Amount, Price, Time, Guild. They reach the handler
        /// and both hooks in that same order.
        /// </summary>
        public static void __parseTrade(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int City = os.ReadInt();
            int Resource = os.ReadInt();
            int Amount = os.ReadInt();
            int Price = os.ReadInt();
            int Time = os.ReadInt();
            int Guild = os.ReadInt();
            // All six values are boxed ints; element 0 is City and element 5 is Guild.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnTrade"), new object[] { City, Resource, Amount, Price, Time, Guild });
            if (sk___fun == null) return;
            receiver.OnTrade(City, Resource, Amount, Price, Time, Guild, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnTrade"), new object[] { City, Resource, Amount, Price, Time, Guild });
        }

        /// <summary>
        /// Two ints, City then DealID.
        /// </summary>
        public static void __parseCancelTrade(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int City = os.ReadInt();
            int DealID = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnCancelTrade"), new object[] { City, DealID });
            if (sk___fun == null) return;
            receiver.OnCancelTrade(City, DealID, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnCancelTrade"), new object[] { City, DealID });
        }

        /// <summary>
        /// Same two-int layout as CancelTrade, City then DealID; only the request id decides
        /// whether OnDeal or OnCancelTrade runs.
        /// </summary>
        public static void __parseDeal(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int City = os.ReadInt();
            int DealID = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnDeal"), new object[] { City, DealID });
            if (sk___fun == null) return;
            receiver.OnDeal(City, DealID, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnDeal"), new object[] { City, DealID });
        }

        /// <summary>
        /// Five ints in the order City, Food, Wood, Stone, Metal.
        /// </summary>
        public static void __parseDirectBuy(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int City = os.ReadInt();
            int Food = os.ReadInt();
            int Wood = os.ReadInt();
            int Stone = os.ReadInt();
            int Metal = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnDirectBuy"), new object[] { City, Food, Wood, Stone, Metal });
            if (sk___fun == null) return;
            receiver.OnDirectBuy(City, Food, Wood, Stone, Metal, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnDirectBuy"), new object[] { City, Food, Wood, Stone, Metal });
        }

        /// <summary>
        /// Same five-int layout as DirectBuy; only the request id tells a sell from a buy.
        /// </summary>
        public static void __parseDirectSell(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int City = os.ReadInt();
            int Food = os.ReadInt();
            int Wood = os.ReadInt();
            int Stone = os.ReadInt();
            int Metal = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnDirectSell"), new object[] { City, Food, Wood, Stone, Metal });
            if (sk___fun == null) return;
            receiver.OnDirectSell(City, Food, Wood, Stone, Metal, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnDirectSell"), new object[] { City, Food, Wood, Stone, Metal });
        }

        /// <summary>
        /// One int, passed as City.
        /// </summary>
        public static void __parseGetFreeQueue(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int City = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetFreeQueue"), new object[] { City });
            if (sk___fun == null) return;
            receiver.OnGetFreeQueue(City, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetFreeQueue"), new object[] { City });
        }

        /// <summary>
        /// One int, held in a local named DealID and passed as OnUseItem's first argument.
        /// </summary>
        public static void __parseUseItem(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int DealID = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnUseItem"), new object[] { DealID });
            if (sk___fun == null) return;
            receiver.OnUseItem(DealID, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnUseItem"), new object[] { DealID });
        }

        /// <summary>
        /// Two ints, Page then Size.
        /// </summary>
        public static void __parseFriendList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnFriendList"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnFriendList(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnFriendList"), new object[] { Page, Size });
        }

        /// <summary>
        /// Same Page-then-Size layout as FriendList, sent to OnBlackList instead.
        /// </summary>
        public static void __parseBlackList(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Page = os.ReadInt();
            int Size = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnBlackList"), new object[] { Page, Size });
            if (sk___fun == null) return;
            receiver.OnBlackList(Page, Size, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnBlackList"), new object[] { Page, Size });
        }

        /// <summary>
        /// One string, passed as Nick. Here a user is named by string, while the removal requests
        /// below use an int Id.
        /// </summary>
        public static void __parseAddFriend(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Nick = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnAddFriend"), new object[] { Nick });
            if (sk___fun == null) return;
            receiver.OnAddFriend(Nick, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnAddFriend"), new object[] { Nick });
        }

        /// <summary>
        /// One string Nick, laid out like AddFriend.
        /// </summary>
        public static void __parseAddBlack(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Nick = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnAddBlack"), new object[] { Nick });
            if (sk___fun == null) return;
            receiver.OnAddBlack(Nick, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnAddBlack"), new object[] { Nick });
        }

        /// <summary>
        /// One int, passed as Id.
        /// </summary>
        public static void __parseRemoveFriend(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Id = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnRemoveFriend"), new object[] { Id });
            if (sk___fun == null) return;
            receiver.OnRemoveFriend(Id, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnRemoveFriend"), new object[] { Id });
        }

        /// <summary>
        /// One int Id, laid out like RemoveFriend.
        /// </summary>
        public static void __parseRemoveBlack(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Id = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnRemoveBlack"), new object[] { Id });
            if (sk___fun == null) return;
            receiver.OnRemoveBlack(Id, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnRemoveBlack"), new object[] { Id });
        }

        /// <summary>
        /// One int, passed as MailId.
        /// </summary>
        public static void __parseApplyFriend(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int MailId = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnApplyFriend"), new object[] { MailId });
            if (sk___fun == null) return;
            receiver.OnApplyFriend(MailId, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnApplyFriend"), new object[] { MailId });
        }

        /// <summary>
        /// One string, passed as Name.
        /// </summary>
        public static void __parseGetGuild(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string Name = os.ReadString();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetGuild"), new object[] { Name });
            if (sk___fun == null) return;
            receiver.OnGetGuild(Name, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetGuild"), new object[] { Name });
        }

        /// <summary>
        /// One int, passed as Type; the value goes to OnPlay unchanged.
        /// </summary>
        public static void __parsePlay(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int Type = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnPlay"), new object[] { Type });
            if (sk___fun == null) return;
            receiver.OnPlay(Type, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnPlay"), new object[] { Type });
        }

        /// <summary>
        /// One int, passed as GoodsID.
        /// </summary>
        public static void __parseCanGift(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int GoodsID = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnCanGift"), new object[] { GoodsID });
            if (sk___fun == null) return;
            receiver.OnCanGift(GoodsID, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnCanGift"), new object[] { GoodsID });
        }

        /// <summary>
        /// Mixed layout: int goodsID, int buyNum, a bool read with ReadBool, then string Name. This
        /// is the only helper in the class that reads a bool, so its encoding is set by
        /// OutStream.ReadBool alone.
        /// </summary>
        public static void __parseBuyGoods(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int goodsID = os.ReadInt();
            int buyNum = os.ReadInt();
            bool useGiftCertificate = os.ReadBool();
            string Name = os.ReadString();
            // The bool is boxed with the ints; index 2 holds useGiftCertificate and index 3 holds
            // Name.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnBuyGoods"), new object[] { goodsID, buyNum, useGiftCertificate, Name });
            if (sk___fun == null) return;
            receiver.OnBuyGoods(goodsID, buyNum, useGiftCertificate, Name, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnBuyGoods"), new object[] { goodsID, buyNum, useGiftCertificate, Name });
        }

        /// <summary>
        /// One int, passed as CelestialCavernId.
        /// </summary>
        public static void __parseTalkI(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int CelestialCavernId = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnTalkI"), new object[] { CelestialCavernId });
            if (sk___fun == null) return;
            receiver.OnTalkI(CelestialCavernId, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnTalkI"), new object[] { CelestialCavernId });
        }

        /// <summary>
        /// Same single-int layout as TalkI; only the request id picks OnTalkII.
        /// </summary>
        public static void __parseTalkII(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int CelestialCavernId = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnTalkII"), new object[] { CelestialCavernId });
            if (sk___fun == null) return;
            receiver.OnTalkII(CelestialCavernId, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnTalkII"), new object[] { CelestialCavernId });
        }

        /// <summary>
        /// Returns true once a known id has been dispatched, even when BeforeCall cancels the
        /// handler; false for an unknown id.
        /// </summary>
        public static bool Parse(IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            // A new stream over the given buffer is made for every call, so no read position
            // carries over from an earlier request. The id is read from the stream's starting
            // position.
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);
            // The zero is overwritten by the next line before the switch, so it never selects a
            // case.
            int id = 0;
            // After this read the stream sits on the first field. The same os object goes to the
            // helper, which continues from here.
            id = os.ReadInt();

            // C# requires case labels to be distinct compile-time constants, so the
            // METHOD.RequestID_* values are constants and no two are equal; any other int goes to
            // default.
            switch (id)
            {
                // Every case calls only its own helper and returns straight away, so no case
                // reaches another.
                case METHOD.RequestID_GetUserDetail:
                    __parseGetUserDetail(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetAllRank:
                    __parseGetAllRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetSelfRank:
                    __parseGetSelfRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetRank:
                    __parseGetRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetUserRank:
                    __parseGetUserRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildRankAll:
                    __parseGetGuildRankAll(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildRankByRank:
                    __parseGetGuildRankByRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuildRankByGuild:
                    __parseGetGuildRankByGuild(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankLevel:
                    __parseGetHeroRankLevel(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankForce:
                    __parseGetHeroRankForce(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankBrains:
                    __parseGetHeroRankBrains(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankInterior:
                    __parseGetHeroRankInterior(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankLevelByRank:
                    __parseGetHeroRankLevelByRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankLevelByName:
                    __parseGetHeroRankLevelByName(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankForceByRank:
                    __parseGetHeroRankForceByRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankForceByName:
                    __parseGetHeroRankForceByName(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankBrainsByRank:
                    __parseGetHeroRankBrainsByRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankBrainsByName:
                    __parseGetHeroRankBrainsByName(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankInteriorByRank:
                    __parseGetHeroRankInteriorByRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankInteriorByName:
                    __parseGetHeroRankInteriorByName(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankGenGuByRank:
                    __parseGetHeroRankGenGuByRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankGenGuByName:
                    __parseGetHeroRankGenGuByName(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetCityRank:
                    __parseGetCityRank(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetCityRankByRank:
                    __parseGetCityRankByRank(receiver, os, sessionID);
                    return true;
                // The request ids are matched by constant, so the order of cases has no effect on
                // which helper is chosen.
                case METHOD.RequestID_GetCityRankByName:
                    __parseGetCityRankByName(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHeroRankLevelByNamePage:
                    __parseGetHeroRankLevelByNamePage(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetTradeConfig:
                    __parseGetTradeConfig(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_SelfTradeList:
                    __parseSelfTradeList(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_TradeList:
                    __parseTradeList(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_Trade:
                    __parseTrade(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_CancelTrade:
                    __parseCancelTrade(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_Deal:
                    __parseDeal(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_DirectBuy:
                    __parseDirectBuy(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_DirectSell:
                    __parseDirectSell(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetFreeQueue:
                    __parseGetFreeQueue(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_UseItem:
                    __parseUseItem(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_FriendList:
                    __parseFriendList(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_BlackList:
                    __parseBlackList(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_AddFriend:
                    __parseAddFriend(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_AddBlack:
                    __parseAddBlack(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_RemoveFriend:
                    __parseRemoveFriend(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_RemoveBlack:
                    __parseRemoveBlack(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_ApplyFriend:
                    __parseApplyFriend(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetGuild:
                    __parseGetGuild(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_Play:
                    __parsePlay(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_CanGift:
                    __parseCanGift(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_BuyGoods:
                    __parseBuyGoods(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_TalkI:
                    __parseTalkI(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_TalkII:
                    __parseTalkII(receiver, os, sessionID);
                    return true;
                // For an unknown id nothing past the id is read and no hook or handler is called.
                // The caller learns only from the false result that no helper took the buffer.
                default:
                    return false;
            }
        }
    }
}
