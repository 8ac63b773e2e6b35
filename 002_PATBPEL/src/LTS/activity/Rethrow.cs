/*
 * Models the BPEL rethrow activity as a dead end. In verification it has no successor. In
 * synthesis it has one only when marked bad: a silent step to BadState with the current valuation,
 * constraint and delay. It ignores timers, and its ID is the RETHROW prefix followed by the ID the
 * base constructor gave.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS.activity
{
    /// <summary>
    /// Rethrows the fault being handled. Faults are not propagated in the LTS, so the branch
    /// stops here: no successor (a bad activity still steps to BadState in synthesis).
    /// </summary>
    public class Rethrow : Activity
    {
        public Rethrow(Activity act)
            : base(act)
        {
            StringBuilder sb = new StringBuilder(50);
            sb.Append(BPELConstant.RETHROW);
            sb.Append(ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(sb.ToString());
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
            // An empty list means the branch cannot go on from here.
            return new List<VerificationConfiguration>();
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> result = new List<SynthesizeConfiguration>();
            // Without the bad mark the result stays empty, as in verification.
            if (IsBadState)
            {
                result.Add(new SynthesizeConfiguration(new BadState(eStep), BPELConstant.TAU, BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true));
            }
            return result;
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("rethrow", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            xf.AddContent(GetStandardElements(info));
            return xf.ToXML();
        }
    }
}
