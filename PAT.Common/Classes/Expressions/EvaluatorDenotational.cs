using System;
using PAT.Common.Classes.Expressions.ExpressionClass;

namespace PAT.Common.Classes.Expressions
{
    /// <summary>Evaluates expressions and runs programs in a valuation.</summary>
    public static class EvaluatorDenotational
    {
        public static ExpressionValue Evaluate(Expression exp, Valuation env)
        {
            throw new NotImplementedException();
        }
    }
}
