using FengShenServer;using System;
using System.Web;


namespace FengShenServer {
    /// <summary>
    /// GeneralLevelInfo 类
    /// </summary>
    public class GeneralLevelInfo {
        //武将等级
        public int Level = 0;
        //基础价格
        public int Price = 0;
        //每次增加价格
        public int Pay = 0;

        public GeneralLevelInfo() { }

    }//!public class GeneralLevelInfo



    /// <summary>
    /// EquipEffectInfo 类/战马效果
    /// </summary>
    public class EquipEffectInfo {
        //战马ID
        public int EffectID = 0;
        //效果条件1
        public string EffectCond1 = "";
        //效果条件2
        public string EffectCond2 = "";
        //效果参数1
        public int EffectParam1 = 0;
        //效果参数2
        public int EffectParam2 = 0;

        /// <summary>
        /// Stores the five values exactly as given; no range or null checks are made on the
        /// condition strings.
        /// </summary>
        public EquipEffectInfo(int effectID, string effectCond1,
            string effectCond2, int effectParam1, int effectParam2
            ) {
            // Despite the comment on the field, this is the ID the effect row is looked up by;
            // callers pass it first.
            EffectID = effectID;
            EffectCond1 = effectCond1;
            EffectCond2 = effectCond2;
            EffectParam1 = effectParam1;
            EffectParam2 = effectParam2;
        }
    }//!public class EquipEffectInfo



    /// <summary>
    /// AdvFieldGeneralInfo 类
    /// </summary>
    public class AdvFieldGeneralInfo {
        //武将名
        public string GeneralName = "";
        //领导兵种ID
        public int LeadSoldierID = 0;
        //兵数
        public int LeadSoldierNum = 0;
        //剩余兵数
        public int LeftSoldierNum = -1;
        //装备1
        public int EquipID1 = 0;
        //装备等级1
        public int ForgeLevel1 = 0;
        //装备2
        public int EquipID2 = 0;
        //装备等级2
        public int ForgeLevel2 = 0;
        //装备3
        public int EquipID3 = 0;
        //装备等级3
        public int ForgeLevel3 = 0;
        //装备4
        public int EquipID4 = 0;
        //装备等级4
        public int ForgeLevel4 = 0;
        //装备5/战马
        public int EquipID5 = 0;
        //装备等级5
        public int ForgeLevel5 = 0;
        //魔法1
        public int Magic1 = 0;
        //魔法2
        public int Magic2 = 0;
        //魔法3
        public int Magic3 = 0;
        //魔法4
        public int Magic4 = 0;

        /// <summary>
        /// Fields are filled after construction; LeftSoldierNum starts at -1 rather than 0, so a 0
        /// can mean a general with no soldiers left and -1 means no remaining count has been set.
        /// </summary>
        public AdvFieldGeneralInfo() { }

    }//!public class AdvFieldGeneralInfo



    /// <summary>
    /// CityGeneralSkillInfo 类
    /// </summary>
    public class CityGeneralSkillInfo {
        /// <summary>
        /// Plain data row; ShowLow and ShowHight are kept as a pair bounding when the skill is
        /// shown.
        /// </summary>
        public int SkillId = 0;
        public int ShowLow = 0;
        public int ShowHight = 0;
        public string SkillName = "";
        public int AddRate = 0;
        public string Describ = "";

        public CityGeneralSkillInfo() { }

    }//!public class CityGeneralSkillInfo



    /// <summary>
    /// NameInfo 类
    /// </summary>
    public class NameInfo {
        //名
        public string Name = "";
        //性别
        public int Gender = 0;
        //図标
        public int Icon = 0;
        public NameInfo() { }

    }//!public class NameInfo



    /// <summary>
    /// GeneralRefreshLevelLimitInfo 类
    /// </summary>
    public class GeneralRefreshLevelLimitInfo {
        //等级
        public int BuildLevel = 0;
        //武将最低等级
        public int MinGeneralLevel = 0;
        //武将最高等级
        public int MaxGeneralLevel = 0;

        /// <summary>
        /// One row per building level, giving the inclusive range of general levels allowed to
        /// refresh at that level.
        /// </summary>
        public GeneralRefreshLevelLimitInfo() { }

    }//!public class GeneralRefreshLevelLimitInfo



    /// <summary>
    /// LoginTimerHortation 类
    /// </summary>
    public class LoginTimerHortation {
        public int HortationID = 0;//赏赐ID
        /// <summary>
        /// Defaults to 1 rather than 0, so a record built without setting it already carries a
        /// completion reward value.
        /// </summary>
        public int ComHortation = 1;//完成赏赐
        public int NeedTime = 0;//需要等待的时间
        public string HortationText = "";//获得物品
        public int Vip = 0;//vip等级限制

        public LoginTimerHortation() { }

    }//!public class LoginTimerHortation



    /// <summary>
    /// FamousCityGeneralInfo 类
    /// </summary>
    public class FamousCityGeneralInfo {
        //武将名
        public string GeneralName = "";
        //领导兵种ID
        public int LeadSoldierID = 0;
        //兵数
        public int LeadSoldierNum = 0;
        //掠夺比率
        public int RefreshRate = 0;
        public FamousCityGeneralInfo() { }

    }//!public class FamousCityGeneralInfo



    /// <summary>
    /// ResourceBuildLevelInfo 类
    /// </summary>
    public class ResourceBuildLevelInfo : BuildLevelInfoBase{
        // 每12个小时产量
        public int Output;
        // 上限倍数（可存储资源）
        public int UpperLimit;

        /// <summary>
        /// Output is the yield per 12 hours, and UpperLimit is a multiple of it, so storage
        /// capacity is Output * UpperLimit; for example 500 * 4 = 2000.
        /// </summary>
        public ResourceBuildLevelInfo() { }


    }//!ResourceBuildLevelInfo class

}//!FengShenServer namespace
