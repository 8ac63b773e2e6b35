using System.Collections.Generic;
using PAT.Common.Classes.DataStructure;

namespace PAT.TA.LTS
{
    /// <summary>
    /// A clock zone with its own size, kept closed. Matrix[i*dimention+j] is the value bounding
    /// x_i - x_j (int.MaxValue for none) and MatrixStrictness tells whether it is strict; x_0 is 0.
    /// A new matrix is all 0 and non-strict: every clock is 0. An empty zone has Matrix[0] &lt; 0.
    /// The bound arrays are per column and drive the extrapolation of AddConstraint.
    /// </summary>
    public class FullDBM
    {
        public static short implClockNumber;
        public int dimention;
        public int[] Matrix;
        public bool[] MatrixStrictness;
        public int[] ClockMaxValues;
        public int[] ClockLowerValues;
        public int[] ClockUpperValues;

        public FullDBM(int dimention)
        {
            this.dimention = dimention;
            Matrix = new int[dimention * dimention];
            MatrixStrictness = new bool[dimention * dimention];
            ClockMaxValues = new int[dimention];
            ClockLowerValues = new int[dimention];
            ClockUpperValues = new int[dimention];
        }

        /// <summary>True when the matrix has no clock besides the reference clock.</summary>
        public bool IsEmpty
        {
            get { return dimention <= 1; }
        }

        public FullDBM Clone()
        {
            FullDBM clone = (FullDBM)MemberwiseClone();
            clone.Matrix = (int[])Matrix.Clone();
            clone.MatrixStrictness = (bool[])MatrixStrictness.Clone();
            return clone;
        }

        public void Delay()
        {
            int[] m = Encode();
            NewDBM.Up(m, dimention);
            Decode(m);
        }

        /// <summary>Adds the constraint, then applies Extra+_M with ClockMaxValues.</summary>
        public void AddConstraint(short clockID, TimerOperationType op, int value)
        {
            int[] m = Encode();
            NewDBM.Constrain(m, clockID, op, value, dimention);
            NewDBM.ExtraLU(m, ClockMaxValues, ClockMaxValues, dimention);
            Decode(m);
        }

        public void AddConstraintWithoutExtrapolation(short clockID, TimerOperationType op, int value)
        {
            int[] m = Encode();
            NewDBM.Constrain(m, clockID, op, value, dimention);
            Decode(m);
        }

        public void ResetTimer(short clockID)
        {
            int[] m = Encode();
            NewDBM.Reset(m, clockID, dimention);
            Decode(m);
        }

        /// <summary>True when the constraints added leave no valuation.</summary>
        public bool IsConstraintNotSatisfied()
        {
            return Matrix[0] < 0;
        }

        public string GetID()
        {
            return NewDBM.GetID(Encode());
        }

        public string ToString(Dictionary<string, short> clockMapping)
        {
            return NewDBM.Print(Encode(), clockMapping, dimention);
        }

        private int[] Encode()
        {
            int[] m = new int[Matrix.Length];
            for (int k = 0; k < m.Length; k++)
            {
                m[k] = Matrix[k] == int.MaxValue ? NewDBM.Infinity : (Matrix[k] << 1) | (MatrixStrictness[k] ? 0 : 1);
            }

            return m;
        }

        private void Decode(int[] m)
        {
            for (int k = 0; k < m.Length; k++)
            {
                Matrix[k] = m[k] == NewDBM.Infinity ? int.MaxValue : m[k] >> 1;
                MatrixStrictness[k] = (m[k] & 1) == 0;
            }
        }
    }
}
