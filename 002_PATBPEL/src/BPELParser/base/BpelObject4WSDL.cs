using System;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.bom;

namespace PAT.BPEL.BPELParser.@base
{
    /// <summary>
    /// A BPEL extension element found in a WSDL; it carries the target namespace of its WSDL.
    /// </summary>
    public class BpelObject4WSDL : BpelObject
    {
        private String _targetNamespace;

        public BpelObject4WSDL(XElement el) : base(el) { }

        public void setTargetNamespace(String tns)
        {
            _targetNamespace = tns;
        }

        public String getTargetNamespace()
        {
            return _targetNamespace;
        }
    }
}
