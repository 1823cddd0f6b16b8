using System;
using System.Collections.Generic;

namespace FengShenServer.Game
{
	[Serializable]
	public abstract class Character : Gadget
	{
		private Dictionary<string, object> properties;

		/// <summary>
		/// 动态属性（用于存储一些额外的数据）
		/// </summary>
		public Dictionary<String, Object> Properties
		{
			get
			{
				return properties;
			}
			set
			{
				properties = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Character"/> class.
		/// </summary>
		protected Character()
			: base()
		{
			// The dictionary is created here so the Fighter constructor can store Attributes in it
			// straight away.
			properties = new Dictionary<String, Object>();
		}

	}
}
