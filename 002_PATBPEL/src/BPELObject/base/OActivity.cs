/*
 * Holds the attributes and links common to every compiled activity, plus a parent reference fixed
 * at construction. GetStandardAttribute returns attributes only for values that are set: a
 * non-empty name, and the suppressJoinFailure and isBadState flags only when true.
 * GetStandardElements builds a targets element, with the join condition when it has XPath text,
 * and a sources element whose entries come from each link's getSource. Subclasses call both
 * methods from their own ToXML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.Utility;

namespace PAT.BPEL.BPELObject.@base
{
    /// <summary>
    /// Base of the compiled activities: the standard attributes and links, and their output in
    /// the same form as the LTS Activity writes them.
    /// </summary>
    public abstract class OActivity : OAgent
    {
        public String name;
        /// <summary>
        /// Written in the BPEL extension namespace, and only when true.
        /// </summary>
        public bool isBadState;
        public bool suppressJoinFailure;
        public OExpression joinCondition;
        public HashSet<OLink> sourceLinks = new HashSet<OLink>();
        public HashSet<OLink> targetLinks = new HashSet<OLink>();

        /// <summary>
        /// There is no setter, so the parent stays as given to the constructor.
        /// </summary>
        private OActivity _parent;

        protected OActivity(OProcess owner, OActivity parent)
            : base(owner)
        {
            _parent = parent;
        }

        public OActivity getParent()
        {
            return _parent;
        }

        public List<XAttribute> GetStandardAttribute(XMLFormatterInfo info)
        {
            List<XAttribute> standards = new List<XAttribute>();
            // A null name and an empty name are both left out.
            if (!string.IsNullOrEmpty(name))
                standards.Add(new XAttribute("name", name));
            // False flags are never written, so output that lacks the attribute stands for false.
            if (suppressJoinFailure)
                standards.Add(new XAttribute("suppressJoinFailure", info.convertYesNo(suppressJoinFailure)));
            if (isBadState)
                standards.Add(new XAttribute(XName.Get("isBadState", BPELConstant.BPELExtensionNamespace), info.convertYesNo(isBadState)));
            return standards;
        }

        public List<XElement> GetStandardElements(XMLFormatterInfo info)
        {
            List<XElement> standards = new List<XElement>();
            // Targets are written only when target links exist. Without them the join condition is
            // not output at all.
            if (targetLinks.Count > 0)
            {
                XMLFormatter xfTargets = new XMLFormatter("targets", info.processNamespace);
                // A null or non-XPath join condition gives "" and is left out silently. Unlike the
                // loop and switch conditions, it does not throw.
                String xpath = OExpression.GetExpressionXPath(joinCondition);
                if (!string.IsNullOrEmpty(xpath))
                {
                    XElement joinCond = new XElement(XName.Get("joinCondition", info.processNamespace));
                    joinCond.Add(xpath);
                    xfTargets.AddContent(joinCond);
                }
                foreach (OLink link in targetLinks)
                {
                    XMLFormatter xfTarget = new XMLFormatter("target", info.processNamespace);
                    xfTarget.AddAttribute("linkName", link.name);
                    xfTargets.AddContent(xfTarget.ToXML());
                }
                standards.Add(xfTargets.ToXML());
            }
            if (sourceLinks.Count > 0)
            {
                XMLFormatter xfSources = new XMLFormatter("sources", info.processNamespace);
                foreach (OLink link in sourceLinks)
                    xfSources.AddContent(link.getSource(info));
                standards.Add(xfSources.ToXML());
            }
            return standards;
        }
    }
}
