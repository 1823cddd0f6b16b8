/*
 * List of tactic values sent as an int count, then one int per item; Read rebuilds it with boxed
 * ints.
 */
using System;
using System.Collections;
using VirtualWorld;
namespace FengShenServer
{
	public class PtTacticList:ArrayList
	{
		public static void Write(VirtualWorld.InStream ins, PtTacticList v)
		{
			ins.WriteInt(v.Count);
			// Every item must be a boxed int, or the unboxing cast throws.
			foreach (int x in v)
			{
				ins.WriteInt(x);
			}
		}
		
		public static void Read(VirtualWorld.OutStream os, out PtTacticList v)
		{
			v = new PtTacticList();
			int count = os.ReadInt();
			for (int i = 0; i < count; i++)
			{
				int e = os.ReadInt();
				v.Add(e);
			}
		}
	}
}
