namespace PAT.BPEL.BPELParser.bom
{
    using System.Xml.Linq;
    using System.Collections.Generic;
    using PAT.BPEL.BPELParser.@base;

    /// <summary>
    /// Wraps a reply element. It reads messageExchange, faultName and variable directly, and passes
    /// the operation, partnerLink, portType and correlation lookups to a CommunicationHelper.
    /// </summary>
    public class ReplyActivity : Activity, Communication
    {
        /// <summary>
        /// Built once in the constructor from the same element, so the delegated getters read the
        /// same XML as the direct ones.
        /// </summary>
        CommunicationHelper _commHelper;

        public ReplyActivity(XElement e1): base(e1) 
        {
            this._commHelper = new CommunicationHelper(e1);
        }

        public string getMessageExchangeId() 
        {
            return this.getAttribute("messageExchange");	
        }

        public XName getFaultName() 
        {
            return derefQName1(this.getAttribute("faultName"));	
        }

        public string getVariable() 
        {
            return this.getAttribute("variable");
        }

        public string getOperation() {
            return this._commHelper.getOperation();
        }

        public string getPartnerLink() {
            return this._commHelper.getPartnerLink();
        }

        public XName getPortType() {
            return this._commHelper.getPortType();
        }

        public List<Correlation> getCorrelations() {
            return this._commHelper.getCorrelations();        
        }

    }
}
