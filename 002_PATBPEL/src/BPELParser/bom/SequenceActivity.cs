/*
 * A composite activity built from an XElement that adds nothing to CompositeActivity.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class SequenceActivity : CompositeActivity
    {
        public SequenceActivity(XElement e1)
            : base(e1)
        {
        }
    }
}
