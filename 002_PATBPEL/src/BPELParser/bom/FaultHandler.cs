/*
 * Wraps a fault handler element and returns its Catch children, in document order, through the
 * typed child lookup.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class FaultHandler : BpelObject
    {
        public FaultHandler(System.Xml.Linq.XElement e1)
            : base(e1)
        {
        }

        public List<Catch> getCatches()
        {
            return this.getChildren<Catch>();
        }
    }
}
