/*
 * Exercises the zone classes directly. NewDBM is checked for constraints, delay, reset, emptiness,
 * zone IDs, four extrapolations, inclusion and LU simulation, and FullDBM for its flat matrix. The
 * dimension passed with most calls is the number of clocks plus one, so 3 covers x and y, with
 * index 0 as the reference clock. Equal IDs serve throughout as the test for equal zones.
 */
using System;
using System.Collections.Generic;
using PAT.Common.Classes.DataStructure;
using PAT.TA.LTS;
using Xunit;

namespace PAT.Tests.TA
{
    public class ZoneTests
    {
        /// <summary>
        /// Maps clock names to IDs for ToString.
        /// </summary>
        static readonly Dictionary<string, short> Clocks = new Dictionary<string, short> { { "x", 1 }, { "y", 2 } };

        // Every clock equal to v (clocks start equal and only time passes).
        static NewDBM Point(int dim, int v)
        {
            NewDBM z = new NewDBM(dim);
            z.Up(dim);
            z.AddConstraint(1, TimerOperationType.Equals, v, dim);
            return z;
        }

        static DBMInfo Info(int bound)
        {
            DBMInfo info = new DBMInfo(3);
            // One array is shared by all three global bound fields. Only location "a" has local
            // bounds, 3 for each clock.
            info.ClockMaxValues = info.ClockLowerValues = info.ClockUpperValues = new[] { 0, bound, bound };
            int[] local = { 0, 3, 3 };
            info.LocalMaxValues["a"] = info.LocalLowerValues["a"] = info.LocalUpperValues["a"] = local;
            return info;
        }

        [Fact]
        public void ConstraintsAreClosedAndStrictnessDecidesEmptiness()
        {
            NewDBM z = new NewDBM(3);
            z.Up(3);
            // After Up the clocks stay equal, so y <= 5 also caps x at 5, and closure makes that
            // visible through GetTimerUpper and ToString.
            z.AddConstraint(2, TimerOperationType.LessThanOrEqualTo, 5, 3);
            z.AddConstraint(1, TimerOperationType.GreaterThanOrEqualTo, 2, 3);
            Assert.Equal(5, z.GetTimerUpper(1, 3));
            Assert.Contains("x<=5", z.ToString(Clocks, 3));

            NewDBM atTwo = z.Clone(3);
            // x >= 2 and y <= 2 meet at exactly 2, a non-empty zone, while the strict y < 2 leaves
            // none.
            atTwo.AddConstraint(2, TimerOperationType.LessThanOrEqualTo, 2, 3);
            Assert.False(atTwo.IsEmpty(3));
            NewDBM below = z.Clone(3);
            below.AddConstraint(2, TimerOperationType.LessThan, 2, 3);
            Assert.True(below.IsEmpty(3));
            // Working on clones leaves z itself unchanged.
            Assert.False(z.IsEmpty(3));
        }

        [Fact]
        public void UpInvariantAndResetBoundTheClocks()
        {
            NewDBM z = new NewDBM(3);
            z.Up(3);
            Assert.Equal(int.MaxValue, z.GetTimerUpper(1, 3));
            z.AddConstraint(1, TimerOperationType.LessThanOrEqualTo, 3, 3);
            // Resetting y keeps x <= 3 and pins y at 0.
            z.Reset(2, 3);
            Assert.Equal(3, z.GetTimerUpper(1, 3));
            Assert.Equal(0, z.GetTimerUpper(2, 3));
            z.Up(3);
            z.AddConstraint(1, TimerOperationType.LessThanOrEqualTo, 4, 3);
            // y was reset after x, so y <= x, and x <= 4 caps y at 4; y > 4 then empties the zone.
            Assert.Equal(4, z.GetTimerUpper(2, 3));
            z.AddConstraint(2, TimerOperationType.GreaterThan, 4, 3);
            Assert.True(z.IsEmpty(3));
        }

        [Fact]
        public void EqualZonesGetEqualIDs()
        {
            NewDBM a = new NewDBM(3), b = new NewDBM(3);
            a.Up(3);
            b.Up(3);
            a.AddConstraint(1, TimerOperationType.LessThanOrEqualTo, 5, 3);
            b.AddConstraint(2, TimerOperationType.LessThanOrEqualTo, 5, 3);
            // Bounding x or y by 5 gives the same zone because both clocks are equal, so the IDs
            // match. A strict bound on y makes b a different zone.
            Assert.Equal(a.GetID(3), b.GetID(3));
            b.AddConstraint(2, TimerOperationType.LessThan, 5, 3);
            Assert.NotEqual(a.GetID(3), b.GetID(3));
        }

        [Fact]
        public void ExtrapolationsWidenOnlyBeyondTheBounds()
        {
            DBMInfo high = Info(10), low = Info(3);
            Action<NewDBM, DBMInfo, string>[] extras =
            {
                (z, info, loc) => z.GlobalExtraPlusM(info),
                (z, info, loc) => z.LocalExtraPlusM(new[] { loc }, info),
                (z, info, loc) => z.GlobalExtraPlusLU(info),
                (z, info, loc) => z.LocalExtraPlusLU(new[] { loc }, info),
            };
            foreach (var extra in extras)
            {
                NewDBM kept = Point(3, 5);
                // With bounds of 10, the point 5 lies within them and stays as it is.
                extra(kept, high, "b");
                Assert.Equal(Point(3, 5).GetID(3), kept.GetID(3));

                NewDBM five = Point(3, 5), seven = Point(3, 7);
                // With a bound of 3, both 5 and 7 lie beyond it, so each widens to the same
                // unbounded zone, which then contains 100.
                extra(five, low, "a");
                extra(seven, low, "a");
                Assert.Equal(five.GetID(3), seven.GetID(3));
                Assert.True(NewDBM.IsSubSet(Point(3, 100), five, 3));
            }

            NewDBM local = Point(3, 5);
            // Location "a" carries local bounds of 3 even when the global ones are 10, so the
            // local M extrapolation still widens.
            local.LocalExtraPlusM(new[] { "a" }, high);
            Assert.True(NewDBM.IsSubSet(Point(3, 100), local, 3));
        }

        [Fact]
        public void InclusionAndLUSimulationAnswerBothWays()
        {
            NewDBM up = Point(3, 5);
            up.Up(3);
            // IsSubSet takes the smaller zone first: the delayed zone from 5 contains 7, but not
            // the reverse.
            Assert.True(NewDBM.IsSubSet(Point(3, 7), up, 3));
            Assert.False(NewDBM.IsSubSet(up, Point(3, 7), 3));

            DBMInfo info = new DBMInfo(2);
            info.ClockLowerValues = new[] { 0, 10 };
            info.ClockUpperValues = new[] { 0, 20 };
            // With L = 10 and U = 20 for the one clock, 15 passes against 12 because 12 lies above
            // L and is the smaller value. 12 fails against 15 because 12 is not above U, and 5
            // fails against 12.
            Assert.True(NewDBM.IsGloballyLUSimSubset(Point(2, 15), Point(2, 12), info));
            Assert.False(NewDBM.IsGloballyLUSimSubset(Point(2, 12), Point(2, 15), info));
            Assert.False(NewDBM.IsGloballyLUSimSubset(Point(2, 5), Point(2, 12), info));

            // The local check uses the bounds of the named location, 3 at "a".
            Assert.True(NewDBM.IsLocallyLUSimSubset(Point(3, 5), Point(3, 7), new[] { "a" }, Info(10)));
            Assert.False(NewDBM.IsLocallyLUSimSubset(Point(3, 5), Point(3, 7), new[] { "b" }, Info(10)));
        }

        [Fact]
        public void FullDBMKeepsBoundsInRowAndColumnZero()
        {
            FullDBM fresh = new FullDBM(3);
            FullDBM d = new FullDBM(3);
            d.ClockMaxValues = new[] { 0, 3, 3 };
            d.Delay();
            // Matrix is flat and row-major with dimension 3, so row i, column j sits at i * 3 + j.
            // After Delay, the upper bound in row 1, column 0 is unbounded.
            Assert.Equal(int.MaxValue, d.Matrix[1 * 3 + 0]);

            FullDBM exact = d.Clone();
            exact.AddConstraintWithoutExtrapolation(1, TimerOperationType.GreaterThan, 5);
            Assert.Equal(-5, exact.Matrix[0 * 3 + 2]);
            Assert.True(exact.MatrixStrictness[0 * 3 + 2]);
            // AddConstraint clamps the lower bound 5 to the clock maximum 3 and makes it strict,
            // stored as -3, while the clone without extrapolation keeps -5.
            d.AddConstraint(1, TimerOperationType.GreaterThanOrEqualTo, 5);
            Assert.Equal(-3, d.Matrix[0 * 3 + 1]);
            Assert.True(d.MatrixStrictness[0 * 3 + 1]);
            Assert.False(d.IsConstraintNotSatisfied());

            // The zone was only delayed, so its clocks stay equal, and one clock above 5 and
            // another at most 5 cannot both hold.
            exact.AddConstraintWithoutExtrapolation(2, TimerOperationType.LessThanOrEqualTo, 5);
            Assert.True(exact.IsConstraintNotSatisfied());

            d.ResetTimer(1);
            d.ResetTimer(2);
            // Resetting both clocks brings the zone's ID back to that of a fresh matrix.
            Assert.Equal(fresh.GetID(), d.GetID());
            Assert.False(fresh.IsEmpty);
            Assert.True(new FullDBM(1).IsEmpty);
        }
    }
}
