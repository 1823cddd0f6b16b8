// Stand-in for the maker's library: console control events and the console title.
// Ctrl+C (SIGINT) and Ctrl+Break (SIGQUIT) arrive through Console.CancelKeyPress, SIGTERM as a shutdown
// event. The handlers run newest first until one returns true; then the process is not killed, so the
// service loop can stop by itself. When no handler returns true the process ends as usual.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ServerUtility
{
    public enum CtrlTypes
    {
        CTRL_C_EVENT = 0,
        CTRL_BREAK_EVENT = 1,
        CTRL_CLOSE_EVENT = 2,
        CTRL_LOGOFF_EVENT = 5,
        CTRL_SHUTDOWN_EVENT = 6
    }

    public delegate bool HandlerRoutine(CtrlTypes ctrlType);

    public static class PInvoker
    {
        private static readonly object _sync = new object();
        private static readonly List<HandlerRoutine> _handlers = new List<HandlerRoutine>();
        private static PosixSignalRegistration _termRegistration = null;

        /// <summary>
        /// Adds (<paramref name="add"/> true) or removes a handler for console control events.
        /// </summary>
        public static void SetConsoleCtrlHandler(HandlerRoutine handler, bool add)
        {
            lock (_sync)
            {
                if (!add)
                {
                    _handlers.Remove(handler);
                    return;
                }
                if (_termRegistration == null)
                {
                    Console.CancelKeyPress += OnCancelKeyPress;
                    _termRegistration = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnTerminate);
                }
                _handlers.Add(handler);
            }
        }

        public static void SetConsoleTitle(string title)
        {
            try
            {
                Console.Title = title;
            }
            catch (Exception e) when (e is IOException || e is PlatformNotSupportedException)
            {
                // No terminal to show a title: the title is only cosmetic.
            }
        }

        private static void OnCancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            e.Cancel = Dispatch(e.SpecialKey == ConsoleSpecialKey.ControlBreak ? CtrlTypes.CTRL_BREAK_EVENT : CtrlTypes.CTRL_C_EVENT);
        }

        private static void OnTerminate(PosixSignalContext context)
        {
            context.Cancel = Dispatch(CtrlTypes.CTRL_SHUTDOWN_EVENT);
        }

        private static bool Dispatch(CtrlTypes ctrlType)
        {
            HandlerRoutine[] handlers;
            lock (_sync)
                handlers = _handlers.ToArray();
            for (int i = handlers.Length - 1; i >= 0; i--)
            {
                if (handlers[i](ctrlType))
                    return true;
            }
            return false;
        }
    }
}
