/*
 * Holds one side of a battle as an ordered list of teams built from an army's general leads. It
 * tracks which team fights now (the main team) and which team should take over, and it runs this
 * side's spell casts and attacks against an opposing BattleArray. Side-wide battle effects are
 * stored twice, in effectsList and in the effects dictionary keyed by Id, and every add or remove
 * updates both. UseMagic and Attack write their results into FightContext.Current and log actions
 * through the BattleField, and Attack reads the team snapshot taken by PrepareAttack. When a main
 * team falls, NextTeam promotes a chosen team or the first standing team through the MainIndex
 * setter, which effects can block. Cleanup and Penetration at the end are two effect classes: one
 * zeroes fighter stats, the other cuts a city defender's fortress armor.
 */
using System;
using System.Collections.Generic;
using FengShenServer.Game;
using FengShenServer;

namespace FengShenServer.Game
{
    /// <summary>
    /// Implements IEffectOperation over BattleEffect, so the first region is the effect store for
    /// the whole side, applied to the main team's Fighter.
    /// </summary>
    public class BattleArray : IEffectOperation<BattleEffect>
    {
        #region
        /// <summary>
        /// Returns true as soon as one effect passes the test and false when none does. A null list
        /// counts as a pass; an empty list gives false.
        /// </summary>
        public bool CheckAnyEffect(Func<bool, BattleEffect> d)
        {
            if (effectsList == null)
                return true;

            foreach (BattleEffect e in effectsList)
            {
                if (d(e))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// True only when every effect passes, and a null or empty list passes. Callers use it as a
        /// veto: one effect with IsChangeable, IsCastable or IsAttackable false blocks the matching
        /// action.
        /// </summary>
        public bool CheckAllEffect(Func<bool, BattleEffect> d)
        {
            if (effectsList == null)
                return true;

            foreach (BattleEffect e in effectsList)
            {
                if (!d(e))
                    return false;
            }
            return true;
        }
        public BattleEffect[] GetEffects()
        {
            if (effectsList == null)
                return null;

            // Sorts a copy with the effects' own comparison and then reverses it, so callers get
            // descending order and changes to the returned array leave effectsList untouched.
            BattleEffect[] result = effectsList.ToArray();
            Array.Sort(result);
            Array.Reverse(result);
            return result;
        }
        public void TakeEffect(BattleEffect effect)
        {
            // Init runs before Taken so the effect starts from fresh state. Taken then decides,
            // against the main team's Fighter, whether the effect applies; a refused effect is
            // dropped without a log.
            effect.Init();
            if (effect.Taken(MainTeam.Fighter))
            {
                //重复上同一个状态，只更新参数，不 Add
                BattleEffect e = GetEffect(effect.Id);
                // Effects are unique by Id. A repeat of a ParameterEffect adds its Parameter to
                // the stored one (stored 10 plus new 5 gives 15), and a repeat of any other kind
                // is ignored.
                if (e != null)
                {
                    if (effect is ParameterEffect)
                    {
                        (e as ParameterEffect).Parameter += (effect as ParameterEffect).Parameter;
                    }
                    else
                        return;
                }
                else
                {
                    // List and dictionary must stay in step, because GetEffects reads the list
                    // while GetEffect and the duplicate check read the dictionary.
                    effectsList.Add(effect);
                    effects.Add(effect.Id, effect);

                    /*******************************************************************************
                         * 队伍增加技能状态，只设置一条log 
                         */
                    EffectLog l = new EffectLog();
                    l.Id = effect.Id;
                    l.Type = EffectType.Skill;
                    // The log goes into whatever action FightContext.Current holds at this moment,
                    // so it shows up in the cast or attack currently being recorded.
                    FightContext.Current.FightLog.EffectList.Add(l);
                    /********************************************************************************/
                }
            }
        }
        public void ClearAllEffects()
        {
            // Loops over a sorted copy, so removing from effectsList inside the loop does not
            // break the enumeration. TurnRound runs on every effect, only effects with zero or
            // less duration are offered to Dispel, and an effect whose Dispel returns false stays
            // in both collections.
            BattleEffect[] effects = GetEffects();
            foreach (BattleEffect e in effects)
            {
                e.TurnRound();
                if (e.Duration <= 0)
                {
                    if (e.Dispel(MainTeam.Fighter))
                    {
                        effectsList.Remove(e);
                        this.effects.Remove(e.Id);
                    }
                }
            }
        }
        public BattleEffect GetEffect(int effectId)
        {
            BattleEffect effect = null;
            // Returns null when no effect with that Id is stored.
            effects.TryGetValue(effectId, out effect);
            return effect;
        }
        public V[] GetEffects<V>(Type effectType) where V : BattleEffect
        {
            if (effectsList == null)
                return null;

            // Matches by runtime type with IsInstanceOfType, so subclasses of effectType match
            // too. V only sets the element type of the result, and an item that is not a V becomes
            // null in the array.
            List<BattleEffect> list = effectsList.FindAll(e => effectType.IsInstanceOfType(e));
            if (list == null)
                return null;

            V[] result = list.ConvertAll<V>(e => e as V).ToArray();
            // Same descending order as GetEffects.
            Array.Sort(result);
            Array.Reverse(result);
            return result;
        }
        #endregion

        internal FengShenServer.ArmyInfo _info;
        private BattleField _field;
        private BattleType _type;
        /// <summary>
        /// Teams in OrderID order, with leads already defeated at construction left out. Each
        /// team's index equals its position in this list.
        /// </summary>
        public List<BattleTeam> _array;
        /// <summary>
        /// Player id checked by IsControl; control is dropped when that player cannot be found.
        /// </summary>
        private int _controlId;

        /// <summary>
        /// Position in _array of the team fighting now. Only the constructor sets it directly;
        /// everything else goes through the MainIndex setter.
        /// </summary>
        private int mainIndex;
        /// <summary>
        /// Team picked by SetNextTeam to take over when the main team falls. -1 means no pick, and
        /// NextTeam resets it to -1 after use.
        /// </summary>
        private int nextIndex;
        /// <summary>
        /// Cleared by Disable. Attack then skips one attack and sets it back to true.
        /// </summary>
        private bool active;
        private bool ready;
        private bool duel;
        private bool control;
        /// <summary>
        /// Written only by Attack's rebound step: the troops the main team lost there, never more
        /// than what it has left.
        /// </summary>
        public int cussNum = 0;	//被莽撞后立刻死亡的 骑兵数量
        public int remainAmount = 0;	//返回 被莽撞后立刻死亡骑兵数量 后的剩余骑兵数量
        public System.Collections.Hashtable selfGeneralMagicInfo = new System.Collections.Hashtable();
        /// <summary>
        /// True after construction and after NewForcing. NewRound fires OnForcing only while it is
        /// true, and Attack clears it once the main team is still the team snapshotted by
        /// PrepareAttack.
        /// </summary>
        private bool newforcing;	//乾坤镜强制连击新轮开始时失效新轮之后生效
        /// <summary>
        /// Set on the target side when an enemy spell's first target uses enemy code 11 (ActObject1
        /// 61). While it is true, Attack skips this side's troop-return skill when the side is
        /// attacked.
        /// </summary>
        private bool Passive_Skills; //影响一回合只触发一次

        /// <summary>
        /// Effect store read by GetEffects, ClearAllEffects and the Check methods.
        /// </summary>
        private List<BattleEffect> effectsList;			//状态列表
        /// <summary>
        /// Same effects keyed by Id, used by GetEffect and by TakeEffect's duplicate check.
        /// </summary>
        public Dictionary<int, BattleEffect> effects;     //效果集

        /// <summary>
        /// Builds the teams. Throws ApplicationException when the army has no leads, and
        /// AllDefeatedException when every lead yields a defeated team.
        /// </summary>
        public BattleArray(BattleType type, FengShenServer.ArmyInfo info, BattleField field, int controlId)
        {
            _field = field;
            _type = type;
            _info = info;
            _array = new List<BattleTeam>();
            _controlId = controlId;

            mainIndex = 0;
            nextIndex = -1;
            active = true;
            ready = false;
            duel = false;
            control = false;
            newforcing = true;	//新的状态，允许使用乾坤镜自动连击
            Passive_Skills = false; //影响一回合只触发一次
            effectsList = new List<BattleEffect>();
            effects = new Dictionary<int, BattleEffect>();

            if (info.GeneralLeadList.Count == 0)
            {
                throw new System.ApplicationException(string.Format("{0} has no army.", type.ToString()));
            }

            FengShenServer.ArmyGeneralLeadInfo[] allLeads = new FengShenServer.ArmyGeneralLeadInfo[info.GeneralLeadList.Count];
            info.GeneralLeadList.Values.CopyTo(allLeads, 0);
            // Leads are ordered by OrderID, so team order, and with it the fallback choice in
            // NextTeam, follows that field.
            Array.Sort(allLeads, delegate(FengShenServer.ArmyGeneralLeadInfo l1, FengShenServer.ArmyGeneralLeadInfo l2)
            { return l1.OrderID.CompareTo(l2.OrderID); });

            // 城防军计算调兵计策减少的次数
            bool move_army_zhuizi = false;
            if (info != null)
            {
                // The reset below is turned on when the army's target field holds a built city and
                // that city's theurgy 68 lookup returns 1.
                FengShenServer.MapFieldInfo f = FengShenServer.MapManager.Instance.GetField(info.TargetPos);
                if (f.CityID > 0 && f.HasBuildCity)
                {
                    move_army_zhuizi = FengShenServer.TheurgyManager.Instance.GetTheurgyEffect(68, f.CityID) == 1;
                }
            }

            int index = 0;
            foreach (FengShenServer.ArmyGeneralLeadInfo lead in allLeads)
            {
                // 城防军调兵减少使用计策次数，当前已使用次数>0才减少
                if (lead.MagicUse > 0 && move_army_zhuizi)
                {
                    // Done before the BattleTeam is built, so the team starts with the reset spell
                    // count.
                    lead.MagicUse = 0;
                }
                
                // index counts only kept teams, so skipping a defeated team leaves no gap.
                BattleTeam team = new BattleTeam(lead, _field, this, index);
                if (team.IsDefeated)
                    continue;
                
                _array.Add(team);
                index++;
            }

            // The indexer returns null on an empty list, which is what happens here when every
            // lead was defeated.
            if (MainTeam == null)
                throw new AllDefeatedException();

            NextTeam();
        }
        #region Property

        public bool IsReady
        {
            get { return ready; }
        }
        public bool IsDuel
        {
            get { return duel; }
        }
        public bool IsNPC
        {
            get
            {
                // A side without a guild team is NPC when it has no city or its city's emperor is
                // NPC. A guild side follows its chairman's emperor, and a missing guild info or
                // emperor counts as not NPC.
                if (_info.GuildTeam == null)
                {
                    return (_info.City == null || _info.City.Emperor.IsNPC);
                }
                else
                {
                    if (_info.GuildTeam.GuildInfo == null) return false;
                    int emperorID = _info.GuildTeam.GuildInfo.Chairman;
                    FengShenServer.EmperorInfo emperor = FengShenServer.EmperorManager.Instance.GetEmperor(emperorID);
                    if (emperor == null) return false;

                    return emperor.IsNPC;
                }
            }
        }
        public bool IsActive
        {
            get { return active; }
        }
        public bool IsControl
        {
            get
            {
                // Needs both a non-NPC side and the control flag. A failed or throwing player
                // lookup then calls LoseControl.
                bool result = (!IsNPC) && control;

                if (result)
                {
                    try
                    {
                        PlayerInfo p = FengShenServer.PlayerManager.Instance.GetPlayer(_controlId);
                        if (p == null)
                        {
                            LoseControl();
                        }
                    }
                    catch
                    {
                        LoseControl();
                    }
                }

                // control is read again here, so a lookup failure already makes this call return
                // false.
                return result && control;
            }
        }
        #endregion

        #region Index
        public BattleTeam this[int index]
        {
            get
            {
                // Negative and out-of-range indexes return null instead of throwing, and the
                // constructor's MainTeam check depends on that.
                try
                {
                    return _array[index];
                }
                catch
                {
                    return null;
                }
            }
        }
        public int Count
        {
            get { return _array.Count; }
        }

        public int MainIndex
        {
            get { return mainIndex; }
            set
            {
                // 系统判定当前游戏人阵营阵法是否允许转换(如受白龟法印的影响则不允许转换）。			
                if (!CheckAllEffect(e => e.IsChangeable))
                    return;

                if (value == mainIndex) return;
                if (value < 0 || value >= Count) return;

                BattleTeam t = this[value];
                if (t != null && !t.IsDefeated)
                {
                    // A real change calls the field's NewForcing before the index moves.
                    _field.NewForcing();
                    mainIndex = value;
                }
            }
        }

        public int NextIndex2
        {
            // Gives the stored pick only while the main team can be relieved, otherwise -1. Unlike
            // NextIndex, it never falls back to a standing team.
            get
            {
                if (MainTeam.CanRelieveGuard)
                    return nextIndex;
                else
                {
                    return -1;
                }
            }
        }
        public int NextIndex
        {
            get
            {
                // With no stored pick, or when the main team cannot be relieved, returns the first
                // standing team. That can be the main team itself, or -1 if all teams are
                // defeated.
                if (nextIndex < 0 || !MainTeam.CanRelieveGuard)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        if (!this[i].IsDefeated)
                            return i;
                    }
                    return -1;
                }
                else
                    return nextIndex;
            }
        }

        public BattleType Type
        {
            get { return _type; }
        }
        #endregion
        #region Team
        public BattleTeam MainTeam
        {
            get { return this[MainIndex]; }
        }

        public void ResetTeamIndex()
        {
            nextIndex = -1;
        }

        public void SetNextTeam(int index)
        {
            // Only the range is checked here; whether the picked team still stands is checked
            // later by NextTeam.
            if (index < 0 || index >= Count)
                return;

            nextIndex = index;
        }

        public void NextTeam()
        {
            // Does nothing while the main team stands, so calling it after every hit is harmless.
            if (MainTeam.IsDefeated)
            {
                int oldIndex = MainIndex;
                // A chosen next team is used only while it still stands. Otherwise the choice is
                // dropped and the first standing team is taken.
                if (nextIndex >= 0 && !this[nextIndex].IsDefeated)
                {
                    // The pick is cleared before use, so it works once. No action is logged on
                    // this path.
                    int target = nextIndex;
                    nextIndex = -1;
                    if (!this[target].IsDefeated)
                    {
                        MainIndex = target;
                    }
                }
                else
                {
                    nextIndex = -1;
                    // 自动寻找下个存活的队伍
                    for (int i = 0; i < Count; i++)
                    {
                        if (!this[i].IsDefeated)
                        {
                            MainIndex = i;
                            break;
                        }
                    }
                    // The switch is logged only if the index really moved and the battle is past
                    // round 0. It is logged as a non-hit action carrying the new hero's name in
                    // Forcing.
                    if (MainIndex != oldIndex)
                    {
                        if (_field.RoundNumber > 0)
                        {
                            AttackAction action = new AttackAction();
                            action.ActiveIndex = MainIndex;
                            action.Hit = false;
                            action.Type = Type;
                            action.Forcing = MainTeam.Hero.ShowName;
                            _field.LogAction(action);
                        }
                    }
                }
            }
        }
        #endregion

        BattleTeam mainClone;
        public void PrepareAttack()
        {
            // Attack reads this snapshot as the attacker, so PrepareAttack must run before Attack.
            // A snapshot taken before a team switch makes Attack's index and general checks fail.
            mainClone = (BattleTeam)this.MainTeam.Clone();
        }

        #region 施放兵书
        /// <summary>
        /// 得到一次使用计策所增加的兵力值
        /// </summary>
        /// <param name="randBaseNum"></param>
        /// <returns></returns>
        public int GetUseMagicAdd(int randBaseNum)
        {
            // Next(1, randBaseNum) excludes the upper bound: 5 yields 1 to 4, 1 yields 1, and
            // below 1 throws. A new Random is made on each call.
            Random rdm = new Random();
            int num = rdm.Next(1, randBaseNum);
            return num;
        }

        /// <summary>
        /// Casts the main team's current magic at array's main team and fills r and the fight log.
        /// Whenever a check fails it returns r with MagicId still 0, and UseMagic tests MagicId to
        /// learn whether a cast happened.
        /// </summary>
        CastResult UglySpellEffect(BattleArray array, CastResult r)
        {
            if (this.MainTeam.CurrentMagic == null)
            {
                MainTeam.TabooMagic = false;
                FengShenServer.SvLogger.Debug("Clean Magic :MainTeam.TabooMagic = false");
                return r;
            }

            // Only consume type 1 spells are handled; any other type returns with no effect.
            if (this.MainTeam.CurrentMagic.GetTrumpUseConsumeType() != 1)
                return r;
            else
            {
                FengShenServer.GoodsTrumpInfo trump = this.MainTeam.CurrentMagic.GetTrumpInfo();
                int consumeVal = MainTeam.CurrentMagic.GetTrumpUseConsumeVal(_info.City);
                //军师消耗减50%
                if (MainTeam.hero.TransformWorkTimes == 2 && MainTeam.hero.ProfessionType == 2)
                    consumeVal -= consumeVal / 2;
                // consumeVal -= consumeVal / 2 rounds the cost up, so 15 becomes 8. Too little
                // mana ends the cast with nothing spent.
                if (MainTeam.HeroMana < consumeVal)
                    return r;
                else
                {
                    // A spell with neither target code at 0 or above returns before any mana is
                    // spent.
                    if (trump.ActObject1 >= 0 || trump.ActObject2 >= 0)
                        r.MagicId = this.MainTeam.CurrentMagic.GoodsID;
                    else
                        return r;
                    // 记录使用计策一方的数据
                    MainTeam.HeroMana -= consumeVal;
                    // Writes into the AttackAction that UseMagic set as the current fight log.
                    AttackAction action = FightContext.Current.FightLog;
                    action.ActiveIndex = this.MainIndex;
                    action.Type = this.Type;
                    action.Hit = false;
                    action.ActiveHero = this.MainTeam.Hero.ShowName;
                    action.AttNameID = this.MainTeam.Hero.Name;
                    action.Active = this.MainTeam.Hero.ShowName;
                    action.PassiveIndex = array.MainIndex;
                    action.PassNameID = array.MainTeam.Hero.Name;
                    action.PassiveHero = array.MainTeam.Hero.ShowName;
                    action.Passive = array.MainTeam.Army.Name;
                    action.LoseMana = consumeVal;
                    action.RemainMana = this.MainTeam.HeroMana;
                    action.DamageType = DamageType.Hero;

                    EffectLog e = new EffectLog();
                    e.Id = this.MainTeam.CurrentMagic.GoodsID;
                    e.Type = EffectType.Magic;
                    e.Data = 0;
                    action.EffectList.Add(e);


                    r.UsedMana = consumeVal;
                    r.RemainMana = this.MainTeam.HeroMana;

                    int armyP = MainTeam.ArmyAmount;
                    int hisArmyP = array.MainTeam.ArmyAmount;
                    // If the library maps the trump id to a BattleEffect, the spell goes through
                    // Fighter.TakeEffect instead of TotalMagicDeal, and a ParameterEffect first
                    // gets EffectParamBaseNum1 added to its Parameter.
                    EffectLogic logic = EffectLibrary.GetEffect(trump.TrumpID);
                    if (logic != null && logic is BattleEffect)
                    {
                        if (logic is ParameterEffect)
                            (logic as ParameterEffect).Parameter += trump.EffectParamBaseNum1;
                        Fighter.TakeEffect(MainTeam.Fighter, array.MainTeam.Fighter, (BattleEffect)logic);
                    }
                    else
                    {
                        // Taboo or stopAttack on the caster's team cancels the direct effects. The
                        // mana is already spent, and taboo is cleared for the next cast.
                        if (!MainTeam.TabooMagic && !MainTeam.stopAttack)
                        {
                            //计算计策伤害
                            TotalMagicDeal(array, trump, r);
                        }
                        else
                        {
                            // 施放出来的技能被三味真火等降为"被封" （同使用攻击类兵书一样是没有任何结果的, 目前游戏表现为：玩家使用兵书后，没有播放兵书效果动画）
                            MainTeam.TabooMagic = false;
                        }
                    }
                    action.Defeat = array.MainTeam.IsDefeated;
                    action.Damage = 0;
                    action.Lose = 0;
                    action.Amount = (int)array.MainTeam.ArmyAmount;
                    // e.Data ends as the enemy's loss if the enemy changed, otherwise the caster's
                    // own loss. Caster 500 to 480 and enemy 300 to 250 gives Data 50 and Lose 50.
                    if (armyP != MainTeam.ArmyAmount)
                    {
                        e.Data = (armyP - MainTeam.ArmyAmount);
                    }
                    if (hisArmyP != array.MainTeam.ArmyAmount)
                    {
                        e.Data = (hisArmyP - array.MainTeam.ArmyAmount);
                        action.Lose = e.Data;
                    }
                    _field.LogAction(action);
                    // Troops the enemy lost to the spell are added to the caster's kill tally
                    // under the enemy's soldier id, creating the entry at 0 first.
                    if (hisArmyP > array.MainTeam.ArmyAmount)
                    {
                        if (!this.MainTeam._info.KillList.ContainsKey(array.MainTeam.Army.SoldierID))
                        {
                            this.MainTeam._info.KillList.Add(array.MainTeam.Army.SoldierID, 0);
                        }
                        MainTeam._info.KillList[array.MainTeam.Army.SoldierID] = (int)MainTeam._info.KillList[array.MainTeam.Army.SoldierID] + (hisArmyP - array.MainTeam.ArmyAmount);
                    }
                    return r;
                }
            }
        }
        /// <summary>
        /// 使用计策，使用之前的最新数据与使用之后的数据通过返回值返回
        /// </summary>
        /// <param name="opponent">对手</param>
        /// <returns></returns>
        public CastResult UseMagic(BattleArray opponent)
        {
            //记录主力对手被释放兵书之前的数据
            CastResult r = new CastResult();
            r.MagicId = 0;
            r.UsedMana = 0;
            r.RemainMana = MainTeam.HeroMana;
            // Hurter, Sufferer and a fresh FightLog are set before casting, because
            // UglySpellEffect and TakeEffect write into FightContext.Current.FightLog.
            FightContext.Current.Hurter = MainTeam.Fighter;
            FightContext.Current.Sufferer = opponent.MainTeam.Fighter;
            FightContext.Current.Situation = r;
            FightContext.Current.FightLog = new AttackAction();
            // Every effect must allow casting. Cast is set to true only here and cleared by
            // NewRound, so when no cast has happened this round the selected magic index goes back
            // to 0.
            if (CheckAllEffect(e => e.IsCastable))
            {
                r = UglySpellEffect(opponent, r);
                if (r.MagicId != 0)
                    MainTeam.Cast = true;
                if (!MainTeam.Cast && MainTeam.CurrentMagicIndex != 0)
                    MainTeam.CurrentMagicIndex = 0;
            }

            //reset situation
            FightContext.Current.Situation = r;

            return r;
        }

        #endregion

        public AttackResult Attack(BattleArray opponent)
        {
            AttackResult result = new AttackResult();
            result.Attacked = false;
            // If nothing runs, the caller gets Attacked false and the enemy's current troop count.
            result.RemainAmount = opponent.MainTeam.ArmyAmount;

            FightContext.Current.Hurter = MainTeam.Fighter;
            FightContext.Current.Sufferer = opponent.MainTeam.Fighter;
            FightContext.Current.Situation = result;
            FightContext.Current.FightLog = new AttackAction();

            // Ends the forcing window once the live main team is the one snapshotted by
            // PrepareAttack.
            if (MainTeam.Index == mainClone.Index && newforcing)
            {
                newforcing = false;
            }

            // 系统判定当前游戏人组队是否处于战斗待命状态
            if (IsActive)
            {
                //Skill test section begin
                // 系统判定当前游戏人阵营阵法是否影响普通进攻（如受冷血天机作用时则不影响进攻)
                if (CheckAllEffect(e => e.IsAttackable))
                {
                    int oldNum = opponent.MainTeam.ArmyAmount;
                    // Rebound is armed from the enemy hero's skill 203. It fires on the attacker's
                    // own team after the hit.
                    int cussFaculty = opponent.MainTeam.Hero.AddRateSkill(203);            //被攻击者莽撞技能   
                    if (cussFaculty > 0)
                    {
                        Random _rdm = FengShenServer.FengShenNetwork.Instance._rdm;	//开始莽撞技能
                        // Next(0, 101) returns 0 to 100, so values 0 to 10 fire: 11 of 101
                        // outcomes. cussPopulace is the skill value over ten, so 250 gives 25.
                        if (_rdm.Next(0, 101) < 11)	//10%机率发动莽撞技能
                        {
                            {
                                MainTeam.reboundCuss = true;
                                MainTeam.cussPopulace = cussFaculty / 10;
                            }
                        }
                    }
                    // The enemy is hit by the snapshot, not the live team, so changes to MainTeam
                    // made after PrepareAttack play no part in this hit.
                    result = opponent.MainTeam.Attacked(mainClone);
                    // Rebound needs four things: reboundCuss set (spell case 8 can also set it), a
                    // living attacker, a general matching the snapshot, and an actual drop in the
                    // enemy's Num.
                    if (MainTeam.reboundCuss && !MainTeam.IsDefeated && MainTeam._info.General.Name == mainClone._info.General.Name
                        && oldNum > opponent.MainTeam._info.Num)		//被攻击方 实际兵力数发生了变化 因为攻击方攻击时候存在拷贝 确保兵力数发生了变化	
                    {
                        //开始莽撞技能实施逻辑
                        ReboundLog rebound = new ReboundLog();		//目前主要用于返回 被莽撞所杀骑兵数量
                        rebound.Type = MainTeam.Type;
                        rebound.ActiveIndex = opponent.MainTeam.Index;
                        rebound.ActiveHero = opponent.MainTeam.hero.ShowName;
                        rebound.PassiveIndex = MainTeam.Index;
                        rebound.PassiveHero = MainTeam.hero.ShowName;
                        rebound.SoldierID = opponent.MainTeam._info.General.LeadSoldier.SoldierID;
                        int soldierId = rebound.SoldierID;
                        FengShenServer.SoldierInfo sInfo = FengShenServer.SoldierInfoManager.Instance.GetItem(soldierId);
                        // Converts the enemy's loss into health and back into the attacker's
                        // soldiers. 40 lost at Life 30 gives 1200; 25 percent of that is 300; at
                        // the attacker's Life 50 that is 6 killed.
                        int diffNum = sInfo.Life * (oldNum - opponent.MainTeam._info.Num);           //攻击之前的数量-攻击之后的数量
                        diffNum = diffNum > 0 ? diffNum : 0;
                        diffNum = diffNum * MainTeam.cussPopulace / 100;
                        rebound.SoldierID = MainTeam._info.General.LeadSoldier.SoldierID;
                        soldierId = rebound.SoldierID;
                        sInfo = FengShenServer.SoldierInfoManager.Instance.GetItem(soldierId);
                        diffNum /= sInfo.Life;
                        // A kill larger than the attacker's amount is cut to the amount minus one;
                        // a kill exactly equal to the amount is not cut.
                        diffNum = diffNum > MainTeam.ArmyAmount ? MainTeam.ArmyAmount - 1 : diffNum;
                        MainTeam.ArmyAmount -= diffNum;
                        rebound.KillNum = diffNum;
                        MainTeam._info.Num = Math.Max(MainTeam.ArmyAmount, 0);
                        // LossNum is recomputed from the general's lead soldier count so that it
                        // includes the rebound loss.
                        MainTeam._info.LossNum = MainTeam._info.General.LeadSoldierNum - MainTeam._info.Num;
                        MainTeam.reboundCuss = false;

                        //重新更新 ORRING log;
                        cussNum = (diffNum < MainTeam.ArmyAmount) ? diffNum : MainTeam.ArmyAmount;
                        remainAmount = MainTeam.ArmyAmount;

                        SvLogger.Debug("rebound.KillNum = {0}, opponent.MainTeam._info.Num = {1}, Num = {2}", rebound.KillNum, opponent.MainTeam._info.Num, oldNum);
                        _field.LogRebound(rebound);
                    }
                    MainTeam.stopAttack = false;

                    //Skill test section end
                    String passiveActiveName = opponent.MainTeam.hero.ShowName;
                    String mainActiveName = MainTeam.Hero.ShowName;
                    // The enemy's troop-return skill runs unless a spell flagged it with
                    // Passive_Skills, and only for a non-NPC, still-standing team whose hero has
                    // TransformWorkTimes 2.
                    if (!opponent.Passive_Skills)
                    {
                        if (!opponent.IsNPC)
                        {
                            //被攻击着
                            if (opponent.MainTeam.hero.TransformWorkTimes == 2 && !opponent.MainTeam.IsDefeated)
                            {
                                //军师 回兵 技能在发动时也会检测状态是否是 "免疫"、“ 遗忘 ”，如果光环处于免疫／遗忘状态，则即使技能触发也不能回兵
                                opponent.MainTeam.ArmyAmount += (int)(opponent.MainTeam.hero.AddRateSkill(101 + 7) * (double)opponent.MainTeam.ArmyAmount / 1000);
                                // Skill 108 adds a per-mille share: value 50 on 2000 troops adds
                                // 100. RemainAmount is updated so the caller sees the regained
                                // troops.
                                result.RemainAmount = opponent.MainTeam.ArmyAmount;
                                opponent.Passive_Skills = false;
                            }
                        }
                    }

                    //主动攻击
                    double actAddBlood = opponent.MainTeam.Hero.AddRateSkill(204);

                    // Skill 204 on the enemy hero takes a per-mille share of the attacker's troops
                    // while the enemy stands and is not an NPC side: value 30 on 1000 troops
                    // removes 30.
                    if (!opponent.MainTeam.IsDefeated && !opponent.IsNPC)
                    {
                        MainTeam.ArmyAmount -= (int)((actAddBlood * (double)MainTeam.ArmyAmount) / 1000);
                    }
                    // The enemy moves on to its next team unless it is an NPC side in
                    // BuZhouMountain.
                    if (!opponent._info.IsInBuZhouMountainManager || !opponent.IsNPC)
                    {
                        opponent.NextTeam();
                    }

                    if (!opponent.IsNPC)
                        opponent.Passive_Skills = false;
                }
                else
                {
                    // When an effect blocks attacking, the enemy's skills still run, pending
                    // rebound and stop flags are dropped, and a non-hit action with zero damage is
                    // logged.
                    if (!opponent.Passive_Skills)
                    {
                        if (!opponent.IsNPC)
                        {
                            //被攻击着
                            if (opponent.MainTeam.hero.TransformWorkTimes == 2 && !opponent.MainTeam.IsDefeated)
                            {
                                //军师 回兵 技能在发动时也会检测状态是否是 "免疫"、“ 遗忘 ”，如果光环处于免疫／遗忘状态，则即使技能触发也不能回兵
                                opponent.MainTeam.ArmyAmount += (int)(opponent.MainTeam.hero.AddRateSkill(101 + 7) * (double)opponent.MainTeam.ArmyAmount / 1000);
                                result.RemainAmount = opponent.MainTeam.ArmyAmount;
                                opponent.Passive_Skills = false;
                            }
                        }
                    }

                    //主动攻击
                    double actAddBlood = opponent.MainTeam.Hero.AddRateSkill(204);

                    if (!opponent.MainTeam.IsDefeated && !opponent.IsNPC)
                    {
                        MainTeam.ArmyAmount -= (int)((actAddBlood * (double)MainTeam.ArmyAmount) / 1000);
                    }
                    if (!opponent.IsNPC)
                        opponent.Passive_Skills = false;
                    if (MainTeam.reboundCuss)
                    {
                        MainTeam.reboundCuss = false;
                    }
                    if (MainTeam.stopAttack)
                    {
                        MainTeam.stopAttack = false;
                    }


                    AttackAction action = FightContext.Current.FightLog;
                    //记录阵形
                    action.Hit = false;
                    action.Type = MainTeam.Type;
                    //记录自身
                    action.ActiveIndex = MainTeam.Index;
                    action.ActiveHero = MainTeam.Hero.ShowName;
                    action.Active = MainTeam.Hero.ShowName;
                    action.RemainMana = MainTeam.HeroMana;
                    action.LoseMana = 0;
                    action.AttNameID = MainTeam.Hero.Name;
                    action.PassNameID = opponent.MainTeam.Hero.Name;
                    //记录敌人
                    action.PassiveIndex = opponent.MainTeam.Index;
                    action.PassiveHero = opponent.MainTeam.Hero.ShowName;
                    action.Passive = opponent.MainTeam.Army.Name;
                    action.RemainHealth = opponent.MainTeam.HeroHealth;
                    action.LoseHealth = 0;

                    action.DamageType = DamageType.Soldier;
                    action.Damage = 0;
                    action.Lose = 0;
                    action.Amount = (int)opponent.MainTeam.ArmyAmount;

                    action.Defeat = opponent.MainTeam.IsDefeated;

                    // Each of the attacker fighter's effects is logged once as a Skill entry; ids
                    // already in the list are skipped.
                    BattleEffect[] effects = MainTeam.Fighter.EffectOperator.GetEffects();
                    foreach (BattleEffect e in effects)
                    {
                        if (!action.EffectList.Exists(elog => elog.Id == e.Id))
                        {
                            EffectLog el = new EffectLog();
                            el.Id = e.Id;
                            el.Data = 0;
                            el.Type = EffectType.Skill;
                            action.EffectList.Add(el);
                        }
                    }

                    _field.LogAction(action);
                }

            }
            else active = true;
            return result;
        }
        public bool IsDestroy
        {
            get
            {
                // True when every team is defeated; an empty list would also count as destroyed.
                return _array.TrueForAll(team => team.IsDefeated);
            }
        }
        #region Action
        public void NewRound(BattleArray opponent)
        {
            // Per-round flags reset even when the main team is defeated, but the effects below run
            // only for a standing team.
            ready = false;
            duel = false;
            if (!MainTeam.IsDefeated)
            {
                // OnForcing fires only inside the forcing window, so a repeated round does not
                // apply it twice.
                if (newforcing)
                {
                    //临时判断检测索引,解决2个陈宫计算两次
                    MainTeam.Fighter.OnForcing(opponent.MainTeam.Fighter);
                }

                // 执行队伍存儲起來的效果
                MainTeam.Fighter.OnNewRound(opponent.MainTeam.Fighter);

                // Clearing Cast here is what lets UseMagic reset the magic index on a round
                // without a cast.
                MainTeam.Cast = false;
            }
        }
        public void Disable()
        {
            active = false;
        }
        public void Ready()
        {
            ready = true;
        }
        public void Control()
        {
            control = true;
        }
        public void LoseControl()
        {
            control = false;
        }
        public void Duel()
        {
            duel = true;
        }
        public void NewForcing()
        {
            newforcing = true;
        }
        #endregion

        #region Magic
        public static bool operator >(BattleArray o1, BattleArray o2)
        {
            // Sides are ordered by their main team's Precedence. >= and <= are negations, so two
            // equal sides are both >= and <= each other, while > and < are false.
            return o1.MainTeam.Precedence > o2.MainTeam.Precedence;
        }
        public static bool operator <(BattleArray o1, BattleArray o2)
        {
            return o1.MainTeam.Precedence < o2.MainTeam.Precedence;
        }
        public static bool operator >=(BattleArray o1, BattleArray o2)
        {
            return !(o1 < o2);
        }
        public static bool operator <=(BattleArray o1, BattleArray o2)
        {
            return !(o1 > o2);
        }
        private const int MagicType = 1;

        void TotalMagicDeal(BattleArray array, FengShenServer.GoodsTrumpInfo e, CastResult r)
        {
            // The base grows in steps with the general's Interior: above 5000 gives 8, above 100
            // gives 2, and 100 or less stays 1; 1500 gives 5.
            int addMagicMaxBase = 1;  //使用计策后增加的兵力
            int Intelligence = MainTeam._info.General.Interior;
            if (Intelligence > 5000)
                addMagicMaxBase = 8;
            else if (Intelligence > 4000)
                addMagicMaxBase = 7;
            else if (Intelligence > 2000)
                addMagicMaxBase = 6;
            else if (Intelligence > 1000)
                addMagicMaxBase = 5;
            else if (Intelligence > 500)
                addMagicMaxBase = 4;
            else if (Intelligence > 200)
                addMagicMaxBase = 3;
            else if (Intelligence > 100)
                addMagicMaxBase = 2;
            //count in skill
            if (MainTeam.Hero.Name.Substring(0, 1) == "_")
            {
                // Only a hero name starting with an underscore adds skill 205. The value is
                // truncated and then divided by ten, so 35 adds 3.
                addMagicMaxBase += (int)(MainTeam.Hero.AddRateSkill(205)) / 10;
            }
            if (e.ActObject1 >= 0)
            {//对方或者自己
                // Codes below 50 target the caster's main team; codes of 50 and up target the
                // enemy's, using the code modulo 50. For example, 52 changes the enemy's army
                // amount.
                r.Effect1 = e.ActObject1 % 50;
                // A negative base parameter flips the base's sign. The second target takes its
                // sign from its own base parameter only.
                if (e.EffectParamBaseNum1 < 0) addMagicMaxBase = -addMagicMaxBase;
                if (e.ActObject1 < 50) //计策加在自己身上
                {
                    // Codes with an empty case do nothing to the caster; they take effect only on
                    // the enemy side.
                    switch (e.ActObject1)
                    {
                        case 0:
                            MainTeam.PhysicalDamage = MainTeam.CurrentMagic.GetTrumpUseEffectParamVal1(MainTeam.PhysicalDamage,
                                                            addMagicMaxBase);
                            break;
                        case 1:
                            MainTeam.PhysicalArmor = MainTeam.CurrentMagic.GetTrumpUseEffectParamVal1(MainTeam.PhysicalArmor,
                                                            addMagicMaxBase);
                            break;
                        case 2:
                            MainTeam.ArmyAmount += (int)MainTeam.CurrentMagic.GetTrumpUseEffectParamVal1(MainTeam.ArmyAmount,
                                                            addMagicMaxBase);
                            break;
                        case 3:
                            break;
                        case 4:
                            break;
                        case 5:
                            break;
                        case 6:
                            MainTeam.stopAttack = true;
                            break;
                        case 7:
                            MainTeam.ClearEnergy();
                            break;
                        case 8:
                            break;
                        case 9:
                            MainTeam.ChangeHP(e.EffectParamBaseNum1);
                            break;
                    }
                    r.Target1 = 1;
                }
                else //计策加在地方身上
                {
                    switch (e.ActObject1 % 50)
                    {
                        case 0:
                            array.MainTeam.PhysicalDamage = MainTeam.CurrentMagic.GetTrumpUseEffectParamVal1(array.MainTeam.PhysicalDamage,
                                                            addMagicMaxBase);
                            break;
                        case 1:
                            var v_ph = array.MainTeam.PhysicalArmor;
                            // Trump 189 against a camp 4 enemy feeds the formula 60 percent of the
                            // armor, so 200 becomes 120.
                            if (MainTeam.CurrentMagic._trumpInfo != null && MainTeam.CurrentMagic._trumpInfo.TrumpID == 189)
                            {
                                //如果对方是骑兵，则只造成 60%的伤害
                                if (array.MainTeam._info.ExpectLeadSoldier.Camp == 4)//骑兵
                                {
                                    v_ph = v_ph - (array.MainTeam.PhysicalArmor * 40 / 100d);
                                }
                            }

                            array.MainTeam.PhysicalArmor = MainTeam.CurrentMagic.GetTrumpUseEffectParamVal1(v_ph,
                                                            addMagicMaxBase);
                            break;
                        case 2:
                            array.MainTeam.ArmyAmount += (int)MainTeam.CurrentMagic.GetTrumpUseEffectParamVal1(array.MainTeam.ArmyAmount,
                                                            addMagicMaxBase);
                            break;
                        case 3:
                            array.MainTeam.CanRelieveGuard = false;
                            break;
                        case 4:
                            array.MainTeam.TabooMagic = true;
                            break;
                        case 5:
                            array.MainTeam.AttaintEquip(e.EffectParamBaseNum1 + addMagicMaxBase);
                            break;
                        case 6:
                            array.MainTeam.stopAttack = true;
                            break;
                        case 7:
                            array.MainTeam.ClearEnergy();
                            break;
                        case 8:
                            array.MainTeam.reboundCuss = true;
                            array.MainTeam.cussPopulace = e.EffectParamBaseNum1 + addMagicMaxBase;
                            break;
                        case 9:
                            array.MainTeam.ChangeHP(e.EffectParamBaseNum1 + addMagicMaxBase);
                            break;
                        case 10:
                            break;
                        case 11://被施放到队伍身上的时候被动技能才有效
                            array.Passive_Skills = true;
                            break;
                    }
                    r.Target1 = 2;
                }
                // Value1 reports the signed base: base parameter -10 with base 5 is flipped to -5,
                // giving -15.
                r.Value1 = e.EffectParamBaseNum1 + addMagicMaxBase;
            }

            if (e.ActObject2 >= 0)
            {//本身释放兵书之前的状态
                // The second sign ignores the first flip: Math.Abs restores the base before base
                // parameter 2's sign is applied.
                addMagicMaxBase = e.EffectParamBaseNum2 < 0 ? -Math.Abs(addMagicMaxBase) : Math.Abs(addMagicMaxBase);
                if (e.ActObject2 < 50)
                { //计策加在自己身上
                    switch (e.ActObject2)
                    {
                        case 0:
                            // When both targets share a code, the second pass skips that stat. The
                            // exception is caster damage code 0, which still applies when the
                            // enemy's population is at least twice the caster's, for example 600
                            // against 300.
                            if (e.ActObject2 != e.ActObject1)
                            {
                                MainTeam.PhysicalDamage = MainTeam.CurrentMagic.GetTrumpUseEffectParamVal2(MainTeam.PhysicalDamage,
                                                                addMagicMaxBase);
                            }
                            else
                            {
                                int persent = array.MainTeam.army.Population;
                                int mypersent = MainTeam.army.Population;
                                if (persent >= (mypersent * 2))
                                {
                                    MainTeam.PhysicalDamage = MainTeam.CurrentMagic.GetTrumpUseEffectParamVal2(MainTeam.PhysicalDamage,
                                                            addMagicMaxBase);
                                }
                            }
                            break;
                        case 1:
                            if (e.ActObject2 != e.ActObject1)
                            {
                                MainTeam.PhysicalArmor = MainTeam.CurrentMagic.GetTrumpUseEffectParamVal2(MainTeam.PhysicalArmor,
                                                                addMagicMaxBase);
                            }
                            else
                            {
                            }
                            break;
                        case 2:
                            if (e.ActObject2 != e.ActObject1)
                            {
                                MainTeam.ArmyAmount += (int)MainTeam.CurrentMagic.GetTrumpUseEffectParamVal2(MainTeam.ArmyAmount,
                                                                addMagicMaxBase);
                            }
                            else
                            {
                            }
                            break;
                        case 3:
                            break;
                        case 4:
                            break;
                        case 5:
                            break;
                        case 6:
                            MainTeam.stopAttack = true;
                            break;
                        case 7:
                            MainTeam.ClearEnergy();
                            break;
                        case 8:
                            break;
                        case 9:
                            MainTeam.ChangeHP(e.EffectParamBaseNum2 + addMagicMaxBase);
                            break;
                    }
                    r.Target2 = 1;
                }
                else //计策加在地方身上
                {
                    // Enemy codes compare ActObject2 with ActObject1 in full, so 50 and 50 match.
                    // There is no case 11 here, so Passive_Skills is set only through the first
                    // target.
                    switch (e.ActObject2 % 50)
                    {
                        case 0:
                            if (e.ActObject2 != e.ActObject1)
                            {
                                array.MainTeam.PhysicalDamage = MainTeam.CurrentMagic.GetTrumpUseEffectParamVal2(array.MainTeam.PhysicalDamage,
                                                                addMagicMaxBase);
                            }
                            else
                            {
                            }
                            break;
                        case 1:
                            if (e.ActObject2 != e.ActObject1)
                            {
                                array.MainTeam.PhysicalArmor = MainTeam.CurrentMagic.GetTrumpUseEffectParamVal2(array.MainTeam.PhysicalArmor,
                                                                addMagicMaxBase);
                            }
                            else
                            {
                            }
                            break;
                        case 2:
                            if (e.ActObject2 != e.ActObject1)
                            {
                                array.MainTeam.ArmyAmount += (int)MainTeam.CurrentMagic.GetTrumpUseEffectParamVal2(array.MainTeam.ArmyAmount,
                                                                addMagicMaxBase);
                            }
                            else
                            {
                            }
                            break;
                        case 3:
                            array.MainTeam.CanRelieveGuard = false;
                            break;
                        case 4:
                            array.MainTeam.TabooMagic = true;
                            break;
                        case 5:
                            array.MainTeam.AttaintEquip(e.EffectParamBaseNum2 + addMagicMaxBase);
                            break;
                        case 6:
                            array.MainTeam.stopAttack = true;
                            break;
                        case 7:
                            array.MainTeam.ClearEnergy();
                            break;
                        case 8:
                            array.MainTeam.reboundCuss = true;
                            array.MainTeam.cussPopulace = e.EffectParamBaseNum2 + addMagicMaxBase;
                            break;
                        case 9:
                            array.MainTeam.ChangeHP(e.EffectParamBaseNum2 + addMagicMaxBase);
                            break;
                    }
                    r.Target2 = 2;
                }
                // Like Value1, reports base parameter 2 plus the signed base.
                r.Value2 = e.EffectParamBaseNum2 + addMagicMaxBase;
            }
        }
        #endregion
    }

    /// <summary>
    /// Round-class effect 0. Its Dispel zeroes the fighter's attack power, armor, spell power and
    /// resistance and returns true, and ClearAllEffects removes an effect whose Dispel returns true
    /// once its duration reaches zero.
    /// </summary>
    [EffectLogic(0)]
    [EffectClass(EffectClass.Round)]
    public class Cleanup : InstantEffect
    {
        public override BattleEffectType Type
        {
            get { return BattleEffectType.Self; }
        }

        public override bool Dispel(Fighter f)
        {
            f.AttackPower = 0;
            f.Armor = 0;
            f.SpellPower = 0;
            f.Resistance = 0;
            return true;
        }
    }

    /// <summary>
    /// 击破堡垒, 当自己是防御方时候 降低对方的防御方**自身要素**装甲
    /// </summary>
    [EffectClass(EffectClass.Round)]
    [EffectLogic(207)]
    public class Penetration : ParameterEffect
    {
        /// <summary>
        /// Last reduction applied, stored as a negative number; Dispel sets it back to 0.
        /// </summary>
        private int armor = 0;
        public override BattleEffectType Type
        {
            get { return BattleEffectType.Opponent; }
        }

        /// <summary>
        /// Applies only in a city battle and only to a defender with positive FortressArmor. If
        /// Percentage is 0.35 and the armor is 200, armor becomes -70 and replaces FortressArmor; a
        /// result of 0 makes the effect not taken.
        /// </summary>
        public override bool Taken(Fighter f)
        {
            if (FightContext.Current.IsCityBattle)			//城战判定
            {
                if (f.Attributes.Type == BattleType.Defend
                    && f.Attributes.FortressArmor > 0)
                {
                    armor = -(int)Math.Round(f.Attributes.FortressArmor *
                        Percentage, MidpointRounding.AwayFromZero);
                    if (armor != 0)
                    {
                        f.Attributes.FortressArmor = armor;
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool Dispel(Fighter f)
        {
            // Sets the fortress armor to 0 rather than restoring the value it had before Taken.
            f.Attributes.FortressArmor = 0;
            armor = 0;
            return true;
        }
    }
}
