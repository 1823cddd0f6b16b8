/*
 * Holds the message IDs of the mail protocol, and converts the letter type and letter status enums
 * to and from fixed Int32 codes on a VirtualWorld stream. Write and Read use the same code for
 * each member, and Read throws on any other code.
 */
using System;

namespace MailProtocolServer
{
  public class METHOD
  {
    public const Int32 RequestID_GetRereadMail = 242804817;
    public const Int32 CallbackID_SendMailResult = 1127129505;
    public const Int32 RequestID_SendMail = 485009891;
    public const Int32 RequestID_ReadMail = -1739832355;
    public const Int32 ReturnID_InvalidParameter = -1310754785;
    public const Int32 CallbackID_RereadMailResult = -250573526;
    public const Int32 RequestID_OpenBox = 296662148;
    public const Int32 CallbackID_MailContent = -353226428;
    public const Int32 CallbackID_PickResult = 1297108750;
    public const Int32 ReturnID_ReturnValue = -1050137448;
    public const Int32 CallbackID_MailList = 524947108;
    public const Int32 CallbackID_MailNotify = 708157572;
    public const Int32 ReturnID_SysException = -832147179;
    public const Int32 RequestID_DeleteMail = -1599784691;
    public const Int32 ReturnID_UnkownMethod = 2008059688;
    public const Int32 ReturnID_AppException = 1926371055;
    public const Int32 RequestID_Pick = -1632758157;
    public const Int32 CallbackID_DeleteMailResult = 683810050;

  /// <summary>
  /// Normal, COD and System each map to one fixed Int32. EnumLetterType_Read must use the same
  /// numbers.
  /// </summary>
  public static void EnumLetterType_Write(VirtualWorld.InStream ins, EnumLetterType v)
  {
    switch(v)
    {
      case EnumLetterType.Normal:
        ins.WriteInt(446682791);
        break;
      case EnumLetterType.COD:
        ins.WriteInt(1843247475);
        break;
      case EnumLetterType.System:
        ins.WriteInt(-1493611341);
        break;
    }
  }

  /// <summary>
  /// The switch lists cases in a different order from Write, but the pairs match. An unlisted code
  /// falls through to the exception.
  /// </summary>
  public static void EnumLetterType_Read(VirtualWorld.OutStream os, out EnumLetterType v)
  {
    Int32 tmp = os.ReadInt();
    switch(tmp)
    {
      case 446682791:
        v = EnumLetterType.Normal;
        return;
      case -1493611341:
        v = EnumLetterType.System;
        return;
      case 1843247475:
        v = EnumLetterType.COD;
        return;
    }
    throw new Exception("unknown enumeration member!");
  }

  public static void EnumLetterStatus_Write(VirtualWorld.InStream ins, EnumLetterStatus v)
  {
    switch(v)
    {
      case EnumLetterStatus.Receive:
        ins.WriteInt(554538333);
        break;
      case EnumLetterStatus.Read:
        ins.WriteInt(431746835);
        break;
    }
  }

  /// <summary>
  /// Handles the two states, Receive and Read, and throws for any other code.
  /// </summary>
  public static void EnumLetterStatus_Read(VirtualWorld.OutStream os, out EnumLetterStatus v)
  {
    Int32 tmp = os.ReadInt();
    switch(tmp)
    {
      case 554538333:
        v = EnumLetterStatus.Receive;
        return;
      case 431746835:
        v = EnumLetterStatus.Read;
        return;
    }
    throw new Exception("unknown enumeration member!");
  }
  }
}
