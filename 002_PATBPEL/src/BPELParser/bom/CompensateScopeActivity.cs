/*
 * Reads which scope a compensate-scope element targets: the target attribute, falling back to
 * scope, else null.
 */
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class CompensateScopeActivity : Activity
    {
        public CompensateScopeActivity(XElement e1)
            : base(e1)
        {
        }

        public string getScopeToCompensate()
        {
            return getAttribute("target", getAttribute("scope", null));
        }
    }
}
