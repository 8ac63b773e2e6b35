using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using PAT.BPEL;
using PAT.BPEL.BPELObject;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELParser.compiler;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Utility;
using PAT.Common.Classes.ModuleInterface;
using Xunit;

namespace PAT.Tests.BPEL
{
    [Collection("Constraint")]
    public class CompileTests
    {
        private class CompileOnly : Specification
        {
            public CompileOnly() : base("", "", "") { }
            protected override void ParseSpec(string bplText, string option, string filePath) { }
        }

        private static string Model(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BPEL", name);
        }

        private static void Options(bool data, Specification.SimulationType type)
        {
            BPELConstant.Option_IsDataAbstracted = !data;
            BPELConstant.Option_SimulationType = type;
        }

        private static Specification Parse(string bpel, bool data, Specification.SimulationType type)
        {
            Options(data, type);
            string path = Model(bpel);
            return new Specification("<Model><Files><File Path=\"" + SecurityElement.Escape(path) + "\">"
                + SecurityElement.Escape(File.ReadAllText(path)) + "</File></Files><Assertion></Assertion></Model>");
        }

        [Fact]
        public void ProcessWithWsdlCompilesToOProcess()
        {
            Options(true, Specification.SimulationType.Verification);
            Specification spec = new CompileOnly();
            string path = Model("Echo.bpel");
            XElement process = XElement.Parse(File.ReadAllText(path), LoadOptions.SetLineInfo);
            new BPELValidator(process).ValidateBPEL();
            OProcess oproc = new BPELCompilerDriver().Compile(process, new Uri(path), spec);

            Assert.Equal("Echo", oproc.processName);
            Assert.Equal(new[] { "client" }, oproc.allPartnerLinks.Select(p => p.name));
            Assert.Equal(new[] { "msg", "n" }, oproc.procesScope.variables.Keys.OrderBy(k => k));
            OSequence main = (OSequence)oproc.procesScope.activity;
            Assert.Equal(new[] { "start", "count", "answer" }, main.sequence.Select(a => a.name));

            // A sequence that is the source of a link writes its sources before its activities.
            XElement flow = XElement.Parse(File.ReadAllText(path).Replace("<sequence name=\"main\">", "<flow name=\"all\"><links><link name=\"done\"/></links><sequence name=\"main\"><sources><source linkName=\"done\"/></sources>")
                .Replace("</sequence>", "</sequence><empty name=\"after\"><targets><target linkName=\"done\"/></targets></empty></flow>"), LoadOptions.SetLineInfo);
            XElement written = new BPELCompilerDriver().Compile(flow, new Uri(path), spec).ToXML(new XMLFormatterInfo(true));
            Assert.Equal("sources", written.Descendants().First(e => e.Name.LocalName == "sequence").Elements().First().Name.LocalName);
            // The program's compile checks that the LTS form writes the same.
            new Specification("<Model><Files><File Path=\"" + SecurityElement.Escape(path) + "\">" + SecurityElement.Escape(flow.ToString()) + "</File></Files><Assertion></Assertion></Model>");
        }

        [Fact]
        public void SchemaViolationAndMissingImportNameTheFile()
        {
            Options(true, Specification.SimulationType.Verification);
            Specification spec = new CompileOnly();
            LTSFormatterInfo info;
            foreach (string file in new[] { "Bad.bpel", "NoImport.bpel" })
            {
                string path = Model(file);
                BPELParsingException e = Assert.Throws<BPELParsingException>(() => spec.Compile(path, File.ReadAllText(path), out info));
                Assert.Contains(file, e.Message);
            }
        }

        /// <summary>
        /// Shop (sequence, assign, if, while, receive/reply, invoke, pick, flow with a link) compiles,
        /// and Verify passes, with and without data. With data, the receive waits for a request after
        /// the variables' initialisation; the abstract LTS steps as the activities say.
        /// </summary>
        [Fact]
        public void ProcessCompilesBothWaysAndSteps()
        {
            Specification withData = Parse("Shop.bpel", true, Specification.SimulationType.Verification);
            ConfigurationBase d = withData.SimulationInitialization("'Shop'");
            ConfigurationBase[] init = d.MakeOneMove().ToArray();
            Assert.Equal(new[] { "τ" }, init.Select(n => n.Event));
            Assert.Empty(init[0].MakeOneMove());

            Specification spec = Parse("Shop.bpel", false, Specification.SimulationType.Verification);
            ConfigurationBase c = spec.SimulationInitialization("'Shop'");
            string[][] expected =
            {
                new[] { "receive_echo" }, new[] { "τ" }, new[] { "τ", "τ" }, new[] { "invoke_buy" }, new[] { "invoke_buy" },
                new[] { "onMessage_stop", "onMessage_more" }, new[] { "τ" }, new[] { "τ", "τ" }, new[] { "τ" },
                new[] { "reply_echo" }, new[] { "terminate" }, new string[0]
            };
            foreach (string[] events in expected)
            {
                ConfigurationBase[] next = c.MakeOneMove().ToArray();
                Assert.Equal(events, next.Select(n => n.Event));
                if (next.Length > 0) c = next[0];
            }
            Assert.IsType<GoodState>(((VerificationConfiguration)c).BpelProcess);
        }

        /// <summary>
        /// With data, the copies of an assign apply in turn (i = 0, then i = i + 1), and an if takes the
        /// first case whose condition holds and nothing beside it; its last case, taken unevaluated,
        /// keeps the skip beside it, as there is no else (the While example's loop made an if).
        /// </summary>
        [Theory]
        [InlineData("$i = 1", new[] { "[if:$i = 1]" })]
        [InlineData("$i = 5", new[] { "[if:$i = 2]", "[Else]" })]
        public void WithDataAnAssignAndAnIfTakeTheData(string condition, string[] expected)
        {
            Options(true, Specification.SimulationType.Verification);
            string model = Examples.While().Replace("<to variable=\"i\"/></copy>\n    </assign>", "<to variable=\"i\"/></copy><copy><from>$i + 1</from><to variable=\"i\"/></copy></assign>")
                .Replace("<while name=\"loop\" pat:maxNumOfLoop=\"3\">", "<if name=\"check\">")
                .Replace("$i &lt; 3", condition).Replace("</while>", "<elseif><condition>$i = 2</condition><empty/></elseif></if>");
            // The variables' initialisation, then the assign init, then the if.
            ConfigurationBase c = new Specification(model).SimulationInitialization("'Counter'").MakeOneMove().Single().MakeOneMove().Single();
            Assert.Equal(expected, c.MakeOneMove().Select(n => n.DisplayName));
        }

        /// <summary>
        /// With data, a copy from a selection of no node is skipped under ignoreMissingFromData, and is a
        /// selection failure without it.
        /// </summary>
        [Fact]
        public void WithDataACopyFromAnEmptySelectionIsSkippedOrFails()
        {
            Options(true, Specification.SimulationType.Verification);
            foreach (bool ignore in new[] { true, false })
            {
                string model = Examples.While().Replace("<to variable=\"i\"/></copy>\n    </assign>",
                    "<to variable=\"i\"/></copy><copy" + (ignore ? " ignoreMissingFromData=\"yes\"" : "") + "><from>/none</from><to variable=\"i\"/></copy></assign>");
                ConfigurationBase c = new Specification(model).SimulationInitialization("'Counter'").MakeOneMove().Single();
                if (ignore)
                {
                    Assert.Single(c.MakeOneMove());
                }
                else
                {
                    Assert.Throws<BPELSelectionException>(() => c.MakeOneMove().ToArray());
                }
            }
        }

        /// <summary>
        /// In synthesis the tagged receive is the initial step and is taken with the step after
        /// it; the reply of that tag is a good state.
        /// </summary>
        [Fact]
        public void SynthesisStepsToTheGoodStateAtTheReply()
        {
            Specification spec = Parse("Shop.bpel", false, Specification.SimulationType.Synthesis);
            Assert.Equal(new[] { "'Shop'.r" }, spec.GetProcessNames());
            ConfigurationBase c = spec.SimulationInitialization("'Shop'.r");
            string[][] expected =
            {
                new[] { "τ" }, new[] { "τ", "τ" }, new[] { "invoke_buy" }, new[] { "onMessage_stop", "onMessage_more" },
                new[] { "τ" }, new[] { "τ", "τ" }, new[] { "τ" }, new[] { "reply_echo" }, new string[0]
            };
            foreach (string[] events in expected)
            {
                ConfigurationBase[] next = c.MakeOneMove().ToArray();
                Assert.Equal(events, next.Select(n => n.Event));
                if (next.Length > 0) c = next[0];
            }
            Assert.IsType<GoodState>(((SynthesizeConfiguration)c).BpelProcess);
        }
    }
}
