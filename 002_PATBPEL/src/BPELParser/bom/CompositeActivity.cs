/*
 * An activity holding nested activities; getActivities returns children wrapped as Activity or a
 * subclass, in document order.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class CompositeActivity : Activity
   {
      public CompositeActivity(System.Xml.Linq.XElement e1) : base(e1) { }
      
      public List<Activity> getActivities()
      {
          return this.getChildren<Activity>();
      }
      
   }
}
