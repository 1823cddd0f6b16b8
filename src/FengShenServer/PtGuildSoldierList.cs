/*
 * An ArrayList of PtGuildSoldierInfo, sent as an int count followed by each entry through that
 * struct's Write and Read.
 */
using System;
using System.Collections;

namespace FengShenServer
{
	public class PtGuildSoldierList : ArrayList
	{
		public PtGuildSoldierList() : base()
		{
		    
		}

		public static void Write(VirtualWorld.InStream ins, PtGuildSoldierList v)
		{
			ins.WriteInt(v.Count);
			// The foreach cast throws if any element is not a PtGuildSoldierInfo.
			foreach(PtGuildSoldierInfo item in v)
			{
				PtGuildSoldierInfo.Write(ins, item);
			}
		}

        public static void Read(VirtualWorld.OutStream os, out PtGuildSoldierList v)
		{
            v = new PtGuildSoldierList();
			// A zero or negative count yields an empty list.
			int count = os.ReadInt();
			for(int i=0;i<count;i++)
			{
                PtGuildSoldierInfo vt; PtGuildSoldierInfo.Read(os, out vt);
				v.Add(vt);
			}
		}
	}
}
