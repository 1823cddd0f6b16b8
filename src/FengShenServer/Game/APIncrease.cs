/*
 * Raises a fighter's attack power by a rounded share of its current value and keeps that amount in
 * ap, so Dispel can assign its negation; Taken must run before Dispel on the same instance.
 */
using System;

namespace FengShenServer.Game
{
    [EffectLogic(204)]
    [EffectClass(EffectClass.Forcing)]
    public class APIncrease : ParameterEffect
    {
        private int ap = 0;

        public override BattleEffectType Type
        {
            get { return BattleEffectType.Self; }
        }

        public override bool Taken(Fighter f)
        {
            // Rounds away from zero, so a product of 2.5 gives 3 and -2.5 gives -3; a result of 0
            // leaves AttackPower untouched and Taken returns false.
            ap = (int)Math.Round(f.AttackPower * Percentage, MidpointRounding.AwayFromZero);
            if (ap != 0)
            {
                f.AttackPower = ap;
                return true;
            }
            return false;
            
        }

        public override bool Dispel(Fighter f)
        {
            f.AttackPower = -ap;
            ap = 0;
            return true;
        }
    }
}
