/*
 * Provides a per-type shared instance plus call-timing and argument-logging hooks. The static
 * constructor points the BeforeCallback hook of six protocol SendCallback classes at LogCallback,
 * so their outgoing callbacks produce a debug line. BeforeCall validates the call with
 * InvokingCheck, formats a description and starts a stopwatch, returning both as a state object.
 * AfterCall needs that exact state object: it stops the watch and logs the elapsed milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace FengShenServer.Game
{
    public class Singleton<T>
        where T : new()
    {
        /// <summary>
        /// For a reference type default(T) is null, so new T() is created. For a value type
        /// default(T) is not null and is used as is.
        /// </summary>
        public static readonly T Instance = default(T) == null ? new T(): default(T);

        /// <summary>
        /// Runs once per closed Singleton&lt;T&gt; type, so each distinct T assigns LogCallback
        /// again, replacing whatever each hook held.
        /// </summary>
        static Singleton()
        {
            BattleProtocolServer.BattleCallback.SendCallback.BeforeCallback =
                LogCallback;
            GuildProtocolServer.GuildCallback.SendCallback.BeforeCallback =
                LogCallback;
            MailProtocolServer.MailCallback.SendCallback.BeforeCallback =
                LogCallback;
            MiscProtocolServer.MiscCallback.SendCallback.BeforeCallback =
                LogCallback;
            QuestProtocolServer.QuestCallback.SendCallback.BeforeCallback =
                LogCallback;
            ReportProtocolServer.ReportCallback.SendCallback.BeforeCallback =
                LogCallback;
        }
        public virtual object BeforeCall(
            short sessionID,
            System.Reflection.MethodInfo method,
            params object[] arguments)
        {
            // InvokingCheck.Check sees the session id as the first argument, so two arguments a
            // and b become [sessionID, a, b].
            object[] objects = new object[arguments.Length + 1];
            objects[0] = sessionID;
            arguments.CopyTo(objects, 1);
            if (!InvokingCheck.Check(method, objects))
            {
                // A null state means the check rejected the call.
                return null;
            }

            var varyParameters = new VaryParameters<Stopwatch, string>();
            var watch = new Stopwatch();
            varyParameters.A1 = watch;
            varyParameters.A2 = LogCalling(
                sessionID, 
                method,
                arguments);
            // The stopwatch starts only after LogCalling, so formatting time is not counted in the
            // logged duration.
            watch.Start();
            return varyParameters;
        }
        public virtual void AfterCall(
            short sessionID, 
            object state,
            System.Reflection.MethodInfo method,
            params object[] arguments)
        {
            
            // The cast requires the VaryParameters object produced by BeforeCall.
            var varyParameters = (VaryParameters<Stopwatch, string>)state;
            var watch = varyParameters.A1;
            var callingText = varyParameters.A2;
            watch.Stop();
            SvLogger.Debug("{0} invoking use {1} Milliseconds.", callingText, watch.ElapsedMilliseconds);
            
        }
        private string LogCalling(int session, System.Reflection.MethodInfo m, object[] arguments)
        {
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendFormat("Call {0}(", m.Name);
                System.Reflection.ParameterInfo[] parameters = m.GetParameters();
                foreach (var p in parameters)
                {
                    // Parameters past the end of the supplied arguments are skipped, so a call
                    // with fewer arguments than parameters still formats.
                    if (p.Position >= arguments.Length)
                        break;
                    string txt = arguments[p.Position].ToString();
                    // Each value is cut to its first 30 characters. Every entry keeps a trailing
                    // ", ", which gives output such as "Call Foo(a=1, b=xyz, SessionID=5)".
                    sb.AppendFormat("{0}={1}, ", p.Name, txt.Substring(0, Math.Min(txt.Length, 30)));
                }
                sb.AppendFormat("SessionID={0})", session);
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any exception, such as ToString on a null argument, is logged as fatal, and the
                // description becomes an empty string.
                SvLogger.Fatal(ex, ex.Message, ex.StackTrace);
                return string.Empty;
            }
        }

        private static void LogCallback(
            System.Reflection.MethodBase method,
            params object[] arguments)
        {
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendFormat("Callback {0}(", method.Name);
                System.Reflection.ParameterInfo[] parameters = method.GetParameters();
                for (int i = 0; i < parameters.Length; ++i)
                {
                    // Arguments are looked up by each parameter's position. An array shorter than
                    // the parameter list throws, and the catch below handles it.
                    var argument = arguments[parameters[i].Position];
                    string txt = argument.ToString();
                    sb.AppendFormat("{0}={1}", parameters[i].Name, txt.Substring(0, Math.Min(txt.Length, 30)));
                    // The separator is added only between entries, so unlike LogCalling there is
                    // no trailing comma.
                    if (i + 1 < parameters.Length)
                    {
                        sb.Append(", ");
                    }
                }
                sb.Append(")");
                SvLogger.Debug(sb.ToString());
            }
            catch (Exception ex)
            {
                // On failure, this fatal entry is logged instead of the debug line.
                SvLogger.Fatal(ex, ex.Message, ex.StackTrace);
            }
        }

    }
}
