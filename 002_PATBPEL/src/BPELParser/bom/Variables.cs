/*
 * Wraps a variables container element with no behaviour beyond BpelObject.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class Variables : BpelObject
    {
        public Variables(XElement el)
            : base(el)
        {
        }
    }
}
