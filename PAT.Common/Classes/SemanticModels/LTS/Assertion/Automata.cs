/*
 * Represents an event-labelled nondeterministic automaton and turns it into a deterministic one on
 * demand. FAState holds its successor lists by event. NormalizedFAState is a set of such states
 * that supports τ closure and a one-event successor. DeterministicAutomata interns each closed set
 * by the comma-joined IDs of its states, so equal sets share one DeterministicFAState.
 * DeterministicFAState.Next computes its successor for an event the first time it is asked and
 * caches it.
 */
using System.Collections.Generic;
using System.Linq;

namespace PAT.Common.Classes.SemanticModels.LTS.Assertion
{
    /// <summary>A finite automaton over event names; "τ" labels invisible steps.</summary>
    public class Automata
    {
        public FAState InitialState;
    }

    public class FAState
    {
        public int ID;
        /// <summary>
        /// Successors by event label; one label may lead to several states.
        /// </summary>
        public Dictionary<string, List<FAState>> Post = new Dictionary<string, List<FAState>>();

        public FAState(int id)
        {
            ID = id;
        }
    }

    /// <summary>A set of automaton states, the states the automaton may be in after a trace.</summary>
    public class NormalizedFAState
    {
        /// <summary>
        /// GetID depends on this order. Sets from TauReachable are sorted by ID with no duplicates,
        /// while the private constructor keeps whatever list it is given.
        /// </summary>
        public List<FAState> States;

        public NormalizedFAState(FAState state)
        {
            States = new List<FAState> { state };
        }

        private NormalizedFAState(List<FAState> states)
        {
            States = states;
        }

        /// <summary>The set closed under τ steps.</summary>
        public NormalizedFAState TauReachable()
        {
            HashSet<FAState> closure = new HashSet<FAState>(States);
            Stack<FAState> working = new Stack<FAState>(States);
            while (working.Count > 0)
            {
                List<FAState> next;
                if (working.Pop().Post.TryGetValue(Constants.TAU, out next))
                {
                    foreach (FAState s in next)
                    {
                        if (closure.Add(s))
                        {
                            working.Push(s);
                        }
                    }
                }
            }
            // Sorting by ID makes equal sets give equal IDs; for example {5, 2} and {2, 5} both
            // become "2,5".
            return new NormalizedFAState(closure.OrderBy(s => s.ID).ToList());
        }

        /// <summary>The states reached by one evt step from the set, closed under τ; empty if none.</summary>
        public NormalizedFAState NextWithTauReachable(string evt)
        {
            List<FAState> next = new List<FAState>();
            foreach (FAState s in States)
            {
                List<FAState> targets;
                if (s.Post.TryGetValue(evt, out targets))
                {
                    next.AddRange(targets);
                }
            }
            // The raw list may be unsorted or hold the same state twice; TauReachable removes both
            // before the set is used as a key.
            return new NormalizedFAState(next).TauReachable();
        }

        internal string GetID()
        {
            // For example, states 0, 3 and 7 give "0,3,7". This is only a faithful key for sets
            // produced by TauReachable.
            return string.Join(",", States.Select(s => s.ID));
        }
    }

    /// <summary>The subset automaton of an Automata; its states are built as they are first asked for.</summary>
    public class DeterministicAutomata
    {
        public DeterministicFAState InitialState;
        /// <summary>
        /// Keyed by subset ID. The count at insertion becomes the new state's id, so the initial
        /// state gets 0.
        /// </summary>
        private readonly Dictionary<string, DeterministicFAState> states = new Dictionary<string, DeterministicFAState>();

        public DeterministicAutomata(Automata nfa)
        {
            // The deterministic start state is the τ closure of the nondeterministic initial
            // state.
            InitialState = GetState(new NormalizedFAState(nfa.InitialState).TauReachable());
        }

        internal DeterministicFAState GetState(NormalizedFAState subset)
        {
            DeterministicFAState state;
            if (!states.TryGetValue(subset.GetID(), out state))
            {
                state = new DeterministicFAState(this, states.Count, subset);
                states.Add(subset.GetID(), state);
            }
            return state;
        }
    }

    public class DeterministicFAState
    {
        private readonly DeterministicAutomata automata;
        private readonly int id;
        /// <summary>
        /// Per-event cache filled by Next; the same event is never computed twice for this state.
        /// </summary>
        private readonly Dictionary<string, DeterministicFAState> post = new Dictionary<string, DeterministicFAState>();
        internal readonly NormalizedFAState Subset;

        internal DeterministicFAState(DeterministicAutomata automata, int id, NormalizedFAState subset)
        {
            this.automata = automata;
            this.id = id;
            Subset = subset;
        }

        public int GetID()
        {
            return id;
        }

        /// <summary>The state after evt, or null if no state of the subset can do evt.</summary>
        public DeterministicFAState Next(string evt)
        {
            DeterministicFAState next;
            if (!post.TryGetValue(evt, out next))
            {
                NormalizedFAState subset = Subset.NextWithTauReachable(evt);
                // An empty subset is cached as null, so a later call with the same event returns
                // null without recomputing.
                next = subset.States.Count == 0 ? null : automata.GetState(subset);
                post.Add(evt, next);
            }
            return next;
        }
    }
}
