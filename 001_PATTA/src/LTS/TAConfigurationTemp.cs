/*
 * Holds one explored configuration of a network of timed automata and generates its successors:
 * the current location of each automaton, the variable valuation and a clock zone. Every successor
 * method walks each automaton's outgoing transitions from its current location. It drops input
 * transitions and transitions whose data guard is false, builds a successor for each remaining
 * local transition, and hands each output transition to a matching Sync method. That method pairs
 * the output with an input on the same event ID in another automaton. Steps leaving a committed
 * location are collected apart and, if any exist, are the only ones returned. MakeOneMove and
 * MakeOneMoveWithTrans work on clock zones and filter successors through Delay, while the
 * WithoutDBM variants leave DBM null and key each successor by a Transition that gathers the clock
 * guards and resets for the caller to apply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.LTS;

namespace PAT.TA.LTS
{
    /// <summary>
    ///     Code for storing data for current explored configuration 
    /// </summary>
    public class TAConfigurationTemp : ConfigurationBase
    {
        /// <summary>
        /// The network of automata. Its ListOfAutomata is index-aligned with CurrentStates: entry i
        /// of one belongs to entry i of the other, which ToString relies on when it pairs names.
        /// Its ClockMapping supplies the clock names used to print the zone.
        /// </summary>
        public TimedAutomata Automata;

        /// <summary>
        /// One location per automaton, in the order of Automata.ListOfAutomata. Successor methods
        /// copy this list and replace only the entries of the automata that moved, so a list handed
        /// to a new configuration is not changed again by this class.
        /// </summary>
        public List<State> CurrentStates;

        /// <summary>
        /// Clock zone of this configuration. Delay changes it in place. Configurations built by
        /// MakeOneMoveWithoutDBM and MakeOneMoveWithoutDBMAndAddDummyClock get null here.
        /// </summary>
        public FullDBM DBM;


        /// <summary>
        /// Set to true by Delay and by the dummy-clock methods when any current location is
        /// committed or urgent. No code in this class sets it back to false, so once true it stays
        /// true for this object.
        /// </summary>
        public bool IsTimeFreezing;

        /// <summary>
        /// Cache filled by the first call to GetID; null until then.
        /// </summary>
        public string ConfigID;

        /// <summary>
        /// Builds the starting configuration: each automaton is placed in its InitialState, in list
        /// order, so CurrentStates gets exactly one entry per automaton. The event e becomes Event,
        /// hiddenEvent becomes DisplayName, and the given valuation and zone are stored as passed,
        /// without cloning.
        /// </summary>
        public  TAConfigurationTemp(TimedAutomata interleave, string e, string hiddenEvent , Valuation globalEnv, FullDBM dbm)
        {

            CurrentStates = new List<State>(interleave.ListOfAutomata.Count);
            for(int i=0; i<interleave.ListOfAutomata.Count; i++){
                CurrentStates.Add(interleave.ListOfAutomata[i].InitialState);
            }

            Automata = interleave;
            Event = e;
            DisplayName = hiddenEvent;
            GlobalEnv = globalEnv;
            DBM = dbm;
           
        }

        /// <summary>
        /// Builds a successor from an explicit location list. The list is stored by reference, not
        /// copied, so every caller in this class passes a freshly copied list. ConfigID stays null
        /// and IsTimeFreezing false until later calls set them.
        /// </summary>
        public TAConfigurationTemp(TimedAutomata interleave, List<State> currentStates, string e, string hiddenEvent, Valuation globalEnv, FullDBM dbm)
        {
           
            Automata = interleave;
            CurrentStates = currentStates;
            Event = e;
            DisplayName = hiddenEvent;
            GlobalEnv = globalEnv;
            DBM = dbm;
            
        }

        /// <summary>
        /// Check whether time can elapse
        /// </summary>
        /// <returns></returns>
        public bool Delay()
        {
            // Time is frozen when any automaton sits in a committed or urgent location; the first
            // such location ends the scan.
            for (int i = 0; i < CurrentStates.Count; i++)
            {
                if (CurrentStates[i].IsCommitted)
                {
                    IsTimeFreezing = true;
                    break;
                }
                if (CurrentStates[i].IsUrgent)
                {
                    IsTimeFreezing = true;
                    break;
                }
            }

            // In the frozen case the zone is left untouched and the method returns true, so a
            // frozen configuration is always kept by the successor methods.
            if (!IsTimeFreezing)
            {
                // The zone is first opened upward in time and then cut back by the invariants of
                // every current location. Adding the invariants after the delay keeps only the
                // clock values reachable by waiting while every invariant still holds.
                DBM.Delay();

                for (int i = 0; i < CurrentStates.Count; i++)
                {
                    if (CurrentStates[i].Invariants != null)
                    {
                        foreach(ClockConstraint cons in CurrentStates[i].Invariants)
                        {
                            DBM.AddConstraint(cons.ClockID, cons.Operator, cons.IntValue);
                        }
                    }
                }

                // False when the invariants leave no clock valuation in the zone, which every
                // zone-based successor method uses to drop a successor. Example: a guard x > 7
                // already in the zone followed by an invariant x <= 5 empties it, so Delay returns
                // false.
                return !DBM.IsConstraintNotSatisfied();
            }
            else
            {
                return true;
            }
        }
      
        /// <summary>
        /// Produces a readable dump. It writes one "automaton@location" line per component, such as
        /// P@idle, then the valuation only when it is non-empty, then the zone only when it is
        /// non-empty, printed with the clock names from Automata.ClockMapping.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("The process is:");

            for (int i = 0; i < CurrentStates.Count; i++)
            {
                sb.AppendLine(Automata.ListOfAutomata[i].Name + "@" + CurrentStates[i].Name);
            }

            if (!GlobalEnv.IsEmpty())
            {
                sb.AppendLine();
                sb.AppendLine("The environment is:");
                sb.AppendLine(GlobalEnv.ToString());
            }

            if (!DBM.IsEmpty)
            {   
                sb.AppendLine();
                sb.AppendLine("The clock zone is:");
                sb.AppendLine(DBM.ToString(Automata.ClockMapping));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a key from location Names, not IDs, joined by '$'; for example, two automata at
        /// idle and busy give "idle$busy". When the valuation is non-empty, GlobalEnv.GetID folds
        /// it into the key. The zone is left out and nothing is cached.
        /// </summary>
        public string GetIDNoDBM()
        {
            // Starts from entry 0, so CurrentStates needs at least one entry.
            String ID = CurrentStates[0].Name;
            for (int i = 1; i < CurrentStates.Count; i++)
            {
                ID += "$" + CurrentStates[i].Name;
            }

            if (GlobalEnv.IsEmpty()) return ID;
            else return GlobalEnv.GetID(ID);
        }

        /// <summary>
        /// Convert the current configuration into a string ID
        /// </summary>
        /// <returns></returns>
        public override String GetID()
        {

            // Built once and cached in ConfigID. Changes made afterwards to CurrentStates,
            // GlobalEnv or DBM, for instance by Delay or by reassigning DBM, are not reflected
            // once the cache is filled.
            if (ConfigID == null)
            {
                // Location IDs are joined with '$', so IDs 2 and 7 give "2$7", and the zone's own
                // ID string is appended directly after them.
                ConfigID = CurrentStates[0].ID;
                for (int i = 1; i < CurrentStates.Count; i++)
                {
                    ConfigID += "$" + CurrentStates[i].ID;
                }

                if (GlobalEnv.IsEmpty()) {

                    ConfigID += DBM.GetID();
                } 
                else {
                    // With a non-empty valuation, the combined location-and-zone string is passed
                    // to GlobalEnv.GetID, which builds the final key from it.
                    ConfigID = GlobalEnv.GetID(ConfigID + DBM.GetID());
                }
            }
            return ConfigID;
        }

        /// <summary>
        /// Convert the head part: automata location and global varaible values; this part is used to find in hashtable
        /// </summary>
        /// <returns>Return the converted id</returns>
        public String GetIDHead()
        {

            // Same location-ID join as GetID, but with neither the zone nor caching.
            // Configurations at the same locations with the same valuation but different zones
            // therefore get equal heads.
            String ID = CurrentStates[0].ID;
            for (int i = 1; i < CurrentStates.Count; i++)
            {
                ID += "$" + CurrentStates[i].ID;
            }

            if (!GlobalEnv.IsEmpty())
            {
                ID = GlobalEnv.GetID(ID);
            }
            return ID;
        }

        
        /// <summary>
        /// Compute the configurations reachable in one step; committed steps take priority
        /// </summary>
        /// <returns>Return the next configurations</returns>
        public override IEnumerable<ConfigurationBase> MakeOneMove()
        {

            // Successors leaving a committed location go to commitedStep and all others go to
            // toReturn; only one of the two lists is returned at the end.
            List<TAConfigurationTemp> commitedStep = new List<TAConfigurationTemp>();
            List<TAConfigurationTemp> toReturn = new List<TAConfigurationTemp>();


            //go though the list of states
            for (int i = 0; i < CurrentStates.Count; i++)
            {
                // Each automaton i is tried in turn with every transition out of its current
                // location.
                List<Transition> outgoingTransitions = CurrentStates[i].OutgoingTransitions;

                foreach (Transition trans in outgoingTransitions)
                {
                    // Input transitions never fire alone. They are reached only from the sending
                    // side in SyncOutput, which pairs them with a matching output.
                    if (trans.Event is ChannelInputEvent) continue;

                    if (trans.GuardCondition != null)
                    {

                        // The data guard is evaluated against the current valuation, before any
                        // update of this step, and a false result skips the transition. The result
                        // is read as a BoolConstant, so guards are expected to evaluate to
                        // booleans.
                        ExpressionValue result = EvaluatorDenotational.Evaluate(trans.GuardCondition, GlobalEnv);
                        if (!(result as BoolConstant).Value) continue;
                    }


                    // The zone is cloned for each transition so one transition's guards never
                    // reach another successor or this configuration's own DBM.
                    FullDBM newDBM = DBM.Clone();

                    if (trans.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in trans.ClockGuardCondition)
                        {
                            newDBM.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue);
                        }
                    }

                    //If its an output event, find synchronised input events in another automata in one direction
                    //If its an input event, only calculate when doing one-directional sync
                    if (trans.Event is ChannelOutputEvent)
                    {
                        // For an output, the sender's program block runs first on a clone of the
                        // valuation. The updated valuation is handed to SyncOutput, so the
                        // receiver's update sees the sender's changes.
                        Valuation newGlobleEnv = GlobalEnv;
                        //Execute the update expressions   
                        if (trans.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGlobleEnv);

                            if (trans.HasLocalVar)
                            {
                                // When the block has local variables, a second clone of the old
                                // valuation takes each existing key's value from the evaluated
                                // one. Only variables that existed before the block carry over,
                                // with their values after it.
                                Valuation oldNewGlobleEnv = GlobalEnv.GetVariableClone();
                                for (int j = 0; j < oldNewGlobleEnv.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[j];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }
                                newGlobleEnv = oldNewGlobleEnv;
                            }
                        }

                        // SyncOutput adds one successor for each matching input transition in
                        // another automaton; if none matches, the output yields no successor.
                        SyncOutput(trans, i, GlobalEnv, newGlobleEnv, newDBM, commitedStep, toReturn);

                        
                    }
                    else
                    {
                        // A transition that is neither input nor output fires alone. If its clock
                        // guard leaves the zone empty, it cannot fire from this zone and is
                        // skipped before any reset.
                        if (newDBM.IsConstraintNotSatisfied())
                        {
                            continue;
                        }

                        // Resets come after the emptiness check because the guard must hold on the
                        // clock values before the reset.
                        if (trans.ResetClockIDs != null)
                        {
                            foreach (short clockID in trans.ResetClockIDs)
                            {
                                newDBM.ResetTimer(clockID);
                            }
                        }


                        // Name and ID are both computed against the old valuation. DisplayName is
                        // passed only when they differ and is null otherwise.
                        String eventName = trans.Event.GetEventName(GlobalEnv);
                        String eventID = trans.Event.GetEventID(GlobalEnv);

                        //Now replace a new state in the state representation
                        List<State> newStates = new List<State>(CurrentStates);
                        // Only automaton i moves; the copy keeps every other entry and leaves
                        // CurrentStates itself untouched.
                        newStates[i] = trans.ToState;

                        //Execute the update expressions   
                        Valuation newGlobleEnv = GlobalEnv;
                        if (trans.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGlobleEnv);

                            if (trans.HasLocalVar)
                            {
                                Valuation oldNewGlobleEnv = GlobalEnv.GetVariableClone();
                                for (int j = 0; j < oldNewGlobleEnv.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[j];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }
                                newGlobleEnv = oldNewGlobleEnv;
                            }
                        }

                        // The new configuration gets the cloned and reset zone, which Delay then
                        // changes in place.
                        TAConfigurationTemp newConfig = new TAConfigurationTemp(Automata, newStates, eventID, eventID == eventName ? null : eventName, newGlobleEnv, newDBM);

                        // When participating processes are tracked, the single mover is recorded
                        // by its index as a string, for example "2".
                        if (AssertionBase.CalculateParticipatingProcess)
                            newConfig.ParticipatingProcesses = new string[] { i.ToString() };

                        // Delay lets time pass in the new configuration and applies its
                        // invariants, and successors whose zone becomes empty are dropped. The
                        // bucket depends on whether the source location was committed.
                        if (newConfig.Delay())
                        {                            
                            if (CurrentStates[i].IsCommitted)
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

            // Committed steps take priority: if any exist, the non-committed ones are discarded.
            if (commitedStep.Count > 0)
            {
                return commitedStep;
            }
            else
            {
                // IsDeadLock is assigned only on this branch. It becomes true when both lists are
                // empty and is left as it was when committed steps exist.
                IsDeadLock = toReturn.Count == 0;
                return toReturn;
            }
        }


        /// <summary>
        /// Pairs the output transition of automaton index with each input transition on the same
        /// event ID that leaves the current location of any other automaton, adding one successor
        /// per pair to commitedStep or toReturn. The zone of each pair is rebuilt from a clone of
        /// this configuration's DBM, so every pair starts from the same zone.
        /// </summary>
        public void SyncOutput(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, FullDBM newDBM, List<TAConfigurationTemp> commitedStep, List<TAConfigurationTemp> toReturn)
        {

            for (int j = 0; j < CurrentStates.Count; j++)
            {
                // An automaton is never paired with itself.
                if (j == index) continue;

                State s = CurrentStates[j];

                foreach (Transition trans in s.OutgoingTransitions)
                {
                    if (!(trans.Event is ChannelInputEvent)) continue;

                    String transEventID = trans.Event.GetEventID(currentGlobleEnv);

                    // Both event IDs are evaluated against the valuation before the sender's
                    // update, so a channel whose ID depends on variables matches on their old
                    // values.
                    if (transition.Event.GetEventID(currentGlobleEnv) != transEventID) continue;

                    if (trans.GuardCondition != null)
                    {
                        // The receiver's data guard is also evaluated on GlobalEnv, the valuation
                        // before the sender's update, not on newGlobleEnv.
                        ExpressionValue result = EvaluatorDenotational.Evaluate(trans.GuardCondition, GlobalEnv);
                        if (!(result as BoolConstant).Value) continue;
                    }

                    // Receiver guards and then sender guards are added to one fresh zone, so both
                    // must hold together for the pair to fire.
                    FullDBM currentDBM = DBM.Clone();

                    if (trans.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in trans.ClockGuardCondition)
                        {
                            ClockConstraint con = constraint;
                            currentDBM.AddConstraint(con.ClockID, con.Operator, con.IntValue);
                        }
                    }

                    if (transition.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                        {
                            ClockConstraint con = constraint;
                            currentDBM.AddConstraint(con.ClockID, con.Operator, con.IntValue);
                        }
                    }

                    // An empty zone means no clock values meet both guards, and the pair is
                    // skipped.
                    if (currentDBM.IsConstraintNotSatisfied())
                    {
                        continue;
                    }


                    // The resets of both sides are applied only after the combined guard check,
                    // receiver first and sender second.
                    if (trans.ResetClockIDs != null)
                    {
                        foreach (byte temp in trans.ResetClockIDs)
                        {
                            var clockID = (short) temp;
                            currentDBM.ResetTimer(clockID);
                        }
                    }

                    if (transition.ResetClockIDs != null)
                    {
                        foreach (short clockID in transition.ResetClockIDs)
                        {
                            currentDBM.ResetTimer(clockID);
                        }
                    }

                    //Now replace a new state in the state representation
                    List<State> newStates = new List<State>(CurrentStates);
                    // Both movers are replaced in the copied list: the sender at index and the
                    // receiver at j.
                    newStates[index] = transition.ToState;
                    newStates[j] = trans.ToState;

                    //Execute the update expressions 
                    Valuation newGloble = newGlobleEnv;
                    // The receiver's block runs on a clone of the valuation already updated by the
                    // sender, so sender updates come first and the receiver reads them. The
                    // local-variable copy-back then keeps only the keys present before the
                    // receiver's block.
                    if (trans.ProgramBlock != null)
                    {
                        newGloble = newGlobleEnv.GetVariableClone();
                        EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGloble);

                        if (trans.HasLocalVar)
                        {
                            Valuation oldNewGlobleEnv = newGlobleEnv.GetVariableClone();
                            for (int i = 0; i < oldNewGlobleEnv.Variables._entries.Length; i++)
                            {
                                StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[i];
                                if (entry != null)
                                {
                                    entry.Value = newGloble.Variables[entry.Key];
                                }
                            }
                            newGloble = oldNewGlobleEnv;
                        }
                    }

                    // A synchronised step gets the shared event ID and no separate display name.
                    TAConfigurationTemp newConfig = new TAConfigurationTemp(Automata, newStates, transEventID, null, newGloble, currentDBM);

                    // Both participants are recorded, sender first, for example {"0", "2"}.
                    if (AssertionBase.CalculateParticipatingProcess)
                        newConfig.ParticipatingProcesses = new string[] { index.ToString() , j.ToString() };

                    // As in the local case, Delay acts as the filter on the new zone.
                    if (newConfig.Delay())
                    {
                        // A pair counts as committed when either side leaves a committed location.
                        if (CurrentStates[index].IsCommitted || s.IsCommitted)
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


        /// <summary>
        /// Make one more move without doing DBM stuff to reduce the memory consumption or do the punctuality check
        /// </summary>
        /// <returns></returns>
        public Dictionary<Transition, TAConfigurationTemp> MakeOneMoveWithoutDBM()
        {

            // Same traversal as MakeOneMove but without any zone. There is no emptiness check and
            // no Delay filter, so every transition whose data guard holds yields a successor. Each
            // successor is keyed by a new Transition that holds only the clock guards and resets
            // for the caller to apply.
            Dictionary<Transition, TAConfigurationTemp> commitedStep = new Dictionary<Transition, TAConfigurationTemp>();
            Dictionary<Transition, TAConfigurationTemp> toReturn = new Dictionary<Transition, TAConfigurationTemp>();


            //go though the list of states
            for (int i = 0; i < CurrentStates.Count; i++)
            {
                List<Transition> outgoingTransitions = CurrentStates[i].OutgoingTransitions;

                foreach (Transition trans in outgoingTransitions)
                {
                    if (trans.Event is ChannelInputEvent) continue;

                    if (trans.GuardCondition != null)
                    {

                        ExpressionValue result = EvaluatorDenotational.Evaluate(trans.GuardCondition, GlobalEnv);
                        if (!(result as BoolConstant).Value) continue;
                    }


                    //If its an output event, find synchronised input events in another automata in one direction
                    //If its an input event, only calculate when doing one-directional sync
                    if (trans.Event is ChannelOutputEvent)
                    {
                        Valuation newGloble = GlobalEnv;
                        //Execute the update expressions   
                        if (trans.ProgramBlock != null)
                        {
                            newGloble = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGloble);

                            if (trans.HasLocalVar)
                            {
                                Valuation oldNewGlobleEnv = GlobalEnv.GetVariableClone();
                                for (int j = 0; j < oldNewGlobleEnv.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[j];
                                    if (entry != null)
                                    {
                                        entry.Value = newGloble.Variables[entry.Key];
                                    }
                                }
                                newGloble = oldNewGlobleEnv;
                            }
                        }

                        // SyncOutputWithoutDBM pairs this output with matching inputs and records
                        // their combined guards and resets.
                        SyncOutputWithoutDBM(trans, i, GlobalEnv, newGloble, commitedStep, toReturn);
                       
                    }
                    else
                    {
                        String eventName = trans.Event.GetEventName(GlobalEnv);
                        String eventID = trans.
                        Event.GetEventID(GlobalEnv);

                        //Now replace a new state in the state representation
                        List<State> newStates = new List<State>(CurrentStates);
                        // Only automaton i moves in the copied list.
                        newStates[i] = trans.ToState;

                        //Execute the update expressions                  
                        Valuation newGlobleEnv = GlobalEnv;
                        if (trans.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGlobleEnv);

                            if (trans.HasLocalVar)
                            {
                                Valuation oldNewGlobleEnv = GlobalEnv.GetVariableClone();
                                for (int j = 0; j < oldNewGlobleEnv.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[j];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }
                                newGlobleEnv = oldNewGlobleEnv;
                            }
                        }

                        // The guard array reuses the transition's own ClockConstraint objects
                        // rather than copies.
                        List<ClockConstraint> guards = new List<ClockConstraint>();
                        if (trans.ClockGuardCondition != null)
                        {
                            foreach (ClockConstraint constraint in trans.ClockGuardCondition)
                            {
                                guards.Add(constraint);
                            }
                        }


                        // Reset IDs are deduplicated; for example, resets [1, 3, 1] become [1, 3].
                        List<short> resets = new List<short>();
                        if (trans.ResetClockIDs != null)
                        {
                            foreach (short clockID in trans.ResetClockIDs)
                            {
                                if (!resets.Contains(clockID))
                                {
                                    resets.Add(clockID);
                                }
                            }
                        }

                        // The key Transition is built from the collected guards and resets, with
                        // every other argument null or false. The successor itself gets a null
                        // DBM.
                        Transition newTrans = new Transition(null, null, guards.ToArray(), null, null, false, null, null, null, resets.ToArray());
                        TAConfigurationTemp newConfig = new TAConfigurationTemp(Automata, newStates, eventID, eventID == eventName ? null : eventName, newGlobleEnv, null);

                        if (AssertionBase.CalculateParticipatingProcess)
                            newConfig.ParticipatingProcesses = new string[] { i.ToString() };

                        // The bucket is chosen by whether the source location is committed; no
                        // Delay check applies here.
                        if (CurrentStates[i].IsCommitted)
                        {                            
                            commitedStep.Add(newTrans, newConfig);
                        }
                        else
                        {
                            toReturn.Add(newTrans, newConfig);
                        }
                    }
                }
            }

            // Committed steps take priority here as well, but this method does not assign
            // IsDeadLock.
            if (commitedStep.Count > 0)
            {
                return commitedStep;
            }
            else
            {
                return toReturn;
            }
        }


        /// <summary>
        /// Zone-free counterpart of SyncOutput. It uses the same pairing by event ID, checks the
        /// receiver's data guard on the old valuation and runs the receiver's update after the
        /// sender's, but checks no clocks. The key Transition merges sender guards before receiver
        /// guards and the resets of both sides, sender first, without duplicates.
        /// </summary>
        public void SyncOutputWithoutDBM(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, Dictionary<Transition, TAConfigurationTemp> commitedStep, Dictionary<Transition, TAConfigurationTemp> toReturn)
        {

            for (int j = 0; j < CurrentStates.Count; j++)
            {
                if (j == index) continue;

                State s = CurrentStates[j];

                foreach (Transition trans in s.OutgoingTransitions)
                {
                    if (!(trans.Event is ChannelInputEvent)) continue;

                    // Event IDs are compared on the valuation before the sender's update.
                    String transEventID = trans.Event.GetEventID(currentGlobleEnv);

                    if (transition.Event.GetEventID(currentGlobleEnv) != transEventID) continue;

                    if (trans.GuardCondition != null)
                    {
                        ExpressionValue result = EvaluatorDenotational.Evaluate(trans.GuardCondition, GlobalEnv);
                        if (!(result as BoolConstant).Value) continue;
                    }

                    //Now replace a new state in the state representation
                    List<State> newStates = new List<State>(CurrentStates);
                    // Sender moves at index and receiver at j in a fresh copy of the list.
                    newStates[index] = transition.ToState;
                    newStates[j] = trans.ToState;

                    //Execute the update expressions 
                    Valuation newGloble = newGlobleEnv;
                    if (trans.ProgramBlock != null)
                    {
                        newGloble = newGlobleEnv.GetVariableClone();
                        EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGloble);

                        if (trans.HasLocalVar)
                        {
                            Valuation oldNewGlobleEnv = newGlobleEnv.GetVariableClone();
                            for (int i = 0; i < oldNewGlobleEnv.Variables._entries.Length; i++)
                            {
                                StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[i];
                                if (entry != null)
                                {
                                    entry.Value = newGloble.Variables[entry.Key];
                                }
                            }
                            newGloble = oldNewGlobleEnv;
                        }
                    }

                    // Guards from both sides go into one list, sender first, reusing the original
                    // ClockConstraint objects.
                    List<ClockConstraint> guards = new List<ClockConstraint>();
                    if (transition.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                        {
                            guards.Add(constraint);
                        }
                    }

                    if (trans.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in trans.ClockGuardCondition)
                        {
                            guards.Add(constraint);
                        }
                    }

                    List<short> resets = new List<short> ();
                    if (transition.ResetClockIDs != null)
                    {
                        foreach (short clockID in transition.ResetClockIDs)
                        {
                            // A clock reset by both sides appears once; for example, sender [2]
                            // and receiver [2, 4] give [2, 4].
                            if(!resets.Contains(clockID)){
                                resets.Add(clockID);
                            }
                        }
                    }

                    if (trans.ResetClockIDs != null)
                    {
                        foreach (short clockID in trans.ResetClockIDs)
                        {
                            if (!resets.Contains(clockID))
                            {
                                resets.Add(clockID);
                            }
                        }
                    }

                    Transition newTrans = new Transition(null, null, guards.ToArray(), null, null, false, null, null, null, resets.ToArray());

                    // The successor carries no zone, like the local case.
                    TAConfigurationTemp newConfig = new TAConfigurationTemp(Automata, newStates, transEventID, null, newGloble, null);

                    if (AssertionBase.CalculateParticipatingProcess)
                        newConfig.ParticipatingProcesses = new string[] { index.ToString(), j.ToString() };

                    // A pair counts as committed when either side leaves a committed location.
                    if (CurrentStates[index].IsCommitted || s.IsCommitted)
                    {
                        commitedStep.Add(newTrans, newConfig);
                    }
                    else
                    {
                        toReturn.Add(newTrans, newConfig);
                    }
                }
            }
        }

        /// <summary>
        /// Variant of MakeOneMove that starts from the supplied zone instead of this.DBM and
        /// returns each successor paired with a transition. Local steps are paired with the model
        /// transition itself, and synchronised steps with a Transition merging both sides' guards
        /// and resets. Each kept successor stores the zone after the guards but before resets and
        /// delay. The reset and delayed zone is used only to decide, through Delay, whether the
        /// successor is kept.
        /// </summary>
        public List<KeyValuePair<TAConfigurationTemp, Transition>> MakeOneMoveWithTrans(FullDBM currentDBM)
        {

            List<KeyValuePair<TAConfigurationTemp, Transition>> commitedStep = new List<KeyValuePair<TAConfigurationTemp, Transition>>();
            List<KeyValuePair<TAConfigurationTemp, Transition>> toReturn = new List<KeyValuePair<TAConfigurationTemp, Transition>>();


            //go though the list of states
            for (int i = 0; i < CurrentStates.Count; i++)
            {
                List<Transition> outgoingTransitions = CurrentStates[i].OutgoingTransitions;

                foreach (Transition trans in outgoingTransitions)
                {
                    if (trans.Event is ChannelInputEvent) continue;

                    if (trans.GuardCondition != null)
                    {

                        ExpressionValue result = EvaluatorDenotational.Evaluate(trans.GuardCondition, GlobalEnv);
                        if (!(result as BoolConstant).Value) continue;
                    }


                    // currentDBM itself is never changed, because each transition works on its own
                    // clone.
                    FullDBM newDBM = currentDBM.Clone();

                    if (trans.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in trans.ClockGuardCondition)
                        {
                            newDBM.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue);
                        }
                    }

                    //If its an output event, find synchronised input events in another automata in one direction
                    //If its an input event, only calculate when doing one-directional sync
                    if (trans.Event is ChannelOutputEvent)
                    {
                        Valuation newGlobleEnv = GlobalEnv;
                        //Execute the update expressions   
                        if (trans.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGlobleEnv);

                            if (trans.HasLocalVar)
                            {
                                Valuation oldNewGlobleEnv = GlobalEnv.GetVariableClone();
                                for (int j = 0; j < oldNewGlobleEnv.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[j];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }
                                newGlobleEnv = oldNewGlobleEnv;
                            }
                        }

                        // Only the supplied zone, not this.DBM, is the base for synchronised pairs
                        // too.
                        SyncOutputWithTrans(trans, i, GlobalEnv, newGlobleEnv, newDBM, commitedStep, toReturn, currentDBM);


                    }
                    else
                    {
                        // An empty zone after the guard skips the transition before any reset is
                        // applied.
                        if (newDBM.IsConstraintNotSatisfied())
                        {
                            continue;
                        }

                        //Just take one single time transitioin per step
                        FullDBM newDBM2 = newDBM.Clone();
                        // Resets go into a second clone, newDBM2, so newDBM keeps the zone right
                        // after the guards.
                        if (trans.ResetClockIDs != null)
                        {
                            foreach (short clockID in trans.ResetClockIDs)
                            {
                                newDBM2.ResetTimer(clockID);
                            }
                        }

                        String eventName = trans.Event.GetEventName(GlobalEnv);
                        String eventID = trans.Event.GetEventID(GlobalEnv);

                        //Now replace a new state in the state representation
                        List<State> newStates = new List<State>(CurrentStates);
                        // Only automaton i moves; the other locations are copied unchanged.
                        newStates[i] = trans.ToState;
                        
                        //Execute the update expressions   
                        Valuation newGlobleEnv = GlobalEnv;
                        if (trans.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGlobleEnv);

                            if (trans.HasLocalVar)
                            {
                                Valuation oldNewGlobleEnv = GlobalEnv.GetVariableClone();
                                for (int j = 0; j < oldNewGlobleEnv.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[j];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }
                                newGlobleEnv = oldNewGlobleEnv;
                            }
                        }

                        // The successor is first built with the reset zone so that Delay checks
                        // time passage and invariants from the clock values after the reset.
                        TAConfigurationTemp newConfig = new TAConfigurationTemp(Automata, newStates, eventID, eventID == eventName ? null : eventName, newGlobleEnv, newDBM2);

                        if (AssertionBase.CalculateParticipatingProcess)
                            newConfig.ParticipatingProcesses = new string[] { i.ToString() };

                        // Delay changes only newDBM2 here and serves purely as the filter; newDBM2
                        // is discarded once the DBM is swapped below.
                        if (newConfig.Delay())
                        {
                            if (CurrentStates[i].IsCommitted)
                            {
                                newConfig.DBM = newDBM;//We need a new DBM that can store both timed transition and non-discrete transitions
                                commitedStep.Add(new KeyValuePair<TAConfigurationTemp, Transition>(newConfig, trans));
                            }
                            else
                            {
                                newConfig.DBM = newDBM;//We need a new DBM that can store both timed transition and non-discrete transitions
                                toReturn.Add(new KeyValuePair<TAConfigurationTemp, Transition>(newConfig, trans));
                            }
                        }
                    }
                }
            }

            // Committed steps take priority over all others.
            if (commitedStep.Count > 0)
            {
                return commitedStep;
            }
            else
            {
                // IsDeadLock becomes true only when neither list holds a pair.
                IsDeadLock = toReturn.Count == 0;
                return toReturn;
            }
        }


        /// <summary>
        /// Counterpart of SyncOutput for MakeOneMoveWithTrans. It starts each pair from a clone of
        /// the supplied currentDBM, applies both sides' guards and then the resets in a further
        /// clone. It returns each kept successor together with a merged Transition of both sides'
        /// guards and resets.
        /// </summary>
        public void SyncOutputWithTrans(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, FullDBM newDBM, List<KeyValuePair<TAConfigurationTemp, Transition>> commitedStep, List<KeyValuePair<TAConfigurationTemp, Transition>> toReturn, FullDBM currentDBM)
        {

            for (int j = 0; j < CurrentStates.Count; j++)
            {
                if (j == index) continue;

                State s = CurrentStates[j];

                foreach (Transition trans in s.OutgoingTransitions)
                {
                    if (!(trans.Event is ChannelInputEvent)) continue;

                    String transEventID = trans.Event.GetEventID(currentGlobleEnv);

                    // Matching uses event IDs evaluated on the valuation before the sender's
                    // update.
                    if (transition.Event.GetEventID(currentGlobleEnv) != transEventID) continue;

                    if (trans.GuardCondition != null)
                    {
                        // The receiver's data guard is evaluated on GlobalEnv, before the sender's
                        // update.
                        ExpressionValue result = EvaluatorDenotational.Evaluate(trans.GuardCondition, GlobalEnv);
                        if (!(result as BoolConstant).Value) continue;
                    }

                    // Each pair starts from a fresh clone of currentDBM, the caller's zone, not
                    // this configuration's DBM.
                    FullDBM currentDBM2 = currentDBM.Clone();

                    if (trans.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in trans.ClockGuardCondition)
                        {
                            ClockConstraint con = constraint;
                            currentDBM2.AddConstraint(con.ClockID, con.Operator, con.IntValue);
                        }
                    }

                    if (transition.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                        {
                            ClockConstraint con = constraint;
                            currentDBM2.AddConstraint(con.ClockID, con.Operator, con.IntValue);
                        }
                    }

                    // The pair is skipped when no clock values satisfy both sides' guards
                    // together.
                    if (currentDBM2.IsConstraintNotSatisfied())
                    {
                        continue;
                    }


                    //Just take one single time transition here per possible step
                    FullDBM currentDBM4 = currentDBM2.Clone();
                    // currentDBM4 takes the receiver's resets and then the sender's, while
                    // currentDBM2 keeps the guarded zone before resets.
                    if (trans.ResetClockIDs != null)
                    {
                        foreach (byte temp in trans.ResetClockIDs)
                        {
                            short clockID = (short)temp;
                            currentDBM4.ResetTimer(clockID);
                        }
                    }

                    if (transition.ResetClockIDs != null)
                    {
                        foreach (short clockID in transition.ResetClockIDs)
                        {
                            currentDBM4.ResetTimer(clockID);
                        }
                    }


                 
            


                    // The merged guard list puts sender guards first and receiver guards second.
                    List<ClockConstraint> guards = new List<ClockConstraint>();
                    if (transition.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                        {
                            guards.Add(constraint);
                        }
                    }

                    if (trans.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in trans.ClockGuardCondition)
                        {
                            guards.Add(constraint);
                        }
                    }


                    // Resets of both sides are merged without duplicates, sender first; for
                    // example, [1] and [1, 3] give [1, 3].
                    List<short> resets = new List<short>();
                    if (transition.ResetClockIDs != null)
                    {
                        foreach (short clockID in transition.ResetClockIDs)
                        {
                            if (!resets.Contains(clockID))
                            {
                                resets.Add(clockID);
                            }
                        }
                    }

                    if (trans.ResetClockIDs != null)
                    {
                        foreach (short clockID in trans.ResetClockIDs)
                        {
                            if (!resets.Contains(clockID))
                            {
                                resets.Add(clockID);
                            }
                        }
                    }

                    // This merged Transition, not the receiver's model transition, is what the
                    // caller gets with the successor.
                    Transition newTrans = new Transition(null, null, guards.ToArray(), null, null, false, null, null, null, resets.ToArray());

                    //Now replace a new state in the state representation
                    List<State> newStates = new List<State>(CurrentStates);
                    // Sender moves at index and receiver at j in a fresh copy of the list.
                    newStates[index] = transition.ToState;
                    newStates[j] = trans.ToState;

                    //Execute the update expressions 
                    Valuation newGloble = newGlobleEnv;
                    if (trans.ProgramBlock != null)
                    {
                        newGloble = newGlobleEnv.GetVariableClone();
                        EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGloble);

                        if (trans.HasLocalVar)
                        {
                            Valuation oldNewGlobleEnv = newGlobleEnv.GetVariableClone();
                            for (int i = 0; i < oldNewGlobleEnv.Variables._entries.Length; i++)
                            {
                                StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[i];
                                if (entry != null)
                                {
                                    entry.Value = newGloble.Variables[entry.Key];
                                }
                            }
                            newGloble = oldNewGlobleEnv;
                        }
                    }

                    // Built with the reset zone so Delay checks the successor from the clock
                    // values after the reset.
                    TAConfigurationTemp newConfig = new TAConfigurationTemp(Automata, newStates, transEventID, null, newGloble, currentDBM4);

                    
                    if (AssertionBase.CalculateParticipatingProcess)
                        newConfig.ParticipatingProcesses = new string[] { index.ToString(), j.ToString() };

                    // Delay acts only as the filter; every kept successor then gets currentDBM2 in
                    // place of the delayed zone.
                    if (newConfig.Delay())
                    {
                        // Either side leaving a committed location makes the pair committed.
                        if (CurrentStates[index].IsCommitted || s.IsCommitted)
                        {
                            //Need a new one to store the non-time transition
                            newConfig.DBM = currentDBM2;
                            commitedStep.Add(new KeyValuePair<TAConfigurationTemp, Transition>(newConfig, newTrans));
                        }
                        else
                        {
                           //Need a new one to store the non-time transition
                            newConfig.DBM = currentDBM2;
                            toReturn.Add(new KeyValuePair<TAConfigurationTemp, Transition>(newConfig, newTrans));
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Like MakeOneMoveWithoutDBM, but it can add a dummy clock to the key Transition of every
        /// successor; a dummyClockID of -1 turns this off. Guards are copied into new
        /// ClockConstraint objects with a null first argument instead of being shared with the
        /// model's transitions.
        /// </summary>
        public Dictionary<Transition, TAConfigurationTemp> MakeOneMoveWithoutDBMAndAddDummyClock(short dummyClockID)
        {

            Dictionary<Transition, TAConfigurationTemp> commitedStep = new Dictionary<Transition, TAConfigurationTemp>();
            Dictionary<Transition, TAConfigurationTemp> toReturn = new Dictionary<Transition, TAConfigurationTemp>();


            //go though the list of states
            for (int i = 0; i < CurrentStates.Count; i++)
            {
                List<Transition> outgoingTransitions = CurrentStates[i].OutgoingTransitions;

                foreach (Transition trans in outgoingTransitions)
                {
                    if (trans.Event is ChannelInputEvent) continue;

                    if (trans.GuardCondition != null)
                    {

                        ExpressionValue result = EvaluatorDenotational.Evaluate(trans.GuardCondition, GlobalEnv);
                        if (!(result as BoolConstant).Value) continue;
                    }


                    //If its an output event, find synchronised input events in another automata in one direction
                    //If its an input event, only calculate when doing one-directional sync
                    if (trans.Event is ChannelOutputEvent)
                    {
                        // Sender's update runs first, as in the other variants, and its result is
                        // passed on.
                        Valuation newGloble = GlobalEnv;
                        //Execute the update expressions   
                        if (trans.ProgramBlock != null)
                        {
                            newGloble = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGloble);

                            if (trans.HasLocalVar)
                            {
                                Valuation oldNewGlobleEnv = GlobalEnv.GetVariableClone();
                                for (int j = 0; j < oldNewGlobleEnv.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[j];
                                    if (entry != null)
                                    {
                                        entry.Value = newGloble.Variables[entry.Key];
                                    }
                                }
                                newGloble = oldNewGlobleEnv;
                            }
                        }

                        // The dummy clock ID is passed on so synchronised steps get the same extra
                        // guard and reset.
                        SyncOutputWithoutDBMAndAddDummyClock(trans, i, GlobalEnv, newGloble, commitedStep, toReturn, dummyClockID);


                    }
                    else
                    {
                        String eventName = trans.Event.GetEventName(GlobalEnv);
                        String eventID = trans.Event.GetEventID(GlobalEnv);

                        //Now replace a new state in the state representation
                        List<State> newStates = new List<State>(CurrentStates);
                        // Only automaton i moves in the copied list.
                        newStates[i] = trans.ToState;

                        //Execute the update expressions                  
                        Valuation newGlobleEnv = GlobalEnv;
                        if (trans.ProgramBlock != null)
                        {
                            newGlobleEnv = GlobalEnv.GetVariableClone();
                            EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGlobleEnv);

                            if (trans.HasLocalVar)
                            {
                                Valuation oldNewGlobleEnv = GlobalEnv.GetVariableClone();
                                for (int j = 0; j < oldNewGlobleEnv.Variables._entries.Length; j++)
                                {
                                    StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[j];
                                    if (entry != null)
                                    {
                                        entry.Value = newGlobleEnv.Variables[entry.Key];
                                    }
                                }
                                newGlobleEnv = oldNewGlobleEnv;
                            }
                        }

                        List<ClockConstraint> guards = new List<ClockConstraint>();
                        if (trans.ClockGuardCondition != null)
                        {
                            foreach (ClockConstraint constraint in trans.ClockGuardCondition)
                            {
                                // Each guard is a new ClockConstraint with the same clock,
                                // operator and bound.
                                guards.Add(new ClockConstraint(null, constraint.ClockID, constraint.Operator, constraint.IntValue));
                            }
                        }


                        // The frozen check looks at the source configuration's locations, not the
                        // target's, and sets this configuration's IsTimeFreezing. The scan stops
                        // at the first committed or urgent location.
                        if (dummyClockID != -1)
                        {
                            //Check if there are committed or urgent states
                            for (int j = 0; j < CurrentStates.Count; j++)
                            {
                                if (CurrentStates[j].IsCommitted)
                                {
                                    IsTimeFreezing = true;
                                    break;
                                }
                                if (CurrentStates[j].IsUrgent)
                                {
                                    IsTimeFreezing = true;
                                    break;
                                }
                            }

                            // When time is frozen, the dummy clock gets a guard of at most 0.
                            if (IsTimeFreezing)
                            {
                                // Example: with dummy clock 5 and an urgent location in the
                                // source, the key gets the guard clock 5 <= 0. Because every step
                                // built here also resets clock 5, that guard holds only if no time
                                // has passed since a previous such step reset it.
                                ClockConstraint constraint = new ClockConstraint(null, dummyClockID, TimerOperationType.LessThanOrEqualTo, 0);
                                guards.Add(constraint);
                            }
                        }




                        List<short> resets = new List<short>();
                        if (trans.ResetClockIDs != null)
                        {
                            foreach (short clockID in trans.ResetClockIDs)
                            {
                                if (!resets.Contains(clockID))
                                {
                                    resets.Add(clockID);
                                }
                            }
                        }

                        // The dummy clock is appended after the deduplicated resets without a
                        // Contains check, so every successor resets it; for example, resets [1]
                        // with dummy 5 give [1, 5].
                        if (dummyClockID != -1)
                        {
                            resets.Add(dummyClockID); 
                        }

                        Transition newTrans = new Transition(null, null, guards.ToArray(), null, null, false, null, null, null, resets.ToArray());
                        // The successor carries a null zone, and its clock behaviour is expressed
                        // only through the key Transition.
                        TAConfigurationTemp newConfig = new TAConfigurationTemp(Automata, newStates, eventID, eventID == eventName ? null : eventName, newGlobleEnv, null);

                        if (AssertionBase.CalculateParticipatingProcess)
                            newConfig.ParticipatingProcesses = new string[] { i.ToString() };

                        // The bucket is chosen by whether the source location is committed.
                        if (CurrentStates[i].IsCommitted)
                        {
                            commitedStep.Add(newTrans, newConfig);
                        }
                        else
                        {
                            toReturn.Add(newTrans, newConfig);
                        }
                    }
                }
            }

            // Committed steps take priority; IsDeadLock is not assigned here.
            if (commitedStep.Count > 0)
            {
                return commitedStep;
            }
            else
            {
                return toReturn;
            }
        }


        /// <summary>
        /// Synchronising counterpart used by MakeOneMoveWithoutDBMAndAddDummyClock. It pairs the
        /// output with matching inputs like SyncOutputWithoutDBM, copies both sides' guards into
        /// new ClockConstraint objects with the sender's first, and applies the same dummy-clock
        /// guard and reset as the local case.
        /// </summary>
        public void SyncOutputWithoutDBMAndAddDummyClock(Transition transition, int index, Valuation currentGlobleEnv, Valuation newGlobleEnv, Dictionary<Transition, TAConfigurationTemp> commitedStep, Dictionary<Transition, TAConfigurationTemp> toReturn, short dummyClockID)
        {

            for (int j = 0; j < CurrentStates.Count; j++)
            {
                if (j == index) continue;

                State s = CurrentStates[j];

                foreach (Transition trans in s.OutgoingTransitions)
                {
                    if (!(trans.Event is ChannelInputEvent)) continue;

                    String transEventID = trans.Event.GetEventID(currentGlobleEnv);

                    // Pairs match on event IDs evaluated against the valuation before the sender's
                    // update.
                    if (transition.Event.GetEventID(currentGlobleEnv) != transEventID) continue;

                    if (trans.GuardCondition != null)
                    {
                        // The receiver's data guard also sees the valuation before the sender's
                        // update.
                        ExpressionValue result = EvaluatorDenotational.Evaluate(trans.GuardCondition, GlobalEnv);
                        if (!(result as BoolConstant).Value) continue;
                    }

                    //Now replace a new state in the state representation
                    List<State> newStates = new List<State>(CurrentStates);
                    // Sender moves at index and receiver at j in a fresh copy of the list.
                    newStates[index] = transition.ToState;
                    newStates[j] = trans.ToState;

                    //Execute the update expressions 
                    Valuation newGloble = newGlobleEnv;
                    // The receiver's update runs on a clone of the sender-updated valuation, so
                    // the sender's changes come first.
                    if (trans.ProgramBlock != null)
                    {
                        newGloble = newGlobleEnv.GetVariableClone();
                        EvaluatorDenotational.Evaluate(trans.ProgramBlock, newGloble);

                        if (trans.HasLocalVar)
                        {
                            Valuation oldNewGlobleEnv = newGlobleEnv.GetVariableClone();
                            for (int i = 0; i < oldNewGlobleEnv.Variables._entries.Length; i++)
                            {
                                StringDictionaryEntryWithKey<ExpressionValue> entry = oldNewGlobleEnv.Variables._entries[i];
                                if (entry != null)
                                {
                                    entry.Value = newGloble.Variables[entry.Key];
                                }
                            }
                            newGloble = oldNewGlobleEnv;
                        }
                    }

                    List<ClockConstraint> guards = new List<ClockConstraint>();
                    if (transition.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                        {
                            guards.Add(new ClockConstraint(null, constraint.ClockID, constraint.Operator, constraint.IntValue));
                        }
                    }

                    if (trans.ClockGuardCondition != null)
                    {
                        foreach (ClockConstraint constraint in trans.ClockGuardCondition)
                        {
                            guards.Add(new ClockConstraint(null, constraint.ClockID, constraint.Operator, constraint.IntValue));
                        }
                    }

                    // As in the local case, frozen time is judged from the source locations and
                    // recorded on this configuration, so the same answer applies to every pair.
                    if (dummyClockID != -1)
                    {
                        //Check if there are committed or urgent states
                        for (int i = 0; i < CurrentStates.Count; i++)
                        {
                            if (CurrentStates[i].IsCommitted)
                            {
                                IsTimeFreezing = true;
                                break;
                            }
                            if (CurrentStates[i].IsUrgent)
                            {
                                IsTimeFreezing = true;
                                break;
                            }
                        }

                        if (IsTimeFreezing)
                        {
                            // If frozen, the pair's key gets the dummy-clock guard of at most 0,
                            // as for local steps.
                            ClockConstraint constraint = new ClockConstraint(null, dummyClockID, TimerOperationType.LessThanOrEqualTo, 0);
                            guards.Add(constraint);
                        }
                    }




                    // Resets of both sides are merged without duplicates, sender first.
                    List<short> resets = new List<short>();
                    if (transition.ResetClockIDs != null)
                    {
                        foreach (short clockID in transition.ResetClockIDs)
                        {
                            if (!resets.Contains(clockID))
                            {
                                resets.Add(clockID);
                            }
                        }
                    }

                    if (trans.ResetClockIDs != null)
                    {
                        foreach (short clockID in trans.ResetClockIDs)
                        {
                            if (!resets.Contains(clockID))
                            {
                                resets.Add(clockID);
                            }
                        }
                    }

                    // The dummy clock is appended unconditionally when enabled, so every
                    // synchronised successor resets it as well.
                    if (dummyClockID != -1)
                    {
                        resets.Add(dummyClockID);
                    }

                    Transition newTrans = new Transition(null, null, guards.ToArray(), null, null, false, null, null, null, resets.ToArray());

                    TAConfigurationTemp newConfig = new TAConfigurationTemp(Automata, newStates, transEventID, null, newGloble, null);

                    if (AssertionBase.CalculateParticipatingProcess)
                        newConfig.ParticipatingProcesses = new string[] { index.ToString(), j.ToString() };

                    // A pair counts as committed when either side leaves a committed location.
                    if (CurrentStates[index].IsCommitted || s.IsCommitted)
                    {
                        commitedStep.Add(newTrans, newConfig);
                    }
                    else
                    {
                        toReturn.Add(newTrans, newConfig);
                    }
                }
            }
        }
    }
}
