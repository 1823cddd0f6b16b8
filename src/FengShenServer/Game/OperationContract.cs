using System;
using System.Reflection;
using System.Reflection.Emit;

namespace FengShenServer.Game
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class OperationContractAttribute : Attribute
    {
        #region private member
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
        /// Uses the state cached for this method if it is non-zero. Otherwise it uses the string
        /// hash of "RequestID_Name" or "CallbackID_Name". String.GetHashCode can differ between
        /// runtimes and processes, so both ends must compute it the same way.
        /// </summary>
        public int GetHashCode(object o, System.Reflection.MethodInfo method)
        {
            object HashCode = 0;
            QuickMethodReflection.Invoke<VaryAction>(o, method, ref HashCode);

            if ((int)HashCode == 0)
            {
                HashCode = String.Format("{0}_{1}", IsCallback ? Response : Request, method.Name).GetHashCode();
            }

            return (int)HashCode;
        }

        #endregion
    }

    public class OperationContext
    {
        #region private member

        private static OperationContext current;

        private int session;

        #endregion

        #region Property

        /// <summary>
        /// Lazily created single instance shared by all callers, with double-checked creation under
        /// a lock.
        /// </summary>
        public static OperationContext Current
        {
            get
            {
                if (null == current)
                {
                    lock (typeof(OperationContext))
                    {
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
