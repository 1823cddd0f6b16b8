/*
 * Holds one guild deity buff definition. Each property tagged DataField reads and writes a private
 * field under a column-style name. ExpireTime has no DataField tag and only gets a real value once
 * the buff is used. DeepClone produces an independent copy, so a buff taken from a shared template
 * can be given its own ExpireTime.
 */
using System;
namespace FengShenServer.Game
{
    /// <summary>
    /// Marked Serializable, so every private field, including expireTime, is part of the serialized
    /// form.
    /// </summary>
    [Serializable]
    public class GuildElohimBuff
    {
        private int _iGuildElohimID;//神祗ID
        private int _iGuildElohimBuffID;//神祗BuffID
        private int _iReqFriendLev;//要求的好友度等级
        /// <summary>
        /// The contribution cost is a long, unlike the int fields around it, and ContributeCost
        /// exposes it as Int64 to match.
        /// </summary>
        private long _iContributeCost;//消耗贡献度
        private int _iBuffType;//buff类型
        /// <summary>
        /// The effect value and the duration are kept as raw strings, and nothing in this class
        /// parses them.
        /// </summary>
        private string _iBuffEffectValue;//buff效果参数值
        private string _iBUffLastTime;//buff持续时间值

        private string _sBuffDesc;//buff描述
        private string _sBuffName;//buff名称

        /// <summary>
        /// Starts as default(DateTime), DateTime.MinValue, until something assigns it.
        /// </summary>
        private DateTime expireTime;    //结束时间(使用后才有有效时间)
        public DateTime ExpireTime
        {
            get { return expireTime; }
            set { expireTime = value; }
        }

        //神祗ID
        [DataField("elohimId")]
        public int GuildElohimID        
        {
            get
            {
                return _iGuildElohimID;
            }
            set
            {
                _iGuildElohimID = value;
            }
        }

        //神祗BuffID
        [DataField("buffID")]
        public int BuffID
        {
            get
            {
                return _iGuildElohimBuffID;
            }
            set
            {
                _iGuildElohimBuffID = value;
            }
        }

        //要求的好友度等级
        [DataField("buffReqFriendLev")]
        public int BuffReqFriendLev
        {
            get
            {
                return _iReqFriendLev;
            }
            set
            {
                _iReqFriendLev = value;
            }
        }

        //消耗贡献度
        [DataField("contributeCost")]
        public Int64 ContributeCost
        {
            get
            {
                return _iContributeCost;
            }
            set
            {
                _iContributeCost = value;
            }
        }

        //buff类型
        [DataField("buffType")]
        public int BuffType
        {
            get
            {
                return _iBuffType;
            }
            set
            {
                _iBuffType = value;
            }
        }

        //buff效果参数值
        [DataField("data_buffEffect")]
        public string BuffEffectValue
        {
            get
            {
                return _iBuffEffectValue;
            }
            set
            {
                _iBuffEffectValue = value;
            }
        }

        //buff持续时间值
        [DataField("data_buffContinueTime")]
        public string BuffContinueTime
        {
            get
            {
                return _iBUffLastTime;
            }
            set
            {
                _iBUffLastTime = value;
            }
        }

        //buff描述
        [DataField("buffDesc")]
        public string BuffDesc
        {
            get
            {
                return _sBuffDesc;
            }
            set
            {
                _sBuffDesc = value;
            }
        }

        //buff名称
        [DataField("buffName")]
        public string BuffName
        {
            get
            {
                return _sBuffName;
            }
            set
            {
                _sBuffName = value;
            }
        }

        /// <summary>
        /// MemberwiseClone copies expireTime as well, so a clone of a buff already in use keeps the
        /// same end time until the caller resets it.
        /// </summary>
        public GuildElohimBuff DeepClone()
        {
            //字段均为值类型或不可变字符串，逐字段复制即为完整副本
            return (GuildElohimBuff)this.MemberwiseClone();
        }
    }

}
