/*
 * Class-level attribute holding a single integer, fixed by its constructor and exposed read-only
 * as Parameter.
 */
using System;

namespace FengShenServer.Game
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ParameterEffectAttribute : Attribute
    {
        private int parameter;
        public int Parameter
        {
            get { return parameter; }
        }

        public ParameterEffectAttribute(int p)
        {
            parameter = p;
        }
    }
}
