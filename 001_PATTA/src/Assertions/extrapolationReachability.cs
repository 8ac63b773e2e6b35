/*
 * Searches a timed-automaton model for a configuration that satisfies the assertion's
 * reachable-state condition, where each configuration pairs a discrete state ID with a clock zone
 * held in a NewDBM. The breadth-first and depth-first searches share one scheme: a PASSED map from
 * discrete ID to the zones already explored for it, a coverage test that drops a successor whose
 * zone is covered by a stored one, and extrapolation applied to each zone before it is stored.
 * Subclasses supply only those two hooks, choosing a global or per-location variant, or no
 * extrapolation with a simulation-based coverage test. Results are written into the assertion's
 * VerificationOutput: VALID with a trace when the condition is reached, INVALID when the frontier
 * runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.TA.LTS;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Ultility;

namespace PAT.TA.Assertions
{
    public abstract class ExtrapolationReachability
    {
        /// <summary>
        /// Called on every zone just before it is stored in PASSED; it returns nothing, so any
        /// effect must be made on the zone object passed in, which is then the one stored and
        /// explored.
        /// </summary>
        protected abstract void Extrapolation(NewDBM DBM, string[] currentStates, DBMInfo dbmInfo);
        /// <summary>
        /// Returns true when dbm1 is covered by dbm2, in which case the successor holding dbm1 is
        /// not explored again; currentStates is passed for variants whose test depends on the
        /// locations.
        /// </summary>
        protected abstract bool IsSubSet(NewDBM dbm1, NewDBM dbm2, string[] currentStates, DBMInfo dbmInfo);

        /// <summary>
        /// Supplies the initial step, the goal condition and the cancel flag, and receives the
        /// verification output.
        /// </summary>
        protected TAAssertionReachability assertion;

        public ExtrapolationReachability(TAAssertionReachability assertion)
        {
            this.assertion = assertion;
        }

        public void BFSVerification(DBMInfo dbmInfo)
        {
            // Keys omit the zone, so one discrete state can map to several zones that do not cover
            // one another.
            StringDictionary<List<NewDBM>> PASSED = new StringDictionary<List<NewDBM>>(PAT.Common.Classes.Ultility.Ultility.MC_INITIAL_SIZE);
            // Counts only zones added to an already known ID; each key in PASSED stands for one
            // more, so with 3 keys and 2 extra zones the reported state count is 2 + 3 = 5.
            int count = 0;

            Expression ExpStateCondition = assertion.ReachableStateCondition;

            Queue<ConfigurationBase> inFrontier = new Queue<ConfigurationBase>(1024);
            // Kept in lockstep with inFrontier: each entry is the full path from the initial
            // configuration to the configuration dequeued at the same time.
            Queue<List<ConfigurationBase>> traceOfInFrontier = new Queue<List<ConfigurationBase>>(1024);

            TAConfiguration initConfiguration = (TAConfiguration)assertion.InitialStep;

            //we need first to extrapolate it and add it to passed
            Extrapolation(initConfiguration.DBM, initConfiguration.GetCurrentStates(), dbmInfo);
            // Stored after extrapolation so that later coverage tests compare against extrapolated
            // zones.
            PASSED.Add(initConfiguration.GetIDNoDBM(), new List<NewDBM>() { initConfiguration.DBM });

            inFrontier.Enqueue(assertion.InitialStep);
            List<ConfigurationBase> trace = new List<ConfigurationBase>();
            trace.Add(assertion.InitialStep);
            traceOfInFrontier.Enqueue(trace);
            
            do
            {
                // A cancelled run returns with only count as the state count and leaves the result
                // untouched.
                if (assertion.CancelRequested)
                {
                    assertion.VerificationOutput.NoOfStates = count;
                    return;
                }
                
                var currentConfiguration = inFrontier.Dequeue();
                List<ConfigurationBase> currentTrace = traceOfInFrontier.Dequeue();
                // The goal is tested on dequeue rather than on generation, so the initial
                // configuration is tested as well, and the stored trace ends with the
                // configuration that satisfies it.
                if (currentConfiguration.ImplyCondition(ExpStateCondition))
                {
                    assertion.VerificationOutput.VerificationResult = VerificationResultType.VALID;
                    assertion.VerificationOutput.NoOfStates = count + PASSED.Count;
                    assertion.VerificationOutput.CounterExampleTrace = currentTrace;

                    return;
                }

                IEnumerable<ConfigurationBase> steps = currentConfiguration.MakeOneMove();
                // Count() enumerates the successors once here, and the loop below enumerates them
                // again.
                assertion.VerificationOutput.Transitions += steps.Count();

                // Each successor is cast to TAConfiguration; any other kind would throw
                // InvalidCastException.
                foreach (TAConfiguration step in steps)
                {
                    string sID = step.GetIDNoDBM();
                    string[] stepCurrentStates = step.GetCurrentStates();

                    if (PASSED.ContainsKey(sID))
                    {
                        bool IsCovered = false;
                        List<NewDBM> allDBMs = PASSED.GetContainsKey(sID);

                        // Scans the stored zones from newest to oldest and stops at the first one
                        // that covers the successor; the successor's zone is still unextrapolated
                        // at this point.
                        for (int i = allDBMs.Count - 1; i >= 0; i--)
                        {
                            NewDBM oldDBM = allDBMs[i];

                            if (IsSubSet(step.DBM, oldDBM, stepCurrentStates, dbmInfo))
                            {
                                IsCovered = true;
                                break;
                            }
                        }

                        if (!IsCovered)
                        {
                            Extrapolation(step.DBM, stepCurrentStates, dbmInfo);
                            // allDBMs is the list object already held in PASSED; older zones that
                            // the new one covers are kept, not removed.
                            allDBMs.Add(step.DBM);
                            PASSED.SetValue(sID, allDBMs);
                            count++;

                            inFrontier.Enqueue(step);
                            // Each successor gets its own copy of the parent's path so that
                            // siblings do not share one list.
                            List<ConfigurationBase> newTrace = new List<ConfigurationBase>(currentTrace);
                            newTrace.Add(step);
                            traceOfInFrontier.Enqueue(newTrace);
                        }
                    }
                    else
                    {
                        // First zone for this ID; count is not raised because PASSED.Count already
                        // counts the new key.
                        Extrapolation(step.DBM, stepCurrentStates, dbmInfo);
                        PASSED.Add(sID, new List<NewDBM>() { step.DBM });
                        inFrontier.Enqueue(step);
                        List<ConfigurationBase> newTrace = new List<ConfigurationBase>(currentTrace);
                        newTrace.Add(step);
                        traceOfInFrontier.Enqueue(newTrace);
                    }
                }
            } while (inFrontier.Count > 0);

            // Every reachable configuration was explored without meeting the condition.
            assertion.VerificationOutput.VerificationResult = VerificationResultType.INVALID;
            assertion.VerificationOutput.NoOfStates = count + PASSED.Count;

            return;
        }

        public void DFSVerification(DBMInfo dbmInfo)
        {
            StringDictionary<List<NewDBM>> PASSED = new StringDictionary<List<NewDBM>>(PAT.Common.Classes.Ultility.Ultility.MC_INITIAL_SIZE);
            int count = 0;

            Expression ExpStateCondition = assertion.ReachableStateCondition;

            // Instead of a copied path per entry, each pushed configuration carries its depth, and
            // one shared trace is trimmed as the search backtracks.
            Stack<ConfigurationBase> inFrontier = new Stack<ConfigurationBase>(1024);         

            TAConfiguration initConfiguration = (TAConfiguration)assertion.InitialStep;
            //we need first to extrapolate it and add it to passed
            Extrapolation(initConfiguration.DBM, initConfiguration.GetCurrentStates(), dbmInfo);
            PASSED.Add(initConfiguration.GetIDNoDBM(), new List<NewDBM>() { initConfiguration.DBM });

            inFrontier.Push(assertion.InitialStep);

            // Depth of each frontier entry, pushed and popped together with inFrontier; the root
            // has depth 0 and each child has its parent's depth plus 1.
            Stack<int> tracePosition = new Stack<int>(1024);
            tracePosition.Push(0);
            // Depth of each entry in CounterExampleTrace, kept at the same length and order as
            // that trace.
            List<int> tracePositionIndex = new List<int>(1024);


            do
            {
                if (assertion.CancelRequested)
                {
                    assertion.VerificationOutput.NoOfStates = count;
                    return;
                }
             
                var currentConfiguration = inFrontier.Pop();
                int poppedPosition = tracePosition.Pop();

                // Drops trace entries at depths of at least the popped depth, so the trace ends at
                // the popped node's parent; with trace depths [0,1,2], popping a node at depth 2
                // leaves [0,1], and popping one at depth 1 leaves [0]. The root entry at depth 0
                // is never removed, which keeps the loop from emptying the list.
                if (poppedPosition > 0)
                {//remove some trace from the reaching counter example
                    while (tracePositionIndex[tracePositionIndex.Count - 1] >= poppedPosition)
                    {
                        int topIndex = tracePositionIndex.Count - 1;
                        tracePositionIndex.RemoveAt(topIndex);
                        assertion.VerificationOutput.CounterExampleTrace.RemoveAt(topIndex);
                    }
                }
                //add current configuration to the trace
                assertion.VerificationOutput.CounterExampleTrace.Add(currentConfiguration);


                // The trace is built directly in the output, so on success it already holds the
                // path ending at this configuration.
                if (currentConfiguration.ImplyCondition(ExpStateCondition))
                {
                    assertion.VerificationOutput.VerificationResult = VerificationResultType.VALID;
                    assertion.VerificationOutput.NoOfStates = count + PASSED.Count;

                    return;
                }

                // Recorded only after the goal test, since a match returns first; this keeps the
                // index list the same length as the trace.
                tracePositionIndex.Add(poppedPosition);

                IEnumerable<ConfigurationBase> steps = currentConfiguration.MakeOneMove();
                assertion.VerificationOutput.Transitions += steps.Count();

                foreach (TAConfiguration step in steps)
                {
                    string sID = step.GetIDNoDBM();
                    string[] stepCurrentStates = step.GetCurrentStates();

                    if (PASSED.ContainsKey(sID))
                    {
                        bool IsCovered = false;
                        List<NewDBM> allDBMs = PASSED.GetContainsKey(sID);

                        for (int i = allDBMs.Count - 1; i >= 0; i--)
                        {
                            NewDBM oldDBM = allDBMs[i];

                            if (IsSubSet(step.DBM, oldDBM, stepCurrentStates, dbmInfo))
                            {
                                IsCovered = true;
                                break;
                            }
                        }

                        if (!IsCovered)
                        {
                            Extrapolation(step.DBM, stepCurrentStates, dbmInfo);
                            allDBMs.Add(step.DBM);
                            PASSED.SetValue(sID, allDBMs);

                            inFrontier.Push(step);
                            // Successors sit one level below the configuration just popped.
                            tracePosition.Push(poppedPosition + 1);

                            count++;
                        }
                    }
                    else
                    {
                        Extrapolation(step.DBM, stepCurrentStates, dbmInfo);
                        PASSED.Add(sID, new List<NewDBM>() { step.DBM });
                        inFrontier.Push(step);
                        tracePosition.Push(poppedPosition + 1);
                    }
                }
            } while (inFrontier.Count > 0);

            // The trace still holds the last path explored, which is not a counterexample when
            // nothing was reached.
            assertion.VerificationOutput.CounterExampleTrace.Clear();
            assertion.VerificationOutput.VerificationResult = VerificationResultType.INVALID;
            assertion.VerificationOutput.NoOfStates = count + PASSED.Count;
            return;
        }
    }

    /// <summary>
    /// Extrapolates each zone with GlobalExtraPlusM and tests coverage with plain zone inclusion
    /// over dbmInfo.dim dimensions.
    /// </summary>
    public class ExtraPlusM : ExtrapolationReachability
    {
        public ExtraPlusM(TAAssertionReachability assertion)
            : base(assertion)
        {
        }

        protected override void Extrapolation(NewDBM DBM, string[] currentStates, DBMInfo dbmInfo)
        {
            DBM.GlobalExtraPlusM(dbmInfo);
        }

        protected override bool IsSubSet(NewDBM dbm1, NewDBM dbm2, string[] currentStates, DBMInfo dbmInfo)
        {
            return NewDBM.IsSubSet(dbm1, dbm2, dbmInfo.dim);
        }
    }

    /// <summary>
    /// Like the global variant, but extrapolation takes the current locations into account;
    /// coverage is still plain inclusion.
    /// </summary>
    public class LocalbasedExtraPlusM : ExtrapolationReachability
    {
        public LocalbasedExtraPlusM(TAAssertionReachability assertion)
            : base(assertion)
        {
        }

        protected override void Extrapolation(NewDBM DBM, string[] currentStates, DBMInfo dbmInfo)
        {
            DBM.LocalExtraPlusM(currentStates, dbmInfo);
        }

        protected override bool IsSubSet(NewDBM dbm1, NewDBM dbm2, string[] currentStates, DBMInfo dbmInfo)
        {
            return NewDBM.IsSubSet(dbm1, dbm2, dbmInfo.dim);
        }
    }

    /// <summary>
    /// Extrapolates with GlobalExtraPlusLU, ignoring locations, and tests coverage by plain
    /// inclusion.
    /// </summary>
    public class ExtraPlusLU : ExtrapolationReachability
    {
        public ExtraPlusLU(TAAssertionReachability assertion)
            : base(assertion)
        {
        }

        protected override void Extrapolation(NewDBM DBM, string[] currentStates, DBMInfo dbmInfo)
        {
            DBM.GlobalExtraPlusLU(dbmInfo);
        }

        protected override bool IsSubSet(NewDBM dbm1, NewDBM dbm2, string[] currentStates, DBMInfo dbmInfo)
        {
            return NewDBM.IsSubSet(dbm1, dbm2, dbmInfo.dim);
        }
    }

    /// <summary>
    /// Extrapolates with LocalExtraPlusLU using the current locations, and tests coverage by plain
    /// inclusion.
    /// </summary>
    public class LocalExtraPlusLU : ExtrapolationReachability
    {
        public LocalExtraPlusLU(TAAssertionReachability assertion)
            : base(assertion)
        {
        }

        protected override void Extrapolation(NewDBM DBM, string[] currentStates, DBMInfo dbmInfo)
        {
            DBM.LocalExtraPlusLU(currentStates, dbmInfo);
        }

        protected override bool IsSubSet(NewDBM dbm1, NewDBM dbm2, string[] currentStates, DBMInfo dbmInfo)
        {
            return NewDBM.IsSubSet(dbm1, dbm2, dbmInfo.dim);
        }
    }

    /// <summary>
    /// Zones are stored exactly as computed; coverage is decided by IsGloballyLUSimSubset instead
    /// of inclusion.
    /// </summary>
    public class LUSimulation : ExtrapolationReachability
    {
        public LUSimulation(TAAssertionReachability assertion)
            : base(assertion)
        {
        }

        protected override void Extrapolation(NewDBM DBM, string[] currentStates, DBMInfo dbmInfo)
        {
            //Nothing to do
        }

        protected override bool IsSubSet(NewDBM dbm1, NewDBM dbm2, string[] currentStates, DBMInfo dbmInfo)
        {
            return NewDBM.IsGloballyLUSimSubset(dbm1, dbm2, dbmInfo);
        }
    }

    /// <summary>
    /// Zones are stored exactly as computed; coverage is decided by IsLocallyLUSimSubset, which
    /// also takes the current locations.
    /// </summary>
    public class LocalLUSimulation : ExtrapolationReachability
    {
        public LocalLUSimulation(TAAssertionReachability assertion)
            : base(assertion)
        {
        }

        protected override void Extrapolation(NewDBM DBM, string[] currentStates, DBMInfo dbmInfo)
        {
            //Nothing to do
        }

        protected override bool IsSubSet(NewDBM dbm1, NewDBM dbm2, string[] currentStates, DBMInfo dbmInfo)
        {
            return NewDBM.IsLocallyLUSimSubset(dbm1, dbm2, currentStates, dbmInfo);
        }
    }
}
