namespace FengShenServer.InfoDefine
{
    /// <summary>
    /// No access modifier, so both enums are internal to their assembly. Values are explicit, which
    /// keeps them stable under reordering.
    /// </summary>
    enum eEffectType
    {
        DEFAUT = 0,
        ATT = 1,//改变物理攻击，影响伤害
        MAGIC_ATT = 2,//改变法术攻击，影响伤害
        DEF = 3,//改变物理防御
        MAGIC_DEF = 4,//改变法术防御
        DERATE_ATT_DAMAGE = 5,//减弱物理伤害
        DERATE_MAGIC_ATT_DAMAGE = 6,//减弱法术伤害
        STRENGTH = 7,//改变武力
        ENERGY = 8,//改变智力
        DOUBLE_ATT = 9,//双倍攻击
        INVINCIBLE = 10,//无敌
        COUNT_ATT = 11,//控制攻击次数
        RELIVE = 12,//复活
        ACCTION_TIME = 13,//改变行动时间
        EQUIP_EFFECT = 14,//装备加属性
        USE_MAGIC_PROBABILITY = 15,//概率释放法术（百分比）
        INTERIOR = 16,//修改内政
        BRAINS = 17,//法术效果，胆识
        FORCE = 18,//法术效果，武略
    }

    /// <summary>
    /// Numbered in the order a general moves from free, through setup and ready, to fighting.
    /// </summary>
    enum PVPGeneralState
    {
        FREE = 0,
        SETING = 1,
        READY = 2,
        FIGHTING = 3
    }
}
