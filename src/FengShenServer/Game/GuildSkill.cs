/*
 * Holds one guild skill row (guild and skill IDs, price, status and finish time), each a plain
 * property over a private field, whose DataField attribute names the column DataMapping.RowMapping
 * reads into it.
 */
using System;
using System.Net.Sockets;

using FengShenServer;

namespace FengShenServer.Game
{
	/// <summary>
	/// 行会技能
	/// </summary>
	[Serializable]
	public class GuildSkill
	{
		private int guildid;
		[DataField("guildid")]
		public int GuildId
		{
			set { guildid = value; }
			get { return guildid; }
		}
		private int skillid;
		[DataField("skillid")]
		public int SkillId
		{
			set { skillid = value; }
			get { return skillid; }
		}
		private long price;
		[DataField("price")]
		public long Price
		{
			set { price = value; }
			get { return price; }
		}
		private int status;
		[DataField("status")]
		public int Status
		{
			set { status = value; }
			get { return status; }
		}
		private DateTime finishtime;
		[DataField("finishtime")]
		public DateTime FinishTime
		{
			set { finishtime = value; }
			get { return finishtime; }
		}
	}
}
