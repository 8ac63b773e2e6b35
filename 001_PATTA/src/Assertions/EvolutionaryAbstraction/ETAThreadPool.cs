using System.Collections.Generic;
using System.Threading;

namespace PAT.TA.Assertions.EvolutionaryAbstraction
{
    /// <summary>
    /// Runs each added ETAThread on its own thread. The first run that ends without being
    /// cancelled finishes the job and cancels the others.
    /// </summary>
    public class ETAThreadPool
    {
        private readonly List<ETAThread> jobs = new List<ETAThread>();
        private readonly List<Thread> threads = new List<Thread>();
        private volatile ETAThread finishedThread;

        /// <summary>The thread whose run finished the job, or null.</summary>
        public ETAThread FinishedThread
        {
            get { return finishedThread; }
        }

        public bool JobFinished
        {
            get { return finishedThread != null; }
        }

        public void AddThread(ETAThread thread)
        {
            thread.ReturnAction += ThreadReturned;
            Thread worker = new Thread(thread.InternalStart);
            lock (jobs)
            {
                jobs.Add(thread);
                threads.Add(worker);
            }
            worker.Start();
        }

        private void ThreadReturned(ETAThread thread)
        {
            if (!thread.CancelRequested)
            {
                finishedThread = finishedThread ?? thread;
                StopAllThreads();
            }
        }

        public void StopAllThreads()
        {
            lock (jobs)
            {
                foreach (ETAThread job in jobs)
                {
                    job.CancelRequested = true;
                }
            }
        }

        public void WaitForAllDone()
        {
            foreach (Thread worker in threads.ToArray())
            {
                worker.Join();
            }
        }
    }
}
