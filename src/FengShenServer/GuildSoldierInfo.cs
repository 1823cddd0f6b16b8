/*
 * Records how many soldiers of one type a guild holds. Guild and SoldierItem look up the guild
 * table and the soldier definitions by ID on each read, and return whatever those lookups give.
 */
using FengShenServer.Game;

namespace FengShenServer
{
    public class GuildSoldierInfo
    {
        public GuildSoldierInfo()
        {
            GuildID = 0;
            SoldierID = 0;
            Num = 0;
        }

        public Guild Guild
        {
            get
            {
                return Singleton<GuildTable>.Instance.GetGuild(GuildID);
            }
        }

        public SoldierInfo SoldierItem
        {
            get
            {
                return SoldierInfoManager.Instance.GetItem(SoldierID);
            }
        }

        public int GuildID;
        public int SoldierID;
        public int Num;
    }
} /* namespace FengShenServer */
