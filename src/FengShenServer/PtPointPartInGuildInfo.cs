/*
 * Wire record for a guild that has joined a point fight: the guild, its relation mode, the main
 * guild it is tied to, and the time it joined, carried as a string.
 */
namespace FengShenServer
{
    public struct PtPointPartInGuildInfo
    {
        public int GuildID;
        public string GuildName;
        public EnumPointPartInRelation PartInMode;
        public int MainGuildID;
        public string MainGuildName;
        public string PartInTime;

        public static void Write(VirtualWorld.InStream ins, PtPointPartInGuildInfo v)
        {
            ins.WriteInt(v.GuildID);
            ins.WriteString(v.GuildName);
            // The relation enum is encoded by the METHOD helper rather than as a raw int here.
            METHOD.EnumPointPartInRelation_Write(ins, v.PartInMode);
            ins.WriteInt(v.MainGuildID);
            ins.WriteString(v.MainGuildName);
            ins.WriteString(v.PartInTime);
        }

        /// <summary>
        /// Reads the six fields in Write's order. The enum helper's width decides where MainGuildID
        /// starts.
        /// </summary>
        public static void Read(VirtualWorld.OutStream os, out PtPointPartInGuildInfo v)
        {
            v = new PtPointPartInGuildInfo();
            v.GuildID = os.ReadInt();
            v.GuildName = os.ReadString();
            METHOD.EnumPointPartInRelation_Read(os, out v.PartInMode);
            v.MainGuildID = os.ReadInt();
            v.MainGuildName = os.ReadString();
            v.PartInTime = os.ReadString();
        }
    }
}
