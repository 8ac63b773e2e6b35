/*
 * Defines how each kind of BOM activity is compiled. A generator first receives the compiler
 * through setContext; the compiler then asks it for a new O-model activity and afterwards has it
 * fill that activity in. DefaultActivityGenerator only stores the compiler for its subclasses, so
 * setContext must come before the other two calls. The two message bundles build the compilation
 * errors raised for pick and forEach.
 */
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELParser.compiler;

namespace PAT.BPEL.BPELParser.objgenerator
{
    /// <summary>
    /// Turns one kind of BOM activity into its O-model activity: newInstance creates it under the
    /// current activity, compile fills it in while it is on the compiler's stack.
    /// </summary>
    public interface ActivityGenerator
    {
        void setContext(BPELCompiler context);
        OActivity newInstance(Activity src);
        void compile(OActivity output, Activity src);
    }

    public abstract class DefaultActivityGenerator : ActivityGenerator
    {
        /// <summary>
        /// Null until setContext runs; subclasses reach the process, the current activity and
        /// nested compilation only through it.
        /// </summary>
        protected BPELCompiler _context;

        public virtual void setContext(BPELCompiler context)
        {
            _context = context;
        }

        public abstract OActivity newInstance(Activity src);

        public abstract void compile(OActivity output, Activity src);
    }

    public class PickGeneratorMessages : CompilationMessageBundle
    {
        public CompilationMessage errInputMessageMissing(string operationName)
        {
            return formatCompilationMessage("The operation \"{0}\" has no input message.", operationName);
        }
    }

    public class ForEachGeneratorMessages : CompilationMessageBundle
    {
        public CompilationMessage errMissingScopeinForeach()
        {
            return formatCompilationMessage("The <forEach> must contain a <scope>.");
        }

        public CompilationMessage errForEachAndScopeVariableRedundant(string counterName)
        {
            return formatCompilationMessage("The counter variable \"{0}\" of <forEach> is also declared in its scope.", counterName);
        }
    }
}
