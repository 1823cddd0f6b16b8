namespace FengShenServer
{
    /// <summary>
    /// The RequireType values of the requirement tables, in EnumRequireType order. They are
    /// ints because the loaders put ToString() of them into a DataView row filter.
    /// </summary>
    public static class ConstParameter
    {
        public static class TechnologyRequireType
        {
            public const int Properity = 0;
            public const int Build = 1;
            public const int Resource = 2;
            public const int Technology = 3;
            public const int Cimelia = 4;
        }

        public static class BuildRequireType
        {
            public const int Properity = 0;
            public const int MainBuild = 1;
            public const int Resource = 2;
            public const int Technology = 3;
            public const int Cimelia = 4;
        }
    }

    public enum EnumProperityRequireType
    {
        Properity = (int)EnumRequireType.Properity,
        Build = (int)EnumRequireType.Build,
        Resource = (int)EnumRequireType.Resource,
        Technology = (int)EnumRequireType.Technology,
        Cimelia = (int)EnumRequireType.Cimelia
    }

    public static class ConstantInfo
    {
        /// <summary>
        /// GoodsInfo.NeedBroad: 1 announces the goods in the chat.
        /// </summary>
        public enum EnumNeedBroad
        {
            NeedBroad = 1
        }
    }

    public enum EnumReturn
    {
        Yes = 1
    }

    #region Success codes (DbAccessItem.Result.ErrCode / ErrInfo.ErrCode)

    public static class DbAccessError
    {
        public const int EE_SUCCESS = 0;
    }

    public static class ErrCode
    {
        public const int ERR_OK = 0;
    }

    public static class ErrorCode
    {
        public const int OK = 0;
        public const int EC_SUCCESS = 0;
    }

    public static class EnumErrorCode
    {
        public const int Success = 0;
        public const int ERR_OK = 0;
        public const int ERR_SUCCEED = 0;
        public const int ERROR_FIGHT_NOT_EXIST = 1;
    }

    public enum HintInfo
    {
        SUCCESS = 0
    }

    public enum DbErrorCode
    {
        DbError_Success = 0
    }

    public enum ErrorCodes
    {
        OP_SUCCESS = 0
    }

    public enum FengShenErrorCode
    {
        Success = 0
    }

    public enum GS_ERR_CODE
    {
        ERR_CODE_NO_ERROR = 0
    }

    /// <summary>
    /// The database helper's own failure code.
    /// </summary>
    public enum EnumErrCode
    {
        ERR_SYSTEMERROR = -9999
    }

    /// <summary>
    /// xspz_BusinessDeal sets 1 when the listing is already gone.
    /// </summary>
    public enum EnumPtDBRetCode
    {
        Success = 0,
        ErrBourseDeleteTrack = 1
    }

    public enum EnumPtCodeBourse
    {
        BuyFail = 1
    }

    public enum ProtocolErr
    {
        Operate_CancelDefenceBuild_Fail = 1
    }

    #endregion

    #region Fight results (ArmyInfo.FightResult: 0 not fought, 1 attacker won, 2 attacker lost, 3 draw)

    public static class EnumFightResult_Common
    {
        public const int FRC_Unknown = 0;
    }

    public static class EnumArmyCombatResult
    {
        public const int Win = 1;
        public const int Lost = 2;
        public const int Draw = 3;
    }

    public enum EnumArmyFightResult
    {
        Victory = 1,
        Fail = 2,
        Draw = 3
    }

    public enum EnumFightResult
    {
        none = 0,
        attackerSuccessfully = 1,
        defencerSuccessfully = 2,
        pass = 3
    }

    public enum EnumBattleFieldFightResult
    {
        Success = 1,
        AttackerFailForcedBack = 2,
        Faild = 3
    }

    public enum EnumChallengeBattleResult
    {
        AttackerGain = 1,
        AttackerLost = 2,
        AttackerEscape = 3
    }

    #endregion

    /// <summary>
    /// ArmyInfo.FigthType: 0 attacker, 1 idle (defending) army, 2 army on another task.
    /// </summary>
    public enum EnumFightRelationType
    {
        ActiveFigth = 0,
        InactiveFigth = 1,
        NieUnactiveFigth = 2
    }

    public enum EnumFigthType
    {
        attack = 0,
        defend = 1
    }

    /// <summary>
    /// afterChallenge byte of OnRequestVisitElflandOK / OnRequestVisitBuZhouMountainOK.
    /// </summary>
    public enum EnumFightAll
    {
        Challenge = 1
    }

    public enum EnumBuZhouMountainExploreType
    {
        Normal = 1
    }

    #region Play-time limit (EmperorInfo.GetLimitState: 0 none, 1 reduced gains, 2 no gains)

    public enum LimitUserState
    {
        NoLimite = 0,
        LimitPay = 1,
        LimitPlay = 2
    }

    public enum EmperorLimitState
    {
        EMPEROR_LIMIT_NULL = 0,
        EMPEROR_LIMIT_WARN = 1,
        EMPEROR_LIMIT_KILL = 2
    }

    public enum EnumLimitState
    {
        ReadLimit_NewUser = 1,
        RealLimit_CatpivePlayer = 2
    }

    public enum EnumCaptermLimitState
    {
        Normal = 0,
        Dead = 2
    }

    public enum EnumPVPBattlefieldState
    {
        LimitAttack = 1,
        LimitDefence = 2
    }

    #endregion

    #region City

    public static class EnumCityState
    {
        public const int Normal = 0;
    }

    public enum EnumCityStatus
    {
        Normal = 0
    }

    /// <summary>
    /// PlayerCityInfo.CityType: 0 an ordinary city, above 0 a famous city.
    /// </summary>
    public static class EnumCityType
    {
        public const int BinaryCity = 0;
        public const int MyCity = 0;
    }

    public enum EnumCityFamousType
    {
        NotFamous = 0
    }

    /// <summary>
    /// CityDefenceTacticsInfo.DefenceClass.
    /// </summary>
    public static class DefenceTacticsClass
    {
        public const int Field = 0;
        public const int Rampart = 1;
    }

    /// <summary>
    /// Used as the Field defence class and as the TacticsType in which the generals fight (the
    /// default tactics have TacticsType 0).
    /// </summary>
    public enum EnumCityDefenceTactics
    {
        General_Fight = 0
    }

    public enum EnumSoldierTactics
    {
        STDefence = (int)EnumCityDefenceTactics.General_Fight
    }

    /// <summary>
    /// PlayerCityInfo.EnslaveFreeType (2 and 3 have their own safe hours).
    /// </summary>
    public enum EnumEnslaveFreeType
    {
        Revolt = 2,
        Three = 3
    }

    /// <summary>
    /// p_saveType of xsp_SaveArmyOccupySucc: 1 field, 2 city, 3 main city made a vassal.
    /// </summary>
    public enum EnumOccupySucc
    {
        FieldRob = 1,
        CityRob = 2,
        CityConquer = 3
    }

    /// <summary>
    /// Operate names (used through ToString()).
    /// </summary>
    public enum EnumOperate
    {
        Conquer,
        CityEnslaved
    }

    /// <summary>
    /// The buildNamedID of OnBuildUpgradeDone / OnBuildBackoutDone.
    /// </summary>
    public enum EnumBuild
    {
        Rampart = (int)EnumNamed.Rampart
    }

    public enum EnumBuildType
    {
        OfficialTown = (int)EnumNamed.Official
    }

    #endregion

    #region Generals and equipment

    /// <summary>
    /// GeneralInfo.GeneralType: 0 common general, 1 famous general.
    /// </summary>
    public enum EnumGeneralType
    {
        Common = 0,
        Normal = 0,
        Famous = 1,
        CityGeneral = 1
    }

    /// <summary>
    /// GeneralInfo.ProfessionType: 0 force, 1 brains, 2 interior (the one whose magic costs
    /// half).
    /// </summary>
    public enum GeneralProfession
    {
        GENERAL_PROFESSION_WIZARD = 2
    }

    public enum EnumProfessionType
    {
        StaffOfficial = 2
    }

    /// <summary>
    /// Wildcard profession of GoodsManager.GetEquipList (goods Data3 holds 0, 1, 2 or 9).
    /// </summary>
    public enum GoodEquipProfessionType
    {
        ProfessionNull = -1
    }

    /// <summary>
    /// GeneralEquipInfo.EquipPos. The main slots carry the equipment part (goods Data1: 1 head,
    /// 2 body, 5 mount); the magic slots are 10-13, as BattleTeam reads them.
    /// </summary>
    public enum EnumGeneralEquipPos
    {
        Helmet = 1,
        Clothing = 2,
        Weapon = 3,
        Jewelry = 4,
        Mount = 5,
        Magic1 = 10,
        Magic2 = 11,
        Magic3 = 12,
        Magic4 = 13
    }

    public enum EnumBagType
    {
        Horse = (int)EnumGeneralEquipPos.Mount
    }

    /// <summary>
    /// Equipment part, goods Data1.
    /// </summary>
    public enum EnumEquipType
    {
        ET_HORSE = 5
    }

    /// <summary>
    /// Equipment from EquipPos EQUIP_NULL up (the magic slots) does not wear down.
    /// </summary>
    public enum EquipPosition
    {
        EQUIP_NULL = (int)EnumGeneralEquipPos.Magic1
    }

    /// <summary>
    /// City general skill id (citygeneralskillinfo), beside 100, 101, 106, 109, 110, 200-202.
    /// </summary>
    public enum EnumGeneralSkill
    {
        Raska = 102
    }

    /// <summary>
    /// Gem effect ids (gem goods Data1/Data6), beside 254, 256, 301-311, 320, 321.
    /// </summary>
    public enum EnumGemEffect
    {
        AddMarchSpeedPercent = 312,
        AddAllMarchSpeedPercent = 313,
        AddHorseSpeedPercent = 314
    }

    #endregion

    #region Cumulate effects

    /// <summary>
    /// Add types of EmperorInfo.GetCumulateEffect_BattleField (goods Data1 of BattleField
    /// goods): 1 attack, 3 injure rate, 5 kill experience, 24 command.
    /// </summary>
    public static class EnumCumulateType
    {
        public const int ArmyInjure_BF_018 = 3;
        public const int DevelopByFight_BF_023 = 5;
        public const int Vip_67 = 2;
        public const int Vip_CaptiveData = 4;
        public const int Pvp_DefenceData = 0;
        public const int Pvp_GoodsProb = 1;
    }

    public enum EnumCumulateEffectBattleFieldType
    {
        InjuryRateAdd = 3,
        KillTroopExpAdd = 5
    }

    public enum EnumEmperorEffect
    {
        InjureRdm = 3,
        CaptiveExp = 5
    }

    public enum EnumEffectTarget
    {
        MarchSpeedAddPercent = 2
    }

    /// <summary>
    /// VIP types of EmperorInfo.GetCumulateEffect_VipAdd (groups 101-105).
    /// </summary>
    public enum EnumCumulateEffectVIPType
    {
        AddCaptiveRateInBattleField = 2,
        AddCaptiveRateInBossBattle = 4
    }

    public enum EnumVipAddition
    {
        MarchSpeedAddPercent = 2,
        AddAllEquipRate = 4
    }

    public enum eFuncVipType
    {
        BattleEXP = 2,
        BattleEXPAll = 4
    }

    /// <summary>
    /// Types of EmperorInfo.GetCumulateEffect_PVPAdd.
    /// </summary>
    public enum EnumBufferActionType
    {
        ADD_OCCUPY_CAPTIVE_RATE = 0
    }

    /// <summary>
    /// Goods ids of the cards that explore/look-for events hand out.
    /// </summary>
    public enum EnumHotelShopCumulateCard
    {
        BusinessTime = 4201,
        LevelUpTime = 4211,
        RtIDMaxExpInShengChan = 4401,
        RtIDMaxExpInZhengZhan = 4402,
        RtIDMaxExpInShangTu = 4403
    }

    /// <summary>
    /// Cumulate group ids of those cards: each card's GroupID is its goods id.
    /// </summary>
    public enum PlayerCumulateEffect
    {
        Sickness = (int)EnumHotelShopCumulateCard.BusinessTime,
        Fatigue = (int)EnumHotelShopCumulateCard.LevelUpTime,
        Trial = (int)EnumHotelShopCumulateCard.RtIDMaxExpInShengChan,
        PrestigeLooting = (int)EnumHotelShopCumulateCard.RtIDMaxExpInZhengZhan,
        Frightening = (int)EnumHotelShopCumulateCard.RtIDMaxExpInShangTu
    }

    public enum EnumCumulateEffectType
    {
        RideHalfMileEffect = (int)PlayerCumulateEffect.Sickness,
        TrainLevelUpEffect = (int)PlayerCumulateEffect.Fatigue,
        ProduceDoubleExp = (int)PlayerCumulateEffect.Trial,
        FightDoubleExp = (int)PlayerCumulateEffect.PrestigeLooting,
        BusinessDoubleExp = (int)PlayerCumulateEffect.Frightening
    }

    /// <summary>
    /// EmperorInfo.ElohimBuffList key (buff type) of the experience buff.
    /// </summary>
    public enum FriendlyDegreeCategory
    {
        ExpBuff = 1
    }

    /// <summary>
    /// Guild level from which the experience bonus applies.
    /// </summary>
    public enum eLeagueJobList
    {
        Knight = 3
    }

    #endregion

    #region Theurgy

    /// <summary>
    /// Theurgy ids (theurgy.ID, also their goods id); each one's effect group id is the same
    /// number (TheurgyManager.THEURGY_ZY 51 .. THEURGY_JM 68).
    /// </summary>
    public enum TheurgyEnum
    {
        CuiHui = 51,
        HuoDi = 52,
        ZhaoGao = 53,
        JianDie = 54,
        JianHuai = 55,
        WanHuo = 56,
        XieLue = 57,
        FengDi = 58,
        FanJian = 59,
        NanZhi = 60,
        GuanMian = 61,
        TuXi = 62,
        CanShi = 63,
        ShuShi = 64,
        QianYin = 65,
        MieHou = 66,
        BianHuan = 67,
        JinMo = 68
    }

    public enum EnumTheurgy
    {
        March = (int)TheurgyEnum.FengDi
    }

    public enum THEURGY_TYPE
    {
        DEC_ATTACK_CITY_TIME = 0
    }

    #endregion

    #region Goods receipt modes (p_buyMode of the receipt procedures; 1 quest, 3 point fight, 7 fight drop, 10 slot machine)

    public enum EnumBagGoodsSource
    {
        ParticipateInTheWar = 7
    }

    public enum EnumGoodsGetWay
    {
        BeatMonster = 7
    }

    public enum EnumBagChangeReason
    {
        ElflandFightGet = 7
    }

    public enum EnumGoodsAddOrReduceType
    {
        EGAORT_GatherMapAward = 4,
        EGAORT_LookForResource = 5
    }

    #endregion

    #region Reports (ReportTable category: 0 interior, 1 military, 2 trade, 3 diplomacy, 4 other)

    public enum EnumReportType
    {
        CampaignLog = 1,
        ChallengeElfland = 1,
        System = 4,
        Disaster = 4
    }

    public enum RePortType
    {
        BattleField = 1,
        Fire = 4
    }

    public enum ReportType
    {
        System = 4
    }

    #endregion

    #region Bourse

    /// <summary>
    /// Merchandise type (bourse Type column), in BourseManager.GetTypeList order.
    /// </summary>
    public enum EnumPtBourseType
    {
        goods = 1,
        equipment = 2,
        general = 3
    }

    /// <summary>
    /// Goods filter of the listing search; 0 is no filter, as for its level, quality and part.
    /// </summary>
    public enum EnumShowGoodsType
    {
        all = 0,
        treasures = 1,
        acceleration = 2,
        production = 3,
        Box = 4,
        Foodstuff = 5,
        jewelry = 6
    }

    #endregion

    #region Fight statistics (FightRecordInfo)

    public enum eFREmperorType
    {
        Emperor,
        AdvField,
        ElflandArmy,
        Field
    }

    public enum eFRReasonType
    {
        Rob,
        Occupy,
        Revolt,
        Point,
        BeRob,
        BeOccupy,
        BeRevolt
    }

    /// <summary>
    /// operationlog.OperationType of the battle requests.
    /// </summary>
    public enum OperationLogSecondClass
    {
        PVE = 13
    }

    #endregion

    /// <summary>
    /// OfficialPos.Grade from which the march speed doubles (17 king, 18 emperor).
    /// </summary>
    public enum EnumOfficialPos
    {
        KING = 17
    }

    /// <summary>
    /// onlygeneraliteminfo.IsCaptive: 0 free, 1 captive.
    /// </summary>
    public enum OnlyGeneralState
    {
        Normal = 0
    }

    public enum EnumTimeType
    {
        Gen = 0
    }

    /// <summary>
    /// PVP skill EffectObject values, beside 15 relive, 19 magic chance, 20-23 attack/defence.
    /// </summary>
    public enum PVPSkillObject
    {
        GENERAL_MAGIC_SILENCE = 24,
        FIGHTING_ADD_CRITICAL_PERCENT = 25,
        DEMAGE_PHYSICS = 26,
        DEMAGE_MAGIC = 27,
        DEMAGE_MAGIC_COST_MANA = 28,
        DEMAGE_MAGIC_COST_SPRITE = 29,
        FREEZE_COST_COOLDOWN = 30,
        MAGIC_TO_PHYSICS_COST_MANA = 31,
        PHYSICS_TO_MAGIC_COST_MANA = 32,
        ADD_SELF_EFFECT_COST_MANA = 33,
        DECREATE_STRENGTH_COST_MANA = 34,
        GENERAL_RESIST_SUCKBLOOD = 35
    }
}
