/*
 * Serialises a guild's elohim state, which is two ints and a string followed by a buff list.
 * buffLst writes the count, then each buff through buff.Write. Read follows the same order and
 * sizes the list from the leading count, so a count of zero yields an empty list rather than null.
 */
namespace GuildProtocolServer
{
	using System;

	public struct GuildElohim
	{
		public int id;
		public int friendLev;
		public string friendValue;
		public buffLst buffInfo;
		public static void Write(VirtualWorld.InStream ins,GuildElohim v)
		{
			ins.WriteInt(v.id);
			ins.WriteInt(v.friendLev);
			ins.WriteString(v.friendValue);
			buffLst.Write(ins,v.buffInfo);
		}
		public static void Read(VirtualWorld.OutStream os,out GuildElohim v)
		{
			v=new GuildElohim();
			v.id=os.ReadInt();
			v.friendLev=os.ReadInt();
			v.friendValue=os.ReadString();
			buffLst.Read(os,out v.buffInfo);
		}
	}

	public class buffLst : System.Collections.ArrayList
	{
		public static void Write(VirtualWorld.InStream ins,buffLst v)
		{
			ins.WriteInt(v.Count);
			// Each element is unboxed as a buff, so an element of any other type makes the cast
			// fail.
			foreach (buff t in v)
			{
				buff.Write(ins,t);
			}
		}
		public static void Read(VirtualWorld.OutStream os,out buffLst v)
		{
			v=new buffLst();
			int size = os.ReadInt();
			for (int i = 0; i < size; i++)
			{
				buff t;
				buff.Read(os,out t);
				v.Add(t);
			}
		}
	}

}
