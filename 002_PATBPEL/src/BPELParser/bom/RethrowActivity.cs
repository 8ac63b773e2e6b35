/*
 * Wraps a rethrow element as an activity with no extra accessors.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class RethrowActivity : Activity
    {
        public RethrowActivity(XElement e1)
            : base(e1)
        {
        }
    }
}
