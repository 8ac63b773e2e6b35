/*
 * Checks trace refinement between a timed-automata implementation and a specification, using
 * whichever search engine the user picks from the names registered in Initialize. RunVerification
 * dispatches on the engine name. Most engines run a depth-first or breadth-first walk over
 * implementation configurations and track the matching specification state, either one
 * deterministic state or a normalized set of states. A visited-state store prunes pairs it already
 * covers. The two-timed-automata engine first folds state invariants into transition guards and
 * rebuilds the specification with its clocks shifted after the implementation's. It then explores
 * both sides in one shared zone, comparing guards through complemented constraint sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.TA.LTS;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using System.Diagnostics;

namespace PAT.TA.Assertions
{
    /// <summary>
    /// Assertion object for "implementation refines specification" over timed automata; results are
    /// written to the inherited VerificationOutput, and cancellation is polled through
    /// CancelRequested inside each search loop.
    /// </summary>
    public class TAAssertionRefinement : AssertionRefinement
    {
        /// <summary>
        /// The two processes compared: ImplementationProcess is explored move by move, and
        /// SpecificationProcess supplies the traces it must stay within.
        /// </summary>
        public TimedAutomata ImplementationProcess;
        public TimedAutomata SpecificationProcess;

        /// <summary>
        /// Untimed-move configurations for the two-timed-automata engine, built in Initialize and
        /// already delayed, so their zones start with time elapsed from the initial full DBM.
        /// </summary>
        public TAConfigurationTemp newInitImpl;
        public TAConfigurationTemp newInitSpec;

        

        /// <summary>
        /// Per-clock bound vectors of the combined implementation-plus-specification DBM. They are
        /// static, so every instance shares them and each run of
        /// TraceInclusionCheckDFSAntiChainWithTime replaces them.
        /// </summary>
        public static List<int> ClockLowerValues;
        public static List<int> ClockMaxValues;
        public static List<int> ClockUpperValues;

        #region Initialize and prepare for verification


        /// <summary>
        /// processDef becomes the implementation side and target the specification side; nothing
        /// else is prepared until Initialize runs.
        /// </summary>
        public TAAssertionRefinement(TimedAutomata processDef, TimedAutomata target)
        {

            ImplementationProcess = processDef;
            SpecificationProcess = target;
        }

        /// <summary>
        /// Registers the selectable engines, hands both processes to the shared timed-automata
        /// setup, and builds the two start configurations used by the two-timed-automata engine.
        /// </summary>
        public override void Initialize(PAT.Common.Classes.ModuleInterface.SpecificationBase spec)
        {

            ModelCheckingOptions = new ModelCheckingOptions();
            List<string> ltsEngines = new List<string>();

            // These strings are compared verbatim in RunVerification, so renaming one here without
            // changing the matching branch leaves that engine doing nothing.
            ltsEngines.Add("On-the-fly Trace Refinement Checking using Depth First Search");
            ltsEngines.Add("On-the-fly Trace Refinement Checking using Breadth First Search");

            ltsEngines.Add("On-the-fly Trace Refinement Checking using DFS and Antichain");
            ltsEngines.Add("On-the-fly Trace Refinement Checking using BFS and Antichain");

            ltsEngines.Add("On-the-fly Trace Refinement Checking using DFS and LU");
            ltsEngines.Add("On-the-fly Trace Refinement Checking using BFS and LU");

            ltsEngines.Add("On-the-fly Trace Refinement Checking using DFS and LU Antichain");
            ltsEngines.Add("On-the-fly Trace Refinement Checking using BFS and LU Antichain");
            ltsEngines.Add("On-the-fly Trace Refinement Checking between Two Timed Automata");

            ModelCheckingOptions.AddAddimissibleBehavior("All", ltsEngines);

            // The configurations built below take their global environment from InitialStep and
            // InitSpecStep, so this setup call comes before them.
            TAAssertion.Initialize(this, ImplementationProcess, SpecificationProcess, spec);

            // Each side starts in its "init" configuration with the process's initial full DBM as
            // its zone.
            newInitImpl = new TAConfigurationTemp(ImplementationProcess, "init", null, InitialStep.GlobalEnv, ImplementationProcess.GetInitialFullDBM());
            // Letting time elapse once here means the starting zone holds every clock valuation
            // reachable by waiting in the initial locations, not only the all-zero point.
            newInitImpl.Delay();

            newInitSpec = new TAConfigurationTemp(SpecificationProcess, "init", null, InitSpecStep.GlobalEnv, SpecificationProcess.GetInitialFullDBM());
            newInitSpec.Delay();
            



        }

        /// <summary>
        /// The starting process that the program will start analyzing/exploring from
        /// </summary>
        public override string StartingProcess
        {
            get { return ImplementationProcess.Name; }
        }

        /// <summary>
        /// The entry specification process
        /// </summary>
        public override string SpecProcess
        {
            get { return SpecificationProcess.Name; }
        }

        #endregion


        #region Assertion Verification Algorithms

        /// <summary>
        /// Picks the search by exact engine name. The antichain variants pair the implementation
        /// with a nondeterministic specification Automata tracked as state sets. The plain and LU
        /// variants use a DeterministicAutomata tracked as single states. DFS and BFS differ only
        /// in stack versus queue. An unmatched name leaves VerificationOutput untouched.
        /// </summary>
        public override void RunVerification()
        {

            if (SelectedEngineName == "On-the-fly Trace Refinement Checking using DFS and LU Antichain")
            {
                // Antichain engines keep the specification nondeterministic and let the search
                // follow sets of its states; only the visited-state store differs between the LU
                // and plain variants.
                Automata spec = BuildAutomata(InitSpecStep);
                VisistedStatesRefinement antichain = new LUAntichainRefinement();

                DFSAntiChain(spec, antichain);
            }
            else if (SelectedEngineName == "On-the-fly Trace Refinement Checking using BFS and LU Antichain")
            {
                Automata spec = BuildAutomata(InitSpecStep);
                VisistedStatesRefinement antichain = new LUAntichainRefinement();

                BFSAntiChain(spec, antichain);
            }
            else if (SelectedEngineName == "On-the-fly Trace Refinement Checking using DFS and Antichain")
            {
                Automata spec = BuildAutomata(InitSpecStep);
                VisistedStatesRefinement antichain = new AntichainRefinement();

                DFSAntiChain(spec, antichain);
            }
            else if (SelectedEngineName == "On-the-fly Trace Refinement Checking using BFS and Antichain")
            {
                Automata spec = BuildAutomata(InitSpecStep);
                VisistedStatesRefinement antichain = new AntichainRefinement();

                BFSAntiChain(spec, antichain);
            }
            else if (SelectedEngineName == "On-the-fly Trace Refinement Checking using DFS and LU")
            {
                // Non-antichain engines first determinize the specification, so each
                // implementation step maps to at most one specification state and a missing
                // successor means refinement fails.
                DeterministicAutomata spec = BuildDeterministicAutomata(InitSpecStep);
                VisistedStatesRefinement antichain = new LURefinement();

                DFSNoAntiChain(spec, antichain);
            }
            else if (SelectedEngineName == "On-the-fly Trace Refinement Checking using BFS and LU")
            {
                DeterministicAutomata spec = BuildDeterministicAutomata(InitSpecStep);
                VisistedStatesRefinement antichain = new LURefinement();

                BFSNoAntiChain(spec, antichain);
            }

            else if (SelectedEngineName == "On-the-fly Trace Refinement Checking using Depth First Search")
            {
                DeterministicAutomata spec = BuildDeterministicAutomata(InitSpecStep);
                VisistedStatesRefinement antichain = new NormalRefinement();

                DFSNoAntiChain(spec, antichain);
            }
            else if (SelectedEngineName == "On-the-fly Trace Refinement Checking using Breadth First Search")
            {
                DeterministicAutomata spec = BuildDeterministicAutomata(InitSpecStep);
                VisistedStatesRefinement antichain = new NormalRefinement();

                BFSNoAntiChain(spec, antichain);



            }

            else if (SelectedEngineName == "On-the-fly Trace Refinement Checking between Two Timed Automata")
            {
                // Invariants must be folded into guards on both processes before the specification
                // is rebuilt, because BuildAutomata copies guard arrays into the built transitions
                // and later shifts their clock IDs.
                ModifyAutomataWithStateInv(newInitImpl);
                ModifyAutomataWithStateInv(newInitSpec);
                // Passing the implementation's clock count makes BuildAutomata renumber
                // specification clocks to sit after the implementation clocks in one combined DBM.
                TimedAutomataBuilded spec = BuildAutomata(newInitSpec, newInitImpl.Automata.ClockMapping.Count);
                TraceInclusionCheckDFSAntiChainWithTime(spec);
            }
            else if (SelectedEngineName == "Your Algorithm Name")
            {
            }
        }
        #region Trace inclusion Checking Between two BA/NFA
        /// <summary>
        /// BFS With AntiChain
        /// </summary>
        /// <param name="spec"></param>
        /// <param name="antichain"></param>
        void BFSAntiChain(Automata spec, VisistedStatesRefinement antichain)
        {
            // Breadth-first trace refinement against a nondeterministic specification. Three
            // queues advance in lockstep, so the n-th entries of each belong together: an
            // implementation configuration, the tau-closed set of specification states that can
            // match it, and the full trace leading to it.
            Queue<ConfigurationBase> queueConfig = new Queue<ConfigurationBase>(1024);
            Queue<NormalizedFAState> queueSpecConfig = new Queue<NormalizedFAState>(1024); //The state of specification given the event
            Queue<List<ConfigurationBase>> queueHistory = new Queue<List<ConfigurationBase>>(1024);

            TAConfiguration config = (TAConfiguration)InitialStep;
            queueConfig.Enqueue(config);
            // The specification starts from the tau-closure of its initial state, so internal
            // specification moves never have to be matched by a visible implementation event.
            queueSpecConfig.Enqueue(new NormalizedFAState(spec.InitialState).TauReachable());
            // Registers the initial pair in the visited store; the result is ignored because the
            // root is always explored.
            antichain.AbleToSkip(config.GetIDNoDBM(), config.GetCurrentStates(), config.DBM, spec.InitialState, config.Automata.dbmInfo);

            // Each queued entry owns its own history list, which is what lets BFS report an exact
            // counterexample without a shared trace.
            List<ConfigurationBase> tmp = new List<ConfigurationBase>();
            tmp.Add(InitialStep);
            queueHistory.Enqueue(tmp);


            while (queueConfig.Count > 0)
            {
                // On cancellation only the state count is recorded and VerificationResult is left
                // as is.
                if (this.CancelRequested) { VerificationOutput.NoOfStates = antichain.GetNumStates(); return; }


                ConfigurationBase conf = queueConfig.Dequeue();
                NormalizedFAState specConf = queueSpecConfig.Dequeue();
                List<ConfigurationBase> history = queueHistory.Dequeue();

                // Implementation successors of this configuration, each carrying its event,
                // discrete state IDs and DBM zone.
                IEnumerable<ConfigurationBase> nextStep = conf.MakeOneMove();

                VerificationOutput.Transitions += nextStep.Count();


                //Apply Tau on both sides.

                foreach (TAConfiguration taIt in nextStep)
                {
                    string config1 = taIt.GetIDNoDBM();
                    string[] config2 = taIt.GetCurrentStates();
                    NormalizedFAState specNextConf = specConf;

                    // A τ step is invisible, so the specification set stays where it is. Any
                    // visible event must be matched by the specification from every state in the
                    // current set.
                    if (taIt.Event != "τ")
                    {
                        specNextConf = specConf.NextWithTauReachable(taIt.Event);
                        // An empty set means no specification state can perform this event after
                        // the same trace. The dequeued history plus this step is therefore a trace
                        // the specification cannot produce, and it is reported at once.
                        if (specNextConf.States.Count == 0)
                        {
                            history.Add(taIt);
                            VerificationOutput.NoOfStates = antichain.GetNumStates();
                            VerificationOutput.CounterExampleTrace = history;
                            VerificationOutput.VerificationResult = VerificationResultType.INVALID;
                            return;
                        }
                    }

                    // Skips the successor when the visited store already holds a pair that covers
                    // it, judged on discrete state, zone and specification set; otherwise the
                    // store records it and it is queued.
                    if (antichain.AbleToSkip(config1, config2, taIt.DBM, specNextConf.States, taIt.Automata.dbmInfo))
                        continue;


                    queueConfig.Enqueue(taIt);
                    queueSpecConfig.Enqueue(specNextConf);

                    // The parent's history is copied, not shared, because sibling successors
                    // extend the same prefix independently.
                    List<ConfigurationBase> al = new List<ConfigurationBase>(history);
                    al.Add(taIt);
                    queueHistory.Enqueue(al);


                }
            }

            // Reaching here means the queue drained without any unmatched visible event.
            VerificationOutput.VerificationResult = VerificationResultType.VALID;
            VerificationOutput.NoOfStates = antichain.GetNumStates();
        }

        void BFSNoAntiChain(DeterministicAutomata spec, VisistedStatesRefinement antichain)
        {
            // Same breadth-first scheme as BFSAntiChain but against a determinized specification,
            // where the specification side is one state and the visited store keys it by the
            // string form of its ID.
            Queue<ConfigurationBase> queueConfig = new Queue<ConfigurationBase>(1024);
            Queue<DeterministicFAState> queueSpecConfig = new Queue<DeterministicFAState>(1024); //The state of specification given the event
            Queue<List<ConfigurationBase>> queueHistory = new Queue<List<ConfigurationBase>>(1024);

            TAConfiguration config = (TAConfiguration)InitialStep;
            queueConfig.Enqueue(config);
            queueSpecConfig.Enqueue(spec.InitialState);
            // The deterministic specification state is passed as its ID string, unlike the
            // set-based variants, which pass the state set itself.
            antichain.AbleToSkip(config.GetIDNoDBM(), config.GetCurrentStates(), config.DBM, spec.InitialState.GetID().ToString(), config.Automata.dbmInfo);

            List<ConfigurationBase> tmp = new List<ConfigurationBase>();
            tmp.Add(InitialStep);
            queueHistory.Enqueue(tmp);


            while (queueConfig.Count > 0)
            {
                if (this.CancelRequested) { VerificationOutput.NoOfStates = antichain.GetNumStates(); return; }

                ConfigurationBase conf = queueConfig.Dequeue();
                DeterministicFAState specConf = queueSpecConfig.Dequeue();
                List<ConfigurationBase> history = queueHistory.Dequeue();

                IEnumerable<ConfigurationBase> nextStep = conf.MakeOneMove();

                VerificationOutput.Transitions += nextStep.Count();


                //Apply Tau on both sides.

                foreach (TAConfiguration taIt in nextStep)
                {
                    string config1 = taIt.GetIDNoDBM();
                    string[] config2 = taIt.GetCurrentStates();
                    DeterministicFAState specNextConf = specConf;

                    if (taIt.Event != "τ")
                    {
                        // Next returns null when the deterministic specification has no transition
                        // on this event, which is the failure case below.
                        specNextConf = specConf.Next(taIt.Event);
                        if (Object.Equals(specNextConf, null))
                        {
                            history.Add(taIt);
                            VerificationOutput.NoOfStates = antichain.GetNumStates();
                            VerificationOutput.CounterExampleTrace = history;
                            VerificationOutput.VerificationResult = VerificationResultType.INVALID;
                            return;
                        }
                    }

                    if (antichain.AbleToSkip(config1, config2, taIt.DBM, specNextConf.GetID().ToString(), taIt.Automata.dbmInfo))
                        continue;


                    queueConfig.Enqueue(taIt);
                    queueSpecConfig.Enqueue(specNextConf);

                    List<ConfigurationBase> al = new List<ConfigurationBase>(history);
                    al.Add(taIt);
                    queueHistory.Enqueue(al);


                }
            }

            VerificationOutput.VerificationResult = VerificationResultType.VALID;
            VerificationOutput.NoOfStates = antichain.GetNumStates();


        }

        /// <summary>
        /// DFS With AntiChain
        /// </summary>
        /// <param name="spec"></param>
        /// <param name="antichain"></param>
        void DFSAntiChain(Automata spec, VisistedStatesRefinement antichain)
        {
            // Depth-first trace refinement against a nondeterministic specification. Instead of a
            // history list per entry, one shared trace (VerificationOutput.CounterExampleTrace) is
            // kept. Each stacked entry carries its depth so the trace can be cut back when the
            // search backtracks.
            Stack<ConfigurationBase> stackConf = new Stack<ConfigurationBase>(1024);
            Stack<NormalizedFAState> stackSpecConf = new Stack<NormalizedFAState>(1024);

            TAConfiguration config = (TAConfiguration)this.InitialStep;
            stackConf.Push(config);
            stackSpecConf.Push(new NormalizedFAState(spec.InitialState).TauReachable());
            antichain.AbleToSkip(config.GetIDNoDBM(), config.GetCurrentStates(), config.DBM, spec.InitialState, config.Automata.dbmInfo);

            // Depth of each stacked configuration along the current path; the root is depth 0 and
            // each child is its parent's depth plus one.
            Stack<int> stackHistoryIndex = new Stack<int>(1024);
            stackHistoryIndex.Push(0);

            // Kept parallel to CounterExampleTrace: entry k records the depth of trace element k,
            // which is what the backtracking loop compares against.
            List<int> historyIndex = new List<int>(1024); //The element of nth will be the index no. of nth element of VerificationOutput.CounterExampleTrace
            while (stackConf.Count > 0)
            {
                if (this.CancelRequested) { VerificationOutput.NoOfStates = antichain.GetNumStates(); return; }


                ConfigurationBase conf = stackConf.Pop();
                NormalizedFAState specConf = stackSpecConf.Pop();
                int currentIndex = stackHistoryIndex.Pop();

                // Backtracking: every trace entry at the popped depth or deeper belongs to a
                // finished branch. Example: depths [0,1,2,3]; popping a depth-2 sibling removes
                // the entries at depths 3 and 2, leaving [0,1] before this configuration is
                // appended. The depth-0 case is skipped because the depth list is still empty when
                // the root is popped.
                if (currentIndex > 0)
                {
                    while (historyIndex[historyIndex.Count - 1] >= currentIndex)
                    {
                        //UP one step
                        int last = historyIndex.Count - 1;
                        historyIndex.RemoveAt(last);
                        VerificationOutput.CounterExampleTrace.RemoveAt(last);
                    }
                }

                // After trimming, the trace is exactly the path from the root to conf, so a
                // failure found below only needs the failing step appended.
                VerificationOutput.CounterExampleTrace.Add(conf);
                historyIndex.Add(currentIndex);

                IEnumerable<ConfigurationBase> nextStep = conf.MakeOneMove();

                VerificationOutput.Transitions += nextStep.Count();


                //Apply Tau on both sides.

                foreach (TAConfiguration taIt in nextStep)
                {
                    string config1 = taIt.GetIDNoDBM();
                    string[] config2 = taIt.GetCurrentStates();

                    NormalizedFAState specNextConf = specConf;

                    if (taIt.Event != "τ")
                    {
                        // The next specification set is the tau-closure of the states reachable on
                        // this visible event from any state in the current set.
                        specNextConf = specConf.NextWithTauReachable(taIt.Event);
                        if (specNextConf.States.Count == 0)
                        {
                            // The shared trace already ends with conf, so appending the unmatched
                            // step makes it a complete counterexample.
                            VerificationOutput.CounterExampleTrace.Add(taIt);
                            VerificationOutput.NoOfStates = antichain.GetNumStates();
                            VerificationOutput.VerificationResult = VerificationResultType.INVALID;
                            return;
                        }
                    }

                    if (antichain.AbleToSkip(config1, config2, taIt.DBM, specNextConf.States, taIt.Automata.dbmInfo))
                        continue;


                    stackConf.Push(taIt);
                    stackSpecConf.Push(specNextConf);
                    // Children are one level deeper than the configuration being expanded; this is
                    // what drives the trimming on later pops.
                    stackHistoryIndex.Push(currentIndex + 1);

                }


            }

            VerificationOutput.VerificationResult = VerificationResultType.VALID;
            VerificationOutput.NoOfStates = antichain.GetNumStates();
        }

        public void DFSNoAntiChain(DeterministicAutomata spec, VisistedStatesRefinement antichain)
        {
            // Depth-first counterpart of BFSNoAntiChain. It uses the same depth-indexed trace
            // trimming as DFSAntiChain, with one deterministic specification state per stack entry
            // instead of a set.
            Stack<ConfigurationBase> stackConf = new Stack<ConfigurationBase>(1024);
            Stack<DeterministicFAState> stackSpecConf = new Stack<DeterministicFAState>(1024);

            TAConfiguration config = (TAConfiguration)this.InitialStep;
            stackConf.Push(config);
            stackSpecConf.Push(spec.InitialState);
            antichain.AbleToSkip(config.GetIDNoDBM(), config.GetCurrentStates(), config.DBM, spec.InitialState.GetID().ToString(), config.Automata.dbmInfo);

            Stack<int> stackHistoryIndex = new Stack<int>(1024);
            stackHistoryIndex.Push(0);

            List<int> historyIndex = new List<int>(1024); //The element of nth will be the index no. of nth element of VerificationOutput.CounterExampleTrace
            while (stackConf.Count > 0)
            {

                if (this.CancelRequested) { VerificationOutput.NoOfStates = antichain.GetNumStates(); return; }


                ConfigurationBase conf = stackConf.Pop();
                DeterministicFAState specConf = stackSpecConf.Pop();
                int currentIndex = stackHistoryIndex.Pop();

                if (currentIndex > 0)
                {
                    while (historyIndex[historyIndex.Count - 1] >= currentIndex)
                    {
                        //UP one step
                        int last = historyIndex.Count - 1;
                        historyIndex.RemoveAt(last);
                        VerificationOutput.CounterExampleTrace.RemoveAt(last);
                    }
                }

                VerificationOutput.CounterExampleTrace.Add(conf);
                historyIndex.Add(currentIndex);

                IEnumerable<ConfigurationBase> nextStep = conf.MakeOneMove();

                VerificationOutput.Transitions += nextStep.Count();


                //Apply Tau on both sides.

                foreach (TAConfiguration taIt in nextStep)
                {
                    string config1 = taIt.GetIDNoDBM();
                    string[] config2 = taIt.GetCurrentStates();

                    DeterministicFAState specNextConf = specConf;

                    if (taIt.Event != "τ")
                    {
                        specNextConf = specConf.Next(taIt.Event);
                        // A null successor means the determinized specification cannot perform
                        // this visible event, so the current path plus this step is a
                        // counterexample.
                        if (Object.Equals(specNextConf, null))
                        {
                            VerificationOutput.CounterExampleTrace.Add(taIt);
                            VerificationOutput.NoOfStates = antichain.GetNumStates();
                            VerificationOutput.VerificationResult = VerificationResultType.INVALID;
                            return;
                        }
                    }


                    if (antichain.AbleToSkip(config1, config2, taIt.DBM, specNextConf.GetID().ToString(), taIt.Automata.dbmInfo))
                        continue;

                    stackConf.Push(taIt);
                    stackSpecConf.Push(specNextConf);
                    stackHistoryIndex.Push(currentIndex + 1);

                }


            }

            VerificationOutput.VerificationResult = VerificationResultType.VALID;
            VerificationOutput.NoOfStates = antichain.GetNumStates();
        }
        #endregion
        #region Assertion Verification Algorithms between two TA
        /// <summary>
        /// Rewrites the guards of every automaton in the configuration's network in place. Each
        /// invariant of a state is added to every outgoing transition's guard. It is also added to
        /// each incoming transition's guard unless that transition resets the invariant's clock. A
        /// constraint whose text already appears in the guard is not added again, so calling this
        /// twice adds nothing the second time.
        /// </summary>
        public void ModifyAutomataWithStateInv(ConfigurationBase initStep)
        {
            foreach (TimedAutomaton ta in (initStep as TAConfigurationTemp).Automata.ListOfAutomata)
            {
                foreach (State state in ta.States)
                {
                    if (state.Invariants != null)
                    {
                        foreach (ClockConstraint invar in state.Invariants)
                        {
                            ClockConstraint constraint = invar;
                            // Outgoing transitions may only fire while the source state's
                            // invariant still holds, so the invariant is conjoined to their
                            // guards.
                            if (state.OutgoingTransitions != null)
                            {
                                foreach (Transition trans in state.OutgoingTransitions)
                                {
                                    bool exist = false;
                                    if (trans.ClockGuardCondition != null)
                                    {
                                        foreach (ClockConstraint guard in trans.ClockGuardCondition)
                                        {
                                            ClockConstraint constraint2 = guard;
                                            // Duplicates are detected by comparing constraint
                                            // text, not object identity, so an equal constraint
                                            // built elsewhere still counts as present.
                                            if (constraint.ToString() == constraint2.ToString())
                                            {
                                                exist = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!exist)
                                    {
                                        List<ClockConstraint> tempList = new List<ClockConstraint>();
                                        if (trans.ClockGuardCondition != null)
                                        {
                                            tempList.AddRange(trans.ClockGuardCondition);
                                        }

                                        tempList.Add(constraint);
                                        // The guard array is replaced rather than grown, because
                                        // arrays are fixed size; the new array keeps the old
                                        // constraints first and appends the invariant.
                                        trans.ClockGuardCondition = tempList.ToArray();
                                    }


                                }
                            }

                        }
                        // Incoming transitions are found by scanning every transition of the
                        // automaton for this target state, and only for states that have
                        // invariants.
                        foreach (Transition trans in ta.Transitions)
                        {
                            if (trans.ToState.Equals(state))
                            {
                                List<short> resetClockList = new List<short>();
                                if (trans.ResetClockIDs != null)
                                {
                                    resetClockList.AddRange(trans.ResetClockIDs);
                                }
                                if (state.Invariants != null)
                                {
                                    foreach (ClockConstraint invar in state.Invariants)
                                    {
                                        ClockConstraint constraint = invar;
                                        // A clock reset by the transition starts at zero on entry,
                                        // so an invariant on it is not conjoined to the incoming
                                        // guard.
                                        if (!resetClockList.Contains(constraint.ClockID))
                                        {
                                            bool exist = false;
                                            if (trans.ClockGuardCondition != null)
                                            {
                                                foreach (ClockConstraint guard in trans.ClockGuardCondition)
                                                {
                                                    ClockConstraint constraint2 = guard;
                                                    if (constraint.ToString() == constraint2.ToString())
                                                    {
                                                        exist = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (!exist)
                                            {
                                                List<ClockConstraint> tempList = new List<ClockConstraint>();
                                                if (trans.ClockGuardCondition != null)
                                                {
                                                    tempList.AddRange(trans.ClockGuardCondition);
                                                }

                                                tempList.Add(constraint);
                                                trans.ClockGuardCondition = tempList.ToArray();
                                            }


                                        }
                                    }
                                }

                            }

                        }


                    }


                }


            }

        }

        public bool CheckTimeRefinementWithoutExtraplation(FullDBM currentDBM, Transition transition, List<KeyValuePair<DeterminedState, Transition>> specState, Dictionary<string, short> currentMapping)
        {
            // Decides whether every valuation allowed by the implementation transition is also
            // allowed by at least one specification transition. It works on a copy of the zone
            // narrowed by the implementation guard, without extrapolation. It then intersects that
            // zone with the complement of each specification guard. If nothing survives, the
            // specification covers it and the method returns true.
            FullDBM temp = currentDBM.Clone();
            if (transition.ClockGuardCondition != null)
            {
                foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                {
                    // Implementation guards are applied with their own clock IDs directly, because
                    // implementation clocks keep their numbers in the combined DBM.
                    temp.AddConstraintWithoutExtrapolation(constraint.ClockID, constraint.Operator, constraint.IntValue);
                }
            }

            // Each specification guard becomes its complement in disjunctive form: a list of
            // alternative conjunctions, any one of which falsifies that guard.
            List<List<ClockConstraint[]>> subSpec = new List<List<ClockConstraint[]>>();
            foreach (KeyValuePair<DeterminedState, Transition> pa in specState)
            {
                subSpec.Add(GetComplementation(pa.Value.ClockGuardCondition));
            }

            List<FullDBM> tempList = new List<FullDBM>();
            tempList.Add(temp);

            // Each round intersects every surviving zone with each alternative of one complement,
            // so after all rounds the list holds the parts of the implementation zone outside
            // every specification guard. A specification transition with no guard has an empty
            // complement and empties the list immediately.
            foreach (List<ClockConstraint[]> guardConditionCon in subSpec)
            {
                List<FullDBM> nextList = new List<FullDBM>();
                foreach (FullDBM tempDBM in tempList)
                {
                    foreach (ClockConstraint[] con in guardConditionCon)
                    {
                        FullDBM nextDBM = tempDBM.Clone();
                        foreach (ClockConstraint c in con)
                        {
                            // Specification constraints name clocks by their built-automaton ID
                            // and a DetID. The current mapping turns "ClockID-DetID" into a column
                            // of the combined DBM, and a key missing from the mapping throws.
                            nextDBM.AddConstraintWithoutExtrapolation(currentMapping[c.ClockID.ToString() + "-" + c.DetID], c.Operator, c.IntValue);
                        }
                        // Empty zones are dropped, so each branch only carries valuations that
                        // really escape the guards seen so far.
                        if (!nextDBM.IsConstraintNotSatisfied())
                        {
                            nextList.Add(nextDBM);
                        }
                    }

                }
                tempList = nextList;
            }

            // No surviving zone means no implementation valuation lies outside all specification
            // guards.
            if (tempList.Count == 0)
            {
                return true;
            }

            return false;

        }

        public bool CheckTimeRefinement(FullDBM implDBM, List<KeyValuePair<DeterminedState, Transition>> specState, Dictionary<string, short> currentMapping)
        {
            // Same coverage test as CheckTimeRefinementWithoutExtraplation, but it takes the zone
            // as given, with no implementation guard applied, and uses AddConstraint instead of
            // the non-extrapolating variant. The incoming DBM is cloned before each constraint, so
            // the caller's zone is not changed.
            List<List<ClockConstraint[]>> subSpec = new List<List<ClockConstraint[]>>();
            foreach (KeyValuePair<DeterminedState, Transition> pa in specState)
            {
                subSpec.Add(GetComplementation(pa.Value.ClockGuardCondition));
            }

            List<FullDBM> tempList = new List<FullDBM>();
            tempList.Add(implDBM);

            foreach (List<ClockConstraint[]> guardConditionCon in subSpec)
            {
                List<FullDBM> nextList = new List<FullDBM>();
                foreach (FullDBM tempDBM in tempList)
                {

                    foreach (ClockConstraint[] con in guardConditionCon)
                    {
                        FullDBM nextDBM = tempDBM.Clone();
                        foreach (ClockConstraint c in con)
                        {
                            nextDBM.AddConstraint(currentMapping[c.ClockID.ToString() + "-" + c.DetID], c.Operator, c.IntValue);
                        }
                        if (!nextDBM.IsConstraintNotSatisfied())
                        {
                            nextList.Add(nextDBM);
                        }
                    }
                }
                tempList = nextList;
            }

            if (tempList.Count == 0)
            {
                return true;
            }

            return false;

        }

        public List<ClockConstraint[]> GetComplementation(ClockConstraint[] clockGuardCondition)
        {
            // A missing or empty guard stands for "always true", whose complement is empty, so an
            // empty list of alternatives is returned.
            if (clockGuardCondition == null || clockGuardCondition.Length == 0)
            {
                return new List<ClockConstraint[]>();
            }
            // Slot i holds the negation of constraint i, which is one constraint, or two for an
            // equality.
            Dictionary<int, List<ClockConstraint>> dictionary = new Dictionary<int, List<ClockConstraint>>();
            List<List<ClockConstraint>> listOfClockConstraintArray = new List<List<ClockConstraint>>();
            for (int i = 0; i < clockGuardCondition.Length; i++)
            {
                dictionary.Add(i, this.NegateClockConstraint(clockGuardCondition[i]));
            }

            // Every mask except all-ones chooses which constraints stay as written (bit set) and
            // which are negated (bit clear); all-ones would be the guard itself. Example: [x<=5,
            // y>=2] gives mask 0 {x>5, y<2}, mask 1 {x<=5, y<2} and mask 2 {x>5, y>=2}. Together
            // these cover exactly the valuations that break the guard.
            for (int mask = 0; mask < Math.Pow(2, clockGuardCondition.Length) - 1; mask++)
            {
                List<List<ClockConstraint>> combinations = new List<List<ClockConstraint>>();
                combinations.Add(new List<ClockConstraint>());
                for (int j = 0; j < clockGuardCondition.Length; j++)
                {
                    int bit = Convert.ToInt32(Math.Pow(2, j));
                    if ((mask & bit) == 0)
                    {
                        // A single-constraint negation is appended to every partial conjunction
                        // built so far for this mask.
                        if (dictionary[j].Count == 1)
                        {
                            foreach (List<ClockConstraint> item in combinations)
                            {
                                item.AddRange(dictionary[j]);
                            }
                        }
                        else if (dictionary[j].Count == 2)
                        {
                            // A two-way negation (x>c or x<c) doubles the partial conjunctions.
                            // The copies are made before either branch is extended, so one half
                            // gets the first alternative and the other half the second.
                            List<List<ClockConstraint>> copies = new List<List<ClockConstraint>>();
                            foreach (List<ClockConstraint> item in combinations)
                            {
                                List<ClockConstraint> copy = new List<ClockConstraint>();
                                if (item != null && item.Count != 0)
                                {
                                    foreach (ClockConstraint constraint in item)
                                    {
                                        copy.Add(constraint);
                                    }
                                }
                                copies.Add(copy);
                            }
                            foreach (List<ClockConstraint> item in combinations)
                            {
                                item.Add(dictionary[j][0]);
                            }
                            foreach (List<ClockConstraint> item in copies)
                            {
                                item.Add(dictionary[j][1]);
                            }
                            combinations.AddRange(copies);
                        }
                    }
                    else if ((mask & bit) == bit)
                    {
                        // A set bit keeps the original constraint in every partial conjunction for
                        // this mask.
                        foreach (List<ClockConstraint> item in combinations)
                        {
                            item.Add(clockGuardCondition[j]);
                        }
                    }
                }
                listOfClockConstraintArray.AddRange(combinations);
            }
            List<ClockConstraint[]> result = new List<ClockConstraint[]>();
            foreach (List<ClockConstraint> item in listOfClockConstraintArray)
            {
                result.Add(item.ToArray());
            }
            return result;
        }

        /// <summary>
        /// Returns the negation of one clock constraint as a list of alternatives: &lt;= becomes
        /// &gt;, &gt;= becomes &lt;, &lt; becomes &gt;=, and &gt; becomes &lt;=. Every other
        /// operator is treated as equality and yields two alternatives. Clock expression, ID, bound
        /// and DetID are carried over unchanged.
        /// </summary>
        public List<ClockConstraint> NegateClockConstraint(ClockConstraint c)
        {
            List<ClockConstraint> list = new List<ClockConstraint>();
            if (c.Operator == TimerOperationType.LessThanOrEqualTo)
            {
                list.Add(new ClockConstraint(c.ClockExpression, c.ClockID, TimerOperationType.GreaterThan, c.IntValue, c.DetID));
            }
            else
            {
                if (c.Operator == TimerOperationType.GreaterThanOrEqualTo)
                {
                    list.Add(new ClockConstraint(c.ClockExpression, c.ClockID, TimerOperationType.LessThan, c.IntValue, c.DetID));
                }
                else
                {
                    if (c.Operator == TimerOperationType.LessThan)
                    {
                        list.Add(new ClockConstraint(c.ClockExpression, c.ClockID, TimerOperationType.GreaterThanOrEqualTo, c.IntValue, c.DetID));
                    }
                    else
                    {
                        if (c.Operator == TimerOperationType.GreaterThan)
                        {
                            list.Add(new ClockConstraint(c.ClockExpression, c.ClockID, TimerOperationType.LessThanOrEqualTo, c.IntValue, c.DetID));
                        }
                        else
                        {
                            // Any remaining operator is split into "greater than" and "less than"
                            // the same bound, which is why GetComplementation handles slots
                            // holding two constraints.
                            list.Add(new ClockConstraint(c.ClockExpression, c.ClockID, TimerOperationType.GreaterThan, c.IntValue, c.DetID));
                            list.Add(new ClockConstraint(c.ClockExpression, c.ClockID, TimerOperationType.LessThan, c.IntValue, c.DetID));
                        }
                    }
                }
            }
            return list;
        }

        public bool Delay(FullDBM DBM, TAConfigurationTemp config)
        {
            // Lets time pass in the given DBM, in place, unless some current state of the
            // configuration is committed or urgent, where time may not advance. It returns false
            // only when the delayed zone turns out empty; a blocked delay still returns true.
            bool knowUnsat =false ;
            for (int i = 0; i < config.CurrentStates.Count; i++)
            {
                if (config.CurrentStates[i].IsCommitted)
                {
                    knowUnsat = true;
                    break;
                }

                if (config.CurrentStates[i].IsUrgent)
                {

                    knowUnsat = true;
                    break;

                }

            }
            if (!knowUnsat)
            {

                // The caller's DBM object is modified, so the zone pushed afterwards is the
                // delayed one.
                DBM.Delay();
                if (DBM.IsConstraintNotSatisfied())
                    return false;
            }
 
            return true;


        }
        

        /// <summary>
        /// Builds an explicit automaton of the specification's discrete behaviour by a depth-first
        /// walk from initStep. Configurations are keyed by their ID without DBM, and a StateTA is
        /// made the first time an ID is seen. A second pass shifts every guard and reset clock ID
        /// by number, so specification clocks follow the implementation's in the combined DBM.
        /// </summary>
        public TimedAutomataBuilded BuildAutomata(ConfigurationBase initStep, int number)
        {
            TAConfigurationTemp tempInit = (initStep as TAConfigurationTemp);
            Dictionary<string, StateTA> mapping = new Dictionary<string, StateTA>();
            Stack<TAConfigurationTemp> stack = new Stack<TAConfigurationTemp>(1024);
            stack.Push(tempInit);

            TimedAutomataBuilded result = new TimedAutomataBuilded();


            // Any committed or urgent state anywhere in the specification makes the build reserve
            // an extra clock, which is passed to the move generator below.
            bool hasUrgency = false;
            foreach(TimedAutomaton ta in this.SpecificationProcess.ListOfAutomata)
            {
                foreach(State s in ta.States)
                {
                    if(s.IsCommitted || s.IsUrgent)
                    {
                        hasUrgency = true;
                    }
                }
            }

            // The clock mapping is copied entry by entry, so adding the extra clock does not touch
            // the specification's own mapping.
            result.ClockMapping = new Dictionary<string, short>();
            foreach (KeyValuePair<string, short> ker in this.SpecificationProcess.ClockMapping)
            {
                result.ClockMapping.Add(ker.Key, ker.Value);

            }

            if (hasUrgency)
            {
                // The extra clock is numbered one past the current count (three clocks give ID 4),
                // and each bound array grows by one slot holding 0 for it.
                result.ClockMapping.Add("dummyClock", (short)(result.ClockMapping.Count + 1));
                result.ClockLowerValues = new int[SpecificationProcess.dbmInfo.ClockLowerValues.Length + 1];
                result.ClockMaxValues = new int[SpecificationProcess.dbmInfo.ClockMaxValues.Length + 1];
                result.ClockUpperValues = new int[SpecificationProcess.dbmInfo.ClockUpperValues.Length + 1];

                for (int i = 0; i < result.ClockLowerValues.Length - 1; i++)
                {

                    result.ClockLowerValues[i] = SpecificationProcess.dbmInfo.ClockLowerValues[i];
                    result.ClockMaxValues[i] = SpecificationProcess.dbmInfo.ClockMaxValues[i];
                    result.ClockUpperValues[i] = SpecificationProcess.dbmInfo.ClockUpperValues[i];
                }

                //Dummy Clock

                result.ClockLowerValues[result.ClockLowerValues.Length - 1] = 0;
                result.ClockMaxValues[result.ClockMaxValues.Length - 1] = 0;
                result.ClockUpperValues[result.ClockUpperValues.Length - 1] = 0;

            }
            else
            {
                // Without urgency, the bound arrays are straight copies of the specification's.
                result.ClockLowerValues = new int[SpecificationProcess.dbmInfo.ClockLowerValues.Length];
                result.ClockMaxValues = new int[SpecificationProcess.dbmInfo.ClockMaxValues.Length];
                result.ClockUpperValues = new int[SpecificationProcess.dbmInfo.ClockUpperValues.Length];

                for (int i = 0; i < result.ClockLowerValues.Length; i++)
                {

                    result.ClockLowerValues[i] = SpecificationProcess.dbmInfo.ClockLowerValues[i];
                    result.ClockMaxValues[i] = SpecificationProcess.dbmInfo.ClockMaxValues[i];
                    result.ClockUpperValues[i] = SpecificationProcess.dbmInfo.ClockUpperValues[i];
                }

            }




            // The first added state becomes the single initial state; its ID-without-DBM is mapped
            // to it so revisits find it.
            result.AddState(tempInit.CurrentStates);
            result.SetInitialState(result.States[0]);

            mapping.Add(tempInit.GetIDNoDBM(), result.InitialState[0]);
            do
            {
                // Each popped configuration already has a StateTA in the mapping, because it is
                // only pushed when its state is created.
                TAConfigurationTemp temp = stack.Pop();
                StateTA state = mapping[temp.GetIDNoDBM()];
                Dictionary<Transition, TAConfigurationTemp > dict = new Dictionary<Transition, TAConfigurationTemp>();
                if (hasUrgency)
                {
                    // The extra clock's ID is handed over when urgency exists; -1 is passed
                    // otherwise.
                    dict = temp.MakeOneMoveWithoutDBMAndAddDummyClock(result.ClockMapping["dummyClock"]);
                }
                else
                {
                    dict = temp.MakeOneMoveWithoutDBMAndAddDummyClock(-1);
                }

                foreach (KeyValuePair<Transition, TAConfigurationTemp > pair in dict)
                {

                    string id = pair.Value.GetIDNoDBM();
                    StateTA next;
                    // A configuration seen before reuses its state and is not pushed again, which
                    // keeps the walk finite over the discrete state space.
                    if (mapping.ContainsKey(id))
                    {
                        next = mapping[id];
                    }
                    else
                    {
                        next = result.AddState(pair.Value.CurrentStates);
                        stack.Push(pair.Value);
                        mapping.Add(id, next);
                    }
                    // Every move gets an edge, including moves back to known states, and the edge
                    // keeps the original Transition object as its label.
                    result.AddTransition(state, pair.Value.Event, next, pair.Key);
                }
            } while (stack.Count > 0);
            // Second pass: walks all states reachable from the initial states, visiting each once
            // by ID, and renumbers the clocks on each outgoing transition.
            List<int> tempList = new List<int>();
            Stack<StateTA> tempStackState = new Stack<StateTA>();
            foreach (StateTA state in result.InitialState)
            {
                if (!tempList.Contains(state.ID))
                {
                    tempList.Add(state.ID);
                    tempStackState.Push(state);

                }
            }
            do
            {
                StateTA state = tempStackState.Pop();
                Dictionary<string, List<KeyValuePair<Transition, StateTA>>> outgoing = state.OutgoingTrans;
                foreach (KeyValuePair<string, List<KeyValuePair<Transition, StateTA>>> pair in outgoing)
                {
                    foreach (KeyValuePair<Transition, StateTA> exe in pair.Value)
                    {
                        // Clock IDs are shifted in place on the constraint objects themselves.
                        // Example: with 2 implementation clocks, specification clock 1 becomes 3.
                        foreach (ClockConstraint cons in exe.Key.ClockGuardCondition)
                        {
                            cons.ClockID += (short)number;
                        }
                        List<short> newResetClockIDs = new List<short>();
                        foreach (short id in exe.Key.ResetClockIDs)
                        {
                            newResetClockIDs.Add((short)(id + number));
                        }
                        exe.Key.ResetClockIDs = newResetClockIDs.ToArray();

                        // A state is pushed only the first time its ID is met, so the shift pass
                        // ends even with cycles.
                        if (!tempList.Contains(exe.Value.ID))
                        {
                            tempList.Add(exe.Value.ID);
                            tempStackState.Push(exe.Value);

                        }


                    }
                }

            } while (tempStackState.Count > 0);


            return result;

        }


        /// <summary>
        /// DFS With AntiChain
        /// </summary>
        /// <param name="spec"></param>
        public void TraceInclusionCheckDFSAntiChainWithTime(TimedAutomataBuilded spec)
        {


            // Depth-first trace inclusion between two timed automata sharing one DBM. Each stack
            // entry pairs an implementation configuration with a determinized specification state,
            // a zone and a clock mapping. Successors are kept only if every implementation move is
            // matched by the specification in both event and timing. Coverage is recorded in an
            // antichain. The trace uses the same depth-based trimming as DFSAntiChain.
            Stack<int> stackHistoryIndex = new Stack<int>(1024);
            stackHistoryIndex.Push(0);

            List<int> historyIndex = new List<int>(1024); 
            List<ConfigurationBase> hist = new List<ConfigurationBase>();

            Stack<TAConfigurationTemp> stackConf = new Stack<TAConfigurationTemp>(1024);
            Stack<DeterminedState> stackSpecConf = new Stack<DeterminedState>(1024);
            Stack<FullDBM> stackDBM = new Stack<FullDBM>();
            Stack<Dictionary<string, short>> stackMapping = new Stack<Dictionary<string, short>>();


            AntiChainForTA antichain = new AntiChainForTA();
            Dictionary<string, StateWithActiveClock> newDictMapping = new Dictionary<string, StateWithActiveClock>();



            // One DBM holds all clocks: the implementation's first, then the specification's, plus
            // one more entry.
            FullDBM temp = new FullDBM(ImplementationProcess.ClockMapping.Count + spec.ClockMapping.Count + 1);
            ImplementationProcess.dbmInfo.ClockLowerValues.CopyTo(temp.ClockLowerValues, 0);
            ImplementationProcess.dbmInfo.ClockMaxValues.CopyTo(temp.ClockMaxValues, 0);
            ImplementationProcess.dbmInfo.ClockUpperValues.CopyTo(temp.ClockUpperValues, 0);
            // Specification bounds from index 1 on are copied after the implementation block.
            // Example: with 2 implementation clocks, specification index 1 goes to slot 3 and
            // index 2 to slot 4; index 0 is not copied.
            for (int i = 1; i < spec.ClockLowerValues.Length; i++)
            {
                temp.ClockLowerValues[ImplementationProcess.ClockMapping.Count + i] = spec.ClockLowerValues[i];
                temp.ClockMaxValues[ImplementationProcess.ClockMapping.Count + i] = spec.ClockMaxValues[i];
                temp.ClockUpperValues[ImplementationProcess.ClockMapping.Count + i] = spec.ClockUpperValues[i];
            }
            // The starting zone is delayed once so it holds every valuation reached by waiting
            // from the start.
            temp.Delay();
            // The combined bounds are copied into the shared static lists and the implementation
            // clock count into FullDBM's static field, replacing whatever an earlier run left
            // there.
            ClockLowerValues = new List<int>();
            ClockMaxValues = new List<int>();
            ClockUpperValues = new List<int>();
            ClockLowerValues.AddRange(temp.ClockLowerValues);
            ClockMaxValues.AddRange(temp.ClockMaxValues);
            ClockUpperValues.AddRange(temp.ClockUpperValues);
            FullDBM.implClockNumber = (short)ImplementationProcess.ClockMapping.Count;

            
            // Keys have the form "clock-DetID". Implementation clocks map to themselves with DetID
            // 1; the assertion checks each implementation clock's name equals its number.
            // Specification clocks are added below under their shifted numbers.
            Dictionary<string, short> initalImplMapping = new Dictionary<string, short>();
            foreach(KeyValuePair<string,short> pa in ImplementationProcess.ClockMapping)
            {
                Debug.Assert(pa.Key == pa.Value.ToString());
                initalImplMapping.Add(pa.Value + "-1", pa.Value);
            }

            // Every shifted specification clock starts active, and each gets a "-1" entry in the
            // same initial mapping.
            Dictionary<short, int> activeClock = new Dictionary<short, int>();
            foreach(KeyValuePair<string,short> pa in spec.ClockMapping)
            {
                
                short newClockNumber = (short)(pa.Value + ImplementationProcess.ClockMapping.Count);
                activeClock.Add(newClockNumber, 1); 
                initalImplMapping.Add(newClockNumber + "-1", newClockNumber); 
            }



            // One start entry is pushed for each specification initial state. All of them share
            // the same initial DBM and mapping objects.
            foreach (StateTA spa in spec.InitialState)
            {
                //Normalize State
                StateWithActiveClock normalizedState = new StateWithActiveClock(spa, activeClock, (short)(ImplementationProcess.ClockMapping.Count + 1) );
                List<StateWithActiveClock> listOfNormalizedState = new List<StateWithActiveClock>();
                listOfNormalizedState.Add(normalizedState);
                DeterminedState dState = new DeterminedState(listOfNormalizedState, temp);
                dState.mapping = initalImplMapping;

                stackConf.Push((TAConfigurationTemp)newInitImpl);
                stackSpecConf.Push(dState);
                stackDBM.Push(temp);
                stackMapping.Push(initalImplMapping);


                // The start pairs are entered into the antichain so later configurations they
                // cover are pruned.
                antichain.AddWithRename(newInitImpl, dState);

                // Normalized specification states are kept by ID so MakeOneMove below can reuse
                // them.
                newDictMapping.Add(normalizedState.GetID(), normalizedState);
            }



            // All five stacks are pushed and popped together, so their tops always describe the
            // same search node.
            while (stackConf.Count > 0)
            {
                if (this.CancelRequested) { VerificationOutput.NoOfStates = antichain.GetNoOfStates(); return; }
                TAConfigurationTemp conf = stackConf.Pop();
                DeterminedState specConf = stackSpecConf.Pop();
                FullDBM implDBM = stackDBM.Pop();
                Dictionary<string, short> currentMapping = stackMapping.Pop();
                int currentIndex = stackHistoryIndex.Pop();

                // Same trimming as the other depth-first searches: trace entries at the popped
                // depth or deeper are removed before conf is appended, and the root's depth 0
                // skips it.
                if (currentIndex > 0)
                {
                    while (historyIndex[historyIndex.Count - 1] >= currentIndex)
                    {
                        //Go up the stack
                        int last = historyIndex.Count - 1;
                        historyIndex.RemoveAt(last);
                        hist.RemoveAt(last);
                    }
                }

                hist.Add(conf);
                historyIndex.Add(currentIndex);

                // Implementation successors are produced from the current zone, each paired with
                // the transition that produced it, so its guard can be checked.
                List<KeyValuePair<TAConfigurationTemp, Transition>> nextStep = conf.MakeOneMoveWithTrans(implDBM);

                VerificationOutput.Transitions += nextStep.Count();


                //Apply Tau on both sides.

                foreach (KeyValuePair<TAConfigurationTemp, Transition> taIt in nextStep)
                {
                    // Asks the specification, from its current determinized state, for every way
                    // to follow this implementation step. Each result pairs a next state with the
                    // specification transition used, or null.
                    List<KeyValuePair<DeterminedState, Transition>> specNextConf = specConf.MakeOneMove(taIt, implDBM, currentMapping, newDictMapping, (short)(ImplementationProcess.ClockMapping.Count+1));

                    // No matching specification move at all means the trace so far plus this step
                    // is outside the specification.
                    if (specNextConf.Count == 0)
                    {
                        hist.Add(taIt.Key);
                        VerificationOutput.NoOfStates += antichain.GetNoOfStates();
                        VerificationOutput.CounterExampleTrace = hist;
                        VerificationOutput.VerificationResult = VerificationResultType.INVALID;

                        return;

                    }



                    // A single successor with a null transition is accepted without a timing test.
                    // Otherwise the implementation's guarded zone must be covered by the union of
                    // the matched specification guards.
                    if ((specNextConf.Count == 1 && specNextConf[0].Value == null )|| this.CheckTimeRefinementWithoutExtraplation(implDBM, taIt.Value, specNextConf, currentMapping))
                    {

                        foreach (KeyValuePair<DeterminedState, Transition> next in specNextConf)
                        {
                            // A successor whose zone becomes empty after delay is dropped. Its DBM
                            // is delayed in place, and that delayed zone is the one pushed.
                            if (this.Delay(next.Key.DBM, taIt.Key))
                            {
                                // The antichain returns true only for a pair it does not already
                                // cover; only then is the node explored.
                                if (antichain.AddWithRename(taIt.Key, next.Key) == true)
                                {
                                    stackConf.Push(taIt.Key);
                                    stackSpecConf.Push(next.Key);
                                    stackDBM.Push(next.Key.DBM);
                                    stackMapping.Push(next.Key.mapping);
                                    stackHistoryIndex.Push(currentIndex + 1);
                                }
                            }

                        }

                    }
                    else
                    {
                        // The event can be matched but not at every clock valuation the
                        // implementation allows, so this step is reported as a timing
                        // counterexample.
                        hist.Add(taIt.Key);
                        VerificationOutput.NoOfStates += antichain.GetNoOfStates();
                        VerificationOutput.CounterExampleTrace = hist;
                        VerificationOutput.VerificationResult = VerificationResultType.INVALID;

                        return;

                    }

                }
            }

            // The stacks emptied without an unmatched or untimely step.
            VerificationOutput.VerificationResult = VerificationResultType.VALID;
            VerificationOutput.NoOfStates = antichain.GetNoOfStates();
        }
        #endregion
        #endregion
    }
}
