using System;
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Ultility;
using PAT.TA.LTS;

namespace PAT.TA.Assertions
{
    public class TimedAutomatonEmptiness
    {
        /// <summary>
        /// Assertion whose VerificationOutput receives the verdict and visit count, and whose BA
        /// supplies the Büchi successor states.
        /// </summary>
        public TAAssertionLTL assertion;
        /// <summary>
        /// Incremented on every CheckSCC entry, including repeat visits of a state, and used both
        /// as the DFS number and as the reported state count.
        /// </summary>
        public int count = 0;
        /// <summary>
        /// Candidate component roots, each carrying the Büchi conditions, bounded clocks and reset
        /// clocks gathered so far, plus the bounds and resets of the edge that entered it.
        /// </summary>
        public Stack<SCCInfo> Roots = new Stack<SCCInfo>();
        /// <summary>
        /// States visited in the current search that are not yet assigned to a closed component;
        /// CloseSCC pops them down to the component root.
        /// </summary>
        public Stack<GZGConfiguration> Active = new Stack<GZGConfiguration>();
        /// <summary>
        /// States reached over edges that bound a blocked clock, deferred until a CloseSCC drains
        /// them; a null entry marks where one drain's portion starts.
        /// </summary>
        public Stack<GZGConfiguration> Todo = new Stack<GZGConfiguration>();
        public StringHashTable TodoInString = new StringHashTable(PAT.Common.Classes.Ultility.Ultility.MC_INITIAL_SIZE);
        /// <summary>
        /// Per-state DFS number and flags keyed by GetID: opened is true while the state is on
        /// Active, explore marks states of a closed component that must be searched again.
        /// </summary>
        public StringDictionary<StateInfo> stateInfos = new StringDictionary<StateInfo>(PAT.Common.Classes.Ultility.Ultility.MC_INITIAL_SIZE);
        /// <summary>
        /// Starts true and is cleared once MergeSCC finds an accepting merged component; nothing
        /// sets it back.
        /// </summary>
        private bool isEmpty = true;
        /// <summary>
        /// Maps state IDs to small sequential numbers used only in the console trace.
        /// </summary>
        private StringDictionary<int> stateIndex = new StringDictionary<int>();
        public TimedAutomatonEmptiness(TAAssertionLTL assertion)
        {
            this.assertion = assertion;
        }
        /// <summary>
        /// Runs the whole search from the initial model configuration and LTL state; INVALID is
        /// written during the search when a merge succeeds, VALID only here if none did.
        /// </summary>
        public void EmptinessCheck(TAConfiguration initModel, string initLTL)
        {
            // Every clock index from 1 to dim-1 starts in the may-be-zero set; index 0 is skipped,
            // as in every clock loop in this class. With dim 3 this gives {1, 2}.
            HashSet<short> bounds = new HashSet<short>();
            for (short i = 1; i < initModel.Automata.dbmInfo.dim; i++)
            {
                bounds.Add(i);
            }
            // The root call has no entering edge, so its incoming bounds and resets are empty, and
            // no clock is blocked yet.
            CheckSCC(new GZGConfiguration(initModel,initLTL, bounds), new HashSet<short>(), new HashSet<short>(), new HashSet<short>());
            if (isEmpty)
            {
                assertion.VerificationOutput.VerificationResult = VerificationResultType.VALID;
                assertion.VerificationOutput.NoOfStates = count;
            }
        }
        /// <summary>
        /// Visits s, explores its successors depth-first, and closes s's component if s is still
        /// its root afterwards. inUpperBounds and inResets describe the edge that led here and are
        /// stored on the root entry; blk holds clocks whose bounding edges must not be followed in
        /// this pass.
        /// </summary>
        private void CheckSCC(GZGConfiguration s, HashSet<short> inUpperBounds, HashSet<short> inResets, HashSet<short> blk)
        {
            string idOfS = s.GetID();
            StateInfo si = new StateInfo();
            // A state seen before is renumbered and reopened rather than skipped, which is how
            // CloseSCC's second pass visits a component again with a larger blk.
            if (!stateInfos.ContainsKey(idOfS))
            {
                count++;
                si.dfsnum = count;
                si.opened = true;
                si.explore = false;
                stateInfos.Add(idOfS, si);
            }
            else{
                si = stateInfos.GetContainsKey(idOfS);
                count++;
                si.dfsnum = count;
                si.opened = true;
                si.explore = false;
                stateInfos.SetValue(idOfS,si);
            }
            // Each visited state starts as its own candidate component, with its own Büchi
            // conditions and no bounded or reset clocks yet.
            Roots.Push(new SCCInfo(s,s.GetBuchiConds(),new HashSet<short>(),new HashSet<short>(), inUpperBounds, inResets));
            Active.Push(s);
            List <TransitionInfo> transitionInfos = new List<TransitionInfo>();
            // ts and transitionInfos are filled in parallel, so index i of one describes the edge
            // leading to index i of the other.
            List <GZGConfiguration> ts = MakeOneMove(s,transitionInfos);
            for (int i = 0; i < ts.Count; i++)
			{
                GZGConfiguration t = ts[i];
                TransitionInfo ti = transitionInfos[i];
                Console.Write(GetStateIndex(s));
                string idOfT = t.GetID();
			    if (NumberElementOfIntersection(ti.upperBounds, blk) > 0) {
			        Console.WriteLine("-/->" + GetStateIndex(t));
			        if (!TodoInString.ContainsKey(idOfT))
			        {
			            Todo.Push(t);
			            TodoInString.Add(idOfT);
			        }
			    }
			    else{
			        Console.WriteLine("-->" + GetStateIndex(t));
			        StateInfo ti2 = new StateInfo();
                    if(stateInfos.ContainsKey(idOfT)){
                        ti2 = stateInfos.GetContainsKey(idOfT);
                    }
                    // An opened target is still on Active, so this edge closes a cycle and the
                    // components between it and s are merged; otherwise the target is searched
                    // recursively with this edge's bounds and resets.
                    if(ti2.opened){
                        bool stillEmpty = MergeSCC(ti.upperBounds, ti.resets, idOfT);
			            // A false result means the merged component has both Büchi conditions and
			            // resets every clock it bounds; the verdict and count are recorded but the
			            // search continues.
			            if(!stillEmpty){
			                Console.WriteLine("Not Empty!");
			                isEmpty = stillEmpty;
			                assertion.VerificationOutput.VerificationResult = VerificationResultType.INVALID;
			                assertion.VerificationOutput.NoOfStates = count;
			            }
			        }
			        else{
			            CheckSCC(t, ti.upperBounds, ti.resets, blk);
			        }
			    }
		    }
		    Console.WriteLine("-------------------");
		    // s closes its component only if no merge pulled it under an older root, since a merge
		    // leaves an earlier state on top.
		    SCCInfo top = Roots.Peek();
		    if (s.GetID() == top.s.GetID()) {
		        CloseSCC(blk);
		    }
	    }

        /// <summary>
        /// Collapses every root whose DFS number exceeds the target's into the nearest root at or
        /// below it, and returns false when the result is accepting. The edge's own bounds and
        /// resets seed b and r. Example: the edge bounds clock 1, an absorbed root resets clock 1,
        /// and C ends with two conditions; b {1} is a subset of r {1}, so the method returns false.
        /// </summary>
        private bool MergeSCC(HashSet<short> inUpperBounds, HashSet<short> inResets, string idOfT) {
            HashSet< byte> C = new HashSet<byte>();
            HashSet<short> b = new HashSet<short>(inUpperBounds);
            HashSet<short> r = new HashSet<short>(inResets);
            int t = stateInfos.GetContainsKey(idOfT).dfsnum;
            SCCInfo sccInfo = Roots.Pop();
            string s = sccInfo.s.GetID();
            StateInfo si = stateInfos.GetContainsKey(s);
            while(si.dfsnum > t){
                Console.Write("Merge "+ GetStateIndex(sccInfo.s) + ",");
                C.UnionWith(sccInfo.buchiConditions);
                b.UnionWith(sccInfo.upperBounds);
                // Absorbed roots lie inside the cycle, so the edges that entered them count as
                // internal edges too.
                b.UnionWith(sccInfo.inUpperBounds);
                r.UnionWith(sccInfo.resets);
                r.UnionWith(sccInfo.inResets);
                sccInfo = Roots.Pop();
                s = sccInfo.s.GetID();
                si = stateInfos.GetContainsKey(s);
            }
            // The surviving root keeps its own entering edge as inUpperBounds and inResets,
            // because that edge comes from outside the merged component.
            Console.WriteLine("Merge: -->" + GetStateIndex(sccInfo.s));
            C.UnionWith(sccInfo.buchiConditions);
            b.UnionWith(sccInfo.upperBounds);
            r.UnionWith(sccInfo.resets);
            Roots.Push(new SCCInfo(sccInfo.s, C, b, r, sccInfo.inUpperBounds, sccInfo.inResets)); 
            // Accepting needs exactly two distinct Büchi conditions in C and every bounded clock
            // also reset somewhere in the component.
            bool k =C.Count == 2 && b.IsSubsetOf(r);
            return !k;
	    }
        
        /// <summary>
        /// Pops the finished component from Roots and its states from Active. If the component has
        /// both conditions but some bounded clock is never reset, its states are searched again
        /// with those clocks added to blk, so only cycles avoiding edges that bound them are
        /// followed.
        /// </summary>
        private void CloseSCC(HashSet<short> blk)
        {
            SCCInfo sccInfo = Roots.Pop();
            string idOfS = sccInfo.s.GetID();
            Console.WriteLine("Close " + GetStateIndex(sccInfo.s));
            // Example: conditions {a, b}, upperBounds {1, 2}, resets {1}; clock 2 is bounded but
            // never reset, so the flag is true and clock 2 joins blk below.
            bool hasExternalTrans = sccInfo.buchiConditions.Count == 2 && !sccInfo.upperBounds.IsSubsetOf(sccInfo.resets);
            GZGConfiguration u;
            string idOfU;
            // Active holds the component's states above and including its root, so popping until
            // the root's ID appears removes this component's states.
            do
            {
                u = Active.Pop();
                idOfU = u.GetID();
                StateInfo si2 = stateInfos.GetContainsKey(idOfU);
			    si2.opened = false;
			    if(hasExternalTrans){
				    si2.explore = true;
			    }
            } while(idOfU != idOfS);
		    if(hasExternalTrans){
			    Todo.Push(null);
			    Todo.Push(sccInfo.s);
			    TodoInString.Add(idOfS);
                while(Todo.Peek()!=null){
				    GZGConfiguration t = Todo.Pop();
                    string idOfT = t.GetID();
				    StateInfo si3 = stateInfos.GetContainsKey(idOfT);
				    if(si3.explore){
                        // The new pass has no entering edge and blocks the old blk plus the clocks
                        // this component bounds but never resets.
                        CheckSCC(t, new HashSet<short>(), new HashSet<short>(), new HashSet<short>(blk.Union(sccInfo.upperBounds.Except(sccInfo.resets))));
				    }
				    TodoInString.Remove(idOfT);
			    }
			    Todo.Pop();
		    }
	    }
         
        /// <summary>
        /// Counts the elements of set1 that are also in set2; callers only test whether the result
        /// is positive.
        /// </summary>
        private int NumberElementOfIntersection(HashSet<short> set1,HashSet<short> set2){
            int count = 0;
            foreach (short key in set1)
            {
                if(set2.Contains(key)){
                    count++;
                }
            }
            return count;
	    }

        /// <summary>
        /// Returns the trace number for a state ID, assigning the next number on first sight, so
        /// the first state printed is 0.
        /// </summary>
        private int GetStateIndex(GZGConfiguration currentState)
        {
            string hash = currentState.GetID();
            int index ;
            if(stateIndex.ContainsKey(hash)){
                index = stateIndex.GetContainsKey(hash);
            }
            else{
                index = stateIndex.Count;
                stateIndex.Add(hash,index);
            }
            return index;
        }
  

        /// <summary>
        /// Builds product successors: each model step is paired with every Büchi state that BA
        /// reaches from currentState.ltl given the successor model, and each product successor gets
        /// its step's TransitionInfo at the same index.
        /// </summary>
        private List<GZGConfiguration> MakeOneMove(GZGConfiguration currentState, List<TransitionInfo> transitionInfos)
        {
            List<TransitionInfo> transitionInfos1 = new List<TransitionInfo>();
            List<GZGConfiguration> nextStates1 = MakeOneMoveWithoutLTLState(currentState, transitionInfos1);
            List<GZGConfiguration> nextStates = new List<GZGConfiguration>();
            for (int i = 0; i < nextStates1.Count; i++)
            {
                GZGConfiguration nextConfiguration = nextStates1[i];
                TransitionInfo transitionInfo = transitionInfos1[i];
                // The successor zone goes through LocalExtraPlusM with its current states before
                // the Büchi move reads the model.
                nextConfiguration.model.DBM.LocalExtraPlusM(nextConfiguration.model.GetCurrentStates(), nextConfiguration.model.Automata.dbmInfo);
                List<string> ltlStates = assertion.BA.MakeOneMove(currentState.ltl, nextConfiguration.model);
                for (int j = 0; j < ltlStates.Count; j++)
                {
                    // All Büchi successors of one model step share nextConfiguration.model and
                    // that step's may-be-zero set.
                    nextStates.Add(new GZGConfiguration(nextConfiguration.model, ltlStates[j], nextConfiguration.potentiallyBeZero));
                    transitionInfos.Add(transitionInfo); 
                }
            }
            // While some clock may still be zero, an extra τ step keeps the locations and LTL
            // state, clones valuation and zone, and empties the may-be-zero set; its empty
            // TransitionInfo means blk never defers it and it adds no bounds or resets in merges.
            if (currentState.potentiallyBeZero.Count > 0)
            {
                TAConfiguration ltsConfiguration = new TAConfiguration(currentState.model.Automata, new List<State>(currentState.model.CurrentStates), "τ", null, currentState.model.GlobalEnv.GetVariableClone(), currentState.model.DBM.Clone(currentState.model.Automata.dbmInfo.dim));
                nextStates.Add(new GZGConfiguration(ltsConfiguration, currentState.ltl, new HashSet<short>()));
                transitionInfos.Add(new TransitionInfo(new HashSet<short>(), new HashSet<short>()));
            }
            return nextStates;
        }

        /// <summary>
        /// Computes the model's one-step successors: local transitions of each process plus channel
        /// synchronisations through SyncOutput, with a TransitionInfo per successor in matching
        /// order. If any step leaves a committed location, only those steps are returned; otherwise
        /// IsDeadLock records whether there were none.
        /// </summary>
        public List<GZGConfiguration> MakeOneMoveWithoutLTLState(GZGConfiguration config, List<TransitionInfo> transitionInfos)
        {
            List<GZGConfiguration> committedSteps = new List<GZGConfiguration>();
            List<TransitionInfo> committedStepsTInfos = new List<TransitionInfo>();
            List<GZGConfiguration> returnSteps = new List<GZGConfiguration>();
            List<TransitionInfo> returnStepsTinfos = new List<TransitionInfo>();

            for (int i = 0; i < config.model.CurrentStates.Count; i++)
            {
                List<Transition> outgoingTransitions = config.model.CurrentStates[i].OutgoingTransitions;
                foreach (Transition transition in outgoingTransitions)
                {
                    //Normal event
                    if (!(transition.Event is ChannelInputEvent))
                    {
                        if (transition.GuardCondition != null)
                        {
                            ExpressionValue guardValue = EvaluatorDenotational.Evaluate(transition.GuardCondition, config.model.GlobalEnv);
                            // The data guard must evaluate to a BoolConstant; a false guard
                            // discards the transition.
                            if(!((BoolConstant) guardValue).Value){continue;}
                        }
                        // Channel input transitions are excluded from this loop and only fire as
                        // partners of an output inside SyncOutput.
                        if (transition.Event is ChannelOutputEvent)
                        {
                            SyncOutput(config,transition,i,committedSteps, returnSteps,committedStepsTInfos,returnStepsTinfos);
                        }
                        else
                        {
                            NewDBM tmpDBM = config.model.DBM.Clone(config.model.Automata.dbmInfo.dim);
                            if (transition.ClockGuardCondition != null)
                            {
                                foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                                {
                                    tmpDBM.AddConstraint(constraint.ClockID, constraint.Operator, constraint.IntValue, config.model.Automata.dbmInfo.dim);
                                }

                            }
                            // A clock guard that empties the zone disables the transition.
                            if (tmpDBM.IsEmpty(config.model.Automata.dbmInfo.dim)) { continue; }//Clock constraint unsatisfiable
	                        // A clock counts as bounded when the guarded zone, before any reset,
	                        // has a finite upper bound for it. Example: with dim 3 and a guard on
	                        // clock 1 only, upperBounds is {1} if clock 2 stays unbounded.
	                        HashSet<short> upperBounds = new HashSet<short>();
                            HashSet<short> resets = new HashSet<short>();
                            for (short j = 1; j < config.model.Automata.dbmInfo.dim; j++) {
			                    int curValue = tmpDBM.GetTimerUpper(j, config.model.Automata.dbmInfo.dim);
                                if(curValue != int.MaxValue){
                                    upperBounds.Add(j);
                                }
		                    }
                            if (transition.ResetClockIDs!= null) {
                                resets = new HashSet<short>(transition.ResetClockIDs);
                            }
                            TransitionInfo transitionInfo =  new TransitionInfo(upperBounds,resets);
                            // Reset clocks join a copy of the may-be-zero set, after upperBounds
                            // was read from the unreset zone.
                            HashSet<short> newPotentiallyBeZero = new HashSet<short>(config.potentiallyBeZero);

                            if (transition.ResetClockIDs != null)
                            {
                                foreach (short key in transition.ResetClockIDs)
                                {
                                    tmpDBM.Reset(key, config.model.Automata.dbmInfo.dim);
                                    newPotentiallyBeZero.Add(key);
                                }
                            }

                            // When the event's ID equals its name, null is passed as the label so
                            // only one string is stored.
                            string transLabel = transition.Event.GetEventName(config.model.GlobalEnv);
                            string eventName = transition.Event.GetEventID(config.model.GlobalEnv);
                            List<State> newChannelStates = new List<State>(config.model.CurrentStates);
                            newChannelStates[i] = transition.ToState;
                            Valuation newChannelEnv = TAConfiguration.UpdateValuationByTransition(config.model.GlobalEnv, transition);

                            TAConfiguration ltsConfiguration = new TAConfiguration(config.model.Automata, newChannelStates, eventName, eventName == transLabel ? null : transLabel, newChannelEnv, tmpDBM);
                            // The LTL state is left empty here; MakeOneMove attaches the real
                            // Büchi states afterwards.
                            GZGConfiguration gzgConfig = new GZGConfiguration(ltsConfiguration, String.Empty, newPotentiallyBeZero);

                            if (AssertionBase.CalculateParticipatingProcess)
                            {
                                gzgConfig.model.ParticipatingProcesses = new string[] { i.ToString() };
                            }

                            // Only successors for which Delay() returns true are kept; they are
                            // sorted by whether process i's source location is committed.
                            if (gzgConfig.model.Delay())
                            {
                                if (config.model.CurrentStates[i].IsCommitted)
                                {
                                    committedSteps.Add(gzgConfig);
                                    committedStepsTInfos.Add(transitionInfo);
                                }
                                else
                                {
                                    returnSteps.Add(gzgConfig);
                                    returnStepsTinfos.Add(transitionInfo);
                                }
                            }
                        }
                    }
                }
            }

            // Committed steps take priority: when any exist, the ordinary steps and their infos
            // are discarded.
            if (committedSteps.Count > 0)
            {
                transitionInfos.AddRange(committedStepsTInfos);
                return committedSteps;
            }

            // IsDeadLock on the source model is set only on this path, not when committed steps
            // are returned.
            config.model.IsDeadLock = returnSteps.Count == 0;
            transitionInfos.AddRange(returnStepsTinfos);
            return returnSteps;
        }

        /// <summary>
        /// Adds each synchronisation of process index's output transition with a matching input
        /// transition of any other process to the committed or ordinary lists, with TransitionInfo
        /// entries in the same order. Both data guards must hold, both clock guards are conjoined
        /// in one zone, and the step counts as committed when either source location is committed.
        /// </summary>
        public void SyncOutput(GZGConfiguration config, Transition transition, int index, List<GZGConfiguration> commitedStep, List<GZGConfiguration> toReturn, List<TransitionInfo> transitionInfosCommited, List<TransitionInfo> transitionInfosToReturn)
        {
            for (int i = 0; i < config.model.CurrentStates.Count; i++)
            {

                if (i != index)
                {
                    State s = config.model.CurrentStates[i];

                    foreach (Transition tran in s.OutgoingTransitions)
                    {
                        //The input event, it sychronises with the output event of p[myself]
                        if (tran.Event is ChannelInputEvent)
                        {
                            string inputevent = tran.Event.GetEventID(config.model.GlobalEnv);

                            // Partners match only when both events give the same event ID under
                            // the current valuation.
                            if (transition.Event.GetEventID(config.model.GlobalEnv) == inputevent)
                            {
                                if (tran.GuardCondition != null)
                                {
                                    ExpressionValue guardValue = EvaluatorDenotational.Evaluate(tran.GuardCondition, config.model.GlobalEnv);
                                    if (!((BoolConstant)guardValue).Value)
                                    {
                                        continue;
                                    }
                                }

                                if (transition.GuardCondition != null)
                                {
                                    ExpressionValue guardValue = EvaluatorDenotational.Evaluate(transition.GuardCondition, config.model.GlobalEnv);
                                    if (!((BoolConstant)guardValue).Value)
                                    {
                                        continue;
                                    }

                                }
                                NewDBM tmpDBM = config.model.DBM.Clone(config.model.Automata.dbmInfo.dim);
                                if (tran.ClockGuardCondition != null)
                                {
                                    foreach (ClockConstraint constraint in tran.ClockGuardCondition)
                                    {
                                        ClockConstraint currentConstraint = constraint;
                                        tmpDBM.AddConstraint(currentConstraint.ClockID, currentConstraint.Operator, currentConstraint.IntValue, config.model.Automata.dbmInfo.dim);
                                    }
                                }

                                if (transition.ClockGuardCondition != null)
                                {
                                    foreach (ClockConstraint constraint in transition.ClockGuardCondition)
                                    {
                                        ClockConstraint currentConstraint = constraint;
                                        tmpDBM.AddConstraint(currentConstraint.ClockID, currentConstraint.Operator, currentConstraint.IntValue, config.model.Automata.dbmInfo.dim);
                                    }
                                }

                                if (tmpDBM.IsEmpty(config.model.Automata.dbmInfo.dim)) { continue; }//Clock constraint unsatisfiable
                                HashSet<short> upperBounds = new HashSet<short>();
                                HashSet<short> resets = new HashSet<short>();

                                // upperBounds is read from the zone holding both clock guards,
                                // before either side's resets.
                                for (short j = 1; j < config.model.Automata.dbmInfo.dim; j++)
                                {
                                    int curValue = tmpDBM.GetTimerUpper(j, config.model.Automata.dbmInfo.dim);
                                    if(curValue != int.MaxValue){
                                        upperBounds.Add(j);
                                    }
                                }
                                // resets is the union of both sides' reset clocks.
                                if (tran.ResetClockIDs != null)
                                {
                                    foreach (short key in tran.ResetClockIDs)
                                    {
                                        short currentKey = key;
                                        resets.Add(currentKey);
                                    }
                                }
                                if (transition.ResetClockIDs != null)
                                {
                                    foreach (short key in transition.ResetClockIDs)
                                    {
                                        short currentKey = key;
                                        resets.Add(currentKey);
                                    }
                                }

                                TransitionInfo transitionInfo = new TransitionInfo(upperBounds, resets);

                                HashSet<short> newPotentiallyBeZero = new HashSet<short>(config.potentiallyBeZero);


                                // The input side's resets are applied first, then the output
                                // side's; both go into the may-be-zero set.
                                if (tran.ResetClockIDs != null)
                                {
                                    foreach (byte key in tran.ResetClockIDs)
                                    {
                                        tmpDBM.Reset((short)key, config.model.Automata.dbmInfo.dim);
                                        newPotentiallyBeZero.Add(key);
                                    }
                                }



                                if (transition.ResetClockIDs != null)
                                {
                                    foreach (short key in transition.ResetClockIDs)
                                    {
                                        tmpDBM.Reset((short)key, config.model.Automata.dbmInfo.dim);
                                        newPotentiallyBeZero.Add(key);
                                    }
                                }

                                // Both processes move: the output side to its target and process i
                                // to the input's target.
                                List<State> newChannelStates = new List<State>(config.model.CurrentStates);
                                newChannelStates[index] = transition.ToState;
                                newChannelStates[i] = tran.ToState;
                                // The valuation is updated for the channel pair, and the input's
                                // event ID labels the step with no separate name.
                                Valuation newChannelEnv = TAConfiguration.UpdateValuationByChannel(config.model.GlobalEnv, tran, transition);

                                TAConfiguration ltsConfiguration = new TAConfiguration(config.model.Automata, newChannelStates, inputevent, null, newChannelEnv, tmpDBM);
                                GZGConfiguration gzgConfig = new GZGConfiguration(ltsConfiguration, String.Empty, newPotentiallyBeZero);
                                if (AssertionBase.CalculateParticipatingProcess)
                                {
                                    gzgConfig.model.ParticipatingProcesses = new string[] { index.ToString(), i.ToString() };
                                }

                                if (gzgConfig.model.Delay())
                                {
                                    if (config.model.CurrentStates[index].IsCommitted || s.IsCommitted)
                                    {
                                        commitedStep.Add(gzgConfig);
                                        transitionInfosCommited.Add(transitionInfo);
                                    }
                                    else
                                    {
                                        toReturn.Add(gzgConfig);
                                        transitionInfosToReturn.Add(transitionInfo);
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
