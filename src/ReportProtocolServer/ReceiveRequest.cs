/*
 * Decodes report requests from a byte buffer and routes each one to a handler on an
 * IReceiveRequest receiver. Parse reads the leading int request ID and chooses a __parse method,
 * which reads that request's arguments in a fixed order. That method then calls BeforeCall with
 * the handler's MethodInfo, found by name on the receiver's runtime type. Only when BeforeCall
 * returns a non-null result does it call the handler and then AfterCall with that same object.
 */
using System.Reflection;
using VirtualWorld;
namespace ReportProtocolServer
{
	namespace ReportRequest 
	{
		public sealed class ReceiveRequest
		{
			/// <summary>
			/// Reads only the report type and no user ID, unlike GetReports, so the handler has
			/// just the report type and the session ID.
			/// </summary>
			public static void __parseGetUnreadReports( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				int reportType = os.ReadInt();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnGetUnreadReports"), new object[] {reportType});
				if(extObj != null)
				{
					receiver.OnGetUnreadReports(reportType,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnGetUnreadReports"), new object[] {reportType});
				}
			}
			public static void __parseGetReports( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userID = os.ReadString();
				int reportType = os.ReadInt();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnGetReports"), new object[] {userID,reportType});
				if(extObj != null)
				{
					receiver.OnGetReports(userID,reportType,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnGetReports"), new object[] {userID,reportType});
				}
			}
			/// <summary>
			/// Reads a ReportIDList through its static Read and passes that single list object in
			/// the arguments array given to both BeforeCall and AfterCall.
			/// </summary>
			public static void __parseRemoveReports( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				ReportIDList indexList;ReportIDList.Read(os, out indexList);
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnRemoveReports"), new object[] {indexList});
				if(extObj != null)
				{
					receiver.OnRemoveReports(indexList,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnRemoveReports"), new object[] {indexList});
				}
			}
			public static void __parseReadReport( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				int index = os.ReadInt();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnReadReport"), new object[] {index});
				if(extObj != null)
				{
					receiver.OnReadReport(index,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnReadReport"), new object[] {index});
				}
			}
			/// <summary>
			/// A null result from BeforeCall skips both the handler and AfterCall, so the request
			/// has no effect.
			/// </summary>
			public static void __parseClear( IReceiveRequest receiver, OutStream os, short sessionID )
			{
				string userID = os.ReadString();
				object extObj = receiver.BeforeCall( sessionID, receiver.GetType().GetMethod("OnClear"), new object[] {userID});
				if(extObj != null)
				{
					receiver.OnClear(userID,sessionID);
					receiver.AfterCall( sessionID, extObj, receiver.GetType().GetMethod("OnClear"), new object[] {userID});
				}
			}
			/// <summary>
			/// Returns true for any of the five known IDs once dispatched, even if BeforeCall
			/// blocked the handler, and returns false otherwise after reading only the ID.
			/// </summary>
			public static bool Parse( IReceiveRequest receiver, byte[] stream,short sessionID)
			{
				OutStream os 	= new OutStream(stream);
				int rid 		= 0;

				rid = os.ReadInt();
				switch (rid)
				{
					case METHOD.RequestID_Clear:
						__parseClear(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_ReadReport:
						__parseReadReport(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GetUnreadReports:
						__parseGetUnreadReports(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_RemoveReports:
						__parseRemoveReports(receiver, os,sessionID);
						return true;
					case METHOD.RequestID_GetReports:
						__parseGetReports(receiver, os,sessionID);
						return true;
					default:
						return false;
				}
			}
		}
	}
}
