/*
 * ArrayList of PtGeneralAllotSoldierInfo sent as an int count followed by each item; Read rebuilds
 * a fresh list from that count.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
	public class PtGeneralAllotSoldierList:ArrayList
	{
        public static void Write(InStream ins, PtGeneralAllotSoldierList v)
		{
			System.Int32 count = (System.Int32)v.Count;
			ins.WriteInt(count);
			// Each element is unboxed as PtGeneralAllotSoldierInfo, so any other item type throws
			// an InvalidCastException.
			foreach(PtGeneralAllotSoldierInfo x in v)
			{
				PtGeneralAllotSoldierInfo.Write(ins, x);
			}
		}
        public static void Read(OutStream os, out PtGeneralAllotSoldierList v)
		{
            v = new PtGeneralAllotSoldierList();
			System.Int32 count =  os.ReadInt();
			// A count of zero or below gives an empty list.
			for(int i=0;i<count;i++)
			{
				PtGeneralAllotSoldierInfo e;
				PtGeneralAllotSoldierInfo.Read(os, out e);
				v.Add(e);
			}
		}
	}
}
