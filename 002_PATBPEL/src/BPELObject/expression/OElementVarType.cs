using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;

namespace PAT.BPEL.BPELObject.expression
{
    /// <summary>
    /// A type given by a schema element name.
    /// </summary>
    public class OElementVarType : OVarType
    {
        public XName elementType;

        public OElementVarType(OProcess owner, XName elementType)
            : base(owner)
        {
            this.elementType = elementType;
        }

        /// <summary>
        /// The LTS type checks values against the schemas of the info's WSDL registry.
        /// </summary>
        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
                LTSProcess = new ElementVarType(elementType, info.wsdlRegistry);
            return LTSProcess;
        }
    }
}
