/*
 * Serializes mail records for the wire. Each struct's Write puts its fields into an InStream and
 * its Read takes them back from an OutStream in the same order, so a field added to one must be
 * added to the other at the same position. Each list class writes its element count as an int
 * followed by the elements, and its Read builds a new list from that count.
 */
using System;
using VirtualWorld;

namespace MailProtocolServer
{
  public class MailBox : System.Collections.ArrayList
  {
    public static new void Write(InStream ins, MailBox v)
    {
      // v must not be null, because Count is read before any element is written. Elements are cast
      // to Mail in the loop, so an item of another type throws InvalidCastException.
      ins.WriteInt(System.Convert.ToInt32(v.Count));
      foreach (Mail iter in v)
      {
        Mail.Write(ins, iter);
      }
    }

    public static new void Read(OutStream os, out MailBox v)
    {
      v = new MailBox();
      // A count of zero or below yields an empty MailBox; for example, a stream starting with 2
      // reads two Mail records.
      for (int iter = os.ReadInt(), i = 0; i < iter;++i)
      {
        Mail tmp;
        Mail.Read(os, out tmp);
        v.Add(tmp);
      }
    }
    

  }


  public struct Mail
  {
    public static void Write(InStream ins, Mail v)
    {
      ins.WriteInt(v.MailId);
      ins.WriteInt(v.SenderId);
      ins.WriteString(v.Sender);
      ins.WriteString(v.Title);
      ins.WriteString(v.Time);
      // Enum values go through the METHOD helpers, and the matching Read helpers must consume the
      // same shape.
      METHOD.EnumLetterStatus_Write(ins, v.Status);
      METHOD.EnumLetterType_Write(ins, v.Type);
      ins.WriteInt(v.Fee);
      ins.WriteBool(v.HasAtt);
    }

    public static void Read(OutStream os, out Mail v)
    {
      v = new Mail();
      v.MailId = os.ReadInt();
      v.SenderId = os.ReadInt();
      v.Sender = os.ReadString();
      v.Title = os.ReadString();
      v.Time = os.ReadString();
      METHOD.EnumLetterStatus_Read(os, out v.Status);
      METHOD.EnumLetterType_Read(os, out v.Type);
      v.Fee = os.ReadInt();
      v.HasAtt = os.ReadBool();
    }

    public int MailId;
    public int SenderId;
    public string Sender;
    public string Title;
    public string Time;
    public EnumLetterStatus Status;
    public EnumLetterType Type;
    public int Fee;
    public bool HasAtt;
  }

  /// <summary>
  /// Letter repeats Mail's first eight fields in the same order, then replaces the HasAtt flag with
  /// the Content text and the full Attachments list.
  /// </summary>
  public struct Letter
  {
    public static void Write(InStream ins, Letter v)
    {
      ins.WriteInt(v.MailId);
      ins.WriteInt(v.SenderId);
      ins.WriteString(v.Sender);
      ins.WriteString(v.Title);
      ins.WriteString(v.Time);
      METHOD.EnumLetterStatus_Write(ins, v.Status);
      METHOD.EnumLetterType_Write(ins, v.Type);
      ins.WriteInt(v.Fee);
      ins.WriteString(v.Content);
      // Att must be set before writing, since Attachments.Write reads its Count.
      Attachments.Write(ins, v.Att);
    }

    public static void Read(OutStream os, out Letter v)
    {
      v = new Letter();
      v.MailId = os.ReadInt();
      v.SenderId = os.ReadInt();
      v.Sender = os.ReadString();
      v.Title = os.ReadString();
      v.Time = os.ReadString();
      METHOD.EnumLetterStatus_Read(os, out v.Status);
      METHOD.EnumLetterType_Read(os, out v.Type);
      v.Fee = os.ReadInt();
      v.Content = os.ReadString();
      Attachments.Read(os, out v.Att);
    }

    public int MailId;
    public int SenderId;
    public string Sender;
    public string Title;
    public string Time;
    public EnumLetterStatus Status;
    public EnumLetterType Type;
    public int Fee;
    public string Content;
    public Attachments Att;
  }
  /// <summary>
  /// An Attachment is written as id, name, description and count, in that order.
  /// </summary>
  public struct Attachment
  {
    public static void Write(InStream ins, Attachment v)
    {
      ins.WriteInt(v.ItemId);
      ins.WriteString(v.ItemName);
      ins.WriteString(v.ItemDesc);
      ins.WriteInt(v.ItemCount);
    }

    public static void Read(OutStream os, out Attachment v)
    {
      v = new Attachment();
      v.ItemId = os.ReadInt();
      v.ItemName = os.ReadString();
      v.ItemDesc = os.ReadString();
      v.ItemCount = os.ReadInt();
    }
    public int ItemId;
    public string ItemName;
    public string ItemDesc;
    public int ItemCount;
  }
  public class Attachments : System.Collections.ArrayList
  {
    public static new void Write(InStream ins, Attachments v)
    {
      ins.WriteInt(System.Convert.ToInt32(v.Count));
      foreach (Attachment iter in v)
      {
        Attachment.Write(ins, iter);
      }
    }

    /// <summary>
    /// Each element is read into a fresh Attachment and boxed into the list.
    /// </summary>
    public static new void Read(OutStream os, out Attachments v)
    {
      v = new Attachments();
      for (int iter = os.ReadInt(), i = 0; i < iter; ++i)
      {
        Attachment tmp;
        Attachment.Read(os, out tmp);
        v.Add(tmp);
      }
    }
  }
  
  public class MailIDList : System.Collections.ArrayList
  {
    public static new void Write(InStream ins, MailIDList v)
    {
      ins.WriteInt(System.Convert.ToInt32(v.Count));
      // Each element is unboxed as int, so only ints may be added to a MailIDList before writing.
      foreach (int iter in v)
      {
        ins.WriteInt(iter);
      }
    }

    public static new void Read(OutStream os, out MailIDList v)
    {
        
      v = new MailIDList();
      for (int iter = os.ReadInt(), i = 0; i < iter; ++i)
      {
        int tmp = os.ReadInt();
        v.Add(tmp);
      }
    }
  }

  /// <summary>
  /// The upload list uses the same count-then-elements layout, with each element written by
  /// UploadAttachment.Write.
  /// </summary>
  public class UploadAttachments : System.Collections.ArrayList
  {
      public static new void Write(InStream ins, UploadAttachments v)
      {
          ins.WriteInt(System.Convert.ToInt32(v.Count));
          foreach (UploadAttachment iter in v)
          {
              UploadAttachment.Write(ins, iter);
          }
      }

      public static new void Read(OutStream os, out UploadAttachments v)
      {
          v = new UploadAttachments();
          for (int iter = os.ReadInt(), i = 0; i < iter; ++i)
          {
              UploadAttachment tmp;
              UploadAttachment.Read(os, out tmp);
              v.Add(tmp);
          }
      }
  }
}
