/*
 * Keeps each player's operations in memory as a two-level Hashtable: user ID to a table of
 * OperateInfo keyed by OperateID. LoadOperate queues an asynchronous database read, and its
 * callback merges the rows into that table. AddOperate creates or replaces entries, the getters
 * read them, and DisposeUserOperate drops a user entirely. One static instance holds all of this
 * state.
 */
using System;
using System.Collections;
using System.Data;

using VirtualWorld;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer
{
    /// <summary>
    /// 操作管理
    /// </summary>
    public class OperateManager
    {
        /// <summary>
        /// Created eagerly when the class initialises and shared by every caller through Instance.
        /// </summary>
        private static OperateManager _instance = new OperateManager();

        public static OperateManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// 操作列表
        /// </summary>
        private Hashtable _operateList = new Hashtable();
        
        /// <summary>
        /// 获取玩家操作
        /// </summary>
        public void LoadOperate(int userID)
        {
            // userID travels as a finish parameter so the callback knows whose rows arrived.
            // Entries added before the callback runs take precedence over database rows with the
            // same OperateID.
            DbAccessItem dbAccessItem = DbAccessItemGen.Instance.GenLoadPlayerOperateItem(userID, new DbAccessItem.OnFinishAsync(OnLoadPlayerOperateFinish), new object[] { userID }, false);
            DbAccessPool.MainDbAccess.Push(dbAccessItem);
        }

        /// <summary>
        /// 当载入玩家操作列表完毕
        /// </summary>
        private void OnLoadPlayerOperateFinish(DbAccessItem dbAccessItem)
        {
            int userID = (int)dbAccessItem.FinishParams[0];

            //当前时间
            DateTime today = FengShenNetwork.Instance.GetTime(0);

            //判断返回结果
            if (dbAccessItem.Result.ErrCode == 0)
            {
                // Creates the user's table on first load, so later lookups find it even when the
                // result has no rows.
                Hashtable operateListHt = (Hashtable)_operateList[userID];
                if (operateListHt == null)
                {
                    operateListHt = new Hashtable();
                    _operateList[userID] = operateListHt;
                }

                //解释结果数据
                DataTable dt = dbAccessItem.OutDs.Tables[0];

                for (int ii = 0; ii < dt.Rows.Count; ii++)
                {
                    OperateInfo info = new OperateInfo();
                    info.UserID = userID;
                    info.Saved = true;
                    info.OperateID = HTBaseFunc.NullToStr(dt.Rows[ii]["OperateID"]);
                    info.OperateClass = HTBaseFunc.NullToStr(dt.Rows[ii]["OperateClass"]);
                    info.OperateTime = HTBaseFunc.NullToDateTime(dt.Rows[ii]["OperateTime"]);
                    info.Data = HTBaseFunc.NullToStr(dt.Rows[ii]["Data"]);

                    //将领奴役状态，time不是今天的说明隔夜了，就不用定时保存了
                    if ((info.OperateClass == "CityEnslaved") && (info.OperateTime.Date < today.Date)) continue;

                    // An existing OperateID is never overwritten, so an in-memory entry beats the
                    // loaded row, and duplicate IDs in the result keep the first row.
                    if (!operateListHt.Contains(info.OperateID)) operateListHt.Add(info.OperateID, info);
                }
            }
            else
            {
                // On failure no table is created, so the getters keep returning null for this
                // user.
                SvLogger.Error("LoadOperate Fail : UserID = {0}, ErrCode = {1}, ErrMsg = {2}.", userID, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// 增加操作
        /// </summary>
        public void AddOperate(int userID, string operateID, string operateClass, string data = "")
        {
            OperateInfo info = new OperateInfo();
            info.UserID = userID;
            info.Saved = false;
            info.OperateID = operateID;
            info.OperateClass = operateClass;
            // The entry is stamped with the network's current time, and Saved stays false to mark
            // it as not yet stored.
            info.OperateTime = FengShenNetwork.Instance.GetTime(0);
            info.Data = data;

            AddOperate(info);
        }

        /// <summary>
        /// 增加操作
        /// </summary>
        public void AddOperate(OperateInfo operate)
        {
            Hashtable operateListHt = (Hashtable)_operateList[operate.UserID];
            if (operateListHt == null)
            {
                operateListHt = new Hashtable();
                _operateList[operate.UserID] = operateListHt;
            }

            // The indexer replaces any entry with the same OperateID, unlike the load path, which
            // keeps the existing one.
            operateListHt[operate.OperateID] = operate;
        }

        /// <summary>
        /// 复制玩家操作列表
        /// </summary>
        public OperateInfo[] CopyOperateList(int userID)
        {
            Hashtable operateListHt = (Hashtable)_operateList[userID];
            // Returns null when the user has no table, but an empty array when the table exists
            // and holds nothing.
            if (operateListHt == null) return null;

            // The array holds the same OperateInfo objects as the table, and its order follows
            // Hashtable enumeration rather than insertion order.
            OperateInfo[] out_operateList = new OperateInfo[operateListHt.Count];
            int ii = 0;
            foreach (DictionaryEntry entry in operateListHt)
            {
                out_operateList[ii] = (OperateInfo)entry.Value;
                ii++;
            }

            return out_operateList;
        }

        /// <summary>
        /// 释放玩家操作
        /// </summary>
        public void DisposeUserOperate(int userID)
        {
            // Drops all of the user's operations, and a later load rebuilds the table from the
            // database.
            _operateList.Remove(userID);
        }

        /// <summary>
        /// 获取操作
        /// </summary>
        /// <returns>null表示没找到</returns>
        public OperateInfo GetOperate(int userID, string operateID)
        {
            Hashtable operateListHt = (Hashtable)_operateList[userID];
            if (operateListHt == null) return null;

            return (OperateInfo)operateListHt[operateID];
        }

        /// <summary>
        /// 获取最佳（最近）上次操作(设计为只为一个军械服务)
        /// </summary>
        /// <returns>null表示没找到</returns>
        public OperateInfo GetOperateLatestByClass(int userID, string operateClass)
        {
            OperateInfo out_OperateInfo = null;
            Hashtable operateListHt = (Hashtable)_operateList[userID];
            if (operateListHt != null)
            {
                foreach (OperateInfo info in operateListHt.Values)
                {
                    // Because the comparison is strict, the first entry met in enumeration order
                    // wins a tie on OperateTime.
                    if (info.OperateClass == operateClass && 
                        (out_OperateInfo == null || info.OperateTime > out_OperateInfo.OperateTime))
                    {
                        out_OperateInfo = info;
                    }
                }
            }
            return out_OperateInfo;
        }
    }
}
