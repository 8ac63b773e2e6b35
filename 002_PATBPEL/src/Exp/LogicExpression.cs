/*
 * Base of the formula types: on its own it means true, becomes the Z3 constant true and prints as
 * "true". Subclasses override ToSMTExpression, and NotToSMTExpression by default wraps that result
 * in a Z3 not.
 */
using System.Collections.Generic;
using Microsoft.Z3;

namespace PAT.BPEL.Exp
{
    /// <summary>
    /// A formula over the response-time parameters. The base class itself stands for true.
    /// </summary>
    public class LogicExpression
    {
        public virtual LogicExpression GetClone()
        {
            // The base has no fields, so a clone carries nothing over.
            return new LogicExpression();
        }

        public virtual BoolExpr ToSMTExpression(Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            return ctx.MkBool(true);
        }

        public virtual BoolExpr NotToSMTExpression(Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            return ctx.MkNot(ToSMTExpression(ctx, parametersDictionary));
        }

        public override string ToString()
        {
            return "true";
        }
    }
}
