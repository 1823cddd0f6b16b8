/*
 * ArrayList of PtPVPGoodsInTower sent as an int count, then each item in list order; Read creates
 * a new list and reads exactly that many items.
 */
using System;
using System.Collections;
using VirtualWorld;

namespace FengShenServer
{
	public class PtPVPGoodsInTowerList:ArrayList
	{
		public static void Write( InStream ins, PtPVPGoodsInTowerList v)
		{
			System.Int32 count = (System.Int32)v.Count;
			ins.WriteInt(count);
			foreach(PtPVPGoodsInTower x in v)
			{
				PtPVPGoodsInTower.Write(ins, x);
			}
		}
		public static void Read( OutStream os, out PtPVPGoodsInTowerList v)
		{
			v = new PtPVPGoodsInTowerList();
			System.Int32 count =  os.ReadInt();
			for(int i=0;i<count;i++)
			{
				PtPVPGoodsInTower e;
				PtPVPGoodsInTower.Read(os, out e);
				v.Add(e);
			}
		}
	}
}
