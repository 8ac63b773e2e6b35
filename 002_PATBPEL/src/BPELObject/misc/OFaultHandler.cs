/*
 * Holds a parsed faultHandlers block as an ordered list of catch blocks plus a default flag.
 * ToLTSFormat converts each catch through info in list order and caches the resulting FaultHandler
 * in LTSProcess, so later calls return the same object. ToXML writes a faultHandlers element that
 * contains each catch's XML, also in list order.
 */
namespace PAT.BPEL.BPELObject.misc
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using System.Collections.ObjectModel;
    using PAT.BPEL.BPELParser.formatter;
    using PAT.BPEL.LTS.scope;
    using PAT.BPEL.BPELParser.objgenerator;
    using PAT.BPEL.BPELObject.@base;
    using PAT.BPEL.LTS.other;
    using PAT.BPEL.LTS.@base;
    using PAT.BPEL.BPELObject.scope;

    /// <summary>
    /// Serializable, so catchBlocks and isDefault are part of the serialized state.
    /// </summary>
    [Serializable]
    public class OFaultHandler : OBase
    {
        /// <summary>
        /// This flag is handed unchanged to the LTS FaultHandler. ToXML does not write it.
        /// </summary>
        public bool isDefault = false;
        public List<OCatch> catchBlocks = new List<OCatch>();


        public OFaultHandler(OProcess owner)
            : base(owner)
        {
        }


        public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(BPELParser.formatter.LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                // Convert catch blocks
                List<Catch> catches = new List<Catch>();
                foreach (OCatch temp in this.catchBlocks)
                {
                    // The cast assumes that info.ToLTSProcess returns a Catch for every OCatch.
                    // The list order is kept, so the LTS handler sees the catches in their source
                    // order.
                    catches.Add((Catch)info.ToLTSProcess(temp, info));
                }
                LTSProcess = new FaultHandler(isDefault, catches);
            }
            return LTSProcess;
        }

        public Collection<OLink> outgoinglinks()
        {
            throw new UnsupportedOperationException();
        }

        public override XElement ToXML(BPELParser.formatter.XMLFormatterInfo info)
        {
            XMLFormatter formatter = null;
            /* Example:
            <faultHandlers>
                <catch faultName="Threshold_Exceeded">
                </catch>
                <catch faultName="UsedExtensionCountError">
                </catch>
            </faultHandlers>
            */
            formatter = new XMLFormatter("faultHandlers", info.processNamespace);

            // With no catch blocks, the output is an empty faultHandlers element.
            foreach (OCatch oCatch in this.catchBlocks)
            {
                formatter.AddContent(oCatch.ToXML(info));
            }

            return formatter.ToXML();
        }
    }
}
