/*
 * Checks that a ResponseTimeDelay, a sum of response time parameters and a constant, turns into a
 * bound Z3 simplifies to an inequality or false. It also checks that a clock bounded by a
 * parameter prints as a constraint on parameters.
 */
using System.Collections.Generic;
using PAT.BPEL;
using PAT.BPEL.Exp;
using PAT.BPEL.PPL;
using PAT.BPEL.Synthesis;
using Xunit;

namespace PAT.Tests.BPEL
{
    [Collection("Constraint")]
    public class SynthesisTests
    {
        [Fact]
        public void DelayBecomesTheResponseTimeConstraint()
        {
            Constraint.InitParameters(new HashSet<string> { "t_a", "t_b" }, null);
            ResponseTimeParameter a = new ResponseTimeParameter(ResponseTimeParameter.OperationType.Invoke, "a", "op", "");
            ResponseTimeDelay d = new ResponseTimeDelay();
            d.AddParameter(a);
            // Adding the same parameter twice gives it coefficient 2, as the printed 2t_a shows.
            d.AddParameter(a);
            d.AddParameter(new ResponseTimeParameter(ResponseTimeParameter.OperationType.Invoke, "b", "op", ""));
            d.AddInteger(5);
            Assert.Equal("2t_a + t_b + 5", d.ToString());
            List<string> ps = new List<string> { "t_a", "t_b" };
            // Bound 25 minus the constant 5 leaves 2t_a + t_b <= 20.
            Assert.Contains("(<= (+ (* 2.0 t_a) t_b) 20.0)", PAT.BPEL.Z3.Z3.Simplify(ps, new ConstraintExpression(d.ToResponseTimeConstraint(25))));
            // Bound 4 minus 5 would need 2t_a + t_b <= -1, which no non-negative parameters meet.
            Assert.Equal("false", PAT.BPEL.Z3.Z3.Simplify(ps, new ConstraintExpression(d.ToResponseTimeConstraint(4))));

            Constraint c = Constraint.constraintWithNonNegativeParameters();
            byte x = c.GetNewClockID();
            c.AddClock(x);
            c.Delay();
            c.AddParInequality(x, TimerOperationType.LessThanOrEqualTo, "t_a");
            c.AddInequality(x, TimerOperationType.GreaterThan, 7);
            // x <= t_a with x > 7 gives 7 < t_a once x is hidden; t_b keeps only its starting
            // non-negativity bound.
            Assert.Equal("0 <= t_b & 7 < t_a", new ConstraintExpression(c).ToString());
        }
    }
}
