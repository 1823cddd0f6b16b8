using System;

namespace FengShenServer
{
    /// <summary>
    /// 一场战斗的奖励信息
    /// </summary>
    public class PointFightAwardInfo
    {
        #region 属性

        /// <summary>
        /// 据点ID
        /// </summary>
        public int PointID = 0;
        
        /// <summary>
        /// 军团ID
        /// </summary>
        public int GuildID = 0;
        
        /// <summary>
        /// 据点的参战方式
        /// </summary>
        public EnumPointPartInRelation PartInMode = EnumPointPartInRelation.MainDefence;
        
        /// <summary>
        /// 战斗时间，同时作为唯一key，判断一场战斗发放奖励的
        /// </summary>
        public DateTime PointFightTime = Convert.ToDateTime("1900-01-01");
        
        /// <summary>
        /// 参加战斗的玩家ID
        /// </summary>
        public int UserID = 0;
        
        /// <summary>
        /// 战斗获得的积分
        /// </summary>
        public int Bouns = 0;
        
        /// <summary>
        /// 战斗获得的排名
        /// </summary>
        public int Rank = 0;

        /// <summary>
        /// 奖励是否已经领取
        /// </summary>
        public bool Received = false;
        #endregion
    }
}
