namespace PAT.BPEL.BPELParser.bom
{
    using System.Xml.Linq;
    using PAT.BPEL.BPELParser.@base;

    /// <summary>
    /// Wraps a propertyAlias element and reads its messageType, part and propertyName attributes,
    /// plus the query expression.
    /// </summary>
    public class PropertyAlias : BpelObject4WSDL
    {
        public PropertyAlias(XElement e1)
            : base(e1)
        {
        }

// "standard-attributes" 
// "name"? 
// "type"? 
// "element"? 
// "messageType"? 
// "propertyName"? 
// "part" 
// "standard-elements"

        public XName getMessageType()
        {
            return derefQName1(this.getAttribute("messageType"));
        }

        public string getPart()
        {
            return this.getAttribute("part");
        }

        public XName getPropertyName()
        {
            return derefQName1(this.getAttribute("propertyName"));
        }

        /// <summary>
        /// The query is the first Expression child element. If there are several, the later ones
        /// are not visible through this method.
        /// </summary>
        public Expression getQuery()
        {
            return this.getFirstChild<Expression>();
        }
    }
}
