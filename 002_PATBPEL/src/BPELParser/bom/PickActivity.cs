/*
 * Wraps a pick element and exposes its onMessage and onAlarm child elements as typed lists through
 * getChildren.
 */
namespace PAT.BPEL.BPELParser.bom
{
    using System.Xml.Linq;
    using System.Collections.Generic;

    public class PickActivity : CreateInstanceActivity
    {
        public PickActivity(XElement e1): base(e1)
        {
        }

        public List<OnMessage> getOnMessages()
        {
            return this.getChildren<OnMessage>();
        }

        public List<OnAlarm> getOnAlarms()
        {
            return this.getChildren<OnAlarm>();
        }
    }
}
