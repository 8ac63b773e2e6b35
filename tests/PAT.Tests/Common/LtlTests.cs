/*
 * Checks LTL assertions on small explicit graphs. Check expects VALID on one graph and INVALID on
 * each further graph; other checks cover the formula's printout, the lasso-shaped counterexample
 * and the formulas the parser refuses. GraphStep parses "from-event->to" edges, and each move
 * builds successors that carry the edge's event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using Xunit;

namespace PAT.Tests
{
    public class LtlTests
    {
        /// <summary>A node of a graph written as "0-a->1 1-b->0"; node 0 is initial.</summary>
        private class GraphStep : ConfigurationBase
        {
            private readonly string[] edges;
            private readonly string node;

            public GraphStep(string graph, string node, string evt)
            {
                // The edges stay as text and are rejoined for each successor, so every move splits
                // them again.
                edges = graph.Split(' ');
                this.node = node;
                Event = evt;
            }

            public override string GetID()
            {
                return node;
            }

            public override IEnumerable<ConfigurationBase> MakeOneMove()
            {
                return edges.Select(e => e.Split('-')).Where(e => e[0] == node)
                    .Select(e => new GraphStep(string.Join(" ", edges), e[2].Substring(1), e[1]));
            }
        }

        private class Ltl : AssertionLTL
        {
            public Ltl(string ltl) : base(ltl)
            {
            }

            public override string StartingProcess
            {
                get { return "P"; }
            }
        }

        private static Ltl Run(string ltl, string graph)
        {
            Ltl assertion = new Ltl(ltl);
            // No specification is needed, as the graph supplies every state.
            assertion.Initialize(null);
            assertion.InitialStep = new GraphStep(graph, "0", "init");
            assertion.RunVerification();
            return assertion;
        }

        private static void Check(string ltl, string validOn, params string[] invalidOn)
        {
            Assert.Equal(VerificationResultType.VALID, Run(ltl, validOn).VerificationOutput.VerificationResult);
            foreach (string graph in invalidOn)
            {
                Assert.Equal(VerificationResultType.INVALID, Run(ltl, graph).VerificationOutput.VerificationResult);
            }
        }

        [Fact]
        public void InfinitelyOftenGivesLassoCounterexample()
        {
            // The valid graph can always reach another a; the first invalid one can loop on b at
            // node 2, and "0-a->1" ends at a node with no moves.
            Check("[]<>a", "0-a->1 1-b->0 1-a->1", "0-a->1 1-b->1 1-a->0 0-c->2 2-b->2", "0-a->1");
            Ltl refuted = Run("[]<>a", "0-a->1 1-b->2 2-c->1");
            Assert.Equal("P |= []<>a", refuted.ToString());
            // The counterexample is init and a, then the b, c loop twice.
            Assert.Equal(new[] { "init", "a", "b", "c", "b", "c" }, refuted.VerificationOutput.CounterExampleTrace.Select(s => s.Event));
        }

        [Fact]
        public void EventuallyAlways()
        {
            Check("<>[]a", "0-b->1 0-c->1 1-a->1", "0-a->0 0-b->0", "0-a->1 1-b->1");
        }

        [Fact]
        public void UntilNeedsItsRightSide()
        {
            // b must actually occur: the a self-loop and the path starting with c both fail.
            Check("a U b", "0-a->1 1-b->2 0-b->2 2-c->2", "0-a->0 0-b->1", "0-c->1 1-b->2", "0-a->1");
        }

        [Fact]
        public void ResponseToEveryRequest()
        {
            // In the failing graphs a request can be followed by c forever, or by nothing.
            Check("[](a -> <>b)", "0-a->1 1-c->2 2-b->0 0-c->0", "0-a->1 1-c->1 1-b->0", "0-c->0 0-a->1");
        }

        [Fact]
        public void OtherOperatorsAndAtoms()
        {
            // The next event must be ch.1, and the first event must not be a[1].
            Check("X ch.1 && !(a[1] || false)", "0-b->1 1-ch.1->2", "0-a[1]->1 1-ch.1->2", "0-b->1 1-ch.2->2");
            Check("b R a", "0-a->0", "0-a->1 1-b->1");
            Check("true -> [](a[1] -> X(!a[1]))", "0-a[1]->1 1-b->0", "0-a[1]->0 0-b->0");
            foreach (string bad in new[] { "a U", "(a", "a b", "a & b", "U a" })
            {
                // Malformed formulas are refused when the assertion is constructed, before any
                // graph is explored.
                Assert.Throws<FormatException>(() => new Ltl(bad));
            }
        }
    }
}
