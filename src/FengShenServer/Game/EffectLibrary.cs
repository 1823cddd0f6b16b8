/*
 * Maps effect ids to effect classes found by reflection and creates a fresh instance on request.
 * The static constructor runs Init before any member is used, so GetEffect always sees a built
 * table. The double-checked lock in Init keeps a later explicit call from scanning again.
 */
using System;
using System.Collections.Generic;

namespace FengShenServer.Game
{
    public static class EffectLibrary
    {
        private static Dictionary<int, Type> effects;

        static EffectLibrary()
        {
            Init();
        }
        public static void Init()
        {
            if (effects == null)
            {
                lock (typeof(EffectLibrary))
                {
                    if (effects == null)
                    {
                        effects = new Dictionary<int, Type>();
                        // Only types in the assembly that declares EffectLogic are scanned, and
                        // inherited attributes are ignored; two classes with the same attribute Id
                        // make Dictionary.Add throw.
                        Type[] types = System.Reflection.Assembly.GetAssembly(typeof(EffectLogic)).GetTypes();
                        foreach (Type t in types)
                        {
                            if (t.IsDefined(typeof(EffectLogicAttribute), false))
                            {
                                object[] o = t.GetCustomAttributes(typeof(EffectLogicAttribute), false);
                                if (o != null && o.Length > 0)
                                {
                                    EffectLogicAttribute attr = o[0] as EffectLogicAttribute;
                                    effects.Add(attr.Id, t);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static EffectLogic GetEffect(int effectId)
        {
            Type t;
            if (effects.TryGetValue(effectId, out t))
                return (EffectLogic)Activator.CreateInstance(t);
            return null;
        }
    }
}
