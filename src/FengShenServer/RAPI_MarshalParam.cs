/*
 * Defines the serialized form of an emperor record and of city records, plus a list type for
 * cities. Each type has static Write and Read methods that move every field through a stream in a
 * fixed order. Write sends fields to an InStream, and Read builds a new value from an OutStream by
 * taking them in exactly the sequence Write used. Enum fields go through helpers on METHOD. Nested
 * records and lists call their own Write and Read, so a city record writes its whole tree of
 * sub-lists inline. PtCityList writes an element count ahead of its elements.
 */
using VirtualWorld;

namespace FengShenServer
	{
  /// <summary>
  /// This is a value type, so Write receives a copy and serializes that snapshot even if the
  /// caller's variable changes afterwards.
  /// </summary>
  public struct PtEmperorInfo {
  public int UserID; ///<玩家UserID
  public bool IsNPC; ///<是否是NPC
  public string EmperorName; ///<姓名, 空字符串表示没有注册
  public byte Gender; ///<性别0男1女
  public int Icon; ///<头像编号
  public string FlagName; ///<旗帜名称
  public byte Camp; ///<阵营
  public string Reputation; ///<名声
  public int Repute; ///<名声点数
  public string OfficialPos; ///<官衔
  public string DukePos; ///<官位
  public string League; ///<同盟
  public EnumLeagueOfficialPos LeagueOfficialPos; ///<同盟官职
  public int LeagueProffer; ///<同盟贡献度
  public string PointBouns; ///<富豪
  public EnumPlayerStatus PlayerStatus; ///<玩家状态
  public string PlayerStatusEndTime; ///<状态结束时间
  public int PlayerStatusTimeLeft; ///<状态剩余时间（秒）
  public EnumPeaceStatus PeaceStatus; ///<免战状态
  public PtFavoriteList FavoriteList; ///<即fav表，恩宠信息
  public string FengShenPoint; ///<封神特权积分    +5000积分 & 100天
  public int SpareTimes; ///<免战剩余天数    +1天,40天
  public byte NewInduct; ///<新手引导是否已完成   统一状态是否控制 不记录入库 0:没完成 1:完成
  public string InductStep; ///<玩家点击“跳过”按钮的时间，用它来精确定位玩家点击按钮时所处的指引步骤
  public int Transform; ///<变身编号
  public int OnlineTimeToday;
  public int NumPlayer;
  public int NumFavor;
 
  /// <summary>
  /// Fields are written in declaration order, and Read must consume them in this same order with
  /// the same primitive calls. A field added, removed or reordered here has to change Read
  /// identically, or every later field is read from the wrong position.
  /// </summary>
  public static void Write( InStream ins ,PtEmperorInfo v ) {
    ins.WriteInt( v.UserID ); 
    ins.WriteBool( v.IsNPC ); 
    ins.WriteString( v.EmperorName ); 
    ins.WriteByte( v.Gender ); 
    ins.WriteInt( v.Icon ); 
    ins.WriteString( v.FlagName ); 
    ins.WriteByte( v.Camp ); 
    ins.WriteString( v.Reputation ); 
    ins.WriteInt( v.Repute ); 
    ins.WriteString( v.OfficialPos ); 
    ins.WriteString( v.DukePos ); 
    ins.WriteString( v.League ); 
    // Enums are not written with WriteInt or WriteByte directly but through METHOD helpers. Read
    // must use the matching _Read helper at the same position.
    METHOD.EnumLeagueOfficialPos_Write(ins, v.LeagueOfficialPos); 
    ins.WriteInt( v.LeagueProffer ); 
    ins.WriteString( v.PointBouns ); 
    METHOD.EnumPlayerStatus_Write(ins, v.PlayerStatus); 
    ins.WriteString( v.PlayerStatusEndTime ); 
    ins.WriteInt( v.PlayerStatusTimeLeft ); 
    METHOD.EnumPeaceStatus_Write(ins, v.PeaceStatus); 
    // The nested favorite list is written inline by its own Write, so its length is handled there
    // and the next field follows directly after it.
    PtFavoriteList.Write( ins ,v.FavoriteList ); 
    ins.WriteString( v.FengShenPoint ); 
    ins.WriteInt( v.SpareTimes ); 
    ins.WriteByte( v.NewInduct ); 
    ins.WriteString( v.InductStep ); 
    ins.WriteInt( v.Transform ); 
    ins.WriteInt( v.OnlineTimeToday ); 
    ins.WriteInt( v.NumPlayer ); 
    ins.WriteInt( v.NumFavor ); 
  }
  /// <summary>
  /// Read builds the value field by field from the stream, with no check beyond what the stream
  /// calls themselves do.
  /// </summary>
  public static void Read( OutStream os, out PtEmperorInfo v ) {
    // An out parameter must be assigned before its fields can be passed as out arguments. Creating
    // a default value first satisfies that and zeroes every field before filling.
    v = new PtEmperorInfo();
    v.UserID = os.ReadInt(); 
    v.IsNPC = os.ReadBool(); 
    v.EmperorName = os.ReadString(); 
    v.Gender = os.ReadByte(); 
    v.Icon = os.ReadInt(); 
    v.FlagName = os.ReadString(); 
    v.Camp = os.ReadByte(); 
    v.Reputation = os.ReadString(); 
    v.Repute = os.ReadInt(); 
    v.OfficialPos = os.ReadString(); 
    v.DukePos = os.ReadString(); 
    v.League = os.ReadString(); 
    // Fields of the local struct variable can be passed as out arguments, so the helper writes the
    // enum straight into v.
    METHOD.EnumLeagueOfficialPos_Read(os, out v.LeagueOfficialPos); 
    v.LeagueProffer = os.ReadInt(); 
    v.PointBouns = os.ReadString(); 
    METHOD.EnumPlayerStatus_Read(os, out v.PlayerStatus); 
    v.PlayerStatusEndTime = os.ReadString(); 
    v.PlayerStatusTimeLeft = os.ReadInt(); 
    METHOD.EnumPeaceStatus_Read(os, out v.PeaceStatus); 
    // The nested list is rebuilt by its own Read, which must consume exactly what
    // PtFavoriteList.Write produced.
    PtFavoriteList.Read( os, out v.FavoriteList ); 
    v.FengShenPoint = os.ReadString(); 
    v.SpareTimes = os.ReadInt(); 
    v.NewInduct = os.ReadByte(); 
    v.InductStep = os.ReadString(); 
    v.Transform = os.ReadInt(); 
    v.OnlineTimeToday = os.ReadInt(); 
    v.NumPlayer = os.ReadInt(); 
    v.NumFavor = os.ReadInt(); 
  }
}
/// <summary>
/// Elements are stored untyped. Write casts each one back, so only boxed PtCityInfo values may be
/// added.
/// </summary>
public class PtCityList : System.Collections.ArrayList
	{
	public static void Write( InStream ins ,PtCityList v ) {
    	// Write emits the count first and then that many elements, which is the only framing Read
    	// has to know where the list ends.
    	int count = v.Count; 
    	ins.WriteInt((int)count); 
    	for(int i=0; i<count; i++){ 
     	// The cast unboxes the stored element. Any other element type here makes Write throw
     	// partway through, after some bytes are already written.
     	PtCityInfo.Write( ins ,(PtCityInfo)(v[i])); 
    	} 
}
	public static void Read( OutStream os, out PtCityList v ) {
	   v = new PtCityList();
	   // The loop runs n times. A count of zero or less yields an empty list.
	   int n = os.ReadInt(); 
	   for(int i=0; i<n; i++){ 
	    PtCityInfo elem;
	    PtCityInfo.Read( os, out elem );
	    v.Add(elem); 
	   } 
	}
	}public struct PtCityInfo {
  /// <summary>
  /// A city record is written and read as one flat run of primitives followed by its nested lists,
  /// so its layout is the field order used in Write below.
  /// </summary>
  public int UserID; ///<玩家UserID
  public int CityID; ///<城池编码
  public string CityName; ///<城池名称
  public int PosX; ///<城池位置X
  public int PosY; ///<城池位置Y
  public byte CityType; ///<城池类型
  public bool IsMainCity; ///<是否主城
  public string Geography; ///<地形
  public int LairdUserID; ///<所属玩家UserID，如果城池类型ResPos::CityType_Common，则为0，不会被触发。
  public string LairdEmperorName; ///<所属玩家
  public int LairdCityID; ///<所属玩家主城级别编码，如果城池类型ResPos::CityType_Main则=CityID,ResPos::CityType_Kingdom或CityType_Princedom=LairdUserID,以此类推，CityType_Common=0
  public int LairdCityPosX; ///<所属玩家主城PosX
  public int LairdCityPosY; ///<所属玩家主城PosY
  public string FeudName; ///<封国，方国，长公主府，公主府，城1，城2
  public byte OfficialLevel; ///<府衙等级
  public EnumBuildStatus OfficialBuildStatus; ///<府衙建筑状态
  public string OfficialBuildStartTime; ///<府衙开始建造时间
  public PtTimeSpend OfficialBuildSpend; ///<建设用时
  public int OfficialBuildSpendLeft; ///<剩余用时
  public byte RampartLevel; ///<城墙等级
  public EnumBuildStatus RampartBuildStatus; ///<城墙建筑状态
  public string RampartBuildStartTime; ///<城墙开始建造时间
  public PtTimeSpend RampartBuildSpend;
  public int RampartBuildSpendLeft;
  public byte Morale; ///<民忠
  public EnumChangeTrend MoraleChangeTrend; ///<民忠走势
  public byte Complain; ///<民怨
  public byte TaxRate; ///<税率
  public int Gold; ///<国库银钱
  public int GoldUpperLimit; ///<贮藏上限
  public int GoldOutput; ///<每小时产量
  public int GoldConsume; ///<每小时消耗
  public PtCityResourceInfo CityResource; ///<资源
  public PtCityResourceBuildList CityResourceBuildList; ///<资源建筑(7)+空地数量(1) 1~8
  public PtCityManageBuildList CityManageBuildList; ///<工艺建筑(11) 9~19
  public PtCityFieldList CityFieldList; ///<开垦地(24) 21~44
  public PtCityEnslaveList CityEnslaveList; ///<癫奴(24) 45~68
  public PtCityTechnologyList CityTechnologyList; ///<雷达科技(1)+军事科技(10)+经商科技(10)+统治科技(10) 69~100
  public PtCitySoldierList CitySoldierList; 
  public PtCitySoldierTrainList CitySoldierTrainList; 
  public PtCityDefenceList CityDefenceList; 
  public PtCityDefenceBuildList CityDefenceBuildList; 
  public PtGeneralList CityGeneralList; ///<Fight{"fight"}和战俘{"zhf"}
  public PtDepotSaveRateList DepotSaveRateList; ///<城池资源保存率
  public PtCityDefenceTacticsList CityDefenceTacticsList; ///<阵法
  public byte State; ///<异常状态
  public string StateChangeTime; ///<状态转换时间
  public int LairdTax; ///<官商外快
  public int SlaveGold; ///<奴隶总金币或奴隶总价值
  public int Endurance; ///<耐久度或容颜
 
  /// <summary>
  /// Order matches Read exactly. Office and rampart each write their level, build status, start
  /// time, spend and time left as parallel groups.
  /// </summary>
  public static void Write( InStream ins ,PtCityInfo v ) {
    ins.WriteInt( v.UserID ); 
    ins.WriteInt( v.CityID ); 
    ins.WriteString( v.CityName ); 
    ins.WriteInt( v.PosX ); 
    ins.WriteInt( v.PosY ); 
    ins.WriteByte( v.CityType ); 
    ins.WriteBool( v.IsMainCity ); 
    ins.WriteString( v.Geography ); 
    ins.WriteInt( v.LairdUserID ); 
    ins.WriteString( v.LairdEmperorName ); 
    ins.WriteInt( v.LairdCityID ); 
    ins.WriteInt( v.LairdCityPosX ); 
    ins.WriteInt( v.LairdCityPosY ); 
    ins.WriteString( v.FeudName ); 
    ins.WriteByte( v.OfficialLevel ); 
    METHOD.EnumBuildStatus_Write(ins, v.OfficialBuildStatus); 
    ins.WriteString( v.OfficialBuildStartTime ); 
    // PtTimeSpend is serialized inline by its own Write, between the start time string and the
    // remaining-time int.
    PtTimeSpend.Write( ins ,v.OfficialBuildSpend ); 
    ins.WriteInt( v.OfficialBuildSpendLeft ); 
    ins.WriteByte( v.RampartLevel ); 
    METHOD.EnumBuildStatus_Write(ins, v.RampartBuildStatus); 
    ins.WriteString( v.RampartBuildStartTime ); 
    PtTimeSpend.Write( ins ,v.RampartBuildSpend ); 
    ins.WriteInt( v.RampartBuildSpendLeft ); 
    ins.WriteByte( v.Morale ); 
    METHOD.EnumChangeTrend_Write(ins, v.MoraleChangeTrend); 
    ins.WriteByte( v.Complain ); 
    ins.WriteByte( v.TaxRate ); 
    ins.WriteInt( v.Gold ); 
    ins.WriteInt( v.GoldUpperLimit ); 
    ins.WriteInt( v.GoldOutput ); 
    ins.WriteInt( v.GoldConsume ); 
    // From here the resource record and twelve lists follow in a fixed order. Each writes its own
    // contents, and Read calls the matching Read for each in the same order.
    PtCityResourceInfo.Write( ins ,v.CityResource ); 
    PtCityResourceBuildList.Write( ins ,v.CityResourceBuildList ); 
    PtCityManageBuildList.Write( ins ,v.CityManageBuildList ); 
    PtCityFieldList.Write( ins ,v.CityFieldList ); 
    PtCityEnslaveList.Write( ins ,v.CityEnslaveList ); 
    PtCityTechnologyList.Write( ins ,v.CityTechnologyList ); 
    PtCitySoldierList.Write( ins ,v.CitySoldierList ); 
    PtCitySoldierTrainList.Write( ins ,v.CitySoldierTrainList ); 
    PtCityDefenceList.Write( ins ,v.CityDefenceList ); 
    PtCityDefenceBuildList.Write( ins ,v.CityDefenceBuildList ); 
    PtGeneralList.Write( ins ,v.CityGeneralList ); 
    PtDepotSaveRateList.Write( ins ,v.DepotSaveRateList ); 
    PtCityDefenceTacticsList.Write( ins ,v.CityDefenceTacticsList ); 
    // The trailing scalars come after all nested lists, so a reader stays aligned only if every
    // list above consumed exactly its own data.
    ins.WriteByte( v.State ); 
    ins.WriteString( v.StateChangeTime ); 
    ins.WriteInt( v.LairdTax ); 
    ins.WriteInt( v.SlaveGold ); 
    ins.WriteInt( v.Endurance ); 
  }
  /// <summary>
  /// Mirrors Write step by step. Any change to one method must be made at the same position in the
  /// other.
  /// </summary>
  public static void Read( OutStream os, out PtCityInfo v ) {
    // Starting from a default value means every field not yet read is zero or null until its turn
    // comes.
    v = new PtCityInfo();
    v.UserID = os.ReadInt(); 
    v.CityID = os.ReadInt(); 
    v.CityName = os.ReadString(); 
    v.PosX = os.ReadInt(); 
    v.PosY = os.ReadInt(); 
    v.CityType = os.ReadByte(); 
    v.IsMainCity = os.ReadBool(); 
    v.Geography = os.ReadString(); 
    v.LairdUserID = os.ReadInt(); 
    v.LairdEmperorName = os.ReadString(); 
    v.LairdCityID = os.ReadInt(); 
    v.LairdCityPosX = os.ReadInt(); 
    v.LairdCityPosY = os.ReadInt(); 
    v.FeudName = os.ReadString(); 
    v.OfficialLevel = os.ReadByte(); 
    METHOD.EnumBuildStatus_Read(os, out v.OfficialBuildStatus); 
    v.OfficialBuildStartTime = os.ReadString(); 
    PtTimeSpend.Read( os, out v.OfficialBuildSpend ); 
    v.OfficialBuildSpendLeft = os.ReadInt(); 
    v.RampartLevel = os.ReadByte(); 
    METHOD.EnumBuildStatus_Read(os, out v.RampartBuildStatus); 
    v.RampartBuildStartTime = os.ReadString(); 
    PtTimeSpend.Read( os, out v.RampartBuildSpend ); 
    v.RampartBuildSpendLeft = os.ReadInt(); 
    v.Morale = os.ReadByte(); 
    METHOD.EnumChangeTrend_Read(os, out v.MoraleChangeTrend); 
    v.Complain = os.ReadByte(); 
    v.TaxRate = os.ReadByte(); 
    v.Gold = os.ReadInt(); 
    v.GoldUpperLimit = os.ReadInt(); 
    v.GoldOutput = os.ReadInt(); 
    v.GoldConsume = os.ReadInt(); 
    // Each nested Read fills its field through out, so a struct or list field is assigned even
    // when the stream gives it no elements.
    PtCityResourceInfo.Read( os, out v.CityResource ); 
    PtCityResourceBuildList.Read( os, out v.CityResourceBuildList ); 
    PtCityManageBuildList.Read( os, out v.CityManageBuildList ); 
    PtCityFieldList.Read( os, out v.CityFieldList ); 
    PtCityEnslaveList.Read( os, out v.CityEnslaveList ); 
    PtCityTechnologyList.Read( os, out v.CityTechnologyList ); 
    PtCitySoldierList.Read( os, out v.CitySoldierList ); 
    PtCitySoldierTrainList.Read( os, out v.CitySoldierTrainList ); 
    PtCityDefenceList.Read( os, out v.CityDefenceList ); 
    PtCityDefenceBuildList.Read( os, out v.CityDefenceBuildList ); 
    PtGeneralList.Read( os, out v.CityGeneralList ); 
    PtDepotSaveRateList.Read( os, out v.DepotSaveRateList ); 
    PtCityDefenceTacticsList.Read( os, out v.CityDefenceTacticsList ); 
    // These five values are read last, after the defence tactics list, matching the tail of Write.
    v.State = os.ReadByte(); 
    v.StateChangeTime = os.ReadString(); 
    v.LairdTax = os.ReadInt(); 
    v.SlaveGold = os.ReadInt(); 
    v.Endurance = os.ReadInt(); 
  }
};
}
