/*
 * Serialises one ranking row for a PVP general. Write emits the order ID, three names, the credit
 * and four attribute ints in a fixed sequence, and Read rebuilds a new value from that same
 * sequence. The two methods must therefore change together, or every later field is misread.
 */
namespace FengShenServer
{
	public struct PtPVPGeneralOrderInfo
	{
		public int OrderID;
		public string EmperorName;
		public string ShowName;
		public string FavorName;
		public int PVPCredit;
		public int GenGu;
		public int Interior;
		public int Force;
		public int Brains;
		public static void Write(VirtualWorld.InStream ins,PtPVPGeneralOrderInfo v)
		{
			ins.WriteInt(v.OrderID);
			ins.WriteString(v.EmperorName);
			ins.WriteString(v.ShowName);
			ins.WriteString(v.FavorName);
			ins.WriteInt(v.PVPCredit);
			ins.WriteInt(v.GenGu);
			ins.WriteInt(v.Interior);
			ins.WriteInt(v.Force);
			ins.WriteInt(v.Brains);
		}
		public static void Read(VirtualWorld.OutStream os,out PtPVPGeneralOrderInfo v)
		{
			v=new PtPVPGeneralOrderInfo();
			v.OrderID=os.ReadInt();
			v.EmperorName=os.ReadString();
			v.ShowName=os.ReadString();
			v.FavorName=os.ReadString();
			v.PVPCredit=os.ReadInt();
			v.GenGu=os.ReadInt();
			v.Interior=os.ReadInt();
			v.Force=os.ReadInt();
			v.Brains=os.ReadInt();
		}
	}

}
