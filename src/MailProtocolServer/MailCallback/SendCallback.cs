/*
 * Builds the outgoing byte messages for mail replies in the same way as the guild builders. Each
 * method calls the optional BeforeCallback hook with its MethodBase and arguments, then writes a
 * METHOD callback ID and its fields into a new InStream and returns the bytes.
 */
namespace MailProtocolServer.MailCallback
{
    using System;
    using System.Reflection;
    using VirtualWorld;

    public class SendCallback
    {
        #region Function
        public static byte[] MailNotify(int Count)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Count);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_MailNotify);
            o_Ret.WriteInt(Count);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Layout is ID, Type, Page, Pages, then the MailBox; note that Page precedes Pages here,
        /// the reverse of the guild report builders.
        /// </summary>
        public static byte[] MailList(int Type, int Page, int Pages, MailBox Box)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Type, Page, Pages, Box);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_MailList);
            o_Ret.WriteInt(Type);
            o_Ret.WriteInt(Page);
            o_Ret.WriteInt(Pages);
            MailBox.Write(o_Ret, Box);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Type is written ahead of the Letter so the receiver has it before reading the letter's
        /// fields.
        /// </summary>
        public static byte[] MailContent(int Type, Letter Content)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Type, Content);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_MailContent);
            o_Ret.WriteInt(Type);
            Letter.Write(o_Ret, Content);
            return o_Ret.GetByteStream();
        }
        /// <summary>
        /// Send, delete and pick results all share the two-int layout; only the ID distinguishes
        /// them.
        /// </summary>
        public static byte[] SendMailResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_SendMailResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] DeleteMailResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_DeleteMailResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }
        public static byte[] PickResult(int Result)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), Result);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_PickResult);
            o_Ret.WriteInt(Result);
            return o_Ret.GetByteStream();
        }

        /// <summary>
        /// Same two-int layout, carrying num in place of Result.
        /// </summary>
        public static byte[] RereadMailResult(int num)
        {
            if (BeforeCallback != null) BeforeCallback(MethodBase.GetCurrentMethod(), num);
            InStream o_Ret = new InStream();
            o_Ret.WriteInt(METHOD.CallbackID_RereadMailResult);
            o_Ret.WriteInt(num);
            return o_Ret.GetByteStream();
        }

        #endregion

        #region BeforeCallback
        /// <summary>
        /// Same handler shape as the guild class, but this is a distinct delegate type.
        /// </summary>
        public delegate void BeforeCallbackHandler(MethodBase method, params object[] arguments);
        /// <summary>
        /// This hook is separate from the guild class's hook; each class must be hooked on its own.
        /// </summary>
        public static BeforeCallbackHandler BeforeCallback;
        #endregion
    }
}
