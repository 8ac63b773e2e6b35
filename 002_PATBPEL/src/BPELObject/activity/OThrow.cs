/*
 * Converts a throw into the LTS Throw, built once and cached, and into a BPEL throw element. The
 * element carries faultName, faultVariable and the standard attributes, followed by the standard
 * elements. ToXML reads faultVariable.name directly, so a fault variable must be set before the
 * XML is written.
 */
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;

namespace PAT.BPEL.BPELObject.activity
{
    /// <summary>
    /// Throws the named fault, with an optional fault variable.
    /// </summary>
    public class OThrow : OActivity
    {
        public OScope.Variable faultVariable;
        public XName faultName;

        public OThrow(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
                LTSProcess = new PAT.BPEL.LTS.activity.Throw((PAT.BPEL.LTS.activity.Scope.Variable)info.ToLTSProcess(faultVariable, info),
                    faultName, new Activity(this, info));
            return LTSProcess;
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter formatter = new XMLFormatter("throw", info.processNamespace);
            // The fault name is shortened through info relative to this formatter.
            formatter.AddAttribute("faultName", info.getShortName(faultName, formatter));
            formatter.AddAttribute("faultVariable", faultVariable.name);
            formatter.AddAttribute(GetStandardAttribute(info));
            formatter.AddContent(GetStandardElements(info));
            return formatter.ToXML();
        }
    }
}
