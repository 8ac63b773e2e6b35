/*
 * Reads an onAlarm element: a bad-state flag, its child activity, and its for, until and
 * repeatEvery timing expressions.
 */
using PAT.BPEL.Utility;
using PAT.Common.Classes.Expressions.ExpressionClass;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class OnAlarm : BpelObject
    {
        public OnAlarm(XElement e1) : base(e1) { }
        public bool isBadState()
        {
            // The flag lives in the BPEL extension namespace; only "yes" marks a bad state, and a
            // missing attribute counts as "no".
            return getAttribute(XName.Get("isBadState", BPELConstant.BPELExtensionNamespace), "no") == "yes";
        }
        /** Returns the child activity, if any */
        public Activity getActivity()
        {
            return getFirstChild<Activity>();
        }

        /// <summary>
        /// Each timing getter looks up the child named by rewriteTargetNS and casts it to
        /// Expression.
        /// </summary>
        public Expression getFor() { return (Expression) getFirstChild(rewriteTargetNS(Bpel20QNames.FOR)); }
        public Expression getUntil() { return (Expression) getFirstChild(rewriteTargetNS(Bpel20QNames.UNTIL)); }
        public Expression getRepeatEvery() { return (Expression) getFirstChild(rewriteTargetNS(Bpel20QNames.REPEAT_EVERY)); }
    }
}
