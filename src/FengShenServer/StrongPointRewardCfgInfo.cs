/*
 * Plain reward configuration row holding a class, order, type and amount.
 */
namespace FengShenServer
{
    public class StrongPointRewardCfgInfo
    {
        public int RewardClass = 0;
        public int OrderID = 0;
        public int RewardType = 0;
        public int Num = 0;
    }
}
