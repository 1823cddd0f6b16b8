/*
 * Lists the integer message ids of the report protocol as Request, Callback and Return constants.
 * The five ReturnID values equal those in ChatProtocolClient.METHOD, so both protocols share one
 * set of return codes.
 */
using System.Web;
using ServerUtility;
using VirtualWorld;
using FengShenServer;

namespace ReportProtocolServer
{
	#region METHOD
	public class METHOD
	{
		public const int ReturnID_UnkownMethod = 2008059688;
		/// <summary>
		/// Ids are matched as exact values, so changing one breaks matching with any peer that
		/// still sends the old number.
		/// </summary>
		public const int RequestID_GetReports = -333639066;
		public const int RequestID_Clear = 1359634785;
		public const int CallbackID_ClearResult = -23127306;
		public const int ReturnID_InvalidParameter = -1310754785;
		public const int CallbackID_ReportBlobContent = 511768978;
		public const int RequestID_ReadReport = -1050171112;
		public const int CallbackID_ReportContent = -781778868;
		public const int RequestID_GetUnreadReports = -307659197;
		public const int ReturnID_ReturnValue = -1050137448;
		public const int RequestID_RemoveReports = -249590801;
		public const int ReturnID_AppException = 1926371055;
		public const int CallbackID_ReportsPage = 1930678793;
		public const int CallbackID_NewReports = 974078478;
		public const int ReturnID_SysException = -832147179;
		public const int CallbackID_RemoveReportsResult = -578595626;
	}
	#endregion
}
