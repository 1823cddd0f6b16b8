/*
 * Wire struct for one unmet requirement of an upgrade: the named ID, the requirement type, a
 * reason byte, and the required and current amounts. The enum goes through METHOD helpers instead
 * of InStream directly, so Write and Read must use the matching pair to keep the later fields
 * aligned.
 */
using VirtualWorld;

namespace FengShenServer
{
    public struct PtUpgradeDissatisfyReasonItem
    {
        public int NamedID;
        public EnumRequireType RequireType;
        public byte Reason;
        public int RequireNum;
        public int CurrentNum;

        #region Serialize | Deserialize
        public static void Write(InStream ins, PtUpgradeDissatisfyReasonItem v)
        {
            ins.WriteInt(v.NamedID);
            METHOD.EnumRequireType_Write(ins, v.RequireType);
            ins.WriteByte(v.Reason);
            ins.WriteInt(v.RequireNum);
            ins.WriteInt(v.CurrentNum);
        }

        public static void Read(OutStream os, out PtUpgradeDissatisfyReasonItem v)
        {
            v = new PtUpgradeDissatisfyReasonItem();
            v.NamedID = os.ReadInt();
            METHOD.EnumRequireType_Read(os, out v.RequireType);
            v.Reason = os.ReadByte();
            v.RequireNum = os.ReadInt();
            v.CurrentNum = os.ReadInt();
        }
        #endregion
    }
}
