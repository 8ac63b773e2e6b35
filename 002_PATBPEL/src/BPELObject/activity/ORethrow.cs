/*
 * Represents a BPEL rethrow activity, which has no children. It converts itself either into a
 * cached Rethrow LTS process or into a rethrow XML element that carries only the standard
 * attributes and elements.
 */
using System.Diagnostics;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.activity;

namespace PAT.BPEL.BPELObject.activity
{
    public class ORethrow : OActivity
    {
        public ORethrow(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            // The LTS process is built once and cached, so later calls return the same object
            // whatever info they pass.
            if (LTSProcess == null)
            {
                Rethrow _rethrow = new Rethrow(new Activity(this, info));
                LTSProcess = _rethrow;
            }
            return LTSProcess;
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
