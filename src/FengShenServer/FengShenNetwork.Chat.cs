using System;
using FengShenServer.Game;

namespace FengShenServer
{
    public partial class FengShenNetwork : ChatProtocolClient.ChatCallback.IReceiveCallback
    {
        private void OnChatServerMessage(byte[] message)
        {
            if (!ChatProtocolClient.ChatCallback.ReceiveCallback.Parse(this, message, _chatSessionID))
                SvLogger.Warn("Unknown chat server message : Length = {0}.", message.Length);
        }

        public void JoinChannelResult(string Name, int Result, short sessionID)
        {
            if (Result != 0)
                SvLogger.Warn("JoinChannel Fail : Channel = {0}, Result = {1}.", Name, Result);
        }

        /// <summary>
        /// A message the chat server relays is logged when ConfigInfo.LogChat is set.
        /// </summary>
        public void ChatMessage(string Name, string User, string Message, short sessionID)
        {
            if (ConfigInfo.Instance.LogChat == 1)
                SvLogger.Info("Chat : Channel = {0}, User = {1}, Message = {2}.", Name, User, Message);
        }
    }
}
