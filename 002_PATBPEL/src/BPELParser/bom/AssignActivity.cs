/*
 * Wraps a BPEL assign element and returns its Copy children through the base class's typed child
 * lookup.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class AssignActivity : Activity
    {
        public AssignActivity(XElement e1)
            : base(e1)
        {

        }

        public List<Copy> getCopies()
        {
            return getChildren<Copy>();
        }
    }
}
