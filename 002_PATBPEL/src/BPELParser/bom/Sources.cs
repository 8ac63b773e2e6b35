/*
 * Wraps a sources XML element as a BPEL object with no behavior beyond the base.
 */
using System.Xml.Linq;
using System.Xml.Schema;

using PAT.BPEL.BPELParser.api;

 
namespace PAT.BPEL.BPELParser.bom
{
     public class Sources : BpelObject
    {
        public Sources(XElement el)
            : base(el)
        {
        }
    }
}
