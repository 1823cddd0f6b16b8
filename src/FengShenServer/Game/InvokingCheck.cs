/*
 * Throttles repeated calls. Check builds a key from a method name and its arguments, stores the
 * current time under that key in a shared cache, and returns true only if more than one second has
 * passed since the previous call with the same key. A timer started in the static constructor
 * recycles the cache every minute and then re-arms itself. Two small generic classes hold two or
 * three values in public fields.
 */
#pragma warning disable 1591

namespace FengShenServer.Game
{
    using System;
    using System.Linq;
    using System.Text;
    using ServerUtility;
    using System.Reflection;

    public class VaryParameters<T1, T2>
    {
        public T1 A1;
        public T2 A2;
    }

    internal static class InvokingCheck
    {
        /// <summary>
        /// The threshold is in seconds because it is compared with TotalSeconds; a gap of exactly 1
        /// s still counts as too soon.
        /// </summary>
        private const int InvalidAccessDuration = 1;

        static InvokingCheck()
        {
            cache = new LACounter();
            SortedParamTimer.GetInstance().AddTimer(Clear, 1000 * 60);
        }

        private static void Clear(int times, long elapsed, long TimerID, object param)
        {
            cache.Recycle();
            // The timer is registered again on each run; without this line the cache would be
            // recycled only once.
            SortedParamTimer.GetInstance().AddTimer(Clear, 1000 * 60);
        }

        public static bool Check(MethodInfo method, params object[] args)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}(", method.Name);
            // Arguments are joined through their ToString text, so a single argument "1,2" builds
            // the same key as the two arguments 1 and 2.
            for (int i = 0; i < args.Length; i++)
            {
                sb.Append(args[i]);
                if (i + 1 < args.Length)
                {
                    sb.Append(",");
                }
            }
            sb.Append(")");
            string str = sb.ToString();

            DateTime now = DateTime.Now;
            DateTime lastInvoking = cache[str];
            // Every call stores its time, even a rejected one, so calls repeated every 0.5 s with
            // the same arguments keep returning false.
            cache[str] = now;
            if ((now - lastInvoking).TotalSeconds > InvalidAccessDuration) return true;
            return false;
        }

        private static LACounter cache;
    }

    public class VaryParameters<T1, T2, T3>
    {
        public T1 A1;
        public T2 A2;
        public T3 A3;
    }
}
