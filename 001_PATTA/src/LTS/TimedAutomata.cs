using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.TA.LTS
{
    /// <summary>
    /// A network of timed automata running in parallel. The list is kept by reference, so callers
    /// may swap its entries afterwards. Clock IDs run from 1 (0 is the reference clock); the zones
    /// have dim = highest clock ID + 1.
    /// </summary>
    public class TimedAutomata
    {
        public string Name;
        public List<TimedAutomaton> ListOfAutomata;
        public Dictionary<string, short> ClockMapping;
        public DBMInfo dbmInfo;
        /// <summary>No strict clock constraint (&lt; or &gt;) in any guard or invariant.</summary>
        public bool IsClosed;
        public bool IsBDDEncodable;

        public TimedAutomata(List<TimedAutomaton> automata)
        {
            ListOfAutomata = automata;
            List<string> names = new List<string>();
            foreach (TimedAutomaton automaton in automata)
            {
                names.Add(automaton.Name);
            }

            Name = string.Join("||", names);
            SetClocks();
        }

        /// <summary>
        /// Builds ClockMapping (ClockPreFix + clock name → ID) from the automata's ClockNames and
        /// ClockIDs, and dbmInfo with the largest constant each clock is compared with, overall
        /// and in lower/upper bounds.
        /// </summary>
        private void SetClocks()
        {
            ClockMapping = new Dictionary<string, short>();
            List<ClockConstraint> constraints = new List<ClockConstraint>();
            int dim = 1;
            foreach (TimedAutomaton automaton in ListOfAutomata)
            {
                if (automaton.ClockNames != null && automaton.ClockIDs != null)
                {
                    for (int i = 0; i < automaton.ClockIDs.Count; i++)
                    {
                        ClockMapping[automaton.ClockPreFix + automaton.ClockNames[i]] = automaton.ClockIDs[i];
                        dim = System.Math.Max(dim, automaton.ClockIDs[i] + 1);
                    }
                }

                foreach (State state in automaton.States)
                {
                    if (state.Invariants != null)
                    {
                        constraints.AddRange(state.Invariants);
                    }

                    foreach (Transition transition in state.OutgoingTransitions)
                    {
                        if (transition.ClockGuardCondition != null)
                        {
                            constraints.AddRange(transition.ClockGuardCondition);
                        }

                        if (transition.ResetClockIDs != null)
                        {
                            foreach (short id in transition.ResetClockIDs)
                            {
                                dim = System.Math.Max(dim, id + 1);
                            }
                        }
                    }
                }
            }

            foreach (ClockConstraint c in constraints)
            {
                dim = System.Math.Max(dim, c.ClockID + 1);
            }

            dbmInfo = new DBMInfo(dim);
            IsClosed = true;
            foreach (ClockConstraint c in constraints)
            {
                TimerOperationType op = c.Operator;
                dbmInfo.ClockMaxValues[c.ClockID] = System.Math.Max(dbmInfo.ClockMaxValues[c.ClockID], c.IntValue);
                if (op != TimerOperationType.LessThan && op != TimerOperationType.LessThanOrEqualTo)
                {
                    dbmInfo.ClockLowerValues[c.ClockID] = System.Math.Max(dbmInfo.ClockLowerValues[c.ClockID], c.IntValue);
                }

                if (op != TimerOperationType.GreaterThan && op != TimerOperationType.GreaterThanOrEqualTo)
                {
                    dbmInfo.ClockUpperValues[c.ClockID] = System.Math.Max(dbmInfo.ClockUpperValues[c.ClockID], c.IntValue);
                }

                if (op == TimerOperationType.LessThan || op == TimerOperationType.GreaterThan)
                {
                    IsClosed = false;
                }
            }
        }

        /// <summary>
        /// The variables read or written by the guards and programs of the automata.
        /// </summary>
        public List<string> GetGlobalVariables()
        {
            List<string> variables = new List<string>();
            foreach (TimedAutomaton automaton in ListOfAutomata)
            {
                foreach (Transition transition in automaton.Transitions)
                {
                    foreach (Expression expression in new Expression[] { transition.GuardCondition, transition.ProgramBlock })
                    {
                        if (expression != null)
                        {
                            foreach (string variable in expression.GetVars())
                            {
                                if (!variables.Contains(variable))
                                {
                                    variables.Add(variable);
                                }
                            }
                        }
                    }
                }
            }

            return variables;
        }

        /// <summary>The zone where every clock is 0.</summary>
        public NewDBM GetInitialDBM()
        {
            return new NewDBM(dbmInfo.dim);
        }

        /// <summary>The zone where every clock is 0, with this network's clock bounds.</summary>
        public FullDBM GetInitialFullDBM()
        {
            FullDBM dbm = new FullDBM(dbmInfo.dim);
            dbmInfo.ClockMaxValues.CopyTo(dbm.ClockMaxValues, 0);
            dbmInfo.ClockLowerValues.CopyTo(dbm.ClockLowerValues, 0);
            dbmInfo.ClockUpperValues.CopyTo(dbm.ClockUpperValues, 0);
            return dbm;
        }

        /// <summary>
        /// The zone graph of the network (zones extrapolated by the clock maxima) as one automaton.
        /// It starts from init's variable valuation. A channel end with no partner in the network
        /// stays an open move, so the result can be composed again; an edge keeps the guards,
        /// program and resets of the move it stands for. Each state keeps its configuration and,
        /// when withProperty, is an error state if a component location is one. Abstract locations
        /// first take the error flag and shared invariant of their members.
        /// </summary>
        public TimedAutomaton parallelCompose(bool withProperty, SpecificationBase spec, TAConfiguration init)
        {
            foreach (TimedAutomaton automaton in ListOfAutomata)
            {
                foreach (State state in automaton.Transitions.ConvertAll(t => t.ToState).Concat(new[] { automaton.InitialState }))
                {
                    (state as AbstractState)?.Join();
                }
            }

            SetClocks();
            List<string> inputChannels = new List<string>();
            List<string> outputChannels = new List<string>();
            foreach (TimedAutomaton automaton in ListOfAutomata)
            {
                foreach (Transition transition in automaton.Transitions)
                {
                    if (transition.Event is ChannelInputEvent)
                    {
                        inputChannels.Add(transition.Event.BaseName);
                    }
                    else if (transition.Event is ChannelOutputEvent)
                    {
                        outputChannels.Add(transition.Event.BaseName);
                    }
                }
            }

            TAConfiguration initial = new TAConfiguration(this, "init", null, init.GlobalEnv, GetInitialDBM());
            initial.Delay();
            initial.DBM.GlobalExtraPlusM(dbmInfo);

            List<State> states = new List<State>();
            Dictionary<string, State> visited = new Dictionary<string, State>();
            Queue<TAConfiguration> queue = new Queue<TAConfiguration>();
            State initialState = GetState(initial, withProperty, states, visited, queue);
            initialState.IsInitial = true;

            while (queue.Count > 0)
            {
                TAConfiguration current = queue.Dequeue();
                State from = visited[current.GetID()];
                foreach (TAConfiguration next in current.AGARMakeOneMove(inputChannels, outputChannels))
                {
                    next.DBM.GlobalExtraPlusM(dbmInfo);
                    State to = GetState(next, withProperty, states, visited, queue);
                    Transition move = next.performedTransition;
                    Transition transition = new Transition(move.Event, move.Selects, move.ClockGuardCondition, move.GuardCondition, move.ProgramBlock, move.HasLocalVar, from, to, move.ResetClocks, move.ResetClockIDs);
                    transition.oroginalTransitions = move.oroginalTransitions;
                    from.OutgoingTransitions.Add(transition);
                }
            }

            List<string> clockNames = new List<string>(ClockMapping.Keys);
            TimedAutomaton result = new TimedAutomaton(Name, new List<string>(), clockNames, states);
            result.ClockIDs = new List<short>(ClockMapping.Values);
            result.Args = new Expression[0];
            return result;
        }

        private State GetState(TAConfiguration config, bool withProperty, List<State> states, Dictionary<string, State> visited, Queue<TAConfiguration> queue)
        {
            State state;
            if (visited.TryGetValue(config.GetID(), out state))
            {
                return state;
            }

            List<string> names = new List<string>();
            List<ClockConstraint> invariants = new List<ClockConstraint>();
            bool urgent = false, committed = false, error = false, accepted = false;
            foreach (State location in config.CurrentStates)
            {
                names.Add(location.Name);
                if (location.Invariants != null)
                {
                    invariants.AddRange(location.Invariants);
                }

                urgent |= location.IsUrgent;
                committed |= location.IsCommitted;
                error |= withProperty && location.IsError;
                accepted |= location.IsAccepted;
            }

            state = new State("(" + string.Join(",", names) + ")", config.GetID(), invariants.Count > 0 ? invariants.ToArray() : null, urgent, committed, error);
            state.IsAccepted = accepted;
            state.configuration = config;
            states.Add(state);
            visited.Add(state.ID, state);
            queue.Enqueue(config);
            return state;
        }
    }
}
