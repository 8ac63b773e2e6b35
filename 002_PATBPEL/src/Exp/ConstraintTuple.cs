namespace PAT.BPEL.Exp
{
    using System;
    using PAT.BPEL.Environment.@base;

    /// <summary>
    /// Pairs a boolean status with a LogicExpression. ToString gives text such as "(True,x)".
    /// </summary>
    public class ConstraintTuple
    {
        public bool status;
        public LogicExpression result;

        public ConstraintTuple(bool status, LogicExpression result)
        {
            this.status = status;
            this.result = result;
        }

        public ConstraintTuple GetClone()
        {
            // The expression is cloned, so result must be non-null here.
            return new ConstraintTuple(status, result.GetClone());
        }

        public override string ToString()
        {
            return string.Format("({0},{1})", status, result);
        }
    }
}
