/*
 * Holds one user's Bouns counters inside a guild, with lookups of the guild and of the user's
 * emperor by ID on each read.
 */
using System.Collections.Generic;
using FengShenServer.Game;

namespace FengShenServer
{
    public class GuildUserBounsInfo
    {
        public int GuildID;
        public int UserID;
        /// <summary>
        /// This is a long, unlike the int counters below it.
        /// </summary>
        public long Bouns;
        public int LastSoldierBouns;
        public int SoldierBouns;
        public int LastGoodsBouns;
        public int GoodsBouns;
        /// <summary>
        /// Maps int to int. It is created empty in the constructor, so it is non-null until a
        /// caller replaces it.
        /// </summary>
        public Dictionary<int, int> GeneralBouns;

        public GuildUserBounsInfo()
        {
            GuildID = 0;
            UserID = 0;
            Bouns = 0;
            LastSoldierBouns = 0;
            SoldierBouns = 0;
            LastGoodsBouns = 0;
            GoodsBouns = 0;
            GeneralBouns = new Dictionary<int, int>();
        }

        public Guild Guild
        {
            get
            {
                return Singleton<GuildTable>.Instance.GetGuild(GuildID);
            }
        }

        public EmperorInfo UserEmperor
        {
            get
            {
                return EmperorManager.Instance.GetEmperor(UserID);
            }
        }
    }
}
