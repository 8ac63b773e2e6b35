using System.Collections.Generic;
using PAT.TA.LTS;

namespace PAT.TA.Assertions
{
    /// <summary>
    /// The visited pairs of the refinement check between two timed automata. A pair's joint zone
    /// is renamed to a canonical clock order (the sorted keys of the spec state's mapping) so that
    /// zones of the same discrete pair compare entry by entry.
    /// </summary>
    public class AntiChainForTA
    {
        private readonly Dictionary<string, List<long[]>> visited = new Dictionary<string, List<long[]>>();
        private int count;

        /// <summary>Records the pair and returns true, or returns false when a recorded zone of
        /// the same discrete pair includes this one.</summary>
        public bool AddWithRename(TAConfigurationTemp impl, DeterminedState spec)
        {
            List<string> clocks = new List<string>(spec.mapping.Keys);
            clocks.Sort(System.StringComparer.Ordinal);
            int n = clocks.Count + 1;
            int[] index = new int[n];
            for (int i = 1; i < n; i++)
            {
                index[i] = spec.mapping[clocks[i - 1]];
            }

            // A bound is coded 2 * value + (1 if non-strict), so a smaller code is a tighter bound.
            FullDBM dbm = spec.DBM;
            long[] zone = new long[n * n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    int k = index[i] * dbm.dimention + index[j];
                    zone[i * n + j] = dbm.Matrix[k] == int.MaxValue ? long.MaxValue : 2L * dbm.Matrix[k] + (dbm.MatrixStrictness[k] ? 0 : 1);
                }
            }

            string key = impl.GetIDNoDBM() + "|" + spec.GetIDNoDBM() + "|" + string.Join(",", clocks);
            List<long[]> zones;
            if (!visited.TryGetValue(key, out zones))
            {
                zones = new List<long[]>();
                visited.Add(key, zones);
            }

            foreach (long[] old in zones)
            {
                bool included = true;
                for (int k = 0; k < zone.Length && included; k++)
                {
                    included = zone[k] <= old[k];
                }

                if (included)
                {
                    return false;
                }
            }

            zones.Add(zone);
            count++;
            return true;
        }

        public int GetNoOfStates()
        {
            return count;
        }
    }
}
