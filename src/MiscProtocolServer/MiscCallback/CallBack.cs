/*
 * Serializes server-to-client callback messages into byte arrays. Each static method first passes
 * its own MethodBase and its arguments to the optional BeforeCallback hook. It then writes its
 * callback ID from METHOD as an int, writes its arguments in parameter order through InStream, and
 * returns the bytes. Lists and structs are written through their own static Write methods, so
 * their layout is defined there. Two SendCallback classes, one for misc messages and one for
 * reports, follow this same pattern, and each has its own hook.
 */
#pragma warning disable 1591

namespace MiscProtocolServer.MiscCallback
{
    using System.Web;
    using System.Reflection;
    using VirtualWorld;

    public class SendCallback
    {
        /// <summary>
        /// Layout: the callback ID, then the UserDetail exactly as UserDetail.Write lays it out.
        /// </summary>
        public static byte[] GetUserDetailResult(UserDetail Detail)
        {
            // The hook sees the arguments before anything is written. An exception thrown by the
            // hook propagates, and no bytes are returned.
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Detail);
            InStream instream = new InStream();
            // The ID goes first so the receiver can choose the matching reader before it reads the
            // payload.
            instream.WriteInt(METHOD.CallbackID_GetUserDetailResult);
            UserDetail.Write(instream, Detail);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Paged reply: the total page count, then the current page, then the ranking list. The
        /// receiver must read the two ints in this same order.
        /// </summary>
        public static byte[] RanksResult(int Pages, int Page, RankInfoList Ranks)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Pages, Page, Ranks);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_RanksResult);
            instream.WriteInt(Pages);
            instream.WriteInt(Page);
            RankInfoList.Write(instream, Ranks);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Same paged layout as RanksResult, with a GuildRankInfoList payload under its own
        /// callback ID.
        /// </summary>
        public static byte[] GuildRanksResult(int Pages, int Page, GuildRankInfoList Ranks)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Pages, Page, Ranks);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_GuildRanksResult);
            instream.WriteInt(Pages);
            instream.WriteInt(Page);
            GuildRankInfoList.Write(instream, Ranks);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Paged hero ranking reply; it differs from the other ranking replies only in its callback
        /// ID and list type.
        /// </summary>
        public static byte[] HeroRanksResult(int Pages, int Page, HeroRankInfoList Ranks)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Pages, Page, Ranks);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_HeroRanksResult);
            instream.WriteInt(Pages);
            instream.WriteInt(Page);
            HeroRankInfoList.Write(instream, Ranks);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Paged city ranking reply, using the same Pages, Page, list order.
        /// </summary>
        public static byte[] CityRanksResult(int Pages, int Page, CityRankInfoList Ranks)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Pages, Page, Ranks);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_CityRanksResult);
            instream.WriteInt(Pages);
            instream.WriteInt(Page);
            CityRankInfoList.Write(instream, Ranks);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Layout: the callback ID, then the TradeConfig struct.
        /// </summary>
        public static byte[] TradeConfigCallback(TradeConfig Config)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Config);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_TradeConfigCallback);
            TradeConfig.Write(instream, Config);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Sends the deal list with no paging ints, unlike TradeListCallback.
        /// </summary>
        public static byte[] SelfTradeListCallback(DealItems DealList)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), DealList);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_SelfTradeListCallback);
            DealItems.Write(instream, DealList);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Paged deal list: the ID, then Pages, then Page, then the DealItems list.
        /// </summary>
        public static byte[] TradeListCallback(int Pages, int Page, DealItems DealList)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Pages, Page, DealList);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_TradeListCallback);
            instream.WriteInt(Pages);
            instream.WriteInt(Page);
            DealItems.Write(instream, DealList);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Writes only the ID and one int; this method gives no meaning to particular Result
        /// values.
        /// </summary>
        public static byte[] TradeResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_TradeResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Same one-int layout as TradeResult, under the cancel ID.
        /// </summary>
        public static byte[] CancelTradeResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_CancelTradeResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply; only the callback ID tells it apart from the other result replies.
        /// </summary>
        public static byte[] DealResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_DealResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply with its own callback ID.
        /// </summary>
        public static byte[] DirectBuyResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_DirectBuyResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply, laid out like DirectBuyResult.
        /// </summary>
        public static byte[] DirectSellResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_DirectSellResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Count is the only int in the payload.
        /// </summary>
        public static byte[] GetFreeQueueResult(int Count)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Count);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_GetFreeQueueResult);
            instream.WriteInt(Count);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply under the use-item ID.
        /// </summary>
        public static byte[] UseItemResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_UseItemResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Mixed payload, in this order: Money as an int, Reputation as a string, Gift as an int,
        /// Title as a string. Reputation is sent as text, like the reputation fields the converters
        /// build with ToString.
        /// </summary>
        public static byte[] RefreshEmperorInfo(int Money, string Reputation, int Gift, string Title)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Money, Reputation, Gift, Title);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_RefreshEmperorInfo);
            instream.WriteInt(Money);
            instream.WriteString(Reputation);
            instream.WriteInt(Gift);
            instream.WriteString(Title);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Three ints in the order CityID, SoldierID, SoldierAmount. Because all three are ints, a
        /// mismatch in order on either side would be read without any error.
        /// </summary>
        public static byte[] RefreshArmy(int CityID, int SoldierID, int SoldierAmount)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), CityID, SoldierID, SoldierAmount);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_RefreshArmy);
            instream.WriteInt(CityID);
            instream.WriteInt(SoldierID);
            instream.WriteInt(SoldierAmount);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Paged FItems list: the ID, then Pages, then Page, then the list.
        /// </summary>
        public static byte[] FBListResult(int Pages, int Page, FItems FBList)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Pages, Page, FBList);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_FBListResult);
            instream.WriteInt(Pages);
            instream.WriteInt(Page);
            FItems.Write(instream, FBList);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply.
        /// </summary>
        public static byte[] AddFriendResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_AddFriendResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply, laid out like AddFriendResult.
        /// </summary>
        public static byte[] AddBlackResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_AddBlackResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply.
        /// </summary>
        public static byte[] RemoveFriendResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_RemoveFriendResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply, laid out like RemoveFriendResult.
        /// </summary>
        public static byte[] RemoveBlackResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_RemoveBlackResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// The only payload is the Status string.
        /// </summary>
        public static byte[] Notify(string Status)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Status);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_Notify);
            instream.WriteString(Status);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Sends a whole FItems list without paging ints, unlike FBListResult.
        /// </summary>
        public static byte[] AllBlackList(FItems FBList)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), FBList);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_AllBlackList);
            FItems.Write(instream, FBList);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply.
        /// </summary>
        public static byte[] ApplyFriendResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_ApplyFriendResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Layout: the ID, then the GuildDetail struct.
        /// </summary>
        public static byte[] GetGuildResult(GuildDetail Guild)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Guild);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_GetGuildResult);
            GuildDetail.Write(instream, Guild);
            return instream.GetByteStream();
        }
        /// <summary>
        /// The Result int comes before the SlotResult struct, so the receiver reads the int first.
        /// </summary>
        public static byte[] PlayResult(int Result, SlotResult Award)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result, Award);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_PlayResult);
            instream.WriteInt(Result);
            SlotResult.Write(instream, Award);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply.
        /// </summary>
        public static byte[] CanGiftResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_CanGiftResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply.
        /// </summary>
        public static byte[] BuyGoodsResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_BuyGoodsResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Writes Result, then Name, then Message. TalkIIResult writes the same layout under
        /// another ID.
        /// </summary>
        public static byte[] TalkIResult(int Result, string Name, string Message)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result, Name, Message);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_TalkIResult);
            instream.WriteInt(Result);
            instream.WriteString(Name);
            instream.WriteString(Message);
            return instream.GetByteStream();
        }
        public static byte[] TalkIIResult(int Result, string Name, string Message)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result, Name, Message);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_TalkIIResult);
            instream.WriteInt(Result);
            instream.WriteString(Name);
            instream.WriteString(Message);
            return instream.GetByteStream();
        }

        /// <summary>
        /// The hook receives the calling method's reflection info plus that method's arguments,
        /// boxed in an object array in parameter order.
        /// </summary>
        public delegate void BeforeCallbackHandler(MethodBase method, params object[] arguments);

        /// <summary>
        /// One hook is shared by every method of this class, and null turns the hook call off.
        /// Because it is a public static field, any code can replace it.
        /// </summary>
        public static BeforeCallbackHandler BeforeCallback;
    }
}

namespace ReportProtocolServer.ReportCallback
{
    using System.Web;
    using System.Reflection;
    using VirtualWorld;


    /// <summary>
    /// Report callbacks, built the same way as the misc ones but with their own hook.
    /// </summary>
    public class SendCallback
    {
        /// <summary>
        /// Paged report list: the ID, then Pages, then Page, then the ReportList.
        /// </summary>
        public static byte[] ReportsPage(int Pages, int Page, ReportList Reports)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Pages, Page, Reports);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_ReportsPage);
            instream.WriteInt(Pages);
            instream.WriteInt(Page);
            ReportList.Write(instream, Reports);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Carries no payload; the callback ID alone is the message, and the hook is called with an
        /// empty argument array.
        /// </summary>
        public static byte[] NewReports()
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod());
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_NewReports);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply.
        /// </summary>
        public static byte[] RemoveReportsResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_RemoveReportsResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Writes the ReportID int, then the Content string.
        /// </summary>
        public static byte[] ReportContent(int ReportID, string Content)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), ReportID, Content);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_ReportContent);
            instream.WriteInt(ReportID);
            instream.WriteString(Content);
            return instream.GetByteStream();
        }
        /// <summary>
        /// Writes the ReportID, then the raw bytes as PtReportBytes.Write lays them out: a count
        /// followed by one byte per element.
        /// </summary>
        public static byte[] ReportBlobContent(int ReportID, PtReportBytes BlobContent)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), ReportID, BlobContent);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_ReportBlobContent);
            instream.WriteInt(ReportID);
            PtReportBytes.Write(instream, BlobContent);
            return instream.GetByteStream();
        }
        /// <summary>
        /// One-int reply.
        /// </summary>
        public static byte[] ClearResult(int Result)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result);
            InStream instream = new InStream();
            instream.WriteInt(METHOD.CallbackID_ClearResult);
            instream.WriteInt(Result);
            return instream.GetByteStream();
        }

        public delegate void BeforeCallbackHandler(MethodBase method, params object[] arguments);

        /// <summary>
        /// Separate from the misc hook, so setting one does not affect the other.
        /// </summary>
        public static BeforeCallbackHandler BeforeCallback;
    }
}
