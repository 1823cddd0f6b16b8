/*
 * Wire record of one guild's holding of a soldier type: the guild ID and name, the soldier ID and
 * the number of soldiers.
 */
namespace FengShenServer
{
    public struct PtGuildSoldierInfo
    {
        public int GuildID;
        public string GuildName;
        public int SoldierID;
        public int Num;

        public static void Write(VirtualWorld.InStream ins, PtGuildSoldierInfo v)
		{
			ins.WriteInt(v.GuildID);
			ins.WriteString(v.GuildName);
			ins.WriteInt(v.SoldierID);
            ins.WriteInt(v.Num);
		}

        /// <summary>
        /// Reads int, string, int, int, matching Write's order exactly.
        /// </summary>
        public static void Read(VirtualWorld.OutStream os, out PtGuildSoldierInfo v)
        {
            v = new PtGuildSoldierInfo();
			v.GuildID=os.ReadInt();
            v.GuildName = os.ReadString();
            v.SoldierID = os.ReadInt();
            v.Num = os.ReadInt();
        }
	}
}
