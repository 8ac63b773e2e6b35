using System;
using System.Collections.Generic;
using PAT.Common.Classes.Expressions.ExpressionClass;

namespace PAT.TA.LTS
{
    /// <summary>
    /// One timed automaton (a process, a property automaton, an abstraction or a composed zone
    /// graph). The initial state is the first state marked IsInitial, else States[0].
    /// </summary>
    public class TimedAutomaton
    {
        public string Name;
        public List<string> Parameters;
        public Expression[] Args;
        public List<string> ClockNames;
        public List<short> ClockIDs;
        public string ClockPreFix;
        public List<State> States;
        public State InitialState;
        public List<Transition> Transitions;
        public List<string> eventList;
        public int stateNumber;
        public int transitionNumber;

        /// <summary>
        /// Transitions are collected from the states' outgoing lists.
        /// </summary>
        public TimedAutomaton(string name, List<string> parameters, List<string> clockNames, List<State> states)
        {
            Name = name;
            Parameters = parameters;
            ClockNames = clockNames;
            States = states;
            Transitions = new List<Transition>();
            foreach (State state in states)
            {
                if (InitialState == null && state.IsInitial)
                {
                    InitialState = state;
                }

                Transitions.AddRange(state.OutgoingTransitions);
            }

            if (InitialState == null && states.Count > 0)
            {
                InitialState = states[0];
                InitialState.IsInitial = true;
            }

            stateNumber = states.Count;
            transitionNumber = Transitions.Count;
        }

        /// <summary>
        /// The distinct event IDs of the transitions, in order of first use.
        /// Built aside and then published, since the genetic threads rebuild it on shared automata.
        /// </summary>
        public void GetEventList()
        {
            List<string> events = new List<string>();
            foreach (Transition transition in Transitions)
            {
                string id = transition.Event.GetID();
                if (!events.Contains(id))
                {
                    events.Add(id);
                }
            }

            eventList = events;
        }

        /// <summary>
        /// One transition for each distinct GetSimpleInfo(withClocks), grouped by event in
        /// eventList order.
        /// </summary>
        public List<Transition> GetEvents(bool withClocks)
        {
            if (eventList == null)
            {
                GetEventList();
            }

            List<Transition> events = new List<Transition>();
            HashSet<string> seen = new HashSet<string>();
            foreach (string evt in eventList)
            {
                foreach (Transition transition in Transitions)
                {
                    if (transition.Event.GetID() == evt && seen.Add(transition.GetSimpleInfo(withClocks)))
                    {
                        events.Add(transition);
                    }
                }
            }

            return events;
        }

        /// <summary>
        /// Replays a trace (its first entry is the start) from the initial state over clock zones:
        /// each step takes an edge with the step's event whose clock guard, the invariants and
        /// resets leave a non-empty zone. Returns the longest run found, one state per entry. A
        /// result shorter than the trace means the automaton cannot follow it. Each step of the
        /// (projected) trace is narrowed to this automaton's own part of the composed move, so a
        /// counterexample kept for it compares with its transitions.
        /// </summary>
        public List<State> getTraceRun(List<Trace> counterexample)
        {
            List<State> best = new List<State>();
            if (counterexample.Count == 0)
            {
                return best;
            }

            HashSet<string> own = new HashSet<string>(Transitions.ConvertAll(t => t.GetSimpleInfo(true)));
            for (int i = 1; i < counterexample.Count; i++)
            {
                Trace step = counterexample[i];
                Transition part = step.reasonTrans.oroginalTransitions?.Find(t => own.Contains(t.GetSimpleInfo(true)));
                if (part != null)
                {
                    counterexample[i] = new Trace { source = step.source, destination = step.destination, reasonTrans = part, level = step.level };
                }
            }

            TimedAutomata network = new TimedAutomata(new List<TimedAutomaton> { this });
            TAConfiguration start = counterexample[0].destination.configuration as TAConfiguration;
            TAConfiguration initial = new TAConfiguration(network, "init", null, start != null ? start.GlobalEnv : new Valuation(), network.GetInitialDBM());
            if (initial.Delay())
            {
                List<TAConfiguration> run = new List<TAConfiguration>();
                run.Add(initial);
                ExtendRun(counterexample, run, best, new HashSet<string>());
            }

            return best;
        }

        private void ExtendRun(List<Trace> trace, List<TAConfiguration> run, List<State> best, HashSet<string> tried)
        {
            if (run.Count > best.Count)
            {
                best.Clear();
                run.ForEach(c => best.Add(c.CurrentStates[0]));
            }

            int i = run.Count;
            if (i == trace.Count || !tried.Add(i + "@" + run[i - 1].GetID()))
            {
                return;
            }

            string evt = trace[i].reasonTrans.Event.GetID();
            string destination = trace[i].destination.Name;
            // Targets whose abstract state appears in the trace's destination are tried first, so
            // the run follows the abstract run when it can.
            List<TAConfiguration> targets = new List<TAConfiguration>();
            foreach (TAConfiguration next in run[i - 1].AGARMakeOneMove(new List<string>(), new List<string>()))
            {
                if (next.performedTransition.Event.GetID() == evt)
                {
                    State target = next.CurrentStates[0];
                    targets.Insert(target.AbstractState != null && destination.Contains(target.AbstractState.Name) ? 0 : targets.Count, next);
                }
            }

            foreach (TAConfiguration target in targets)
            {
                run.Add(target);
                ExtendRun(trace, run, best, tried);
                run.RemoveAt(run.Count - 1);
                if (best.Count == trace.Count)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Breadth-first search for an error state. Returns true with the shortest trace to it
        /// (the first entry holds the initial state and no transition), or false with an empty list.
        /// </summary>
        public KeyValuePair<bool, List<Trace>> reachError()
        {
            Dictionary<State, Trace> reached = new Dictionary<State, Trace>();
            Queue<State> queue = new Queue<State>();
            Trace start = new Trace();
            start.destination = InitialState;
            reached.Add(InitialState, start);
            queue.Enqueue(InitialState);

            while (queue.Count > 0)
            {
                State current = queue.Dequeue();
                if (current.IsError)
                {
                    List<Trace> trace = new List<Trace>();
                    for (State s = current; s != null; s = reached[s].source)
                    {
                        trace.Insert(0, reached[s]);
                    }

                    return new KeyValuePair<bool, List<Trace>>(true, trace);
                }

                foreach (Transition transition in current.OutgoingTransitions)
                {
                    if (!reached.ContainsKey(transition.ToState))
                    {
                        Trace step = new Trace();
                        step.source = current;
                        step.destination = transition.ToState;
                        step.reasonTrans = transition;
                        step.level = reached[current].level + 1;
                        reached.Add(transition.ToState, step);
                        queue.Enqueue(transition.ToState);
                    }
                }
            }

            return new KeyValuePair<bool, List<Trace>>(false, new List<Trace>());
        }
    }

    /// <summary>
    /// An abstraction whose states are AbstractStates over the states of a concrete automaton.
    /// </summary>
    public class AbstractTA : TimedAutomaton
    {
        public int abstractStateNumbers;

        public AbstractTA(string name, List<string> parameters, List<string> clockNames, List<State> states)
            : base(name, parameters, clockNames, states)
        {
        }

        /// <summary>
        /// The run of this abstraction along a trace. Each step takes an edge with the step's event
        /// to the abstract state the trace visits: the one named in the destination (a composed
        /// state) or, when isRecursive, the destination's own AbstractState (a concrete state).
        /// The run stops at the first step it cannot take.
        /// </summary>
        public List<State> getTraceRun(List<Trace> counterexample, bool isRecursive)
        {
            List<State> run = new List<State>();
            if (counterexample.Count == 0)
            {
                return run;
            }

            State current = InitialState;
            run.Add(current);
            for (int i = 1; i < counterexample.Count; i++)
            {
                string evt = counterexample[i].reasonTrans.Event.GetID();
                State destination = counterexample[i].destination;
                State next = null;
                foreach (Transition transition in current.OutgoingTransitions)
                {
                    if (transition.Event.GetID() == evt && (isRecursive ? transition.ToState == destination.AbstractState : destination.Name.Contains(transition.ToState.Name)))
                    {
                        next = transition.ToState;
                        break;
                    }
                }

                if (next == null)
                {
                    break;
                }

                current = next;
                run.Add(current);
            }

            return run;
        }
    }
}
