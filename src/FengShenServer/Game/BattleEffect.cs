/*
 * Base for battle effects and the attribute that tags their category. Each effect reads its
 * EffectClass from an EffectClassAttribute on its concrete type when it is constructed. Subclasses
 * supply the flags, duration, target type and the fighter-aware Taken, Dispel, Occur and
 * TurnRound. The parameterless Taken and Dispel inherited from EffectLogic just return true here.
 */
using System;

namespace FengShenServer.Game
{
	public abstract class BattleEffect : EffectLogic
	{
		EffectClass _eClass;

		#region Constructors

		public BattleEffect()
		{
			Type type = GetType();
			object[] tmpObjs;

			// The inherit flag lets a subclass without its own tag take its nearest tagged base's
			// class. With no tag anywhere, Class stays None.
			tmpObjs = type.GetCustomAttributes(typeof(EffectClassAttribute), true);

			if (tmpObjs != null && tmpObjs.Length > 0)
			{
				this._eClass = (tmpObjs[0] as EffectClassAttribute).Class;
			}
			else
			{
				this._eClass = EffectClass.None;
			}

		}

		#endregion

		#region Properties

		public abstract bool IsChangeable { get; }

		public abstract bool IsCastable { get; }

		public abstract bool IsAttackable { get; }

		public abstract int Duration { get; }

		public abstract BattleEffectType Type { get; }

		public EffectClass Class { get { return _eClass; } }

		#endregion

		public abstract bool Taken(Fighter f);

		public abstract bool Dispel(Fighter f);

		public abstract bool Occur(Fighter f);

		public abstract bool TurnRound();

		public override bool Taken()
		{
			return true;
		}

		public override bool Dispel()
		{
			return true;
		}
	}

	/// <summary>
	/// AllowMultiple is false, so the constructor's read of the first element is the only tag there
	/// can be.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class EffectClassAttribute : Attribute
	{
		#region Fields

		EffectClass _eClass;

		#endregion

		#region Properties

		public EffectClass Class { get { return _eClass; } }

		#endregion

		#region Constructors

		public EffectClassAttribute(EffectClass eClass)
		{
			_eClass = eClass;
		}

		#endregion
	}

}
