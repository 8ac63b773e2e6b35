/*
 * Runs each timed-automata assertion class end to end on small textual models. Spec parses a
 * declaration, and Net takes the network of a named process from its simulation start. Verify
 * initializes the assertion, picks an engine and returns the printed result, which the tests
 * search for the verdict and for the counterexample or witness trace. Where every engine is tried,
 * a probe assertion is initialized only to read the engine list, and each engine then gets a fresh
 * assertion.
 */
using System.Linq;
using System.Security;
using PAT.Common.Classes.ModuleInterface;
using PAT.TA.Assertions;
using PAT.TA.LTS;
using Xunit;

namespace PAT.Tests.TA
{
    public class AssertionTests
    {
        // P alternates a and b; with bound 1, b (x >= 2) can never be taken in p1 (x <= 1).
        static string Loop(int bound, string extra = "")
        {
            // The extra text is spliced in before P's closing brace, so it adds transitions to P.
            // With bound 3, a fires for x in [1, 2] and b for x in [2, 3], so P loops forever.
            // With bound 1, x is reset on entering p1 and can reach only 1, below b's guard.
            return "process P $(x) { state p0 inv(x <= 2) init; state p1 inv(x <= " + bound + ");" +
                   " trans p0 -> p1 { event a; clockguard x >= 1; reset x; } trans p1 -> p0 { event b; clockguard x >= 2; reset x; } " + extra + "}";
        }

        static TimedAutomata Net(Specification spec, string process)
        {
            return ((TAConfiguration)spec.SimulationInitialization(process)).Automata;
        }

        static Specification Spec(string declaration)
        {
            // SecurityElement.Escape turns the <, > and & of the model text into XML entities, so
            // the declaration survives inside the XML wrapper.
            return new Specification("<TA><Declaration>" + SecurityElement.Escape(declaration) + "</Declaration></TA>", "", "");
        }

        static string Verify(Specification spec, AssertionBase assertion, string engine = null)
        {
            assertion.Initialize(spec);
            // With no engine named, the first engine of the first admissible behavior is used.
            assertion.SelectedEngineName = engine ?? assertion.ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines[0];
            assertion.RunVerification();
            return assertion.GetResultString();
        }

        [Fact]
        public void DeadlockAndEveryReachabilityEngine()
        {
            Assert.Contains("is VALID", Verify(Spec(Loop(3)), new TAAssertionDeadLock(Net(Spec(Loop(3)), "P"))));
            Specification stuck = Spec(Loop(1));
            // With Loop(1) the run stops in p1 right after a, so the deadlock trace is init
            // followed by a.
            string deadlock = Verify(stuck, new TAAssertionDeadLock(Net(stuck, "P")), "Breadth First Search");
            Assert.Contains("NOT valid", deadlock);
            Assert.Contains("<init -> a>", deadlock);

            // y is never reset, so only extrapolation or LU simulation ends the search.
            foreach (string late in new[] { "", " && x > 1" })
            {
                Specification spec = Spec("var v = 0; #define goal v == 1; process Q $(x, y) { state q0 inv(x <= 1) init; state q1; " +
                                          "trans q0 -> q0 { event t; clockguard x == 1; reset x; } trans q0 -> q1 { event g; clockguard y >= 3" + late + "; program { v = 1; } } }");
                TAAssertionReachability probe = new TAAssertionReachability(Net(spec, "Q"), "goal");
                probe.Initialize(spec);
                foreach (string engine in probe.ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines)
                {
                    // Without the extra guard, t fires twice at x == 1, y then reaches 3 at x ==
                    // 1, and g is taken, giving the witness init, t, t, g. With x > 1 added, q0's
                    // invariant x <= 1 blocks g forever.
                    string result = Verify(spec, new TAAssertionReachability(Net(spec, "Q"), "goal"), engine);
                    // Carriage returns are removed so that the check on the line break after the
                    // verdict holds under either line ending.
                    Assert.Contains(late == "" ? "is VALID.\n" : "is NOT valid.", result.Replace("\r", ""));
                    // The trace is printed only when the goal is reached.
                    Assert.Equal(late == "", result.Contains("<init -> t -> t -> g>"));
                }
            }
        }

        [Fact]
        public void LtlNeedsAnAcceptingNonZenoCycle()
        {
            Specification spec = Spec(Loop(3));
            // b recurs on every non-Zeno run, so []<> b holds, while [] a fails at the first b.
            Assert.Contains("is VALID", Verify(spec, new TAAssertionLTL(Net(spec, "P"), "[]<> b")));
            Assert.Contains("NOT valid", Verify(spec, new TAAssertionLTL(Net(spec, "P"), "[] a")));
            // Every infinite run of a is Zeno (x <= 1, never reset), so none counts.
            Specification zeno = Spec("process Z $(x) { state z0 inv(x <= 1) init; trans z0 -> z0 { event a; } }");
            // With those runs excluded, no run is left that could break [] !a.
            Assert.Contains("is VALID", Verify(zeno, new TAAssertionLTL(Net(zeno, "Z"), "[] !a")));
            // A handshake bounds no clock here, so repeating it forever is not Zeno.
            Specification sync = Spec("channel ch; process P $(x) { state p0 init; trans p0 -> p0 { event ch!; } } process R { state r0 init; trans r0 -> r0 { event ch?; } } Sys = P() ||| R();");
            // The endless ch steps form a run that breaks [] !ch.
            Assert.Contains("NOT valid", Verify(sync, new TAAssertionLTL(Net(sync, "Sys"), "[] !ch")));
        }

        [Fact]
        public void RefinementEnginesAndDeterminism()
        {
            // S is the untimed specification: it alternates a and b with no clocks.
            string spec = "process S { state s0 init; state s1; trans s0 -> s1 { event a; } trans s1 -> s0 { event b; } }";
            // bad adds an untimed c out of p1, a step S never offers after a.
            Specification good = Spec(Loop(3) + spec), bad = Spec(Loop(3, "trans p1 -> p0 { event c; }") + spec);
            // b needs x >= 3 under the invariant x <= 2, so it never happens; the invariant must join the clock-guarded a.
            Specification ticker = Spec("process T $(x) { state t0 init inv(x <= 2); state t1; trans t0 -> t0 { event a; clockguard x >= 1; reset x; } " +
                                        "trans t0 -> t1 { event b; clockguard x >= 3; } } process A { state o0 init; trans o0 -> o0 { event a; } }");
            // I takes b at once after a, as U must from its urgent u1; U's steps out of u1 stay enabled.
            Specification urgent = Spec("process I $(x) { state i0 init; state i1 inv(x <= 0); trans i0 -> i1 { event a; reset x; } trans i1 -> i0 { event b; } } " +
                                        "process U { state u0 init; state u1 urgent; trans u0 -> u1 { event a; } trans u1 -> u0 { event b; } }");
            // The probe only lists the engines. Each engine then checks all four pairs with fresh
            // assertions.
            TAAssertionRefinement probe = new TAAssertionRefinement(Net(good, "P"), Net(good, "S"));
            probe.Initialize(good);
            foreach (string engine in probe.ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines)
            {
                Assert.Contains("is VALID", Verify(good, new TAAssertionRefinement(Net(good, "P"), Net(good, "S")), engine));
                Assert.Contains("<init -> a -> c>", Verify(bad, new TAAssertionRefinement(Net(bad, "P"), Net(bad, "S")), engine));
                Assert.Contains("is VALID", Verify(ticker, new TAAssertionRefinement(Net(ticker, "T"), Net(ticker, "A")), engine));
                Assert.Contains("is VALID", Verify(urgent, new TAAssertionRefinement(Net(urgent, "I"), Net(urgent, "U")), engine));
            }

            // D offers a twice from d0, once with guard x < 2 and once with the second guard. With
            // x >= 2 the guards are disjoint, so each clock value enables at most one a. With x >
            // 1 both guards hold for x in (1, 2), so a can lead to d1 or d2 and the check fails.
            foreach (string second in new[] { "x >= 2", "x > 1" })
            {
                Specification d = Spec("process D $(x) { state d0 init; state d1; state d2; trans d0 -> d1 { event a; clockguard x < 2; } " +
                                       "trans d0 -> d2 { event a; clockguard " + second + "; } trans d1 -> d0 { event b; reset x; } trans d2 -> d0 { event b; reset x; } }");
                Assert.Contains(second == "x >= 2" ? "is VALID" : "NOT valid", Verify(d, new TAAssertionDeterminism(Net(d, "D"))));
            }

            // After the initial τ, press leads on to left or to right: the start is one state of both locations.
            Specification hidden = Spec("process H { state s0 init; state s1; state s2; state s3; trans s0 -> s1; trans s0 -> s2 { event press; } " +
                                        "trans s1 -> s3 { event press; } trans s2 -> s0 { event left; } trans s3 -> s0 { event right; } }");
            Assert.Contains("NOT valid", Verify(hidden, new TAAssertionDeterminism(Net(hidden, "H"))));
        }
    }
}
