/*
 * Represents a BPEL eventHandlers block: a list of onEvent handlers and a list of onAlarm
 * handlers, each wrapping one activity, written back as XML. The outer ToXML emits all message
 * events before all alarms, and each handler produces its own element. Event output depends on
 * info.withWSDL. Without WSDL data it writes the stored names; with WSDL data it reads the
 * resolved partner link, operation and variable, and adds typing and correlation elements. The
 * handler's process ID is derived from the IDs of all its events and alarms.
 */
using System;
using System.Collections.Generic;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;
using System.Diagnostics;
using PAT.BPEL.LTS.activity;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using System.Text;
using PAT.BPEL.Synthesis;
using PAT.BPEL.BPELParser.utility;
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS.other
{
    public class EventHandler : Agent
    {
        /// <summary>
        /// Message handlers come first both in ToXML and in the process ID.
        /// </summary>
        public List<Event> onMessages = new List<Event>();
        public List<Alarm> onAlarms = new List<Alarm>();

        public EventHandler(List<Event> onMessages, List<Alarm> onAlarms, Agent agt)
            : base(agt)
        {
            this.onMessages = onMessages;
            this.onAlarms = onAlarms;

            //Init the process ID
            StringBuilder pidTemp = new StringBuilder(50);
            // Example: events E1 and E2 and alarm A1 give the prefix, then E1$E2$$A1$$, then the
            // inherited ID. The extra $ after each list marks the boundary, so one handler placed
            // in the other list yields a different string.
            pidTemp.Append("`43");
            foreach (Event _event in onMessages)
            {
                pidTemp.Append(BPELUtility.GetProcessID(_event));
                pidTemp.Append("$");
            }
            pidTemp.Append("$");
            foreach (Alarm _alarm in onAlarms)
            {
                pidTemp.Append(BPELUtility.GetProcessID(_alarm));
                pidTemp.Append("$");
            }
            pidTemp.Append("$");
            pidTemp.Append(ProcessID);
            ProcessID = DataManager.InitializeProcessID(pidTemp.ToString());
        }

        /// <summary>
        /// Events come before alarms; a handler with both lists empty still yields an empty
        /// eventHandlers element.
        /// </summary>
        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xfEventHandlers = null;
            xfEventHandlers = new XMLFormatter("eventHandlers", info.processNamespace);
            foreach (Event _event in onMessages)
            {
                xfEventHandlers.AddContent(_event.ToXML(info));
            }
            foreach (Alarm _alarm in onAlarms)
            {
                xfEventHandlers.AddContent(_alarm.ToXML(info));
            }
            return xfEventHandlers.ToXML();
        }

        /// <summary>
        /// Timed handler holding for, until and repeatEvery expressions plus the activity it
        /// guards.
        /// </summary>
        public class Alarm : Agent
        {
            public Expression forExpr;
            public Expression untilExpr;
            public Expression repeatExpr;
            public Activity activity;

            public Alarm(Expression forExpr, Expression untilExpr, Expression repeatExpr, Activity activity, Agent agt)
                : base(agt)
            {
                this.forExpr = forExpr;
                this.untilExpr = untilExpr;
                this.repeatExpr = repeatExpr;
                this.activity = activity;
            }

            public override XElement ToXML(XMLFormatterInfo info)
            {
                XMLFormatter xfAlarm = null;
                xfAlarm = new XMLFormatter("onAlarm", info.processNamespace);
                XMLFormatter xfTemp = null;
                // At most one of for and until is written, for taking precedence, followed by
                // repeatEvery when it is set. If all three are
                // null, xfTemp stays null and the next AddContent call throws.
                if (forExpr != null)
                {
                    xfTemp = new XMLFormatter("for", info.processNamespace);
                    // Each expression is cast to XPathExpressionBPEL20 to read its raw XPath text,
                    // so other expression kinds throw InvalidCastException.
                    xfTemp.AddTextContent(((XPathExpressionBPEL20)forExpr).xpath);
                }
                else if (untilExpr != null)
                {
                    xfTemp = new XMLFormatter("until", info.processNamespace);
                    xfTemp.AddTextContent(((XPathExpressionBPEL20)untilExpr).xpath);
                }
                if (repeatExpr != null)
                {
                    // Because xfTemp is reused for repeatEvery, a pending for or until element is
                    // added to the alarm first, which gives for or until followed by repeatEvery
                    // in the output.
                    if (xfTemp != null) xfAlarm.AddContent(xfTemp.ToXML());
                    xfTemp = new XMLFormatter("repeatEvery", info.processNamespace);
                    xfTemp.AddTextContent(((XPathExpressionBPEL20)repeatExpr).xpath);
                }
                xfAlarm.AddContent(xfTemp.ToXML());
                // The guarded activity always comes after the timing elements.
                xfAlarm.AddContent(this.activity.ToXML(info));
                return xfAlarm.ToXML();
            }
        }

        /// <summary>
        /// Message handler; it extends Scope, from which it takes the activity written inside its
        /// onEvent element.
        /// </summary>
        public class Event : Scope
        {
            private CorrelationSet matchCorrelation;
            private CorrelationSet joinCorrelation;

            public PartnerLink partnerLink;
            public MyOperation operation;
            public Variable variable;
            public string partnerLinkName;
            public string operationName;
            public string variableName;
            /// <summary>
            /// Correlation sets are grouped by how they are written: init sets with initiate=yes,
            /// match sets with no, and join sets with join.
            /// </summary>
            public List<CorrelationSet> initCorrelations = new List<CorrelationSet>();
            public List<CorrelationSet> matchCorrelations = new List<CorrelationSet>();
            public List<CorrelationSet> joinCorrelations = new List<CorrelationSet>();
            public string messageExchangeId = "";
            public string route = "one"; //one or any


            public Event(List<CorrelationSet> initCorrelations, List<CorrelationSet> matchCorrelations, CorrelationSet matchCorrelation, List<CorrelationSet> joinCorrelations, CorrelationSet joinCorrelation, PartnerLink partnerLink, MyOperation operation, Variable variable, string partnerLinkName, string operationName, string variableName, string messageExchangeId, string route, Scope s)
                : base(s)
            {
                this.initCorrelations = initCorrelations;
                this.matchCorrelations = matchCorrelations;
                this.matchCorrelation = matchCorrelation;
                this.joinCorrelations = joinCorrelations;
                this.joinCorrelation = joinCorrelation;
                this.partnerLink = partnerLink;
                this.operation = operation;
                this.variable = variable;
                this.partnerLinkName = partnerLinkName;
                this.operationName = operationName;
                this.variableName = variableName;
                this.messageExchangeId = messageExchangeId;
                this.route = route;
            }

            public override XElement ToXML(XMLFormatterInfo info)
            {
                XMLFormatter xfOnMessage = null;
                xfOnMessage = new XMLFormatter("onEvent", info.processNamespace);
                //If we don't have the WSDL mode, we just use the names as original not use the actual references
                if (!info.withWSDL)
                {
                    // Without WSDL data only the three stored names are written, and no typing or
                    // correlation elements appear.
                    xfOnMessage.AddAttribute("partnerLink", partnerLinkName);
                    xfOnMessage.AddAttribute("operation", operationName);
                    xfOnMessage.AddAttribute("variable", variableName);
                }
                else
                {
                    xfOnMessage.AddAttribute("partnerLink", partnerLink.name);
                    xfOnMessage.AddAttribute("operation", operation.getName());
                    // A null variable means no variable, element or messageType attribute is
                    // written.
                    if (variable != null)
                    {
                        xfOnMessage.AddAttribute("variable", variable.name);
                        VarType varType = variable.type;
                        // An element-typed variable gets an element attribute and a message-typed
                        // one gets a messageType attribute, each a prefixed short name from info.
                        // Any other type fails the debug assertion and writes neither.
                        if (varType is ElementVarType)
                        {
                            ElementVarType elementType = (ElementVarType)varType;
                            xfOnMessage.AddAttribute("element", info.getShortName(elementType.elementType, xfOnMessage));
                        }
                        else if (varType is MessageVarType)
                        {
                            MessageVarType mType = (MessageVarType)varType;
                            xfOnMessage.AddAttribute("messageType", info.getShortName(mType.messageType, xfOnMessage));
                        }
                        else { Debug.Assert(false, "type error"); }
                    }
                    // The correlations wrapper is added only when at least one list is non-empty,
                    // so an event without correlations has no empty correlations element.
                    if ((initCorrelations.Count > 0) || (matchCorrelations.Count > 0) || (joinCorrelations.Count > 0))
                    {
                        XMLFormatter xfCorrs = new XMLFormatter("correlations", info.processNamespace);
                        // The order is fixed: all initiating sets, then matching sets, then
                        // joining sets.
                        handleCorrelation(xfCorrs, initCorrelations, "yes", info.processNamespace);
                        handleCorrelation(xfCorrs, matchCorrelations, "no", info.processNamespace);
                        handleCorrelation(xfCorrs, joinCorrelations, "join", info.processNamespace);

                        xfOnMessage.AddContent(xfCorrs.ToXML());
                    }
                }
                // The handler's activity is always written last, after any correlations.
                xfOnMessage.AddContent(this.activity.ToXML(info));
                return xfOnMessage.ToXML();
            }

            /// <summary>
            /// Appends one correlation element per set, each naming the set and carrying the given
            /// initiate value; an empty list adds nothing.
            /// </summary>
            public void handleCorrelation(XMLFormatter xfCorrs, List<CorrelationSet> set, string initiate, string ns)
            {
                XMLFormatter xfCorr;
                foreach (CorrelationSet corr in set)
                {
                    xfCorr = new XMLFormatter("correlation", ns);
                    xfCorr.AddAttribute("set", corr.name);
                    xfCorr.AddAttribute("initiate", initiate);
                    xfCorrs.AddContent(xfCorr.ToXML());
                }
            }
        }
    }
}
