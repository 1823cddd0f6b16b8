/*
 * Builds outgoing chat reply packets as byte arrays. Each static method creates its own InStream,
 * writes a distinct int constant first, then its arguments in parameter order, and returns the
 * bytes from GetByteStream. The methods share no state, so any handler can call them in any order.
 * The reader must decode fields in exactly the written order. Failure replies carry an int error
 * code followed by a message string, and the single-chat replies carry two strings: a sender name,
 * then the text.
 */
using System.Net.Sockets;
using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.ChatCallback
{
	/// <summary>
	/// 聊天回调,由服务器实现
	/// </summary>
    public class SendCallback
    {
        /// <summary>
        /// Three ints go out after the constant: the constant, cimeliaID, then cimeliaConsumeNum.
        /// </summary>
        static public byte[] OnChatInWorldOK(
			int         cimeliaID,
			int         cimeliaConsumeNum)
		{
			InStream stm = new InStream();
			stm.WriteInt(689637671);
            stm.WriteInt( cimeliaID );
            stm.WriteInt( cimeliaConsumeNum );
			return stm.GetByteStream();
		}

		static public byte[] OnChatInWorldFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(883281424);
			stm.WriteInt( errCode );
			stm.WriteString( errMsg );
			return stm.GetByteStream();
		}


		static public byte[] OnChatInLeagueFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(-339316368);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}


		static public byte[] OnOneChatInLeague(
			string      emperorName,
			string      context)
		{
			InStream stm = new InStream();
			stm.WriteInt(-1667976393);
            stm.WriteString( emperorName );
            stm.WriteString( context );
			return stm.GetByteStream();
		}


		static public byte[] OnChatInPrivateFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(134284056);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		static public byte[] OnOneChatInPrivate(
			string      emperorName,
			string      context)
		{
			InStream stm = new InStream();
			stm.WriteInt(-457197519);
            stm.WriteString( emperorName );
            stm.WriteString( context );
			return stm.GetByteStream();
		}

        static public byte[] OnChatInGmFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(-28398693);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		/// <summary>
		/// Same layout as the league and private single-chat replies: two strings, with the sender
		/// name first.
		/// </summary>
		static public byte[] OnOneChatInGm(
			string      sendName,
			string      context)
		{
			InStream stm = new InStream();
			stm.WriteInt(-867737950);
            stm.WriteString( sendName );
            stm.WriteString( context );
			return stm.GetByteStream();
		}

		/// <summary>
		/// The list is written through PtStringList.Write right after the constant, so that method
		/// decides how the list's length and items are laid out.
		/// </summary>
		static public byte[] OnSendBulletin(
			PtStringList      bulletinList)
		{
			InStream stm = new InStream();
			stm.WriteInt(-989917223);
            PtStringList.Write( stm, bulletinList );
			return stm.GetByteStream();
		}


		
	}

}
