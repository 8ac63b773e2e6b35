/*
 * Turn each XElement of a BPEL process into a typed wrapper: a fixed table maps local names to
 * constructors, and it is consulted only when the element's namespace is the final or the draft
 * BPEL one. The single shared instance holds only that table, which the shown code never changes
 * after construction. parse runs the same dispatch on the root and casts the result. DOMUtils
 * turns an element back into text with XElement.ToString.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// Builds the wrapper class for an element of a BPEL 2.0 document by its local name; elements
    /// outside the BPEL namespaces, or unknown ones, get a plain BpelObject.
    /// </summary>
    public class BpelObjectFactory
    {
        /// <summary>
        /// Created eagerly when the class is first used; getInstance hands out this one object.
        /// </summary>
        private static readonly BpelObjectFactory __instance = new BpelObjectFactory();

        /// <summary>
        /// Keys are local names only, so the same element in the draft and final namespaces gets
        /// the same wrapper. Several names share a class: catch and catchAll both become Catch,
        /// elseif and else both IfActivity.Case, compensate and compensateScope both
        /// CompensateScopeActivity, exit becomes TerminateActivity, and condition, joinCondition,
        /// transitionCondition, for, until, repeatEvery and the counter values all become
        /// Expression. Names missing from the table, such as eventHandlers, fall back to a plain
        /// BpelObject.
        /// </summary>
        private readonly Dictionary<String, Func<XElement, BpelObject>> _mappings = new Dictionary<String, Func<XElement, BpelObject>>
        {
            {"process", e => new BOMProcess(e)},
            {"import", e => new Import(e)},
            {"partnerLinks", e => new PartnerLinks(e)}, {"partnerLink", e => new PartnerLink(e)},
            {"variables", e => new Variables(e)}, {"variable", e => new Variable(e)},
            {"correlationSets", e => new CorrelationSets(e)}, {"correlationSet", e => new CorrelationSet(e)},
            {"correlations", e => new Correlations(e)}, {"correlation", e => new Correlation(e)},
            {"faultHandlers", e => new FaultHandler(e)}, {"catch", e => new Catch(e)}, {"catchAll", e => new Catch(e)},
            {"compensationHandler", e => new CompensationHandler(e)}, {"terminationHandler", e => new TerminationHandler(e)},
            {"onEvent", e => new OnEvent(e)}, {"onMessage", e => new OnMessage(e)}, {"onAlarm", e => new OnAlarm(e)},
            {"links", e => new Links(e)}, {"link", e => new Link(e)},
            {"sources", e => new Sources(e)}, {"source", e => new LinkSource(e)},
            {"targets", e => new Targets(e)}, {"target", e => new LinkTarget(e)},
            {"copy", e => new Copy(e)}, {"from", e => new ToFrom(e)}, {"to", e => new To(e)},
            {"literal", e => new LiteralVal(e)}, {"query", e => new Query(e)},
            {"condition", e => new Expression(e)}, {"joinCondition", e => new Expression(e)},
            {"transitionCondition", e => new Expression(e)}, {"for", e => new Expression(e)},
            {"until", e => new Expression(e)}, {"repeatEvery", e => new Expression(e)},
            {"startCounterValue", e => new Expression(e)}, {"finalCounterValue", e => new Expression(e)},
            {"completionCondition", e => new CompletionCondition(e)}, {"branches", e => new Branches(e)},
            {"elseif", e => new IfActivity.Case(e)}, {"else", e => new IfActivity.Case(e)},
            {"assign", e => new AssignActivity(e)}, {"compensate", e => new CompensateScopeActivity(e)},
            {"compensateScope", e => new CompensateScopeActivity(e)}, {"empty", e => new EmptyActivity(e)},
            {"exit", e => new TerminateActivity(e)}, {"flow", e => new FlowActivity(e)},
            {"forEach", e => new ForEachActivity(e)}, {"if", e => new IfActivity(e)},
            {"invoke", e => new InvokeActivity(e)}, {"pick", e => new PickActivity(e)},
            {"receive", e => new ReceiveActivity(e)}, {"repeatUntil", e => new RepeatUntilActivity(e)},
            {"reply", e => new ReplyActivity(e)}, {"rethrow", e => new RethrowActivity(e)},
            {"scope", e => new ScopeActivity(e)}, {"sequence", e => new SequenceActivity(e)},
            {"throw", e => new ThrowActivity(e)}, {"wait", e => new WaitActivity(e)},
            {"while", e => new WhileActivity(e)},
        };

        public static BpelObjectFactory getInstance()
        {
            return __instance;
        }

        public BpelObject createBpelObject(XElement el, Uri uri)
        {
            Func<XElement, BpelObject> ctor;
            String ns = el.Name.NamespaceName;
            // The namespace is checked before the table: a variable element in a WSDL namespace
            // becomes a plain BpelObject even though "variable" is a key.
            bool bpelNs = ns == Bpel20QNames.NS_WSBPEL2_0_FINAL_EXEC || ns == Bpel20QNames.NS_WSBPEL2_0;
            BpelObject result = bpelNs && _mappings.TryGetValue(el.Name.LocalName, out ctor) ? ctor(el) : new BpelObject(el);
            // Every result gets the URI, plain BpelObjects included.
            result.setURI(uri);
            return result;
        }

        /// <summary>
        /// The root must be a process element; its URI is the document's, for resolving imports.
        /// </summary>
        public BOMProcess parse(XElement el, Uri uri)
        {
            // A root that is not a BPEL process element yields some other wrapper, and the cast
            // then throws InvalidCastException.
            return (BOMProcess)createBpelObject(el, uri);
        }
    }

    public static class DOMUtils
    {
        public static String domToString(XElement el)
        {
            return el.ToString();
        }
    }
}
