/*
 * Wraps a terminate element as an Activity with no extra behaviour.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class TerminateActivity : Activity
    {
        public TerminateActivity(XElement e1) : base(e1)
        {

        }

    }
}
