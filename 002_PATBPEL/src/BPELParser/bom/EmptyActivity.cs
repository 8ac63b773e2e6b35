/*
 * An activity wrapper that adds nothing to the Activity base.
 */
using System.Xml.Linq;
using PAT.BPEL.Utility;
namespace PAT.BPEL.BPELParser.bom
{
    public class EmptyActivity : Activity
   {
      public EmptyActivity(System.Xml.Linq.XElement e1) : base(e1) { }
   }
}
