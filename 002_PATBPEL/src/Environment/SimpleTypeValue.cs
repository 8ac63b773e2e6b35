/*
 * Wraps one XML simple-type value as an optional XText node plus, when known, its schema simple
 * type, so callers can test it either by declared type or by parsing its text. The isStrong checks
 * rely only on the schema type and return false when none was set, as with the string-pair
 * constructor. The isWeak checks ignore the type and try to parse the current text. Clone, replace
 * and assign each store a new XText copied from their source.
 */
using System;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser.utility;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml;
using PAT.BPEL.Environment.@base;

namespace PAT.BPEL.Environment
{
    public class SimpleTypeValue : XMLValue
    {
        public XName name;
        public XText value = null;

        private XmlSchemaSimpleType type;

        public bool isStrongInt()
        {
            if (type != null)
                return type.Datatype.TypeCode == XmlTypeCode.Int
                    || type.Datatype.TypeCode == XmlTypeCode.Integer;
            return false;
        }

        public bool isStrongBoolean()
        {
            if (type != null)
                return type.Datatype.TypeCode == XmlTypeCode.Boolean;
            return false;
        }

        public bool isWeakInt(out int a)
        {
            // Succeeds only when the text fits Int32; e.g. "42" gives true with a = 42, while
            // "4.2" gives false.
            return Int32.TryParse(this.value.Value, out a);
        }

        public bool isWeakBoolean(out bool b)
        {
            return Boolean.TryParse(this.value.Value, out b);
        }

        public override void setText(string text)
        {
            // Changes the existing text node in place, so every holder of that node sees the new
            // text.
            this.value.Value = text;
        }

        public SimpleTypeValue(String name, String value)
            : base()
        {
            // No schema type is set here, so the isStrong checks on such a value return false.
            this.name = XName.Get(name, BPELConstant.AssertVarNamespace);
            if (value != null)
                this.value = new XText(value);
        }

        public SimpleTypeValue(XName name, XmlSchemaSet full, XmlSchemaSimpleType type, XText value)
        {
            this.name = name;
            this.full = full;
            this.type = type;
            this.value = value;
        }

        public SimpleTypeValue(XName name, XmlSchemaSet full)
        {
            // The value's own name doubles as its type name: built-in XSD types are tried first,
            // then the schema set's global types; a missing entry and a complex type both end in
            // the exception.
            XmlQualifiedName xqn = BPELUtility.XNameToQName(name);
            this.name = name;
            this.full = full;
            XmlSchemaSimpleType xsst = XmlSchemaType.GetBuiltInSimpleType(xqn);
            if (xsst != null)
                this.type = xsst;
            else
            {
                XmlSchemaType xst = (XmlSchemaType)full.GlobalTypes[xqn];
                if (xst is XmlSchemaSimpleType)
                {
                    this.type = (XmlSchemaSimpleType)xst;
                }
                else
                    throw new BPELXMLTypeException("No XMLType can be found!");
            }
        }


        public override BPELValue GetClone()
        {
            XText cloneValue = null;
            if (this.value != null)
            {
                cloneValue = new XText(this.value);
            }
            // The schema set and type are shared with the clone; only the text node is copied.
            return new SimpleTypeValue(this.name, this.full, this.type, cloneValue);
        }

        public override void ReplaceValues(BPELValue mv)
        {
            if (!(mv is SimpleTypeValue))
            {
                throw new BPELTypeMismatchedException("");
            }
            SimpleTypeValue stv = (SimpleTypeValue)mv;
            // Only the text is taken over; name and type stay those of this value.
            this.value = stv.value == null ? null : new XText(stv.value);
        }

        public override XNode GetXMLValue()
        {
            if (value != null)
                return value;
            else return null;
        }

        //只替换值
        public override void AssignValue(XObject obj)
        {
            if (!(obj is XText))
            {
                throw new BPELTypeMismatchedException("");
            }
            this.value = new XText((XText)obj);
        }
    }
}
