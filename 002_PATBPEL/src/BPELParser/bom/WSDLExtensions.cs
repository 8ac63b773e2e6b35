using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.@base;

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// mcParam extension of a WSDL: the block rate of one operation of a port type.
    /// </summary>
    public class McParam : BpelObject4WSDL
    {
        public McParam(XElement el) : base(el) { }

        public XName getPortType() { return derefQName1(getAttribute("portType")); }
        public String getOperation() { return getAttribute("operation"); }
        public double getBlockRate() { return double.Parse(getAttribute("blockRate"), CultureInfo.InvariantCulture); }
    }

    public class PartnerLinkType : BpelObject4WSDL
    {
        public PartnerLinkType(XElement el) : base(el) { }

        public XName getName()
        {
            return XName.Get(getAttribute("name"), getTargetNamespace());
        }

        public Role getRole(String name)
        {
            XElement role = getElement().Elements(XName.Get("role", getType().NamespaceName))
                .FirstOrDefault(r => (String)r.Attribute("name") == name);
            return role == null ? null : new Role(role);
        }

        /// <summary>
        /// The port type is the role's portType attribute, or (in older drafts) the name of its
        /// portType child.
        /// </summary>
        public class Role : BpelObject
        {
            public Role(XElement el) : base(el) { }

            public String getName() { return getAttribute("name"); }

            public XName getPortType()
            {
                XElement pt = getElement().Element(XName.Get("portType", getType().NamespaceName));
                return derefQName1(pt != null ? (String)pt.Attribute("name") : getAttribute("portType"));
            }
        }
    }
}
