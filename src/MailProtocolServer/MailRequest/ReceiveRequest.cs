/*
 * Decodes one mail request and runs its handler between two receiver hooks. Parse reads a leading
 * int id and switches on METHOD.RequestID_* constants to pick a __parse method. That method reads
 * the fields, then calls BeforeCall with the handler's reflected MethodInfo and the fields. Only
 * when BeforeCall returns non-null does it call the On handler and then AfterCall, passing back
 * the same object.
 */
namespace MailProtocolServer.MailRequest {
    public sealed class ReceiveRequest {
        public static void __parseOpenBox(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int MailID = os.ReadInt();
            int GoodsPos = os.ReadInt();
            int GoodsType = os.ReadInt();
            // GetMethod looks up the name on the receiver's runtime type. The string must match
            // the handler's name, or GetMethod returns null and that null is passed to BeforeCall.
            // If the type has more than one public overload of that name, GetMethod(string)
            // throws. The argument array omits sessionID.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnOpenBox"), new object[] { MailID, GoodsPos, GoodsType });
            // A null result vetoes the request. The handler and AfterCall are both skipped, but
            // the fields have already been consumed from the stream.
            if (sk___fun == null) return;
            receiver.OnOpenBox(MailID, GoodsPos, GoodsType, sessionID);
            // AfterCall receives the object BeforeCall returned. If OnOpenBox throws, AfterCall is
            // not reached.
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnOpenBox"), new object[] { MailID, GoodsPos, GoodsType });
        }

        public static void __parseReadMail(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int MailID = os.ReadInt();
            int MailType = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnReadMail"), new object[] { MailID, MailType });
            if (sk___fun == null) return;
            receiver.OnReadMail(MailID, MailType, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnReadMail"), new object[] { MailID, MailType });
        }

        public static void __parseDeleteMail(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            MailIDList mailIDs;
            // MailIDList.Read consumes the whole ID list before mailType. The int is therefore
            // read from wherever the list leaves the stream.
            MailIDList.Read(os, out mailIDs);
            int mailType = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnDeleteMail"), new object[] { mailIDs, mailType });
            if (sk___fun == null) return;
            receiver.OnDeleteMail(mailIDs, mailType, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnDeleteMail"), new object[] { mailIDs, mailType });
        }

        public static void __parseSendMail(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            string SendPlayerName = os.ReadString();
            string ReceivePlayerName = os.ReadString();
            string Title = os.ReadString();
            EnumLetterType LetterType;
            // The enum and the attachments are read through their own helpers, in the same
            // sequence as the surrounding plain fields. Moving either read would misplace every
            // later field.
            METHOD.EnumLetterType_Read(os, out LetterType);
            int MailType = os.ReadInt();
            UploadAttachments attachments;
            UploadAttachments.Read(os, out attachments);
            bool IsWritePlayer = os.ReadBool();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnSendMail"), new object[] { SendPlayerName, ReceivePlayerName, Title, LetterType, MailType, attachments, IsWritePlayer });
            if (sk___fun == null) return;
            receiver.OnSendMail(SendPlayerName, ReceivePlayerName, Title, LetterType, MailType, attachments, IsWritePlayer, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnSendMail"), new object[] { SendPlayerName, ReceivePlayerName, Title, LetterType, MailType, attachments, IsWritePlayer });
        }

        public static void __parsePick(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int mailID = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnPick"), new object[] { mailID });
            if (sk___fun == null) return;
            receiver.OnPick(mailID, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnPick"), new object[] { mailID });
        }

        public static void __parseGetRereadMail(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // A payload-free request still goes through BeforeCall, with an empty argument array.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetRereadMail"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGetRereadMail(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetRereadMail"), new object[] {  });
        }

        /// <summary>
        /// Returns true whenever the id matches a case, even if BeforeCall vetoed the handler. It
        /// returns false only for unknown ids.
        /// </summary>
        public static bool Parse(IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);
            int id = 0;
            id = os.ReadInt();

            switch (id)
            {
                // Case labels must be compile-time constants, so each METHOD.RequestID_* is a
                // const. Two equal values would not compile.
                case METHOD.RequestID_OpenBox:
                    __parseOpenBox(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_ReadMail:
                    __parseReadMail(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_DeleteMail:
                    __parseDeleteMail(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_SendMail:
                    __parseSendMail(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_Pick:
                    __parsePick(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetRereadMail:
                    __parseGetRereadMail(receiver, os, sessionID);
                    return true;
                default:
                    return false;
            }
        }
    }
}
