using System;

namespace FengShenServer.Game
{
	/// <summary>
	/// The game mechanisms abstract.
	/// </summary>
	[Serializable]
	public abstract class Gadget : IComparable<Gadget>, IComparable
	{
		/// <summary>
		/// The identifier.
		/// </summary>
		protected int id;

		/// <summary>
		/// The name.
		/// </summary>
		protected string name;

		/// <summary>
		/// The desc.
		/// </summary>
		protected string desc;

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public virtual int Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public virtual string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public virtual string Desc
		{
			get { return desc; }
			set { desc = value; }
		}

		/// <summary>
		/// 比较该装备和另外一件装备的构造顺序(让配装有个顺序，方便写ai)
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public int CompareTo(Gadget other)
		{
			// Ordering is by id only, so two gadgets with the same id compare as equal. A null
			// other throws.
			return this.id.CompareTo(other.id);
		}

		/// <summary>
		/// 比较该装备和另外一件装备的构造顺序(让配装有个顺序，方便写ai)
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			// A non-Gadget argument throws InvalidCastException from the cast.
			return CompareTo((Gadget)obj);
		}

	}
}
