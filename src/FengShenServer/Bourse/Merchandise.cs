using System;

namespace FengShenServer.Bourse
{
    /// <summary>
    /// One trade listing as plain public fields with no checks; num and money are filled only for
    /// the item kinds named below.
    /// </summary>
    public class Merchandise
    {
        /// <summary>
        /// Listing owner, kept apart from bargainor, the trader.
        /// </summary>
        public Int32 bourseID; //上品者ID
        public Int32 type; //交易品类型
        public Int32 goodsID; //货物ID
        public String generalName; //武将名字
        public String name; //名称

        public Int32 bargainor; //交易者ID
        public bool guildBuy; //true:公会置买 false:私人置买

        /* 道具、装备、材料、武将需要填服这个变量，其它不填 */
        public Int32 num; //数量

        /* 道具、装备、材料、武将、公会经验需要填服这个变量，其它不填 */
        public Int32 money;

        public Int32 tax; //税金
        public DateTime showTime; //上场时间

        public Int32 waitTime; //交易剩余时间

        //武将特定
        public Int32 level; //等级
        public Int32 tranceWork; //转职次数
        public Int32 profession; //职业
        public Int32 genGu; //根骨
        public Int32 quality; //资质
        public Int32 part; //武将部位

        public Int64 timer;

        public Int32 equipGoodsID;
    }
}
