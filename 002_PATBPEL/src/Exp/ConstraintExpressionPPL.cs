using PAT.BPEL.PPL;

namespace PAT.BPEL.Exp
{
    public partial class ConstraintExpression
    {
        /// <summary>
        /// The constraint projected onto the parameters (clocks hidden), named as it is now.
        /// </summary>
        public ConstraintExpression(Constraint c)
            : this(c.HideAllClocks().ToString().Replace("*", "").Replace("\n", " "))
        {
        }
    }
}
