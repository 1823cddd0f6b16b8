/*
 * Sends a list of emperor records as an int count followed by each record, and rebuilds it by
 * reading that count of records.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{   
	public class PtContentionEmperorList : ArrayList
	{
		public static void Write(InStream ins, PtContentionEmperorList v)
		{
			ins.WriteInt(v.Count);
			// Each element is cast to PtContentionEmperorInfo, so any other element type throws.
			foreach (PtContentionEmperorInfo element in v)
			{
				PtContentionEmperorInfo.Write(ins, element);
			}
		}
		
		public static void Read(OutStream os, out PtContentionEmperorList v)
		{
			v = new PtContentionEmperorList();
			int count = os.ReadInt();
			// A count of zero or less yields an empty list.
			for (int i = 0 ; i < count; i++)
			{
                PtContentionEmperorInfo value;
                PtContentionEmperorInfo.Read(os, out value);
				v.Add(value);
			}
		}
	}
}
