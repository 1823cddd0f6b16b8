/*
 * Wire form of one equipped item: identity, requirement bytes, endurance, five improvement
 * type/value pairs, three gem sockets with effect text, suit data and the tie flag. Write and Read
 * cover the fields in the same order. The reader on the other side must follow that same order and
 * the same width for each field.
 */
namespace FengShenServer
{
    public struct PtGeneralEquipInfo
    {
        public int EquipUniqueID;
        public int GoodsID;
        /// <summary>
        /// These byte fields hold only 0 to 255, so a caller filling them from wider values has to
        /// narrow those values first.
        /// </summary>
        public byte EquipPart;
        public byte EquipPos;
        public byte EquipQuality;
        public byte EquipProfessionType;
        public byte EquipNeedLevel;
        public byte ForgeLevel;
        public int Endure;
        public int CurrMaxEndure;
        public int EquipEndure;
        public string EquipEffect;
        public int ImproveObj1;
        public int ImproveVal1;
        public int ImproveObj2;
        public int ImproveVal2;
        public int ImproveObj3;
        public int ImproveVal3;
        public int ImproveObj4;
        public int ImproveVal4;
        public int ImproveObj5;
        public int ImproveVal5;
        public byte CurrHoleNum;
        public int HoleGem1;
        public string HoleGemEffect1;
        public int HoleGem2;
        public string HoleGemEffect2;
        public int HoleGem3;
        public string HoleGemEffect3;
        public int SuitID;
        public string SuitEffect1;
        public string SuitEffect2;
        public bool IsTie;
        /// <summary>
        /// Writes fields in declaration order. Bytes, ints, strings and the bool each use their own
        /// stream call, so each field's width is part of the format.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, FengShenServer.PtGeneralEquipInfo v)
        {
            ins.WriteInt(v.EquipUniqueID);
            ins.WriteInt(v.GoodsID);
            ins.WriteByte(v.EquipPart);
            ins.WriteByte(v.EquipPos);
            ins.WriteByte(v.EquipQuality);
            ins.WriteByte(v.EquipProfessionType);
            ins.WriteByte(v.EquipNeedLevel);
            ins.WriteByte(v.ForgeLevel);
            ins.WriteInt(v.Endure);
            ins.WriteInt(v.CurrMaxEndure);
            ins.WriteInt(v.EquipEndure);
            ins.WriteString(v.EquipEffect);
            ins.WriteInt(v.ImproveObj1);
            ins.WriteInt(v.ImproveVal1);
            ins.WriteInt(v.ImproveObj2);
            ins.WriteInt(v.ImproveVal2);
            ins.WriteInt(v.ImproveObj3);
            ins.WriteInt(v.ImproveVal3);
            ins.WriteInt(v.ImproveObj4);
            ins.WriteInt(v.ImproveVal4);
            ins.WriteInt(v.ImproveObj5);
            ins.WriteInt(v.ImproveVal5);
            // CurrHoleNum is written as a separate value; all three gem slots and their effect
            // strings follow whatever its value.
            ins.WriteByte(v.CurrHoleNum);
            ins.WriteInt(v.HoleGem1);
            ins.WriteString(v.HoleGemEffect1);
            ins.WriteInt(v.HoleGem2);
            ins.WriteString(v.HoleGemEffect2);
            ins.WriteInt(v.HoleGem3);
            ins.WriteString(v.HoleGemEffect3);
            ins.WriteInt(v.SuitID);
            ins.WriteString(v.SuitEffect1);
            ins.WriteString(v.SuitEffect2);
            ins.WriteBool(v.IsTie);
        }
        /// <summary>
        /// Mirrors Write exactly. Reading one field with the wrong width, or swapping two fields,
        /// shifts every field after it.
        /// </summary>
        public static void Read(VirtualWorld.OutStream os, out FengShenServer.PtGeneralEquipInfo v)
        {
            v = new PtGeneralEquipInfo();
            v.EquipUniqueID = os.ReadInt();
            v.GoodsID = os.ReadInt();
            v.EquipPart = os.ReadByte();
            v.EquipPos = os.ReadByte();
            v.EquipQuality = os.ReadByte();
            v.EquipProfessionType = os.ReadByte();
            v.EquipNeedLevel = os.ReadByte();
            v.ForgeLevel = os.ReadByte();
            v.Endure = os.ReadInt();
            v.CurrMaxEndure = os.ReadInt();
            v.EquipEndure = os.ReadInt();
            v.EquipEffect = os.ReadString();
            v.ImproveObj1 = os.ReadInt();
            v.ImproveVal1 = os.ReadInt();
            v.ImproveObj2 = os.ReadInt();
            v.ImproveVal2 = os.ReadInt();
            v.ImproveObj3 = os.ReadInt();
            v.ImproveVal3 = os.ReadInt();
            v.ImproveObj4 = os.ReadInt();
            v.ImproveVal4 = os.ReadInt();
            v.ImproveObj5 = os.ReadInt();
            v.ImproveVal5 = os.ReadInt();
            v.CurrHoleNum = os.ReadByte();
            v.HoleGem1 = os.ReadInt();
            v.HoleGemEffect1 = os.ReadString();
            v.HoleGem2 = os.ReadInt();
            v.HoleGemEffect2 = os.ReadString();
            v.HoleGem3 = os.ReadInt();
            v.HoleGemEffect3 = os.ReadString();
            v.SuitID = os.ReadInt();
            v.SuitEffect1 = os.ReadString();
            v.SuitEffect2 = os.ReadString();
            v.IsTie = os.ReadBool();
        }
    }

}
