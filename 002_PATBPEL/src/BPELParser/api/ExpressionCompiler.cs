using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELParser.compiler;
using PAT.BPEL.BPELParser.utility;

namespace PAT.BPEL.BPELParser.api
{
    /// <summary>
    /// Compiles the expressions of one expression language, bound to a compiler while it runs.
    /// </summary>
    public interface ExpressionCompiler
    {
        void setCompilerContext(BPELCompiler compilerContext);
        MyDictionary<string, string> getProperties();
        OExpression compile(object source);
        OExpression compileJoinCondition(object source);
    }
}
