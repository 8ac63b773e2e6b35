/*
 * Searches the reachable configurations of a network for one with no successor, exploring breadth
 * or depth first according to the selected engine name. A parent map keyed by configuration ID
 * serves as the visited set. When a deadlock is found, the same map yields the trace back to the
 * initial configuration. Zones are extrapolated with local Extra+M before their IDs are taken,
 * which limits the number of distinct IDs.
 */
using System.Collections.Generic;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using PAT.TA.LTS;

namespace PAT.TA.Assertions
{
    /// <summary>
    /// Deadlock-freeness of a network: no reachable configuration without a successor. Each zone
    /// is extrapolated (local Extra+M) before it is identified, so the search ends.
    /// </summary>
    public class TAAssertionDeadLock : AssertionDeadLock
    {
        private TimedAutomata Process;

        public TAAssertionDeadLock(TimedAutomata process)
        {
            Process = process;
        }

        public override string StartingProcess
        {
            get { return Process.Name; }
        }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            InitialStep = TAAssertion.Initialize(Process, (spec as Specification).SpecValuation);
        }

        public override void RunVerification()
        {
            // Any other engine name gives depth-first order, because the frontier is then used as
            // a stack.
            bool bfs = SelectedEngineName == "Breadth First Search";
            Dictionary<string, TAConfiguration> parent = new Dictionary<string, TAConfiguration>();
            LinkedList<TAConfiguration> frontier = new LinkedList<TAConfiguration>();
            TAConfiguration init = (TAConfiguration)InitialStep;
            // The initial zone is extrapolated like every successor, so its ID matches if the
            // search reaches it again.
            init.DBM.LocalExtraPlusM(init.GetCurrentStates(), Process.dbmInfo);
            parent.Add(init.GetID(), null);
            frontier.AddLast(init);
            // Stays VALID unless a configuration without successors is found or the run is
            // cancelled.
            VerificationOutput.VerificationResult = VerificationResultType.VALID;
            while (frontier.Count > 0)
            {
                if (CancelRequested)
                {
                    VerificationOutput.VerificationResult = VerificationResultType.UNKNOWN;
                    break;
                }

                TAConfiguration current = bfs ? frontier.First.Value : frontier.Last.Value;
                if (bfs) frontier.RemoveFirst(); else frontier.RemoveLast();
                List<ConfigurationBase> steps = new List<ConfigurationBase>(current.MakeOneMove());
                VerificationOutput.Transitions += steps.Count;
                if (steps.Count == 0)
                {
                    List<ConfigurationBase> trace = new List<ConfigurationBase>();
                    // Parent links end at the initial configuration, whose parent is null, and
                    // inserting at the front orders the trace from the initial configuration to
                    // the deadlock.
                    for (TAConfiguration c = current; c != null; c = parent[c.GetID()])
                    {
                        trace.Insert(0, c);
                    }

                    VerificationOutput.CounterExampleTrace = trace;
                    VerificationOutput.VerificationResult = VerificationResultType.INVALID;
                    break;
                }

                foreach (TAConfiguration step in steps)
                {
                    // Extrapolation changes the zone in place before GetID is called, so
                    // configurations that are equal after extrapolation are stored and explored
                    // once.
                    step.DBM.LocalExtraPlusM(step.GetCurrentStates(), Process.dbmInfo);
                    if (!parent.ContainsKey(step.GetID()))
                    {
                        parent.Add(step.GetID(), current);
                        frontier.AddLast(step);
                    }
                }
            }

            // Counts every recorded configuration, the initial one included; it is also set after
            // a cancellation.
            VerificationOutput.NoOfStates = parent.Count;
        }
    }
}
