/*
 * One goods stack in a player's bag; DbSaveClone returns a copy whose Goods still refers to the
 * same shared GoodsInfo.
 */
namespace FengShenServer
{
    public class PlayerBagGoodsInfo
    {
        public PlayerBagGoodsInfo DbSaveClone()
        {
            return new PlayerBagGoodsInfo {GoodsID = GoodsID, 
                Goods = Goods, 
                Num = Num, 
                GiftCertificateBuyNum = GiftCertificateBuyNum};
        }
        public int GoodsID = 0;
        public GoodsInfo Goods = null;
        public int Num = 0;
        public int GiftCertificateBuyNum = 0; // 使用绑定元宝购买的道具个数
    }    
}
