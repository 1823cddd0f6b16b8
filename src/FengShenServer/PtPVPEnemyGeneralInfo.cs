/*
 * Carries one enemy general of the PVP tower across the VirtualWorld streams. Write puts its
 * fields into an InStream, and Read takes them back from an OutStream in exactly the same
 * sequence. No field names or tags travel with the values, so a field added to or moved in one
 * method and not the other shifts every value after it.
 */
using VirtualWorld;

namespace FengShenServer
{
    /// <summary>
    /// A general that can be challenged in the tower.
    /// </summary>
    public struct PtPVPEnemyGeneralInfo
    {
        public int UserID;
        public string EmperorName;
        public string Name;
        public string ShowName;
        public string FavorName;
        public byte GeneralType;
        public byte ProfessionType;
        public int Level;
        public int GenGu;
        public int TransformWorkTimes;
        public int PVPCredit;
        /// <summary>
        /// Sent before PVPFightTimes and PVPWinTimes here, whereas PtPVPGeneralInfo sends
        /// PVPCreditOrder after them; each struct's Read follows its own Write.
        /// </summary>
        public int PVPCreditOrder;
        public int PVPFightTimes;
        public int PVPWinTimes;

        public static void Write(InStream ins, PtPVPEnemyGeneralInfo v)
        {
            ins.WriteInt(v.UserID);
            ins.WriteString(v.EmperorName);
            ins.WriteString(v.Name);
            ins.WriteString(v.ShowName);
            ins.WriteString(v.FavorName);
            ins.WriteByte(v.GeneralType);
            ins.WriteByte(v.ProfessionType);
            ins.WriteInt(v.Level);
            ins.WriteInt(v.GenGu);
            ins.WriteInt(v.TransformWorkTimes);
            ins.WriteInt(v.PVPCredit);
            ins.WriteInt(v.PVPCreditOrder);
            ins.WriteInt(v.PVPFightTimes);
            ins.WriteInt(v.PVPWinTimes);
        }

        public static void Read(OutStream os, out PtPVPEnemyGeneralInfo v)
        {
            // Gives v a defined value first, then each field is filled one by one in Write's
            // order.
            v = new PtPVPEnemyGeneralInfo();
            v.UserID = os.ReadInt();
            v.EmperorName = os.ReadString();
            v.Name = os.ReadString();
            v.ShowName = os.ReadString();
            v.FavorName = os.ReadString();
            v.GeneralType = os.ReadByte();
            v.ProfessionType = os.ReadByte();
            v.Level = os.ReadInt();
            v.GenGu = os.ReadInt();
            v.TransformWorkTimes = os.ReadInt();
            v.PVPCredit = os.ReadInt();
            v.PVPCreditOrder = os.ReadInt();
            v.PVPFightTimes = os.ReadInt();
            v.PVPWinTimes = os.ReadInt();
        }
    }
}
