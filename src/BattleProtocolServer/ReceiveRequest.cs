/*
 * Decodes battle requests from a byte buffer and routes each one to a matching handler on an
 * IReceiveRequest receiver. Parse reads a leading int request ID and picks one __parse method,
 * which then reads that request's arguments from the same OutStream in a fixed order. Each __parse
 * method wraps its handler in a BeforeCall and AfterCall pair. BeforeCall gets the session ID, the
 * handler's MethodInfo looked up by name on the receiver's runtime type, and the decoded
 * arguments, and its return value decides whether the handler runs. The handler also receives the
 * session ID, which the arguments array given to BeforeCall and AfterCall leaves out.
 */
using System.Reflection;
using VirtualWorld;
namespace BattleProtocolServer
{
	namespace BattleRequest 
	{
		public sealed class ReceiveRequest
		{
			/// <summary>
			/// Reads only the user ID string. The handler runs, and AfterCall follows it, only when
			/// BeforeCall returns a non-null object, so a null result drops the request with no
			/// further callbacks.
			/// </summary>
			public static void __parseEnterBattleField( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userId = os.ReadString();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnEnterBattleField"), new object[] {userId});
				if(extObj != null)
				{
					receiver.OnEnterBattleField(userId,sessionID);
					// The object returned by BeforeCall is passed back unchanged to AfterCall,
					// which pairs the two callbacks for one request.
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnEnterBattleField"), new object[] {userId});
				}
			}
			/// <summary>
			/// Reads the user ID string and then an int index, so the sender must write them in
			/// that order; writing them in the other order would misread the stream.
			/// </summary>
			public static void __parseForcingAttack( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userId = os.ReadString();
				int index = os.ReadInt();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnForcingAttack"), new object[] {userId,index});
				if(extObj != null)
				{
					receiver.OnForcingAttack(userId,index,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnForcingAttack"), new object[] {userId,index});
				}
			}
			public static void __parseChooseMagic( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userId = os.ReadString();
				int index = os.ReadInt();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnChooseMagic"), new object[] {userId,index});
				if(extObj != null)
				{
					receiver.OnChooseMagic(userId,index,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnChooseMagic"), new object[] {userId,index});
				}
			}
			public static void __parseTrunRoundOver( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userId = os.ReadString();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnTrunRoundOver"), new object[] {userId});
				if(extObj != null)
				{
					receiver.OnTrunRoundOver(userId,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnTrunRoundOver"), new object[] {userId});
				}
			}
			public static void __parseDuelEnd( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userId = os.ReadString();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnDuelEnd"), new object[] {userId});
				if(extObj != null)
				{
					receiver.OnDuelEnd(userId,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnDuelEnd"), new object[] {userId});
				}
			}
			public static void __parseLeaveBattleField( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userId = os.ReadString();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnLeaveBattleField"), new object[] {userId});
				if(extObj != null)
				{
					receiver.OnLeaveBattleField(userId,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnLeaveBattleField"), new object[] {userId});
				}
			}
			public static void __parseCancelNextAttack( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userId = os.ReadString();
				int index = os.ReadInt();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnCancelNextAttack"), new object[] {userId,index});
				if(extObj != null)
				{
					receiver.OnCancelNextAttack(userId,index,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnCancelNextAttack"), new object[] {userId,index});
				}
			}
			/// <summary>
			/// Returns true once any known request ID is dispatched, even if BeforeCall blocked the
			/// handler, and returns false for an unknown ID after reading only that ID. A new
			/// OutStream is created on each call, so reading always starts at the beginning of the
			/// given buffer.
			/// </summary>
			public static bool Parse( IReceiveRequest receiver, byte[] stream,short sessionID)
			{
				OutStream os 	= new OutStream(stream);
				int rid 		= 0;

				rid = os.ReadInt();
				switch (rid)
				{
					case METHOD.RequestID_LeaveBattleField:
						__parseLeaveBattleField(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_ChooseMagic:
						__parseChooseMagic(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_TrunRoundOver:
						__parseTrunRoundOver(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_CancelNextAttack:
						__parseCancelNextAttack(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_DuelEnd:
						__parseDuelEnd(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_EnterBattleField:
						__parseEnterBattleField(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_ForcingAttack:
						__parseForcingAttack(receiver, os,sessionID);
						return true;
					// Unknown IDs land here and leave the receiver untouched.
					default:
						return false;
				}
			}
		}
	}
}
