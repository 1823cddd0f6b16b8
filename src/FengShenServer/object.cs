/*
 * Serializes lists in a length-prefixed form: an int count, then each element in order. Read must
 * consume the elements in the same order that Write emits them.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
	public class PtIntList : ArrayList
	{
		public static void Write(InStream ins, PtIntList v)
		{
			ins.WriteInt(v.Count);
			// Each element is unboxed as int, so a non-int entry throws InvalidCastException.
			foreach (int var in v)
			{
				ins.WriteInt(var);
			}
		}

		public static void Read(OutStream os, out PtIntList v)
		{
			v = new PtIntList();
			// A count of zero or less leaves the list empty.
			int count = os.ReadInt();
			for (int i = 0; i < count; ++i)
			{
				int var;
				var = os.ReadInt();
				v.Add(var);
			}
		}
	}

	public class PtMerchandiseList : ArrayList
	{
		public static void Write(InStream ins, PtMerchandiseList v)
		{
			ins.WriteInt(v.Count);
			foreach (PtMerchandise var in v)
			{
				PtMerchandise.Write(ins, var);
			}
		}

		/// <summary>
		/// Each element is decoded by PtMerchandise.Read, so this format must match
		/// PtMerchandise.Write.
		/// </summary>
		public static void Read(OutStream os, out PtMerchandiseList v)
		{
			v = new PtMerchandiseList();
			int count = os.ReadInt();
			for (int i = 0; i < count; ++i)
			{
				PtMerchandise var;
				PtMerchandise.Read(os, out var);
				v.Add(var);
			}
		}
	}
}
