/*
 * Models a BPEL assign activity as an ordered list of Copy operations, each pairing a source
 * (RValue) with a target (LValue) from the nested reference classes. Each constructor builds a
 * delimiter-separated identity string from a type prefix, its parts' IDs and the current
 * ProcessID, and keeps what DataManager.InitializeProcessID returns. With WSDL data, verification
 * threads one configuration through the copies in list order. Each copy evaluates source and
 * target on the valuation from GetBPELVariableClone and calls XPathAssignment.AssignNode.
 * Otherwise, and in synthesis, assign is a single silent step. The static handle helpers and ToXML
 * write the structure back as BPEL XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAT.BPEL.LTS.@base;
using PAT.Common.Classes.ModuleInterface;
using PAT.BPEL.LTS.other;
using PAT.BPEL.Environment;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.Utility;
using PAT.BPEL.LTS.scope;
using PAT.BPEL.Environment.evaluator.xpath;
using PAT.BPEL.Synthesis;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;

namespace PAT.BPEL.LTS.activity
{
    /// <summary>
    /// An Activity whose copies act as a unit: one verification step covers every copy, and one
    /// assign element holds them all in XML.
    /// </summary>
    public class Assign : Activity
    {
        /// <summary>
        /// Copies in execution and serialization order; the constructor replaces this initial list
        /// with the caller's list and iterates it, so that list must not be null.
        /// </summary>
        public List<Copy> copy = new List<Copy>();

        /// <summary>
        /// The base constructor runs first, so the ProcessID read at the end of this constructor is
        /// the one Activity(act) set up, and the new ID wraps it.
        /// </summary>
        public Assign(List<Copy> copy, Activity act)
            : base(act)
        {
            this.copy = copy;

            //initialize processID
            StringBuilder prime = new StringBuilder(50);
            //assign
            prime.Append(BPELConstant.ASSIGN);

            // Each copy contributes its ID followed by $; for two copies with IDs A and B and base
            // ID P the final string is `01A$B$$P, and with no copies it is `01$P.
            foreach (Copy c in copy)
            {
                prime.Append(BPELUtility.GetProcessID(c));
                prime.Append(BPELConstant.DELIM);
            }

            //record name and start/end at the end
            prime.Append(BPELConstant.DELIM);
            prime.Append(ProcessID);

            // ProcessID becomes the value returned for the composed string, not the string itself.
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
        }

#region macro engine
        /*needed because, if timer is needed by monitoring service constraint, it needs to set timer for the whole
        //scope, however, if this still not set properly, the timer will still not work*/
        public override BProcess SetTimer(Byte newTimerID, ClockInfo clocks)
        {
            // Ignores newTimerID and clocks and returns the same instance, so assign holds no
            // timer state of its own.
            return this;
        }
#endregion


        #region Synthesize semantics

        /// <summary>
        /// Synthesis treats assign as one silent TAU step to Skip labelled [assign]: the global
        /// environment, response-time constraint and delay pass through unchanged, and
        /// BPELUtility.IsBadState decides from eStep and this activity whether the resulting state
        /// is flagged bad.
        /// </summary>
        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            return new List<SynthesizeConfiguration>(1) {new SynthesizeConfiguration
                (new Skip(),BPELConstant.TAU,"[assign]",  eStep.BPELGlobalEnv, true, eStep.RTConstraint, eStep.RTDelay,BPELUtility.IsBadState(eStep,this))};
        }

#endregion


        #region Verify semantics

        /// <summary>
        /// Returns exactly one configuration in both branches, always a TAU step whose process is
        /// Skip.
        /// </summary>
        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> resultConfigurationList = new List<VerificationConfiguration>();
            // Only when ConfigInfo reports WSDL data are the copies evaluated against variable
            // values; otherwise no copy runs and eStep.BPELGlobalEnv is passed on as is.
            if (eStep.ConfigInfo.withWSDL())
            {
                // Each copy steps from the environment the copy before it left, so it sees the
                // writes of the copies before it.
                VerificationConfiguration step = new VerificationConfiguration(new Skip(), BPELConstant.TAU, null, eStep.BPELGlobalEnv) { ConfigInfo = eStep.ConfigInfo };
                foreach (Copy c in copy)
                {
                    // Copy.MoveOneStep returns a one-element list, so index 0 is its only
                    // configuration; an exception from a copy's source or target evaluation ends
                    // the whole assign step.
                    step = c.MoveOneStep(step)[0];
                    // Copy.MoveOneStep does not set ConfigInfo on the configuration it builds,
                    // while the next copy evaluates with the ConfigInfo of the step it receives,
                    // so it is set again after every copy.
                    step.ConfigInfo = eStep.ConfigInfo;
                }
                // With an empty copy list the loop never runs and this labels the initial step,
                // which still holds eStep.BPELGlobalEnv; scope text main and name init would give
                // [assign:main.init].
                step.DisplayName = "[assign:"+eStep.ConfigInfo.JoinScopeNamesOrLocalAddr()+"."+name+"]";
                resultConfigurationList.Add(step);
            }
            else
            {
                // Control advances to Skip with the plain [assign] label and no copy is evaluated.
                resultConfigurationList.Add(new VerificationConfiguration(new Skip(), BPELConstant.TAU, "[assign]", eStep.BPELGlobalEnv));
            }
           
            return resultConfigurationList;
        }
#endregion


        /// <summary>
        /// One copy operation: evaluates from and to against the same valuation and moves the
        /// source node into the destination node through XPathAssignment.
        /// </summary>
        public class Copy : BProcess
        {
            public LValue to;
            public RValue from;
            /// <summary>
            /// keepSrcElementName and ignoreMissingFromData are handed to AssignNode during
            /// verification and are written as attributes by Assign.ToXML only when true.
            /// </summary>
            public bool keepSrcElementName;
            public bool ignoreMissingFromData;
            public bool ignoreUninitializedFromVariable;
            public bool insertMissingToData;

            /// <summary>
            /// The identity string is `05, then the IDs of to, from and the four flags in parameter
            /// order, each separated by $, then $ and the existing ProcessID; to T, from F, flag
            /// IDs a, b, c, d and base P give `05T$F$a$b$c$d$P.
            /// </summary>
            public Copy(LValue to, RValue from, bool keepSrcElementName, bool ignoreMissingFromData, bool ignoreUninitializedFromVariable, bool insertMissingToData)
            {
                this.to = to;
                this.from = from;
                this.keepSrcElementName = keepSrcElementName;
                this.ignoreMissingFromData = ignoreMissingFromData;
                this.ignoreUninitializedFromVariable = ignoreUninitializedFromVariable;
                this.insertMissingToData = insertMissingToData;

                //initialize processID
                StringBuilder prime = new StringBuilder(50);
                //assign
                prime.Append(BPELConstant.ASSIGN_COPY);

                prime.Append(BPELUtility.GetProcessID(to));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(from));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(keepSrcElementName));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(ignoreMissingFromData));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(ignoreUninitializedFromVariable));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(insertMissingToData));

                //record name and start/end at the end
                prime.Append(BPELConstant.DELIM);
                prime.Append(ProcessID);

                ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
            }

            /// <summary>
            /// Produces one TAU configuration to Skip with no display name, carrying the valuation
            /// the copy wrote into; Assign.MoveOneStep sets the label afterwards.
            /// </summary>
            public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
            {
                List<VerificationConfiguration> resultConfigurationList = new List<VerificationConfiguration>();
                // Both evaluations and the assignment use the valuation returned by
                // GetBPELVariableClone, and that valuation, not eStep.BPELGlobalEnv, is the one
                // placed in the result.
                BPELValuation tempEnv = eStep.BPELGlobalEnv.GetBPELVariableClone();

                // The source is evaluated before the target, both against tempEnv, so neither sees
                // a change made by this copy.
                object srcNode = from.Evaluate(tempEnv, eStep.ConfigInfo);
                object destNode = to.Evaluate(tempEnv, eStep.ConfigInfo);
                
                XPathAssignment assignHelper = new XPathAssignment();
                // AssignNode receives the evaluated nodes with ignoreMissingFromData and
                // keepSrcElementName; the result is built only after it returns, so an exception
                // it raises reaches the caller with no configuration produced.
                assignHelper.AssignNode(srcNode, destNode, ignoreMissingFromData, keepSrcElementName);
                resultConfigurationList.Add(new VerificationConfiguration(new Skip(), BPELConstant.TAU, null, tempEnv));

                return resultConfigurationList;
            }
        }

        /// <summary>
        /// A constant source: the XML node written inside the copy's literal element.
        /// </summary>
        public class Literal : BProcess, RValue
        {
            public System.Xml.Linq.XNode xmlLiteral;

            public Literal(System.Xml.Linq.XNode xmlLiteral)
            {
                this.xmlLiteral = xmlLiteral;

                //initialize processID
                StringBuilder prime = new StringBuilder(50);
                //assign
                prime.Append(BPELConstant.ASSIGN_LITERAL);

                prime.Append(BPELUtility.GetProcessID(xmlLiteral));

                //record name and start/end at the end
                prime.Append(BPELConstant.DELIM);
                prime.Append(ProcessID);

                ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
            }


            /// <summary>
            /// Ignores the valuation and configuration and returns the stored node itself on every
            /// call.
            /// </summary>
            public object Evaluate(BPELValuation GlobalEnv, ConfigInfo ci)
            {
                return xmlLiteral;
            }
        }

        /// <summary>
        /// A target given as an expression; the field's type is the expression-namespace class of
        /// the same name, hence the fully qualified name.
        /// </summary>
        public class LValueExpression : BProcess, LValue
        {
            public PAT.BPEL.LTS.expression.LValueExpression expression;

            public LValueExpression(PAT.BPEL.LTS.expression.LValueExpression expression)
            {
                this.expression = expression;

                //initialize processID
                StringBuilder prime = new StringBuilder(50);
                //assign
                prime.Append(BPELConstant.ASSIGN_LVALUEEXPRESSION);

                prime.Append(BPELUtility.GetProcessID(expression));

                //record name and start/end at the end
                prime.Append(BPELConstant.DELIM);
                prime.Append(ProcessID);

                ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
            }
            /// <summary>
            /// Always throws NotSupportedException; of the LValue types here, only DirectRef and
            /// VariableRef return a variable.
            /// </summary>
            public Scope.Variable getVariable()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Delegates to EvaluateAssign on the wrapped expression, passing the valuation and
            /// configuration unchanged.
            /// </summary>
            public Object Evaluate(BPELValuation GlobalEnv, ConfigInfo ci)
            {
                //assign doesn't work with a uninitialized variable
                return this.expression.EvaluateAssign(GlobalEnv, ci);
            }
        }

        /// <summary>
        /// A source given as a general expression, evaluated with EvaluateAssign just like a target
        /// expression.
        /// </summary>
        public class AExpression : BProcess, RValue
        {
            public Expression expression;
            public AExpression(Expression expression)
            {
                this.expression = expression;

                //initialize processID
                StringBuilder prime = new StringBuilder(50);
                //assign
                prime.Append(BPELConstant.ASSIGN_AEXPRESSION);

                prime.Append(BPELUtility.GetProcessID(expression));

                //record name and start/end at the end
                prime.Append(BPELConstant.DELIM);
                prime.Append(ProcessID);

                ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
            }

            public Object Evaluate(BPELValuation GlobalEnv, ConfigInfo ci)
            {
                //assign doesn't work with a uninitialized variable
                return expression.EvaluateAssign(GlobalEnv, ci);
            }
        }

        /// <summary>
        /// Refers to a whole variable by its declaration and can serve as source or target.
        /// </summary>
        public class DirectRef : BProcess, RValue, LValue
        {
            public PAT.BPEL.LTS.activity.Scope.Variable variable;

            public System.Xml.Linq.XName elName;

            public DirectRef(Scope.Variable variable, System.Xml.Linq.XName elName)
            {
                this.variable = variable;
                this.elName = elName;

                //initialize processID
                StringBuilder prime = new StringBuilder(50);
                //assign
                prime.Append(BPELConstant.ASSIGN_DIRECTREF);

                prime.Append(BPELUtility.GetProcessID(variable));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(elName));

                //record name and start/end at the end
                prime.Append(BPELConstant.DELIM);
                prime.Append(ProcessID);

                ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
            }
            public Scope.Variable getVariable()
            {
                return variable;
            }

            /// <summary>
            /// Resolves the variable by its name in the given valuation.
            /// </summary>
            public Object Evaluate(BPELValuation GlobalEnv, ConfigInfo ci)
            {
                //direct ref doesn't work with a uninitialized variable
                return GlobalEnv.resolveVariable(variable.name, ci);
            }
        }


        /// <summary>
        /// Refers to a variable, optionally narrowed to a message part and then to a node selected
        /// by a query expression.
        /// </summary>
        public class VariableRef : BProcess, RValue, LValue
        {
            public Scope.Variable variable;

            //optional STANDALONE
            public MessageVarType.Part part;

            public MessageVarType.Part headerPart;

            /// <summary>
            /// When set, Evaluate runs it with the resolved value as context node, so that value
            /// must be an XMLValue.
            /// </summary>
            public Expression location; //this needs to be a node element

            public VariableRef(Scope.Variable variable, MessageVarType.Part part, MessageVarType.Part headerPart, Expression location)
            {
                this.variable = variable;
                this.part = part;
                this.headerPart = headerPart;
                this.location = location;

                //initialize processID
                StringBuilder prime = new StringBuilder(50);
                //assign
                prime.Append(BPELConstant.ASSIGN_VARIABLEREF);

                prime.Append(BPELUtility.GetProcessID(variable));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(part));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(headerPart));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(location));

                //record name and start/end at the end
                prime.Append(BPELConstant.DELIM);
                prime.Append(ProcessID);

                ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
            }

            /// <summary>
            /// Resolution runs in two stages, the variable or its part first and then the optional
            /// query on that value; variable v with part p and a location resolves part p of v and
            /// evaluates the location against it.
            /// </summary>
            public Object Evaluate(BPELValuation GlobalEnv, ConfigInfo ci)
            {
                //variable ref doesn't work with a uninitialized variable
                Object val = null;
                // A null part selects the whole variable through resolveVariable; otherwise
                // resolveMessagePart looks the part up by name.
                if (part == null)
                {
                    val = GlobalEnv.resolveVariable(variable.name, ci);
                }
                else
                {
                    val = GlobalEnv.resolveMessagePart(variable.name, part.name, ci);
                }
                
                if (location != null)
                {
                    //handle query
                    if (!(val is XMLValue))
                    {
                        // Any value other than an XMLValue cannot serve as the XPath context node,
                        // so the query is refused with an exception instead of returning a value.
                        throw new BPELXPathEvaluationException("For XPath query, the variable must be of type XML value");
                    }
                    return location.EvaluateContextNode(GlobalEnv, (XMLValue)val, ci);
                }else
                    return val;
            }

            public Scope.Variable getVariable()
            {
                return variable;
            }
        }


        /// <summary>
        /// Reads a property of a variable through a property alias, which supplies the variable
        /// type it applies to, a part, a query location and a namespace mapping.
        /// </summary>
        public class PropertyRef : BProcess, RValue, LValue
        {
            public Scope.Variable variable;

            public BPELProcess.BPropertyAlias propertyAlias;

            public PropertyRef(Scope.Variable variable, BPELProcess.BPropertyAlias propertyAlias)
            {
                this.variable = variable;
                this.propertyAlias = propertyAlias;

                //initialize processID
                StringBuilder prime = new StringBuilder(50);
                //assign
                prime.Append(BPELConstant.ASSIGN_PROPERTYREF);

                prime.Append(BPELUtility.GetProcessID(variable));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(propertyAlias));

                //record name and start/end at the end
                prime.Append(BPELConstant.DELIM);
                prime.Append(ProcessID);

                ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
            }

            /// <summary>
            /// Returns null unless variable and alias share a kind of type that matches: the same
            /// message type with the alias part declared on the variable, the same XSD type, or the
            /// same element type. A match resolves the part or the whole variable, and only a
            /// non-blank BPEL 2.0 XPath location then yields a result.
            /// </summary>
            public Object Evaluate(BPELValuation GlobalEnv, ConfigInfo ci)
            {
                BPELValue val = null;
                if(variable.type is MessageVarType && propertyAlias.varType is MessageVarType){
                    MessageVarType v = (MessageVarType)variable.type;
                    MessageVarType p = (MessageVarType)propertyAlias.varType;
                    if(v.messageType == p.messageType)
                    {
                        // need to check if part exist
                        if(v.parts.ContainsKey(propertyAlias.part.name)){
                            val = GlobalEnv.resolveMessagePart(variable.name, propertyAlias.part.name, ci);
                        }
                    }
                }else if (variable.type is XsdTypeVarType && propertyAlias.varType is XsdTypeVarType) {
                    XsdTypeVarType v = (XsdTypeVarType)variable.type;
                    XsdTypeVarType p = (XsdTypeVarType)propertyAlias.varType;
                    if(v.xsdType == p.xsdType){
                        val = GlobalEnv.resolveVariable(variable.name, ci);
                    }
                } else if (variable.type is ElementVarType && propertyAlias.varType is ElementVarType) {
                    ElementVarType v = (ElementVarType)variable.type;
                    ElementVarType p = (ElementVarType)propertyAlias.varType;
                    if (v.elementType == p.elementType) {
                        val = GlobalEnv.resolveVariable(variable.name, ci);
                    }
                }

                if(val!= null) {
                    // A location of any other expression type, or none, gives null even when the
                    // variable resolved.
                    if(propertyAlias.location != null && propertyAlias.location is XPathExpressionBPEL20){
                        string xpath = ((XPathExpressionBPEL20)propertyAlias.location).xpath;
                        // Trim makes a whitespace-only query count as empty, so a query of "  "
                        // returns null.
                        if(!string.IsNullOrEmpty(xpath.Trim())){
                            XPathEvaluator xpe = new XPathEvaluator();
                            // The resolved value is the context node, and the alias's own
                            // namespace mapping accompanies the query.
                            return xpe.EvalContextNodeXPath(val, xpath, GlobalEnv, propertyAlias.nsMapping, ci);
                        }
                    }
                }

                return null;
            }

            public Scope.Variable getVariable()
            {
                throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Refers to a partner link's endpoint; the XML helpers serialize it, but its Evaluate and
        /// getVariable always throw NotSupportedException, so a copy using it throws once
        /// verification evaluates it.
        /// </summary>
        public class PartnerLinkRef : BProcess, RValue, LValue
        {
            public PartnerLink partnerLink;

            /// <summary>
            /// True writes endpointReference="myRole", false writes "partnerRole".
            /// </summary>
            public bool isMyEndpointReference;

            public PartnerLinkRef(PartnerLink partnerLink, bool isMyEndpointReference)
            {
                this.partnerLink = partnerLink;
                this.isMyEndpointReference = isMyEndpointReference;

                //initialize processID
                StringBuilder prime = new StringBuilder(50);
                //assign
                prime.Append(BPELConstant.ASSIGN_PARTNERLINKREF);

                prime.Append(BPELUtility.GetProcessID(partnerLink));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(isMyEndpointReference));

                //record name and start/end at the end
                prime.Append(BPELConstant.DELIM);
                prime.Append(ProcessID);

                ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
            }

            public Object Evaluate(BPELValuation GlobalEnv, ConfigInfo ci)
            {
                throw new System.NotSupportedException();
            }

            public Scope.Variable getVariable()
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// A copy target: evaluated to the destination node, with getVariable returning a value
        /// only on some implementations.
        /// </summary>
        public interface LValue
        {
            Scope.Variable getVariable();
            Object Evaluate(BPELValuation GlobalEnv, ConfigInfo ci);//logic evaluation
        }

        /// <summary>
        /// A copy source: evaluated against the current valuation and configuration to the node or
        /// value to copy.
        /// </summary>
        public interface RValue
        {
            Object Evaluate(BPELValuation GlobalEnv, ConfigInfo ci);//constant or variable dependent
        }



        /// <summary>
        /// Writes an expression's XPath text as element content; a null or empty XPath makes
        /// serialization fail with a CompilationException carrying the unidentified-expression
        /// message.
        /// </summary>
        private static void handleExpression(Expression exp, XMLFormatter xf)
        {
            String expx = Expression.GetExpressionXPath(exp);
            if (!string.IsNullOrEmpty(expx))
            {
                xf.AddTextContent(expx);
            }
            else
            {
                var cmsg = new PAT.BPEL.BPELParser.objgenerator.CommonCompilationMessages();
                throw new BPELParser.api.CompilationException(cmsg.errExpressionCannotIdentify());
            }
        }

        private static void handlePartnerlinkToXML(PartnerLinkRef l, XMLFormatter xf)
        {
            xf.AddAttribute("partnerLink", l.partnerLink.name);
            xf.AddAttribute("endpointReference", l.isMyEndpointReference ? "myRole" : "partnerRole");
        }
        
        /// <summary>
        /// Writes the variable and optional part attributes, and a query child only when the
        /// location has non-empty XPath text.
        /// </summary>
        private static void handleVariableRefToXML(VariableRef l, XMLFormatter xf, XMLFormatterInfo info)
        {
            // The query element is built first and dropped when the XPath text turns out empty.
            XMLFormatter queryxf = new XMLFormatter("query", info.processNamespace);
            String expxpath = Expression.GetExpressionXPath(l.location);
            if (!string.IsNullOrEmpty(expxpath))
            {
                queryxf.AddTextContent(expxpath);
            }
            
            xf.AddAttribute("variable", l.variable.name);
            if (l.part != null) xf.AddAttribute("part", l.part.name);
            if (!string.IsNullOrEmpty(expxpath)) xf.AddContent(queryxf.ToXML());
        }

        /// <summary>
        /// Writes the variable name and the property name shortened by info.getShortName, which
        /// also receives the formatter being written.
        /// </summary>
        private static void handlePropertyRefToXML(PropertyRef l, XMLFormatter xf, XMLFormatterInfo info)
        {
            xf.AddAttribute("variable", l.variable.name);
            xf.AddAttribute("property", info.getShortName(l.propertyAlias.propertyName, xf));
        }
        
        /// <summary>
        /// Builds a from element by dispatching on the source's runtime type; no class here
        /// inherits from another, so at most one branch matches. A Literal goes into a literal
        /// element in the process namespace with the stored node as its child.
        /// </summary>
        public static XElement handleFrom(RValue from, XMLFormatterInfo info)
        {
            XMLFormatter fromxf = new XMLFormatter("from", info.processNamespace);
            if (from is Literal) {
                Literal fromlit = (Literal)from;
                XElement fromLitEl = new XElement(XName.Get("literal", info.processNamespace));
                fromLitEl.Add(fromlit.xmlLiteral);
                fromxf.AddContent(fromLitEl);
            } else if (from is AExpression) {
                AExpression frome = (AExpression)from;
                handleExpression(frome.expression, fromxf);
            } else if (from is PartnerLinkRef) {
                PartnerLinkRef frompartnerl = (PartnerLinkRef)from;
                handlePartnerlinkToXML(frompartnerl, fromxf);
            } else if (from is VariableRef) {
                VariableRef fromvarr = (VariableRef)from;
                handleVariableRefToXML(fromvarr, fromxf, info);
            } else if (from is PropertyRef) {
                PropertyRef frompropr = (PropertyRef)from;
                handlePropertyRefToXML(frompropr, fromxf, info);
            } else {
                // not implemented yet
            }

            return fromxf.ToXML();
        }
        
        /// <summary>
        /// Same dispatch as handleFrom for targets; LValueExpression writes its expression text,
        /// and Literal and AExpression cannot reach here because they are not LValues.
        /// </summary>
        public static XElement handleTo(LValue to, XMLFormatterInfo info)
        {
            XMLFormatter toxf = new XMLFormatter("to", info.processNamespace);
            if (to is LValueExpression) {
                LValueExpression tolve = (LValueExpression)to;
                handleExpression(tolve.expression, toxf);
            } else if (to is PartnerLinkRef) {
                PartnerLinkRef topartnerl = (PartnerLinkRef)to;
                handlePartnerlinkToXML(topartnerl, toxf);
            } else if (to is VariableRef) {
                VariableRef tovarr = (VariableRef)to;
                handleVariableRefToXML(tovarr, toxf, info);
            } else if (to is PropertyRef) {
                PropertyRef topropr = (PropertyRef)to;
                handlePropertyRefToXML(topropr, toxf, info);
            } else {
                //not implemented
            }
            
            return toxf.ToXML();
        }
        
        
        /// <summary>
        /// Writes assign with the standard attributes first, then one copy element per Copy in list
        /// order, then the standard elements; inside each copy the from element precedes the to
        /// element.
        /// </summary>
        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("assign", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));

            //add copies
            foreach (Copy c in copy) {
                XMLFormatter copyxf = new XMLFormatter("copy", info.processNamespace);
                // Flags are written only when true, so a false flag produces no attribute.
                if(c.keepSrcElementName) copyxf.AddAttribute("keepSrcElementName", info.convertYesNo(c.keepSrcElementName));
                if (c.ignoreMissingFromData) copyxf.AddAttribute("ignoreMissingFromData", info.convertYesNo(c.ignoreMissingFromData));

                copyxf.AddContent(handleFrom(c.from, info));
                copyxf.AddContent(handleTo(c.to, info));
                
                xf.AddContent(copyxf.ToXML());
            }
            xf.AddContent(GetStandardElements(info));
            return xf.ToXML();
        }
    }
}
