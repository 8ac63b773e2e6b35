/*
 * Wraps a partnerLinks XML element as a BPEL object, adding nothing to the base wrapper.
 */
using System.Xml.Linq;
using System.Xml.Schema;

using PAT.BPEL.BPELParser.api;

namespace PAT.BPEL.BPELParser.bom
{
    public class PartnerLinks : BpelObject
    {
        public PartnerLinks(XElement el)
            : base(el)
        {
        }
    }
}
