/*
 * Models a BPEL eventHandlers block as a list of onEvent message handlers and a list of onAlarm
 * timer handlers, and converts it both to LTS process objects and to XML. ToLTSFormat passes each
 * child through info.ToLTSProcess, casts the results to the LTS EventHandler.Event and
 * EventHandler.Alarm types, and wraps them in one EventHandler. Each ToLTSFormat here stores its
 * result in LTSProcess and returns that stored object on later calls, so one source object maps to
 * one LTS object. ToXML writes an eventHandlers element holding every onEvent child before every
 * onAlarm child, and each child renders its own element and activity.
 */
using System.Collections.Generic;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.other;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.LTS.activity;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.expression;

namespace PAT.BPEL.BPELObject.misc
{

    public class OEventHandler : OAgent
    {
        /// <summary>
        /// Message handlers, converted and written in list order; an empty list yields an
        /// EventHandler with no events and no onEvent elements.
        /// </summary>
        public List<OEvent> onMessages = new List<OEvent>();
        /// <summary>
        /// Timer handlers, converted and written after all message handlers.
        /// </summary>
        public List<OAlarm> onAlarms = new List<OAlarm>();

        public OEventHandler(OProcess owner)
            : base(owner)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            // Conversion runs only on the first call; later calls skip the loops and return the
            // stored EventHandler.
            if (this.LTSProcess == null)
            {
                List<EventHandler.Event> events = new List<global::PAT.BPEL.LTS.other.EventHandler.Event>();


                List<EventHandler.Alarm> alarms = new List<global::PAT.BPEL.LTS.other.EventHandler.Alarm>();

                foreach (OEvent oevent in this.onMessages)
                {
                    // The cast assumes info.ToLTSProcess returns an EventHandler.Event for an
                    // OEvent; any other result throws InvalidCastException.
                    events.Add((EventHandler.Event)info.ToLTSProcess(oevent, info));
                }
                foreach (OAlarm oalarm in this.onAlarms)
                {
                    alarms.Add((EventHandler.Alarm)info.ToLTSProcess(oalarm, info));
                }

                // The Agent built from this object and info is passed as the handler's base data.
                EventHandler eventHandler = new EventHandler(events, alarms, new Agent(this, info));

                this.LTSProcess = eventHandler;
            }
            return this.LTSProcess;
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xfEventHandlers = null;

            xfEventHandlers = new XMLFormatter("eventHandlers", info.processNamespace);

            foreach (OEvent onMessage in this.onMessages)
            {
                xfEventHandlers.AddContent(onMessage.ToXML(info));
            }

            foreach (OAlarm onAlarm in this.onAlarms)
            {
                xfEventHandlers.AddContent(onAlarm.ToXML(info));
            }

            return xfEventHandlers.ToXML();
        }

        /// <summary>
        /// One onAlarm handler: a timing expression chosen from for, until or repeatEvery, plus the
        /// activity run when it fires.
        /// </summary>
        public class OAlarm : OAgent
        {
            /// <summary>
            /// Relative delay expression; when set, it is written instead of untilExpr.
            /// </summary>
            public OExpression forExpr;
            public OExpression untilExpr;
            /// <summary>
            /// Repeat interval; it can stand alone or follow for or until.
            /// </summary>
            public OExpression repeatExpr;
            public OActivity activity;

            public OAlarm(OProcess owner)
                : base(owner)
            {
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (this.LTSProcess == null)
                {
                    // All three timing expressions and the activity go through info.ToLTSProcess
                    // whether set or not, and the alarm gets its own Agent built from this object.
                    this.LTSProcess = new EventHandler.Alarm(
                        (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(this.forExpr, info),
                        (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(this.untilExpr, info),
                        (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(this.repeatExpr, info),
                        (PAT.BPEL.LTS.@base.Activity)info.ToLTSProcess(this.activity, info), new PAT.BPEL.LTS.@base.Agent(this, info));
                }
                return this.LTSProcess;
            }

            public override XElement ToXML(XMLFormatterInfo info)
            {
                XMLFormatter xfOnAlarm = null;

                xfOnAlarm = new XMLFormatter("onAlarm", info.processNamespace);

                // At most one of for and until is written (for takes precedence), followed by
                // repeatEvery when present. If all three are null, xfMatch stays null and the call
                // after this throws.
                XMLFormatter xfMatch = null;
                if (this.forExpr != null)
                {
                    xfMatch = new XMLFormatter("for", info.processNamespace);
                    // Each timing expression must be an OXPath10ExpressionBPEL20, because only its
                    // xpath text is written; any other subtype throws InvalidCastException.
                    xfMatch.AddTextContent(((OXPath10ExpressionBPEL20)this.forExpr).xpath);
                }
                else if (this.untilExpr != null)
                {
                    xfMatch = new XMLFormatter("until", info.processNamespace);
                    xfMatch.AddTextContent(((OXPath10ExpressionBPEL20)this.untilExpr).xpath);
                }
                else if (this.repeatExpr != null)
                {
                    xfMatch = new XMLFormatter("repeatEvery", info.processNamespace);
                    xfMatch.AddTextContent(((OXPath10ExpressionBPEL20)this.repeatExpr).xpath);
                }
                xfOnAlarm.AddContent(xfMatch.ToXML());
                // This adds a second element only when repeatExpr follows for or until. For
                // example, with forExpr and repeatExpr set the output is for then repeatEvery,
                // while with only repeatExpr set the first branch above already wrote repeatEvery
                // and this test is false, so it is not written twice.
                if (this.repeatExpr != null && (this.forExpr != null || this.untilExpr != null))
                {
                    XMLFormatter xfRepeat = new XMLFormatter("repeatEvery", info.processNamespace);
                    xfRepeat.AddTextContent(((OXPath10ExpressionBPEL20)this.repeatExpr).xpath);
                    xfOnAlarm.AddContent(xfRepeat.ToXML());
                }

                // The activity is written last, after the timing elements.
                xfOnAlarm.AddContent(activity.ToXML(info));

                return xfOnAlarm.ToXML();
            }
        }

        /// <summary>
        /// One onEvent handler, built on OScope so it carries scope data around its activity, plus
        /// the partner link, operation, message variable and correlations it receives on.
        /// </summary>
        public class OEvent : OScope
        {
            private CorrelationSet matchCorrelation;
            private CorrelationSet joinCorrelation;
            public OPartnerLink partnerLink;
            public PAT.BPEL.BPELParser.utility.MyOperation operation;
            /// <summary>
            /// Resolved message variable; it may be null, in which case no variable or type
            /// attribute is written.
            /// </summary>
            public OScope.Variable variable;
            /// <summary>
            /// The three lists feed the correlation element, each with its own initiate value: yes,
            /// no and join.
            /// </summary>
            public List<CorrelationSet> initCorrelations = new List<CorrelationSet>();
            public List<CorrelationSet> matchCorrelations = new List<CorrelationSet>();
            public List<CorrelationSet> joinCorrelations = new List<CorrelationSet>();
            /// <summary>
            /// Passed unchanged into the LTS Event; it is an empty string unless set elsewhere.
            /// </summary>
            public string messageExchangeId = "";
            /// <summary>
            /// Passed unchanged into the LTS Event; it starts as "one".
            /// </summary>
            public string route = "one";
            /// <summary>
            /// These plain names are written to XML when info.withWSDL is false, where the resolved
            /// objects are not used.
            /// </summary>
            public string partnerLinkName;
            public string operationName;
            public string variableName;

            /// <summary>
            /// Joins the partner link id and the operation name with a dot; for example, id "pl"
            /// and operation "op" give "pl.op". Both partnerLink and operation must be set, or this
            /// throws NullReferenceException.
            /// </summary>
            public string getCorrelatorId()
            {
                return partnerLink.getId() + "." + this.operation.getName();
            }
            public OEvent(OProcess owner, OActivity parent)
                : base(owner, parent)
            {
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (this.LTSProcess == null)
                {
                    // Lists pass through info.ConvertCorrelationSet and single objects through
                    // info.ToLTSProcess with casts to their LTS types, while the operation object
                    // and the name strings are passed unchanged. A new Scope built from this
                    // object is the event's base.
                    this.LTSProcess = new PAT.BPEL.LTS.other.EventHandler.
                        Event(info.ConvertCorrelationSet(this.initCorrelations, info)
                        , info.ConvertCorrelationSet(this.matchCorrelations, info), (Scope.CorrelationSet)info.ToLTSProcess(this.matchCorrelation, info)
                        , info.ConvertCorrelationSet(this.joinCorrelations, info), (Scope.CorrelationSet)info.ToLTSProcess(this.joinCorrelation, info),
                        (PAT.BPEL.LTS.other.PartnerLink)info.ToLTSProcess(partnerLink, info), operation,
                        (Scope.Variable)info.ToLTSProcess(variable, info), this.partnerLinkName, this.operationName, this.variableName, this.messageExchangeId, this.route,
                        new Scope(this, info));
                }
                return this.LTSProcess;
            }

            public override XElement ToXML(XMLFormatterInfo info)
            {
                XMLFormatter xfOnEvent = null;

                xfOnEvent = new XMLFormatter("onEvent", info.processNamespace);
                // Without WSDL, only the stored name strings are written, and correlations are
                // left out entirely.
                if (!info.withWSDL)
                {
                    xfOnEvent.AddAttribute("partnerLink", this.partnerLinkName);
                    xfOnEvent.AddAttribute("operation", this.operationName);
                    xfOnEvent.AddAttribute("variable", this.variableName);
                }
                else
                {
                    // With WSDL, the names come from the resolved objects, so partnerLink and
                    // operation must be set here.
                    xfOnEvent.AddAttribute("partnerLink", this.partnerLink.name);
                    xfOnEvent.AddAttribute("operation", this.operation.getName());
                    if (this.variable != null)
                    {
                        xfOnEvent.AddAttribute("variable", this.variable.name);
                        var variableType = this.variable.type;
                        // An element-typed variable gets an element attribute and a message-typed
                        // variable gets a messageType attribute; each value is shortened by
                        // info.getShortName against this element. Any other type adds neither.
                        if (variableType is PAT.BPEL.BPELObject.expression.OElementVarType)
                        {
                            PAT.BPEL.BPELObject.expression.OElementVarType vartype = (PAT.BPEL.BPELObject.expression.OElementVarType)variableType;
                            xfOnEvent.AddAttribute("element", info.getShortName(vartype.elementType, xfOnEvent));
                        }
                        else if (variableType is PAT.BPEL.BPELObject.expression.OMessageVarType)
                        {
                            PAT.BPEL.BPELObject.expression.OMessageVarType vartype = (PAT.BPEL.BPELObject.expression.OMessageVarType)variableType;
                            xfOnEvent.AddAttribute("messageType", info.getShortName(vartype.messageType, xfOnEvent));
                        }
                    }

                    // The correlations element is written only when at least one of the three
                    // lists has entries.
                    if (this.initCorrelations.Count > 0 ||
                        this.matchCorrelations.Count > 0 ||
                        this.joinCorrelations.Count > 0)
                    {
                        XMLFormatter xfCorrs = new XMLFormatter("correlations", info.processNamespace);
                        // Order is fixed: initiating sets first, then matching, then joining.
                        handleCorrelation(xfCorrs, this.initCorrelations, "yes", info.processNamespace);
                        handleCorrelation(xfCorrs, this.matchCorrelations, "no", info.processNamespace);
                        handleCorrelation(xfCorrs, this.joinCorrelations, "join", info.processNamespace);
                        xfOnEvent.AddContent(xfCorrs.ToXML());
                    }
                }
                // The scope's activity is written after the attributes and correlations.
                xfOnEvent.AddContent(activity.ToXML(info));

                return xfOnEvent.ToXML();
            }

            /// <summary>
            /// Appends one correlation element per set, with its name and the given initiate value;
            /// an empty list adds nothing.
            /// </summary>
            public void handleCorrelation(XMLFormatter xfCorrs, List<CorrelationSet> set, string initiate, string ns)
            {
                foreach (CorrelationSet cSet in set)
                {
                    XMLFormatter xfCorr = new XMLFormatter("correlation", ns);
                    xfCorr.AddAttribute("set", cSet.name);
                    xfCorr.AddAttribute("initiate", initiate);
                    xfCorrs.AddContent(xfCorr.ToXML());
                }
            }
        }
    }
}
