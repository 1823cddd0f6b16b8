/*
 * Abstract self-targeting effect that changes a fighter's Armor and Resistance by Percentage of
 * their current values in Taken and reverses the same amounts in Dispel; the two subclasses only
 * attach their ids.
 */
using System;
using System.Reflection.Emit;

namespace FengShenServer.Game
{
    public abstract class ExtraArmor : ParameterEffect
    {
        private int changedArmor;
        private int changedResistance;

        public override BattleEffectType Type
        {
            get { return BattleEffectType.Self; }
        }

        public override bool Taken(Fighter f)
        {
            // Example: Armor 30 with Percentage 0.25 gives 7.5, rounded away from zero to 8; Armor
            // 1 gives 0.25, rounded to 0, so the effect is not applied.
            changedArmor = (int)Math.Round(f.Armor * Percentage, MidpointRounding.AwayFromZero);
            changedResistance = (int)Math.Round(f.Resistance * Percentage, MidpointRounding.AwayFromZero);

            // Resistance is changed only when the armor change is non-zero.
            if (changedArmor != 0)
            {
                f.Armor = changedArmor;

                if (changedResistance != 0) {
                    f.Resistance = changedResistance;
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Uses the amounts stored by the last Taken on this instance, with the same non-zero test
        /// for Resistance.
        /// </summary>
        public override bool Dispel(Fighter f)
        {
            f.Armor = -changedArmor;

            if (changedResistance != 0)
            {
                f.Resistance = -changedResistance;
            }

            return true;
        }
    }

    [EffectLogic(EffectLogicDefinition.ExtraArmorII)]
    [EffectClass(EffectClass.Round)]
    public class ExtraArmorII : ExtraArmor { }

    [EffectLogic(EffectLogicDefinition.ExtraArmorIII)]
    [EffectClass(EffectClass.Round)]
    public class ExtraArmorIII : ExtraArmor { }
}
