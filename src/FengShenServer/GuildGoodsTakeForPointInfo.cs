/*
 * Records how many units of a goods item a guild has taken to a point. Guild, Point and Goods are
 * resolved by ID on every access. BeachheadBattleManager decrements Num when soldiers are
 * allocated.
 */
using FengShenServer.Game;

namespace FengShenServer
{
    public class GuildGoodsTakeForPointInfo
    {
        public Guild Guild { get { return Singleton<GuildTable>.Instance.GetGuild(GuildID); } }
        public StrongPointInfo Point { get { return StrongPointManager.Instance.GetStrongPointInfo(PointID); } }
        public GoodsInfo Goods { get { return GoodsManager.Instance.GetGoods(GoodsID); } }

        public int GuildID = 0;
        public int PointID = 0;
        public int GoodsID = 0;
        public int Num = 0;
    }
}
