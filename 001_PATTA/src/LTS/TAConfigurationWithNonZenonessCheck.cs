/*
 * Generates successors of a configuration of a network of timed automata, recording for each one
 * the clocks reset by the move and whether time could pass since the previous move.
 * MoveOneStepLocal tries each non-input transition of each component, and output transitions go to
 * SyncOutput to pair with a matching input in another component. Each successor gets a cloned zone
 * with the clock guards added, must be non-empty, and has the clock at index dim-1 and the
 * transition's clocks reset. Delay then lets time pass. Successors leaving a committed location
 * replace all others when any exist.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;
using PAT.Common.Classes.Ultility;

namespace PAT.TA.LTS
{
    /// <summary>
    /// This customized configuration class introduces an additional propoerty of a boolean field, name IsLocallyDelayable.
    /// </summary>
    public class TAConfigurationWithNonZenonessCheck : TAConfiguration
    {
        /// <summary>
        /// Clock IDs reset by the move that produced this configuration, or null when it reset
        /// none. For a synchronised move the output's IDs come before the input's.
        /// </summary>
        public short[] ResetClocks;
        /// <summary>
        /// Set by MoveOneStepLocal or SyncOutput from the upper bound of the clock at dim-1 in the
        /// guarded zone, before that clock is reset.
        /// </summary>
        public bool IsLocallyDelayable;
        /// <summary>
        /// Cached result of GetID; null until the first call.
        /// </summary>
        public string ConfigID = null;

        /// <summary>
        /// This constructor leaves ResetClocks null and IsLocallyDelayable false.
        /// </summary>
        public TAConfigurationWithNonZenonessCheck(TimedAutomata interleave, String e, String hiddenEvent, Valuation globalEnv, NewDBM dbm)
            : base(interleave, e, hiddenEvent, globalEnv, dbm)
        {
        }

        public TAConfigurationWithNonZenonessCheck(TimedAutomata interleave, List<State> currentStates, String e, String hiddenEvent, Valuation globalEnv, NewDBM dbm,short[] resetClocks, bool delayable)
            : base(interleave, currentStates, e,hiddenEvent,globalEnv,dbm)
        {
            ResetClocks = resetClocks;
            IsLocallyDelayable = delayable;
        }

        public override IEnumerable<ConfigurationBase> MakeOneMove()
        {
            //At this point we need to check the extended condition labelled by GuardCondition and the standard synchronisations

            List<TAConfigurationWithNonZenonessCheck> movesAfterCommit = this.MoveOneStepLocal();

           // An empty list marks the configuration as deadlocked, whether guards were false, zones
           // were empty or Delay failed.
           IsDeadLock = (movesAfterCommit.Count == 0);

           return movesAfterCommit;
        }

        public HashSet<short> GetBoundedClocks()
        {
            HashSet<short> retClocks = new HashSet<short>();
            foreach (State state in CurrentStates)
            {
                // Union over all current locations, so a clock bounded in several locations
                // appears once.
                retClocks.UnionWith(state.GetBoundedClocks());
            }
            return retClocks;
        }

        /// <summary>
        ///  Remark: O(|current configuration|) instead of O(1), which can be avoided.
        /// </summary>
        public bool Delay()
        {
            //Check for committnes****
            //For delay, the committness, urgency affects how far we can delay
             bool anyCommittness = false;
             // A committed or urgent location in any component forbids time passing, so the zone
             // is left unchanged and the move is kept.
             for (int i = 0; i < CurrentStates.Count; i++)
             {
                 if (CurrentStates[i].IsCommitted)
                 {
                     anyCommittness = true;
                     break; 
                 }
                 else if (CurrentStates[i].IsUrgent)
                 {
                     anyCommittness = true;
                     break;
                 }
             }

             
             if (!anyCommittness)
             {
                 //Delay here**** add invariants****
                 this.DBM.Up(Automata.dbmInfo.dim);


                 // Up lets all clocks grow without bound, and each location's invariants then cut
                 // the zone back. The result is every clock valuation reachable by waiting without
                 // breaking an invariant.
                 for (int i = 0; i < CurrentStates.Count; i++)
                 {
                     if (CurrentStates[i].Invariants != null)
                     {
                         foreach (ClockConstraint constraint in CurrentStates[i].Invariants)
                         {
                             this.DBM.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue, Automata.dbmInfo.dim);
                         }
                     }
                 }

                 // Returns false when the invariants leave no valuation, and callers then drop the
                 // successor. The DBM is changed in place either way.
                 return !DBM.IsEmpty(Automata.dbmInfo.dim);
             }
             else
             {
                 return true;
             }

            //End of delay****
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("The process is:");

            for (int i = 0; i < CurrentStates.Count; i++)
            {
                // The i-th current state is printed under the name of the i-th automaton in
                // ListOfAutomata.
                sb.AppendLine(Automata.ListOfAutomata[i].Name + "@" + CurrentStates[i].Name);
            }

            if (!GlobalEnv.IsEmpty())
            {
                sb.AppendLine();
                sb.AppendLine("The environment is:");
                sb.AppendLine(GlobalEnv.ToString());
            }

            // The zone is printed only when HasOneClock reports false.
            if (!DBM.HasOneClock(Automata.dbmInfo.dim))
            {
                sb.AppendLine();
                sb.AppendLine("The clock zone is:");
                sb.AppendLine(DBM.ToString(Automata.ClockMapping, Automata.dbmInfo.dim));
            }
            return sb.ToString();
        }
        

        public override string GetID()
        {
            if (ConfigID == null)
            {
                // Joins location IDs with $ and appends the zone's ID, and with a non-empty
                // environment passes the whole string through GlobalEnv.GetID. The result is
                // cached, so it should be read only once the states and zone are final, for
                // example after Delay on a new successor.
                ConfigID = CurrentStates[0].ID;
                for (int i = 1; i < CurrentStates.Count; i++)
                {
                    ConfigID += "$" + CurrentStates[i].ID;
                }


                if (GlobalEnv.IsEmpty())
                {
                    ConfigID += DBM.GetID(Automata.dbmInfo.dim);
                }
                else
                {
                    ConfigID = GlobalEnv.GetID(ConfigID + DBM.GetID(Automata.dbmInfo.dim));
                }
            }

            return ConfigID;
        }
        public List<TAConfigurationWithNonZenonessCheck> MoveOneStepLocal()
        {
            // Successors leaving a committed location are kept apart and, if any exist, returned
            // alone, so committed moves take priority.
            List<TAConfigurationWithNonZenonessCheck> commitedStep = new List<TAConfigurationWithNonZenonessCheck>();
            List<TAConfigurationWithNonZenonessCheck> toReturn = new List<TAConfigurationWithNonZenonessCheck>();

            //============For each component====
            for (int i = 0; i < CurrentStates.Count; i++)
            {

                List<Transition> outgoingTransitions = CurrentStates[i].OutgoingTransitions;

                //============Consider each individual transition (single or sync.)====

                foreach (Transition transition in outgoingTransitions)
                {
                    //If it is not input event, i.e., transition is "thrown by process, not catched by process"
                    
                    if (!(transition.Event is ChannelInputEvent))
                    {
                        //============First check guard condition is true/false====
                        //============Check the guard in current env., true means safe to execute====
                        if (transition.GuardCondition != null)
                        {
                            // Input transitions fire only as partners in SyncOutput. A data guard
                            // that evaluates false skips the transition, and the cast expects the
                            // guard to yield a BoolConstant.
                            ExpressionValue TestResult = EvaluatorDenotational.Evaluate(transition.GuardCondition, GlobalEnv);
                            if (!(TestResult as BoolConstant).Value) continue;
                        }
                        //1. Create a local copy of the DBM in the current state

                        NewDBM newDBM = DBM.Clone(Automata.dbmInfo.dim);

                        //2. Adding the clock bound of the chosen transition to the DBM (if any)
                        if (transition.ClockGuardCondition != null)
                        {
                            // Guards go into a clone, so the current DBM stays intact for the
                            // other transitions.
                            foreach (ClockConstraint cc in transition.ClockGuardCondition)
                            {
                                newDBM.AddConstraint(cc.ClockID, cc.Operator, cc.IntValue, Automata.dbmInfo.dim);
                            }
                        }

                        //***-------------------***
                        //3. For output transition (the initiating part of the syncronisation)
                        //4. Update the global environment

                        if (transition.Event is ChannelOutputEvent)
                        {
                            // For an output, the sender's program block runs on a clone of the
                            // environment. SyncOutput then runs the receiver's block on top and
                            // builds its own zone from DBM with both clock guards.
                            Valuation newGlobalEnv = GlobalEnv;


                            if (transition.ProgramBlock != null)
                            {
                                newGlobalEnv = GlobalEnv.GetVariableClone();
                                EvaluatorDenotational.Evaluate(transition.ProgramBlock, newGlobalEnv);

                                if (transition.HasLocalVar)
                                {
                                    // With local variables, only variables already in GlobalEnv
                                    // are kept: a fresh clone takes the updated values for its own
                                    // keys, so variables the block introduced are dropped.
                                    Valuation tempGlobleEnv = GlobalEnv.GetVariableClone();
                                    for (int j = 0; j < tempGlobleEnv.Variables._entries.Length; j++)
                                    {
                                        StringDictionaryEntryWithKey<ExpressionValue> localEntry = tempGlobleEnv.Variables._entries[j];
                                        if (localEntry != null)
                                        {
                                            localEntry.Value = newGlobalEnv.Variables[localEntry.Key];
                                        }
                                    }
                                    newGlobalEnv = tempGlobleEnv;
                                }
                            }

                            SyncOutput(transition, i, GlobalEnv, newGlobalEnv, newDBM, commitedStep, toReturn);
                        }
                        else //not a output transition
                        {
                            // After this emptiness check, IsDelayable is true when the clock at
                            // dim-1, reset on every move, has an upper bound other than 0 in the
                            // guarded zone. It is read before that clock is reset.
                            if (newDBM.IsEmpty(Automata.dbmInfo.dim))
                            {
                                continue;
                            }

                            //***-------------------***
                            //3. Check the delayabilness, resetting
                            bool IsDelayable = (newDBM.GetTimerUpper((short)(Automata.dbmInfo.dim - 1), Automata.dbmInfo.dim) != 0);//>0

                            //4. Reset the silent clock
                            newDBM.Reset((short)(Automata.dbmInfo.dim - 1), Automata.dbmInfo.dim);

                            //5. Reset for local clocks
                            if (transition.ResetClockIDs != null)
                            {
                                foreach (short ResetClockID in transition.ResetClockIDs)
                                {
                                    newDBM.Reset(ResetClockID, Automata.dbmInfo.dim);
                                }
                            }

                            //***-------------------***
                            String eventName = transition.Event.GetEventName(GlobalEnv);
                            // eventID becomes the successor's event, and the name is passed as
                            // hidden event only when it differs from the ID; otherwise null is
                            // passed.
                            String eventID = transition.Event.GetEventID(GlobalEnv);

                            //Newly generated states
                            List<State> toStates = new List<State>(CurrentStates as List<State>);
                            // The location vector is copied, so this successor changes only
                            // component i.
                            toStates[i] = transition.ToState;

                            //***-------------------***
                            //Environment
                            Valuation newGlobalEnv = GlobalEnv;
                            if (transition.ProgramBlock != null)
                            {
                                newGlobalEnv = GlobalEnv.GetVariableClone();
                                EvaluatorDenotational.Evaluate(transition.ProgramBlock, newGlobalEnv);
                                if (transition.HasLocalVar)
                                {
                                    Valuation tempGlobleEnv = GlobalEnv.GetVariableClone();
                                    for (int j = 0; j < tempGlobleEnv.Variables._entries.Length; j++)
                                    {
                                        StringDictionaryEntryWithKey<ExpressionValue> localEntry = tempGlobleEnv.Variables._entries[j];
                                        if (localEntry != null)
                                        {
                                            localEntry.Value = newGlobalEnv.Variables[localEntry.Key];
                                        }
                                    }
                                    newGlobalEnv = tempGlobleEnv;
                                }


                            }

                            TAConfigurationWithNonZenonessCheck toAdd = new TAConfigurationWithNonZenonessCheck(Automata, toStates, eventID, eventID != eventName ? eventName : null, newGlobalEnv, newDBM, transition.ResetClockIDs, IsDelayable);

                            if (AssertionBase.CalculateParticipatingProcess) //Debuging purpose
                            {
                                // Records the moving component's index.
                                toAdd.ParticipatingProcesses = new string[] { i.ToString() };
                            }

                            //***-------------------***
                            //7. Successfully send out the event, call the delay function to check

                            if (toAdd.Delay())
                            {
                                // Delay may shrink or empty the successor's zone, so only
                                // successors that pass it are kept, in commitedStep when the
                                // source location is committed.
                                if (CurrentStates[i].IsCommitted)
                                {
                                    commitedStep.Add(toAdd);
                                }
                                else
                                {
                                    toReturn.Add(toAdd);
                                }
                            }
                        }
                    }
                }
            }

            if (commitedStep.Count > 0)
            {
                return commitedStep;
            }
            else
                return toReturn;
        }

        public void SyncOutput(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, NewDBM newDBM, List<TAConfigurationWithNonZenonessCheck> commitedStep, List<TAConfigurationWithNonZenonessCheck> toReturn)
        {
            //*******************************
            //4. Find an complementory input action in another part of the model
            for (int i = 0; i < CurrentStates.Count; i++)
            {
                //4.0 Avoid self
                if (i == index) continue;

                // Looks in every other component for an input transition whose event ID, evaluated
                // in the environment before the output's block, equals the output's ID. Each match
                // gives its own successor, so one output can yield several.
                State currentState = CurrentStates[i];

                //*******************************
                //4.2 For every outgoing transitions of chosen state
                foreach (Transition outgoingTransition in currentState.OutgoingTransitions)
                {
                    //*******************************
                    //4.3 If there exist a complementary input action to this output action.

                    if (outgoingTransition.Event is ChannelInputEvent)
                    {
                        String eventID = outgoingTransition.Event.GetEventID(currentGlobleEnv);
                        if (transition.Event.GetEventID(currentGlobleEnv) == eventID)
                        {
                            //************
                            if (outgoingTransition.GuardCondition != null)
                            {
                                // The input's data guard is checked in GlobalEnv, before the
                                // output's program block has run.
                                ExpressionValue TestResult = EvaluatorDenotational.Evaluate(outgoingTransition.GuardCondition, GlobalEnv);
                                if (!(TestResult as BoolConstant).Value) continue;
                            }
                            //1. Create a local copy of the DBM in the current state

                            NewDBM synNewDBM = DBM.Clone(Automata.dbmInfo.dim);

                            //2. Adding the clock bound of the chosen transition to the DBM (if any)
                            if (outgoingTransition.ClockGuardCondition != null)
                            {
                                // Both parties' clock guards are intersected on a fresh clone of
                                // DBM.
                                foreach (ClockConstraint cc in outgoingTransition.ClockGuardCondition)
                                {
                                    synNewDBM.AddConstraint(cc.ClockID, cc.Operator, cc.IntValue, Automata.dbmInfo.dim);
                                }
                            }

                            if (transition.ClockGuardCondition != null)
                            {
                                foreach (ClockConstraint cc in transition.ClockGuardCondition)
                                {
                                    synNewDBM.AddConstraint(cc.ClockID, cc.Operator, cc.IntValue, Automata.dbmInfo.dim);
                                }
                            }

                            //,3. Check the delayabilness, resetting
                            //if it is delalyable, then it clock is 0 and ndbm[last][index] = 0,
                            //should reset

                            //not means not not, i.e.,
                            //it should be satisfiable, or not empty
                            if (synNewDBM.IsEmpty(Automata.dbmInfo.dim))
                            {
                                continue;
                            }
                            // Here IsDelayable is true when the upper bound of the clock at dim-1
                            // in the joint zone equals 0.
                            bool IsDelayable = (synNewDBM.GetTimerUpper((short)(Automata.dbmInfo.dim - 1), Automata.dbmInfo.dim) == 0);//change to upper

                            //4. Reset the silent clock

                            synNewDBM.Reset((short)(Automata.dbmInfo.dim - 1), Automata.dbmInfo.dim);

                            //5. Reset for local clocks
                            if (outgoingTransition.ResetClockIDs != null)
                            {
                                // Both parties' reset clocks are applied to the joint zone, the
                                // input's then the output's.
                                foreach (short ResetClockID in outgoingTransition.ResetClockIDs)
                                {
                                    synNewDBM.Reset(ResetClockID, Automata.dbmInfo.dim);
                                }
                            }

                            if (transition.ResetClockIDs != null)
                            {
                                foreach (short ResetClockID in transition.ResetClockIDs)
                                {
                                    synNewDBM.Reset(ResetClockID, Automata.dbmInfo.dim);
                                }
                            }
                            //***-------------------***

                            //Newly generated states
                            List<State> toStates = new List<State>(CurrentStates as List<State>);
                            toStates[index] = transition.ToState;
                            // Both the sender's and the receiver's locations advance in the copied
                            // vector.
                            toStates[i] = outgoingTransition.ToState;

                            //***-------------------***
                            //Environment
                            Valuation newGlobleEnv2 = newGlobleEnv;
                            // The receiver's program block runs after the sender's, on
                            // newGlobleEnv, so it sees the sender's updates. With local variables,
                            // only keys of newGlobleEnv are kept.
                            if (outgoingTransition.ProgramBlock != null)
                            {
                                newGlobleEnv2 = newGlobleEnv.GetVariableClone();
                                EvaluatorDenotational.Evaluate(outgoingTransition.ProgramBlock, newGlobleEnv2);
                                if (outgoingTransition.HasLocalVar)
                                {
                                    Valuation tempGlobleEnv = newGlobleEnv.GetVariableClone();
                                    for (int j = 0; j < tempGlobleEnv.Variables._entries.Length; j++)
                                    {
                                        StringDictionaryEntryWithKey<ExpressionValue> localEntry = tempGlobleEnv.Variables._entries[j];
                                        if (localEntry != null)
                                        {
                                            localEntry.Value = newGlobleEnv2.Variables[localEntry.Key];
                                        }
                                    }
                                    newGlobleEnv2 = tempGlobleEnv;
                                }
                            }

                            //***-------------------***

                            short[] ResetClockLocs;
                            // Merges both reset lists with the output's first, so [1] and [2, 3]
                            // give [1, 2, 3]. When one list is null the other is used as it is,
                            // and when both are null the result is null.
                            if (transition.ResetClockIDs == null)
                            {
                                ResetClockLocs = outgoingTransition.ResetClockIDs;
                            }
                            else
                            {
                                if (outgoingTransition.ResetClockIDs == null)
                                {
                                    ResetClockLocs = transition.ResetClockIDs;
                                }
                                else
                                {
                                    ResetClockLocs = new short[transition.ResetClockIDs.Length + outgoingTransition.ResetClockIDs.Length];
                                    transition.ResetClockIDs.CopyTo(ResetClockLocs, 0);
                                    outgoingTransition.ResetClockIDs.CopyTo(ResetClockLocs, transition.ResetClockIDs.Length);
                                }
                            }

                            // A synchronised move records the input transition's event ID and no
                            // hidden event name.
                            TAConfigurationWithNonZenonessCheck toAdd = new TAConfigurationWithNonZenonessCheck(Automata, toStates, eventID,
                                null, newGlobleEnv2, synNewDBM, ResetClockLocs, IsDelayable);

                            if (AssertionBase.CalculateParticipatingProcess) //Debuging purpose
                            {
                                // Records both the sender and the receiver index.
                                toAdd.ParticipatingProcesses = new string[] { index.ToString(), i.ToString() };
                            }

                            if (toAdd.Delay())
                            {
                                // The move counts as committed if either party leaves a committed
                                // location.
                                if (CurrentStates[index].IsCommitted || currentState.IsCommitted)
                                {
                                    commitedStep.Add(toAdd);
                                }
                                else
                                {
                                    toReturn.Add(toAdd);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
