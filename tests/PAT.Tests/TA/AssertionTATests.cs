using System.Linq;
using PAT.Common.Classes.ModuleInterface;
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
        // first send resets x, the second needs x >= 2 and P waits under x <= bound. Q ticks b, c.
        static VerificationResultType Check(string engine, int sends, int bound = 0, bool qError = false)
        {
            string states = string.Concat(Enumerable.Range(0, sends + 1).Select(i => St("p" + i, i == 0, i == 1 && bound > 0 ? "x &lt;= " + bound : "")));
            string links = string.Concat(Enumerable.Range(0, sends).Select(i => Link("p" + i, "p" + (i + 1), "a!", i == 1 && bound > 0 ? "x >= 2" : "", i == 0 && bound > 0 ? "x" : "")));
            string text = "<TA><Declaration>channel a; System = P() ||| Q(); #assert System satisfies Prop;</Declaration><Processes>"
                + Process("P", bound > 0 ? "$x" : "", states, links)
                + Process("Q", "", St("q0", true, "", qError) + St("q1"), Link("q0", "q1", "b") + Link("q1", "q0", "c"))
                + "</Processes><Property_Automata>"
                + Process("Prop", "", St("s0", true) + St("s1") + St("err", false, "", true), Link("s0", "s1", "a?") + Link("s1", "err", "a?"))
                + "</Property_Automata></TA>";
            Specification spec = new Specification(text, "", "");
            AssertionBase assertion = spec.AssertionDatabase.Values.Single();
            assertion.Initialize(spec);
            assertion.SelectedEngineName = engine;
            assertion.RunVerification();
            return assertion.VerificationOutput.VerificationResult;
        }

        [Fact]
        public void DirectAndAssumeGuaranteeEnginesHonourTheClocks()
        {
            foreach (string engine in new[] { "Direct Verification", "Assume-Guarantee Abstraction-Refinement Verification (split-1)" })
            {
                Assert.Equal(VerificationResultType.INVALID, Check(engine, 2, 3));
                Assert.Equal(VerificationResultType.VALID, Check(engine, 2, 1));
            }
        }

        [Fact]
        public void CompositionalAndGeneticEnginesRefuteOnlyARealError()
        {
            foreach (string engine in new[] { "Compositional Abstraction Refinement (split-1)", "Genetic Compositional Abstraction Refinement", "Genetic Compositional Abstraction Refinement Multi Core" })
            {
                Assert.Equal(VerificationResultType.INVALID, Check(engine, 2));
                Assert.Equal(VerificationResultType.VALID, Check(engine, 1));
            }

            // Timed encodings; and a component's own error state survives the genetic abstraction.
            Assert.Equal(VerificationResultType.INVALID, Check("Genetic Compositional Abstraction Refinement (dynamic)", 2, 3));
            Assert.Equal(VerificationResultType.VALID, Check("Genetic Compositional Abstraction Refinement (dynamic)", 1, 3));
            Assert.Equal(VerificationResultType.INVALID, Check("Genetic Compositional Abstraction Refinement", 1, 0, true));
        }
    }
}
