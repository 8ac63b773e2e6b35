/*
 * Checks whether a network of timed automata satisfies a property automaton by composing them and
 * searching the product for a reachable error state, using the strategy chosen by the selected
 * engine name. Initialize must run before RunVerification: it registers the engine names, resolves
 * the property, builds the initial configuration and fills modelArray and modelBackup. The
 * abstraction-based strategies share one set of helpers. projectCounterexample and getTraceRun
 * test whether a counterexample is spurious for a component, trivialAbstraction builds a one-state
 * abstraction, refinement splits an abstract state, and generateTransitionsOptimized rebuilds the
 * abstract edges. A strategy that finishes writes its verdict, counterexample configurations and
 * state and transition counts into VerificationOutput and errorTrace, which GetResultString and
 * produceErrorTrace format. recordMaxStateTransNumber accumulates peak and total sizes across the
 * compositions made during a run.
 */
using System;
using System.Collections.Generic;

using System.Text;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.DataStructure;

using System.Windows.Forms;

using System.IO;
using PAT.TA.LTS;
using System.Diagnostics;
using Trace = PAT.TA.LTS.Trace;
using PAT.TA.Assertions.EvolutionaryAbstraction;



namespace PAT.TA.Assertions
{
    /// <summary>
    /// Holds the model network, the property and the mutable state of a verification run. Fields
    /// such as M1List, Group2, errorTrace and the counters are written by the strategy methods and
    /// read afterwards by the report methods, so the reports describe the most recent run.
    /// </summary>
    public class TAAssertionTA : PAT.Common.Classes.ModuleInterface.AssertionBase
    {
        /// <summary>
        /// Capacity passed to each StringHashTable that serves as a visited set in the
        /// breadth-first walks below.
        /// </summary>
        const int HashTableSize = 4096;

        /// <summary>
        /// Network under check; its ListOfAutomata gives the default component order and its Name
        /// is reported as StartingProcess.
        /// </summary>
        public TimedAutomata Model;

        /// <summary>
        /// Set by the constructor and then replaced in Initialize by the property database entry
        /// with the same name, so the constructor's instance provides the lookup key.
        /// </summary>
        public TimedAutomaton Property;        

        /// <summary>
        /// Working order of the components; permuteModels rewrites it so that components sharing
        /// events with the property come first, and partitionTAs and RecursiveAGARVerification read
        /// it in that order.
        /// </summary>
        public TimedAutomaton[] modelArray;


        /// <summary>
        /// Components in ListOfAutomata order, filled by Initialize; permuteModels reads from this
        /// array, so rewriting modelArray does not change the source order of later permutations.
        /// </summary>
        public TimedAutomaton[] modelBackup;

        /// <summary>
        /// Specification cast from the argument of Initialize; it is passed to the parallelCompose
        /// calls and to the multi-core workers.
        /// </summary>
        Specification Spec;

        /// <summary>
        /// Set by the constructor to the split argument or, when that is zero, to half the
        /// component count rounded down, for example 2 for 5 components.
        /// </summary>
        public int SplitCounter;
        /// <summary>
        /// First group built by partitionTAs (indices 0 to the split index inclusive);
        /// AGARVerification keeps these components concrete. Several methods declare locals of the
        /// same name that hide this field.
        /// </summary>
        List<TimedAutomaton> M1List;

        /// <summary>
        /// Components after the split index; partitionTAs merges them into Group2.
        /// </summary>
        List<TimedAutomaton> M2List;

        /// <summary>
        /// Second group as one automaton: the lone member when M2List has one entry, otherwise the
        /// composition of all of them; AGARVerification abstracts and refines this automaton.
        /// </summary>
        TimedAutomaton Group2;

        /// <summary>
        /// Peak figures from recordMaxStateTransNumber: the state count of the largest composition
        /// seen and the transition count of that same composition, not the largest transition count
        /// overall.
        /// </summary>
        public int maxStateNumber;
        public int maxTransitionNumber;
        /// <summary>
        /// Running sums over every recorded composition; the abstraction-based strategies report
        /// them as NoOfStates and Transitions.
        /// </summary>
        public int TotalStateNumber;
        public int TotalTransitionNumber;

        /// <summary>
        /// Steps of the last counterexample found, printed by produceErrorTrace; a strategy that
        /// proves the property leaves the earlier value in place.
        /// </summary>
        List<Trace> errorTrace;

        /// <summary>
        /// Counters printed in the result and statistics strings.
        /// CompositionalAbstractionRefinement resets both, while AGARVerification and
        /// GeneticCompositionalAbstractionRefinement reset only refinementIterations.
        /// </summary>
        int refinementIterations;
        int compositionIterations;

        /// <summary>
        /// Runs four ETAThread workers from one pool with identical inputs, then waits until the
        /// pool reports a finished job or a cancel request arrives. Cancelling stops the workers;
        /// on both paths the method waits for them to end before copying the trace, iteration
        /// counters and peak sizes from the pool's FinishedThread. The verdict itself goes through
        /// the VerificationOutput object handed to each worker.
        /// </summary>
        public void GeneticCompositionalAbstractionRefinementMultiCore(int population, int generationUpperBound)
        {
            ETAThreadPool thredPool = new ETAThreadPool();            
            // Each worker gets its own ETAThread built from the same population, generation bound,
            // output object, specification, initial configuration, model and property.
            for (int i = 0; i < 4; ++i)
            {
                ETAThread thread = new ETAThread(population, generationUpperBound, this.VerificationOutput, Spec, InitialStep as TAConfiguration, Model, Property);
                thredPool.AddThread(thread);

            }

            // Polls every 100 ms, so a cancel request or a finished job is noticed within roughly
            // one sleep interval.
            while (!this.CancelRequested && (!thredPool.JobFinished))
            {
                System.Threading.Thread.Sleep(100);
            }

            // Workers are stopped only when cancellation was requested; otherwise they are left to
            // end on their own before WaitForAllDone returns.
            if (this.CancelRequested)
            {
                thredPool.StopAllThreads();
            }

            // Waiting on both paths means the fields below are read after the workers have
            // stopped.
            thredPool.WaitForAllDone();
                               
            ETAThread finished = thredPool.FinishedThread;
            // When the pool reports no finished worker, the trace, counters and peaks keep their
            // earlier values.
            if (finished != null)
            {
                errorTrace = finished.errorTrace;
                compositionIterations = finished.compositionIterations;
                refinementIterations = finished.refinementIterations;
                maxStateNumber = finished.maxStateNumber;
                maxTransitionNumber = finished.maxTransitionNumber;
            }
        }

        /// <summary>
        /// Stores references only; Initialize must run before any verification, since it resolves
        /// the property and builds modelArray and InitialStep.
        /// </summary>
        public TAAssertionTA(TimedAutomata modelDef, TimedAutomaton property, int split)
        {
            this.Model = modelDef;
            this.Property = property;
            // A zero split falls back to ListOfAutomata.Count / 2 with integer division, so 7
            // components give 3.
            if (split != 0)
                SplitCounter = split;
            else
                SplitCounter = modelDef.ListOfAutomata.Count / 2;
        }



        /// <summary>
        /// Builds the text report. It writes a verdict line for VALID, UNKNOWN or any other result,
        /// then for a non-valid result an optional refinement count and the error trace, and
        /// finally the admissible behavior, engine name and MustAbstract setting.
        /// </summary>
        public override string GetResultString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("********Verification Result********");
            // Branches on VerificationOutput.VerificationResult; INVALID and any other value fall
            // into the final else.
            if (this.VerificationOutput.VerificationResult == VerificationResultType.VALID)
            {
                sb.AppendLine("The Assertion (" + this.ToString() + ") is VALID.");
            }
            else if (this.VerificationOutput.VerificationResult == VerificationResultType.UNKNOWN)
            {
                sb.AppendLine("The Assertion (" + this.ToString() + ") is NEITHER PROVED NOR DISPROVED.");
            }
            else
            {
                sb.AppendLine("The Assertion (" + this.ToString() + ") is NOT valid.");
                // Six engine names, the AGAR and compositional split variants, print the
                // refinement count here; the recursive, genetic and direct engines go straight to
                // the trace line.
                if (this.SelectedEngineName == "Assume-Guarantee Abstraction-Refinement Verification (split-1)")
                {
                    sb.AppendLine("Refinement Iterations: " + refinementIterations);
                }
                else if (this.SelectedEngineName == "Assume-Guarantee Abstraction-Refinement Verification (split-rest)")
                {
                    sb.AppendLine("Refinement Iterations: " + refinementIterations);
                }
                else if (this.SelectedEngineName == "Assume-Guarantee Abstraction-Refinement Verification (split-random)")
                {
                    sb.AppendLine("Refinement Iterations: " + refinementIterations);
                }
                else if (this.SelectedEngineName == "Compositional Abstraction Refinement (split-1)")
                {
                    sb.AppendLine("Refinement Iterations: " + refinementIterations);
                }
                else if (this.SelectedEngineName == "Compositional Abstraction Refinement (split-rest)")
                {
                    sb.AppendLine("Refinement Iterations: " + refinementIterations);
                }
                else if (this.SelectedEngineName == "Compositional Abstraction Refinement (split-random)")
                {
                    sb.AppendLine("Refinement Iterations: " + refinementIterations);
                }
                
                // The trace comes from errorTrace; when that is null, nothing follows this
                // heading.
                sb.AppendLine("The following trace leads to an error state.");
                produceErrorTrace(sb);

            }
            sb.AppendLine();

            // The settings block is written for every verdict.
            sb.AppendLine("********Verification Setting********");
            sb.AppendLine("Admissible Behavior: " + this.SelectedBahaviorName);
            sb.AppendLine("Search Engine: " + this.SelectedEngineName);
            // MustAbstract is printed through its default string conversion.
            sb.AppendLine("System Abstraction: " + this.MustAbstract);
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Returns composition and refinement counts plus peak sizes for nine engine names; the
        /// direct, L* and recursive engines get an empty string. The peak transitions value belongs
        /// to the largest-state composition, as recorded by recordMaxStateTransNumber.
        /// </summary>
        protected override string GetAddtionalStatsString()
        {
            StringBuilder sb = new StringBuilder();
            // Engines are recognised by exact string equality with the names registered in
            // Initialize, so renaming one there requires the same change here.
            if (this.SelectedEngineName == "Assume-Guarantee Abstraction-Refinement Verification (split-1)")
            {
                sb.AppendLine("Composition Iterations: " + compositionIterations);
                sb.AppendLine("Refinement Iterations: " + refinementIterations);
                sb.AppendLine("Peek States: " + maxStateNumber);
                sb.AppendLine("Peek Transitions: " + maxTransitionNumber);
            }
            else if (this.SelectedEngineName == "Assume-Guarantee Abstraction-Refinement Verification (split-rest)")
            {
                sb.AppendLine("Composition Iterations: " + compositionIterations);
                sb.AppendLine("Refinement Iterations: " + refinementIterations);
                sb.AppendLine("Peek States: " + maxStateNumber);
                sb.AppendLine("Peek Transitions: " + maxTransitionNumber);
            }
            else if (this.SelectedEngineName == "Assume-Guarantee Abstraction-Refinement Verification (split-random)")
            {
                sb.AppendLine("Composition Iterations: " + compositionIterations);
                sb.AppendLine("Refinement Iterations: " + refinementIterations);
                sb.AppendLine("Peek States: " + maxStateNumber);
                sb.AppendLine("Peek Transitions: " + maxTransitionNumber);
            }
            else if (this.SelectedEngineName == "Compositional Abstraction Refinement (split-1)")
            {
                sb.AppendLine("Composition Iterations: " + compositionIterations);
                sb.AppendLine("Refinement Iterations: " + refinementIterations);
                sb.AppendLine("Peek States: " + maxStateNumber);
                sb.AppendLine("Peek Transitions: " + maxTransitionNumber);
            }
            else if (this.SelectedEngineName == "Compositional Abstraction Refinement (split-rest)")
            {
                sb.AppendLine("Composition Iterations: " + compositionIterations);
                sb.AppendLine("Refinement Iterations: " + refinementIterations);
                sb.AppendLine("Peek States: " + maxStateNumber);
                sb.AppendLine("Peek Transitions: " + maxTransitionNumber);
            }
            else if (this.SelectedEngineName == "Compositional Abstraction Refinement (split-random)")
            {
                sb.AppendLine("Composition Iterations: " + compositionIterations);
                sb.AppendLine("Refinement Iterations: " + refinementIterations);
                sb.AppendLine("Peek States: " + maxStateNumber);
                sb.AppendLine("Peek Transitions: " + maxTransitionNumber);
            }
            else if (this.SelectedEngineName == "Genetic Compositional Abstraction Refinement" ||
                     this.SelectedEngineName == "Genetic Compositional Abstraction Refinement Multi Core" ||
                     this.SelectedEngineName == "Genetic Compositional Abstraction Refinement (dynamic)")
            {
                // Shared by the plain, dynamic and multi-core genetic engines; the multi-core
                // values were copied from the finished worker.
                sb.AppendLine("Composition Iterations: " + compositionIterations);
                sb.AppendLine("Refinement Iterations: " + refinementIterations);
                sb.AppendLine("Peek States: " + maxStateNumber);
                sb.AppendLine("Peek Transitions: " + maxTransitionNumber);
            }
            // An empty string is returned when no branch matched.
            return sb.ToString();
        }

        /// <summary>
        /// Writes errorTrace as state names in parentheses joined by arrows labelled with the event
        /// of the step that entered the next state. States A, B and C entered by e1 and e2 give
        /// "(A) -- e1 --&gt;\n(B) -- e2 --&gt;\n(C)".
        /// </summary>
        public void produceErrorTrace(StringBuilder sb)
        {
            // A null trace writes nothing.
            if (errorTrace != null)
            {
                for (int i = 0; i < errorTrace.Count; i++)
                {
                    State nextState = errorTrace[i].destination;
                    Transition value = errorTrace[i].reasonTrans;

                    // The first step names the start state only, so its transition is not printed.
                    if (i != 0)
                    {
                        // The label uses the event ID of the transition that led into this step's
                        // destination.
                        sb.Append(" -- " + value.Event.GetID() + " -->\n");
                    }
                    // The state is written after the arrow, so the text ends on a state name.
                    sb.Append("(" + nextState.Name + ")");

                }
            }
        }

        /// <summary>
        /// The model name; ToString places it before "satisfies".
        /// </summary>
        public override string StartingProcess
        {
            get
            {
                return this.Model.Name;
            }
        }

        /// <summary>
        /// Gives "&lt;model&gt; satisfies &lt;property&gt;", which is used inside the verdict
        /// lines.
        /// </summary>
        public override string ToString()
        {
            return StartingProcess + " satisfies " + Property.Name;
        }


        


        /// <summary>
        /// Prepares the assertion for a run. It registers the engine names, keeps the specification
        /// and swaps Property for its database entry, then builds InitialStep from the model and
        /// the specification valuation. Last, it fills both component arrays and computes any
        /// missing event lists, which projection and permutation read.
        /// </summary>
        public override void Initialize(SpecificationBase spec)
        {
            // Options are recreated, so any behavior list registered earlier is replaced.
            ModelCheckingOptions = new ModelCheckingOptions();
            // RunVerification, GetResultString and GetAddtionalStatsString dispatch by exact
            // equality with these strings.
            List<string> behaviors = new List<string>();
            behaviors.Add("Direct Verification");
            behaviors.Add("Assume-Guarantee Verification via L* learning");
            behaviors.Add("Assume-Guarantee Abstraction-Refinement Verification (split-1)");
            behaviors.Add("Assume-Guarantee Abstraction-Refinement Verification (split-rest)");
            behaviors.Add("Assume-Guarantee Abstraction-Refinement Verification (split-random)");
            behaviors.Add("Recursive Assume-Guarantee Abstraction-Refinement Verification (split-1)");
            behaviors.Add("Recursive Assume-Guarantee Abstraction-Refinement Verification (split-rest)");
            behaviors.Add("Recursive Assume-Guarantee Abstraction-Refinement Verification (split-random)");
            behaviors.Add("Genetic Compositional Abstraction Refinement");
            behaviors.Add("Genetic Compositional Abstraction Refinement (dynamic)");
            behaviors.Add("Genetic Compositional Abstraction Refinement Multi Core");
            behaviors.Add("Compositional Abstraction Refinement (split-1)");
            behaviors.Add("Compositional Abstraction Refinement (split-rest)");
            behaviors.Add("Compositional Abstraction Refinement (split-random)");
                       
            
            // All engine names go under the single behavior "All".
            this.ModelCheckingOptions.AddAddimissibleBehavior("All", behaviors);            

            // Spec must be set before the next line, which reads its property database.
            this.Spec = spec as Specification;

            // The database entry replaces the constructor's automaton; a property name missing
            // from the database fails here.
            this.Property = Spec.PropertyDefinitionDatabase[this.Property.Name];

            // Later compositions cast InitialStep to TAConfiguration.
            this.InitialStep = TAAssertion.Initialize(this.Model, (spec as PAT.TA.LTS.Specification).SpecValuation);

            

            // Both arrays hold the same automaton objects in ListOfAutomata order; modelArray is
            // reordered later, while modelBackup keeps this order.
            modelArray = new TimedAutomaton[Model.ListOfAutomata.Count];
            modelBackup = new TimedAutomaton[Model.ListOfAutomata.Count];            
            int index = 0;
            foreach (TimedAutomaton model in Model.ListOfAutomata)
            {
                modelArray[index] = model;
                modelBackup[index] = model;
                // Event lists are computed only when absent, so lists already present are kept.
                if (model.eventList == null)
                    model.GetEventList();
                index++;
            }

            // permuteModels reads the property's event list.
            if (this.Property.eventList == null)
                this.Property.GetEventList();
        }
        /// <summary>
        /// Reorders modelArray so that components sharing at least one event name with the property
        /// come first, followed by the rest, each group in modelBackup order. For backup [A, B, C]
        /// where only C shares an event, the result is [C, A, B]. Requires Initialize, since it
        /// reads the event lists of the property and of every component.
        /// </summary>
        public void permuteModels()
        {
            int modelCount = modelBackup.Length;
            
            // Marks the components whose event list contains some event of the property.
            bool[] effetctive = new bool[modelCount];

            int i;
            for (i = 0; i < modelCount; i++)
            {
                effetctive[i] = false;
            }

            System.Diagnostics.Debug.Assert(Property != null);

            // Makes one Contains check per pair of property event and component.
            foreach (string eventName in this.Property.eventList)
            {
                for (i = 0; i < modelCount; i++)
                {
                    if (modelBackup[i].eventList.Contains(eventName))
                    {
                        effetctive[i] = true;
                    }
                }
            }
            
            // Two passes over the backup keep the relative order inside both groups.
            List<TimedAutomaton> permuteList = new List<TimedAutomaton>();
            for (i = 0; i < modelCount; i++)
            {
                if (effetctive[i])
                {
                    permuteList.Add(modelBackup[i]);
                }
            }

            for (i = 0; i < modelCount; i++)
            {
                if (!effetctive[i])
                {
                    permuteList.Add(modelBackup[i]);
                }
            }

            // The permutation keeps the component count, so every slot of modelArray is
            // overwritten.
            System.Diagnostics.Debug.Assert(permuteList.Count == modelArray.Length);
            int k = 0;
            foreach (TimedAutomaton model in permuteList)
            {                
                modelArray[k++] = model;
            }
        }
        /// <summary>
        /// Clears the peak and total counters, then starts the strategy named by
        /// SelectedEngineName. The numeric argument picks the split option of refinement: split-1
        /// passes 1, split-rest passes 2 and split-random passes 3. refinementIterations and
        /// compositionIterations are not cleared here.
        /// </summary>
        public override void RunVerification()
        {
            maxStateNumber = 0;
            maxTransitionNumber = 0;
            TotalStateNumber = 0;
            TotalTransitionNumber = 0;   
            // Names are compared exactly, so an unregistered name starts no strategy and leaves
            // VerificationOutput unset.
            if (this.SelectedEngineName == "Direct Verification")
            {
                DirectVerification();
            }
            else if (this.SelectedEngineName == "Assume-Guarantee Verification via L* learning")
            {
            }
            else if (this.SelectedEngineName == "Assume-Guarantee Abstraction-Refinement Verification (split-1)")
            {                
                // Option 1 moves every member of the split abstract state that enables the next
                // event.
                AGARVerification(1);
            }
            else if (this.SelectedEngineName == "Assume-Guarantee Abstraction-Refinement Verification (split-rest)")
            {                
                AGARVerification(2);
            }
            else if (this.SelectedEngineName == "Assume-Guarantee Abstraction-Refinement Verification (split-random)")
            {
                AGARVerification(3);
            }
            else if (this.SelectedEngineName == "Recursive Assume-Guarantee Abstraction-Refinement Verification (split-1)")
            {
                RecursiveAGARVerification(1);
            }
            else if (this.SelectedEngineName == "Recursive Assume-Guarantee Abstraction-Refinement Verification (split-rest)")
            {
                RecursiveAGARVerification(2);
            }
            else if (this.SelectedEngineName == "Recursive Assume-Guarantee Abstraction-Refinement Verification (split-random)")
            {
                RecursiveAGARVerification(3);
            }
            else if (this.SelectedEngineName == "Genetic Compositional Abstraction Refinement")
            {
                // Population 6 and generation bound 10; option 1 runs plain Evolution.
                GeneticCompositionalAbstractionRefinement(6, 10, 1);
            }
            else if (this.SelectedEngineName == "Genetic Compositional Abstraction Refinement (dynamic)")
            {
                // Same sizes, with option 2 selecting AdaptiveEvolution.
                GeneticCompositionalAbstractionRefinement(6, 10, 2);
            }
            else if (this.SelectedEngineName == "Genetic Compositional Abstraction Refinement Multi Core")
            {
                // Population 10 and generation bound 10 are handed to each of the four workers.
                GeneticCompositionalAbstractionRefinementMultiCore(10, 10);
            }
            else if (SelectedEngineName == "Compositional Abstraction Refinement (split-1)")
            {
                // Options 1, 2 and 3 are passed on to refinement for the single component refined
                // per round.
                CompositionalAbstractionRefinement(1);
            }
            else if (SelectedEngineName == "Compositional Abstraction Refinement (split-rest)")
            {
                CompositionalAbstractionRefinement(2);
            }
            else if (SelectedEngineName == "Compositional Abstraction Refinement (split-random)")
            {
                CompositionalAbstractionRefinement(3);
            }
        }

        /// <summary>
        /// Replays a run over an abstraction onto targetTA. Steps whose event is outside targetTA's
        /// events are skipped. Other steps follow the first outgoing transition with the same event
        /// ID whose target's AbstractState name equals the step's destination name. Replay stops at
        /// the first step with no match, so a result shorter than the relevant input steps marks
        /// the run as not realizable. Each output step keeps the input's reasonTrans, with source
        /// and destination taken from targetTA.
        /// </summary>
        public List<Trace> GetRunsFromAbstraction(TimedAutomaton targetTA, List<Trace> traces)
        {
            // The output holds at most one entry per input step; with input steps 0 to 3, a miss
            // at step 2 returns 2 entries.
            List<Trace> runs = new List<Trace>();
            State current = null;
            bool found = false;
            for (int i = 0; i < traces.Count; i++)
            {
                found = false;
                // The first step maps to targetTA's initial state whatever the input's first
                // destination is.
                if (i == 0)
                {
                    current = targetTA.InitialState;
                    Trace trace = new Trace();
                    trace.source = null;
                    trace.destination = current;
                    trace.reasonTrans = traces[i].reasonTrans;
                    runs.Add(trace);
                    found = true;
                }
                else
                {
                    // Later steps are matched on their event and destination.
                    Transition transition = traces[i].reasonTrans;
                    if (targetTA.eventList == null)
                        targetTA.GetEventList();
                    // A skipped step neither adds an entry nor moves current.
                    if (!targetTA.eventList.Contains(transition.Event.GetID()))
                    {
                        continue;
                    }

                    // Candidates are scanned in OutgoingTransitions order, and the first match
                    // wins.
                    foreach (Transition trans in current.OutgoingTransitions)
                    {
                        // Requires every successor to carry an AbstractState, as set by
                        // trivialAbstraction and the refinement methods.
                        System.Diagnostics.Debug.Assert(trans.ToState.AbstractState != null);
                        // The step's destination is an abstract state here, so it is compared by
                        // name with the candidate's abstract state.
                        if (transition.Event.GetID().Equals(trans.Event.GetID()) && traces[i].destination.Name.Equals(trans.ToState.AbstractState.Name))
                        {
                            Trace trace = new Trace();
                            trace.source = current;
                            current = trans.ToState;
                            trace.destination = current;
                            trace.reasonTrans = traces[i].reasonTrans;
                            runs.Add(trace);
                            found = true;
                            break;
                        }
                    }

                    // An unmatched step ends the replay at the current length.
                    if (!found)
                    {
                        break;
                    }
                }
            }

            // Empty input gives an empty result.
            return runs;
        }

        /// <summary>
        /// Replays a trace onto targetTA like GetRunsFromAbstraction, but matches candidates by
        /// substring instead of through their abstract state. Event filtering, first-match order
        /// and the stop at the first unmatched step are the same. Used to map a projected
        /// counterexample onto an abstraction level in RecursiveAGARVerification.
        /// </summary>
        public List<Trace> GetRuns(TimedAutomaton targetTA, List<Trace> traces)
        {
            List<Trace> runs = new List<Trace>();
            State current = null;
            bool found = false;
            for (int i = 0; i < traces.Count; i++)
            {
                found = false;
                if (i == 0)
                {
                    current = targetTA.InitialState;
                    Trace trace = new Trace();
                    trace.source = null;
                    trace.destination = current;
                    trace.reasonTrans = traces[i].reasonTrans;
                    runs.Add(trace);
                    found = true;
                }
                else
                {
                    Transition transition = traces[i].reasonTrans;
                    if (targetTA.eventList == null)
                        targetTA.GetEventList();
                    if (!targetTA.eventList.Contains(transition.Event.GetID()))
                    {
                        continue;
                    }

                    foreach (Transition trans in current.OutgoingTransitions)
                    {
                        // Matches when the step's destination name contains the candidate state's
                        // name anywhere, so a candidate named s1 also matches a destination named
                        // s12; the first such transition in list order is taken.
                        if (transition.Event.GetID().Equals(trans.Event.GetID()) && traces[i].destination.Name.IndexOf(trans.ToState.Name) != -1)
                        {
                            Trace trace = new Trace();
                            trace.source = current;
                            current = trans.ToState;
                            trace.destination = current;
                            trace.reasonTrans = traces[i].reasonTrans;
                            runs.Add(trace);
                            found = true;
                            break;
                        }
                    }

                    // A result shorter than the trace means no transition with that event reaches
                    // a state whose name the destination contains.
                    if (!found)
                    {
                        break;
                    }
                }
            }

            return runs;
        }

        /// <summary>
        /// Builds a chain of nested abstractions over the permuted components. For i from the last
        /// index down to 1, ConcreteList[i] is component i composed with the abstraction of level
        /// i+1, the last level being the component itself, and AbstractionList[i] is its trivial
        /// abstraction. Each round composes component 0, abstraction 1 and the property; an
        /// unreachable error means VALID. Otherwise the counterexample is pushed down the chain,
        /// the first level that cannot replay it is refined, and the levels outside it are rebuilt.
        /// A round that refines nothing gives INVALID. Needs at least two components, because index
        /// 1 is read.
        /// </summary>
        public void RecursiveAGARVerification(int refinementOption)
        {
            // One level per component; level 0 has no abstraction and is composed concretely with
            // the property.
            int groupNum = Model.ListOfAutomata.Count;
            List<TimedAutomaton> M1List = new List<TimedAutomaton>();
            List<TimedAutomaton> AbstractionList = new List<TimedAutomaton>();
            List<TimedAutomaton> ConcreteList = new List<TimedAutomaton>();

            // Set to true at the start of each round and to false by any refinement, so the loop
            // repeats after a change.
            bool repeat = true;

            List<List<Trace>> counterexampleList = new List<List<Trace>>();

            // Per level, the abstract runs recorded for every counterexample seen so far, so that
            // rebuilt levels can be checked against all of them.
            List<List<Trace>>[] projectList = new List<List<Trace>>[groupNum];
            // After permutation, components that share events with the property come first, so
            // index 0, which is composed with the property, is one of them when one exists.
            permuteModels();
            for (int i = 0; i < groupNum; i++)
            {
                projectList[i] = new List<List<Trace>>();
            }

            // Slots of both lists start as null and are filled from the innermost level outwards.
            foreach (TimedAutomaton effect in modelArray)
            {

                M1List.Add(effect);
                AbstractionList.Add(null);
                ConcreteList.Add(null);

                // Event lists are recomputed, since projection reads them.
                effect.GetEventList();
            }



            // Runs from the innermost level outward, so AbstractionList[i+1] exists before level i
            // uses it. With 4 components, level 3 is C3, level 2 is C2 with α3, and level 1 is C1
            // with α2.
            for (int i = groupNum - 1; i > 0; i--)
            {
                // The innermost level has no inner abstraction, so its concrete automaton is the
                // component itself.
                if (i == groupNum - 1)
                {
                    ConcreteList[i] = M1List[i];
                    AbstractionList[i] = trivialAbstraction(M1List[i]);
                }
                else
                {
                    // Every level above the innermost composes its component with the abstraction
                    // just built one level deeper.
                    List<TimedAutomaton> listTAs = new List<TimedAutomaton>();
                    listTAs.Add(M1List[i]);
                    listTAs.Add(AbstractionList[i+1]);
                    TimedAutomata system = new TimedAutomata(listTAs);
                    // Compositions without the property pass false here; those that include the
                    // property pass true.
                    ConcreteList[i] = system.parallelCompose(false, Spec, InitialStep as TAConfiguration);
                    AbstractionList[i] = trivialAbstraction(ConcreteList[i]);
                    // Sizes of each intermediate product go into the peaks and totals.
                    recordMaxStateTransNumber(ConcreteList[i].stateNumber, ConcreteList[i].transitionNumber);
                }
            }
            

            // Placeholder; the first round overwrites it before it is read.
            KeyValuePair<bool, List<Trace>> result = new KeyValuePair<bool, List<Trace>>(true, new List<Trace>());
            List<TimedAutomaton> listTAs2 = new List<TimedAutomaton>();
            do
            {
                // The same list is reused each round, holding component 0, the current abstraction
                // of level 1 and the property.
                listTAs2.Clear();
                listTAs2.Add(M1List[0]);
                listTAs2.Add(AbstractionList[1]);
                listTAs2.Add(this.Property);
                TimedAutomata system = new TimedAutomata(listTAs2);
                // This is the product actually searched for an error in each round.
                TimedAutomaton concreteModel = system.parallelCompose(true, Spec, InitialStep as TAConfiguration);
                recordMaxStateTransNumber(concreteModel.stateNumber, concreteModel.transitionNumber);
                // A false Key is treated as an unreachable error; otherwise Value holds the
                // counterexample steps.
                result = concreteModel.reachError();

                // No reachable error in the abstract product proves the assertion, and the
                // accumulated totals are reported.
                if (!result.Key)
                {
                    this.VerificationOutput.VerificationResult = VerificationResultType.VALID;
                    this.VerificationOutput.NoOfStates = TotalStateNumber;
                    this.VerificationOutput.Transitions = TotalTransitionNumber;
                    return;
                }

                // The list of counterexamples grows by one entry per round that finds an error.
                counterexampleList.Add(result.Value);

                // Starts as the full counterexample; each level that replays it hands its concrete
                // replay to the next inner level.
                List<Trace> projectTrace = result.Value;
                bool refined = false;
                // Stays true unless a level is refined in this round.
                repeat = true;

                List<TimedAutomaton> listTAs3 = new List<TimedAutomaton>();
                
                // Remembers which level was refined, so the levels outside it can be rebuilt.
                int last = 0;
                // Walks inward from level 1 and stops at the first level where the counterexample
                // is spurious.
                for (int i = 1; i < groupNum; i++)
                {
                    // Keeps the steps whose events belong to this level's concrete automaton.
                    List<Trace> cTrace = projectCounterexample(projectTrace, ConcreteList[i]);
                    
                    string DstateStr = counterexampleString(cTrace);

                    // counterPath is the run in the level's abstraction; the next call replays it
                    // on the concrete level.
                    List<Trace> counterPath = GetRuns(AbstractionList[i], cTrace);
                    
                    // The replay ends at the first step that the concrete level cannot follow.
                    List<Trace> projectedPath = GetRunsFromAbstraction(ConcreteList[i], counterPath);

                    // Runs are recorded for every level reached this round, before the spurious
                    // test, so rebuilt levels can be checked against them.
                    projectList[i].Add(counterPath);

                    string errorCount2 = counterexampleString(result.Value);

                    string cTraceStr = counterexampleString(cTrace);

                    // A replay shorter than the projected trace means the concrete level cannot
                    // follow it, so the abstraction at this level is too coarse. With a 5-step
                    // projection and a replay stopping after 3, level i is refined and the scan
                    // stops.
                    if (projectedPath.Count < cTrace.Count)
                    {
                        repeat = false;
                        refined = true;
                        // Splits one abstract state using the projected trace, the abstract run
                        // and the partial concrete replay.
                        AbstractionList[i] = refinementRecursiveVersion(AbstractionList[i] as AbstractTA, ConcreteList[i], cTrace, counterPath, projectedPath, refinementOption);
                        // The refined abstraction takes the concrete level's events, so later
                        // projection and replay filter the same events.
                        AbstractionList[i].eventList = ConcreteList[i].eventList;
                        // Records the refined level for the rebuild below.
                        last = i;
                        refinementIterations = refinementIterations + 1;
                        break;
                    }
                    else
                    {
                        // The concrete replay becomes the input trace for the next inner level.
                        projectTrace = projectedPath;
                    }

                }

                // Levels 1 to last-1 contain the changed abstraction through their compositions,
                // so they are rebuilt outward from last-1; a refinement at level 1 has nothing
                // outside it.
                if (refined && last > 1)
                {
                    // Each rebuilt level restarts from a trivial abstraction of its new
                    // composition.
                    for (int i = last - 1; i > 0; i--)
                    {
                        listTAs3.Clear();
                        listTAs3.Add(M1List[i]);
                        listTAs3.Add(AbstractionList[i+1]);
                        TimedAutomata subSystem = new TimedAutomata(listTAs3);
                        ConcreteList[i] = subSystem.parallelCompose(false, Spec, InitialStep as TAConfiguration);
                        recordMaxStateTransNumber(ConcreteList[i].stateNumber, ConcreteList[i].transitionNumber);
                        // The trivial abstraction is then refined once for every stored run of
                        // this level that the new concrete automaton fails to replay.
                        AbstractionList[i] = trivialAbstraction(ConcreteList[i]);
                        // Checks every stored run of this level from earlier rounds, not only the
                        // current one.
                        foreach (List<Trace> traces in projectList[i])
                        {
                            List<Trace> cTrace = projectCounterexample(traces, ConcreteList[i]);                            
                            List<Trace> counterPath = GetRuns(AbstractionList[i], cTrace);                            
                            List<Trace> projectedPath = GetRunsFromAbstraction(ConcreteList[i], counterPath);

                            // Here the concrete replay is compared with the length of the abstract
                            // run.
                            if (projectedPath.Count < counterPath.Count)
                            {
                                repeat = false;
                                AbstractionList[i] = refinementRecursiveVersion(AbstractionList[i] as AbstractTA, ConcreteList[i], cTrace, counterPath, projectedPath, refinementOption);
                                AbstractionList[i].eventList = ConcreteList[i].eventList;
                                refinementIterations = refinementIterations + 1;
                            }
                        }
                    }

                }
            } while (!repeat);        

            // Reached only when a round finds no spurious level; result still holds that round's
            // counterexample.
            this.VerificationOutput.VerificationResult = VerificationResultType.INVALID;
            this.VerificationOutput.CounterExampleTrace = new List<ConfigurationBase>();
            foreach (Trace trace in result.Value)
            {
                this.VerificationOutput.CounterExampleTrace.Add(trace.destination.configuration);
            }

            this.VerificationOutput.NoOfStates = TotalStateNumber;
            this.VerificationOutput.Transitions = TotalTransitionNumber;

            // Kept for produceErrorTrace.
            this.errorTrace = result.Value;
        }

        /// <summary>
        /// Composes every component with the property into one product and checks error
        /// reachability. The reported counts are those of that single product, and the peak and
        /// total counters are not touched.
        /// </summary>
        public void DirectVerification()
        {
            List<TimedAutomaton> listTAs = new List<TimedAutomaton>();
            foreach (TimedAutomaton automaton in Model.ListOfAutomata)
            {
                listTAs.Add(automaton);
            }

            // The property is placed after the components in the composed list.
            listTAs.Add(Property); 

            TimedAutomata system = new TimedAutomata(listTAs);
            // True here because the property is part of the composition.
            TimedAutomaton concreteModel = system.parallelCompose(true, this.Spec, InitialStep as TAConfiguration);
            KeyValuePair<bool, List<Trace>> result = concreteModel.reachError();

            // A true Key means an error state is reachable, and the trace's configurations become
            // the counterexample.
            if (result.Key)
            {
                this.VerificationOutput.VerificationResult = VerificationResultType.INVALID;
                this.VerificationOutput.CounterExampleTrace = new List<ConfigurationBase>();
                foreach (Trace trace in result.Value)
                {
                    this.VerificationOutput.CounterExampleTrace.Add(trace.destination.configuration);
                }
                // Sizes of the single product are reported on both verdict paths.
                this.VerificationOutput.NoOfStates = concreteModel.stateNumber;
                this.VerificationOutput.Transitions = concreteModel.transitionNumber;

                errorTrace = result.Value;
            }
            else
            {
                this.VerificationOutput.VerificationResult = VerificationResultType.VALID;
                this.VerificationOutput.NoOfStates = concreteModel.stateNumber;
                this.VerificationOutput.Transitions = concreteModel.transitionNumber;
            }
        }

        /// <summary>
        /// Creates a population of label encodings. Index 0 comes from the two-argument constructor
        /// on the reference model, index 1 is the trivial encoding, and later indices start from
        /// the one-argument constructor with random bits set. For a population of 1 only index 0 is
        /// built.
        /// </summary>
        public LTSChromosomeEncoding[] InitGeneration(int population, TimedAutomaton referenceModel)
        {
            LTSChromosomeEncoding[] encoding = new LTSChromosomeEncoding[population];
            Random rand = new Random();

            for (int i = 0; i < population; i++)
            {
                // The first two members are fixed; the rest are randomized.
                if (i == 0)
                {
                    encoding[i] = new LTSChromosomeEncoding(referenceModel, referenceModel);
                }
                else
                    if (i == 1)
                    {
                        // SetTrivial is called on a freshly constructed encoding.
                        encoding[i] = new LTSChromosomeEncoding(referenceModel);
                        encoding[i].SetTrivial();
                    }
                    else
                    {
                        // Built from the reference model before random bits are added.
                        encoding[i] = new LTSChromosomeEncoding(referenceModel);
                        
                        // The chromosome is walked in blocks of NumberOfStates bits, sized by
                        // encoding 0.
                        for (int j = 0; j < encoding[i].GeneBits; j = j + encoding[0].NumberOfStates)
                        {
                            // Next(1, 100) yields 1 to 99; only even draws set a bit in the block.
                            int rndn = rand.Next(1, 100);
                            if (rndn % 2 == 0)
                            {
                                // A draw of 38 with 4 states sets bit j+2 of the block; an odd
                                // draw such as 37 leaves the block as constructed.
                                int bitGene = rndn % encoding[0].NumberOfStates;
                                encoding[i].Chromosome[j + bitGene] = true;                                
                            }                            
                            
                        }
                    }                    
            }

            return encoding;
        }

        /// <summary>
        /// Evolves a label-encoding abstraction of referenceModel that is given the component's
        /// accumulated spurious counterexamples. The seed population holds the two-argument
        /// encoding, the trivial one and random variants, and every member of both arrays shares
        /// counterexampleList. After plain or adaptive evolution, the first member of the sorted
        /// final population is compared with the engine's BestEncoding by Evaluate, and the model
        /// of the one with the higher value is returned.
        /// </summary>
        public TimedAutomaton UntimedGeneticAbstractionGeneration(int population, int generationUpperBound, TimedAutomaton referenceModel, List<List<Trace>> counterexampleList, int option)
        {
            // encodings2 is the seed population; otherEncodings is a second array of default
            // encodings handed to the engine alongside it.
            LTSChromosomeEncoding[] encodings2 = new LTSChromosomeEncoding[population];
            LTSChromosomeEncoding[] otherEncodings = new LTSChromosomeEncoding[population];


            // Population must be at least 1, since encodings2[0] seeds the random members and the
            // engine.
            for (int i = 0; i < population; i++)
            {
                // Member 0 is the two-argument encoding of the reference model, which also serves
                // as the template for random members.
                if (i == 0)
                {
                    encodings2[i] = new LTSChromosomeEncoding(referenceModel, referenceModel);
                }
                else
                    if (i == 1)
                    {
                        // Member 1 starts trivial.
                        encodings2[i] = new LTSChromosomeEncoding(referenceModel);
                        encodings2[i].SetTrivial();
                    }
                    else
                    {
                        // The encoding built here is replaced on the next line by a random
                        // encoding derived from member 0.
                        encodings2[i] = new LTSChromosomeEncoding(referenceModel);
                        // RandomEncoding is called on member 0, so member 0 must exist before the
                        // later members are built.
                        encodings2[i] = encodings2[0].RandomEncoding() as LTSChromosomeEncoding;
                    }
                // The same list object is shared, so counterexamples added later by the caller are
                // visible to these encodings.
                encodings2[i].CounterexampleList = counterexampleList;

                // Every member of the second array also shares the counterexample list.
                otherEncodings[i] = new LTSChromosomeEncoding(referenceModel);
                otherEncodings[i].CounterexampleList = counterexampleList;

            }

            // The engine receives the generation bound, both arrays and member 0.
            EvolutionEngine engine = new EvolutionEngine(generationUpperBound, encodings2, otherEncodings, encodings2[0]);

            ChromosomeEncoding[] resultEncoding = null;
            // Option 1 runs Evolution; any other value runs AdaptiveEvolution.
            if (option == 1)
            {
                resultEncoding = engine.Evolution();
            }
            else
            {
                resultEncoding = engine.AdaptiveEvolution();
            }

            

            Debug.Assert(resultEncoding != null);

            // Copied into a list so it can be sorted with the engine's comparer.
            List<ChromosomeEncoding> encodingList = new List<ChromosomeEncoding>();
            for (int i = 0; i < resultEncoding.Length; i++)
            {
                encodingList.Add(resultEncoding[i]);
            }
            // After sorting, index 0 is the member that ChromosomeCompare places first.
            encodingList.Sort(engine.ChromosomeCompare);
            // The engine's best encoding is the default answer.
            LTSChromosomeEncoding resultWarpper = engine.BestEncoding as LTSChromosomeEncoding;
            // The sorted leader replaces the engine's best only when it evaluates strictly higher;
            // a tie keeps BestEncoding.
            if (resultWarpper.Evaluate() < encodingList[0].Evaluate())
            {
                resultWarpper = encodingList[0] as LTSChromosomeEncoding;
            }
                        
            // The chosen encoding is turned into the automaton that replaces the component's
            // abstraction.
            TimedAutomaton result = resultWarpper.GetModel();
            return result;
        }

        /// <summary>
        /// Same procedure as UntimedGeneticAbstractionGeneration, using TAChromosomeEncoding; it is
        /// selected when the property or the model involves clocks. Seeding, the shared
        /// counterexample list, option 1 as Evolution and other values as AdaptiveEvolution, and
        /// the final choice by higher Evaluate are unchanged.
        /// </summary>
        public TimedAutomaton GeneticAbstractionGeneration(int population, int generationUpperBound, TimedAutomaton referenceModel, List<List<Trace>> counterexampleList, int option)
        {
            
            TAChromosomeEncoding[] encodings2 = new TAChromosomeEncoding[population];
            TAChromosomeEncoding[] otherEncodings = new TAChromosomeEncoding[population];
            
            
            for (int i = 0; i < population; i++)
            {
                if (i == 0)
                {
                    // Member 0 is the two-argument encoding of the reference model and seeds the
                    // random members.
                    encodings2[i] = new TAChromosomeEncoding(referenceModel, referenceModel);
                }
                else
                if (i == 1)
                {
                    encodings2[i] = new TAChromosomeEncoding(referenceModel);
                    encodings2[i].SetTrivial();
                }
                else
                {
                    encodings2[i] = new TAChromosomeEncoding(referenceModel);
                    // Random members come from member 0's RandomEncoding.
                    encodings2[i] = encodings2[0].RandomEncoding() as TAChromosomeEncoding;
                }
                encodings2[i].CounterexampleList = counterexampleList;

                otherEncodings[i] = new TAChromosomeEncoding(referenceModel);
                otherEncodings[i].CounterexampleList = counterexampleList;
                
            }

            // The engine gets the same arguments as in the label version.
            EvolutionEngine engine = new EvolutionEngine(generationUpperBound, encodings2, otherEncodings, encodings2[0]);

            ChromosomeEncoding[] resultEncoding = null;
            if (option == 1)
            {
                resultEncoding = engine.Evolution();
            }
            else
            {
                resultEncoding = engine.AdaptiveEvolution();
            }
            

            Debug.Assert(resultEncoding != null);

            List<ChromosomeEncoding> encodingList = new List<ChromosomeEncoding>();
            for (int i = 0; i < resultEncoding.Length; i++)
            {
                encodingList.Add(resultEncoding[i]);
            }
            encodingList.Sort(engine.ChromosomeCompare);
            // Ties between the engine's best and the sorted leader keep the engine's best.
            TAChromosomeEncoding resultWarpper = engine.BestEncoding as TAChromosomeEncoding;
            if (resultWarpper.Evaluate() < encodingList[0].Evaluate())
            {
                resultWarpper = encodingList[0] as TAChromosomeEncoding;
            }

            // The resulting automaton replaces the component's current abstraction.
            TimedAutomaton result = resultWarpper.GetModel();
            return result;
        }

        /// <summary>
        /// Starts every component from a trivial abstraction and composes the abstractions with the
        /// property. While an error is reachable, the counterexample is projected on each concrete
        /// component. A component that cannot replay its projection stores that projection and gets
        /// a new abstraction evolved against all of its stored projections. Unlike
        /// CompositionalAbstractionRefinement, every failing component in a round is refined. Ends
        /// VALID when no error is reachable, or INVALID when a round finds no failing component.
        /// </summary>
        public void GeneticCompositionalAbstractionRefinement(int population, int generationUpperBound, int option)
        {
            List<TimedAutomaton> M1List = new List<TimedAutomaton>();
            List<TimedAutomaton> AbstractionList = new List<TimedAutomaton>();

            List<List<List<Trace>>> counterexampleList = new List<List<List<Trace>>>();
            
            // Timed encodings are used when the property has clocks or the model has a non-empty
            // clock mapping; otherwise clock-free label encodings are used.
            bool dynamic = (Property.ClockNames.Count == 0) ? false : true;
            // A non-empty clock mapping also selects timed encodings, even for a clock-free
            // property.
            if (this.Model.ClockMapping != null && this.Model.ClockMapping.Count != 0)
            {
                dynamic = true;
            }


            // Components are taken in ListOfAutomata order, without permutation.
            foreach (TimedAutomaton effect in Model.ListOfAutomata)
            {                
                
                // Event lists are computed for projection.
                effect.GetEventList();
                
                M1List.Add(effect);

                List<List<Trace>> projectList = new List<List<Trace>>();
                counterexampleList.Add(projectList);

                // The initial abstraction is the model of a trivial encoding, timed or label as
                // chosen above.
                TimedAutomaton abstraction = null;
                if (dynamic)
                {
                    TAChromosomeEncoding abstact = new TAChromosomeEncoding(effect);
                    abstact.SetTrivial();
                    abstraction = abstact.GetModel();
                }
                else
                {
                    LTSChromosomeEncoding lable = new LTSChromosomeEncoding(effect);
                    lable.SetTrivial();
                    abstraction = lable.GetModel();
                }

                // Initial abstractions get "_I" appended to their names; refined ones get the
                // running refinement count appended.
                abstraction.Name += "_I";
                AbstractionList.Add(abstraction);
            }

            // The property sits at the same last index in both lists, so loops bounded by Count -
            // 1 skip it.
            M1List.Add(this.Property);
            AbstractionList.Add(this.Property);            
            // The composed system is built over the abstraction list.
            TimedAutomata system = new TimedAutomata(AbstractionList);

            // Placeholder; the first round overwrites it.
            KeyValuePair<bool, List<Trace>> result = new KeyValuePair<bool, List<Trace>>(true, new List<Trace>()); 
                        
            // compositionIterations is not reset here, so it continues from any earlier run on
            // this instance.
            refinementIterations = 0;
            bool repeat;

            do
            {
                // True because the property is part of the composition.
                TimedAutomaton concreteModel = system.parallelCompose(true, Spec, InitialStep as TAConfiguration);
                // Counts one composition per round.
                compositionIterations = compositionIterations + 1;
                recordMaxStateTransNumber(concreteModel.stateNumber, concreteModel.transitionNumber);
                result = concreteModel.reachError();
                // No reachable error proves the assertion for the concrete system too, so the
                // method returns VALID.
                if (!result.Key)
                {
                    this.VerificationOutput.VerificationResult = VerificationResultType.VALID;
                    this.VerificationOutput.NoOfStates = TotalStateNumber;
                    this.VerificationOutput.Transitions = TotalTransitionNumber;
                    return;
                }

                // Stays true unless some component is refined in this round.
                repeat = true;                

                // Every component is checked in the same round.
                for (int i = 0; i < AbstractionList.Count - 1; i++)
                {
                    // getTraceRun returns the concrete states that follow the projected steps.
                    List<Trace> projectTrace = projectCounterexample(result.Value, M1List[i]);
                    List<State> counterPath = M1List[i].getTraceRun(projectTrace);

                    // Fewer states than projected steps means this component cannot follow the
                    // counterexample. With 6 projected steps and a run of 4 states, component i is
                    // refined.
                    if (counterPath.Count < projectTrace.Count)
                    {
                        repeat = false;
                        // Projections accumulate per component, and the shared list is handed to
                        // the new population.
                        counterexampleList[i].Add(projectTrace);
                        // The encoding family chosen for the initial abstractions is kept for
                        // refined ones.
                        if (dynamic)
                        {
                            AbstractionList[i] = GeneticAbstractionGeneration(population, generationUpperBound, M1List[i], counterexampleList[i], option);
                        }
                        else
                        {
                            AbstractionList[i] = UntimedGeneticAbstractionGeneration(population, generationUpperBound, M1List[i], counterexampleList[i], option);
                        }
                        
                        // Counts one refinement per refined component.
                        refinementIterations = refinementIterations + 1;
                        // Suffixes make successive abstraction names differ, since the count grows
                        // on each refinement.
                        AbstractionList[i].Name += Convert.ToString(refinementIterations);
                        // The new abstraction takes the component's events for the next
                        // projection.
                        AbstractionList[i].eventList = M1List[i].eventList;
                    }
                }
            } while (!repeat);

            // Reached when every component replays its projection of the last counterexample.
            this.VerificationOutput.VerificationResult = VerificationResultType.INVALID;
            this.VerificationOutput.CounterExampleTrace = new List<ConfigurationBase>();

            foreach (Trace trace in result.Value)
            {
                this.VerificationOutput.CounterExampleTrace.Add(trace.destination.configuration);
            }

            this.VerificationOutput.NoOfStates = TotalStateNumber;
            this.VerificationOutput.Transitions = TotalTransitionNumber;

            this.errorTrace = result.Value;
        }

        /// <summary>
        /// Starts every component from trivialAbstraction and composes the abstractions with the
        /// property. While an error is reachable, components are scanned in order and the first one
        /// whose concrete automaton cannot replay its projection gets one abstract state split by
        /// refinement with refinementOption; the loop then recomposes. When every component replays
        /// its projection, the counterexample is reported as INVALID.
        /// </summary>
        public void CompositionalAbstractionRefinement(int refinementOption)
        {
            List<TimedAutomaton> M1List = new List<TimedAutomaton>();
            List<TimedAutomaton> AbstractionList = new List<TimedAutomaton>();

            // Per component, whether its projection replayed the last time the scan reached it.
            bool[] GIFlag = new bool[Model.ListOfAutomata.Count];            
            bool repeat = true;
                       
            foreach (TimedAutomaton effect in Model.ListOfAutomata)
            {
                M1List.Add(effect);
                effect.GetEventList();
            }

            
            // Each abstraction starts as a single abstract state covering the component's
            // reachable states.
            for (int i = 0; i < M1List.Count; i++)
            {
                // trivialAbstraction also sets AbstractState on those concrete states, which
                // refinement relies on.
                AbstractionList.Add(trivialAbstraction(M1List[i]));
            }

            // The property sits at the last index of both lists and is excluded from the scan.
            M1List.Add(this.Property);
            AbstractionList.Add(this.Property);            
            TimedAutomata system = new TimedAutomata(AbstractionList);

            // Both counters restart for this run.
            refinementIterations = 0;
            compositionIterations = 0;

            KeyValuePair<bool, List<Trace>> result = new KeyValuePair<bool, List<Trace>>(true, new List<Trace>()); 
                        
            do
            {
                // Recomposed each round from the current abstractions.
                TimedAutomaton concreteModel = system.parallelCompose(true, Spec, InitialStep as TAConfiguration);
                compositionIterations = compositionIterations + 1;
                recordMaxStateTransNumber(concreteModel.stateNumber, concreteModel.transitionNumber);
                result = concreteModel.reachError();
                if (!result.Key)
                {
                    this.VerificationOutput.VerificationResult = VerificationResultType.VALID;
                    this.VerificationOutput.NoOfStates = TotalStateNumber;
                    this.VerificationOutput.Transitions = TotalTransitionNumber;
                    return;
                }

                repeat = true;                

                // The scan stops at the first spurious component.
                for (int i = 0; i < AbstractionList.Count - 1; i++)
                {
                    // Keeps the first step and the steps whose events the component has.
                    List<Trace> projectTrace = projectCounterexample(result.Value, M1List[i]);
                    List<State> counterPath = M1List[i].getTraceRun(projectTrace);

                    // A run shorter than the projection marks the counterexample as spurious for
                    // this component.
                    if (counterPath.Count < projectTrace.Count)
                    {
                        // The component is marked as not replaying its projection in this round.
                        GIFlag[i] = false;
                        repeat = false;

                        // Passes the projection and the partial concrete run so refinement can
                        // find the split point.
                        AbstractionList[i] = refinement(AbstractionList[i] as AbstractTA, M1List[i], projectTrace, counterPath, refinementOption);
                        AbstractionList[i].eventList = M1List[i].eventList;
                        refinementIterations = refinementIterations + 1;
                        // At most one component is refined per round, so later components are
                        // checked against the next counterexample.
                        break;
                    }
                    else
                    {                        
                        // This component replays its projection.
                        GIFlag[i] = true;
                    }
                }
            } while (!repeat);

            // Reached only when no component was refined in the last round.
            this.VerificationOutput.VerificationResult = VerificationResultType.INVALID;
            this.VerificationOutput.CounterExampleTrace = new List<ConfigurationBase>();
            foreach (Trace trace in result.Value)
            {
                this.VerificationOutput.CounterExampleTrace.Add(trace.destination.configuration);
            }

            this.VerificationOutput.NoOfStates = TotalStateNumber;
            this.VerificationOutput.Transitions = TotalTransitionNumber;

            this.errorTrace = result.Value;
        }

        /// <summary>
        /// Splits the permuted components into M1List, kept concrete, and Group2, replaced by an
        /// abstraction. Each round composes M1, the abstraction and the property. The first round
        /// uses a trivial abstraction and later rounds refine it with the previous projection and
        /// concrete run. Ends VALID when no error is reachable, or INVALID when Group2 replays its
        /// full projection of the counterexample.
        /// </summary>
        public void AGARVerification(int refinementOption)
        {
            // Peaks are cleared again; the composition of Group2 in partitionTAs is the first size
            // recorded after this.
            maxStateNumber = 0;
            maxTransitionNumber = 0;
            // Permutation must precede partitioning, which reads modelArray.
            permuteModels();
            // Fills M1List, M2List and Group2.
            partitionTAs();

            // One abstract state covers every reachable state of Group2.
            AbstractTA nextAbstraction = trivialAbstraction(Group2);

            List<TimedAutomaton> listTAs = new List<TimedAutomaton>();
            foreach (TimedAutomaton m1 in M1List)
            {
                listTAs.Add(m1);
            }

            // Slot of the abstraction in the system list, right after the M1 components; each
            // round overwrites it.
            int Group1Index = listTAs.Count;
            // The property follows the abstraction at the last slot.
            listTAs.Add(nextAbstraction);
            listTAs.Add(this.Property);
            TimedAutomata system = new TimedAutomata(listTAs);

            List<State> concreteCounterexample = new List<State>();
            List<Trace> projectedCounterexample = new List<Trace>();

            KeyValuePair<bool, List<Trace>> result = new KeyValuePair<bool, List<Trace>>(true, new List<Trace>());

            refinementIterations = 0;

            // Each pass refines the abstraction if needed, composes and checks for an error.
            do
            {
                refinementIterations = refinementIterations + 1;
                // The first round uses the trivial abstraction unchanged, so a proof found in the
                // first round reports 1 iteration.
                if (refinementIterations != 1)
                {
                    // Uses the projection and concrete run from the previous round's
                    // counterexample.
                    nextAbstraction = refinement(nextAbstraction, Group2, projectedCounterexample, concreteCounterexample, refinementOption);
                    nextAbstraction.eventList = Group2.eventList;
                }
                // The refined abstraction is written into the system's own list, so the next
                // composition uses it.
                system.ListOfAutomata[Group1Index] = nextAbstraction;
                // True because the property is included.
                TimedAutomaton concreteModel = system.parallelCompose(true, Spec, InitialStep as TAConfiguration);
                recordMaxStateTransNumber(concreteModel.stateNumber, concreteModel.transitionNumber);
                result = concreteModel.reachError();
                // No reachable error proves the assertion.
                if (!result.Key)
                {
                    this.VerificationOutput.VerificationResult = VerificationResultType.VALID;
                    this.VerificationOutput.NoOfStates = TotalStateNumber;
                    this.VerificationOutput.Transitions = TotalTransitionNumber;
                    return;
                }
                // Keeps the first step and the steps whose events Group2 has.
                projectedCounterexample = projectCounterexample(result.Value, Group2);

                // The loop repeats while Group2 cannot follow the whole projection, that is while
                // the counterexample is spurious.
                concreteCounterexample = Group2.getTraceRun(projectedCounterexample);
            }
            while (concreteCounterexample.Count < projectedCounterexample.Count);

            this.VerificationOutput.VerificationResult = VerificationResultType.INVALID;
            this.VerificationOutput.CounterExampleTrace = new List<ConfigurationBase>();
            foreach (Trace trace in result.Value)
            {
                this.VerificationOutput.CounterExampleTrace.Add(trace.destination.configuration);
            }

            this.VerificationOutput.NoOfStates = TotalStateNumber;
            this.VerificationOutput.Transitions = TotalTransitionNumber;
            errorTrace = result.Value;
        }

        /// <summary>
        /// Keeps the first step unconditionally and every later step whose event ID is in
        /// projectTA's event list, computing that list when it is null. Steps with events [start,
        /// a, b, a] projected on {a} give [start, a, a]. The entries are the same Trace objects as
        /// in the input.
        /// </summary>
        public List<Trace> projectCounterexample(List<Trace> counterexample, TimedAutomaton projectTA)
        {
            List<Trace> projectTrace = new List<Trace>();
            for (int i = 0; i < counterexample.Count; i++)
            {
                // The start step carries no event to filter on.
                if (i == 0)
                {
                    projectTrace.Add(counterexample[i]);
                }
                else
                {                  
                    Transition transition = counterexample[i].reasonTrans;
                    // Computed lazily, so callers do not need to prepare the list.
                    if (projectTA.eventList == null)
                        projectTA.GetEventList();
                    // Event IDs are compared by string value.
                    if (projectTA.eventList.Contains(transition.Event.GetID()))
                    {
                        projectTrace.Add(counterexample[i]);
                    }
                }
            }

            // Empty input gives an empty list.
            return projectTrace;
        }
        /// <summary>
        /// Formats a trace as "S0 -- [e1] --&gt; S1 -- [e2] --&gt; S2", where each bracketed event
        /// is the one that entered the state after it; empty input gives an empty string.
        /// </summary>
        public string counterexampleString(List<Trace> counterexample)
        {
            string counters = "";
            for (int count = 0; count < counterexample.Count; count++)
            {
                // The first step contributes its state name only.
                if (count == 0)
                {
                    counters = counters + counterexample[count].destination.Name;
                }
                else
                {
                    // Later steps add their event in brackets followed by the state name.
                    counters = counters + " -- [";
                    counters = counters + counterexample[count].reasonTrans.Event.GetID();
                    counters = counters + "] --> " + counterexample[count].destination.Name;
                }
            }

            return counters;
        }

        /// <summary>
        /// Splits one abstract state to exclude a spurious run, taking both runs as Trace lists.
        /// Scanning the concrete run backwards, it finds the last position where the concrete state
        /// still lies in the abstract state visited there and that state has at least two members.
        /// Option 1 moves every member enabling the next counterexample event into a new abstract
        /// state, and option 2 moves the concrete run's state. Other options move one enabling
        /// member plus a random share of the rest. Transitions are then rebuilt, and the caller
        /// sets eventList on the result.
        /// </summary>
        public AbstractTA refinementRecursiveVersion(AbstractTA abstraction, TimedAutomaton concreteModel, List<Trace> counterexample, List<Trace> abstractRuns, List<Trace> concreteRuns, int option)
        {
            // Only the destination of each step is kept, so both runs become state sequences.
            List<State> concreteRun = new List<State>();
            List<State> abstractRun = new List<State>();
            for (int i = 0; i < concreteRuns.Count; i++)
            {
                concreteRun.Add(concreteRuns[i].destination);
            }

            for (int i = 0; i < abstractRuns.Count; i++)
            {
                abstractRun.Add(abstractRuns[i].destination);
            }

            // recordPoint is one more than the index of the split position; 0 means none was
            // found.
            int recordPoint = 0;

            // Example: for a 3-state concrete run, if the abstract state at index 2 has one member
            // but the one at index 1 has three and contains the concrete state there, recordPoint
            // becomes 2.
            for (int i = concreteRun.Count; i > 0; i--)
            {
                AbstractState targetAbs = abstractRun[i - 1] as AbstractState;
                AbstractState currentAbs = concreteRun[i - 1].AbstractState;
                // A split needs at least two members, and the concrete run must still be inside
                // that abstract state at this point.
                if (targetAbs.concreteStates.Count >= 2 && currentAbs == targetAbs)
                {
                    recordPoint = i;
                    break;
                }
            }

            // A spurious run is expected to give such a position.
            System.Diagnostics.Debug.Assert(recordPoint > 0);

            // The abstract state to split, taken from the abstract run at the chosen position.
            AbstractState refineState = abstractRun[recordPoint - 1] as AbstractState;

            State move = null;

            // Named like the input and given its States list; parameters and clock names are
            // passed as null here.
            AbstractTA result = new AbstractTA(abstraction.Name, null, null, abstraction.States);
            // A fresh transition list, filled by generateTransitionsOptimized at the end.
            result.Transitions = new List<Transition>();
            // Receives the members moved out of refineState.
            AbstractState newAbstractState = new AbstractState();

            // Uses the event of the step leaving the split position, so the counterexample must
            // have at least recordPoint + 1 entries.
            string refineEvent = counterexample[recordPoint].reasonTrans.Event.GetID();

            // Option 1 separates every member that enables the refining event from the members
            // that do not.
            if (option == 1)
            {
                // Each member is added at most once, because the inner loop breaks on its first
                // enabling transition.
                List<State> possibleStates = new List<State>();
                foreach (KeyValuePair<string, State> source in refineState.concreteStates)
                {
                    State sourceState = source.Value;
                    foreach (Transition trans in sourceState.OutgoingTransitions)
                    {
                        if (trans.Event.GetID() == refineEvent)
                        {
                            move = sourceState;
                            possibleStates.Add(move);
                            break;
                        }
                    }
                }
                System.Diagnostics.Debug.Assert(possibleStates.Count > 0);

                // Every enabling member is repointed to the new abstract state and removed from
                // the old one.
                foreach (State target in possibleStates)
                {
                    newAbstractState.concreteStates.Add(target.GetID(), target);
                    target.AbstractState = newAbstractState;

                    System.Diagnostics.Debug.Assert(target.AbstractState != null);
                    // The initial abstract state stays at slot 0 of States: the new state takes
                    // that slot and the old one is appended.
                    if (target.IsInitial && refineState.IsInitial)
                    {
                        refineState.IsInitial = false;
                        newAbstractState.IsInitial = true;
                        result.InitialState = newAbstractState;
                        result.States[0] = newAbstractState;
                        result.States.Add(refineState);
                    }
                    else
                    {
                        result.States.Add(newAbstractState);
                    }
                    // Removal by ID leaves the old state with the non-enabling members.
                    refineState.concreteStates.Remove(target.GetID());
                }
            }
            else if (option == 2)
            {
                // Option 2 moves only the concrete state at the split position.
                move = concreteRun[recordPoint - 1];
                System.Diagnostics.Debug.Assert(move != null);

                newAbstractState.concreteStates.Add(move.GetID(), move);
                move.AbstractState = newAbstractState;

                System.Diagnostics.Debug.Assert(move.AbstractState != null);
                // The same slot-0 rule applies when the moved state is initial.
                if (move.IsInitial && refineState.IsInitial)
                {
                    refineState.IsInitial = false;
                    newAbstractState.IsInitial = true;
                    result.InitialState = newAbstractState;
                    result.States[0] = newAbstractState;
                    result.States.Add(refineState);
                }
                else
                {
                    result.States.Add(newAbstractState);
                }

                // The asserts check that the removal actually dropped a member.
                int concretePre = refineState.concreteStates.Count;
                refineState.concreteStates.Remove(move.GetID());
                System.Diagnostics.Debug.Assert(refineState.concreteStates.Count < concretePre);

            }
            else
            {
                // Option 3 starts from the first member, in dictionary order, that enables the
                // refining event.
                bool find = false;
                foreach (KeyValuePair<string, State> source in refineState.concreteStates)
                {
                    State sourceState = source.Value;
                    foreach (Transition trans in sourceState.OutgoingTransitions)
                    {
                        if (trans.Event.GetID() == refineEvent)
                        {
                            move = sourceState;
                            find = true;
                            break;
                        }
                    }
                    // Stops scanning members once one enabling member is found.
                    if (find)
                        break;
                }
                // A member enabling the event is expected to exist.
                System.Diagnostics.Debug.Assert(move != null);

                newAbstractState.concreteStates.Add(move.GetID(), move);
                move.AbstractState = newAbstractState;

                System.Diagnostics.Debug.Assert(move.AbstractState != null);
                if (move.IsInitial && refineState.IsInitial)
                {
                    refineState.IsInitial = false;
                    newAbstractState.IsInitial = true;
                    result.InitialState = newAbstractState;
                    result.States[0] = newAbstractState;
                    result.States.Add(refineState);
                }
                else
                {
                    result.States.Add(newAbstractState);
                }

                // The enabling member leaves the old abstract state first.
                refineState.concreteStates.Remove(move.GetID());
                // moveTo is the state that stays behind: the concrete run's state at the split
                // position, or another remaining member if that state was the one moved.
                State moveTo = concreteRun[recordPoint - 1];
                // Any remaining member differs from move, since move was already removed.
                if (moveTo == move)
                {
                    foreach (KeyValuePair<string, State> source in refineState.concreteStates)
                    {
                        State sourceState = source.Value;
                        if (sourceState != moveTo)
                        {
                            moveTo = sourceState;
                            break;
                        }
                    }
                    System.Diagnostics.Debug.Assert(moveTo != move);
                }

                // Seeded from a new Guid hash, so each call gets its own seed.
                Random rand = new Random(System.Guid.NewGuid().GetHashCode());

                foreach (KeyValuePair<string, State> lessEnabled in refineState.concreteStates)
                {
                    State sourceState = lessEnabled.Value;

                    // Next(1, 100) yields 1 to 99, and 50 of those are odd, so each remaining
                    // member other than moveTo joins the new state with probability 50/99.
                    int rndn = rand.Next(1, 100) % 2;
                    if (sourceState != moveTo && rndn == 1)
                    {
                        newAbstractState.concreteStates.Add(sourceState.GetID(), sourceState);
                        sourceState.AbstractState = newAbstractState;
                        // When the initial concrete state moves, the new abstract state becomes
                        // initial and takes slot 0.
                        if (sourceState.IsInitial)
                        {
                            refineState.IsInitial = false;
                            newAbstractState.IsInitial = true;
                            result.InitialState = newAbstractState;
                            result.States[0] = newAbstractState;
                        }
                    }
                }

                // Members are removed from refineState in a second pass instead of inside the loop
                // that enumerates refineState.
                foreach (KeyValuePair<string, State> lessEnabled in newAbstractState.concreteStates)
                {
                    State sourceState = lessEnabled.Value;
                    if (refineState.concreteStates.ContainsKey(sourceState.GetID()))
                    {
                        refineState.concreteStates.Remove(sourceState.GetID());
                    }
                }
            }

            // Rebuilds abstract transitions from the new partition, starting at the initial
            // abstract state.
            generateTransitionsOptimized(result);
            return result;
        }
        /// <summary>
        /// Non-recursive form: getTraceRun on the abstraction is called with isRecursive false.
        /// </summary>
        public AbstractTA refinement(AbstractTA abstraction, TimedAutomaton concreteModel, List<Trace> counterexample, List<State> concreteStateRun, int option)
        {
            return refinement(abstraction, concreteModel, counterexample, concreteStateRun, option, false);
        }

        /// <summary>
        /// Same split procedure as refinementRecursiveVersion, with the same three options and
        /// random share, but it derives the abstract run itself through
        /// abstraction.getTraceRun(counterexample, isRecursive) and takes the concrete run as a
        /// state list. Callers pass a projected counterexample and the partial concrete run from
        /// getTraceRun on the concrete automaton, and set eventList on the result.
        /// </summary>
        public AbstractTA refinement(AbstractTA abstraction, TimedAutomaton concreteModel, List<Trace> counterexample, List<State> concreteStateRun, int option, bool isRecursive)
        {
            // The abstract run must be at least as long as the concrete run, because it is indexed
            // by the concrete run's positions.
            List<State> abstractRun = abstraction.getTraceRun(counterexample, isRecursive);

            // One more than the index of the split position; 0 means none was found.
            int recordPoint = 0;
                        
            // Scans backwards, so the split happens at the latest position where the concrete run
            // is still inside a splittable abstract state.
            for (int i = concreteStateRun.Count; i > 0; i--)
            {
                AbstractState targetAbs = abstractRun[i - 1] as AbstractState;
                AbstractState currentAbs = concreteStateRun[i - 1].AbstractState;                
                // At least two members are needed for a split, and the concrete state must still
                // map to this abstract state.
                if (targetAbs.concreteStates.Count >= 2 && currentAbs == targetAbs)
                {
                    recordPoint = i;                    
                    break;
                }
            }

            // A spurious counterexample is expected to yield such a position.
            System.Diagnostics.Debug.Assert(recordPoint > 0);

            AbstractState refineState = abstractRun[recordPoint - 1] as AbstractState;

            State move = null;

            // The result receives the input's States; a fresh transition list is set next.
            AbstractTA result = new AbstractTA(abstraction.Name, null, null, abstraction.States);
            result.Transitions = new List<Transition>();
            AbstractState newAbstractState = new AbstractState();

            // Event of the step leaving the split position; the counterexample needs recordPoint +
            // 1 entries.
            string refineEvent = counterexample[recordPoint].reasonTrans.Event.GetID();

            // Option 1 moves every member that enables the refining event.
            if (option == 1)
            {
                // A member is listed once at its first enabling transition.
                List<State> possibleStates = new List<State>();
                foreach (KeyValuePair<string, State> source in refineState.concreteStates)
                {
                    State sourceState = source.Value;                    
                    foreach (Transition trans in sourceState.OutgoingTransitions)
                    {
                        if (trans.Event.GetID() == refineEvent)
                        {
                            move = sourceState;
                            possibleStates.Add(move);                            
                            break;
                        }
                    }                    
                }
                System.Diagnostics.Debug.Assert(possibleStates.Count > 0);

                foreach (State target in possibleStates)
                {
                    // Moved members point their AbstractState at the new state, which
                    // generateTransitionsOptimized follows when it rebuilds edges.
                    newAbstractState.concreteStates.Add(target.GetID(), target);
                    target.AbstractState = newAbstractState;

                    System.Diagnostics.Debug.Assert(target.AbstractState != null);
                    // If the initial abstract state is split and the initial concrete state moves,
                    // the new state takes slot 0 of States and becomes the initial state. The old
                    // state takes the new state's earlier slot or is appended, so it stays in the list.
                    if (target.IsInitial && refineState.IsInitial)
                    {
                        refineState.IsInitial = false;
                        newAbstractState.IsInitial = true;
                        result.InitialState = newAbstractState;
                        int existing = result.States.IndexOf(newAbstractState);
                        result.States[0] = newAbstractState;
                        if (existing > 0)
                            result.States[existing] = refineState;
                        else
                            result.States.Add(refineState);
                    }
                    else if (!result.States.Contains(newAbstractState))
                    {
                        result.States.Add(newAbstractState);
                    }
                    // The old state keeps the members that do not enable the event.
                    refineState.concreteStates.Remove(target.GetID());
                }
            }
            else if (option == 2)
            {
                // Option 2 moves the concrete run's state at the split position.
                move = concreteStateRun[recordPoint - 1];
                System.Diagnostics.Debug.Assert(move != null);

                newAbstractState.concreteStates.Add(move.GetID(), move);
                move.AbstractState = newAbstractState;

                System.Diagnostics.Debug.Assert(move.AbstractState != null);
                if (move.IsInitial && refineState.IsInitial)
                {
                    refineState.IsInitial = false;
                    newAbstractState.IsInitial = true;
                    result.InitialState = newAbstractState;
                    result.States[0] = newAbstractState;
                    result.States.Add(refineState);
                }
                else
                {
                    result.States.Add(newAbstractState);
                }

                // The assert below checks that the removal dropped one member.
                int concretePre = refineState.concreteStates.Count;                
                refineState.concreteStates.Remove(move.GetID());
                System.Diagnostics.Debug.Assert(refineState.concreteStates.Count < concretePre);
                                
            }
            else
            {
                // Option 3 picks the first member, in dictionary order, with an outgoing
                // transition on the refining event.
                bool find = false;
                foreach (KeyValuePair<string, State> source in refineState.concreteStates)
                {
                    State sourceState = source.Value;
                    foreach (Transition trans in sourceState.OutgoingTransitions)
                    {
                        if (trans.Event.GetID() == refineEvent)
                        {
                            move = sourceState;
                            find = true;
                            break;
                        }
                    }
                    if (find)
                        break;
                }
                System.Diagnostics.Debug.Assert(move != null);

                newAbstractState.concreteStates.Add(move.GetID(), move);
                move.AbstractState = newAbstractState;

                System.Diagnostics.Debug.Assert(move.AbstractState != null);
                if (move.IsInitial && refineState.IsInitial)
                {
                    refineState.IsInitial = false;
                    newAbstractState.IsInitial = true;
                    result.InitialState = newAbstractState;
                    result.States[0] = newAbstractState;
                    result.States.Add(refineState);
                }
                else
                {
                    result.States.Add(newAbstractState);
                }

                // The picked member leaves the old state before the random share is drawn.
                refineState.concreteStates.Remove(move.GetID());
                // The concrete run's state stays behind; if it was the moved one, another
                // remaining member stands in for it.
                State moveTo = concreteStateRun[recordPoint - 1];
                if (moveTo == move)
                {
                    foreach (KeyValuePair<string, State> source in refineState.concreteStates)
                    {
                        State sourceState = source.Value;
                        if (sourceState != moveTo)
                        {
                            moveTo = sourceState;
                            break;
                        }
                    }
                    System.Diagnostics.Debug.Assert(moveTo != move);
                }

                // A new Guid hash gives each call its own seed.
                Random rand = new Random(System.Guid.NewGuid().GetHashCode());

                foreach (KeyValuePair<string, State> lessEnabled in refineState.concreteStates)
                {
                    State sourceState = lessEnabled.Value;

                    // An odd draw from 1 to 99, with probability 50/99, moves a member other than
                    // moveTo.
                    int rndn = rand.Next(1, 100) % 2;
                    if (sourceState != moveTo && rndn == 1)
                    {
                        newAbstractState.concreteStates.Add(sourceState.GetID(), sourceState);
                        sourceState.AbstractState = newAbstractState;
                        if (sourceState.IsInitial)
                        {
                            refineState.IsInitial = false;
                            newAbstractState.IsInitial = true;
                            result.InitialState = newAbstractState;
                            result.States[0] = newAbstractState;
                        }
                    }
                }

                // Moved members are removed from the old state in this second pass, not while
                // enumerating it.
                foreach (KeyValuePair<string, State> lessEnabled in newAbstractState.concreteStates)
                {
                    State sourceState = lessEnabled.Value;
                    if (refineState.concreteStates.ContainsKey(sourceState.GetID()))
                    {
                        refineState.concreteStates.Remove(sourceState.GetID());
                    }
                }
            }

            // Abstract transitions are rebuilt for the new partition.
            generateTransitionsOptimized(result);
            return result;
        }

        /// <summary>
        /// Picks the split index: Length / 2 for more than two components and 0 for exactly two.
        /// Five components give 2, so indices 0 to 2 go to M1 and 3 to 4 to M2; two components give
        /// one in each group.
        /// </summary>
        private void partitionTAs()
        {
            int helfIndex = 0;

            // With four components the index is 2, which leaves one component for M2.
            if (modelArray.Length > 2)
            {
                helfIndex = modelArray.Length / 2;
            }
            else if (modelArray.Length == 2)
            {
                // With two components, index 0 puts the first in M1 and the second in M2.
                helfIndex = 0;
            }
            else
            {
                // Fewer than two components trips this debug assertion.
                System.Diagnostics.Debug.Assert(false);
            }

            // The index is inclusive for M1.
            partitionTAs(helfIndex);
        }
        /// <summary>
        /// Fills M1List with indices up to and including helfIndex and M2List with the rest, then
        /// builds Group2 from M2List. A single member is used directly without composing, so it
        /// adds nothing to the counters; otherwise the members are composed without the property
        /// and the product's sizes are recorded.
        /// </summary>
        private void partitionTAs(int helfIndex)
        {
            M1List = new List<TimedAutomaton>();
            M2List = new List<TimedAutomaton>();

            for (int i = 0; i < modelArray.Length; i++)
            {
                // Index helfIndex itself goes to M1.
                if (i <= helfIndex)
                {
                    M1List.Add(modelArray[i]);
                }
                else
                {
                    M2List.Add(modelArray[i]);
                }
            }

            // A single second-group component is used as is.
            if (M2List.Count == 1)
            {
                Group2 = M2List[0];
            }
            else
            {
                // Several components are composed into one automaton.
                TimedAutomata m2 = new TimedAutomata(M2List);
                Group2 = m2.parallelCompose(false, Spec, InitialStep as TAConfiguration);
                // The product's sizes go into the peak and total counters.
                recordMaxStateTransNumber(Group2.stateNumber, Group2.transitionNumber);
            }
        }

        /// <summary>
        /// Keeps the state count of the largest composition together with that composition's
        /// transition count, keeping the first on ties, and adds both values to the totals on every
        /// call. Calls (10, 30), (8, 50) and (12, 20) leave peaks of 12 and 20 and totals of 30 and
        /// 100.
        /// </summary>
        public void recordMaxStateTransNumber(int stateNumber, int transitionNumber)
        {
            // Only a strictly larger state count replaces the peaks.
            if (stateNumber > maxStateNumber)
            {
                maxStateNumber = stateNumber;
                maxTransitionNumber = transitionNumber;
            }

            // Totals grow on every call, whether or not the peak changed.
            TotalStateNumber += stateNumber;
            TotalTransitionNumber += transitionNumber;

        }

        /// <summary>
        /// Walks the states reachable from the concrete initial state breadth-first, puts each into
        /// one initial abstract state and points its AbstractState at it. Every successor of a
        /// reachable state is itself reachable, so every generated abstract transition is a
        /// self-loop on that state. The result shares the concrete model's parameters, clock names,
        /// Args and event list objects.
        /// </summary>
        public AbstractTA trivialAbstraction(TimedAutomaton concreteModel)
        {
            // The single abstract state is the list's only entry.
            List<State> states = new List<State>();
            AbstractState newAbstractState = new AbstractState();
            states.Add(newAbstractState);

            // Parameters and clock names are passed by reference, not copied.
            AbstractTA result = new AbstractTA(concreteModel.Name, concreteModel.Parameters, concreteModel.ClockNames, states);
            result.eventList = concreteModel.eventList;

            // Args and the event list are shared with the concrete model.
            result.Args = concreteModel.Args;
            result.ClockNames = concreteModel.ClockNames;
            result.Transitions = new List<Transition>();
            // The lone abstract state is the initial one.
            newAbstractState.IsInitial = true;
                                    
            // Queue for the breadth-first walk.
            Queue<State> statesQueue = new Queue<State>();

            // Keyed by state ID; states are marked when enqueued, so none is queued twice.
            StringHashTable visitMarker = new StringHashTable(HashTableSize);
            
            // The walk starts from the concrete initial state.
            statesQueue.Enqueue(concreteModel.InitialState);
            visitMarker.Add(concreteModel.InitialState.GetID());

            // Runs until the reachable part is exhausted.
            while (statesQueue.Count != 0)
            {                
                State source = statesQueue.Dequeue();
                // Membership and the AbstractState link are set when a state is dequeued.
                newAbstractState.concreteStates.Add(source.GetID(), source);
                source.AbstractState = newAbstractState;

                // Unseen successors are queued.
                foreach (Transition trans in source.OutgoingTransitions)
                {
                    string transID = trans.ToState.GetID();
                    // Successors are identified by GetID.
                    if (!visitMarker.ContainsKey(transID))
                    {
                        statesQueue.Enqueue(trans.ToState);
                        visitMarker.Add(transID);
                    }
                }
            }

            // With one abstract state, this produces one self-loop per distinct event and
            // transition ID.
            generateTransitionsOptimized(result);
            return result;
        }
        /// <summary>
        /// Rebuilds the transitions of an abstraction by walking abstract states breadth-first from
        /// the initial one. Each concrete transition of a member becomes an abstract transition to
        /// its target's AbstractState unless an existing one already matches it. A match has the
        /// same event ID and abstract target, guards that are both null or have equal
        /// ExpressionIDs, and clock guards that are both null or equal element by element through
        /// ToString. abstractStateNumbers ends as the count of abstract states reached.
        /// </summary>
        public void generateTransitions(AbstractTA abstraction)
        {
            // Abstract states are tracked by Name, so names must be distinct for the walk to visit
            // each one.
            StringHashTable visitMarker = new StringHashTable(HashTableSize);
            Queue<AbstractState> statesQueue = new Queue<AbstractState>();

            // The initial state is marked before the walk starts.
            visitMarker.Add(abstraction.InitialState.Name);
            statesQueue.Enqueue(abstraction.InitialState as AbstractState);
                        
            // Transitions and the state count are rebuilt from scratch on each call.
            abstraction.Transitions.Clear();
            abstraction.abstractStateNumbers = 0;
            while (statesQueue.Count != 0)
            {                
                // Abstract states not reachable from the initial one are never dequeued and keep
                // their old outgoing lists.
                AbstractState source = statesQueue.Dequeue();

                abstraction.abstractStateNumbers++;

                // Clears earlier abstract edges, since they may point to states that were split.
                source.OutgoingTransitions.Clear();

                // Edges are gathered from all concrete members of the abstract state.
                foreach (KeyValuePair<string, State> abstactMember in source.concreteStates)
                {
                    State sourceState = abstactMember.Value;
                    foreach (Transition trans in sourceState.OutgoingTransitions)
                    {
                        bool isRedundant = false;
                        // Linear scan over the edges already built for this abstract state.
                        foreach (Transition existingTrans in source.OutgoingTransitions)
                        {
                            // Event IDs are compared first.
                            if (trans.Event.GetID().Equals(existingTrans.Event.GetID()))
                            {
                                // The abstract target is compared by reference.
                                if (trans.ToState.AbstractState == existingTrans.ToState)
                                {
                                    // Guards match when both are null, or both are present with
                                    // equal ExpressionIDs.
                                    if ((trans.GuardCondition != null && existingTrans.GuardCondition != null) ||
                                        (trans.GuardCondition == null && existingTrans.GuardCondition == null))
                                    {
                                        if ((trans.GuardCondition == null) ||
                                            ((trans.GuardCondition != null) && (trans.GuardCondition.ExpressionID.Equals(existingTrans.GuardCondition.ExpressionID))))
                                        {
                                            // Clock guards must both be null or both be present.
                                            if ((trans.ClockGuardCondition != null && existingTrans.ClockGuardCondition != null) ||
                                                (trans.ClockGuardCondition == null && existingTrans.ClockGuardCondition == null))
                                            {
                                                // Two null clock guards make the edge a duplicate.
                                                if (trans.ClockGuardCondition == null)
                                                {
                                                    isRedundant = true;
                                                    break;
                                                }
                                                else if (trans.ClockGuardCondition.Length == existingTrans.ClockGuardCondition.Length)
                                                {
                                                    // Clock guard arrays of equal length match when
                                                    // every element has the same ToString.
                                                    bool valid = true;
                                                    for (int i = 0; i < trans.ClockGuardCondition.Length; i++)
                                                    {
                                                        if (!trans.ClockGuardCondition[i].ToString().Equals(existingTrans.ClockGuardCondition[i].ToString()))
                                                        {
                                                            valid = false;
                                                            break;
                                                        }
                                                    }
                                                    if (valid)
                                                    {
                                                        isRedundant = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A new edge is added only when nothing matched.
                        if (!isRedundant)
                        {
                            // Copies event, selects, guards, program block, local-variable flag
                            // and clock resets from the concrete transition, with this abstract
                            // state as source.
                            Transition newTrans = new Transition(trans.Event, trans.Selects, trans.ClockGuardCondition, trans.GuardCondition, trans.ProgramBlock, trans.HasLocalVar, source, trans.ToState.AbstractState, trans.ResetClocks);
                            newTrans.ResetClockIDs = trans.ResetClockIDs;

                            // The original-transition collection is shared with the concrete
                            // transition.
                            newTrans.oroginalTransitions = trans.oroginalTransitions;
                            
                            
                            source.OutgoingTransitions.Add(newTrans);
                            abstraction.Transitions.Add(newTrans);
                            // The target abstract state is queued the first time it is seen.
                            if (!visitMarker.ContainsKey(trans.ToState.AbstractState.Name))
                            {
                                statesQueue.Enqueue(trans.ToState.AbstractState);
                                visitMarker.Add(trans.ToState.AbstractState.Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as generateTransitions, but an edge counts as a duplicate when the event ID,
        /// abstract target and GetTransitionID all match, instead of comparing guards and clock
        /// guards. Used by trivialAbstraction and both refinement methods.
        /// </summary>
        public void generateTransitionsOptimized(AbstractTA abstraction)
        {
            StringHashTable visitMarker = new StringHashTable(HashTableSize);
            Queue<AbstractState> statesQueue = new Queue<AbstractState>();

            visitMarker.Add(abstraction.InitialState.Name);
            statesQueue.Enqueue(abstraction.InitialState as AbstractState);

            abstraction.Transitions.Clear();
            abstraction.abstractStateNumbers = 0;
            while (statesQueue.Count != 0)
            {
                AbstractState source = statesQueue.Dequeue();

                abstraction.abstractStateNumbers++;

                source.OutgoingTransitions.Clear();

                foreach (KeyValuePair<string, State> abstactMember in source.concreteStates)
                {
                    State sourceState = abstactMember.Value;
                    foreach (Transition trans in sourceState.OutgoingTransitions)
                    {
                        bool isRedundant = false;
                        foreach (Transition existingTrans in source.OutgoingTransitions)
                        {
                            // Event IDs are compared by string value.
                            if (trans.Event.GetID() == (existingTrans.Event.GetID()))
                            {
                                if (trans.ToState.AbstractState == existingTrans.ToState)
                                {
                                    // The transition ID replaces the guard and clock-guard
                                    // comparisons of generateTransitions.
                                    if ( trans.GetTransitionID() == existingTrans.GetTransitionID())
                                    {
                                        isRedundant = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // A new abstract edge is created when no existing one matched; otherwise
                        // the concrete transition adds nothing.
                        if (!isRedundant)
                        {
                            Transition newTrans = new Transition(trans.Event, trans.Selects, trans.ClockGuardCondition, trans.GuardCondition, trans.ProgramBlock, trans.HasLocalVar, source, trans.ToState.AbstractState, trans.ResetClocks);
                            newTrans.ResetClockIDs = trans.ResetClockIDs;

                            newTrans.oroginalTransitions = trans.oroginalTransitions;


                            source.OutgoingTransitions.Add(newTrans);
                            abstraction.Transitions.Add(newTrans);
                            if (!visitMarker.ContainsKey(trans.ToState.AbstractState.Name))
                            {
                                statesQueue.Enqueue(trans.ToState.AbstractState);
                                visitMarker.Add(trans.ToState.AbstractState.Name);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Writes a text model for a ring of n philosophers and n forks: channel declarations, a
        /// System interleaving every Phil and Fork process, one assertion per philosopher, the
        /// process definitions and the property automata. Philosopher i takes fork i+1 then fork i,
        /// wrapping n+1 to 1; fork i serves philosopher i and philosopher i-1, wrapping 0 to n.
        /// With n = 3, Phil3 sends get3_1 then get3_3, and Fork1 accepts get1_1 and get3_1.
        /// </summary>
        public void GenerateDPExample(int numberOfProcesses)
        {
            StringBuilder sb = new StringBuilder();
            // The file is named from the count, for example dp_5.ta.
            string fileName = "dp_" + Convert.ToString(numberOfProcesses) + ".ta";

            sb.Append("<TA>\n");
            sb.Append("<Declaration>\n");
            // Per philosopher: eat, get and put channels for both of its forks, and finish.
            for (int i = 1; i <= numberOfProcesses; i++)
            {
                sb.Append("channel eat" + Convert.ToString(i) + ";\n");
                // The right-hand neighbour index wraps from n to 1.
                int move = (i + 1);
                if (move > numberOfProcesses)
                    move = 1;

                sb.Append("channel get" + Convert.ToString(i) + "_" + Convert.ToString(move) + ";\n");
                sb.Append("channel get" + Convert.ToString(i) + "_" + Convert.ToString(i) + ";\n");

                sb.Append("channel put" + Convert.ToString(i) + "_" + Convert.ToString(move) + ";\n");
                sb.Append("channel put" + Convert.ToString(i) + "_" + Convert.ToString(i) + ";\n");

                sb.Append("channel finish" + Convert.ToString(i) + ";\n\n");
                
            }
            // The system interleaves every philosopher and fork with |||.
            sb.Append("\nSystem = ");
            for (int i = 1; i <= numberOfProcesses; i++)
            {
                if (i != 1)
                    sb.Append(" ||| ");
                
                // Gives "Phil1||| Fork1 ||| Phil2||| Fork2" for n = 2.
                sb.Append("Phil" + Convert.ToString(i) + "||| Fork" + Convert.ToString(i));
                
            }
            sb.Append(";\n");
            sb.Append("\n");
            // One assertion per philosopher, checked against the matching spec automaton.
            for (int i = 1; i <= numberOfProcesses; i++)
            {
                sb.Append("#assert System satisfies spec" + Convert.ToString(i) + ";\n");
            }
            sb.Append("\n");
            sb.Append("</Declaration>\n");

            // Philosopher cycle: take fork i+1, take fork i, eat, finish, put fork i+1, put fork
            // i, and back to State 1.
            sb.Append("<Processes>\n");
            for (int i = 1; i <= numberOfProcesses; i++)
            {
                sb.Append("\t<Process Name = \"Phil" + Convert.ToString(i) + "\" Parameter=\"$\" Zoom=\"1\" StateCounter=\"7\">\n");
                sb.Append("\t\t<States>\n");
                sb.Append("\t\t\t<State Name=\"State 2\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"4.4\" Y=\"1.7\" Width=\"0.2\" /><Label><Position X=\"4.2\" Y=\"1.4\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"State 3\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"6.1\" Y=\"1.7\" Width=\"0.2\" /><Label><Position X=\"6\" Y=\"1.4\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"State 5\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"4.4\" Y=\"2.9\" Width=\"0.2\" /><Label><Position X=\"4.3\" Y=\"3.2\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"State 4\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"6.1\" Y=\"2.9\" Width=\"0.2\" /><Label><Position X=\"6\" Y=\"3.2\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"2.7\" Y=\"1.7\" Width=\"0.2\" /><Label><Position X=\"2.5\" Y=\"1.4\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"State 6\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"2.7\" Y=\"2.9\" Width=\"0.2\" /><Label><Position X=\"2.7\" Y=\"3.2\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t</States>\n");
                sb.Append("\t\t<Links>\n");
                // Same wrapping as in the declarations.
                int move = (i + 1);
                if (move > numberOfProcesses)
                    move = 1;
                //State 1
                sb.Append("\t\t\t<Link>");
                // Each link names its endpoints, and the event ends in ! on the sending side.
                sb.Append("\t\t\t\t<From>State 1</From><To>State 2</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>get" + Convert.ToString(i) + "_" + Convert.ToString(move) + "!</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"3.4\" Y=\"1.6\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 2</From><To>State 3</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>get" + Convert.ToString(i) + "_" + Convert.ToString(i) + "!</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"5.1\" Y=\"1.6\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 3</From><To>State 4</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>eat" + Convert.ToString(i) + "!</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"6.3\" Y=\"2.3\" Width=\"0.25\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 4</From><To>State 5</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>finish" + Convert.ToString(i) + "!</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"5.2\" Y=\"2.8\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                //State 5
                sb.Append("\t\t\t<Link>");
                // State 5 returns fork i+1 first, then State 6 returns fork i.
                sb.Append("\t\t\t\t<From>State 5</From><To>State 6</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>put" + Convert.ToString(i) + "_" + Convert.ToString(move) + "!</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"3.4\" Y=\"2.8\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 6</From><To>State 1</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>put" + Convert.ToString(i) + "_" + Convert.ToString(i) + "!</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"2.2\" Y=\"2.3\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\n");
                sb.Append("\t\t</Links>\n");
                sb.Append("\t</Process>\n");
            }

            sb.Append("\n");

            // Fork cycle: from State 1, its own philosopher takes and returns it through State 2,
            // and the left neighbour does the same through State 3.
            for (int i = 1; i <= numberOfProcesses; i++)
            {
                sb.Append("\t<Process Name = \"Fork" + Convert.ToString(i) + "\" Parameter=\"$\" Zoom=\"1\" StateCounter=\"4\">\n");
                sb.Append("\t\t<States>\n");
                sb.Append("\t\t\t<State Name=\"State 2\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"6.4\" Y=\"2\" Width=\"0.2\" /><Label><Position X=\"6.3\" Y=\"1.8\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"4.5\" Y=\"2\" Width=\"0.2\" /><Label><Position X=\"4.4\" Y=\"1.7\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"State 3\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"2.7\" Y=\"2\" Width=\"0.2\" /><Label><Position X=\"2.6\" Y=\"1.8\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t</States>\n");
                sb.Append("\t\t<Links>\n");
                // The left neighbour index wraps from 0 to n.
                int move = (i - 1);
                if (move <= 0)
                    move = numberOfProcesses;
                //State 1
                sb.Append("\t\t\t<Link>");
                // Receiving sides end the event in ?.
                sb.Append("\t\t\t\t<From>State 1</From><To>State 2</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>get" + Convert.ToString(i) + "_" + Convert.ToString(i) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"5.4\" Y=\"1.9\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 2</From><To>State 1</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>put" + Convert.ToString(i) + "_" + Convert.ToString(i) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Nail><Position X=\"5.6\" Y=\"2.6\" Width=\"0.1\" /></Nail><Label><Position X=\"5.6\" Y=\"2.9\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\t\t\t<Link>");
                // Fork i accepts the put from philosopher i-1 using that philosopher's channel
                // name.
                sb.Append("\t\t\t\t<From>State 3</From><To>State 1</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>put" + Convert.ToString(move) + "_" + Convert.ToString(i) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Nail><Position X=\"3.59\" Y=\"2.83\" Width=\"0.1\" /></Nail><Label><Position X=\"3.4\" Y=\"3\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 1</From><To>State 3</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>get" + Convert.ToString(move) + "_" + Convert.ToString(i) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"3.4\" Y=\"1.9\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\n");
                sb.Append("\t\t</Links>\n");
                sb.Append("\t</Process>\n");
            }

            sb.Append("\n");
            sb.Append("</Processes>\n");
            sb.Append("<Property_Automata>\n");

            // Spec i records which of philosophers i and i+1 is eating and reaches error when the
            // other one eats before the first finishes.
            for (int i = 1; i <= numberOfProcesses; i++)
            {
                sb.Append("\t<Process Name = \"spec" + Convert.ToString(i) + "\" Parameter=\"$\" Zoom=\"1\" StateCounter=\"5\">\n");
                sb.Append("\t\t<States>\n");
                sb.Append("\t\t\t<State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"2.8\" Y=\"1.4\" Width=\"0.2\" /><Label><Position X=\"2.7\" Y=\"1.1\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"State 2\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"4.6\" Y=\"1.4\" Width=\"0.2\" /><Label><Position X=\"4.5\" Y=\"1.1\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"State 3\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">\n");
                sb.Append("\t\t\t\t<Position X=\"2.8\" Y=\"2.9\" Width=\"0.2\" /><Label><Position X=\"2.7\" Y=\"3.1\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t\t<State Name=\"error\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"True\">\n");
                sb.Append("\t\t\t\t<Position X=\"4.6\" Y=\"2.9\" Width=\"0.2\" /><Label><Position X=\"4.6\" Y=\"3.22\" Width=\"0.4\" /></Label>\n");
                sb.Append("\t\t\t</State>\n");
                sb.Append("\t\t</States>\n");
                // Neighbour index wraps from n to 1.
                int move = (i + 1);
                if (move > numberOfProcesses)
                    move = 1;
                sb.Append("\t\t<Links>\n");
                sb.Append("\t\t\t<Link>");
                // State 2 means philosopher i is eating, and State 3 means philosopher i+1 is
                // eating.
                sb.Append("\t\t\t\t<From>State 1</From><To>State 2</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>eat" + Convert.ToString(i) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"3.6\" Y=\"1.6\" Width=\"0.4\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                
                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 1</From><To>State 3</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>eat" + Convert.ToString(move) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"2.9\" Y=\"2.1\" Width=\"0.4\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");

                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 2</From><To>State 1</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>finish" + Convert.ToString(i) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Nail><Position X=\"3.7\" Y=\"1.1\" Width=\"0.1\" /></Nail><Label><Position X=\"3.6\" Y=\"0.9\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");

                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 3</From><To>State 1</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>finish" + Convert.ToString(move) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Nail><Position X=\"2.32\" Y=\"2.25\" Width=\"0.1\" /></Nail><Label><Position X=\"1.8\" Y=\"2.1\" Width=\"0.5\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");

                sb.Append("\t\t\t<Link>");
                // A neighbour eating while philosopher i eats leads to error, and the next link
                // covers the reverse case.
                sb.Append("\t\t\t\t<From>State 2</From><To>error</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>eat" + Convert.ToString(move) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"4.8\" Y=\"2.3\" Width=\"0.4\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\t\t\t<Link>");
                sb.Append("\t\t\t\t<From>State 3</From><To>error</To><Select></Select>\n");
                sb.Append("\t\t\t\t<Event>eat" + Convert.ToString(i) + "?</Event>\n");
                sb.Append("\t\t\t\t<ClockGuard></ClockGuard><Guard></Guard><Program></Program><ClockReset></ClockReset><Label><Position X=\"3.6\" Y=\"2.8\" Width=\"0.4\" /></Label>\n");
                sb.Append("\t\t\t</Link>\n");
                sb.Append("\t\t</Links>\n");
                sb.Append("\t</Process>\n");
            }
            sb.Append("</Property_Automata>\n");
            sb.Append("</TA>");

            // File errors are caught and reported in a message box, not passed to the caller.
            try
            {
                StreamWriter output;
                // Creates or overwrites the file in a fixed directory.
                output = File.CreateText("d:\\test\\" + fileName);
                output.Write(sb.ToString());
                // Close flushes the text to the file.
                output.Close();
            }
            catch (System.Exception)
            {
                // Any exception while creating or writing the file lands here.
                System.Windows.Forms.MessageBox.Show("Writing File Error!");
            }
        }
    }
}
