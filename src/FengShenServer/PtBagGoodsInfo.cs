/*
 * Wire form of one bag entry; Write and Read handle bag class, goods ID and count in the same
 * order, so a change to one needs the same change to the other.
 */
using VirtualWorld;

namespace FengShenServer
{
	public struct PtBagGoodsInfo
	{
		public string BagClass;
		public int GoodsID;
		public int Num;

		public static void Write(InStream ins, PtBagGoodsInfo v)
		{
			ins.WriteString(v.BagClass);
			ins.WriteInt(v.GoodsID);
			ins.WriteInt(v.Num);
		}

		public static void Read(OutStream os, out PtBagGoodsInfo v)
		{
			v = new PtBagGoodsInfo();
			v.BagClass = os.ReadString();
			v.GoodsID = os.ReadInt();
			v.Num = os.ReadInt();
		}
	}    
}
