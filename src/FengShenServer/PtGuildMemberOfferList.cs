/*
 * An ArrayList of PtGuildMemberOfferInfo, sent as an int count followed by each entry through that
 * struct's Write and Read.
 */
using System;
using System.Collections;

namespace FengShenServer
{
	public class PtGuildMemberOfferList : ArrayList
	{
		public PtGuildMemberOfferList() : base()
		{
		    
		}

		public static void Write(VirtualWorld.InStream ins, PtGuildMemberOfferList v)
		{
			ins.WriteInt(v.Count);
			// Every element must be a PtGuildMemberOfferInfo, or the foreach cast throws.
			foreach(PtGuildMemberOfferInfo item in v)
			{
				PtGuildMemberOfferInfo.Write(ins, item);
			}
		}

        public static void Read(VirtualWorld.OutStream os, out PtGuildMemberOfferList v)
		{
            v = new PtGuildMemberOfferList();
			// A zero or negative count yields an empty list.
			int count = os.ReadInt();
			for(int i=0;i<count;i++)
			{
                PtGuildMemberOfferInfo vt; PtGuildMemberOfferInfo.Read(os, out vt);
				v.Add(vt);
			}
		}
	}
}
