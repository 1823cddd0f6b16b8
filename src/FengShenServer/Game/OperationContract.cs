/*
 * Defines the attribute that marks methods as protocol operations and works out each one's int id,
 * plus the shared context that carries the current session. An id comes from state cached with the
 * method in QuickMethodReflection or, when that is zero, from StableHash of the prefixed method
 * name; MessageDispatcher uses these ids as table keys and also uses StableHash to decode enums.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace FengShenServer.Game
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class OperationContractAttribute : Attribute
    {
        #region private member
        /// <summary>
        /// Picks the RequestID or CallbackID prefix and which MessageDispatcher table the method
        /// goes into.
        /// </summary>
        private bool isCallback;

        private const string Request = "RequestID";
        private const string Response = "CallbackID";

        #endregion

        #region Property

        public bool IsCallback
        {
            get { return isCallback; }
            set { isCallback = value; }
        }

        #endregion

        #region public method

        /// <summary>
        /// Uses the state cached for this method if it is non-zero. Otherwise it uses the 32-bit
        /// .NET Framework string hash of "RequestID_Name" or "CallbackID_Name", the same on every
        /// runtime and process, from which the protocol's ids are made.
        /// </summary>
        public int GetHashCode(object o, System.Reflection.MethodInfo method)
        {
            // Passing a boxed zero rather than Missing.Value lets QuickMethodReflection create and
            // cache the delegate on first sight with zero as its state; the ref then returns
            // whatever state the cache holds.
            object HashCode = 0;
            QuickMethodReflection.Invoke<VaryAction>(o, method, ref HashCode);

            if ((int)HashCode == 0)
            {
                // Example: a method named DuelEnd without IsCallback hashes the string
                // RequestID_DuelEnd.
                HashCode = StableHash(String.Format("{0}_{1}", IsCallback ? Response : Request, method.Name));
            }

            return (int)HashCode;
        }

        /// <summary>
        /// Works through the string four chars at a time: hash1 takes chars i and i+1 packed as low
        /// and high 16 bits, and hash2 takes chars i+2 and i+3, so for a two-char string only hash1
        /// changes. Overflow wraps under unchecked, and &gt;&gt; on a signed int keeps the sign
        /// bit; changing either changes every id.
        /// </summary>
        internal static int StableHash(string s)
        {
            unchecked
            {
                int hash1 = (5381 << 16) + 5381;
                int hash2 = hash1;
                for (int i = 0; i < s.Length; i += 4)
                {
                    hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ (s[i] | (i + 1 < s.Length ? s[i + 1] << 16 : 0));
                    if (i + 2 < s.Length)
                        hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ (s[i + 2] | (i + 3 < s.Length ? s[i + 3] << 16 : 0));
                }
                return hash1 + hash2 * 1566083941;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds one process-wide instance, created lazily under a lock; Dispatch sets Session before
    /// each handler call, so it reflects the most recent dispatch.
    /// </summary>
    public class OperationContext
    {
        #region private member

        private static OperationContext current;

        private int session;

        #endregion

        #region Property

        public static OperationContext Current
        {
            get
            {
                if (null == current)
                {
                    lock (typeof(OperationContext))
                    {
                        // The second null check inside the lock stops two threads that both saw
                        // null from creating two instances.
                        if (null == current)
                        {
                            current = new OperationContext();
                        }
                    }
                }
                return current;
            }
        }

        public int Session
        {
            get
            {
                return session;
            }
            internal set
            {
                session = value;
            }
        }

        #endregion
    }
}
