/*
 * Wire struct answering an upgrade query for one named ID: target level, two byte fields, a time
 * cost, and the list of unmet requirements. Write and Read run the same sequence: the two ints,
 * the two bytes, then the nested PtTimeSpend and the reason list. The formats of those nested
 * types are therefore part of this struct's format.
 */
using VirtualWorld;

namespace FengShenServer
{
    public struct PtUpgradeQueryResultItem
    {
        public int NamedID;
        public int TargetLevel;
        public byte DoubleNum;
        public byte Result;
        public PtTimeSpend TimeSpend;
        public PtUpgradeDissatisfyReasonList DissatisfyReasonList;

        #region Serialize | Deserialize
        public static void Write(InStream ins, PtUpgradeQueryResultItem v)
        {
            ins.WriteInt(v.NamedID);
            ins.WriteInt(v.TargetLevel);
            ins.WriteByte(v.DoubleNum);
            ins.WriteByte(v.Result);
            PtTimeSpend.Write(ins, v.TimeSpend);
            PtUpgradeDissatisfyReasonList.Write(ins, v.DissatisfyReasonList);
        }

        public static void Read(OutStream os, out PtUpgradeQueryResultItem v)
        {
            v = new PtUpgradeQueryResultItem();
            v.NamedID = os.ReadInt();
            v.TargetLevel = os.ReadInt();
            v.DoubleNum = os.ReadByte();
            v.Result = os.ReadByte();
            PtTimeSpend.Read(os, out v.TimeSpend);
            PtUpgradeDissatisfyReasonList.Read(os, out v.DissatisfyReasonList);
        }
        #endregion
    }
}
