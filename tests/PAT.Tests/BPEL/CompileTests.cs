using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PAT.BPEL;
using PAT.BPEL.BPELObject;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELParser.compiler;
using PAT.BPEL.BPELParser.formatter;
using Xunit;

namespace PAT.Tests.BPEL
{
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

        [Fact]
        public void ProcessWithWsdlCompilesToOProcess()
        {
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
        }

        [Fact]
        public void SchemaViolationAndMissingImportNameTheFile()
        {
            Specification spec = new CompileOnly();
            LTSFormatterInfo info;
            foreach (string file in new[] { "Bad.bpel", "NoImport.bpel" })
            {
                string path = Model(file);
                BPELParsingException e = Assert.Throws<BPELParsingException>(() => spec.Compile(path, File.ReadAllText(path), out info));
                Assert.Contains(file, e.Message);
            }
        }
    }
}
