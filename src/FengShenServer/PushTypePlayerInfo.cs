/*
 * Reads and writes city-related records on the VirtualWorld streams, and computes hourly resource
 * output for a city. Each list class writes an int count, then each element through its struct's
 * static Write, and its Read reads the count back and rebuilds the list in the same order. Each
 * struct's Write and Read handle the same fields in the same order, because the stream carries
 * only values, with no field names or tags. ResourceProduceInfo holds raw production figures and
 * derives population needs, an efficiency factor, base output, bonuses and totals from them on
 * every property access. DefenceInfo holds the numbers that describe one defence facility.
 */
using System;
using System.Collections;

namespace FengShenServer
{
    /// <summary>
    /// Untyped ArrayList expected to hold boxed PtCityEnslaveInfo values; the foreach in Write
    /// casts each item, so an element of any other type throws InvalidCastException partway through
    /// writing.
    /// </summary>
    public class PtCityEnslaveList :ArrayList
    {
        public static void Write(VirtualWorld.InStream ins , PtCityEnslaveList v)
        {
            // The count prefix is what tells Read how many elements follow; an empty list is
            // written as just the count 0.
            ins.WriteInt(v.Count);
            foreach (PtCityEnslaveInfo item in v)
            {   PtCityEnslaveInfo.Write(ins, item);
            }
        }
        /// <summary>
        /// Always returns a new list; a count of zero or less skips the loop and yields an empty
        /// list rather than null.
        /// </summary>
        public static void Read(VirtualWorld.OutStream os, out PtCityEnslaveList v)
        {
        	v = new PtCityEnslaveList();
            int iCount = os.ReadInt();
            // Elements are appended in stream order, so the list comes back in the order Write
            // produced it.
            for (int n = 0; n < iCount ; n++)
            {   PtCityEnslaveInfo item;
                PtCityEnslaveInfo.Read(os, out item);
                v.Add(item);
            }
        } 
    }
    /// <summary>
    /// One conquered-city entry, passed by value; Reputation and EnslaveTime are strings on the
    /// wire, while EnslaveSeconds carries the elapsed time as an int.
    /// </summary>
    public struct PtCityEnslaveInfo
    {	
        public int UserID; //玩家ID
		public string EmperorName; //君主姓名
		public byte Gender; //君主性别
		public int Icon; //君主头像
		public string Reputation; //君主声望
		public int CityID; //城市ID
		public string CityName; //城市名称
		public int PosX; //座标X
		public int PosY; //座标Y
		public byte OfficialLevel; //世界官职
		public int Population; //人口数量
        public string FeudName; //所属诸侯国名称   不属于任何诸侯就是系统分封
		public string EnslaveTime; //征服时间
		public int EnslaveSeconds; //征服到现在已过的时间(秒)
		public int AddReputation;  //征服增加的声望值
        /// <summary>
        /// Field order here is the wire format: int, string, byte, int, string, int, string, int,
        /// int, byte, int, string, string, int, int; Read must consume exactly this sequence.
        /// </summary>
        public static void  Write(VirtualWorld.InStream ins, PtCityEnslaveInfo v)
        {
            			ins.WriteInt(v.UserID);//玩家ID
			ins.WriteString(v.EmperorName);//君主姓名
			ins.WriteByte(v.Gender);//君主性别
			ins.WriteInt(v.Icon);//君主头像
			ins.WriteString(v.Reputation);//君主声誉
			ins.WriteInt(v.CityID);//城市ID
			ins.WriteString(v.CityName);//城市名称
			ins.WriteInt(v.PosX);//座标X
			ins.WriteInt(v.PosY);//座标Y
			ins.WriteByte(v.OfficialLevel);//世界官职
			ins.WriteInt(v.Population);//人口数量
			ins.WriteString(v.FeudName);//所属诸候国名称   不属于任何诸候就是系统分封
			ins.WriteString(v.EnslaveTime);//征服诸侯时间
			ins.WriteInt(v.EnslaveSeconds);//征服诸候到现在已过得时间（秒）
			ins.WriteInt(v.AddReputation);//征服增加的声望值
        }
        public static void  Read(VirtualWorld.OutStream os, out PtCityEnslaveInfo v)
        {
            // Starting from a default value gives every field a value before the stream reads
            // overwrite them one by one.
            v = new PtCityEnslaveInfo();
            			v.UserID = os.ReadInt();//玩家ID
			v.EmperorName = os.ReadString();//君主姓名
			v.Gender = os.ReadByte();//君主性别
			v.Icon = os.ReadInt();//君主头像
			v.Reputation = os.ReadString();//君主声誉
			v.CityID = os.ReadInt();//城市ID
			v.CityName = os.ReadString();//城市名称
			v.PosX = os.ReadInt();//座标X
			v.PosY = os.ReadInt();//座标Y
			v.OfficialLevel = os.ReadByte();//世界官职
			v.Population = os.ReadInt();//人口数量
			v.FeudName = os.ReadString();//所属诸候国名称   不属于任何诸候就是系统分封
			v.EnslaveTime = os.ReadString();//征服诸侯时间
			v.EnslaveSeconds = os.ReadInt();//征服诸候到现在已过得时间（秒）
			v.AddReputation = os.ReadInt();//征服增加的声望值
        }
    }
    /// <summary>
    /// Count-prefixed list of PtCityTechnologyInfo, written and read the same way as the other list
    /// classes here.
    /// </summary>
    public class PtCityTechnologyList :ArrayList
    {
        public static void Write(VirtualWorld.InStream ins , PtCityTechnologyList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtCityTechnologyInfo item in v)
            {   PtCityTechnologyInfo.Write(ins, item);
            }
        }
        public static void Read(VirtualWorld.OutStream os, out PtCityTechnologyList v)
        {
        	v = new PtCityTechnologyList();
            int iCount = os.ReadInt();
            for (int n = 0; n < iCount ; n++)
            {   PtCityTechnologyInfo item;
                PtCityTechnologyInfo.Read(os, out item);
                v.Add(item);
            }
        } 
    }
    /// <summary>
    /// Technology state for one city; two fields are enums encoded by METHOD helpers, and
    /// ResearchSpend is a nested struct with its own Write/Read.
    /// </summary>
    public struct PtCityTechnologyInfo
    {	
        public EnumNamed TechnologyNamedID; //名称ID
		public byte Level; //等级
		public byte AvailableLevel; //最大开放等级
		public EnumResearchStatus ResearchStatus; //研究状态
		public string ResearchStartTime; //研究开始时间
		public PtTimeSpend ResearchSpend; //研究消耗时间
		public int ResearchSpendLeft; //研究剩余时间(毫秒)
		public int ResearchCityID; //研究这个科技的城市ID
        public static void  Write(VirtualWorld.InStream ins, PtCityTechnologyInfo v)
        {
            			// The enum encoding is decided inside METHOD.EnumNamed_Write, so its width
            			// on the stream must match METHOD.EnumNamed_Read.
            			METHOD.EnumNamed_Write(ins, v.TechnologyNamedID);//名称ID
			ins.WriteByte(v.Level);//等级
			ins.WriteByte(v.AvailableLevel);//最大开放等级
			METHOD.EnumResearchStatus_Write(ins, v.ResearchStatus);//研究状态
			ins.WriteString(v.ResearchStartTime);//研究开始时间
			// The nested struct's fields are written inline at this point, between
			// ResearchStartTime and ResearchSpendLeft.
			PtTimeSpend.Write(ins, v.ResearchSpend);//研究消耗时间
			ins.WriteInt(v.ResearchSpendLeft);//研究剩余时间(毫秒)
			ins.WriteInt(v.ResearchCityID);//研究这个科技的城市ID
        }
        public static void  Read(VirtualWorld.OutStream os, out PtCityTechnologyInfo v)
        {
            v = new PtCityTechnologyInfo();
            			METHOD.EnumNamed_Read(os, out v.TechnologyNamedID);//名称ID
			v.Level = os.ReadByte();//等级
			v.AvailableLevel = os.ReadByte();//最大开放等级
			METHOD.EnumResearchStatus_Read(os, out v.ResearchStatus);//研究状态
			v.ResearchStartTime = os.ReadString();//研究开始时间
			// Reads straight into the field through out, so the nested struct is filled in place
			// inside v.
			PtTimeSpend.Read(os, out v.ResearchSpend);//研究消耗时间
			v.ResearchSpendLeft = os.ReadInt();//研究剩余时间(毫秒)
			v.ResearchCityID = os.ReadInt();//研究这个科技的城市ID
        }
    }
    /// <summary>
    /// Count-prefixed list of PtCitySoldierInfo; each element is handled by that struct's own
    /// Write/Read.
    /// </summary>
    public class PtCitySoldierList :ArrayList
    {
        public static void Write(VirtualWorld.InStream ins , PtCitySoldierList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtCitySoldierInfo item in v)
            {   PtCitySoldierInfo.Write(ins, item);
            }
        }
        public static void Read(VirtualWorld.OutStream os, out PtCitySoldierList v)
        {
        	v = new PtCitySoldierList();
            int iCount = os.ReadInt();
            for (int n = 0; n < iCount ; n++)
            {   PtCitySoldierInfo item;
                PtCitySoldierInfo.Read(os, out item);
                v.Add(item);
            }
        } 
    }
    /// <summary>
    /// Count-prefixed list of soldier training entries, using the same count-then-elements layout.
    /// </summary>
    public class PtCitySoldierTrainList :ArrayList
    {
        public static void Write(VirtualWorld.InStream ins , PtCitySoldierTrainList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtCitySoldierTrainInfo item in v)
            {   PtCitySoldierTrainInfo.Write(ins, item);
            }
        }
        public static void Read(VirtualWorld.OutStream os, out PtCitySoldierTrainList v)
        {
        	v = new PtCitySoldierTrainList();
            int iCount = os.ReadInt();
            for (int n = 0; n < iCount ; n++)
            {   PtCitySoldierTrainInfo item;
                PtCitySoldierTrainInfo.Read(os, out item);
                v.Add(item);
            }
        } 
    }
    /// <summary>
    /// One recruitment batch in training; RecruitID is a string, and the remaining time is an int
    /// in milliseconds next to the PtTimeSpend value.
    /// </summary>
    public struct PtCitySoldierTrainInfo
    {	
        public string RecruitID; //士兵征召ID
		public byte BarrackPos; //兵营位置
		public int SoldierID; //士兵ID
		public int RecruitNum; //征召数量
        public string RecruitTime; //征召日期
        public string TrainStartTime; //开始训练日期
		public PtTimeSpend TrainSpend; //训练时间
		public int TrainSpendLeft; //训练剩余时间(毫秒)
        public static void  Write(VirtualWorld.InStream ins, PtCitySoldierTrainInfo v)
        {
            			// Wire order: string, byte, int, int, string, string, nested PtTimeSpend,
            			// int; Read below mirrors it.
            			ins.WriteString(v.RecruitID);//士兵征召ID
			ins.WriteByte(v.BarrackPos);//兵营位置
			ins.WriteInt(v.SoldierID);//士兵ID
			ins.WriteInt(v.RecruitNum);//征召数量
			ins.WriteString(v.RecruitTime);//征召日期
			ins.WriteString(v.TrainStartTime);//开始训练时间
			PtTimeSpend.Write(ins, v.TrainSpend);//训练消耗时间
			ins.WriteInt(v.TrainSpendLeft);//训练剩余时间(毫秒)
        }
        public static void  Read(VirtualWorld.OutStream os, out PtCitySoldierTrainInfo v)
        {
            v = new PtCitySoldierTrainInfo();
            			v.RecruitID = os.ReadString();//士兵征召ID
			v.BarrackPos = os.ReadByte();//兵营位置
			v.SoldierID = os.ReadInt();//士兵ID
			v.RecruitNum = os.ReadInt();//征召数量
			v.RecruitTime = os.ReadString();//征召日期
			v.TrainStartTime = os.ReadString();//开始训练时间
			// The nested time value is read in place, and its own field layout follows
			// TrainStartTime on the stream.
			PtTimeSpend.Read(os, out v.TrainSpend);//训练消耗时间
			v.TrainSpendLeft = os.ReadInt();//训练剩余时间(毫秒)
        }
    }
    /// <summary>
    /// Count-prefixed list of defence counts per facility type.
    /// </summary>
    public class PtCityDefenceList :ArrayList
    {
        public static void Write(VirtualWorld.InStream ins , PtCityDefenceList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtCityDefenceInfo item in v)
            {   PtCityDefenceInfo.Write(ins, item);
            }
        }
        public static void Read(VirtualWorld.OutStream os, out PtCityDefenceList v)
        {
        	v = new PtCityDefenceList();
            int iCount = os.ReadInt();
            for (int n = 0; n < iCount ; n++)
            {   PtCityDefenceInfo item;
                PtCityDefenceInfo.Read(os, out item);
                v.Add(item);
            }
        } 
    }
    /// <summary>
    /// One defence facility type and how many of it the city has, written as two ints.
    /// </summary>
    public struct PtCityDefenceInfo
    {	
        public int DefenceID; //守城设施ID
		public int Num; //数量
        public static void  Write(VirtualWorld.InStream ins, PtCityDefenceInfo v)
        {
            			ins.WriteInt(v.DefenceID);//守城设施ID
			ins.WriteInt(v.Num);//数量
        }
        public static void  Read(VirtualWorld.OutStream os, out PtCityDefenceInfo v)
        {
            v = new PtCityDefenceInfo();
            			v.DefenceID = os.ReadInt();//守城设施ID
			v.Num = os.ReadInt();//数量
        }
    }
    /// <summary>
    /// Count-prefixed list of pending defence-facility builds.
    /// </summary>
    public class PtCityDefenceBuildList :ArrayList
    {
        public static void Write(VirtualWorld.InStream ins , PtCityDefenceBuildList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtCityDefenceBuildInfo item in v)
            {   PtCityDefenceBuildInfo.Write(ins, item);
            }
        }
        public static void Read(VirtualWorld.OutStream os, out PtCityDefenceBuildList v)
        {
        	v = new PtCityDefenceBuildList();
            int iCount = os.ReadInt();
            for (int n = 0; n < iCount ; n++)
            {   PtCityDefenceBuildInfo item;
                PtCityDefenceBuildInfo.Read(os, out item);
                v.Add(item);
            }
        } 
    }
    /// <summary>
    /// One queued build; BuildID is a string, and the remaining build time is in milliseconds.
    /// </summary>
    public struct PtCityDefenceBuildInfo
    {	
        public string BuildID; //守城设施建造ID
		public int DefenceID; //守城设施ID
		public int BuildNum; //建造数量
		public string LayoutTime; //建造日期
		public string BuildStartTime; //开始建造日期
		public PtTimeSpend BuildSpend; //建造消耗时间
		public int BuildSpendLeft; //建造剩余时间(毫秒)
        public static void  Write(VirtualWorld.InStream ins, PtCityDefenceBuildInfo v)
        {
            			// Wire order: string, int, int, string, string, nested PtTimeSpend, int.
            			ins.WriteString(v.BuildID);//守城设施建造ID
			ins.WriteInt(v.DefenceID);//守城设施ID
			ins.WriteInt(v.BuildNum);//建造数量
			ins.WriteString(v.LayoutTime);//建造日期
			ins.WriteString(v.BuildStartTime);//开始建造时间
			PtTimeSpend.Write(ins, v.BuildSpend);//建造消耗时间
			ins.WriteInt(v.BuildSpendLeft);//建造剩余时间(毫秒)
        }
        public static void  Read(VirtualWorld.OutStream os, out PtCityDefenceBuildInfo v)
        {
            v = new PtCityDefenceBuildInfo();
            			v.BuildID = os.ReadString();//守城设施建造ID
			v.DefenceID = os.ReadInt();//守城设施ID
			v.BuildNum = os.ReadInt();//数量
			v.LayoutTime = os.ReadString();//建造日期
			v.BuildStartTime = os.ReadString();//开始建造时间
			PtTimeSpend.Read(os, out v.BuildSpend);//建造消耗时间
			v.BuildSpendLeft = os.ReadInt();//建造剩余时间(毫秒)
        }
    }
    /// <summary>
    /// Count-prefixed list of per-resource depot save rates.
    /// </summary>
    public class PtDepotSaveRateList :ArrayList
    {
        public static void Write(VirtualWorld.InStream ins , PtDepotSaveRateList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtDepotSaveRateInfo item in v)
            {   PtDepotSaveRateInfo.Write(ins, item);
            }
        }
        public static void Read(VirtualWorld.OutStream os, out PtDepotSaveRateList v)
        {
        	v = new PtDepotSaveRateList();
            int iCount = os.ReadInt();
            for (int n = 0; n < iCount ; n++)
            {   PtDepotSaveRateInfo item;
                PtDepotSaveRateInfo.Read(os, out item);
                v.Add(item);
            }
        } 
    }
    /// <summary>
    /// SaveRate is a single byte, so the values it can hold run from 0 to 255.
    /// </summary>
    public struct PtDepotSaveRateInfo
    {	
        public EnumNamed ResourceNamedID; //名称ID
		public byte SaveRate; //保存比例
        public static void  Write(VirtualWorld.InStream ins, PtDepotSaveRateInfo v)
        {
            			METHOD.EnumNamed_Write(ins, v.ResourceNamedID);//名称ID
			ins.WriteByte(v.SaveRate);//保存比例
        }
        public static void  Read(VirtualWorld.OutStream os, out PtDepotSaveRateInfo v)
        {
            v = new PtDepotSaveRateInfo();
            			METHOD.EnumNamed_Read(os, out v.ResourceNamedID);//名称ID
			v.SaveRate = os.ReadByte();//保存比例
        }
    }
    /// <summary>
    /// Count-prefixed list of defence tactics entries.
    /// </summary>
    public class PtCityDefenceTacticsList :ArrayList
    {
        public static void Write(VirtualWorld.InStream ins , PtCityDefenceTacticsList v)
        {
            ins.WriteInt(v.Count);
            foreach (PtCityDefenceTacticsInfo item in v)
            {   PtCityDefenceTacticsInfo.Write(ins, item);
            }
        }
        public static void Read(VirtualWorld.OutStream os, out PtCityDefenceTacticsList v)
        {
        	v = new PtCityDefenceTacticsList();
            int iCount = os.ReadInt();
            for (int n = 0; n < iCount ; n++)
            {   PtCityDefenceTacticsInfo item;
                PtCityDefenceTacticsInfo.Read(os, out item);
                v.Add(item);
            }
        } 
    }
    /// <summary>
    /// Five fixed general/magic slots rather than a list, so the record always holds exactly five
    /// name and int pairs whatever number of generals is used.
    /// </summary>
    public struct PtCityDefenceTacticsInfo
    {	
        public byte DefenceClass; //防守军分类
		public byte TacticsType; //兵种配置
		public byte GoWarOrder; //出征顺序
		public bool GoWarWithSoldier; //武将和士兵携带出征
		public string General1; //武将1
		public int MagicUse1; //武将1携带魔法点数
		public string General2; //武将2
		public int MagicUse2; //武将2携带魔法点数
		public string General3; //武将3
		public int MagicUse3; //武将3携带魔法点数
		public string General4; //武将4
		public int MagicUse4; //武将4携带魔法点数
		public string General5; //武将5
		public int MagicUse5;// 武将5携带魔法点数
        public static void  Write(VirtualWorld.InStream ins, PtCityDefenceTacticsInfo v)
        {
            			// Three bytes and a bool come first, then five alternating string/int
            			// pairs; Read must keep the same alternation.
            			ins.WriteByte(v.DefenceClass);//防守军分类
			ins.WriteByte(v.TacticsType);//兵种配置
			ins.WriteByte(v.GoWarOrder);//出征顺序
			ins.WriteBool(v.GoWarWithSoldier);//武将和士兵携带出征
			ins.WriteString(v.General1);//武将1
			ins.WriteInt(v.MagicUse1);//武将1携带魔法点数
			ins.WriteString(v.General2);//武将2
			ins.WriteInt(v.MagicUse2);//武将2携带魔法点数
			ins.WriteString(v.General3);//武将3
			ins.WriteInt(v.MagicUse3);//武将3携带魔法点数
			ins.WriteString(v.General4);//武将4
			ins.WriteInt(v.MagicUse4);//武将4携带魔法点数
			ins.WriteString(v.General5);//武将5
			ins.WriteInt(v.MagicUse5);// 武将5携带魔法点数
        }
        public static void  Read(VirtualWorld.OutStream os, out PtCityDefenceTacticsInfo v)
        {
            v = new PtCityDefenceTacticsInfo();
            			v.DefenceClass = os.ReadByte();//防守军分类
			v.TacticsType = os.ReadByte();//兵种配置
			v.GoWarOrder = os.ReadByte();//出征顺序
			v.GoWarWithSoldier = os.ReadBool();//武将和士兵携带出征
			v.General1 = os.ReadString();//武将1
			v.MagicUse1 = os.ReadInt();//武将1携带魔法点数
			v.General2 = os.ReadString();//武将2
			v.MagicUse2 = os.ReadInt();//武将2携带魔法点数
			v.General3 = os.ReadString();//武将3
			v.MagicUse3 = os.ReadInt();//武将3携带魔法点数
			v.General4 = os.ReadString();//武将4
			v.MagicUse4 = os.ReadInt();//武将4携带魔法点数
			v.General5 = os.ReadString();//武将5
			v.MagicUse5 = os.ReadInt();//武将5携带魔法点数
        }
    }
    /// <summary>
    /// All inputs default to 0, and every derived property below recomputes from the fields on each
    /// access, with nothing cached.
    /// </summary>
    public class ResourceProduceInfo
    {
        public int FoodProduceAbility = 0; //每小时可收集产量
        public int FoodOpenRate = 0; //采集开放比例
        public int FoodMaxPopulation = 0; //开发发挥最大效率可开发的最大人口数
        public int WoodProduceAbility = 0; //每小时可收集产量
        public int WoodOpenRate = 0; //采集开放比例
        public int WoodMaxPopulation = 0; //开发发挥最大效率可开发的最大人口数
        public int StoneProduceAbility = 0; //每小时可收集产量
        public int StoneOpenRate = 0; //采集开放比例
        public int StoneMaxPopulation = 0; //开发发挥最大效率可开发的最大人口数
        public int IronProduceAbility = 0; //每小时可收集产量
        public int IronOpenRate = 0; //采集开放比例
        public int IronMaxPopulation = 0; //开发发挥最大效率可开发的最大人口数
        public int IdlePopulation = 0; //当前空闲人口
		public double GeneralAddRate = 0; //武将自动采集加成比例
		public int FoodNatureAdd = 0; //自然增加量
		public int FoodTechAddRate = 0; //采集科技加成比例
		public int FoodArmyAdd = 0; //占领驻军采集数量
		public int FoodFieldAddRate = 0; //领土加成比例
		public int FoodCimeliaAddRate = 0; //城市宝物加成比例
		public int WoodNatureAdd = 0; //自然增加量
		public int WoodTechAddRate = 0; //采集科技加成比例
		public int WoodArmyAdd = 0; //占领驻军采集数量
		public int WoodFieldAddRate = 0; //领土加成比例
		public int WoodCimeliaAddRate = 0; //城市宝物加成比例
		public int StoneNatureAdd = 0; //自然增加量
		public int StoneTechAddRate = 0; //采集科技加成比例
		public int StoneArmyAdd = 0; //占领驻军采集数量
		public int StoneFieldAddRate = 0; //领土加成比例
		public int StoneCimeliaAddRate = 0; //城市宝物加成比例
		public int IronNatureAdd = 0; //自然增加量
		public int IronTechAddRate = 0; //采集科技加成比例
		public int IronArmyAdd = 0; //占领驻军采集数量
		public int IronFieldAddRate = 0; //领土加成比例
		public int IronCimeliaAddRate = 0; //城市宝物加成比例

        /// <summary>
        /// Max times OpenRate is an int product, and the division by 100.0 is done in floating
        /// point. Convert.ToInt32 then rounds to nearest, with halves going to even:
        /// 250*30/100.0=75, while 25*50/100.0=12.5 becomes 12.
        /// </summary>
        public int FoodNeedPopulation
        {
            get
            {
                return Convert.ToInt32(this.FoodMaxPopulation * this.FoodOpenRate / 100.0);
            }
        }
        /// <summary>
        /// Same formula as food: WoodMaxPopulation scaled by WoodOpenRate percent and rounded.
        /// </summary>
        public int WoodNeedPopulation
        {
            get
            {
                return Convert.ToInt32(this.WoodMaxPopulation * this.WoodOpenRate / 100.0);
            }
        }
        public int StoneNeedPopulation
        {
            get
            {
                return Convert.ToInt32(this.StoneMaxPopulation * this.StoneOpenRate / 100.0);
            }
        }
        public int IronNeedPopulation
        {
            get
            {
                return Convert.ToInt32(this.IronMaxPopulation * this.IronOpenRate / 100.0);
            }
        }
        /// <summary>
        /// Plain sum of the four per-resource maxima, with no open rate applied.
        /// </summary>
        public int MaxPopulation
        {
            get
            {
                return (this.FoodMaxPopulation + this.WoodMaxPopulation) + (this.StoneMaxPopulation + this.IronMaxPopulation);
            }
        }
        /// <summary>
        /// Sums the four already-rounded needs, so the result can differ from rounding a single
        /// combined figure.
        /// </summary>
        public int NeedPopulation
        {
            get
            {
                return (this.FoodNeedPopulation + this.WoodNeedPopulation) + (this.StoneNeedPopulation + this.IronNeedPopulation);
            }
        }
        /// <summary>
        /// Adds IdlePopulation to NeedPopulation, so it is below NeedPopulation only when
        /// IdlePopulation is negative.
        /// </summary>
        public int AvailablePopulation
        {
            get
            {
                return this.NeedPopulation + this.IdlePopulation;
            }
        }
        /// <summary>
        /// Ratio of available to needed population, clamped to the range 0 to 1. Since Available =
        /// Need + Idle, a non-negative Idle always clamps to 1. With Need 100 and Idle -40 the
        /// result is 60/100 = 0.6, and with Idle -150 it is -0.5, clamped to 0.
        /// </summary>
        public double ProduceEfficiency
        {
            get
            {
                double iEfficiency = 0;
                int iNeedPopulation = this.NeedPopulation;
                // Zero need means nothing is being worked, so the method returns full efficiency
                // instead of dividing by zero.
                if (iNeedPopulation == 0)
                    iEfficiency = 1;
                else
                    iEfficiency = (double)this.AvailablePopulation / this.NeedPopulation;
                if (iEfficiency > 1)
                    iEfficiency = 1;
                return Math.Max(iEfficiency, 0);
            }
        }
        /// <summary>
        /// The int division by 100 truncates before the efficiency is applied, and the cast
        /// truncates again. With ability 999, rate 35 and efficiency 0.6: 34965/100=349,
        /// 349*0.6=209.4, giving 209.
        /// </summary>
        public int FoodBaseOutput
        {
            get
            {
                double iEfficiency = this.ProduceEfficiency;
                // A zero efficiency returns 0 at once, and the product would also be 0.
                if (iEfficiency == 0)   return 0;
                return (int)(this.FoodProduceAbility * this.FoodOpenRate / 100 * iEfficiency);
            }
        }
        public int WoodBaseOutput
        {
            get
            {
                double iEfficiency = this.ProduceEfficiency;
                if (iEfficiency == 0)   return 0;
                return (int)(this.WoodProduceAbility * this.WoodOpenRate / 100 * iEfficiency);
            }
        }
        public int StoneBaseOutput
        {
            get
            {
                double iEfficiency = this.ProduceEfficiency;
                if (iEfficiency == 0)   return 0;
                return (int)(this.StoneProduceAbility * this.StoneOpenRate / 100 * iEfficiency);
            }
        }
        public int IronBaseOutput
        {
            get
            {
                double iEfficiency = this.ProduceEfficiency;
                if (iEfficiency == 0)   return 0;
                return (int)(this.IronProduceAbility * this.IronOpenRate / 100 * iEfficiency);
            }
        }
        /// <summary>
        /// An integer percentage of base output, truncated: base 209 with a rate of 15 gives
        /// 3135/100=31. Each call recomputes FoodBaseOutput.
        /// </summary>
        public int FoodTechAdd
        {
            get
            {
                return this.FoodBaseOutput * this.FoodTechAddRate / 100;
            }
        }
        /// <summary>
        /// GeneralAddRate is one double rate shared by all four resources; the division is by
        /// 100.0, and the result is truncated by the cast.
        /// </summary>
        public int FoodGeneralAdd
        {
            get
            {
                return (int)(this.FoodBaseOutput * this.GeneralAddRate / 100.0);
            }
        }
        /// <summary>
        /// Territory bonus, taken as the same truncated percentage of base output as the tech
        /// bonus.
        /// </summary>
        public int FoodFieldAdd
        {
            get
            {
                return this.FoodBaseOutput * this.FoodFieldAddRate / 100;
            }
        }
        /// <summary>
        /// Treasure bonus, also a truncated integer percentage of FoodBaseOutput.
        /// </summary>
        public int FoodCimeliaAdd
        {
            get
            {
                return this.FoodBaseOutput * this.FoodCimeliaAddRate / 100;
            }
        }
        /// <summary>
        /// The wood bonuses follow the food pattern, each an integer percentage of WoodBaseOutput.
        /// </summary>
        public int WoodTechAdd
        {
            get
            {
                return this.WoodBaseOutput * this.WoodTechAddRate / 100;
            }
        }
        public int WoodGeneralAdd
        {
            get
            {
                return (int)(this.WoodBaseOutput * this.GeneralAddRate / 100.0);
            }
        }
        public int WoodFieldAdd
        {
            get
            {
                return this.WoodBaseOutput * this.WoodFieldAddRate / 100;
            }
        }
        public int WoodCimeliaAdd
        {
            get
            {
                return this.WoodBaseOutput * this.WoodCimeliaAddRate / 100;
            }
        }
        /// <summary>
        /// The stone bonuses follow the same pattern on StoneBaseOutput.
        /// </summary>
        public int StoneTechAdd
        {
            get
            {
                return this.StoneBaseOutput * this.StoneTechAddRate / 100;
            }
        }
        public int StoneGeneralAdd
        {
            get
            {
                return (int)(this.StoneBaseOutput * this.GeneralAddRate / 100.0);
            }
        }
        public int StoneFieldAdd
        {
            get
            {
                return this.StoneBaseOutput * this.StoneFieldAddRate / 100;
            }
        }
        public int StoneCimeliaAdd
        {
            get
            {
                return this.StoneBaseOutput * this.StoneCimeliaAddRate / 100;
            }
        }
        /// <summary>
        /// The iron bonuses follow the same pattern on IronBaseOutput.
        /// </summary>
        public int IronTechAdd
        {
            get
            {
                return this.IronBaseOutput * this.IronTechAddRate / 100;
            }
        }
        public int IronGeneralAdd
        {
            get
            {
                return (int)(this.IronBaseOutput * this.GeneralAddRate / 100.0);
            }
        }
        public int IronFieldAdd
        {
            get
            {
                return this.IronBaseOutput * this.IronFieldAddRate / 100;
            }
        }
        public int IronCimeliaAdd
        {
            get
            {
                return this.IronBaseOutput * this.IronCimeliaAddRate / 100;
            }
        }
        /// <summary>
        /// Sums base output, the flat NatureAdd and ArmyAdd amounts, and the four percentage
        /// bonuses; only the percentage parts are scaled by efficiency. With base 209, nature 50,
        /// tech 31, army 0, general 0, field 20 and treasure 10, the total is 320.
        /// </summary>
        public int FoodTotalOutput
        {
            get
            {
                return this.FoodBaseOutput + this.FoodNatureAdd + this.FoodTechAdd + this.FoodArmyAdd + this.FoodGeneralAdd + this.FoodFieldAdd + this.FoodCimeliaAdd;
            }
        }
        /// <summary>
        /// Same composition as the food total, using the wood fields.
        /// </summary>
        public int WoodTotalOutput
        {
            get
            {
                return this.WoodBaseOutput + this.WoodNatureAdd + this.WoodTechAdd + this.WoodArmyAdd + this.WoodGeneralAdd + this.WoodFieldAdd + this.WoodCimeliaAdd;
            }
        }
        /// <summary>
        /// Same composition as the food total, using the stone fields.
        /// </summary>
        public int StoneTotalOutput
        {
            get
            {
                return this.StoneBaseOutput + this.StoneNatureAdd + this.StoneTechAdd + this.StoneArmyAdd + this.StoneGeneralAdd + this.StoneFieldAdd + this.StoneCimeliaAdd;
            }
        }
        /// <summary>
        /// Same composition as the food total, using the iron fields.
        /// </summary>
        public int IronTotalOutput
        {
            get
            {
                return this.IronBaseOutput + this.IronNatureAdd + this.IronTechAdd + this.IronArmyAdd + this.IronGeneralAdd + this.IronFieldAdd + this.IronCimeliaAdd;
            }
        }
    }
    /// <summary>
    /// Figures for one defence facility type; the int stats default to 0, Name and Describe to
    /// empty strings, and BuildSpend is left unset until a value is assigned.
    /// </summary>
    public class DefenceInfo : LevelRequireBase
    {
        public int DefenceID = 0; //守城设施ID
		public string Name = ""; //名称
        public string Describe = ""; //描述
        public TimeSpendInfo BuildSpend;//建造消耗时间
		public int Life = 0; //生命
		public int Att = 0; //攻击力
		public int Def = 0; //防御力
		public int Shot = 0; //命中率
		public int Space = 0; //占用城区面积
		public int RepairRate = 0; //建筑维修比率
    }
}
