using System;
using System.Linq;
using System.Threading.Tasks;
using PAT.Common.Classes.ModuleInterface;
using PAT.TA.Assertions.EvolutionaryAbstraction;
using PAT.TA.LTS;
using Xunit;

namespace PAT.Tests.TA
{
    public class AssertionTATests
    {
        static string St(string name, bool init = false, string inv = "", bool error = false)
        {
            return "<State Name=\"" + name + "\" Init=\"" + init + "\" Invariant=\"" + inv + "\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"" + error + "\" />";
        }

        static string Link(string from, string to, string evt, string clockGuard = "", string reset = "")
        {
            return "<Link><From>" + from + "</From><To>" + to + "</To><Select /><Event>" + evt + "</Event><ClockGuard>" + clockGuard
                + "</ClockGuard><Guard /><Program /><ClockReset>" + reset + "</ClockReset></Link>";
        }

        static string Process(string name, string parameter, string states, string links)
        {
            return "<Process Name=\"" + name + "\" Parameter=\"" + parameter + "\"><States>" + states + "</States><Links>" + links + "</Links></Process>";
        }

        // #assert System satisfies Prop, where Prop errs on the second a. P sends a `sends` times; with a bound the
        // first send resets x, the second needs x >= 2 and P waits under x <= bound. With `guard` P instead does
        // a (resetting x), t under x >= 2, then a under x <= bound. Q ticks b, c.
        static AssertionBase Check(string engine, int sends, int bound = 0, bool qError = false, bool guard = false)
        {
            string states = string.Concat(Enumerable.Range(0, sends + 1).Select(i => St("p" + i, i == 0, i == 1 && bound > 0 && !guard ? "x &lt;= " + bound : "")));
            string links = guard ? Link("p0", "p1", "a!", "", "x") + Link("p1", "p2", "t", "x >= 2") + Link("p2", "p3", "a!", "x &lt;= " + bound)
                : string.Concat(Enumerable.Range(0, sends).Select(i => Link("p" + i, "p" + (i + 1), "a!", i == 1 && bound > 0 ? "x >= 2" : "", i == 0 && bound > 0 ? "x" : "")));
            string text = "<TA><Declaration>channel a; System = P() ||| Q(); #assert System satisfies Prop;</Declaration><Processes>"
                + Process("P", bound > 0 ? "$x" : "", states, links)
                + Process("Q", "", St("q0", true, "", qError) + St("q1"), Link("q0", "q1", "b") + Link("q1", "q0", "c"))
                + "</Processes><Property_Automata>"
                + Process("Prop", "", St("s0", true) + St("s1") + St("err", false, "", true), Link("s0", "s1", "a?") + Link("s1", "err", "a?"))
                + "</Property_Automata></TA>";
            return Run(text, engine);
        }

        static AssertionBase Run(string text, string engine)
        {
            Specification spec = new Specification(text, "", "");
            AssertionBase assertion = spec.AssertionDatabase.Values.Single();
            assertion.Initialize(spec);
            assertion.SelectedEngineName = engine;
            assertion.RunVerification();
            return assertion;
        }

        static VerificationResultType Verdict(string engine, int sends, int bound = 0, bool qError = false, bool guard = false)
        {
            return Check(engine, sends, bound, qError, guard).VerificationOutput.VerificationResult;
        }

        [Fact]
        public void EveryEngineHonoursTheClocksAndFindsComponentErrors()
        {
            foreach (string engine in Check("Direct Verification", 1).ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines)
            {
                if (engine.Contains("L*"))
                {
                    AssertionBase assertion = Check(engine, 2);
                    Assert.Equal(VerificationResultType.UNKNOWN, assertion.VerificationOutput.VerificationResult);
                    Assert.Contains("NEITHER PROVED NOR DISPROVED", assertion.GetResultString());
                    continue;
                }

                Assert.Equal(VerificationResultType.INVALID, Verdict(engine, 3, 3, false, true));
                // split-1 splits an abstract state by event alone, so it cannot rule out a run only the clocks forbid.
                if (engine != "Compositional Abstraction Refinement (split-1)")
                {
                    Assert.Equal(VerificationResultType.VALID, Verdict(engine, 3, 1, false, true));
                }

                Assert.Equal(VerificationResultType.INVALID, Verdict(engine, 2));
                Assert.Equal(VerificationResultType.VALID, Verdict(engine, 1));
                Assert.Equal(VerificationResultType.INVALID, Verdict(engine, 1, 0, true));
            }
        }

        /// <summary>
        /// Client (x) sends req, takes ack and sends out; Server (y) acks 2 after req, so outs are at least 3 apart.
        /// Spaced (own clock p) errs on two outs less than k apart. A genetic engine's counterexamples must replay
        /// on a component's abstraction though the composed steps carry the partners' clocks too. Multi Core takes
        /// the trace of the thread that finished.
        /// </summary>
        [Fact]
        public async Task GeneticEngineAnswersOnAPropertyWithItsOwnClock()
        {
            foreach (int k in new[] { 2, 4 })
            foreach (string engine in new[] { "Genetic Compositional Abstraction Refinement", "Genetic Compositional Abstraction Refinement Multi Core" })
            {
                string text = "<TA><Declaration>channel req; channel ack; channel out; System = Client() ||| Server(2); #assert System satisfies Spaced;</Declaration><Processes>"
                    + Process("Client", "$x", St("c0", true, "x &lt;= 2") + St("c1") + St("c2"), Link("c0", "c1", "req!", "x >= 1", "x") + Link("c1", "c2", "ack?") + Link("c2", "c0", "out!", "", "x"))
                    + Process("Server", "d$y", St("s0", true) + St("s1", false, "y &lt;= 3"), Link("s0", "s1", "req?", "", "y") + Link("s1", "s0", "ack!", "y >= d"))
                    + "</Processes><Property_Automata>"
                    + Process("Spaced", "$p", St("q0", true) + St("q1") + St("err", false, "", true), Link("q0", "q1", "out?", "", "p") + Link("q1", "err", "out?", "p &lt; " + k) + Link("q1", "q1", "out?", "p >= " + k, "p"))
                    + "</Property_Automata></TA>";
                Task<AssertionBase> run = Task.Run(() => Run(text, engine));
                Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
                Assert.Equal(k == 2 ? VerificationResultType.VALID : VerificationResultType.INVALID, (await run).VerificationOutput.VerificationResult);
                if (k == 4)
                {
                    Assert.Contains("-- out -->", (await run).GetResultString());
                }
            }
        }

        /// <summary>
        /// L has 2 states and 2 events, so its genome is 4 target rows of 2 bits. Crossover option 1 takes
        /// the rows in turn from each parent; an odd population pairs its last with its first; a mutant
        /// gets its model rebuilt from the new bits.
        /// </summary>
        [Fact]
        public void GeneticSearchAlternatesRowsAndRebuildsAMutant()
        {
            Specification spec = new Specification("<TA><Declaration>process L { state l0 init; state l1; trans l0 -> l1 { event a; } trans l1 -> l0 { event b; } }</Declaration></TA>", "", "");
            TimedAutomaton reference = ((TAConfiguration)spec.SimulationInitialization("L")).Automata.ListOfAutomata[0];
            TAChromosomeEncoding full = new TAChromosomeEncoding(reference), empty = new TAChromosomeEncoding(reference);
            full.Chromosome.SetAll(true);
            TAChromosomeEncoding son = (TAChromosomeEncoding)full.CrossOver(empty, 1)[0];
            Assert.Equal(new[] { true, true, false, false, true, true, false, false }, son.Chromosome.Cast<bool>());

            ChromosomeEncoding[] three = { full, empty, son };
            Assert.DoesNotContain(null, new EvolutionEngine(1, three, three, full).CrossOver(three, 1));

            TAChromosomeEncoding exact = new TAChromosomeEncoding(reference, reference);
            TimedAutomaton model = exact.GetModel();
            // 8 bits make one mutation step, a change to this only candidate.
            exact.Mutate(new ChromosomeEncoding[] { exact }, 1);
            Assert.NotSame(model, exact.GetModel());
        }

        [Fact]
        public void EnginesHonourTheInvariants()
        {
            // The genetic abstractions drop invariants and split-1 splits by event alone, so they are left out.
            foreach (string engine in new[] { "Direct Verification", "Assume-Guarantee Abstraction-Refinement Verification (split-1)", "Compositional Abstraction Refinement (split-rest)", "Compositional Abstraction Refinement (split-random)" })
            {
                Assert.Equal(VerificationResultType.INVALID, Verdict(engine, 2, 3));
                Assert.Equal(VerificationResultType.VALID, Verdict(engine, 2, 1));
            }
        }
    }
}
