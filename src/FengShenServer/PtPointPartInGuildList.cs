/*
 * An ArrayList of PtPointPartInGuildInfo, sent as an int count followed by each entry through that
 * struct's Write and Read.
 */
using System;
using System.Collections;

namespace FengShenServer
{
	public class PtPointPartInGuildList : ArrayList
	{
		public PtPointPartInGuildList() : base()
		{
		    
		}

		public static void Write(VirtualWorld.InStream ins, PtPointPartInGuildList v)
		{
			ins.WriteInt(v.Count);
			// Every element must be a PtPointPartInGuildInfo, or the foreach cast throws.
			foreach(PtPointPartInGuildInfo item in v)
			{
				PtPointPartInGuildInfo.Write(ins, item);
			}
		}

        public static void Read(VirtualWorld.OutStream os, out PtPointPartInGuildList v)
		{
            v = new PtPointPartInGuildList();
			// A zero or negative count yields an empty list.
			int count = os.ReadInt();
			for(int i=0;i<count;i++)
			{
                PtPointPartInGuildInfo vt; PtPointPartInGuildInfo.Read(os, out vt);
				v.Add(vt);
			}
		}
	}
}
