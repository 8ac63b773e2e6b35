/*
 * A terminal LTS process that Switch steps into when a state is flagged bad. MoveOneStep returns
 * an empty list, so exploration stops there, and SetTimer returns the same object. Both the text
 * and XML forms are a bare badstate element with no namespace.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Synthesis;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS
{
    public class BadState : BProcess
    {
        public BadState(SynthesizeConfiguration estep)
        {
            // Every instance gets the same fixed process ID, whatever configuration is passed in.
            ProcessID = "`53";
        }

        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            return this;
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            return new List<SynthesizeConfiguration>();
        }

        public override string ToString(XMLFormatterInfo info)
        {
           return  ToXML(info).ToString();
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter bad = new XMLFormatter("badstate", "");
            return bad.ToXML();
        }
    }
}
