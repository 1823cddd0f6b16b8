/*
 * Carries a goods ID and a quantity, sent as two ints in that order. Read must follow the same
 * order as Write.
 */
namespace FengShenServer
{
    public struct PtGuildGoodsTakeInfo
    {
        public int GoodsID;
        public int Num;

        public static void Write(VirtualWorld.InStream ins, PtGuildGoodsTakeInfo v)
		{
			ins.WriteInt(v.GoodsID);
            ins.WriteInt(v.Num);
		}

        public static void Read(VirtualWorld.OutStream os, out PtGuildGoodsTakeInfo v)
        {
            v = new PtGuildGoodsTakeInfo();
			v.GoodsID=os.ReadInt();
            v.Num = os.ReadInt();
        }
	}
}
