using System;

namespace FengShenServer
{
    /// <summary>
    /// Writes log lines to the console as "time [LEVEL] text". Callers on any thread may log; a
    /// lock keeps each line (and a Fatal line with its exception) together. The format string is
    /// passed through string.Format only when arguments are given, so a plain text that holds
    /// braces is written as it is.
    /// </summary>
    public static class SvLogger
    {
        private static readonly object _lock = new object();

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", format, args, null);
        }

        public static void Debug(string format, params object[] args)
        {
            Write("DEBUG", format, args, null);
        }

        public static void Info(string format, params object[] args)
        {
            Write("INFO", format, args, null);
        }

        public static void Warn(string format, params object[] args)
        {
            Write("WARN", format, args, null);
        }

        public static void Fatal(Exception e, string format, params object[] args)
        {
            Write("FATAL", format, args, e);
        }

        private static void Write(string level, string format, object[] args, Exception e)
        {
            string text = format;
            if (args != null && args.Length > 0)
            {
                // A line whose format does not fit its arguments is written as it is, with them.
                try { text = string.Format(format, args); }
                catch (FormatException) { text = format + " | " + string.Join(", ", args); }
            }
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + text;
            lock (_lock)
            {
                Console.WriteLine(line);
                if (e != null)
                    Console.WriteLine(e.ToString());
            }
        }
    }
}
