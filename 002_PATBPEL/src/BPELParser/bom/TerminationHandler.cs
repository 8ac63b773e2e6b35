/*
 * Wraps a termination handler element and exposes its body as the first Activity child.
 */
using System.Xml.Linq;
#pragma warning disable 1591

namespace PAT.BPEL.BPELParser.bom
{
    public class TerminationHandler : BpelObject
    {
        public TerminationHandler(XElement e1) 
            : base(e1) { }

        public Activity getActivity()
        {
            return getFirstChild<Activity>();
        }
    }
}
