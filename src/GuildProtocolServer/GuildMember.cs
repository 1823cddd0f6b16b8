/*
 * Wire record for a guild member in the guild protocol: ID, name, guild level, rank, title,
 * reputation, lands and record time. Read must consume the fields in the order Write sends them.
 */
using VirtualWorld;

namespace GuildProtocolServer
{
    public struct GuildMember
    {
        public int UserId;
        public string Name;
        public GuildLevel Level;
        public int Rank;
        public string Title;
        public string Reputation;
        public int Lands;
        public string RecordTime;

        public static void Write(VirtualWorld.InStream ins, GuildMember v)
        {
            ins.WriteInt(v.UserId);
            ins.WriteString(v.Name);
            // The level enum is encoded by the METHOD helper rather than written as a raw int
            // here.
            METHOD.GuildLevel_Write(ins, v.Level);
            ins.WriteInt(v.Rank);
            ins.WriteString(v.Title);
            ins.WriteString(v.Reputation);
            ins.WriteInt(v.Lands);
            ins.WriteString(v.RecordTime);
        }

        public static void Read(VirtualWorld.OutStream os, out GuildMember v)
        {
            // Starts from a fresh struct, and every field is then assigned in Write's order. A
            // mismatch shifts every later field.
            v = new GuildMember();
            v.UserId = os.ReadInt();
            v.Name = os.ReadString();
            METHOD.GuildLevel_Read(os, out v.Level);
            v.Rank = os.ReadInt();
            v.Title = os.ReadString();
            v.Reputation = os.ReadString();
            v.Lands = os.ReadInt();
            v.RecordTime = os.ReadString();
        }
    }
}
