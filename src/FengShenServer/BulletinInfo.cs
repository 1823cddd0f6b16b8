using System;

namespace FengShenServer
{
    /// <summary>
    /// A bulletin's schedule and content, with SendInterval given in minutes.
    /// </summary>
    public class BulletinInfo
    {
        #region 属性
        /// <summary>
        /// 公告ID
        /// </summary>
        public int BulletinID = 0;
        /// <summary>
        /// 发布的GM帐号
        /// </summary>
        public string IssueGm = "";
        /// <summary>
        /// 发布时间
        /// </summary>
        public DateTime IssueTime;
        /// <summary>
        /// 开始发布时间
        /// </summary>
        public DateTime StartTime;
        /// <summary>
        /// 结束发布时间
        /// </summary>
        public DateTime EndTime;
        /// <summary>
        /// 公告内容
        /// </summary>
        public string Context = "";
        /// <summary>
        /// 公告发布间隔(单位：分钟)
        /// </summary>
        public int SendInterval = 0;
        /// <summary>
        /// 公告循环定时器ID
        /// </summary>
        public long SendTimerID = -1;
        #endregion
    }
}
