/*
 * Checks a BPEL document in three passes: schema validation against the executable BPEL XSD, then
 * placement of each known extension attribute, then rejection of any unknown attribute in the
 * extension namespace. The constructor fills a table that maps each extension attribute name to
 * the element names allowed to carry it, and both later passes read that table, so adding an
 * extension attribute means adding an entry there. Each pass reports failure by throwing its own
 * exception type, so ValidateBPEL stops at the first pass that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.Utility;
using System.Xml.Schema;
using System.Xml;
using PAT.BPEL.BPELParser.compiler;

namespace PAT.BPEL.BPELParser.compiler
{
    public class BPELValidator
    {
        readonly XElement RootElement;
        /// <summary>
        /// Keys are qualified in the extension namespace through GetXName, and the key set doubles
        /// as the whitelist of extension attributes. Each value lists fully qualified element
        /// names, so an element in another namespace never matches.
        /// </summary>
        Dictionary<XName, List<XName>> ExtAttrToAllowedElements;

        public BPELValidator(XElement rootElement)
        {
            RootElement = rootElement;

            //attribute VS elements
            this.ExtAttrToAllowedElements = new Dictionary<XName, List<XName>>()
            {
            #region BadState    
                {GetXName("isBadState"), new List<XName>(new XName[]{ 
                        Bpel20QNames.PROCESS,
                        Bpel20QNames.FINAL_ASSIGN,
                        Bpel20QNames.FINAL_COMPENSATE,
                        Bpel20QNames.FINAL_EMPTY,
                        Bpel20QNames.FINAL_FLOW,
                        Bpel20QNames.FINAL_FOREACH,
                        Bpel20QNames.FINAL_INVOKE,
                        Bpel20QNames.FINAL_PICK,
                        Bpel20QNames.FINAL_RECEIVE,
                        Bpel20QNames.FINAL_REPEATUNTIL,
                        Bpel20QNames.FINAL_REPLY,
                        Bpel20QNames.FINAL_RETHROW,
                        Bpel20QNames.FINAL_SCOPE,
                        Bpel20QNames.FINAL_SEQUENCE,
                        Bpel20QNames.FINAL_IF,
                        Bpel20QNames.FINAL_EXIT,
                        Bpel20QNames.FINAL_THROW,
                        Bpel20QNames.FINAL_WAIT,
                        Bpel20QNames.FINAL_WHILE})},
            #endregion

            #region ResponseTimeTag   
                {GetXName("responseTimeTag"), new List<XName>(new XName[]{ 
                        Bpel20QNames.FINAL_RECEIVE,
                        Bpel20QNames.FINAL_ONMESSAGE
                        })},
            #endregion

            #region  MaxNumberOfLoop
            {GetXName("maxNumOfLoop"), new List<XName>(new XName[]{                         
                        Bpel20QNames.FINAL_WHILE})},
            #endregion
            #region  responseTimeInMSec
            {GetXName("responseTimeInMSec"), new List<XName>(new XName[]{                         
                        Bpel20QNames.FINAL_WHILE})}
            #endregion

            };

        }

        public void ValidateBPEL()
        {

            // Schema errors are reported first, and the extension checks run only on documents the
            // XSD accepted.
            ValidateBPELWithXSD();
            ValidiateExtAttrInCorrectElem();
            ValidateNoUnsupportedExtAttr();

        }

        private void ValidateNoUnsupportedExtAttr()
        {
            // Walks every element, including the root, and every attribute on each one. Attributes
            // outside the extension namespace are ignored here, and the first unknown extension
            // attribute throws.
            foreach (XElement el in RootElement.DescendantsAndSelf())
            {
                foreach (XAttribute att in el.Attributes())
                {
                    if (att.Name.Namespace == BPELConstant.BPELExtensionNamespace)
                    {
                        if (!ExtAttrToAllowedElements.ContainsKey(att.Name))
                        {
                            String pattern = "The attribute {0} is not allowed under the namespace: {1}";

                            String message = String.Format(pattern, att.Name.LocalName, BPELConstant.BPELExtensionNamespace);

                            throw new BPELExtendingAttributeNotAllowed(message);

                        }
                    }
                }
            }
        }

        //属性填错位置
        private void ValidiateExtAttrInCorrectElem()
        {
            // For each known extension attribute, finds every element carrying it and throws on
            // the first one whose qualified name is not in the allowed list. For example,
            // maxNumOfLoop on a sequence element fails, because only FINAL_WHILE is listed for it.
            foreach (KeyValuePair<XName, List<XName>> kp in ExtAttrToAllowedElements)
            {

                XName attributeName = kp.Key;
                List<XName> allowedElements = kp.Value;

                var elegible = RootElement.DescendantsAndSelf()
                    .Where(el => el.Attribute(attributeName) != null);

                //i only check the attributes i care about
                //aka, i don't care what kind of attr is there
                //tho, i only care who has the attr i care
                foreach (XElement el in elegible)
                {
                    if (!allowedElements.Contains(el.Name))
                    {
                        String pattern = "The attribute {0} cannot be used in element {1}. It can only be placed in the following elements:\r\n{2}";

                        // The attribute appears as its full XName, with the namespace in braces,
                        // while the element shows only its local name.
                        String message = String.Format(pattern, attributeName, el.Name.LocalName, JoinList(allowedElements));

                        throw new BPELExtendingAttributeNotMatchElementName(message);

                    }
                }

            }
        }

        private void ValidateBPELWithXSD()
        {
            // Validate works on an XDocument, so the root element is wrapped in a new document.
            XDocument doc = new XDocument(new object[] { RootElement });
            // The resolver is rooted at the default XSD location. The map entry links the W3C
            // xml.xsd location to the local name xml.xsd, for the resolver to use when the schema
            // set resolves imports.
            var t = new BPELCompilerDriver.MyXmlResolver(new Uri(BPELUtility.GetDefaultXSDPath()));
            t.UriMap.Add("http://www.w3.org/2001/xml.xsd", "xml.xsd");
            // Add our schema to the set
            XmlSchemaSet schemas = new XmlSchemaSet();
            schemas.XmlResolver = t;
            schemas.Add("http://docs.oasis-open.org/wsbpel/2.0/process/executable", XmlReader.Create(BPELUtility.GetDefaultXSDPath("ws-bpel_executable_FromBook.xsd")));

            // Validate the built document
            bool errors = false;
            StringBuilder sb = new StringBuilder();
            // The handler collects every event into one text, each followed by a blank line,
            // instead of throwing on the first. Warnings as well as errors set the flag, and
            // passing true attaches schema information to the validated nodes.
            doc.Validate(schemas, delegate(object o, ValidationEventArgs e)
            {
                sb.AppendLine(e.Message);
                sb.AppendLine("");
                errors = true;

            }, true);

            if (errors)
            {
                throw new BPELExecutableXSDNotMatch(sb.ToString());
            }
        }

        /// <summary>
        /// Joins local names with commas and drops the trailing comma, so names a and b give a,b.
        /// An empty list gives an empty string.
        /// </summary>
        private String JoinList(List<XName> XNames)
        {
            StringBuilder sb = new StringBuilder();

            foreach (XName XN in XNames)
            {
                sb.Append(XN.LocalName + ",");
            }

            if (XNames.Count > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();

        }

        private XName GetXName(String attr)
        {
            return XName.Get(attr, BPELConstant.BPELExtensionNamespace);
        }



    }
}
