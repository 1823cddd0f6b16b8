/*
 * Keep-alive contract: OnActivePing carries only the session ID, while OnPing also carries an int
 * tick.
 */
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.FengShenRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		void OnActivePing( short sessionID);

		void OnPing( int tick, short sessionID);
    }
}
