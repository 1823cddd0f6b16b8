/*
 * One cumulative effect active on a player: its group, effect data, use type and target. An
 * ExpireTime left at 1900-01-01 means no expiry was set.
 */
using System;
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 叠加效果
    /// </summary>
    public class PlayerCumulateEffectInfo
    {
        public int GroupID = 0;                 //叠加组
        
        public CumulateGroupInfo CumulateGroup = null;  //叠加效果
        public DateTime ExpireTime = Convert.ToDateTime("1900-01-01");  //过期时间，有些物品没时间设置的
        public int UseType = 0;                //使用类型
        public string Target = "";              //对象(竞技场可能会用到)
    }

}
