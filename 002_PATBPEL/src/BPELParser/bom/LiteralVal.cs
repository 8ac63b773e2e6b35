/*
 * Wraps a BPEL literal XML element; getLiteral hands back the wrapped element unchanged.
 */
using System.Xml.Linq;
using System.Xml.Schema;

namespace PAT.BPEL.BPELParser.bom
{
    public class LiteralVal : BpelObject
    {
        public LiteralVal(XElement e1)
            : base(e1)
        {
        }
        public XElement getLiteral()
        {
            return getElement();

        }
    }
}
