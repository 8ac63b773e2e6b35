/*
 * Represents a reply activity, which keeps both raw names and their resolved objects. ToXML picks
 * one side by info.withWSDL: the bare partner link, operation and variable names without WSDL, or
 * the names of the resolved objects with it. ToLTSFormat builds a single LTS Reply and caches it.
 * It passes the fault only for a fault reply and converts each of the three correlation lists on
 * its own. ToXML writes the correlations, if any, as correlation elements whose initiate value
 * depends on the list they come from.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.LTS.@base;
using Reply = PAT.BPEL.LTS.activity.Reply;
using LTSVariable = PAT.BPEL.LTS.activity.Scope.Variable;

namespace PAT.BPEL.BPELObject.activity
{
    /// <summary>
    /// Answers a request received on the partner link's operation, or sends the fault named by
    /// faultName. Without WSDL only the names are known.
    /// </summary>
    public class OReply : OActivity
    {
        /// <summary>
        /// While this is false, fault is ignored by both the LTS conversion and the XML output.
        /// </summary>
        public bool isFaultReply;
        public XName fault;

        /// <summary>
        /// The raw names, written to XML when there is no WSDL.
        /// </summary>
        public String partnerLinkName;
        public String operationName;
        public String variableName;
        /// <summary>
        /// The resolved counterparts, used when writing with WSDL. That branch reads
        /// partnerLink.name and operation.getName() without a null check, so both must be set
        /// there.
        /// </summary>
        public OPartnerLink partnerLink;
        public MyOperation operation;
        public OScope.Variable variable;
        public XName portType;
        public String messageExchangeId;

        /// <summary>
        /// In the XML the three lists map to initiate="yes", "no" and "join" respectively.
        /// </summary>
        public List<OScope.CorrelationSet> initCorrelations = new List<OScope.CorrelationSet>();
        public List<OScope.CorrelationSet> assertCorrelations = new List<OScope.CorrelationSet>();
        public List<OScope.CorrelationSet> joinCorrelations = new List<OScope.CorrelationSet>();

        public OReply(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        /// <summary>
        /// The LTS reply is also handed to the info, which later binds it to the response tag
        /// of the receive it answers.
        /// </summary>
        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                // A non-fault reply passes null for the fault, so a leftover fault name never
                // reaches the LTS Reply.
                Reply reply = new Reply(partnerLinkName, operationName, variableName,
                    (PAT.BPEL.LTS.other.PartnerLink)info.ToLTSProcess(partnerLink, info), operation,
                    (LTSVariable)info.ToLTSProcess(variable, info), portType, isFaultReply ? fault : null, messageExchangeId,
                    info.ConvertCorrelationSet(initCorrelations, info), info.ConvertCorrelationSet(assertCorrelations, info),
                    info.ConvertCorrelationSet(joinCorrelations, info), new Activity(this, info));
                info.AddReply(reply);
                LTSProcess = reply;
            }
            return LTSProcess;
        }

        /// <summary>
        /// Appends one correlation element per set to xfCorrs, each with the same initiate value.
        /// An empty list adds nothing.
        /// </summary>
        private static void handleCorrelation(XMLFormatter xfCorrs, List<OScope.CorrelationSet> sets, string initiate, string ns)
        {
            foreach (OScope.CorrelationSet set in sets)
            {
                XMLFormatter xf = new XMLFormatter("correlation", ns);
                xf.AddAttribute("set", set.name);
                xf.AddAttribute("initiate", initiate);
                xfCorrs.AddContent(xf.ToXML());
            }
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("reply", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            // The port type is shortened through info relative to xf, and only when one is set.
            if (portType != null) xf.AddAttribute("portType", info.getShortName(portType, xf));
            if (!info.withWSDL)
            {
                xf.AddAttribute("partnerLink", partnerLinkName);
                xf.AddAttribute("operation", operationName);
                if (variableName != null) xf.AddAttribute("variable", variableName);
            }
            else
            {
                xf.AddAttribute("partnerLink", partnerLink.name);
                xf.AddAttribute("operation", operation.getName());
                if (variable != null) xf.AddAttribute("variable", variable.name);
            }
            // faultName is written only when the flag is on and a fault name is present.
            if (isFaultReply && fault != null) xf.AddAttribute("faultName", info.getShortName(fault, xf));
            if (!string.IsNullOrEmpty(messageExchangeId)) xf.AddAttribute("messageExchange", messageExchangeId);
            xf.AddContent(GetStandardElements(info));
            // The correlations element appears only when at least one list is non-empty. The sets
            // go in the order initiating, asserting, joining. Example: init set c1 and join set c2
            // give two correlation elements, c1 with "yes" and c2 with "join".
            if (initCorrelations.Count > 0 || assertCorrelations.Count > 0 || joinCorrelations.Count > 0)
            {
                XMLFormatter xfCorrs = new XMLFormatter("correlations", info.processNamespace);
                handleCorrelation(xfCorrs, initCorrelations, "yes", info.processNamespace);
                handleCorrelation(xfCorrs, assertCorrelations, "no", info.processNamespace);
                handleCorrelation(xfCorrs, joinCorrelations, "join", info.processNamespace);
                xf.AddContent(xfCorrs.ToXML());
            }
            return xf.ToXML();
        }
    }
}
