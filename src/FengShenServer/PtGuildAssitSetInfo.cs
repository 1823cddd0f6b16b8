/*
 * Wire struct describing a candidate assisting guild: its ID, name, camp, reputation as text,
 * level, number of owned points, and a selected flag. Write and Read handle these fields in the
 * same fixed order and types: int, string, byte, string, byte, int, bool. Changing one method
 * without the other breaks decoding of this field and every later field in the stream.
 */
using VirtualWorld;

namespace FengShenServer
{
    public struct PtGuildAssitSetInfo
    {
        public int AssitGuildID;
        public string AssitGuildName;
        public byte AssitGuildCamp;
        public string AssitGuildReputation;
        public byte AssitGuildLevel;
        public int AssitGuildOwnerPointNum;
        public bool IsSeled;

        #region Serialize | Deserialize
        public static void Write(InStream ins, PtGuildAssitSetInfo v)
        {
            ins.WriteInt(v.AssitGuildID);
            ins.WriteString(v.AssitGuildName);
            ins.WriteByte(v.AssitGuildCamp);
            ins.WriteString(v.AssitGuildReputation);
            ins.WriteByte(v.AssitGuildLevel);
            ins.WriteInt(v.AssitGuildOwnerPointNum);
            ins.WriteBool(v.IsSeled);
        }

        public static void Read(OutStream os, out PtGuildAssitSetInfo v)
        {
            v = new PtGuildAssitSetInfo();
            v.AssitGuildID = os.ReadInt();
            v.AssitGuildName = os.ReadString();
            v.AssitGuildCamp = os.ReadByte();
            v.AssitGuildReputation = os.ReadString();
            v.AssitGuildLevel = os.ReadByte();
            v.AssitGuildOwnerPointNum = os.ReadInt();
            v.IsSeled = os.ReadBool();
        }
        #endregion
    }
}
