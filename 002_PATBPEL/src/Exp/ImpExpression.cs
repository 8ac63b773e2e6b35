/*
 * Represents the implication LHS => RHS and turns it into Z3 by building both sides and joining
 * them with MkImplies. Its negation is built directly as LHS and not RHS, using the right side's
 * own NotToSMTExpression instead of wrapping the whole implication in a not.
 */
using System.Collections.Generic;
using Microsoft.Z3;

namespace PAT.BPEL.Exp
{
    /// <summary>
    /// Implication LHS => RHS.
    /// </summary>
    public class ImpExpression : LogicExpression
    {
        public LogicExpression LHS;
        public LogicExpression RHS;

        public ImpExpression(LogicExpression lhs, LogicExpression rhs)
        {
            LHS = lhs;
            RHS = rhs;
        }

        public override LogicExpression GetClone()
        {
            return new ImpExpression(LHS.GetClone(), RHS.GetClone());
        }

        public override BoolExpr ToSMTExpression(Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            return ctx.MkImplies(LHS.ToSMTExpression(ctx, parametersDictionary), RHS.ToSMTExpression(ctx, parametersDictionary));
        }

        public override BoolExpr NotToSMTExpression(Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            // not (A => B) is equivalent to A and not B. Both sides share parametersDictionary, so
            // a name that appears on either side maps to one Z3 constant.
            return ctx.MkAnd(LHS.ToSMTExpression(ctx, parametersDictionary), RHS.NotToSMTExpression(ctx, parametersDictionary));
        }

        public override string ToString()
        {
            return "(" + LHS + " => " + RHS + ")";
        }
    }
}
