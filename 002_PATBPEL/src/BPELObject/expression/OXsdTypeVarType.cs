using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;

namespace PAT.BPEL.BPELObject.expression
{
    /// <summary>
    /// A type given by an XML Schema type name; simple tells whether it is a simple type.
    /// </summary>
    public class OXsdTypeVarType : OVarType
    {
        public XName xsdType;
        public bool simple;

        public OXsdTypeVarType(OProcess owner)
            : base(owner)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
                LTSProcess = new XsdTypeVarType(xsdType, simple);
            return LTSProcess;
        }
    }
}
