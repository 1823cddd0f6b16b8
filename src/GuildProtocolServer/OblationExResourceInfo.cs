/*
 * Carries six gained resource amounts as ints, written and read in one shared fixed order. Nothing
 * else goes on the wire, so sender and receiver depend on that order alone.
 */
namespace GuildProtocolServer
{
	public struct OblationExResourceInfo
	{
		public int Gold;											//获得的铜钱
		public int Money;											//获得的银两
		public int Food;											//获得的粮食
		public int Wood;											//获得的木材
		public int Stone;											//获得的石头
		public int Metal;											//获得的金属
		public static void Write(VirtualWorld.InStream ins,OblationExResourceInfo v)
		{
			ins.WriteInt(v.Gold);
			ins.WriteInt(v.Money);
			ins.WriteInt(v.Food);
			ins.WriteInt(v.Wood);
			ins.WriteInt(v.Stone);
			ins.WriteInt(v.Metal);
		}
		public static void Read(VirtualWorld.OutStream os,out OblationExResourceInfo v)
		{
			v=new OblationExResourceInfo();
			v.Gold=os.ReadInt();
			v.Money=os.ReadInt();
			v.Food=os.ReadInt();
			v.Wood=os.ReadInt();
			v.Stone=os.ReadInt();
			v.Metal=os.ReadInt();
		}
	}

}
