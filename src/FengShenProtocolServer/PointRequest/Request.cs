/*
 * Declares the server side of the point-fight protocol, a set of persistence delegate types and
 * the game's state enums. IReceiveRequest lists one handler per client request, and every handler
 * takes that request's values followed by the short sessionID of the connection that sent it, so
 * an implementation has to map that ID back to a player before acting. The delegate block
 * describes operations that save logins, logouts, city builds, soldier training, research,
 * generals and purchases; all but SavePlayerOperateAsync return an ErrInfo. The enums that follow
 * number any member without an explicit value by counting up from the member before it, starting
 * at zero, so a name declared with = shares the value of the member it names.
 */
using System;
using FengShenServer;

namespace FengShenProtocolServer.PointRequest
{
	/// <summary>
	/// Holds only handler declarations, each returning void, so any reply has to be sent by the
	/// implementation through the session named by sessionID; paged requests such as
	/// OnViewGuildMemberOffer and OnGetGuildMembersForPointFight pass a page number and page size,
	/// and the interface does not fix whether pages start at zero or one.
	/// </summary>
	public interface IReceiveRequest
	{
		/// <summary>
		/// 请求获得据点战开始时间
		/// </summary>
		void OnGetPointFightStartTime(short sessionID);

		/// <summary>
		/// 请求获得据点势力分布图
		/// </summary>
		void OnGetInfluenceMap(short sessionID);

		/// <summary>
		/// 据点投票
		/// </summary>
		void OnGuildMemberVotePoint( int pointID, short sessionID );

		/// <summary>
		/// 军团长设置据点
		/// </summary>
		void OnGuildChairmanSetPoint( int pointID, short sessionID );

		/// <summary>
		/// 领取据点奖励
		/// </summary>
		void OnGuildReceivePointReward( int pointID, short sessionID );

		/// <summary>
		/// 查看据点中兵力排名信息(16个排名)
		/// </summary>
		void OnViewGuildPointSoldier( int pointID, short sessionID );

		/// <summary>
		/// 查看据点信息
		/// </summary>
		void OnViewGuildPointInfo( short sessionID );

		/// <summary>
		/// 查看据点的势力列表
		/// </summary>
		void OnViewPointGuildSetList( int pointID, short sessionID );

		/// <summary>
		/// 请求获得据点里军团的武将页数据
		/// </summary>
		void OnGetGuildGeneralPage( int pageID, short sessionID );

		/// <summary>
		/// 请求获得军团的出征武将列表
		/// </summary>
		void OnGetOfferGeneralList( int userID, short sessionID );

		/// <summary>
		/// 请求出征
		/// </summary>
		void OnGuildMemberOffer( int cityID, PtStringList offerGeneralList, PtGuildSoldierList offerSoldierList, PtGuildGoodsTakeList offerGoodsList, short sessionID );

		/// <summary>
		/// 查看据点每一轮出征的结果
		/// </summary>
		/// <param name="pagenum">第几页</param>
		/// <param name="rowperpage">页容量</param>
		void OnViewGuildMemberOffer( int pagenum, int rowperpage, short sessionID );

		/// <summary>
		/// 请求加入据点战
		/// </summary>
		void OnGuildPointPartIn( int pointID, byte partinMode, int assitTargetGuildID, short sessionID );

		/// <summary>
		/// 请求取消向据点战发起战争
		/// </summary>
		void OnGuildPointPartInRemove( int pointID, short sessionID );

		/// <summary>
		/// 请求获得据点里的固定数目的成员
		/// </summary>
		void OnGetGuildMembersForPointFight( int pointID, int page, int size, short sessionID );

		/// <summary>
		/// 设置据点的控制权限
		/// </summary>
		void OnSetPointFightController( int pointID, int userID, short sessionID );

		/// <summary>
		/// 据点战中配置协助军团
		/// </summary>
		void OnGuildAssitSet( int pointID, PtIntList assitList, bool isAttack, short sessionID );

		/// <summary>
		/// 据点军团将领配置
		/// </summary>
		void OnGuildGeneralSet( int pointID, PtGuildGeneralSetList generalSetList, PtGuildGoodsTakeList goodsTakeSetList, short sessionID );

		/// <summary>
		/// 据点战中领取征服奖励
		/// </summary>
		void OnReceivePointFightAward( int pointID, short sessionID );
		
		/// <summary>
		/// 玩家请求 获得Bonus/领取资料
		/// </summary>
		/// <param name="groupType">物品类别ID</param>
		void OnRequestBounsGoods(int groupType,short sessionID);

		/// <summary>
		/// 玩家请求 领取Bonus
		/// </summary>
		/// <param name="goodsID">奖励物品ID</param>
		/// <param name="buyNum">物品数量</param>
		void OnBugGoodsUseBouns(int goodsID ,int buyNum, short sessionID);
		
		/// <summary>
		/// 请求查看据点战
		/// </summary>
		void OnViewPointFightBattle( int pointID, short sessionID );

		/// <summary>
		/// 请求查看据点战报
		/// </summary>
		void OnViewPointFightReport( int pointID, int roundNum, int roundID, int sRoundID, short sessionID );

		/// <summary>
		/// 滩头阵地战准备订单
		/// </summary>
		void OnBeachheadBattleReady( int pointID, GuildOrderList guildOrders, PtBattleAlloSoldierInfoList alloSoldierInfos, short sessionID);

		/// <summary>
		/// 玩家请求战场武将参战信息。
		/// </summary>
		/// <param name="sessionID"></param>
		void OnPlayerRequestBattleInfo(short sessionID);

	}
}

namespace FengShenServer
{
    public delegate ErrInfo VerifyLoginNameAsync(string loginName);

    /// <summary>
    /// Registration takes every profile field positionally, with seven of the nine as strings, so
    /// swapping two of them at a call site still compiles.
    /// </summary>
    public delegate ErrInfo PlayerRegisterAsync(string loginName, string password, bool gender, byte age, string birthday, string constellation, string bloodType, string birthCity, string bideCity);

    /// <summary>
    /// The only login delegate with an out PlayerInfo; as with any out parameter, an implementation
    /// must assign player on every return path, failures included.
    /// </summary>
    public delegate ErrInfo PlayerLoginAsync(string loginname, string md5password, string loginip, out PlayerInfo player);

    /// <summary>
    /// Takes the same name and md5 password as PlayerLoginAsync but no login IP and hands back no
    /// PlayerInfo, only the ErrInfo.
    /// </summary>
    public delegate ErrInfo PlayerLoginWebAsync(string loginname, string md5password);

    /// <summary>
    /// The logout time arrives as dtTime, so the caller decides which moment is recorded.
    /// </summary>
    public delegate ErrInfo PlayerLogoutAsync(PlayerInfo player, DateTime dtTime, string cityGuardExpStr, string remark);

    /// <summary>
    /// Like SaveCancelSoliderRecruitDealAsync and the two Save...FinishAsync delegates, this takes
    /// both the entry being acted on and a next entry of the same type, so one call can save both.
    /// </summary>
    public delegate ErrInfo SaveCancelDefenceBuildDealAsync(PlayerCityInfo city, CityDefenceBuildInfo defenceBuild, CityDefenceBuildInfo nextDefenceBuild);

    public delegate ErrInfo SaveCancelGeneralBuildUpgradeDealAsync(PlayerCityInfo city, CityBuildInfoBase cityBuild);

    public delegate ErrInfo SaveCancelOfficialBuildUpgradeDealAsync(PlayerCityInfo city);

    public delegate ErrInfo SaveCancelRampartBuildUpgradeDealAsync(PlayerCityInfo city);

    public delegate ErrInfo SaveCancelSoliderRecruitDealAsync(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain, CitySoldierTrainInfo nextSoldierTrain);

    public delegate ErrInfo SaveCancelTechnologyResearchDealAsync(EmperorInfo emperor, EmperorTechnologyInfo cityTech);

    public delegate ErrInfo SaveDefenceBackoutAsync(PlayerCityInfo city, int defenceID, int backoutNum);

    public delegate ErrInfo SaveDefenceBuildDealAsync(PlayerCityInfo city, CityDefenceBuildInfo defenceBuild);

    /// <summary>
    /// onlySaveEmperor and notCommit are two plain bools in a row, so passing them in the wrong
    /// order compiles without error.
    /// </summary>
    public delegate ErrInfo SaveEmperorInfoAsync(EmperorInfo emperor, bool onlySaveEmperor, bool notCommit);

    public delegate ErrInfo SaveFireGeneralAsync(PlayerCityInfo city, GeneralInfo general);

    public delegate ErrInfo SaveGeneralBuildAccelerateDealAsync(PlayerCityInfo city, CityBuildInfoBase cityBuild);

    public delegate ErrInfo SaveGeneralBuildBackoutDealAsync(PlayerCityInfo city, CityBuildInfoBase cityBuild);

    public delegate ErrInfo SaveGeneralBuildUpgradeDealAsync(PlayerCityInfo city, CityBuildInfoBase cityBuild);

    /// <summary>
    /// Saves a new emperor together with a city and a general, and takes the starting money and
    /// gift certificate amounts as ints.
    /// </summary>
    public delegate ErrInfo SaveInitEmperorAsync(EmperorInfo emperor, PlayerCityInfo city, GeneralInfo general, int presentMoney, int presentGiftCertificate);

    public delegate ErrInfo SaveOfficialBuildAccelerateDealAsync(PlayerCityInfo city);

    public delegate ErrInfo SaveOfficialBuildUpgradeDealAsync(PlayerCityInfo city);

    public delegate ErrInfo SaveOnDefenceBuildFinishAsync(PlayerCityInfo city, CityDefenceBuildInfo defenceBuild,CityDefenceBuildInfo nextDefenceBuild);

    public delegate ErrInfo SaveOnSoldierTrainFinishAsync(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain, CitySoldierTrainInfo nextSoldierTrain);

    /// <summary>
    /// Unlike every other delegate here, this returns an untyped ArrayList, so callers must cast
    /// its elements.
    /// </summary>
    public delegate System.Collections.ArrayList SavePlayerOperateAsync(OperateInfo[] operateArr);

    public delegate ErrInfo SaveRampartBuildAccelerateDealAsync(PlayerCityInfo city);

    public delegate ErrInfo SaveRampartBuildUpgradeDealAsync(PlayerCityInfo city);

    public delegate ErrInfo SaveRecruitCaptivedGeneralAsync(PlayerCityInfo city, GeneralInfo general);

    public delegate ErrInfo SaveRecruitInHotelGeneralAsync(PlayerCityInfo city, GeneralInfo general);

    public delegate ErrInfo SaveRecruitSoliderAccelerateDealAsync(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain);

    public delegate ErrInfo SaveReleaseCaptivedGeneralAsync(PlayerCityInfo city, GeneralInfo general);

    public delegate ErrInfo SaveSetCityGuardAsync(PlayerCityInfo city, GeneralInfo oldCityGuard, GeneralInfo newCityGuard);

    public delegate ErrInfo SaveSoliderRecruitDealAsync(PlayerCityInfo city, CitySoldierTrainInfo soldierTrain);

    public delegate ErrInfo SaveTechnologyResearchAccelerateDealAsync(EmperorInfo emperor, EmperorTechnologyInfo cityTech);

    public delegate ErrInfo SaveTechnologyResearchDealAsync(EmperorInfo emperor, EmperorTechnologyInfo cityTech);

    public delegate ErrInfo SaveCityInfoAsync(PlayerCityInfo city);

    /// <summary>
    /// The only purchase delegate; the amount charged comes in as moneyConsume, useGiftCertificate
    /// picks between the two currencies by its name, and the balance after the purchase comes back
    /// through the out leftMoney.
    /// </summary>
    public delegate ErrInfo BuyGoodsAsync(int userID, int goodsID, int buyNum, bool useGiftCertificate, int moneyConsume, DateTime buyTime, out int leftMoney);
}

namespace FengShenServer
{
    /// <summary>
    /// Residence is 0, so a new or zeroed EnumArmyStatus reads as Residence.
    /// </summary>
    public enum EnumArmyStatus
    {
        Residence,
        GoUpTo,
        Fight,
        Gather,
        Return,
        Disband,
        ExploreField,
        LookForField,
        CultivateField,
        PayMoneyCultivateField,
        /// <summary>
        /// Idle also has the value 0; when two names share a value, Enum.ToString may print either.
        /// </summary>
        Idle = Residence
    }

    public enum EnumArmyTask
    {
        Idle,
        Spy,
        Rob,
        Occupy,
        Dispatch,
        Transit,
        Translate,
        Explore,
        Revolt,
        BeachhendBattle,
        /// <summary>
        /// None and Defence both equal Idle (0); BeachhendBattle, counted from Idle, is 9.
        /// </summary>
        None = Idle, Defence = Idle
    }

    public enum EnumBuffType
    {
        Non,
        Att,
        Def
    }

    public enum EnumBuildStatus
    {
        Normal,
        Building,
        Upgrading,
        BackOuting
    }

	public enum EnumChangeTrend
	{
		Up,
		Stably,
		Down
	}

    /// <summary>
    /// City, field and point relations share one numbering: None is 0, the field values run 7 to
    /// 14, and the four point values run 15 to 18.
    /// </summary>
    public enum EnumFieldRelation
    {
        None,
        NeutralCity,
        MySelfCity,
        AlliedCity,
        EnslavedCity,
        LairdCity,
        HostileCity,
        EmptyField,
        NeutralField,
        MySelfField,
        AlliedField,
        UnExploreElfland,
        ExploringElfland,
        BuncCity,
        BuncField,
        NormalPoint,
        SelfPoint,
        FrientPoint,
        HostilePoint
    }

    public enum EnumGatherStatus
    {
        Normal,
        Gathering,
        Explore,
        LookFor,
        Cultivate
    }

    public enum EnumGeneralStatus
    {
        None,
        Yield,
        Captive,
        InHotel,
        Idle,
        CityGuard,
        Warpath,
        ResidenceGuard,
        Fight,
        Sale,
        /// <summary>
        /// BeThere and NPCIdle equal Idle, which is 4 (None 0, Yield 1, Captive 2, InHotel 3, Idle
        /// 4).
        /// </summary>
        BeThere = Idle, NPCIdle = Idle
    }

    /// <summary>
    /// Other is 0 and InteriorSpeedUp is 1, and each later member without a value counts on, so
    /// GenGuModify ends up as 27.
    /// </summary>
    public enum EnumGoodsClass
	{
		Other = 0,
        InteriorSpeedUp = 1,
        ProduceAdd,
        BuildSaving,
        GeneralUpgrade,
        GeneralAdd,
        BattleField,
        Package,
        Cimelia,
        EquipChest,
        CimeliaChest,
        Key,
        Equip,
        Task,
        SoldierBook,
        GeneralChest,
        ActChest,
        Act,
        LeagueField,
		EquipGem,		
        EquipSuit,
		ForgingMaterial,
		VipGood,
		/// <summary>
		/// 大箱子物品类型
		/// </summary>
		MoreEquipChest,
        /// <summary>
        /// 资源宝箱物品类型
        /// </summary>
        ResourceChest,
        /// <summary>
        /// 军团物品类型
        /// </summary>
        LeaguePoint,
        /// <summary>
        /// 神技物品类型
        /// </summary>
		Theurgy,
        /// <summary>
        /// 武将根骨任务类型
        /// </summary>
		GenGuModify,
        /// <summary>
        /// Loot jumps to 100 and ALLGeneralAdd is 101; a member added just before Loot would take
        /// 28.
        /// </summary>
        Loot = 100,
        ALLGeneralAdd = 101
	}

    public enum EnumGoodsUseType
    {
        None,
        DirectUser,
        SpecialUser
    }

	public enum EnumItemType
	{
		Treasure,
		Speed,
		Produce,
		Box
	}

    public enum EnumLeagueOfficialPos
    {
        None,
        Member,
        Nazir,
        Elder,
        VicePresident,
        President
    }

    public enum EnumMapFieldType
    {
        Flat,
        Grassland,
        Forest,
        Hungriness,
        Country,
        Bog,
        Lake,
        WonderLand
    }

	public enum EnumNamed
	{
		None,
		Reputation,
        OfficialPos,
		DukePos,
        Gold,
        Food,
        Wood,
        Stone,
        Iron,
        FoodYield,
        WoodYield,
        StoneYield,
        IronYield,		
        Official,
        City,
        House,
        Market,
        Hotel,
        Depot,
        RecruitHouse,
        College,
        IronHouse,
        WorkShop,
        Barrack,
        SkirmisherBarrack,
        Parade,
        Stable,
        Dak,
        SignalFire,
        LeagueTemple,
        Rampart,
        GrowTech,
        LopTech,
        DigTech,
        SmeltTech,
        AlchemyTech,
        ReinTech,
        FortificationTech,
        StorageTech,
        TrainingTech,
        AttackTech,
        GeneralHabitusTech,
        GeneralStrainTech,
        ReserveTech0,
        ProtectTech,
        LeadSoldierTech,
        FeelTech,
        ClairvoyanceTech,
        ClairaudientTech,
        RackTech,
        CityProtectTech,
        GodmanTech,
        ReserveTech1,
        ReserveTech2,
        ReserveTech3,
        ReserveTech4,
        ReserveTech5,
        ReserveTech6,
        ReserveTech7,
        ReserveTech8,
        ReserveTech9,
        General,
        Morale,
        Complain,
        Population,
        /// <summary>
        /// Ramparts, HiGunneryTech and Stratagem are second names for Rampart, GrowTech and General
        /// and add no new values.
        /// </summary>
        Ramparts = Rampart, HiGunneryTech = GrowTech, Stratagem = General
	}

	/// <summary>
	/// Peace is the only member and is 0, which is also the default of the type.
	/// </summary>
	public enum EnumPeaceStatus
	{
		Peace
	}

    /// <summary>
    /// New is 0, so an EnumPlayerStatus left unassigned reads as New.
    /// </summary>
    public enum EnumPlayerStatus
    {
        New,
        Normal,
        Peace,
        Vacation
    }

    /// <summary>
    /// 据点战玩家参与类型
    /// </summary>
    public enum EnumPointPartInRelation
    {
        /// <summary>
        /// 主选防守
        /// </summary>
        MainDefence,
        /// <summary>
        /// 协助防守
        /// </summary>
        AssitDefence,
        /// <summary>
        /// 主选进攻
        /// </summary>
        MainAttack,
        /// <summary>
        /// 协助进攻
        /// </summary>
        AssitAttack,
        /// <summary>
        /// Each alias equals one of the four members above: DefenceMain 0, DefenceAlly 1,
        /// AttackMain 2, AttackAlly 3.
        /// </summary>
        DefenceMain = MainDefence, DefenceAlly = AssitDefence, AttackMain = MainAttack, AttackAlly = AssitAttack
    }

    public enum EnumRequireType
    {
        Properity,
        Build,
        Resource,
        Technology,
        Cimelia,
        /// <summary>
        /// With the next line, these give fifteen names to the five values 0 to 4; Properity,
        /// RequireProperity and PropertyRequire all compare equal.
        /// </summary>
        RequireProperity = Properity, RequireBuild = Build, RequireResource = Resource, RequireTechnology = Technology, RequireCimelia = Cimelia,
        PropertyRequire = Properity, BuildRequire = Build, ResourceRequire = Resource, TechnologyRequire = Technology, CimeliaRequire = Cimelia
    }

    public enum EnumResearchStatus
    {
        Normal,
        Researching
    }

    public enum EnumSoldierClass
    {
        None,
        Sword,
        Spear,
        Bow,
        Vehicle
    }

    /// <summary>
    /// Footman is 0 and Appliance is 2; the comma after the last member is allowed in C#.
    /// </summary>
    public enum EnumSoldierType
    {
        Footman,
        Cavalryman,
        Appliance,
    }

    public enum EnumTargetType
    {
        None,
        Building,
        Wood,
        Food,
        Stone,
        Metal,
        Hero,
        Gold,
        Transfer,
        Training,
        Army,
        Morale,
        Complain,
        Population,
        Spell,
        EmperorName,
        FlagName,
        PlayerStatus,
        OpenRate,
        TaxRate,
        ChatInWorld,
        ChatInLeague,
        ChatInPrivate,
        /// <summary>
        /// General is given 1, the same value as Building, so the two compare equal.
        /// </summary>
        General = 1
    }

    /// <summary>
    /// The named values run 1 to 4 plus None at 100, so default(State), which is 0, matches no
    /// member.
    /// </summary>
    public enum State
    {
        Wait = 1,
        Fighting = 2,
        Defeated = 3,
        Ready = 4,
        None = 100,
    }

    /// <summary>
    /// Point, the last member, is 3.
    /// </summary>
    public enum eFightFor
    {
        Rob,
        Occupy,
        Revolt,
        Point
    }
}
