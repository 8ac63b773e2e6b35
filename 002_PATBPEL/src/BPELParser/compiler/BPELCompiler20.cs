/*
 * Configure the general compiler for WS-BPEL 2.0: the constructor pairs each activity wrapper type
 * with its generator and registers the XPath 1.0 expression compiler, and the overrides supply the
 * default language URI and the BPEL namespace. The draft variant keeps all of these registrations,
 * adds its own XPath compiler under a second URI and overrides both defaults, so one class change
 * switches a compilation between the two forms.
 */
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.BPELParser.xpath;

namespace PAT.BPEL.BPELParser.compiler
{
    /// <summary>
    /// Compiler for WS-BPEL 2.0 executable processes: one generator per activity class and XPath
    /// 1.0 as the expression language.
    /// </summary>
    public class BPELCompiler20 : BPELCompiler
    {
        /// <summary>
        /// The key the XPath compiler is registered under, and the default language for expressions
        /// that name none.
        /// </summary>
        public const string XPATH10_URI = "urn:oasis:names:tc:wsbpel:2.0:sublang:xpath1.0";

        public BPELCompiler20()
        {
            // Keys are wrapper types, not element names, so CompensateScopeActivity covers both
            // compensate and compensateScope elements.
            registerActivityCompiler(typeof(EmptyActivity), new EmptyGenerator());
            registerActivityCompiler(typeof(CompensateScopeActivity), new CompensateGenerator());
            registerActivityCompiler(typeof(FlowActivity), new FlowGenerator());
            registerActivityCompiler(typeof(SequenceActivity), new SequenceGenerator());
            registerActivityCompiler(typeof(AssignActivity), new AssignGenerator());
            registerActivityCompiler(typeof(ThrowActivity), new ThrowGenerator());
            registerActivityCompiler(typeof(WhileActivity), new WhileGenerator());
            registerActivityCompiler(typeof(IfActivity), new IfGenerator());
            registerActivityCompiler(typeof(PickActivity), new PickGenerator());
            registerActivityCompiler(typeof(ReplyActivity), new ReplyGenerator());
            registerActivityCompiler(typeof(ReceiveActivity), new ReceiveGenerator());
            registerActivityCompiler(typeof(InvokeActivity), new InvokeGenerator());
            registerActivityCompiler(typeof(WaitActivity), new WaitGenerator());
            registerActivityCompiler(typeof(TerminateActivity), new TerminateGenerator());
            registerActivityCompiler(typeof(RethrowActivity), new RethrowGenerator());
            registerActivityCompiler(typeof(ForEachActivity), new ForEachGenerator());
            registerActivityCompiler(typeof(RepeatUntilActivity), new RepeatUntilGenerator());

            // getBpwsNamespace is virtual, so inside a BpelCompiler20Draft being built this call
            // already runs the draft override and this XPath compiler receives the draft
            // namespace.
            registerExpressionLanguage(XPATH10_URI, new XPath10ExpressionCompilerBPEL20(getBpwsNamespace()));
        }

        protected override string getDefaultExpressionLanguage()
        {
            return XPATH10_URI;
        }

        protected override string getBpwsNamespace()
        {
            return Bpel20QNames.NS_WSBPEL2_0_FINAL_EXEC;
        }
    }

    /// <summary>
    /// The 2.0 draft: the same generators, its own namespace and XPath language URI.
    /// </summary>
    public class BpelCompiler20Draft : BPELCompiler20
    {
        public const string XPATH10_DRAFT_URI = "http://www.w3.org/TR/1999/REC-xpath-19991116";

        /// <summary>
        /// The BPELCompiler20 constructor runs first, so a draft compiler has both XPath languages
        /// registered, and getDefaultExpressionLanguage makes the draft one the default.
        /// </summary>
        public BpelCompiler20Draft()
        {
            registerExpressionLanguage(XPATH10_DRAFT_URI, new XPath10ExpressionCompilerBPEL20Draft());
        }

        protected override string getDefaultExpressionLanguage()
        {
            return XPATH10_DRAFT_URI;
        }

        protected override string getBpwsNamespace()
        {
            return Bpel20QNames.NS_WSBPEL2_0;
        }
    }
}
