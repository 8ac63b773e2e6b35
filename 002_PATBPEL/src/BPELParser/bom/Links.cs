/*
 * Wraps a links element with no behaviour beyond BpelObject.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class Links : BpelObject
    {
        public Links(XElement e1) : base(e1) { }
    }
}
