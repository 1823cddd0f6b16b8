/*
 * Attachment item id and count, written to an InStream as two ints in that order and read back
 * from an OutStream in the same order.
 */
using System;

namespace MailProtocolServer
{
    public struct UploadAttachment
    {
        public System.Int32 ItemId;
        public System.Int32 ItemCount;

        public static void Write(VirtualWorld.InStream ins, UploadAttachment v)
        {
            ins.WriteInt(v.ItemId);
            ins.WriteInt(v.ItemCount);
        }

        public static void Read(VirtualWorld.OutStream os, out UploadAttachment v)
        {
            // Starting from default gives v a value before its fields are set one by one.
            v = default(UploadAttachment);
            v.ItemId = os.ReadInt();
            v.ItemCount = os.ReadInt();
        }
    }//UploadAttachment
}
