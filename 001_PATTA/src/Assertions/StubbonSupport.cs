/*
 * Builds dependency tables over the events of a network of timed automata and uses them to choose
 * reduced event sets and to refine clock groupings. Precalculation fills event-to-event maps,
 * guard-signal maps and per-clock bound and reset maps from every transition, and seeds TDep with
 * one singleton group per clock; the other methods index these maps. StubbornSet closes over
 * dependencies from each enabled event and undoes any closure that would consume every enabled
 * event. Refine replays a counterexample; when a step cannot fire it merges clocks in TDep and
 * calls CalculateClosure, which keeps TDep symmetric and transitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.TA.LTS;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;

namespace PAT.TA.Assertions
{
    /// <summary>
    /// refines model  
    /// </summary>
    public class StubbonSupport
    {
        /// <summary>
        /// Network under analysis, replaced on each Precalculation call; Refine's parameter of the
        /// same name shadows it inside that method.
        /// </summary>
        public TimedAutomata Proc;
        //Pair: requires, hard dependency
        public Dictionary<string, HashSet<string>> StrongDep;
        //Set: enables, soft dependency
        public Dictionary<string, HashSet<string>> WeakDep;
        //Pair: the events updating when some event is fired
        public Dictionary<string, HashSet<string>> Guard;
        //Pair: inverse of guard
        public Dictionary<string, HashSet<string>> iGuard;
        /// <summary>
        /// Maps a guard signal name to the events whose firing can raise it; signal names are an
        /// automaton name followed by an event ID, or an event ID prefixed with "tconstraint" or
        /// "vconstraint". StubbornSet rejects any signal in aGuard that is not a key here, and
        /// compares value counts to choose a loop.
        /// </summary>
        public Dictionary<string, HashSet<string>> Enables;
        /// <summary>
        /// Inverse of Enables: maps an event to the signals it can raise. StubbornSet follows it
        /// together with StrongDep when closing over an event.
        /// </summary>
        public Dictionary<string, HashSet<string>> iEnables;
        /// <summary>
        /// Clock groups: each clock seen in a guard or reset maps to a set that starts as just
        /// itself. Refine adds members, and CalculateClosure turns the sets into an equivalence, so
        /// clocks in one group end up with identical sets.
        /// </summary>
        public Dictionary<short, HashSet<short>> TDep;
        //Pair: the variables needed by the event
        public Dictionary<string, HashSet<string>> Gvariable;
        //Pair: the variables updated by the event
        public Dictionary<string, HashSet<string>> Avariable;
        //Pair: the events that depends on the variable
        public Dictionary<string, HashSet<string>> variableG;
        //Pair: the events that can update the variable
        public Dictionary<string, HashSet<string>> variableA;

        //Pair: the events that depends on the lower bound of the clock
        public Dictionary<string, HashSet<short>> Lclock;
        /// <summary>
        /// Inverse of Lclock: maps a clock ID to the events with a greater-than bound on it.
        /// Entries exist, possibly empty, for every guarded or reset clock.
        /// </summary>
        public Dictionary<short, HashSet<string>> clockL;
        /// <summary>
        /// Maps an event to the clocks it bounds from above with a less-than or less-or-equal
        /// constraint; every transition event has an entry, possibly empty.
        /// </summary>
        public Dictionary<string, HashSet<short>> Uclock;
        /// <summary>
        /// Inverse of Uclock, keyed like clockL.
        /// </summary>
        public Dictionary<short, HashSet<string>> clockU;
        /// <summary>
        /// Maps an event to the clocks its transitions reset; every transition event has an entry.
        /// </summary>
        public Dictionary<string, HashSet<short>> Rclock;
        public Dictionary<short, HashSet<string>> clockR;//pair the events that reset certain clock
        //Pair: the invariant assertion
        public Expression reach;

        /// <summary>
        /// Events that assign a variable read by reach. It stays null when there are none, and the
        /// visibility test in Precalculation checks for that.
        /// </summary>
        public HashSet<string> Vis;

        /// <summary>
        /// One event set per automaton, indexed by its position in Proc.ListOfAutomata.
        /// </summary>
        public HashSet<string>[] Alphabet;
        //set of clocks
        public HashSet<short> Clocks;

        /// <summary>
        /// Stubborn Set + symmetric reduction
        /// </summary>
        /// <param name="Enabled"></param>
        /// <param name="Disabled"></param>
        /// <returns></returns>
        public HashSet<string>[] StubbornSet(HashSet<string> Enabled, HashSet<string> Disabled, HashSet<string> aGuard)
        {
            // Slot 0 receives the events and signals not consumed by kept closures (Last); slot 1
            // receives the enabled events that no kept closure removed (Stubborn).
            HashSet<string>[] ret = new HashSet<string>[2];
            // With reduction off, both slots hold the caller's Enabled set itself, not a copy.
            if (!usePOR)
            {
                ret[0] = Enabled;
                ret[1] = Enabled;
                return ret;
            }

            // enC counts, for each disabled event, how many of its guard signals are present in
            // aGuard. Dequeued signals count these down, and an event is queued when its counter
            // reaches zero.
            Dictionary<string, int> enC = new Dictionary<string, int>();

            foreach (string var in Disabled)
            {
                enC[var] = 0;
                foreach (string enabler in aGuard)
                {
                    if (Guard[var].Contains(enabler))
                    {
                        enC[var]++;
                    }
                    // Every signal in aGuard must be a key of Enables, or the call throws; the
                    // check runs inside the Disabled loop, so with Disabled empty it never runs.
                    if (!Enables.ContainsKey(enabler))
                        throw new RuntimeException("Illegal, undefined guard: " + var + " in state");
                }
            }
            // Last holds every event and signal that may still be dequeued; each dequeue removes
            // the item, and every enqueue requires the item to be in Last at that moment.
            HashSet<string> Last = new HashSet<string>(Enabled);
            Last.UnionWith(Disabled);
            Last.UnionWith(aGuard);
            // Stubborn loses each dequeued event, plus each strong dependency or raised signal of
            // a dequeued event.
            HashSet<string> Stubborn = new HashSet<string>(Enabled);
            HashSet<string> Done = new HashSet<string>(Enabled);
            // Visible loses each dequeued event and each enabled weak dependency of a dequeued
            // event.
            HashSet<string> Visible = new HashSet<string>(Enabled);

            // Sized to the initial Visible count. Visible only shrinks or is restored to an
            // earlier snapshot, so the later CopyTo into this array never overflows.
            string[] copy = new string[Visible.Count];

            Queue<string> queue = new Queue<string>();
            // Each enabled event still in Last seeds one breadth-first closure; enabled events
            // already consumed by an earlier kept closure are skipped.
            foreach (string enabledEvent in Enabled)
            {
                if (!Last.Contains(enabledEvent))
                    continue;

                // Snapshots taken before the closure, so it can be rolled back if it empties
                // Stubborn.
                HashSet<string> oLast = new HashSet<string>(Last);
                HashSet<string> oStubborn = new HashSet<string>(Stubborn);
                HashSet<string> oVisible = new HashSet<string>(Visible);
                Dictionary<string, int> ooenC = new Dictionary<string, int>(enC);
                queue.Enqueue(enabledEvent);
                // The loop also stops as soon as Stubborn is empty; the rollback below then
                // discards this closure.
                while (queue.Count > 0 && Stubborn.Count > 0)
                {
                    string curEvent = queue.Dequeue();
                    Last.Remove(curEvent);
                    Stubborn.Remove(curEvent);
                    Visible.Remove(curEvent);

                    // Enabled and disabled events follow dependency edges; any other dequeued item
                    // is a guard signal name and is handled in the else branch.
                    if (Enabled.Contains(curEvent) || Disabled.Contains(curEvent))
                    {

                        // The comparison decides whether to scan WeakDep[curEvent] or a copy of
                        // Visible. In both cases an enabled weak dependency is removed from
                        // Visible, and it is queued only when it has already left Stubborn and is
                        // still in Last.
                        if (WeakDep[curEvent].Count < Visible.Count)
                            foreach (string var in WeakDep[curEvent])
                            {
                                if (Visible.Contains(var) && Enabled.Contains(var))
                                    Visible.Remove(var);
                                if (Enabled.Contains(var) && !Stubborn.Contains(var) && Last.Contains(var))
                                    queue.Enqueue(var);
                            }
                        else
                        {
                            // Visible is copied into the array so it can be modified during the
                            // loop.
                            Visible.CopyTo(copy);
                            foreach (string var in copy)
                            {
                                if (WeakDep[curEvent].Contains(var))
                                {
                                    Visible.Remove(var);
                                    if (!Stubborn.Contains(var) && Last.Contains(var))
                                        queue.Enqueue(var);
                                }
                            }
                        }

                        // Strong dependencies and the signals this event raises are taken out of
                        // Stubborn. An item is queued when it is still in Last and is either
                        // enabled and no longer in Visible, or an active signal in aGuard.
                        foreach (string var in StrongDep[curEvent].Union(iEnables[curEvent]))
                        {
                            if (Stubborn.Contains(var))
                                Stubborn.Remove(var);
                            if ((Enabled.Contains(var) && !Visible.Contains(var) || aGuard.Contains(var)) && Last.Contains(var))
                                queue.Enqueue(var);


                        }
                    }
                    else //not updated
                    {
                        // A dequeued signal counts down the disabled events it guards; the
                        // comparison chooses between scanning iGuard[curEvent] and scanning all of
                        // Disabled.
                        if (Disabled.Count > Enables[curEvent].Count)
                        {
                            foreach (string var in iGuard[curEvent])
                            {
                                // Only disabled events still in Last are counted down, so an event
                                // reached earlier is never queued again here.
                                if (!Last.Contains(var) || !Disabled.Contains(var))
                                    continue;

                                // Example: for event e of automaton A, Guard[e] holds Ae and
                                // tconstrainte, both present in aGuard, so enC[e] starts at 2.
                                // Dequeuing Ae leaves 1, and dequeuing tconstrainte brings it to 0
                                // and queues e.
                                enC[var]--;
                                if (enC[var] == 0)
                                    queue.Enqueue(var);
                            }
                        }
                        else
                        {
                            // Scans every disabled event still in Last, decrements those this
                            // signal guards, and queues each event whose counter reads zero.
                            foreach (string var in Disabled)
                            {
                                if (!Last.Contains(var))
                                    continue;

                                if (iGuard[curEvent].Contains(var))
                                    enC[var]--;
                                if (enC[var] == 0)
                                    queue.Enqueue(var);
                            }
                        }
                    }
                }


                // If Stubborn was emptied, all four structures return to their snapshots, so the
                // seed and everything it reached stay in Last and Stubborn; later seeds still run.
                // Example: Enabled {a,b}, with no disabled events, signals or dependencies.
                // Seeding a leaves Stubborn {b} and is kept. Seeding b empties Stubborn and is
                // undone, so the result is Last {b} and Stubborn {b}.
                if (Stubborn.Count == 0)
                {
                    queue.Clear();
                    Stubborn = oStubborn;
                    Last = oLast;
                    Visible = oVisible;
                    enC = ooenC;
                }
            }
            // Both slots hold the working sets themselves, not copies.
            ret[0] = Last;
            ret[1] = Stubborn;
            return ret;
        }

        /// <summary>
        /// Public and on by default; only StubbornSet reads it.
        /// </summary>
        public bool usePOR = true;
        /// <summary>
        /// Run another iteration of the refinement algorithm
        /// </summary> 
        /// <returns>if stub set can be refined </returns>
        public Boolean Refine(TimedAutomata Proc, Counterexample CEX, TAConfiguration Initial)
        {

            //transform the counterexample from sulintree to a list of entries
            List<StackEntry> theList = new List<StackEntry>(CEX.ErrorStack);
            // IDs of every state queued during this replay, shared across all steps, so a state
            // reached at two steps is expanded only the first time.
            HashSet<String> Hid = new HashSet<String>();
            // Reverses the order in which the copied ErrorStack yields its entries before the
            // replay walks them.
            theList.Reverse();

            // For each clock, the clocks that could be merged into its group, collected whenever a
            // step's event cannot fire from some frontier state.
            Dictionary<short, HashSet<short>> newToVisit = new Dictionary<short, HashSet<short>>() ;
            // Cumulative over the replayed prefix, current step included; UenablingClock does the
            // same for upper bounds.
            HashSet<short> LenablingClock = new HashSet<short>(); //else could just be disabling clock reset, weak dep
            HashSet<short> UenablingClock = new HashSet<short>();

            #region simulate
            // The replay keeps a frontier of every state consistent with the trace so far,
            // starting from the given initial configuration.
            StackEntry StateInfo = new StackEntry();
            StateInfo.State = Initial;
            Queue<StackEntry> CurrentStates = new Queue<StackEntry>();
            CurrentStates.Enqueue(StateInfo);
            Queue<StackEntry> NextStates;
            foreach (StackEntry se in theList)
            {
                // Only the event name of each entry is used; the entry's state is not read, and
                // successors come from the frontier.
                string evt = se.curevent;
                if (Lclock.ContainsKey(evt))
                    LenablingClock.UnionWith(Lclock[evt]);
                if (Uclock.ContainsKey(evt))
                    UenablingClock.UnionWith(Uclock[evt]);

                NextStates = new Queue<StackEntry>();

                foreach (StackEntry tacon in CurrentStates)
                {
                    // Passes this object to successor generation; afterwards eventDic maps event
                    // names to successor configurations, as read below.
                    tacon.GenerateSuccessors(this);
                    if (!tacon.eventDic.ContainsKey(evt))//event is prevented
                    {
                        // Example: evt has a lower bound on clock 1, and the prefix has put upper
                        // bounds on clocks 2 and 3. If TDep[1] is {1,2}, then {2,3} minus {1,2}
                        // leaves clock 3, which becomes a candidate for clock 1.
                        foreach (short clk in Lclock[evt])
                        {
                            if (!newToVisit.ContainsKey(clk))
                                newToVisit[clk] = new HashSet<short>();
                            //clocks that must be canceled
                            newToVisit[clk].UnionWith(UenablingClock.Except(TDep[clk]));
                        }
                        // Mirror case: for each clock that evt bounds from above, the candidates
                        // are lower-bounded clocks from the prefix that lie outside that clock's
                        // group.
                        foreach (short clk in Uclock[evt])
                        {
                            if (!newToVisit.ContainsKey(clk))
                                newToVisit[clk] = new HashSet<short>();
                            //clocks (execpt the ones reset ) that must be canceled
                            newToVisit[clk].UnionWith(LenablingClock.Except(TDep[clk]));
                        }
                    }else
                    //event is enabled in this state
                        foreach (TAConfiguration nextState in tacon.eventDic[evt])
                        {
                            // Returns before any change to TDep, so a trace that reaches such a
                            // state leaves the groups as they were.
                            if (nextState.ImplyCondition(reach))
                                return false; //not refinable
                            if (Hid.Contains(nextState.GetID()))
                                continue;

                            Hid.Add(nextState.GetID());
                            StackEntry nextEntry = new StackEntry();
                            nextEntry.State = nextState;
                            NextStates.Enqueue(nextEntry);//implies next state included, clockset sorted by ID
                        }
                }
                // No frontier state could fire this event. The first clock in key order with a
                // non-empty candidate set absorbs one candidate, the closure is recomputed, and
                // the call returns true.
                if (NextStates.Count == 0)//no next state, cannot expand
                {
                    foreach (short clk in newToVisit.Keys)
                    {
                        if (newToVisit[clk].Count > 0)
                        {
                            TDep[clk].Add(newToVisit[clk].First());
                            CalculateClosure();
                            return true;
                        }
                    }
                    //deadlock reset not solved
                    foreach (short clk in TDep.Keys)
                    {
                        // Fallback when there are no candidates: the first clock whose group is
                        // not yet every clock gains one clock from outside it. Once every group
                        // covers all clocks, the exception below is thrown.
                        if (TDep[clk].IsProperSubsetOf(TDep.Keys))
                        {
                            TDep[clk].Add(TDep.Keys.Except(TDep[clk]).First());
                            CalculateClosure();
                            return true;
                        }
                    }
                    throw new System.Exception("Not converging!");
                }
                // The frontier advances; Hid keeps states from earlier steps out of it.
                CurrentStates = NextStates;
            }
            #endregion
            // Reached when every step fired from some frontier state and no state met reach; TDep
            // is unchanged in this case.
            return true;
        }

        /// <summary>
        /// Closes TDep into an equivalence relation: symmetric and transitive, and reflexive
        /// because every set is seeded with its own clock.
        /// </summary>
        public void CalculateClosure()
        {
            //closure
            Boolean change = true;
            // Iterates over a snapshot of the keys; lookups index TDep by set members, so every
            // member must also be a key.
            List<short> Clocks = new List<short>(TDep.Keys);

            // Repeats both passes until a full round adds nothing; sets only grow and are bounded
            // by the key count. Example: {1:{1,2}, 2:{2}, 3:{3,2}}. The symmetric pass gives clock
            // 2 the members 1 and 3, the transitive pass gives 1 the member 3 and 3 the member 1,
            // and a second round changes nothing, so every set ends as {1,2,3}.
            while (change)
            {
                change = false;

                foreach (short c1 in Clocks)
                    foreach (short c2 in Clocks)
                    {
                        // Symmetric pass: membership in either direction is copied to the other.
                        if (TDep[c1].Contains(c2) && !TDep[c2].Contains(c1))
                        {
                            TDep[c2].Add(c1);
                            change = true;
                        }
                        if (TDep[c2].Contains(c1) && !TDep[c1].Contains(c2))
                        {
                            TDep[c1].Add(c2);
                            change = true;
                        }
                    }

                foreach (short c1 in Clocks)
                {
                    // Copies are iterated because the sets grow inside the loop; adding c1 to c3's
                    // set at the same time keeps the relation symmetric within the round.
                    List<short> c1List = new List<short>(TDep[c1]);
                    foreach (short c2 in c1List)
                    {
                        List<short> c2List = new List<short>(TDep[c2]);
                        foreach (short c3 in c2List)
                        {
                            if (!TDep[c1].Contains(c3))
                            {
                                TDep[c1].Add(c3);
                                TDep[c3].Add(c1);
                                change = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must run before StubbornSet or Refine, which index the maps built here. The first call,
        /// with Avariable null, allocates and fills every map. Later calls only replace Proc and
        /// reach and rerun the clock pass at the end, which then sees any groups Refine has merged
        /// into TDep. Vis is computed from r only on the first call.
        /// </summary>
        public void Precalculation(TimedAutomata Proci, Expression r)
        {
            reach = r;
            Proc = Proci;

            // Created only when missing, so groups merged by Refine survive later calls.
            if (TDep == null)
                TDep = new Dictionary<short, HashSet<short>>(); //hack

            // Avariable serves as the marker that the tables exist; all maps are allocated
            // together, so a second call keeps every one of them.
            Boolean CalcDep = false;
            if (Avariable == null)
            {
                Guard = new Dictionary<String, HashSet<String>>();
                iGuard = new Dictionary<String, HashSet<String>>();
                Enables = new Dictionary<string, HashSet<string>>();
                iEnables = new Dictionary<string, HashSet<string>>();

                StrongDep = new Dictionary<string, HashSet<string>>();
                WeakDep = new Dictionary<string, HashSet<string>>();
                Alphabet = new HashSet<string>[Proc.ListOfAutomata.Count];
                Avariable = new Dictionary<string, HashSet<string>>();
                Gvariable = new Dictionary<string, HashSet<string>>();
                variableA = new Dictionary<string, HashSet<string>>();
                variableG = new Dictionary<string, HashSet<string>>();

                Lclock = new Dictionary<string, HashSet<short>>();
                Rclock = new Dictionary<string, HashSet<short>>();
                clockL = new Dictionary<short, HashSet<string>>();
                clockR = new Dictionary<short, HashSet<string>>();
                clockU = new Dictionary<short, HashSet<string>>();
                Uclock = new Dictionary<string, HashSet<short>>();
                CalcDep = true;
            }

            if (CalcDep)
            {
                // count tracks the automaton's position so that Alphabet lines up with
                // Proc.ListOfAutomata.
                int count = -1;
                foreach (TimedAutomaton p in Proc.ListOfAutomata)
                {
                    count++;
                    Alphabet[count] = new HashSet<String>();
                    foreach (Transition t in p.Transitions)
                    {
                        // Events are keyed by ID string, so transitions with the same ID in
                        // different automata share one entry in every event-keyed map.
                        String evt = t.Event.GetID();

                        Alphabet[count].Add(evt);
                        //Event Guard Signal
                        if (!Guard.ContainsKey(evt))
                            Guard[evt] = new HashSet<string>();
                        // One guard signal per automaton that has a transition on this event,
                        // named by concatenating the automaton name and the event ID; iGuard maps
                        // the signal back to the event.
                        Guard[evt].Add(p.Name + evt);

                        if (!iGuard.ContainsKey(p.Name + evt))
                            iGuard[p.Name + evt] = new HashSet<string>();
                        iGuard[p.Name + evt].Add(evt);

                        // The signal starts with no raising events; the second automaton pass adds
                        // events that make this event available.
                        if (!Enables.ContainsKey(p.Name + evt))
                            Enables[p.Name + evt] = new HashSet<string>();

                        // StrongDep and WeakDep are created together, so every transition event
                        // has both, even with no dependencies.
                        if (!StrongDep.ContainsKey(evt))
                        {
                            StrongDep[evt] = new HashSet<string>();
                            WeakDep[evt] = new HashSet<string>();
                        }
                        if (!iEnables.ContainsKey(evt))
                            iEnables[evt] = new HashSet<string>();

                        // Every transition event gets an entry, possibly empty, in each of these
                        // five maps; Refine indexes Lclock and Uclock directly by event name.
                        if (!Avariable.ContainsKey(evt))
                            Avariable[evt] = new HashSet<string>();
                        if (!Gvariable.ContainsKey(evt))
                            Gvariable[evt] = new HashSet<string>();
                        if (!Lclock.ContainsKey(evt))
                            Lclock[evt] = new HashSet<short>();
                        if (!Uclock.ContainsKey(evt))
                            Uclock[evt] = new HashSet<short>();
                        if (!Rclock.ContainsKey(evt))
                            Rclock[evt] = new HashSet<short>();

                        // Variables of the update block: evt is recorded as a writer of each one,
                        // and variableG also gets an entry, possibly empty.
                        if (t.ProgramBlock != null)
                            foreach (String var in t.ProgramBlock.GetVars())
                            {
                                Avariable[evt].Add(var);
                                if (!variableA.ContainsKey(var))  //add to avarible list
                                    variableA[var] = new HashSet<string>();
                                if (!variableG.ContainsKey(var))
                                    variableG[var] = new HashSet<string>();

                                variableA[var].Add(evt);
                            }
                        // Variables read by the guard: evt is recorded as a reader of each one.
                        if (t.GuardCondition != null)
                            foreach (String var in t.GuardCondition.GetVars())
                            {
                                Gvariable[evt].Add(var);
                                if (!variableA.ContainsKey(var))
                                    variableA[var] = new HashSet<string>();
                                if (!variableG.ContainsKey(var))
                                    variableG[var] = new HashSet<string>();

                                variableG[var].Add(evt);
                            }

                        // Each clock in a guard gets a TDep group of itself and entries in all
                        // three clock-to-event maps, and is then classified by operator.
                        if (t.ClockGuardCondition != null)
                            foreach (ClockConstraint cc in t.ClockGuardCondition)
                            {

                                short cid = cc.ClockID;
                                if (!TDep.ContainsKey(cid))
                                {
                                    TDep[cid] = new HashSet<short>();
                                    TDep[cid].Add(cid);
                                }
                                if (!clockL.ContainsKey(cid))
                                    clockL[cid] = new HashSet<string>();
                                if (!clockU.ContainsKey(cid))
                                    clockU[cid] = new HashSet<string>();
                                if (!clockR.ContainsKey(cid))
                                    clockR[cid] = new HashSet<string>();

                                // Example: a GreaterThan constraint on clock 2 puts 2 into
                                // Lclock[evt] and evt into clockL[2]; a LessThanOrEqualTo
                                // constraint uses Uclock and clockU instead. Any other operator
                                // leaves only the empty entries.
                                switch (cc.Operator)
                                {
                                    case TimerOperationType.GreaterThan:
                                        Lclock[evt].Add(cid);
                                        clockL[cid].Add(evt);
                                        break;
                                    case TimerOperationType.GreaterThanOrEqualTo:
                                        Lclock[evt].Add(cid);
                                        clockL[cid].Add(evt);
                                        break;
                                    case TimerOperationType.LessThan:
                                        Uclock[evt].Add(cid);
                                        clockU[cid].Add(evt);
                                        break;
                                    case TimerOperationType.LessThanOrEqualTo:
                                        Uclock[evt].Add(cid);
                                        clockU[cid].Add(evt);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        // Reset clocks are seeded the same way, and the event is recorded in
                        // Rclock and clockR.
                        if (t.ResetClockIDs != null)
                            foreach (short cid in t.ResetClockIDs)
                            {
                                if (!TDep.ContainsKey(cid))
                                {
                                    TDep[cid] = new HashSet<short>();
                                    TDep[cid].Add(cid);
                                }
                                Rclock[evt].Add(cid);
                                if (!clockL.ContainsKey(cid))
                                    clockL[cid] = new HashSet<string>();
                                if (!clockU.ContainsKey(cid))
                                    clockU[cid] = new HashSet<string>();
                                if (!clockR.ContainsKey(cid))
                                    clockR[cid] = new HashSet<string>();
                                clockR[cid].Add(evt);

                            }


                    }
                }

                //strong dep

                foreach (String evt in Avariable.Keys)
                {
                    // For each variable evt writes, writing a variable of reach marks evt as
                    // visible. Every writer of the same variable, evt included, becomes a mutual
                    // strong and weak dependency.
                    foreach (String var in Avariable[evt])
                    {
                        if (reach.GetVars().Contains(var))
                        {
                            if (Vis == null)
                                Vis = new HashSet<String>();
                            Vis.Add(evt);
                        }
                        foreach (String ev2 in variableA[var])
                        {
                            if (!StrongDep.ContainsKey(evt))
                                StrongDep[evt] = new HashSet<string>();
                            if (!StrongDep.ContainsKey(ev2))
                                StrongDep[ev2] = new HashSet<string>();
                            StrongDep[ev2].Add(evt);
                            StrongDep[evt].Add(ev2);

                            if (!WeakDep.ContainsKey(evt))
                                WeakDep[evt] = new HashSet<string>();
                            if (!WeakDep.ContainsKey(ev2))
                                WeakDep[ev2] = new HashSet<string>();
                            WeakDep[ev2].Add(evt);
                            WeakDep[evt].Add(ev2);
                        }

                        // Every reader of the variable also becomes a mutual dependency and gets a
                        // vconstraint signal that guards the reader and that evt raises. Example:
                        // if a writes v and b's guard reads v, Guard[b] gains vconstraintb,
                        // Enables[vconstraintb] gains a, and iEnables[a] gains vconstraintb.
                        if (variableG.ContainsKey(var))
                        {
                            foreach (String ev2 in variableG[var])
                            {
                                if (!StrongDep.ContainsKey(evt))
                                    StrongDep[evt] = new HashSet<string>();
                                if (!StrongDep.ContainsKey(ev2))
                                    StrongDep[ev2] = new HashSet<string>();
                                StrongDep[ev2].Add(evt);
                                StrongDep[evt].Add(ev2);

                                if (!WeakDep.ContainsKey(evt))
                                    WeakDep[evt] = new HashSet<string>();
                                if (!WeakDep.ContainsKey(ev2))
                                    WeakDep[ev2] = new HashSet<string>();
                                WeakDep[ev2].Add(evt);
                                WeakDep[evt].Add(ev2);

                                String vc = "vconstraint" + ev2;
                                if (!iGuard.ContainsKey(vc))
                                    iGuard[vc] = new HashSet<string>();
                                iGuard[vc].Add(ev2);
                                Guard[ev2].Add(vc);

                                if (!Enables.ContainsKey(vc))
                                    Enables[vc] = new HashSet<string>();
                                Enables[vc].Add(evt);

                                iEnables[evt].Add(vc);
                            }
                        }
                    }
                }

                // The second pass compares each transition with the other events of its own
                // automaton, using which of them have outgoing transitions at the source and
                // target states.
                foreach (TimedAutomaton p in Proc.ListOfAutomata)
                {
                    foreach (Transition t in p.Transitions)
                    {
                        string evt = t.Event.GetID();
                        State fromState = t.FromState;
                        State toState = t.ToState;
                        foreach (string ev2 in p.eventList)
                        {
                            if (evt == ev2)
                                continue;
                            // Two visible events of the same automaton become mutually strong and
                            // weak dependencies.
                            if (Vis != null && Vis.Contains(evt) & Vis.Contains(ev2))
                            {
                                StrongDep[evt].Add(ev2);
                                StrongDep[ev2].Add(evt);
                                WeakDep[evt].Add(ev2);
                                WeakDep[ev2].Add(evt);
                            }
                            // ev2 is offered at the source state but not at the target, so the two
                            // events become mutual strong dependencies.
                            if (fromState.HasOutTranWithEvent(ev2) && !toState.HasOutTranWithEvent(ev2))
                            {
                                StrongDep[evt].Add(ev2);
                                StrongDep[ev2].Add(evt);
                            }
                            // ev2 is offered only after this transition: ev2 joins evt's weak set
                            // in one direction, and evt is recorded as raising both ev2's
                            // automaton signal and its tconstraint signal.
                            if (!fromState.HasOutTranWithEvent(ev2) && toState.HasOutTranWithEvent(ev2))
                            {
                                WeakDep[evt].Add(ev2);
                                Enables[p.Name + ev2].Add(evt);//fix soft dependency
                                iEnables[evt].Add(p.Name + ev2);//fix soft dependency

                                if (!Enables.ContainsKey("tconstraint" + ev2))
                                    Enables["tconstraint" + ev2] = new HashSet<string>();
                                Guard[ev2].Add("tconstraint" + ev2);
                                Enables["tconstraint" + ev2].Add(evt);
                                if (!iEnables.ContainsKey(evt))
                                    iEnables[evt] = new HashSet<string>();
                                iEnables[evt].Add("tconstraint" + ev2);
                            }
                            // ev2 is offered at both ends, so evt raises only ev2's tconstraint
                            // signal.
                            if (fromState.HasOutTranWithEvent(ev2) && toState.HasOutTranWithEvent(ev2))
                            {
                                if (!Enables.ContainsKey("tconstraint" + ev2))
                                    Enables["tconstraint" + ev2] = new HashSet<string>();
                                Guard[ev2].Add("tconstraint" + ev2);
                                Enables["tconstraint" + ev2].Add(evt);
                                if (!iEnables.ContainsKey(evt))
                                    iEnables[evt] = new HashSet<string>();
                                iEnables[evt].Add("tconstraint" + ev2);
                            }
                        }
                    }
                }
            }
            //for all clocks that can be reset
            foreach (String evt in Rclock.Keys.Union(Uclock.Keys).Union(Lclock.Keys))
            {
                //self reset dependency
                if (!Enables.ContainsKey("tconstraint" + evt))
                    Enables["tconstraint" + evt] = new HashSet<string>();
                // Every event in these tables gets its own tconstraint guard signal. This pass
                // runs on every call, so it reflects the current TDep.
                Guard[evt].Add("tconstraint" + evt);
                if (!iGuard.ContainsKey("tconstraint" + evt))
                    iGuard["tconstraint" + evt] = new HashSet<string>();
                iGuard["tconstraint" + evt].Add(evt);

                // In tables built here, all three clock maps share the same event keys, so this
                // block runs for every event in the union.
                if (Rclock.ContainsKey(evt))
                {
                    // For each clock evt resets, every clock in that clock's group is examined.
                    foreach (short clk in Rclock[evt])
                    {
                        foreach (short cl2 in TDep[clk])
                        {
                            // Clocks that evt does not reset itself: other events that reset them
                            // become mutual strong and weak dependencies. The clock itself is in
                            // its own group but is skipped here because evt resets it.
                            if (!Rclock[evt].Contains(cl2))
                                foreach (String ev1 in clockR[cl2])
                                {
                                    if (!StrongDep.ContainsKey(evt))
                                        StrongDep[evt] = new HashSet<string>();
                                    if (!StrongDep.ContainsKey(ev1))
                                        StrongDep[ev1] = new HashSet<string>();
                                    StrongDep[ev1].Add(evt);
                                    StrongDep[evt].Add(ev1);

                                    if (!WeakDep.ContainsKey(evt))
                                        WeakDep[evt] = new HashSet<string>();
                                    if (!WeakDep.ContainsKey(ev1))
                                        WeakDep[ev1] = new HashSet<string>();
                                    WeakDep[ev1].Add(evt);
                                    WeakDep[evt].Add(ev1);
                                }
                            // Events with a lower bound on any group clock, reset clocks included,
                            // become mutual strong dependencies, and only ev1's weak set gains
                            // evt. Example: evt resets clock 1, TDep[1] is {1,2}, and e2 has a
                            // GreaterThan guard on clock 2; then e2 and evt are strong
                            // dependencies of each other, and WeakDep[e2] gains evt.
                            foreach (String ev1 in clockL[cl2])
                            {
                                if (!StrongDep.ContainsKey(evt))
                                    StrongDep[evt] = new HashSet<string>();
                                if (!StrongDep.ContainsKey(ev1))
                                    StrongDep[ev1] = new HashSet<string>();
                                StrongDep[ev1].Add(evt);
                                StrongDep[evt].Add(ev1);

                                if (!WeakDep.ContainsKey(ev1))
                                    WeakDep[ev1] = new HashSet<string>();
                                WeakDep[ev1].Add(evt);
                            }
                        }
                    }
                    // For clocks evt bounds from below, events with an upper bound on any clock in
                    // the same group become mutual strong dependencies, with the weak link running
                    // from ev1 to evt only.
                    foreach (short clk in Lclock[evt])
                    {
                        foreach (short cl2 in TDep[clk])
                        {
                            foreach (String ev1 in clockU[cl2])
                            {
                                if (!StrongDep.ContainsKey(evt))
                                    StrongDep[evt] = new HashSet<string>();
                                if (!StrongDep.ContainsKey(ev1))
                                    StrongDep[ev1] = new HashSet<string>();
                                StrongDep[ev1].Add(evt);
                                StrongDep[evt].Add(ev1);

                                if (!WeakDep.ContainsKey(ev1))
                                    WeakDep[ev1] = new HashSet<string>();
                                WeakDep[ev1].Add(evt);
                            }
                        }
                    }
                    // For clocks evt bounds from above, each event that resets that same clock,
                    // not its whole group, raises evt's tconstraint signal.
                    foreach (short clk in Uclock[evt])
                    {
                        foreach (String ev1 in clockR[clk])
                        {
                            if (!Enables.ContainsKey("tconstraint" + evt))
                                Enables["tconstraint" + evt] = new HashSet<string>();
                            Enables["tconstraint" + evt].Add(ev1);
                            if (!iEnables.ContainsKey(ev1))
                                iEnables[ev1] = new HashSet<string>();
                            iEnables[ev1].Add("tconstraint" + evt);
                        }
                    }
                }
            }

        }
    }
}
