/*
 * Moves one of the player's own tower generals, with its full stat block, across the VirtualWorld
 * streams. Write emits the scalar fields, then hands the equipment and sealed-book lists to
 * PtGeneralEquipList and PtSealedBookList, then writes EffectLeaveTimes. Read walks the same path
 * and fills the nested lists through out arguments on the struct's own fields. The sequence is
 * positional, so Write and Read must be kept in step, and the nested lists sit in the middle of
 * the record rather than at its end.
 */
using VirtualWorld;

namespace FengShenServer
{
    /// <summary>
    /// One of the player's own generals in the tower, with its equipment and sealed books.
    /// </summary>
    public struct PtPVPGeneralInfo
    {
        public string Name;
        public string ShowName;
        public byte GeneralType;
        public byte ProfessionType;
        public byte Gender;
        public int Icon;
        public int Level;
        public int GenGu;
        public int Strength;
        public int Energy;
        public int Att;
        public int MagicAtt;
        public int Def;
        public int MagicDef;
        public int Interior;
        public int Force;
        public int Brains;
        public int TransformWorkTimes;
        public string FavorName;
        public int PVPCredit;
        public int PVPFightTimes;
        public int PVPWinTimes;
        public int PVPCreditOrder;
        /// <summary>
        /// Unlike the enemy record, this one carries nested lists; their encoding belongs to their
        /// own types.
        /// </summary>
        public PtGeneralEquipList EquipList;
        public PtSealedBookList SealedBookList;
        public int EffectLeaveTimes;

        public static void Write(InStream ins, PtPVPGeneralInfo v)
        {
            ins.WriteString(v.Name);
            ins.WriteString(v.ShowName);
            ins.WriteByte(v.GeneralType);
            ins.WriteByte(v.ProfessionType);
            ins.WriteByte(v.Gender);
            ins.WriteInt(v.Icon);
            ins.WriteInt(v.Level);
            ins.WriteInt(v.GenGu);
            ins.WriteInt(v.Strength);
            ins.WriteInt(v.Energy);
            ins.WriteInt(v.Att);
            ins.WriteInt(v.MagicAtt);
            ins.WriteInt(v.Def);
            ins.WriteInt(v.MagicDef);
            ins.WriteInt(v.Interior);
            ins.WriteInt(v.Force);
            ins.WriteInt(v.Brains);
            ins.WriteInt(v.TransformWorkTimes);
            ins.WriteString(v.FavorName);
            ins.WriteInt(v.PVPCredit);
            ins.WriteInt(v.PVPFightTimes);
            ins.WriteInt(v.PVPWinTimes);
            // PVPCreditOrder follows the fight and win counts here, the reverse of
            // PtPVPEnemyGeneralInfo's order.
            ins.WriteInt(v.PVPCreditOrder);
            PtGeneralEquipList.Write(ins, v.EquipList);
            PtSealedBookList.Write(ins, v.SealedBookList);
            // Written after both nested lists, so a reader reaches it only once both lists are
            // fully consumed.
            ins.WriteInt(v.EffectLeaveTimes);
        }

        public static void Read(OutStream os, out PtPVPGeneralInfo v)
        {
            v = new PtPVPGeneralInfo();
            v.Name = os.ReadString();
            v.ShowName = os.ReadString();
            v.GeneralType = os.ReadByte();
            v.ProfessionType = os.ReadByte();
            v.Gender = os.ReadByte();
            v.Icon = os.ReadInt();
            v.Level = os.ReadInt();
            v.GenGu = os.ReadInt();
            v.Strength = os.ReadInt();
            v.Energy = os.ReadInt();
            v.Att = os.ReadInt();
            v.MagicAtt = os.ReadInt();
            v.Def = os.ReadInt();
            v.MagicDef = os.ReadInt();
            v.Interior = os.ReadInt();
            v.Force = os.ReadInt();
            v.Brains = os.ReadInt();
            v.TransformWorkTimes = os.ReadInt();
            v.FavorName = os.ReadString();
            v.PVPCredit = os.ReadInt();
            v.PVPFightTimes = os.ReadInt();
            v.PVPWinTimes = os.ReadInt();
            v.PVPCreditOrder = os.ReadInt();
            // The out argument writes straight into v's field, since v is the out struct already
            // created above.
            PtGeneralEquipList.Read(os, out v.EquipList);
            PtSealedBookList.Read(os, out v.SealedBookList);
            v.EffectLeaveTimes = os.ReadInt();
        }
    }
}
