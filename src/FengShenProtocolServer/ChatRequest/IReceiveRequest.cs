/*
 * Server-side contract for sending chat to the world, a league, a named emperor privately, or GM
 * with a sender name; each call passes the text and session ID.
 */
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.ChatRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		void OnChatInWorld( string context, short sessionID);

		void OnChatInLeague( string context, short sessionID);

		void OnChatInPrivate( string emperorName, string context, short sessionID);

		void OnChatInGM( string sendName, string context, short sessionID);
    }
}
