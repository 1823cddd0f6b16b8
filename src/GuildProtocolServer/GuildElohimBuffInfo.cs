/*
 * Wraps an int faction code and a contribution value, kept as a string, around a full GuildElohim,
 * and writes or reads all three in that fixed order.
 */
namespace GuildProtocolServer
{
	//用于给客户端返回神赐信息

	public struct GuildElohimBuffInfo
	{
		public int factionName;										//阵营名
		public string contributeValue;								//贡献值
		public GuildElohim elohimInfo;									//神赐详细信息
		public static void Write(VirtualWorld.InStream ins,GuildElohimBuffInfo v)
		{
			ins.WriteInt(v.factionName);
			ins.WriteString(v.contributeValue);
			GuildElohim.Write(ins,v.elohimInfo);
		}
		public static void Read(VirtualWorld.OutStream os,out GuildElohimBuffInfo v)
		{
			v=new GuildElohimBuffInfo();
			v.factionName=os.ReadInt();
			v.contributeValue=os.ReadString();
			GuildElohim.Read(os,out v.elohimInfo);
		}
	}

}
