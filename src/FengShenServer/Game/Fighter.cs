/*
 * Abstract combatant built over a BattleTeam. Its stat properties read and write the team's fields
 * directly, and its effects live in the team's effect array. CreateFighter picks a subclass by
 * soldier class. Each new round applies Cleanup and Penetration through TakeEffect, which adds
 * gem-suit bonuses to parameter effects and routes each effect to the caster or the target.
 * OnAttack and OnDamage then fire the stored effects of the matching class.
 */
using System;
using System.Collections.Generic;

namespace FengShenServer.Game
{
	public abstract class Fighter : Character, IBattleStatus, IFighterEvent
	{
		#region Interfaces

		public abstract void OnForcing(Fighter opponent);

		public abstract void OnDefeat(Fighter opponent);

		#endregion

		#region Fields

		/// <summary>
		/// This is the key under which the team is kept in the inherited Properties dictionary.
		/// </summary>
		private const string ATTRIBUTES = "Attributes";

		#endregion

		#region Constructors

		protected Fighter(BattleTeam team)
		{
			// Every stat property and EffectOperator go through Attributes, so the team must be
			// stored here before any of them is read.
			Attributes = team;
		}

		#endregion

		#region Statics

		public static Fighter CreateFighter(BattleTeam team)
		{
			// Soldier classes not listed fall through to return null, so callers must check the
			// result.
			switch (team.Army.SoldierClass)
			{
				case EnumSoldierClass.Bow:
					return new Archer(team);
				case EnumSoldierClass.Spear:
					return new Lancer(team);
				case EnumSoldierClass.Sword:
					return new Shielder(team);
				case EnumSoldierClass.Vehicle:
					return new Charioteer(team);

			}

			return null;
		}

		public static void TakeEffect(Fighter self, Fighter opponent, BattleEffect effect)
		{
			// Each gem-suit entry whose EffectID equals the effect's Id adds EffectParam1 to the
			// passed instance's Parameter. For example, two matching entries of 5 and 3 raise it
			// by 8 before the effect is routed.
			if (effect is ParameterEffect)
			{
				// 检查一下宝石效果
				List<FengShenServer.EquipEffectInfo> gemEffectList = self.Attributes.Hero.GetGemSuitEffectList();
				foreach (FengShenServer.EquipEffectInfo info in gemEffectList)
				{
					if (info.EffectID == effect.Id)
					{
						(effect as ParameterEffect).Parameter += info.EffectParam1;
					}
				}
			}
			// A type of None discards the effect. Self stores it in the caster's operator, and
			// Opponent stores it in the target's.
			switch (effect.Type)
			{
				case BattleEffectType.None:
					break;
				case BattleEffectType.Self:
					self.EffectOperator.TakeEffect(effect); break;
				case BattleEffectType.Opponent:
					opponent.EffectOperator.TakeEffect(effect); break;
			}
		}

		#endregion

		#region Properties

		public BattleTeam Attributes
		{
			// The cast uses as, so a missing or foreign value yields null rather than throwing.
			get { return Properties[ATTRIBUTES] as BattleTeam; }
			private set { Properties[ATTRIBUTES] = value; }
		}

		public virtual double AttackPower
		{
			get { return Attributes.PhysicalDamage; }
			set { Attributes.PhysicalDamage = value; }
		}

		public virtual double Armor
		{
			get { return Attributes.PhysicalArmor; }
			set { Attributes.PhysicalArmor = value; }
		}

		public virtual int SpellPower
		{
			get { return Attributes.SpellDamage; }
			set { Attributes.SpellDamage = value; }
		}

		public virtual int Resistance
		{
			get { return Attributes.SpellArmor; }
			set { Attributes.SpellArmor = value; }
		}

		public virtual int Quantity
		{
			get { return Attributes.ArmyAmount; }
			set { Attributes.ArmyAmount = value; }
		}

		public IEffectOperation<BattleEffect> EffectOperator
		{
			get { return Attributes._array; }
		}

		#endregion

		#region IFighterEvent Members

		public virtual void OnNewRound(Fighter opponent)
		{
			// New instances are created on every call, so each round adds fresh Cleanup and
			// Penetration objects.
			Fighter.TakeEffect(this, opponent, new Cleanup());
			Fighter.TakeEffect(this, opponent, new Penetration());
		}

		public virtual void OnAttack(Fighter opponent)
		{
			BattleEffect[] Effects = EffectOperator.GetEffects();
			BattleEffect current;
			
			foreach (BattleEffect be in Effects)
			{
				// Only Attack-class effects fire here; Damage-class effects are handled in
				// OnDamage.
				if (be.Class != EffectClass.Attack)
					continue;

				current = be as BattleEffect;

				// A random effect whose CanTaken is false is skipped on this attack.
				if( current is RandomEffect && ! (current as RandomEffect).CanTaken )
					continue;

				// Occur receives the fighter the effect acts on. A Self-type effect acts on the
				// opponent. An Opponent-type effect acts on this fighter, matching how TakeEffect
				// stores it in the target's list.
				switch (current.Type)
				{
					case BattleEffectType.None: break;
					case BattleEffectType.Self:
						current.Occur(opponent); break;
					case BattleEffectType.Opponent:
						current.Occur(this); break;
				}

			}
		}

		public virtual void OnDamage(Fighter opponent)
		{
			BattleEffect current;
			BattleEffect[] Effects = EffectOperator.GetEffects();
			int changed;
			foreach (BattleEffect be in Effects)
			{
				if (be.Class != EffectClass.Damage)
					continue;

				current = be as BattleEffect;
				changed = 0;
				// The recorded change is Quantity before Occur minus Quantity after; for example,
				// 1000 before and 850 after records 150. None skips recording via continue, while
				// a type not listed records 0.
				switch (current.Type)
				{
					case BattleEffectType.None: continue;
					case BattleEffectType.Self:
						changed = opponent.Quantity;
						current.Occur(opponent);
						changed -= opponent.Quantity;
						break;
					case BattleEffectType.Opponent:
						changed = this.Quantity;
						current.Occur(this);
						changed -= this.Quantity;
						break;
				}

				// The loss is stored under the effect's Id in the current fight context.
				FightContext.Current.SetEffectData(be.Id, changed);
			}
		}

		#endregion

	}

}
