/*
 * Holds the numeric message ids of the chat protocol and decodes incoming chat callbacks.
 * ReceiveCallback.Parse reads a leading int id from the byte payload and picks the matching parse
 * method. That method reads the remaining fields in a fixed order and hands them, with the
 * unchanged session id, to an IReceiveCallback implementation.
 */
using System.Web;
using ServerUtility;
using VirtualWorld;
using FengShenServer;

namespace ChatProtocolClient
{
	#region METHOD
	public class METHOD
	{
		public const int ReturnID_UnkownMethod = 2008059688;
		public const int RequestID_Unregister = 1294534781;
		public const int ReturnID_InvalidParameter = -1310754785;
		public const int CallbackID_JoinChannelResult = -919817461;
		public const int RequestID_JoinChannel = -889301558;
		public const int RequestID_Register = 1305734605;
		public const int ReturnID_ReturnValue = -1050137448;
		public const int ReturnID_AppException = 1926371055;
		public const int RequestID_LeaveChannel = 1701918174;
		public const int ReturnID_SysException = -832147179;
		public const int CallbackID_ChatMessage = -766932369;
		public const int RequestID_SendChat = -1838378207;
	}
	#endregion
}
namespace ChatProtocolClient.ChatCallback
{
	#region
	/// <summary>
	/// ICallback模块
	/// </summary>
	public sealed class ReceiveCallback
	{
		public static void __parseJoinChannelResult( IReceiveCallback callbacker, OutStream os, short sessionID )
		{
			// Fields are read as channel name, then result code; the sender must write them in
			// that same order.
			string channelName = os.ReadString();
			int resultType = os.ReadInt();
			callbacker.JoinChannelResult( channelName, resultType, sessionID );
		}

		public static void __parseChatMessage( IReceiveCallback callbacker, OutStream os, short sessionID )
		{
			string channelName = os.ReadString();
			string name = os.ReadString();
			string content = os.ReadString();
			callbacker.ChatMessage( channelName, name, content, sessionID );
		}

		/// <summary>
		/// Returns true only when the id is one of the two callback ids; any other id, including
		/// the request and return ids, yields false and calls nothing.
		/// </summary>
		public static bool Parse( IReceiveCallback callbacker, byte[] stream, short sessionID )
		{
			OutStream os = new OutStream(stream);
			int messageID = 0;
			messageID = os.ReadInt();
			switch (messageID)
			{
				case METHOD.CallbackID_JoinChannelResult:
					__parseJoinChannelResult(callbacker, os, sessionID);
					return true;
				case METHOD.CallbackID_ChatMessage:
					__parseChatMessage(callbacker, os, sessionID);
					return true;
			}
			return false;
		}
	}
	#endregion
}
