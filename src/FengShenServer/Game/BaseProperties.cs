/*
 * Battle effects that apply only against particular fighter subclasses. Crash and Feedback remove
 * a share of the current attack's ChangedAmount from a fighter's Quantity. WeaknessII scales a
 * Lancer's AttackPower and stores the change so that Dispel can write back its negation. Taken
 * decides whether an effect applies, and Occur or Dispel then acts.
 */
using System;
using FengShenServer.InfoDefine;

namespace FengShenServer.Game
{
    public class VaryParameters<T>
    {
        public T A1;
    }

    #region 加伤
    [EffectClass(EffectClass.Damage)]//效果类型
    [EffectLogic(218)]
    public class Crash : ParameterEffect
    {
        public override BattleEffectType Type
        {
            get { return BattleEffectType.Self; }
        }

        public override bool Taken(Game.Fighter f)
        {
            // Applies only when the fighter itself is a Shielder.
            if (f is Game.Shielder)
                return true;
            else
                return false;
        }

        public override bool Occur(Fighter f)
        {
            // Requires the current Situation to be an AttackResult. Rounding is away from zero, so
            // ChangedAmount 25 with Percentage 0.5 gives 12.5 and Quantity drops by 13.
            f.Quantity -= (int)Math.Round((FightContext.Current.Situation as AttackResult).ChangedAmount * Percentage, MidpointRounding.AwayFromZero);
            return true;
        }
    }

    /// <summary>
    /// 闪电的反馈
    /// </summary>
    [EffectClass(EffectClass.Damage)]//效果类型
    [EffectLogic(216)]
    public class Feedback : ParameterEffect
    {
        public override BattleEffectType Type
        {
            get { return BattleEffectType.Self; }
        }

        public override bool Taken(Fighter f)
        {
            // Uses the Hurter as the opponent unless that is f, in which case it uses the
            // Sufferer, so the check looks at the other side in either role.
            Fighter enemy = FightContext.Current.Hurter as Fighter;
            if (enemy == f)
                enemy = FightContext.Current.Sufferer as Fighter;
            if (enemy is Game.Charioteer)
                return true;
            else
                return false;
        }

        public override bool Occur(Fighter f)
        {
            f.Quantity -= (int)Math.Round((FightContext.Current.Situation as AttackResult).ChangedAmount * Percentage, MidpointRounding.AwayFromZero);
            return true;
        }
    }

    #endregion


    #region 减专长
    [EffectClass(EffectClass.None)]
    [EffectLogic(219)]
    public class WeaknessII : Weakness
    {
        double changedAP;
        public override bool Taken(Fighter f)
        {
            if (f is Game.Lancer)
            {
                // For example, AttackPower 200 with Percentage 0.1 gives changedAP -20. A zero
                // result returns false and writes nothing.
                this.changedAP = -f.AttackPower * this.Percentage;
                if (this.changedAP != 0)
                {
                    f.AttackPower = this.changedAP;
                    return true;
                }
            }
            return false;
        }
        public override bool Dispel(Fighter f)
        {
            // Writes the negation of the stored change and then clears it, so a second Dispel
            // writes zero.
            f.AttackPower = -this.changedAP;
            this.changedAP = 0;
            return true;
        }
    }
    #endregion

}
