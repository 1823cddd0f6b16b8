/*
 * An ArrayList of PtGuildGeneralInfo, sent as an int count followed by each entry through that
 * struct's Write and Read.
 */
using System;
using System.Collections;

namespace FengShenServer
{
	public class PtGuildGeneralList : ArrayList
	{
		public PtGuildGeneralList() : base()
		{
		    
		}

		public static void Write(VirtualWorld.InStream ins, PtGuildGeneralList v)
		{
			ins.WriteInt(v.Count);
			// The foreach cast throws if any element is not a PtGuildGeneralInfo.
			foreach(PtGuildGeneralInfo item in v)
			{
				PtGuildGeneralInfo.Write(ins, item);
			}
		}

        public static void Read(VirtualWorld.OutStream os, out PtGuildGeneralList v)
		{
            v = new PtGuildGeneralList();
			// A zero or negative count yields an empty list.
			int count = os.ReadInt();
			for(int i=0;i<count;i++)
			{
                PtGuildGeneralInfo vt; PtGuildGeneralInfo.Read(os, out vt);
				v.Add(vt);
			}
		}
	}
}
