// Stand-in for the chat server, another program that the game server talks to over its chat link.
// It does what the game server's chat client sends (register/unregister users, join/leave channels,
// send chat) and answers with the two callbacks that client parses (JoinChannelResult, ChatMessage).
//
// One connection (the game server) registers many users. A channel's members are users, each
// remembered with the connection that registered it. The callbacks carry no user id, so a chat
// message goes once to every connection that has at least one member in the channel; that
// connection hands it on to its own users in the channel.
using System;
using System.Collections.Generic;
using System.IO;
using VirtualWorld;
using VirtualWorld.SocketFramework;

namespace ChatServer
{
    public class ChatService
    {
        // Message ids: the same numbers as the game server's chat client uses.
        public const int RequestID_Register = 1305734605;
        public const int RequestID_Unregister = 1294534781;
        public const int RequestID_JoinChannel = -889301558;
        public const int RequestID_LeaveChannel = 1701918174;
        public const int RequestID_SendChat = -1838378207;
        public const int CallbackID_JoinChannelResult = -919817461;
        public const int CallbackID_ChatMessage = -766932369;

        // JoinChannelResult values.
        public const int JoinResult_OK = 0;
        public const int JoinResult_NotRegistered = 1;

        private class ChatMember
        {
            public int UserId;
            public string Name;
            public short SessionID;
        }

        private readonly SocketServer _server;
        // user id -> connection that registered it
        private readonly Dictionary<int, short> _users = new Dictionary<int, short>();
        // channel name -> (user id -> member)
        private readonly Dictionary<string, Dictionary<int, ChatMember>> _channels = new Dictionary<string, Dictionary<int, ChatMember>>();

        public ChatService(SocketServer server)
        {
            _server = server;
            _server.OnConnected += OnConnected;
            _server.OnDisconnected += OnDisconnected;
            _server.OnMessage += OnMessage;
        }

        private void OnConnected(short sessionID)
        {
            Console.WriteLine("session {0} connected from {1}", sessionID, _server.GetRemoteAddress(sessionID));
        }

        private void OnDisconnected(short sessionID)
        {
            List<int> gone = new List<int>();
            foreach (KeyValuePair<int, short> user in _users)
            {
                if (user.Value == sessionID)
                    gone.Add(user.Key);
            }
            foreach (int userId in gone)
                RemoveUser(userId);
            Console.WriteLine("session {0} disconnected, {1} users unregistered", sessionID, gone.Count);
        }

        private void OnMessage(short sessionID, byte[] message)
        {
            OutStream os = new OutStream(message);
            try
            {
                int messageID = os.ReadInt();
                switch (messageID)
                {
                    case RequestID_Register:
                        Register(sessionID, os.ReadInt());
                        break;
                    case RequestID_Unregister:
                        Unregister(sessionID, os.ReadInt());
                        break;
                    case RequestID_JoinChannel:
                    {
                        string name = os.ReadString();
                        int userId = os.ReadInt();
                        string user = os.ReadString();
                        JoinChannel(sessionID, name, userId, user);
                        break;
                    }
                    case RequestID_LeaveChannel:
                        LeaveChannel(sessionID, os.ReadString());
                        break;
                    case RequestID_SendChat:
                    {
                        string name = os.ReadString();
                        int userId = os.ReadInt();
                        string msg = os.ReadString();
                        SendChat(sessionID, name, userId, msg);
                        break;
                    }
                    default:
                        Console.WriteLine("session {0}: unknown request {1}, ignored", sessionID, messageID);
                        break;
                }
            }
            catch (EndOfStreamException e)
            {
                Console.WriteLine("session {0}: truncated request, ignored: {1}", sessionID, e.Message);
            }
        }

        private void Register(short sessionID, int userId)
        {
            short owner;
            if (_users.TryGetValue(userId, out owner) && owner != sessionID)
                RemoveUser(userId);
            _users[userId] = sessionID;
        }

        private void Unregister(short sessionID, int userId)
        {
            short owner;
            if (_users.TryGetValue(userId, out owner) && owner == sessionID)
                RemoveUser(userId);
        }

        private void JoinChannel(short sessionID, string name, int userId, string user)
        {
            short owner;
            if (!_users.TryGetValue(userId, out owner) || owner != sessionID)
            {
                _server.Send(sessionID, OnJoinChannelResult(name, JoinResult_NotRegistered));
                return;
            }
            Dictionary<int, ChatMember> members;
            if (!_channels.TryGetValue(name, out members))
            {
                members = new Dictionary<int, ChatMember>();
                _channels.Add(name, members);
            }
            members[userId] = new ChatMember { UserId = userId, Name = user, SessionID = sessionID };
            _server.Send(sessionID, OnJoinChannelResult(name, JoinResult_OK));
        }

        // The request names no user: every member that this connection registered leaves the channel.
        private void LeaveChannel(short sessionID, string name)
        {
            Dictionary<int, ChatMember> members;
            if (!_channels.TryGetValue(name, out members))
                return;
            List<int> leaving = new List<int>();
            foreach (ChatMember member in members.Values)
            {
                if (member.SessionID == sessionID)
                    leaving.Add(member.UserId);
            }
            foreach (int userId in leaving)
                members.Remove(userId);
            if (members.Count == 0)
                _channels.Remove(name);
        }

        // A negative user id is the system speaking (empty sender name); a user must be a member of the channel.
        private void SendChat(short sessionID, string name, int userId, string msg)
        {
            Dictionary<int, ChatMember> members;
            if (!_channels.TryGetValue(name, out members))
                return;
            string sender = string.Empty;
            if (userId >= 0)
            {
                ChatMember member;
                if (!members.TryGetValue(userId, out member) || member.SessionID != sessionID)
                {
                    Console.WriteLine("session {0}: user {1} is not in channel {2}, chat dropped", sessionID, userId, name);
                    return;
                }
                sender = member.Name;
            }
            byte[] frame = OnChatMessage(name, sender, msg);
            HashSet<short> sent = new HashSet<short>();
            foreach (ChatMember member in members.Values)
            {
                if (sent.Add(member.SessionID))
                    _server.Send(member.SessionID, frame);
            }
        }

        private void RemoveUser(int userId)
        {
            _users.Remove(userId);
            List<string> empty = new List<string>();
            foreach (KeyValuePair<string, Dictionary<int, ChatMember>> channel in _channels)
            {
                if (channel.Value.Remove(userId) && channel.Value.Count == 0)
                    empty.Add(channel.Key);
            }
            foreach (string name in empty)
                _channels.Remove(name);
        }

        private static byte[] OnJoinChannelResult(string name, int result)
        {
            InStream ins = new InStream();
            ins.WriteInt(CallbackID_JoinChannelResult);
            ins.WriteString(name);
            ins.WriteInt(result);
            return ins.GetByteStream();
        }

        private static byte[] OnChatMessage(string name, string user, string message)
        {
            InStream ins = new InStream();
            ins.WriteInt(CallbackID_ChatMessage);
            ins.WriteString(name);
            ins.WriteString(user);
            ins.WriteString(message);
            return ins.GetByteStream();
        }
    }
}
