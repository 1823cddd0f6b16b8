/*
 * Loads field-army level rows from a DataTable into a Hashtable keyed by Level and serves lookups
 * by level through a shared instance created by a static initializer. Init must run before GetItem
 * returns anything. Each row becomes a FieldArmyGenLevelInfo added through AddItem, which refuses
 * a level that is already present.
 */
using System;
using System.Data;
using System.Collections;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 野战军级别
    /// </summary>
    public class FieldArmyGenLevelInfoManager
    {
        #region 属性访问器
        /// <summary>
        /// 单件实例
        /// </summary>
        public static FieldArmyGenLevelInfoManager Instance
        {
            get { return FieldArmyGenLevelInfoManager._instance; }
        }
        #endregion

        #region init加载
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="dt">数据表</param>
        /// <returns>操作是否成功</returns>
        public bool Init(DataTable dt)
        {
            // A null table is logged and reported as failure; an empty table succeeds with nothing
            // loaded.
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    FieldArmyGenLevelInfo item = new FieldArmyGenLevelInfo();
                    item.Level = HTBaseFunc.NullToInt(dt.Rows[i]["Level"]);
                    item.BaseNum = HTBaseFunc.NullToInt(dt.Rows[i]["BaseNum"]);
                    item.MinGeneralLevel = HTBaseFunc.NullToInt(dt.Rows[i]["MinGeneralLevel"]);
                    item.MaxGeneralLevel = HTBaseFunc.NullToInt(dt.Rows[i]["MaxGeneralLevel"]);
                    item.MinGeneralNum = HTBaseFunc.NullToInt(dt.Rows[i]["MinGeneralNum"]);
                    item.MaxGeneralNum = HTBaseFunc.NullToInt(dt.Rows[i]["MaxGeneralNum"]);
                    // A duplicate Level stops loading at once and makes Init return false, unlike
                    // a rejected row in AdvFieldManager; rows read before it stay in the table.
                    if (!AddItem(item))
                    {
                        SvLogger.Error("FieldArmyGenLevelInfoManager Init Fail : Info define error, Level = {0}.", item.Level);
                        return false;
                    }
                }
                return true;
            }
            else
            {
                SvLogger.Error("FieldArmyGenLevelInfoManager Init Fail : Cannot init with empty datatable.", new object[0]);
                return false;
            }
        }
        #endregion

        #region 数据访问
        /// <summary>
        /// 依野战军级别添加信息，并返回操作是否成功
        /// </summary>
        /// <param name="item">野战军级别信息</param>
        /// <returns>操作是否成功</returns>
        public bool AddItem(FieldArmyGenLevelInfo item)
        {
            // Hashtable.Contains checks keys, so each level is stored at most once and the first
            // row for a level is kept.
            if (_fieldArmyGenLevelList.Contains(item.Level))
                return false;
            _fieldArmyGenLevelList.Add(item.Level, item);
            return true;
        }

        /// <summary>
        /// 依野战军级别获取野战军级别信息
        /// </summary>
        /// <param name="level">野战军级别</param>
        /// <returns>野战军级别信息</returns>
        public FieldArmyGenLevelInfo GetItem(int level)
        {
            // Returns null for an unknown level; the cast is needed because Hashtable stores its
            // values as object.
            if (_fieldArmyGenLevelList.Contains(level))
                return (FieldArmyGenLevelInfo)_fieldArmyGenLevelList[level];
            return null;
        }
        #endregion

        #region 成员变量
        /// <summary>
        /// 队列
        /// </summary>
        private Hashtable _fieldArmyGenLevelList = new Hashtable();
        #endregion
        #region 单件实例
        /// <summary>
        /// 单件实例
        /// </summary>
        private static FieldArmyGenLevelInfoManager _instance = new FieldArmyGenLevelInfoManager();

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public FieldArmyGenLevelInfoManager()
        {
        }
        #endregion
    }
}
