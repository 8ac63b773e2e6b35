/*
 * Abstract expression base whose subclasses name a scope variable through getVariable, with a flag
 * for inserting missing data.
 */
namespace PAT.BPEL.BPELObject.expression
{

    public abstract class OLValueExpression : OExpression
    {
        public bool insertMissingData = false;

        public OLValueExpression(OProcess owner)
            : base(owner)
        {
        }
        public abstract PAT.BPEL.BPELObject.activity.OScope.Variable getVariable();
    }
}
