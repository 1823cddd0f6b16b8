/*
 * Maps one row of guild-held goods: the guild, the goods ID and the quantity, each bound to a
 * column through a DataField attribute.
 */
using System;

namespace FengShenServer.Game
{
    [Serializable]
    public class GuildGoods
    {
        private int guildid;
        [DataField("guildid")]
        public int GuildId
        {
            get { return guildid; }
            set { guildid = value; }
        }

        private int goodsid;
        [DataField("goodsid")]
        public int GoodsID
        {
            get { return goodsid; }
            set { goodsid = value; }
        }

        public GoodsInfo Goods
        {
            get
            {
                // Nothing is cached: each read repeats the lookup by the current goodsid, so
                // changing GoodsID changes what Goods returns.
                return GoodsManager.Instance.GetGoods(goodsid);
            }
        }

        private int num;
        [DataField("num")]
        public int Num
        {
            get { return num; }
            set { num = value; }
        }

    }
}
