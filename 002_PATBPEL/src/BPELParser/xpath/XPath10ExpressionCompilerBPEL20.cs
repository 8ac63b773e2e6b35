/*
 * Compiles BPEL 2.0 XPath 1.0 expressions into OXPath10ExpressionBPEL20 objects. compile and
 * compileJoinCondition both route to _compile and differ only in the join-condition flag.
 * setCompilerContext must be called first, because _compile reads the process from
 * _compilerContext. The stored result holds the decoded expression text and the element's
 * namespace table, once the text has passed a .NET XPath syntax check.
 */
namespace PAT.BPEL.BPELParser.xpath
{
	using System;

	using PAT.BPEL.BPELParser.api;
	using PAT.BPEL.BPELParser.bom;
	using PAT.BPEL.BPELParser.compiler;
	using PAT.BPEL.BPELObject.expression;

	using PAT.BPEL.Utility;
	using PAT.BPEL.BPELParser.utility;

	using log4net;
	using System.Xml;
	using System.Xml.Linq;
	using System.Xml.XPath;

	/**
	 * Apache ODE-specific compiler for XPath 1.0 expressions.
	 */
	public class XPath10ExpressionCompilerBPEL20 : ExpressionCompiler{
		private static XPathMessages __msgs = new XPathMessages();
		private ILog __log = LogManager.GetLogger(typeof(XPath10ExpressionCompilerBPEL20));

        protected MyDictionary<string, string> _properties = new MyDictionary<string, string>();

		protected BPELCompiler _compilerContext;
		
		private string _bpelNsURI;

		/// <summary>
		/// The default targets the WS-BPEL 2.0 executable process namespace.
		/// </summary>
		public XPath10ExpressionCompilerBPEL20() : this("http://docs.oasis-open.org/wsbpel/2.0/process/executable") {
		}

		public XPath10ExpressionCompilerBPEL20(string bpelNS) {
			_bpelNsURI = bpelNS;
            // getProperties returns this map, preloaded with one runtime-class entry.
            _properties.Add("runtime-class", "org.apache.ode.bpel.elang.xpath10.runtime.XPath10ExpressionRuntime");
		}

		public void setCompilerContext(BPELCompiler compilerContext) {
			_compilerContext = compilerContext;
		}


		public MyDictionary<string, string> getProperties() {
            return _properties;
		}

		public OExpression compile(object source) {
            return _compile((Expression)source, false);
		}

		public OExpression compileJoinCondition(object source) {
            // In BPEL, both Boolean and non-Boolean expression can be compiled into
            // Join condition.
            return _compile((Expression)source, true);
		}

		private OExpression _compile(Expression source, bool isJoinCondition) {
			XNode xnode = source.getExpression();
            // A missing, empty or whitespace-only expression fails with an empty syntax message.
            if (xnode == null || xnode.ToString() == null || xnode.ToString().Trim().Length == 0){
				throw new CompilationException(__msgs.errXPathSyntax(""));
			}

            string xp = xnode.ToString().Trim();

			OXPath10Expression expr = new OXPath10ExpressionBPEL20(_compilerContext.getOProcess(), isJoinCondition);
            expr.xpath = BPELUtility.DecodeXPathExpression(xnode.ToString().Trim());
			expr.nsMapping = source.NamespaceTableForCurrElem(); 
	

			// Compile the expression
			XmlDocument doc = new XmlDocument();
			XPathNavigator navigator = doc.CreateNavigator();
			try {
                // The node text carries angle brackets as entities, so for example a &lt; b is
                // restored to a < b before parsing.
                xp = xp.Replace("&lt;", "<").Replace("&gt;", ">"); 
                
				XPathExpression exp = navigator.Compile(xp);

			} catch (XPathException e) {
                // Any XPath parse error becomes a CompilationException, with the original kept as
                // the inner exception.
                CompilationException ne = new CompilationException(__msgs.errUnexpectedCompilationError(e.Message), e);
				throw ne;
			}

			return expr;
		}
		
	}
}
