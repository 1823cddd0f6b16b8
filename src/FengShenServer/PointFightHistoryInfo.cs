/*
 * One record of a guild's fight at a point: how it took part, when the fight happened, and whether
 * it won. Point and Guild are looked up by ID on every access, and the fight time defaults to
 * 1900-01-01.
 */
using System;
using FengShenServer.Game;

namespace FengShenServer
{
    public class PointFightHistoryInfo
    {
        public StrongPointInfo Point { get { return StrongPointManager.Instance.GetStrongPointInfo(PointID); } }
        public Guild Guild { get { return Singleton<GuildTable>.Instance.GetGuild(GuildID); } }

        public int PointID = 0;
        public int GuildID = 0;
        public EnumPointPartInRelation PartInMode = EnumPointPartInRelation.MainDefence;
        public DateTime PointFightTime = Convert.ToDateTime("1900-01-01");
        public bool IsWinner = false;
    }
}
