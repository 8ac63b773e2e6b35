/*
 * Evaluates BPEL XPath strings against a valuation of process variables. The result is narrowed to
 * an int, a bool, an assignable node, or a node under a given value. Every public entry but
 * EvalContextNodeXPath goes through EvaluateGeneralXPath. That method sends text starting with $
 * and containing a slash to direct variable or message-part lookup, and everything else to
 * CommonEvaluate with no context element. CommonEvaluate compiles the expression to learn its
 * return type and hands a custom context the valuation and a per-call mapping of embedded
 * variables. The mapping's entries are then spliced into the text as quoted literals before the
 * real evaluation.
 */
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.Environment.@base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace PAT.BPEL.Environment.evaluator.xpath
{
    public class XPathEvaluator
    {
        /// <summary>
        /// The four shapes AnalyseXPath tells apart: whether the leading $name has a .part suffix,
        /// and whether a path follows the first slash.
        /// </summary>
        private enum XPathStartType { varOnly, varPartOnly, varOnlyXpath, varPartXPath }

        /// <summary>
        /// for boolean and integer, accept int 1 = true 0 = false
        /// </summary>
        public int EvaluateIntValue(string XPath, BPELValuation bpelValuation, MyDictionary<string, string> nsMapping, ConfigInfo ci)
        {
            XPathResultType resultType = XPathResultType.Any;
            object result = EvaluateGeneralXPath(XPath, bpelValuation, nsMapping, ci, out resultType);

            // A Number result arrives as a double and is truncated toward zero, so 2.9 gives 2 and
            // -2.9 gives -2. Any other result type, including the Any set for $-prefixed paths,
            // only succeeds when the result is a SimpleTypeValue that isWeakInt accepts.
            if (resultType == XPathResultType.Number)
                return (int)(double)result;
            else
            {
                if (result is SimpleTypeValue)
                {
                    SimpleTypeValue str = (SimpleTypeValue)result;
                    int value;
                    if (str.isWeakInt(out value))
                        return value;
                }

                throw new BPELTypeMismatchedException("XPath returned type must be of type integer");
            }
        }

        public bool EvaluateBoolValue(string XPath, BPELValuation bpelValuation, MyDictionary<string, string> nsMapping, ConfigInfo ci)
        {
            XPathResultType resultType = XPathResultType.Any;
            object result = EvaluateGeneralXPath(XPath, bpelValuation, nsMapping, ci, out resultType);

            // As with integers, only a Boolean result type is unboxed directly. Otherwise a
            // SimpleTypeValue accepted by isWeakBoolean is the sole way out, and anything else
            // throws.
            if (resultType == XPathResultType.Boolean)
                return (bool)result;
            else
            {
                if (result is SimpleTypeValue)
                {
                    SimpleTypeValue str = (SimpleTypeValue)result;
                    bool value;
                    if (str.isWeakBoolean(out value))
                        return value;
                }
                throw new BPELTypeMismatchedException("XPath returned type must be of type boolean");
            }
        }

        public object EvaluateAssignXPath(string XPath, BPELValuation bpelValuation, MyDictionary<string, string> nsMapping, ConfigInfo ci)
        {
            XPathResultType resultType = XPathResultType.Any;
            object result = EvaluateGeneralXPath(XPath, bpelValuation, nsMapping, ci, out resultType);

            // Results that are not nodes, such as numbers, strings and booleans, become text nodes
            // with their string form. An empty selection stays null for the copy to report.
            if (result != null && !(result is XObject))
            {
                //varaible asssignment has been normalized, so string in result is treated as text
                result = new XText(result.ToString());
            }

            return result;
        }

        public XObject EvalContextNodeXPath(BPELValue contextNode, string xpath, BPELValuation bpelValuation, MyDictionary<string, string> nsMapping, ConfigInfo ci)
        {
            XPathResultType resultType = XPathResultType.Any;
            // Uses the value's element as the context node. The result is cast to XObject, so the
            // expression has to select nodes; an empty selection gives null.
            return (XObject)CommonEvaluate(contextNode.GetXMLElement(), xpath, bpelValuation, nsMapping, ci, out resultType);
        }

        /// <summary>
        /// for boolean and integer, only return standard type such as double, bool
        /// </summary>
        private object EvaluateGeneralXPath(string XPath, BPELValuation bpelValuation, MyDictionary<string, string> nsMapping, ConfigInfo ci, out XPathResultType resultType)
        {
            // A bare $v with no slash does not take this branch; it goes to CommonEvaluate like
            // any other expression.
            if (XPath.Trim().StartsWith("$") && XPath.IndexOf('/') >= 0)
            {
                string varName = "", partName = "", realxpath = "";
                XPathStartType type = XPathStartType.varOnly;
                AnalyseXPath(XPath, out type, out varName, out partName, out realxpath);
                resultType = XPathResultType.Any;

                // varOnly and varPartOnly are only reached when nothing follows the slash, e.g.
                // $v/ or $v.p/, because AnalyseXPath drops empty segments.
                if (type == XPathStartType.varOnly)
                {
                    return bpelValuation.resolveVariable(varName, ci);
                }
                else if (type == XPathStartType.varPartOnly)
                {
                    return bpelValuation.resolveMessagePart(varName, partName, ci);
                }
                else if (type == XPathStartType.varOnlyXpath)
                {
                    // For $v/a/b, variable v is resolved and /a/b is evaluated with its element as
                    // the context node.
                    BPELValue messageVar = bpelValuation.resolveVariable(varName, ci);
                    return EvalContextNodeXPath(messageVar, realxpath, bpelValuation, nsMapping, ci);
                }
                else //XPathStartType.varPartXPath
                {
                    XMLValue partVar = bpelValuation.resolveMessagePart(varName, partName, ci);
                    return EvalContextNodeXPath(partVar, realxpath, bpelValuation, nsMapping, ci);
                }
            }
            else
                return CommonEvaluate(null, XPath.Trim(), bpelValuation, nsMapping, ci, out resultType);
        }

        /// <summary>
        /// for boolean and integer, only return standard type such as double, bool
        /// </summary>
        private object CommonEvaluate(XContainer elements, string xpath, BPELValuation bpelValuation, MyDictionary<string, string> nsMapping, ConfigInfo ci, out XPathResultType resultType)
        {
            // A throwaway element gives the navigator a node to stand on when there is no context,
            // so context-free expressions can still be compiled and evaluated.
            if (elements == null)
                elements = new XElement("dummy");

            //evaluate variable references in XPath first
            MyDictionary<string, string> embedVarMapping = new MyDictionary<string, string>();                  //(embedded XPath variable, value)

            XPathNavigator nav = elements.CreateNavigator();
            var expr = nav.Compile(xpath);
            // The compiled expression supplies only the return type and the custom context. The
            // text actually evaluated below is the rewritten _xpath.
            expr.SetContext(new XPathCustomContext(bpelValuation, embedVarMapping, ci));

            //then we can evaluate the whole XPath 
            XmlNamespaceManager ns = new XmlNamespaceManager(nav.NameTable);
            foreach (KeyValuePair<string, string> dic in nsMapping)
                ns.AddNamespace(dic.Key, dic.Value);

            //replace all the embedded variables with their raw values
            string _xpath = xpath;
            // Longer names are replaced first so a name that prefixes another cannot break it.
            // With keys a and ab, replacing $a first would turn $ab into a quoted value followed
            // by b.
            foreach (KeyValuePair<string, string> dic in embedVarMapping.OrderByDescending(d => d.Key.Length))
                _xpath = _xpath.Replace("$" + dic.Key, "'" + dic.Value + "'");

            resultType = expr.ReturnType;
            // Scalar results come back from the navigator as double, bool or string. Anything else
            // is treated as a node set and reduced to its first node, or null when empty.
            if (expr.ReturnType == XPathResultType.Boolean || expr.ReturnType == XPathResultType.Number || expr.ReturnType == XPathResultType.String)
                return nav.Evaluate(_xpath, ns);
            else
            {
                IEnumerable items = null;
                items = elements.XPathEvaluate(_xpath, ns) as IEnumerable;
                return items.Cast<XObject>().FirstOrDefault();
            }
        }

        private void AnalyseXPath(string xPath, out XPathStartType type, out string startVar, out string startPart, out string realxpath)
        {
            startVar = "";
            startPart = "";
            realxpath = "";
            // The split uses the trimmed text, but realxpath is cut from the untrimmed text at its
            // first slash. For example, $v.p/a/b gives startVar v, startPart p and realxpath /a/b.
            string trimXPath = xPath.Trim();
            string[] ss = trimXPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            //analyze the starting variable
            string s = ss[0].Trim();
            string[] ss1 = s.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            bool hasDotPart = (ss1.Length > 1);
            bool hasRealXpath = (ss.Length > 1);

            startVar = ss1[0].Substring(1);

            if (hasDotPart)
                startPart = ss1[1];
            if (hasRealXpath)
                realxpath = xPath.Substring(xPath.IndexOf("/"));

            if (!hasDotPart && !hasRealXpath)
                type = XPathStartType.varOnly;
            else if (hasDotPart && !hasRealXpath)
                type = XPathStartType.varPartOnly;
            else if (!hasDotPart && hasRealXpath)
                type = XPathStartType.varOnlyXpath;
            else// (hasDotPart && hasRealXpath)
                type = XPathStartType.varPartXPath;
        }
    }
}
