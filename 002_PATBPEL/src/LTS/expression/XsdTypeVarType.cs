/*
 * Describes a variable whose type is an XML Schema type name and turns initial values or message
 * parts into values of that type. Complex types become an ElementValue around an element. Simple
 * types become a SimpleTypeValue holding the text, with the built-in schema type looked up from
 * the name. The ID is built from the type name and the simple flag.
 */
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;
using PAT.BPEL.Environment;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS.expression
{
    /// <summary>
    /// A variable typed by an XML Schema type name. A simple type gives a SimpleTypeValue (typed
    /// when it is a built-in type); a complex type gives an ElementValue.
    /// </summary>
    public class XsdTypeVarType : VarType
    {
        public XName xsdType;
        public bool simple;

        public XsdTypeVarType(XName xsdType, bool simple)
        {
            this.xsdType = xsdType;
            this.simple = simple;

            StringBuilder sb = new StringBuilder(50);
            sb.Append(BPELConstant.XSDTYPEVARTYPE);
            sb.Append(BPELUtility.GetProcessID(xsdType));
            sb.Append(BPELConstant.DELIM);
            sb.Append(BPELUtility.GetProcessID(simple));
            sb.Append(BPELConstant.DELIM);
            sb.Append(ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(sb.ToString());
        }

        public override BPELValue ToValue(PAT.BPEL.LTS.activity.Assign.RValue InitialValue, BPELValuation GlobalEnv, ConfigInfo ci)
        {
            // With no initial value, init is null and the value is created without content.
            object init = InitialValue == null ? null : InitialValue.Evaluate(GlobalEnv, ci);
            if (!simple)
                return new ElementValue(xsdType, (XElement)init, null, null);
            XElement e = init as XElement;
            // The text is an element's Value, which joins all its descendant text, or the Value of
            // an XText. Any other non-null result fails the cast to XText.
            return NewSimpleValue(init == null ? null : e != null ? e.Value : ((XText)init).Value);
        }

        public override BPELValue ToValue(XElement partValue, BPELValuation GlobalEnv, ConfigInfo ci)
        {
            if (!simple)
                return new ElementValue(xsdType, partValue == null ? null : BPELUtility.GetFirstChildElement(partValue), null, null);
            return NewSimpleValue(partValue == null ? null : partValue.Value);
        }

        private SimpleTypeValue NewSimpleValue(string text)
        {
            // GetBuiltInSimpleType returns null for a name that is not a built-in XML Schema type,
            // such as a user-defined simple type, so the value is then untyped.
            XmlSchemaSimpleType type = XmlSchemaType.GetBuiltInSimpleType(BPELUtility.XNameToQName(xsdType));
            return new SimpleTypeValue(xsdType, null, type, text == null ? null : new XText(text));
        }
    }
}
