/*
 * Lowers a fighter's attack power by a share of its current value and keeps that amount in
 * changedAP, so Dispel can assign its negation.
 */
using System;

namespace FengShenServer.Game
{
    // 驭头之术
    [EffectLogic(205)]
    [EffectClass(EffectClass.Forcing)]
    [ParameterEffectAttribute(35)]
    public class RangeAPDecrease : ParameterEffect
    {
        private double changedAP;

        public override BattleEffectType Type
        {
            get { return BattleEffectType.Self; }
        }

        public override bool Taken(Fighter f)
        {
            // Kept as an unrounded double, unlike APIncrease: a product of 2.5 stays -2.5.
            changedAP = -f.AttackPower * Percentage; // 已是百分比
            if (changedAP != 0)
            {
                f.AttackPower = changedAP;
                return true;
            }
            return false;
            
        }

        public override bool Dispel(Fighter f)
        {
            f.AttackPower = -changedAP;
            changedAP = 0;
            return true;
        }
    }
}
