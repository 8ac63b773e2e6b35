/*
 * Converts a flow activity in two directions: into the LTS Flow for the model checker, and back
 * into a BPEL "flow" element. ToLTSFormat sends every local link and every parallel branch through
 * info.ToLTSProcess. It builds the Flow once and keeps it in LTSProcess, so later calls return the
 * same object. ToXML writes the standard attributes first, then an optional links block, then each
 * branch, and last the standard target and source elements. Both methods walk the two hash sets in
 * their enumeration order.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.scope;

namespace PAT.BPEL.BPELObject.activity
{
    /// <summary>
    /// Parallel branches with the links declared on the flow.
    /// </summary>
    public class OFlow : OActivity
    {
        /// <summary>
        /// Only the links declared on this flow. getLocalLink searches this set, and both output
        /// forms are built from it.
        /// </summary>
        public HashSet<OLink> localLinks = new HashSet<OLink>();
        public HashSet<OActivity> parallelActivities = new HashSet<OActivity>();

        public OFlow(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        /// <summary>
        /// A linear scan that returns the first link whose name matches, or null when none does. If
        /// two links share a name, the one enumerated first wins.
        /// </summary>
        public OLink getLocalLink(string linkName)
        {
            foreach (OLink link in localLinks)
                if (link.name == linkName) return link;
            return null;
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            // The Flow is built only on the first call. After that the cached object comes back,
            // so every caller gets the same LTS instance.
            if (LTSProcess == null)
            {
                List<Link> links = new List<Link>();
                foreach (OLink link in localLinks)
                    links.Add((Link)info.ToLTSProcess(link, info));
                List<Activity> branches = new List<Activity>();
                foreach (OActivity act in parallelActivities)
                    branches.Add((Activity)info.ToLTSProcess(act, info));
                LTSProcess = new PAT.BPEL.LTS.activity.Flow(links, branches, new Activity(this, info));
            }
            return LTSProcess;
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter formatter = new XMLFormatter("flow", info.processNamespace);
            formatter.AddAttribute(GetStandardAttribute(info));
            // The links element is written only when the flow declares links, so an empty links
            // element never appears.
            if (localLinks.Count > 0)
            {
                XMLFormatter linkFormatter = new XMLFormatter("links", info.processNamespace);
                foreach (OLink link in localLinks)
                {
                    XMLFormatter temp = new XMLFormatter("link", info.processNamespace);
                    temp.AddAttribute("name", link.name);
                    linkFormatter.AddContent(temp.ToXML());
                }
                formatter.AddContent(linkFormatter.ToXML());
            }
            foreach (OActivity act in parallelActivities)
                formatter.AddContent(act.ToXML(info));
            // Targets and sources come after the branches, inside the flow element.
            formatter.AddContent(GetStandardElements(info));
            return formatter.ToXML();
        }
    }
}
