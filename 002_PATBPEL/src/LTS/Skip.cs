using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS
{
    /// <summary>
    /// A finished activity: it ignores timers and has a fixed process ID. In verification it takes
    /// the one step "terminate" to a GoodState; in synthesis it takes none.
    /// It is an Activity so that it can stand in a branch of a Flow or a Scope.
    /// </summary>
    public class Skip : Activity
    {
        public Skip() : base((Activity)null)
        {
            ProcessID = "`55";
        }

        public override void Execute()
        {
        }

        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            return this;
        }

        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            return new List<VerificationConfiguration>(1) { new VerificationConfiguration(new GoodState(), BPELConstant.EVENT_TERMINATION, null, eStep.BPELGlobalEnv) };
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            return new List<SynthesizeConfiguration>();
        }

        public override bool IsSkipProcess()
        {
            return true;
        }

        public override string ToString(XMLFormatterInfo info)
        {
            return ToXML(info).ToString();
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            return new XMLFormatter("skip", "").ToXML();
        }
    }
}
