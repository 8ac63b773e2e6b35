/*
 * Produces the object-model node for a compensate activity: newInstance creates an OCompensate
 * tied to the context's process and current parent, and compile copies nothing more from the
 * source.
 */
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELObject.activity;

namespace PAT.BPEL.BPELParser.objgenerator
{
    public class CompensateGenerator : DefaultActivityGenerator
    {
        public override void compile(OActivity output, Activity src)
        {
        }

        public override OActivity newInstance(Activity src)
        {
            OCompensate output = new OCompensate(_context.getOProcess(), _context.getCurrent());
            return output;
        }
    }
}
