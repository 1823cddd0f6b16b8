/*
 * Caches one delegate per MethodInfo together with a state object, so callers create it once and
 * fetch it by method later.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace FengShenServer.Game
{
    public static class QuickMethodReflection
    {
        #region Internal Definations
        private struct internalStorage
        {
            public Delegate Invoker;
            public object State;
        }
        #endregion

        /// <summary>
        /// Keyed by method alone: the delegate stays bound to the object given the first time,
        /// whatever o later calls pass.
        /// </summary>
        private static Dictionary<MethodInfo, internalStorage> methodTable = new Dictionary<MethodInfo, internalStorage>();

        public static void Add<T>(object o, MethodInfo m, object state)
        {
            internalStorage a;
            // Binds m to o as a delegate of type T; this throws if m's signature does not fit T.
            a.Invoker = Delegate.CreateDelegate(typeof(T), o, m);
            a.State = state;

            methodTable.Add(m, a);
        }

        public static T Invoke<T>(object o, MethodInfo m, ref object state) where T : class
        {
            if (!methodTable.ContainsKey(m))
            {
                // With no state given, the method must already be cached.
                if (state == Missing.Value)
                    throw new ArgumentException("Method Not Found");

                Add<T>(o, m, state);
            }

            internalStorage a = methodTable[m];

            // Hands back the cached state to callers that supplied one; the state they pass is
            // used only when the entry is new.
            if (state != Missing.Value)
                state = a.State;

            // The as cast yields null if the entry was cached under a different delegate type.
            return a.Invoker as T;
        }

        public static T Invoke<T>(object o, MethodInfo m) where T : class
        {
            object state = Missing.Value;
            return Invoke<T>(o, m, ref state);
        }
    }
}
