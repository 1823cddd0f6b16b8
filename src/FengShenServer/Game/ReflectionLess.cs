/*
 * A Reflection whose ReflectionPercentage is a fixed 0.25; all other behavior comes from
 * Reflection.
 */
namespace FengShenServer.Game
{
    // 传送阵
    [EffectClass(EffectClass.Damage)]
    [EffectLogic(201)]
    public class ReflectionLess : Reflection
    {
        protected override double ReflectionPercentage
        {
            get { return 0.25; } // 25%反弹
        }
    }
}
