/*
 * An ArrayList of PtGuildPartInPointInfo, sent as an int count followed by each entry through that
 * struct's Write and Read.
 */
using System;
using System.Collections;

namespace FengShenServer
{
	public class PtGuildPartInPointList : ArrayList
	{
		public PtGuildPartInPointList() : base()
		{
		    
		}

		public static void Write(VirtualWorld.InStream ins, PtGuildPartInPointList v)
		{
			ins.WriteInt(v.Count);
			// Every element must be a PtGuildPartInPointInfo, or the foreach cast throws.
			foreach(PtGuildPartInPointInfo item in v)
			{
				PtGuildPartInPointInfo.Write(ins, item);
			}
		}

        public static void Read(VirtualWorld.OutStream os, out PtGuildPartInPointList v)
		{
            v = new PtGuildPartInPointList();
			// A zero or negative count yields an empty list.
			int count = os.ReadInt();
			for(int i=0;i<count;i++)
			{
                PtGuildPartInPointInfo vt; PtGuildPartInPointInfo.Read(os, out vt);
				v.Add(vt);
			}
		}
	}
}
