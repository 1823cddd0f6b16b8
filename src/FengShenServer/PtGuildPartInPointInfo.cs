/*
 * Wire record for a strong point that a guild takes part in: the point, the relation mode, three
 * nested lists and the user who filled it in.
 */
namespace FengShenServer
{
    public struct PtGuildPartInPointInfo
    {
        public int PointID; 
        public EnumPointPartInRelation PartInMode;
        public PtGuildAssitSetList AssitList;
        public PtGuildGeneralList GeneralList;
        public PtGuildGoodsTakeList GoodsTakeList;
        public int FillinManID;
        public string FillinManName;

        /// <summary>
        /// All three list fields must be set before Write. A default struct leaves them null, and
        /// each nested Write reads Count from its list.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, PtGuildPartInPointInfo v)
        {
            ins.WriteInt(v.PointID);
            // The enum goes through the METHOD helper, so its encoding is defined there, not here.
            METHOD.EnumPointPartInRelation_Write(ins, v.PartInMode);
            PtGuildAssitSetList.Write(ins,v.AssitList);
            PtGuildGeneralList.Write(ins, v.GeneralList);
            PtGuildGoodsTakeList.Write(ins, v.GoodsTakeList);
            ins.WriteInt(v.FillinManID);
            ins.WriteString(v.FillinManName);
        }

        public static void Read(VirtualWorld.OutStream os, out PtGuildPartInPointInfo v)
        {
            // Each nested list reads its own leading count, so the lists must come back in the
            // same order they were written.
            v = new PtGuildPartInPointInfo();
            v.PointID = os.ReadInt();
            METHOD.EnumPointPartInRelation_Read(os, out v.PartInMode);
            PtGuildAssitSetList.Read(os, out v.AssitList);
            PtGuildGeneralList.Read(os, out v.GeneralList);
            PtGuildGoodsTakeList.Read(os, out v.GoodsTakeList);
            v.FillinManID = os.ReadInt();
            v.FillinManName = os.ReadString();
        }
    }
}
