/*
 * Wraps a WSDL property element and exposes its qualified name and its type.
 */
namespace PAT.BPEL.BPELParser.bom
{
    using System.Xml.Linq;
    using PAT.BPEL.BPELParser.@base;

    public class Property : BpelObject4WSDL
    {
        public Property(XElement e1): base(e1) 
        {
        }

        // attribute name="property-name" ?
        public XName getName() 
        {
            // The name is qualified with the target namespace set on this object, which
            // Definition4BPEL.getProperties sets before getProperty compares names.
            return XName.Get(this.getAttribute("name"), this.getTargetNamespace());
        }

        // OPTIONAL attribute name="type-name"
        public XName getPropertyType() 
        {
            return derefQName1(this.getAttribute("type"));
        }


    }
}
