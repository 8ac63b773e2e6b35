/*
 * Holds one XPath variable's value as a fixed string. Evaluate returns that string whatever
 * context it is given, so an expression sees the text captured when the variable was resolved.
 */
using System;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace PAT.BPEL.Environment.evaluator.xpath
{
    public sealed class CustomVariable : IXsltContextVariable
    {
        private string m_Name;
        private string m_value;

        /// <summary>
        /// Internal, so only code in this assembly, such as the resolving context, creates these.
        /// </summary>
        internal CustomVariable(string name, string value)
        {
            m_Name = name;
            m_value = value;
        }

        public Object Evaluate(XsltContext xsltContext)
        {
            //the value is simply returned as a string
            return m_value;
        }

        public bool IsLocal
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsParam
        {
            get { throw new NotImplementedException(); }
        }

        public XPathResultType VariableType
        {
            get { throw new NotImplementedException(); }
        }
    }
}
