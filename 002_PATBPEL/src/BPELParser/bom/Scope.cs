/*
 * Expose a scope's declarations and handlers by looking up its child elements each time a getter
 * is called. Container lists (variables, correlation sets, partner links, event handlers) come
 * back as empty lists when their container is missing, so callers can iterate without a null
 * check, while a missing single handler comes back as null. Catch derives from Scope, so these
 * getters work on a catch too, and it adds the fault name, variable and typing attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// The declarations and handlers of a scope (or of the process), read from its children.
    /// </summary>
    public class Scope : JoinFailureSuppressor
    {
        public Scope(XElement el) : base(el) { }

        public bool getAtomicScope()
        {
            // Only isolated="yes" makes the scope atomic; absent reads as "no".
            return getAttribute("isolated", "no") == "yes";
        }

        public List<Variable> getVariables()
        {
            Variables vars = getFirstChild<Variables>();
            return vars == null ? new List<Variable>() : vars.getChildren<Variable>();
        }

        public Variable getVariableDecl(String name)
        {
            // Rebuilds the list and searches it on every call; the first variable with that name
            // wins, and none gives null.
            return getVariables().Find(v => v.getName() == name);
        }

        public List<CorrelationSet> getCorrelationSetDecls()
        {
            CorrelationSets csets = getFirstChild<CorrelationSets>();
            return csets == null ? new List<CorrelationSet>() : csets.getChildren<CorrelationSet>();
        }

        public List<PartnerLink> getPartnerLinks()
        {
            PartnerLinks plinks = getFirstChild<PartnerLinks>();
            return plinks == null ? new List<PartnerLink>() : plinks.getChildren<PartnerLink>();
        }

        private BpelObject getEventHandlers()
        {
            // eventHandlers is not in the factory table, so it is a plain BpelObject and has to be
            // found by element name.
            return getFirstChild(rewriteTargetNS(XName.Get("eventHandlers")));
        }

        public List<OnEvent> getEvents()
        {
            BpelObject eh = getEventHandlers();
            // Returns only the onEvent children; onAlarm children come from getAlarms.
            return eh == null ? new List<OnEvent>() : eh.getChildren<OnEvent>();
        }

        public List<OnAlarm> getAlarms()
        {
            BpelObject eh = getEventHandlers();
            return eh == null ? new List<OnAlarm>() : eh.getChildren<OnAlarm>();
        }

        public CompensationHandler getCompensationHandler()
        {
            return getFirstChild<CompensationHandler>();
        }

        public TerminationHandler getTerminationHandler()
        {
            return getFirstChild<TerminationHandler>();
        }

        public FaultHandler getFaultHandler()
        {
            return getFirstChild<FaultHandler>();
        }
    }

    /// <summary>
    /// A catch or catchAll of a fault handler; catchAll has no fault name.
    /// </summary>
    public class Catch : Scope
    {
        public Catch(XElement el) : base(el) { }

        public XName getFaultName()
        {
            return derefQName1(getAttribute("faultName"));
        }

        public String getFaultVariable()
        {
            return getAttribute("faultVariable");
        }

        public XName getFaultVariableMessageType()
        {
            // faultMessageType and faultElement are alternative typings of the fault variable,
            // each a prefixed QName resolved by derefQName1.
            return derefQName1(getAttribute("faultMessageType"));
        }

        public XName getFaultVariableElementType()
        {
            return derefQName1(getAttribute("faultElement"));
        }

        public Activity getActivity()
        {
            return getFirstChild<Activity>();
        }
    }
}
