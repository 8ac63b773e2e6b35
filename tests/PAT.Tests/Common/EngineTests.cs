/*
 * Drives the deadlock, divergence, trace refinement and failures refinement assertions over small
 * explicit graphs with named search engines. Each check compares the verdict and the
 * counterexample's event trace. Graph turns "from-event-to" edges into states whose moves follow
 * those edges. Run initializes an assertion, selects the engine, sets the start state and, for
 * refinement, the spec's start state, then joins the verdict and the trace events into one string.
 */
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using Xunit;

namespace PAT.Tests.Common
{
    public class EngineTests
    {
        /// <summary>A configuration of an explicit graph written as "from-event-to ...".</summary>
        private class Graph : ConfigurationBase
        {
            /// <summary>
            /// Each edge is a triple [from, event, to], so node and event names must not contain
            /// '-' or spaces.
            /// </summary>
            private readonly string[][] edges;
            private readonly string node;

            public Graph(string graph, string node = "0", string evt = "init")
            {
                edges = graph.Split(' ').Select(e => e.Split('-')).ToArray();
                this.node = node;
                Event = evt;
            }

            /// <summary>
            /// Successors reuse the parsed edge table instead of parsing the text again.
            /// </summary>
            private Graph(string[][] edges, string node, string evt)
            {
                this.edges = edges;
                this.node = node;
                Event = evt;
            }

            /// <summary>
            /// A state is identified by its node alone, so reaching a node by different events
            /// gives the same state.
            /// </summary>
            public override string GetID() => node;

            public override IEnumerable<ConfigurationBase> MakeOneMove()
            {
                List<ConfigurationBase> next = edges.Where(e => e[0] == node).Select(e => (ConfigurationBase)new Graph(edges, e[2], e[1])).ToList();
                // The deadlock flag is set during the move: true exactly when the node has no
                // outgoing edge.
                IsDeadLock = next.Count == 0;
                return next;
            }
        }

        private class DeadLock : AssertionDeadLock
        {
            public DeadLock(bool nonterminating) : base(nonterminating) { }
            public override string StartingProcess => "P";
        }

        private class Divergence : AssertionDivergence
        {
            public override string StartingProcess => "P";
        }

        private class Refinement : AssertionRefinement
        {
            public override string StartingProcess => "P";
            public override string SpecProcess => "Q";
        }

        private class RefinementF : AssertionRefinementF
        {
            public override string StartingProcess => "P";
            public override string SpecProcess => "Q";
        }

        private static string Run(AssertionBase assertion, string graph, string engine, string spec = null)
        {
            assertion.Initialize(null);
            assertion.SelectedEngineName = engine;
            assertion.InitialStep = new Graph(graph);
            if (spec != null)
            {
                ((AssertionRefinement)assertion).InitSpecStep = new Graph(spec);
            }
            assertion.RunVerification();
            // A VALID result has an empty trace, which leaves the trailing space in "VALID ".
            return assertion.VerificationOutput.VerificationResult + " " + string.Join(",", assertion.VerificationOutput.CounterExampleTrace.Select(c => c.Event));
        }

        [Fact]
        public void DeadlockSearchFindsStatesWithoutSuccessors()
        {
            foreach (string engine in new[] { "Depth First Search", "Breadth First Search" })
            {
                // Node 2 has no outgoing edge, and the found path is init, a, b; the c self-loop
                // on 0 does not hide it.
                Assert.Equal("INVALID init,a,b", Run(new DeadLock(false), "0-c-0 0-a-1 1-b-2", engine));
                Assert.Equal("VALID ", Run(new DeadLock(false), "0-a-1 1-b-0", engine));
                Assert.Equal("VALID ", Run(new DeadLock(false), "0-a-1 1-terminate-2", engine));
                Assert.Equal("INVALID init,a,terminate", Run(new DeadLock(true), "0-a-1 1-terminate-2", engine));
            }
            DeadLock assertion = new DeadLock(false);
            Run(assertion, "0-c-0 0-a-1 1-b-2", "Depth First Search");
            Assert.Contains("<init -> a -> b>", assertion.GetResultString());
        }

        [Fact]
        public void DivergenceIsACycleOfTauSteps()
        {
            // Nodes 1 and 2 form a cycle of τ steps, so the run after a can diverge.
            Assert.Equal("INVALID init,a,τ,τ", Run(new Divergence(), "0-a-1 1-τ-2 2-τ-1 2-b-0", "Depth First Search"));
            // The τ steps 0 to 1 to 2 end at a node with no moves, so they form no cycle.
            Assert.Equal("VALID ", Run(new Divergence(), "0-τ-1 1-a-0 1-τ-2", "Breadth First Search"));
        }

        [Fact]
        public void RefinementComparesTracesAndStableFailures()
        {
            // The spec's τ step is hidden, so both graphs have the traces of repeated a then b.
            Assert.Equal("VALID ", Run(new Refinement(), "0-a-1 1-b-0", "Depth First Search", "0-a-1 1-τ-2 2-b-0"));
            // After a the spec offers only b, so the implementation's c is a trace the spec lacks.
            Assert.Equal("INVALID init,a,c", Run(new Refinement(), "0-a-1 1-b-0 1-c-0", "Breadth First Search", "0-a-1 1-τ-2 2-b-0"));
            // Internal choice of a and b has the traces of external choice but refuses more.
            string internalChoice = "0-τ-1 0-τ-2 1-a-3 2-b-3";
            string externalChoice = "0-a-1 0-b-1";
            Assert.Equal("VALID ", Run(new Refinement(), internalChoice, "Depth First Search", externalChoice));
            Assert.StartsWith("INVALID init,τ", Run(new RefinementF(), internalChoice, "Depth First Search", externalChoice));
            Assert.Equal("VALID ", Run(new RefinementF(), externalChoice, "Breadth First Search", internalChoice));
        }
    }
}
