namespace PAT.BPEL.BPELParser.xpath
{
    /// <summary>
    /// XPath 1.0 expression compiler for the BPEL 2.0 draft namespace.
    /// </summary>
    public class XPath10ExpressionCompilerBPEL20Draft : XPath10ExpressionCompilerBPEL20
    {
        /// <summary>
        /// Only the namespace differs from the BPEL 2.0 compiler.
        /// </summary>
        public XPath10ExpressionCompilerBPEL20Draft()
            : base("http://schemas.xmlsoap.org/ws/2004/03/business-process/")
        {
        }
    }
}
