/*
 * Effect registered under logic id 100 that targets the opponent and always reports itself as not
 * castable.
 */
using System;
using FengShenServer.Game;

namespace FengShenServer.Game
{
	//沉默
	[EffectClass(EffectClass.None)]
	[EffectLogic(100)]
	public class Silence : InstantEffect
	{

		public override BattleEffectType Type
		{
			get
			{
				return BattleEffectType.Opponent;
			}
		}

		public override bool IsCastable
		{
			get
			{
				return false;
			}
		}

	}
}
