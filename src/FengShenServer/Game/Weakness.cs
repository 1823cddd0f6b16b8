/*
 * Abstract parameter effect whose Type is fixed to Opponent; subclasses decide what it changes.
 */
using System;
using FengShenServer.Game;

namespace FengShenServer.Game
{
	/// <summary>
	/// 虚弱
	/// </summary>
	public abstract class Weakness : ParameterEffect
	{
		#region 属性
		public override BattleEffectType Type
		{
			get
			{
				return BattleEffectType.Opponent;
			}
		}
		#endregion
	}
}
