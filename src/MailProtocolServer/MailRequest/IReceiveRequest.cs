using System.Reflection;

namespace MailProtocolServer.MailRequest
{
    /// <summary>
    /// Mail request handlers, wrapped by BeforeCall and AfterCall just like the guild service.
    /// </summary>
    public interface IReceiveRequest
    {
        #region IEventListener 成员

        /// <summary>
        /// 在收到请求开始执行之前需要调用的
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="method"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        object BeforeCall(short sessionID, MethodInfo method, params object[] arguments);

        /// <summary>
        /// 在收到请求开始执行之后需要调用的。
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="state"></param>
        /// <param name="method"></param>
        /// <param name="arguments"></param>
        void AfterCall(short sessionID, object state, MethodInfo method, params object[] arguments);

        #endregion 
        /// <summary>
        /// 开箱子 有两种(邮件 附件格子)
        /// </summary>
        void OnOpenBox(int Page,int Size,int Type,short sessionID);
        /// <summary>
        /// Type selects which box the mail is read from, as in OnOpenBox.
        /// </summary>
        void OnReadMail(int MailId, int Type, short sessionID);
        void OnDeleteMail(MailIDList MailIds, int Type, short sessionID);
        /// <summary>
        /// Fee only applies to COD letters. UseGuild is passed through as a flag.
        /// </summary>
        void OnSendMail(string Receiver, string Title, string Content, EnumLetterType Type,int Fee, UploadAttachments Att, bool UseGuild, short sessionID);
        /// <summary>
        /// Takes the attachment of the given mail.
        /// </summary>
        void OnPick(int MailId, short sessionID);
        void OnGetRereadMail(short sessionID);
    }
}
