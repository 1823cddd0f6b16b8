/*
 * An ArrayList of PtGuildAssitSetInfo, sent as an int count followed by each entry through that
 * struct's own Write and Read.
 */
using System;
using System.Collections;

namespace FengShenServer
{
	public class PtGuildAssitSetList : ArrayList
	{
		public PtGuildAssitSetList() : base()
		{
		    
		}

		public static void Write(VirtualWorld.InStream ins, PtGuildAssitSetList v)
		{
			ins.WriteInt(v.Count);
			// Every element must be a PtGuildAssitSetInfo, or the foreach cast throws.
			foreach(PtGuildAssitSetInfo item in v)
			{
				PtGuildAssitSetInfo.Write(ins, item);
			}
		}

        public static void Read(VirtualWorld.OutStream os, out PtGuildAssitSetList v)
		{
            v = new PtGuildAssitSetList();
			// A zero or negative count yields an empty list.
			int count = os.ReadInt();
			for(int i=0;i<count;i++)
			{
                PtGuildAssitSetInfo vt; PtGuildAssitSetInfo.Read(os, out vt);
				v.Add(vt);
			}
		}
	}
}
