/*
 * Models a BPEL compensation activity that names the scope to compensate, or none for default
 * compensation, and serializes it as compensateScope with a target or as plain compensate.
 */
using System.Linq;
using System.Text;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.scope;
using PAT.BPEL.Environment;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELParser.formatter;
using System.Xml.Linq;

namespace PAT.BPEL.LTS.activity
{
    public class Compensate : Activity
    {
        /// <summary>
        /// Null selects the default compensate element on output.
        /// </summary>
        public Scope compensatedScope;

        public Compensate(Scope compensatedScope, Activity act)
            : base(act)
        {
            this.compensatedScope = compensatedScope;

            // The ID is `12, the scope's ID, $ and the base ProcessID, giving `12S$P for scope ID
            // S and base ID P; the returned value replaces ProcessID.
            StringBuilder prime = new StringBuilder(50);
            prime.Append(BPELConstant.COMPENSATE);
            prime.Append(BPELUtility.GetProcessID(compensatedScope));
            prime.Append(BPELConstant.DELIM);
            prime.Append(ProcessID);

            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = null;
            if(compensatedScope == null) {
                //default compensation
                xf = new XMLFormatter("compensate", info.processNamespace);
                xf.AddAttribute(GetStandardAttribute(info));
                xf.AddContent(GetStandardElements(info));
            }
            else {
                xf = new XMLFormatter("compensateScope", info.processNamespace);
                xf.AddAttribute("target", compensatedScope.name);
                xf.AddAttribute(GetStandardAttribute(info));
                xf.AddContent(GetStandardElements(info));
            }
            return xf.ToXML();
        }
    }
}
