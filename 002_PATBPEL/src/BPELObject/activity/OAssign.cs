using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.LTS.@base;
using Assign = PAT.BPEL.LTS.activity.Assign;
using LTSVariable = PAT.BPEL.LTS.activity.Scope.Variable;
using LTSPart = PAT.BPEL.LTS.expression.MessageVarType.Part;

namespace PAT.BPEL.BPELObject.activity
{
    /// <summary>
    /// A list of copies from an r-value to an l-value, written back in the same form as the
    /// LTS Assign writes itself.
    /// </summary>
    public class OAssign : OActivity
    {
        public List<Copy> copy = new List<Copy>();

        public OAssign(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                List<Assign.Copy> copies = new List<Assign.Copy>();
                foreach (Copy c in copy)
                    copies.Add((Assign.Copy)info.ToLTSProcess(c, info));
                LTSProcess = new Assign(copies, new Activity(this, info));
            }
            return LTSProcess;
        }

        public interface LValue
        {
            OScope.Variable getVariable();
        }

        public interface RValue
        {
        }

        public class Copy : OBase
        {
            public LValue to;
            public RValue from;
            public bool keepSrcElementName;
            public bool ignoreMissingFromData;
            public bool ignoreUninitializedFromVariable;
            public bool insertMissingToData;

            public Copy(OProcess owner)
                : base(owner)
            {
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                    LTSProcess = new Assign.Copy((Assign.LValue)info.ToLTSProcess(to, info), (Assign.RValue)info.ToLTSProcess(from, info),
                        keepSrcElementName, ignoreMissingFromData, ignoreUninitializedFromVariable, insertMissingToData);
                return LTSProcess;
            }
        }

        /// <summary>
        /// A literal value, held as XML text.
        /// </summary>
        public class Literal : OBase, RValue
        {
            public String xmlLiteral;

            public Literal(OProcess owner)
                : base(owner)
            {
            }

            public XNode getLiteral()
            {
                return XElement.Parse(xmlLiteral);
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                    LTSProcess = new Assign.Literal(getLiteral());
                return LTSProcess;
            }
        }

        public class LValueExpression : OBase, LValue
        {
            public OLValueExpression expression;

            public LValueExpression(OProcess owner)
                : base(owner)
            {
            }

            public OScope.Variable getVariable()
            {
                return expression.getVariable();
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                    LTSProcess = new Assign.LValueExpression((PAT.BPEL.LTS.expression.LValueExpression)info.ToLTSProcess(expression, info));
                return LTSProcess;
            }
        }

        public class Expression : OBase, RValue
        {
            public OExpression expression;

            public Expression(OProcess owner)
                : base(owner)
            {
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                    LTSProcess = new Assign.AExpression((PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(expression, info));
                return LTSProcess;
            }
        }

        public class DirectRef : OBase, RValue, LValue
        {
            public OScope.Variable variable;
            public XName elName;

            public DirectRef(OProcess owner)
                : base(owner)
            {
            }

            public OScope.Variable getVariable()
            {
                return variable;
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                    LTSProcess = new Assign.DirectRef((LTSVariable)info.ToLTSProcess(variable, info), elName);
                return LTSProcess;
            }
        }

        public class VariableRef : OBase, RValue, LValue
        {
            public OScope.Variable variable;
            public OMessageVarType.Part part;
            public OMessageVarType.Part headerPart;
            public OExpression location;

            public VariableRef(OProcess owner)
                : base(owner)
            {
            }

            public OScope.Variable getVariable()
            {
                return variable;
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                    LTSProcess = new Assign.VariableRef((LTSVariable)info.ToLTSProcess(variable, info), (LTSPart)info.ToLTSProcess(part, info),
                        (LTSPart)info.ToLTSProcess(headerPart, info), (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(location, info));
                return LTSProcess;
            }
        }

        public class PropertyRef : OBase, RValue, LValue
        {
            public OScope.Variable variable;
            public OProcess.OPropertyAlias propertyAlias;

            public PropertyRef(OProcess owner)
                : base(owner)
            {
            }

            public OScope.Variable getVariable()
            {
                return variable;
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                    LTSProcess = new Assign.PropertyRef((LTSVariable)info.ToLTSProcess(variable, info),
                        (PAT.BPEL.LTS.BPELProcess.BPropertyAlias)info.ToLTSProcess(propertyAlias, info));
                return LTSProcess;
            }
        }

        public class PartnerLinkRef : OBase, RValue, LValue
        {
            public OPartnerLink partnerLink;
            public bool isMyEndpointReference;

            public PartnerLinkRef(OProcess owner)
                : base(owner)
            {
            }

            public OScope.Variable getVariable()
            {
                throw new NotSupportedException();
            }

            public override BProcess ToLTSFormat(LTSFormatterInfo info)
            {
                if (LTSProcess == null)
                    LTSProcess = new Assign.PartnerLinkRef((PAT.BPEL.LTS.other.PartnerLink)info.ToLTSProcess(partnerLink, info), isMyEndpointReference);
                return LTSProcess;
            }
        }

        private static void handleExpression(OExpression exp, XMLFormatter xf)
        {
            String expx = OExpression.GetExpressionXPath(exp);
            if (string.IsNullOrEmpty(expx))
                throw new CompilationException(new CommonCompilationMessages().errExpressionCannotIdentify());
            xf.AddTextContent(expx);
        }

        private static void handlePartnerlinkToXML(PartnerLinkRef l, XMLFormatter xf)
        {
            xf.AddAttribute("partnerLink", l.partnerLink.name);
            xf.AddAttribute("endpointReference", l.isMyEndpointReference ? "myRole" : "partnerRole");
        }

        private static void handleVariableRefToXML(VariableRef l, XMLFormatter xf, XMLFormatterInfo info)
        {
            String expxpath = OExpression.GetExpressionXPath(l.location);
            xf.AddAttribute("variable", l.variable.name);
            if (l.part != null) xf.AddAttribute("part", l.part.name);
            if (!string.IsNullOrEmpty(expxpath))
            {
                XMLFormatter queryxf = new XMLFormatter("query", info.processNamespace);
                queryxf.AddTextContent(expxpath);
                xf.AddContent(queryxf.ToXML());
            }
        }

        private static void handlePropertyRefToXML(PropertyRef l, XMLFormatter xf, XMLFormatterInfo info)
        {
            xf.AddAttribute("variable", l.variable.name);
            xf.AddAttribute("property", info.getShortName(l.propertyAlias.propertyName, xf));
        }

        /// <summary>
        /// Writes the "from" element; a DirectRef, like in the LTS Assign, gives an empty one.
        /// </summary>
        public static XElement handleFrom(RValue from, XMLFormatterInfo info)
        {
            XMLFormatter fromxf = new XMLFormatter("from", info.processNamespace);
            if (from is Literal)
            {
                XElement fromLitEl = new XElement(XName.Get("literal", info.processNamespace));
                fromLitEl.Add(((Literal)from).getLiteral());
                fromxf.AddContent(fromLitEl);
            }
            else if (from is Expression)
                handleExpression(((Expression)from).expression, fromxf);
            else if (from is PartnerLinkRef)
                handlePartnerlinkToXML((PartnerLinkRef)from, fromxf);
            else if (from is VariableRef)
                handleVariableRefToXML((VariableRef)from, fromxf, info);
            else if (from is PropertyRef)
                handlePropertyRefToXML((PropertyRef)from, fromxf, info);
            return fromxf.ToXML();
        }

        public static XElement handleTo(LValue to, XMLFormatterInfo info)
        {
            XMLFormatter toxf = new XMLFormatter("to", info.processNamespace);
            if (to is LValueExpression)
                handleExpression(((LValueExpression)to).expression, toxf);
            else if (to is PartnerLinkRef)
                handlePartnerlinkToXML((PartnerLinkRef)to, toxf);
            else if (to is VariableRef)
                handleVariableRefToXML((VariableRef)to, toxf, info);
            else if (to is PropertyRef)
                handlePropertyRefToXML((PropertyRef)to, toxf, info);
            return toxf.ToXML();
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("assign", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            foreach (Copy c in copy)
            {
                XMLFormatter copyxf = new XMLFormatter("copy", info.processNamespace);
                if (c.keepSrcElementName) copyxf.AddAttribute("keepSrcElementName", info.convertYesNo(c.keepSrcElementName));
                if (c.ignoreMissingFromData) copyxf.AddAttribute("ignoreMissingFromData", info.convertYesNo(c.ignoreMissingFromData));
                copyxf.AddContent(handleFrom(c.from, info));
                copyxf.AddContent(handleTo(c.to, info));
                xf.AddContent(copyxf.ToXML());
            }
            xf.AddContent(GetStandardElements(info));
            return xf.ToXML();
        }
    }
}
