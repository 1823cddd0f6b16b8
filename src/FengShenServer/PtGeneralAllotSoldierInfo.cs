/*
 * Wire form of one general's soldier allotment: the general name, then soldier ID and count as
 * ints, read back in the same order.
 */
using System;
using VirtualWorld;
		
namespace FengShenServer
{
	public struct PtGeneralAllotSoldierInfo
	{
		public string General;
		public Int32 SoldierID;
		public Int32 Num;

        public static void Write(InStream ins, PtGeneralAllotSoldierInfo v){
			ins.WriteString(v.General);
			ins.WriteInt(v.SoldierID);
			ins.WriteInt(v.Num);
		}
        public static void Read(OutStream os, out PtGeneralAllotSoldierInfo v){
            v = new PtGeneralAllotSoldierInfo();
			v.General = os.ReadString();
			v.SoldierID = os.ReadInt();
			v.Num = os.ReadInt();
		}
	}
}
