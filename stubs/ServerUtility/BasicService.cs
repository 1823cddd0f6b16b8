// Stand-in for the maker's library: the service host. BasicServiceRunner calls InitInstance once, then
// Update over and over until StopService, then ExitInstance, all on the thread that called RunService.
using System;
using System.Threading;

namespace ServerUtility
{
    public class BasicService
    {
        public virtual void InitInstance(string[] args)
        {
        }

        public virtual void ExitInstance()
        {
        }

        /// <summary>
        /// One pass of the service's work. Returns how many milliseconds the runner waits before the next
        /// pass (StopService ends the wait at once).
        /// </summary>
        public virtual int Update()
        {
            return 1;
        }
    }

    public class BasicServiceRunner
    {
        private readonly BasicService _service;
        private readonly string[] _args;
        private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim(false);

        public BasicServiceRunner(BasicService service, string[] args)
        {
            _service = service;
            _args = args;
        }

        public void RunService()
        {
            _service.InitInstance(_args);
            while (!_stopped.IsSet)
            {
                int wait = _service.Update();
                _stopped.Wait(Math.Max(wait, 0));
            }
            _service.ExitInstance();
        }

        /// <summary>
        /// Asks RunService to finish its current pass and exit; may be called from any thread.
        /// </summary>
        public void StopService()
        {
            _stopped.Set();
        }
    }
}
