/*
 * Instant effect whose integer parameter comes from the ParameterEffectAttribute found on the
 * runtime type.
 */
using System;

namespace FengShenServer.Game
{
    /// <summary>
    /// 带有参数的效果
    /// </summary>
    [ParameterEffect(0)]
    public class ParameterEffect : InstantEffect
    {
        private int parameter;
        /// <summary>
        /// Looks the attribute up with inherited attributes included, so a subclass can declare its
        /// own value; the constructor throws InvalidOperationException when none is found.
        /// </summary>
        public ParameterEffect()
        {
            Type type = this.GetType();
            object[] attributes = type.GetCustomAttributes(typeof(ParameterEffectAttribute), true);
            if (attributes != null && attributes.Length > 0)
            {
                parameter = (attributes[0] as ParameterEffectAttribute).Parameter;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        public int Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }

        public double Percentage
        {
            // Treats Parameter as a percentage, so a Parameter of 25 gives 0.25.
            get { return (double)Parameter / (double)100; }
        }
    }
}
