/*
 * Represents a candidate abstraction of a reference timed automaton as a bit string for a genetic
 * search, with one bit per (source state, event, target state) triple saying whether that
 * transition exists. GetModel turns the bits into a timed automaton and caches it in
 * ComponentModel. Evaluate first requires the abstraction to match every reference transition from
 * paired reachable states, and rejects it if it follows a whole recorded counterexample. Otherwise
 * it scores unreachable states, unused reference transitions and how far counterexamples run
 * before failing. CrossOver, Mutate and RandomEncoding make new encodings that share the
 * counterexample list, and Evaluate caches its score in Evaluation.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

using PAT.TA.LTS;
using PAT.TA.Assertions.EvolutionaryAbstraction;
using PAT.Common.Classes.LTS;
using System.Diagnostics;
using Trace = PAT.TA.LTS.Trace;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.Expressions;


namespace PAT.TA.Assertions.EvolutionaryAbstraction
{
    /// <summary>
    /// Bit layout: the bit for source s, event e and target t sits at
    /// s*NumberOfStates*Events.Length + e*NumberOfStates + t, so each (s, e) pair owns a block of
    /// NumberOfStates consecutive bits. With 3 states and 2 events GeneBits is 18, and the
    /// transition from state 1 by event 1 to state 2 is bit 1*6 + 1*3 + 2 = 11.
    /// </summary>
    public class TAChromosomeEncoding : ChromosomeEncoding
    {
        /// <summary>
        /// Events, the transition object in model.
        /// </summary>
        public Transition[] Events;
        /// <summary>
        /// Number of states
        /// </summary>
        public int NumberOfStates;
        /// <summary>
        /// Number of bits in the encoding
        /// </summary>
        public int GeneBits;
        /// <summary>
        /// Encoding
        /// </summary>
        public BitArray Chromosome;
        /// <summary>
        /// Automaton built from Chromosome by GetModel; null means it must be rebuilt.
        /// ContainmentChecking refreshes it, and NumberOfReachableStates and
        /// CounterexampleAcceptanceChecking read it, so it has to be set before they run.
        /// </summary>
        public TimedAutomaton ComponentModel;
        /// <summary>
        /// Its states and events fix the encoding's size and index order, and its transitions are
        /// the behaviour every abstraction must cover.
        /// </summary>
        public TimedAutomaton ReferenceModel;
        /// <summary>
        /// Each inner list is one counterexample trace, matched step by step against the
        /// abstraction. Children from CrossOver and RandomEncoding are given this same list object.
        /// </summary>
        public List<List<Trace>> CounterexampleList;

        /// <summary>
        /// Written by NumberOfReachableStates with the count of reachable states.
        /// </summary>
        private int ReachedStateNumber;

        /// <summary>
        /// Written by NumberOfReachableStates with the count of transitions leaving reachable
        /// states; Evaluate reads it right after that call.
        /// </summary>
        private int ReachedTransNumber;

        /// <summary>
        /// Weights of the unreached-state, unused-transition and counterexample terms in Evaluate.
        /// </summary>
        const int StateFactor = 10;

        const int TransFactor = 10;

        const int CounterexampleFactor = 10;
        /// <summary>
        /// Cached score; -1 means not yet computed. Evaluate stores only accepted scores, which are
        /// at least 10, so a rejected encoding is checked again on each call.
        /// </summary>
        public int Evaluation = -1;
        /// <summary>
        /// State name (map to) index
        /// </summary>
        public Dictionary<string, int> StateDicName2Index;
        /// <summary>
        /// Maps each event's GetSimpleInfo(true) label to its index in Events; transitions of both
        /// models are matched to events through this label.
        /// </summary>
        public Dictionary<string, int> EventDicName2Index;



        /// <param name="referenceModel"></param>
        public TAChromosomeEncoding(TimedAutomaton referenceModel)
        {
            referenceModel.GetEventList();
            Events = referenceModel.GetEvents(true).ToArray();
            NumberOfStates = referenceModel.States.Count;
            // Example: 4 states and 5 events give 5*4*4 = 80 bits, all false at start.
            GeneBits = Events.Length * NumberOfStates * NumberOfStates;
            Chromosome = new BitArray(GeneBits);

            //Construt the dictionary for name to index
            StateDicName2Index = new Dictionary<string, int>();
            for (int i = 0; i < referenceModel.States.Count; i++)
            {
                // Index i follows the order of ReferenceModel.States; Dictionary.Add throws on a
                // repeated name, so state names must be unique.
                StateDicName2Index.Add(referenceModel.States[i].Name, i);
            }
            EventDicName2Index = new Dictionary<string, int>();
            for (int i = 0; i < Events.Length; i++)
            {
                // Labels must be unique too, or Add throws.
                EventDicName2Index.Add(Events[i].GetSimpleInfo(true), i);
            }
            ReferenceModel = referenceModel;
            ComponentModel = null;
            ReachedStateNumber = 0;
            ReachedTransNumber = 0;
            CounterexampleList = new List<List<Trace>>();
        }
        /// <summary>
        /// THis function construct the chromosome encoding for an existing model
        /// concurrent with previous constructor
        /// </summary>
        /// <param name="referenceModel">the reference model</param>
        /// <param name="componentModel">componnet Model that is modified according to referenceModel</param>
        public TAChromosomeEncoding(TimedAutomaton referenceModel, TimedAutomaton componentModel)
            : this(referenceModel)
        {
            //Construstd the encoding of an abstraction from BFS, find the corresponding index in reference model
            BitArray visited = new BitArray(NumberOfStates);
            // Breadth-first walk of the component model from its initial state. Each transition
            // sets the bit for its source, event label and target, found by name in the reference
            // dictionaries, so a name or label missing from the reference throws
            // KeyNotFoundException.
            Queue<State> q = new Queue<State>();
            q.Enqueue(componentModel.InitialState);
            // Index 0 is marked visited for the initial state without looking its name up.
            visited[0] = true;
            while (q.Count != 0)
            {
                State currentState = q.Dequeue();
                foreach (Transition transition in currentState.OutgoingTransitions)
                {
                    State ToState = (transition as Transition).ToState;
                    //Find the corresponding value in tah references
                    string transStr = transition.GetSimpleInfo(true);

                    int indexState = StateDicName2Index[currentState.Name];
                    int indexToState = StateDicName2Index[ToState.Name];
                    int indexSelectedEvent = EventDicName2Index[transStr];

                    this.Chromosome[indexState * NumberOfStates * Events.Length + indexSelectedEvent * NumberOfStates + indexToState] = true;
                    int indexToStateNew;
                    if (StateDicName2Index.TryGetValue(ToState.Name, out indexToStateNew) && !visited[indexToStateNew])
                    {
                        q.Enqueue(ToState);
                        visited[indexToStateNew] = true;
                    }
                }
            }
            // ComponentModel is still null from the base constructor, so GetModel builds a fresh
            // automaton from the bits just set instead of keeping componentModel.
            this.ComponentModel = this.GetModel();
        }
        /// <summary>
        /// A blank encoding of the same kind over the reference model.
        /// </summary>
        protected virtual TAChromosomeEncoding NewEncoding()
        {
            // CrossOver and RandomEncoding call this so a derived class can return encodings of
            // its own type; the result has all bits false and its own empty counterexample list.
            return new TAChromosomeEncoding(ReferenceModel);
        }
        /// <summary>
        /// Trivial solution
        /// </summary>
        public void SetTrivial()
        {
            // Bit i*NumberOfStates is source 0, event i, target 0, so every event becomes a
            // self-loop on state index 0. Bits already set stay set.
            for (int i = 0; i < Events.Length; i++)
            {
                this.Chromosome[i * NumberOfStates] = true;
            }
        }

        /// <summary>
        /// Evaluate a chromosome based on 
        /// containment checking 
        /// state related factor
        /// transitions related factor
        /// counterxamples related factor
        /// </summary>
        public override int Evaluate()
        {
            //Store the evaluation result, and avoid the cost of reevaluation
            if (Evaluation != -1)
            {
                // Mutate clears the cache when it changes Chromosome; Clean does not.
                return Evaluation;
            }
            //Reference containment check
            if (!ContainmentChecking())
            {
                // A failed containment check returns 0 without caching.
                return 0;
            }
            int CounterExampleResult = 0;
            if (CounterexampleList.Count != 0)
            {

                // A result of 0 means some counterexample is fully accepted, which rejects the
                // encoding.
                CounterExampleResult = CounterexampleAcceptanceChecking();
                if (CounterExampleResult == 0)
                {
                    return 0;
                }

            }
            int result = 10;
            // NumberOfReachableStates also stores ReachedTransNumber, which the transition term
            // below needs, so this call must stay before it; ContainmentChecking has already set
            // ComponentModel.
            int UnReachedState = this.NumberOfStates - this.NumberOfReachableStates();
            // Worked example: 5 states with 3 reachable, counterexample result 2, 8 reference
            // transitions and 6 reached gives 10 + 10*2 + 10*2 + 10*2 = 70.
            result = result + StateFactor * (UnReachedState) + CounterexampleFactor * CounterExampleResult;


            int ReachedTrans = ReferenceModel.Transitions.Count - this.ReachedTransNumber;
            // The transition term is added only when the abstraction reaches fewer transitions
            // than the reference has.
            if (ReachedTrans > 0)
                result += TransFactor * ReachedTrans;
            Evaluation=result;
            return result;
        }
        /// <summary>
        /// CrossOver.
        /// </summary>
        /// <param name="wife"></param>
        /// <param name="option">option==1 alternating blocks;option==2 random single cut;otherwise random double cut</param>
        public override List<ChromosomeEncoding> CrossOver(ChromosomeEncoding wife, int option)
        {
            // The cast result is used without a null check, so wife must be a
            // TAChromosomeEncoding.
            TAChromosomeEncoding other = wife as TAChromosomeEncoding;
            //Go horizontaly
            List<ChromosomeEncoding> toReturn = new List<ChromosomeEncoding>(2);
            //Define two children
            TAChromosomeEncoding son1 = NewEncoding();
            TAChromosomeEncoding son2 = NewEncoding();
            // Both children share this parent's counterexample list object.
            son1.CounterexampleList = CounterexampleList;
            son2.CounterexampleList = CounterexampleList;

            Random rand = new Random();
            int i;
            if (option == 1)
            {

                // Option 1 steps through blocks of NumberOfStates bits, one block per (source,
                // event) pair. son1 takes even blocks from this parent and odd blocks from other,
                // and son2 gets the reverse.
                for (i = 0; i < GeneBits; i = i + NumberOfStates)
                {
                    if ((i / NumberOfStates) % 2 == 0)
                    {
                        for (int j = 0; j < NumberOfStates; j++)
                        {
                            son1.Chromosome[i + j] = this.Chromosome[i + j];
                            son2.Chromosome[i + j] = other.Chromosome[i + j];
                        }
                    }
                    else
                    {
                        for (int j = 0; j < NumberOfStates; j++)
                        {
                            son1.Chromosome[i + j] = other.Chromosome[i + j];
                            son2.Chromosome[i + j] = this.Chromosome[i + j];
                        }
                    }
                }
            }
            else if (option == 2)
            {
                int cutStart = rand.Next(1, GeneBits);
                // Rounds the cut up to the next multiple of NumberOfStates, moving a full block
                // when it is already on one: with 3 states, 7 becomes 9 and 6 becomes 9. Each son
                // takes bits below the cut from its own-side parent.
                cutStart = cutStart + this.NumberOfStates - cutStart % NumberOfStates;
                for (i = 0; i < GeneBits; i++)
                {
                    if (i <= cutStart - 1)
                    {
                        son1.Chromosome[i] = this.Chromosome[i];
                        son2.Chromosome[i] = other.Chromosome[i];
                    }
                    else
                    {
                        son1.Chromosome[i] = other.Chromosome[i];
                        son2.Chromosome[i] = this.Chromosome[i];
                    }
                }
            }
            else
            {
                int cutStart1 = rand.Next(1, GeneBits - 1);
                int cutStart2 = rand.Next(cutStart1 + 1, GeneBits);
                // Both cuts round up to block boundaries as in option 2, and bits strictly after
                // cutStart1 and before cutStart2 come from the opposite parent. Example with 3
                // states: cuts 4 and 10 become 6 and 12, so bits 7 to 11 are swapped.
                cutStart1 = cutStart1 + this.NumberOfStates - cutStart1 % NumberOfStates;
                cutStart2 = cutStart2 + this.NumberOfStates - cutStart2 % NumberOfStates;
                for (i = 0; i < GeneBits; i++)
                {
                    if (i > cutStart1 && i <= cutStart2 - 1)
                    {
                        son1.Chromosome[i] = other.Chromosome[i];
                        son2.Chromosome[i] = this.Chromosome[i];
                    }
                    else
                    {
                        son1.Chromosome[i] = this.Chromosome[i];
                        son2.Chromosome[i] = other.Chromosome[i];
                    }
                }
            }

            toReturn.Add(son1);
            toReturn.Add(son2);
            Debug.Assert(toReturn.Count >= 2);
            return toReturn;
        }
        /// <summary>
        /// Mutate
        /// </summary>
        /// <param name="generation"></param>
        /// <param name="option">not used</param>
        public override void Mutate(ChromosomeEncoding[] generation, int option)
        {
            // Steps total 20% of all bits in the generation, with integer division: 10 encodings
            // of 18 bits give 36 steps. Even steps change one bit, and odd steps replace a whole
            // encoding.
            int totalMutates = GeneBits * generation.Length * 20 / 100;
            Random rand = new Random();
            for (int i = 0; i < totalMutates; i++)
            { 
                // Picks a position across the whole generation, from 1 upward. Dividing by
                // GeneBits gives the encoding and the remainder gives the bit: with GeneBits 18,
                // index 40 is bit 4 of encoding 2.
                int index = rand.Next(1, GeneBits * generation.Length);
                int candidate = index / GeneBits;
                int geneIndex = index % GeneBits;
                if (i % 2 == 0)
                {
                    TAChromosomeEncoding code = generation[candidate] as TAChromosomeEncoding;
                    Debug.Assert(code != null);
                    if (code.Chromosome[geneIndex])
                    {
                        code.Chromosome[geneIndex] = false;
                    }
                    else 
                    {
                        // A clear bit becomes the only target in its (source, event) block.
                        // intValue is the block number and locValue the target within it, and
                        // every other target of that block is cleared.
                        int intValue= geneIndex/NumberOfStates;
                        int locValue= geneIndex%NumberOfStates;
                        for (int j = 0; j < NumberOfStates; j++)
                        {
                            if (j == locValue)
                            {
                                code.Chromosome[intValue*NumberOfStates+j] = true;
                            }
                            else
                            {
                                code.Chromosome[intValue*NumberOfStates+j] = false;
                            }
                        }
                    }
                    // The bits changed, so the cached score and model no longer hold.
                    code.Evaluation = -1;
                    code.ComponentModel = null;
                }
                else
                {
                    // rand.Next(1, Length) never picks index 0, so the first member of the
                    // generation is never replaced; the replacement shares this encoding's
                    // counterexample list.
                    int candidate2 = rand.Next(1, generation.Length);
                    generation[candidate2] = RandomEncoding();
                }
            }
        }

        public override void Clean()
        {
            for (int i = 0; i < GeneBits; i++)
            {
                this.Chromosome[i] = false;
            }
        }
        /// <summary>
        /// Construct a TA model based on BitArray
        /// </summary>
        public TimedAutomaton GetModel()
        {
            // Returns the cached model; Mutate clears it, Clean does not.
            if (this.ComponentModel != null)
            {
                return this.ComponentModel;
            }
            // States are copied in reference order, so list index i matches StateDicName2Index and
            // the bit layout. Each copy keeps name, ID and the initial and accepted flags.
            List<State> states = new List<State>();
            for (int i = 0; i < ReferenceModel.States.Count; i++)
            {
                State s1 = ReferenceModel.States[i];
                State s2 = new State(s1.Name, s1.ID, null, false,false, false);
                if (s1.IsInitial)
                {
                    s2.IsInitial = true;
                }
                if(s1.IsAccepted)
                {
                    s2.IsAccepted=true;
                }
                // The error flag carries over, so an abstraction can reach a component's error.
                if (s1.IsError)
                {
                    s2.IsError=true;
                }
                states.Add(s2);
            }

            // The new automaton takes the reference's name, arguments, parameters and clock data,
            // so the copied guards and resets refer to the same clocks.
            string automationsName = ReferenceModel.Name + Common.Classes.Ultility.Ultility.PPStringList(ReferenceModel.Args);
            ComponentModel = new TimedAutomaton(automationsName, ReferenceModel.Parameters, ReferenceModel.ClockNames, states);
            ComponentModel.eventList = ReferenceModel.eventList;
            ComponentModel.Args = ReferenceModel.Args;
            ComponentModel.ClockNames = ReferenceModel.ClockNames;
            ComponentModel.ClockIDs = ReferenceModel.ClockIDs;
            ComponentModel.ClockPreFix = ReferenceModel.ClockPreFix;
            //Each state has a transition list, Model construction
            if (ComponentModel.Transitions == null) ComponentModel.Transitions = new List<Transition>();
            int numberOfTransitions = Events.Length;
            // mod is the size of one source state's section of the chromosome.
            int mod = NumberOfStates * numberOfTransitions;
            State[] newStates = states.ToArray();
            for (int s = 0; s < NumberOfStates; s++)
            {
                State state = newStates[s];
                //For each event
                for (int j = 0; j < numberOfTransitions; j++)
                {

                    for (int i = 0; i < NumberOfStates; i++)
                    {
                        // Each set bit adds one transition between the copied states, with the
                        // event, guards, program block and clock resets of template Events[j].
                        if (Chromosome[s * mod + j * NumberOfStates + i])
                        {
                            State toStatet = newStates[i];
                            Transition templateTran = this.Events[j];
                            Transition transition = new Transition(templateTran.Event, templateTran.Selects, templateTran.ClockGuardCondition, templateTran.GuardCondition, templateTran.ProgramBlock, templateTran.HasLocalVar, state, toStatet, templateTran.ResetClocks, templateTran.ResetClockIDs);
                            state.OutgoingTransitions.Add(transition);
                            ComponentModel.Transitions.Add(transition);
                        }
                    }
                }
            }
            return ComponentModel;
        }
        /// <summary>
        /// containment checking
        /// </summary>
        /// <returns>whether the given solution is valid</returns>
        public bool ContainmentChecking()
        {
            Stack<State> referenceStack = new Stack<State>();
            Stack<State> currentStack = new Stack<State>();
            // Pairs of (reference state, component state) already explored, keyed by the two names
            // concatenated.
            StringHashTable htChecking = new StringHashTable(64);
            //Refresh or Replace
            ComponentModel = this.GetModel();
            referenceStack.Push(ReferenceModel.InitialState);
            currentStack.Push(ComponentModel.InitialState);
            string initialStateKey = ReferenceModel.InitialState.Name + ComponentModel.InitialState.Name;
            htChecking.Add(initialStateKey);
            // Depth-first walk over state pairs: every transition leaving a reached reference
            // state needs a component transition with the same label from the paired state, or the
            // check fails. Only the first matching component transition is followed from each
            // pair.
            while (referenceStack.Count > 0)
            {
                State referenceState = referenceStack.Pop();
                State currentState = currentStack.Pop();
                foreach (Transition referenceTrans in referenceState.OutgoingTransitions)
                {
                    bool Exist = false;
                    foreach (Transition componentTrans in currentState.OutgoingTransitions)
                    {
                        if (referenceTrans.GetSimpleInfo(true).Equals(componentTrans.GetSimpleInfo(true)))
                        {
                            State referenceToState = referenceTrans.ToState;
                            State currentToState = (componentTrans as Transition).ToState;
                            initialStateKey = referenceToState.Name + currentToState.Name;
                            if (!htChecking.ContainsKey(initialStateKey))
                            {
                                referenceStack.Push(referenceToState);
                                currentStack.Push(currentToState);
                                htChecking.Add(initialStateKey);
                            }
                            Exist = true;
                            break;
                        }
                    }
                    if (!Exist) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replays each counterexample on ComponentModel from its initial state, so ComponentModel
        /// must already be built. result[i] is the step j at which trace i first has no matching
        /// transition, or 0 when the whole trace is followed.
        /// </summary>
        public int CounterexampleAcceptanceChecking()
        {
            int[] result = new int[CounterexampleList.Count];
            for (int i = 0; i < CounterexampleList.Count; i++)
            {
                List<Trace> list = CounterexampleList[i];
                State currentState = ComponentModel.InitialState;
                // Element 0 is skipped, and each later element is matched by its reasonTrans
                // label. A one-element trace never enters the loop and keeps result 0, so it
                // counts as accepted.
                for (int j = 1; j < list.Count; j++)
                {
                    bool exist = false;
                    foreach (Transition trans in currentState.OutgoingTransitions)
                    {

                        
                        // The loop does not stop at a match, so when several transitions share the
                        // label, the last one decides the next state.
                        if (trans.GetSimpleInfo(true).Equals((list[j] as Trace).reasonTrans.GetSimpleInfo(true)))//Compare Transition
                        {
                            currentState = trans.ToState;
                            exist = true;
                        }
                    }
                    if (!exist)
                    {
                        result[i] = j;
                        break;
                    }
                    if (j == list.Count - 1)
                    {
                        result[i] = 0;
                    }
                }
            }
            int sum = 0;
            for (int i = 0; i < CounterexampleList.Count; i++)
            {
                if (result[i] == 0)
                {
                    // One fully accepted trace makes the whole result 0.
                    return 0;
                }
                sum += result[i];
            }
            int averageResult = sum / CounterexampleList.Count;
            int mod = sum % CounterexampleList.Count;
            // Rounds the average half up: results 2 and 3 give sum 5, quotient 2 and remainder 1,
            // and 2*1 >= 2 lifts the result to 3.
            if ((2 * mod) >= (CounterexampleList.Count))
            {
                averageResult += 1;
            }

            return averageResult;
        }
        /// <summary>
        /// Random Encoding
        /// </summary>
        public override ChromosomeEncoding RandomEncoding()
        {
            TAChromosomeEncoding code = NewEncoding();
            int mod = 2;
            Random rand = new Random();

            //Assign a color for each state
            int[] patterns = new int[NumberOfStates];
            // Gives each reference state color 0 or 1, with state index 0 always 0. All states of
            // a color are then merged into the state whose index equals that color.
            for (int i = 0; i < NumberOfStates; i++)
            {
                if (i == 0)
                {
                    patterns[i] = 0;
                }
                else
                {
                    int temp = rand.Next(1, 100);
                    patterns[i] = temp % mod;
                }
            }
            BitArray visited =new BitArray(NumberOfStates);
            Queue<State> q = new Queue<State>();
            // Breadth-first over the reference model. Each reference transition sets the bit from
            // its source's color to its target's color under the same event, so the result uses
            // only state indices 0 and 1.
            q.Enqueue(ReferenceModel.InitialState);
            visited[0] = true;
            //BFS for states
            while (q.Count != 0)
            {
                State currentState = q.Dequeue();
                int currentIndex =StateDicName2Index[currentState.Name];
                int currentPattern = patterns[currentIndex];
                foreach (Transition transition in currentState.OutgoingTransitions)
                {
                    State referenceToState = transition.ToState;
                    int indexToState;
                    if (StateDicName2Index.TryGetValue(referenceToState.Name, out indexToState))
                    {
                        //Queue is key for BFS, visited is key for linear coveraging
                        if(!visited[indexToState])
                        {
                            q.Enqueue(referenceToState);
                            visited[indexToState] = true;
                        }
                    }
                    int index2 = patterns[indexToState];
                    int index3 = EventDicName2Index[transition.GetSimpleInfo(true)];
                    // Example: with 4 states and 3 events, a transition by event 2 from a color-1
                    // state to a color-0 state sets bit 1*12 + 2*4 + 0 = 20.
                    code.Chromosome[currentPattern * NumberOfStates * Events.Length + index3 * NumberOfStates + index2] = true;
                }
            }
            code.CounterexampleList = CounterexampleList;
            return code;
        }

        public int NumberOfReachableStates()
        {
            Debug.Assert(ComponentModel != null);
            Debug.Assert(StateDicName2Index != null);
            int sum=0;
            int SumTransitions = 0;
            // Breadth-first over ComponentModel from its initial state, which is counted as index
            // 0. A state counts once by its reference index, while every transition leaving a
            // visited state counts, self-loops included.
            BitArray visited = new BitArray(NumberOfStates);
            Queue<State> q = new Queue<State>();
            q.Enqueue(ComponentModel.InitialState);
            visited[0] = true;
            sum += 1;
            while (q.Count != 0)
            {
                State currentState = q.Dequeue();
                foreach (Transition transition in currentState.OutgoingTransitions)
                {
                    State ToState = (transition as Transition).ToState;
                    int indexToState;
                    if(StateDicName2Index.TryGetValue(ToState.Name,out indexToState))
                    {
                        if (!visited[indexToState])
                        {
                            q.Enqueue(ToState);
                            visited[indexToState] = true;
                            sum += 1;
                        }
                    }
                    SumTransitions += 1;
                }
            }
            ReachedStateNumber = sum;
            ReachedTransNumber = SumTransitions;
            return sum;
        }
        public override string ShowChromosome()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < GeneBits; i++)
            {
                if (Chromosome[i])
                {
                    sb.Append("1");
                }
                else
                    sb.Append("0");
            }
            // Evaluation shows -1 until Evaluate has stored a score.
            sb.Append(" Score: " + this.Evaluation);
            return sb.ToString();
        }
    }
}
