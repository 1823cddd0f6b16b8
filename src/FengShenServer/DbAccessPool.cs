using System;
using System.Collections.Generic;

namespace FengShenServer
{
    /// <summary>
    /// The database channels the game pushes work to, and the one queue of finished items whose
    /// callbacks the main loop runs.
    /// </summary>
    public static class DbAccessPool
    {
        private static Queue<DbAccessItem> _finishedItems = new Queue<DbAccessItem>();

        public static DbAccessChannel MainDbAccess { get; set; }
        public static DbAccessChannel SecdDbAccess { get; set; }
        public static DbAccessChannel ReadDbAccess { get; set; }
        public static DbAccessChannel LongOperationDbAccess { get; set; }
        public static DbAccessChannel StatDbAccess { get; set; }
        public static DbAccessChannel WebDbAccess { get; set; }
        public static DbAccessChannel CardDbAccess { get; set; }

        /// <summary>
        /// Called by the channels' workers.
        /// </summary>
        internal static void AddFinishedItem(DbAccessItem item)
        {
            lock (_finishedItems)
            {
                _finishedItems.Enqueue(item);
            }
        }

        /// <summary>
        /// Runs the callbacks of up to max finished items, oldest first, on the calling thread and
        /// returns how many ran. An exception from a callback is logged and the next one runs.
        /// </summary>
        public static int DealFinishedItems(int max)
        {
            int count = 0;
            while (count < max)
            {
                DbAccessItem item;
                lock (_finishedItems)
                {
                    if (_finishedItems.Count == 0)
                        break;
                    item = _finishedItems.Dequeue();
                }
                count++;
                try
                {
                    item.OnFinish(item);
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "DbAccessPool Callback Exception : {0}", item.Command);
                }
            }
            return count;
        }

        public static void StopAll()
        {
            DbAccessChannel[] channels = new DbAccessChannel[] { MainDbAccess, SecdDbAccess, ReadDbAccess, LongOperationDbAccess, StatDbAccess, WebDbAccess, CardDbAccess };
            foreach (DbAccessChannel channel in channels)
            {
                if (channel != null)
                    channel.Stop();
            }
        }
    }
}
