/*
 * Effect with logic id 217 that works only on Archer fighters.
 */
namespace FengShenServer.Game
{
	[EffectLogic(217)]
	[EffectClass(EffectClass.None)]
	public class WeaknessI : Weakness
	{
		private double changedAP;

		public override bool Taken(Fighter f)
		{
			if (f is Archer)
			{
				changedAP = -f.AttackPower * Percentage;
				// A zero change, from zero attack power or zero Percentage, is reported as not
				// taken.
				if (changedAP != 0)
				{
					f.AttackPower = changedAP;
					return true;
				}
			}
			
			return false;
		}

		public override bool Dispel(Fighter f)
		{
			f.AttackPower = - changedAP;
			changedAP = 0;
			return true;
		}
	}
}
