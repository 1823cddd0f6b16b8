// Stand-in for the maker's library: the timer list of the game loop.
// Timers never fire on their own: the owner of the main loop calls Update(), which runs every due timer's
// callback on the calling thread, earliest first. Adding, killing or prolonging timers (also from inside a
// callback) is safe from any thread.
using System;
using System.Collections.Generic;

namespace ServerUtility
{
    public class SortedParamTimer
    {
        /// <summary>
        /// times = how many times this timer has fired, this call included; elapsed = milliseconds since the
        /// timer was added; timerID = the id AddTimer returned; param = the object given to AddTimer.
        /// </summary>
        public delegate void ParamTimerCallback(int times, long elapsed, long timerID, object param);

        private class TimerItem
        {
            public long ID;
            public ParamTimerCallback Callback;
            public object Param;
            public DateTime AddTime;
            public DateTime DueTime;
            public long Interval;
            // Firings left; a negative count repeats until the timer is killed.
            public int TimesLeft;
            public int TimesFired;
            public bool Firing;
            public bool Prolonged;
        }

        private class DueOrder : IComparer<TimerItem>
        {
            public int Compare(TimerItem x, TimerItem y)
            {
                int result = x.DueTime.CompareTo(y.DueTime);
                return result != 0 ? result : x.ID.CompareTo(y.ID);
            }
        }

        private static readonly SortedParamTimer _instance = new SortedParamTimer();

        private readonly object _sync = new object();
        private readonly SortedSet<TimerItem> _queue = new SortedSet<TimerItem>(new DueOrder());
        private readonly Dictionary<long, TimerItem> _timers = new Dictionary<long, TimerItem>();
        private long _lastID = 0;

        public static SortedParamTimer GetInstance()
        {
            return _instance;
        }

        #region AddTimer
        /// <summary>
        /// Fires once at <paramref name="dueTime"/> (at the next Update when that time has passed).
        /// </summary>
        public long AddTimer(ParamTimerCallback callback, DateTime dueTime)
        {
            return AddTimer(callback, dueTime, null);
        }

        public long AddTimer(ParamTimerCallback callback, DateTime dueTime, object param)
        {
            return Add(callback, dueTime, 0, 1, param);
        }

        /// <summary>
        /// Fires once, <paramref name="interval"/> milliseconds from now.
        /// </summary>
        public long AddTimer(ParamTimerCallback callback, long interval)
        {
            return AddTimer(callback, interval, 1, null);
        }

        public long AddTimer(ParamTimerCallback callback, long interval, int times)
        {
            return AddTimer(callback, interval, times, null);
        }

        /// <summary>
        /// Fires every <paramref name="interval"/> milliseconds, <paramref name="times"/> times; 0 or a
        /// negative count (-1) repeats until KillTimer.
        /// </summary>
        public long AddTimer(ParamTimerCallback callback, long interval, int times, object param)
        {
            return Add(callback, DateTime.Now.AddMilliseconds(interval), interval, times > 0 ? times : -1, param);
        }

        private long Add(ParamTimerCallback callback, DateTime dueTime, long interval, int times, object param)
        {
            lock (_sync)
            {
                TimerItem item = new TimerItem();
                item.ID = ++_lastID;
                item.Callback = callback;
                item.Param = param;
                item.AddTime = DateTime.Now;
                item.DueTime = dueTime;
                item.Interval = interval;
                item.TimesLeft = times;
                _timers.Add(item.ID, item);
                _queue.Add(item);
                return item.ID;
            }
        }
        #endregion

        public void KillTimer(long timerID)
        {
            lock (_sync)
            {
                TimerItem item;
                if (!_timers.TryGetValue(timerID, out item))
                    return;
                _timers.Remove(timerID);
                if (!item.Firing)
                    _queue.Remove(item);
            }
        }

        /// <summary>
        /// Milliseconds until the timer next fires (0 when it is due or unknown).
        /// </summary>
        public int GetTimerTime(long timerID)
        {
            lock (_sync)
            {
                TimerItem item;
                if (!_timers.TryGetValue(timerID, out item))
                    return 0;
                double left = (item.DueTime - DateTime.Now).TotalMilliseconds;
                return left > 0 ? (int)Math.Min(left, int.MaxValue) : 0;
            }
        }

        /// <summary>
        /// Moves the timer's next firing to <paramref name="dueTime"/> (earlier or later).
        /// </summary>
        public void ProlongTimer(long timerID, DateTime dueTime)
        {
            lock (_sync)
            {
                TimerItem item;
                if (!_timers.TryGetValue(timerID, out item))
                    return;
                if (item.Firing)
                {
                    item.Prolonged = true;
                    item.DueTime = dueTime;
                    return;
                }
                _queue.Remove(item);
                item.DueTime = dueTime;
                _queue.Add(item);
            }
        }

        /// <summary>
        /// Runs the callbacks of all timers due now, earliest first, on the calling thread. Timers added while
        /// this runs wait for the next call; a repeating timer is due again its interval after it fired.
        /// </summary>
        public void Update()
        {
            DateTime now = DateTime.Now;
            long lastID;
            lock (_sync)
                lastID = _lastID;
            while (true)
            {
                TimerItem item = null;
                lock (_sync)
                {
                    foreach (TimerItem queued in _queue)
                    {
                        if (queued.DueTime > now)
                            break;
                        if (queued.ID <= lastID)
                        {
                            item = queued;
                            break;
                        }
                    }
                    if (item == null)
                        return;
                    _queue.Remove(item);
                    item.Firing = true;
                    item.Prolonged = false;
                    item.TimesFired++;
                    if (item.TimesLeft > 0)
                        item.TimesLeft--;
                }
                try
                {
                    item.Callback(item.TimesFired, (long)(DateTime.Now - item.AddTime).TotalMilliseconds, item.ID, item.Param);
                }
                finally
                {
                    lock (_sync)
                    {
                        item.Firing = false;
                        if (_timers.ContainsKey(item.ID))
                        {
                            if (item.Prolonged || item.TimesLeft != 0)
                            {
                                if (!item.Prolonged)
                                    item.DueTime = DateTime.Now.AddMilliseconds(item.Interval);
                                _queue.Add(item);
                            }
                            else
                                _timers.Remove(item.ID);
                        }
                    }
                }
            }
        }
    }
}
