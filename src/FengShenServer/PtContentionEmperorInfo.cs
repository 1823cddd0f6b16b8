/*
 * Writes one emperor record to a stream and reads it back, field by field in a fixed order: user
 * ID, name, guild ID, add percent, then reputation as a long.
 */
using VirtualWorld;

namespace FengShenServer
{
	public struct PtContentionEmperorInfo
	{
        public int UserID;
        public string EmperorName;
        public int GuildId;
        public int AddPercent;
		public long AddReputation;

		public static void Write(InStream ins, PtContentionEmperorInfo v)
		{
            ins.WriteInt(v.UserID);
            ins.WriteString(v.EmperorName);
            ins.WriteInt(v.GuildId);
            ins.WriteInt(v.AddPercent);
			ins.WriteLong(v.AddReputation);
		}
		
		/// <summary>
		/// Read must consume fields in exactly the order Write emits them, or every later field is
		/// misread.
		/// </summary>
		public static void Read(OutStream os, out PtContentionEmperorInfo v)
		{
            v = new PtContentionEmperorInfo();   
               
            v.UserID = os.ReadInt();
            v.EmperorName = os.ReadString();
            v.GuildId = os.ReadInt();
            v.AddPercent = os.ReadInt();
			v.AddReputation = os.ReadLong();
		}
	}
}
