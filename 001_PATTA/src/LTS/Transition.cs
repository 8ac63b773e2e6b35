/*
 * Holds one edge of a timed automaton and builds the text keys that identify it.
 * GetSimpleInfo(true) is the key TimedAutomaton uses to collect an automaton's own edges, to pick
 * out the part of a composed move it owns and, with false, to keep one edge per distinct event.
 * GetTransitionID and ToString return that same key. The activeClock overloads tag each clock in a
 * guard with its active copy, and a missing copy counts as 0.
 */
using System.Collections.Generic;
using System.Text;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;

namespace PAT.TA.LTS
{
    /// <summary>
    /// An edge of a timed automaton. The constructors do not add the edge to FromState's outgoing
    /// list; callers do that.
    /// </summary>
    public class Transition
    {
        public Event Event;
        public string[] Selects;
        /// <summary>
        /// May be null for an edge with no clock guard; AppendClocks and GetClockConstraintsID then
        /// add nothing for it.
        /// </summary>
        public ClockConstraint[] ClockGuardCondition;
        public Expression GuardCondition;
        public Expression ProgramBlock;
        public bool HasLocalVar;
        public State FromState;
        public State ToState;
        public Expression[] ResetClocks;
        /// <summary>
        /// Reset clock IDs also count toward the zone size that TimedAutomata.SetClocks derives,
        /// and they appear after "/" in the clock part of the key.
        /// </summary>
        public short[] ResetClockIDs;
        /// <summary>
        /// For an edge of a composed zone graph, these are the component edges it stands for. It
        /// may be null, and TimedAutomaton.getTraceRun reads it with ?. before matching by key.
        /// </summary>
        public List<Transition> oroginalTransitions;

        public Transition(Event e, string[] selects, ClockConstraint[] clockGuard, Expression guard, Expression program, bool hasLocalVar, State from, State to, Expression[] resetClocks)
        {
            Event = e;
            Selects = selects;
            ClockGuardCondition = clockGuard;
            GuardCondition = guard;
            ProgramBlock = program;
            HasLocalVar = hasLocalVar;
            FromState = from;
            ToState = to;
            ResetClocks = resetClocks;
        }

        public Transition(Event e, string[] selects, ClockConstraint[] clockGuard, Expression guard, Expression program, bool hasLocalVar, State from, State to, Expression[] resetClocks, short[] resetClockIDs)
            : this(e, selects, clockGuard, guard, program, hasLocalVar, from, to, resetClocks)
        {
            ResetClockIDs = resetClockIDs;
        }

        /// <summary>
        /// Only the clock parts are set here; Event stays null, so GetSimpleInfo starts from an
        /// empty string.
        /// </summary>
        public Transition(ClockConstraint[] clockGuard, short[] resetClockIDs)
        {
            ClockGuardCondition = clockGuard;
            ResetClockIDs = resetClockIDs;
        }

        /// <summary>
        /// The guard is copied with each constraint's DetID set to the active copy of its clock.
        /// </summary>
        public Transition(ClockConstraint[] clockGuard, short[] resetClockIDs, Dictionary<short, int> activeClock)
            : this(clockGuard, resetClockIDs)
        {
            if (clockGuard != null)
            {
                ClockGuardCondition = new ClockConstraint[clockGuard.Length];
                for (int i = 0; i < clockGuard.Length; i++)
                {
                    ClockConstraint c = clockGuard[i];
                    // The copy is stored as the constraint's last argument; GetActive gives 0 when
                    // the map is null or lacks the clock.
                    ClockGuardCondition[i] = new ClockConstraint(c.ClockExpression, c.ClockID, c.Operator, c.IntValue, GetActive(activeClock, c.ClockID));
                }
            }
        }

        private static int GetActive(Dictionary<short, int> activeClock, short clockID)
        {
            int value;
            return activeClock != null && activeClock.TryGetValue(clockID, out value) ? value : 0;
        }

        /// <summary>
        /// Event, data guard and program; with clocks also the clock guard and the reset clocks.
        /// </summary>
        public string GetSimpleInfo(bool withClocks)
        {
            StringBuilder sb = new StringBuilder(Event == null ? "" : Event.GetID());
            if (GuardCondition != null)
            {
                sb.Append("[" + GuardCondition + "]");
            }

            if (withClocks)
            {
                // The clock part sits between the data guard and the program. With withClocks
                // false, edges that differ only in clock guard or resets share one key, so
                // GetEvents keeps only the first of them.
                AppendClocks(sb);
            }

            if (ProgramBlock != null)
            {
                sb.Append("{" + ProgramBlock + "}");
            }

            return sb.ToString();
        }

        public string GetTransitionID()
        {
            return GetSimpleInfo(true);
        }

        private void AppendClocks(StringBuilder sb)
        {
            if (ClockGuardCondition != null)
            {
                foreach (ClockConstraint c in ClockGuardCondition)
                {
                    // The operator is the enum's name, so clock 1 with LessThan and 5 gives
                    // "<1LessThan5>".
                    sb.Append("<" + c.ClockID + c.Operator + c.IntValue + ">");
                }
            }

            // An empty reset array adds nothing, the same as null, so both give equal keys.
            if (ResetClockIDs != null && ResetClockIDs.Length > 0)
            {
                sb.Append("/" + string.Join(",", ResetClockIDs));
            }
        }

        /// <summary>
        /// The clock guard with each clock named by its active copy: "clock-copy op value;".
        /// </summary>
        public string GetClockConstraintsID(Dictionary<short, int> activeClock)
        {
            StringBuilder sb = new StringBuilder();
            if (ClockGuardCondition != null)
            {
                foreach (ClockConstraint c in ClockGuardCondition)
                {
                    // For clock 2 in copy 1 this gives "2-1", followed by the operator and the
                    // value.
                    sb.Append(c.ClockID + "-" + GetActive(activeClock, c.ClockID) + c.Operator + c.IntValue + ";");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// As above, with the copy folded into one clock number: clock + clockCount * copy.
        /// </summary>
        public string GetClockConstraintsID(Dictionary<short, int> activeClock, int clockCount)
        {
            StringBuilder sb = new StringBuilder();
            if (ClockGuardCondition != null)
            {
                foreach (ClockConstraint c in ClockGuardCondition)
                {
                    // For clock 2, clockCount 3 and copy 1 the number is 2 + 3 * 1 = 5. The empty
                    // string turns the sum into text first; without it, the enum operator would be
                    // added to it as a number.
                    sb.Append((c.ClockID + clockCount * GetActive(activeClock, c.ClockID)) + "" + c.Operator + c.IntValue + ";");
                }
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            return GetSimpleInfo(true);
        }
    }
}
