/*
 * LTS form of a BPEL exit activity, with no fields of its own. Its id is a prefix literal followed
 * by the id from the base constructor, registered through DataManager. ToXML writes an exit
 * element carrying only the standard attributes and link elements.
 */
using PAT.BPEL.BPELParser.formatter;
using System.Xml.Linq;
using static PAT.BPEL.Assertions.DataStore;
using System.Text;

namespace PAT.BPEL.LTS.activity
{
    public class Terminate : PAT.BPEL.LTS.@base.Activity
    {
        public Terminate(PAT.BPEL.LTS.@base.Activity act)
            : base(act)
        {
            System.Text.StringBuilder Id = new System.Text.StringBuilder(50);
            Id.Append("`30");
            Id.Append(this.ProcessID);
            this.ProcessID = DataManager.InitializeProcessID(Id.ToString());
        }

        public override System.Xml.Linq.XElement ToXML(PAT.BPEL.BPELParser.formatter.XMLFormatterInfo info)
        {
            // The element written is named "exit", not "terminate".
            PAT.BPEL.BPELParser.formatter.XMLFormatter xfTerminate = new PAT.BPEL.BPELParser.formatter.XMLFormatter("exit", info.processNamespace);
            xfTerminate.AddAttribute(this.GetStandardAttribute(info));
            xfTerminate.AddContent(this.GetStandardElements(info));
            return xfTerminate.ToXML();
        }
    }
}
