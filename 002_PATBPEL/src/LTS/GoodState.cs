/*
 * A terminal LTS process. Both MoveOneStep overloads return empty lists, so no configuration
 * follows it. SetTimer returns the same object unchanged, and the XML form is an empty goodstate
 * element with an empty namespace.
 */
namespace PAT.BPEL.LTS
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using PAT.BPEL.Environment;
    using PAT.BPEL.Exp;
    using PAT.BPEL.LTS.expression;
    using PAT.BPEL.BPELParser.formatter;
    using PAT.BPEL.Environment.@base;
    using PAT.BPEL.Synthesis;

    public class GoodState: PAT.BPEL.LTS.@base.BProcess
    {
        public GoodState()
	    {
            // Every GoodState sets the same fixed ProcessID string.
            this.ProcessID = "`54";
	    }

        #region Useless implemenation

        
        public override PAT.BPEL.LTS.@base.BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            return this;
        }

        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            return new List<VerificationConfiguration>();
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            return new List<SynthesizeConfiguration>();
        }

        #endregion

        /// <summary>
        /// Renders the same empty goodstate element as ToXML, as text.
        /// </summary>
        public override string ToString(PAT.BPEL.BPELParser.formatter.XMLFormatterInfo info)
        {
            return ToXML(info).ToString();
        }

        public override XElement ToXML(BPELParser.formatter.XMLFormatterInfo info)
        {
            XMLFormatter formatter = new XMLFormatter("goodstate", "");
            return formatter.ToXML();
        }
    }
}
