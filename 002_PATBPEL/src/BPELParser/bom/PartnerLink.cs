/*
 * Reads the attributes of a partnerLink element through the base accessors. The two role checks
 * count a role as present when its attribute lookup returns non-null.
 */
namespace PAT.BPEL.BPELParser.bom
{
    using System.Xml.Linq;
    using PAT.BPEL.BPELParser.@base;

    public class PartnerLink : BpelObject
    {

        public PartnerLink(XElement e1)
            : base(e1)
        {
        }

        public string getMyRole()
        {
            return this.getAttribute("myRole");
        }

        // attribute name="name" 
        public string getName()
        {
            return this.getAttribute("name");
        }

        // attribute name=QName
        public XName getPartnerLinkType()
        {
            return this.derefQName1(this.getAttribute("partnerLinkType"));
        }

        /// <summary>
        /// This property reads the same partnerRole attribute as getPartnerRole.
        /// </summary>
        public virtual string PartnerRole
        {
            get { return this.getAttribute("partnerRole"); }
        }

        //attribute name="partnerRole" use="optional"
        public string getPartnerRole()
        {
            return this.getAttribute("partnerRole");
        }

        public bool hasMyRole()
        {
            // True whenever getAttribute gave a non-null value for myRole.
            return (this.getMyRole() != null);
        }

        public bool hasPartnerRole()
        {
            return (this.getPartnerRole() != null);
        }

        public bool isInitializePartnerRole()
        {
            // A missing attribute defaults to "no". Only the exact lowercase text "yes" gives
            // true, so values such as "Yes" or "true" give false.
            string result = this.getAttribute("initializePartnerRole", "no");
            return result.Equals("yes");
        }
    }
}
