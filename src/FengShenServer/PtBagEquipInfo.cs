/*
 * Serializes bag equipment records to and from a stream. PtBagEquipList is a count-prefixed list.
 * Write sends the element count, then passes each element to PtBagEquipInfo.Write. Read gets the
 * count back and calls PtBagEquipInfo.Read that many times, appending each result. Writing goes
 * through an InStream and reading through an OutStream. Each record's fields are sent in one fixed
 * order with no tags or lengths, so the writer and the reader must agree field for field.
 * PlayerBagEquipInfo is a separate class deriving from EquipBaseInfo and adds no members of its
 * own.
 */
using System;
using VirtualWorld;
using System;
using System.Collections;
using System.Net.Sockets;
using ServerUtility;
using FengShenServer;

namespace FengShenServer
{
    /// <summary>
    /// Pt BagEquipList
    /// </summary>
    public class PtBagEquipList : ArrayList
    {
       
        /// <summary>
        /// The format is one int count followed by that many records back to back. The foreach
        /// casts every ArrayList element to PtBagEquipInfo, so the list must hold only that struct.
        /// Any other element type throws InvalidCastException partway through, after the count and
        /// the earlier records are already in the stream.
        /// </summary>
        public static void Write(InStream ins, PtBagEquipList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtBagEquipInfo item in v)
            {
                PtBagEquipInfo.Write(ins, item);
            }
        }

        /// <summary>
        /// This mirrors Write: a count of 3 reads three records in sequence and appends them in
        /// that order. A count of zero or below leaves the loop unrun and returns an empty list
        /// rather than null. v is assigned before any read, so it holds a list even if a read
        /// throws.
        /// </summary>
        public static void Read(OutStream os, out PtBagEquipList v)
        {
            v = new PtBagEquipList();
            int TheCount = os.ReadInt();
            for (int i = 0; i < TheCount; i++)
            {
                PtBagEquipInfo TempItem;
                PtBagEquipInfo.Read(os,out TempItem);
                v.Add(TempItem);
            }
        }

    }

    /// <summary>记录背包装备信息</summary>
    public class PlayerBagEquipInfo : EquipBaseInfo
    {
        /// <summary>
        /// Adds no state of its own; every equipment field comes from EquipBaseInfo.
        /// </summary>
        public PlayerBagEquipInfo()
        {

        }
    }

    /// <summary>
    /// Flat value type for one bag item on the wire: 19 ints, 6 bytes, 6 strings and 1 bool.
    /// Because it is a struct, Write works on a copy of the caller's value and Read fills a fresh
    /// instance through its out parameter.
    /// </summary>
    public struct PtBagEquipInfo
    {
        public int EquipUniqueID;
        public int GoodsID;
        /// <summary>装备部位</summary>
        public byte EquipPart;
        /// <summary>装备品质</summary>
        public byte EquipQuality;
        /// <summary>装备职业</summary>
        public byte EquipProfessionType;
        /// <summary>装备需求等级</summary>
        public byte EquipNeedLevel;
        /// <summary>装备锻造等级</summary>
        public byte ForgeLevel;
        /// <summary>装备当前耐久值</summary>
        public int Endure;
        /// <summary>装备当前最大耐久值</summary>
        public int CurrMaxEndure;
        /// <summary>装备最大耐久值</summary>
        public int EquipEndure;
        /// <summary> 装备效果说明</summary>
        public string EquipEffect;
        /// <summary>提升对象1</summary>
        public int ImproveObj1;
        /// <summary>提升数值1</summary>
        public int ImproveVal1;
        /// <summary>提升对象2</summary>
        public int ImproveObj2;
        /// <summary>提升数值2</summary>
        public int ImproveVal2;
        /// <summary>提升对象3</summary>
        public int ImproveObj3;
        /// <summary>提升数值3</summary>
        public int ImproveVal3;
        /// <summary>提升对象4</summary>
        public int ImproveObj4;
        /// <summary>提升数值4</summary>
        public int ImproveVal4;
        /// <summary>提升对象5</summary>
        public int ImproveObj5;
        /// <summary>提升数值5</summary>
        public int ImproveVal5;
        /// <summary>当前孔数</summary>
        public byte CurrHoleNum;
        /// <summary>镶嵌宝石ID1</summary>
        public int HoleGem1;
        /// <summary>镶嵌宝石效果</summary>
        public string HoleGemEffect1;
        /// <summary>镶嵌宝石ID2</summary>
        public int HoleGem2;
        /// <summary>镶嵌宝石效果</summary>
        public string HoleGemEffect2;
        /// <summary>镶嵌宝石ID3</summary>
        public int HoleGem3;
        /// <summary>镶嵌宝石效果</summary>
        public string HoleGemEffect3;
        /// <summary>装备套装ID</summary>
        public int SuitID;
        /// <summary>套装属性效果1</summary>
        public string SuitEffect1;
        /// <summary>套装属性效果2</summary>
        public string SuitEffect2;
        /// <summary>是否绑定</summary>
        public bool IsTie;

        
       
        /// <summary>
        /// This order is the protocol, and Read consumes fields in exactly this sequence. Adding,
        /// removing or reordering a field must be done the same way in both methods and on the
        /// receiving side, or every later field is read from the wrong position. All three gem
        /// slots and both suit effects are always written, whatever CurrHoleNum or SuitID hold.
        /// </summary>
        public static void Write(InStream ins, PtBagEquipInfo v)
        {
            ins.WriteInt(v.EquipUniqueID);
            ins.WriteInt(v.GoodsID);
            ins.WriteByte(v.EquipPart);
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
        /// Reads in the same order Write sends; a single field read with the wrong width shifts
        /// everything after it. The struct is created first, so v is assigned even if a read throws
        /// midway.
        /// </summary>
        public static void Read(OutStream os, out PtBagEquipInfo v)
        {
            v = new PtBagEquipInfo();
            v.EquipUniqueID = os.ReadInt();
            v.GoodsID = os.ReadInt();
            v.EquipPart = os.ReadByte();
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
