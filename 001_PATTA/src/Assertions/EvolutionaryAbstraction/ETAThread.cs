/*
 * Checks a timed-automata model against a property by compositional abstraction refinement. Each
 * component automaton is replaced by an abstraction found by a genetic search in EvolutionEngine,
 * using TA chromosome encodings when any clock is present and LTS encodings otherwise. The
 * abstractions are composed with the property, and any error path is projected onto each original
 * component to test whether that component can really follow it. A projection the component cannot
 * follow joins that component's counterexample list, which seeds its next abstraction, and
 * composition repeats. Results are written to the shared VerificationOutput, and CancelRequested
 * is polled between steps so the search can stop before writing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.TA.LTS;
using System.Windows.Forms;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.TA.Assertions.EvolutionaryAbstraction
{

    public class ETAThread
    {
        private ReturnEvent returnAction;
        private int p;
        private int g;
        public TA.LTS.TimedAutomata Model;
        public TA.LTS.TimedAutomaton Property;

        public bool CancelRequested;

        public int refinementIterations;
        public int compositionIterations;

        private VerificationOutput VerificationOutput;

        public int maxStateNumber, maxTransitionNumber, TotalStateNumber, TotalTransitionNumber;

        public List<Trace> errorTrace;

        public TA.LTS.Specification Spec;
        private TA.LTS.TAConfiguration InitialStep;

        /// <summary>
        /// Both accessors retry CompareExchange until the delegate they combined from is still the
        /// stored one, so two threads subscribing or unsubscribing at once cannot overwrite each
        /// other's change.
        /// </summary>
        public event ReturnEvent ReturnAction
        {
            add
            {
                ReturnEvent callback = returnAction;

                ReturnEvent comparand;
                do
                {
                    comparand = callback;
                    callback = System.Threading.Interlocked.CompareExchange(ref returnAction, comparand + value, comparand);
                }
                while (callback != comparand);
            }

            remove
            {
                ReturnEvent callback = returnAction;

                ReturnEvent comparand;
                do
                {
                    comparand = callback;
                    callback = System.Threading.Interlocked.CompareExchange(ref returnAction, comparand - value, comparand);
                }
                while (callback != comparand);
            }
        }

        /// <summary>
        /// The p and g values are kept for InternalStart, which passes them as the population size
        /// and generation bound of every refinement search.
        /// </summary>
        public ETAThread (int p, int g, VerificationOutput VerificationOutput, TA.LTS.Specification Spec, TA.LTS.TAConfiguration InitialStep, TA.LTS.TimedAutomata Model, TA.LTS.TimedAutomaton Property)
        {
            this.p = p;
            this.g = g;
            this.VerificationOutput = VerificationOutput;
            this.Spec = Spec;
            this.InitialStep = InitialStep;
            this.Model = Model;
            this.Property = Property;
        }

        /// <summary>
        /// Runs the whole check, then notifies subscribers while holding a lock on this instance; a
        /// cancelled run still notifies them.
        /// </summary>
        public void InternalStart(object o)
        {
            GeneticCompositionalAbstractionRefinement(p, g);

            lock (this)
            {
                returnAction(this);
            }
        }

        public void GeneticCompositionalAbstractionRefinement(int population, int generationUpperBound)
        {
            List<TimedAutomaton> listOfAutomata = new List<TimedAutomaton>();
            List<TimedAutomaton> refinedListOfAutomata = new List<TimedAutomaton>();
            List<List<List<Trace>>> tempCounterexampleList = new List<List<List<Trace>>>();

            // Decides once, from the property's clocks or a non-empty clock mapping, whether both
            // the initial and every later abstraction use the timed or the untimed encoding.
            bool HasClockConstraint = false;
            if (Property.ClockNames.Count > 0)
                HasClockConstraint = true;
            if (Model.ClockMapping != null && Model.ClockMapping.Count > 0)
                HasClockConstraint = true;

            foreach (TimedAutomaton TA in Model.ListOfAutomata)
            {
                if (CancelRequested)
                    return;

                // Fills the component's eventList, which projectCounterexample reads and which
                // each refined abstraction is given later.
                TA.GetEventList();

                listOfAutomata.Add(TA);

                // The list at index i belongs to the component at index i, and the same list
                // object is handed to every abstraction search for that component, so
                // counterexamples added later are seen by all its later searches.
                List<List<Trace>> counterexampleList = new List<List<Trace>>();
                tempCounterexampleList.Add(counterexampleList);

                TimedAutomaton initial = null;
                // The first abstraction uses a fixed small search of 10 encodings over 2
                // generations, with no counterexamples yet.
                if (HasClockConstraint)
                    initial = GeneticAbstractionGeneration(10, 2, TA, counterexampleList);
                else
                    initial = UntimedGeneticAbstractionGeneration(10, 2, TA, counterexampleList);

                // The generators return null only when cancellation is seen during setup.
                if (initial == null)
                    return;

                initial.Name = initial.Name + "_I";
                refinedListOfAutomata.Add(initial);
            }

            //-- Add property to the lists
            listOfAutomata.Add(Property);
            // The property goes last in both lists so component indices match, and the consistency
            // loop stops one short of the end to skip it.
            refinedListOfAutomata.Add(Property);

            TA.LTS.TimedAutomata refinedModel = new TA.LTS.TimedAutomata(refinedListOfAutomata);
            KeyValuePair<bool, List<Trace>> pairResult = new KeyValuePair<bool, List<Trace>>(true, new List<Trace>());

            refinementIterations = 0;

            while (true)
            {
                if (CancelRequested)
                    return;

                // Each pass composes the current abstractions again; its state and transition
                // counts add to the totals reported at the end.
                TimedAutomaton ta = refinedModel.parallelCompose(true, Spec, InitialStep);
                compositionIterations++;
                recordMaxStateTransNumber(ta.stateNumber, ta.transitionNumber);

                pairResult = ta.reachError();

                // A false key means reachError found no error path in the composition, so the
                // result is VALID with totals summed over every composition.
                if (!pairResult.Key)
                {
                    VerificationOutput.VerificationResult = VerificationResultType.VALID;
                    VerificationOutput.NoOfStates = TotalStateNumber;
                    VerificationOutput.Transitions = TotalTransitionNumber;
                    return;
                }

                // Only the first component whose projection fails is refined before composing
                // again; if every component can follow its projection, the error path is reported
                // as real.
                bool allConsistent = true;
                for (int i = 0; i < refinedListOfAutomata.Count - 1; i++)
                {
                    if (CancelRequested)
                        return;

                    List<Trace> projectedCE = projectCounterexample(pairResult.Value, listOfAutomata[i]);
                    //-- feasibility check of the projections by itself
                    List<State> verify = listOfAutomata[i].getTraceRun(projectedCE);

                      // getTraceRun yields fewer states than the projection has entries when the
                      // component cannot follow it; for example, 3 states for a 5-entry projection
                      // marks it as spurious.
                      if (verify.Count < projectedCE.Count)
                    {
                        allConsistent = false;
                        tempCounterexampleList[i].Add(projectedCE);
                        // Refinement uses the caller's population and generation bound and every
                        // counterexample gathered for this component so far.
                        if (HasClockConstraint)
                            refinedListOfAutomata[i] = GeneticAbstractionGeneration(population, generationUpperBound, listOfAutomata[i], tempCounterexampleList[i]);
                        else
                            refinedListOfAutomata[i] = UntimedGeneticAbstractionGeneration(population, generationUpperBound, listOfAutomata[i], tempCounterexampleList[i]);

                        if (refinedListOfAutomata[i] == null)
                            return;

                        refinementIterations++;
                        // The name gets the running refinement count as a suffix, and the event
                        // list is taken from the original component so later projections test the
                        // same events.
                        refinedListOfAutomata[i].Name = refinedListOfAutomata[i].Name + Convert.ToString(refinementIterations);
                        refinedListOfAutomata[i].eventList = listOfAutomata[i].eventList;
                        break;
                    }
                }

                if (allConsistent)
                    break;
            }

            //-- Output final refinedModel
            VerificationOutput.VerificationResult = VerificationResultType.INVALID;
            // The counterexample is the destination configuration of each step of the last error
            // path found.
            VerificationOutput.CounterExampleTrace = new List<ConfigurationBase>();

            foreach (Trace t in pairResult.Value)
                VerificationOutput.CounterExampleTrace.Add(t.destination.configuration);                

            VerificationOutput.NoOfStates = TotalStateNumber;
            VerificationOutput.Transitions = TotalTransitionNumber;

            errorTrace = pairResult.Value;

            return;

        }

        /// <summary>
        /// The transition maximum is taken together with the largest state count, not on its own;
        /// after (10, 50) then (8, 80) the maxima stay 10 and 50 while the totals become 18 and
        /// 130.
        /// </summary>
        public void recordMaxStateTransNumber(int stateNumber, int transitionNumber)
        {
            if (stateNumber > maxStateNumber)
            {
                maxStateNumber = stateNumber;
                maxTransitionNumber = transitionNumber;
            }
            TotalStateNumber += stateNumber;
            TotalTransitionNumber += transitionNumber;
        }


        public TA.LTS.TimedAutomaton GeneticAbstractionGeneration(int population, int generationUpperBound, TA.LTS.TimedAutomaton referenceModel, List<List<Trace>> counterexampleList)
        {
             // Slot 0 holds the reference model, slot 1 the trivial encoding, and the rest random
             // variants of slot 0; the intermediate array holds fresh encodings that the selection
             // step overwrites.
             TAChromosomeEncoding[] initialGeneration = new TAChromosomeEncoding[population];
             TAChromosomeEncoding[] intermediateGeneration = new TAChromosomeEncoding[population];

            for (int i = 0; i < population; i++)
            {
                if (CancelRequested)
                    return null;

                // First one should be reference model
                if (i == 0)
                    initialGeneration[i] = new TAChromosomeEncoding(referenceModel, referenceModel);
                else if (i == 1)
                {
                    // Second one should be ~TRUE~
                    initialGeneration[i] = new TAChromosomeEncoding(referenceModel);
                    initialGeneration[i].SetTrivial();
                }
                else
                    initialGeneration[i] = (TAChromosomeEncoding) initialGeneration[0].RandomEncoding();

                initialGeneration[i].CounterexampleList = counterexampleList;

                intermediateGeneration[i] = new TAChromosomeEncoding(referenceModel);
                intermediateGeneration[i].CounterexampleList = counterexampleList;
            }

            EvolutionEngine evolveEngine = new EvolutionEngine(generationUpperBound, initialGeneration, intermediateGeneration, initialGeneration[0]);

            if (CancelRequested)
                return null;

            // The final generation is sorted with higher evaluations first, then compared with the
            // best encoding seen during selection; the final generation's leader replaces it only
            // if it scores strictly higher.
            ChromosomeEncoding[] result = evolveEngine.Evolution();

            List<ChromosomeEncoding> results = new List<ChromosomeEncoding>();

            for (int i = 0; i < result.Length; i++)
            {
                results.Add(result[i]);
            }

            results.Sort(evolveEngine.ChromosomeCompare);

            TAChromosomeEncoding chromosome = (TAChromosomeEncoding)evolveEngine.BestEncoding;

            if (chromosome.Evaluate() < results[0].Evaluate())
            {
                chromosome = (TAChromosomeEncoding)results[0];
            }

            TA.LTS.TimedAutomaton refinedModel = chromosome.GetModel();

            return refinedModel;
        }


         /// <summary>
         /// Follows the same seeding, evolution and choice of winner as
         /// GeneticAbstractionGeneration, but with LTS encodings for models without clocks.
         /// </summary>
         public TA.LTS.TimedAutomaton UntimedGeneticAbstractionGeneration(int population, int generationUpperBound, TA.LTS.TimedAutomaton referenceModel, List<List<Trace>> counterexampleList)
        {
            LTSChromosomeEncoding[] initialGeneration = new LTSChromosomeEncoding[population];
            LTSChromosomeEncoding[] intermediateGeneration = new LTSChromosomeEncoding[population];

            for (int i = 0; i < population; i++)
            {
                if (CancelRequested)
                    return null;

                // First one should be reference model
                if (i == 0)
                    initialGeneration[i] = new LTSChromosomeEncoding(referenceModel, referenceModel);
                else if (i == 1)
                {
                    // Second one should be ~TRUE~
                    initialGeneration[i] = new LTSChromosomeEncoding(referenceModel);
                    initialGeneration[i].SetTrivial();
                }
                else
                    initialGeneration[i] = (LTSChromosomeEncoding)initialGeneration[0].RandomEncoding();

                initialGeneration[i].CounterexampleList = counterexampleList;

                intermediateGeneration[i] = new LTSChromosomeEncoding(referenceModel);
                intermediateGeneration[i].CounterexampleList = counterexampleList;
            }

            EvolutionEngine evolveEngine = new EvolutionEngine(generationUpperBound, initialGeneration, intermediateGeneration, initialGeneration[0]);

            if (CancelRequested)
                return null;

            ChromosomeEncoding[] result = evolveEngine.Evolution();

            List<ChromosomeEncoding> results = new List<ChromosomeEncoding>();

            for (int i = 0; i < result.Length; i++)
            {
                results.Add(result[i]);
            }

            results.Sort(evolveEngine.ChromosomeCompare);

            LTSChromosomeEncoding chromosome = (LTSChromosomeEncoding)evolveEngine.BestEncoding;

            // On a tie the best encoding recorded during selection is kept.
            if (chromosome.Evaluate() < results[0].Evaluate())
            {
                chromosome = (LTSChromosomeEncoding)results[0];
            }

            TA.LTS.TimedAutomaton refinedModel = chromosome.GetModel();

            return refinedModel;
        }

        /// <summary>
        /// The first entry contributes only its destination name, and each later one an arrow
        /// labelled with its event ID, giving text such as "s0 -- [a] --&gt; s1".
        /// </summary>
        public string counterexampleString(List<Trace> counterexample)
        {
            string result = "";
            for (int i = 0; i < counterexample.Count; i++)
            {
                if (i == 0)
                {
                    result = result + counterexample[i].destination.Name;
                }
                else
                {
                    result += " -- [";
                    result += counterexample[i].reasonTrans.Event.GetID();
                    result += "] --> " + counterexample[i].destination.Name;
                }
            }
            return result;
        }


        /// <summary>
        /// Keeps the first entry as the starting point and every later entry whose event the
        /// component knows, building the event list on first use; with steps on events a, b and c
        /// and a component knowing a and c, the projection has three entries: start, a and c.
        /// </summary>
        public List<Trace> projectCounterexample(List<Trace> counterexample, TimedAutomaton projectTA)
        {
            List<Trace> projectedCE = new List<Trace>();
            for (int i = 0; i < counterexample.Count; i++)
            {
                if (i == 0)
                    projectedCE.Add(counterexample[i]);
                else
                {
                    Transition t = counterexample[i].reasonTrans;
                    if (projectTA.eventList == null)
                        projectTA.GetEventList();
                    if (projectTA.eventList.Contains(t.Event.GetID()))
                    {
                        projectedCE.Add(counterexample[i]);
                    }
                }
            }
            return projectedCE;
        }
    }
}
