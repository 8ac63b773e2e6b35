/*
 * Holds the compilation message stating that the scope to compensate is unspecified.
 */
using PAT.BPEL.BPELParser.api;

namespace PAT.BPEL.BPELParser.objgenerator
{
    public class CompensateGeneratorMessages : CompilationMessageBundle
    {
        public CompilationMessage errScopeToCompensateUnspecfied() { return formatCompilationMessage("The scope to compensate is unspecified."); }
    }
}
