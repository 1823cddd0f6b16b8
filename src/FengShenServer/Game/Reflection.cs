/*
 * Reflection effects act on their own fighter: Occur takes from its Quantity a share of the amount
 * changed by the current attack. The subclasses set that share to one half and three quarters.
 */
using System;
using System.Reflection.Emit;

namespace FengShenServer.Game
{
    public abstract class Reflection : RandomEffect
    {
        protected abstract double ReflectionPercentage { get; }

        public override BattleEffectType Type
        {
            get { return BattleEffectType.Self; }
        }

        public override bool Occur(Fighter f)
        {
            // Situation must be an AttackResult, or the as cast gives null and this throws.
            // Example: ChangedAmount 7 at 0.5 gives 3.5, rounded away from zero to 4.
            f.Quantity -= (int)Math.Round((FightContext.Current.Situation as AttackResult).ChangedAmount * ReflectionPercentage, MidpointRounding.AwayFromZero);
            return true;
        }
    }

    [EffectLogic(EffectLogicDefinition.ReflectionMore)]
    [EffectClass(EffectClass.Damage)]
    public class ReflectionMore : Reflection
    {
        protected override double ReflectionPercentage
        {
            get { return 0.5; }
        }
    }

    [EffectLogic(EffectLogicDefinition.ReflectionMuch)]
    [EffectClass(EffectClass.Damage)]
    public class ReflectionMuch : Reflection
    {
        protected override double ReflectionPercentage
        {
            get { return 0.75; }
        }
    }
}
