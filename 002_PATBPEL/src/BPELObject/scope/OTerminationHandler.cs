/*
 * Represents a BPEL termination handler in the object model and converts it into an LTS
 * TerminationHandler and back into a terminationHandler XML element. The LTS form is built once
 * and cached in LTSProcess. It wraps the isDefault flag, the translated inner activity and an
 * Activity built from this object.
 */
using System.Xml.Linq;
using PAT.Common.Classes.ModuleInterface;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.scope;

namespace PAT.BPEL.BPELObject.scope
{
    public class OTerminationHandler : OScope
    {
        public OTerminationHandler(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public bool isDefault = false;

        /// <summary>
        /// Translate the BPELObject to the correct LTSFormat.
        /// </summary>
        /// <returns></returns>
        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (this.LTSProcess == null)
            {
                // The inner activity is translated through info.ToLTSProcess and cast to Activity,
                // so its LTS form must be an Activity or the cast throws InvalidCastException.
                this.LTSProcess = new TerminationHandler(this.isDefault, (Activity)info.ToLTSProcess(this.activity, info), new Activity(this, info));
            }
            return this.LTSProcess;
        }

        /// <summary>
        /// Translate the BPELObject back to the correct XML syntax.
        /// </summary>
        /// <returns></returns>
        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("terminationHandler", info.processNamespace);
            xf.AddContent(activity.ToXML(info));
            return xf.ToXML();
        }
    }
}
