/*
 * Wrap the BPEL 2.0 activity elements of a parsed document and read their attributes and child
 * elements when a getter is called. Each getter goes back to the element through BpelObject
 * helpers: getFirstChild and getChildren find child wrappers by type or by name, and getAttribute
 * reads an attribute with an optional default. Receive and invoke answer the shared Communication
 * operations through a CommunicationHelper built from the same element in their constructors.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.Utility;

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// The operations shared by the activities that talk to a partner link.
    /// </summary>
    public interface Communication
    {
        String getOperation();
        String getPartnerLink();
        XName getPortType();
        List<Correlation> getCorrelations();
    }

    public class WhileActivity : CompositeActivity
    {
        public WhileActivity(XElement el) : base(el) { }

        public Expression getCondition()
        {
            // The factory wraps a condition element as Expression, so the first Expression child
            // is the loop condition.
            return getFirstChild<Expression>();
        }

        public Activity getActivity()
        {
            return getFirstChild<Activity>();
        }

        /// <summary>
        /// Extension attribute bounding the iterations; -1 when absent.
        /// </summary>
        public int getMaxNumOfLoop()
        {
            // The attribute is read from the extension namespace, not the BPEL one, and int.Parse
            // turns it into a number: maxNumOfLoop="3" gives 3, no attribute gives "-1" and so -1,
            // and a non-integer value makes int.Parse throw FormatException.
            return int.Parse(getAttribute(XName.Get("maxNumOfLoop", BPELConstant.BPELExtensionNamespace), "-1"));
        }

        public int getResponseTimeInMSec()
        {
            // Same rule as getMaxNumOfLoop: absent gives -1 and a non-integer value throws.
            return int.Parse(getAttribute(XName.Get("responseTimeInMSec", BPELConstant.BPELExtensionNamespace), "-1"));
        }
    }

    public class ThrowActivity : Activity
    {
        public ThrowActivity(XElement el) : base(el) { }

        public XName getFaultName()
        {
            // faultName is a prefixed QName, so derefQName1 resolves it against the element's
            // namespace prefixes.
            return derefQName1(getAttribute("faultName"));
        }

        public String getFaultVariable()
        {
            return getAttribute("faultVariable");
        }
    }

    public class ReceiveActivity : CreateInstanceActivity, Communication
    {
        /// <summary>
        /// Built once from the element, so the four Communication getters need no further setup.
        /// </summary>
        private readonly CommunicationHelper _commHelper;

        public ReceiveActivity(XElement el) : base(el)
        {
            _commHelper = new CommunicationHelper(el);
        }

        public String getVariable() { return getAttribute("variable"); }
        public String getMessageExchangeId() { return getAttribute("messageExchange"); }
        /// <summary>
        /// An absent route attribute reads as "one".
        /// </summary>
        public String getRoute() { return getAttribute("route", "one"); }
        public String getResponseTimeTag()
        {
            // Passing null as the default makes an absent tag come back as null.
            return getAttribute(XName.Get("responseTimeTag", BPELConstant.BPELExtensionNamespace), null);
        }
        public String getOperation() { return _commHelper.getOperation(); }
        public String getPartnerLink() { return _commHelper.getPartnerLink(); }
        public XName getPortType() { return _commHelper.getPortType(); }
        public List<Correlation> getCorrelations() { return _commHelper.getCorrelations(); }
    }

    public class InvokeActivity : Activity, Communication
    {
        private readonly CommunicationHelper _commHelper;

        public InvokeActivity(XElement el) : base(el)
        {
            _commHelper = new CommunicationHelper(el);
        }

        public String getInputVar() { return getAttribute("inputVariable"); }
        public String getOutputVar() { return getAttribute("outputVariable"); }
        public String getOperation() { return _commHelper.getOperation(); }
        public String getPartnerLink() { return _commHelper.getPartnerLink(); }
        public XName getPortType() { return _commHelper.getPortType(); }
        public List<Correlation> getCorrelations() { return _commHelper.getCorrelations(); }
    }

    public class WaitActivity : Activity
    {
        public WaitActivity(XElement el) : base(el) { }

        /// <summary>
        /// for and until are both wrapped as plain Expression, so the child is picked by element
        /// name rather than by type; the name goes through rewriteTargetNS before the lookup, and
        /// the cast assumes the factory's mapping.
        /// </summary>
        public Expression getFor() { return (Expression)getFirstChild(rewriteTargetNS(Bpel20QNames.FOR)); }
        public Expression getUntil() { return (Expression)getFirstChild(rewriteTargetNS(Bpel20QNames.UNTIL)); }
    }

    public class FlowActivity : CompositeActivity
    {
        public FlowActivity(XElement el) : base(el) { }

        public List<Link> getLinks()
        {
            Links links = getFirstChild<Links>();
            // A flow without a links element gives an empty list, never null.
            return links == null ? new List<Link>() : links.getChildren<Link>();
        }
    }

    /// <summary>
    /// if: its own condition and activity, then the elseif branches and an optional else, which
    /// has no condition.
    /// </summary>
    public class IfActivity : Activity
    {
        public IfActivity(XElement el) : base(el) { }

        /// <summary>
        /// elseif and else children are wrapped as Case, which is not an Activity or an Expression,
        /// so these typed lookups return the if's own condition and activity.
        /// </summary>
        public Expression getCondition() { return getFirstChild<Expression>(); }
        public Activity getActivity() { return getFirstChild<Activity>(); }
        /// <summary>
        /// Holds every elseif and else child; the factory builds both as Case.
        /// </summary>
        public List<Case> getCases() { return getChildren<Case>(); }

        public class Case : BpelObject
        {
            public Case(XElement el) : base(el) { }

            /// <summary>
            /// An else branch has no condition child, so this returns null for it.
            /// </summary>
            public Expression getCondition() { return getFirstChild<Expression>(); }
            public Activity getActivity() { return getFirstChild<Activity>(); }
        }
    }
}
