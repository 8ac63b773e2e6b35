/*
 * Collects the WSDL definitions of a process, following their imports, and puts their inline XML
 * schemas into one compiled schema set. Lookups of port types, messages, partner link types,
 * per-operation parameters and schema types are answered from these. addDefinition feeds
 * addSchemas, and lookups see only what has been added so far. WSDLFactoryImpl reads each document
 * with the extension namespaces it was given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELParser.compiler;
using PAT.BPEL.BPELParser.utility;

namespace PAT.BPEL.BPELParser.wsdl
{
    /// <summary>
    /// The WSDL definitions of a process (with their WSDL imports) and the schemas they bring.
    /// </summary>
    public class WSDLRegistry
    {
        private const string XSD_NS = "http://www.w3.org/2001/XMLSchema";

        private readonly WSDLFactoryImpl _factory;
        private readonly List<Definition4BPEL> _definitions = new List<Definition4BPEL>();
        public XmlSchemaSet _myschema = new XmlSchemaSet();

        public WSDLRegistry(CompilerContext ctx, WSDLFactoryImpl factory)
        {
            _factory = factory;
            // With a handler attached, XmlSchemaSet passes schema errors from Compile to the
            // handler instead of throwing, and this handler ignores them.
            _myschema.ValidationEventHandler += delegate { };
        }

        /// <summary>
        /// Adds the definition, its inline schemas and, recursively, the WSDLs it imports (their
        /// locations relative to uri); a document already added is skipped.
        /// </summary>
        public void addDefinition(Definition4BPEL def, ResourceFinder rf, Uri uri)
        {
            // Definitions are identified by document base URI. Because a definition is added
            // before its imports are visited, import cycles end here when a document is revisited.
            if (_definitions.Any(d => d.getDocumentBaseURI() == def.getDocumentBaseURI()))
                return;
            _definitions.Add(def);
            addSchemas(def.Def.Types.Schemas);
            foreach (System.Web.Services.Description.Import imp in def.getImports())
            {
                // Each import location is resolved against the URI of the importing document; an
                // absolute location replaces that URI.
                Uri location = new Uri(uri, imp.Location);
                addDefinition(_factory.GetDefinition4BPEL(location.LocalPath), rf, location);
            }
        }

        public void addSchemas(ICollection schemas)
        {
            foreach (XmlSchema schema in schemas)
            {
                // A schema object already in the set is not added twice.
                if (!_myschema.Contains(schema))
                    _myschema.Add(schema);
            }
            // Compiling after each batch fills GlobalTypes, which the type lookups below read.
            _myschema.Compile();
        }

        public Definition4BPEL[] getDefinitions()
        {
            return _definitions.ToArray();
        }

        public XmlSchemaSet getSchemaSources()
        {
            return _myschema;
        }

        public bool isSimpleType(XName typeName)
        {
            if (typeName == null)
                return false;
            // Built-in XSD names are checked against the library's built-in simple types; any
            // other name must be a global simple type in the compiled set. For example, xsd:string
            // gives true and an unknown user type gives false.
            if (typeName.NamespaceName == XSD_NS)
                return XmlSchemaType.GetBuiltInSimpleType(new XmlQualifiedName(typeName.LocalName, XSD_NS)) != null;
            return _myschema.GlobalTypes[new XmlQualifiedName(typeName.LocalName, typeName.NamespaceName)] is XmlSchemaSimpleType;
        }

        public bool knowsSchemaType(XName typeName)
        {
            XmlQualifiedName qn = new XmlQualifiedName(typeName.LocalName, typeName.NamespaceName);
            if (typeName.NamespaceName == XSD_NS)
                return XmlSchemaType.GetBuiltInSimpleType(qn) != null || XmlSchemaType.GetBuiltInComplexType(qn) != null;
            return _myschema.GlobalTypes.Contains(qn);
        }

        public PortType getPortType(XName name)
        {
            // The first definition with the name's target namespace that declares the port type is
            // used; the result is null when none does.
            return _definitions.Where(d => d.getTargetNamespace() == name.NamespaceName)
                .Select(d => d.Def.PortTypes[name.LocalName]).FirstOrDefault(p => p != null);
        }

        public Message getMessage(XName name)
        {
            return _definitions.Where(d => d.getTargetNamespace() == name.NamespaceName)
                .Select(d => d.Def.Messages[name.LocalName]).FirstOrDefault(m => m != null);
        }

        public PartnerLinkType getPartnerLinkType(XName name)
        {
            // Each definition is asked in turn, and the first non-null answer is returned.
            return _definitions.Select(d => d.getPartnerLinkType(name)).FirstOrDefault(p => p != null);
        }

        public McParam getMcParam(XName portType, string operation)
        {
            return _definitions.Select(d => d.getMcParam(portType, operation)).FirstOrDefault(p => p != null);
        }
    }

    /// <summary>
    /// Reads WSDL documents with the extension namespaces of one BPEL version.
    /// </summary>
    public class WSDLFactoryImpl
    {
        private readonly string _bpwsNS, _plnkNS, _propNS, _mcParamNS;

        public WSDLFactoryImpl(string bpwsNS, string plnkNS, string propNS, string mcParamNS)
        {
            _bpwsNS = bpwsNS;
            _plnkNS = plnkNS;
            _propNS = propNS;
            _mcParamNS = mcParamNS;
        }

        public Definition4BPEL GetDefinition4BPEL(string path)
        {
            return new Definition4BPEL(path, _bpwsNS, _plnkNS, _propNS, _mcParamNS);
        }
    }
}
