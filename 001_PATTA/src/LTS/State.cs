using System.Collections.Generic;
using System.Threading;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.TA.LTS
{
    /// <summary>
    /// A location of a timed automaton, or a node of a composed zone graph (then configuration
    /// holds the TAConfiguration it stands for).
    /// </summary>
    public class State
    {
        public string Name;
        public string ID;
        public bool IsInitial;
        public bool IsAccepted;
        public bool IsError;
        public bool IsUrgent;
        public bool IsCommitted;
        public ClockConstraint[] Invariants;
        public List<Transition> OutgoingTransitions = new List<Transition>();
        public AbstractState AbstractState;
        public ConfigurationBase configuration;

        protected State()
        {
        }

        public State(string name, string id, ClockConstraint[] invariants, bool isUrgent, bool isCommitted, bool isError)
        {
            Name = name;
            ID = id;
            Invariants = invariants;
            IsUrgent = isUrgent;
            IsCommitted = isCommitted;
            IsError = isError;
        }

        public string GetID()
        {
            return ID;
        }

        public bool HasOutTranWithEvent(string evt)
        {
            foreach (Transition transition in OutgoingTransitions)
            {
                if (transition.Event.GetID() == evt)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clocks given an upper bound by the invariant of this location.
        /// </summary>
        public HashSet<short> GetBoundedClocks()
        {
            HashSet<short> clocks = new HashSet<short>();
            if (Invariants != null)
            {
                foreach (ClockConstraint constraint in Invariants)
                {
                    if (constraint.Operator != PAT.Common.Classes.DataStructure.TimerOperationType.GreaterThan && constraint.Operator != PAT.Common.Classes.DataStructure.TimerOperationType.GreaterThanOrEqualTo)
                    {
                        clocks.Add(constraint.ClockID);
                    }
                }
            }

            return clocks;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A set of concrete states merged into one state of an abstraction. Each gets a distinct
    /// bracketed name, so no abstract name is part of another.
    /// </summary>
    public class AbstractState : State
    {
        private static int counter;

        public Dictionary<string, State> concreteStates = new Dictionary<string, State>();

        public AbstractState()
        {
            Name = "[A" + Interlocked.Increment(ref counter) + "]";
            ID = Name;
        }

        /// <summary>
        /// Takes on what holds for every member: an error if any member is one, and the invariant
        /// constraints all members share.
        /// </summary>
        public void Join()
        {
            IsError = false;
            List<ClockConstraint> shared = null;
            foreach (State member in concreteStates.Values)
            {
                IsError |= member.IsError;
                List<ClockConstraint> own = new List<ClockConstraint>(member.Invariants ?? new ClockConstraint[0]);
                shared = shared == null ? own : shared.FindAll(c => own.Exists(d => d.ClockID == c.ClockID && d.Operator == c.Operator && d.IntValue == c.IntValue));
            }

            Invariants = shared != null && shared.Count > 0 ? shared.ToArray() : null;
        }
    }
}
