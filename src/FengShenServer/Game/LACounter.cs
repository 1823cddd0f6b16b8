using System;
using System.Collections.Generic;

namespace FengShenServer.Game
{
    /// <summary>
    /// Logic Action Repeat Counter
    /// </summary>
    class LACounter
    {
        /// <summary>
        /// Time bucket.
        /// </summary>
        Dictionary<string, DateTime> timeBucket = new Dictionary<string, DateTime>();
        /// <summary>
        /// Entries older than this many seconds count as expired in Recycle.
        /// </summary>
        const int overtime = 30;    // seconds

        /// <summary>
        /// At most this many expired keys are removed per Recycle call, so one call never walks the
        /// whole cleanup at once.
        /// </summary>
        const int recycleCount = 100;

        /// <summary>
        /// Gets the at the specified key.
        /// </summary>
        /// <returns>The at the key.</returns>
        /// <param name="key">Key.</param>
        public DateTime this[string key]
        {
            get{
                // A missing key reads as DateTime.MinValue, so a never-seen action always looks
                // older than overtime.
                DateTime dt = DateTime.MinValue;
                timeBucket.TryGetValue(key, out dt);

                return dt;
            }
            set{
                timeBucket[key] = value;
            }
        }
        /// <summary>
        /// Recycle this instance.
        /// </summary>
        public void Recycle()
        {
            DateTime now = DateTime.Now;
            List<string> keyList = new List<string>();

            int index = 0;

            // Keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws.
            foreach (KeyValuePair<string, DateTime> item in timeBucket)
            {
                // The limit counts only expired entries found; live entries do not use it up.
                if (index >= recycleCount)
                    break;

                if ((now - item.Value).TotalSeconds > overtime)
                {
                    index++;
                    keyList.Add(item.Key);
                }
                
            }

            keyList.ForEach(key => {
                timeBucket.Remove(key);
            });

        }

    }
}
