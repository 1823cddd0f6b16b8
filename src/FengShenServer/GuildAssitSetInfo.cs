/*
 * Holds one guild's assist setting at a stronghold point: which guild assists it and in what
 * relation. Only IDs are stored, and the three properties look up the guild, point and assisting
 * guild through their managers on every read. SetTime stays 1900-01-01 until assigned.
 */
using System;
using FengShenServer.Game;

namespace FengShenServer
{
    public class GuildAssitSetInfo
    {
        public Guild Guild { get { return Singleton<GuildTable>.Instance.GetGuild(GuildID); } }
        public StrongPointInfo Point { get { return StrongPointManager.Instance.GetStrongPointInfo(PointID); } }
        public Guild AssitGuild { get { return Singleton<GuildTable>.Instance.GetGuild(AssitGuildID); } }

        public int GuildID = 0;
        public int PointID = 0;
        public int AssitGuildID = 0;
        public EnumPointPartInRelation Relation = EnumPointPartInRelation.AssitDefence;
        public DateTime SetTime = Convert.ToDateTime("1900-01-01");
    }
}
