/*
 * Models a BPEL scope, or the process itself when implicitScope is false, with its variables,
 * correlation sets and partner links held in name-keyed dictionaries. Name lookups walk outward
 * through getParent from this scope, so an inner declaration hides an outer one with the same
 * name. ToXML renders either a scope element or a process element, each with its declarations,
 * handlers and child activity. ToLTSFormat here and in the nested CorrelationSet and Variable
 * types builds the LTS counterpart once and caches it in LTSProcess.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELObject.scope;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject;

namespace PAT.BPEL.BPELObject.activity
{
    public class OScope : OActivity
    {
        /// <summary>
        /// Written as the scope element's name attribute and used as the prefix in
        /// Variable.getDescription.
        /// </summary>
        public String name;
        public OFaultHandler faultHandler;
        /// <summary>
        /// The single child activity. ToXML calls its ToXML in both branches, so it must be set
        /// before rendering.
        /// </summary>
        public OActivity activity;

        public OCompensationHandler compensationHandler;
        public OTerminationHandler terminationHandler;
        public OEventHandler eventHandler;

        /// <summary>
        /// Chooses the XML rendering: true writes a nested scope element, and false writes the root
        /// process element with imports and copied root attributes.
        /// </summary>
        public bool implicitScope;
        /// <summary>
        /// When this is set on this scope or any enclosing scope, isInAtomicScope returns true and
        /// the scope element gets an isolated attribute.
        /// </summary>
        public bool atomicScope;

        /// <summary>
        /// Declarations are keyed by name. The lookup methods below read these dictionaries, and
        /// ToXML writes them only when info.withWSDL is set.
        /// </summary>
        public MyDictionary<String, OScope.Variable> variables = new MyDictionary<string, OScope.Variable>();
        public MyDictionary<String, OScope.CorrelationSet> correlationSets = new MyDictionary<string, OScope.CorrelationSet>();
        public MyDictionary<String, OPartnerLink> partnerLinks = new MyDictionary<string, OPartnerLink>();

		public System.Collections.Generic.HashSet<OScope> compensatable = new System.Collections.Generic.HashSet<OScope>();


        public OScope(OProcess owner, OActivity parent)
            : base(owner, parent)
        {

        }

        /// <summary>
        /// A named correlation set with its properties, rendered as a correlationSet element with a
        /// space-separated property list.
        /// </summary>
        public class CorrelationSet : OBase
        {
            public String name;
            public OScope declaringScope;
            public List<OProcess.OProperty> properties = new List<OProcess.OProperty>();

            //this field records whether this correation set is used by join failure handling
            public bool hasJoinUseCases = false;

            public CorrelationSet(OProcess owner)
                : base(owner)
            {

            }

            public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(BPELParser.formatter.LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                {
                    PAT.BPEL.LTS.activity.Scope declScope = null;
                    List<PAT.BPEL.LTS.BPELProcess.BProperty> bpros = new List<PAT.BPEL.LTS.BPELProcess.BProperty>();
                    // Each property is converted through info.ToLTSProcess in list order. The
                    // result is passed with the name and join flag, and the declaring scope is
                    // passed as null.
                    foreach (OProcess.OProperty op in properties)
                    {
                        bpros.Add((PAT.BPEL.LTS.BPELProcess.BProperty)info.ToLTSProcess(op, info));
                    }

                    LTSProcess = new PAT.BPEL.LTS.activity.Scope.CorrelationSet(name, declScope, bpros, hasJoinUseCases);

                }
                return LTSProcess;
            }

            public String toString()
            {
                return string.Concat(new Object[]{
											"{CSet ", 
											name, 
											" ", 
											properties, 
											"}"
										});
            }

            public override System.Xml.Linq.XElement ToXML(BPELParser.formatter.XMLFormatterInfo info)
            {
                String props = "";
                XMLFormatter xmlFormatter = new XMLFormatter("correlationSet", info.processNamespace);
                xmlFormatter.AddAttribute("name", name);
                // Builds the properties attribute from short names. For example, properties with
                // short names p1 and p2 give "p1 p2 ", which Trim turns into "p1 p2". An empty
                // list yields an empty attribute value.
                foreach (OProcess.OProperty prop in properties)
                {
                    props += info.getShortName(prop.name, xmlFormatter) + " ";
                }
                props = props.Trim();
                xmlFormatter.AddAttribute("properties", props);

                return xmlFormatter.ToXML();
            }
        }

        /// <summary>
        /// A declared variable. Its type decides which typing attribute ToXML writes, and an
        /// initialFrom value becomes child content.
        /// </summary>
        public class Variable : OBase
        {
            public String name;
            public OScope declaringScope;
            public OVarType type;
            public OAssign.RValue initialFrom;

            public Variable(OProcess owner, OVarType type)
                : base(owner)
            {
                this.type = type;
            }

            public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(BPELParser.formatter.LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                {
                    PAT.BPEL.LTS.activity.Scope declScope = null;
                    PAT.BPEL.LTS.expression.VarType incType = (PAT.BPEL.LTS.expression.VarType)info.ToLTSProcess(type, info);
                    PAT.BPEL.LTS.activity.Assign.RValue from = (PAT.BPEL.LTS.activity.Assign.RValue)info.ToLTSProcess(initialFrom, info);

                    LTSProcess = new PAT.BPEL.LTS.activity.Scope.Variable(name, declScope, incType, from);

                }

                return LTSProcess;
            }

            public String toString()
            {
                return string.Concat(new Object[]{
											"{Variable ", 
											getDescription(), 
											":", 
											this.type, 
											"}"
										});
            }

            public override System.Xml.Linq.XElement ToXML(BPELParser.formatter.XMLFormatterInfo info)
            {
                XMLFormatter xmlFormatter = null;
                xmlFormatter = new XMLFormatter("variable", info.processNamespace);
                xmlFormatter.AddAttribute("name", this.name);
                // One of element, messageType or type is written, depending on the runtime class
                // of type. Any other class gets no typing attribute.
                if (this.type is OElementVarType)
                {
                    OElementVarType eltype = (OElementVarType)this.type;
                    xmlFormatter.AddAttribute("element", info.getShortName(eltype.elementType, xmlFormatter));

                }
                else if (this.type is OMessageVarType)
                {
                    OMessageVarType mtype = (OMessageVarType)this.type;
                    xmlFormatter.AddAttribute("messageType", info.getShortName(mtype.messageType, xmlFormatter));
                }
                else if (this.type is OXsdTypeVarType)
                {
                    OXsdTypeVarType mtype = (OXsdTypeVarType)this.type;
                    xmlFormatter.AddAttribute("type", info.getShortName(mtype.xsdType, xmlFormatter));
                }

                // The optional initializer is added as content rendered by OAssign.handleFrom.
                if (initialFrom != null) xmlFormatter.AddContent(OAssign.handleFrom(initialFrom, info));

                return xmlFormatter.ToXML();
            }

            /// <summary>
            /// Qualifies the name with its declaring scope. For example, scope "main" and variable
            /// "x" give "main.x". declaringScope must be set, because its name seeds the builder.
            /// </summary>
            public String getDescription()
            {
                StringBuilder sb = new StringBuilder(declaringScope.name);
                sb.Append('.');
                sb.Append(this.name);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds the LTS Scope from this object on the first call; later calls return the same
        /// cached instance.
        /// </summary>
        public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(BPELParser.formatter.LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                LTSProcess = new PAT.BPEL.LTS.activity.Scope(this, info);
            }

            return LTSProcess;
        }

        public CorrelationSet getCorrelationSet(String corrName)
        {
            return correlationSets[corrName];
        }

        public Variable getLocalVariable(String varName)
        {
            return variables[varName];
        }

        /// <summary>
        /// The variable is keyed by its name, so name has to be assigned before adding.
        /// </summary>
        public void addLocalVariable(Variable variable)
        {
            this.variables.Add(variable.name, variable);
        }

        /// <summary>
        /// Searches this scope first, then each enclosing OScope reached through getParent,
        /// skipping activities that are not scopes. The first non-null hit wins, so inner
        /// declarations shadow outer ones. Null is returned once the parent chain ends.
        /// </summary>
        public Variable getVisibleVariable(String varName)
        {
            for (OActivity a = this; a != null; a = a.getParent())
            {
                if (a is OScope)
                {
                    OScope oscope = (OScope)a;
                    Variable variable = oscope.getLocalVariable(varName);
                    if (variable != null)
                        return variable;
                }

            }

            return null;
        }

        public OPartnerLink getLocalPartnerLink(String name)
        {
            return partnerLinks[name];
        }

        /// <summary>
        /// Performs the same outward search as getVisibleVariable, applied to partner links.
        /// </summary>
        public OPartnerLink getVisiblePartnerLink(String name)
        {
            for (OActivity a = this; a != null; a = a.getParent())
            {
                if (a is OScope)
                {
                    OScope oscope = (OScope)a;
                    OPartnerLink partnerLink = oscope.getLocalPartnerLink(name);
                    if (partnerLink != null)
                        return partnerLink;
                }
            }

            return null;
        }

        public void addCorrelationSet(CorrelationSet ocset)
        {
            correlationSets.Add(ocset.name, ocset);
        }

        /// <summary>
        /// True if this scope or any ancestor scope is marked atomic. For example, a plain scope
        /// nested inside an atomic one reports true.
        /// </summary>
        public bool isInAtomicScope()
        {
            for (OActivity a = this; a != null; a = a.getParent())
            {
                if (a is OScope && ((OScope)a).atomicScope)
                    return true;
            }

            return false;
        }


        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xmlFormatter = null;
            // Scope branch: writes a nested scope element with its name and optional flags, then
            // declarations, handlers and standard elements, and finally the child activity.
            if (implicitScope)
            {
                xmlFormatter = new XMLFormatter("scope", info.processNamespace);
                xmlFormatter.AddAttribute("name", name);
                // suppressJoinFailure is written only when true, so a false value produces no
                // attribute.
                if (suppressJoinFailure) xmlFormatter.AddAttribute("suppressJoinFailure", info.convertYesNo(suppressJoinFailure));

                // The attribute is added only when isInAtomicScope is true, so its value is always
                // the converted form of true.
                if (isInAtomicScope()) xmlFormatter.AddAttribute("isolated", info.convertYesNo(isInAtomicScope()));

                // Declarations are written only in WSDL mode, and each wrapper element is emitted
                // only when its dictionary is non-empty.
                if (info.withWSDL)
                {
                    if (partnerLinks.Values.Count > 0)
                    {
                        XElement e = new XElement(XName.Get("partnerLinks", info.processNamespace));
                        foreach (OPartnerLink opl in partnerLinks.Values)
                        {
                            OPartnerLink oPartnerLink = opl;
                            e.Add(oPartnerLink.ToXML(info));
                        }
                        xmlFormatter.AddContent(e);
                    }

                    if (variables.Values.Count > 0)
                    {
                        XElement e = new XElement(XName.Get("variables", info.processNamespace));
                        foreach (Variable v in variables.Values)
                        {
                            Variable variable = v;
                            e.Add(variable.ToXML(info));
                        }
                        xmlFormatter.AddContent(e);
                    }

                    if (correlationSets.Values.Count > 0)
                    {
                        XElement e = new XElement(XName.Get("correlationSets", info.processNamespace));
                        foreach (CorrelationSet c in correlationSets.Values)
                        {
                            CorrelationSet correlationSet = c;
                            e.Add(correlationSet.ToXML(info));
                        }
                        xmlFormatter.AddContent(e);
                    }
                }


                // Handlers follow in the order event, fault, compensation, termination. A default
                // handler is omitted unless BPELConstant.ShowDefaultHandler is set.
                if (eventHandler != null) xmlFormatter.AddContent(eventHandler.ToXML(info));

                if (faultHandler != null)
                    if (!(faultHandler.isDefault && !BPELConstant.ShowDefaultHandler))//if the fault handler is defualt, we are only intersted it it is shown in the draw
                        xmlFormatter.AddContent(faultHandler.ToXML(info));

                if (compensationHandler != null)
                    if (!(compensationHandler.isDefault && !BPELConstant.ShowDefaultHandler))
                        xmlFormatter.AddContent(compensationHandler.ToXML(info));

                if (terminationHandler != null)
                    if (!(terminationHandler.isDefault && !BPELConstant.ShowDefaultHandler))
                        xmlFormatter.AddContent(terminationHandler.ToXML(info));


                xmlFormatter.AddContent(GetStandardElements(info));

                // The child activity comes last; a null activity would throw here.
                xmlFormatter.AddContent(this.activity.ToXML(info));
            }
            else
            {
                // Process branch: the root element takes the process name and target namespace
                // from info rather than from this scope.
                xmlFormatter = new XMLFormatter("process", info.processNamespace);
                xmlFormatter.AddAttribute("name", info.processName);
                xmlFormatter.AddAttribute("targetNamespace", info.targetNamespace);

                // Copies attributes of the parsed process element whose value starts with "http".
                // targetNamespace is excluded because it was already written from info above.
                foreach (XAttribute xa in info.processElement.Attributes())
                {
                    if (xa.Value.StartsWith("http") && xa.Name.LocalName != "targetNamespace")
                    {
                        xmlFormatter.AddAttribute(xa.Name, xa.Value);
                    }
                }

                if (suppressJoinFailure) xmlFormatter.AddAttribute("suppressJoinFailure", info.convertYesNo(suppressJoinFailure));

                // Import elements become the first children, ahead of any declarations.
                if (info.imports != null && info.imports.Count > 0)
                {
                    foreach (Import import in info.imports)
                    {
                        xmlFormatter.AddContent(import.getElement());
                    }
                }

                if (info.withWSDL)
                {
                    if (partnerLinks.Values.Count > 0)
                    {
                        XElement e = new XElement(XName.Get("partnerLinks", info.processNamespace));
                        foreach (OPartnerLink op in partnerLinks.Values)
                        {
                            OPartnerLink oPartnerLink = op;
                            e.Add(oPartnerLink.ToXML(info));
                        }
                        xmlFormatter.AddContent(e);
                    }

                    if (variables.Values.Count > 0)
                    {
                        XElement e = new XElement(XName.Get("variables", info.processNamespace));
                        foreach (Variable v in variables.Values)
                        {
                            Variable variable = v;
                            e.Add(variable.ToXML(info));
                        }
                        xmlFormatter.AddContent(e);
                    }

                    if (correlationSets.Values.Count > 0)
                    {
                        XElement e = new XElement(XName.Get("correlationSets", info.processNamespace));
                        foreach (CorrelationSet c in correlationSets.Values)
                        {
                            CorrelationSet correlationSet = c;
                            e.Add(correlationSet.ToXML(info));
                        }
                        xmlFormatter.AddContent(e);
                    }
                }


                // Unlike the scope branch, the fault handler comes before the event handler here.
                // No compensation handler, termination handler or standard elements are written.
                if (faultHandler != null)
                    if (!(faultHandler.isDefault && !BPELConstant.ShowDefaultHandler))//if the fault handler is defualt, we are only intersted it it is shown in the draw
                        xmlFormatter.AddContent(faultHandler.ToXML(info));


                if (eventHandler != null) xmlFormatter.AddContent(eventHandler.ToXML(info));


                xmlFormatter.AddContent(this.activity.ToXML(info));
            }

            return xmlFormatter.ToXML();
        }

        public string toString()
        {
            return string.Concat(new Object[]{
											"{OScope '", 
											this.name, 
											"' id=", 
											this.getId(), 
											"}"
										});
        }

    }
}
