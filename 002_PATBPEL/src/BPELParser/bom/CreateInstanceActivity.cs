/*
 * Base for activities that may start a process instance; createInstance counts as set only when
 * the attribute is exactly "yes", and it defaults to "no".
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class CreateInstanceActivity : Activity
    {
        public CreateInstanceActivity(XElement e1) : base(e1)
        {
        }

        public bool isCreateInstance() {
            return getAttribute("createInstance", "no").Equals("yes");
        }
    }
}
