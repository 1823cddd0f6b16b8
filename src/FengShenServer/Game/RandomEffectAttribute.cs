/*
 * Variant of ParameterEffectAttribute whose Probability returns the same stored integer as
 * Parameter, under another name.
 */
using System;

namespace FengShenServer.Game
{
    // 随机战法效果，具有一定几率能产生的战法效果
    [AttributeUsage(AttributeTargets.Class)]
    public class RandomEffectAttribute : ParameterEffectAttribute
    {
        public int Probability { get { return Parameter; } }
        public RandomEffectAttribute(int p)
            : base(p)
        {

        }
    }

}
