/*
 * Wraps a variable declaration, working out from its attributes which kind of type it has and the
 * qualified type name, plus an optional inline initializer.
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    /// <summary>
    /// A variable declaration, typed by messageType, element or (otherwise) type.
    /// </summary>
    public class Variable : BpelObject
    {
        public enum Kind { SCHEMA, ELEMENT, MESSAGE }

        public Variable(XElement el) : base(el) { }

        public Kind getKind()
        {
            // Checked in this order, so a declaration with both messageType and element counts as
            // MESSAGE.
            if (getAttribute("messageType") != null)
                return Kind.MESSAGE;
            if (getAttribute("element") != null)
                return Kind.ELEMENT;
            return Kind.SCHEMA;
        }

        public String getName()
        {
            return getAttribute("name");
        }

        public XName getTypeName()
        {
            // Reads the attribute that getKind chose, so the name always matches the kind.
            switch (getKind())
            {
                case Kind.MESSAGE: return derefQName1(getAttribute("messageType"));
                case Kind.ELEMENT: return derefQName1(getAttribute("element"));
                default: return derefQName1(getAttribute("type"));
            }
        }

        /// <summary>
        /// The inline initializer (from-spec), or null.
        /// </summary>
        public ToFrom getFrom()
        {
            // Found by element name, because from is wrapped as the ToFrom base class.
            return (ToFrom)getFirstChild(rewriteTargetNS(XName.Get("from")));
        }
    }
}
