/*
 * Expression node that reads its language from queryLanguage. Because the method hides rather than
 * overrides, calls made through an Expression reference still use the base lookup.
 */
using System.Xml.Linq;
#pragma warning disable 1591

namespace PAT.BPEL.BPELParser.bom
{
    public class Query : Expression
    {
        public Query(XElement e1) : base(e1) { }

        new public string getExpressionLanguage()
        {
            return getAttribute("queryLanguage", null);
        }
    }
}
