/*
 * Server-side contract with one request: map data anchored at PosX, PosY, plus the session ID.
 */
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.MapRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		void OnRequestMapData( int PosX, int PosY, short sessionID);//请求地图左下角PosX，PosY的起点坐标的地图数据
    }
}
