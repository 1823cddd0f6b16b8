/*
 * Links one guild, one strong point and one user by ID and resolves each to its live object on
 * every property read, with nothing cached.
 */
using System;
using System.Collections.Concurrent;

using ServerUtility;
using FengShenProtocolServer;
using FengShenServer.Game;

namespace FengShenServer
{
	public class GuildPointVoteInfo
	{
		public Game.Guild Guild { get { return Singleton<GuildTable>.Instance.GetGuild(GuildID); } }
		public StrongPointInfo Point { get { return StrongPointManager.Instance.GetStrongPointInfo(PointID); } }
		public EmperorInfo UserEmperor { get { return EmperorManager.Instance.GetEmperor(UserID); } }

		public int GuildID = 0;
		public int PointID = 0;
		public int UserID = 0;
		/// <summary>
		/// VoteTime defaults to the start of 1900 until it is assigned.
		/// </summary>
		public DateTime VoteTime = Convert.ToDateTime("1900-01-01");
	}
}
