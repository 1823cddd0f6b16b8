/*
 * Base for effect logic whose identity is fixed per class. The constructor copies Id, Name and
 * Desc from the EffectLogicAttribute on the concrete type into Gadget's protected fields. After
 * that, any attempt to set them through the properties throws. A type without the attribute cannot
 * be constructed. Subclasses implement Taken, Init and Dispel.
 */
using System;
using System.Reflection;

namespace FengShenServer.Game
{
	public abstract class EffectLogic : Gadget, IEffectLogic
	{
		#region Constructors

		public EffectLogic()
		{
			Type type = GetType();
			object[] tmpObjs;

			tmpObjs = type.GetCustomAttributes(typeof(EffectLogicAttribute), true);

			if (tmpObjs != null && tmpObjs.Length > 0)
			{
				this.id = (tmpObjs[0] as EffectLogicAttribute).Id;
				this.name = (tmpObjs[0] as EffectLogicAttribute).Name;
				this.desc = (tmpObjs[0] as EffectLogicAttribute).Desc;
			}
			else
			{
				// Construction fails with InvalidOperationException, so every concrete subclass
				// must carry EffectLogicAttribute, either directly or inherited from a base.
				throw new InvalidOperationException();
			}
		}

		#endregion

		#region Properties

		public override int Id
		{
			get
			{
				return base.Id;
			}
			set
			{
				// Values are written only through the field in the constructor, so Id stays
				// whatever the attribute declared.
				throw new InvalidOperationException();
			}
		}

		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				throw new InvalidOperationException();
			}
		}

		public override string Desc
		{
			get
			{
				return base.Desc;
			}
			set
			{
				throw new InvalidOperationException();
			}
		}

		


		#endregion

		#region Interfaces

		public abstract bool Taken();

		public abstract bool Init();

		public abstract bool Dispel();

		#endregion

	}

	[AttributeUsage(AttributeTargets.Class)]
	public class EffectLogicAttribute : Attribute
	{
		#region Fields

		private int id;
		private string name;
		private string desc;

		#endregion

		#region Constructors

		/// <summary>
		/// Only the id is positional. Name and Desc are optional named arguments and stay null if
		/// the tag omits them.
		/// </summary>
		public EffectLogicAttribute(int id)
		{
			this.id = id;
		}

		#endregion

		#region Properties

		public int Id
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// 描述
		/// </summary>
		public string Desc
		{
			get { return desc; }
			set { desc = value; }
		}


		#endregion
	}
}
