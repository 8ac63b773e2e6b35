/*
 * Catalog of XPath and XQuery compilation messages. Each method formats its text with the given
 * arguments through formatCompilationMessage, which reads the calling method's name. The err
 * prefix gives severity 2 and the rest of the name becomes the code, so errXPathSyntax yields code
 * XPathSyntax. Renaming a method therefore changes its code, and any new method must keep one of
 * the inf, warn or err prefixes or the call will throw.
 */
using System;
using PAT.BPEL.BPELParser.api;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.xpath
{
    public class XPathMessages : CompilationMessageBundle
    {
        /// <summary>
        /// This text has no placeholders, so it is used exactly as written.
        /// </summary>
        public CompilationMessage errUnconfigurableXPathFactory() 
			{ return formatCompilationMessage("Couldn't configure XPath factory"); }
			
        /// <summary>
        /// The {0} placeholder receives the function name, and the code becomes
        /// InvalidNumberOfArguments.
        /// </summary>
        public CompilationMessage errInvalidNumberOfArguments(String functionName) 
			{ return formatCompilationMessage("Invalid number of argument to function \"{0}\".", functionName); }
			
        public CompilationMessage errXslCompilation(String xslName, String error)
			{ return formatCompilationMessage("Error compiling XSL Sheet \"{0}\" : {1}", xslName, error); }
			
        public CompilationMessage errUnknownBpelFunction(String functionName) 
			{ return formatCompilationMessage("Attempt to use an unrecognized BPEL function \"{0}\".", functionName); }
        
        public CompilationMessage errLiteralExpected(String text)
			{ return formatCompilationMessage("The expression \"{0}\" must be a literal str.", text); }
        
        public CompilationMessage errUndeclaredFunctionPrefix(String prefix, String functionName) 
			{ return formatCompilationMessage("The prefix \"{0}\" on the XPath function \"{1}\" is not bound to a Uri.", prefix, functionName); }
        
        public CompilationMessage errInvalidXName(String XNameStr) 
			{ return formatCompilationMessage("The prefixed name \"{0}\" could not be dereferenced in this namespace context.", XNameStr); }
        
        public CompilationMessage errXPathSyntax(String xPathString) 
			{ return formatCompilationMessage("The str \"{0}\" is not a valid XPath 1.0 expression.", xPathString); }
        
        /// <summary>
        /// The only warning in this bundle: its warn prefix sets severity 1 rather than 2, and its
        /// code is XPath20Syntax.
        /// </summary>
        public CompilationMessage warnXPath20Syntax(String xPathString, String message)
            { return formatCompilationMessage("The str \"{0}\" is not a valid XPath 2.0 expression: {1}", xPathString, message); }
        
        public CompilationMessage errXQuery10Syntax(String xQueryString, String message)
			{ return formatCompilationMessage("The str \"{0}\" is not a valid XQuery 1.0 expression: {1}", xQueryString, message); }
        
        public CompilationMessage errUnexpectedNodeTypeForXPath(String str) 
			{ return formatCompilationMessage("The XPath node with value \"{0}\" was not a text node.", str); }
        
        public CompilationMessage errUnexpectedCompilationError(String str)
			{ return formatCompilationMessage("Unexpected compilation error: {0}", str); }
        
        public CompilationMessage errXsltStylesheetNotFound(String str)
			{ return formatCompilationMessage("bpws:xsltStylesheetNotFound the declared stylesheet could not be found: {0}", str); }
        
        /// <summary>
        /// The two literals are joined before formatting, so the single {0} in the joined text
        /// takes the variable name.
        /// </summary>
        public CompilationMessage errExpressionMessageNoPart(String message)
			{ return formatCompilationMessage("Attempt to use the messageType variable {0} in an expression  " +
			"even though the associated message is undefined or has no part.", message); }
        
        /// <summary>
        /// The element name is passed through XName.ToString, which renders a namespaced name as
        /// {namespace}local. The Uri is formatted through its own ToString.
        /// </summary>
        public CompilationMessage errEmptyExpression(Uri docUri, XName elementName) 
			{ return formatCompilationMessage("XPath elementName and xpath node are both empty in file: {0}, element: {1}", docUri, elementName.ToString()); }
        
    }
}
