/*
 * Reads the name attribute of a link element.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class Link : BpelObject
    {
        public Link(XElement e1) : base(e1) { }
        public string getLinkName() {
		    return getAttribute("name", null);
	    }
    }
}
