/*
 * Per-level settings for the rampart. It inherits Level and the requirement lists from
 * LevelRequireBase and adds build time, population need, endurance, defence and rate values.
 * NamedID defaults to EnumNamed.Rampart.
 */
namespace FengShenServer
{
    public class RampartLevelInfo : LevelRequireBase
    {
        public EnumNamed NamedID = EnumNamed.Rampart;  // 城墙的ID
        public string Describe = "";
        public TimeSpendInfo BuildSpend;
        public int NeedPopulation = 0;
        public int Endure = 0;       // 耐久度
        public int RecoveryAddRate = 0;      // 恢复增加率
        public int ShotDistanceAddRate = 0;       // 射程距离增加率
        public int DefenceSpace = 0;
        public int Vindicate = 0;           // 防御力

    }

}
