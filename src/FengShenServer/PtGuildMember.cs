/*
 * Wire struct for one guild member as shown to a client: user ID, name, level, rank, title,
 * reputation text, lands, and a record time kept as a string. Write and Read must keep the same
 * field order and widths. Level is sent as a single byte, so levels above 255 cannot be
 * represented.
 */
using VirtualWorld;

namespace FengShenServer
{
    public struct PtGuildMember
    {
        public int UserId;
        public string Name;
        public byte Level;
        public int Rank;
        public string Title;
        public string Reputation;
        public int Lands;
        public string RecordTime;

        #region Serialize | Deserialize
        public static void Write(InStream ins, PtGuildMember v)
        {
            ins.WriteInt(v.UserId);
            ins.WriteString(v.Name);
            ins.WriteByte(v.Level);
            ins.WriteInt(v.Rank);
            ins.WriteString(v.Title);
            ins.WriteString(v.Reputation);
            ins.WriteInt(v.Lands);
            ins.WriteString(v.RecordTime);
        }

        public static void Read(OutStream os, out PtGuildMember v)
        {
            v = new PtGuildMember();
            v.UserId = os.ReadInt();
            v.Name = os.ReadString();
            v.Level = os.ReadByte();
            v.Rank = os.ReadInt();
            v.Title = os.ReadString();
            v.Reputation = os.ReadString();
            v.Lands = os.ReadInt();
            v.RecordTime = os.ReadString();
        }
        #endregion
    }
}
