/*
 * Holds one global state of a network of timed automata and computes its successor states. A state
 * is one location per component, a variable valuation and a clock zone kept as a DBM. Each move
 * walks every component's outgoing transitions. Input-channel transitions are not started on their
 * own: an output transition is paired with a matching input in another component. Any other
 * transition moves its component alone. Each candidate clones the zone, adds the clock guards,
 * checks that the zone is not empty, applies resets, builds a new configuration and keeps it only
 * if Delay leaves a non-empty zone. MakeOneMove is the plain walk, with successors from committed
 * locations taking priority. PorMakeOneMove groups successors for a stubborn-set reduction,
 * AGARMakeOneMove filters by channel lists and records merged performed transitions, and
 * MoveOneStepUntimed ignores clocks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.TA.Assertions;

namespace PAT.TA.LTS
{

    /// <summary>
    /// A ConfigurationBase whose Event and DisplayName describe the step that produced it.
    /// Successors are always new instances built from copies of CurrentStates and, when a program
    /// block runs, from a clone of GlobalEnv, so the source configuration's list and valuation are
    /// left as they were.
    /// </summary>
    public class TAConfiguration : ConfigurationBase
    {

        /// <summary>
        /// The network being explored. Every DBM call passes Automata.dbmInfo.dim as the matrix
        /// size, and ToString uses ClockMapping to name the clocks.
        /// </summary>
        public TimedAutomata Automata;
        /// <summary>
        /// One location per component: entry i is the current location of
        /// Automata.ListOfAutomata[i]. Successors copy this list and change only the entries of the
        /// components that moved.
        /// </summary>
        public List<State> CurrentStates;
        /// <summary>
        /// The clock zone reached in this configuration. Delay narrows it in place. It is null for
        /// successors built by MoveOneStepUntimed and SyncOutputUntimed, which do not track clocks.
        /// </summary>
        public NewDBM DBM;
        /// <summary>
        /// A description of the step that led here. It is filled in by the AGAR and untimed paths
        /// and left null by MakeOneMove and the partial-order paths.
        /// </summary>
        public Transition performedTransition;

        /// <summary>
        /// Index of the component that moved, or -1 when not recorded. The AGAR paths set it: for a
        /// single move it is the moving component, and for a synchronisation it is the output side.
        /// </summary>
        public int movedComponentIndex = -1;
        /// <summary>
        /// Index of the input-side component of an AGAR synchronisation. It stays -1 for single
        /// moves and on every other path.
        /// </summary>
        public int movedComponentIndex2 = -1;


        /// <summary>
        /// Builds the starting configuration by putting each component at its initial location, in
        /// the order of ListOfAutomata. The zone passed in is used as given, so the caller decides
        /// whether to apply Delay to it before exploring.
        /// </summary>
        public TAConfiguration(TimedAutomata interleave, string e, string hiddenEvent, Valuation globalEnv, NewDBM dbm)
        {
            //jump to the initial state
            CurrentStates = new List<State>(interleave.ListOfAutomata.Count);
            for (int i = 0; i < interleave.ListOfAutomata.Count; i++)
            {
                CurrentStates.Add(interleave.ListOfAutomata[i].InitialState);
            }

            Automata = interleave;
            Event = e;
            DisplayName = hiddenEvent;
            GlobalEnv = globalEnv;
            DBM = dbm;
        }

        /// <summary>
        /// Stores currentStates by reference, not as a copy. Every caller in this class hands in a
        /// freshly copied list, so configurations never share a location list. Callers elsewhere
        /// must do the same, or a change to one configuration's list would show up in another.
        /// </summary>
        public TAConfiguration(TimedAutomata interleave, List<State> currentStates, string e, string hiddenEvent, Valuation globalEnv, NewDBM dbm)
        {
            Automata = interleave;
            CurrentStates = currentStates;
            Event = e;
            DisplayName = hiddenEvent;
            GlobalEnv = globalEnv;
            DBM = dbm;
        }


        /// <summary>
        /// Lets time pass from the current zone and then applies the location invariants, changing
        /// DBM in place. It returns whether any clock valuation survives. Callers build the
        /// successor first and discard it when this returns false.
        /// </summary>
        public bool Delay()
        {
            bool hasCommitted = false;
            for (int i = 0; i < CurrentStates.Count; i++)
            {
                // A single committed or urgent location anywhere in the network is enough to
                // forbid time from passing.
                if (CurrentStates[i].IsCommitted || CurrentStates[i].IsUrgent)
                {
                    hasCommitted = true;
                    break;
                }
            }

            if (!hasCommitted)
            {
                // Up removes the upper bounds of the clocks so that all of them may advance
                // together. For example, the zone x==0 becomes x>=0.
                DBM.Up(Automata.dbmInfo.dim);

                for (int i = 0; i < CurrentStates.Count; i++)
                {
                    if (CurrentStates[i].Invariants != null)
                    {
                        foreach (ClockConstraint constraint in CurrentStates[i].Invariants)
                        {
                            // Every component's invariants are intersected after Up, so the zone
                            // holds all points reachable by waiting while all invariants still
                            // hold. Continuing the example, adding the invariant x<=5 to x>=0
                            // gives 0<=x<=5.
                            DBM.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue, Automata.dbmInfo.dim);
                        }
                    }
                }

                // This returns false when the invariants remove the whole zone. For example, a
                // zone of x>=7 on entry meets an invariant of x<=5 and nothing is left.
                return !DBM.IsEmpty(Automata.dbmInfo.dim);
            }

            // When time may not pass, the zone is left as it is and the configuration is always
            // accepted.
            return true;
        }


        public override string ToString()
        {
            //This function is required, when seeding, you have to display a configuartion
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("The process is:");
            for (int i = 0; i < CurrentStates.Count; i++)
            {
                // Prints one line per component in the form automaton name, "@", location name.
                sb.AppendLine(Automata.ListOfAutomata[i].Name + "@" + CurrentStates[i].Name);
            }

            if (!GlobalEnv.IsEmpty())
            {
                sb.AppendLine();
                sb.AppendLine("The environment is:");
                sb.AppendLine(GlobalEnv.ToString());
            }

            // The clock zone is printed only when HasOneClock is false, with clock names taken
            // from ClockMapping.
            if (!DBM.HasOneClock(Automata.dbmInfo.dim))
            {
                sb.AppendLine();
                sb.AppendLine("The clock zone is:");
                sb.AppendLine(DBM.ToString(Automata.ClockMapping, Automata.dbmInfo.dim));
            }

            return sb.ToString();
        }


        /// <summary>
        /// Lazily built identifiers. Once computed they are never recomputed, so any later change
        /// to CurrentStates, GlobalEnv or DBM is not reflected. Delay, which narrows DBM, must
        /// therefore run before the first GetID call.
        /// </summary>
        string ConfigID = null;
        string ConfigIDWithoutDBM = null;

        public override string GetID()
        {
            if (ConfigID == null)
            {
                // The full ID is the location-and-valuation ID followed by the zone's own ID, so
                // two configurations share an ID only when all three parts agree.
                ConfigID = GetIDNoDBM() + DBM.GetID(Automata.dbmInfo.dim);
            }

            return ConfigID;
        }

        /// <summary>
        /// Joins the location IDs with "$" and then lets the valuation fold in its variables. For
        /// locations "a", "b" and "c" with an empty valuation the result is "a$b$c".
        /// CurrentStates[0] is read first, so the list must not be empty.
        /// </summary>
        public string GetIDNoDBM()
        {
            if (ConfigIDWithoutDBM == null)
            {
                ConfigIDWithoutDBM = CurrentStates[0].ID;
                for (int i = 1; i < CurrentStates.Count; i++)
                {
                    ConfigIDWithoutDBM += "$" + CurrentStates[i].ID;
                }

                if (!GlobalEnv.IsEmpty())
                {
                    // The valuation's GetID receives the location string as a prefix and returns
                    // the combined ID.
                    ConfigIDWithoutDBM = GlobalEnv.GetID(ConfigIDWithoutDBM);
                }
            }

            return ConfigIDWithoutDBM;
        }

        public string[] GetCurrentStates()
        {
            string[] states = new string[CurrentStates.Count];
            for (int i = 0; i < CurrentStates.Count; i++)
            {
                // Entry i is the ID of component i's location, in the same order as CurrentStates.
                states[i] = CurrentStates[i].ID;
            }

            return states;
        }

        /// <summary>
        /// Unlike GetIDNoDBM, this puts "$" after every ID, including the last one, and leaves out
        /// the valuation. For locations "a", "b" and "c" it returns "a$b$c$".
        /// </summary>
        public string GetLocName()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.CurrentStates.Count; i++)
            {
                sb.Append(CurrentStates[i].ID);
                sb.Append("$");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Computes successors while ignoring clocks entirely. Clock guards, resets, invariants and
        /// Delay are not consulted, and every successor carries a null DBM. All successors land in
        /// one list, with no priority given to committed locations.
        /// </summary>
        private List<TAConfiguration> MoveOneStepUntimed()
        {
            List<TAConfiguration> commitedStep = new List<TAConfiguration>();

            for (int i = 0; i < CurrentStates.Count; i++)
            {
                List<Transition> states = CurrentStates[i].OutgoingTransitions;

                foreach (Transition transition in states)
                {
                    //We initiate sync from output side
                    if (transition.Event is ChannelInputEvent)
                    {
                        continue;
                    }

                    if (transition.GuardCondition != null)
                    {
                        // The guard must evaluate to a BoolConstant; any other ExpressionValue
                        // makes the cast throw.
                        ExpressionValue guardResult = EvaluatorDenotational.Evaluate(transition.GuardCondition, GlobalEnv);
                        if (((BoolConstant)guardResult).Value == false)
                        {
                            continue;
                        }
                    }

                    if (transition.Event is ChannelOutputEvent)
                    {
                        // Without a program block the successor shares the current valuation
                        // object. This is fine because nothing below writes to it.
                        Valuation newGlobleEnv = GlobalEnv;

                        if (transition.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(transition.ProgramBlock, newGlobleEnv);

                            // With local variables, a fresh clone of the original valuation
                            // receives the evaluated value of each key it already had. Keys that
                            // exist only in the evaluated copy, such as locals the block declared,
                            // are therefore dropped from the result.
                            if (transition.HasLocalVar)
                            {
                                Valuation renewedEnv = GlobalEnv.GetVariableClone();
                                for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }
                                newGlobleEnv = renewedEnv;
                            }
                        }
                        // Both valuations are passed on: the current one is used to match event
                        // IDs and evaluate the input guard, and the post-output one is the base on
                        // which the input's program block runs.
                        SyncOutputUntimed(transition, i, GlobalEnv, newGlobleEnv, commitedStep);
                    }
                    else
                    {
                        String EventName = transition.Event.GetEventName(GlobalEnv);
                        String EventID = transition.Event.GetEventID(GlobalEnv);


                        // The copy keeps the source configuration's list unchanged; only slot i is
                        // replaced.
                        List<State> newStates = new List<State>(CurrentStates);
                        newStates[i] = transition.ToState;

                        Valuation newGlobleEnv = GlobalEnv;
                        if (transition.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(transition.ProgramBlock, newGlobleEnv);

                            if (transition.HasLocalVar)
                            {
                                Valuation renewedEnv = GlobalEnv.GetVariableClone();
                                for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }
                                newGlobleEnv = renewedEnv;
                            }
                        }

                        // DisplayName is set only when the evaluated event name differs from the
                        // event ID; otherwise it is null. The zone is null because this path does
                        // not track clocks.
                        TAConfiguration newConfig = new TAConfiguration(Automata, newStates, EventID, EventID != EventName ? EventName : null, newGlobleEnv, null);
                        // The recorded transition rebuilds the taken transition from its own
                        // parts. It carries the ResetClocks expressions but is not given
                        // ResetClockIDs.
                        newConfig.performedTransition = new Transition(transition.Event, transition.Selects, transition.ClockGuardCondition, transition.GuardCondition, transition.ProgramBlock, transition.HasLocalVar, transition.FromState, transition.ToState, transition.ResetClocks);

                        if (AssertionBase.CalculateParticipatingProcess)
                        {
                            // Participating processes are recorded as component indices in string
                            // form, for example "2" for the third component.
                            newConfig.ParticipatingProcesses = new string[1] { i.ToString() };
                        }

                        commitedStep.Add(newConfig);
                    }
                }
            }

            return commitedStep;

        }

        //For Path Exploration
        public Dictionary<string, List<TAConfiguration>> PorMakeOneMove(StubbonSupport SS, out HashSet<string> Stub, out HashSet<string> Keys)
        {
            // Builds the successors for partial-order reduction, grouped by the unevaluated event
            // ID, and records why events are disabled for the stubborn-set computation. Successors
            // that fail a data guard, a clock guard or Delay are dropped, but their reason is kept
            // in KeysSum.
            List<TAConfiguration> commitedStep = new List<TAConfiguration>();
            Dictionary<string, List<TAConfiguration>> NestedSteps = new Dictionary<string, List<TAConfiguration>>();

            // KeysHasState holds event IDs with at least one successor. KeysNoState holds event
            // IDs with none so far. KeysSum holds tagged reasons for disabling: an automaton name
            // followed by the event, or "vconstraint" or "tconstraint" followed by the event.
            HashSet<string> KeysHasState = new HashSet<string>();
            HashSet<string> KeysNoState = new HashSet<string>();
            HashSet<string> KeysSum = new HashSet<string>();

            for (int i = 0; i < CurrentStates.Count; i++)
            {

                //Check which events are disabled by not having an out-going transition, useful
                //for external choice of CSP, but not for internal choice of CSP.
                foreach (string e in SS.Alphabet[i])
                {
                    string EventID = e;

                    // An event in component i's alphabet with no outgoing transition from the
                    // current location is recorded as disabled. For an automaton named P1 and
                    // event a, the entry "P1a" is added to KeysSum and "a" to KeysNoState.
                    if (!CurrentStates[i].HasOutTranWithEvent(EventID))
                    {
                        KeysSum.Add(SS.Proc.ListOfAutomata[i].Name + EventID);
                        KeysNoState.Add(EventID);
                    }
                }


                List<Transition> states = CurrentStates[i].OutgoingTransitions;

                foreach (Transition transition in states)
                {
                    // This is Event.GetID(), not the valuation-dependent GetEventID, and it serves
                    // as the grouping key in NestedSteps and in the key sets.
                    string eventID = transition.Event.GetID();
                    //We initiate sync from output side
                    if (transition.Event is ChannelInputEvent)
                    {
                        continue;
                    }

                    if (transition.GuardCondition != null)
                    {
                        ExpressionValue guardResult = EvaluatorDenotational.Evaluate(transition.GuardCondition, GlobalEnv);
                        if (((BoolConstant)guardResult).Value == false)
                        {
                            // A disabling reason is recorded only while the event has no successor
                            // yet. If a successor for the same event turns up later, the event
                            // leaves KeysNoState, but its KeysSum entry remains, so the result
                            // depends on the order of the transitions.
                            if (!KeysHasState.Contains(eventID))
                            {
                                KeysSum.Add("vconstraint" + eventID);
                                KeysNoState.Add(eventID);
                            }

                            continue;
                        }
                    }

                    // This zone serves only the standalone branch. A synchronisation builds its
                    // own zone from DBM so that both sides' guards can be added.
                    NewDBM newDBM = DBM.Clone(Automata.dbmInfo.dim);
                    if (transition.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                        {
                            ClockConstraint c = constraint;
                            newDBM.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                        }
                    }

                    if (transition.Event is ChannelOutputEvent)
                    {

                        Valuation newGlobleEnv = GlobalEnv;

                        if (transition.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(transition.ProgramBlock, newGlobleEnv);

                            if (transition.HasLocalVar)
                            {
                                Valuation renewedEnv = GlobalEnv.GetVariableClone();
                                for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }

                                newGlobleEnv = renewedEnv;
                            }
                        }

                        // Every other component is searched for an input transition on the same
                        // evaluated event. Each match yields its own successor, so one output
                        // paired with three matching inputs gives three configurations.
                        for (int j = 0; j < CurrentStates.Count; j++)
                        {
                            if (j != i)
                            {
                                State currentState = CurrentStates[j];
                                List<Transition> otherTrans = currentState.OutgoingTransitions;

                                foreach (Transition otherTransition in otherTrans)
                                {
                                    if (otherTransition.Event is ChannelInputEvent)
                                    {
                                        
                                        String otherEventID = otherTransition.Event.GetEventID(newGlobleEnv);
                                        // Event IDs are compared here in the valuation after the
                                        // output's program has run, whereas PorSyncOutput compares
                                        // them in the valuation before it ran.
                                        if (transition.Event.GetEventID(newGlobleEnv) == otherEventID)
                                        {
                                            if (otherTransition.GuardCondition != null)
                                            {
                                                // The input's guard is evaluated in the valuation
                                                // before the output's program block ran. A false
                                                // result is recorded under the output's event ID.
                                                ExpressionValue guardResult = EvaluatorDenotational.Evaluate(otherTransition.GuardCondition, GlobalEnv);
                                                if (((BoolConstant)guardResult).Value == false)
                                                {
                                                    if (!KeysHasState.Contains(eventID))
                                                    {
                                                        KeysSum.Add("vconstraint" + eventID);
                                                        KeysNoState.Add(eventID);
                                                    }

                                                    continue;
                                                }
                                            }

                                            // The synchronised zone is the current zone
                                            // intersected with the input's clock guard and then
                                            // with the output's clock guard.
                                            NewDBM newDBM2 = DBM.Clone(Automata.dbmInfo.dim);
                                            if (otherTransition.ClockGuardCondition != null)
                                            {
                                                foreach (ClockConstraint constraint in otherTransition.ClockGuardCondition)
                                                {
                                                    ClockConstraint c = constraint;
                                                    newDBM2.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                                                }
                                            }

                                            if (transition.ClockGuardCondition != null)
                                            {
                                                foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                                                {
                                                    ClockConstraint c = constraint;
                                                    newDBM2.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                                                }
                                            }

                                            // An empty zone means the two clock guards cannot hold
                                            // together at any point of the current zone, so the
                                            // event is tagged "tconstraint".
                                            if (newDBM2.IsEmpty(Automata.dbmInfo.dim))
                                            {
                                                if (!KeysHasState.Contains(eventID))
                                                {
                                                    KeysNoState.Add(eventID);
                                                    KeysSum.Add("tconstraint" + eventID);
                                                }

                                                continue;
                                            }
                                            

                                            if (otherTransition.ResetClockIDs != null)
                                            {
                                                foreach (short resetID in otherTransition.ResetClockIDs)
                                                {
                                                    // The cast to byte keeps only the low eight bits of
                                                    // the ID. An ID in the range 0 to 255, such as 3,
                                                    // passes through unchanged.
                                                    byte clockID = (byte)resetID;
                                                    newDBM2.Reset((short)clockID, Automata.dbmInfo.dim);
                                                }
                                            }

                                            // Resets are applied only after the emptiness check,
                                            // so the guards are tested against clock values before
                                            // the jump. The input's resets are applied first, then
                                            // the output's.
                                            if (transition.ResetClockIDs != null)
                                            {
                                                foreach (short resetID in transition.ResetClockIDs)
                                                {
                                                    newDBM2.Reset(resetID, Automata.dbmInfo.dim);
                                                }
                                            }

                                            List<State> newStates2 = new List<State>(CurrentStates);
                                            newStates2[i] = transition.ToState;
                                            newStates2[j] = otherTransition.ToState;

                                            // The input's program block runs on top of the
                                            // valuation the output produced, so it sees values the
                                            // output assigned.
                                            Valuation newGlobleEnv2 = newGlobleEnv;
                                            if (otherTransition.ProgramBlock != null)
                                            {
                                                newGlobleEnv2 = newGlobleEnv.GetVariableClone();
                                                EvaluatorDenotational.Evaluate(otherTransition.ProgramBlock, newGlobleEnv2);
                                                if (otherTransition.HasLocalVar)
                                                {
                                                    Valuation renewedEnv = newGlobleEnv.GetVariableClone();
                                                    for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                                    {
                                                        StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                                        if (entry != null)
                                                        {
                                                            entry.Value = newGlobleEnv2.Variables[entry.Key];
                                                        }
                                                    }

                                                    newGlobleEnv2 = renewedEnv;
                                                }
                                            }

                                            // The successor is labelled with the input side's
                                            // evaluated event ID and has no DisplayName.
                                            TAConfiguration newConfig2 = new TAConfiguration(Automata, newStates2, otherEventID, null, newGlobleEnv2, newDBM2);
                                            if (AssertionBase.CalculateParticipatingProcess)
                                            {
                                                newConfig2.ParticipatingProcesses = new string[2] { i.ToString(), j.ToString() };
                                            }

                                            if (newConfig2.Delay())
                                            {
                                                //This is for committed
                                                //State DropPass is not committed, but state dov is committed
                                                // we dont want underling state get absorbed inside so we actually stop here
                                                // but if ParNode has all its branch of committed, the whole config is deatlock
                                                // anyway

                                                if (CurrentStates[i].IsCommitted || currentState.IsCommitted)
                                                {
                                                    // Committed synchronisations are collected
                                                    // separately, and any such entry makes the method
                                                    // throw at the end instead of returning.
                                                    commitedStep.Add(newConfig2);
                                                }
                                                else
                                                {
                                                    // Non-committed successors are grouped under the
                                                    // output's unevaluated event ID, and the event moves
                                                    // from KeysNoState to KeysHasState.
                                                    if (!NestedSteps.ContainsKey(eventID))
                                                    {
                                                        NestedSteps[eventID] = new List<TAConfiguration>();
                                                    }

                                                    NestedSteps[eventID].Add(newConfig2);

                                                    KeysHasState.Add(eventID);
                                                    KeysNoState.Remove(eventID);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {

                        //Impossible to synchronise, still make a move foward

                        if (newDBM.IsEmpty(this.Automata.dbmInfo.dim))
                        {
                            // A standalone move whose clock guard empties the zone is tagged
                            // "tconstraint" unless the event already has a successor.
                            if (!KeysHasState.Contains(eventID))
                            {
                                KeysNoState.Add(eventID);
                                KeysSum.Add("tconstraint" + eventID);
                            }
                            continue;
                        }

                        // Resets are applied to the zone that already includes the clock guard.
                        if (transition.ResetClockIDs != null)
                        {
                            foreach (short resetID in transition.ResetClockIDs)
                            {
                                newDBM.Reset(resetID, Automata.dbmInfo.dim);
                            }
                        }

                        String EventName = transition.Event.GetEventName(GlobalEnv);
                        String EventID = transition.Event.GetEventID(GlobalEnv);


                        List<State> newStates = new List<State>(CurrentStates);
                        newStates[i] = transition.ToState;

                        Valuation newGlobleEnv = GlobalEnv;
                        if (transition.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(transition.ProgramBlock, newGlobleEnv);
                            if (transition.HasLocalVar)
                            {
                                Valuation renewedEnv = GlobalEnv.GetVariableClone();
                                for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }

                                newGlobleEnv = renewedEnv;
                            }
                        }

                        // Labelling matches MakeOneMove: the ID is always set, and the name is set
                        // only when it differs from the ID.
                        TAConfiguration newConfig = new TAConfiguration(Automata, newStates, EventID, EventID != EventName ? EventName : null, newGlobleEnv, newDBM);
                        if (AssertionBase.CalculateParticipatingProcess)
                        {
                            newConfig.ParticipatingProcesses = new string[1] { i.ToString() }; //the i'the proces participate
                        }

                        if (newConfig.Delay())
                        {
                            // A successor from a committed location on a standalone move ends the
                            // call with an exception; only non-committed moves are grouped.
                            if (CurrentStates[i].IsCommitted)
                            {
                                throw new Exception("Programmer! Y U execute me? I not now what this mean!");
                            }
                            else
                            {
                                if (!NestedSteps.ContainsKey(eventID))
                                {
                                    NestedSteps[eventID] = new List<TAConfiguration>();
                                }

                                NestedSteps[eventID].Add(newConfig);

                                KeysHasState.Add(eventID);
                                KeysNoState.Remove(eventID);
                            }
                        }
                    }
                }
            }

            // Any committed synchronisation successor collected above also ends the call with an
            // exception, so only non-committed steps reach the stubborn-set stage.
            if (commitedStep.Count > 0)
            {
                throw new Exception("Y U here!? This no possible!");
            }

            //isDeadLock
            this.IsDeadLock = (NestedSteps.Count == 0);

            // StubbornSet receives the three key sets. Element 0 of its result is returned as Stub
            // and element 1 as Keys, alongside the grouped successors.
            HashSet<string>[] SetResult = SS.StubbornSet(KeysHasState, KeysNoState, KeysSum);
            Stub = SetResult[0];
            Keys = SetResult[1];

            return NestedSteps;
        }

        /// <summary>
        /// Pairs one output transition from component index with matching inputs in the other
        /// components and sorts the results into commitedStep or toReturn. newGlobleEnv must
        /// already include the output's program block, and currentGlobleEnv is the valuation before
        /// it ran.
        /// </summary>
        public void PorSyncOutput(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, NewDBM newDBM, List<TAConfiguration> commitedStep, List<TAConfiguration> toReturn)
        {
            for (int j = 0; j < CurrentStates.Count; j++)
            {
                if (j != index)
                {
                    State currentState = CurrentStates[j];
                    List<Transition> states = currentState.OutgoingTransitions;

                    foreach (Transition transition2 in states)
                    {
                        if (transition2.Event is ChannelInputEvent)
                        {
                            // Matching uses the valuation from before the output's program ran, so
                            // an event expression that depends on variables the output assigns is
                            // compared using their old values.
                            string event2ID = transition2.Event.GetEventID(currentGlobleEnv);
                            if (transition.Event.GetEventID(currentGlobleEnv) == event2ID)
                            {

                                if (transition2.GuardCondition != null)
                                {
                                    // The input's guard is read from this configuration's own
                                    // GlobalEnv, not from either valuation passed in.
                                    ExpressionValue guardResult = EvaluatorDenotational.Evaluate(transition2.GuardCondition, GlobalEnv);
                                    if (((BoolConstant)guardResult).Value == false)
                                    {
                                        continue;
                                    }
                                }

                                // The zone comes from this configuration's DBM plus both clock
                                // guards, in the same way as in SyncOutput.
                                NewDBM newDBM2 = DBM.Clone(Automata.dbmInfo.dim);

                                if (transition2.ClockGuardCondition != null)
                                {
                                    foreach (ClockConstraint constraint in transition2.ClockGuardCondition)
                                    {
                                        ClockConstraint c = constraint;
                                        newDBM2.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                                    }
                                }

                                if (transition.ClockGuardCondition != null)
                                {
                                    foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                                    {
                                        ClockConstraint c = constraint;
                                        newDBM2.AddConstraint(c.ClockID, c.Operator, c.IntValue, Automata.dbmInfo.dim);
                                    }
                                }

                                if (newDBM2.IsEmpty(Automata.dbmInfo.dim))
                                {
                                    continue;
                                }

                                if (transition2.ResetClockIDs != null)
                                {
                                    foreach (short resetID in transition2.ResetClockIDs)
                                    {
                                        byte clockID = (byte)resetID;
                                        // The byte round trip keeps the low eight bits of each
                                        // input reset ID; IDs from 0 to 255 are unchanged.
                                        newDBM2.Reset((short)clockID, Automata.dbmInfo.dim);
                                    }
                                }

                                if (transition.ResetClockIDs != null)
                                {
                                    foreach (short resetID in transition.ResetClockIDs)
                                    {
                                        newDBM2.Reset(resetID, Automata.dbmInfo.dim);
                                    }
                                }

                                // A fresh list with both moving components updated; all other
                                // slots keep their current location.
                                List<State> newStates = new List<State>(CurrentStates);
                                newStates[index] = transition.ToState;
                                newStates[j] = transition2.ToState;

                                // The input's program block runs on a clone of the post-output
                                // valuation, and the same local-variable pruning is applied
                                // against that valuation.
                                Valuation newGlobleEnv2 = newGlobleEnv;
                                if (transition2.ProgramBlock != null)
                                {
                                    newGlobleEnv2 = newGlobleEnv.GetVariableClone();
                                    EvaluatorDenotational.Evaluate(transition2.ProgramBlock, newGlobleEnv2);
                                    if (transition2.HasLocalVar)
                                    {
                                        Valuation renewedEnv = newGlobleEnv.GetVariableClone();
                                        for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                        {
                                            StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                            if (entry != null)
                                            {
                                                entry.Value = newGlobleEnv2.Variables[entry.Key];
                                            }
                                        }
                                        newGlobleEnv2 = renewedEnv;
                                    }
                                }

                                // The successor carries the input's event ID and has no
                                // DisplayName.
                                TAConfiguration newConfig = new TAConfiguration(Automata, newStates, event2ID, null, newGlobleEnv2, newDBM2);
                                if (AssertionBase.CalculateParticipatingProcess)
                                {
                                    newConfig.ParticipatingProcesses = new string[2] { index.ToString(), j.ToString() };
                                }

                                // A pair is kept only if time elapse and invariants leave a
                                // non-empty zone. It counts as committed when either side leaves a
                                // committed location.
                                if (newConfig.Delay())
                                {
                                    if (CurrentStates[index].IsCommitted || currentState.IsCommitted)
                                    {
                                        commitedStep.Add(newConfig);
                                    }
                                    else
                                    {
                                        toReturn.Add(newConfig);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }



        //This function is used for simulation of our algorithm 
        public TAConfiguration[] AGARMakeOneMove(List<string> inputChannels, List<string> outputChannels)
        {
            // Computes successors for a single step of the AGAR simulation. The channel lists
            // decide which channel events are synchronised: an input on a channel listed in
            // outputChannels waits for a partner, and an output on a channel listed in
            // inputChannels looks for one. Every other channel event moves its component alone.
            // Committed successors win, and each successor records the transition taken and the
            // index of the component that moved.
            List<TAConfiguration> commitedStep = new List<TAConfiguration>();
            List<TAConfiguration> toReturn = new List<TAConfiguration>();

            for (int i = 0; i < CurrentStates.Count; i++)
            {
                List<Transition> states = CurrentStates[i].OutgoingTransitions;

                foreach (Transition transition in states)
                {
                    //We initiate sync from output side
                    if (transition.Event is ChannelInputEvent && outputChannels.Contains(transition.Event.BaseName))
                    {
                        // Only inputs on channels named in outputChannels are skipped. Inputs on
                        // any other channel fall through and are taken as standalone moves below.
                        continue;
                    }

                    if (transition.GuardCondition != null)
                    {
                        ExpressionValue guardResult = EvaluatorDenotational.Evaluate(transition.GuardCondition, GlobalEnv);
                        if (((BoolConstant)guardResult).Value == false)
                        {
                            continue;
                        }
                    }

                    // The clock guard is added to a clone, so the same DBM can be reused for the
                    // next transition.
                    NewDBM newDBM = DBM.Clone(Automata.dbmInfo.dim);
                    //Clock Checking
                    if (transition.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                        {
                            newDBM.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue, Automata.dbmInfo.dim);
                        }
                    }

                    // An output synchronises only when its base name is in inputChannels;
                    // otherwise it is handled as a standalone move.
                    if (transition.Event is ChannelOutputEvent && inputChannels.Contains(transition.Event.BaseName))
                    {
                        Valuation newGlobleEnv = GlobalEnv;

                        if (transition.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            // A RuntimeException during the program block is swallowed. The
                            // valuation keeps whatever assignments were made before the error, and
                            // the step goes ahead.
                            try { EvaluatorDenotational.Evaluate(transition.ProgramBlock, newGlobleEnv); }
                            catch (RuntimeException) { }

                            if (transition.HasLocalVar)
                            {
                                Valuation renewedEnv = GlobalEnv.GetVariableClone();
                                for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }

                                newGlobleEnv = renewedEnv;
                            }
                        }
                        // The zone with the output's guard is passed in, but the pairing starts
                        // again from DBM so that both guards can be added.
                        AGARSyncOutput(transition, i, GlobalEnv, newGlobleEnv, newDBM, commitedStep, toReturn);
                    }
                    else
                    {
                        // If the clock guard cannot hold anywhere in the current zone, this
                        // transition yields no successor.
                        if (newDBM.IsEmpty(this.Automata.dbmInfo.dim))
                        {
                            continue;
                        }

                        //Clock reseting
                        if (transition.ResetClockIDs != null)
                        {
                            foreach (short resetID in transition.ResetClockIDs)
                            {
                                newDBM.Reset(resetID, Automata.dbmInfo.dim);
                            }
                        }
                        String EventName = transition.Event.GetEventName(GlobalEnv);
                        String EventID = transition.Event.GetEventID(GlobalEnv);

                        // The copied list differs from the current one only at slot i.
                        List<State> newStates = new List<State>(CurrentStates);
                        newStates[i] = transition.ToState;

                        Valuation newGlobleEnv = GlobalEnv;
                        if (transition.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            try { EvaluatorDenotational.Evaluate(transition.ProgramBlock, newGlobleEnv); }
                            catch (RuntimeException) { }

                            if (transition.HasLocalVar)
                            {
                                Valuation renewedEnv = GlobalEnv.GetVariableClone();
                                for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }

                                newGlobleEnv = renewedEnv;
                            }
                        }

                        // Labelling follows MakeOneMove: the evaluated event ID is always set, and
                        // the name is set only when it differs from the ID.
                        TAConfiguration newConfig = new TAConfiguration(Automata, newStates, EventID, EventID != EventName ? EventName : null, newGlobleEnv, newDBM);
                        newConfig.performedTransition = new Transition(transition.Event, transition.Selects, transition.ClockGuardCondition, transition.GuardCondition, transition.ProgramBlock, transition.HasLocalVar, transition.FromState, transition.ToState, transition.ResetClocks);
                        // The Transition constructor used here receives only the ResetClocks
                        // expressions, so the reset IDs are copied across separately.
                        newConfig.performedTransition.ResetClockIDs = transition.ResetClockIDs;
                        // The moving component is recorded; movedComponentIndex2 stays -1 for a
                        // standalone move.
                        newConfig.movedComponentIndex = i;

                        // A transition with no original list is recorded as its own single
                        // original.
                        if (transition.oroginalTransitions == null)
                        {
                            newConfig.performedTransition.oroginalTransitions = new List<Transition>();
                            newConfig.performedTransition.oroginalTransitions.Add(transition);
                        }
                        else
                        {
                            // An existing original list is assigned as the same list object, so it
                            // is shared with the taken transition rather than copied.
                            newConfig.performedTransition.oroginalTransitions = transition.oroginalTransitions;
                        }

                        if (AssertionBase.CalculateParticipatingProcess)
                        {
                            newConfig.ParticipatingProcesses = new string[1] { i.ToString() }; // add
                        }

                        // Delay filters out successors whose invariants leave no time point. The
                        // source location's committed flag decides which list the successor joins.
                        if (newConfig.Delay())
                        {
                            if (CurrentStates[i].IsCommitted) //commited
                            {
                                commitedStep.Add(newConfig);
                            }
                            else
                            {
                                toReturn.Add(newConfig);
                            }
                        }
                    }
                }
            }

            // If any committed successor exists, only the committed ones are returned. Unlike
            // MakeOneMove, this method does not set IsDeadLock.
            if (commitedStep.Count > 0)
            {
                return commitedStep.ToArray();
            }
            else
                return toReturn.ToArray();
        }

        /// <summary>
        /// Pairs an AGAR output with matching inputs in other components. For each pair it builds a
        /// successor together with a performed transition that merges both sides: the guards joined
        /// with "&amp;&amp;", the programs put in sequence, the clock guards and resets placed one
        /// after the other, and the original transitions flattened.
        /// </summary>
        public void AGARSyncOutput(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, NewDBM newDBM, List<TAConfiguration> commitedStep, List<TAConfiguration> toReturn)
        {
            for (int j = 0; j < CurrentStates.Count; j++)
            {
                if (j != index)
                {
                    State currentState = CurrentStates[j];
                    List<Transition> states = currentState.OutgoingTransitions;

                    foreach (Transition transition2 in states)
                    {
                        if (transition2.Event is ChannelInputEvent)
                        {
                            string event2ID = transition2.Event.GetEventID(currentGlobleEnv);
                            // Event IDs are compared in the valuation from before the output's
                            // program ran.
                            if (transition.Event.GetEventID(currentGlobleEnv) == event2ID)
                            {

                                if (transition2.GuardCondition != null)
                                {
                                    // The input's data guard is checked against this
                                    // configuration's GlobalEnv; a false guard rules out only this
                                    // pairing.
                                    ExpressionValue guardResult = EvaluatorDenotational.Evaluate(transition2.GuardCondition, GlobalEnv);
                                    if (((BoolConstant)guardResult).Value == false)
                                    {
                                        continue;
                                    }
                                }

                                // The zone for the pair is the current zone intersected with both
                                // clock guards, the input's first.
                                NewDBM newDBM2 = DBM.Clone(Automata.dbmInfo.dim);
                                if (transition2.ClockGuardCondition != null)
                                {
                                    foreach (ClockConstraint constraint in transition2.ClockGuardCondition)
                                    {
                                        newDBM2.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue, Automata.dbmInfo.dim);
                                    }
                                }

                                if (transition.ClockGuardCondition != null)
                                {
                                    foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                                    {
                                        newDBM2.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue, Automata.dbmInfo.dim);
                                    }
                                }

                                if (newDBM2.IsEmpty(Automata.dbmInfo.dim))
                                {
                                    continue;
                                }

                                if (transition2.ResetClockIDs != null)
                                {
                                    foreach (short resetID in transition2.ResetClockIDs)
                                    {
                                        byte clockID = (byte)resetID;
                                        // The byte round trip keeps the low eight bits of each
                                        // input reset ID; IDs from 0 to 255 are unchanged.
                                        newDBM2.Reset((short)clockID, Automata.dbmInfo.dim);
                                    }
                                }

                                if (transition.ResetClockIDs != null)
                                {
                                    foreach (short resetID in transition.ResetClockIDs)
                                    {
                                        newDBM2.Reset(resetID, Automata.dbmInfo.dim);
                                    }
                                }

                                // Only slots index and j change in the copied list.
                                List<State> newStates = new List<State>(CurrentStates);
                                newStates[index] = transition.ToState;
                                newStates[j] = transition2.ToState;

                                Valuation newGlobleEnv2 = newGlobleEnv;
                                if (transition2.ProgramBlock != null)
                                {
                                    newGlobleEnv2 = newGlobleEnv.GetVariableClone();
                                    // As with the output side, a RuntimeException in the input's
                                    // program block is swallowed, and the partly updated valuation
                                    // is kept.
                                    try { EvaluatorDenotational.Evaluate(transition2.ProgramBlock, newGlobleEnv2); }
                                    catch (RuntimeException) { }
                                    if (transition2.HasLocalVar)
                                    {
                                        Valuation renewedEnv = newGlobleEnv.GetVariableClone();
                                        for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                        {
                                            StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                            if (entry != null)
                                            {
                                                entry.Value = newGlobleEnv2.Variables[entry.Key];
                                            }
                                        }
                                        newGlobleEnv2 = renewedEnv;
                                    }
                                }



                                // The successor is labelled with the input's evaluated event ID
                                // and has no DisplayName.
                                TAConfiguration movedMainConfig = new TAConfiguration(Automata, newStates, event2ID, null, newGlobleEnv2, newDBM2);

                                // Both components are recorded: the output side in
                                // movedComponentIndex and the input side in movedComponentIndex2.
                                movedMainConfig.movedComponentIndex = index;
                                movedMainConfig.movedComponentIndex2 = j;


                                //This will be performedTranstion
                                int totalLenth = 0;
                                // The combined reset count is the sum of both sides' counts. For
                                // example, two resets on the output and one on the input give an
                                // array of three.
                                if (transition.ResetClocks != null) totalLenth = totalLenth + transition.ResetClocks.Length;
                                if (transition2.ResetClocks != null) totalLenth = totalLenth + transition2.ResetClocks.Length;

                                Expression[] tempResetClocks = null;
                                short[] tempResetClockID = null;

                                if (totalLenth != 0)
                                {
                                    // Each side's ResetClockIDs is read at the same positions as
                                    // its ResetClocks, so it must be at least as long as
                                    // ResetClocks.
                                    tempResetClocks = new Expression[totalLenth];
                                    tempResetClockID = new short[totalLenth];

                                    int TempCount = 0;
                                    if (transition.ResetClocks != null)
                                    {
                                        for (int direction = 0; direction < transition.ResetClocks.Length; direction++)
                                        {

                                            tempResetClocks[direction] = transition.ResetClocks[direction];
                                            tempResetClockID[direction] = transition.ResetClockIDs[direction];
                                            TempCount++;
                                        }
                                    }
                                    if (transition2.ResetClocks != null)
                                    {
                                        for (int direction = 0; direction < transition2.ResetClocks.Length; direction++)
                                        {
                                            // The input side's entries are placed after the output
                                            // side's. In the two-plus-one example, TempCount is 2,
                                            // so the input's single reset lands at position 2.
                                            tempResetClocks[TempCount + direction] = transition2.ResetClocks[direction];
                                            tempResetClockID[TempCount + direction] = transition2.ResetClockIDs[direction];
                                        }
                                    }
                                }

                                //recalulate, 
                                int clockCounts = 0;

                                // Clock guards are merged in the same way: the output's
                                // constraints first, then the input's.
                                if (transition.ClockGuardCondition != null)
                                    clockCounts = clockCounts + transition.ClockGuardCondition.Length;

                                if (transition2.ClockGuardCondition != null)
                                    clockCounts = clockCounts + transition2.ClockGuardCondition.Length;

                                ClockConstraint[] tempCase = null;

                                if (clockCounts != 0)
                                {
                                    tempCase = new ClockConstraint[clockCounts];
                                    int TempCount = 0;

                                    if (transition.ClockGuardCondition != null)
                                    {
                                        for (int direction = 0; direction < transition.ClockGuardCondition.Length; direction++)
                                        {
                                            tempCase[direction] = transition.ClockGuardCondition[direction];
                                            TempCount++;
                                        }
                                    }

                                    if (transition2.ClockGuardCondition != null)
                                    {
                                        for (int direction = 0; direction < transition2.ClockGuardCondition.Length; direction++)
                                        {
                                            // The input side's constraints start at TempCount, the
                                            // number of output constraints already copied.
                                            tempCase[TempCount + direction] = transition2.ClockGuardCondition[direction];
                                        }
                                    }
                                }

                                // This is to calculate the performedGuard
                                PrimitiveApplication tempGuards = null;
                                // The merged event keeps the output's base name and expression
                                // list; the input's own event expressions are not included.
                                PAT.Common.Classes.LTS.Event tempEvent = new PAT.Common.Classes.LTS.Event(transition.Event.BaseName);
                                tempEvent.ExpressionList = transition.Event.ExpressionList;

                                // With both guards present they are joined with "&&". With only
                                // one, that guard is used as it is.
                                if (transition.GuardCondition != null && transition2.GuardCondition != null)
                                    tempGuards = new PrimitiveApplication("&&", transition.GuardCondition, transition2.GuardCondition);
                                else
                                {
                                    if (transition.GuardCondition == null && transition2.GuardCondition != null)
                                    {
                                        // The "as" cast yields null when the single guard is not a
                                        // PrimitiveApplication, and the merged transition then has
                                        // no data guard.
                                        tempGuards = transition2.GuardCondition as PrimitiveApplication;
                                    }
                                    else
                                    {
                                        if (transition.GuardCondition != null && transition2.GuardCondition == null)
                                        {
                                            tempGuards = transition.GuardCondition as PrimitiveApplication;
                                        }
                                    }
                                }

                                // This is to calculate the performedProgram
                                Expression tempProgram = null;
                                // The programs are put in sequence with the output's first, the
                                // same order in which they were evaluated above.
                                if (transition.ProgramBlock != null && transition2.ProgramBlock != null)
                                    tempProgram = new Sequence(transition.ProgramBlock, transition2.ProgramBlock);
                                else
                                {
                                    if (transition.ProgramBlock != null && transition2.ProgramBlock == null)
                                        tempProgram = transition.ProgramBlock;
                                    else
                                    {
                                        if (transition.ProgramBlock == null && transition2.ProgramBlock != null)
                                            tempProgram = transition2.ProgramBlock;
                                    }
                                }

                                // Selects, HasLocalVar, FromState and ToState all come from the
                                // output side, while the guards, programs and resets are the
                                // merged ones.
                                movedMainConfig.performedTransition = new Transition(tempEvent, transition.Selects, tempCase, tempGuards, tempProgram, transition.HasLocalVar, transition.FromState, transition.ToState, tempResetClocks, tempResetClockID);
                                // The original list is always a fresh list. Each side contributes
                                // either itself or its own originals, output side first.
                                movedMainConfig.performedTransition.oroginalTransitions = new List<Transition>();

                                if (transition.oroginalTransitions == null)
                                {
                                    movedMainConfig.performedTransition.oroginalTransitions.Add(transition);
                                }
                                else
                                {
                                    foreach (Transition tran in transition.oroginalTransitions)
                                    {
                                        Transition temp = tran;
                                        movedMainConfig.performedTransition.oroginalTransitions.Add(temp);
                                    }
                                }

                                if (transition2.oroginalTransitions == null)
                                {
                                    movedMainConfig.performedTransition.oroginalTransitions.Add(transition2);
                                }
                                else
                                {
                                    foreach (Transition tran in transition2.oroginalTransitions)
                                    {
                                        Transition temp = tran;
                                        movedMainConfig.performedTransition.oroginalTransitions.Add(temp);
                                    }
                                }

                                if (AssertionBase.CalculateParticipatingProcess)
                                {
                                    movedMainConfig.ParticipatingProcesses = new string[2] { index.ToString(), j.ToString() };
                                }

                                // The pair is kept only when Delay leaves a non-empty zone. It
                                // counts as committed when either side leaves a committed
                                // location.
                                if (movedMainConfig.Delay())
                                {
                                    if (CurrentStates[index].IsCommitted || currentState.IsCommitted) //commited
                                    {
                                        commitedStep.Add(movedMainConfig);
                                    }
                                    else
                                    {
                                        toReturn.Add(movedMainConfig);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Computes all timed successors of this configuration. Standalone moves are handled here,
        /// and outputs are handed to SyncOutput to be paired with inputs. When any successor comes
        /// from a committed location, only those successors are returned; otherwise all of them are
        /// returned and IsDeadLock records whether there were none.
        /// </summary>
        public override IEnumerable<ConfigurationBase> MakeOneMove()
        {
            List<TAConfiguration> commitedStep = new List<TAConfiguration>();
            List<TAConfiguration> toReturn = new List<TAConfiguration>();

            for (int i = 0; i < CurrentStates.Count; i++)
            {
                List<Transition> states = CurrentStates[i].OutgoingTransitions;

                foreach (Transition transition in states)
                {
                    //We initiate sync from output side
                    if (transition.Event is ChannelInputEvent)
                    {
                        continue;
                    }

                    if (transition.GuardCondition != null)
                    {
                        // The output's data guard is checked before pairing, so an output with a
                        // false guard is never matched with an input.
                        ExpressionValue guardResult = EvaluatorDenotational.Evaluate(transition.GuardCondition, GlobalEnv);
                        if (((BoolConstant)guardResult).Value == false)
                        {
                            continue;
                        }
                    }


                    if (transition.Event is ChannelOutputEvent)
                    {
                        // SyncOutput appends straight into both lists, so committed pairs compete
                        // with committed standalone moves for priority.
                        SyncOutput(transition, i, commitedStep, toReturn);
                    }
                    else
                    {
                        // The clock guard goes on a clone, leaving DBM intact for the remaining
                        // transitions.
                        NewDBM newDBM = DBM.Clone(Automata.dbmInfo.dim);
                        if (transition.ClockGuardCondition != null)
                        {
                            foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                            {
                                newDBM.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue, Automata.dbmInfo.dim);
                            }
                        }

                        // Example: in a zone of 0<=x<=3, a guard of x>5 gives an empty zone, so
                        // the transition is skipped.
                        if (newDBM.IsEmpty(this.Automata.dbmInfo.dim))
                        {
                            continue;
                        }

                        // Resets apply only after the guard check has passed.
                        if (transition.ResetClockIDs != null)
                        {
                            foreach (short resetID in transition.ResetClockIDs)
                            {
                                newDBM.Reset(resetID, Automata.dbmInfo.dim);
                            }
                        }

                        String EventName = transition.Event.GetEventName(GlobalEnv);
                        String EventID = transition.Event.GetEventID(GlobalEnv);

                        List<State> newStates = new List<State>(CurrentStates);
                        newStates[i] = transition.ToState;

                        // The valuation is cloned only when the transition has a program block, so
                        // the source configuration's valuation is never changed.
                        Valuation newGlobleEnv = UpdateValuationByTransition(GlobalEnv, transition);

                        // DisplayName is set only when the evaluated name differs from the event
                        // ID, for example when the event name carries values the ID leaves out.
                        TAConfiguration newConfig = new TAConfiguration(Automata, newStates, EventID, EventID != EventName ? EventName : null, newGlobleEnv, newDBM);
                        if (AssertionBase.CalculateParticipatingProcess)
                        {
                            newConfig.ParticipatingProcesses = new string[1] { i.ToString() }; //add
                        }

                        // Successors whose invariants admit no time point are dropped. The source
                        // location's committed flag chooses the list.
                        if (newConfig.Delay())
                        {
                            if (CurrentStates[i].IsCommitted) //commited
                            {
                                commitedStep.Add(newConfig);
                            }
                            else
                            {
                                toReturn.Add(newConfig);
                            }
                        }
                    }
                }
            }

            if (commitedStep.Count > 0)
            {
                // Committed successors take priority, and IsDeadLock is left untouched on this
                // path.
                return commitedStep;
            }
            else
            {
                // This is set only when there are no committed steps, and is true exactly when no
                // successor survived.
                IsDeadLock = (toReturn.Count == 0);

                return toReturn;
            }
        }

        /// <summary>
        /// Returns the valuation after the transition's program block. The same object comes back
        /// when there is no block, otherwise a clone. With local variables the result keeps only
        /// the keys the current valuation had, each with its evaluated value.
        /// </summary>
        public static Valuation UpdateValuationByTransition(Valuation currentEnv, Transition transition)
        {

            Valuation newGlobleEnv = currentEnv;
            if (transition.ProgramBlock != null)
            {
                newGlobleEnv = currentEnv.GetVariableClone();
                EvaluatorDenotational.Evaluate(transition.ProgramBlock, newGlobleEnv);

                if (transition.HasLocalVar)
                {
                    Valuation renewedEnv = currentEnv.GetVariableClone();
                    for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                    {
                        StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                        if (entry != null)
                        {
                            entry.Value = newGlobleEnv.Variables[entry.Key];
                        }
                    }

                    newGlobleEnv = renewedEnv;
                }
            }

            return newGlobleEnv;
        }

        /// <summary>
        /// Returns the valuation after a synchronisation. Note the parameter order: input comes
        /// before output. A single clone is made when either side has a program block, and both
        /// blocks run on it.
        /// </summary>
        public static Valuation UpdateValuationByChannel(Valuation currentEnv, Transition input, Transition output)
        {

            Valuation newGlobleEnv = (output.ProgramBlock != null || input.ProgramBlock != null) ? currentEnv.GetVariableClone() : currentEnv;
            if (output.ProgramBlock != null)
            {
                // The output's block runs before the input's, so the input's block sees values
                // assigned by the output.
                EvaluatorDenotational.Evaluate(output.ProgramBlock, newGlobleEnv);
            }
            if (input.ProgramBlock != null)
            {
                EvaluatorDenotational.Evaluate(input.ProgramBlock, newGlobleEnv);
            }

            // If either side declares local variables and any block ran, the result is cut back to
            // the keys of currentEnv, with each key given its evaluated value.
            if ((output.ProgramBlock != null || input.ProgramBlock != null)
                    && (output.HasLocalVar || input.HasLocalVar)) //consider local variables
            {
                Valuation renewedEnv = currentEnv.GetVariableClone();
                for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                {
                    StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                    if (entry != null)
                    {
                        entry.Value = newGlobleEnv.Variables[entry.Key];
                    }
                }

                newGlobleEnv = renewedEnv;
            }

            return newGlobleEnv;
        }

        /// <summary>
        /// Pairs one output transition of component index with each matching input in the other
        /// components and appends the timed successors to commitedStep or toReturn. The valuation
        /// update is done by UpdateValuationByChannel.
        /// </summary>
        public void SyncOutput(Transition transition, int index, List<TAConfiguration> commitedStep, List<TAConfiguration> toReturn)
        {
            for (int j = 0; j < CurrentStates.Count; j++)
            {
                if (j != index)
                {
                    State currentState = CurrentStates[j];
                    List<Transition> states = currentState.OutgoingTransitions;

                    foreach (Transition transition2 in states)
                    {
                        if (transition2.Event is ChannelInputEvent)
                        {
                            // Both event IDs are evaluated in the current valuation, so pairs
                            // match on the evaluated channel ID, including any channel
                            // expressions.
                            String event2ID = transition2.Event.GetEventID(GlobalEnv);
                            if (transition.Event.GetEventID(GlobalEnv) == event2ID)
                            {

                                if (transition2.GuardCondition != null)
                                {
                                    ExpressionValue guardResult = EvaluatorDenotational.Evaluate(transition2.GuardCondition, GlobalEnv);
                                    if (((BoolConstant)guardResult).Value == false)
                                    {
                                        continue;
                                    }
                                }

                                // The output's guard is evaluated again here in the same
                                // valuation, so this method also filters correctly when called by
                                // itself.
                                if (transition.GuardCondition != null)
                                {
                                    ExpressionValue guardResult = EvaluatorDenotational.Evaluate(transition.GuardCondition, GlobalEnv);
                                    if (((BoolConstant)guardResult).Value == false)
                                    {
                                        continue;
                                    }
                                }

                                // The pair's zone is the current zone intersected with the input's
                                // clock guard and then the output's.
                                NewDBM newDBM = DBM.Clone(Automata.dbmInfo.dim);
                                if (transition2.ClockGuardCondition != null)
                                {
                                    foreach (ClockConstraint constraint in transition2.ClockGuardCondition)
                                    {
                                        newDBM.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue, Automata.dbmInfo.dim);
                                    }
                                }

                                if (transition.ClockGuardCondition != null)
                                {
                                    foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                                    {
                                        newDBM.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue, Automata.dbmInfo.dim);
                                    }
                                }

                                if (newDBM.IsEmpty(Automata.dbmInfo.dim))
                                {
                                    continue;
                                }

                                if (transition2.ResetClockIDs != null)
                                {
                                    foreach (short resetID in transition2.ResetClockIDs)
                                    {
                                        byte clockID = (byte)resetID;
                                        // The byte round trip keeps the low eight bits of each
                                        // input reset ID; IDs from 0 to 255 are unchanged.
                                        newDBM.Reset((short)clockID, Automata.dbmInfo.dim);
                                    }
                                }

                                if (transition.ResetClockIDs != null)
                                {
                                    foreach (short resetID in transition.ResetClockIDs)
                                    {
                                        newDBM.Reset(resetID, Automata.dbmInfo.dim);
                                    }
                                }

                                // Only the two synchronising components change location in the
                                // copied list.
                                List<State> newStates = new List<State>(CurrentStates);
                                newStates[index] = transition.ToState;
                                newStates[j] = transition2.ToState;

                                // The input transition is passed first and the output second,
                                // matching the parameter order of UpdateValuationByChannel.
                                Valuation newGlobleEnv = UpdateValuationByChannel(GlobalEnv, transition2, transition);

                                // The successor carries the input side's event ID and has no
                                // DisplayName.
                                TAConfiguration newConfig = new TAConfiguration(Automata, newStates, event2ID, null, newGlobleEnv, newDBM);

                                if (AssertionBase.CalculateParticipatingProcess)
                                {
                                    newConfig.ParticipatingProcesses = new string[2] { index.ToString(), j.ToString() };
                                }

                                if (newConfig.Delay())
                                {

                                    // The pair counts as committed if either component leaves a
                                    // committed location.
                                    if (CurrentStates[index].IsCommitted || currentState.IsCommitted)
                                    {
                                        commitedStep.Add(newConfig);
                                    }
                                    else
                                    {
                                        toReturn.Add(newConfig);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Untimed pairing used by MoveOneStepUntimed. It matches an output with the inputs of
        /// other components by evaluated event ID, checks only the input's data guard, and adds
        /// every match to toReturn with a null zone.
        /// </summary>
        public void SyncOutputUntimed(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, List<TAConfiguration> toReturn)
        {
            for (int j = 0; j < CurrentStates.Count; j++)
            {
                if (j != index)
                {
                    State currentState = CurrentStates[j];
                    List<Transition> states = currentState.OutgoingTransitions;

                    foreach (Transition transition2 in states)
                    {
                        if (transition2.Event is ChannelInputEvent)
                        {
                            string event2ID = transition2.Event.GetEventID(currentGlobleEnv);
                            if (transition.Event.GetEventID(currentGlobleEnv) == event2ID)
                            {

                                // The input's guard is read from this configuration's GlobalEnv;
                                // clock guards are not consulted on this path.
                                if (transition2.GuardCondition != null)
                                {
                                    ExpressionValue guardResult = EvaluatorDenotational.Evaluate(transition2.GuardCondition, GlobalEnv);
                                    if (((BoolConstant)guardResult).Value == false)
                                    {
                                        continue;
                                    }
                                }


                                List<State> newStates = new List<State>(CurrentStates);
                                newStates[index] = transition.ToState;
                                newStates[j] = transition2.ToState;

                                // The input's program block runs on a clone of the post-output
                                // valuation, and its locals are pruned against that valuation.
                                Valuation newGlobleEnv2 = newGlobleEnv;
                                if (transition2.ProgramBlock != null)
                                {
                                    newGlobleEnv2 = newGlobleEnv.GetVariableClone();
                                    EvaluatorDenotational.Evaluate(transition2.ProgramBlock, newGlobleEnv2);
                                    if (transition2.HasLocalVar) //consider local variables
                                    {
                                        Valuation renewedEnv = newGlobleEnv.GetVariableClone();
                                        for (int k = 0; k < renewedEnv.Variables._entries.Length; k++)
                                        {
                                            StringDictionaryEntryWithKey<ExpressionValue> entry = renewedEnv.Variables._entries[k];
                                            if (entry != null)
                                            {
                                                entry.Value = newGlobleEnv2.Variables[entry.Key];
                                            }
                                        }
                                        newGlobleEnv2 = renewedEnv;
                                    }
                                }

                                // The zone is null, so Delay must not be called on this successor.
                                TAConfiguration newConfig = new TAConfiguration(Automata, newStates, event2ID, null, newGlobleEnv2, null);
                                PrimitiveApplication pa = null;
                                PAT.Common.Classes.LTS.Event newEvent = new PAT.Common.Classes.LTS.Event(transition.Event.BaseName);
                                // Guards are merged as in AGARSyncOutput: joined with "&&" when
                                // both exist, otherwise the single guard cast with "as", which
                                // gives null when it is not a PrimitiveApplication.
                                if (transition.GuardCondition != null && transition2.GuardCondition != null)
                                {
                                    pa = new PrimitiveApplication("&&", transition.GuardCondition, transition2.GuardCondition);
                                }
                                else if (transition.GuardCondition == null && transition2.GuardCondition != null)
                                {
                                    pa = transition2.GuardCondition as PrimitiveApplication;
                                }
                                else if (transition.GuardCondition != null && transition2.GuardCondition == null)
                                {
                                    pa = transition.GuardCondition as PrimitiveApplication;
                                }

                                // The recorded transition has no clock guard or resets, uses only
                                // the output's program block and takes its endpoints from the
                                // output side.
                                newConfig.performedTransition = new Transition(newEvent, transition.Selects, null, pa, transition.ProgramBlock, transition.HasLocalVar, transition.FromState, transition.ToState, null);
                                if (AssertionBase.CalculateParticipatingProcess)
                                {
                                    newConfig.ParticipatingProcesses = new string[2] { index.ToString(), j.ToString() };
                                }

                                // Every match is added, with no split between committed and
                                // non-committed successors.
                                toReturn.Add(newConfig);
                            }
                        }
                    }
                }
            }
        }
    }
}
