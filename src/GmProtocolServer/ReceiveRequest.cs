/*
 * Decodes requests from a byte buffer and calls the matching handler on an IReceiveRequest
 * receiver. Parse reads a leading int request ID and hands the same OutStream to one __parse
 * method. That method reads the request's arguments in a fixed order and passes them, plus the
 * session ID, straight to the handler. No callback wraps the handler here, so every request that
 * is decoded reaches its handler. Several requests carry no arguments at all, and two read
 * structured lists through those lists' own Read methods.
 */
using VirtualWorld;
namespace GmProtocolServer
{
	namespace GmRequest 
	{
		public sealed class ReceiveRequest
		{
			/// <summary>
			/// Reads nothing beyond the request ID; the handler gets only the session ID.
			/// </summary>
			public static void __parseGetServerShutDownTime( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				receiver.OnGetServerShutDownTime(sessionID);
			}
			/// <summary>
			/// The shutdown time arrives as a string and is passed on without being parsed.
			/// </summary>
			public static void __parseSetServerShutDownTime( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string shutDownTime = os.ReadString();
				receiver.OnSetServerShutDownTime(shutDownTime,sessionID);
			}
			public static void __parseGetBulletinList( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				receiver.OnGetBulletinList(sessionID);
			}
			/// <summary>
			/// Reads the title, content and pushType strings, then the int period, one after
			/// another; the sender must write them in this same order, or the values shift into the
			/// wrong arguments.
			/// </summary>
			public static void __parseSendBulletin( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string title = os.ReadString();
				string content = os.ReadString();
				string pushType = os.ReadString();
				int period = os.ReadInt();
				receiver.OnSendBulletin(title,content,pushType,period,sessionID);
			}
			public static void __parseRemoveBulletin( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				int id = os.ReadInt();
				receiver.OnRemoveBulletin(id,sessionID);
			}
			/// <summary>
			/// Reads a single content string and no title, unlike SendBulletin.
			/// </summary>
			public static void __parseSendInstantBulletin( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string content = os.ReadString();
				receiver.OnSendInstantBulletin(content,sessionID);
			}
			/// <summary>
			/// Reads the user name and then an int time. No range check is done here, so zero or
			/// negative values reach the handler exactly as sent.
			/// </summary>
			public static void __parseForbidChat( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				int time = os.ReadInt();
				receiver.OnForbidChat(userName,time,sessionID);
			}
			public static void __parseCancelForbidChat( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				receiver.OnCancelForbidChat(userName,sessionID);
			}
			/// <summary>
			/// Reads the sender, recipient, title and contents strings in that order before calling
			/// the handler.
			/// </summary>
			public static void __parseGMSendMail( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string sendUser = os.ReadString();
				string recvUser = os.ReadString();
				string title = os.ReadString();
				string contents = os.ReadString();
				receiver.OnGMSendMail(sendUser,recvUser,title,contents,sessionID);
			}
			public static void __parseKickOff( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				receiver.OnKickOff(userName,sessionID);
			}
			/// <summary>
			/// Reads the login name and then gold and silver as two ints, gold first; because both
			/// are ints, swapping them on the sending side would swap the amounts without any
			/// error.
			/// </summary>
			public static void __parseOnePlayerRecharge( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string loginName = os.ReadString();
				int gold = os.ReadInt();
				int silver = os.ReadInt();
				receiver.OnOnePlayerRecharge(loginName,gold,silver,sessionID);
			}
			public static void __parseGmQueryArmy( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				receiver.OnGmQueryArmy(userName,sessionID);
			}
			/// <summary>
			/// Reads the user name and then the add flag as a bool.
			/// </summary>
			public static void __parseGmCallbackArmy( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				bool add = os.ReadBool();
				receiver.OnGmCallbackArmy(userName,add,sessionID);
			}
			/// <summary>
			/// Reads the user name and then a second name string, and passes both to the handler in
			/// that order.
			/// </summary>
			public static void __parseGmCallbackGeneral( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				string name = os.ReadString();
				receiver.OnGmCallbackGeneral(userName,name,sessionID);
			}
			public static void __parseReloadGoods( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				receiver.OnReloadGoods(sessionID);
			}
			public static void __parseReloadDirtyWords( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				receiver.OnReloadDirtyWords(sessionID);
			}
			/// <summary>
			/// Reads day as a float, so fractional day counts such as 0.5 pass through unchanged.
			/// </summary>
			public static void __parseDelOfflineReports( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				float day = os.ReadFloat();
				receiver.OnDelOfflineReports(day,sessionID);
			}
			public static void __parseDelOutTimeReports( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				float day = os.ReadFloat();
				receiver.OnDelOutTimeReports(day,sessionID);
			}
			/// <summary>
			/// PresendGoods and PresendGoods2 decode the same layout, a user name then a goods
			/// string, and differ only in which handler they call.
			/// </summary>
			public static void __parsePresendGoods( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				string goods = os.ReadString();
				receiver.OnPresendGoods(userName,goods,sessionID);
			}
			public static void __parsePresendGoods2( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				string goods = os.ReadString();
				receiver.OnPresendGoods2(userName,goods,sessionID);
			}
			public static void __parseQueryConsumeGoodsInWorldChat( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				receiver.OnQueryConsumeGoodsInWorldChat(sessionID);
			}
			/// <summary>
			/// Reads the consume flag as a bool and forwards it, while the matching query request
			/// reads nothing.
			/// </summary>
			public static void __parseSetConsumeGoodsInWorldChat( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				bool consume = os.ReadBool();
				receiver.OnSetConsumeGoodsInWorldChat(consume,sessionID);
			}
			public static void __parseGmQueryGeneral( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				receiver.OnGmQueryGeneral(userName,sessionID);
			}
			public static void __parseGmQueryEmperor( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				receiver.OnGmQueryEmperor(userName,sessionID);
			}
			public static void __parseGmUpdateQuest( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				receiver.OnGmUpdateQuest(userName,sessionID);
			}
			/// <summary>
			/// Uses the same layout as GmCallbackGeneral, a user name then a name, but is routed to
			/// a different handler.
			/// </summary>
			public static void __parseGmReleaseCaptiveGeneral( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userName = os.ReadString();
				string name = os.ReadString();
				receiver.OnGmReleaseCaptiveGeneral(userName,name,sessionID);
			}
			/// <summary>
			/// Reads a whole PtContentionEmperorList through its static Read, which fills the out
			/// variable, and passes the list on.
			/// </summary>
			public static void __parseGmUpdateUsersReputation( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				FengShenServer.PtContentionEmperorList epl;FengShenServer.PtContentionEmperorList.Read(os, out epl);
				receiver.OnGmUpdateUsersReputation(epl,sessionID);
			}
			/// <summary>
			/// Reads two lists back to back from one stream, the guild reputation list first and
			/// the overtime user list second. The second read starts where the first ended, so the
			/// order must match the sender's.
			/// </summary>
			public static void __parseGetGuildReputationList( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				FengShenServer.PtGuildReputationList grl;FengShenServer.PtGuildReputationList.Read(os, out grl);
				FengShenServer.PtOverTimeGuildUserList tgul;FengShenServer.PtOverTimeGuildUserList.Read(os, out tgul);
				receiver.OnGetGuildReputationList(grl,tgul,sessionID);
			}
			/// <summary>
			/// The order, money and time values stay strings here; only status and type are read as
			/// ints, after the three strings.
			/// </summary>
			public static void __parseRechargeMoney( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string order = os.ReadString();
				string money = os.ReadString();
				string time = os.ReadString();
				int status = os.ReadInt();
				int type = os.ReadInt();
				receiver.OnRechargeMoney(order,money,time,status,type,sessionID);
			}
			/// <summary>
			/// Reads three strings, loginName, goods and time, and then count and getBefore as
			/// ints, in that order.
			/// </summary>
			public static void __parseRechargeGift( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string loginName = os.ReadString();
				string goods = os.ReadString();
				string time = os.ReadString();
				int count = os.ReadInt();
				int getBefore = os.ReadInt();
				receiver.OnRechargeGift(loginName,goods,time,count,getBefore,sessionID);
			}
			/// <summary>
			/// Reads four strings, the sender, the receiver, the money info and the time, and then
			/// the int count.
			/// </summary>
			public static void __parsePresentGoods( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string senderName = os.ReadString();
				string receiverName = os.ReadString();
				string moneyInfo = os.ReadString();
				string time = os.ReadString();
				int count = os.ReadInt();
				receiver.OnPresentGoods(senderName,receiverName,moneyInfo,time,count,sessionID);
			}
			/// <summary>
			/// The date is kept as a string, and the int type follows it.
			/// </summary>
			public static void __parseCheckAccount( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string date = os.ReadString();
				int type = os.ReadInt();
				receiver.OnCheckAccount(date,type,sessionID);
			}
			/// <summary>
			/// Reads nothing after the ID; the handler gets the session ID alone.
			/// </summary>
			public static void __parsePingPayServer( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				receiver.OnPingPayServer(sessionID);
			}
			/// <summary>
			/// Returns true once a known request ID is dispatched, and returns false for an unknown
			/// one, having read only the ID in that case. The order of cases in the switch has no
			/// effect on matching. Exceptions from reading a short buffer or from a handler are not
			/// caught here.
			/// </summary>
			public static bool Parse( IReceiveRequest receiver, byte[] stream,short sessionID)
			{
				// Reading begins at the start of the given buffer, and the first int read is
				// always the request ID.
				OutStream os 	= new OutStream(stream);
				int rid 		= 0;

				rid = os.ReadInt();
				switch (rid)
				{
					case METHOD.RequestID_GMSendMail:
						__parseGMSendMail(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_KickOff:
						__parseKickOff(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_RechargeGift:
						__parseRechargeGift(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GmQueryGeneral:
						__parseGmQueryGeneral(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_SetConsumeGoodsInWorldChat:
						__parseSetConsumeGoodsInWorldChat(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GmCallbackArmy:
						__parseGmCallbackArmy(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_SendBulletin:
						__parseSendBulletin(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_QueryConsumeGoodsInWorldChat:
						__parseQueryConsumeGoodsInWorldChat(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_RechargeMoney:
						__parseRechargeMoney(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_SetServerShutDownTime:
						__parseSetServerShutDownTime(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GmCallbackGeneral:
						__parseGmCallbackGeneral(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_PingPayServer:
						__parsePingPayServer(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GmQueryEmperor:
						__parseGmQueryEmperor(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_CancelForbidChat:
						__parseCancelForbidChat(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_RemoveBulletin:
						__parseRemoveBulletin(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_SendInstantBulletin:
						__parseSendInstantBulletin(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_ForbidChat:
						__parseForbidChat(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GetBulletinList:
						__parseGetBulletinList(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_DelOutTimeReports:
						__parseDelOutTimeReports(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_OnePlayerRecharge:
						__parseOnePlayerRecharge(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GmQueryArmy:
						__parseGmQueryArmy(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GmUpdateQuest:
						__parseGmUpdateQuest(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_PresendGoods2:
						__parsePresendGoods2(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GetGuildReputationList:
						__parseGetGuildReputationList(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GetServerShutDownTime:
						__parseGetServerShutDownTime(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_ReloadDirtyWords:
						__parseReloadDirtyWords(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_PresentGoods:
						__parsePresentGoods(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_DelOfflineReports:
						__parseDelOfflineReports(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_CheckAccount:
						__parseCheckAccount(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_ReloadGoods:
						__parseReloadGoods(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GmReleaseCaptiveGeneral:
						__parseGmReleaseCaptiveGeneral(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_PresendGoods:
						__parsePresendGoods(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GmUpdateUsersReputation:
						__parseGmUpdateUsersReputation(receiver, os,sessionID);
						return true;
					// An unknown ID reaches no handler, and the rest of the buffer is left unread.
					default:
						return false;
				}
			}
		}
	}
}
