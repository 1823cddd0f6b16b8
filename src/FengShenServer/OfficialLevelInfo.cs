/*
 * Per-level settings for the official building. It inherits Level and the requirement lists from
 * LevelRequireBase and adds build time, population need and granted limits.
 */
namespace FengShenServer
{
    public class OfficialLevelInfo : LevelRequireBase
    {
        public EnumNamed NamedID = EnumNamed.Official;  // 官衙的ID
        public string Describe = "";
        public TimeSpendInfo BuildSpend;
        public int NeedPopulation = 0;
        public int GoldUpperLimit = 0;      // 金钱上限
        public int TakeFieldLimit = 0; // 市场（店铺）上限

        public int ResourceFieldLimit = 0; // 资源大厅上限

        public int EnslaveCityLimit = 0;     // 支配城镇上限
        /// <summary>
        /// Both population fields default to 1 rather than 0.
        /// </summary>
        public int PopulationAdd = 1;        // 人口增长
        public int PopulationReduce = 1;     // 人口下降值／每小时
    }
}
