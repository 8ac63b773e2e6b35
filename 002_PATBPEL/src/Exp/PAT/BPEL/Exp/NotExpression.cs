/*
 * A logical negation node over one operand, used both for printing as !(operand) and for building
 * a Z3 boolean formula.
 */
using System.Collections.Generic;
using Microsoft.Z3;

namespace PAT.BPEL.Exp
{
    public class NotExpression : LogicExpression
    {
        public LogicExpression LHS;
        public NotExpression(LogicExpression lhs)
        {
            LHS = lhs;
        }
        public override LogicExpression GetClone()
        {
            // The operand is cloned as well rather than shared with the copy.
            return new NotExpression(LHS.GetClone());
        }
        public override string ToString()
        {
            return "!(" +LHS + ")";
        }

        #region SMT Formula Solving
        public override BoolExpr ToSMTExpression(Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            // Negation is handed to the operand's own NotToSMTExpression instead of wrapping the
            // operand's formula.
            return LHS.NotToSMTExpression(ctx, parametersDictionary);
        }
        #endregion
    }
}
