/*
 * Settings per guild level for strong points: item and soldier take amounts, assist count and gold
 * reward, all zero until set.
 */
namespace FengShenServer
{
    public class StrongPointGuildCfgInfo
    {
        public int GuildLevel;
        public int ItemTakeNum;
        public int SoldierTakeNum;
        public int AssitNum;
        public int RewardGold;

        public StrongPointGuildCfgInfo()
        {
            GuildLevel = 0;
            ItemTakeNum = 0;
            SoldierTakeNum = 0;
            AssitNum = 0;
            RewardGold = 0;
        }
    }
}
