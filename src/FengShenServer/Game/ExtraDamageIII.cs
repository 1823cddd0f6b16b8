/*
 * Binds the ExtraDamageIII logic id, classed as Damage, to ExtraDamage unchanged.
 */
using System.Reflection.Emit;

namespace FengShenServer.Game
{
    [EffectLogic(EffectLogicDefinition.ExtraDamageIII)]
    [EffectClass(EffectClass.Damage)]
    public class ExtraDamageIII : ExtraDamage { }
}
