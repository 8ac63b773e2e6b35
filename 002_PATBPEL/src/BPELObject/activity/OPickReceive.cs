/*
 * Models a BPEL pick or receive activity as a list of message handlers plus a list of alarm
 * handlers, and turns it into either an LTS process object or an XML element. ToLTSFormat converts
 * each OnMessage and OnAlarm through info.ToLTSProcess, builds one LTS PickReceive, registers
 * response time tags and parameters on info, and caches the result in LTSProcess. ToXML writes a
 * receive element when there is one handler flagged isReceive, and a pick element with onMessage
 * and onAlarm children otherwise. handleMessage and handleCorrelation fill in the attributes and
 * correlation children that both XML forms share. The nested OnAlarm and OnMessage classes use the
 * same convert-once-and-cache pattern.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELObject.activity;

namespace PAT.BPEL.BPELObject.activity
{
    public class OPickReceive : OActivity
    {
        /// <summary>
        /// Used twice: passed to the LTS PickReceive constructor, and written as the createInstance
        /// attribute through info.convertYesNo in both XML forms.
        /// </summary>
        public bool createInstanceFlag;


        /// <summary>
        /// List order is kept in both outputs; a list holding exactly one entry with isReceive set
        /// is what selects the receive element in ToXML.
        /// </summary>
        public List<OnMessage> onMessages = new List<OPickReceive.OnMessage>();

        /// <summary>
        /// Only the pick form of ToXML writes these; when the receive form is chosen, alarms are
        /// not written to XML.
        /// </summary>
        public List<OnAlarm> onAlarms = new List<OPickReceive.OnAlarm>();

        #region Constructor

        public OPickReceive(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }
        #endregion

        #region Convert into LTS structure (Format 1)
        
        /// <summary>
        /// The work runs only while LTSProcess is null, so response time tags and parameters are
        /// added to info on the first call only; later calls return the cached object and leave
        /// info unchanged.
        /// </summary>
        public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                // Each handler is converted through info and cast; the cast throws
                // InvalidCastException if info returns an object of another type.
                List<PAT.BPEL.LTS.activity.PickReceive.OnMessage> lts_onMessages = new List<PAT.BPEL.LTS.activity.PickReceive.OnMessage>();
                foreach (OnMessage onMessage in onMessages)
                {
                    lts_onMessages.Add((PAT.BPEL.LTS.activity.PickReceive.OnMessage)info.ToLTSProcess(onMessage, info));
                }

                List< PAT.BPEL.LTS.activity.PickReceive.OnAlarm> lts_onAlarm = new List<PAT.BPEL.LTS.activity.PickReceive.OnAlarm>();
                foreach (OnAlarm onAlarm in onAlarms)
                {
                    lts_onAlarm.Add((PAT.BPEL.LTS.activity.PickReceive.OnAlarm)info.ToLTSProcess(onAlarm, info));
                }
                // The last argument is a base LTS Activity built from this object and info; it is
                // passed together with the converted handler lists and the createInstance flag.
                PAT.BPEL.LTS.activity.PickReceive pr = new PAT.BPEL.LTS.activity.PickReceive(lts_onMessages, lts_onAlarm, createInstanceFlag, new PAT.BPEL.LTS.@base.Activity(this,info));

                //add the response time tag parameter
                foreach(PAT.BPEL.LTS.activity.PickReceive.OnMessage onMessage in pr.onMessages){
                    // Tags are taken from pr.onMessages, the converted LTS handlers, not from this
                    // object's source handlers.
                    info.AddResponseTimeTag(onMessage);
                }

                // AddRange appends, so this step runs after the tags are registered, and the cache
                // check above keeps it from running a second time for the same activity.
                info.ResponseTimeParameters.AddRange(pr.GetResponseTimeParameters());
             
                // Storing the result makes the null check at the top skip all conversion and
                // registration on later calls.
                LTSProcess = pr;
            }
            return LTSProcess;
        }

        #endregion

        #region Convert into XML structure

        //You can change this part of code to change how this construct should output XML
        public void handleMessage(XMLFormatter xf, OnMessage msg, BPELParser.formatter.XMLFormatterInfo info)
        {
            // portType is optional and is written as a short name that info derives with this
            // formatter.
            if (msg.portType != null)
                xf.AddAttribute("portType", info.getShortName(msg.portType, xf));

            // Without WSDL the plain names stored on the handler are written; with WSDL the
            // resolved objects are used, so partnerLink and operation must be non-null there or a
            // NullReferenceException results, while the variable stays optional in both modes.
            if (!info.withWSDL)
            {
                xf.AddAttribute("partnerLink", msg.partnerLinkName);
                xf.AddAttribute("operation", msg.operationName);
                if (msg.variableName != null)
                    xf.AddAttribute("variable", msg.variableName);
            }
            else
            {
                xf.AddAttribute("partnerLink", msg.partnerLink.name);
                xf.AddAttribute("operation", msg.operation.getName());
                if (msg.variable != null)
                    xf.AddAttribute("variable", msg.variable.name);
            }
            if (msg.responseTimeTag != null)
            {
                // The tag goes into the BPEL extension namespace as a qualified attribute rather
                // than a plain BPEL attribute.
                XName custom_attribute = XName.Get("responseTimeTag", PAT.BPEL.Utility.BPELConstant.BPELExtensionNamespace);
                xf.AddAttribute(custom_attribute, msg.responseTimeTag);
            }

            // The correlations element is created only when at least one list has entries; e.g.
            // one init set and two empty lists give a single correlation child with
            // initiate="yes".
            if (msg.initCorrelations.Count > 0 || msg.matchCorrelations.Count > 0 || msg.joinCorrelations.Count > 0)
            {
                XMLFormatter xfCorrs = new XMLFormatter("correlations", info.processNamespace);

                // Call order fixes the output order: initiating sets ("yes"), then matching
                // ("no"), then join ("join").
                handleCorrelation(xfCorrs, msg.initCorrelations, "yes", info.processNamespace);
                handleCorrelation(xfCorrs, msg.matchCorrelations, "no", info.processNamespace);
                handleCorrelation(xfCorrs, msg.joinCorrelations, "join", info.processNamespace);

                xf.AddContent(xfCorrs.ToXML());
            }
        }

        /// <summary>
        /// Adds one correlation child per set, carrying the set name and the given initiate value;
        /// an empty list adds nothing.
        /// </summary>
        public void handleCorrelation(XMLFormatter xfCorrs, List<OScope.CorrelationSet> set, String initiate, String ns)
        {
            XMLFormatter xfCorr;
            foreach (var cor in set)
            {
                xfCorr = new XMLFormatter("correlation", ns);
                xfCorr.AddAttribute("set", cor.name);
                xfCorr.AddAttribute("initiate", initiate);

                xfCorrs.AddContent(xfCorr.ToXML());
            }
        }
        public override XElement ToXML(XMLFormatterInfo info)
        {
            // One handler with isReceive gives receive; two handlers give pick even if one has
            // isReceive set, and an empty list also gives a pick with no onMessage children.
            if (onMessages.Count == 1 && onMessages[0].isReceive)
            {
                XMLFormatter xf = new XMLFormatter("receive", info.processNamespace);
                xf.AddAttribute(GetStandardAttribute(info));
                xf.AddAttribute("createInstance", info.convertYesNo(createInstanceFlag));

                handleMessage(xf, onMessages[0], info);
                // In the receive form the standard elements follow the correlations, while in the
                // pick form they are added before any handler.
                xf.AddContent(GetStandardElements(info));

                return xf.ToXML();
            }
            else
            {
                XMLFormatter xf = new XMLFormatter("pick", info.processNamespace);
                xf.AddAttribute(GetStandardAttribute(info));
                xf.AddAttribute("createInstance", info.convertYesNo(createInstanceFlag));
                xf.AddContent(GetStandardElements(info));

                foreach (OnMessage onMessage in onMessages)
                {
                    XMLFormatter xfOnMsg = new XMLFormatter("onMessage", info.processNamespace);

                    handleMessage(xfOnMsg, onMessage, info);

                    // Each handler's activity is nested after its attributes and correlations, so
                    // activity must be non-null.
                    xfOnMsg.AddContent(onMessage.activity.ToXML(info));

                    xf.AddContent(xfOnMsg.ToXML());
                }

                foreach (OnAlarm onAlarm in onAlarms)
                {
                    XMLFormatter xfOnAm = new XMLFormatter("onAlarm", info.processNamespace);

                    // for is checked first, so when both expressions are set only for is written;
                    // when neither is set the onAlarm holds only its activity.
                    if (onAlarm.forExpr != null)
                    {
                        XMLFormatter duration = new XMLFormatter("for", info.processNamespace);
                        duration.AddTextContent(OExpression.GetExpressionXPath(onAlarm.forExpr));
                        xfOnAm.AddContent(duration.ToXML());
                    }
                    else if (onAlarm.untilExpr != null)
                    {
                        XMLFormatter deadline = new XMLFormatter("until", info.processNamespace);
                        deadline.AddTextContent(OExpression.GetExpressionXPath(onAlarm.untilExpr));
                        xfOnAm.AddContent(deadline.ToXML());
                    }
                    xfOnAm.AddContent(onAlarm.activity.ToXML(info));
                    xf.AddContent(xfOnAm.ToXML());
                }
                return xf.ToXML();
            }
        }
        #endregion

        #region OnAlarm
        /// <summary>
        /// One timed branch: an activity run when the alarm fires, with either a duration (for) or
        /// a deadline (until) expression.
        /// </summary>
        public class OnAlarm : OBase
        {
            public OActivity activity;
            public OExpression forExpr;
            public OExpression untilExpr;

            public OnAlarm(OProcess owner)
                : base(owner)
            {
            }
            /// <summary>
            /// Converts the activity and both expressions through info, passing each result cast to
            /// its LTS type, and caches the result in LTSProcess.
            /// </summary>
            public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                {
                    PAT.BPEL.LTS.activity.PickReceive.OnAlarm lts_onAlarm = new PAT.BPEL.LTS.activity.PickReceive.OnAlarm((PAT.BPEL.LTS.@base.Activity)info.ToLTSProcess(activity, info),
                        (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(forExpr, info), (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(untilExpr, info));

                    LTSProcess = lts_onAlarm;
                }
                return LTSProcess;
            }
        }
        #endregion

        #region OnMessage
        /// <summary>
        /// One message branch: correlation sets, the partner link and operation as both objects and
        /// names, the target variable and the activity to run.
        /// </summary>
        public class OnMessage : OBase
        {

            /// <summary>
            /// Written with initiate="yes" in XML.
            /// </summary>
            public List<OScope.CorrelationSet> initCorrelations = new List<OScope.CorrelationSet>();


            /// <summary>
            /// Written with initiate="no" in XML.
            /// </summary>
            public List<OScope.CorrelationSet> matchCorrelations = new List<OScope.CorrelationSet>();

            private OScope.CorrelationSet matchCorrelation;


            public List<OScope.CorrelationSet> joinCorrelations = new List<OScope.CorrelationSet>();

            private OScope.CorrelationSet joinCorrelation;

            /// <summary>
            /// The resolved objects are used in WSDL mode and by getCorrelatorId; the name fields
            /// below are what XML uses without WSDL.
            /// </summary>
            public OPartnerLink partnerLink;
            public MyOperation operation;

            public String partnerLinkName;
            public String operationName;
            public String variableName;
            public String responseTimeTag;

            public OScope.Variable variable;

            public OActivity activity;

            public double blockRate;

            //For recovering XML format later
            //receive or onMessage
            public bool isReceive;
            public XName portType;

            /// <summary>
            /// Defaults to an empty string and is passed unchanged to the LTS handler.
            /// </summary>
            public String messageExchangeId = "";

            /// <summary>
            /// Defaults to "one" and is passed unchanged to the LTS handler.
            /// </summary>
            public String route = "one"; 

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="owner"></param>
            public OnMessage(OProcess owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Joins the partner link id and operation name with a dot, e.g. id "pl1" and operation
            /// "order" give "pl1.order"; both objects must be non-null.
            /// </summary>
            public string getCorrelatorId()
            {
                return partnerLink.getId() + "." + operation.getName();
            }

            /// <summary>
            /// Converts the three correlation lists through ConvertCorrelationSet and the single
            /// sets, partner link, variable and activity through ToLTSProcess; operation and the
            /// name fields are passed as they are, and the result is cached in LTSProcess.
            /// </summary>
            public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                {
                    List<PAT.BPEL.LTS.activity.Scope.CorrelationSet> lts_CorrelationSetInit = info.ConvertCorrelationSet(initCorrelations, info);
                    List<PAT.BPEL.LTS.activity.Scope.CorrelationSet> lts_CorrelationSetMatch = info.ConvertCorrelationSet(matchCorrelations, info);
                    List<PAT.BPEL.LTS.activity.Scope.CorrelationSet> lts_CorrelationSetJoin = info.ConvertCorrelationSet(joinCorrelations, info);

                    PAT.BPEL.LTS.activity.Scope.CorrelationSet lts_matchCorrelationSet = (PAT.BPEL.LTS.activity.Scope.CorrelationSet)info.ToLTSProcess(matchCorrelation, info);
                    PAT.BPEL.LTS.activity.Scope.CorrelationSet lts_joinCorrelationSet = (PAT.BPEL.LTS.activity.Scope.CorrelationSet)info.ToLTSProcess(joinCorrelation, info);
                    PAT.BPEL.LTS.other.PartnerLink lts_partnerLink = (PAT.BPEL.LTS.other.PartnerLink)info.ToLTSProcess(partnerLink, info);
                    PAT.BPEL.LTS.activity.Scope.Variable lts_variable = (PAT.BPEL.LTS.activity.Scope.Variable)info.ToLTSProcess(variable, info);
                    PAT.BPEL.LTS.@base.Activity lts_activity = (PAT.BPEL.LTS.@base.Activity)info.ToLTSProcess(activity, info);

                    PAT.BPEL.LTS.activity.PickReceive.OnMessage lts_onMessage = new PAT.BPEL.LTS.activity.PickReceive.OnMessage(lts_CorrelationSetInit, lts_CorrelationSetMatch, lts_matchCorrelationSet, lts_CorrelationSetJoin, lts_joinCorrelationSet, lts_partnerLink, operation,
                        partnerLinkName, operationName, variableName, responseTimeTag, lts_variable, lts_activity, isReceive, portType,messageExchangeId, route, 0);
                    LTSProcess = lts_onMessage;
                }
                return LTSProcess;
            }
        }
        #endregion
    }
}
