/*
 * Sends a list of ints as a count followed by each value, and Read rebuilds it using that count.
 * Write's foreach unboxes each element as int, so any non-int element makes the cast fail.
 */
namespace FengShenServer
{
	using System;

	/// <summary>
	/// 兵书列表
	/// </summary>

	public class PtSealedBookList : System.Collections.ArrayList
	{
		public static void Write(VirtualWorld.InStream ins,PtSealedBookList v)
		{
			ins.WriteInt(v.Count);
			foreach (int t in v)
			{
				ins.WriteInt(t);
			}
		}
		public static void Read(VirtualWorld.OutStream os,out PtSealedBookList v)
		{
			v=new PtSealedBookList();
			int size = os.ReadInt();
			for (int i = 0; i < size; i++)
			{
				int t = os.ReadInt();
				v.Add(t);
			}
		}
	}

}
