/*
 * Builds byte packets for requests to the chat server. Each static method makes a fresh InStream,
 * writes a request ID from METHOD as an int, writes its arguments in a fixed order, and returns
 * the bytes. The reader on the other side must take the fields in this same order. The methods
 * share no state, so they can be called in any order and from any caller.
 */
using VirtualWorld;

namespace ChatProtocolClient.ChatRequest
{
    public class SendRequest
    {
        /// <summary>
        /// 注册聊天服务。
        /// </summary>
        /// <param name="UserId">用户编号</param>
        public static byte[] OnRegister(int UserId)
        {
            InStream ins = new VirtualWorld.InStream();
            ins.WriteInt(METHOD.RequestID_Register);
            // The user ID is the only payload after the request ID, so register and unregister
            // packets have the same layout and differ only in their ID.
            ins.WriteInt(UserId);
            return ins.GetByteStream();
        }
        
        /// <summary>
        /// 取消注册聊天服务。
        /// </summary>
        /// <param name="UserId">用户编号</param>
        public static byte[] OnUnregister(int UserId)
        {
            InStream ins = new VirtualWorld.InStream();
            ins.WriteInt(METHOD.RequestID_Unregister);
            ins.WriteInt(UserId);
            return ins.GetByteStream();
        }
        
        /// <summary>
        /// 加入聊天频道。
        /// </summary>
        /// <param name="Name">聊天频道名</param>
        /// <param name="UserId">用户编号</param>
        /// <param name="User">用户名</param>
        public static byte[] OnJoinChannel(string Name, int UserId, string User)
        {
            InStream ins = new VirtualWorld.InStream();
            ins.WriteInt(METHOD.RequestID_JoinChannel);
            // The channel name goes before the user ID and the user name, so a reader that swaps
            // these fields would misread the packet.
            ins.WriteString(Name);
            ins.WriteInt(UserId);
            ins.WriteString(User);
            return ins.GetByteStream();
        }
        
        /// <summary>
        /// 离开聊天频道。
        /// </summary>
        /// <param name="Name">聊天频道名</param>
        public static byte[] OnLeaveChannel(string Name)
        {
            InStream ins = new VirtualWorld.InStream();
            ins.WriteInt(METHOD.RequestID_LeaveChannel);
            // Only the channel name is sent, with no user ID, so the packet names no user.
            ins.WriteString(Name);
            return ins.GetByteStream();
        }
        
        /// <summary>
        /// 聊天请求。
        /// </summary>
        /// <param name="Name">聊天频道名</param>
        /// <param name="UserId">用户编号(小于0表示系统发送)</param>
        /// <param name="Msg">消息</param>
        public static byte[] OnSendChat(string Name, int UserId, string Msg)
        {
            InStream ins = new VirtualWorld.InStream();
            ins.WriteInt(METHOD.RequestID_SendChat);
            ins.WriteString(Name);
            // A negative ID marks a system message; BulletinManager passes -1 here when it
            // broadcasts bulletins.
            ins.WriteInt(UserId);
            ins.WriteString(Msg);
            return ins.GetByteStream();
        }
    }
}
