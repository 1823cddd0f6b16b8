/*
 * Keeps GenGu upgrade records in a hashtable keyed by general name and mirrors changes into the
 * generalgenguaddinfo table. Init fills the hashtable from a query result and must run before
 * lookups, adds or deletes, because the hashtable is null until then. Add and delete change memory
 * at once and queue one SQL statement on DbAccessPool.MainDbAccess. The finish callbacks only log
 * the outcome, so a failed write leaves memory and database out of step. Callers share the one
 * object returned by Instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using ServerUtility;
using VirtualWorld;

namespace FengShenServer
{
    /// <summary>
    /// 武将根骨提升的记录管理器
    /// </summary>
    public class GeneralGenGuAddManage
    {
        #region  基本方法
        /// <summary>
        /// 初始化武将根骨提升管理器
        /// </summary>
        public bool Init(DataTable t_dt)
        {
            // A null table returns false and leaves any previously loaded records in place;
            // otherwise the old hashtable is replaced entirely.
            if (t_dt == null)
            {
                return false;
            }

            _genGuAddInfo = new Hashtable();

            for (int index = 0; index < t_dt.Rows.Count; index++)
            {
                GeneralGenGuAddInfo genGuAddInfo = new GeneralGenGuAddInfo();
                genGuAddInfo._name = t_dt.Rows[index]["name"].ToString();
                // This is a double field, so a stored value with a fractional part is parsed as a
                // double here.
                genGuAddInfo._addPotential = double.Parse(t_dt.Rows[index]["AddPotential"].ToString());
                // int.Parse throws on anything that is not an integer, including the empty string
                // a null column gives. That stops the load partway, and the exception leaves Init
                // with only the earlier rows kept.
                genGuAddInfo._genGu = int.Parse(t_dt.Rows[index]["GenGu"].ToString());
                genGuAddInfo._level = int.Parse(t_dt.Rows[index]["Level"].ToString());
                genGuAddInfo._money = int.Parse(t_dt.Rows[index]["Money"].ToString());
                genGuAddInfo._recordTime = t_dt.Rows[index]["RecordTime"].ToString();
                // When names repeat, the first row read is kept and later rows with that name are
                // dropped.
                if (!_genGuAddInfo.ContainsKey(genGuAddInfo._name))
                {
                    _genGuAddInfo.Add(genGuAddInfo._name, genGuAddInfo);
                }
            }
            return true;
        }

        /// <summary>
        /// 根据名字得到数组中的项
        /// </summary>
        public GeneralGenGuAddInfo GetGenGuAddInfo(string t_generalName)
        {
            // Names match exactly, case included, because the Hashtable uses default string
            // equality. An unknown name gives null.
            if (!_genGuAddInfo.ContainsKey(t_generalName))          
            {
                return null;
            }
            return (GeneralGenGuAddInfo)_genGuAddInfo[t_generalName]; // 找到则返回
        }

        /// <summary>
        /// 添加根骨提升记录
        /// </summary>
        /// <param name="t_generalGenGuAddInfo">根骨提升记录</param>
        public bool AddGenGuAddInfo(GeneralGenGuAddInfo t_generalGenGuAddInfo)
        {
            // Returns false for null or for a name already present, and in those cases nothing is
            // written to the database.
            if (t_generalGenGuAddInfo == null)
            {
                return false;
            }
            
            if(_genGuAddInfo.ContainsKey(t_generalGenGuAddInfo._name))
            {
                return false;
            }

            // The caller's object itself is stored, so setting _recordTime below also changes the
            // stored record, and later edits by the caller show up here too.
            _genGuAddInfo.Add(t_generalGenGuAddInfo._name, t_generalGenGuAddInfo);

            // 记录时间
            t_generalGenGuAddInfo._recordTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            
            ArrayList dbList = new ArrayList();
            // Single quotes in the name are doubled, as SQL string literals require; the other
            // values are numbers, plus the timestamp generated just above.
            string cmdText = string.Format("insert into generalgenguaddinfo(name, Level, GenGu, Money, AddPotential, RecordTime) values ('{0}',{1},{2},{3},{4},'{5}')",
                t_generalGenGuAddInfo._name.Replace("'", "''"),
                t_generalGenGuAddInfo._level,
                t_generalGenGuAddInfo._genGu,
                t_generalGenGuAddInfo._money,
                t_generalGenGuAddInfo._addPotential,
                t_generalGenGuAddInfo._recordTime);
            // The record is passed as the finish parameter so the callback can log its values.
            DbAccessItem obj = new DbAccessItem(cmdText, AddGenGuAddInfoFinish, new object[] { t_generalGenGuAddInfo }, false);
            dbList.Add(obj);

            DbAccessPool.MainDbAccess.Push(dbList);

            return true;
        }

        /// <summary>
        /// 添加根骨提升记录回调函数
        /// </summary>
        private void AddGenGuAddInfoFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] is the record passed in AddGenGuAddInfo. A nonzero ErrCode is only
            // logged, and the record stays in memory.
            GeneralGenGuAddInfo genGuAddInfo = (GeneralGenGuAddInfo)dbAccessItem.FinishParams[0];

            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Info("AddGenGuAddInfo Fail : name={0}, level={1}, gengu={2}, money={3}, addgengu={4}, errCode={5}, errMsg={6}.",
                    genGuAddInfo._name, genGuAddInfo._level, genGuAddInfo._genGu, genGuAddInfo._money, genGuAddInfo._addPotential, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                return;
            }

            SvLogger.Info("AddGenGuAddInfo Succ : name={0}, level={1}, gengu={2}, money={3}, addgengu={4}.",
                genGuAddInfo._name, genGuAddInfo._level, genGuAddInfo._genGu, genGuAddInfo._money, genGuAddInfo._addPotential);
        }

        /// <summary>
        /// 删除武将根骨提升记录
        /// </summary>
        /// <param name="t_generalName">要删除的武将名字</param>
        /// <param name="t_dbDeal">是否删除数据库纪录</param>
        public bool DeleteGenGuAddInfo(string t_generalName, bool t_dbDeal)
        {
            // Removes the record from memory first. With t_dbDeal false the database row is left
            // as is. An unknown name returns false and issues no delete.
            if (!_genGuAddInfo.ContainsKey(t_generalName))
            {
                return false;
            }

            GeneralGenGuAddInfo genGuAddInfo = (GeneralGenGuAddInfo)_genGuAddInfo[t_generalName];
            SvLogger.Debug("DeleteGenGuAddInfo : name={0}, money={1}, level={2}, gengu={3}, addPotential={4}.",
                genGuAddInfo._name, genGuAddInfo._money, genGuAddInfo._level, genGuAddInfo._genGu, genGuAddInfo._addPotential);

            _genGuAddInfo.Remove(t_generalName);
            
            // 处理数据库
            if (t_dbDeal)
            {
                ArrayList dbList = new ArrayList();

                // Single quotes in the name are doubled so it stays inside the SQL string literal.
                string cmdText = string.Format("delete from generalgenguaddinfo where name = '{0}'", t_generalName.Replace("'", "''"));
                DbAccessItem obj = new DbAccessItem(cmdText, DeleteGenGuAddInfoFinish, new object[] { t_generalName }, false);
                dbList.Add(obj);
                DbAccessPool.MainDbAccess.Push(dbList);
            }

            return true;
        }

        /// <summary>
        /// 删除武将根骨提升记录回调函数
        /// </summary>
        private void DeleteGenGuAddInfoFinish(DbAccessItem dbAccessItem)
        {
            // FinishParams[0] holds the name that was given to DeleteGenGuAddInfo.
            string generalName = dbAccessItem.FinishParams[0].ToString();
          
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Info("DeleteGenGuAddInfo Fail : name={0}, errCode={1}, errMsg={2}.",
                    generalName, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
                return;
            }

            SvLogger.Info("DeleteGenGuAddInfo Succ : name={0}.",
                generalName);
        }

        #endregion

        #region   数据成员
        /// <summary>
        /// Maps a general name to its GeneralGenGuAddInfo. It is null until Init succeeds, so any
        /// call that reaches it before then throws NullReferenceException.
        /// </summary>
        private Hashtable _genGuAddInfo = null;                 // 武将根骨提升记录数组
        #endregion

        #region  实例管理
        /// <summary>
        /// 武将根骨提升记录管理器实例
        /// </summary>
        public static GeneralGenGuAddManage Instance
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// Created once when the type is initialised and shared by all callers through Instance.
        /// </summary>
        static GeneralGenGuAddManage _instance = new GeneralGenGuAddManage();
        #endregion
    }
}
