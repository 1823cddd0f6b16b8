/*
 * Wire struct for one general's setup in a guild order: order ID, general name, magic use, soldier
 * ID and the number taken. Write and Read use the same order, with one string among four ints, and
 * must stay in step.
 */
using VirtualWorld;

namespace FengShenServer
{
    public struct PtGuildGeneralSetInfo
    {
        public int OrderID;
        public string GeneralName;
        public int MagicUse;
        public int SoldierID;
        public int TakeNum;

        #region Serialize | Deserialize
        public static void Write(InStream ins, PtGuildGeneralSetInfo v)
        {
            ins.WriteInt(v.OrderID);
            ins.WriteString(v.GeneralName);
            ins.WriteInt(v.MagicUse);
            ins.WriteInt(v.SoldierID);
            ins.WriteInt(v.TakeNum);
        }

        public static void Read(OutStream os, out PtGuildGeneralSetInfo v)
        {
            v = new PtGuildGeneralSetInfo();
            v.OrderID = os.ReadInt();
            v.GeneralName = os.ReadString();
            v.MagicUse = os.ReadInt();
            v.SoldierID = os.ReadInt();
            v.TakeNum = os.ReadInt();
        }
        #endregion
    }
}
