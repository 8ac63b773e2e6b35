/*
 * Works out a logical condition on response-time parameters under which a BPEL process meets its
 * stipulated response time. The constructor checks that the assertion's bound matches the global
 * constraint recorded for the process. Initialize prepares the initial SynthesizeConfiguration and
 * marks the replies for the tag as good states. RunVerification then explores configurations
 * recursively: good states give an implication, bad states add a negated constraint to the shared
 * KBad, and other states conjoin their successors' results. GetResultString simplifies the final
 * expression with Z3. A second pass, started by GetRLTCInitialState, builds a linked tree of
 * DSynthesizeConfiguration nodes that each keep their own constraint triple.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.SemanticModels;
using PAT.Common.Classes.Ultility;
using PAT.Common.Classes.DataStructure;
using System.Diagnostics;
using PAT.BPEL.LTS;
using PAT.BPEL.Exp;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.PPL;
using PAT.BPEL.ServiceRuntime;
using PAT.BPEL.Synthesis;



namespace PAT.BPEL.Assertions
{
    public class BPELSynthesisResponseTime : AssertionBase
    {
        private DefinitionRef Process;
        private string ResponseTimeTag;
        private int ResponseTime;
        private Specification spec;



        /// <summary>
        /// Maps a configuration ID to the first ConstraintTuple computed for it; its size is
        /// reported as the number of states.
        /// </summary>
        private Dictionary<string, PAT.BPEL.Exp.ConstraintTuple> visitedState;

        /// <summary>
        /// Conjunction of the negated constraints of every bad state reached so far; reset to null
        /// at the start of each run.
        /// </summary>
        public LogicExpression KBad;


        /// <summary>
        /// Running index for new DSynthesizeConfiguration nodes; it is never reset, so indices keep
        /// growing across calls to GetRLTCInitialState.
        /// </summary>
        private int currIndex;

        public LogicExpression resultExpression = new LogicExpression();
        /// <summary>
        /// Sum of the successor counts of every expanded non-terminal state; reported as the
        /// transition count.
        /// </summary>
        private int transition =0;

        public BPELSynthesisResponseTime(DefinitionRef process, string responseTimeTag, int responseTime)
        {
            this.Process = process;
            this.ResponseTimeTag = responseTimeTag;
            this.ResponseTime = responseTime;
            // The assertion's bound must equal the process's global constraint. For example, a
            // bound of 5 against a stored 7 throws here.
            int gResponseTime = StipulatedRTDatabase.GetGlobalResponseTimeConstraint(process.Name);
            if (gResponseTime != responseTime)
            {
                throw new Exception(string.Format("assertion response time:{0} and StipulatedRTDatabase:{1} response time does not matched",responseTime,gResponseTime));
            }

        }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            // The argument is cast to Specification twice, once into the field and once into a
            // local; either fails if it is another SpecificationBase.
            this.spec = spec as Specification;
            Specification specification = (Specification)spec;
            ModelCheckingOptions = new ModelCheckingOptions();
            List<string> engineNames = new List<string>();
            // Only one engine is offered, and RunVerification acts only when this exact name is
            // selected.
            engineNames.Add("Synthesize service level constraint");

            ModelCheckingOptions.AddAddimissibleBehavior("All", engineNames);

            Assertion.Initialize(this, Process, spec);
            // InitialStep is expected to be a SynthesizeConfiguration here; the explicit cast
            // throws otherwise. The three initial-state values are assigned before b.Initialize
            // runs.
            SynthesizeConfiguration b = (SynthesizeConfiguration)InitialStep;
            b.ResponseTagName_ForInitialStateOnly = ResponseTimeTag;
            b.RTParams_ForInitialStateOnly = specification.getParams(Process.Name, ResponseTimeTag);

            b.Spec_ForInitialStateOnly = specification;
            b.Initialize(new HashSet<string>(), specification);

            // Flags every reply tied to the response tag as a good state, which is what synDLTC
            // and synRLTC test through GetState.
            List<Reply> rs = specification.GetBPELResponseTagIDToReply(Process.Name, ResponseTimeTag);
            foreach (Reply r in rs)
            {
                r.IsGoodState = true;
            }

        }


        public override void RunVerification()
        {
            this.transition = 0;
            if (SelectedEngineName == "Synthesize service level constraint")
            {
                // Clearing the visited map and KBad lets repeated runs start from a clean state.
                visitedState = new Dictionary<string, ConstraintTuple>();
                KBad = null;
                ConstraintTuple r1 = synDLTCEntry(InitialStep as SynthesizeConfiguration);
                // Only bad states return status false, because non-terminal states always return
                // true, so this branch is taken only when the initial configuration is itself a
                // bad state.
                if (r1.status==false)
                {
                    #region false
                    resultExpression = new ConstraintExpression("false");
                    #endregion
                }
                else
                {
                    #region true
                    // KBad stays null when no bad state was reached. Otherwise it is conjoined
                    // with the good-state result, so the final condition also excludes bad-state
                    // constraints.
                    if (KBad == null)
                    {
                        //KBad == null, no bad state at all. 
                        resultExpression = r1.result;
                    }
                    else
                    {
                        resultExpression = new AndExpression(KBad, r1.result);
                    }
                    #endregion
                }
                VerificationOutput.NoOfStates = this.visitedState.Count;
                VerificationOutput.Transitions = this.transition;
            }

        }

        /// <summary>
        /// Returns true if any tuple has status b; an empty list gives false.
        /// </summary>
        public bool HasConstraintFirst(bool b, List<ConstraintTuple> constraint)
        {
            foreach (ConstraintTuple c in constraint)
            {
                if (c.status == b)
                    return true;
            }
            return false;
        }

        //Constraint Tuple: <status, result>
        private ConstraintTuple synDLTC(SynthesizeConfiguration s1)
        {
            // Exactly one of three cases applies, chosen by the runtime type of BpelProcess.
            ConstraintTuple r1 = null;
            if (s1.BpelProcess is GoodState)
            {
                #region GoodState
                // For a good state the result is RTConstraint implies that the accumulated delay
                // stays within ResponseTime.
                Constraint c = s1.RTDelay.ToResponseTimeConstraint(ResponseTime);
                LogicExpression e = new ImpExpression(new ConstraintExpression(s1.RTConstraint), new ConstraintExpression(c));
                r1 = new ConstraintTuple(true, e);
                #endregion
            }
            else if (s1.BpelProcess is BadState)
            {
                #region BadState
                // The constraint is cloned before it is wrapped in a negation, so the state's own
                // constraint object is not shared with KBad.
                Constraint c = s1.RTConstraint.Clone();
                LogicExpression e = new Exp.NotExpression(new ConstraintExpression(c));
                KBad = new AndExpression(KBad, e);
                // A bad state contributes "true" to its parent's conjunction; its effect is
                // carried only through KBad.
                r1 = new ConstraintTuple(false, new ConstraintExpression("true"));
                #endregion
            }
            else
            {
                #region NonTerminal
                // Successors are explored depth-first through synDLTCEntry. The visited map is not
                // consulted before recursing, so a state reached by several paths is explored
                // again on each path.
                List<SynthesizeConfiguration> next = s1.MakeOneMoveLocal().ToList();
                transition += next.Count;
                List<ConstraintTuple> result = new List<ConstraintTuple>();
                for (int i = 0; i < next.Count; i++)
                {
                    result.Add(synDLTCEntry(next[i]));
                }
                // The results start from "true" and are folded with AND. For two successors with
                // results A and B this gives ((true AND A) AND B), and no successors give plain
                // "true".
                LogicExpression re= new ConstraintExpression("true");
                for (int i = 0; i < result.Count; i++)
                {
                    re = new AndExpression(re,result[i].result);
                }
                r1 = new ConstraintTuple(true, re);
                #endregion
            }
            return r1;
        }

        public ConstraintTuple synDLTCEntry(SynthesizeConfiguration s1)
        {
            ConstraintTuple r1 = null;
            // The state is always evaluated first, and only the first result for a given ID is
            // stored.
            r1 = synDLTC(s1);
            if (!visitedState.ContainsKey(s1.GetID()))
            {
                visitedState.Add(s1.GetID(), r1);
            }
            return r1;
        }

        public override string GetResultString()
        {
            #region Good State
            // The non-while response-time parameter names are the variables handed to the Z3
            // simplifier.
            HashSet<string> local_constraints = new HashSet<string>(spec.GetNonWhileRTParamsInString(Process.Name));
            StringBuilder sb = new StringBuilder();
            string x;

            sb.AppendLine("********************Local Time Constraint************************");
            x = PAT.BPEL.Z3.Z3.Simplify(local_constraints.ToList(), resultExpression);
            // "goals" must be replaced before "goal"; in the other order "goals" would become
            // "ands".
            x = x.Replace("goals", "or").Replace("goal", "and");

            sb.AppendLine(x);
            #endregion

           
            return sb.ToString();
        }


        /// <summary>
        /// Breadth-first reachability check over the MakeOneMove successors. It fails on any
        /// deadlock whose event is not "terminate", and otherwise reports VALID, or UNKNOWN when
        /// MustAbstract is set.
        /// </summary>
        public void BFSVerification()
        {
            StringHashTable VisitedStateTable = new StringHashTable(Ultility.MC_INITIAL_SIZE);
            Queue<ConfigurationBase> statesToProcess = new Queue<ConfigurationBase>(1024);

            // The initial ID is recorded before it is enqueued, so every state enters the queue at
            // most once.
            VisitedStateTable.Add(InitialStep.GetID());
            statesToProcess.Enqueue(InitialStep);


            do
            {
                // On cancellation it stops with the states counted so far and leaves the
                // verification result unchanged.
                if (CancelRequested == true)
                {
                    VerificationOutput.NoOfStates = VisitedStateTable.Count;
                    return;
                }

                ConfigurationBase currentState = statesToProcess.Dequeue();

                IEnumerable<ConfigurationBase> NextStates = (currentState as SynthesizeConfiguration).MakeOneMove();
                List<ConfigurationBase> store = NextStates.ToList();

                // A deadlock reached through "terminate" is normal termination; any other deadlock
                // ends the search as INVALID.
                if (currentState.IsDeadLock == true)
                {
                    if (currentState.Event != "terminate")
                    {
                        VerificationOutput.VerificationResult = VerificationResultType.INVALID;
                        VerificationOutput.NoOfStates = VisitedStateTable.Count;
                        return;
                    }
                }

                // Successors are examined in reverse order, and each one is added to the visited
                // table as it is enqueued.
                for (int i = store.Count - 1; i >= 0; i--)
                {
                    ConfigurationBase nextState = store[i];

                    string hash = nextState.GetID();

                    if (!VisitedStateTable.ContainsKey(hash))
                    {
                        VisitedStateTable.Add(hash);                        
                        statesToProcess.Enqueue(nextState);
                    }
                }
            }
            while (statesToProcess.Count > 0);
            VerificationOutput.CounterExampleTrace = null;
            if (MustAbstract == true)
            {
                VerificationOutput.VerificationResult = VerificationResultType.UNKNOWN;
            }
            else
            {
                VerificationOutput.VerificationResult = VerificationResultType.VALID;
            }

            VerificationOutput.NoOfStates = VisitedStateTable.Count;
        }



        public override string StartingProcess
        {
            get { return Process.ToString(); }

        }


        public override string ToString()
        {
            // For example, process P, tag T and bound 5 give "P.T with responseTime<= 5".
            string content = "{0}.{1} with responseTime<= {2}";
            return string.Format(content, StartingProcess, ResponseTimeTag, ResponseTime);
        }


        /// <summary>
        /// Wraps the initial step as the root node, fills the whole tree below it through synRLTC,
        /// and returns the root.
        /// </summary>
        public DSynthesizeConfiguration GetRLTCInitialState()
        {
            SynthesizeConfiguration sc = InitialStep as SynthesizeConfiguration;
            DSynthesizeConfiguration ds = new DSynthesizeConfiguration(sc, currIndex++, spec, this.Process.Name);
            synRLTC(ds);
            return ds;
        }

        #region RLTC

        /// <summary>
        /// Returns a triple of result and bad-state condition (LBad). Unlike synDLTC, bad-state
        /// constraints travel up through LBad rather than a shared field. Each node also stores its
        /// own triple through CopyConstraintInfo.
        /// </summary>
        private ConstraintTriple synRLTC(DSynthesizeConfiguration s1)
        {
            ConstraintTriple r1 = null;
            if (s1.BpelProcess is GoodState)
            {
                #region GoodState
                // Prints four renderings of the delay to the debug output only; they do not affect
                // the result.
                Debug.WriteLine("-----------------");
                Debug.WriteLine("1:");
                Debug.WriteLine(s1.RTDelay.ToResponseTimeConstraint(ResponseTime));
                Debug.WriteLine("2:");
                Debug.WriteLine(s1.RTDelay.ToPlaceholderConstraint());

                Debug.WriteLine("3:");
                Debug.WriteLine(s1.RTDelay.ToNonTerminalLogicExp(new ConstraintExpression(Constraint.NewConstraints())));

                Debug.WriteLine("4:");
                Debug.WriteLine(s1.RTDelay.ToGoodStateLogicExp(s1.RTConstraint, ResponseTime));
                Debug.WriteLine("-----------------");

                LogicExpression e = new ImpExpression(new ConstraintExpression(s1.RTConstraint),
                    new ConstraintExpression(s1.RTDelay.ToResponseTimeConstraint(ResponseTime)));
                r1 = new ConstraintTriple(e, new ConstraintExpression("true"));
                // The returned triple holds the plain implication, while the node stores the
                // expression built by ToGoodStateLogicExp.
                s1.CopyConstraintInfo(new ConstraintTriple(s1.RTDelay.ToGoodStateLogicExp(s1.RTConstraint, ResponseTime),new ConstraintExpression("true")));
                #endregion
            }
            else if (s1.BpelProcess is BadState)
            {
                #region BadState

                // For a bad state the result is "true" and LBad is the negated cloned constraint;
                // the node stores this same triple.
                Constraint c = s1.RTConstraint.Clone();
                LogicExpression e = new Exp.NotExpression(new ConstraintExpression(c));
                r1 = new ConstraintTriple(new ConstraintExpression("true"), e);
                s1.CopyConstraintInfo(r1);
                #endregion

            }
            else
            {
                #region NonTerminal
               
                List<SynthesizeConfiguration> nextStates = s1.MakeOneMoveLocal().ToList();
                transition += nextStates.Count;
                List<ConstraintTriple> results = new List<ConstraintTriple>();
                foreach (SynthesizeConfiguration next in nextStates)
                {
                    // Each successor gets a fresh index, is filled recursively, and is then linked
                    // from this node through forwardLinks.
                    DSynthesizeConfiguration s = new DSynthesizeConfiguration(next, currIndex++, spec, this.Process.Name);
                    results.Add(synRLTC(s));
                    s1.forwardLinks.Add(s);
                }
                LogicExpression re = null;
                LogicExpression rbad = new ConstraintExpression("true");
                for (int i = 0; i < results.Count; i++)
                {
                    // Both the results and the LBad parts of the successors are folded with AND,
                    // so a bad state anywhere below adds its negation to this node's LBad.
                    rbad = new AndExpression(rbad, results[i].LBad);
                    re = new AndExpression(re, results[i].result);
                }
                Debug.Assert(re != null);
                r1 = new ConstraintTriple(re, rbad);
                // The stored result is the children's conjunction wrapped by ToNonTerminalLogicExp
                // of this node's delay, while the returned triple keeps the unwrapped conjunction.
                s1.CopyConstraintInfo(new ConstraintTriple(s1.RTDelay.ToNonTerminalLogicExp(r1.result),r1.LBad));
                #endregion
            }
            return r1;
        }
        #endregion
    }



}
