/*
 * Holds a BPEL variable's XML element together with its element name, partial schema info and the
 * full schema set. Values coming in through AssignValue, ReplaceValues and GetClone are copied
 * with the XElement copy constructor. SetElement and both getters hand over the stored element
 * itself.
 */
using PAT.BPEL.BPELParser.utility;
using System.Xml.Linq;
using System.Xml.Schema;
using System;
using PAT.BPEL.Utility;
using PAT.BPEL.Environment.@base;

namespace PAT.BPEL.Environment
{
    public class ElementValue : XMLValue
    {
        /// <summary>
        /// element name
        /// </summary>
        public XName name;

        /// <summary>
        /// xml element value
        /// </summary>
        public XElement value;

        /// <summary>
        /// partial type info of the Xelement value
        /// </summary>
        public XmlSchemaObject partial;

        public ElementValue(XName name, XmlSchemaSet full)
        {
            this.name = name;
            var qname = BPELUtility.XNameToQName(name);
            // Looks up the global element declaration for this name in the schema set; value stays
            // null until something assigns it.
            this.partial = full.GlobalElements[qname];
            this.full = full;
        }

        public ElementValue(XName name, XElement xe, XmlSchemaObject partial, XmlSchemaSet full)
        {
            this.name = name;
            this.value = xe;
            this.partial = partial;
            this.full = full;
        }
        public override void AssignValue(XObject obj)
        {
            if (!(obj is XElement))
            {
                throw new BPELTypeMismatchedException("");
            }

            // Copies the input so that later edits to the source element do not reach this value.
            var new_value = new XElement((XElement)obj);

            this.value = new_value;
        }
        public override void SetElement(XElement xe)
        {
            // Stores the reference without copying, so the caller and this value share one
            // element.
            this.value = xe;
        }
        public override BPELValue GetClone()
        {
            XElement copy = null;
            // A null value stays null in the clone; partial and full are shared with the original,
            // not copied.
            if (this.value != null)
                copy = new XElement(this.value);
            return new ElementValue(this.name, copy, this.partial, this.full);
        }
        public override void ReplaceValues(BPELValue mv)
        {
            if (!(mv is ElementValue))
            {
                throw new BPELTypeMismatchedException("");
            }

            ElementValue mv2 = (ElementValue)mv;
            this.value = new XElement(mv2.value);
        }

        public override XNode GetXMLValue()
        {
            // Both getters return the stored element itself, so changes made through them alter
            // this value.
            return value;
        }

        public override XElement GetXMLElement()
        {
            return value;
        }
    }
}
