/*
 * Wraps an expression element and exposes its expressionLanguage attribute and its content node.
 * The content node is the first text, CDATA or child element node, which skips comments and
 * processing instructions, and it is null when none exists.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml;

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// Summary description for Expression.
    /// </summary>
    public class Expression : BpelObject
    {
        public Expression(XElement el) : base(el)
        {
        }

        public String getExpressionLanguage() {
            return getAttribute("expressionLanguage");
        }

        public XNode getExpression() {
            return getElement().Nodes().Where(e => e.NodeType == XmlNodeType.Text || e.NodeType == XmlNodeType.CDATA || e.NodeType == XmlNodeType.Element).FirstOrDefault();
        }
    }
}
