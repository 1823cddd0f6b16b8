/*
 * Defines the server's map, city, player and technology records, and the binary packet structures
 * sent between processes. Each Pt-prefixed struct or list has a static Write(InStream) and a
 * matching Read(OutStream) that handle fields in one fixed order, so the two methods must change
 * together. Every list type writes its element count as an int before the elements.
 * MapFieldLevelInfoManager is a process-wide singleton that Init fills from a DataTable; lookups
 * then go by field type and level through nested Hashtables. EmperorTechnologyInfo and
 * CityDefenceInfo compute effective values from the owning city's College level, rampart level and
 * strong points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerUtility;
using VirtualWorld;

namespace FengShenServer
{
	/// <summary>
	/// ArrayList of PtAreaInfo values with a count-prefixed wire form; nothing stops other element
	/// types being added.
	/// </summary>
	public class PtAreaList : ArrayList
	{

		/// <summary>
		/// Writes Count as an int, then each element in list order; an empty list writes just the
		/// 0.
		/// </summary>
		static public void Write(InStream ins, PtAreaList v)
		{
			ins.WriteInt(v.Count);
			// The foreach casts each element to PtAreaInfo, so an element of any other type throws
			// InvalidCastException partway through writing.
			foreach(PtAreaInfo each in v)
			{
				PtAreaInfo.Write(ins, each);
			}
		}
		/// <summary>
		/// Always builds a fresh list; reads the count, then that many elements, in the order Write
		/// produced them.
		/// </summary>
		static public void Read(OutStream os, out PtAreaList v)
		{
			v = new PtAreaList();
			int c = os.ReadInt();
			// A count of zero or a negative count gives an empty list, because the loop body never
			// runs.
			for(int i = 0; i < c; i++)
			{
				PtAreaInfo each;
				PtAreaInfo.Read(os, out each);
				v.Add(each);
			}
		}
	}

	/// <summary>
	/// 野外场景等级属性
	/// </summary>
	public class MapFieldLevelInfo
	{
		public MapFieldLevelInfo()
		{
		}

		/// <summary>
		/// FieldType together with Level is the unique key under which MapFieldLevelInfoManager
		/// stores this record.
		/// </summary>
		public EnumMapFieldType FieldType = EnumMapFieldType.Flat;
		/// <summary>级别</summary>
		public int Level = 0;
		/// <summary>威望加成</summary>
		public int AddRate = 0;

		/// <summary>
		/// Filled from the GatherRate column through NullToDouble; it stays 0 when the record comes
		/// from the three-argument AddItem.
		/// </summary>
		public double GatherRate = 0;

		/// <summary>
		/// Like GatherRate, only Init sets this; the int-based AddItem overload leaves it 0.
		/// </summary>
		public int ResourceNum = 0;
	}

	/// <summary>
	/// Field record whose generals sit in a dictionary keyed by general name.
	/// </summary>
	public class AdvFieldInfo
	{
		/// <summary>
		/// Returns false and keeps the existing entry when a general with the same GeneralName is
		/// already present; otherwise adds it and returns true. A null GeneralName makes
		/// Dictionary.ContainsKey throw ArgumentNullException.
		/// </summary>
		public bool AddAdvFieldGeneral(AdvFieldGeneralInfo advFieldGeneral)
		{
			if (AdvFieldGeneralList.ContainsKey(advFieldGeneral.GeneralName))
				return false;
			AdvFieldGeneralList.Add(advFieldGeneral.GeneralName, advFieldGeneral);
			return true;
		}
		/// <summary>
		/// Returns the general stored under name, or null when there is none.
		/// </summary>
		public AdvFieldGeneralInfo GetAdvFieldGeneral(string name)
		{
			if(AdvFieldGeneralList.ContainsKey(name))
				return AdvFieldGeneralList[name] as AdvFieldGeneralInfo;			
			return null;
		}

		public int AdvFieldID = 0;
		public MapPosInfo MapPos = new MapPosInfo();
		public string AdvFieldName = "";
		public int AdvFieldIcon = 0;
		public string AdvFieldDescribe = "";
		public string Geography = "";
		public string Area;
		public int FallCfgClass = 0;
		public int ExpAdd = 0;
		public int SignalFireLevel = 0;
		public int AttSoldierMinRate = 0;

		/// <summary>
		/// Both refresh timestamps start at 1900-01-01, so any span measured from them to the
		/// present is very large until they are first set.
		/// </summary>
		public DateTime LastRefreshTime = Convert.ToDateTime("1900-01-01");
		public DateTime LastRefreshCheckTime = Convert.ToDateTime("1900-01-01");
		/// <summary>
		/// When filled through AddAdvFieldGeneral, each key equals its value's GeneralName.
		/// </summary>
		public Dictionary<string, AdvFieldGeneralInfo> AdvFieldGeneralList = new Dictionary<string, AdvFieldGeneralInfo>();
		public ArmyInfo HoldArmy = null;
		public int CurrTotalPopulation = 0;
	}

	/// <summary>
	/// Two-level index of field level records: field type, then level.
	/// </summary>
	public class MapFieldLevelInfoManager
	{
		/// <summary>
		/// Returns the single instance built by the static field initializer at the bottom of the
		/// class.
		/// </summary>
		public static MapFieldLevelInfoManager Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Outer table maps a boxed EnumMapFieldType to an inner Hashtable, and the inner table
		/// maps a boxed int level to its MapFieldLevelInfo. It stays null until the first AddItem,
		/// and GetItem and GetMaxLevel read it without a null check, so they need at least one
		/// successful add first.
		/// </summary>
		private Hashtable _fieldLevelList = null;

		/// <summary>
		/// Turns each row into a record and adds it in row order. It stops at the first duplicate
		/// (FieldType, Level) pair, logs it and returns false, and rows added before it stay in
		/// place. A null table logs and returns false. An empty table returns true but leaves the
		/// index null.
		/// </summary>
		public bool Init(System.Data.DataTable dt)
		{
			if (dt != null)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					MapFieldLevelInfo item = new MapFieldLevelInfo();
					// The int is cast to the enum without a range check, so a column value outside
					// the enum's defined members is still stored under that numeric key.
					item.FieldType = (EnumMapFieldType)HTBaseFunc.NullToInt(dt.Rows[i]["FieldType"]);
					item.Level = HTBaseFunc.NullToInt(dt.Rows[i]["Level"]);
					item.AddRate = HTBaseFunc.NullToInt(dt.Rows[i]["AddRate"]);
					item.GatherRate = HTBaseFunc.NullToDouble(dt.Rows[i]["GatherRate"]);
					item.ResourceNum = HTBaseFunc.NullToInt(dt.Rows[i]["ResourceNum"]);

					// AddItem fails only when the pair already exists, so the log line names the
					// duplicate type and level.
					if (!AddItem(item))
					{
                        SvLogger.Error("MapFieldLevelInfoManager Init Fail : Info define error, FieldType = {0}, Level = {1}.", item.FieldType, item.Level);
						return false;
					}
				}
				return true;
			}
			else
			{
                SvLogger.Error("MapFieldLevelInfoManager Init Fail : Cannot init with empty datatable.");
				return false;
			}
		}

		/// <summary>
		/// Builds a record from raw ints; GatherRate and ResourceNum stay 0.
		/// </summary>
		public bool AddItem(int iFieldType, int level, int addRate)
		{
			// The cast is required. Hashtable compares keys with Equals, and a boxed int never
			// equals a boxed enum, so an int key would never match entries stored by the other
			// overload.
			EnumMapFieldType fieldType = (EnumMapFieldType)iFieldType;
			if (_fieldLevelList == null)
				_fieldLevelList = new Hashtable();

			Hashtable levelList;
			// An inner table is created the first time a field type is seen.
			if (_fieldLevelList.Contains(fieldType))
				levelList = (Hashtable)_fieldLevelList[fieldType];
			else
			{
				levelList = new Hashtable();
				_fieldLevelList.Add(fieldType, levelList);
			}

			// A duplicate level is rejected, not overwritten.
			if (levelList.Contains(level))
				return false;

			MapFieldLevelInfo item = new MapFieldLevelInfo();
			item.FieldType = fieldType;
			item.Level = level;
			item.AddRate = addRate;
			levelList.Add(level, item);
			return true;
		}

		/// <summary>
		/// Stores the caller's object itself in the index, so later changes to it are visible
		/// through GetItem.
		/// </summary>
		public bool AddItem(MapFieldLevelInfo item)
		{
			if (_fieldLevelList == null)
				_fieldLevelList = new Hashtable();

			Hashtable levelList;
			if (_fieldLevelList.Contains(item.FieldType))
				levelList = (Hashtable)_fieldLevelList[item.FieldType];
			else
			{
				levelList = new Hashtable();
				_fieldLevelList.Add(item.FieldType, levelList);
			}

			if (levelList.Contains(item.Level))
				return false;
			levelList.Add(item.Level, item);
			return true;
		}

		/// <summary>
		/// Returns null when either the field type or the level is absent.
		/// </summary>
		public MapFieldLevelInfo GetItem(EnumMapFieldType fieldType, int level)
		{
			if (_fieldLevelList.Contains(fieldType))
			{
				Hashtable levelList = (Hashtable)_fieldLevelList[fieldType];
				if (levelList.Contains(level))
					return (MapFieldLevelInfo)levelList[level];
				return null;
			}

			return null;
		}

		/// <summary>
		/// Converts to the enum first so the lookup matches the boxed enum keys; passing the raw
		/// int into the outer table would always miss.
		/// </summary>
		public MapFieldLevelInfo GetItem(int iFieldType, int level)
		{
			EnumMapFieldType fieldType = (EnumMapFieldType)iFieldType;
			return GetItem(fieldType, level);
		}

		/// <summary>
		/// Hashtable's indexer returns null for a missing key, so an unknown field type yields 0.
		/// Otherwise it returns the largest level key, starting from 0. For example, levels {1, 3,
		/// 2} give 3, and a type whose only levels are zero or negative also gives 0.
		/// </summary>
		public int GetMaxLevel(EnumMapFieldType fieldType)
		{
			Hashtable levelList = (Hashtable)_fieldLevelList[fieldType];
			if (levelList == null)
				return 0;

			int maxLevel = 0;
			// Unboxing each key to int works because both AddItem overloads store int levels.
			foreach(int level in levelList.Keys)
			{
				if (level > maxLevel)
					maxLevel = level;
			}

			return maxLevel;
		}

		/// <summary>
		/// Created by the static initializer, so Instance is never null.
		/// </summary>
		private static MapFieldLevelInfoManager _instance = new MapFieldLevelInfoManager();
	}

	/// <summary>
	/// Duration sent as four single bytes in the order Day, Hour, Minute, Second, each limited to
	/// 0–255.
	/// </summary>
	public struct PtTimeSpend
	{
		static public void Write(InStream ins, PtTimeSpend v)
		{
			ins.WriteByte(v.Day);
			ins.WriteByte(v.Hour);
			ins.WriteByte(v.Minute);
			ins.WriteByte(v.Second);
		}
		/// <summary>
		/// Reads the four bytes in the same order Write emits them.
		/// </summary>
		static public void Read(OutStream os, out PtTimeSpend v)
		{
			v = new PtTimeSpend();
			v.Day = os.ReadByte();
			v.Hour = os.ReadByte();
			v.Minute = os.ReadByte();
			v.Second = os.ReadByte();
		}
		/// <summary>
		/// 天
		/// </summary>
		public byte Day;
		/// <summary>
		/// 时
		/// </summary>
		public byte Hour;
		/// <summary>
		/// 分
		/// </summary>
		public byte Minute;
		/// <summary>
		/// 秒
		/// </summary>
		public byte Second;
	}
	

	public class CumulateGroupInfo
	{
		public int GroupID = 0;
		public string GroupName = "";
	}

	// 玩家属性
	public struct PtPlayerInfo
	{
		/// <summary>
		/// Field order here is the wire contract with Read. It mixes widths: a bool for Gender, one
		/// byte for Age, ints and strings for the rest.
		/// </summary>
		static public void Write(InStream ins, PtPlayerInfo v)
		{
			ins.WriteInt(v.UserID);
			ins.WriteString(v.LoginName);
			ins.WriteBool(v.Gender);
			ins.WriteInt(v.Money);
			ins.WriteInt(v.GiftCertificate);
			ins.WriteByte(v.Age);
			ins.WriteString(v.Birthday);
			ins.WriteString(v.Constellation);
			ins.WriteString(v.BloodType);
			ins.WriteString(v.BirthCity);
			ins.WriteString(v.BideCity);
			ins.WriteInt(v.OnlineTime);
			ins.WriteString(v.WebUserID);
			ins.WriteInt(v.IsGM);
		}
		/// <summary>
		/// Mirrors Write field by field; inserting or reordering a field in only one of the two
		/// methods shifts every field read after it.
		/// </summary>
		static public void Read(OutStream os, out PtPlayerInfo v)
		{
			v = new PtPlayerInfo();
			v.UserID = os.ReadInt();
			v.LoginName = os.ReadString();
			v.Gender = os.ReadBool();
			v.Money = os.ReadInt();
			v.GiftCertificate = os.ReadInt();
			v.Age = os.ReadByte();
			v.Birthday = os.ReadString();
			v.Constellation = os.ReadString();
			v.BloodType = os.ReadString();
			v.BirthCity = os.ReadString();
			v.BideCity = os.ReadString();
			v.OnlineTime = os.ReadInt();
			v.WebUserID = os.ReadString();
			v.IsGM = os.ReadInt();
		}
		/// <summary>
		/// 用户id
		/// </summary>
		public int UserID;
		/// <summary>
		/// 登录名
		/// </summary>
		public string LoginName;
		/// <summary>
		/// 性别
		/// </summary>
		public bool Gender;
		/// <summary>
		/// 绑定铜币
		/// </summary>
		public int Money;
		/// <summary>
		/// 绑定点券
		/// </summary>
		public int GiftCertificate;
		/// <summary>
		/// 年龄
		/// </summary>
		public byte Age;
		/// <summary>
		/// 生日
		/// </summary>
		public string Birthday;
		/// <summary>
		/// 星座
		/// </summary>
		public string Constellation;
		/// <summary>
		/// 血型
		/// </summary>
		public string BloodType;
		/// <summary>
		/// 出生城市
		/// </summary>
		public string BirthCity;
		/// <summary>
		/// 现居住城市
		/// </summary>
		public string BideCity;
		/// <summary>
		/// 总在线时间（秒）
		/// </summary>
		public int OnlineTime;

		public string WebUserID;

		/// <summary>
		/// Sent as a full int through WriteInt and ReadInt, not as a bool.
		/// </summary>
		public int IsGM;
	}

	/// <summary>
	/// Keeps the position as a MapPosInfo, while the PtFavoriteInfo packet form carries separate
	/// PosX and PosY ints.
	/// </summary>
	public class FavoriteInfo
	{
		public MapPosInfo MapPos;
		public string CollectName;
		public string Describe;
	}

	/// <summary>
	/// 主公职位属性
	/// </summary>
	public class DukePosInfo : LevelRequireBase
	{
		public DukePosInfo()
		{
		}

		/// <summary>职位标识ID</summary>
		public EnumNamed NamedID = EnumNamed.DukePos;
		/// <summary>职位名称</summary>
		public string Name = "";
		/// <summary>等级</summary>
		public int Grade
        {
            // Grade is only an alias for the inherited Level, so setting either one changes both.
            get { return Level; }
            set { Level = value; }
        }
		/// <summary>可入主城市等级限制</summary>
		public int TakeCityLimit = 0;
		/// <summary>工资</summary>
		public ArrayList SalaryList = null;

		/// <summary>
		/// Lazily creates SalaryList, then appends a new entry. It never checks for an existing
		/// entry with the same NamedID and always returns true.
		/// </summary>
		public bool AddSalary(int iNamedID, int payNum)
		{
			SalaryInfo si = new SalaryInfo();
			si.NamedID = (EnumNamed)iNamedID;
			si.PayNum = payNum;
			if(SalaryList == null)
				SalaryList = new ArrayList();
			SalaryList.Add(si);

			return true;
		}

		/// <summary>
		/// Appends the caller's object itself, with the same lazy list creation and no duplicate
		/// check; the result is always true.
		/// </summary>
		public bool AddSalary(SalaryInfo salary)
		{
			if (SalaryList == null)
				SalaryList = new ArrayList();
			SalaryList.Add(salary);

			return true;
		}
	}

	/// <summary>
	/// ArrayList of PtFavoriteInfo with the same count-then-elements wire form as the other Pt
	/// lists.
	/// </summary>
	public class PtFavoriteList : ArrayList
	{
	
		/// <summary>
		/// Writes the count, then each element; an element that is not a PtFavoriteInfo throws
		/// during the foreach cast.
		/// </summary>
		static public void Write(InStream ins, PtFavoriteList v)
		{
			ins.WriteInt(v.Count);
			foreach(PtFavoriteInfo each in v)
			{
				PtFavoriteInfo.Write(ins, each);
			}
		}
		/// <summary>
		/// Returns a new list holding exactly the number of entries read from the count prefix.
		/// </summary>
		static public void Read(OutStream os, out PtFavoriteList v)
		{
			v = new PtFavoriteList();
			int c = os.ReadInt();
			for(int i = 0; i < c; i++)
			{
				PtFavoriteInfo each;
				PtFavoriteInfo.Read(os, out each);
				v.Add(each);
			}
		}
	}

	// 用户收藏属性
	public struct PtFavoriteInfo
	{
		/// <summary>
		/// Wire order is PosX, PosY, CollectName, Describe, and Read below must keep that same
		/// order.
		/// </summary>
		static public void Write(InStream ins, PtFavoriteInfo v)
		{
			ins.WriteInt(v.PosX);
			ins.WriteInt(v.PosY);
			ins.WriteString(v.CollectName);
			ins.WriteString(v.Describe);
		}
		static public void Read(OutStream os, out PtFavoriteInfo v)
		{
			v = new PtFavoriteInfo();
			v.PosX = os.ReadInt();
			v.PosY = os.ReadInt();
			v.CollectName = os.ReadString();
			v.Describe = os.ReadString();
		}
		/// <summary>
		/// 收藏点坐标X
		/// </summary>
		public int PosX;
		/// <summary>
		/// 收藏点坐标Y
		/// </summary>
		public int PosY;
		/// <summary>
		/// 收藏名
		/// </summary>
		public string CollectName;
		/// <summary>
		/// 收藏点描述
		/// </summary>
		public string Describe;
	}

	/// <summary>
	/// 城市资源建筑属性
	/// </summary>
	public class CityResourceBuildInfo : CityBuildInfoBase
	{
	}

	/// <summary>
	/// 皇帝科技属性
	/// </summary>
	public class EmperorTechnologyInfo
	{
		public EmperorTechnologyInfo()
		{
		}

		/// <summary>
		/// 获取科技可用等级
		/// </summary>
		/// <param name="city">魏蜀吴城市信息</param>
		/// <returns>返回科技可用等级</returns>
		public int GetAvailableLevel(PlayerCityInfo city)
		{
			if(city == null || TechnologyItem == null)
				return 0;
			// A city without a College building can use no level at all.
			CityManageBuildInfo cmb = city.GetManageBuild(EnumNamed.College);
			if (cmb == null)
				return 0;
			int availLevel = 0;
			// When Level is 0 or negative the loop never runs and the result is 0.
			for (int i = Level; i > 0; i--)
			{
				TechnologyLevelInfo tli = TechnologyItem.GetLevelInfo(i);
				if (tli == null)
				{
					// A missing level definition ends the search, so levels below that gap are
					// never examined.
					break;
				}
				if (tli.BuildRequireList != null)
				{
					foreach (BuildRequireInfo rl in tli.BuildRequireList)
					{
						// Only the first College entry in the list counts; the inner break ignores
						// any later College entries.
						if (rl.NamedID == EnumNamed.College)
						{
							if (rl.RequireLevel <= cmb.Level)
								availLevel = i;
							break;
						}
					}
					if (availLevel > 0)
					{
						break;
					}
				}
			}

			return availLevel;
		}

		/// <summary>
		/// Forwards to the int overload.
		/// </summary>
		public int GetAddNum(PlayerCityInfo city, EnumNamed checkNamedID)
		{
			return GetAddNum(city, (int)checkNamedID);
		}

		public int GetAddNum(PlayerCityInfo city, int checkNamedID)
		{
			// The bonus comes from the available level computed above, not from the researched
			// Level.
			if (TechnologyItem == null)
				return 0;

			int level = GetAvailableLevel(city);
			TechnologyLevelInfo tli = TechnologyItem.GetLevelInfo(level);
			if (tli == null)
				return 0;

			// Returns the AddNum of the entry for checkNamedID at that level, or 0 when the level
			// or its entry is missing.
			TechnologyLevelAddInfo tla = tli.GetLevelAdd(checkNamedID);
			if (tla == null)
				return 0;

			return tla.AddNum;
		}

		/// <summary>科技定义</summary>
		public TechnologyInfo TechnologyItem = null;
		/// <summary>等级</summary>
		public int Level = 0;
		/// <summary>研究状态</summary>
		public EnumResearchStatus ResearchStatus = EnumResearchStatus.Normal;
		/// <summary>开始研究时间</summary>
		public DateTime ResearchStartTime = Convert.ToDateTime("1900-01-01");
		/// <summary>研究时间(开始时城市资源建设状态)</summary>
		public TimeSpendInfo ResearchSpend;
		/// <summary>研究城市ID</summary>
		public int ResearchCityID = 0;
		/// <summary>研究计时器ID</summary>
		public long ResearchTimerID = -1;
	}

	/// <summary>
	/// 城市军队训练属性
	/// </summary>
	public class CitySoldierTrainInfo
	{
		/// <summary>所属城市</summary>
		public PlayerCityInfo City = null;
		/// <summary>征召ID</summary>
		public string RecruitID = "";
		/// <summary>建筑</summary>
		public CityManageBuildInfo Barracks = null;
		/// <summary>兵种</summary>
		public SoldierInfo SoldierItem = null;
		/// <summary>征召数量</summary>
		public int RecruitNum = 0;
		/// <summary>征召时间</summary>
		public DateTime RecruitTime = DateTime.Now;
		/// <summary>开始训练时间</summary>
		public DateTime TrainStartTime = Convert.ToDateTime("1900-01-01");
		/// <summary>消耗时间(开始时城市资源建设状态)</summary>
		public TimeSpendInfo TrainSpend;
		/// <summary>训练计时器ID</summary>
		public long TrainTimerID = -1;
		/// <summary>已加速次数</summary>
		public int Accelerated = 0;
    }

	/// <summary>
	/// 城市防御属性
	/// </summary>
	public class CityDefenceInfo
	{
		/// <summary>所属城市</summary>
		public PlayerCityInfo City = null;
		/// <summary>防御建筑定义</summary>
		public DefenceInfo DefenceItem = null;
		/// <summary>数量</summary>
		public int Num = 0;
		/// <summary>
		/// 获得生命值
		/// </summary>
		public int GetDefenceLife()
		{
			// Returns the per-unit value from the definition unchanged; Num is not multiplied in.
			// DefenceItem must be set, or the call throws.
			int life = DefenceItem.Life;
		
			return life;
		}

		/// <summary>
		/// 获取攻击值
		/// </summary>
		public int GetDefenceAtt()
		{
			// Same as life: the definition's attack value is returned with no adjustment.
			int att = DefenceItem.Att;
			
			return att;

		}

		/// <summary>
		/// 获取防御值
		/// </summary>
		public int GetDefenceDef()
		{
			// The rampart bonus is an integer percentage that truncates. For example, def 50 with
			// a 20 rate gives 50 + 1000/100 = 60, and def 7 with a 15 rate gives 7 + 105/100 = 8.
			// City and City.BaseInfo must be non-null.
			int def = DefenceItem.Def;

            RampartLevelInfo rampartLv = RampartLevelInfoManager.Instance.GetItem(City.BaseInfo.RampartLevel);
            if (rampartLv != null)
            {
                def += def * rampartLv.RecoveryAddRate / 100;
            }

			return def;

		}

		/// <summary>
		/// 获取射程值
		/// </summary>
		public int GetDefenceShot()
		{
			// Applies the rampart percentage first, then adds 10% of the already raised value when
			// the city has exactly three strong points. Example: base 10 with a 20 rate gives 12;
			// with three strong points it becomes 12 + (int)1.2 = 13.
			int shot = DefenceItem.Shot;
			
			RampartLevelInfo rampartLv = RampartLevelInfoManager.Instance.GetItem(
					City.BaseInfo.RampartLevel);
			if (rampartLv != null)
			{
				shot += shot * rampartLv.ShotDistanceAddRate / 100;
			}

			// The test is equality, so only a count of exactly 3 earns the bonus, and 4 earns
			// nothing.
			if (City.GetStrongPointCnt() == 3)
			{
				
				shot += (int)(shot * 0.1);
			}


			return shot;
		}

		/// <summary>
		/// 获取修复率
		/// </summary>
		public int GetDefenceRepairRate()
		{
			// Returns the definition's repair rate with no city-based adjustment.
			int repairRate = DefenceItem.RepairRate;
			
			return repairRate;
		}
	}

	/// <summary>
	/// 城市防御建筑属性
	/// </summary>
	public class CityDefenceBuildInfo
	{
		/// <summary>
		/// Copies every field by plain assignment, except that City is replaced with cityCopy.
		/// DefenceItem therefore points to the same definition object as the source.
		/// </summary>
		public CityDefenceBuildInfo DbSaveClone(PlayerCityInfo cityCopy)
		{
			CityDefenceBuildInfo copy = new CityDefenceBuildInfo();
			copy.City = cityCopy;
			copy.BuildID = BuildID;
			copy.DefenceItem = DefenceItem;
			copy.BuildNum = BuildNum;
			copy.LayoutTime = LayoutTime;
			copy.BuildStartTime = BuildStartTime;
			copy.BuildSpend = BuildSpend;
			copy.BuildTimerID = BuildTimerID;
			copy.Accelerated = Accelerated;
			return copy;
		}

		/// <summary>所属城市</summary>
		public PlayerCityInfo City = null;
		/// <summary>建筑ID</summary>
		public string BuildID = "";
		/// <summary>防御建筑定义</summary>
		public DefenceInfo DefenceItem = null;
		/// <summary>建筑数量</summary>
		public int BuildNum = 0;
		/// <summary>布局时间</summary>
		public DateTime LayoutTime = DateTime.Now;
		/// <summary>开始建设时间</summary>
		public DateTime BuildStartTime = Convert.ToDateTime("1900-01-01");
		/// <summary>建设消耗时间(开始时城市资源建设状态)</summary>
		public TimeSpendInfo BuildSpend;
		/// <summary>建设计时器ID</summary>
		public long BuildTimerID = -1;
		/// <summary>已加速次数</summary>
		public int Accelerated = 0;
	}

	/// <summary>
	/// Four ints sent in the order SoldierID, Num, InjuredNum, FleeNum, and Read uses the same
	/// order.
	/// </summary>
	public struct PtCitySoldierInfo
	{
		static public void Write(InStream ins, PtCitySoldierInfo v)
		{
			ins.WriteInt(v.SoldierID);
			ins.WriteInt(v.Num);
			ins.WriteInt(v.InjuredNum);
			ins.WriteInt(v.FleeNum);
		}
		static public void Read(OutStream os, out PtCitySoldierInfo v)
		{
			v = new PtCitySoldierInfo();
			v.SoldierID = os.ReadInt();
			v.Num = os.ReadInt();
			v.InjuredNum = os.ReadInt();
			v.FleeNum = os.ReadInt();
		}
		/// <summary>
		/// 兵种ID
		/// </summary>
		public int SoldierID;
		/// <summary>
		/// 军队数量
		/// </summary>
		public int Num;
		/// <summary>
		/// 受伤数量
		/// </summary>
		public int InjuredNum;
		/// <summary>
		/// 逃跑数量
		/// </summary>
		public int FleeNum;
	}

	/// <summary>
	/// 城市仓库保存率信息，如不在列表中则保存率为0
	/// </summary>
	public class DepotSaveRateInfo
	{
		public DepotSaveRateInfo()
		{
		}

		/// <summary>
		/// Sets both fields in one step; the parameterless constructor keeps None and 0.
		/// </summary>
		public DepotSaveRateInfo(EnumNamed resourceNamedID, int saveRate)
		{
			ResourceNamedID = resourceNamedID;
			SaveRate = saveRate;
		}

		/// <summary>资源类型</summary>
		public EnumNamed ResourceNamedID = EnumNamed.None;
		/// <summary>保存率(百分比)</summary>
		public int SaveRate = 0;
	}

	/// <summary>
	/// 城市防御战术信息
	/// </summary>
	public class CityDefenceTacticsInfo
	{
		public int DefenceClass = 0;
		/// <summary>
		/// It is the only field in this class that starts at 1 instead of 0.
		/// </summary>
		public int TacticsType = 1;
		public int GoWarOrder = 0;
		public bool GoWarWithSoldier = false;
		/// <summary>
		/// There are five general slots, each paired with the MagicUse value whose number matches;
		/// an empty name is the default.
		/// </summary>
		public string General1 = "";
		public int MagicUse1 = 0;
		public string General2 = "";
		public int MagicUse2 = 0;
		public string General3 = "";
		public int MagicUse3 = 0;
		public string General4 = "";
		public int MagicUse4 = 0;
		public string General5 = "";
		public int MagicUse5 = 0;
		
	}

	/// <summary>
	/// The packet has four blocks of 14 values, for food, wood, stone and iron in that order. Each
	/// block is 13 ints plus one byte for OpenRate, at the sixth position. After the blocks come
	/// seven population ints, the trend enum, a double for ProduceEfficiency and the depot space
	/// int.
	/// </summary>
	public struct PtCityResourceInfo
	{
		/// <summary>
		/// Each OpenRate travels as a single byte, so a percentage written here is limited to
		/// 0–255.
		/// </summary>
		static public void Write(InStream ins, PtCityResourceInfo v)
		{
			ins.WriteInt(v.FoodNum);
			ins.WriteInt(v.FoodUpperLimit);
			ins.WriteInt(v.FoodProduceAbility);
			ins.WriteInt(v.FoodMaxPopulation);
			ins.WriteInt(v.FoodNeedPopulation);
			ins.WriteByte(v.FoodOpenRate);
			ins.WriteInt(v.FoodBaseOutput);
			ins.WriteInt(v.FoodNatureAdd);
			ins.WriteInt(v.FoodTechAdd);
			ins.WriteInt(v.FoodArmyAdd);
			ins.WriteInt(v.FoodGeneralAdd);
			ins.WriteInt(v.FoodFieldAdd);
			ins.WriteInt(v.FoodCimeliaAdd);
			ins.WriteInt(v.FoodTotalOutput);
			ins.WriteInt(v.WoodNum);
			ins.WriteInt(v.WoodUpperLimit);
			ins.WriteInt(v.WoodProduceAbility);
			ins.WriteInt(v.WoodMaxPopulation);
			ins.WriteInt(v.WoodNeedPopulation);
			ins.WriteByte(v.WoodOpenRate);
			ins.WriteInt(v.WoodBaseOutput);
			ins.WriteInt(v.WoodNatureAdd);
			ins.WriteInt(v.WoodTechAdd);
			ins.WriteInt(v.WoodArmyAdd);
			ins.WriteInt(v.WoodGeneralAdd);
			ins.WriteInt(v.WoodFieldAdd);
			ins.WriteInt(v.WoodCimeliaAdd);
			ins.WriteInt(v.WoodTotalOutput);
			ins.WriteInt(v.StoneNum);
			ins.WriteInt(v.StoneUpperLimit);
			ins.WriteInt(v.StoneProduceAbility);
			ins.WriteInt(v.StoneMaxPopulation);
			ins.WriteInt(v.StoneNeedPopulation);
			ins.WriteByte(v.StoneOpenRate);
			ins.WriteInt(v.StoneBaseOutput);
			ins.WriteInt(v.StoneNatureAdd);
			ins.WriteInt(v.StoneTechAdd);
			ins.WriteInt(v.StoneArmyAdd);
			ins.WriteInt(v.StoneGeneralAdd);
			ins.WriteInt(v.StoneFieldAdd);
			ins.WriteInt(v.StoneCimeliaAdd);
			ins.WriteInt(v.StoneTotalOutput);
			ins.WriteInt(v.IronNum);
			ins.WriteInt(v.IronUpperLimit);
			ins.WriteInt(v.IronProduceAbility);
			ins.WriteInt(v.IronMaxPopulation);
			ins.WriteInt(v.IronNeedPopulation);
			ins.WriteByte(v.IronOpenRate);
			ins.WriteInt(v.IronBaseOutput);
			ins.WriteInt(v.IronNatureAdd);
			ins.WriteInt(v.IronTechAdd);
			ins.WriteInt(v.IronArmyAdd);
			ins.WriteInt(v.IronGeneralAdd);
			ins.WriteInt(v.IronFieldAdd);
			ins.WriteInt(v.IronCimeliaAdd);
			ins.WriteInt(v.IronTotalOutput);
			ins.WriteInt(v.Population);
			ins.WriteInt(v.PopulationUpperLimit);
			ins.WriteInt(v.MaxPopulation);
			ins.WriteInt(v.NeedPopulation);
			ins.WriteInt(v.BuildPopulation);
			ins.WriteInt(v.AvailablePopulation);
			ins.WriteInt(v.IdlePopulation);
			// The enum goes through the shared METHOD helper, so its width on the wire is set
			// there and not in this struct.
			METHOD.EnumChangeTrend_Write(ins, v.PopulationChangeTrend);
			ins.WriteDouble(v.ProduceEfficiency);
			ins.WriteInt(v.DepotTotalSpace);
		}
		/// <summary>
		/// Reads back in the exact order Write emits; any new field has to go into both methods at
		/// the same position.
		/// </summary>
		static public void Read(OutStream os, out PtCityResourceInfo v)
		{
			v = new PtCityResourceInfo();
			v.FoodNum = os.ReadInt();
			v.FoodUpperLimit = os.ReadInt();
			v.FoodProduceAbility = os.ReadInt();
			v.FoodMaxPopulation = os.ReadInt();
			v.FoodNeedPopulation = os.ReadInt();
			v.FoodOpenRate = os.ReadByte();
			v.FoodBaseOutput = os.ReadInt();
			v.FoodNatureAdd = os.ReadInt();
			v.FoodTechAdd = os.ReadInt();
			v.FoodArmyAdd = os.ReadInt();
			v.FoodGeneralAdd = os.ReadInt();
			v.FoodFieldAdd = os.ReadInt();
			v.FoodCimeliaAdd = os.ReadInt();
			v.FoodTotalOutput = os.ReadInt();
			v.WoodNum = os.ReadInt();
			v.WoodUpperLimit = os.ReadInt();
			v.WoodProduceAbility = os.ReadInt();
			v.WoodMaxPopulation = os.ReadInt();
			v.WoodNeedPopulation = os.ReadInt();
			v.WoodOpenRate = os.ReadByte();
			v.WoodBaseOutput = os.ReadInt();
			v.WoodNatureAdd = os.ReadInt();
			v.WoodTechAdd = os.ReadInt();
			v.WoodArmyAdd = os.ReadInt();
			v.WoodGeneralAdd = os.ReadInt();
			v.WoodFieldAdd = os.ReadInt();
			v.WoodCimeliaAdd = os.ReadInt();
			v.WoodTotalOutput = os.ReadInt();
			v.StoneNum = os.ReadInt();
			v.StoneUpperLimit = os.ReadInt();
			v.StoneProduceAbility = os.ReadInt();
			v.StoneMaxPopulation = os.ReadInt();
			v.StoneNeedPopulation = os.ReadInt();
			v.StoneOpenRate = os.ReadByte();
			v.StoneBaseOutput = os.ReadInt();
			v.StoneNatureAdd = os.ReadInt();
			v.StoneTechAdd = os.ReadInt();
			v.StoneArmyAdd = os.ReadInt();
			v.StoneGeneralAdd = os.ReadInt();
			v.StoneFieldAdd = os.ReadInt();
			v.StoneCimeliaAdd = os.ReadInt();
			v.StoneTotalOutput = os.ReadInt();
			v.IronNum = os.ReadInt();
			v.IronUpperLimit = os.ReadInt();
			v.IronProduceAbility = os.ReadInt();
			v.IronMaxPopulation = os.ReadInt();
			v.IronNeedPopulation = os.ReadInt();
			v.IronOpenRate = os.ReadByte();
			v.IronBaseOutput = os.ReadInt();
			v.IronNatureAdd = os.ReadInt();
			v.IronTechAdd = os.ReadInt();
			v.IronArmyAdd = os.ReadInt();
			v.IronGeneralAdd = os.ReadInt();
			v.IronFieldAdd = os.ReadInt();
			v.IronCimeliaAdd = os.ReadInt();
			v.IronTotalOutput = os.ReadInt();
			v.Population = os.ReadInt();
			v.PopulationUpperLimit = os.ReadInt();
			v.MaxPopulation = os.ReadInt();
			v.NeedPopulation = os.ReadInt();
			v.BuildPopulation = os.ReadInt();
			v.AvailablePopulation = os.ReadInt();
			v.IdlePopulation = os.ReadInt();
			// The out argument can target a field of v directly because v is fully assigned a few
			// lines above.
			METHOD.EnumChangeTrend_Read(os, out v.PopulationChangeTrend);
			v.ProduceEfficiency = os.ReadDouble();
			v.DepotTotalSpace = os.ReadInt();
		}
		/// <summary>
		/// 粮草
		/// </summary>
		public int FoodNum;
		/// <summary>
		/// 粮草上限
		/// </summary>
		public int FoodUpperLimit;
		/// <summary>
		/// 粮草生产能力(小时)
		/// </summary>
		public int FoodProduceAbility;
		/// <summary>
		/// 粮草最大人力
		/// </summary>
		public int FoodMaxPopulation;
		/// <summary>
		/// 粮草需要人力
		/// </summary>
		public int FoodNeedPopulation;
		/// <summary>
		/// 粮草开放比例(百分比)
		/// </summary>
		public byte FoodOpenRate;
		/// <summary>
		/// 粮草基准产量(小时)
		/// </summary>
		public int FoodBaseOutput;
		/// <summary>
		/// 自然产出加成(小时)
		/// </summary>
		public int FoodNatureAdd;
		/// <summary>
		/// 科技加成产量(小时)
		/// </summary>
		public int FoodTechAdd;
		/// <summary>
		/// 军队加成产量(小时)
		/// </summary>
		public int FoodArmyAdd;
		/// <summary>
		/// 武将加成产量(小时)
		/// </summary>
		public int FoodGeneralAdd;
		/// <summary>
		/// 场地加成产量(小时)
		/// </summary>
		public int FoodFieldAdd;
		/// <summary>
		/// 至宝加成产量(小时)
		/// </summary>
		public int FoodCimeliaAdd;
		/// <summary>
		/// 粮草总产量(小时)
		/// </summary>
		public int FoodTotalOutput;
		/// <summary>
		/// 木材
		/// </summary>
		public int WoodNum;
		/// <summary>
		/// 木材上限
		/// </summary>
		public int WoodUpperLimit;
		/// <summary>
		/// 木材生产能力(小时)
		/// </summary>
		public int WoodProduceAbility;
		/// <summary>
		/// 木材最大人力
		/// </summary>
		public int WoodMaxPopulation;
		/// <summary>
		/// 木材需要人力
		/// </summary>
		public int WoodNeedPopulation;
		/// <summary>
		/// 木材开放比例(百分比)
		/// </summary>
		public byte WoodOpenRate;
		/// <summary>
		/// 木材基准产量(小时)
		/// </summary>
		public int WoodBaseOutput;
		/// <summary>
		/// 自然产出加成(小时)
		/// </summary>
		public int WoodNatureAdd;
		/// <summary>
		/// 科技加成产量(小时)
		/// </summary>
		public int WoodTechAdd;
		/// <summary>
		/// 军队加成产量(小时)
		/// </summary>
		public int WoodArmyAdd;
		/// <summary>
		/// 武将加成产量(小时)
		/// </summary>
		public int WoodGeneralAdd;
		/// <summary>
		/// 场地加成产量(小时)
		/// </summary>
		public int WoodFieldAdd;
		/// <summary>
		/// 至宝加成产量(小时)
		/// </summary>
		public int WoodCimeliaAdd;
		/// <summary>
		/// 木材总产量(小时)
		/// </summary>
		public int WoodTotalOutput;
		/// <summary>
		/// 石料
		/// </summary>
		public int StoneNum;
		/// <summary>
		/// 石料上限
		/// </summary>
		public int StoneUpperLimit;
		/// <summary>
		/// 石料生产能力(小时)
		/// </summary>
		public int StoneProduceAbility;
		/// <summary>
		/// 石料最大人力
		/// </summary>
		public int StoneMaxPopulation;
		/// <summary>
		/// 石料需要人力
		/// </summary>
		public int StoneNeedPopulation;
		/// <summary>
		/// 石料开放比例(百分比)
		/// </summary>
		public byte StoneOpenRate;
		/// <summary>
		/// 石料基准产量(小时)
		/// </summary>
		public int StoneBaseOutput;
		/// <summary>
		/// 自然产出加成(小时)
		/// </summary>
		public int StoneNatureAdd;
		/// <summary>
		/// 科技加成产量(小时)
		/// </summary>
		public int StoneTechAdd;
		/// <summary>
		/// 军队加成产量(小时)
		/// </summary>
		public int StoneArmyAdd;
		/// <summary>
		/// 武将加成产量(小时)
		/// </summary>
		public int StoneGeneralAdd;
		/// <summary>
		/// 场地加成产量(小时)
		/// </summary>
		public int StoneFieldAdd;
		/// <summary>
		/// 至宝加成产量(小时)
		/// </summary>
		public int StoneCimeliaAdd;
		/// <summary>
		/// 石料总产量(小时)
		/// </summary>
		public int StoneTotalOutput;
		/// <summary>
		/// 铁器
		/// </summary>
		public int IronNum;
		/// <summary>
		/// 铁器上限
		/// </summary>
		public int IronUpperLimit;
		/// <summary>
		/// 铁器生产能力(小时)
		/// </summary>
		public int IronProduceAbility;
		/// <summary>
		/// 铁器最大人力
		/// </summary>
		public int IronMaxPopulation;
		/// <summary>
		/// 铁器需要人力
		/// </summary>
		public int IronNeedPopulation;
		/// <summary>
		/// 铁器开放比例(百分比)
		/// </summary>
		public byte IronOpenRate;
		/// <summary>
		/// 铁器基准产量(小时)
		/// </summary>
		public int IronBaseOutput;
		/// <summary>
		/// 自然产出加成(小时)
		/// </summary>
		public int IronNatureAdd;
		/// <summary>
		/// 科技加成产量(小时)
		/// </summary>
		public int IronTechAdd;
		/// <summary>
		/// 军队加成产量(小时)
		/// </summary>
		public int IronArmyAdd;
		/// <summary>
		/// 武将加成产量(小时)
		/// </summary>
		public int IronGeneralAdd;
		/// <summary>
		/// 场地加成产量(小时)
		/// </summary>
		public int IronFieldAdd;
		/// <summary>
		/// 至宝加成产量(小时)
		/// </summary>
		public int IronCimeliaAdd;
		/// <summary>
		/// 铁器总产量(小时)
		/// </summary>
		public int IronTotalOutput;
		/// <summary>
		/// 所有人力
		/// </summary>
		public int Population;
		/// <summary>
		/// 人力上限
		/// </summary>
		public int PopulationUpperLimit;
		/// <summary>
		/// 最大可用人力
		/// </summary>
		public int MaxPopulation;
		/// <summary>
		/// 所有资源需要人力
		/// </summary>
		public int NeedPopulation;
		/// <summary>
		/// 建筑需要人力
		/// </summary>
		public int BuildPopulation;
		/// <summary>
		/// 剩余可用人力
		/// </summary>
		public int AvailablePopulation;
		/// <summary>
		/// 空闲人力
		/// </summary>
		public int IdlePopulation;
		/// <summary>
		/// 人力变化趋势
		/// </summary>
		public EnumChangeTrend PopulationChangeTrend;
		/// <summary>
		/// 士气
		/// </summary>
		public double ProduceEfficiency;
		/// <summary>
		/// 仓库总空间
		/// </summary>
		public int DepotTotalSpace;
	}

	/// <summary>
	/// ArrayList of PtCityResourceBuildInfo, written as a count followed by the elements.
	/// </summary>
	public class PtCityResourceBuildList : ArrayList
	{
	
		/// <summary>
		/// Every element must be a PtCityResourceBuildInfo, or the foreach cast throws.
		/// </summary>
		static public void Write(InStream ins, PtCityResourceBuildList v)
		{
			ins.WriteInt(v.Count);
			foreach(PtCityResourceBuildInfo each in v)
			{
				PtCityResourceBuildInfo.Write(ins, each);
			}
		}
		/// <summary>
		/// Reads the count, then that many structs, appending each to a new list.
		/// </summary>
		static public void Read(OutStream os, out PtCityResourceBuildList v)
		{
			v = new PtCityResourceBuildList();
			int c = os.ReadInt();
			for(int i = 0; i < c; i++)
			{
				PtCityResourceBuildInfo each;
				PtCityResourceBuildInfo.Read(os, out each);
				v.Add(each);
			}
		}
	}

	// 城市资源建筑属性
	public struct PtCityResourceBuildInfo
	{
		/// <summary>
		/// Writes the building enum, two bytes for Position and Level, the status enum, and the
		/// start time as a string. It then writes the four-byte PtTimeSpend and finally the
		/// remaining time as an int.
		/// </summary>
		static public void Write(InStream ins, PtCityResourceBuildInfo v)
		{
			METHOD.EnumNamed_Write(ins, v.BuildNamedID);
			ins.WriteByte(v.Position);
			ins.WriteByte(v.Level);
			METHOD.EnumBuildStatus_Write(ins, v.BuildStatus);
			ins.WriteString(v.BuildStartTime);
			PtTimeSpend.Write(ins, v.BuildSpend);
			ins.WriteInt(v.BuildSpendLeft);
		}
		/// <summary>
		/// Mirrors Write, including the nested PtTimeSpend read at the same point.
		/// </summary>
		static public void Read(OutStream os, out PtCityResourceBuildInfo v)
		{
			v = new PtCityResourceBuildInfo();
			METHOD.EnumNamed_Read(os, out v.BuildNamedID);
			v.Position = os.ReadByte();
			v.Level = os.ReadByte();
			METHOD.EnumBuildStatus_Read(os, out v.BuildStatus);
			v.BuildStartTime = os.ReadString();
			PtTimeSpend.Read(os, out v.BuildSpend);
			v.BuildSpendLeft = os.ReadInt();
		}
		/// <summary>
		/// 建筑名称定义
		/// </summary>
		public EnumNamed BuildNamedID;
		/// <summary>
		/// 位置
		/// </summary>
		public byte Position;
		/// <summary>
		/// 等级
		/// </summary>
		public byte Level;
		/// <summary>
		/// 建筑状态
		/// </summary>
		public EnumBuildStatus BuildStatus;
		/// <summary>
		/// 建设开始时间
		/// </summary>
		public string BuildStartTime;
		/// <summary>
		/// 建设所需时间
		/// </summary>
		public PtTimeSpend BuildSpend;
		/// <summary>
		/// 建设剩余时间
		/// </summary>
		public int BuildSpendLeft;
	}

	public class PtCityManageBuildList : ArrayList
	{
	
		static public void Write(InStream ins, PtCityManageBuildList v)
		{
			ins.WriteInt(v.Count);
			foreach(PtCityManageBuildInfo each in v)
			{
				PtCityManageBuildInfo.Write(ins, each);
			}
		}
		static public void Read(OutStream os, out PtCityManageBuildList v)
		{
			v = new PtCityManageBuildList();
			int c = os.ReadInt();
			for(int i = 0; i < c; i++)
			{
				PtCityManageBuildInfo each;
				PtCityManageBuildInfo.Read(os, out each);
				v.Add(each);
			}
		}
	}

	// 城市管理建筑属性
	public struct PtCityManageBuildInfo
	{
		/// <summary>
		/// Same layout as the resource building packet, except that the OperData string sits
		/// between Level and BuildStatus. The two packet forms therefore cannot be read with each
		/// other's Read.
		/// </summary>
		static public void Write(InStream ins, PtCityManageBuildInfo v)
		{
			METHOD.EnumNamed_Write(ins, v.BuildNamedID);
			ins.WriteByte(v.Position);
			ins.WriteByte(v.Level);
			ins.WriteString(v.OperData);
			METHOD.EnumBuildStatus_Write(ins, v.BuildStatus);
			ins.WriteString(v.BuildStartTime);
			PtTimeSpend.Write(ins, v.BuildSpend);
			ins.WriteInt(v.BuildSpendLeft);
		}
		static public void Read(OutStream os, out PtCityManageBuildInfo v)
		{
			v = new PtCityManageBuildInfo();
			METHOD.EnumNamed_Read(os, out v.BuildNamedID);
			v.Position = os.ReadByte();
			v.Level = os.ReadByte();
			v.OperData = os.ReadString();
			METHOD.EnumBuildStatus_Read(os, out v.BuildStatus);
			v.BuildStartTime = os.ReadString();
			PtTimeSpend.Read(os, out v.BuildSpend);
			v.BuildSpendLeft = os.ReadInt();
		}
		/// <summary>
		/// 建筑名称定义
		/// </summary>
		public EnumNamed BuildNamedID;
		/// <summary>
		/// 位置
		/// </summary>
		public byte Position;
		/// <summary>
		/// 等级
		/// </summary>
		public byte Level;
		/// <summary>
		/// Free-form string whose position in the wire order is fixed by Write and Read.
		/// </summary>
		public string OperData;
		/// <summary>
		/// 建筑状态
		/// </summary>
		public EnumBuildStatus BuildStatus;
		/// <summary>
		/// 建设开始时间
		/// </summary>
		public string BuildStartTime;
		/// <summary>
		/// 建设所需时间
		/// </summary>
		public PtTimeSpend BuildSpend;
		/// <summary>
		/// 建设剩余时间
		/// </summary>
		public int BuildSpendLeft;
	}

	/// <summary>
	/// ArrayList of PtCityFieldInfo with the same count-prefixed layout as the other lists.
	/// </summary>
	public class PtCityFieldList : ArrayList
	{
	
		/// <summary>
		/// Writes Count, then each element through PtCityFieldInfo.Write; a foreign element type
		/// throws during the cast.
		/// </summary>
		static public void Write(InStream ins, PtCityFieldList v)
		{
			ins.WriteInt(v.Count);
			foreach(PtCityFieldInfo each in v)
			{
				PtCityFieldInfo.Write(ins, each);
			}
		}
		/// <summary>
		/// Builds a new list from the count prefix and that many PtCityFieldInfo reads.
		/// </summary>
		static public void Read(OutStream os, out PtCityFieldList v)
		{
			v = new PtCityFieldList();
			int c = os.ReadInt();
			for(int i = 0; i < c; i++)
			{
				PtCityFieldInfo each;
				PtCityFieldInfo.Read(os, out each);
				v.Add(each);
			}
		}
	}
}
