/*
 * One recorded player operation, stored by OperateID in OperateManager. Saved is true for rows
 * loaded from the database and false for ones added at runtime.
 */
using System;

using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 操作信息
    /// </summary>
    public class OperateInfo
    {
        public int UserID = 0;                                 //用户
        public bool Saved = false;                             //已经被保存
        public string OperateID = "";                          //操作编号
        public string OperateClass = "";                       //操作分类(方便有限的操作)
        public DateTime OperateTime = Convert.ToDateTime("1900-01-01");  //操作时间
        public string Data = "";                               //数据
    }
}
