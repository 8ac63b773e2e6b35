/*
 * Lets XPath expressions read BPEL variables. When an expression refers to $name, ResolveVariable
 * looks the name up in the BPEL valuation, requires a simple-typed, non-null value, records the
 * value's text in the shared variable map and returns it wrapped in a CustomVariable.
 */
using System;

using System.Xml.XPath;
using System.Xml.Xsl;

using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.BPELParser.objgenerator;

namespace PAT.BPEL.Environment.evaluator.xpath
{
    /// <summary>
    /// This class gives the context in execution: an emulate dictionary, the valuation of BPEL variables,
    /// the XPathCustomContext to resolve BPEL variables occurring in an XPath expression
    /// </summary>
    public class XPathCustomContext : XsltContext
    {
        public BPELValuation bpelValuation;
        /// <summary>
        /// Supplied by the caller, so entries added during resolution are visible to it afterwards.
        /// </summary>
        public MyDictionary<string, string> variableMap;
        /// <summary>
        /// Passed along to every valuation lookup.
        /// </summary>
        public ConfigInfo ci;

        public XPathCustomContext(BPELValuation bpelValuation, MyDictionary<string, string> varMap, ConfigInfo ci)
        {
            this.bpelValuation = bpelValuation;
            this.variableMap = varMap;
            this.ci = ci;
        }


        /// <summary>
        /// The prefix is ignored; only the name decides the lookup.
        /// </summary>
        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            BPELValue value = null;
            if (!name.Contains(".")) // check if "." contains, (if contains, then it should be in form: variableName.part
            {
                value = bpelValuation.resolveVariable(name, ci);
            }
            else
            {
                // For "order.amount" this gives ["order","amount"], which resolves part amount of
                // variable order. A third segment, as in "a.b.c", is ignored, and
                // RemoveEmptyEntries turns "a..b" into ["a","b"].
                string[] names = name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                value = bpelValuation.resolveMessagePart(names[0], names[1], ci);
            }
            SimpleTypeValue resolvedContext = null;
            // Any result that is not a SimpleTypeValue, including a null lookup result, is
            // rejected.
            if (!(value is SimpleTypeValue))
            {
                throw new BPELNotSimpleTypeException("element not simple type");
            }
            else
            {
                resolvedContext = (SimpleTypeValue)value;
                // Both the wrapper and its Value must be non-null. The error quotes the name with
                // a leading $, as written in the expression.
                if (resolvedContext.value == null || resolvedContext.value.Value == null)
                {
                    throw new BPELFailedXPathVariableResolved("$" + name + " in xpath expression has null value");
                }
                // The name-to-text entry is recorded before the variable is returned.
                this.variableMap.Add(name, resolvedContext.value.Value);
                return new CustomVariable(name, resolvedContext.value.Value);
            }
        }

        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            throw new NotImplementedException();
        }

        public override bool PreserveWhitespace(XPathNavigator node)
        {
            throw new NotImplementedException();
        }

        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            throw new NotImplementedException();
        }

        public override bool Whitespace
        {
            get { throw new NotImplementedException(); }
        }
    }
}
