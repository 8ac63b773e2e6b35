/*
 * A query node that passes its element and expression object unchanged to the Expression11 base.
 */
using System.Xml.Linq;
using System.Xml.Schema;

using PAT.BPEL.BPELParser.api;

namespace PAT.BPEL.BPELParser.bom
{
    public class Query11 : Expression11
    {
        public Query11(XElement el, XObject expression)
            : base(el,expression)
        {
        }
    }
}
