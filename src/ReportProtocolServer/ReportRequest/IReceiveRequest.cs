/*
 * Declares the report request contract: listing, reading, removing and clearing reports, each
 * ending with the caller's session ID.
 */
namespace ReportProtocolServer.ReportRequest {


	public interface IReceiveRequest {
		object BeforeCall(short sessionID, System.Reflection.MethodInfo method, params object[] arguments);
		void AfterCall(short sessionID, object state, System.Reflection.MethodInfo method, params object[] arguments);
		void OnGetUnreadReports(System.Int32 Page,short sessionID);
		void OnGetReports(System.String Category,System.Int32 Page,short sessionID);
		/// <summary>
		/// Takes a batch as ReportIDList, unlike OnReadReport's single Int32.
		/// </summary>
		void OnRemoveReports(ReportProtocolServer.ReportIDList Reports,short sessionID);
		void OnReadReport(System.Int32 ReportID,short sessionID);
		void OnClear(System.String Category,short sessionID);
	}

}
