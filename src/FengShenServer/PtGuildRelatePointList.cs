/*
 * An ArrayList of PtGuildRelatePointInfo, sent as an int count followed by each entry through that
 * struct's Write and Read.
 */
using System;
using System.Collections;

namespace FengShenServer
{
	public class PtGuildRelatePointList : ArrayList
	{
		public PtGuildRelatePointList() : base()
		{
		    
		}

		public static void Write(VirtualWorld.InStream ins, PtGuildRelatePointList v)
		{
			ins.WriteInt(v.Count);
			// Every element must be a PtGuildRelatePointInfo, or the foreach cast throws.
			foreach(PtGuildRelatePointInfo item in v)
			{
				PtGuildRelatePointInfo.Write(ins, item);
			}
		}

        public static void Read(VirtualWorld.OutStream os, out PtGuildRelatePointList v)
		{
            v = new PtGuildRelatePointList();
			// A zero or negative count yields an empty list.
			int count = os.ReadInt();
			for(int i=0;i<count;i++)
			{
                PtGuildRelatePointInfo vt; PtGuildRelatePointInfo.Read(os, out vt);
				v.Add(vt);
			}
		}
	}
}
