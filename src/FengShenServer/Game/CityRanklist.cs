/*
 * Defines row objects for three ranking lists: players, heroes and cities. Each public property
 * carries a DataField name that binds it to a result column. Each class is marked Serializable, so
 * its private fields, not its properties, form the serialized state. Several property names differ
 * from their DataField names, so go by the attribute when matching columns.
 */
using System;
using FengShenServer;

namespace FengShenServer.Game
{
    [Serializable]
    public class RankInfo
    {
        /// <summary>
        /// Each property below is a plain get/set pair over its backing field with no checks, so
        /// null strings and negative numbers pass through as read.
        /// </summary>
        private long rank;

        /// <summary>
        /// Rank takes the RowNum value, while the column named Rank feeds Peerage below; keep these
        /// two bindings apart when changing the query.
        /// </summary>
        [DataField("RowNum")]
        public long Rank
        {
            set { rank = value; }
            get { return rank; }
        }

        private int userId;

        [DataField("UserID")]
        public int UserID
        {
            set { userId = value; }
            get { return userId; }
        }

        private string name;

        [DataField("Name")]
        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        private int faction;

        [DataField("Faction")]
        public int Faction
        {
            set { faction = value; }
            get { return faction; }
        }

        private string peerage;

        [DataField("Rank")]
        public string Peerage
        {
            set { peerage = value; }
            get { return peerage; }
        }

        private int peerageId;

        /// <summary>
        /// PeerageID binds to RankID, pairing with Peerage's binding to Rank.
        /// </summary>
        [DataField("RankID")]
        public int PeerageID
        {
            set { peerageId = value; }
            get { return peerageId; }
        }

        private string title;

        [DataField("Title")]
        public string Title
        {
            set { title = value; }
            get { return title; }
        }

        private long reputation;

        [DataField("Reputation")]
        public long Reputation
        {
            set { reputation = value; }
            get { return reputation; }
        }

        private long cities;

        [DataField("Cities")]
        public long Cities
        {
            set { cities = value; }
            get { return cities; }
        }

        private decimal population;

        [DataField("Population")]
        public decimal Population
        {
            set { population = value; }
            get { return population; }
        }

        private string guild;

        [DataField("Guild")]
        public string Guild
        {
            set { guild = value; }
            get { return guild; }
        }

        private int guildLevel;

        [DataField("GuildLevel")]
        public int GuildLevel
        {
            set { guildLevel = value; }
            get { return guildLevel; }
        }

    }

    /// <summary>
    /// Hero ranking row: its private fields use the DataField names while the public properties
    /// carry other names, so the serialized state is keyed by the field names.
    /// </summary>
    [Serializable]
    public class HeroRankInfo
    {
        private long Rank;
        private string ShowName;
        private string EmperorName;
        private string FavorName;
        private int ProfessionType;
        private int Level;
        private int Force;
        private int Brains;
        private int Interior;
        private int GenGu;
        private int TransformWorkTimes;

        [DataField("Rank")]
        public long 排名
        {
            set { Rank = value; }
            get { return Rank; }
        }

        [DataField("ShowName")]
        public string 神仙名
        {
            set { ShowName = value; }
            get { return ShowName; }
        }

        [DataField("EmperorName")]
        public string 君主
        {
            set { EmperorName = value; }
            get { return EmperorName; }
        }

        [DataField("FavorName")]
        public string 封号
        {
            set { FavorName = value; }
            // An empty stored name comes back as a fixed placeholder string instead of empty; null
            // is returned unchanged, since it is not equal to the empty string.
            get { if (FavorName == "") return "无"; else return FavorName; }
        }

        /// <summary>
        /// ProfessionType is kept as a raw int, and no enum conversion happens here.
        /// </summary>
        [DataField("ProfessionType")]
        public int 职业
        {
            set { ProfessionType = value; }
            get { return ProfessionType; }
        }

        [DataField("Level")]
        public int 等级
        {
            set { Level = value; }
            get { return Level; }
        }

        [DataField("Force")]
        public int 勇武
        {
            set { Force = value; }
            get { return Force; }
        }

        [DataField("Brains")]
        public int 道法
        {
            set { Brains = value; }
            get { return Brains; }
        }

        [DataField("Interior")]
        public int 谋略
        {
            set { Interior = value; }
            get { return Interior; }
        }

        [DataField("GenGu")]
        public int 根骨
        {
            set { GenGu = value; }
            get { return GenGu; }
        }

        [DataField("TransformWorkTimes")]
        public int 飞升
        {
            set { TransformWorkTimes = value; }
            get { return TransformWorkTimes; }
        }


    }
    /// <summary>
    /// City ranking row built the same way: the DataField names match the private fields, and the
    /// properties carry other names.
    /// </summary>
    [Serializable]
    public class CityRankInfo
    {
        private long Rank;
        private int CityID;
        private string CityName;
        private int OfficialLevel;
        private string EmperorName;
        private string name;
        private int Population;

        /// <summary>
        /// 排名 is long, like the rank values in the other two classes, so values past int range
        /// still fit.
        /// </summary>
        [DataField("Rank")]
        public long 排名
        {
            set { Rank = value; }
            get { return Rank; }
        }

        [DataField("CityID")]
        public int 编号
        {
            set { CityID = value; }
            get { return CityID; }
        }

        [DataField("CityName")]
        public string 城池名
        {
            set { CityName = value; }
            get { return CityName; }
        }

        [DataField("OfficialLevel")]
        public int 等级
        {
            set { OfficialLevel = value; }
            get { return OfficialLevel; }
        }

        [DataField("EmperorName")]
        public string 君主
        {
            set { EmperorName = value; }
            get { return EmperorName; }
        }

        /// <summary>
        /// The DataField name here is the lowercase "name", bound to the property 联盟; a query must
        /// expose that exact column.
        /// </summary>
        [DataField("name")]
        public string 联盟
        {
            set { name = value; }
            get { return name; }
        }
        /// <summary>
        /// Population is int here, unlike the decimal Population in RankInfo, so this class cannot
        /// hold a value beyond int range.
        /// </summary>
        [DataField("Population")]
        public int 人口
        {
            set { Population = value; }
            get { return Population; }
        }
    }
}
