using System.Collections.Generic;

namespace PAT.BPEL.ServiceAdaptor
{
    /// <summary>
    /// Follows the running process through the synthesized graph of DSynthesizeConfiguration: each
    /// reported action moves CurrState to the nearest successor (breadth first, past the steps the
    /// runtime does not report) reached by a transition with that event or display name; an
    /// action with no such successor stays in the trace only.
    /// </summary>
    public class ServiceAdapter
    {
        public DSynthesizeConfiguration CurrState;
        public List<TraceAction> Trace = new List<TraceAction>();
        public int TotalSATCallCnt;
        public double TotalSATCallTime;
        private DSynthesizeConfiguration InitialState;

        public ServiceAdapter(Specification spec)
        {
            InitialState = spec.GetSynthesizedRLTCInitialState();
            Reset();
        }

        public void SyncUpdateQueue(string action)
        {
            SyncUpdateQueue(action, 0);
        }

        public void SyncUpdateQueue(string action, double time)
        {
            lock (this)
            {
                Trace.Add(new TraceAction(action, time));
                Queue<DSynthesizeConfiguration> queue = new Queue<DSynthesizeConfiguration>(CurrState.forwardLinks);
                HashSet<DSynthesizeConfiguration> visited = new HashSet<DSynthesizeConfiguration>(queue);
                while (queue.Count > 0)
                {
                    DSynthesizeConfiguration next = queue.Dequeue();
                    if (next.Event == action || next.DisplayName == action)
                    {
                        CurrState = next;
                        return;
                    }
                    foreach (DSynthesizeConfiguration n in next.forwardLinks)
                    {
                        if (visited.Add(n))
                        {
                            queue.Enqueue(n);
                        }
                    }
                }
            }
        }

        public void Reset()
        {
            CurrState = InitialState;
            Trace = new List<TraceAction>();
            TotalSATCallCnt = 0;
            TotalSATCallTime = 0;
        }
    }
}
