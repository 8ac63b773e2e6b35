using System.Linq;
using System.Xml.Linq;
using PAT.BPEL;
using PAT.BPEL.Utility;
using PAT.Common.Classes.Ultility;
using Xunit;

namespace PAT.Tests.BPEL
{
    [Collection("Constraint")]
    public class AssertionLanguageTests
    {
        static Specification Parse(string assertion)
        {
            return new Specification("<BPL><Files/><Assertion><![CDATA[" + assertion + "]]></Assertion></BPL>");
        }

        [Fact]
        public void DefinesFillConstantsAndConditionsFaultsNameTheirCause()
        {
            Specification spec = Parse("#define N 3; // constant\n#define goal x > N && !done;");
            Assert.Equal("3", spec.GlobalConstantDatabase["N"].ToString());
            Assert.Equal("x > 3 && !done", spec.DeclarationDatabase["goal"].ToString());
            Assert.Contains("Process 'A' is not defined", Assert.Throws<ParsingException>(() => Parse("#assert 'A' deadlockfree;")).Message);
            Assert.Contains("'deadlock'", Assert.Throws<ParsingException>(() => Parse("#assert 'A' deadlock;")).Message);
        }

        /// <summary>
        /// Every assertion form on the abstract LTS of the Pick_OnMessage example, each with the
        /// verdict it must give. The pick is an external choice: 'OrderOnly' refuses cancel, 'Shop'
        /// does not. With data the pick waits for a request, a deadlock.
        /// </summary>
        [Theory]
        [InlineData(false, "'Shop' deadlockfree", "is VALID")]
        [InlineData(true, "'Shop' deadlockfree", "is NOT valid")]
        [InlineData(false, "'Shop' nonterminating", "is NOT valid")]
        [InlineData(false, "'Shop' divergencefree", "is VALID")]
        [InlineData(false, "'Shop' reaches positive", "is VALID")]
        [InlineData(false, "'Shop' reaches negative", "is NOT valid")]
        [InlineData(false, "'Shop' |= <> (onMessage_order || onMessage_cancel)", "is VALID")]
        [InlineData(false, "'Shop' |= <> onMessage_order", "is NOT valid")]
        [InlineData(false, "'OrderOnly' refines 'Shop'", "is VALID")]
        [InlineData(false, "'Shop' refines 'OrderOnly'", "is NOT valid")]
        [InlineData(false, "'Shop' refines<F> 'Shop'", "is VALID")]
        [InlineData(false, "'OrderOnly' refines<F> 'Shop'", "is NOT valid")]
        public void EachAssertionFormGivesItsVerdict(bool data, string assertion, string expected)
        {
            XElement model = XElement.Parse(Examples.Pick_OnMessage());
            model.Element("Assertion").ReplaceNodes(new XCData("var x = 1;\n#define positive x > 0;\n#define negative x < 0;\n#assert " + assertion + ";"));
            Assert.Contains(expected, ExampleTests.FirstVerdict(model.ToString(), Specification.SimulationType.Verification, !data));
        }

        /// <summary>
        /// An interleaving of two processes is verified under Synthesis, and a definition without a
        /// response tag simulates there, each step moving one of the processes.
        /// </summary>
        [Fact]
        public void AnInterleavingVerifiesAndSimulatesInSynthesis()
        {
            XElement model = XElement.Parse(Examples.Pick_OnMessage());
            model.Element("Assertion").ReplaceNodes(new XCData("Sys = 'Shop' ||| 'OrderOnly';\n#assert Sys divergencefree;"));
            Assert.Contains("is VALID", ExampleTests.FirstVerdict(model.ToString(), Specification.SimulationType.Synthesis, true));
            BPELConstant.Option_SimulationType = Specification.SimulationType.Synthesis;
            BPELConstant.Option_IsDataAbstracted = true;
            Assert.Equal(new[] { "onMessage_order", "onMessage_cancel", "onMessage_order" },
                new Specification(model.ToString()).SimulationInitialization("Sys").MakeOneMove().Select(n => n.Event));
        }

        /// <summary>The While example's loop, with its counter no longer counting, diverges.</summary>
        [Fact]
        public void ALoopThatMakesNoProgressDiverges()
        {
            Assert.Contains("('Counter' divergencefree) is NOT valid", ExampleTests.FirstVerdict(Examples.While().Replace("$i + 1", "$i"), Specification.SimulationType.Verification, false));
        }
    }
}
