using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class RepeatUntilActivity : Activity
    {
        public RepeatUntilActivity(XElement e1) : base(e1) { }

        /// <summary>
        /// The body of the repeat until activity.
        /// </summary>
        public Activity getActivity() { return this.getFirstChild<Activity>(); }

        /// <summary>
        /// Gives the first child that is an Expression, taken as the condition.
        /// </summary>
        public Expression getCondition() { return this.getFirstChild<Expression>(); }
    }
}
