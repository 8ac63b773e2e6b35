/*
 * Wraps a correlationSets element with no behaviour beyond BpelObject.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class CorrelationSets : BpelObject
    {
        public CorrelationSets(XElement el)
            :base(el)
        {
        }
    }
}
