/*
 * Compiles an empty activity: newInstance creates an OEmpty attached to the process and to the
 * context's current node, and compile has nothing further to copy from the source.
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
    public class EmptyGenerator : DefaultActivityGenerator
    {
        public override void compile(OActivity output, Activity src)
        {

        }

        public override OActivity newInstance(Activity src)
        {
            return new OEmpty(_context.getOProcess(), _context.getCurrent());
        }
    }
}
