/*
 * Describes one technology and its levels, keyed by level number in a Hashtable that is created on
 * the first AddTechnologyLevel call. Lookups and GetMaxLevel treat a missing table as having no
 * levels.
 */
using System;
using System.Collections;

namespace FengShenServer
{
    public class TechnologyInfo
    {
        public EnumNamed NamedID = EnumNamed.None;																	//科技名称
        public string TechnologyName = "";																			//科技名称
        public string Describe = "";																				//科技描述
        public Hashtable TechnologyLevelList = null;																//科技等级信息表,int,TechnologyLevelInfo

        /// <summary>
        /// 添加科技等级信息
        /// </summary>
        /// <param name="levelInfo"></param>
        public bool AddTechnologyLevel(TechnologyLevelInfo levelInfo)
        {
            // Returns false for null input or for a level that is already present, so the first
            // info added for a level is kept and later duplicates are ignored.
            if (levelInfo != null)
            {
                if (TechnologyLevelList == null) TechnologyLevelList = new Hashtable();
                if (TechnologyLevelList.Contains(levelInfo.Level)) return false;
                else { TechnologyLevelList.Add(levelInfo.Level, levelInfo); return true; }
            }
            else return false;
        }

        public TechnologyLevelInfo GetLevelInfo(int level)
        {
            if (TechnologyLevelList != null)
            {
                if (TechnologyLevelList.Contains(level)) return (TechnologyLevelInfo)TechnologyLevelList[level];
                else return null;
            }
            else return null;
        }

        public int GetMaxLevel()
        {
            int maxLevel = 0;

            if (TechnologyLevelList == null) return maxLevel;

            // Starts from 0, so a missing table, an empty table, or only levels at or below 0 all
            // give 0. For example, levels 1, 3 and 2 give 3.
            foreach (int level in TechnologyLevelList.Keys)
            {
                if (level > maxLevel) maxLevel = level;
            }

            return maxLevel;
        }
    }
}
