/*
 * ArrayList of PtPVPSimpleFightResultInfo written as an int count followed by each item; Read
 * rebuilds the list by reading that many entries in order.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
	public class PtPVPSimpleFightResultList:ArrayList
	{
		public static void Write( InStream ins, PtPVPSimpleFightResultList v)
		{
			System.Int32 count = (System.Int32)v.Count;
			ins.WriteInt(count);
			foreach(PtPVPSimpleFightResultInfo x in v)
			{
				PtPVPSimpleFightResultInfo.Write(ins, x);
			}
		}
		public static void Read( OutStream os, out PtPVPSimpleFightResultList v)
		{
			v = new PtPVPSimpleFightResultList();
			System.Int32 count =  os.ReadInt();
			for(int i=0;i<count;i++)
			{
				PtPVPSimpleFightResultInfo e;
				PtPVPSimpleFightResultInfo.Read(os, out e);
				v.Add(e);
			}
		}
	}
}
