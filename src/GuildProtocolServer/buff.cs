/*
 * Describes one buff entry made of ints, strings and an availability bool, written and read in
 * declaration order. Changing the order in one method alone misaligns every later field.
 */
namespace GuildProtocolServer
{
	public struct buff
	{
		public int id;
		public string name;
		public int type;
		public string desc;
		public int reqFriendLev;
		/// <summary>
		/// The cost travels as a string, not an int, so the receiver has to parse it.
		/// </summary>
		public string contributeCost;
		public int canLastTime;
		public bool bCanGet;
		public static void Write(VirtualWorld.InStream ins,buff v)
		{
			ins.WriteInt(v.id);
			ins.WriteString(v.name);
			ins.WriteInt(v.type);
			ins.WriteString(v.desc);
			ins.WriteInt(v.reqFriendLev);
			ins.WriteString(v.contributeCost);
			ins.WriteInt(v.canLastTime);
			ins.WriteBool(v.bCanGet);
		}
		public static void Read(VirtualWorld.OutStream os,out buff v)
		{
			v=new buff();
			v.id=os.ReadInt();
			v.name=os.ReadString();
			v.type=os.ReadInt();
			v.desc=os.ReadString();
			v.reqFriendLev=os.ReadInt();
			v.contributeCost=os.ReadString();
			v.canLastTime=os.ReadInt();
			v.bCanGet=os.ReadBool();
		}
	}

}
