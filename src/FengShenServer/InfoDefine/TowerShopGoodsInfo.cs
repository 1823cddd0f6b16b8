using FengShenServer;
using VirtualWorld;

namespace FengShenServer.InfoDefine
{
    /// <summary>
    /// Plain holder for one tower shop entry: the goods id, its credit cost and how many times it
    /// was bought.
    /// </summary>
    internal class TowerShopGoodsInfo
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public int GoodsID = 0;

        /// <summary>
        /// 需要积分
        /// </summary>
        public int Credit = 0;

        /// <summary>
        /// 已购买该商品的次数
        /// </summary>
        public int Buynum = 0;
    }
}
