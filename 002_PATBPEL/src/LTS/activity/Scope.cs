/*
 * Scope models a BPEL scope in the labelled transition system: one child activity plus its fault,
 * compensation, termination and event handlers, and its variables, correlation sets, partner links
 * and compensatable scopes. The converting constructor turns each part of an OScope into its LTS
 * form through info.ToLTSProcess, then generateID folds every part into a signature string that
 * DataManager turns into ProcessID. Both MoveOneStep overloads push this scope onto
 * ConfigInfo.Activities, step the child, and rewrap each unfinished successor in a fresh Scope
 * copy. This keeps the scope alive until its child ends. ToXML writes the scope back out as either
 * a process or a scope element.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Collections.Generic;
using PAT.BPEL.Environment;
using PAT.BPEL.LTS;
using PAT.BPEL.LTS.scope;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.other;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.Assertions;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser;
using Import = PAT.BPEL.BPELParser.bom.Import;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELParser.formatter;
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.Synthesis;
using EventHandler = PAT.BPEL.LTS.other.EventHandler;


namespace PAT.BPEL.LTS.activity
{
    public class Scope : Activity
    {
        /// <summary>
        /// Used to track the local address
        /// </summary>
        public string scopeLocalAddress = "";
        public string name;
        public MyDictionary<string, Variable> variables = new MyDictionary<string, Variable>();
        public MyDictionary<string, CorrelationSet> correlationSets = new MyDictionary<string, CorrelationSet>();
        public MyDictionary<string, PartnerLink> partnerLinks = new MyDictionary<string, PartnerLink>();
        public FaultHandler faultHandler;
        public Activity activity;
        public CompensationHandler compensationHandler;
        public TerminationHandler terminationHandler;
        public EventHandler eventHandler;
        /// <summary>
        /// Scopes converted from OScope.compensatable; each one's ProcessID goes into this scope's
        /// ID.
        /// </summary>
        public HashSet<Scope> compensatable = new HashSet<Scope>();
        /// <summary>
        /// In ToXML, false produces a top-level process element and true produces a nested scope
        /// element.
        /// </summary>
        public bool implicitScope = false;
        /// <summary>
        /// Read by isInAtomicScope on this scope and on every ancestor.
        /// </summary>
        public bool atomicScope = false;

        /// <summary>
        /// Passes straight to the base constructor; no fields are set and generateID is not called,
        /// so ProcessID is whatever the base sets.
        /// </summary>
        public Scope(Activity a) : base(a) { }
        /// <summary>
        /// Every field must be filled before generateID runs, because the ID is built from them;
        /// passing true mixes in the ProcessID already produced by the base constructor.
        /// </summary>
        public Scope(OScope s, LTSFormatterInfo info) : base(s, info)
        {
            this.name = s.name;
            this.faultHandler = (FaultHandler) info.ToLTSProcess(s.faultHandler, info);
            this.activity = (Activity) info.ToLTSProcess(s.activity, info);
            this.compensationHandler = (CompensationHandler) info.ToLTSProcess(s.compensationHandler, info);
            this.terminationHandler = (TerminationHandler) info.ToLTSProcess(s.terminationHandler, info);
            this.eventHandler = (EventHandler) info.ToLTSProcess(s.eventHandler, info);
            foreach (KeyValuePair<string, OScope.Variable> entry in s.variables)
            {
                variables.Add(entry.Key, (Variable) info.ToLTSProcess(entry.Value, info));
            }
            foreach (KeyValuePair<string, OScope.CorrelationSet> entry in s.correlationSets)
            {
                correlationSets.Add(entry.Key, (CorrelationSet) info.ToLTSProcess(entry.Value, info));
            }
            foreach (KeyValuePair<string, OPartnerLink> entry in s.partnerLinks)
            {
                partnerLinks.Add(entry.Key, (PartnerLink) info.ToLTSProcess(entry.Value, info));
            }
            foreach (OScope s1 in s.compensatable)
            {
                compensatable.Add((Scope) info.ToLTSProcess(s1, info));
            }
            implicitScope = s.implicitScope;
            atomicScope = s.atomicScope;
            generateID(true);
        }

        /// <summary>
        /// Builds a signature that starts with the tag "`24", followed by the name and the IDs of
        /// the five handler and child slots, each ended by "$". Then come the key and ID pairs of
        /// variables, correlation sets and partner links, then the compensatable scope IDs, with an
        /// extra "$" closing each group. For example, a single variable "x" whose ID is v adds
        /// "x$v$$", while no variables adds just "$". The string follows the enumeration order of
        /// the collections.
        /// </summary>
        public void generateID(bool withParentID)
        {
            StringBuilder str = new StringBuilder(50);
            str.Append("`24");
            str.Append(BPELUtility.GetProcessID(name));
            str.Append("$");
            str.Append(BPELUtility.GetProcessID(faultHandler));
            str.Append("$");
            str.Append(BPELUtility.GetProcessID(activity));
            str.Append("$");
            str.Append(BPELUtility.GetProcessID(compensationHandler));
            str.Append("$");
            str.Append(BPELUtility.GetProcessID(terminationHandler));
            str.Append("$");
            str.Append(BPELUtility.GetProcessID(eventHandler));
            str.Append("$");
            foreach (KeyValuePair<string, Variable> kv in variables)
            {
                str.Append(kv.Key);
                str.Append("$");
                str.Append(BPELUtility.GetProcessID(kv.Value));
                str.Append("$");
            }
            str.Append("$");
            foreach (KeyValuePair<string, CorrelationSet> kv in correlationSets)
            {
                str.Append(kv.Key);
                str.Append("$");
                str.Append(BPELUtility.GetProcessID(kv.Value));
                str.Append("$");
            }
            str.Append("$");
            foreach (KeyValuePair<string, PartnerLink> kv in partnerLinks)
            {
                str.Append(kv.Key);
                str.Append("$");
                str.Append(BPELUtility.GetProcessID(kv.Value));
                str.Append("$");
            }
            str.Append("$");
            foreach (Scope s in compensatable)
            {
                str.Append(BPELUtility.GetProcessID(s));
                str.Append("$");
            }
            str.Append("$");
            str.Append(BPELUtility.GetProcessID(implicitScope));
            str.Append("$");
            str.Append(BPELUtility.GetProcessID(atomicScope));
            str.Append("$");
            str.Append(BPELUtility.GetProcessID(scopeLocalAddress));
            // With true, the ProcessID held before this call is appended. Callers that have just
            // swapped the child pass false, so the ID depends only on the fields above.
            if (withParentID)
            {
                str.Append("$");
                str.Append(ProcessID);
            }
            // The returned value replaces ProcessID, so any change to a field needs a new
            // generateID call to be seen.
            ProcessID = DataManager.InitializeProcessID(str.ToString());
        }

        /// <summary>
        /// Takes the other scope's handlers, collections and flags as they are, without converting
        /// them. Callers then replace activity or scopeLocalAddress and call generateID(false),
        /// because the ID computed here still describes the old fields.
        /// </summary>
        public Scope(Scope s) : base(s)
        {
            this.name = s.name;
            this.scopeLocalAddress = s.scopeLocalAddress;
            this.faultHandler = s.faultHandler;
            this.activity = s.activity;
            this.compensationHandler = s.compensationHandler;
            this.terminationHandler = s.terminationHandler;
            this.eventHandler = s.eventHandler;
            this.variables = s.variables;
            this.correlationSets = s.correlationSets;
            this.partnerLinks = s.partnerLinks;
            this.compensatable = s.compensatable;
            this.implicitScope = s.implicitScope;
            this.atomicScope = s.atomicScope;
            generateID(true);
        }

        public override List<PickReceive.OnMessage> GetStartActivities()
        {
            return activity.GetStartActivities();
        }

        public override void Execute()
        {
            activity.Execute();
        }

        /// <summary>
        /// The child must be swapped before generateID(false). Otherwise the copy would keep the ID
        /// of the untimed child.
        /// </summary>
        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            Scope o = new Scope(this);
            o.activity = (Activity) this.activity.SetTimer(newTimerID, clocks);
            o.generateID(false);
            return o;
        }

        /// <summary>
        /// Synthesis step. A bad scope yields a single τ transition to BadState without stepping
        /// the child. Otherwise the child steps while this scope is on top of
        /// ConfigInfo.Activities, and the entry is popped before returning.
        /// </summary>
        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> resultSet = new List<SynthesizeConfiguration>();

            if (IsBadState)
            {
                resultSet.Add(new SynthesizeConfiguration(new BadState(eStep), "τ", BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true));
                return resultSet;
            }

            BPELValuation cloneGenv = eStep.BPELGlobalEnv.GetBPELVariableClone();

            eStep.ConfigInfo.Activities.Push(this);
            resultSet.AddRange(this.activity.MoveOneStep(eStep));

            // Successors that are a stop process or Skip are returned unwrapped, so the scope
            // disappears once its child finishes. For example, a child stepping to Skip leaves
            // Skip, while a child stepping to sequence' becomes a new Scope around sequence'.
            for (int i = 0; i < resultSet.Count; i++)
            {
                if (IsStopProcess(resultSet[i].BpelProcess) == false && resultSet[i].BpelProcess is Skip == false)
                {
                    SynthesizeConfiguration config = resultSet[i];
                    Scope n = new Scope(this);
                    n.activity = (Activity) config.BpelProcess;
                    n.generateID(false);
                    config.BpelProcess = n;
                }
            }

            eStep.ConfigInfo.Activities.Pop();
            return resultSet;
        }

        /// <summary>
        /// Verification step. On the first visit in WSDL mode, when no local address is set yet,
        /// the only successor is a τ step. That step initializes the scope variables and records
        /// the address prefix, and the child is not moved. Later visits find the address set and
        /// step the child as in the synthesis overload.
        /// </summary>
        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> resultSet = new List<VerificationConfiguration>();

            BPELValuation cloneGenv = eStep.BPELGlobalEnv.GetBPELVariableClone();

            eStep.ConfigInfo.Activities.Push(this);

            if (eStep.ConfigInfo.withWSDL() && string.IsNullOrEmpty(scopeLocalAddress))
            {
                // InitScopeVariables writes into the valuation from GetBPELVariableClone, and that
                // valuation becomes the successor's environment, so eStep.BPELGlobalEnv itself is
                // not passed on changed.
                string newAddressPrefix = cloneGenv.InitScopeVariables(variables, cloneGenv, eStep.ConfigInfo);

                Scope s = new Scope(this);
                s.scopeLocalAddress = newAddressPrefix;
                s.generateID(false);
                // The label is built while this scope is still pushed, so
                // JoinScopeNamesOrLocalAddr includes it.
                resultSet.Add(new VerificationConfiguration(s, "τ", "[VarInit for " + eStep.ConfigInfo.JoinScopeNamesOrLocalAddr() + "]", cloneGenv));
            }
            else
            {
                resultSet.AddRange(this.activity.MoveOneStep(eStep));

                for (int i = 0; i < resultSet.Count; i++)
                {
                    if (IsStopProcess(resultSet[i].BpelProcess) == false && resultSet[i].BpelProcess is Skip == false)
                    {
                        VerificationConfiguration config = resultSet[i];
                        Scope s = new Scope(this);
                        s.activity = (Activity) config.BpelProcess;
                        s.generateID(false);
                        config.BpelProcess = s;
                    }
                }
            }

            eStep.ConfigInfo.Activities.Pop();
            return resultSet;
        }


        public void assignTestCase()
        {

        }

        /// <summary>
        /// The non-implicit branch writes a process element with imports and only fault and event
        /// handlers. The implicit branch writes a scope element with all four handlers in event,
        /// fault, compensation, termination order, plus GetStandardElements. Declarations appear in
        /// both branches only when info.withWSDL is set.
        /// </summary>
        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter formatter = null;
            XElement container;

            if (!implicitScope)
            {
                formatter = new XMLFormatter("process", info.processNamespace);
                formatter.AddAttribute("name", info.processName);
                formatter.AddAttribute("targetNamespace", info.targetNamespace);

                // Copies namespace-like attributes of the original process element;
                // targetNamespace is excluded because it was already added just above.
                foreach (XAttribute attribute in info.processElement.Attributes())
                {
                    if (attribute.Value.StartsWith("http") && attribute.Name.LocalName != "targetNamespace")
                    {
                        formatter.AddAttribute(attribute.Name, attribute.Value);
                    }
                }

                // The attribute is written only when the flag is true.
                if (suppressJoinFailure)
                    formatter.AddAttribute("suppressJoinFailure", info.convertYesNo(suppressJoinFailure));

                if (info.imports != null && info.imports.Count > 0)
                {
                    foreach (Import import in info.imports)
                    {
                        formatter.AddContent(import.getElement());
                    }
                }

                if (info.withWSDL)
                {
                    if (partnerLinks.Values.Count > 0)
                    {
                        container = new XElement(XName.Get("partnerLinks", info.processNamespace));
                        foreach (PartnerLink partnerLink in partnerLinks.Values)
                        {
                            container.Add(partnerLink.ToXML(info));
                        }
                        formatter.AddContent(container);
                    }
                    if (variables.Values.Count > 0)
                    {
                        container = new XElement(XName.Get("variables", info.processNamespace));
                        foreach (Variable variable in variables.Values)
                        {
                            container.Add(variable.ToXML(info));
                        }
                        formatter.AddContent(container);
                    }
                    if (correlationSets.Values.Count > 0)
                    {
                        container = new XElement(XName.Get("correlationSets", info.processNamespace));
                        foreach (CorrelationSet correlationSet in correlationSets.Values)
                        {
                            container.Add(correlationSet.ToXML(info));
                        }
                        formatter.AddContent(container);
                    }
                }

                // A default handler is written only when BPELConstant.ShowDefaultHandler is set.
                if (faultHandler != null && (!faultHandler.isDefault || BPELConstant.ShowDefaultHandler))
                    formatter.AddContent(faultHandler.ToXML(info));
                if (eventHandler != null)
                    formatter.AddContent(eventHandler.ToXML(info));

                formatter.AddContent(activity.ToXML(info));
            }
            else
            {
                formatter = new XMLFormatter("scope", info.processNamespace);
                formatter.AddAttribute("name", name);

                if (suppressJoinFailure)
                    formatter.AddAttribute("suppressJoinFailure", info.convertYesNo(suppressJoinFailure));
                // isolated is written when this scope or any ancestor is atomic, not only when
                // this one is.
                if (isInAtomicScope())
                    formatter.AddAttribute("isolated", info.convertYesNo(isInAtomicScope()));

                if (info.withWSDL)
                {
                    if (partnerLinks.Values.Count > 0)
                    {
                        container = new XElement(XName.Get("partnerLinks", info.processNamespace));
                        foreach (PartnerLink partnerLink in partnerLinks.Values)
                        {
                            container.Add(partnerLink.ToXML(info));
                        }
                        formatter.AddContent(container);
                    }
                    if (variables.Values.Count > 0)
                    {
                        container = new XElement(XName.Get("variables", info.processNamespace));
                        foreach (Variable variable in variables.Values)
                        {
                            container.Add(variable.ToXML(info));
                        }
                        formatter.AddContent(container);
                    }
                    if (correlationSets.Values.Count > 0)
                    {
                        container = new XElement(XName.Get("correlationSets", info.processNamespace));
                        foreach (CorrelationSet correlationSet in correlationSets.Values)
                        {
                            container.Add(correlationSet.ToXML(info));
                        }
                        formatter.AddContent(container);
                    }
                }

                if (eventHandler != null)
                    formatter.AddContent(eventHandler.ToXML(info));
                if (faultHandler != null && (!faultHandler.isDefault || BPELConstant.ShowDefaultHandler))
                    formatter.AddContent(faultHandler.ToXML(info));
                if (compensationHandler != null && (!compensationHandler.isDefault || BPELConstant.ShowDefaultHandler))
                    formatter.AddContent(compensationHandler.ToXML(info));
                if (terminationHandler != null && (!terminationHandler.isDefault || BPELConstant.ShowDefaultHandler))
                    formatter.AddContent(terminationHandler.ToXML(info));

                formatter.AddContent(GetStandardElements(info));
                formatter.AddContent(activity.ToXML(info));
            }

            return formatter.ToXML();
        }

        /// <summary>
        /// Walks the parent chain starting at this scope, and returns true as soon as any Scope on
        /// it has atomicScope set. For example, a plain scope nested inside an atomic scope returns
        /// true.
        /// </summary>
        public bool isInAtomicScope()
        {
            for (Activity current = this; current != null; current = current.parent)
            {
                if (current is Scope && ((Scope) current).atomicScope)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Its ID uses the tag "`25", then the name, the declaring scope, each property ID, the
        /// join flag and the base ProcessID. The given properties list replaces the field's initial
        /// list, so a null argument makes the foreach throw.
        /// </summary>
        public class CorrelationSet : BProcess
        {
            public string name;
            public Scope declaringScope;
            public List<BPELProcess.BProperty> properties = new List<BPELProcess.BProperty>();
            public bool hasJoinUseCases = false;

            public CorrelationSet(string name, Scope declaringScope, List<BPELProcess.BProperty> properties, bool hasJoinUseCases)
            {
                this.name = name;
                this.declaringScope = declaringScope;
                this.properties = properties;
                this.hasJoinUseCases = hasJoinUseCases;
                StringBuilder str = new StringBuilder(50);
                str.Append("`25");
                str.Append(BPELUtility.GetProcessID(name));
                str.Append("$");
                str.Append(BPELUtility.GetProcessID(declaringScope));
                str.Append("$");
                foreach (BPELProcess.BProperty property in properties)
                {
                    str.Append(BPELUtility.GetProcessID(property));
                    str.Append("$");
                }
                str.Append("$");
                str.Append(BPELUtility.GetProcessID(hasJoinUseCases));
                str.Append("$");
                str.Append(ProcessID);
                ProcessID = DataManager.InitializeProcessID(str.ToString());
            }

            /// <summary>
            /// Property short names are joined with spaces and the trailing space is trimmed; with
            /// no properties the attribute is written as an empty string.
            /// </summary>
            public override XElement ToXML(XMLFormatterInfo info)
            {
                string propertiesString = "";
                XMLFormatter formatter = new XMLFormatter("correlationSet", info.processNamespace);
                formatter.AddAttribute("name", name);

                foreach (BPELProcess.BProperty property in properties)
                {
                    propertiesString = propertiesString + info.getShortName(property.name, formatter) + " ";
                }
                propertiesString = propertiesString.Trim();

                formatter.AddAttribute("properties", propertiesString);
                return formatter.ToXML();
            }
        }
        /// <summary>
        /// Its ID uses the tag "`26", then the name, the declaring scope, the type, initialFrom and
        /// the base ProcessID.
        /// </summary>
        public class Variable : BProcess
        {
            public string name;
            public Scope declaringScope;
            public VarType type;
            public Assign.RValue initialFrom;

            public Variable(string name, Scope declaringScope, VarType type, Assign.RValue initialFrom)
            {
                this.name = name;
                this.declaringScope = declaringScope;
                this.type = type;
                this.initialFrom = initialFrom;

                StringBuilder str = new StringBuilder(50);
                str.Append("`26");
                str.Append(BPELUtility.GetProcessID(name));
                str.Append("$");
                str.Append(BPELUtility.GetProcessID(declaringScope));
                str.Append("$");
                str.Append(BPELUtility.GetProcessID(type));
                str.Append("$");
                str.Append(BPELUtility.GetProcessID(initialFrom));
                str.Append("$");
                str.Append(ProcessID);
                ProcessID = DataManager.InitializeProcessID(str.ToString());
            }

            //variable ::= messageType:QName element:QName type:QName name
            //from ::= parser{letter letter} opaque:boolean ( variable:ncName (insetPath:ncName)? (insetPath:locationPath)? ( content ( javaContent "ncName" | literal type:xsdType ) | query ( queryLanguage:uri content? ) ) )
            public override XElement ToXML(XMLFormatterInfo info)
            {
                XMLFormatter formatter = null;
                formatter = new XMLFormatter("variable", info.processNamespace);
                formatter.AddAttribute("name", name);

                // Exactly one of element, messageType or type is written, chosen by the runtime
                // class of type; any other class writes none of them.
                if (type is ElementVarType)
                {
                    ElementVarType e = (ElementVarType) type;
                    formatter.AddAttribute("element", info.getShortName(e.elementType, formatter));
                }
                else if (type is MessageVarType)
                {
                    MessageVarType m = (MessageVarType) type;
                    formatter.AddAttribute("messageType", info.getShortName(m.messageType, formatter));
                }
                else if (type is XsdTypeVarType)
                {
                    XsdTypeVarType x = (XsdTypeVarType) type;
                    formatter.AddAttribute("type", info.getShortName(x.xsdType, formatter));
                }

                // The initializer is rendered as a child element by Assign.handleFrom.
                if (initialFrom != null)
                    formatter.AddContent(Assign.handleFrom(initialFrom, info));
                return formatter.ToXML();
            }
        }
    }
}
