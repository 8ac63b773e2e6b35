/*
 * Reads a forEach element: counter name, parallel flag, start and final counter expressions,
 * completion condition and body scope.
 */
using PAT.Common.Classes.Expressions.ExpressionClass;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class ForEachActivity : CompositeActivity
    {
        public ForEachActivity(XElement e1) : base(e1) { }

        public string getCounterName() {
		    return getAttribute("counterName", null);
	    }

	    public bool isParallel()
        {
		    // Only the exact text "yes" gives true; a missing attribute defaults to "no", so
		    // false.
		    return getAttribute("parallel", "no") == "yes";
	    }

	    public Expression getStartCounter()
        {
		    // The child's name goes through rewriteTargetNS before lookup; the cast throws if the
		    // child found is not an Expression.
		    return (Expression) getFirstChild(rewriteTargetNS(Bpel20QNames.START_COUNTER_VALUE));
	    }

	    public Expression getFinalCounter()
	    {
		    return (Expression) getFirstChild(rewriteTargetNS(Bpel20QNames.FINAL_COUNTER_VALUE));
	    }

        public CompletionCondition getCompletionCondition()
        {
		    return getFirstChild<CompletionCondition>();
        }

	    /// <summary>
	    /// The loop body is the first ScopeActivity child.
	    /// </summary>
	    public ScopeActivity getChild()
        {
		    return getFirstChild<ScopeActivity>();
	    }
    }
}
