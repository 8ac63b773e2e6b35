/*
 * Represents the BPEL empty activity. ToXML writes an empty element carrying the standard
 * attributes and child elements, and ToLTSFormat wraps this activity in an LTS Empty process.
 */
using System.Xml.Linq;

using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELObject.scope;
using PAT.BPEL.BPELObject.@base;

namespace PAT.BPEL.BPELObject.activity
{
    public class OEmpty : OActivity
    {
        public OEmpty(OProcess owner, OActivity parent)
            : base(owner, parent)
        {

        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xmlFormatter = new XMLFormatter("empty", info.processNamespace);
            xmlFormatter.AddAttribute(this.GetStandardAttribute(info));
            xmlFormatter.AddContent(this.GetStandardElements(info));

            return xmlFormatter.ToXML();
        }

        public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(BPELParser.formatter.LTSFormatterInfo info)
        {
            // The LTS process is built once and cached in LTSProcess, so repeated conversions
            // return the same object.
            if (LTSProcess == null)
            {
                LTSProcess = new PAT.BPEL.LTS.activity.Empty(new PAT.BPEL.LTS.@base.Activity(this, info));
            }
            return LTSProcess;
        }
    }
}
