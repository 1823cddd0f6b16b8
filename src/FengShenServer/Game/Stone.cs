/*
 * Stone effect that reports itself as not attackable. Taken raises the fighter's Armor and
 * Resistance to their type maxima, and Dispel restores the saved values.
 */
using System;
namespace FengShenServer.Game
{
    [RandomEffect(RandomableEffectWeight.Stone)]
    [EffectLogic(EffectLogicDefinition.Stone)]
    [EffectClass(EffectClass.Forcing)]
    public class Stone : RandomEffect
    {
        private double orgarmor;
        private int orgspellarmor;

        public override BattleEffectType Type
        {
            get { return BattleEffectType.Self; }
        }

        public override bool IsAttackable
        {
            get { return false; }
        }

        public override bool Taken(Fighter f)
        {
            // Nothing is saved or changed when the base Taken refuses.
            if (base.Taken(f))
            {
                orgarmor = f.Armor;
                orgspellarmor = f.Resistance;
                f.Armor = Double.MaxValue;
                f.Resistance = Int32.MaxValue;

                return true;
            }
            else
                return false;
        }

        public override bool Dispel(Fighter f)
        {
            // Restores the values saved by Taken, so Taken must run first on this instance;
            // otherwise the zero field defaults are written.
            f.Armor = orgarmor;
            f.Resistance = orgspellarmor;

            return true;
        }
    }
}
