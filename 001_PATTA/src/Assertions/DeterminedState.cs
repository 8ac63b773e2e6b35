/*
 * Computes successor states for a determinized specification when checking timed automata against
 * refinement assertions. A DeterminedState pairs a set of specification states with a FullDBM
 * zone. Each specification state keeps its own numbered copies of clocks, and DBM indices are
 * found through a mapping keyed "clockID-copy". MakeOneMove takes one step evt (an event with its
 * own clock guard and reset set) and gathers the matching outgoing specification transitions from
 * every active state. It handles the deterministic case itself and hands branching cases to
 * GetDeterminedStates, which uses GetComplementation and NegateClockConstraint to split on which
 * guards hold. Both paths renumber clock copies into a fresh mapping and call BuildUltimateDBM to
 * build the successor zone, and the caller-owned visitedSpecElements dictionary makes equal
 * specification states share one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.TA.LTS;
using PAT.Common.Classes.Ultility;

namespace PAT.TA.Assertions
{
    //represents a state in a timed automaton; thus, it's a class [TState] with the corresponding FullDBM reagion
    public class DeterminedState
    {
        /// <summary>
        /// The specification states that are active together in this determinized state, each
        /// carrying its own clock-copy assignment.
        /// </summary>
        public List<StateWithActiveClock> statesActive;
        /// <summary>
        /// Zone over the clock copies; index 0 is the reference clock, and other indices come from
        /// mapping.
        /// </summary>
        public FullDBM DBM;
        /// <summary>
        /// Cached identifiers, filled on first call to GetID or GetIDNoDBM; both start null.
        /// </summary>
        public string ID, IDnoDBM;
        /// <summary>
        /// Maps "clockID-copy" keys to DBM indices; the constructor leaves it null, and MakeOneMove
        /// and GetDeterminedStates set it on every state they create.
        /// </summary>
        public Dictionary<string, short> mapping;
        public HashSet<int> ListOfSpecStateIDs;

        /// <summary>
        /// Stores the list and zone by reference; mapping must be assigned separately before this
        /// state's moves are computed.
        /// </summary>
        public DeterminedState(List<StateWithActiveClock> sts, FullDBM dbm)
        {
            this.statesActive = sts;
            this.DBM = dbm;
        }

        public override string ToString()
        {
            return GetID();
        }

        /// <summary>
        /// Builds the key from the sorted IDs of the active states plus the DBM's ID in brackets,
        /// and caches it, so later changes to statesActive or DBM are not reflected.
        /// </summary>
        public string GetID()
        {
            if (ID == null)
            {
                List<String> temp = new List<String>();

                foreach (StateWithActiveClock s in statesActive)
                {
                    temp.Add(s.GetID());
                }
                // Sorting makes the key independent of list order: states with IDs "b" and "a" in
                // either order both give "ab[...]".
                temp.Sort();
                foreach (String a in temp)
                {
                    // ID starts as null, and C# string concatenation treats null as empty, so the
                    // first append yields just a.
                    ID += a;
                }
                ID += "[" + DBM.GetID() + "]";
            }
            return ID;
        }

        /// <summary>
        /// Returns the key without the zone part, so states that differ only in their DBM share it.
        /// </summary>
        public string GetIDNoDBM()
        {
            // When the full ID is already cached, the prefix before the first '[' is exactly the
            // sorted state IDs, so no recomputation is needed.
            if (ID != null)
            {
                return ID.Substring(0, ID.IndexOf('['));
            }
            // Computed once and cached separately from ID, using the same sorted concatenation.
            if (IDnoDBM == null)
            {
                List<String> temp = new List<String>();

                foreach (StateWithActiveClock s in statesActive)
                {
                    temp.Add(s.GetID());
                }
                temp.Sort();
                foreach (String a in temp)
                {
                    IDnoDBM += a;
                }
            }
            return IDnoDBM;
        }

        /// <summary>
        /// Returns the successors reached when the step evt is taken from this state, each paired
        /// with a Transition holding the specification clock constraints that label that branch.
        /// currentMapping must map every active clock copy to its index in currentDBM. If no active
        /// state has a transition on evt's event, the list is empty.
        /// </summary>
        public List<KeyValuePair<DeterminedState, Transition>> MakeOneMove(KeyValuePair<TAConfigurationTemp, Transition> evt, FullDBM currentDBM, Dictionary<string, short> currentMapping, Dictionary<String, StateWithActiveClock> visitedSpecElements, short pos)
        {
            List<KeyValuePair<DeterminedState, Transition>> temp = new List<KeyValuePair<DeterminedState, Transition>>();

            #region "Calculating a set of rSucc"
            // For each active specification state that can fire evt's event, its full list of
            // (transition, target) pairs on that event.
            Dictionary<StateWithActiveClock, List<KeyValuePair<Transition, StateTA>>> tobeDetermined = new Dictionary<StateWithActiveClock, List<KeyValuePair<Transition, StateTA>>>();
            bool complexSpec = false;
            foreach (StateWithActiveClock s in this.statesActive)
            {
                // States without a transition on the event drop out of the successor; they are not
                // carried over.
                if (s.states.OutgoingTrans.ContainsKey(evt.Key.Event))
                {
                    tobeDetermined.Add(s, s.states.OutgoingTrans[evt.Key.Event]);
                    // Two or more transitions on one event from one state force the general case,
                    // even if only one state matches.
                    if (s.states.OutgoingTrans[evt.Key.Event].Count > 1)
                    {
                        complexSpec = true;
                    }
                }
            }
            #endregion

            // The branching case needs guard splitting; only exactly one matching state with
            // exactly one transition takes the direct path below.
            if (tobeDetermined.Count > 1 || complexSpec) //need to determine these states
            {
                temp.AddRange(GetDeterminedStates(tobeDetermined, currentDBM, currentMapping, evt, visitedSpecElements, pos));
            }
            else if (tobeDetermined.Count == 1 && !complexSpec)
            {
                // Works on a clone so the caller's zone stays unchanged for the other events it
                // tries.
                FullDBM DBM = currentDBM.Clone();
                KeyValuePair<Transition, StateTA> sSucc = new KeyValuePair<Transition, StateTA>();
                StateWithActiveClock top = new StateWithActiveClock();
                // The dictionary holds exactly one entry here, so this loop just extracts it.
                foreach (KeyValuePair<StateWithActiveClock, List<KeyValuePair<Transition, StateTA>>> a in tobeDetermined)
                {
                    sSucc = a.Value[0];
                    top = a.Key;
                }

                List<ClockConstraint> FutureClockConstraints = new List<ClockConstraint>();

                //timing constraint from the old active state
                if (sSucc.Key.ClockGuardCondition != null)
                {
                    foreach (ClockConstraint c in sSucc.Key.ClockGuardCondition)
                    {
                        // Specification guards name a clock ID, and the active state's copy number
                        // picks the DBM index: clock 2 at copy 3 is looked up as "2-3".
                        DBM.AddConstraint(currentMapping[c.ClockID + "-" + top.activeClock[c.ClockID]], c.Operator, c.IntValue);
                        // Records the same guard with its copy number so the returned transition
                        // labels which clock copy it constrains.
                        FutureClockConstraints.Add(new ClockConstraint(null, c.ClockID, c.Operator, c.IntValue, top.activeClock[c.ClockID]));
                    }
                }

                //newly generated timing constraint
                if (evt.Value.ClockGuardCondition != null)
                {
                    foreach (ClockConstraint c in evt.Value.ClockGuardCondition)
                    {
                        // The step's own guard is applied by ClockID directly, without going
                        // through currentMapping.
                        DBM.AddConstraint(c.ClockID, c.Operator, c.IntValue);
                    }
                }

                //z_new_alpha neq empty
                if (!DBM.IsConstraintNotSatisfied())
                {
                    // Reached only if the combined guards leave a non-empty zone; otherwise no
                    // successor is produced.
                    StateWithActiveClock newNewSt = new StateWithActiveClock(sSucc.Value, new Dictionary<short, int>(), pos);

                    Dictionary<string, short> newMapping = new Dictionary<string, short>();
                    #region "Labelling new clocks"
                    // OldClocks lists the copies whose bounds carry over from the old zone;
                    // ActiveClock lists every copy, per clock ID, that the new zone must hold.
                    List<string> OldClocks = new List<string>();
                    Dictionary<short, List<int>> ActiveClock = new Dictionary<short, List<int>>();
                    // Clocks reset by the specification transition restart as copy 1 and are not
                    // old, so BuildUltimateDBM gives them fresh bounds.
                    foreach (KeyValuePair<short, int> dd in top.activeClock)
                    {
                        if (sSucc.Key.ResetClockIDs != null && sSucc.Key.ResetClockIDs.Contains(dd.Key))
                        {
                            ActiveClock.Add(dd.Key, new List<int> { 1 });
                            newNewSt.activeClock.Add(dd.Key, 1);
                        }
                        else
                        {
                            // A clock that is not reset keeps its copy number and its bounds from
                            // the old zone.
                            ActiveClock.Add(dd.Key, new List<int> { dd.Value });
                            OldClocks.Add(dd.Key + "-" + dd.Value);
                            newNewSt.activeClock.Add(dd.Key, dd.Value);
                        }
                    }

                    // Every clock of evt's automaton gets copy 1 in the new zone; only those the
                    // step does not reset keep their old bounds.
                    foreach (KeyValuePair<String, short> s in evt.Key.Automata.ClockMapping)
                    {
                        if (!ActiveClock.ContainsKey(s.Value))
                        {
                            ActiveClock.Add(s.Value, new List<int>());
                        }
                        ActiveClock[s.Value].Add(1);
                        if (!(evt.Value.ResetClockIDs != null && evt.Value.ResetClockIDs.Contains(s.Value)))
                        {
                            OldClocks.Add(s.Value + "-1");
                        }
                    }

                    // Assigns DBM indices from 1 upward, clock ID by clock ID and then by sorted
                    // copy number. For example, {1:[1,2], 2:[1]} gives "1-1"→1, "1-2"→2, "2-1"→3.
                    // ActiveClock[ss] requires the clock IDs to be exactly 1..Count.
                    short clockcounter = 1;
                    for (short ss = 1; ss <= ActiveClock.Count; ss++)
                    {
                        ActiveClock[ss].Sort();
                        foreach (int id in ActiveClock[ss])
                        {
                            newMapping.Add(ss + "-" + id, clockcounter);
                            clockcounter++;
                        }
                    }

                    //essentially, this is the new DBM
                    FullDBM newnewDBM = new FullDBM(newMapping.Count + 1);
                    // The new zone has one index per mapped copy plus the reference clock at index
                    // 0.
                    BuildUltimateDBM(newnewDBM, newMapping, DBM, OldClocks, ActiveClock, currentMapping);

                    #endregion

                    #region "Add new state"
                    //visitedSpecElements class helps determining states 
                    //this makes state with clocks more compact, similar to have clock is array clocks
                    if (visitedSpecElements.ContainsKey(newNewSt.GetID()))
                    {
                        // Reuses the stored instance for a specification state with the same ID,
                        // so equal states share one object across moves.
                        newNewSt = visitedSpecElements[newNewSt.GetID()];
                    }
                    else
                    {
                        visitedSpecElements.Add(newNewSt.GetID(), newNewSt);
                    }
                    List<StateWithActiveClock> temp2 = new List<StateWithActiveClock>();
                    temp2.Add(newNewSt);
                    DeterminedState tState = new DeterminedState(temp2, newnewDBM);
                    tState.mapping = newMapping;
                    // The branch label carries only the specification guard constraints, with no
                    // resets.
                    Transition newTran = new Transition(FutureClockConstraints.ToArray(), null);
                    temp.Add(new KeyValuePair<DeterminedState, Transition>(tState, newTran));
                    #endregion
                }
            }

            return temp;
        }

        /// <summary>
        /// Handles the cases where several transitions may fire. Each non-empty subset of the
        /// distinct guards is treated as holding while the rest fail. A failing guard is expressed
        /// through its complement, so each (subset, complement choice) combination becomes one
        /// candidate zone. The result has one successor per satisfiable zone, holding every target
        /// of the guards in the subset.
        /// </summary>
        public List<KeyValuePair<DeterminedState, Transition>> GetDeterminedStates(Dictionary<StateWithActiveClock, List<KeyValuePair<Transition, StateTA>>> tobeDetermined, FullDBM DBM, Dictionary<string, short> oldMapping, KeyValuePair<TAConfigurationTemp, Transition> evt, Dictionary<String, StateWithActiveClock> visitedSpecElements, short pos)
        {
            List<KeyValuePair<DeterminedState, Transition>> temp = new List<KeyValuePair<DeterminedState, Transition>>();

            // Guards, transMerger, cComplement, ActiveClocks, tStates and GuardIDs are parallel
            // lists indexed by distinct guard; GuardIDs holds the key used to detect equal guards.
            List<Transition> Guards = new List<Transition>();
            List<List<KeyValuePair<Transition, StateTA>>> transMerger = new List<List<KeyValuePair<Transition, StateTA>>>();
            List<List<ClockConstraint[]>> cComplement = new List<List<ClockConstraint[]>>();
            List<List<Dictionary<short, int>>> ActiveClocks = new List<List<Dictionary<short, int>>>();
            List<List<StateWithActiveClock>> tStates = new List<List<StateWithActiveClock>>();
            List<String> GuardIDs = new List<String>();

            #region "identify complete hypothesis"
            // Groups transitions whose guards produce the same ID. Grouped transitions share a
            // fate: they all fire together or none do.
            foreach (KeyValuePair<StateWithActiveClock, List<KeyValuePair<Transition, StateTA>>> a in tobeDetermined)
            {
                foreach (KeyValuePair<Transition, StateTA> b in a.Value)
                {
                    bool isExisted = false;
                    int index = -1;
                    // The guard key depends on the source state's clock copies, so one written
                    // guard from states with different copies yields different keys.
                    string s = b.Key.GetClockConstraintsID(a.Key.activeClock, evt.Key.Automata.ClockMapping.Count);
                    for (int i = 0; i < GuardIDs.Count; i++)
                    {
                        if (s == GuardIDs[i])
                        {
                            isExisted = true;
                            index = i;
                            break;
                        }
                    }
                    // An equal guard adds its rebuilt transition, target and source clocks to the
                    // existing group; only the group's first transition goes into Guards.
                    if (isExisted)
                    {
                        Transition tran;
                        // The transition is rebuilt with the source state's active clocks so its
                        // constraints refer to that state's clock copies.
                        tran = new Transition(b.Key.ClockGuardCondition, b.Key.ResetClockIDs, a.Key.activeClock);

                        transMerger[index].Add(new KeyValuePair<Transition, StateTA>(tran, b.Value));
                        ActiveClocks[index].Add(a.Key.activeClock);
                        tStates[index].Add(a.Key);
                    }
                    else
                    {
                        GuardIDs.Add(s);

                        Transition tran = new Transition(b.Key.ClockGuardCondition, b.Key.ResetClockIDs, a.Key.activeClock);
                        Guards.Add(tran);
                        transMerger.Add(new List<KeyValuePair<Transition, StateTA>> { new KeyValuePair<Transition, StateTA>(tran, b.Value) });
                        ActiveClocks.Add(new List<Dictionary<short, int>> { a.Key.activeClock });
                        tStates.Add(new List<StateWithActiveClock> { a.Key });
                    }

                }
            }
            #endregion
            // Complement these guards
            List<int> indexContainZeroComplementation = new List<int>();
            // Each complement is a list of conjunctions whose union is the set of clock values
            // failing the guard.
            foreach (Transition clockConstraints in Guards)
            {
                List<ClockConstraint[]> result = GetComplementation(clockConstraints.ClockGuardCondition);
                // An empty complement comes from a missing or empty guard, which always holds and
                // so can never fail.
                if (result.Count == 0)
                {
                    // Records the bit of this guard in the subset mask; cComplement.Count equals
                    // this guard's index here.
                    indexContainZeroComplementation.Add((int)Math.Pow(2, cComplement.Count));
                }
                cComplement.Add(result);
            }
            // Each bit of pt says whether guard jj is taken as holding (bit set) or failing (bit
            // clear). With three guards, pt runs from 1 to 7, and pt = 0 (no guard holds) is
            // skipped.
            for (int pt = 1; pt < Math.Pow(2, Guards.Count); pt++)
            {
                //this region is very very important, because it won't allow: z=1&z!=1
                bool IsBLockedInContainZeroComplementation = false;
                // Skips any subset that leaves out an always-true guard, because such a guard
                // cannot fail; otherwise z=1 and z!=1 would both be assumed.
                foreach (int p in indexContainZeroComplementation)
                {
                    if ((pt & p) == 0)
                    {
                        IsBLockedInContainZeroComplementation = true;
                        break;
                    }
                }
                if (IsBLockedInContainZeroComplementation)
                {
                    continue;
                }

                // Although named for negation, this list collects conjunctions of both failing and
                // holding guards, starting from one empty conjunction.
                List<List<ClockConstraint>> negatedCassert = new List<List<ClockConstraint>>();
                negatedCassert.Add(new List<ClockConstraint>());
                List<StateWithActiveClock> newStates = new List<StateWithActiveClock>();
                Dictionary<short, List<int>> ActiveClockInb = new Dictionary<short, List<int>>();
                Dictionary<StateWithActiveClock, List<short>> resetActiveClocks = new Dictionary<StateWithActiveClock, List<short>>();
                // For each subset, builds the constraint conjunctions, the target states, and the
                // clock copies that survive into the successor.
                for (int jj = 0; jj < Guards.Count; jj++)
                {
                    int p = Convert.ToInt32(Math.Pow(2, jj));
                    if ((pt & p) == 0)
                    {
                        // A single-conjunction complement is appended to every conjunction built
                        // so far.
                        if (cComplement[jj].Count == 1)
                        {
                            foreach (List<ClockConstraint> g in negatedCassert)
                            {
                                #region "Adding Negation Literal only"
                                g.AddRange(cComplement[jj][0]);
                                #endregion
                            }
                        }
                        else if (cComplement[jj].Count > 1)
                        {
                            // A complement with several conjunctions splits each existing
                            // conjunction, one per alternative. For example, [c] with a complement
                            // {d0, d1, d2} becomes [c,d0], [c,d1], [c,d2].
                            List<List<ClockConstraint>> copies = new List<List<ClockConstraint>>();
                            foreach (List<ClockConstraint> g in negatedCassert)
                            {
                                List<ClockConstraint> tt = new List<ClockConstraint>();
                                if (g != null && g.Count > 0)
                                {
                                    foreach (ClockConstraint ggg in g)
                                    {
                                        tt.Add(ggg);
                                    }
                                }
                                copies.Add(tt);
                            }
                            foreach (List<ClockConstraint> g in negatedCassert)
                            {
                                #region "Adding Negation Literal only"
                                g.AddRange(cComplement[jj][0]);
                                #endregion
                            }
                            // copies keeps the conjunctions as they were before d0 was added, so
                            // each later alternative starts from the same base.
                            for (int i = 0; i < cComplement[jj].Count - 1; i++)
                            {
                                List<List<ClockConstraint>> temp2 = new List<List<ClockConstraint>>();
                                foreach (List<ClockConstraint> g in copies)
                                {
                                    List<ClockConstraint> tt = new List<ClockConstraint>();
                                    if (g != null && g.Count > 0)
                                    {
                                        foreach (ClockConstraint ggg in g)
                                        {
                                            tt.Add(ggg);
                                        }
                                    }
                                    temp2.Add(tt);
                                }
                                foreach (List<ClockConstraint> g in temp2)
                                {
                                    #region "Adding Negation Literal only"
                                    g.AddRange(cComplement[jj][i + 1]);
                                    #endregion
                                }
                                negatedCassert.AddRange(temp2);
                            }

                        }
                    }
                    else if ((pt & p) == p)
                    {
                        #region "Adding positive Literal "
                        // Every target of a holding guard becomes an active state of the
                        // successor, with a new clock-copy assignment built below.
                        for (int i = 0; i < transMerger[jj].Count; i++)
                        {
                            StateWithActiveClock tStateWithActiveClock = new StateWithActiveClock(transMerger[jj][i].Value, new Dictionary<short, int>(), pos);
                            resetActiveClocks.Add(tStateWithActiveClock, new List<short>());
                            foreach (KeyValuePair<short, int> kp in ActiveClocks[jj][i])
                            {
                                // Reset clocks are set aside here and get their copy number later,
                                // once all surviving copies are known.
                                if (transMerger[jj][i].Key.ResetClockIDs != null && transMerger[jj][i].Key.ResetClockIDs.Contains(kp.Key))
                                {
                                    resetActiveClocks[tStateWithActiveClock].Add(kp.Key);
                                }
                                else
                                {
                                    if (!ActiveClockInb.ContainsKey(kp.Key))
                                    {
                                        ActiveClockInb.Add(kp.Key, new List<int>());
                                    }
                                    // ActiveClockInb gathers surviving copies without duplicates,
                                    // because several targets can keep the same copy.
                                    if (!ActiveClockInb[kp.Key].Contains(kp.Value))
                                    {
                                        ActiveClockInb[kp.Key].Add(kp.Value);
                                    }
                                    tStateWithActiveClock.activeClock.Add(kp.Key, kp.Value);
                                }
                            }
                            newStates.Add(tStateWithActiveClock);
                        }

                        foreach (List<ClockConstraint> g in negatedCassert)
                        {
                            // A holding guard adds its constraints to every alternative
                            // conjunction; its constraints use the clock copies of the group's
                            // first source state.
                            if (Guards[jj].ClockGuardCondition != null)
                            {
                                g.AddRange(Guards[jj].ClockGuardCondition);
                            }
                        }
                        #endregion
                    }
                }
                #region "Assigning new Mapping  - newMapping"
                // Gives each reset clock ID one copy number shared by every target that resets it.
                // The copy is 1 when no copy of that clock survives; otherwise it is the lowest
                // unused copy, so surviving copies [1,3] give 2.
                Dictionary<short, int> resetClocks = new Dictionary<short, int>();
                foreach (KeyValuePair<StateWithActiveClock, List<short>> kpa in resetActiveClocks)
                {
                    foreach (short kpInt in kpa.Value)
                    {
                        if (!resetClocks.ContainsKey(kpInt))
                        {
                            int ClockValue;
                            if (!ActiveClockInb.ContainsKey(kpInt))
                            {
                                ClockValue = 1;
                            }
                            else
                            {
                                ClockValue = FindAvailableClock(ActiveClockInb[kpInt]);
                            }
                            resetClocks.Add(kpInt, ClockValue);
                            // Writes the chosen copy into every new state that reset this clock,
                            // so the clock is handled once.
                            foreach (KeyValuePair<StateWithActiveClock, List<short>> kpb in resetActiveClocks)
                            {
                                if (kpb.Value.Contains(kpInt))
                                {
                                    kpb.Key.activeClock.Add(kpInt, ClockValue);
                                }
                            }
                        }
                    }
                }
                if (evt.Value.ResetClockIDs != null)
                {
                    foreach (short t in evt.Value.ResetClockIDs)
                    {
                        // Clocks reset by the step get copy 1.
                        resetClocks.Add(t, 1);
                    }
                }
                // OldClocks must be taken before the reset copies are added to ActiveClockInb
                // below, so that reset copies are treated as fresh and not copied from the old
                // zone.
                List<string> OldClocks = new List<string>();
                foreach (KeyValuePair<short, List<int>> rr in ActiveClockInb)
                {
                    foreach (int s in rr.Value)
                    {
                        string t = rr.Key + "-" + s;
                        OldClocks.Add(t);
                    }
                }
                // Clocks of evt's automaton that the step does not reset keep their bounds under
                // copy 1.
                foreach (KeyValuePair<String, short> s in evt.Key.Automata.ClockMapping)
                {
                    if (!(evt.Value.ResetClockIDs != null && evt.Value.ResetClockIDs.Contains(s.Value)))
                    {
                        OldClocks.Add(s.Value + "-" + 1);
                    }
                }
                // Adds the reset copies so the new mapping and zone have slots for them.
                foreach (KeyValuePair<short, int> kp in resetClocks)
                {
                    if (!ActiveClockInb.ContainsKey(kp.Key))
                    {
                        ActiveClockInb.Add(kp.Key, new List<int>());
                    }
                    ActiveClockInb[kp.Key].Add(kp.Value);
                }
                // Every non-reset clock of the automaton gets copy 1 in the new zone; reset ones
                // were added through resetClocks.
                foreach (KeyValuePair<string, short> kp in evt.Key.Automata.ClockMapping)
                {
                    if (evt.Value.ResetClockIDs != null && evt.Value.ResetClockIDs.Contains(kp.Value))
                    {
                    }
                    else
                    {
                        if (!ActiveClockInb.ContainsKey(kp.Value))
                        {
                            ActiveClockInb.Add(kp.Value, new List<int>());
                        }
                        ActiveClockInb[kp.Value].Add(1);
                    }
                }

                Dictionary<string, short> newMapping = new Dictionary<string, short>();
                short index2 = 1;
                // Same renumbering as in MakeOneMove: indices from 1 by clock ID, then by sorted
                // copy number. The clock IDs in ActiveClockInb must be exactly 1..Count.
                for (short ms = 1; ms <= ActiveClockInb.Count; ms++)
                {
                    ActiveClockInb[ms].Sort();
                    foreach (int vs in ActiveClockInb[ms])
                    {
                        newMapping.Add(ms + "-" + vs, index2);
                        index2++;
                    }
                }
                #endregion

                #region "newStates - Old List with Old Active Clocks"
                // Removes duplicate target states by ID and swaps in stored instances from
                // visitedSpecElements so equal states are shared.
                List<StateWithActiveClock> newStates2 = new List<StateWithActiveClock>();
                List<String> newStates3 = new List<string>();
                foreach (StateWithActiveClock stWAC in newStates)
                {
                    if (!newStates3.Contains(stWAC.GetID()))
                    {
                        if (visitedSpecElements.ContainsKey(stWAC.GetID()))
                        {
                            newStates2.Add(visitedSpecElements[stWAC.GetID()]);
                        }
                        else
                        {
                            newStates2.Add(stWAC);
                            visitedSpecElements.Add(stWAC.GetID(), stWAC);
                        }
                        newStates3.Add(stWAC.GetID());
                    }
                }
                #endregion
                #region "Make Ultimate DBM"
                //then add transition to a determinedstates

                foreach (List<ClockConstraint> particularNegatedCassert in negatedCassert)
                {
                    #region "Make DBM"
                    // Each conjunction starts from a fresh clone of the incoming zone, so
                    // alternatives do not constrain each other.
                    FullDBM DBM2 = DBM.Clone();
                    if (evt.Value.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint cc in evt.Value.ClockGuardCondition)
                        {
                            DBM2.AddConstraint(cc.ClockID, cc.Operator, cc.IntValue);
                        }
                    }

                    #region "Add constraints in the cComplement"
                    foreach (ClockConstraint cc in particularNegatedCassert)
                    {
                        // Each constraint is placed through its clock ID and the DetID it carries,
                        // which must match a key in oldMapping.
                        DBM2.AddConstraint(oldMapping[cc.ClockID + "-" + cc.DetID], cc.Operator, (cc.IntValue));
                    }

                    #endregion

                    // Only satisfiable combinations yield a successor; every successor for this pt
                    // shares newStates2 and newMapping.
                    if (!DBM2.IsConstraintNotSatisfied())
                    {
                        // The branch is labelled with the full conjunction, holding guards and
                        // failing-guard alternatives alike.
                        Transition resultOfAssertPart = new Transition(particularNegatedCassert.ToArray(), null);
                        FullDBM newnewDBM = new FullDBM(newMapping.Count + 1);
                        BuildUltimateDBM(newnewDBM, newMapping, DBM2, OldClocks, ActiveClockInb, oldMapping);
                        DeterminedState temp2 = new DeterminedState(newStates2, newnewDBM);
                        temp2.mapping = newMapping;

                        temp.Add(new KeyValuePair<DeterminedState, Transition>(temp2, resultOfAssertPart));
                    }
                    #endregion
                }
                #endregion
            }
            return temp;
        }

        /// <summary>
        /// This method builds the ultimate DBM
        /// </summary>
        public void BuildUltimateDBM(FullDBM newnewDBM, Dictionary<string, short> NewMapping, FullDBM newDBM, List<string> OldClocks, Dictionary<short, List<int>> ActiveClock, Dictionary<string, short> OldMapping)
        {
            #region "Copy old matrix"
            newnewDBM.Matrix[0] = newDBM.Matrix[0];
            #endregion

            // Inverse of OldMapping, used to find which copy sits at each old index.
            Dictionary<short, string> oldMapping2 = new Dictionary<short, string>();
            foreach (KeyValuePair<string, short> kp in OldMapping)
            {
                oldMapping2.Add(kp.Value, kp.Key);
            }

            // Copies each surviving copy's bounds from its old index to its new one; all of
            // OldClocks must be keys in both mappings.
            foreach (string key in OldClocks)
            {
                short oldValue = OldMapping[key];
                short newValue = NewMapping[key];


                // The per-index bound arrays move along with the clock.
                newnewDBM.ClockLowerValues[newValue] = newDBM.ClockLowerValues[oldValue];
                newnewDBM.ClockMaxValues[newValue] = newDBM.ClockMaxValues[oldValue];
                newnewDBM.ClockUpperValues[newValue] = newDBM.ClockUpperValues[oldValue];



                //Update MatrixDBM
                newnewDBM.Matrix[newValue] = newDBM.Matrix[oldValue];
                // Matrix and MatrixStrictness are flat arrays with row stride dimention, so index
                // newValue is row 0 and newValue * dimention is column 0.
                newnewDBM.MatrixStrictness[newValue] = newDBM.MatrixStrictness[oldValue];

                newnewDBM.Matrix[newValue * newnewDBM.dimention] = newDBM.Matrix[oldValue * newDBM.dimention];
                newnewDBM.MatrixStrictness[newValue * newnewDBM.dimention] = newDBM.MatrixStrictness[oldValue * newDBM.dimention];




                // Copies the pairwise bounds between this copy and every other surviving copy in
                // both directions; i equal to oldValue covers the diagonal.
                for (int i = 1; i < newDBM.dimention; i++)
                {
                    // Old copies that are not surviving are skipped, which drops them from the new
                    // zone.
                    if (OldClocks.Contains(oldMapping2[(short)i]))
                    {
                        newnewDBM.Matrix[NewMapping[oldMapping2[(short)i]] * newnewDBM.dimention + newValue] = newDBM.Matrix[i * newDBM.dimention + oldValue];
                        newnewDBM.MatrixStrictness[NewMapping[oldMapping2[(short)i]] * newnewDBM.dimention + newValue] = newDBM.MatrixStrictness[i * newDBM.dimention + oldValue];


                        newnewDBM.Matrix[newValue * newnewDBM.dimention + NewMapping[oldMapping2[(short)i]]] = newDBM.Matrix[oldValue * newDBM.dimention + i];
                        newnewDBM.MatrixStrictness[newValue * newnewDBM.dimention + NewMapping[oldMapping2[(short)i]]] = newDBM.MatrixStrictness[oldValue * newDBM.dimention + i];
                    }
                }
            }




            // Any copy in ActiveClock but not in OldClocks is fresh, either reset or newly
            // introduced, and is set up after all old entries are placed.
            foreach (KeyValuePair<short, List<int>> kp in ActiveClock)
            {
                foreach (int s in kp.Value)
                {
                    string key = kp.Key + "-" + s;
                    if (OldClocks.Contains(key))
                    {
                        continue;
                    }
                    if (NewMapping.ContainsKey(key))
                    {
                        short Value = NewMapping[key];

                        // Fresh copies take the static bounds of their clock ID rather than the
                        // bounds of any old copy.
                        newnewDBM.ClockLowerValues[Value] = TAAssertionRefinement.ClockLowerValues[kp.Key];
                        newnewDBM.ClockMaxValues[Value] = TAAssertionRefinement.ClockMaxValues[kp.Key];
                        newnewDBM.ClockUpperValues[Value] = TAAssertionRefinement.ClockUpperValues[kp.Key];


                        // Each row's bound against the fresh copy is taken from its bound against
                        // the reference clock, and the fresh copy's row from row 0. The fresh copy
                        // therefore starts equal to the zero clock, as a just-reset clock should.
                        for (int i = 1; i < newnewDBM.dimention; i++)
                        {
                            newnewDBM.Matrix[i * newnewDBM.dimention + Value] = newnewDBM.Matrix[i * newnewDBM.dimention];
                            newnewDBM.MatrixStrictness[i * newnewDBM.dimention + Value] = newnewDBM.MatrixStrictness[i * newnewDBM.dimention];
                            newnewDBM.Matrix[Value * newnewDBM.dimention + i] = newnewDBM.Matrix[i];
                            newnewDBM.MatrixStrictness[Value * newnewDBM.dimention + i] = newnewDBM.MatrixStrictness[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the smallest positive integer not in ints: [1,2,4] gives 3, and an empty list
        /// gives 1.
        /// </summary>
        public int FindAvailableClock(List<int> ints)
        {
            int index = 1;
            while (true)
            {
                if (!ints.Contains(index))
                {
                    return index;
                }
                index++;
            }
        }

        /// <summary>
        /// Returns the negation of a conjunctive guard as disjoint conjunctions; a null or empty
        /// guard always holds, so the result is empty.
        /// </summary>
        public List<ClockConstraint[]> GetComplementation(ClockConstraint[] clockGuardCondition)
        {
            if (clockGuardCondition == null || clockGuardCondition.Length == 0)
            {
                return new List<ClockConstraint[]>();
            }
            Dictionary<int, List<ClockConstraint>> cComplement = new Dictionary<int, List<ClockConstraint>>();
            List<List<ClockConstraint>> tempResult = new List<List<ClockConstraint>>();
            //complementation
            for (int pts = 0; pts < clockGuardCondition.Length; pts++)
            {
                // Negating one constraint gives one alternative, or two for an equality.
                cComplement.Add(pts, NegateClockConstraint(clockGuardCondition[pts]));
            }
            //Merger compeltementation
            for (int pt = 0; pt < Math.Pow(2, clockGuardCondition.Length) - 1; pt++)
            {
                // pt runs from 0 to 2^n−2, where a set bit keeps constraint jj as written and a
                // clear bit negates it. The all-set value is left out because it is the guard
                // itself. For [x<=5, y>2], this gives [x>5,y<=2], [x<=5,y<=2] and [x>5,y>2].
                List<List<ClockConstraint>> negatedCassert = new List<List<ClockConstraint>>();
                negatedCassert.Add(new List<ClockConstraint>());
                for (int jj = 0; jj < clockGuardCondition.Length; jj++)
                {
                    int p = Convert.ToInt32(Math.Pow(2, jj));

                    if ((pt & p) == 0)
                    {
                        if (cComplement[jj].Count == 1)
                        {
                            foreach (List<ClockConstraint> g in negatedCassert)
                            {
                                #region "Adding Negation Literal only"
                                g.AddRange(cComplement[jj]);
                                #endregion
                            }
                        }
                        else if (cComplement[jj].Count == 2)
                        {
                            // For an equality, each conjunction is duplicated, one copy with < and
                            // the other with >, so [x==3] gives [x<3] and [x>3].
                            List<List<ClockConstraint>> temp = new List<List<ClockConstraint>>();
                            foreach (List<ClockConstraint> g in negatedCassert)
                            {
                                List<ClockConstraint> tt = new List<ClockConstraint>();
                                if (g != null && g.Count > 0)
                                {
                                    foreach (ClockConstraint ggg in g)
                                    {
                                        tt.Add(ggg);
                                    }
                                }
                                temp.Add(tt);
                            }
                            foreach (List<ClockConstraint> g in negatedCassert)
                            {
                                #region "Adding Negation Literal only"
                                g.Add(cComplement[jj][0]);
                                #endregion
                            }
                            foreach (List<ClockConstraint> g in temp)
                            {
                                #region "Adding Negation Literal only"
                                g.Add(cComplement[jj][1]);
                                #endregion
                            }
                            negatedCassert.AddRange(temp);
                        }
                    }
                    else if ((pt & p) == p)
                    {
                        #region "Adding positive Literal "
                        foreach (List<ClockConstraint> g in negatedCassert)
                        {
                            g.Add(clockGuardCondition[jj]);
                        }
                        #endregion

                    }
                }
                // The alternatives from all values of pt are disjoint, since any two differ in at
                // least one constraint's sign.
                tempResult.AddRange(negatedCassert);
            }

            List<ClockConstraint[]> result = new List<ClockConstraint[]>();

            foreach (List<ClockConstraint> clist in tempResult)
            {
                result.Add(clist.ToArray());
            }

            return result;
        }


        /// <summary>
        /// Negates one constraint, keeping its clock, value and DetID, so the result refers to the
        /// same clock copy.
        /// </summary>
        public List<ClockConstraint> NegateClockConstraint(ClockConstraint c)
        {
            List<ClockConstraint> temp = new List<ClockConstraint>();
            if (c.Operator == PAT.Common.Classes.DataStructure.TimerOperationType.GreaterThan)
            {
                temp.Add(new ClockConstraint(c.ClockExpression, c.ClockID, PAT.Common.Classes.DataStructure.TimerOperationType.LessThanOrEqualTo, c.IntValue, c.DetID));
            }
            else if (c.Operator == PAT.Common.Classes.DataStructure.TimerOperationType.GreaterThanOrEqualTo)
            {
                temp.Add(new ClockConstraint(c.ClockExpression, c.ClockID, PAT.Common.Classes.DataStructure.TimerOperationType.LessThan, c.IntValue, c.DetID));
            }
            else if (c.Operator == PAT.Common.Classes.DataStructure.TimerOperationType.LessThanOrEqualTo)
            {
                temp.Add(new ClockConstraint(c.ClockExpression, c.ClockID, PAT.Common.Classes.DataStructure.TimerOperationType.GreaterThan, c.IntValue, c.DetID));
            }
            else if (c.Operator == PAT.Common.Classes.DataStructure.TimerOperationType.LessThan)
            {
                temp.Add(new ClockConstraint(c.ClockExpression, c.ClockID, PAT.Common.Classes.DataStructure.TimerOperationType.GreaterThanOrEqualTo, c.IntValue, c.DetID));
            }
            else
            {
                // Any other operator is treated as equality, whose negation needs the two
                // alternatives < and >.
                temp.Add(new ClockConstraint(c.ClockExpression, c.ClockID, PAT.Common.Classes.DataStructure.TimerOperationType.LessThan, c.IntValue, c.DetID));
                temp.Add(new ClockConstraint(c.ClockExpression, c.ClockID, PAT.Common.Classes.DataStructure.TimerOperationType.GreaterThan, c.IntValue, c.DetID));
            }
            return temp;
        }

    }

}
