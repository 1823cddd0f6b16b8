/*
 * Builds outgoing server-to-client packets as byte arrays. Each static method creates a fresh
 * InStream, writes a fixed int constant that differs per method, then writes its arguments in
 * parameter order, and returns the stream's bytes. Nothing is shared between calls, so they can be
 * made in any order. A receiver has to read the fields back in exactly the same order and types
 * for the packet to decode.
 */
using FengShenServer;
using VirtualWorld;

namespace FengShenProtocolServer.FengShenCallback
{
    public class SendCallback
    {
        /// <summary>
        /// 通知活跃时间已到(SSBL_ACTIVE_TIMEOUT)
        /// </summary>
        public static byte[] OnActiveTimeOut()
        {
            InStream __os = new InStream();
            __os.WriteInt(-853893500);
            return __os.GetByteStream();
        }
        /// <summary>
        /// 通知持续关闭时间已到(SSBL_CLOSE_TIMEOUT)
        /// </summary>
        public static byte[] OnCloseTimeOut()
        {
            InStream __os = new InStream();
            __os.WriteInt(826941152);
            return __os.GetByteStream();
        }
        /// <summary>
        /// 服务器Ping(SSU_PING)
        /// </summary>
        public static byte[] OnPing(int tick)
        {
            InStream __os = new InStream();
            __os.WriteInt(1360438950);
            __os.WriteInt(tick);
            return __os.GetByteStream();
        }
        /// <summary>
        /// 全局错误信息(SSU_ERROR_MSG)
        /// </summary>
        public static byte[] OnErrorMsg(string szMsg)
        {
            InStream __os = new InStream();
            __os.WriteInt(-719422245);
            __os.WriteString(szMsg);
            return __os.GetByteStream();
        }
        /// <summary>
        /// 服务器系统信息(SSU_SYSTEM_MSG)
        /// </summary>
        public static byte[] OnSystemMsg(string smType, string szMsg)
        {
            InStream __os = new InStream();
            __os.WriteInt(1816551103);
            __os.WriteString(smType);
            __os.WriteString(szMsg);
            return __os.GetByteStream();
        }
        /// <summary>
        /// 服务器即将关闭(SSU_SHUTDOWN)
        /// </summary>
        public static byte[] OnServerShutDown(string shutdownTime, int leftSeconds)
        {
            InStream __os = new InStream();
            // shutdownTime is written as a plain string rather than a date, so its format is
            // whatever the caller passes; leftSeconds follows it as an int.
            __os.WriteInt(343198051);
            __os.WriteString(shutdownTime);
            __os.WriteInt(leftSeconds);
            return __os.GetByteStream();
        }
    }
}
