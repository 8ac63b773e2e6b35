/*
 * Holds the ordered child activities of a BPEL sequence and turns them into one LTS sequence
 * process or into a sequence XML element. Both conversions walk the children in list order, so the
 * order of sequence is both the execution order and the document order.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.Utility;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.activity;

namespace PAT.BPEL.BPELObject.activity
{
    public class OSequence : OActivity
    {
        public List<OActivity> sequence = new List<OActivity>();
        
        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                List<Activity> activities = new List<Activity>();
                foreach (OActivity _act in sequence)
                {
                    // Each child's LTS form is cast to Activity, so a child whose conversion
                    // yields another BProcess type throws InvalidCastException.
                    activities.Add((Activity)_act.ToLTSFormat(info));
                }

                LTSProcess = Sequence.GetSequenceProcess(activities, new Activity(this, info));
            }
            return LTSProcess;
        }

        public OSequence(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("sequence", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            // The standard elements come before the child activities, as BPEL requires.
            xf.AddContent(GetStandardElements(info));
            foreach (OActivity act in sequence)
            {
                xf.AddContent(act.ToXML(info));
            }

            return xf.ToXML();
        }

    }
}
