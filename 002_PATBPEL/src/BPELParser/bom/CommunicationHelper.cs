/*
 * Reads the operation, partnerLink, portType and correlations of a BPEL messaging element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public sealed class CommunicationHelper : BpelObject, Communication
    {
        public CommunicationHelper(XElement e1) : base(e1) { }
        public string getOperation()
        {
            // Null is passed as the default for a missing attribute.
            return getAttribute("operation", null);
        }
        public string getPartnerLink()
        {
            return getAttribute("partnerLink", null);
        }
        public XName getPortType()
        {
            // The portType value is a prefixed name, turned into an XName by derefQName1.
            return derefQName1(getAttribute("portType", null));
        }
        public List<Correlation> getCorrelations()
        {
            Correlations corrs = getFirstChild<Correlations>();
            // An empty list is returned when there is no correlations child, so callers can
            // iterate without a null check.
            return corrs != null ? corrs.getChildren<Correlation>() : new List<Correlation>();
        }
    }
}
