/*
 * LTS node for a BPEL throw activity that holds the fault variable and fault name. The constructor
 * derives its process identifier from both fields and from the identifier set by the base
 * constructor, and ToXML writes the node back out as a throw element.
 */
using System.Linq;
using System.Text;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Assertions;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.BPEL.BPELParser.formatter;
using System.Xml.Linq;
using PAT.Common.Classes.Expressions;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS.activity
{
    /// <summary>
    /// the throw statement in LTS
    /// </summary>
    public class Throw : Activity
    {
        public Scope.Variable faultVariable;
        public XName faultName;

        public Throw(Scope.Variable faultVariable, XName faultName, Activity act): 
            base(act)
        {
            this.faultVariable = faultVariable;
            this.faultName = faultName;

            var builder = new StringBuilder(50);
            // The ID is built from the fixed prefix, the fault variable's ID, a dollar, the fault
            // name's ID, a dollar, then the current ProcessID. That ProcessID is read before it is
            // replaced by the DataManager result.
            builder.Append("`31");
            builder.Append(BPELUtility.GetProcessID(faultVariable));
            builder.Append("$"); //pname_start
            builder.Append(BPELUtility.GetProcessID(faultName));
            builder.Append("$"); //pname_start
            builder.Append(ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(builder.ToString());
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter formatter = new XMLFormatter("throw", info.processNamespace);
            
            // The fault name is written in the short form that info.getShortName produces for this
            // formatter.
            formatter.AddAttribute("faultName",info.getShortName(faultName, formatter));
            formatter.AddAttribute("faultVariable", faultVariable.name);

            formatter.AddAttribute(GetStandardAttribute(info));
            formatter.AddContent(GetStandardElements(info));

            return formatter.ToXML();
        }


    }
}
