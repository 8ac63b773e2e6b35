/*
 * Represents clock zones as closed difference-bound matrices and provides the zone operations the
 * verifiers need: delay, reset, constraint, emptiness, extrapolation, inclusion and printing. The
 * static int[] routines do the work and are shared with FullDBM, which encodes its own matrix into
 * this format and back; the instance methods apply them to the private matrix. Constraints keep
 * the matrix closed incrementally through Tighten, while extrapolation rewrites bounds and then
 * runs a full Close. As a result every entry stays the tightest bound, and inclusion can be
 * checked entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PAT.Common.Classes.DataStructure;

namespace PAT.TA.LTS
{
    /// <summary>
    /// A clock zone kept as a canonical (closed) difference-bound matrix; the size dim (clocks + 1)
    /// is passed on every call. Entry i*dim+j bounds x_i - x_j, x_0 being the constant 0. A bound is
    /// coded (value&lt;&lt;1)|1 for "&lt;= value", value&lt;&lt;1 for "&lt; value" and Infinity for none,
    /// so a smaller code is a tighter bound. An empty zone has entry 0 set to -1.
    /// </summary>
    public class NewDBM
    {
        /// <summary>
        /// Marks an absent bound; it is larger than every finite code, so comparisons treat it as
        /// the loosest bound, and Add keeps it absorbing.
        /// </summary>
        public const int Infinity = int.MaxValue;
        /// <summary>
        /// Code of (0, &lt;=), the diagonal value of a closed non-empty zone; an entry 0 below it
        /// means the zone is empty.
        /// </summary>
        internal const int LE_ZERO = 1;

        private int[] matrix;

        /// <summary>The zone where every clock is 0.</summary>
        public NewDBM(int dim)
        {
            matrix = new int[dim * dim];
            for (int i = 0; i < matrix.Length; i++)
            {
                // Every difference bounded by 0 in both directions forces all clocks to equal x_0,
                // that is, 0.
                matrix[i] = LE_ZERO;
            }
        }

        private NewDBM(int[] matrix)
        {
            this.matrix = matrix;
        }

        public NewDBM Clone(int dim)
        {
            // The copy gets its own array, so later operations on either zone leave the other
            // unchanged.
            return new NewDBM((int[])matrix.Clone());
        }

        public void Up(int dim)
        {
            Up(matrix, dim);
        }

        public void AddConstraint(short clockID, TimerOperationType op, int value, int dim)
        {
            Constrain(matrix, clockID, op, value, dim);
        }

        public void Reset(short clockID, int dim)
        {
            Reset(matrix, clockID, dim);
        }

        public bool IsEmpty(int dim)
        {
            // Empty zones are marked only through entry 0 (Tighten writes -1), so only that entry
            // needs checking.
            return matrix[0] < LE_ZERO;
        }

        /// <summary>True when the zone has only the reference clock.</summary>
        public bool HasOneClock(int dim)
        {
            return dim <= 1;
        }

        public string GetID(int dim)
        {
            return GetID(matrix);
        }

        public string ToString(Dictionary<string, short> clockMapping, int dim)
        {
            return Print(matrix, clockMapping, dim);
        }

        /// <summary>The value of the clock's upper bound, int.MaxValue when it has none.</summary>
        public int GetTimerUpper(short clockID, int dim)
        {
            // Entry (clockID, 0) bounds x - x_0, the clock's upper bound; shifting right drops the
            // strictness bit, so code 19 gives 9.
            int bound = matrix[clockID * dim];
            return bound == Infinity ? int.MaxValue : bound >> 1;
        }

        public void GlobalExtraPlusM(DBMInfo info)
        {
            // Extra+_M is Extra+_LU with the maximal constant used as both the lower and the upper
            // bound.
            ExtraLU(matrix, info.ClockMaxValues, info.ClockMaxValues, info.dim);
        }

        public void LocalExtraPlusM(string[] currentStates, DBMInfo info)
        {
            // Takes, clock by clock, the largest local maximum over the current locations, so the
            // bound covers the location of every automaton.
            int[] max = info.GetLocalBounds(info.LocalMaxValues, info.ClockMaxValues, currentStates);
            ExtraLU(matrix, max, max, info.dim);
        }

        public void GlobalExtraPlusLU(DBMInfo info)
        {
            ExtraLU(matrix, info.ClockLowerValues, info.ClockUpperValues, info.dim);
        }

        public void LocalExtraPlusLU(string[] currentStates, DBMInfo info)
        {
            ExtraLU(matrix, info.GetLocalBounds(info.LocalLowerValues, info.ClockLowerValues, currentStates),
                info.GetLocalBounds(info.LocalUpperValues, info.ClockUpperValues, currentStates), info.dim);
        }

        /// <summary>Whether the (non-empty) zone dbm1 is contained in dbm2.</summary>
        public static bool IsSubSet(NewDBM dbm1, NewDBM dbm2, int dim)
        {
            for (int k = 0; k < dim * dim; k++)
            {
                // Both matrices are closed, so containment reduces to every code of dbm1 being at
                // most the matching code of dbm2.
                if (dbm1.matrix[k] > dbm2.matrix[k])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Whether dbm1 is contained in the LU-abstraction of dbm2 (global bounds).</summary>
        public static bool IsGloballyLUSimSubset(NewDBM dbm1, NewDBM dbm2, DBMInfo info)
        {
            return IsLUSimSubset(dbm1.matrix, dbm2.matrix, info.ClockLowerValues, info.ClockUpperValues, info.dim);
        }

        public static bool IsLocallyLUSimSubset(NewDBM dbm1, NewDBM dbm2, string[] currentStates, DBMInfo info)
        {
            return IsLUSimSubset(dbm1.matrix, dbm2.matrix, info.GetLocalBounds(info.LocalLowerValues, info.ClockLowerValues, currentStates),
                info.GetLocalBounds(info.LocalUpperValues, info.ClockUpperValues, currentStates), info.dim);
        }

        // Z is not in aLU(Z') iff some clocks x, y (x_0 included, with L = U = 0) have
        // Z_0x >= (-U_x, <=), Z'_yx < Z_yx and Z'_yx + (-L_y, <) < Z_0x.
        private static bool IsLUSimSubset(int[] z, int[] zp, int[] lower, int[] upper, int dim)
        {
            for (int x = 0; x < dim; x++)
            {
                // A clock whose lower bound already exceeds U_x is skipped, since it cannot
                // witness non-inclusion; x_0 is always examined.
                if (x > 0 && z[x] < ((-upper[x] << 1) | 1))
                {
                    continue;
                }

                for (int y = 0; y < dim; y++)
                {
                    int bound = zp[y * dim + x];
                    // For y = 0 the added term is code 0, which is (0, <) and matches L = 0; an
                    // infinite bound stays infinite under Add, so it never triggers.
                    if (y != x && bound < z[y * dim + x] && Add(bound, y == 0 ? 0 : -lower[y] << 1) < z[x])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        internal static int Add(int a, int b)
        {
            if (a == Infinity || b == Infinity)
            {
                return Infinity;
            }

            // The values are added with the strictness bits cleared, and the sum is non-strict
            // only when both inputs are: (3,<=) = 7 plus (2,<) = 4 gives 10, which is (5,<).
            return ((a & ~1) + (b & ~1)) | (a & b & 1);
        }

        internal static void Up(int[] m, int dim)
        {
            for (int i = 1; i < dim; i++)
            {
                // In a closed zone, letting time pass only removes each clock's upper bound in
                // column 0; the differences between clocks stay as they were.
                m[i * dim] = Infinity;
            }
        }

        internal static void Reset(int[] m, int clock, int dim)
        {
            for (int j = 0; j < dim; j++)
            {
                // Setting the clock to 0 bounds clock - x_j like 0 - x_j (row 0) and x_j - clock
                // like x_j - 0 (column 0), and the result stays closed.
                m[clock * dim + j] = m[j];
                m[j * dim + clock] = m[j * dim];
            }

            // The loop writes the diagonal entry twice from row 0 and column 0, so it is restored
            // to (0, <=) here.
            m[clock * dim + clock] = LE_ZERO;
        }

        internal static void Constrain(int[] m, int clock, TimerOperationType op, int value, int dim)
        {
            switch (op)
            {
                case TimerOperationType.Equals:
                    // Equality is the pair x <= value and 0 - x <= -value; for value 7 the codes
                    // are 15 and -13.
                    Tighten(m, clock, 0, (value << 1) | 1, dim);
                    Tighten(m, 0, clock, (-value << 1) | 1, dim);
                    break;
                case TimerOperationType.LessThan:
                    Tighten(m, clock, 0, value << 1, dim);
                    break;
                case TimerOperationType.LessThanOrEqualTo:
                    Tighten(m, clock, 0, (value << 1) | 1, dim);
                    break;
                case TimerOperationType.GreaterThan:
                    // x > value is stored in row 0 as x_0 - x < -value.
                    Tighten(m, 0, clock, -value << 1, dim);
                    break;
                case TimerOperationType.GreaterThanOrEqualTo:
                    Tighten(m, 0, clock, (-value << 1) | 1, dim);
                    break;
            }
        }

        // Adds x_i - x_j bound and restores closure in O(dim^2); an empty result sets entry 0 to -1.
        private static void Tighten(int[] m, int i, int j, int bound, int dim)
        {
            // Returns at once on an empty zone, or when the new bound is no tighter than the
            // present one, so the matrix stays unchanged and closed.
            if (m[0] < LE_ZERO || bound >= m[i * dim + j])
            {
                return;
            }

            // If the opposite bound plus the new one falls below (0, <=), the cycle i-j-i rules
            // out every valuation. For example, an existing x >= 5 (code -9) with a new x <= 3
            // (code 7) gives -3, so the zone is empty.
            if (Add(m[j * dim + i], bound) < LE_ZERO)
            {
                m[0] = -1;
                return;
            }

            m[i * dim + j] = bound;
            for (int k = 0; k < dim; k++)
            {
                // Any path k -> i -> j -> l may now be shorter through the new edge; rows with no
                // bound to i cannot improve and are skipped.
                int ki = Add(m[k * dim + i], bound);
                if (ki == Infinity)
                {
                    continue;
                }

                for (int l = 0; l < dim; l++)
                {
                    int sum = Add(ki, m[j * dim + l]);
                    if (sum < m[k * dim + l])
                    {
                        m[k * dim + l] = sum;
                    }
                }
            }
        }

        internal static void Close(int[] m, int dim)
        {
            // Floyd-Warshall over every intermediate clock k, O(dim^3), used after extrapolation,
            // where many entries can change at once.
            for (int k = 0; k < dim; k++)
            {
                for (int i = 0; i < dim; i++)
                {
                    int ik = m[i * dim + k];
                    if (ik == Infinity)
                    {
                        continue;
                    }

                    for (int j = 0; j < dim; j++)
                    {
                        int sum = Add(ik, m[k * dim + j]);
                        if (sum < m[i * dim + j])
                        {
                            m[i * dim + j] = sum;
                        }
                    }
                }
            }
        }

        // Extra+_LU of Behrmann et al. (Extra+_M when lower == upper == M), then closure.
        internal static void ExtraLU(int[] m, int[] lower, int[] upper, int dim)
        {
            if (m[0] < LE_ZERO)
            {
                return;
            }

            // Row 0, the lower bounds, is copied first because the loop rewrites it, while every
            // test must see the original values.
            int[] row0 = new int[dim];
            Array.Copy(m, row0, dim);
            for (int i = 0; i < dim; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    int bound = m[i * dim + j];
                    if (i == j || bound == Infinity)
                    {
                        continue;
                    }

                    // Example with L = U = 5 for clock 1 and x1 in [7, 9]: entry (1,0) has code
                    // 19, which exceeds (5,<=) = 11, so the entry becomes infinite.
                    if (i != 0 && (bound > ((lower[i] << 1) | 1) || row0[i] < (-lower[i] << 1)))
                    {
                        m[i * dim + j] = Infinity;
                    }
                    else if (j != 0 && row0[j] < (-upper[j] << 1))
                    {
                        // In the same example, entry (0,1) has code -13, which is below (-5,<) =
                        // -10, so it becomes -10; the clock keeps only x1 > 5.
                        m[i * dim + j] = i == 0 ? -upper[j] << 1 : Infinity;
                    }
                }
            }

            // Dropping bounds can leave entries that are not the tightest, so closure is restored
            // before the zone is used for IDs or inclusion.
            Close(m, dim);
        }

        internal static string GetID(int[] m)
        {
            if (m[0] < LE_ZERO)
            {
                // All empty zones share this one ID, whatever their other entries hold.
                return "@F";
            }

            // The ID lists every code, so for zones of the same size, equal IDs mean equal closed
            // zones.
            return "@" + string.Join(",", m);
        }

        internal static string Print(int[] m, Dictionary<string, short> clockMapping, int dim)
        {
            string[] names = new string[dim];
            foreach (KeyValuePair<string, short> pair in clockMapping)
            {
                if (pair.Value > 0 && pair.Value < dim)
                {
                    names[pair.Value] = pair.Key;
                }
            }

            List<string> lines = new List<string>();
            for (int i = 0; i < dim; i++)
            {
                for (int j = 0; j < dim; j++)
                {
                    int bound = m[i * dim + j];
                    // Skips diagonal entries, absent bounds and the lower bound x >= 0 that every
                    // clock has.
                    if (i == j || bound == Infinity || (i == 0 && bound == LE_ZERO))
                    {
                        continue;
                    }

                    string op = (bound & 1) == 1 ? "<=" : "<";
                    if (i == 0)
                    {
                        // Row 0 holds negated lower bounds, so the value is negated back; code -13
                        // prints as x>=7.
                        lines.Add(names[j] + (op == "<=" ? ">=" : ">") + (-(bound >> 1)));
                    }
                    else
                    {
                        // Column 0 prints as a plain upper bound, and other columns print as a
                        // difference of two clocks.
                        lines.Add(names[i] + (j == 0 ? "" : "-" + names[j]) + op + (bound >> 1));
                    }
                }
            }

            return string.Join(Environment.NewLine, lines);
        }
    }
}
