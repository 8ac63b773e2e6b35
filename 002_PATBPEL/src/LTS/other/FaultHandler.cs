/*
 * Models a BPEL faultHandlers block as a list of catch blocks plus a default flag. The constructor
 * derives a ProcessID from those values, and ToXML writes a faultHandlers element that holds each
 * catch's XML in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAT.BPEL.LTS.scope;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.Utility;
using static PAT.BPEL.Assertions.DataStore;

namespace PAT.BPEL.LTS.other
{
    public class FaultHandler : PAT.BPEL.LTS.@base.BProcess
    {
        public Boolean isDefault = false;

        public List<PAT.BPEL.LTS.scope.Catch> catchBlocks = new List<PAT.BPEL.LTS.scope.Catch>();

        public FaultHandler(Boolean isDefault, List<PAT.BPEL.LTS.scope.Catch> catchBlocks)
        {
            this.isDefault = isDefault;
            this.catchBlocks = catchBlocks;

            // The key joins the default flag's ID, each catch's ID in list order, an extra
            // separator and the ProcessID the object held before. Two handlers with the same flag,
            // the same catches in the same order and the same prior ProcessID therefore give the
            // same string to DataManager.InitializeProcessID.
            StringBuilder stringBuilder = new StringBuilder(50);
            stringBuilder.Append("`44");
            stringBuilder.Append(BPELUtility.GetProcessID(isDefault));
            stringBuilder.Append("$");
            foreach (var catchBlock in catchBlocks)
            {
                stringBuilder.Append(BPELUtility.GetProcessID(catchBlock));
                stringBuilder.Append("$");
            }
            stringBuilder.Append("$");
            stringBuilder.Append(this.ProcessID);
            this.ProcessID = DataManager.InitializeProcessID(stringBuilder.ToString());
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter ret = null;
            ret = new XMLFormatter("faultHandlers", info.processNamespace);
            foreach (Catch cb in catchBlocks)
            {
                ret.AddContent(cb.ToXML(info));
            }
            return ret.ToXML();
        }

    }

}
