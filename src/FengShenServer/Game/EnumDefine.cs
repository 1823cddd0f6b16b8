namespace FengShenServer.Game
{
    public static class GamePlayer
    {
        /// <summary>
        /// PlayerInfo.MailLoaded / SendMailLoaded start at 0, which means not loaded yet.
        /// </summary>
        public enum MailLoadedState
        {
            Load_Success = 1,
            Load_Failed = 2
        }
    }

    /// <summary>
    /// EffectLogic ids, in the same numbering as the literal ids of the other effect classes
    /// (ReflectionLess 201, ExtraDamageII 209, CriticalAttackII 213, ExtraArmorI 221 ...).
    /// </summary>
    public static class EffectLogicDefinition
    {
        public const int Stone = 200;
        public const int ReflectionMore = 202;
        public const int ReflectionMuch = 203;
        public const int ExtraDamageIII = 210;
        public const int CriticalAttackIII = 214;
        public const int ExtraArmorII = 222;
        public const int ExtraArmorIII = 223;
    }

    /// <summary>
    /// Base trigger percentage; BattleArray adds the trump's EffectParamBaseNum1 to it, as for the
    /// other random effects, which declare 0.
    /// </summary>
    public static class RandomableEffectWeight
    {
        public const int Stone = 0;
    }

    /// <summary>
    /// Guild.Faction: 0 and 1 (GuildTable.OnGuildCreate accepts only EnumFaction.Shu and Wei).
    /// </summary>
    public static class FactionType
    {
        public const int Shang = 1;
    }

    public enum EnumFaction
    {
        Shu = 0,
        Wei = 1
    }

    /// <summary>
    /// Member.Level, in GuildProtocolServer.GuildLevel numbering (chairman 0).
    /// </summary>
    public static class Level
    {
        public const int GUILDHUIZHANG = 0;
    }

    /// <summary>
    /// guildelohimbuffconfig.buffType values that take effect at once (types 9 and 10; below 9 are
    /// timed buffs, 11 is the horse).
    /// </summary>
    public enum ElohimBuffType
    {
        RecoverArmy = 9,
        RecoverMorale = 10
    }

    /// <summary>
    /// Horse goods: equipment whose Data1 (part) is 5.
    /// </summary>
    public enum EnumGoodsKind
    {
        Horse = 5
    }

    /// <summary>
    /// Equipment quality, goods Data2 (1 white .. 5 orange).
    /// </summary>
    public enum GoodsQualityType
    {
        White = 1,
        Green = 2,
        Blue = 3,
        Purple = 4,
        Orange = 5
    }

    /// <summary>
    /// guildmanifest.type: incoming 0, payout 1.
    /// </summary>
    public enum GuildManifestType
    {
        Incoming = 0,
        Payout = 1
    }

    /// <summary>
    /// GuildRight.Right values (xsp_LoadGuildRight), checked by GuildTable.Check.
    /// </summary>
    public enum GuildRightType
    {
        Right_AcceptInvite = 1,
        Right_ChangeLevel = 2,
        Right_GiveChairman = 3,
        Right_Revoke = 4,
        Right_Quit = 5,
        Right_Fire = 6,
        Right_ModifyInfo = 7,
        Right_Diplomatism = 8,
        Right_SetPrice = 9,
        Right_Research = 10
    }

    /// <summary>
    /// Rights checked by GuildTable.Check, numbered after GuildRightType.
    /// </summary>
    public enum GuildOperateType
    {
        GuildMail = 11
    }

    /// <summary>
    /// guildskillconfig.PriceUnit.
    /// </summary>
    public enum MakeUnit
    {
        Money = 0,
        Gold = 1
    }

    /// <summary>
    /// guildskillconfig.Unit.
    /// </summary>
    public enum ResearchUnit
    {
        Money = 0,
        Gold = 1
    }

    /// <summary>
    /// Receipt modes (p_buyMode) of the bag goods/equipment procedures.
    /// </summary>
    public enum EnumReceiptBagGoodsParam
    {
        GuildSkill = 6
    }

    public enum EnumReceiptBagEquipParam
    {
        ElohimBuff = 8
    }

    /// <summary>
    /// AsyncConsumeBagGoods consume mode: 0 use, 1 give, 2 sell on hold, 3 sell, 4 player info;
    /// 5 spends the goods as a cost, so no goods effect is applied.
    /// </summary>
    public enum EnumCreateItemType
    {
        CoseType = 5
    }

    /// <summary>
    /// Merchant result after codes 0-5.
    /// </summary>
    public enum EnumRemainResult
    {
        VacationStatus = 6
    }

    /// <summary>
    /// operationlog.OperationType, beside the literal types 8 (guild), 11, 22, 31, 32 and 39.
    /// </summary>
    public enum EnumFunction
    {
        Guild = 8,
        GuildOBlation = 9
    }

    public enum UserOperDefines
    {
        Mail = 10
    }

    public enum ACTIONLOG
    {
        BATTLEREPORT = 12
    }
}
