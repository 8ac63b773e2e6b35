/*
 * Decides whether a timed-automata process is deterministic on its visible events. Initialize
 * prepares a delayed initial configuration, and RunVerification then chains BuildAutomata and
 * Determining. BuildAutomata unfolds the discrete state graph without zones, adds a helper clock
 * to every transition, and removes τ edges through τ-closures. Determining runs a subset
 * construction in which each clock may exist as several numbered copies, tracked in a FullDBM
 * whose indices come from a "clock-copy" string mapping. Where edges share a label,
 * GetDeterminedStates splits successors using guard complements from GetComplementation. The clock
 * bound lists kept in fields link Determining to BuildUltimateDBM.
 */
using System;
using System.Collections.Generic;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.Ultility;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using System.Collections;
using System.Linq;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.LTS;
using PAT.TA.LTS;
using System.Diagnostics;


namespace PAT.TA.Assertions
{
    /// <summary>
    /// Uses the Process given at construction both to build the initial configuration and to supply
    /// clock data, and writes its result into VerificationOutput.
    /// </summary>
    public class TAAssertionDeterminism : AssertionDeterminism
    {
        /// <summary>
        /// The timed automata under check; BuildAutomata changes its transitions in place through
        /// AddDummyClock.
        /// </summary>
        private TimedAutomata Process;
        /// <summary>
        /// These three lists hold per-clock bounds indexed by clock ID and include the helper
        /// clock. Determining fills them and BuildUltimateDBM reads them when it gives a newly
        /// reset clock copy its bounds, so BuildUltimateDBM depends on Determining having run
        /// first.
        /// </summary>
        private List<int> ClockLowerValues;
        private List<int> ClockMaxValues;
        private List<int> ClockUpperValues;

        public TAAssertionDeterminism(TimedAutomata processDef)
        {
            this.Process = processDef;
        }

        /// <summary>
        /// Runs the base initialization before building InitialStep, because the initial
        /// configuration needs the specification's valuation. It then offers the BDD engine for
        /// every admissible behaviour, but only when the process is both closed and BDD encodable.
        /// </summary>
        public override void Initialize(PAT.Common.Classes.ModuleInterface.SpecificationBase spec)
        {
            base.Initialize(spec);

            Specification thisSpec = spec as Specification;

            // The initial configuration uses the event "init", a clone of the global variables and
            // the process's initial full DBM, and is then delayed so the initial zone admits time
            // elapsing.
            this.InitialStep = new TAConfigurationTemp(Process, "init", null, thisSpec.SpecValuation.GetVariableClone(Process.GetGlobalVariables()), Process.GetInitialFullDBM());
            ((TAConfigurationTemp)this.InitialStep).Delay();

            foreach (AddimissibleBehavior addBehavior in ModelCheckingOptions.AddimissibleBehaviors)
            {
                if (Process.IsClosed && Process.IsBDDEncodable)
                {
                    addBehavior.VerificationEngines.Add("Symbolic Model Checking using BDD");
                }
            }
        }

        public override string StartingProcess
        {
            get { return Process.Name; }
        }

        /// <summary>
        /// Verification runs in two stages: first a τ-free discrete automaton is built, then a
        /// zone-based subset construction over it sets NoOfStates and VerificationResult.
        /// </summary>
        public override void RunVerification()
        {
            TimedAutomataBuilded automata = BuildAutomata(InitialStep);
            Determining(automata);
        }

        /// <summary>
        /// The first phase is a depth-first search over configurations, keyed by their ID without
        /// DBM, that records every discrete move in fullAutomata. The second phase copies the
        /// states reachable from the initial τ-closure into result: every visible edge is
        /// redirected to each state in its target's closure, and all τ edges are dropped. The
        /// StateTA objects are shared between both automata, and their outgoing tables get
        /// replaced.
        /// </summary>
        public TimedAutomataBuilded BuildAutomata(ConfigurationBase initStep)
        {
            TAConfigurationTemp initialConfiguration = initStep as TAConfigurationTemp;
            // States are identified by GetIDNoDBM, so configurations that differ only in their
            // zone become the same StateTA; zones are handled later in Determining.
            Dictionary<string, StateTA> visitedStates = new Dictionary<string, StateTA>();
            Stack<TAConfigurationTemp> workingStack = new Stack<TAConfigurationTemp>(1024);
            workingStack.Push(initialConfiguration);

            TimedAutomataBuilded fullAutomata = new TimedAutomataBuilded();
            fullAutomata.ClockMapping = new Dictionary<string, short>();
            foreach (KeyValuePair<string, short> pair in Process.ClockMapping)
            {
                fullAutomata.ClockMapping.Add(pair.Key, pair.Value);
            }
            // The helper clock's ID is the mapping count plus one, taken before it is added; with
            // clocks mapped to 1 and 2, "dummyClock" gets 3.
            fullAutomata.ClockMapping.Add("dummyClock", (short)(fullAutomata.ClockMapping.Count + 1));

            // Each bound array is one entry longer than the process's array, and the extra last
            // entry belongs to the helper clock.
            fullAutomata.ClockLowerValues = new int[Process.dbmInfo.ClockLowerValues.Length + 1];
            fullAutomata.ClockMaxValues = new int[Process.dbmInfo.ClockMaxValues.Length + 1];
            fullAutomata.ClockUpperValues = new int[Process.dbmInfo.ClockUpperValues.Length + 1];
            // The loop runs up to the new length minus one, so it copies every entry of the
            // process's arrays. The last slot then gets 0 for all three bounds.
            for (int i = 0; i < fullAutomata.ClockLowerValues.Length - 1; i++)
            {
                fullAutomata.ClockLowerValues[i] = Process.dbmInfo.ClockLowerValues[i];
                fullAutomata.ClockMaxValues[i] = Process.dbmInfo.ClockMaxValues[i];
                fullAutomata.ClockUpperValues[i] = Process.dbmInfo.ClockUpperValues[i];
            }
            fullAutomata.ClockLowerValues[fullAutomata.ClockLowerValues.Length - 1] = 0;
            fullAutomata.ClockMaxValues[fullAutomata.ClockMaxValues.Length - 1] = 0;
            fullAutomata.ClockUpperValues[fullAutomata.ClockUpperValues.Length - 1] = 0;

            // Transitions are mutated before exploration starts, so every move generated below
            // already carries the helper clock's reset and, where it applies, its urgency guard.
            foreach (TimedAutomaton automaton in initialConfiguration.Automata.ListOfAutomata)
            {
                AddDummyClock(automaton, fullAutomata.ClockMapping["dummyClock"]);
            }

            // The first added state becomes States[0] and is made the single initial state of
            // fullAutomata.
            fullAutomata.AddState(initialConfiguration.CurrentStates);
            fullAutomata.SetInitialState(fullAutomata.States[0]);
            visitedStates.Add(initialConfiguration.GetIDNoDBM(), fullAutomata.InitialState[0]);

            do
            {
                TAConfigurationTemp currentConfiguration = workingStack.Pop();
                StateTA currentState = visitedStates[currentConfiguration.GetIDNoDBM()];
                // Successors are computed without zones, so each discrete move becomes one edge
                // keyed by its Transition, which also holds the guard and resets used later.
                Dictionary<Transition, TAConfigurationTemp> nextMoves = currentConfiguration.MakeOneMoveWithoutDBM();
                foreach (KeyValuePair<Transition, TAConfigurationTemp> move in nextMoves)
                {
                    StateTA nextState;
                    string nextID = move.Value.GetIDNoDBM();
                    // A configuration already seen is linked rather than pushed again, which
                    // bounds the search by the number of distinct discrete IDs.
                    if (visitedStates.ContainsKey(nextID))
                    {
                        nextState = visitedStates[nextID];
                    }
                    else
                    {
                        nextState = fullAutomata.AddState(move.Value.CurrentStates);
                        workingStack.Push(move.Value);
                        visitedStates.Add(nextID, nextState);
                    }
                    // Every move adds an edge even when its target was seen before, so the full
                    // graph, including τ edges, is kept for the closure step.
                    fullAutomata.AddTransition(currentState, move.Value.Event, nextState, move.Key);
                    Debug.WriteLine(currentConfiguration.GetIDNoDBM() + "(" + currentState.ID + ")--" + move.Value.Event + "-->" + nextID + "(" + nextState.ID + ")");
                }
            } while (workingStack.Count > 0);

            //remove the tau transitions by connecting each state with the states reachable through tau steps
            TimedAutomataBuilded result = new TimedAutomataBuilded();
            // result takes the same mapping and bound arrays by reference rather than copies, so
            // both automata share them.
            result.ClockMapping = fullAutomata.ClockMapping;
            result.ClockLowerValues = fullAutomata.ClockLowerValues;
            result.ClockMaxValues = fullAutomata.ClockMaxValues;
            result.ClockUpperValues = fullAutomata.ClockUpperValues;

            List<int> addedStateIDs = new List<int>();
            Stack<StateTA> pendingStates = new Stack<StateTA>();
            // Closures are computed for every reachable state before any τ edge is removed below.
            Dictionary<int, List<StateTA>> tauClosures = new Dictionary<int, List<StateTA>>();
            Stack<StateTA> closureStack = new Stack<StateTA>();
            foreach (StateTA initialState in fullAutomata.InitialState)
            {
                closureStack.Push(initialState);
            }
            // This search follows all edges, τ and visible, from the initial states, so a closure
            // exists for every state that the rewiring loop below can reach.
            while (closureStack.Count > 0)
            {
                StateTA closureState = closureStack.Pop();
                if (tauClosures.ContainsKey(closureState.ID))
                {
                    continue;
                }
                // Each closure is stored once per state ID; a state popped a second time is
                // skipped by the check above.
                tauClosures.Add(closureState.ID, closureState.TauReachable());
                foreach (List<KeyValuePair<Transition, StateTA>> closureEdges in closureState.OutgoingTrans.Values)
                {
                    foreach (KeyValuePair<Transition, StateTA> closureEdge in closureEdges)
                    {
                        if (!tauClosures.ContainsKey(closureEdge.Value.ID))
                        {
                            closureStack.Push(closureEdge.Value);
                        }
                    }
                }
            }
            // Every member of every initial state's closure becomes an initial state of result, so
            // Determining starts from the whole set at once.
            foreach (StateTA initialState in fullAutomata.InitialState)
            {
                List<StateTA> reachable = tauClosures[initialState.ID];
                foreach (StateTA state in reachable)
                {
                    if (!addedStateIDs.Contains(state.ID))
                    {
                        addedStateIDs.Add(state.ID);
                        pendingStates.Push(state);
                        result.AddState(state);
                        result.SetInitialState(state);
                    }
                }
            }

            // Each state is processed once: a state is pushed only when its ID first enters
            // addedStateIDs.
            do
            {
                StateTA state = pendingStates.Pop();
                // The old edge table is kept in a local while the state gets a fresh empty one, so
                // the loop reads the original edges while the rewired ones are written.
                Dictionary<string, List<KeyValuePair<Transition, StateTA>>> oldTransitions = state.OutgoingTrans;
                state.OutgoingTrans = new Dictionary<string, List<KeyValuePair<Transition, StateTA>>>();
                foreach (KeyValuePair<string, List<KeyValuePair<Transition, StateTA>>> eventTransitions in oldTransitions)
                {
                    // Edges labelled "τ" are skipped here, and reaching their targets is already
                    // covered by the closures used for visible edges.
                    if (eventTransitions.Key != "τ")
                    {
                        foreach (KeyValuePair<Transition, StateTA> transition in eventTransitions.Value)
                        {
                            // Each visible edge goes to every state of its target's closure; a
                            // closure state not added yet is added and explored.
                            foreach (StateTA target in tauClosures[transition.Value.ID])
                            {
                                if (!addedStateIDs.Contains(target.ID))
                                {
                                    result.AddState(target);
                                    addedStateIDs.Add(target.ID);
                                    pendingStates.Push(target);
                                }
                                // The original Transition travels with each rewired edge, so its
                                // guard and resets still apply to the new target.
                                result.AddTransition(state, eventTransitions.Key, target, transition.Key);
                                Debug.WriteLine(state + "--" + eventTransitions.Key + "-->" + target);
                            }
                        }
                    }
                }
            } while (pendingStates.Count > 0);

            return result;
        }

        /// <summary>
        /// Walks the automaton's graph from its initial state. Every outgoing transition gets a
        /// reset of the given clock, so that clock always measures time since the last discrete
        /// step. Transitions leaving urgent or committed states also get a guard requiring that
        /// clock to equal 0, which forbids any delay there.
        /// </summary>
        public void AddDummyClock(TimedAutomaton automaton, short clockID)
        {
            List<string> visitedStates = new List<string>();
            Stack<State> pendingStates = new Stack<State>();
            pendingStates.Push(automaton.InitialState);
            do
            {
                State state = pendingStates.Pop();
                // The state ID is recorded when the state is popped, so a successor is pushed only
                // if it was not recorded yet at that moment.
                visitedStates.Add(state.ID);
                foreach (Transition transition in state.OutgoingTransitions)
                {
                    // The new equality guard is placed first, and any existing guards follow it; a
                    // null guard array becomes an array holding just that equality.
                    if (state.IsUrgent || state.IsCommitted)
                    {
                        ClockConstraint urgentConstraint = new ClockConstraint((Expression)null, clockID, TimerOperationType.Equals, 0);
                        List<ClockConstraint> guards = new List<ClockConstraint>();
                        guards.Add(urgentConstraint);
                        if (transition.ClockGuardCondition != null)
                        {
                            guards.AddRange(transition.ClockGuardCondition);
                        }
                        transition.ClockGuardCondition = guards.ToArray();
                    }

                    List<short> resetClocks = new List<short>();
                    if (transition.ResetClockIDs != null)
                    {
                        resetClocks.AddRange(transition.ResetClockIDs);
                    }
                    // The helper clock is appended after any existing resets, and a null reset
                    // array becomes a single-entry one.
                    resetClocks.Add(clockID);
                    transition.ResetClockIDs = resetClocks.ToArray();

                    if (!visitedStates.Contains(transition.ToState.ID))
                    {
                        pendingStates.Push(transition.ToState);
                    }
                }
            } while (pendingStates.Count > 0);
        }

        /// <summary>
        /// Runs a subset construction over the τ-free automaton. A DeterminedState pairs a list of
        /// locations, each with the copy number it uses for every clock, with a zone whose indices
        /// come from its "clockID-copy" mapping. Successors are grouped by label, states are
        /// deduplicated by GetID, and the result is VALID only if every produced successor holds
        /// exactly one location.
        /// </summary>
        public void Determining(TimedAutomataBuilded automata)
        {
            HashSet<string> distinctStates = new HashSet<string>();
            bool deterministic = true;
            Stack<DeterminedState> watingList = new Stack<DeterminedState>(1024);

            // At the start every clock, including the helper clock, uses copy 1.
            Dictionary<short, int> initialActiveClocks = new Dictionary<short, int>();
            foreach (KeyValuePair<string, short> pair in automata.ClockMapping)
            {
                initialActiveClocks.Add(pair.Value,1);
            }

            // The zone has one index per clock plus the reference index 0; with three clocks, the
            // dimension is 4.
            FullDBM initialDBM = new FullDBM(automata.ClockMapping.Count + 1);
            initialDBM.ClockLowerValues = automata.ClockLowerValues;
            initialDBM.ClockMaxValues = automata.ClockMaxValues;
            initialDBM.ClockUpperValues = automata.ClockUpperValues;
            initialDBM.Delay();
            // The field lists are filled from the automaton's bound arrays so BuildUltimateDBM can
            // look up bounds by clock ID when it creates reset copies.
            ClockLowerValues = new List<int>();
            ClockMaxValues = new List<int>();
            ClockUpperValues = new List<int>();
            ClockLowerValues.AddRange(automata.ClockLowerValues);
            ClockMaxValues.AddRange(automata.ClockMaxValues);
            ClockUpperValues.AddRange(automata.ClockUpperValues);


            // One determinised start holds every initial location (the τ-closure of the start).
            List<StateWithActiveClock> tempList1 = new List<StateWithActiveClock>();
            foreach (StateTA stateTA in automata.InitialState)
            {
                StateWithActiveClock stateWithActiveClock = new StateWithActiveClock(stateTA, initialActiveClocks);
                tempList1.Add(stateWithActiveClock);
            }
            DeterminedState determinedState = new DeterminedState(tempList1, initialDBM);
            // Keys have the form "clockID-copyNumber"; at the start "3-1" maps to index 3, so each
            // clock's copy 1 sits at its own ID.
            determinedState.mapping = new Dictionary<string, short>();

            foreach (KeyValuePair<string, short> pair in automata.ClockMapping)
            {
                determinedState.mapping.Add(pair.Value + "-1", pair.Value);
            }
            watingList.Push(determinedState);
            // States are marked as seen when pushed, not when popped, so no state ID ever enters
            // the waiting stack twice.
            distinctStates.Add(determinedState.GetID());

            while (watingList.Count > 0)
            {
                if (CancelRequested)
                    VerificationOutput.NoOfStates = distinctStates.Count;
                DeterminedState currentState = watingList.Pop();
                List<DeterminedState> tobeDetermined = new List<DeterminedState>();
                List<string> tempStr = new List<string>();

                #region passed the digit clock and do operation on it
                // Each label is handled once per determinised state, even when several member
                // locations offer it.
                foreach (StateWithActiveClock stateWithActiveClock in currentState.statesActive)
                {
                    foreach (KeyValuePair<string, List<KeyValuePair<Transition, StateTA>>> outgoingTrans in stateWithActiveClock.states.OutgoingTrans)
                    {
                        // tempStr records labels already handled in this state, so the edges of a
                        // later location with the same label were already collected by the scan
                        // below.
                        if (!tempStr.Contains(outgoingTrans.Key))
                        {
                            tempStr.Add(outgoingTrans.Key);
                            // The label needs splitting when the current location has more than
                            // one edge for it, or when another member location also offers it;
                            // otherwise a single edge yields one successor directly.
                            bool IsTobeProcessed = false;
                            Dictionary<StateWithActiveClock, List<KeyValuePair<Transition, StateTA>>> temp = new Dictionary<StateWithActiveClock, List<KeyValuePair<Transition, StateTA>>>();
                            temp.Add(stateWithActiveClock, outgoingTrans.Value);

                            //if statement to check if the clock guard should be further processed

                            if (outgoingTrans.Value.Count > 1)
                            {
                                IsTobeProcessed = true;
                            }
                            // Every other member location that offers the label adds its full edge
                            // list, together with its own copy numbers, to temp.
                            foreach (StateWithActiveClock WithActiveClock1 in currentState.statesActive)
                            {
                                if (WithActiveClock1 != stateWithActiveClock)
                                {
                                    if (WithActiveClock1.states.OutgoingTrans.ContainsKey(outgoingTrans.Key))
                                    {
                                        IsTobeProcessed = true;
                                        temp.Add(WithActiveClock1, WithActiveClock1.states.OutgoingTrans[outgoingTrans.Key]);
                                    }
                                }
                            }

                            // With several edges competing, GetDeterminedStates returns one
                            // successor for each satisfiable combination of guards taken and
                            // guards negated, computed on the current zone and mapping.
                            if (IsTobeProcessed)
                            {
                                tobeDetermined.AddRange(GetDeterminedStates(temp, currentState.DBM, currentState.mapping));
                            }
                            else
                            {
                                FullDBM tempDBM;
                                tempDBM = currentState.DBM.Clone();
                                // Each guard constraint is mapped to a zone index through the
                                // location's active copy of that clock; for clock 2 on copy 3 the
                                // key is "2-3".
                                if (outgoingTrans.Value[0].Key.ClockGuardCondition != null)
                                {
                                    foreach (ClockConstraint clk in outgoingTrans.Value[0].Key.ClockGuardCondition)
                                    {
                                        tempDBM.AddConstraint(currentState.mapping[clk.ClockID + "-" + stateWithActiveClock.activeClock[clk.ClockID]], clk.Operator, clk.IntValue);
                                    }
                                }
                                // An unsatisfiable guard yields no successor for this label.
                                if (!tempDBM.IsConstraintNotSatisfied())
                                {
                                    // With a single location, every clock has exactly one copy, so
                                    // the new zone needs the active-clock count plus one for the
                                    // reference.
                                    FullDBM newDBM = new FullDBM(stateWithActiveClock.activeClock.Count + 1);
                                    StateWithActiveClock tempWithActiveClock = new StateWithActiveClock(outgoingTrans.Value[0].Value, new Dictionary<short, int>());
                                    Dictionary<string, short> dictionaryLocalMapping = new Dictionary<string, short>();
                                    List<string> oldState = new List<string>();
                                    Dictionary<short, List<int>> tempDictionaryActiveClock = new Dictionary<short, List<int>>();
                                    // A clock the edge resets goes back to copy 1, with a fresh
                                    // value; any other clock keeps its copy number and is listed
                                    // in oldState so its zone entries are carried over.
                                    foreach (KeyValuePair<short, int> pair2 in stateWithActiveClock.activeClock)
                                    {
                                        if (outgoingTrans.Value[0].Key.ResetClockIDs != null && outgoingTrans.Value[0].Key.ResetClockIDs.Contains(pair2.Key))
                                        {
                                            tempDictionaryActiveClock.Add(pair2.Key, new List<int>() { 1 });
                                            tempWithActiveClock.activeClock.Add(pair2.Key, 1);
                                        }
                                        else
                                        {
                                            tempDictionaryActiveClock.Add(pair2.Key, new List<int>() { pair2.Value });
                                            oldState.Add(pair2.Key + "-" + pair2.Value);

                                            tempWithActiveClock.activeClock.Add(pair2.Key, pair2.Value);
                                        }
                                    }
                                    short x = 1;
                                    //newDBM.dimention doesnt contain that much entries because it doesnt contain the whohle entries.
                                    //it only contains some of them so need a new counter to know how many clocks where added into the state
                                    for (short i = 1; i <= tempDictionaryActiveClock.Count; i++)
                                    {
                                        // Keys are read from 1 up to Count, so clock IDs must run
                                        // without gaps from 1, or the lookup throws
                                        // KeyNotFoundException. With clocks {1:1, 2:1, 3:1} and
                                        // clock 2 reset, the mapping is "1-1"→1, "2-1"→2, "3-1"→3
                                        // and oldState is ["1-1","3-1"].
                                        tempDictionaryActiveClock[i].Sort();

                                        foreach (int z in tempDictionaryActiveClock[i])
                                        {
                                            dictionaryLocalMapping.Add(i + "-" + z, x);
                                            x++;
                                        }
                                    }
                                    // Entries for kept clocks are copied from tempDBM; a reset
                                    // copy is not listed in oldState and is initialised from the
                                    // reference row and column.
                                    BuildUltimateDBM(newDBM, dictionaryLocalMapping, tempDBM, oldState, tempDictionaryActiveClock, currentState.mapping);
                                    // The successor zone is delayed so it covers every time elapse
                                    // allowed after the step.
                                    newDBM.Delay();
                                    List<StateWithActiveClock> temp1 = new List<StateWithActiveClock>();
                                    temp1.Add(tempWithActiveClock);
                                    DeterminedState tempState1 = new DeterminedState(temp1, newDBM);
                                    tempState1.mapping = dictionaryLocalMapping;
                                    tobeDetermined.Add(tempState1);
                                }

                            }
                        }
                    }

                }
                #endregion

                /// checking if the determined state had been processed before
                foreach (var state in tobeDetermined)
                {
                    // This check runs on every successor produced, including ones already seen, so
                    // any successor that holds more than one location makes the result INVALID.
                    deterministic &= state.statesActive.Count == 1;
                    string stateStr = state.GetID();
                    if (!distinctStates.Contains(stateStr))
                    {
                        watingList.Push(state);
                        distinctStates.Add(stateStr);
                    }

                }
            }
                // The count is the number of distinct determinised states. A determinised state
                // holding two locations means one event led to both: not deterministic.
                VerificationOutput.NoOfStates = distinctStates.Count;
                VerificationOutput.VerificationResult = deterministic ? VerificationResultType.VALID : VerificationResultType.INVALID;

        }

        /// <summary>
        /// Splits a label's competing edges into successors. Edges are first grouped by guard ID
        /// relative to each location's active copies. Every bit pattern over the n groups then
        /// chooses, for each group, either its guard or the guard's complement, which expands into
        /// a list of constraint conjunctions. Each satisfiable conjunction becomes one
        /// DeterminedState. All targets of the chosen groups appear in it, with their reset clocks
        /// moved to new copy numbers.
        /// </summary>
        public List<DeterminedState> GetDeterminedStates(Dictionary<StateWithActiveClock, List<KeyValuePair<Transition, StateTA>>> tobeDetermined, FullDBM DBM, Dictionary<string, short> oldMapping)
        {
            List<DeterminedState> results = new List<DeterminedState>();
            List<Transition> distinctTransitions = new List<Transition>();
            List<List<KeyValuePair<Transition, StateTA>>> determinedConfiguration = new List<List<KeyValuePair<Transition, StateTA>>>();
            List<List<ClockConstraint[]>> guardConditions = new List<List<ClockConstraint[]>>();
            List<List<Dictionary<short, int>>> activeclocks = new List<List<Dictionary<short, int>>>();
            List<List<StateWithActiveClock>> involvedStates = new List<List<StateWithActiveClock>>();
            List<string> holdingConditions = new List<string>();
            foreach (var trans in tobeDetermined)
            {
                foreach (KeyValuePair<Transition, StateTA> pair in trans.Value)
                {
                    bool containConditions = false;
                    int index = -1;
                    // Edges whose guards produce the same ID under their location's copy numbers
                    // fall into one group, because they are enabled under exactly the same zone
                    // condition.
                    string conditions = pair.Key.GetClockConstraintsID(trans.Key.activeClock);
                    for (int i = 0; i < holdingConditions.Count; i++)
                    {
                        if (conditions == holdingConditions[i])
                        {
                            containConditions = true;
                            index = i;
                            break;
                        }
                    }
                    if (containConditions)
                    {
                        // The rebuilt Transition takes the location's active copies, so each guard
                        // constraint can be resolved through its DetID in the old mapping.
                        Transition tran = new Transition(pair.Key.ClockGuardCondition, pair.Key.ResetClockIDs, trans.Key.activeClock);
                        determinedConfiguration[index].Add(new KeyValuePair<Transition, StateTA>(tran, pair.Value));
                        activeclocks[index].Add(trans.Key.activeClock);
                        involvedStates[index].Add(trans.Key);

                    }
                    else
                    {
                        holdingConditions.Add(conditions);
                        Transition tran = new Transition(pair.Key.ClockGuardCondition, pair.Key.ResetClockIDs, trans.Key.activeClock);
                        distinctTransitions.Add(tran);
                        determinedConfiguration.Add(new List<KeyValuePair<Transition, StateTA>>() { new KeyValuePair<Transition, StateTA>(tran, pair.Value) });
                        activeclocks.Add(new List<Dictionary<short, int>>() { trans.Key.activeClock });
                        involvedStates.Add(new List<StateWithActiveClock>() { trans.Key });
                    }
                }
            }
            // An edge group whose guard has an empty complement, meaning a null or empty guard, is
            // always enabled, so any pattern that negates that group is impossible.
            List<int> errorList = new List<int>();

            /// To actually calcualte the complementation. We'll find the exponential of the numbers of complementation all the current complementation states.
            /// convert the binary to integer. That number will then be compair with all the index where we saved somethin that is true, we know it is the index 
            /// where we saved the states that will move the DBM to the error state, so we need to neglect them. 
            foreach (Transition trans in distinctTransitions)
            {
                List<ClockConstraint[]> complemented = GetComplementation(trans.ClockGuardCondition);
                if (complemented.Count == 0)
                {
                    // The entry is 2 raised to this group's index, since guardConditions.Count
                    // equals that index before the Add; group 2 gives 4.
                    errorList.Add((int)Math.Pow(2, guardConditions.Count));
                }
                guardConditions.Add(complemented);
            }

            //for each number from 1 to our number of complementations
            for (int i = 1; i < Math.Pow(2, distinctTransitions.Count); i++)
            {
                bool IsWithinErrorList = false;
                //to check if the number is within the errorlist
                foreach (int er in errorList)
                {
                    // A pattern is skipped when it clears the bit of an always-enabled group. With
                    // two groups and group 0 unguarded, errorList is [1], pattern 2 (binary 10) is
                    // skipped, and patterns 1 and 3 are kept.
                    if ((i & er) == 0)
                    {
                        IsWithinErrorList = true;
                        break;
                    }
                }
                //if it is within the errorlist a.k.a it will finally lead to the error state, continue to next number
                if (IsWithinErrorList)
                {
                    continue;
                }

                //if it is one of the combination to become the next state, then move to next step
                List<List<ClockConstraint>> Combination = new List<List<ClockConstraint>>();
                // Combination is a list of conjunctions whose union forms the condition for this
                // pattern. It starts as a single empty conjunction, which every later step extends
                // or multiplies.
                Combination.Add(new List<ClockConstraint>());
                //the stateswithactiveclock fto be appended to the DeterminedState
                List<StateWithActiveClock> stateWithActive = new List<StateWithActiveClock>();
                //Strucure to hold all the clocks that exist. It can also be described as the actual mapping
                Dictionary<short, List<int>> tempAllClocks = new Dictionary<short, List<int>>();
                //structure that holds the relations between all the old clocks with the clocks it will holdin the future.
                Dictionary<StateWithActiveClock, List<short>> dictionaryTransitionClockReset = new Dictionary<StateWithActiveClock, List<short>>();
                // Bit j of the pattern decides group j: a set bit means its guard is taken, and a
                // clear bit means it is negated through its complement.
                for (int j = 0; j < distinctTransitions.Count; j++)
                {
                    int index = Convert.ToInt32(Math.Pow(2, j));
                    if ((i & index) == 0)
                    {
                        //if the complemented state is just one state, then just append it to the clockguardconditions.
                        if (guardConditions[j].Count == 1)
                        {
                            foreach (List<ClockConstraint> combination in Combination)
                            {
                                // A complement with one alternative is appended to every
                                // conjunction, so the number of conjunctions does not change.
                                combination.AddRange(guardConditions[j][0]);
                            }

                        }

                        //if the complementaion are two, then they will branch into a new state, two state. That means one of the original number can remain around.
                        //therefore what we practicallu do will be to duplicate the statespace, one will hold the first number and the second state will hold the second number. To do this, we need to
                        //first duplicate the original statespace. Then combine old statespace with the first number, followed by the new statespace with the second number
                        //if there is more than two complements, due to the nature of two complements, there can only be two number complement and more complements will follow through the loop. 
                        // what this means is the is always splitting every complements in two and the state will diverge into 2^n where n is the number of complements. 
                        if (guardConditions[j].Count > 1)
                        {
                            // guardTemp holds untouched copies of the current conjunctions. The
                            // originals get alternative 0, and for each further alternative a
                            // fresh copy of guardTemp gets that alternative and is added, so k
                            // alternatives multiply the count by k. For example, [[]] with
                            // alternatives [a],[b] becomes [[a],[b]].
                            List<List<ClockConstraint>> guardTemp = new List<List<ClockConstraint>>();
                            foreach (List<ClockConstraint> combination in Combination)
                            {
                                List<ClockConstraint> one = combination;
                                List<ClockConstraint> tempList = new List<ClockConstraint>();
                                if (one != null && one.Count != 0)
                                {
                                    foreach (var item in one)
                                    {
                                        tempList.Add(item);
                                    }
                                }
                                guardTemp.Add(tempList);
                            }
                            foreach (List<ClockConstraint> combination in Combination)
                            {
                                List<ClockConstraint> one = combination;
                                one.AddRange(guardConditions[j][0]);
                            }
                            for (int z = 0; z < guardConditions[j].Count - 1; z++)
                            {
                                List<List<ClockConstraint>> tempList = new List<List<ClockConstraint>>();
                                foreach (var item in guardTemp)
                                {
                                    List<ClockConstraint> one = item;
                                    List<ClockConstraint> tempList1 = new List<ClockConstraint>();
                                    if (one != null && one.Count != 0)
                                    {
                                        foreach (var item1 in one)
                                        {
                                            tempList1.Add(item1);
                                        }
                                    }
                                    tempList.Add(tempList1);
                                }
                                foreach (var item in tempList)
                                {
                                    List<ClockConstraint> one = item;
                                    one.AddRange(guardConditions[j][z + 1]);
                                }
                                Combination.AddRange(tempList);
                            }
                        }
                    }
                    //to check if the compleemntation is the actual conditions. in that case we need to take care of clock reset and active set within the stateWithActiveClock
                    else if ((i & index) == index)
                    {
                        // Each edge in a taken group yields one target location with its own copy
                        // table.
                        for (int z = 0; z < determinedConfiguration[j].Count; z++)
                        {
                            StateWithActiveClock tempActiveClock = new StateWithActiveClock(determinedConfiguration[j][z].Value, new Dictionary<short, int>());
                            dictionaryTransitionClockReset.Add(tempActiveClock, new List<short>());
                            foreach (KeyValuePair<short, int> pair in activeclocks[j][z])
                            {
                                // A reset clock is left out of the target's table here and gets
                                // its copy number after every group has been read.
                                if (determinedConfiguration[j][z].Key.ResetClockIDs != null && determinedConfiguration[j][z].Key.ResetClockIDs.Contains(pair.Key))
                                {
                                    dictionaryTransitionClockReset[tempActiveClock].Add(pair.Key);
                                    continue;
                                }
                                // tempAllClocks collects every surviving copy number per clock
                                // across all taken targets; these copies keep their zone entries.
                                if (!tempAllClocks.ContainsKey(pair.Key))
                                {
                                    tempAllClocks.Add(pair.Key, new List<int>());
                                }
                                if (!tempAllClocks[pair.Key].Contains(pair.Value))
                                {
                                    tempAllClocks[pair.Key].Add(pair.Value);
                                }
                                tempActiveClock.activeClock.Add(pair.Key, pair.Value);
                            }
                            stateWithActive.Add(tempActiveClock);

                            //need to isplit anohter time for different clcoks
                            foreach (List<ClockConstraint> combination in Combination)
                            {
                                List<ClockConstraint> one = combination;
                                // The group's guard is appended to every conjunction once for each
                                // edge in the group.
                                if (distinctTransitions[j].ClockGuardCondition != null)
                                {
                                    one.AddRange(distinctTransitions[j].ClockGuardCondition);
                                }
                            }
                        }
                    }
                }
                // Each reset clock gets a single new copy number, shared by every target that
                // resets it. The number is 1 if no target keeps a copy of that clock; otherwise it
                // is the lowest unused number.
                Dictionary<short, int> dictionaryNumberOfReset = new Dictionary<short, int>();
                foreach (KeyValuePair<StateWithActiveClock, List<short>> pair in dictionaryTransitionClockReset)
                {
                    foreach (short item in pair.Value)
                    {
                        short tempItem = item;

                        if (!dictionaryNumberOfReset.ContainsKey(tempItem))
                        {
                            int i1;
                            if (!tempAllClocks.ContainsKey(tempItem))
                            {
                                i1 = 1;

                            }
                            else
                            {
                                // If copies [1,2] of a clock survive, the reset copy gets 3; if
                                // only [2] survives, it gets 1.
                                i1 = FindAvailableClock(tempAllClocks[tempItem]);
                            }

                            dictionaryNumberOfReset.Add(tempItem, i1);
                            foreach (KeyValuePair<StateWithActiveClock, List<short>> pair1 in dictionaryTransitionClockReset)
                            {
                                if (pair1.Value.Contains(tempItem))
                                {
                                    pair1.Key.activeClock.Add(tempItem, i1);
                                }
                            }

                        }
                    }
                }
                // allClocks1 lists only the surviving copies, taken before the reset copies are
                // added, and BuildUltimateDBM copies zone entries for exactly these.
                List<string> allClocks1 = new List<string>();
                foreach (KeyValuePair<short, List<int>> pair in tempAllClocks)
                {
                    foreach (int i1 in pair.Value)
                    {
                        int tempI1 = i1;
                        string tostring = pair.Key + "-" + tempI1;
                        allClocks1.Add(tostring);
                    }
                }
                // Reset copies are added to tempAllClocks only now, so they get indices in the new
                // mapping without being treated as carried over.
                foreach (KeyValuePair<short, int> pair in dictionaryNumberOfReset)
                {

                    if (!tempAllClocks.ContainsKey(pair.Key))
                    {
                        tempAllClocks.Add(pair.Key, new List<int>());
                    }
                    tempAllClocks[pair.Key].Add(pair.Value);
                }


                Dictionary<string, short> tempMapping = new Dictionary<string, short>();
                short counter = 1;
                // Copies are numbered per clock ID from 1 up to Count in sorted order. For
                // example, {1:[1], 2:[1,3]} gives "1-1"→1, "2-1"→2, "2-3"→3, and a clock ID absent
                // from tempAllClocks throws KeyNotFoundException.
                for (short z = 1; z <= tempAllClocks.Count; z++)
                {
                    tempAllClocks[z].Sort();

                    foreach (int z1 in tempAllClocks[z])
                    {
                        tempMapping.Add(z + "-" + z1, (short)counter);
                        counter++;
                    }
                }

                // Targets with equal GetID are kept once, so two edges leading to the same
                // location with the same copies add one member.
                List<string> distinctStateIDs = new List<string>();
                List<StateWithActiveClock> distinctStatesWithActive = new List<StateWithActiveClock>();
                foreach (StateWithActiveClock item in stateWithActive)
                {
                    if (!distinctStateIDs.Contains(item.GetID()))
                    {
                        distinctStatesWithActive.Add(item);
                        distinctStateIDs.Add(item.GetID());
                    }
                }

                foreach (List<ClockConstraint> Combin in Combination)
                {
                    List<ClockConstraint> one = Combin;
                    // Each conjunction is applied to its own clone of the incoming zone, so the
                    // alternatives never constrain one another.
                    FullDBM newDBM = DBM.Clone();
                    foreach (ClockConstraint item in one)
                    {
                        // Constraints resolve through the old mapping, using their clock ID and
                        // DetID copy number.
                        newDBM.AddConstraint(oldMapping[item.ClockID + "-" + item.DetID], item.Operator, item.IntValue);
                    }
                    if (!newDBM.IsConstraintNotSatisfied())
                    {
                        // The new zone has one index for each entry of tempMapping plus the
                        // reference index.
                        FullDBM newnewDBM = new FullDBM(tempMapping.Count + 1);
                        BuildUltimateDBM(newnewDBM, tempMapping, newDBM, allClocks1, tempAllClocks, oldMapping);

                        newnewDBM.Delay();
                        // Every successor produced for this pattern shares the same target list
                        // and the same tempMapping instance.
                        DeterminedState determinedState = new DeterminedState(distinctStatesWithActive, newnewDBM);
                        determinedState.mapping = tempMapping;
                        results.Add(determinedState);
                    }
                }

            }
            
            return results;
        }

        /// <summary>
        /// Re-indexes a zone from an old "clock-copy" mapping to a new one. The matrix is read
        /// row-major, so entry (r,c) sits at r times dimention plus c. Entries between surviving
        /// copies are moved to their new indices, and each new copy gets its bounds from the
        /// per-clock field lists. Its row and column are then filled from the reference row and
        /// column, which gives it the value zero.
        /// </summary>
        public void BuildUltimateDBM(FullDBM newnewDBM, Dictionary<string, short> NewMapping, FullDBM newDBM, List<string> OldClocks, Dictionary<short, List<int>> ActiveClock, Dictionary<string, short> OldMapping)
        {
            // Entry (0,0) is copied directly because the reference clock keeps index 0 in every
            // mapping.
            newnewDBM.Matrix[0] = newDBM.Matrix[0];
            Dictionary<short, string> ReverseOldMapping = new Dictionary<short, string>();
            foreach (KeyValuePair<string, short> pair in OldMapping)
            {
                ReverseOldMapping.Add(pair.Value, pair.Key);
            }

            // For each surviving copy, the bounds and the entries (0,new) and (new,0) are moved
            // from its old index to its new one.
            foreach (string str in OldClocks)
            {
                short oldValue = OldMapping[str];
                short newValue = NewMapping[str];
                newnewDBM.ClockLowerValues[newValue] = newDBM.ClockLowerValues[oldValue];
                newnewDBM.ClockMaxValues[newValue] = newDBM.ClockMaxValues[oldValue];
                newnewDBM.ClockUpperValues[newValue] = newDBM.ClockUpperValues[oldValue];
                newnewDBM.Matrix[newValue] = newDBM.Matrix[oldValue];
                newnewDBM.MatrixStrictness[newValue] = newDBM.MatrixStrictness[oldValue];
                newnewDBM.Matrix[newValue * newnewDBM.dimention] = newDBM.Matrix[oldValue * newDBM.dimention];
                newnewDBM.MatrixStrictness[newValue * newnewDBM.dimention] = newDBM.MatrixStrictness[oldValue * newDBM.dimention];
                // Only pairs in which both copies survive are moved; an old index whose key is not
                // in OldClocks has no counterpart in the new zone.
                for (int j = 1; j < newDBM.dimention; j++)
                {
                    if (OldClocks.Contains(ReverseOldMapping[(short)j]))
                    {
                        newnewDBM.Matrix[NewMapping[ReverseOldMapping[(short)j]] * newnewDBM.dimention + newValue] = newDBM.Matrix[j * newDBM.dimention + oldValue];
                        newnewDBM.MatrixStrictness[NewMapping[ReverseOldMapping[(short)j]] * newnewDBM.dimention + newValue] = newDBM.MatrixStrictness[j * newDBM.dimention + oldValue];
                        newnewDBM.Matrix[newValue * newnewDBM.dimention + NewMapping[ReverseOldMapping[(short)j]]] = newDBM.Matrix[oldValue * newDBM.dimention + j];
                        newnewDBM.MatrixStrictness[newValue * newnewDBM.dimention + NewMapping[ReverseOldMapping[(short)j]]] = newDBM.MatrixStrictness[oldValue * newDBM.dimention + j];
                    }
                }

            }


            // Copies present in the new mapping but absent from OldClocks are the reset or newly
            // created copies.
            foreach (KeyValuePair<short, List<int>> pair in ActiveClock)
            {
                foreach (var item in pair.Value)
                {
                    string tempStr = pair.Key + "-" + item;
                    if (!OldClocks.Contains(tempStr) && NewMapping.ContainsKey(tempStr))
                    {
                        short newValue = NewMapping[tempStr];
                        // Bounds come from the per-clock field lists indexed by clock ID, because
                        // a fresh copy has no old index to copy from.
                        newnewDBM.ClockLowerValues[newValue] = ClockLowerValues[pair.Key];
                        newnewDBM.ClockMaxValues[newValue] = ClockMaxValues[pair.Key];
                        newnewDBM.ClockUpperValues[newValue] = ClockUpperValues[pair.Key];

                        // Column new of each row j takes the value at (j,0), and row new takes the
                        // values of row 0, so the fresh copy matches the reference clock.
                        for (int j = 1; j < newnewDBM.dimention; j++)
                        {
                            newnewDBM.Matrix[j * newnewDBM.dimention + newValue] = newnewDBM.Matrix[j * newnewDBM.dimention];
                            newnewDBM.MatrixStrictness[j * newnewDBM.dimention + newValue] = newnewDBM.MatrixStrictness[j * newnewDBM.dimention];
                            newnewDBM.Matrix[newValue * newnewDBM.dimention + j] = newnewDBM.Matrix[j];
                            newnewDBM.MatrixStrictness[newValue * newnewDBM.dimention + j] = newnewDBM.MatrixStrictness[j];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the smallest positive integer not in the list, checking 1, then 2, and so on; an
        /// empty list gives 1.
        /// </summary>
        public int FindAvailableClock(List<int> ints)
        {
            int results = 1;
            while (true)
            {
                if (!ints.Contains(results))
                {
                    return results;
                }
                results++;
            }
        }
        /// <summary>
        /// Builds the complement of a guard, which is a conjunction, as a list of conjunctions.
        /// Each pattern over the n constraints keeps some of them and negates the rest, and the
        /// all-kept pattern is left out. Example: [x&gt;=3, y&lt;5] gives [x&lt;3, y&gt;=5],
        /// [x&gt;=3, y&gt;=5] and [x&lt;3, y&lt;5].
        /// </summary>
        public List<ClockConstraint[]> GetComplementation(ClockConstraint[] clockGuardCondition)
        {
            // A null or empty guard is always true, so its complement is the empty list.
            // GetDeterminedStates relies on this empty result to recognise always-enabled groups.
            if (clockGuardCondition == null || clockGuardCondition.Length == 0)
            {
                return new List<ClockConstraint[]>();
            }

            Dictionary<int, List<ClockConstraint>> dictionaryClockConstraint = new Dictionary<int, List<ClockConstraint>>();
            List<List<ClockConstraint>> results = new List<List<ClockConstraint>>();
            for (int i = 0; i < clockGuardCondition.Length; i++)
            {
                // The negation of each constraint is computed once, before the pattern loop, and
                // stored by position.
                dictionaryClockConstraint.Add(i, NegateClockConstraint(clockGuardCondition[i]));
            }
            // Patterns run from 0 up to 2^n minus 2; pattern 2^n minus 1 keeps every constraint,
            // which is the guard itself.
            for (int i = 0; i < Math.Pow(2, clockGuardCondition.Length) - 1; i++)
            {
                List<List<ClockConstraint>> Combination = new List<List<ClockConstraint>>();
                Combination.Add(new List<ClockConstraint>());
                for (int j = 0; j < clockGuardCondition.Length; j++)
                {
                    int index = Convert.ToInt32(Math.Pow(2, j));
                    
                        // A clear bit negates constraint j. A two-way negation, which comes from
                        // an equality, doubles the conjunctions: the originals take the lower side
                        // and the copies take the upper side, so x==2 yields both x<2 and x>2.
                        if ((i & index) == 0)
                        {
                            if (dictionaryClockConstraint[j].Count == 1)
                            {
                                foreach(List<ClockConstraint> combination in Combination){
                                    List<ClockConstraint> one = combination;
                                    one.AddRange(dictionaryClockConstraint[j]);
                                }
                            }
                            else if (dictionaryClockConstraint[j].Count == 2)
                            {
                                List<List<ClockConstraint>> tempList = new List<List<ClockConstraint>>();
                                foreach (List<ClockConstraint> combination in Combination)
                                {
                                    List<ClockConstraint> one = combination;
                                    List<ClockConstraint> tempList1 = new List<ClockConstraint>();
                                    if (one != null && one.Count != 0)
                                    {
                                        foreach (var item in one)
                                        {
                                            tempList1.Add(item);
                                        }
                                    }
                                    tempList.Add(tempList1);
                                }
                                foreach (List<ClockConstraint> combination in Combination)
                                {
                                    List<ClockConstraint> one = combination;
                                    one.Add(dictionaryClockConstraint[j][0]);


                                }
                                foreach (List<ClockConstraint> combination in tempList)
                                {
                                    List<ClockConstraint> one = combination;
                                    one.Add(dictionaryClockConstraint[j][1]);


                                }
                                Combination.AddRange(tempList);
                            }
                        }
                        else if ((i & index) == index)
                        {
                            // A set bit keeps the original constraint j in every conjunction built
                            // so far.
                            foreach (List<ClockConstraint> combination in Combination)
                            {
                                List<ClockConstraint> one1 = combination;
                                one1.Add(clockGuardCondition[j]);

                            }
                        }
                    }
                results.AddRange(Combination);
                
                }

            List<ClockConstraint[]> output = new List<ClockConstraint[]>();
            foreach (var pair in results)
            {
                List<ClockConstraint> one = pair;
                output.Add(one.ToArray());

            }
            
                return output;
            
        }

        /// <summary>
        /// Each inequality turns into its single opposite inequality, with the clock expression,
        /// clock ID and DetID carried over. Any other operator gets the two-constraint result, so
        /// callers must handle either one or two entries.
        /// </summary>
        public List<ClockConstraint> NegateClockConstraint(ClockConstraint constraint)
        {
            List<ClockConstraint> results = new List<ClockConstraint>();
            if (constraint.Operator == TimerOperationType.GreaterThanOrEqualTo)
            {
                results.Add(new ClockConstraint(constraint.ClockExpression, constraint.ClockID, TimerOperationType.LessThan, constraint.IntValue, constraint.DetID));
            }
            else if (constraint.Operator == TimerOperationType.LessThanOrEqualTo)
            {
                results.Add(new ClockConstraint(constraint.ClockExpression, constraint.ClockID, TimerOperationType.GreaterThan, constraint.IntValue, constraint.DetID));
            }
            else if (constraint.Operator == TimerOperationType.GreaterThan)
            {
                results.Add(new ClockConstraint(constraint.ClockExpression, constraint.ClockID, TimerOperationType.LessThanOrEqualTo, constraint.IntValue, constraint.DetID));
            }
            else if (constraint.Operator == TimerOperationType.LessThan)
            {
                results.Add(new ClockConstraint(constraint.ClockExpression, constraint.ClockID, TimerOperationType.GreaterThanOrEqualTo, constraint.IntValue, constraint.DetID));
            }
            else
            {
                //the negation of an equality splits into the two strict sides
                results.Add(new ClockConstraint(constraint.ClockExpression, constraint.ClockID, TimerOperationType.LessThan, constraint.IntValue, constraint.DetID));
                results.Add(new ClockConstraint(constraint.ClockExpression, constraint.ClockID, TimerOperationType.GreaterThan, constraint.IntValue, constraint.DetID));
            }
            return results;
        }
}
}
