namespace PAT.BPEL.Exp
{
    /// <summary>
    /// The constraint for reaching a good state (result) with the one that keeps bad states away
    /// (LBad).
    /// </summary>
    public class ConstraintTriple
    {
        public LogicExpression result;
        public LogicExpression LBad;

        public ConstraintTriple(LogicExpression result, LogicExpression lBad)
        {
            this.result = result;
            LBad = lBad;
        }

        public ConstraintTriple GetClone()
        {
            return new ConstraintTriple(result.GetClone(), LBad.GetClone());
        }

        public LogicExpression GetConjunctExpression()
        {
            return new AndExpression(result, LBad);
        }

        public override string ToString()
        {
            return string.Format("({0},{1})", result, LBad);
        }
    }
}
