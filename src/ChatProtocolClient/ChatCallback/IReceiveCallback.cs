/*
 * Client callbacks for chat: an int result for joining a named channel, and a user's message under
 * a name, each with the session ID.
 */
using System.Diagnostics.CodeAnalysis;

namespace ChatProtocolClient.ChatCallback
{
	[SuppressMessage("Microsoft.Design", "CA1020")]
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
    public interface IReceiveCallback
    {

		void JoinChannelResult( string Name, int Result, short sessionID);

		void ChatMessage( string Name, string User, string Message, short sessionID);

    }
}
