/*
 * An InstantEffect aimed at the opponent that reports IsAttackable as false; everything else,
 * including its one-turn duration, is inherited.
 */
using System;

namespace FengShenServer.Game
{
    // 大禹洪荒，要苟规则提升到强制
    [EffectLogic(206)]
    [EffectClass(EffectClass.Forcing)]
    public class Lockdown : InstantEffect
    {
        public override BattleEffectType Type
        {
            get { return BattleEffectType.Opponent; }
        }

        public override bool IsAttackable
        {
            get { return false; }
        }
    }
}
