/*
 * Defines the server's shared data types and a slot-machine game. GuildOrder and
 * PtBattleAlloSoldierInfo write themselves field by field to an InStream and read back from an
 * OutStream. Most classes tag their properties with DataFieldAttribute to name the data field each
 * value maps to. Condition sends every property through a delegate instance, so a derived view can
 * share storage with another Condition. SlotMachine loads fee configs and reward rows from
 * DbAccess when the type is first used. A play charges the player through Check, rolls against the
 * rewards, sends the result to the player's session and grants goods on a win.
 */
using System;
using System.Text;
using System.Collections.Generic;

using VirtualWorld;

namespace FengShenServer
{
		/// <summary>
		/// 战略要地内武将信息
		/// </summary>
		public class StrongPointGeneralInfo
		{
				public string GeneralName = "";		//武将名字
				public int LeadSoldierID = 0;		//带兵种类
				public int LeadSoldierNum = 0;		//带兵人数
		}

		/// <summary>
		/// Pair of ints exchanged on the wire; the ordering GuildID then OrderID is the whole
		/// format.
		/// </summary>
		public struct GuildOrder
		{
				public int GuildID;
				public int OrderID;

				/// <summary>
				/// Writes GuildID and then OrderID; Read must take them in exactly this order, or
				/// the two ids come back swapped.
				/// </summary>
				public static void Write(InStream ins, GuildOrder v)
				{
						ins.WriteInt(v.GuildID);
						ins.WriteInt(v.OrderID);
				}

				/// <summary>
				/// Builds a fresh value first so the out parameter is assigned even though both
				/// fields are overwritten next.
				/// </summary>
				public static void Read(OutStream os, out GuildOrder v)
				{
						v = new GuildOrder();
						v.GuildID = os.ReadInt();
						v.OrderID = os.ReadInt();
				}
		}

		/// <summary>
		/// 排兵布阵派出兵将信息
		/// </summary>
		public struct PtBattleAlloSoldierInfo
		{
				public string GeneralName;
				public int SoldierID;
				public int SoldierNum;
				public int MagicID;

				/// <summary>
				/// Wire layout is one string followed by three ints in declaration order; Read
				/// below mirrors it, so adding a field means changing both methods the same way.
				/// </summary>
				public static void Write(InStream ins, PtBattleAlloSoldierInfo v)
				{
						ins.WriteString(v.GeneralName);
						ins.WriteInt(v.SoldierID);
						ins.WriteInt(v.SoldierNum);
						ins.WriteInt(v.MagicID);
				}

				public static void Read(OutStream os, out PtBattleAlloSoldierInfo v)
				{
						v = new PtBattleAlloSoldierInfo();
						v.GeneralName = os.ReadString();
						v.SoldierID = os.ReadInt();
						v.SoldierNum = os.ReadInt();
						v.MagicID = os.ReadInt();
				}
		}

		/// <summary>
		/// Only one attribute per property, not inherited by overriding properties; the stored name
		/// is what links a property to its data field, and it may differ from the property name.
		/// </summary>
		[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
		public class DataFieldAttribute : Attribute
		{
				private string fieldName;
				public DataFieldAttribute(string fieldName)
				{
						this.fieldName = fieldName;
				}

				public string FieldName
				{
						get { return fieldName; }
				}
		}
}

namespace FengShenServer.Game {
	/// <summary>
	/// 任务
	/// </summary>
	[Serializable]
	public class Quest {
		private int id;
		private string title;
		private string content;
		private string brief;
		private string target;
		private int type;
		/// <summary>
		/// Preconditions, conditions and rewards have no DataField tag, unlike the scalar
		/// properties, so they have to be filled in separately.
		/// </summary>
		private List<Condition> preconditions;
		private List<Condition> conditions;
		private List<Condition> rewards;

		[DataField("id")]
		public int Id {
			get { return id; }
			set { id = value; }
		}

		[DataField("title")]
		public string Title {
			get { return title; }
			set { title = value; }
		}

		[DataField("content")]
		public string Content {
			get { return content; }
			set { content = value; }
		}

		[DataField("brief")]
		public string Brief {
			get { return brief; }
			set { brief = value; }
		}

		[DataField("target")]
		public string Target {
			get { return target; }
			set { target = value; }
		}

		[DataField("type")]
		public int InnerType {
			get { return type; }
			set { type = value; }
		}


		public List<Condition> Preconditions {
			get { return preconditions; }
			set {preconditions = value;}
		}

		public List<Condition> Conditions {
			get { return conditions; }
			set {conditions = value;}
		}

		public List<Condition> Rewards
		{
			get { return rewards; }
			set { rewards = value; }
		}

		/// <summary>
		/// Casts the raw stored int straight to the enum with no range check, so an unknown number
		/// yields an undeclared enum value rather than an error.
		/// </summary>
		public QuestProtocolServer.EnumQuestType Type {
			get { return (QuestProtocolServer.EnumQuestType) InnerType; }
		}
	}

	/// <summary>
	/// 任务条件
	/// </summary>
	[Serializable]
	public class Condition {
		/// <summary>
		/// Storage target for every property below: the public constructor points it at this
		/// instance, the protected one at another Condition.
		/// </summary>
		protected Condition d;

		private int questId;
		private string title;
		private int type;
		private int data0;
		private int data1;
		private int data2;
		private int data3;
		private int data4;
		private int data5;
		private int data6;
		private int data7;
		private int data8;
		private int data9;
			
		public Condition() {
			d = this;
		}

		/// <summary>
		/// A subclass built this way holds no data of its own; for example, setting Data0 on it
		/// writes into c, and c sees the change at once.
		/// </summary>
		protected Condition(Condition c) {
			d = c;
		}
			
		[DataField("questId")]
		public int QuestId {
			get { return d.questId; }
			set { d.questId = value; }
		}

		[DataField("title")]
		public string Title {
			get { return d.title; }
			set { d.title = value; }
		}

		[DataField("type")]
		public int InnerType {
			get { return d.type; }
			set { d.type = value; }
		}

		[DataField("data0")]
		public int Data0 {
			get { return d.data0; }
			set { d.data0 = value; }
		}

		[DataField("data1")]
		public int Data1 {
			get { return d.data1; }
			set { d.data1 = value; }
		}

		[DataField("data2")]
		public int Data2 {
			get { return d.data2; }
			set { d.data2 = value; }
		}

		[DataField("data3")]
		public int Data3 {
			get { return d.data3; }
			set { d.data3 = value; }
		}

		[DataField("data4")]
		public int Data4 {
			get { return d.data4; }
			set { d.data4 = value; }
		}

		[DataField("data5")]
		public int Data5 {
			get { return d.data5; }
			set { d.data5 = value; }
		}

		[DataField("data6")]
		public int Data6 {
			get { return d.data6; }
			set { d.data6 = value; }
		}

		[DataField("data7")]
		public int Data7 {
			get { return d.data7; }
			set { d.data7 = value; }
		}

		[DataField("data8")]
		public int Data8 {
			get { return d.data8; }
			set { d.data8 = value; }
		}

		[DataField("data9")]
		public int Data9 {
			get { return d.data9; }
			set { d.data9 = value; }
		}

		public ConditionType Type {
			get { return (ConditionType) InnerType; }
		}

		/// <summary>
		/// Data0 doubles as a flag: any nonzero value, such as 1 or -1, makes the condition
		/// consumable.
		/// </summary>
		public bool Consumable {
			get {
				return Data0 != 0;
			}
		}

		/// <summary>
		/// Data1 read as a subtype, so Data0 and Data1 carry these meanings whatever the condition
		/// type is.
		/// </summary>
		public ConditionSubType SubType {
			get {
				return (ConditionSubType) Data1;
			}
		}
	}

	/// <summary>
	/// 通过DataReader传送帮会信息
	/// </summary>
	[Serializable]
	public class GuildRank {
		private long rank;
		private int id;
		private string name;
		private int faction;
		private string chairman;
		private decimal reputation;
		private long memberCount;
		private long exp;
		private long city;

		[DataField("rank")]
		public long Rank
		{
			get { return rank; }
			set { rank = value; }
		}

		[DataField("id")]
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		[DataField("name")]
		public string Name {
			get { return name; }
			set { name = value; }
		}

		[DataField("faction")]
		public int Faction
		{
			get { return faction; }
			set { faction = value; }
		}

		[DataField("chairman")]
		public string Chairman {
			get { return chairman; }
			set { chairman = value; }
		}

		[DataField("reputation")]
		public decimal Reputation
		{
			get { return reputation; }
			set { reputation = value; }
		}

		[DataField("memberCount")]
		public long MemberCount
		{
			get { return memberCount; }
			set { memberCount = value; }
		}

		[DataField("exp")]
		public long Exp
		{
			get { return exp; }
			set { exp = value; }
		}

		[DataField("city")]
		public long City
		{
			get { return city; }
			set { city = value; }
		}
	}

	/// <summary>
	/// 交易
	/// </summary>
	[Serializable]
	public class DealItem {
		private int dealID;
		private int userID;
		private int cityID;
		private int resource;
		private int amount;
		private int price;
		private DateTime dealTime;
		private int maxDealSeconds;
		private int status;
		private int guildDeal;
		private int type;
		private int relativeID;

		[DataField("dealID")]
		public int DealID
		{
			get { return dealID; }
			set { dealID = value; }
		}

		[DataField("userID")]
		public int UserID
		{
			get { return userID; }
			set { userID = value; }
		}

		[DataField("cityID")]
		public int CityID
		{
			get { return cityID; }
			set { cityID = value; }
		}

		[DataField("resource")]
		public int Resource {
			get { return resource; }
			set { resource = value; }
		}

		[DataField("amount")]
		public int Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		[DataField("price")]
		public int Price
		{
			get { return price; }
			set { price = value; }
		}

		/// <summary>
		/// Price is in hundredths of the total and rounds up: Amount 150 and Price 7 give 1050 /
		/// 100.0 = 10.5, so 11. The product is formed in int arithmetic before the division, so it
		/// must fit in an int.
		/// </summary>
		public double TotalPrice {
			get { return Math.Ceiling((Amount * Price ) / 100.0); }
		}

		[DataField("dealTime")]
		public DateTime DealTime
		{
			get { return dealTime; }
			set { dealTime = value; }
		}

		[DataField("maxDealSeconds")]
		public int MaxDealSeconds
		{
			get { return maxDealSeconds; }
			set { maxDealSeconds = value; }
		}

		[DataField("status")]
		public int Status
		{
			get { return status; }
			set { status = value; }
		}

		[DataField("guildDeal")]
		public int GuildDeal
		{
			get { return guildDeal; }
			set { guildDeal = value; }
		}

		[DataField("type")]
		public int Type
		{
			get { return type; }
			set { type = value; }
		}

		[DataField("relativeID")]
		public int RelativeID {
			get { return relativeID; }
			set { relativeID = value; }
		}
	}

	[Serializable]
	public class Elohim {
		private int faction;
		private int id;
		private string name;

		/// <summary>
		/// The data field names carry an elohim prefix that the property names lack.
		/// </summary>
		[DataField("elohimFaction")]
		public int Faction
		{
			get { return faction; }
			set { faction = value; }
		}

		[DataField("elohimID")]
		public int ID
		{
			get { return id; }
			set { id = value; }
		}

		[DataField("elohimName")]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
	}

	[Serializable]
	public class GuildConfig {
		private int level;
		private int population;
		private int reputation;
		private int populationlimitation;
		private int skilllimitation;
		private int maxquests;
		private int herolevel;
		private int chairman;
		private int vicechairman;
		private int official;
		private int leader;
		private int member;

		[DataField("level")]
		public int Level
		{
			get { return level; }
			set { level = value; }
		}

		[DataField("population")]
		public int Population
		{
			get { return population; }
			set { population = value; }
		}

		[DataField("reputation")]
		public int Reputation
		{
			get { return reputation; }
			set { reputation = value; }
		}

		[DataField("populationlimitation")]
		public int PopulationLimitation
		{
			get { return populationlimitation; }
			set { populationlimitation = value; }
		}

		[DataField("skilllimitation")]
		public int SkillLimitation
		{
			get { return skilllimitation; }
			set { skilllimitation = value; }
		}

		[DataField("maxquests")]
		public int MaxQuests
		{
			get { return maxquests; }
			set { maxquests = value; }
		}

		[DataField("herolevel")]
		public int HeroLevel
		{
			get { return herolevel; }
			set { herolevel = value; }
		}

		[DataField("chairman")]
		public int Chairman
		{
			get { return chairman; }
			set { chairman = value; }
		}

		[DataField("vicechairman")]
		public int ViceChairman
		{
			get { return vicechairman; }
			set { vicechairman = value; }
		}

		[DataField("official")]
		public int Official
		{
			get { return official; }
			set { official = value; }
		}

		[DataField("leader")]
		public int Leader
		{
			get { return leader; }
			set { leader = value; }
		}

		[DataField("leader")]
		public int Member
		{
			get { return member; }
			set { member = value; }
		}
	}

	[Serializable]
	public class GuildRight {
		private int role;
		private int right;

		[DataField("role")]
		public int Role
		{
			get { return role; }
			set { role = value; }
		}

		[DataField("right")]
		public int Right
		{
			get { return right; }
			set { right = value; }
		}
	}

	[Serializable]
	public class GuildSkillConfig {
		private int skillid;
		private string skillname;
		private int skilllevel;
		private int priceunit;
		private int price;
		private int unit;
		private long fee;
		private int researchhours;
		private int makeminutes;
		private string description;

		[DataField("skillid")]
		public int SkillId
		{
			get { return skillid; }
			set { skillid = value; }
		}

		[DataField("skillname")]
		public string SkillName
		{
			get { return skillname; }
			set { skillname = value; }
		}

		[DataField("skilllevel")]
		public int SkillLevel
		{
			get { return skilllevel; }
			set { skilllevel = value; }
		}

		[DataField("priceunit")]
		public int PriceUnit
		{
			get { return priceunit; }
			set { priceunit = value; }
		}

		[DataField("price")]
		public int Price
		{
			get { return price; }
			set { price = value; }
		}

		[DataField("unit")]
		public int Unit
		{
			get { return unit; }
			set { unit = value; }
		}

		[DataField("fee")]
		public long Fee
		{
			get { return fee; }
			set { fee = value; }
		}

		[DataField("researchhours")]
		public int ResearchHours
		{
			get { return researchhours; }
			set { researchhours = value; }
		}

		[DataField("makeminutes")]
		public int MakeMinutes
		{
			get { return makeminutes; }
			set { makeminutes = value; }
		}

		[DataField("description")]
		public string Description
		{
			get { return description; }
			set { description = value; }
		}
	}


	/// <summary>
	/// 通过DataReader传送君主信息
	/// </summary>
	[Serializable]
	public class EmperorInfo2 {
		private string emperorName;
		private long cityCount;
		private long reputation;
		private string title;

		[DataField("emperorName")]
		public string EmperorName {
			get { return emperorName; }
			set { emperorName = value; }
		}

		[DataField("cityCount")]
		public long CityCount
		{
			get { return cityCount; }
			set { cityCount = value; }
		}

		[DataField("reputation")]
		public long Reputation
		{
			get { return reputation; }
			set { reputation = value; }
		}

		[DataField("title")]
		public string Title
		{
			get { return title; }
			set { title = value; }
		}
	}

	[Serializable]
	public class GuildLevelUpConfig {
		private int level;
		private long gold;
		private int money;
		private long reputation;
		private int membercount;

		[DataField("level")]
		public int Level
		{
			get { return level; }
			set { level = value; }
		}

		[DataField("gold")]
		public long Gold
		{
			get { return gold; }
			set { gold = value; }
		}

		[DataField("money")]
		public int Money
		{
			get { return money; }
			set { money = value; }
		}

		[DataField("reputation")]
		public long Reputation
		{
			get { return reputation; }
			set { reputation = value; }
		}

		[DataField("membercount")]
		public int MemberCount
		{
			get { return membercount; }
			set { membercount = value; }
		}
	}

	public static class SlotMachine 
	{
		/// <summary>
		/// RollLow and RollUp bound the roll in Play to the range 1 to 10000, the same scale as
		/// Reward.Prob.
		/// </summary>
		private const int RollLow = 1;
		private const int RollUp = 10000;
		/// <summary>
		/// Default denominator for Test, making p a percentage.
		/// </summary>
		private const int BaseNum = 100;
		/// <summary>
		/// Same number as 八卦.任意, so Get(Max) always produces a random symbol.
		/// </summary>
		private const int Max = 8;
		private const int 爻 = 4;
		private static System.Security.Cryptography.RandomNumberGenerator rand;
		/// <summary>
		/// Runs once before first use; Init needs rand and stat to exist, so it is called after
		/// they are created, and configs and rewards come from the database at that point.
		/// </summary>
		static SlotMachine()
		{
			rand = new System.Security.Cryptography.RNGCryptoServiceProvider();
			stat = new Dictionary<int, _stat>();
			Init();
		}
		
		/// <summary>
		/// Public, so it can be called again to reload the tables. Only rewards falls back to an
		/// empty list when the load returns null.
		/// </summary>
		public static void Init()
		{
			configs = DbAccess.Instance.LoadSlotMachineConfig();
			rewards = DbAccess.Instance.LoadSlotMachineReward() ?? new List<Reward>();
			// Sorts by Prob from highest to lowest. Play relies on this order: its first match for
			// a roll r is the largest threshold not above r.
			rewards.Sort((Reward r1,Reward r2)=> {
				return r2.Prob.CompareTo(r1.Prob);
			});
		}
		
		/// <summary>
		/// Returns a value in [min, max - 1] from four cryptographic random bytes taken as an
		/// unsigned int; equal bounds return min directly, which also avoids a modulo by zero.
		/// </summary>
		private static uint Next(uint min,uint max)
		{
			if (max == min) return min;
			var bytes = new byte[4];
			rand.GetBytes(bytes);
			var r = BitConverter.ToUInt32(bytes,0);
			if (r == 0) return min;

			return min + r%(max-min);
		}

		/// <summary>
		/// 测试概率
		/// </summary>
		private static bool Test(uint p) 
		{
			// A chance of p out of 100, so Test(30) is true about 30% of the time.
			return Test(p,BaseNum);
		}

		/// <summary>
		/// Draws from 1 to baseNum inclusive; p = 0 never passes and p &gt;= baseNum always passes.
		/// </summary>
		private static bool Test(uint p,uint baseNum) 
		{
			return Next(RollLow,baseNum+1) <= p;
		}
		
		/// <summary>
		/// Makes the upper bound inclusive, so Roll(1, 10000) can return 10000.
		/// </summary>
		private static uint Roll(uint min,uint max) 
		{
			return Next(min,max+1);
		}
		
		/// <summary>
		/// A stored 8 means any symbol; other values are cast as they are.
		/// </summary>
		private static 八卦 Get(int r)
		{
			if (r == 8) {
				// t is 0 to 5 and 5 is remapped to 兑, so the random pick comes from 离, 巽, 艮, 震, 坎
				// and 兑 only.
				var t = Next(0,6);
				if (t == 5) return 八卦.兑;
				return (八卦) t;
			}
			return (八卦) r;
		}

		public enum 爻卦类型 {
			先天 = 0,
			后天 = 1,
		}

		/// <summary>
		/// Values 0 to 7 name the symbols; 任意 marks a wildcard that Get replaces, so it never
		/// reaches the client.
		/// </summary>
		public enum 八卦 {
			离 = 0,
			巽 = 1,
			艮 = 2,
			震 = 3,
			坎 = 4,
			乾 = 5,
			兑 = 6,
			坤 = 7,
			任意 = 8,
		}

		/// <summary>
		/// One price row per play type: Unit 0 charges Fee from the player's money with no daily
		/// cap; any other Unit charges city gold, capped at Limit plays per day.
		/// </summary>
		public class Config 
		{
			private int type;
			private int fee;
			private int unit;
			private int limit;
			
			[DataField("type")]
			public int Type {
				get { return type; }
				set { type = value; }
			}

			[DataField("fee")]
			public int Fee {
				get { return fee; }
				set { fee = value; }
			}

			[DataField("unit")]
			public int Unit {
				get { return unit; }
				set { unit = value; }
			}

			[DataField("limit")]
			public int Limit {
				get { return limit; }
				set { limit = value; }
			}
		}

		/// <summary>
		/// One outcome row. Type matches the play type; First to Fouth are symbol values, with 8
		/// for any; Award is a goods id; a nonzero Important triggers a world broadcast; Prob is
		/// the minimum roll that wins it.
		/// </summary>
		public class Reward 
		{
			private int type;
			private int first;
			private int second;
			private int third;
			private int fouth;
			private int award;
			private int important;
			private int prob;
			
			[DataField("type")]
			public int Type {
				get { return type; }
				set { type = value; }
			}

			[DataField("first")]
			public int First {
				get { return first; }
				set { first = value; }
			}

			[DataField("second")]
			public int Second {
				get { return second; }
				set { second = value; }
			}

			[DataField("third")]
			public int Third {
				get { return third; }
				set { third = value; }
			}

			[DataField("fouth")]
			public int Fouth {
				get { return fouth; }
				set { fouth = value; }
			}

			[DataField("award")]
			public int Award {
				get { return award; }
				set { award = value; }
			}

			[DataField("important")]
			public int Important {
				get { return important; }
				set { important = value; }
			}

			[DataField("prob")]
			public int Prob {
				get { return prob; }
				set { prob = value; }
			}
		}

		/// <summary>
		/// Per-user gold-play counter; time is when the last play happened, so count is only
		/// meaningful for that date.
		/// </summary>
		private class _stat {
			public int count;
			public DateTime time;
		}

		/// <summary>
		/// Keyed by UserID and held only in this static field, so counts start over when the
		/// process restarts.
		/// </summary>
		private static Dictionary<int,_stat> stat;

		private static List<Config> configs;
		private static List<Reward> rewards;

		/// <summary>
		/// Result codes: 0 when the fee was paid, 1 when the player can't pay, 2 when the daily
		/// limit is reached, -1 when no config matches the type. Only the first config with the
		/// type is used.
		/// </summary>
		public static int Check(PlayerInfo p,int type) 
		{
			foreach (var config in configs) {
				if (config.Type == type) {
					if (config.Unit == 0) {
						if(p.Money < config.Fee) return 1;
						// Money is lowered in memory now, and the database change runs later on
						// the queued action.
						p.Money -= config.Fee;
						Action action = () => {
							DbAccess.Instance.ModifyMoney(p.UserID,config.Fee,DbAccess.MoneyLogOp.PlayType);
						};
						DbAccessPool.MainDbAccess.Push(action);
					} else {
						// Gold is checked before the limit, so a player short of gold gets 1 even
						// after reaching the limit.
						if (p.Emperor.CurrentCity.BaseInfo.Gold < config.Fee) return 1;
						_stat s;
						// A new entry starts at count 0 with today's time, so the first play of a
						// new user always passes the limit test.
						if (!stat.TryGetValue(p.UserID, out s)) {
							s = new _stat();
							s.count = 0;
							s.time = DateTime.Now;
							stat.Add(p.UserID, s);
						}
						// With Limit 3 and three plays already made today, this returns 2 and
						// takes no gold.
						if (stat[p.UserID].time.Date == DateTime.Today 
						    && stat[p.UserID].count >= config.Limit) {
							return 2;
						}
						// The first play on a new day clears yesterday's count before
						// incrementing, so the count becomes 1.
						if (stat[p.UserID].time.Date != DateTime.Today) {
							stat[p.UserID].count = 0;
						}
						stat[p.UserID].time = DateTime.Now;
						stat[p.UserID].count ++;
						p.Emperor.CurrentCity.BaseInfo.Gold -= config.Fee;
					}
					return 0;
				}
			}
			return -1;
		} 
		
		/// <summary>
		/// Rolls 1 to 10000 and walks the descending rewards for the first row of this type whose
		/// Prob is at or below the roll. With thresholds 9990, 9000 and 5000, a roll of 9500
		/// matches 9000, and a roll of 4000 matches nothing. On no match it returns false, with
		/// random symbols and award 0.
		/// </summary>
		private static bool Play(爻卦类型 type,out 八卦[] result,out int award,out int important)
		{
			var r = (int)Roll(RollLow,RollUp);
			award = 0;
			important = 0;
			result = new 八卦[4];
			var found = false;
			foreach (var reward in rewards) {
				if (reward.Type == (int)type && r >= reward.Prob) {
					// Rows of the same type that share the matched threshold are gathered so that
					// one of them is picked at random.
					var rs = rewards.FindAll(r1 => {
						return r1.Prob == reward.Prob && r1.Type == reward.Type;
					});
					var find = reward;
					if (rs.Count > 1) {
						// Next(0, Count) gives an index from 0 to Count - 1, so every entry in rs
						// can be chosen.
						find = rs[(int)Next(0,(uint)rs.Count)];
					}
					result[0] = Get(find.First);
					result[1] = Get(find.Second);
					result[2] = Get(find.Third);
					result[3] = Get(find.Fouth);
					award = find.Award;
					important = find.Important;
					found = true;
					break;
				}
			}
			// A losing roll still shows four symbols, each drawn through the wildcard path.
			if (!found) {
				result[0] = Get(Max);
				result[1] = Get(Max);
				result[2] = Get(Max);
				result[3] = Get(Max);
			}
			return found;
		}
		
		/// <summary>
		/// Charging must succeed before any roll. A failed charge sends Check's code with an
		/// unfilled SlotResult, and a paid play sends 0 for a win or 3 for a loss.
		/// </summary>
		public static void Play(PlayerInfo p,int type)
		{
			var r = new MiscProtocolServer.SlotResult();
			var ret = Check(p,type);
			if (ret != 0) {
				FengShenNetwork.Instance.SvSendMsg(p.SessionID,
				                                   MiscProtocolServer.MiscCallback.SendCallback.PlayResult(ret,r));
				return;
			}
			八卦[] result ;
			int award,important;
			// The int play type is cast to 爻卦类型 and compared as an int with Reward.Type, so config
			// and reward rows must use the same type numbers.
			ret = Play((爻卦类型)type,out result,out award,out important) ? 0 : 3;
			r.First = (int) result[0];
			r.Second = (int) result[1];
			r.Third = (int) result[2];
			r.Fouth = (int) result[3];
			r.Award = award;
			FengShenNetwork.Instance.SvSendMsg(p.SessionID,
			                                   MiscProtocolServer.MiscCallback.SendCallback.PlayResult(ret,r));
			// Runs for wins and losses alike, because Check already changed money or city gold.
			Singleton<Misc>.Instance.RefreshEmperorInfo(p);
			Singleton<Misc>.Instance.RefreshCityInfo(p);
			if (ret == 0) {
				var goods = GoodsManager.Instance.GetGoods(award);
				// The award value serves as the goods id here, the same id used above to look up
				// the name for the broadcast.
				p.AsyncReceiptBagGoods(award,1,false, 10, true);
				if (important != 0) {
					Singleton<GuildTable>.Instance.WorldBroadcast(String.Format(ResourceManager.GetString("PlayChat"),p.Emperor.EmperorName,goods.GoodsName));
				}
			}
		} 
	}

	/// <summary>
	/// Holds a single goods id read from the goodsid data field.
	/// </summary>
	public class Gift {
		private int goodsid;

		[DataField("goodsid")]
		public int GoodsId {
			get { return goodsid; }
			set { goodsid = value; }
		}
	}
}
