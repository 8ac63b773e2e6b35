/*
 * Creates an ORethrow under the context's process and current activity. compile adds nothing, so
 * the object keeps only what newInstance sets.
 */
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELParser.bom;

namespace PAT.BPEL.BPELParser.objgenerator
{
    public class RethrowGenerator : DefaultActivityGenerator
    {
        public override void compile(OActivity output, Activity src)
        {
        }

        public override OActivity newInstance(Activity src)
        {
            return new ORethrow(_context.getOProcess(), _context.getCurrent());
        }
    }
}
