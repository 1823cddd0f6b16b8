/*
 * Holds the state of one attack in a fight: who deals the damage, who takes it, the fight
 * situation, whether it is a city battle, and an attack log. The static Current property gives one
 * shared instance: the first read creates it, and any caller can replace it. The log is built on
 * first access. SetEffectData writes values into the log's effect list, keyed by effect id.
 */
using System;

namespace FengShenServer.Game
{
    /// <summary>
    /// 战斗过程中的上下文信息
    /// </summary>
    public sealed class FightContext
    {
        #region 私有成员变量
        private IBattleStatus _hurter;
        private IBattleStatus _sufferer;
        private FightSituation _situation;
        private bool _isCityBattle;
        private AttackAction _fightLog;

        private static FightContext _current;
        #endregion
        #region 私有构造函数
        private FightContext()
        {

        }
        #endregion

        /// <summary>
        /// 创建一个新的FightContext新实例
        /// </summary>
        /// <returns></returns>
        public static FightContext CreateContext()
        {
            return new FightContext();
        }

        #region 公共属性，获取、设置上下文中的各种参数
        /// <summary>
        /// 指示当前的伤害发起者
        /// </summary>
        public IBattleStatus Hurter
        {
            get { return _hurter; }
            set { _hurter = value; }
        }
        /// <summary>
        /// 指示当前的伤害接受者
        /// </summary>
        public IBattleStatus Sufferer
        {
            get { return _sufferer; }
            set { _sufferer = value; }
        }
        /// <summary>
        /// 当前的战斗局面
        /// </summary>
        public FightSituation Situation
        {
            get { return _situation; }
            set { _situation = value; }
        }
        /// <summary>
        /// 是否为攻城战
        /// </summary>
        public bool IsCityBattle
        {
            get { return _isCityBattle; }
            set { _isCityBattle = value; }
        }
        /// <summary>
        /// 获取或设置战斗日志
        /// </summary>
        public AttackAction FightLog
        {
            get
            {
                // Created on demand so callers never see null here; assigning null through the
                // setter only means the next read starts a fresh, empty log.
                if (_fightLog == null) _fightLog = new AttackAction();
                return _fightLog;
            }
            set { _fightLog = value; }
        }

        /// <summary>
        /// Stores a value for an effect id in the log. It updates only the first matching entry, so
        /// calling (5, 10) and then (5, 20) leaves one entry with Data 20. An unknown id is
        /// appended as a new Skill-type entry.
        /// </summary>
        public void SetEffectData(int effectId, int data)
        {
            foreach (EffectLog log in FightLog.EffectList)
            {
                if (log.Id == effectId)
                {
                    log.Data = data;
                    return;
                }
            }
            EffectLog skillLog = new EffectLog();
            skillLog.Id = effectId;
            skillLog.Data = data;
            skillLog.Type = EffectType.Skill;
            FightLog.EffectList.Add(skillLog);
        }
        #endregion

        /// <summary>
        /// 获取当前的战斗上下文，如果不存在，则创建一个
        /// </summary>
        public static FightContext Current
        {
            get
            { 
                // Double-checked locking: the outer test skips the lock once an instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // creating one.
                if (_current == null)
                {
                    lock (typeof(FightContext))
                    {
                        if (_current == null)
                        {
                            _current = CreateContext();
                        }
                    }
                }
                return _current;
            }
            set
            {
                // Setting null makes the next read create a new context.
                _current = value;
            }
        }
    }
}
