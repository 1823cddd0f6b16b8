/*
 * Holds a guild's basic record (GuildLite) and its asset record (GuildAsset) as plain serializable
 * property bags with no logic of their own. Every getter returns its backing field and every
 * setter stores the value unchanged, with no range or null checks. Every property except
 * Reputation carries a DataField tag with a key name. Level's key is exp.
 */
using System;

namespace FengShenServer.Game
{
    /// <summary>
    /// 军团基本信息
    /// </summary>
    [Serializable]
    public class GuildLite
    {
        /// <summary>
        /// Id and the other int fields start at 0, and the string fields start at null, until
        /// something assigns them.
        /// </summary>
        [DataField("id")]
        public int Id
        {
            get { return id; }
            set { id = value; }
        } private int id;


        [DataField("name")]
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        } private string name;


        [DataField("chairman")]
        public int Chairman
        {
            get { return chairman; }
            set { chairman = value; }
        } private int chairman;


        [DataField("creator")]
        public int Creator
        {
            get
            {
                return creator;
            }

            set
            {
                creator = value;
            }
        } private int creator;

        [DataField("guilderQQ")]
        public string GuilderQQ
        {
            get
            {
                return guilderQQ;
            }

            set
            {
                guilderQQ = value;
            }
        } private string guilderQQ;

        [DataField("rank")]
        public int Rank
        {
            get
            {
                return rank;
            }

            set
            {
                rank = value;
            }
        } private int rank;


        /// <summary>
        /// Reputation is the only property in either class without a DataField tag. It is a 64-bit
        /// value that stays 0 until set directly.
        /// </summary>
        public Int64 Reputation
        {
            get
            {
                return reputation;
            }

            set
            {
                reputation = value;
            }
        }
        private Int64 reputation;


        /// <summary>
        /// Level is tagged exp and backed by the field exp. The getter returns that stored number
        /// unchanged, with no conversion from an experience amount to a level.
        /// </summary>
        [DataField("exp")]
        public int Level
        {
            get
            {
                return exp;
            }

            set
            {
                exp = value;
            }
        } private int exp;

        [DataField("faction")]
        public int Faction
        {
            get { return faction; }
            set { faction = value; }
        }
        private int faction;

        /// <summary>
        /// ElohimID, ElohimFriendValue and ElohimLev get explicit 0 initializers, while the fields
        /// above rely on their types' defaults; the starting values are the same either way.
        /// </summary>
        [DataField("elohimID")]
        public int ElohimID
        {
            get { return _iElohimID; }
            set { _iElohimID = value; }
        }
        private int _iElohimID = 0;

        //玩家和军神之间的友好度
        [DataField("elohimFriendValue")]
        public Int64 ElohimFriendValue
        {
            get { return _iElohimFriendValue; }
            set { _iElohimFriendValue = value; }

        }
        private Int64 _iElohimFriendValue = 0;

        [DataField("elohimLev")]
        public int ElohimLev
        {
            get { return _iElohimLev; }
            set { _iElohimLev = value; }
        }
        private int _iElohimLev = 0;
    }

    /// <summary>
    /// 军团资产信息
    /// </summary>
    [Serializable]
    public class GuildAsset
    {
        /// <summary>
        /// Gold is a 64-bit integer while Money is a 32-bit int, so the two amounts have different
        /// ranges.
        /// </summary>
        [DataField("gold")]
        public Int64 Gold
        {
            get
            {
                return gold;
            }

            set
            {
                gold = value;
            }
        } private Int64 gold;

        [DataField("money")]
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
        } private int money;

        /// <summary>
        /// As a DateTime, ProfitTime holds DateTime.MinValue until it is assigned.
        /// </summary>
        [DataField("profittime")]
        public DateTime ProfitTime
        {
            get
            {
                return profittime;
            }

            set
            {
                profittime = value;
            }
        } private DateTime profittime;
    }
}
