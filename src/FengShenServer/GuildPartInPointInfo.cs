using System;
using System.Collections.Generic;
using FengShenServer.Game;

namespace FengShenServer
{

    /// <summary>
    /// 军团在据点战的参战信息
    /// </summary>
    public class GuildPartInPointInfo
    {
        #region 属性

        /// <summary>
        /// Looked up again from GuildTable on every read, so it is null once the guild no longer
        /// exists.
        /// </summary>
        public Guild Guild
        {
            get { return Singleton<GuildTable>.Instance.GetGuild(GuildID); }
        }

        /// <summary>
        /// 据点信息
        /// </summary>
        public StrongPointInfo Point
        {
            get { return StrongPointManager.Instance.GetStrongPointInfo(PointID); }
        }

        /// <summary>
        /// 协助进攻的目标军团
        /// </summary>
        public Guild AssitTargetGuild
        {
            get { return Singleton<GuildTable>.Instance.GetGuild(AssitTargetGuildID); }
        }

        /// <summary>
        /// 军团ID
        /// </summary>
        public int GuildID = 0;
        
        /// <summary>
        /// 据点ID
        /// </summary>
        public int PointID = 0;
        
        /// <summary>
        /// 本军团在据点战的参战方式，主要是防守或者进攻两种
        /// </summary>
        public EnumPointPartInRelation PartInMode = EnumPointPartInRelation.MainDefence;
        
        /// <summary>
        /// 协助进攻的目标军团，当PartInMode=EnumPointPartInRelation.ForceAttack的时候有用
        /// </summary>
        public int AssitTargetGuildID = 0;
        
        /// <summary>
        /// 设置参加据点战的时间
        /// </summary>
        public DateTime SetTime = Convert.ToDateTime("1900-01-01");
        
        /// <summary>
        /// 命中设置的名额指定时，那个补齐名额的皇帝ID
        /// </summary>
        public int FillinManID = 0;

        /// <summary>
        /// 替代的补位玩家
        /// </summary>
        public EmperorInfo FillinMan
        {
            // Returns the stored fill-in emperor only if they still belong to this guild. If this
            // guild is gone, the emperor must instead be in a guild whose ID still equals GuildID.
            // Otherwise it falls back to the chairman, and returns null if there is no chairman
            // either.
            get
            {
                EmperorInfo _emperor = EmperorManager.Instance.GetEmperor(FillinManID);
                if (_emperor != null)
                {
                    if (Guild != null)
                    {
                        // Checks that the emperor is a guild member and that the guild is
                        // this one.
                        if (Singleton<GuildTable>.Instance.GetMember(_emperor.UserID) != null && Singleton<GuildTable>.Instance.GetGuildId(_emperor.UserID) == GuildID)
                            return _emperor;
                    }
                    else
                    {
                        Guild _g = Singleton<GuildTable>.Instance.GetGuild(_emperor.League);
                        if (_g != null)
                        {
                            if (_g.Id == GuildID)
                                return _emperor;
                        }
                    }
                }

                // Guild is looked up again here. This fallback is reached both when the stored
                // emperor was rejected and when no emperor was found.
                if (Guild != null)
                {
                    _emperor = EmperorManager.Instance.GetEmperor(Guild.Chairman);
                    if (_emperor != null)
                        return _emperor;
                }
                return null;
            }
        }
        
        /// <summary>
        /// 协助支援的军团列表
        /// </summary>
        public List<GuildAssitSetInfo> AssitSet
        {
            // Reading the property prunes, in place, every entry whose guild no longer resolves.
            // It iterates backwards so RemoveAt does not shift entries that have not been checked
            // yet.
            get
            {
                int _n = _assitSet.Count;
                for (int i = _n - 1; i >= 0; i--)
                {
                    GuildAssitSetInfo _info = _assitSet[i];
                    if (_info.Guild == null)
                        _assitSet.RemoveAt(i);
                }
                return _assitSet;
            }
            set
            {
                // Assigning null makes the next read throw, because the getter reads Count.
                _assitSet = value;
            }
        }
        /// <summary>
        /// Holds the assist list. It starts empty rather than null.
        /// </summary>
        private List<GuildAssitSetInfo> _assitSet = new List<GuildAssitSetInfo>();

        /// <summary>
        /// 本军团的物资状态，对每种物资，谁已经成功的捐赠了
        /// </summary>
        public Dictionary<int, GuildGoodsTakeForPointInfo> GoodsTake = new Dictionary<int, GuildGoodsTakeForPointInfo>();
        #endregion
    }
}
