using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 士兵基本信息
    /// </summary>
    public class SoldierInfo : LevelRequireBase
    {
        #region 成员变量
        /// <summary>
        /// 士兵
        /// </summary>
        public int SoldierID = 0;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name = "";

        /// <summary>
        /// 兵种
        /// </summary>
        public EnumSoldierClass SoldierClass = EnumSoldierClass.None;

        /// <summary>
        /// 兵类
        /// </summary>
        public EnumSoldierType SoldierType = EnumSoldierType.Footman;

        /// <summary>
        /// 阵营
        /// </summary>
        public int Camp = 0;

        /// <summary>
        /// 建筑
        /// </summary>
        public int BuildRequireID = 0;

        /// <summary>
        /// 描述
        /// </summary>
        public string Describe = "";

        /// <summary>
        /// 生命
        /// </summary>
        public int Life = 0;

        /// <summary>
        /// 攻击
        /// </summary>
        public int Att = 0;

        /// <summary>
        /// 防御
        /// </summary>
        public int Def = 0;

        /// <summary>
        /// 移动速度
        /// </summary>
        public int Speed = 0;

        /// <summary>
        /// 负重
        /// </summary>
        public int Heft = 0;

        /// <summary>
        /// 兵饷
        /// </summary>
        public int Pay = 0;

        /// <summary>
        /// 行军消耗
        /// </summary>
        public double GoWarExpend = 0;

        /// <summary>
        /// 疗伤
        /// </summary>
        public int DoctorPay = 0;

        /// <summary>
        /// 过问
        /// </summary>
        public int SuasivePay = 0;

        /// <summary>
        /// 人口
        /// </summary>
        public int Population = 0;

        /// <summary>
        /// 经验
        /// </summary>
        public int Experience = 0;

        /// <summary>
        /// 训练明细
        /// </summary>
        public TimeSpendInfo TrainSpend;

        /// <summary>
        /// 临时参数        
        /// </summary>
        public int notNPC = 0;
        #endregion
    }
}
