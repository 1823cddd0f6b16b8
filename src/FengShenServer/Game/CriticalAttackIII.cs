/*
 * Binds the CriticalAttackIII logic id, classed as Damage, to CriticalAttack unchanged.
 */
using System.Reflection.Emit;

namespace FengShenServer.Game
{
    [EffectLogic(EffectLogicDefinition.CriticalAttackIII)]
    [EffectClass(EffectClass.Damage)]
    public class CriticalAttackIII : CriticalAttack { }
}
