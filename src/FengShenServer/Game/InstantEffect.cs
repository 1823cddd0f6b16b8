/*
 * An effect that lasts one turn: Init sets the duration to 1 and each TurnRound lowers it by one,
 * while Taken, Dispel and Occur change nothing and return true.
 */
using System;

namespace FengShenServer.Game
{
    // 瞬间效果，只会发生一次
    public class InstantEffect : BattleEffect
    {
        private int duration;

        public override bool IsChangeable
        {
            get { return true; }
        }

        public override bool IsCastable
        {
            get { return true; }
        }

        public override bool IsAttackable
        {
            get { return true; }
        }

        public override int Duration
        {
            get { return duration; }
        }

        public override BattleEffectType Type
        {
            get { return BattleEffectType.None; }
        }

        public override bool Taken(Fighter f)
        {
            return true;
        }

        public override bool Dispel(Fighter f)
        {
            return true;
        }

        public override bool Occur(Fighter f)
        {
            return true;
        }

        public override bool TurnRound()
        {
            // After Init and one TurnRound, Duration is 0; a TurnRound before Init goes from 0 to
            // -1, and further calls keep going lower.
            duration--;
            return true;
        }

        public override bool Init()
        {
            duration = 1;
            return true;
        }
    }

}
