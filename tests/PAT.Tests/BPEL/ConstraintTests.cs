/*
 * Checks parametric clock constraints: a clock x is started, delayed and bounded by a parameter,
 * then tightened, projected onto parameters and printed. Each variant works on a Clone, so adding
 * a contradiction to one copy leaves its source satisfiable. The checks also show that GetID
 * follows the constraints themselves: two separately built but equal constraints share an ID.
 */
using System.Collections.Generic;
using System.Linq;
using PAT.BPEL;
using PAT.BPEL.PPL;
using Xunit;

namespace PAT.Tests.BPEL
{
    /// <summary>
    /// Constraint.InitParameters sets static state, and xUnit never runs classes in one collection
    /// in parallel, so these classes cannot overwrite each other's parameters mid-test.
    /// </summary>
    [Collection("Constraint")]
    public class ConstraintTests
    {
        [Fact]
        public void ClockAgainstParameterRules()
        {
            Constraint.InitParameters(new HashSet<string> { "p" }, null);
            Constraint c = Constraint.constraintWithNonNegativeParameters();
            byte x = c.GetNewClockID();
            c.AddClock(x);
            // Delay lets time pass from the clock's start at 0, so x may grow until the bound x <=
            // p added next.
            c.Delay();
            c.AddParInequality(x, TimerOperationType.LessThanOrEqualTo, "p");
            Assert.True(c.IsSatisfiable());

            Constraint late = c.Clone();
            late.AddInequality(x, TimerOperationType.GreaterThan, 5);
            // With x <= p and x > 5, hiding x leaves only what the parameter must meet: 5 < p.
            Assert.Equal("5 < p", late.HideAllClocks().ToString().Trim());

            Constraint small = late.Clone();
            small.AddParConstInequality("p", TimerOperationType.LessThan, 3);
            // p < 3 contradicts 5 < p; late stays satisfiable because small is a clone.
            Assert.False(small.IsSatisfiable());
            Assert.True(late.IsSatisfiable());

            Constraint again = c.Clone();
            again.AddInequality(x, TimerOperationType.GreaterThan, 5);
            List<byte> clocks = new List<byte> { x };
            // Two constraints built by the same steps on separate clones get equal IDs, and a
            // tighter one gets a different ID.
            Assert.Equal(late.GetID(clocks), again.GetID(clocks));
            Assert.NotEqual(c.GetID(clocks), late.GetID(clocks));

            // The eleventh parameter, k, is variable 10 and prints under its own name.
            Constraint.InitParameters(new HashSet<string>("abcdefghijk".Select(n => n.ToString())), null);
            Constraint many = Constraint.NewConstraints();
            many.AddParConstInequality("k", TimerOperationType.LessThan, 3);
            Assert.Equal("k < 3", many.ToString().Trim());
        }
    }
}
