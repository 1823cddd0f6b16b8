using System;
using System.Collections.Generic;
using System.Data;
using VirtualWorld;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// 聊天: world and league chat go through the chat server link (the player is registered there
    /// and joins the channel under his emperor name, the message is sent in his name, and the chat
    /// server relays it back to every member of the channel); private and GM chat name their
    /// receivers, so this server hands them over itself.
    /// </summary>
    public partial class FengShenNetwork : FengShenProtocolServer.ChatRequest.IReceiveRequest, ChatProtocolClient.ChatCallback.IReceiveCallback
    {
        /// <summary>
        /// The goods a world chat uses up while ConfigInfo.ConsumeGoodsInWorldChat is set.
        /// </summary>
        public const int WorldChatGoodsID = 9001;

        // The chat link the players online were registered on; a new link registers them again.
        private short _chatMembersSessionID = -1;

        #region 聊天服务器链接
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
        /// A relayed message goes on to this server's players: a league channel's message to the
        /// guild members online as a league chat, a world (or broadcast) channel's message to
        /// every emperor online as the chat server sent it.
        /// </summary>
        public void ChatMessage(string Name, string User, string Message, short sessionID)
        {
            if (ConfigInfo.Instance.LogChat == 1)
                SvLogger.Info("Chat : Channel = {0}, User = {1}, Message = {2}.", Name, User, Message);
            Guild guild = GetChatChannelGuild(Name);
            if (guild != null)
            {
                byte[] league = FengShenProtocolServer.ChatCallback.SendCallback.OnOneChatInLeague(User, Message);
                foreach (Member m in new List<Member>(guild.Members))
                {
                    PlayerInfo member = PlayerManager.Instance.GetPlayer(m.UserId);
                    if (member != null && member.SessionID >= 0)
                        SvSendMsg(member.SessionID, league);
                }
                return;
            }
            if (Name != StringConfig.Instance.GetString("1") && Name != ResourceManager.GetString("BroadcastChannel"))
                return;
            InStream ins = new InStream();
            ins.WriteInt(ChatProtocolClient.METHOD.CallbackID_ChatMessage);
            ins.WriteString(Name);
            ins.WriteString(User);
            ins.WriteString(Message);
            byte[] frame = ins.GetByteStream();
            foreach (PlayerInfo online in new List<PlayerInfo>(GetOnlinePlayers()))
            {
                if (online.SessionID >= 0 && online.Emperor != null)
                    SvSendMsg(online.SessionID, frame);
            }
        }

        /// <summary>
        /// A player who logs in is registered at the chat server and joins the world channel
        /// (and the broadcast channel when it has a name of its own).
        /// </summary>
        public void OnChatLogin(PlayerInfo player)
        {
            if (!SyncChatLink())
                return;
            JoinChatServer(player);
        }

        public void OnChatLogout(int userID)
        {
            short chat = GetChatServerSessionID();
            if (chat >= 0)
                SvSendMsg(chat, ChatProtocolClient.ChatRequest.SendRequest.OnUnregister(userID));
        }

        /// <summary>
        /// True while the chat link is up; after a reconnect every player online is registered
        /// again, since the chat server forgot the members of the old link.
        /// </summary>
        private bool SyncChatLink()
        {
            short chat = GetChatServerSessionID();
            if (chat < 0)
                return false;
            if (_chatMembersSessionID != chat)
            {
                _chatMembersSessionID = chat;
                foreach (PlayerInfo online in new List<PlayerInfo>(GetOnlinePlayers()))
                    JoinChatServer(online);
            }
            return true;
        }

        private IEnumerable<PlayerInfo> GetOnlinePlayers()
        {
            foreach (object player in PlayerManager.Instance.GetPlayerList().Values)
                yield return (PlayerInfo)player;
        }

        private void JoinChatServer(PlayerInfo player)
        {
            if (player.Emperor == null)
                return;
            SvSendMsg(_chatMembersSessionID, ChatProtocolClient.ChatRequest.SendRequest.OnRegister(player.UserID));
            JoinChatChannel(StringConfig.Instance.GetString("1"), player);
            string broadcast = ResourceManager.GetString("BroadcastChannel");
            if (!string.IsNullOrEmpty(broadcast) && broadcast != StringConfig.Instance.GetString("1"))
                JoinChatChannel(broadcast, player);
        }

        private void JoinChatChannel(string name, PlayerInfo player)
        {
            SvSendMsg(_chatMembersSessionID, ChatProtocolClient.ChatRequest.SendRequest.OnJoinChannel(name, player.UserID, player.Emperor.EmperorName));
        }

        /// <summary>
        /// The player is registered and joins the channel again under his current name (an
        /// emperor set up after login, a rename or a new league since he last spoke) and speaks
        /// in it.
        /// </summary>
        private void SendChatInChannel(string name, PlayerInfo player, string context)
        {
            SvSendMsg(_chatMembersSessionID, ChatProtocolClient.ChatRequest.SendRequest.OnRegister(player.UserID));
            JoinChatChannel(name, player);
            SvSendMsg(_chatMembersSessionID, ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(name, player.UserID, context));
        }

        private static string GetGuildChatChannel(Guild guild)
        {
            return "League" + guild.Id.ToString();
        }

        private Guild GetChatChannelGuild(string name)
        {
            int guildID;
            if (!name.StartsWith("League") || !int.TryParse(name.Substring("League".Length), out guildID))
                return null;
            return Singleton<GuildTable>.Instance.GetGuild(guildID);
        }

        /// <summary>
        /// The login names of the GMs (gmuser), read at each GM chat so a GM added is heard at once.
        /// </summary>
        private List<string> GetGMNames()
        {
            List<string> gmNames = new List<string>();
            DataTable dt;
            ErrInfo ei = DbAccess.Instance.LoadGMName(out dt);
            if (ei.ErrCode != 0)
            {
                SvLogger.Error("LoadGMName Fail : ErrCode = {0}, ErrMsg = {1}.", ei.ErrCode, ei.ErrMsg);
                return gmNames;
            }
            foreach (DataRow row in dt.Rows)
                gmNames.Add(HTBaseFunc.NullToStr(row["loginname"]).ToLower());
            return gmNames;
        }
        #endregion

        #region ChatRequest
        /// <summary>
        /// Checks shared by the chats a player speaks in: communication not forbidden on the
        /// server, the player not silenced, something to say. Returns null when he may speak.
        /// </summary>
        private ErrInfo CheckChat(PlayerInfo player, string context)
        {
            ErrInfo ei = new ErrInfo();
            if (ConfigInfo.Instance.ForbidCommunicate != 0)
            {
                ei.ErrCode = 1;
                ei.ErrMsg = "Communication is forbidden on this server.";
            }
            else if (player.IsForbidChat)
            {
                ei.ErrCode = 2;
                ei.ErrMsg = player.ForbidChatLeftTimeMsg;
            }
            else if (string.IsNullOrEmpty(context) || context.Trim() == "")
            {
                ei.ErrCode = 3;
                ei.ErrMsg = "Nothing to say.";
            }
            else
                return null;
            return ei;
        }

        public void OnChatInWorld(string context, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            ErrInfo ei = CheckChat(player, context);
            if (ei == null && !SyncChatLink())
            {
                ei = new ErrInfo();
                ei.ErrCode = 4;
                ei.ErrMsg = "The chat server is not connected.";
            }
            int goodsID = 0;
            int goodsNum = 0;
            if (ei == null && ConfigInfo.Instance.ConsumeGoodsInWorldChat)
            {
                goodsID = WorldChatGoodsID;
                goodsNum = 1;
                ErrInfo consume = player.AsyncConsumeBagGoods(goodsID, goodsNum, 0, "ChatInWorld", true);
                if (consume.ErrCode != 0)
                    ei = consume;
            }
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.ChatCallback.SendCallback.OnChatInWorldFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            SendChatInChannel(StringConfig.Instance.GetString("1"), player, DirtyWordsManager.Instance.FilterDirtyWord(context));
            OperateManager.Instance.AddOperate(player.UserID, "ChatInWorld", "ChatInWorld", GetTime().ToString("yyyy-MM-dd HH:mm:ss.fff"));
            SvSendMsg(sessionID, FengShenProtocolServer.ChatCallback.SendCallback.OnChatInWorldOK(goodsID, goodsNum));
        }

        public void OnChatInLeague(string context, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            ErrInfo ei = CheckChat(player, context);
            Guild guild = Singleton<GuildTable>.Instance.GetUserGuild(player.UserID);
            if (ei == null && guild == null)
            {
                ei = new ErrInfo();
                ei.ErrCode = 5;
                ei.ErrMsg = "Not in a league.";
            }
            if (ei == null && !SyncChatLink())
            {
                ei = new ErrInfo();
                ei.ErrCode = 4;
                ei.ErrMsg = "The chat server is not connected.";
            }
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.ChatCallback.SendCallback.OnChatInLeagueFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            SendChatInChannel(GetGuildChatChannel(guild), player, DirtyWordsManager.Instance.FilterDirtyWord(context));
        }

        public void OnChatInPrivate(string emperorName, string context, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            ErrInfo ei = CheckChat(player, context);
            EmperorInfo target = EmperorManager.Instance.GetEmperor(emperorName ?? "");
            PlayerInfo targetPlayer = target != null ? PlayerManager.Instance.GetPlayer(target.UserID) : null;
            if (ei == null)
            {
                ei = new ErrInfo();
                if (target == null || target.IsNPC)
                {
                    ei.ErrCode = 6;
                    ei.ErrMsg = "No emperor of that name.";
                }
                else if (target.UserID == player.UserID)
                {
                    ei.ErrCode = 7;
                    ei.ErrMsg = "Cannot talk to oneself.";
                }
                else if (targetPlayer == null || targetPlayer.SessionID < 0)
                {
                    ei.ErrCode = 8;
                    ei.ErrMsg = "The emperor is not online.";
                }
                else if (Singleton<FriendTable>.Instance.IsBlack(target.UserID, player.UserID))
                {
                    ei.ErrCode = 9;
                    ei.ErrMsg = "The emperor does not accept your messages.";
                }
                else
                    ei = null;
            }
            if (ei != null)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.ChatCallback.SendCallback.OnChatInPrivateFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            string filtered = DirtyWordsManager.Instance.FilterDirtyWord(context);
            if (ConfigInfo.Instance.LogChat == 1)
                SvLogger.Info("Chat : Private = {0}, User = {1}, Message = {2}.", target.EmperorName, player.Emperor.EmperorName, filtered);
            SvSendMsg(targetPlayer.SessionID, FengShenProtocolServer.ChatCallback.SendCallback.OnOneChatInPrivate(player.Emperor.EmperorName, filtered));
        }

        /// <summary>
        /// The GM channel: a player's message reaches the GMs online, a GM's message (under the
        /// name he gives) reaches every player online.
        /// </summary>
        public void OnChatInGM(string sendName, string context, short sessionID)
        {
            PlayerInfo player = PlayerManager.Instance.GetPlayer(sessionID);
            if (player == null || player.Emperor == null)
                return;
            List<string> gmNames = GetGMNames();
            bool isGM = gmNames.Contains(player.LoginName.ToLower());
            ErrInfo ei = new ErrInfo();
            if (string.IsNullOrEmpty(context) || context.Trim() == "")
            {
                ei.ErrCode = 3;
                ei.ErrMsg = "Nothing to say.";
            }
            else if (!isGM && player.IsForbidChat)
            {
                ei.ErrCode = 2;
                ei.ErrMsg = player.ForbidChatLeftTimeMsg;
            }
            if (ei.ErrCode != 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.ChatCallback.SendCallback.OnChatInGmFail(ei.ErrCode, ei.ErrMsg));
                return;
            }
            List<PlayerInfo> receivers = new List<PlayerInfo>();
            foreach (PlayerInfo online in GetOnlinePlayers())
            {
                if (online.SessionID >= 0 && online.UserID != player.UserID && (isGM || gmNames.Contains(online.LoginName.ToLower())))
                    receivers.Add(online);
            }
            if (!isGM && receivers.Count == 0)
            {
                SvSendMsg(sessionID, FengShenProtocolServer.ChatCallback.SendCallback.OnChatInGmFail(10, "No GM is online."));
                return;
            }
            string name = isGM && !string.IsNullOrEmpty(sendName) ? sendName : player.Emperor.EmperorName;
            string filtered = isGM ? context : DirtyWordsManager.Instance.FilterDirtyWord(context);
            if (ConfigInfo.Instance.LogChat == 1)
                SvLogger.Info("Chat : GM, User = {0}, Message = {1}.", name, filtered);
            byte[] frame = FengShenProtocolServer.ChatCallback.SendCallback.OnOneChatInGm(name, filtered);
            foreach (PlayerInfo receiver in receivers)
                SvSendMsg(receiver.SessionID, frame);
        }
        #endregion
    }
}
