/*
 * Holds the Game namespace's enums for actions, battles, quests, trade, mail, resources and
 * relations, plus TradeConfig, a static holder of trade settings. Every enum here gives its
 * members consecutive values from zero in the order they are declared, so reordering or inserting
 * members changes the value of those that follow. LetterStatus and SendType are marked
 * Serializable.
 */
namespace FengShenServer.Game
{
    public enum ActionType
    {
        Relieve,
        Pray,
        Fete,
        Born,
        Tax,
        AllWorks,
        BuyWithNPC,
        SellWithNPC,
        BuyWithPlayer,
        SellWithPlayer,
        UseItem,
        Appoint,
        Heal,
        Shopping,
        Yell,
        ChangeName,
        ChangeFlag,
        Speed,
        RecruitInHotelGeneral,
        RecruitCaptivedGeneral,
        ChangeEmperorName,
        GroupArmy,
        GeneralUpgrade,
        GeneralSavePoint,
        PlunderCity,
        ConquerCity,
        SpyCity,
        BuildCity,
        Explorer,
        Talk,
        Recoil,
        SpyNamedCity,
        PlunderNamedCity,
        Lord
    }

    public enum BattleEffectType
    {
        None,
        Self,
        Opponent
    }

    public enum BattlePhase
    {
        Ready,
        Duel
    }

    public enum BattleStatType
    {
        WinCounter,
        LoseCounter,
        PlunderField,
        ConquerField,
        SpyField,
        Elfland
    }

    public enum BattleType
    {
        Attack,
        Defend
    }

    public enum ConditionSubType
    {
        None,
        Quest,
        Resource,
        Building,
        Rank,
        Treasure,
        State,
        Time,
        Money,
        Reputation,
        Level,
        Action,
        Battle,
        Skill,
        Technology,
        EmperorEffect
    }

    public enum ConditionType
    {
        Award,
        Finish,
        Reward
    }

    public enum DamageType
    {
        Hero,
        Soldier
    }

    public enum DealType
    {
        Buy,
        Sell
    }

    public enum EffectClass
    {
        None,
        Round,
        Forcing,
        Attack,
        Damage,
        Defeat
    }

    public enum EffectType
    {
        Magic,
        Skill
    }

    /// <summary>
    /// Receive and Read are 0 and 1, the same values MailProtocolServer.EnumLetterStatus gives
    /// them, but the two are separate types and need an explicit cast to convert.
    /// </summary>
    [System.Serializable]
    public enum LetterStatus
    {
        Receive,
        Read,
        Recycle
    }

    public enum MoneyType
    {
        Gift,
        Money
    }

    public enum NotifyStatus
    {
        Online,
        Offline
    }

    public enum QuestStatus
    {
        Accept,
        Finish,
        Fail
    }

    /// <summary>
    /// Gold is 0 and Population is 5; the order differs from EnumNamed and EnumTargetType, so
    /// converting between them by casting gives a different member.
    /// </summary>
    public enum ResourceType
    {
        Gold,
        Food,
        Wood,
        Stone,
        Metal,
        Population
    }

    /// <summary>
    /// Normal, COD and System have the same values, 0 to 2, as MailProtocolServer.EnumLetterType,
    /// though the two are distinct types.
    /// </summary>
    [System.Serializable]
    public enum SendType
    {
        Normal,
        COD,
        System
    }

    public enum SkillStatus
    {
        Prepare,
        Research,
        Finish
    }

    public enum StateType
    {
        Faction,
        Guild,
        City,
        GuildChairman,
        GuildLevel,
        NamedCity,
        NamedCityFaction,
        GuildCost,
        GuildCoin,
        Talk,
        Status,
        Faith
    }

    public enum TimeType
    {
        Fixed,
        Timer,
        Repeat,
        Period
    }

    /// <summary>
    /// The fields are public static and not readonly, so each reads 0 until something assigns it,
    /// any code can change it, and the class does not keep a price within its low and high fields.
    /// </summary>
    public static class TradeConfig
    {
        public static int BuyFee;

        public static int SellFee;

        public static int FoodPriceLow;

        public static int FoodPriceHigh;

        public static int FoodPrice;

        public static int WoodPriceLow;

        public static int WoodPriceHigh;

        public static int WoodPrice;

        public static int StonePriceLow;

        public static int StonePriceHigh;

        public static int StonePrice;

        public static int MetalPriceLow;

        public static int MetalPriceHigh;

        public static int MetalPrice;

        public static int TradingSpeed;
    }

    public enum TreasureType
    {
        Item,
        NPC,
        Hero
    }

    public enum UserItemType
    {
        Friend,
        Black
    }
}
