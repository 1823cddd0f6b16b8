/*
 * Holds one guild member's contribution totals in three fields, cost, gold and money, each exposed
 * through a plain get/set property tagged with a DataField name. The class is marked Serializable;
 * cost and gold are long while money is int.
 */
using System;
using FengShenServer.Game;

namespace FengShenServer.Game
{
    [Serializable]
    public class GuildContributor
    {
        private long cost;
        private long gold;
        private int money;

        [FengShenServer.DataField("cost")]
        public long Cost
        {
            get
            {
                return cost;
            }
            set
            {
                cost = value;
            }
        }

        [FengShenServer.DataField("gold")]
        public long Gold
        {
            get
            {
                return gold;
            }
            set
            {
                gold = value;
            }
        }

        [FengShenServer.DataField("money")]
        public int Money
        {
            get
            {
                return money;
            }
            set
            {
                money = value;
            }
        }
    }
}
