/*
 * Wraps an XElement and returns its linkName attribute through the base getAttribute helper.
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class LinkTarget : BpelObject
    {
        public LinkTarget(XElement el)
            : base(el)
        {
        }

        public String getLinkName()
        {
            return base.getAttribute("linkName", null);
        }
    }
}
