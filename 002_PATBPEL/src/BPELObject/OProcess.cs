/*
 * Holds a compiled BPEL process: its names, namespace, imports, top-level scope and process-wide
 * declarations of properties, partner links, variable types and expression languages. ToXML copies
 * the process-level details into the shared formatter info and then hands the writing to the
 * scope. ToLTSFormat converts each declaration collection and the scope through info.ToLTSProcess,
 * builds one BPELProcess from the results and caches it in LTSProcess. The nested property and
 * alias classes convert lazily in the same cached way.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELParser.wsdl;
using PAT.BPEL.LTS;
using PAT.BPEL.LTS.@base;
using Import = PAT.BPEL.BPELParser.bom.Import;

namespace PAT.BPEL.BPELObject
{
    /// <summary>
    /// Root of the compiled process: it numbers every node of the document and holds the
    /// process-wide declarations next to the process scope.
    /// </summary>
    public class OProcess : OBase
    {
        public int _childIdCounter = 0;
        public List<OBase> _children = new List<OBase>();

        /// <summary>
        /// version holds the BPEL namespace given to the constructor and is written out as the
        /// process namespace.
        /// </summary>
        public string version;
        public string processName;
        public string targetNamespace;
        public XElement processElement;
        public List<Import> imports;
        /// <summary>
        /// The top-level scope that both ToXML and ToLTSFormat pass their work on to, so it has to
        /// be set before either is called.
        /// </summary>
        public OScope procesScope;
        public WSDLRegistry wsdlRegistry;

        public List<OProperty> properties = new List<OProperty>();
        public HashSet<OPartnerLink> allPartnerLinks = new HashSet<OPartnerLink>();
        public Dictionary<XName, OMessageVarType> messageTypes = new Dictionary<XName, OMessageVarType>();
        public Dictionary<XName, OElementVarType> elementTypes = new Dictionary<XName, OElementVarType>();
        public Dictionary<XName, OXsdTypeVarType> xsdTypes = new Dictionary<XName, OXsdTypeVarType>();
        public HashSet<OExpressionLanguage> expressionLanguages = new HashSet<OExpressionLanguage>();

        public OProcess(string bpelNs)
            : base(null)
        {
            version = bpelNs;
        }

        /// <summary>
        /// Sets the process-level details on the info before the scope is written, as
        /// BPELProcess.ToXML does, so both printouts agree.
        /// </summary>
        public override XElement ToXML(XMLFormatterInfo info)
        {
            // These values have to be on info before procesScope.ToXML runs, because the writers
            // below it read info.processNamespace to name their elements.
            info.targetNamespace = targetNamespace;
            info.processName = processName;
            info.processNamespace = version;
            info.processElement = processElement;
            info.imports = imports;
            return procesScope.ToXML(info);
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            // The conversion runs only once; later calls return the cached process even if fields
            // have changed since.
            if (LTSProcess == null)
            {
                // Every declaration goes through info.ToLTSProcess and is cast to its LTS type, so
                // each conversion has to return that type.
                HashSet<PAT.BPEL.LTS.other.PartnerLink> plinks = new HashSet<PAT.BPEL.LTS.other.PartnerLink>();
                foreach (OPartnerLink p in allPartnerLinks)
                    plinks.Add((PAT.BPEL.LTS.other.PartnerLink)info.ToLTSProcess(p, info));
                List<BPELProcess.BProperty> props = new List<BPELProcess.BProperty>();
                foreach (OProperty p in properties)
                    props.Add((BPELProcess.BProperty)info.ToLTSProcess(p, info));
                HashSet<PAT.BPEL.LTS.expression.ExpressionLanguage> langs = new HashSet<PAT.BPEL.LTS.expression.ExpressionLanguage>();
                foreach (OExpressionLanguage l in expressionLanguages)
                    langs.Add((PAT.BPEL.LTS.expression.ExpressionLanguage)info.ToLTSProcess(l, info));
                // The three type maps are rebuilt key for key as MyDictionary instances with the
                // same XName keys.
                MyDictionary<XName, PAT.BPEL.LTS.expression.MessageVarType> mts = new MyDictionary<XName, PAT.BPEL.LTS.expression.MessageVarType>();
                foreach (KeyValuePair<XName, OMessageVarType> kv in messageTypes)
                    mts.Add(kv.Key, (PAT.BPEL.LTS.expression.MessageVarType)info.ToLTSProcess(kv.Value, info));
                MyDictionary<XName, PAT.BPEL.LTS.expression.ElementVarType> ets = new MyDictionary<XName, PAT.BPEL.LTS.expression.ElementVarType>();
                foreach (KeyValuePair<XName, OElementVarType> kv in elementTypes)
                    ets.Add(kv.Key, (PAT.BPEL.LTS.expression.ElementVarType)info.ToLTSProcess(kv.Value, info));
                MyDictionary<XName, PAT.BPEL.LTS.expression.XsdTypeVarType> xts = new MyDictionary<XName, PAT.BPEL.LTS.expression.XsdTypeVarType>();
                foreach (KeyValuePair<XName, OXsdTypeVarType> kv in xsdTypes)
                    xts.Add(kv.Key, (PAT.BPEL.LTS.expression.XsdTypeVarType)info.ToLTSProcess(kv.Value, info));

                // The scope is converted last and then passed with all declarations to
                // setBPELProcess.
                PAT.BPEL.LTS.activity.Scope scope = (PAT.BPEL.LTS.activity.Scope)info.ToLTSProcess(procesScope, info);
                BPELProcess process = new BPELProcess();
                process.setBPELProcess(version, targetNamespace, processName, scope, plinks, props, langs, mts, ets, xts, processElement, imports);
                LTSProcess = process;
            }
            return LTSProcess;
        }

        /// <summary>
        /// A WSDL property with the aliases that locate it in message types.
        /// </summary>
        public class OProperty : OBase
        {
            public XName name;
            public List<OPropertyAlias> aliases = new List<OPropertyAlias>();

            public OProperty(OProcess owner)
                : base(owner)
            {
            }

            /// <summary>
            /// The alias declared for the given variable type (matched by instance), or null.
            /// </summary>
            public OPropertyAlias getAlias(OVarType messageType)
            {
                // Aliases are compared with == on the variable type and the first match wins, so a
                // later alias for the same type is never returned.
                foreach (OPropertyAlias alias in aliases)
                    if (alias.varType == messageType) return alias;
                return null;
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                {
                    // Aliases are converted in list order, and the property keeps its XName.
                    List<BPELProcess.BPropertyAlias> ltsAliases = new List<BPELProcess.BPropertyAlias>();
                    foreach (OPropertyAlias alias in aliases)
                        ltsAliases.Add((BPELProcess.BPropertyAlias)info.ToLTSProcess(alias, info));
                    LTSProcess = new BPELProcess.BProperty(ltsAliases, name);
                }
                return LTSProcess;
            }
        }

        public class OPropertyAlias : OBase
        {
            public XName propertyName;
            public OVarType varType;
            public MyDictionary<string, string> nsMapping;
            public OMessageVarType.Part part;
            public OExpression location;

            public OPropertyAlias(OProcess owner)
                : base(owner)
            {
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                {
                    // Each reference is converted through info and cast to the matching LTS type;
                    // the namespace mapping is passed on as it is.
                    LTSProcess = new BPELProcess.BPropertyAlias(propertyName,
                        (PAT.BPEL.LTS.expression.VarType)info.ToLTSProcess(varType, info),
                        (PAT.BPEL.LTS.expression.MessageVarType.Part)info.ToLTSProcess(part, info),
                        (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(location, info), nsMapping);
                }
                return LTSProcess;
            }
        }
    }
}
