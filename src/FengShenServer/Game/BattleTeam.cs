/*
 * Models one side's general and the soldiers he leads during a battle, and resolves hits against
 * that side. The constructor picks the active magic item, takes the starting soldier count and
 * builds a Fighter, whose OnAttack, OnDamage and OnDefeat hooks Attacked calls at fixed points.
 * Attacked draws the static RandomFact shared by all teams, applies spell losses first, then
 * physical losses via CalculateDamage, and writes both into the FightContext log. The stat
 * properties keep running adjustments: assigning zero resets one, and any other value is added to
 * it. Archer, Lancer, Shielder and Charioteer add class-specific effects in the Fighter hooks.
 */
using System;
using System.Collections.Generic;
using BattleProtocolServer;
using FengShenServer;

namespace FengShenServer.Game
{
    /// <summary>
    /// 战斗团队（一方军队）类
    /// </summary>
    public class BattleTeam : ICloneable
    {
        internal BattleArray _array;
        internal BattleField _field;
        internal ArmyGeneralLeadInfo _info;
        private int _index;
        /// <summary>
        /// 英雄数据
        /// </summary>
        public GeneralInfo hero;
        /// <summary>
        /// 士兵数据
        /// </summary>
        public SoldierInfo army;
        private List<GeneralEquipInfo> magicItems;
        private int magic;
        private int armyAmount;
        private double attackAdjust;
        private double defendAdjust;
        private int spellAttackAdjust;
        private int spellDefendAdjust;
        private bool tabooMagic = false;
        private int beTabooTimes = 0;
        private Fighter fighter;
        /// <summary>
        /// Static and shared by every team; Attacked redraws it before each hit, and
        /// CalculateDamage reads it, so CalculateDamage depends on Attacked having set it first.
        /// </summary>
        private static double RandomFact;
        private bool cast;
        private bool canRelieveGuard = true;
        public int Index
        { get { return _index; } }

        public Fighter Fighter
        { get { return fighter; } }

        /// <summary>
        /// Bounds for Random.Next in Attacked; the upper bound is exclusive, so RandomFact falls in
        /// 95..104.
        /// </summary>
        private const int upperLimit = 5;
        private const int lowerLimit = -5;
        private const string magicword = "6";
        /// <summary>
        /// Percentage base used to scale restraint rates, RandomFact and FortressArmor.
        /// </summary>
        private const double BaseNum = 100;

        public bool reboundCuss = false;
        public int cussPopulace = 0;

        /// <summary>
        /// When true, PhysicalDamage returns 0 and Attacked skips this team's spell damage as
        /// aggressor.
        /// </summary>
        public bool stopAttack = false;

        //攻城器械拥有反伤害装甲
        private int _fortressArmorAdjust = 0;

        public BattleTeam(ArmyGeneralLeadInfo info, BattleField field, BattleArray array, int index)
        {
            _index = index;
            _array = array;
            _field = field;
            _info = info;

            hero = info.General;
            army = info.General.LeadSoldier;

            // Index 0 is a permanent null entry meaning no magic item. When EquipList exists,
            // indices 1–4 hold the equipment in positions 10–13 in that order, or null where a
            // slot is empty, so the list has 5 entries; otherwise it has only 1.
            magicItems = new List<GeneralEquipInfo>();
            magicItems.Add(null);
            magic = 0;
            if (hero.EquipList != null)
            {
                GeneralEquipInfo[] rgEquips = new GeneralEquipInfo[hero.EquipList.Count];
                hero.EquipList.Values.CopyTo(rgEquips, 0);
                Array.Sort(rgEquips, (GeneralEquipInfo e1, GeneralEquipInfo e2) => { return e1.EquipPos.CompareTo(e2.EquipPos); });
                magicItems.Add(Array.Find(rgEquips, (GeneralEquipInfo e) => { return e.EquipPos == 10; }));
                magicItems.Add(Array.Find(rgEquips, (GeneralEquipInfo e) => { return e.EquipPos == 11; }));
                magicItems.Add(Array.Find(rgEquips, (GeneralEquipInfo e) => { return e.EquipPos == 12; }));
                magicItems.Add(Array.Find(rgEquips, (GeneralEquipInfo e) => { return e.EquipPos == 13; }));
                // Chooses the index whose GoodsID matches info.MagicUse and stops there. Until
                // such a match, in the NPC BuZhou mountain case with index other than 5, each
                // non-null item overwrites magic, so the last filled slot wins.
                for (int i = 0; i < magicItems.Count; i++)
                {
                    GeneralEquipInfo item = magicItems[i];
                    if (item == null)
                        continue;
                    if (info.MagicUse == item.GoodsID)
                    {
                        magic = i;
                        break;
                    }
                    else if (array.IsNPC && array._info.IsInBuZhouMountainManager && index != 5)
                    {
                        magic = i;
                    }
                }
            }

            armyAmount = hero.LeadSoldierNum;
            fighter = Fighter.CreateFighter(this);
        }
        /// <summary>
        /// 内部调用，英雄数据
        /// </summary>
        internal GeneralInfo Hero
        { get { return hero; } }
        internal SoldierInfo Army
        { get { return army; } }

        /// <summary>
        /// 是否远程军队
        /// </summary>
        public bool IsRange
        {
            get
            {
                if (army == null) return false;
                else return army.SoldierClass == EnumSoldierClass.Bow;
            }
        }

        /// <summary>
        /// 是否盾牌军队
        /// </summary>
        public bool IsShield
        {
            get
            {
                if (army == null) return false;
                else return army.SoldierClass == EnumSoldierClass.Sword;
            }
        }

        /// <summary>
        /// 是否失去战斗能力（兵力为0或者士兵为null，只能使用术法战斗）
        /// </summary>
        public bool IsDefeated
        {
            get
            {
                return ArmyAmount <= 0 || army == null;
            }
        }

        /// <summary>
        /// 武力值（包括士兵自身属性和英雄属性计算得来）
        /// </summary>
        public double PhysicalDamage
        {
            get
            {
                // Returns 0 while stopAttack is set; otherwise soldier attack plus camp bonus plus
                // the accumulated attackAdjust.
                double damage = 0;
                if (!stopAttack)
                {
                    try
                    {
                        damage = _array._info.GetSoldierAtt(army, hero) + _array._info.GetPointCampAdd(army, hero) + attackAdjust;
                    }
                    catch (OverflowException)
                    {
                        // If computing the sum raises OverflowException, the result is clamped to
                        // the double limit matching the sign of the adjustment.
                        if (attackAdjust > 0)
                            return double.MaxValue;
                        else
                            return double.MinValue;
                    }
                    return damage;
                }
                else
                    return damage;
            }
            // The assigned value is a delta, not a total: 0 clears attackAdjust, and any other
            // value is added to it. For example, assigning 5 and then -2 leaves an adjustment of
            // 3.
            set
            {
                if (value == 0)
                {
                    attackAdjust = value;
                }
                else
                {
                    try
                    {
                        attackAdjust += value;
                    }
                    catch (OverflowException)
                    {
                        if (value < 0)
                        {
                            attackAdjust = double.MinValue;
                        }
                        else
                        {
                            attackAdjust = double.MaxValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 防御力（包括士兵自身属性和英雄属性计算得来）
        /// </summary>
        public double PhysicalArmor
        {
            get
            {
                double armor;
                try
                {
                    armor = _array._info.GetSoldierDef(army, hero) + defendAdjust;
                }
                catch (OverflowException)
                {
                    if (defendAdjust > 0)
                        return double.MaxValue;
                    else
                        return double.MinValue;
                }
                return armor;
            }
            // Same delta rule as PhysicalDamage: 0 clears defendAdjust, and other values
            // accumulate.
            set
            {
                if (value == 0)
                {
                    defendAdjust = value;
                }
                else
                {
                    try
                    {
                        defendAdjust += value;
                    }
                    catch (OverflowException)
                    {
                        if (value < 0)
                        {
                            defendAdjust = double.MinValue;
                        }
                        else
                        {
                            defendAdjust = double.MaxValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 现有兵力
        /// </summary>
        public int ArmyAmount
        {
            get { return armyAmount; }
            // Clamps the count to the range 0..LeadSoldierNum. For example, -3 becomes 0, and 120
            // with a limit of 100 becomes 100.
            set
            {
                armyAmount = value;
                if (armyAmount < 0) armyAmount = 0;
                if (value > hero.LeadSoldierNum)
                {
                    armyAmount = hero.LeadSoldierNum;
                }
            }
        }
        /// <summary>
        /// 术数伤害
        /// </summary>
        public int SpellDamage
        {
            get
            {
                int damage;
                try
                {
                    // checked arithmetic makes integer overflow throw, so the catch can saturate
                    // to int.MaxValue or int.MinValue by the sign of the adjustment.
                    damage = checked(hero.MagicAtt + spellAttackAdjust);
                }
                catch (OverflowException)
                {
                    if (spellAttackAdjust > 0)
                        return int.MaxValue;
                    else
                        return int.MinValue;
                }
                return damage;
            }
            // Delta semantics: 0 resets spellAttackAdjust, and other values are added with
            // saturation at the int limits.
            set
            {
                if (value == 0)
                {
                    spellAttackAdjust = value;
                }
                else
                {
                    try
                    {
                        spellAttackAdjust = checked(spellAttackAdjust + value);
                    }
                    catch (OverflowException)
                    {
                        if (value < 0)
                        {
                            spellAttackAdjust = int.MinValue;
                        }
                        else
                        {
                            spellAttackAdjust = int.MaxValue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 抵消术数伤害
        /// </summary>
        public int SpellArmor
        {
            // The spell armor consists only of the accumulated adjustment. Its setter follows the
            // same reset-on-zero, add-otherwise rule.
            get { return spellDefendAdjust; }
            set
            {
                if (value == 0)
                {
                    spellDefendAdjust = value;
                }
                else
                {
                    try
                    {
                        spellDefendAdjust = checked(spellDefendAdjust + value);
                    }
                    catch (OverflowException)
                    {
                        if (value < 0)
                        {
                            spellDefendAdjust = int.MinValue;
                        }
                        else
                        {
                            spellDefendAdjust = int.MaxValue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 英雄的生命值
        /// </summary>
        public int HeroHealth
        { get { return hero.CurrStrength; } }
        /// <summary>
        /// 英雄的法力值
        /// </summary>
        public int HeroMana
        {
            get { return hero.CurrEnergy; }
            set
            {
                hero.CurrEnergy = value;
                // Stamps the save time together with each mana change.
                hero.LastSaveCurrTime = DateTime.Now;
            }
        }
        /// <summary>
        /// 团队所在一方的类型
        /// </summary>
        public BattleType Type
        { get { return _array.Type; } }
        /// <summary>
        /// 禁术开关
        /// </summary>
        public bool TabooMagic
        {
            // Each true increments beTabooTimes, and each false clears the flag and decrements the
            // counter, never below 0. The getter needs both the flag and a nonzero count: after
            // true, true, false the counter is 1 but the getter returns false.
            set
            {
                if (value)
                {
                    tabooMagic = true;
                    beTabooTimes++;
                }
                else
                {
                    tabooMagic = false;
                    if (beTabooTimes > 0)
                        beTabooTimes--;
                }
            }
            get
            {
                if (tabooMagic == true && beTabooTimes != 0)
                    return true;
                else
                    return false;
            }
        }

        public bool CanRelieveGuard
        {
            get { return canRelieveGuard; }
            set { canRelieveGuard = value; }
        }

        /// <summary>
        /// 对将领装备物品造成耐久度伤害
        /// </summary>
        /// <param name="attaintNum">造成伤害值</param>
        public void AttaintEquip(int attaintNum)
        {
            if (_info.General.EquipList != null)
            {
                foreach (GeneralEquipInfo ge in _info.General.EquipList.Values)
                {
                    // Only non-magic equipment, with position below 10, loses durability, and
                    // durability is floored at 0.
                    if (ge.EquipPos < 10) //主要武将装备，10,11,12,13不是
                    {
                        ge.Endure -= attaintNum;
                        if (ge.Endure < 0)
                            ge.Endure = 0;
                    }
                }
            }
        }

        /// <summary>
        /// 清空体力
        /// </summary>
        public void ClearEnergy()
        {
            // Reassigns strength and energy through their own setters and stamps LastSaveCurrTime
            // before energy is zeroed.
            _info.General.CurrStrength = _info.General.CurrStrength;
            _info.General.CurrEnergy = _info.General.CurrEnergy;
            _info.General.LastSaveCurrTime = DateTime.Now;
            _info.General.CurrEnergy = 0;
        }

        public void ChangeHP(int hp)
        {
            // Same sequence as ClearEnergy, ending by writing the new strength value.
            _info.General.CurrStrength = _info.General.CurrStrength;
            _info.General.CurrEnergy = _info.General.CurrEnergy;
            _info.General.LastSaveCurrTime = DateTime.Now;
            _info.General.CurrStrength = hp;
        }

        /// <summary>
        /// 英雄一方拥有对对方兵种伤害反弹
        /// </summary>
        public int FortressArmor
        {
            get
            {
                /*  峒关修改：攻城器械拥有反伤害的装甲或盾牌  */
                if (_array != null && _array._info != null &&
                    _array._info.Task == EnumArmyTask.BeachhendBattle)
                {
                    GuildTeam team = _array._info.GuildTeam;
                    if (team != null &&
                        team.BigGuild != null &&
                        !team.BigGuild.bAttack)
                    {
                        //守方
                        if (team.BigGuild.Battle != null)
                        {
                            StrongPointInfo pointInfo = StrongPointManager.Instance.GetStrongPointInfo(team.BigGuild.Battle.Point.PointID);
                            RampartLevelInfo rampartLevelInfo = RampartLevelInfoManager.Instance.GetItem(pointInfo.RampartLevel);
                            return rampartLevelInfo.RecoveryAddRate;
                        }
                    }
                }
                // Outside that case, attackers get no reduction. A defender whose army reduction
                // rate is 0 also gets 0, and the accumulated adjustment only applies on top of a
                // nonzero rate.
                if (Type == BattleType.Attack)
                    return 0;
                else
                {
                    int rate = _array._info.GetSoldierAttReduceRate();
                    if (rate == 0)
                        return 0;
                    else
                        return rate + _fortressArmorAdjust;
                }
            }
            set
            {
                // 0 resets the adjustment, and any other value is added to it.
                if (value == 0)
                    _fortressArmorAdjust = value;
                else
                    _fortressArmorAdjust += value;
            }
        }

        /// <summary>
        /// 计算士兵数量
        /// </summary>
        /// <param name="attacker">攻击者</param>
        /// <param name="defender">防御者</param>
        /// <param name="damage">损失数（小数部分）</param>
        /// <returns></returns>
        public static int CalculateDamage(BattleTeam attacker, BattleTeam defender, out double damage)
        {
            // Without a restraint entry for this soldier pair, the bonus is 1 percent.
            RestraintInfo restraint = RestraintInfoManager.Instance.GetItem(attacker.army.SoldierID, defender.army.SoldierID);
            int fact = restraint == null ? 1 : restraint.DamageRate;
            double ap = attacker.PhysicalDamage;

            // The out value receives total raw damage before it is divided by soldier life.
            // Example: ap=50, armor=50 gives 25; fact=1 gives ×1.01 = 25.25; RandomFact=100 leaves
            // 25.25; 10 attacking soldiers give 252.5.
            damage = ap * ap / (ap + defender.PhysicalArmor);
            damage = damage * (BaseNum + fact) / BaseNum * RandomFact / BaseNum;
            damage = damage * attacker.ArmyAmount;

            // Converts damage to soldiers lost. Defenders are reduced by FortressArmor percent.
            // Continuing the example with life 10, 25.25 becomes 25 for an attacking-side
            // defender, or 25.25×0.8 = 20.2, floored to 20, with FortressArmor 20.
            int lose = (int)System.Math.Floor(damage / defender._array._info.GetSoldierLife(defender.Army, defender.Hero)
                * (defender.Type == BattleType.Defend ? (BaseNum - defender.FortressArmor) / BaseNum : 1));
            SvLogger.Debug( "CalculateDamage Info : lose={0}, fact={1}, ap={2}, defender.PhysicalArmor={3}, BaseNum={4}, RandomFact={5}, attacker.ArmyAmount={6}, damage={7}, defender.FortressArmor={8}."
                , lose, fact, ap, defender.PhysicalArmor, BaseNum, RandomFact, attacker.armyAmount, damage, defender.FortressArmor );
            // A negative loss, for example from FortressArmor above 100, is clamped to 0.
            if (lose < 0)
            {
                lose = 0;
            }
            return lose;
        }

        /// <summary>
        /// 补过一次进攻后遭反击
        /// 返回反击效果
        /// </summary>
        /// <param name="aggressor">进攻的一方</param>
        /// <returns></returns>
        public AttackResult Attacked(BattleTeam aggressor)
        {
            // Fills and returns the AttackResult held in the current FightContext. When either
            // side is already defeated, no hooks run and no losses are applied.
            AttackResult result = FightContext.Current.Situation as AttackResult;
            if (this.IsDefeated || aggressor.IsDefeated)
            {
                result.Attacked = false;
                return result;
            }

            // The aggressor's OnAttack effects are applied before any damage is computed, so they
            // can change the stats read below.
            aggressor.Fighter.OnAttack(this.Fighter);
            AttackAction attackAction;
            List<AttackAction> actions = new List<AttackAction>();
            RandomFact = 100 + new Random().Next(lowerLimit, upperLimit);
            double spellDmg = 0;
            int spellCalDmg = 0;
            int hurt = 0;
            int spellCalHurt = 0;
            int soldierCalHurt = 0;
            // Snapshot of the starting count, used later to cap the kill credit.
            int soldierAmount = this.ArmyAmount;

            // The spell phase runs only when the aggressor is not casting. Example: SpellDamage
            // 200, RandomFact 100 and SpellArmor 50 give 150 damage; with soldier life 20 that is
            // 7.5, rounded away from zero to 8 soldiers.
            if (!aggressor.Cast)
            {
                spellDmg = 0;
                if (army.Life > 0)
                {
                    if (!aggressor.stopAttack)
                    {
                        spellDmg = aggressor.SpellDamage * RandomFact / BaseNum - this.SpellArmor;
                        spellCalDmg = Math.Max(0, (int)Math.Round(spellDmg / _array._info.GetSoldierLife(this.Army, this.Hero), MidpointRounding.AwayFromZero));
                    }
                }
                else
                {
                    // A soldier type with no positive life loses the whole army to the spell
                    // phase.
                    spellCalDmg = this.ArmyAmount;
                }

                spellCalHurt = spellCalDmg;
                if (this.ArmyAmount > spellCalDmg)
                {
                    this.ArmyAmount -= spellCalDmg;
                }
                else
                {
                    spellCalHurt = this.ArmyAmount;
                    this.ArmyAmount = 0;
                    soldierCalHurt = 0;
                }

                attackAction = new AttackAction();
                attackAction.Hit = true;
                attackAction.Type = aggressor.Type;
                attackAction.ActiveIndex = aggressor.Index;
                attackAction.ActiveHero = aggressor.Hero.ShowName;
                attackAction.Active = aggressor.Hero.ShowName;
                attackAction.RemainMana = aggressor.HeroMana;
                attackAction.LoseMana = 0;
                attackAction.AttNameID = aggressor.Hero.Name;
                attackAction.PassNameID = this.Hero.Name;
                attackAction.PassiveIndex = this.Index;
                attackAction.PassiveHero = this.hero.ShowName;
                attackAction.Passive = this.Army.Name;
                attackAction.RemainHealth = this.HeroHealth;
                attackAction.LoseHealth = 0;
                attackAction.DamageType = DamageType.Hero;
                attackAction.Damage = Math.Max(0, (int)spellDmg);
                attackAction.Lose = spellCalHurt;
                attackAction.Amount = this.ArmyAmount;
                attackAction.Defeat = this.IsDefeated;
                actions.Add(attackAction);
            }

            // Unlike the spell action, the physical action is the shared FightLog entry itself, so
            // later reconciliation and effect logging write to this object.
            attackAction = FightContext.Current.FightLog;
            if (this.ArmyAmount > 0)
            {
                double damage = 0;
                // Soldiers with no positive life take no physical losses.
                if (army.Life > 0)
                {
                    hurt = CalculateDamage(aggressor, this, out damage);
                }
                else
                {
                    hurt = 0;
                }

                soldierCalHurt = hurt;
                if (this.ArmyAmount > hurt)
                {
                    this.ArmyAmount -= hurt;
                }
                else
                {
                    soldierCalHurt = this.ArmyAmount;
                    this.ArmyAmount = 0;
                }

                attackAction.Hit = true;
                attackAction.Type = aggressor.Type;
                attackAction.ActiveIndex = aggressor.Index;
                attackAction.ActiveHero = aggressor.Hero.ShowName;
                attackAction.Active = aggressor.Army.Name;
                attackAction.RemainMana = aggressor.HeroMana;
                attackAction.LoseMana = 0;
                attackAction.AttNameID = aggressor.Hero.Name;
                attackAction.PassNameID = this.Hero.Name;
                attackAction.PassiveIndex = this.Index;
                attackAction.PassiveHero = this.Hero.ShowName;
                attackAction.Passive = this.Army.Name;
                attackAction.RemainHealth = this.HeroHealth;
                attackAction.LoseHealth = 0;
                attackAction.DamageType = DamageType.Soldier;
                attackAction.Damage = Math.Max(0, (int)damage);
                attackAction.Lose = soldierCalHurt;
                attackAction.Amount = this.ArmyAmount;
                attackAction.Defeat = this.IsDefeated;
                actions.Add(attackAction);
            }
            
            result.Attacked = true;
            result.ChangedAmount = soldierCalHurt;
            // OnDamage may change ArmyAmount after the losses are logged. The next lines fold any
            // further drop into Lose, and into Damage at soldier life per soldier, so the log
            // matches the final count.
            this.Fighter.OnDamage(aggressor.Fighter);
            attackAction.Defeat = this.IsDefeated;
            attackAction.Damage += (attackAction.Amount - this.ArmyAmount) * (int)_array._info.GetSoldierLife(this.Army, this.Hero);
            attackAction.Lose += attackAction.Amount - this.ArmyAmount;
            attackAction.Amount = this.ArmyAmount;

            result.Index = this._array.MainIndex;
            result.ChangedHealth = 0;
            result.RemainHealth = HeroHealth;
            result.RemainAmount = this.ArmyAmount;
            result.Defeat = this.IsDefeated;
            // ChangedAmount combines physical and spell losses but excludes losses caused inside
            // OnDamage.
            result.ChangedAmount += spellCalHurt;

            // Writes the surviving count and the loss back to the army record.
            this._info.Num = Math.Max(ArmyAmount, 0);
            this._info.LossNum = this._info.General.LeadSoldierNum - this._info.Num;

            if (!aggressor._info.KillList.ContainsKey(army.SoldierID))
            {
                aggressor._info.KillList.Add(army.SoldierID, 0);
            }
            // Credits the aggressor's kill list for this soldier type, capped at the count this
            // team had when the hit began.
            aggressor._info.KillList[army.SoldierID] = (int)aggressor._info.KillList[army.SoldierID] + (soldierAmount < result.ChangedAmount ? soldierAmount : result.ChangedAmount);

            if (this.IsDefeated)
            {
                this.Fighter.OnDefeat(aggressor.Fighter);
                // A defeated team becomes eligible for guard relief again.
                this.canRelieveGuard = true;
            }

            // The defender's effects are logged once per Id, skipping Opponent-type effects; the
            // aggressor's effects below are logged once per Id with no type filter.
            foreach (BattleEffect effect in this.Fighter.EffectOperator.GetEffects())
            {
                if (FightContext.Current.FightLog.EffectList.Exists(elog => elog.Id == effect.Id))
                    continue;
                if (effect.Type == BattleEffectType.Opponent)
                    continue;
                EffectLog elog1 = new EffectLog();
                elog1.Id = effect.Id;
                elog1.Data = 0;
                elog1.Type = EffectType.Skill;
                FightContext.Current.FightLog.EffectList.Add(elog1);
            }

            foreach (BattleEffect effect in aggressor.Fighter.EffectOperator.GetEffects())
            {
                if (FightContext.Current.FightLog.EffectList.Exists(elog => elog.Id == effect.Id))
                    continue;
                EffectLog elog1 = new EffectLog();
                elog1.Id = effect.Id;
                elog1.Data = 0;
                elog1.Type = EffectType.Skill;
                FightContext.Current.FightLog.EffectList.Add(elog1);
            }


            // Submits the spell action, if any, and the physical action to the battlefield log.
            this._field.LogAction(actions);

            return result;
        }

        public int CurrentMagicIndex
        {
            get { return magic; }
            set
            {
                // Only indices inside magicItems are stored; any other value leaves the current
                // index unchanged.
                if (value < 0 || value >= magicItems.Count) value = 0;
                else magic = value;
            }
        }

        public GeneralEquipInfo CurrentMagic
        {
            // Index 0 returns the null placeholder, meaning no magic item is selected.
            get { return magicItems == null || magicItems.Count <= 0 ? null : magicItems[magic]; }
        }

        public static explicit operator TeamInfo(BattleTeam team)
        {
            TeamInfo ti = new TeamInfo();
            ti.Hero = new HeroInfo();
            ti.Army = new BattleProtocolServer.ArmyInfo();
            Convertor.HeroConvertor(team.hero, ref ti.Hero);
            ti.Hero.MagicItems = new MagicItemList();
            // Mirrors magicItems index for index, so DefaultMagicItem lines up with the client
            // list. Slot 0 stays an empty item, and empty slots from 1 onward get ItemId -1.
            for (int i = 0; i < team.magicItems.Count; i++)
			{
                MagicItem item = new MagicItem();
                if (team.magicItems[i] != null)
                {
                    GoodsTrumpInfo ggtinfo = team.magicItems[i].GetTrumpInfo();
                    item.ItemId = team.magicItems[i].GoodsID;
                    item.ItemName = team.magicItems[i].Goods.GoodsName;
                    item.ItemType = (MagicType)ggtinfo.Specific;
                    item.ItemConsume = team.magicItems[i].GetTrumpUseConsumeVal(team._array._info.City);
                    item.ItemDesc = ggtinfo.TrumpDescribe;
                }
                else if (i > 0)
                {
                    item.ItemId = -1;
                }
                ti.Hero.MagicItems.Add(item);
            }
            ti.Hero.Mana = team.HeroMana;
            ti.Hero.DefaultMagicItem = team.CurrentMagicIndex;
            Convertor.ArmyConvertor(team.army, ref ti.Army);
            ti.Army.Amount = team.ArmyAmount;
            return ti;
        }

        /// <summary>
        /// 是否放法术
        /// </summary>
        public bool Cast
        {
            get { return cast; }
            set { cast = value; }
        }

        /// <summary>
        /// 当前法术的优先级
        /// </summary>
        public int Precedence
        {
            get
            {
                // Returns -1 when there is no current magic or it has no trump info; otherwise
                // returns that info's Pri.
                if (CurrentMagic == null)
                    return -1;
                else 
                {
                    GoodsTrumpInfo info = CurrentMagic.GetTrumpInfo();
                    if (info == null)
                        return -1;
                    return info.Pri;
                }
            }
        }

        public object Clone()
        {
            // MemberwiseClone is shallow: the clone shares hero, army, the magicItems list, the
            // Fighter and the field references with the original.
            return MemberwiseClone();
        }
    }

    public class Archer : Fighter
    {
        public Archer(BattleTeam team)
            : base(team)
        {
        }

        /// <summary>
        /// Every round adds ExtraArmorI on top of the base round handling.
        /// </summary>
        public override void OnNewRound(Fighter opponent)
        {
            base.OnNewRound(opponent);
            TakeEffect(this, opponent, new ExtraArmorI());
        }

        public override void OnForcing(Fighter opponent)
        {
            // Lockdown is skipped against another Archer, while APIncrease and RangeAPDecrease
            // always apply.
            if (!(opponent is Archer))
            {
                TakeEffect(this, opponent, new Lockdown());
            }
            TakeEffect(this, opponent, new APIncrease());
            TakeEffect(this, opponent, new RangeAPDecrease());
        }

        public override void OnAttack(Fighter opponent)
        {
            base.OnAttack(opponent);
            // Against a Lancer, the attack adds extra damage and critical effects. The subclasses
            // form a cycle: Archer beats Lancer, Lancer beats Charioteer, Charioteer beats
            // Shielder, and Shielder beats Archer.
            if (opponent is Lancer)
            {
                TakeEffect(this, opponent, new ExtraDamageII());
                TakeEffect(this, opponent, new CriticalAttackII());
            }
        }

        public override void OnDamage(Fighter opponent)
        {
            base.OnDamage(opponent);
        }

        public override void OnDefeat(Fighter opponent)
        {
        }
    }

    public class Lancer : Fighter
    {
        public Lancer(BattleTeam team)
            : base(team)
        {
        }

        public override void OnNewRound(Fighter opponent)
        {
            base.OnNewRound(opponent);
        }

        public override void OnForcing(Fighter opponent)
        {
        }

        public override void OnAttack(Fighter opponent)
        {
            base.OnAttack(opponent);
            if (opponent is Charioteer)
            {
                TakeEffect(this, opponent, new ExtraDamageI());
                TakeEffect(this, opponent, new CriticalAttackI());
            }
        }

        public override void OnDamage(Fighter opponent)
        {
            base.OnDamage(opponent);
        }

        public override void OnDefeat(Fighter opponent)
        {
        }
    }

    public class Shielder : Fighter
    {
        public Shielder(BattleTeam team)
            : base(team)
        {
        }

        public override void OnNewRound(Fighter opponent)
        {
            base.OnNewRound(opponent);
            // Each new round applies three reflection effects and ExtraArmorII.
            TakeEffect(this, opponent, new ReflectionLess());
            TakeEffect(this, opponent, new ReflectionMore());
            TakeEffect(this, opponent, new ReflectionMuch());
            TakeEffect(this, opponent, new ExtraArmorII());
        }

        public override void OnForcing(Fighter opponent)
        {
            TakeEffect(this, opponent, new Stone());
        }

        public override void OnAttack(Fighter opponent)
        {
            base.OnAttack(opponent);
            if (opponent is Archer)
            {
                TakeEffect(this, opponent, new ExtraDamageIII());
                TakeEffect(this, opponent, new CriticalAttackIII());
            }
        }

        public override void OnDamage(Fighter opponent)
        {
            base.OnDamage(opponent);
        }

        public override void OnDefeat(Fighter opponent)
        {
        }
    }

    public class Charioteer : Fighter
    {
        public Charioteer(BattleTeam team)
            : base(team)
        {
        }

        public override void OnNewRound(Fighter opponent)
        {
            base.OnNewRound(opponent);
            TakeEffect(this, opponent, new ExtraArmorIII());
        }

        public override void OnForcing(Fighter opponent)
        {
        }

        public override void OnAttack(Fighter opponent)
        {
            base.OnAttack(opponent);
            if (opponent is Shielder)
            {
                TakeEffect(this, opponent, new ExtraDamageIV());
                TakeEffect(this, opponent, new CriticalAttackIV());
            }
            // ExtraDamageV applies on every attack, whatever the opponent, after the bonus against
            // a Shielder.
            TakeEffect(this, opponent, new ExtraDamageV());
        }

        public override void OnDamage(Fighter opponent)
        {
            base.OnDamage(opponent);
        }

        public override void OnDefeat(Fighter opponent)
        {
        }
    }
}
