/*
 * Loads a WSDL description with ServiceDescription.Read and exposes the BPEL-related extension
 * elements that sit at the top level of the same document. getExtensibilityElements parses the
 * file a second time as plain XML, keeps the root's children that lie outside the WSDL namespace,
 * and caches that list. getElementsForType filters the list by qualified name and builds a wrapper
 * for each match through reflection. The list getters then stamp each wrapper with the WSDL target
 * namespace. The lookup methods scan a freshly built list and return the first match, or null.
 */
namespace PAT.BPEL.BPELParser.wsdl
{
    using System.Collections.Generic;
    using PAT.BPEL.BPELParser.@base;
    using PAT.BPEL.BPELParser.bom;
    using System.Xml.Linq;
    using  System.Web.Services.Description;


    public class Definition4BPEL 
    {


        public ServiceDescription Def;

        private string _bpwsNS;
        private string _plnkNS;
        private string _propNS;
        private string _patNS;

        /// <summary>
        /// Null until the first call to getExtensibilityElements. After that call the file is not
        /// read again.
        /// </summary>
        private List<XElement> ExtensibilityElement;

        public Definition4BPEL(string url, string bpwsNS, string plnkNS, string propNS, string patNS)
        {
            this.Def = ServiceDescription.Read(url);
            // RetrievalUrl is set to the given url so that getExtensibilityElements can reload the
            // same file and getDocumentBaseURI can report it.
            Def.RetrievalUrl = url;
            this._bpwsNS = bpwsNS;
            this._plnkNS = plnkNS;
            this._propNS = propNS;
            this._patNS = patNS;
        }




        public List<PartnerLinkType> getPartnerLinkTypes()
        {
            // Each call builds new wrapper objects, so two calls return different instances for
            // the same XML elements.
            List<PartnerLinkType> partnerPinkTypes = this.getElementsForType<PartnerLinkType>(XName.Get("partnerLinkType", this._plnkNS));

            foreach (PartnerLinkType partnerLinkType in partnerPinkTypes)
            {
                // The target namespace must be set here because wrappers such as Property qualify
                // their names with it.
                partnerLinkType.setTargetNamespace(Def.TargetNamespace);
            }
            return partnerPinkTypes;
        }

        public List<Property> getProperties()
        {
            List<Property> properties = this.getElementsForType<Property>(XName.Get("property", this._propNS));

            foreach (Property property in properties)
            {
                property.setTargetNamespace(Def.TargetNamespace);
            }

            return properties;
        }

        public List<PropertyAlias> getPropertyAliases()
        {
            List<PropertyAlias> properties = this.getElementsForType<PropertyAlias>(XName.Get("propertyAlias", this._propNS));

            foreach (PropertyAlias propAlias in properties)
            {
                propAlias.setTargetNamespace(Def.TargetNamespace);
            }

            return properties;
        }

        public List<McParam> getMcParams()
        {
            List<McParam> mcParams = this.getElementsForType<McParam>(XName.Get("mcParam", this._patNS));

            foreach (McParam mcParam in mcParams)
            {
                mcParam.setTargetNamespace(Def.TargetNamespace);
            }

            return mcParams;
        }

        public Property getProperty(XName name)
        {
            foreach (Property p in this.getProperties())
            {
                // The == operator on XName matches both namespace and local name. Only the first
                // matching property is returned.
                if (p.getName() == name)
                {
                    return p;
                }
            }

            return null;
        }

        public PartnerLinkType getPartnerLinkType(XName name)
        {
            foreach (PartnerLinkType p in this.getPartnerLinkTypes())
            {
                if (p.getName() == name)
                {
                    return p;
                }
            }

            return null;
        }

        public McParam getMcParam(XName PortType, string Operation)
        {
            foreach (McParam p in this.getMcParams())
            {
                // Both the port type and the operation must match. Operation is compared as an
                // ordinal string.
                if (p.getPortType() == PortType && p.getOperation() == Operation)
                {
                    return p;
                }
            }

            return null;
        }

        public PropertyAlias getPropertyAlias(XName name, XName messageType)
        {
            foreach (PropertyAlias p in this.getPropertyAliases())
            {
                // An alias matches only when both getType and getMessageType equal the given
                // names. The result is null when no alias matches both.
                if (p.getType() == name && p.getMessageType() == messageType)
                {
                    return p;
                }
            }

            return null;
        }

        public string getDocumentBaseURI()
        {
            return this.Def.RetrievalUrl;
        }

        public string getTargetNamespace()
        {
            return this.Def.TargetNamespace;
        }

        public ImportCollection getImports()
        {
            return this.Def.Imports;
        }

        public List<XElement> getExtensibilityElements()
        {
            if (this.ExtensibilityElement == null)
            {
                List<XElement> extElements = new List<XElement>();

                // This is a separate XML parse of the same url, independent of the
                // ServiceDescription object.
                XElement root = XElement.Load(this.Def.RetrievalUrl);

                foreach (XElement child in root.Elements())
                {
                    // Only direct children of the root are examined, and elements in the WSDL 1.1
                    // namespace are skipped, so just extension elements stay in the list.
                    if(child.Name.NamespaceName != "http://schemas.xmlsoap.org/wsdl/")
                    {
                        extElements.Add(child);
                    }
                }
                this.ExtensibilityElement = extElements;
            }
            return this.ExtensibilityElement;
        }

        private List<T> getElementsForType<T>(XName type)
        {
            System.Type t = typeof(T);
            List<T> result = new List<T>();

            foreach (XElement ext in this.getExtensibilityElements())
            {
                if (ext.Name == type)
                {
                    // T must have a public constructor taking one XElement, as the wrapper classes
                    // here do. Otherwise Activator.CreateInstance throws.
                    T instance = (T)System.Activator.CreateInstance(t, ext);
                    result.Add(instance);
                }
            }

            return result;
        }

    }
}
