/*
 * An ArrayList of PtGuildGoodsTakeInfo, sent as an int count followed by each entry through that
 * struct's Write and Read.
 */
using System;
using System.Collections;

namespace FengShenServer
{
	public class PtGuildGoodsTakeList : ArrayList
	{
		public PtGuildGoodsTakeList() : base()
		{
		    
		}

		public static void Write(VirtualWorld.InStream ins, PtGuildGoodsTakeList v)
		{
			ins.WriteInt(v.Count);
			// Every element must be a PtGuildGoodsTakeInfo, or the foreach cast throws.
			foreach(PtGuildGoodsTakeInfo item in v)
			{
				PtGuildGoodsTakeInfo.Write(ins, item);
			}
		}

        public static void Read(VirtualWorld.OutStream os, out PtGuildGoodsTakeList v)
		{
            v = new PtGuildGoodsTakeList();
			// A zero or negative count yields an empty list.
			int count = os.ReadInt();
			for(int i=0;i<count;i++)
			{
                PtGuildGoodsTakeInfo vt; PtGuildGoodsTakeInfo.Read(os, out vt);
				v.Add(vt);
			}
		}
	}
}
