/*
 * Wraps a label element; getText returns the wrapped element cast to string.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class RdfLabel : BpelObject
    {
        public RdfLabel(XElement e1) : base(e1) { }

        public string getText()
        {
            return (string)getElement();
        }
    }
}
