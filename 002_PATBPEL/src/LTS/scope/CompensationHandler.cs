/*
 * CompensationHandler is a Scope built from an enclosing Activity through Scope(Activity), and
 * holds its own single body activity and an isDefault flag. Its ID extends the base ProcessID with
 * the tag "`47", the flag and the body's ID. ToXML writes a compensationHandler element wrapping
 * the body.
 */
using System.Text;
using System.Xml.Linq;
using PAT.BPEL.Environment;
using PAT.BPEL.LTS;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.Assertions;
using PAT.BPEL.Utility;
using PAT.BPEL.BPELObject.misc;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELParser.formatter;
using static PAT.BPEL.Assertions.DataStore;

namespace PAT.BPEL.LTS.scope
{
    public class CompensationHandler : Scope
    {
        //CompensationHandler will only have one child
        public Activity activity;
        /// <summary>
        /// When true, Scope.ToXML omits this handler unless BPELConstant.ShowDefaultHandler is set.
        /// </summary>
        public bool isDefault = false;

        public CompensationHandler(bool isDefault, Activity activity, Activity sc) : base(sc)
        {
            this.isDefault = isDefault;
            this.activity = activity;

            StringBuilder str = new StringBuilder(50);
            str.Append("`47");
            str.Append(BPELUtility.GetProcessID(isDefault));
            str.Append("$");
            str.Append(BPELUtility.GetProcessID(activity));
            str.Append("$");
            str.Append(ProcessID);
            ProcessID = DataManager.InitializeProcessID(str.ToString());
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xmlF = null;

                xmlF = new XMLFormatter("compensationHandler", info.processNamespace);

                xmlF.AddContent(activity.ToXML(info));

            return xmlF.ToXML();
        }
    }
}
