/*
 * Generates the successor configurations of a timed-automata network whose clock values are held
 * in a DBM, both for plain exploration and for two filtered passes driven by a set of reset
 * clocks. Every generator walks each process's outgoing transitions, drops inputs, checks the data
 * guard and conjoins the clock guard into a fresh clone of DBM. It then either fires an internal
 * move at once or hands an output to a Sync method, which pairs it with a matching input of
 * another process. A successor is kept only when its Delay() succeeds, and successors leaving a
 * committed state replace all others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.DataStructure;

namespace PAT.TA.LTS
{
    /// <summary>
    /// Note!! giving up partial order reduction for this configuration.  think this could be done by some improvement!
    /// and for now, it is not compatible with Distance and Action filter options/
    /// </summary>
    public class TAConfigurationGZG : TAConfiguration
    {

        /// <summary>
        /// resetClocks: record the reset clocks used in last transition, should be null if not used (e.g., invisable events)
        /// </summary>
        public Int16[] ResetClocks;


        /// <summary>
        /// The clocks need to clear if some conditions are satisified.
        /// </summary>
        public List<Int16> ClearClocks;            


        #region constructors

        /// <summary>
        /// Leaves ResetClocks and ClearClocks null. MoveOneStepLocalGZG on such a configuration
        /// must not reach a guarded transition or an internal move that passes its filters, since
        /// it hands ClearClocks to IsSubsetOf and AddRange.
        /// </summary>
        public TAConfigurationGZG(TimedAutomata interleave, String e, string hiddenEvent, Valuation globalEnv, NewDBM dbm)
            : base(interleave, e, hiddenEvent, globalEnv, dbm)
        {

        }


        public TAConfigurationGZG(TimedAutomata interleave, String e, string hiddenEvent, Valuation globalEnv, NewDBM dbm, Int16[] resetClocks, List<Int16> clearClocks)
            : base(interleave, e, hiddenEvent, globalEnv, dbm)
        {
            // Both values are stored as given, not copied, so a later change through either
            // reference is seen on both sides; for example, GetClearClocksID sorting ClearClocks
            // also reorders the caller's list.
            ResetClocks = resetClocks;
            ClearClocks = clearClocks;
        }

        /// <summary>
        /// For Simulation
        /// </summary>
        /// <param name="interleave"></param>
        /// <param name="currentStates"></param>
        /// <param name="e"></param>
        /// <param name="hiddenEvent"></param>
        /// <param name="globalEnv"></param>
        /// <param name="dbm"></param>
        /// <param name="resetClocks"></param>
        /// <param name="clearClocks"></param>
        public TAConfigurationGZG(TimedAutomata interleave, List<State> currentStates, String e, string hiddenEvent, Valuation globalEnv, NewDBM dbm, Int16[] resetClocks, List<Int16> clearClocks)
            : base(interleave, currentStates, e, hiddenEvent, globalEnv, dbm)
        {
            // Every generator below builds successors through this constructor, passing a copied
            // state list with one or two entries replaced and often a transition's own
            // ResetClockIDs array, which is then shared with that Transition.
            ResetClocks = resetClocks;
            ClearClocks = clearClocks;
        }
        #endregion


        /// <summary>
        /// Plain successor step: it ignores ClearClocks and the ClocksReset filters that the GZG
        /// and bad-outgoing passes apply.
        /// </summary>
        public override IEnumerable<ConfigurationBase> MakeOneMove()
        {
            // MoveOneStepLocal returns either the committed successors or the ordinary ones, never
            // a mix of both.
            List<TAConfigurationGZG> toReturn = MoveOneStepLocal();
            // MoveOneStepLocal sets IsDeadLock only when nothing was committed; this line also
            // covers the committed case, where the list is non-empty and the flag becomes false.
            IsDeadLock = (toReturn.Count == 0);
            return toReturn;
        }

        //for phase 2
        public HashSet<Int16> GetBoundedClocks()
        {
            // Union over every current local state, so a clock bounded by several processes
            // appears once; with no current states the set is empty.
            HashSet<Int16> clocksToP = new HashSet<Int16>();
            foreach (State s in this.CurrentStates)
            {
                clocksToP.UnionWith(s.GetBoundedClocks());
            }
            return clocksToP;
        }

        //get ID for clearClocks
        public string GetClearClocksID()
        {
            string toReturn = "{";
            // A null list and an empty list both give "{}".
            if (ClearClocks != null)
            {
                // Sorting makes the same set of clocks always give the same text, e.g. [5,1,3]
                // becomes "{1,3,5}". The field itself stays reordered after the call.
                ClearClocks.Sort();
                for (int i = 0; i < ClearClocks.Count; i++)
                {
                    toReturn += ClearClocks[i];
                    // The comma goes only between items, never after the last one.
                    if (i != ClearClocks.Count - 1)
                    { toReturn += ","; }
                }
            }
            toReturn += "}";
            return toReturn;
        }

        public List<TAConfigurationGZG> MoveOneStepLocal()
        {
            // Successors leaving a committed local state are collected apart; if any exist they
            // are returned alone and every ordinary move is discarded.
            List<TAConfigurationGZG> commitedStep = new List<TAConfigurationGZG>();
            List<TAConfigurationGZG> toReturn = new List<TAConfigurationGZG>();

            // i is the process index. It is also the slot replaced in the copied state list and
            // the id written to ParticipatingProcesses.
            for (int i = 0; i < CurrentStates.Count; i++)//find the current local transition of one process.
            {
                // Transitions are tried in list order, and successors are appended in that same
                // order.
                List<Transition> outgoing = CurrentStates[i].OutgoingTransitions;
                foreach (Transition t in outgoing)
                {
                    // Inputs never fire on their own; they are only taken in SyncOutput as the
                    // partner of another process's output with the same event id.
                    if (t.Event is ChannelInputEvent) //as always input first.
                        continue;

                    if (t.GuardCondition != null)
                    {
                        // The data guard reads the current GlobalEnv before any program block
                        // runs, and the result is cast to BoolConstant, so a guard must evaluate
                        // to a boolean.
                        ExpressionValue v = EvaluatorDenotational.Evaluate(t.GuardCondition, GlobalEnv);

                        if (!((BoolConstant)v).Value)
                        {
                            continue;
                        }
                    }

                    // Each transition gets its own clone, so the guards and resets of one
                    // candidate never leak into another candidate or into this configuration's
                    // DBM.
                    NewDBM newDBM = DBM.Clone(Automata.dbmInfo.dim);
                    if (t.ClockGuardCondition != null)//conjoin the clock guard
                    {
                        foreach (ClockConstraint c in t.ClockGuardCondition)
                        {

                            // For internal moves this narrowed clone is tested for emptiness
                            // below. SyncOutput instead builds its own clone from DBM with both
                            // guards.
                            newDBM.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                        }

                    }





                    //Check if the clock guard condition is empty
                    if (t.Event is ChannelOutputEvent)//an output distinguish between global/local
                    {
                        // Without a program block the output keeps GlobalEnv unchanged. With one,
                        // the block runs on a clone so this configuration's valuation is left
                        // intact.
                        Valuation newGlobleEnv = GlobalEnv;

                        if (t.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(t.ProgramBlock, newGlobleEnv);

                            /*
                             * a new valuation where all the local variables are set back to initial values
                             */
                            if (t.HasLocalVar)
                            {
                                // A second clone of the old valuation is filled entry by entry
                                // with the updated values. Only variables already present in
                                // GlobalEnv survive, and any variable that exists only in the
                                // updated copy is left out.
                                Valuation env = GlobalEnv.GetVariableClone();
                                // The entry array may hold null slots; these are skipped.
                                for (int index = 0; index < env.Variables._entries.Length; index++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = env.Variables._entries[index];
                                    if (entry != null)
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                }
                                newGlobleEnv = env;
                            }
                        }

                        // The output completes only if another process offers a matching input.
                        // SyncOutput appends the pair successors straight into the two lists
                        // shared with this loop.
                        SyncOutput(t, i, GlobalEnv, newGlobleEnv, newDBM, commitedStep, toReturn);
                    }
                    else
                    {
                        // An empty zone means the clock guard cannot hold from the current zone,
                        // so the internal move is dropped before any reset.
                        if (newDBM.IsEmpty(Automata.dbmInfo.dim))
                            continue;
                        //take the action
                        if (t.ResetClockIDs != null)
                        {
                            // Resets come after the guard is conjoined, so the guard is tested on
                            // the clocks' values before the move and the reset clocks restart in
                            // the successor.
                            foreach (Int16 rID in t.ResetClockIDs)
                            {
                                newDBM.Reset(rID, Automata.dbmInfo.dim);
                            }
                        }


                        //both components do not have ClockGuard_conditions.
                        //findout the proper event

                        String Ch = t.Event.GetEventName(GlobalEnv);//actualy channel pair name: independent id.




                        // Name and id are both evaluated in GlobalEnv. When they differ, the id
                        // becomes the successor's event and the name is passed as its hidden-event
                        // argument; when they are equal, null is passed instead.
                        String chID = t.Event.GetEventID(GlobalEnv);

                        //create a new state
                        List<State> states = new List<State>(CurrentStates);

                        // Only process i moves; every other process keeps its current local state
                        // in the copied list.
                        states[i] = t.ToState;
                        Valuation newGlobleEnv = GlobalEnv;
                        if (t.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(t.ProgramBlock, newGlobleEnv);

                            /*
                             * a new valuation where all the local variables are set back to initial values
                             */
                            if (t.HasLocalVar)
                            {
                                Valuation env = GlobalEnv.GetVariableClone();
                                for (int index = 0; index < env.Variables._entries.Length; index++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = env.Variables._entries[index];
                                    if (entry != null)
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                }
                                newGlobleEnv = env;
                            }
                        }


                        // The successor records this transition's resets and no clear set, so
                        // configurations built here carry ClearClocks null.
                        TAConfigurationGZG temp = new TAConfigurationGZG(Automata, states, chID,
                            chID != Ch ? Ch : null, newGlobleEnv, newDBM, t.ResetClockIDs, null);

                        // Filled only when the assertion asks for it, holding the moving process
                        // index as text, e.g. {"2"} for process 2.
                        if (AssertionBase.CalculateParticipatingProcess)
                        {

                            temp.ParticipatingProcesses = new String[] { i.ToString() };

                        }

                        // A successor for which Delay() returns false reaches neither list.
                        if (temp.Delay())
                        {
                            // Committedness is read from process i's source state, not from its
                            // target.
                            if (this.CurrentStates[i].IsCommitted)//according to the semantics. when commit need to exit.
                            {
                                commitedStep.Add(temp);

                            }
                            else
                                toReturn.Add(temp);
                        }
                    }
                }
            }

            // Example: one committed move and three ordinary ones give a result of just the
            // committed successor.
            if (commitedStep.Count > 0)
            {
                return commitedStep;
            }
            else
            {
                IsDeadLock = (toReturn.Count == 0);
                return toReturn;
            }
        }


        /// <summary>
        /// Pairs the output of process index with each enabled input of another process that has
        /// the same event id, producing one successor per matching pair. Each pair's zone is
        /// rebuilt from DBM.
        /// </summary>
        public void SyncOutput(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, NewDBM outputDBM, List<TAConfigurationGZG> commitedStep, List<TAConfigurationGZG> toReturn)
        {

            // Every other process is scanned, so one output can yield several successors, one for
            // each matching input in each other process.
            for (int i = 0; i < CurrentStates.Count; i++)//find the current local transition of one process.
            {
                if (i == index)
                    continue;
                // s is the input side's current state; its committed flag is combined with the
                // output side's below.
                State s = CurrentStates[i];

                List<Transition> outgoing = s.OutgoingTransitions;
                foreach (Transition t in outgoing)
                {
                    if (!(t.Event is ChannelInputEvent))
                        continue;


                    // Both ids are computed in the valuation before the output's block, so the two
                    // sides are matched on the values in force when the pair fires.
                    String en = t.Event.GetEventID(currentGlobleEnv);
                    if (transition.Event.GetEventID(currentGlobleEnv) != en)
                        continue;


                    if (t.GuardCondition != null)
                    {
                        // The input's guard reads GlobalEnv, which MoveOneStepLocal also passes as
                        // currentGlobleEnv, so the output's assignments are not visible to this
                        // guard.
                        ExpressionValue v = EvaluatorDenotational.Evaluate(t.GuardCondition, GlobalEnv);

                        if (!((BoolConstant)v).Value)
                        {
                            continue;
                        }
                    }


                    // A fresh clone per input: the input's guard and then the output's guard are
                    // conjoined, so the pair fires only where both hold in one zone.
                    NewDBM newDBM = DBM.Clone(Automata.dbmInfo.dim);
                    if (t.ClockGuardCondition != null)//conjoin the clock guard
                    {
                        foreach (ClockConstraint c in t.ClockGuardCondition)
                        {

                            newDBM.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                        }

                    }

                    if (transition.ClockGuardCondition != null)//conjoin the clock guard
                    {
                        foreach (ClockConstraint c in transition.ClockGuardCondition)
                        {
                            newDBM.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                        }

                    }
                    // An empty joint zone means the two guards cannot hold together, so this pair
                    // is skipped.
                    if (newDBM.IsEmpty(Automata.dbmInfo.dim))
                        continue;

                    //both components do not have ClockGuard_conditions.
                    //findout the proper event



                    if (t.ResetClockIDs != null)
                    {
                        // Both sides' resets apply after both guards, the input's first; a clock
                        // reset by both sides is simply reset twice.
                        foreach (Int16 rID in t.ResetClockIDs)
                        {
                            newDBM.Reset(rID, Automata.dbmInfo.dim);
                        }
                    }



                    if (transition.ResetClockIDs != null)
                    {
                        foreach (Int16 rID in transition.ResetClockIDs)
                        {
                            newDBM.Reset(rID, Automata.dbmInfo.dim);
                        }
                    }


                    //create a new state
                    List<State> states = new List<State>(CurrentStates);
                    // Both participants move at once: the output's process and the input's process
                    // each take their target state.
                    states[index] = transition.ToState;
                    states[i] = t.ToState;

                    // The input's block runs on top of the output's updated valuation, so the
                    // output's assignments happen first and the input sees them.
                    Valuation combinedEnv = newGlobleEnv;
                    if (t.ProgramBlock != null)
                    {
                        combinedEnv = newGlobleEnv.GetVariableClone();
                        EvaluatorDenotational.Evaluate(t.ProgramBlock, combinedEnv);

                        /*
                         * a new valuation where all the local variables are set back to initial values
                         */
                        if (t.HasLocalVar)
                        {
                            // Trimming here keeps the keys of newGlobleEnv, the valuation after
                            // the output, and takes the values from the combined one.
                            Valuation env = newGlobleEnv.GetVariableClone();
                            for (int j = 0; j < env.Variables._entries.Length; j++)
                            {
                                StringDictionaryEntryWithKey<ExpressionValue> entry = env.Variables._entries[j];
                                if (entry != null)
                                    entry.Value = combinedEnv.Variables[entry.Key];
                            }
                            combinedEnv = env;
                        }
                    }

                    // The recorded resets put the output's first. When only one side resets, its
                    // array is reused as is, and when neither does the result is null. Example:
                    // output {1,2} and input {2} give [1,2,2], with the duplicate kept.
                    short[] allResetClocks;
                    if (transition.ResetClockIDs == null)
                        allResetClocks = t.ResetClockIDs;
                    else if (t.ResetClockIDs == null)
                        allResetClocks = transition.ResetClockIDs;
                    else
                    {
                        allResetClocks = new short[transition.ResetClockIDs.Length + t.ResetClockIDs.Length];
                        transition.ResetClockIDs.CopyTo(allResetClocks, 0);
                        t.ResetClockIDs.CopyTo(allResetClocks, transition.ResetClockIDs.Length);
                    }

                    // The pair's event is the shared id with no hidden name, and no clear set is
                    // carried.
                    TAConfigurationGZG nextState = new TAConfigurationGZG(Automata, states, en, null, combinedEnv, newDBM, allResetClocks, null);


                    if (AssertionBase.CalculateParticipatingProcess)
                    {

                        // Both process indices are recorded, output side first.
                        nextState.ParticipatingProcesses = new String[] { index.ToString(), i.ToString() };

                    }

                    if (nextState.Delay())
                    {
                        // The pair counts as committed if either participant's current state is
                        // committed.
                        if (this.CurrentStates[index].IsCommitted || s.IsCommitted)//according to the semantics. when commit need to exit.
                        {
                            commitedStep.Add(nextState);

                        }
                        else
                            toReturn.Add(nextState);
                    }
                }
            }
        }




        /// <summary>
        /// Works like MoveOneStepLocal, but a transition is considered only if none of its clock
        /// constraints compares a clock outside ClocksReset, and the clocks it pins to zero must
        /// already be in ClearClocks. Successors carry ClearClocks merged with the move's resets,
        /// and one extra successor may empty the clear set.
        /// </summary>
        public List<TAConfigurationGZG> MoveOneStepLocalGZG(HashSet<Int16> ClocksReset) // return the successors (after clock delay) of global state(all process) one step away.
        {
            List<TAConfigurationGZG> commitedStep = new List<TAConfigurationGZG>();
            List<TAConfigurationGZG> toReturn = new List<TAConfigurationGZG>();
            for (int i = 0; i < CurrentStates.Count; i++)//find the current local transition of one process.
            {
                List<Transition> outgoing = CurrentStates[i].OutgoingTransitions;
                foreach (Transition t in outgoing)
                {

                    //Note: for now, consider all clocks just resetted.
                    bool ContainsNotReseetClocks = false;//does the transition contains all clock constraint that will not be reseted in future.
                    // The flag becomes true at the first constraint whose clock is not in
                    // ClocksReset and whose operator is >, >=, <, <= or ==. For example, with
                    // ClocksReset {0}, a constraint on clock 1 using < marks the transition and it
                    // is skipped.
                    if (t.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint c in t.ClockGuardCondition)
                        {
                            if (!ClocksReset.Contains(c.ClockID) && (c.Operator == TimerOperationType.GreaterThan || c.Operator == TimerOperationType.GreaterThanOrEqualTo || c.Operator == TimerOperationType.LessThan || c.Operator == TimerOperationType.LessThanOrEqualTo || c.Operator == TimerOperationType.Equals))
                            {
                                ContainsNotReseetClocks = true;
                                break;
                            }
                        }
                    }

                    // Flagged transitions are left to MoveOneStepLocalToGetBadOutgoing, which
                    // keeps exactly the flagged internal moves.
                    if (!ContainsNotReseetClocks)
                    {

                        // The input check comes after the filter, so inputs are still dropped here
                        // and used only as partners in SyncOutputGZG.
                        if (t.Event is ChannelInputEvent) //as always input first.
                            continue;

                        if (t.GuardCondition != null)
                        {
                            ExpressionValue v = EvaluatorDenotational.Evaluate(t.GuardCondition, GlobalEnv);

                            if (!((BoolConstant)v).Value)
                            {
                                continue;
                            }
                        }





                        if (t.ClockGuardCondition != null)
                        {
                            // Collects the clocks the guard pins to zero through == 0 or <= 0; the
                            // transition is kept only when each of them is in ClearClocks.
                            // Example: a guard with clock 2 == 0 passes with ClearClocks [2] and
                            // is skipped with ClearClocks [1]. With no such constraint the set is
                            // empty and always passes, but IsSubsetOf still needs ClearClocks
                            // non-null.
                            HashSet<Int16> clocksForEqually0 = new HashSet<short>();
                            foreach (ClockConstraint c in t.ClockGuardCondition)
                            {
                                int constraintValue = c.IntValue;
                                if (constraintValue == 0 && (c.Operator == TimerOperationType.Equals || c.Operator == TimerOperationType.LessThanOrEqualTo))
                                    clocksForEqually0.Add(c.ClockID);
                            }

                            //check if all clocks which equal be 0 are clear by phase 1 
                            if (!clocksForEqually0.IsSubsetOf(ClearClocks))
                                continue;
                        }

                        // The clone is made only after both filters pass, so rejected transitions
                        // cost no DBM copy.
                        NewDBM newDBM = DBM.Clone(Automata.dbmInfo.dim);
                        if (t.ClockGuardCondition != null)//conjoin the clock guard
                        {
                            foreach (ClockConstraint c in t.ClockGuardCondition)
                            {

                                newDBM.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                            }

                        }


                        //Check if the clock guard condition is empty
                        if (t.Event is ChannelOutputEvent)//an output distinguish between global/local
                        {
                            Valuation newGlobleEnv = GlobalEnv;

                            if (t.ProgramBlock != null)
                            {
                                newGlobleEnv = GlobalEnv.GetVariableClone();
                                EvaluatorDenotational.Evaluate(t.ProgramBlock, newGlobleEnv);

                                /*
                                 * a new valuation where all the local variables are set back to initial values
                                 */
                                if (t.HasLocalVar)
                                {
                                    // Same local-variable trimming as in MoveOneStepLocal.
                                    Valuation env = GlobalEnv.GetVariableClone();
                                    for (int index = 0; index < env.Variables._entries.Length; index++)
                                    {
                                        StringDictionaryEntryWithKey<ExpressionValue> entry = env.Variables._entries[index];
                                        if (entry != null)
                                            entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                    newGlobleEnv = env;
                                }
                            }
                            // SyncOutputGZG applies the same ClocksReset filter and zero check to
                            // the input side; the output side has already passed them here.
                            SyncOutputGZG(t, i, GlobalEnv, newGlobleEnv, newDBM, commitedStep, toReturn, ClocksReset);
                        }
                        else
                        {
                            // For an internal move, an empty zone drops it; otherwise resets apply
                            // after the guard, as in MoveOneStepLocal.
                            if (newDBM.IsEmpty(Automata.dbmInfo.dim))
                                continue;
                            //take the action
                            if (t.ResetClockIDs != null)
                            {
                                foreach (Int16 rID in t.ResetClockIDs)
                                {
                                    newDBM.Reset(rID, Automata.dbmInfo.dim);
                                }
                            }


                            //both components do not have ClockGuard_conditions.
                            //findout the proper event

                            String Ch = t.Event.GetEventName(GlobalEnv);//actualy channel pair name: independent id.




                            // Event id and name are computed in GlobalEnv exactly as in
                            // MoveOneStepLocal.
                            String chID = t.Event.GetEventID(GlobalEnv);

                            //create a new state
                            List<State> states = new List<State>(CurrentStates);

                            states[i] = t.ToState;


                            Valuation newGlobleEnv = GlobalEnv;
                            if (t.ProgramBlock != null)
                            {
                                newGlobleEnv = GlobalEnv.GetVariableClone();
                                EvaluatorDenotational.Evaluate(t.ProgramBlock, newGlobleEnv);

                                /*
                                 * a new valuation where all the local variables are set back to initial values
                                 */
                                if (t.HasLocalVar)
                                {
                                    Valuation env = GlobalEnv.GetVariableClone();
                                    for (int index = 0; index < env.Variables._entries.Length; index++)
                                    {
                                        StringDictionaryEntryWithKey<ExpressionValue> entry = env.Variables._entries[index];
                                        if (entry != null)
                                            entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                    newGlobleEnv = env;
                                }
                            }

                            //add ClearClocks into resetClocks
                            List<Int16> resetClocks = new List<short>();
                            // The successor's clear set starts as this configuration's ClearClocks
                            // and gains each reset clock not already present, keeping order.
                            // Example: ClearClocks [2] with resets [1,2] gives [2,1]. ClearClocks
                            // must be non-null here.
                            resetClocks.AddRange(ClearClocks);

                            if (t.ResetClockIDs != null)
                            {
                                foreach (Int16 rID in t.ResetClockIDs)
                                {
                                    if (!resetClocks.Contains(rID))
                                        resetClocks.Add(rID);
                                }
                            }



                            // ResetClocks gets only the transition's own resets, while ClearClocks
                            // gets the merged list, so the two differ whenever the old clear set
                            // was non-empty.
                            TAConfigurationGZG temp = new TAConfigurationGZG(Automata, states, chID,
                                chID != Ch ? Ch : null, newGlobleEnv, newDBM, t.ResetClockIDs, resetClocks);



                            if (AssertionBase.CalculateParticipatingProcess)
                            {

                                temp.ParticipatingProcesses = new String[] { i.ToString() };

                            }

                            if (temp.Delay())
                            {
                                if (this.CurrentStates[i].IsCommitted)//according to the semantics. when commit need to exit.
                                {
                                    commitedStep.Add(temp);
                                }
                                else
                                    toReturn.Add(temp);
                            }
                        }
                    }
                }
            }



            //clear some bound clocks
            if (ClearClocks != null && ClearClocks.Count != 0)
            {
                // When a non-empty clear set exists, one extra successor keeps the states, event,
                // valuation and zone of this configuration but carries an empty clear set. It is
                // added without a Delay() or committed check.
                TAConfigurationGZG temp = new TAConfigurationGZG(Automata, CurrentStates, Event,
                    null, GlobalEnv, DBM, null, new List<short>());
                toReturn.Add(temp);
            }



            // Committed successors still win: if any exist, the clearing successor, which sits in
            // toReturn, is dropped along with the ordinary moves. IsDeadLock is not set by this
            // method.
            if (commitedStep.Count > 0)//commit*ed* event is the highest priority. should be in seperate place.
            {
                return commitedStep;
            }
            return toReturn;

        }

        /// <summary>
        /// Sync one output. 
        /// List<TAConfiguration> commitedStep, List<TAConfiguration> toReturn:  answer list in MoveOneStepLocal
        /// </summary>
        /// <param name="transition"></param>
        /// <param name="index"></param>
        /// <param name="currentGlobleEnv"></param>
        /// <param name="newGlobleEnv"></param>
        /// <param name="newDBM"></param>
        /// <param name="commitedStep"></param>
        /// <param name="toReturn"></param>
        public void SyncOutputGZG(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, NewDBM newDBM, List<TAConfigurationGZG> commitedStep, List<TAConfigurationGZG> toReturn, HashSet<Int16> ClocksReset)
        {

            // Partner search for MoveOneStepLocalGZG. Each input of another process must itself
            // pass the ClocksReset filter and the zero-clock check against ClearClocks, and each
            // pair's zone is cloned from DBM with both guards.
            for (int i = 0; i < CurrentStates.Count; i++)//find the current local transition of one process.
            {
                if (i == index)
                    continue;
                State s = CurrentStates[i];


                List<Transition> outgoing = s.OutgoingTransitions;
                foreach (Transition t in outgoing)
                {

                    // Same flag as in the caller, computed here on the input's guard only.
                    bool ContainsNotReseetClocks = false;//does the transition contains all clock constraint that will not be reseted in future.
                    if (t.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint c in t.ClockGuardCondition)
                        {
                            if (!ClocksReset.Contains(c.ClockID) && (c.Operator == TimerOperationType.GreaterThan || c.Operator == TimerOperationType.GreaterThanOrEqualTo || c.Operator == TimerOperationType.LessThan || c.Operator == TimerOperationType.LessThanOrEqualTo || c.Operator == TimerOperationType.Equals))
                            {
                                ContainsNotReseetClocks = true;
                                break;
                            }
                        }
                    }
                    if (!ContainsNotReseetClocks)
                    {

                        // Only inputs can partner the output; any other kind is skipped once past
                        // the filter.
                        if (!(t.Event is ChannelInputEvent))
                            continue;




                        // Matching uses event ids evaluated in currentGlobleEnv, the valuation
                        // before the output's block.
                        String en = t.Event.GetEventID(currentGlobleEnv);
                        if (transition.Event.GetEventID(currentGlobleEnv) != en)
                            continue;


                        if (t.GuardCondition != null)
                        {
                            ExpressionValue v = EvaluatorDenotational.Evaluate(t.GuardCondition, GlobalEnv);

                            if (!((BoolConstant)v).Value)
                            {
                                continue;
                            }
                        }


                        if (t.ClockGuardCondition != null)
                        {
                            // Only the input's guard is checked for zero-pinned clocks here; the
                            // caller checked the output's guard before this call.
                            HashSet<Int16> clocksForEqually0 = new HashSet<short>();
                            foreach (ClockConstraint c in t.ClockGuardCondition)
                            {
                                int constraintValue = c.IntValue;
                                if (constraintValue == 0 && (c.Operator == TimerOperationType.Equals || c.Operator == TimerOperationType.LessThanOrEqualTo))
                                    clocksForEqually0.Add(c.ClockID);
                            }

                            //check if all clocks which equal be 0 are clear by phase 1 
                            if (!clocksForEqually0.IsSubsetOf(ClearClocks))
                                continue;
                        }


                        // The guards are conjoined input first, then output, and emptiness is
                        // tested before any reset.
                        NewDBM newDBM2 = DBM.Clone(Automata.dbmInfo.dim);
                        if (t.ClockGuardCondition != null)//conjoin the clock guard
                        {
                            foreach (ClockConstraint c in t.ClockGuardCondition)
                            {

                                newDBM2.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                            }

                        }

                        if (transition.ClockGuardCondition != null)//conjoin the clock guard
                        {
                            foreach (ClockConstraint c in transition.ClockGuardCondition)
                            {
                                newDBM2.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                            }

                        }
                        // An empty joint zone means the two guards cannot hold together.
                        if (newDBM2.IsEmpty(Automata.dbmInfo.dim))
                            continue;

                        //both components do not have ClockGuard_conditions.
                        //findout the proper event



                        if (t.ResetClockIDs != null)
                        {
                            foreach (Int16 rID in t.ResetClockIDs)
                            {
                                newDBM2.Reset(rID, Automata.dbmInfo.dim);
                            }
                        }



                        // The output's resets follow the input's in the zone.
                        if (transition.ResetClockIDs != null)
                        {
                            foreach (Int16 rID in transition.ResetClockIDs)
                            {
                                newDBM2.Reset(rID, Automata.dbmInfo.dim);
                            }
                        }


                        //create a new state
                        List<State> states = new List<State>(CurrentStates);
                        states[index] = transition.ToState;
                        states[i] = t.ToState;

                        // The input's block runs after the output's, on a clone of the output's
                        // result.
                        Valuation combinedEnv = newGlobleEnv;
                        if (t.ProgramBlock != null)
                        {
                            combinedEnv = newGlobleEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(t.ProgramBlock, combinedEnv);

                            /*
                             * a new valuation where all the local variables are set back to initial values
                             */
                            if (t.HasLocalVar)
                            {
                                Valuation env = newGlobleEnv.GetVariableClone();
                                for (int j = 0; j < env.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = env.Variables._entries[j];
                                    if (entry != null)
                                        entry.Value = combinedEnv.Variables[entry.Key];
                                }
                                combinedEnv = env;
                            }
                        }


                        //add ClearClocks into resetClocks
                        List<Int16> resetClocks = new List<short>();
                        // This clear set takes ClearClocks plus the resets of both sides.
                        resetClocks.AddRange(ClearClocks);

                        if (t.ResetClockIDs != null)
                        {
                            foreach (Int16 rID in t.ResetClockIDs)
                            {
                                if (!resetClocks.Contains(rID))
                                    resetClocks.Add(rID);
                            }
                        }

                        // The output's resets are merged after the input's. Example: ClearClocks
                        // [3], input resets [1] and output resets [1,2] give [3,1,2].
                        if (transition.ResetClockIDs != null)
                        {
                            foreach (Int16 rID in transition.ResetClockIDs)
                            {
                                if (!resetClocks.Contains(rID))
                                    resetClocks.Add(rID);
                            }
                        }


                        // Unlike the clear set, the recorded resets are a plain concatenation with
                        // the output's first; duplicates are kept, and the result is null when
                        // neither side resets.
                        short[] allResetClocks;
                        if (transition.ResetClockIDs == null)
                            allResetClocks = t.ResetClockIDs;
                        else if (t.ResetClockIDs == null)
                            allResetClocks = transition.ResetClockIDs;
                        else
                        {
                            allResetClocks = new short[transition.ResetClockIDs.Length + t.ResetClockIDs.Length];
                            transition.ResetClockIDs.CopyTo(allResetClocks, 0);
                            t.ResetClockIDs.CopyTo(allResetClocks, transition.ResetClockIDs.Length);
                        }

                        // The pair carries both the concatenated resets and the merged clear set.
                        TAConfigurationGZG nextState = new TAConfigurationGZG(Automata, states, en, null, combinedEnv, newDBM2, allResetClocks, resetClocks);


                        if (AssertionBase.CalculateParticipatingProcess)
                        {

                            nextState.ParticipatingProcesses = new String[] { index.ToString(), i.ToString() };

                        }

                        if (nextState.Delay())
                        {
                            // The pair counts as committed if either participant's current state
                            // is committed.
                            if (this.CurrentStates[index].IsCommitted || s.IsCommitted)//according to the semantics. when commit need to exit.
                            {
                                commitedStep.Add(nextState);
                            }
                            else
                                toReturn.Add(nextState);

                        }
                    }
                }
            }
        }




        /// <summary>
        /// The counterpart of MoveOneStepLocalGZG with respect to ClocksReset. It keeps internal
        /// moves whose clock guard compares a clock outside ClocksReset, and pairs in which at
        /// least one side does. It applies no zero-clock check, and its successors carry
        /// ClearClocks null.
        /// </summary>
        public List<TAConfigurationGZG> MoveOneStepLocalToGetBadOutgoing(HashSet<Int16> ClocksReset) // return the successors (after clock delay) of global state(all process) one step away.
        {
            List<TAConfigurationGZG> commitedStep = new List<TAConfigurationGZG>();
            List<TAConfigurationGZG> toReturn = new List<TAConfigurationGZG>();
            for (int i = 0; i < CurrentStates.Count; i++)//find the current local transition of one process.
            {
                List<Transition> outgoing = CurrentStates[i].OutgoingTransitions;
                foreach (Transition t in outgoing)
                {

                    //Note: for now, consider all clocks just resetted.
                    bool ContainsNotReseetClocks = false;//does the transition contains all clock constraint that will not be reseted in future.
                    if (t.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint c in t.ClockGuardCondition)
                        {
                            if (!ClocksReset.Contains(c.ClockID) && (c.Operator == TimerOperationType.GreaterThan || c.Operator == TimerOperationType.GreaterThanOrEqualTo || c.Operator == TimerOperationType.LessThan || c.Operator == TimerOperationType.LessThanOrEqualTo || c.Operator == TimerOperationType.Equals))
                            {
                                ContainsNotReseetClocks = true;
                                break;
                            }
                        }
                    }

                    // Every output passes this gate so that it can still pair with a flagged
                    // input; whether the output itself was flagged is passed on as isBad.
                    if (ContainsNotReseetClocks || t.Event is ChannelOutputEvent)
                    {

                        // Inputs are dropped, so any internal move that reaches the else branch
                        // below is always a flagged one.
                        if (t.Event is ChannelInputEvent) //as always input first.
                            continue;

                        // The data guard is read on GlobalEnv as in the other passes.
                        if (t.GuardCondition != null)
                        {
                            ExpressionValue v = EvaluatorDenotational.Evaluate(t.GuardCondition, GlobalEnv);

                            if (!((BoolConstant)v).Value)
                            {
                                continue;
                            }
                        }

                        if (t.ResetClockIDs != null)
                        {
                        }





                        // A fresh clone per transition, narrowed by its clock guard.
                        NewDBM newDBM = DBM.Clone(Automata.dbmInfo.dim);
                        if (t.ClockGuardCondition != null)//conjoin the clock guard
                        {
                            foreach (ClockConstraint c in t.ClockGuardCondition)
                            {

                                newDBM.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                            }

                        }


                        //Check if the clock guard condition is empty
                        if (t.Event is ChannelOutputEvent)//an output distinguish between global/local
                        {
                            Valuation newGlobleEnv = GlobalEnv;

                            if (t.ProgramBlock != null)
                            {
                                newGlobleEnv = GlobalEnv.GetVariableClone();
                                EvaluatorDenotational.Evaluate(t.ProgramBlock, newGlobleEnv);

                                /*
                                 * a new valuation where all the local variables are set back to initial values
                                 */
                                if (t.HasLocalVar)
                                {
                                    Valuation env = GlobalEnv.GetVariableClone();
                                    for (int index = 0; index < env.Variables._entries.Length; index++)
                                    {
                                        StringDictionaryEntryWithKey<ExpressionValue> entry = env.Variables._entries[index];
                                        if (entry != null)
                                            entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                    newGlobleEnv = env;
                                }
                            }

                            // The flag is passed as isBad: a flagged output pairs with every
                            // matching input, while an unflagged one pairs only with flagged
                            // inputs.
                            SyncOutputBad(t, i, GlobalEnv, newGlobleEnv, newDBM, commitedStep, toReturn, ContainsNotReseetClocks, ClocksReset);
                        }
                        else
                        {
                            // From here the internal branch matches MoveOneStepLocal.
                            if (newDBM.IsEmpty(Automata.dbmInfo.dim))
                                continue;
                            //take the action
                            if (t.ResetClockIDs != null)
                            {
                                foreach (Int16 rID in t.ResetClockIDs)
                                {
                                    newDBM.Reset(rID, Automata.dbmInfo.dim);
                                }
                            }


                            //both components do not have ClockGuard_conditions.
                            //findout the proper event

                            String Ch = t.Event.GetEventName(GlobalEnv);//actualy channel pair name: independent id.




                            String chID = t.Event.GetEventID(GlobalEnv);

                            //create a new state
                            List<State> states = new List<State>(CurrentStates);

                            // Only process i moves.
                            states[i] = t.ToState;


                            Valuation newGlobleEnv = GlobalEnv;
                            if (t.ProgramBlock != null)
                            {
                                newGlobleEnv = GlobalEnv.GetVariableClone();
                                EvaluatorDenotational.Evaluate(t.ProgramBlock, newGlobleEnv);

                                /*
                                 * a new valuation where all the local variables are set back to initial values
                                 */
                                if (t.HasLocalVar)
                                {
                                    Valuation env = GlobalEnv.GetVariableClone();
                                    for (int index = 0; index < env.Variables._entries.Length; index++)
                                    {
                                        StringDictionaryEntryWithKey<ExpressionValue> entry = env.Variables._entries[index];
                                        if (entry != null)
                                            entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                    newGlobleEnv = env;
                                }
                            }


                            // No clear set is carried, unlike the successors of
                            // MoveOneStepLocalGZG.
                            TAConfigurationGZG temp = new TAConfigurationGZG(Automata, states, chID,
                                chID != Ch ? Ch : null, newGlobleEnv, newDBM, t.ResetClockIDs, null);

                            if (AssertionBase.CalculateParticipatingProcess)
                            {

                                temp.ParticipatingProcesses = new String[] { i.ToString() };

                            }

                            // A successor for which Delay() returns false is discarded.
                            if (temp.Delay())
                            {
                                if (this.CurrentStates[i].IsCommitted)//according to the semantics. when commit need to exit.
                                {
                                    commitedStep.Add(temp);
                                }
                                else
                                    toReturn.Add(temp);
                            }
                        }
                    }
                }
            }


            // Committed successors take precedence; IsDeadLock is not set here.
            if (commitedStep.Count > 0)
            {
                return commitedStep;
            }
            return toReturn;
        }

        /// <summary>
        /// Sync one output.
        /// List<TAConfiguration> commitedStep, List<TAConfiguration> toReturn:  answer list in MoveOneStepLocal.
        /// isBad == true: means the  transition does not have any reset clocks regarding target clocks, ClocksToPunish is not null.
        /// ClocksReset,  is a set of totally reseted clocks. 
        /// </summary>
        /// <param name="transition"></param>
        /// <param name="index"></param>
        /// <param name="currentGlobleEnv"></param>
        /// <param name="newGlobleEnv"></param>
        /// <param name="newDBM"></param>
        /// <param name="commitedStep"></param>
        /// <param name="toReturn"></param>
        public void SyncOutputBad(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, NewDBM newDBM, List<TAConfigurationGZG> commitedStep, List<TAConfigurationGZG> toReturn, bool isBad, HashSet<Int16> ClocksReset)
        {

            // Partner search for MoveOneStepLocalToGetBadOutgoing. With isBad true, any matching
            // enabled input is accepted; with isBad false, the input must itself compare a clock
            // outside ClocksReset. Example: ClocksReset {0}, an unflagged output and an input
            // guard on clock 1 using <= give a pair, because clock 1 is outside the set.
            for (int i = 0; i < CurrentStates.Count; i++)//find the current local transition of one process.
            {
                if (i == index)
                    continue;
                State s = CurrentStates[i];


                List<Transition> outgoing = s.OutgoingTransitions;
                foreach (Transition t in outgoing)
                {

                    bool ContainsNotReseetClocks = false;//does the transition contains all clock constraint that will not be reseted in future.
                    if (t.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint c in t.ClockGuardCondition)
                        {
                            if (!ClocksReset.Contains(c.ClockID) && (c.Operator == TimerOperationType.GreaterThan || c.Operator == TimerOperationType.GreaterThanOrEqualTo || c.Operator == TimerOperationType.LessThan || c.Operator == TimerOperationType.LessThanOrEqualTo || c.Operator == TimerOperationType.Equals))
                            {
                                ContainsNotReseetClocks = true;
                                break;
                            }
                        }
                    }
                    // This gate accepts exactly the pairs that the gate in SyncOutputGZG rejects,
                    // so with respect to ClocksReset a pair is built by one pass or the other,
                    // never both.
                    if (ContainsNotReseetClocks || isBad)
                    {

                        // Only inputs can partner the output.
                        if (!(t.Event is ChannelInputEvent))
                            continue;




                        String en = t.Event.GetEventID(currentGlobleEnv);
                        if (transition.Event.GetEventID(currentGlobleEnv) != en)
                            continue;


                        if (t.GuardCondition != null)
                        {
                            // The input's guard reads GlobalEnv, as in SyncOutput.
                            ExpressionValue v = EvaluatorDenotational.Evaluate(t.GuardCondition, GlobalEnv);

                            if (!((BoolConstant)v).Value)
                            {
                                continue;
                            }
                        }



                        // The zone is rebuilt from DBM with the input's guard and then the
                        // output's; this pass makes no zero-clock check.
                        NewDBM newDBM2 = DBM.Clone(Automata.dbmInfo.dim);
                        if (t.ClockGuardCondition != null)//conjoin the clock guard
                        {
                            foreach (ClockConstraint c in t.ClockGuardCondition)
                            {

                                newDBM2.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                            }

                        }

                        if (transition.ClockGuardCondition != null)//conjoin the clock guard
                        {
                            foreach (ClockConstraint c in transition.ClockGuardCondition)
                            {
                                newDBM2.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                            }

                        }
                        // An empty joint zone drops the pair before any reset.
                        if (newDBM2.IsEmpty(Automata.dbmInfo.dim))
                            continue;

                        //both components do not have ClockGuard_conditions.
                        //findout the proper event



                        if (t.ResetClockIDs != null)
                        {
                            foreach (Int16 rID in t.ResetClockIDs)
                            {
                                newDBM2.Reset(rID, Automata.dbmInfo.dim);
                            }
                        }



                        // The output's resets apply after the input's.
                        if (transition.ResetClockIDs != null)
                        {
                            foreach (Int16 rID in transition.ResetClockIDs)
                            {
                                newDBM2.Reset(rID, Automata.dbmInfo.dim);
                            }
                        }


                        //create a new state
                        List<State> states = new List<State>(CurrentStates);
                        states[index] = transition.ToState;
                        states[i] = t.ToState;

                        Valuation combinedEnv = newGlobleEnv;
                        if (t.ProgramBlock != null)
                        {
                            combinedEnv = newGlobleEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(t.ProgramBlock, combinedEnv);

                            /*
                             * a new valuation where all the local variables are set back to initial values
                             */
                            if (t.HasLocalVar)
                            {
                                Valuation env = newGlobleEnv.GetVariableClone();
                                for (int j = 0; j < env.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = env.Variables._entries[j];
                                    if (entry != null)
                                        entry.Value = combinedEnv.Variables[entry.Key];
                                }
                                combinedEnv = env;
                            }
                        }



                        // The recorded resets are the same plain concatenation as in SyncOutput,
                        // with the output's first.
                        short[] allResetClocks;
                        if (transition.ResetClockIDs == null)
                            allResetClocks = t.ResetClockIDs;
                        else if (t.ResetClockIDs == null)
                            allResetClocks = transition.ResetClockIDs;
                        else
                        {
                            allResetClocks = new short[transition.ResetClockIDs.Length + t.ResetClockIDs.Length];
                            transition.ResetClockIDs.CopyTo(allResetClocks, 0);
                            t.ResetClockIDs.CopyTo(allResetClocks, transition.ResetClockIDs.Length);
                        }

                        // The successor carries the concatenated resets and ClearClocks null.
                        TAConfigurationGZG nextState = new TAConfigurationGZG(Automata, states, en, null, combinedEnv, newDBM2, allResetClocks, null);

                        if (AssertionBase.CalculateParticipatingProcess)
                        {

                            nextState.ParticipatingProcesses = new String[] { index.ToString(), i.ToString() };

                        }

                        if (nextState.Delay())
                        {
                            // The pair counts as committed if either participant's current state
                            // is committed.
                            if (this.CurrentStates[index].IsCommitted || s.IsCommitted)//according to the semantics. when commit need to exit.
                            {
                                commitedStep.Add(nextState);

                            }
                            else
                                toReturn.Add(nextState);

                        }
                    }
                }
            }
        }
    }
}
