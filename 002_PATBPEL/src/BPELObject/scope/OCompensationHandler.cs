/*
 * Converts a compensation handler of the process object model into its LTS counterpart and back
 * into BPEL XML, both built from the wrapped child activity.
 */
using System.Xml.Linq;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.scope;

namespace PAT.BPEL.BPELObject.scope
{
    /// <summary>
    /// Object-model compensation handler; isDefault marks the one the compiler adds itself.
    /// </summary>
    public class OCompensationHandler : OScope
    {
        public bool isDefault = false;

        public OCompensationHandler(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            // The LTS form is built once and cached, so later calls return the same object even
            // when given a different info.
            if (LTSProcess == null)
                LTSProcess = new CompensationHandler(isDefault, (Activity)info.ToLTSProcess(activity, info), new Activity(this, info));
            return LTSProcess;
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("compensationHandler", info.processNamespace);
            // Only the child activity is written out; isDefault leaves no trace in the XML.
            xf.AddContent(activity.ToXML(info));
            return xf.ToXML();
        }
    }
}
