/*
 * Models a BPEL compensate activity and converts it both to XML and to an LTS Compensate process.
 * Without a compensatedScope it is written as compensate; with one it is written as
 * compensateScope naming that scope. The LTS form is built once and cached.
 */
using System.Xml.Linq;
using PAT.BPEL.BPELObject.@base;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;

namespace PAT.BPEL.BPELObject.activity
{
    /// <summary>
    /// A Compensate activity. This activity allows a single compensate handler to be executed for a given completed scope.
    /// </summary>
    public class OCompensate : OActivity
    {
        public OScope compensatedScope;

        public OCompensate(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter formatter = null;
            // Only the compensateScope form adds a target attribute, set to the scope's name. Both
            // forms carry the standard attributes and elements.
            if (compensatedScope == null)
            {
                formatter = new XMLFormatter("compensate", info.processNamespace);
                formatter.AddAttribute(GetStandardAttribute(info));
                formatter.AddContent(GetStandardElements(info));
            }
            else
            {
                formatter = new XMLFormatter("compensateScope", info.processNamespace);
                formatter.AddAttribute("target", compensatedScope.name);
                formatter.AddAttribute(GetStandardAttribute(info));
                formatter.AddContent(GetStandardElements(info));
            }
            return formatter.ToXML();
        }

        public override BProcess ToLTSFormat(LTSFormatterInfo info)
        {
            // LTSProcess caches the result, so later calls return the same Compensate object even
            // if compensatedScope is changed afterwards.
            if (LTSProcess == null)
            {
                // The cast requires info.ToLTSProcess to yield an LTS Scope for the compensated
                // scope.
                PAT.BPEL.LTS.activity.Scope scope = (PAT.BPEL.LTS.activity.Scope)info.ToLTSProcess(compensatedScope, info);
                PAT.BPEL.LTS.@base.Activity activity = new PAT.BPEL.LTS.@base.Activity(this, info);
                PAT.BPEL.LTS.activity.Compensate compensate = new PAT.BPEL.LTS.activity.Compensate(scope, activity);
                LTSProcess = compensate;
            }
            return LTSProcess;
        }
    }
}
