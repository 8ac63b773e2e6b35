/*
 * Wraps an XElement and exposes its first Activity child through getActivity.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class CompensationHandler : BpelObject
    {
        public CompensationHandler(XElement el)
            : base(el)
        {
        }

        public Activity getActivity()
        {
            return getFirstChild<Activity>();
        }
    }
}
