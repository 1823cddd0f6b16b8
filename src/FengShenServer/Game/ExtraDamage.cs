/*
 * Subtracts a percentage of the current attack's changed amount from the opposing fighter's
 * quantity, on top of the attack itself; the subclasses only set attributes.
 */
using System;

namespace FengShenServer.Game
{
    // 额外伤害
    public abstract class ExtraDamage : ParameterEffect
    {
        public override BattleEffectType Type
        {
            get { return BattleEffectType.Opponent; }
        }

        // 伤害时额外伤害
        public override bool Occur(Fighter f)
        {
            // Rounds away from zero, so a product of 12.5 removes 13; the situation must be an
            // AttackResult, or this throws NullReferenceException.
            f.Quantity -= (int)Math.Round(
                (FightContext.Current.Situation as AttackResult).ChangedAmount 
                * this.Percentage, 
                MidpointRounding.AwayFromZero);
            return true;
        }
    }

    // 五行破
    [EffectLogic(211)]
    [EffectClass(EffectClass.Damage)]
    public class ExtraDamageIV : ExtraDamage
    {
    }

    // 石破天惊
    [EffectClass(EffectClass.Damage)]
    [EffectLogic(220)]
    public class ExtraDamageV : ExtraDamage
    {
    }

    // 戾气
    [EffectClass(EffectClass.Damage)]
    [EffectLogic(209)]
    public class ExtraDamageII : ExtraDamage
    {
    }

    [EffectClass(EffectClass.Damage)]
    [EffectLogic(208)]
    public class ExtraDamageI : ExtraDamage
    {
    }
}
