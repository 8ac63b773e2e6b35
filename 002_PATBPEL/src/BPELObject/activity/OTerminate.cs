using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.activity;

namespace PAT.BPEL.BPELObject.activity
{
    public class OTerminate : OActivity
    {
        public OTerminate(OProcess owner, OActivity parent) : base(owner, parent) { }

        /// <summary>
        /// Translate the BPELObject to the correct LTSFormat.
        /// </summary>
        /// <returns></returns>
        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            // Built once and cached, so repeated translation shares one Terminate instance.
            if (LTSProcess == null)
            {
                LTSProcess = new Terminate(new Activity(this, info));
            }
            return LTSProcess;
        }
        /// <summary>
        /// Translate the BPELObject back to the correct XML syntax.
        /// </summary>
        /// <returns></returns>
        public override XElement ToXML(XMLFormatterInfo info)
        {
            // Terminate is written as the BPEL "exit" element.
            XMLFormatter xf = new XMLFormatter("exit", info.processNamespace);
            xf.AddAttribute(this.GetStandardAttribute(info));
            xf.AddContent(this.GetStandardElements(info));
            return xf.ToXML();
        }
    }
}
