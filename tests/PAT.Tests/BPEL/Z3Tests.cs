/*
 * Checks the Z3 helpers: Simplify returns the parameter inequalities implied by an expression, or
 * false when it is contradictory. CheckSatisfiability tests an expression against fixed parameter
 * values.
 */
using System.Collections.Generic;
using Microsoft.Z3;
using PAT.BPEL.Exp;
using Xunit;

namespace PAT.Tests.BPEL
{
    public class Z3Tests
    {
        [Fact]
        public void SimplifyGivesTheInequalitiesOrFalse()
        {
            List<string> ps = new List<string> { "t_a", "t_b" };
            string s = PAT.BPEL.Z3.Z3.Simplify(ps, new ImpExpression(new ConstraintExpression("true"), new ConstraintExpression("t_a + t_b <= 100")));
            Assert.Contains("(<= (+ t_a t_b) 100.0)", s);
            // t_b <= 100 follows from t_a + t_b <= 100 only because t_a is taken as non-negative.
            Assert.Contains("(<= t_b 100.0)", s);
            // t_a <= 3 together with not t_a <= 5 is contradictory, so Simplify returns exactly
            // false.
            s = PAT.BPEL.Z3.Z3.Simplify(ps, new AndExpression(new ConstraintExpression("t_a <= 3"), new NotExpression(new ImpExpression(new ConstraintExpression("true"), new ConstraintExpression("t_a <= 5")))));
            Assert.Equal("false", s);
        }

        [Fact]
        public void CheckSatisfiabilityHoldsOverTheWholeBox()
        {
            // The MODEL option tells the Z3 context to build models.
            Context ctx = new Context(new Dictionary<string, string> { { "MODEL", "true" } });
            LogicExpression e = new ConstraintTriple(new ConstraintExpression("t_a + r <= 10"), new ConstraintExpression("true")).GetConjunctExpression();
            Assert.True(PAT.BPEL.Z3.Z3.CheckSatisfiability(ctx, e, new Dictionary<string, int> { { "t_a", 10 } }, false));
            Assert.False(PAT.BPEL.Z3.Z3.CheckSatisfiability(ctx, e, new Dictionary<string, int> { { "t_a", 12 } }, false));
            Assert.True(PAT.BPEL.Z3.Z3.CheckSatisfiability(ctx, e, new Dictionary<string, int> { { "t_a", 12 } }, true));
        }
    }
}
