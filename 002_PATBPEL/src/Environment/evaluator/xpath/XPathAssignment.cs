/*
 * Copies a value from a source node to a destination node for BPEL assignment, for both wrapped
 * BPEL values (MessageValue, XMLValue) and raw LINQ to XML nodes. The public object overload
 * checks nulls and types, lets two BPEL values replace each other, unwraps an XMLValue source and
 * hands raw nodes to a private XObject overload. That overload picks one of nine typed copies by
 * the concrete kinds of the two nodes. Element-to-element copies replace structure, while every
 * other pair copies only the string Value.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using PAT.BPEL.Environment.@base;

namespace PAT.BPEL.Environment.evaluator.xpath
{ 
    public class XPathAssignment
    {
        /// <summary>
        /// ignoreMissingFromData turns a null source into a silent no-op instead of an exception;
        /// keepSrcElement only matters when both ends turn out to be elements.
        /// </summary>
        public void AssignNode(object fromNode, object toNode, bool ignoreMissingFromData, bool keepSrcElement)
        {
            if (fromNode == null)
            {
                if (!ignoreMissingFromData) throw new BPELSelectionException("from Node cannot be null");
            }
            else
            {
                if (toNode == null)
                {
                    throw new BPELSelectionException("To Node cannot be null");
                }
                // Mixing a raw XML node with a message on either side is rejected with
                // BPELFromToTypeMissmatchedException before any copy is attempted.
                if (
                    ((toNode is XObject) && ((fromNode is MessageValue))) ||
                    ((fromNode is XObject) && ((toNode is MessageValue)))
                    )
                {
                    throw new BPELFromToTypeMissmatchedException();
                }
                else
                {
                    // When both sides are BPEL values, ReplaceValues does the copy, and any
                    // exception it throws is reported as a type mismatch instead.
                    if (((toNode is MessageValue) || (toNode is XMLValue)) && ((fromNode is MessageValue) || (fromNode is XMLValue)))
                    {
                        BPELValue to_ = (BPELValue)toNode;
                        try
                        {
                            to_.ReplaceValues((BPELValue)fromNode);
                        }
                        catch (Exception)
                        {
                            throw new BPELFromToTypeMissmatchedException();
                        }
                    }
                    else
                    {
                        XObject fromXML = null;
                        XObject toXML = null;
                        XMLValue val;

                        // An XMLValue destination takes the source through AssignValue; BPEL-value
                        // sources were handled above, so the cast requires the source to be an
                        // XObject here.
                        if (toNode is XMLValue)
                        {
                            val = (XMLValue)toNode;
                            val.AssignValue((XObject)fromNode);
                        }
                        else
                        {

                            // Here the destination must be a raw XObject, otherwise the cast
                            // throws InvalidCastException.
                            toXML = (XObject)toNode;
                            if (fromNode is XMLValue)
                            {
                                val = (XMLValue)fromNode;
                                fromXML = val.GetXMLValue();
                            }
                            else
                            {
                                fromXML = (XObject)fromNode;
                            }


                            // fromXML and toXML are declared as XObject, so overload resolution
                            // picks the private XObject overload rather than calling this method
                            // again.
                            AssignNode(fromXML, toXML, ignoreMissingFromData, keepSrcElement);

                        }

                    }

                }
            }
        }

        private void AssignNode(XObject fromNode, XObject toNode, bool ignoreMissingFromData, bool keepSrcElement)
        {
            if (fromNode == null)
            {
                if (!ignoreMissingFromData) throw new BPELSelectionException("from Node cannot be null");
            }
            else
            {
                if (toNode == null)
                {
                    throw new BPELSelectionException("To Node cannot be null");
                }
                // XCData derives from XText and is handled as text; any other pair, such as a
                // comment or processing instruction on either side, falls through and nothing is
                // copied.
                if ((fromNode is XElement) && (toNode is XElement))
                {
                    AssignNode((XElement)fromNode, (XElement)toNode, keepSrcElement);


                }
                else if ((fromNode is XElement) && (toNode is XAttribute))
                {
                    AssignNode((XElement)fromNode, (XAttribute)toNode);
                }
                else if ((fromNode is XElement) && (toNode is XText))
                {
                    AssignNode((XElement)fromNode, (XText)toNode);
                }
                else if ((fromNode is XAttribute) && (toNode is XElement))
                {
                    AssignNode((XAttribute)fromNode, (XElement)toNode);
                }
                else if ((fromNode is XAttribute) && (toNode is XAttribute))
                {
                    AssignNode((XAttribute)fromNode, (XAttribute)toNode);
                }
                else if ((fromNode is XAttribute) && (toNode is XText))
                {
                    AssignNode((XAttribute)fromNode, (XText)toNode);
                }
                else if ((fromNode is XText) && (toNode is XElement))
                {
                    AssignNode((XText)fromNode, (XElement)toNode);
                }
                else if ((fromNode is XText) && (toNode is XAttribute))
                {
                    AssignNode((XText)fromNode, (XAttribute)toNode);
                }
                else if ((fromNode is XText) && (toNode is XText))
                {
                    AssignNode((XText)fromNode, (XText)toNode);
                }
            }

            return;
        }


        #region Copy the data from Source to Destination

        private void AssignNode(XElement fromNode, XElement destNode, bool keepSrcElement)
        {
            if (keepSrcElement)
            {
                replaceNode(fromNode, destNode);
            }
            else
            {
                // Parent, name and position among sibling elements are recorded first, because the
                // replacement is a new object that destNode no longer points to. Example: a dest
                // <price> that is the third child element (index 2) with source <cost>5</cost>
                // ends as <price>5</price> at index 2.
                XElement pNode = destNode.Parent;
                XName name = destNode.Name;
                int index = destNode.ElementsBeforeSelf().Count();
                replaceNode(fromNode, destNode);
                // Without a parent, replaceNode rewrote destNode itself, so the name can be
                // restored on destNode directly.
                if (pNode != null)
                    pNode.Elements().ElementAt(index).Name = name;
                else
                    destNode.Name = name;
            }
        }

        private void replaceNode(XElement fromNode, XElement destNode)
        {
            // With a parent, ReplaceWith inserts a deep copy from the XElement copy constructor,
            // so the source stays in its own tree and destNode becomes detached. A parentless
            // element cannot be replaced, so its attributes, name and children are overwritten in
            // place and the caller's reference stays valid.
            if (destNode.Parent != null)
            {
                destNode.ReplaceWith(new XElement(fromNode));
            }
            else
            {
                // ReplaceAttributesNodes in XDM:2
                destNode.ReplaceAttributes((IEnumerable<XAttribute>)fromNode.Attributes());
                // SetName in XDM:3
                destNode.Name = fromNode.Name;
                // ReplaceAllChildNodes in XDM:4
                destNode.ReplaceNodes(fromNode.Nodes());
            }
        }

        private void AssignNode(XElement fromNode, XAttribute destNode)
        {
            // XElement.Value is the concatenated text of all descendants, so a source
            // <a><b>1</b><c>2</c></a> writes "12".
            destNode.Value = fromNode.Value;
        }

        private void AssignNode(XElement fromNode, XText destNode)
        {
            destNode.Value = fromNode.Value; //not handle the transformation from node to text    
        }
        
        private void AssignNode(XAttribute fromNode, XAttribute destNode)
        {
                destNode.Value = fromNode.Value;                            
        }

        private void AssignNode(XAttribute fromNode, XElement destNode)
        {
                // Setting an element's Value replaces all of its child nodes with a single text
                // node holding the attribute's value.
                destNode.Value = fromNode.Value;
            
        }
        private void AssignNode(XAttribute fromNode, XText destNode)
        {
                destNode.Value = fromNode.Value;                       
        }

        private void AssignNode(XText fromNode, XText destNode)
        {
                destNode.Value = fromNode.Value;                        
        }

        private void AssignNode(XText fromNode, XAttribute destNode)
        {
                destNode.Value = fromNode.Value;                                    
        }


        public void AssignNode(XText fromNode, XElement destNode)
        {
            destNode.Value = fromNode.Value; //not handle the transformation from node to text

        }

        #endregion
 
    }
}
