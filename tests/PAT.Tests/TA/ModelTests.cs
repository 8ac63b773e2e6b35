/*
 * Builds timed automata by hand from State, Transition and ClockConstraint objects, with one clock
 * x of ID 1, and checks successor generation and parallel composition without the parser. The
 * first test follows clocks, handshakes, shared variables and committed states through
 * MakeOneMove. The second composes P with an observer whose error state is reached only if the
 * clocks allow two a steps in a row.
 */
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;
using PAT.Common.Classes.ModuleInterface;
using PAT.TA.Assertions;
using PAT.TA.LTS;
using Xunit;

namespace PAT.Tests.TA
{
    public class ModelTests
    {
        static ClockConstraint X(TimerOperationType op, int v)
        {
            return new ClockConstraint(null, 1, op, v);
        }

        static State S(string name, bool committed = false, bool error = false, ClockConstraint inv = null)
        {
            // A state's name fills both of its first two constructor arguments, and a given
            // invariant is wrapped as its only one.
            return new State(name, name, inv == null ? null : new[] { inv }, false, committed, error);
        }

        static void T(State from, State to, Event e, ClockConstraint guard = null, Expression program = null, bool reset = false)
        {
            // A reset always targets clock x, given both as a variable and as clock ID 1.
            from.OutgoingTransitions.Add(new Transition(e, null, guard == null ? null : new[] { guard }, null, program, false, from, to,
                reset ? new Expression[] { new Variable("x") } : null, reset ? new short[] { 1 } : null));
        }

        static TimedAutomaton TA(string name, params State[] states)
        {
            TimedAutomaton ta = new TimedAutomaton(name, new List<string>(), new List<string> { "x" }, states.ToList());
            ta.ClockIDs = new List<short> { 1 };
            return ta;
        }

        static Dictionary<string, TAConfiguration> Moves(ConfigurationBase c)
        {
            // ToDictionary throws on a repeated event name, so each step tested here must offer
            // every event at most once.
            return c.MakeOneMove().Cast<TAConfiguration>().ToDictionary(n => n.Event);
        }

        [Fact]
        public void MakeOneMoveInterleavesHandshakesAndAppliesClocksAndCommitted()
        {
            // b needs x > 5 while p0's invariant caps x at 5, so b is never enabled.
            State p0 = S("p0", inv: X(TimerOperationType.LessThanOrEqualTo, 5)), p1 = S("p1", inv: X(TimerOperationType.LessThanOrEqualTo, 2)), p2 = S("p2");
            T(p0, p1, new Event("a"), X(TimerOperationType.GreaterThanOrEqualTo, 3), reset: true);
            T(p0, p1, new Event("b"), X(TimerOperationType.GreaterThan, 5));
            T(p0, p2, new ChannelOutputEvent("c", null), program: new Assignment("v", new IntConstant(1)));
            T(p2, p0, new Event("e"));
            State q0 = S("q0"), q1 = S("q1", committed: true), q2 = S("q2");
            T(q0, q1, new ChannelInputEvent("c", null), program: new Assignment("v", new PrimitiveApplication("+", new Variable("v"), new IntConstant(1))));
            T(q1, q2, new Event("d"));
            Valuation env = new Valuation();
            env.Variables.Add("v", new IntConstant(0));

            TAConfiguration init = TAAssertion.Initialize(new TimedAutomata(new List<TimedAutomaton> { TA("P", p0, p1, p2), TA("Q", q0, q1, q2) }), env);
            // The initial zone lets time pass up to p0's invariant, so x is at most 5. The second
            // argument is the matrix dimension: one clock plus the reference.
            Assert.Equal(5, init.DBM.GetTimerUpper(1, 2));

            Dictionary<string, TAConfiguration> next = Moves(init);
            Assert.Equal(new[] { "a", "c" }, next.Keys.OrderBy(k => k));
            // a resets x, and p1's invariant x <= 2 then caps it.
            Assert.Equal(2, next["a"].DBM.GetTimerUpper(1, 2));
            // v ends at 2, not 1, because the sender's v = 1 is applied before the receiver's v =
            // v + 1.
            Assert.Equal("2", next["c"].GlobalEnv.Variables["v"].ToString());
            // The handshake moves both automata at once.
            Assert.Equal(new[] { "p2", "q1" }, next["c"].CurrentStates.Select(s => s.Name));

            // From committed q1 only Q's d is offered, and P's e from p2 is held back.
            Assert.Equal(new[] { "d" }, Moves(next["c"]).Keys);
        }

        /// <summary>
        /// The first a resets x and waits in p1 under x &lt;= waitBound, and the second a needs x
        /// &gt;= 2. Prop reaches err on its second a, so err is reachable when waitBound is at
        /// least 2, as with 3, and not with 1.
        /// </summary>
        static TimedAutomata Network(int waitBound)
        {
            State p0 = S("p0"), p1 = S("p1", inv: X(TimerOperationType.LessThanOrEqualTo, waitBound));
            T(p0, p1, new ChannelOutputEvent("a", null), reset: true);
            T(p1, p0, new ChannelOutputEvent("a", null), X(TimerOperationType.GreaterThanOrEqualTo, 2));
            State s0 = S("s0"), s1 = S("s1"), err = S("err", error: true);
            T(s0, s1, new ChannelInputEvent("a", null));
            T(s1, err, new ChannelInputEvent("a", null));
            return new TimedAutomata(new List<TimedAutomaton> { TA("P", p0, p1), TA("Prop", s0, s1, err) });
        }

        [Fact]
        public void ParallelComposeFindsTheErrorOnlyWhenTheClocksAllowIt()
        {
            TimedAutomata reachable = Network(3);
            TimedAutomaton product = reachable.parallelCompose(true, null, TAAssertion.Initialize(reachable, new Valuation()));
            KeyValuePair<bool, List<Trace>> result = product.reachError();
            Assert.True(result.Key);
            // The two trace entries after the first carry the two a transitions.
            Assert.Equal(new[] { "a", "a" }, result.Value.Skip(1).Select(t => t.reasonTrans.Event.GetID()));
            Assert.Equal(new[] { "p0", "err" }, ((TAConfiguration)result.Value[2].destination.configuration).CurrentStates.Select(s => s.Name));

            TimedAutomata safe = Network(1);
            Assert.False(safe.parallelCompose(true, null, TAAssertion.Initialize(safe, new Valuation())).reachError().Key);
        }
    }
}
