using System;
using System.Collections.Generic;

namespace FengShenServer
{
    /// <summary>
    /// Jobs handed from other threads (the database workers) to the main loop. AddJob may be
    /// called from any thread; DealJobs runs the jobs on the thread that calls it, in the order
    /// they were added, each with the state given to AddJob.
    /// </summary>
    public class AsyncQueue
    {
        private static AsyncQueue _instance = new AsyncQueue();
        public static AsyncQueue Instance
        {
            get { return _instance; }
        }

        private Queue<KeyValuePair<FengShenServer.Game.Action<object>, object>> _jobs = new Queue<KeyValuePair<FengShenServer.Game.Action<object>, object>>();

        public void AddJob(FengShenServer.Game.Action<object> job, object state)
        {
            lock (_jobs)
            {
                _jobs.Enqueue(new KeyValuePair<FengShenServer.Game.Action<object>, object>(job, state));
            }
        }

        /// <summary>
        /// Runs up to max queued jobs and returns how many ran. An exception from a job is logged
        /// and the next job runs.
        /// </summary>
        public int DealJobs(int max)
        {
            int count = 0;
            while (count < max)
            {
                KeyValuePair<FengShenServer.Game.Action<object>, object> job;
                lock (_jobs)
                {
                    if (_jobs.Count == 0)
                        break;
                    job = _jobs.Dequeue();
                }
                count++;
                try
                {
                    job.Key(job.Value);
                }
                catch (Exception e)
                {
                    SvLogger.Fatal(e, "AsyncQueue Job Exception");
                }
            }
            return count;
        }
    }
}
