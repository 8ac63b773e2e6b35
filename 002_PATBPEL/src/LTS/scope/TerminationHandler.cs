/*
 * Represents a termination handler as a Scope subclass holding one activity and a default flag,
 * with an ID built from both and XML output that wraps the activity.
 */
using System.Linq;
using System.Text;
using PAT.BPEL.Utility;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;

    namespace PAT.BPEL.LTS.scope
    {
        public class TerminationHandler : PAT.BPEL.LTS.activity.Scope
        {
            public PAT.BPEL.LTS.@base.Activity activity; //may be empty
            public bool isDefault = false;

            public TerminationHandler(bool isDefault, PAT.BPEL.LTS.@base.Activity activity, PAT.BPEL.LTS.@base.Activity sc)
                :base(sc)
            {

                this.isDefault = isDefault;
                this.activity = activity;

                // ID layout is `51, the flag's ID, $, the activity's ID, $ and the base ProcessID.
                StringBuilder prime = new StringBuilder(50);
                prime.Append(BPELConstant.TERMINATIONHANDLER);
                prime.Append(BPELUtility.GetProcessID(isDefault));
                prime.Append(BPELConstant.DELIM);
                prime.Append(BPELUtility.GetProcessID(activity));
                prime.Append(BPELConstant.DELIM);
                prime.Append(ProcessID);

                ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(prime.ToString());
            }

            public override XElement ToXML(XMLFormatterInfo info)
            {

                XMLFormatter xf = new XMLFormatter("terminationHandler", info.processNamespace);

                // activity.ToXML is called without a null check, so serializing requires an
                // activity.
                xf.AddContent(this.activity.ToXML(info));

                return xf.ToXML();
            }
        }
    }
