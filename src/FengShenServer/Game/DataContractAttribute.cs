/*
 * An attribute allowed once on a struct or enum, not inherited, that holds a settable Name string.
 */
using System;

namespace FengShenServer.Game
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
    public class DataContractAttribute : Attribute
    {
        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
