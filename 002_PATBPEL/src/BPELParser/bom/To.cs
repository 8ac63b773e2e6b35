/*
 * Destination counterpart of the ToFrom element wrapper, adding no behavior of its own.
 */
using System.Xml.Linq;
#pragma warning disable 1591

namespace PAT.BPEL.BPELParser.bom
{
    public class To : ToFrom
    {
        public To(XElement e1) : base(e1) { }
    }
}
