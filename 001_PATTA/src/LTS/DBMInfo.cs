using System.Collections.Generic;

namespace PAT.TA.LTS
{
    /// <summary>
    /// Size and extrapolation bounds of the zones of one network. Each bound array has dim
    /// entries, indexed by clock ID (entry 0, the reference clock, stays 0); bounds are >= 0, and
    /// 0 suits a clock that is never compared. The Local* dictionaries give the bounds per
    /// location, keyed by State.ID (as in TAConfiguration.GetCurrentStates); a location without an
    /// entry uses the global arrays.
    /// </summary>
    public class DBMInfo
    {
        public int dim;
        public int[] ClockMaxValues;
        public int[] ClockLowerValues;
        public int[] ClockUpperValues;
        public Dictionary<string, int[]> LocalMaxValues = new Dictionary<string, int[]>();
        public Dictionary<string, int[]> LocalLowerValues = new Dictionary<string, int[]>();
        public Dictionary<string, int[]> LocalUpperValues = new Dictionary<string, int[]>();

        public DBMInfo(int dim)
        {
            this.dim = dim;
            ClockMaxValues = new int[dim];
            ClockLowerValues = new int[dim];
            ClockUpperValues = new int[dim];
        }

        /// <summary>Clock-wise maximum of the local bounds of the given locations.</summary>
        internal int[] GetLocalBounds(Dictionary<string, int[]> local, int[] global, string[] currentStates)
        {
            int[] result = new int[dim];
            foreach (string state in currentStates)
            {
                int[] bounds;
                if (!local.TryGetValue(state, out bounds))
                {
                    bounds = global;
                }

                for (int i = 1; i < dim; i++)
                {
                    if (bounds[i] > result[i])
                    {
                        result[i] = bounds[i];
                    }
                }
            }

            return result;
        }
    }
}
