/*
 * Models the BPEL empty activity: it ignores timers and moves in one silent step to Skip with the
 * valuation unchanged. In synthesis a bad-marked instance steps to BadState instead; otherwise the
 * successor's bad flag comes from BPELUtility.IsBadState, and the constraint and delay are passed
 * on as they are.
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
    /// The empty activity: one silent step to Skip, no timer.
    /// </summary>
    public class Empty : Activity
    {
        public Empty(Activity act)
            : base(act)
        {
            StringBuilder sb = new StringBuilder(50);
            sb.Append(BPELConstant.EMPTY);
            // ProcessID here is the value the base constructor set from act, so the new ID text is
            // the EMPTY prefix followed by that inherited ID, which is then passed to
            // DataManager.InitializeProcessID.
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
            // The current valuation is passed on without GetBPELClone, since the step changes
            // nothing in it.
            return new List<VerificationConfiguration>(1) { new VerificationConfiguration(new Skip(), BPELConstant.TAU, "[empty]", eStep.BPELGlobalEnv) };
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            // Checked first, so a bad-marked empty never reaches Skip; its successor is marked bad
            // without any further test.
            if (IsBadState)
            {
                return new List<SynthesizeConfiguration>(1) { new SynthesizeConfiguration(new BadState(eStep), BPELConstant.TAU, BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true) };
            }
            return new List<SynthesizeConfiguration>(1) { new SynthesizeConfiguration(new Skip(), BPELConstant.TAU, "[empty]",
                eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, BPELUtility.IsBadState(eStep, this)) };
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("empty", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            xf.AddContent(GetStandardElements(info));
            return xf.ToXML();
        }
    }
}
