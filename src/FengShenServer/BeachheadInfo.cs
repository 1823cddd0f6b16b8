/*
 * Carries one beachhead battle's state as a flat struct that Write emits field by field into an
 * InStream and Read rebuilds from an OutStream. The ints, strings and bools go in declaration
 * order, and the goods list and two guild-info lists are handed to their own list serializers at
 * the same position in both methods. Because nothing marks where a field ends, Write and Read must
 * stay in lockstep: adding, removing or reordering a field in one but not the other shifts every
 * later value the reader sees.
 */
namespace FengShenServer
{
	public struct BeachheadInfo
	{
		public int EmperorId;
		public int PointId;
		public string PointName;
		public int PointPosX;
		public int PointPosY;
		public bool IsFighting;
		public bool IsWait;
		public bool IsReady;
		public bool IsOut;
		public int LeftTime;
		public int BeachheadID;
		public int GuildLevel;
		public string MyGuildName;
		public string EnemyGuildName;
		/// <summary>
		/// These three lists sit between the guild names and the fight counters on the wire, so
		/// their serializers must consume exactly what they wrote.
		/// </summary>
		public PtBattleGoodList Goods;
		public PtBattleGuildInfoList MyGuildInfos;
		/// <summary>
		/// The enemy side uses a different list type from MyGuildInfos, so each side is encoded by
		/// its own Write and Read.
		/// </summary>
		public EnemyGuildInfoList EnemyGuildInfos;
		public int CurrFightGuild0;
		public int CurrFightGuild1;
		public int TotalTimes;
		public int CurrTimes;
		public int MyGuildWinTimes;
		public int EnemyGuildWinTimes;
		public int FightType;
		/// <summary>
		/// Writes scalars directly and delegates each nested list to its type's static Write, in
		/// the same order Read expects.
		/// </summary>
		public static void Write(VirtualWorld.InStream ins,BeachheadInfo v)
		{
			ins.WriteInt(v.EmperorId);
			ins.WriteInt(v.PointId);
			ins.WriteString(v.PointName);
			ins.WriteInt(v.PointPosX);
			ins.WriteInt(v.PointPosY);
			ins.WriteBool(v.IsFighting);
			ins.WriteBool(v.IsWait);
			ins.WriteBool(v.IsReady);
			ins.WriteBool(v.IsOut);
			ins.WriteInt(v.LeftTime);
			ins.WriteInt(v.BeachheadID);
			ins.WriteInt(v.GuildLevel);
			ins.WriteString(v.MyGuildName);
			ins.WriteString(v.EnemyGuildName);
			PtBattleGoodList.Write(ins,v.Goods);
			PtBattleGuildInfoList.Write(ins,v.MyGuildInfos);
			EnemyGuildInfoList.Write(ins,v.EnemyGuildInfos);
			ins.WriteInt(v.CurrFightGuild0);
			ins.WriteInt(v.CurrFightGuild1);
			ins.WriteInt(v.TotalTimes);
			ins.WriteInt(v.CurrTimes);
			ins.WriteInt(v.MyGuildWinTimes);
			ins.WriteInt(v.EnemyGuildWinTimes);
			ins.WriteInt(v.FightType);
		}
		/// <summary>
		/// Begins from a default struct so v is assigned before the nested list reads fill its
		/// fields through out arguments.
		/// </summary>
		public static void Read(VirtualWorld.OutStream os,out BeachheadInfo v)
		{
			v=new BeachheadInfo();
			v.EmperorId=os.ReadInt();
			v.PointId=os.ReadInt();
			v.PointName=os.ReadString();
			v.PointPosX=os.ReadInt();
			v.PointPosY=os.ReadInt();
			v.IsFighting=os.ReadBool();
			v.IsWait=os.ReadBool();
			v.IsReady=os.ReadBool();
			v.IsOut=os.ReadBool();
			v.LeftTime=os.ReadInt();
			v.BeachheadID=os.ReadInt();
			v.GuildLevel=os.ReadInt();
			v.MyGuildName=os.ReadString();
			v.EnemyGuildName=os.ReadString();
			PtBattleGoodList.Read(os,out v.Goods);
			PtBattleGuildInfoList.Read(os,out v.MyGuildInfos);
			EnemyGuildInfoList.Read(os,out v.EnemyGuildInfos);
			v.CurrFightGuild0=os.ReadInt();
			v.CurrFightGuild1=os.ReadInt();
			v.TotalTimes=os.ReadInt();
			v.CurrTimes=os.ReadInt();
			v.MyGuildWinTimes=os.ReadInt();
			v.EnemyGuildWinTimes=os.ReadInt();
			v.FightType=os.ReadInt();
		}
	}

}
