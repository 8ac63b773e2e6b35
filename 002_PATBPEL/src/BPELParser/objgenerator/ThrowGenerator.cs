/*
 * Compiles a throw activity. newInstance makes an OThrow under the context's current node, and
 * compile copies the fault name and, when one is given, resolves the fault variable by name
 * through the shared context.
 */
using System.Xml.Xsl;
using System.Xml.XPath;

using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELObject.activity;

namespace PAT.BPEL.BPELParser.objgenerator
{
    public class ThrowGenerator : DefaultActivityGenerator
    {
        public override OActivity newInstance(Activity src)
        {
            return new OThrow(_context.getOProcess(), _context.getCurrent());
        }

        public override void compile(OActivity output, Activity src)
        {

            ThrowActivity fromSrc = (ThrowActivity)src;
            OThrow toOutput = (OThrow)output;

            toOutput.faultName = fromSrc.getFaultName();
            // The fault variable is optional. Without it, no resolution is attempted and
            // faultVariable keeps the value the new OThrow started with.
            if (fromSrc.getFaultVariable() != null)
                toOutput.faultVariable = _context.resolveVariable(fromSrc.getFaultVariable());
        }
    }
}
