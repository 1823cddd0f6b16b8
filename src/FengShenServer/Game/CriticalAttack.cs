/*
 * Subtracts one and a half times the current attack's changed amount from the opposing fighter's
 * quantity; the three subclasses differ only in their attributes.
 */
using System;

namespace FengShenServer.Game
{
    // 必杀，是造成额外的150%伤害
    // 雷击我们用必杀对应实现，并不是造成暴击，只额外，而不是加重伤害，
    // 所以允许多个必杀发生
    public abstract class CriticalAttack : RandomEffect
    {
        private const double critical = 1.5;

        public override BattleEffectType Type
        {
            get { return BattleEffectType.Opponent; }
        }

        public override bool Occur(Fighter f)
        {
            // Situation must be an AttackResult, or the cast yields null and this line throws; for
            // example, a ChangedAmount of 15 gives 22.5, which rounds to 23.
            f.Quantity -= (int)Math.Round((FightContext.Current.Situation as AttackResult).ChangedAmount 
                * critical, MidpointRounding.AwayFromZero);
            return true;
        }
    }

    // 暴雨梨花针
    [EffectLogic(215)]
    [EffectClass(EffectClass.Damage)]
    public class CriticalAttackIV : CriticalAttack
    {
    }

    // 落魄金枪
    [EffectLogic(213)]
    [EffectClass(EffectClass.Damage)]
    public class CriticalAttackII : CriticalAttack
    {
    }

    // 进步继光枪
    [EffectLogic(212)]
    [EffectClass(EffectClass.Damage)]
    public class CriticalAttackI : CriticalAttack
    {
    }

}
