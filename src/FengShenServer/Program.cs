/*
 * Runs a background thread that, at most every 30 seconds, forces two garbage collections and
 * prints how long they took and how much the working set shrank. Start always calls Stop first, so
 * an instance owns at most one thread. Stop clears the running flag and aborts that thread.
 */
using System;
using VirtualWorld;
using ServerUtility;
using System.Diagnostics;
using FengShenServer.Game;

namespace FengShenServer
{
    public class MemoryCleaner
    {
        private const int PERIOD_IN_MS = 500;
        /// <summary>
        /// Shared by all instances, so thread names run MemoryCleaner#1, MemoryCleaner#2 and so on.
        /// </summary>
        private static int _counter;
        private System.Threading.Thread _thread;
        [System.Runtime.InteropServices.DllImport("psapi.dll", EntryPoint = "EmptyWorkingSet")]
        private static extern int EmptyWorkingSet(IntPtr hwProc);
        private bool _running = false;
        private System.DateTime _lastGcTime = DateTime.Now;

        public MemoryCleaner()
        {
        }

        public void Start()
        {
            Stop();
            _thread = new System.Threading.Thread(new System.Threading.ThreadStart(run));
            _thread.SetApartmentState(System.Threading.ApartmentState.MTA);
            _thread.Name = String.Format("MemoryCleaner#{0}", System.Threading.Interlocked.Increment(ref _counter));
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void Stop()
        {
            _running = false;
            if (_thread != null)
            {
                try { _thread.Abort(); }
                catch { }
                _thread = null;
            }
        }

        private void run()
        {
            _running = true;
            while (_running)
            {
                if (_lastGcTime.AddSeconds(30) < DateTime.Now)
                {
                    int tickCount1 = Environment.TickCount;
                    long mem1 = Process.GetCurrentProcess().WorkingSet64;
                    GC.Collect();
                    System.Threading.Thread.CurrentThread.Join(0);
                    GC.Collect();
                    int tickCount2 = Environment.TickCount;
                    long mem2 = Process.GetCurrentProcess().WorkingSet64;
                    Console.WriteLine("");
                    // Spend is in milliseconds from TickCount, and MemoryDuce is the working-set
                    // drop in bytes, negative when memory grew.
                    Console.WriteLine("{0} GcCollect : Spend = {1}, MemoryDuce = {2}.", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), tickCount2 - tickCount1, mem1 - mem2);
                    Console.WriteLine("");
                    _lastGcTime = DateTime.Now;
                }
                // Sleeping 1 ms keeps the loop from spinning while it waits for the 30-second
                // mark.
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}
