using System.Xml.Linq;

using PAT.Common.Classes.Expressions.ExpressionClass;
using System.Collections.Generic;
using PAT.BPEL.Utility;

namespace PAT.BPEL.BPELParser.bom
{
    public class OnMessage : BpelObject
    {
        /// <summary>
        /// Operation, partner link, port type and correlations are read through this helper over
        /// the same element, so this class and other users of the helper parse them identically.
        /// </summary>
        private readonly CommunicationHelper _commHelper;

        public OnMessage(XElement e1) : base(e1) {
            _commHelper = new CommunicationHelper(e1);
        }

        //ACCESSORS

        public string getMessageExchangeId() {
            return getAttribute("messageExchange", null);
        }

        public string getRoute() {
            // The route defaults to "one" when the attribute is absent.
            return getAttribute("route", "one");
        }

        public bool isBadState()
        {
            // Only the exact value "yes" counts; any other value or a missing attribute reads as
            // false.
            return getAttribute(XName.Get("isBadState", BPELConstant.BPELExtensionNamespace), "no") == "yes";
        }

        public string getResponseTimeTag()
        {
            // Null when the extension attribute is absent.
            return getAttribute(XName.Get("responseTimeTag", BPELConstant.BPELExtensionNamespace), null);
        }

        /** Returns the child activity, if any */
        public Activity getActivity()
        {
            // Null when the handler has no child activity.
            return getFirstChild<Activity>();
        }

        public string getVariable() {
            return getAttribute("variable", null);
        }


        /// <summary>
        /// This is a sort of compromise to avoid common code between {@link Receive} and
        /// {@link OnMessage} without introducing added complexity in class hierarchy.
        /// </summary>
        public string getOperation() {
            return _commHelper.getOperation();
        }

        public string getPartnerLink() {
            return _commHelper.getPartnerLink();
        }

        public XName getPortType() {
            return _commHelper.getPortType();
        }

        public List<Correlation> getCorrelations() {
            return _commHelper.getCorrelations();
        }
    }

    public class OnEvent : OnMessage
    {
        public OnEvent(XElement e1) : base(e1) { }
        public XName getMessageType() {
		    // No default is passed here, unlike the element type below, so behaviour when
		    // messageType is missing rests on the base overload.
		    return derefQName1(getAttribute("messageType"));
	    }

	    /// <summary>
	    /// Returns the element to which the incoming message is to conform
        /// if a message is received. The result is <code>null</code> if no element type is set.
	    /// </summary>
	    /// <returns>the element corresponding to the incoming message</returns>
        public XName getElementType()
        {
		    // Null when no element type is set; the result is the namespace-resolved name of the
		    // attribute value.
		    return derefQName1(getAttribute("element", null));
	    }
    }
}
