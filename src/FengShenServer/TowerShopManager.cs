using System;
using System.Collections.Generic;
using System.Data;
using FengShenServer.InfoDefine;

namespace FengShenServer
{
    /// <summary>
    /// The goods sold in the PVP tower shop, each with its price in PVP credit, keyed by GoodsID.
    /// Filled from the shop table of xspz_LoadPVPInfo (columns GoodsID, Credit).
    /// </summary>
    internal class TowerShopManager
    {
        private static TowerShopManager _instance = new TowerShopManager();
        public static TowerShopManager Instance
        {
            get { return _instance; }
        }

        private Dictionary<int, TowerShopGoodsInfo> _goodsDic = new Dictionary<int, TowerShopGoodsInfo>();
        private List<TowerShopGoodsInfo> _goodsList = new List<TowerShopGoodsInfo>();

        /// <summary>
        /// Replaces the shop with the rows of the table, in row order. A repeated GoodsID keeps
        /// its first row.
        /// </summary>
        public void Init(DataTable dt)
        {
            _goodsDic.Clear();
            _goodsList.Clear();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                TowerShopGoodsInfo goods = new TowerShopGoodsInfo();
                goods.GoodsID = int.Parse(dt.Rows[i]["GoodsID"].ToString());
                goods.Credit = int.Parse(dt.Rows[i]["Credit"].ToString());
                if (_goodsDic.ContainsKey(goods.GoodsID))
                    continue;
                _goodsDic.Add(goods.GoodsID, goods);
                _goodsList.Add(goods);
            }
        }

        /// <summary>
        /// Null when the shop does not sell the goods.
        /// </summary>
        public TowerShopGoodsInfo GetGoods(int goodsID)
        {
            TowerShopGoodsInfo goods;
            _goodsDic.TryGetValue(goodsID, out goods);
            return goods;
        }

        /// <summary>
        /// Every goods of the shop in table order.
        /// </summary>
        public List<TowerShopGoodsInfo> GetGoodsList()
        {
            return _goodsList;
        }
    }
}
