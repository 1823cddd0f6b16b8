/*
 * Holds per-level configuration for building types. BuildItemInfo keeps a Hashtable keyed by level
 * number, and each value is a level record derived from BuildLevelInfoBase: either a resource
 * variant or ManageBuildLevelInfo, which adds two integer fields. The two Add methods create the
 * table on first use, and GetLevelInfo and GetMaxLevel read from it.
 */
using System;
using System.Collections;

namespace FengShenServer
{
    /// <summary>
    /// ManageBuildLevelInfo 的摘要说明
    /// </summary>
    public class ManageBuildLevelInfo : BuildLevelInfoBase
    {
        /// <summary>
        /// 资源可保护量
        /// </summary>
        public int SupperAmout = 0;
        /// <summary>
        /// 资源可保护数量
        /// </summary>
        public int SupperNumber = 0;

        public ManageBuildLevelInfo()
        {
        }

    }

    /// <summary>
    /// 建筑类别信息
    /// </summary>
    public class BuildItemInfo
    {
        /// <summary>
        /// 添加资源建筑等级信息
        /// </summary>
        /// <param name="levelInfo">资源建筑等级信息</param>
        /// <returns>成败</returns>
        public bool AddResourceBuildLevel(ResourceBuildLevelInfo levelInfo)
        {
            // A null record is rejected before the table exists, so a failed first call leaves
            // BuildLevelList null.
            if (levelInfo != null)
            {
                // The table is created lazily, so GetLevelInfo must handle a null BuildLevelList
                // until the first successful add.
                if (this.BuildLevelList == null)
                {
                    BuildLevelList = new Hashtable();
                }

                // Levels are unique keys. A second record for a level already present returns
                // false, and the first record stays in place.
                if (BuildLevelList.Contains(levelInfo.Level))
                {
                    return false;
                }
                else
                {
                    BuildLevelList.Add(levelInfo.Level, levelInfo);
                    return true;
                }
            }
            else
            {
                return false;
            }

        }
  

        /// <summary>
        /// 添加管理建筑等级信息
        /// </summary>
        /// <param name="levelInfo">管理建筑等级信息</param>
        /// <returns>成败</returns>
        public bool AddManageBuildLevel(ManageBuildLevelInfo levelInfo)
        {
            // Has the same rules as AddResourceBuildLevel. Both kinds of record share one table,
            // so a resource and a manage record cannot hold the same level.
            if (levelInfo != null)
            {
                if (this.BuildLevelList == null)
                {
                    BuildLevelList = new Hashtable();
                }

                if (BuildLevelList.Contains(levelInfo.Level))
                {
                    return false;
                }
                else
                {
                    BuildLevelList.Add(levelInfo.Level, levelInfo);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 返回等级信息
        /// </summary>
        /// <param name="level">等级</param>
        /// <returns>等级信息</returns>
        public BuildLevelInfoBase GetLevelInfo(int level)
        {
            // Returns null both when nothing has been added yet and when the level is absent, so
            // callers cannot tell these cases apart.
            if (this.BuildLevelList != null)
            {
                if (this.BuildLevelList.Contains(level))
                {
                    // Values are stored as their derived types, so callers must cast the result
                    // back to read fields such as SupperAmout.
                    return (BuildLevelInfoBase)this.BuildLevelList[level];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 返回建筑的最大等级
        /// </summary>
        /// <returns>建筑的最大级别</returns>
        public int GetMaxLevel()
        {
            // Starting from 0 means the result is 0 when no key is above 0. For example, keys 1, 3
            // and 2 give 3.
            int maxLevel = 0;
            foreach (int i in BuildLevelList.Keys)
            {
                if (i > maxLevel)
                {
                    maxLevel = i;
                }
            }
            return maxLevel;
        }
        /// <summary>
        /// 建筑类别ID
        /// </summary>
        public EnumNamed NamedID = EnumNamed.None;
        /// <summary>
        /// 建筑名字
        /// </summary>
        public string BuildName = "";
        /// <summary>
        /// 建筑描述
        /// </summary>
        public string Describe = "";
        /// <summary>
        /// 建筑的等级上职位/官衔的限制(0=表示无限制)
        /// </summary>
        public int BuildLimit = 0;
        /// <summary>
        /// 建筑等级信息列表
        /// </summary>
        public Hashtable BuildLevelList = null;
    }
    /// <summary>
    /// 建设所需基本信息
    /// </summary>
    public class BuildLevelInfoBase : LevelRequireBase
    {
        /// <summary>
        /// 建筑消耗资源时间
        /// </summary>
        public TimeSpendInfo BuildSpend;
        /// <summary>
        /// 描述
        /// </summary>
        public string Describe = "";
        /// <summary>
        /// 建筑所需人口
        /// </summary>
        public int NeedPopulation = 0;
    }
}
