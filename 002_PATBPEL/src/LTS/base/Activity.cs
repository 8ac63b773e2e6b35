/*
 * Base LTS activity carrying the BPEL fields common to every activity: join condition,
 * suppressJoinFailure, a bad-state flag, source and target links, name and parent. One constructor
 * converts a parsed OActivity, passing the join condition and each link through info.ToLTSProcess;
 * the other copies the fields of an existing Activity. Both then run generateID, which folds every
 * field into one string and registers it as ProcessID. Subclasses such as RepeatUntil and
 * Terminate use GetStandardAttribute and GetStandardElements in their ToXML to write the shared
 * attributes and the targets and sources elements.
 */
using System;
using System.Collections.Generic;
using PAT.BPEL.Environment;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS.@base
{
    public class Activity : Agent
    {
        public PAT.BPEL.LTS.expression.Expression joinCondition;
        public bool suppressJoinFailure;
        /// <summary>
        /// Written as an isBadState attribute in the BPEL extension namespace only when true.
        /// </summary>
        public bool IsBadState = false;
        /// <summary>
        /// Written as the sources element; each link renders its own source entry.
        /// </summary>
        public HashSet<PAT.BPEL.LTS.scope.Link> sourceLinks = new HashSet<PAT.BPEL.LTS.scope.Link>();
        /// <summary>
        /// Written as the targets element, together with the join condition.
        /// </summary>
        public HashSet<PAT.BPEL.LTS.scope.Link> targetLinks = new HashSet<PAT.BPEL.LTS.scope.Link>();
        public String name;
        public Activity parent;

        public void SetSourceLinksvalue(Boolean success, BPELValuation env, ConfigInfo ci)
        {
        }
        public Boolean GetTargetLinksvalue(BPELValuation env, ConfigInfo ci)
        {
            return false;
        }
        public Activity(PAT.BPEL.BPELObject.@base.OActivity act, PAT.BPEL.BPELParser.formatter.LTSFormatterInfo info)
            : base(act, info)
        {
            PAT.BPEL.BPELObject.expression.OExpression c = act.joinCondition;
            Boolean suppFailure = act.suppressJoinFailure;
            // The parsed activity's source and target link sets are converted one by one and
            // placed in new HashSets, so this object does not share them with the OActivity.
            HashSet<PAT.BPEL.BPELObject.misc.OLink> inlinks = act.sourceLinks;
            HashSet<PAT.BPEL.BPELObject.misc.OLink> outlinks = act.targetLinks;
            String name = act.name;
            PAT.BPEL.BPELObject.@base.OActivity parent = act.getParent();
            // The join condition may be converted to null, which GetStandardElements treats as
            // having no XPath.
            this.joinCondition = (PAT.BPEL.LTS.expression.Expression)info.ToLTSProcess(c, info);
            this.suppressJoinFailure = suppFailure;
            this.IsBadState = act.isBadState;
            HashSet<PAT.BPEL.LTS.scope.Link> ins = new HashSet<PAT.BPEL.LTS.scope.Link>();
            HashSet<PAT.BPEL.LTS.scope.Link> outs = new HashSet<PAT.BPEL.LTS.scope.Link>();
            foreach (PAT.BPEL.BPELObject.misc.OLink it in inlinks)
            {
                PAT.BPEL.BPELObject.misc.OLink element = it;
                ins.Add((PAT.BPEL.LTS.scope.Link)info.ToLTSProcess(element, info));
            }
            foreach (PAT.BPEL.BPELObject.misc.OLink it in outlinks)
            {
                PAT.BPEL.BPELObject.misc.OLink element = it;
                outs.Add((PAT.BPEL.LTS.scope.Link)info.ToLTSProcess(element, info));
            }
            this.sourceLinks = ins;
            this.targetLinks = outs;
            this.name = name;
            // The id is built only after all fields are assigned, since generateID reads every one
            // of them.
            this.generateID();
        }
        private void generateID()
        {
            System.Text.StringBuilder Id = new System.Text.StringBuilder(50);
            // Layout: prefix literal, then join condition, suppressJoinFailure and bad-state ids
            // each followed by "$", each source link id followed by "$" and an extra "$" closing
            // the list, the same for target links, then name, parent and the inherited ProcessID.
            // For example, two source links a and b give "a$b$$", and no links give just "$".
            Id.Append("`02");
            Id.Append(BPELUtility.GetProcessID(joinCondition));
            Id.Append("$");
            Id.Append(BPELUtility.GetProcessID(suppressJoinFailure));
            Id.Append("$");
            Id.Append(BPELUtility.GetProcessID(IsBadState));
            Id.Append("$");
            foreach (PAT.BPEL.LTS.scope.Link l in sourceLinks)
            {
                Id.Append(BPELUtility.GetProcessID(l));
                Id.Append("$");
            }
            Id.Append("$");
            foreach (PAT.BPEL.LTS.scope.Link l in targetLinks)
            {
                // Target links append their ProcessID field directly rather than going through
                // BPELUtility.GetProcessID.
                Id.Append(l.ProcessID);
                Id.Append("$");
            }
            Id.Append("$");
            Id.Append(BPELUtility.GetProcessID(name));
            Id.Append("$");
            Id.Append(BPELUtility.GetProcessID(parent));
            Id.Append("$");
            Id.Append(this.ProcessID);

            // Registering the composed string replaces ProcessID, which the base constructor set
            // and which was appended just above.
            this.ProcessID = Assertions.DataStore.DataManager.InitializeProcessID(Id.ToString());
        }
        public Activity(Activity act)
            : base(act)
        {
            // A null act leaves every field at its default and skips id generation, so ProcessID
            // stays as the base constructor set it.
            if (act != null)
            {
                joinCondition = act.joinCondition;
                suppressJoinFailure = act.suppressJoinFailure;
                IsBadState = act.IsBadState;
                // The link sets are assigned by reference, so the copy and act share the same
                // HashSet instances and changes to one are seen by both.
                sourceLinks = act.sourceLinks;
                targetLinks = act.targetLinks;
                name = act.name;
                parent = act.parent;
                this.generateID();
            }
        }

        public System.Collections.Generic.List<System.Xml.Linq.XAttribute> GetStandardAttribute(PAT.BPEL.BPELParser.formatter.XMLFormatterInfo info)
        {
            System.Collections.Generic.List<System.Xml.Linq.XAttribute> standards = new System.Collections.Generic.List<System.Xml.Linq.XAttribute>();
            // Attributes are added only when they carry information: a non-empty name,
            // suppressJoinFailure when true, and isBadState when true; the result may be empty.
            if (!string.IsNullOrEmpty(this.name))
                standards.Add(new System.Xml.Linq.XAttribute("name", this.name));
            if (this.suppressJoinFailure)
                standards.Add(new System.Xml.Linq.XAttribute("suppressJoinFailure", info.convertYesNo(this.suppressJoinFailure)));
            if (IsBadState)
            {
                System.Xml.Linq.XName badState = System.Xml.Linq.XName.Get("isBadState", PAT.BPEL.Utility.BPELConstant.BPELExtensionNamespace);
                standards.Add(new System.Xml.Linq.XAttribute(badState, info.convertYesNo(this.IsBadState)));
            }

            return standards;

        }
        public System.Collections.Generic.List<System.Xml.Linq.XElement> GetStandardElements(PAT.BPEL.BPELParser.formatter.XMLFormatterInfo info)
        {
            System.Collections.Generic.List<System.Xml.Linq.XElement> standards = new System.Collections.Generic.List<System.Xml.Linq.XElement>();
            // The targets element is written only when there is at least one target link, and the
            // joinCondition child only when its XPath text is non-empty.
            if (this.targetLinks.Count > 0)
            {
                PAT.BPEL.BPELParser.formatter.XMLFormatter xfTargets = new PAT.BPEL.BPELParser.formatter.XMLFormatter("targets", info.processNamespace);

                System.Xml.Linq.XElement joinCond = new System.Xml.Linq.XElement(System.Xml.Linq.XName.Get("joinCondition", info.processNamespace));
                String xpath = PAT.BPEL.LTS.expression.Expression.GetExpressionXPath(this.joinCondition);
                if (!string.IsNullOrEmpty(xpath))
                {
                    joinCond.Add(xpath);
                    xfTargets.AddContent(joinCond);
                }
                // Each target link becomes a target element naming the link, after any
                // joinCondition.
                foreach (PAT.BPEL.LTS.scope.Link link in targetLinks)
                {
                    PAT.BPEL.BPELParser.formatter.XMLFormatter xfTarget = new PAT.BPEL.BPELParser.formatter.XMLFormatter("target", info.processNamespace);
                    xfTarget.AddAttribute("linkName", link.name);
                    xfTargets.AddContent(xfTarget.ToXML());
                }
                standards.Add(xfTargets.ToXML());
            }
            // Sources follow targets; each source link renders its own source element through
            // getSource.
            if (this.sourceLinks.Count > 0)
            {
                PAT.BPEL.BPELParser.formatter.XMLFormatter xfSources = new PAT.BPEL.BPELParser.formatter.XMLFormatter("sources", info.processNamespace);
                foreach (PAT.BPEL.LTS.scope.Link link in sourceLinks)
                {
                    xfSources.AddContent(link.getSource(info));
                }
                standards.Add(xfSources.ToXML());
            }
            return standards;
        }
    }
}
