/*
 * Models a BPEL invoke activity after parsing. It holds the names read from the source document,
 * the resolved partner link, variables, operation and port type, and six correlation-set lists
 * split by kind (init, assert, join) and by direction (input, output). ToLTSFormat converts the
 * references and lists through LTSFormatterInfo into one cached LTS Invoke and registers that
 * Invoke's response time parameter with info. ToXML rebuilds an invoke element, taking names
 * either from the raw strings or from the resolved objects depending on info.withWSDL. It also
 * folds each input/output pair of lists into correlation elements that carry a pattern attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser;

namespace PAT.BPEL.BPELObject.activity
{
public class OInvoke : PAT.BPEL.BPELObject.@base.OActivity
{
    /// <summary>
    /// Raw names, used for the XML attributes when info.withWSDL is false; the resolved fields
    /// below are used when it is true.
    /// </summary>
    public string partnerLinkName;
    public string operationName;
    public string inputVarName;
    public string outputVarName;
    public PAT.BPEL.BPELObject.misc.OPartnerLink partnerLink;
    public PAT.BPEL.BPELObject.activity.OScope.Variable inputVar; //local input variable
    public PAT.BPEL.BPELObject.activity.OScope.Variable outputVar; //local output variable
    public PAT.BPEL.BPELParser.utility.MyOperation operation;
    public System.Xml.Linq.XName portType;
    public double blockRate;

    /// <summary>
    /// Correlation sets per kind and direction. ToXML merges each Input/Output pair into request,
    /// response or request-response patterns, so a set listed in both lists of a pair is written
    /// once.
    /// </summary>
    public List<OScope.CorrelationSet> initCorrelationsInput = new List<OScope.CorrelationSet>();

    public List<OScope.CorrelationSet> initCorrelationsOutput = new List<OScope.CorrelationSet>();
    public List<OScope.CorrelationSet> assertCorrelationsInput = new List<OScope.CorrelationSet>();
    public List<OScope.CorrelationSet> assertCorrelationsOutput = new List<OScope.CorrelationSet>();
    public List<OScope.CorrelationSet> joinCorrelationsInput = new List<OScope.CorrelationSet>();
    public List<OScope.CorrelationSet> joinCorrelationsOutput = new List<OScope.CorrelationSet>();

    public OInvoke(PAT.BPEL.BPELObject.OProcess owner, PAT.BPEL.BPELObject.@base.OActivity parent)
    : base(owner, parent)
    {
    }

    public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(PAT.BPEL.BPELParser.formatter.LTSFormatterInfo info)
    {
        //when serialized, many LTSProcesses will be null
        if (LTSProcess == null)
        {
            PAT.BPEL.LTS.other.PartnerLink LTSPartnerLink = (PAT.BPEL.LTS.other.PartnerLink)info.ToLTSProcess(partnerLink, info);
            PAT.BPEL.LTS.activity.Scope.Variable LTSinputVar = (PAT.BPEL.LTS.activity.Scope.Variable)info.ToLTSProcess(inputVar, info);
            PAT.BPEL.LTS.activity.Scope.Variable LTSoutputVar = (PAT.BPEL.LTS.activity.Scope.Variable)info.ToLTSProcess(outputVar, info);
            List<PAT.BPEL.LTS.activity.Scope.CorrelationSet> LTSinitCorrelationsInput = info.ConvertCorrelationSet(initCorrelationsInput, info);
            List<PAT.BPEL.LTS.activity.Scope.CorrelationSet> LTSinitCorrelationsOutput = info.ConvertCorrelationSet(initCorrelationsOutput, info);
            List<PAT.BPEL.LTS.activity.Scope.CorrelationSet> LTSassertCorrelationsInput = info.ConvertCorrelationSet(assertCorrelationsInput, info);
            List<PAT.BPEL.LTS.activity.Scope.CorrelationSet> LTSassertCorrelationsOutput = info.ConvertCorrelationSet(assertCorrelationsOutput, info);
            List<PAT.BPEL.LTS.activity.Scope.CorrelationSet> LTSjoinCorrelationsInput = info.ConvertCorrelationSet(joinCorrelationsInput, info);
            List<PAT.BPEL.LTS.activity.Scope.CorrelationSet> LTSjoinCorrelationsOutput = info.ConvertCorrelationSet(joinCorrelationsOutput, info);
            // The LTS Invoke is always created here with a block time of 0 and status Ready.
            byte _blockTime;
            _blockTime = 0;
            PAT.BPEL.LTS.activity.Invoke o = new PAT.BPEL.LTS.activity.Invoke(partnerLinkName, operationName, inputVarName, outputVarName, LTSPartnerLink, LTSinputVar, LTSoutputVar,
           operation, portType, PAT.BPEL.LTS.activity.Invoke.Status.Ready /* status */, LTSinitCorrelationsInput, LTSinitCorrelationsOutput, LTSassertCorrelationsInput, LTSassertCorrelationsOutput, LTSjoinCorrelationsInput, LTSjoinCorrelationsOutput,
           _blockTime, new PAT.BPEL.LTS.@base.Activity(this, info));

            // This runs only on the first conversion because of the LTSProcess cache, so each
            // invoke adds one parameter to info.ResponseTimeParameters however often it is
            // converted.
            info.ResponseTimeParameters.Add(o.ResponseTimeParameter); // record all response time parameters
            LTSProcess = o;
        }
        return LTSProcess;
    }

    public override System.Xml.Linq.XElement ToXML(XMLFormatterInfo info)
    {
        PAT.BPEL.BPELParser.formatter.XMLFormatter f = new PAT.BPEL.BPELParser.formatter.XMLFormatter("invoke", info.processNamespace);
        // correlations:
        HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> allCorrelationsPatternRequestResponse = new HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet>(initCorrelationsInput);
        // Sets present in both the input and output lists are request-response; the rest of each
        // list is request-only or response-only. Example: initInput {A, B} and initOutput {B, C}
        // give request-response {B}, request {A} and response {C}. Building HashSets also drops
        // duplicates within a list.
        allCorrelationsPatternRequestResponse.IntersectWith(initCorrelationsOutput);
        HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> allCorrelationsPatternRequest = new HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet>(initCorrelationsInput);
        allCorrelationsPatternRequest.ExceptWith(allCorrelationsPatternRequestResponse);
        HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> allCorrelationsPatternResponse = new HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet>(initCorrelationsOutput);
        allCorrelationsPatternResponse.ExceptWith(allCorrelationsPatternRequestResponse);

        // Same split for assert correlations, which are later written with initiate set to no.
        HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> assertCorrelationsPatternRequestResponse = new HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet>(assertCorrelationsInput);
        assertCorrelationsPatternRequestResponse.IntersectWith(assertCorrelationsOutput);
        HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> assertCorrelationsPatternRequest = new HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet>(assertCorrelationsInput);
        assertCorrelationsPatternRequest.ExceptWith(assertCorrelationsPatternRequestResponse);
        HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> assertCorrelationsPatternResponse = new HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet>(assertCorrelationsOutput);
        assertCorrelationsPatternResponse.ExceptWith(assertCorrelationsPatternRequestResponse);

        // Same split for join correlations, which are later written with initiate set to join.
        HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> joinCorrelationsPatternRequestResponse = new HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet>(joinCorrelationsInput);
        joinCorrelationsPatternRequestResponse.IntersectWith(joinCorrelationsOutput);
        HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> joinCorrelationsPatternRequest = new HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet>(joinCorrelationsInput);
        joinCorrelationsPatternRequest.ExceptWith(joinCorrelationsPatternRequestResponse);
        HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> joinCorrelationsPatternResponse = new HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet>(joinCorrelationsOutput);
        joinCorrelationsPatternResponse.ExceptWith(joinCorrelationsPatternRequestResponse);


        f.AddAttribute(GetStandardAttribute(info));
        // portType is optional; its value is the shortened form that info.getShortName returns for
        // this element.
        if (portType != null)
            f.AddAttribute("portType", info.getShortName(portType, f));
        // Without WSDL the unresolved name strings are written. Otherwise the names come from the
        // resolved partner link, operation and variables; the partner link and operation must then
        // be non-null, while missing variables just leave out their attributes.
        if (!info.withWSDL)
        {
            f.AddAttribute("partnerLink", partnerLinkName);
            f.AddAttribute("operation", operationName);
            if (inputVarName != null)
                f.AddAttribute("inputVariable", inputVarName);
            if (outputVarName != null)
                f.AddAttribute("outputVariable", outputVarName);
        }
        else
        {
            f.AddAttribute("partnerLink", partnerLink.name);
            f.AddAttribute("operation", operation.getName());
            if (inputVar != null)
                f.AddAttribute("inputVariable", inputVar.name);
            if (outputVar != null)
                f.AddAttribute("outputVariable", outputVar.name);
        }

        f.AddContent(GetStandardElements(info));

        string sRequest = "request";
        string sResponse = "response";
        string sRequestResponse = "request-response";

        // The correlations element is written only when at least one of the six lists is
        // non-empty, so an invoke without correlations gets no empty correlations child.
        if (initCorrelationsInput.Count > 0 || initCorrelationsOutput.Count > 0 || assertCorrelationsInput.Count > 0 || assertCorrelationsOutput.Count > 0 || joinCorrelationsInput.Count > 0 || joinCorrelationsOutput.Count > 0)
        {
            PAT.BPEL.BPELParser.formatter.XMLFormatter correlations = new PAT.BPEL.BPELParser.formatter.XMLFormatter("correlations", info.processNamespace);
            // Output order is fixed by these calls: init (yes), then assert (no), then join, each
            // as request-response, request, response. Within one call the sets follow HashSet
            // enumeration order, not list order.
            handleCorrelation(correlations, allCorrelationsPatternRequestResponse, "yes", sRequestResponse, info.processNamespace);
            handleCorrelation(correlations, allCorrelationsPatternRequest, "yes", sRequest, info.processNamespace);
            handleCorrelation(correlations, allCorrelationsPatternResponse, "yes", sResponse, info.processNamespace);

            handleCorrelation(correlations, assertCorrelationsPatternRequestResponse, "no", sRequestResponse, info.processNamespace);
            handleCorrelation(correlations, assertCorrelationsPatternRequest, "no", sRequest, info.processNamespace);
            handleCorrelation(correlations, assertCorrelationsPatternResponse, "no", sResponse, info.processNamespace);

            handleCorrelation(correlations, joinCorrelationsPatternRequestResponse, "join", sRequestResponse, info.processNamespace);
            handleCorrelation(correlations, joinCorrelationsPatternRequest, "join", sRequest, info.processNamespace);
            handleCorrelation(correlations, joinCorrelationsPatternResponse, "join", sResponse, info.processNamespace);

            f.AddContent(correlations.ToXML());
        }
        return f.ToXML();
    }

    /// <summary>
    /// Appends one correlation element per set, carrying the set's name and the given initiate and
    /// pattern values; an empty set adds nothing.
    /// </summary>
    public void handleCorrelation(PAT.BPEL.BPELParser.formatter.XMLFormatter xfCorrs, HashSet<PAT.BPEL.BPELObject.activity.OScope.CorrelationSet> set, String initiate, String pattern, string ns)
    {
        foreach (PAT.BPEL.BPELObject.activity.OScope.CorrelationSet csName in set)
        {
            PAT.BPEL.BPELParser.formatter.XMLFormatter f = new PAT.BPEL.BPELParser.formatter.XMLFormatter("correlation", ns);
            f.AddAttribute("set", csName.name);
            f.AddAttribute("initiate", initiate);
            f.AddAttribute("pattern", pattern);
            xfCorrs.AddContent(f.ToXML());
        }
    }
}}
