using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.utility;

namespace PAT.BPEL.BPELObject.expression
{
    /// <summary>
    /// XPath representation for BPEL version 1.1. XPath expressions in WS-BPEL 1.1 have to
    /// parts: the XPath expression proper, used to compute the value of the expression, and
    /// a list of XPath variables, mapping from variable name to a model object. Those
    /// variables are be made available for use in XPath expressions evaluation.
    /// </summary>
    public class OXPath10Expression : OLValueExpression
    {
        /// <summary>The XPath query string.</summary>
        public string xpath;

        /// <summary>Mapping of namespace prefixes to namespace URIs.</summary>
        public MyDictionary<string, string> nsMapping = new MyDictionary<string, string>();

        /// <summary>Mapping from variable name to model object.</summary>
        public MyDictionary<string, OScope.Variable> vars = new MyDictionary<string, OScope.Variable>();

        /// <summary>Mapping from property name to model object.</summary>
        public MyDictionary<string, OProcess.OProperty> properties = new MyDictionary<string, OProcess.OProperty>();

        /// <summary>Mapping from link name to model object</summary>
        public MyDictionary<string, OLink> links = new MyDictionary<string, OLink>();

        public OXPath10Expression(OProcess owner)
            : base(owner)
        {
        }

        public string toString()
        {
            return "{OXPath10Expression " + xpath + "}";
        }

        /// <summary>
        /// Finds the variable whose name the xpath starts with, just after its first character.
        /// Matching is by prefix, so with variables a and ab the first one in key order wins.
        /// Throws when there are no variables or none match.
        /// </summary>
        public override OScope.Variable getVariable()
        {
            if (vars.Count == 0)
                throw new IllegalStateException("LValue must have one variable reference.");
            foreach (string key in vars.Keys)
            {
                if (xpath.Substring(1).StartsWith(key)) return vars.get(key);
            }
            throw new IllegalStateException("Either the expression doesn't start with a variable reference or the reference is unknown.");
        }
    }
}
