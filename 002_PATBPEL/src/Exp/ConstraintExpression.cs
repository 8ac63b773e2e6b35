using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Z3;

namespace PAT.BPEL.Exp
{
    /// <summary>
    /// A conjunction of linear (in)equalities over parameter names, kept as text in the form
    /// Z3.ConvertToSMTBoolExpr reads ("2t_a + t_b &lt;= 5 &amp; t_a &gt;= 1"), or "true"/"false".
    /// </summary>
    public partial class ConstraintExpression : LogicExpression
    {
        public string Text;

        public ConstraintExpression(string text)
        {
            Text = text.Trim();
        }

        public override LogicExpression GetClone()
        {
            return new ConstraintExpression(Text);
        }

        public override BoolExpr ToSMTExpression(Context ctx, Dictionary<string, RealExpr> parametersDictionary)
        {
            if (Text == "true" || Text == "false")
            {
                return ctx.MkBool(Text == "true");
            }
            // Names the caller did not list (e.g. loop parameters) become free variables.
            foreach (Match m in Regex.Matches(Text, @"[A-Za-z_][A-Za-z0-9_]*"))
            {
                if (!parametersDictionary.ContainsKey(m.Value))
                {
                    parametersDictionary.Add(m.Value, ctx.MkRealConst(m.Value));
                }
            }
            return PAT.BPEL.Z3.Z3.ConvertToSMTBoolExpr(Text, ctx, parametersDictionary);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
