/*
 * Wire record of a guild's whole strong-point state: its identity, camp, reputation and level, the
 * goods it can collect, its owned, shared and joined points, its soldiers and generals, and the
 * fight start time. Every field is written and read in one fixed order.
 */
namespace FengShenServer
{
    public struct PtGuildPointInfo
    {
        public int GuildID;
        public string GuildName;
        /// <summary>
        /// Camp and level each go out as a single byte, so only values from 0 to 255 can be
        /// carried.
        /// </summary>
        public byte GuildCamp;
        public string GuildReputation;
        public byte GuildLevel;
        /// <summary>
        /// 可以领取的物资列表
        /// </summary>
        public PtGuildGoodsTakeList AvailableGoodsList;
        public PtGuildRelatePointList GuildOwnerPointList; //私有城
        public PtGuildRelatePointList GuildVotePointList; //均分城
        public PtGuildPartInPointList GuildPartInPointList; // 参战城
        public PtGuildSoldierList GuildSoldierList;
        public PtGuildGeneralList GuildGeneralList;
        /// <summary>
        /// This is sent separately from GuildGeneralList. Nothing here ties it to that list's
        /// Count, so the two can differ.
        /// </summary>
        public int GuildGeneralCount;

        public string PointFightStartTime;  //选战开始时间

        /// <summary>
        /// All six list fields must be non-null, because the nested Write for each list calls Count
        /// on it.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins, PtGuildPointInfo v)
        {
            ins.WriteInt(v.GuildID);
            ins.WriteString(v.GuildName);
            ins.WriteByte(v.GuildCamp);
            ins.WriteString(v.GuildReputation);
            ins.WriteByte(v.GuildLevel);
            PtGuildGoodsTakeList.Write(ins, v.AvailableGoodsList);
            PtGuildRelatePointList.Write(ins, v.GuildOwnerPointList);
            PtGuildRelatePointList.Write(ins, v.GuildVotePointList);
            PtGuildPartInPointList.Write(ins, v.GuildPartInPointList);
            PtGuildSoldierList.Write(ins, v.GuildSoldierList);
            PtGuildGeneralList.Write(ins, v.GuildGeneralList);
            ins.WriteInt(v.GuildGeneralCount);
            ins.WriteString(v.PointFightStartTime);
        }

        /// <summary>
        /// Reads in exactly Write's order. Each nested list begins with its own count, so a wrong
        /// count in one list shifts every later field, including GuildGeneralCount and the start
        /// time.
        /// </summary>
        public static void Read(VirtualWorld.OutStream os, out PtGuildPointInfo v)
        {
            v = new PtGuildPointInfo();
            v.GuildID = os.ReadInt();
            v.GuildName = os.ReadString();
            v.GuildCamp = os.ReadByte();
            v.GuildReputation = os.ReadString();
            v.GuildLevel = os.ReadByte();
            PtGuildGoodsTakeList.Read(os, out v.AvailableGoodsList);
            PtGuildRelatePointList.Read(os, out v.GuildOwnerPointList);
            PtGuildRelatePointList.Read(os, out v.GuildVotePointList);
            PtGuildPartInPointList.Read(os, out v.GuildPartInPointList);
            PtGuildSoldierList.Read(os, out v.GuildSoldierList);
            PtGuildGeneralList.Read(os, out v.GuildGeneralList);
            v.GuildGeneralCount=os.ReadInt();
            v.PointFightStartTime=os.ReadString();
        }
    }
}
