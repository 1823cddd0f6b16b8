/*
 * Serializes a list of PtMapFieldInfo items as an int count followed by each item, and rebuilds
 * the list by reading that many items.
 */
using System;
using VirtualWorld;
namespace FengShenServer
{
	public class PtMapFieldList : System.Collections.ArrayList
	{
		public static void Write(InStream ins, PtMapFieldList v)
		{
			ins.WriteInt(v.Count);
			foreach (PtMapFieldInfo obj in v)
			{
				PtMapFieldInfo.Write(ins, obj);
			}
		}
		public static void Read(OutStream os, out PtMapFieldList v)
		{
			int l0;
			v =  new PtMapFieldList();
			l0 = os.ReadInt();
			// A count of zero or less leaves the list empty.
			for ( int i0 = 0;i0 < l0;i0++ )
			{
				PtMapFieldInfo v0;
				PtMapFieldInfo.Read(os, out v0);
				v.Add(v0);
			}
		}
	}
}
