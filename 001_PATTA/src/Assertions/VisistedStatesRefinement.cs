using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using PAT.TA.LTS;

namespace PAT.TA.Assertions
{
    /// <summary>
    /// The visited pairs (implementation configuration, specification state) of a refinement
    /// check. AbleToSkip records a new pair and returns false, or returns true when a recorded pair
    /// with the same discrete state covers it: a zone at least as large and, for the antichain
    /// forms, a subset of its specification states.
    /// </summary>
    public abstract class VisistedStatesRefinement
    {
        private readonly Dictionary<string, List<KeyValuePair<HashSet<int>, NewDBM>>> visited = new Dictionary<string, List<KeyValuePair<HashSet<int>, NewDBM>>>();
        private int count;

        public bool AbleToSkip(string idNoDBM, string[] currentStates, NewDBM dbm, FAState spec, DBMInfo info)
        {
            return AbleToSkip(idNoDBM, currentStates, dbm, new List<FAState> { spec }, info);
        }

        public bool AbleToSkip(string idNoDBM, string[] currentStates, NewDBM dbm, List<FAState> spec, DBMInfo info)
        {
            return Skip(idNoDBM, currentStates, dbm, new HashSet<int>(spec.Select(s => s.ID)), info);
        }

        public bool AbleToSkip(string idNoDBM, string[] currentStates, NewDBM dbm, string specID, DBMInfo info)
        {
            return Skip(idNoDBM + "#" + specID, currentStates, dbm, new HashSet<int>(), info);
        }

        public int GetNumStates()
        {
            return count;
        }

        /// <summary>Whether the zone dbm is covered by the recorded zone old.</summary>
        protected abstract bool Covers(NewDBM old, NewDBM dbm, string[] currentStates, DBMInfo info);

        /// <summary>Whether recorded specification states old cover spec: equal sets, or a subset
        /// for the antichain forms.</summary>
        protected virtual bool Covers(HashSet<int> old, HashSet<int> spec)
        {
            return old.SetEquals(spec);
        }

        /// <summary>Changes the zone in place before it is compared, recorded and explored.</summary>
        protected virtual void Extrapolate(NewDBM dbm, string[] currentStates, DBMInfo info)
        {
        }

        private bool Skip(string key, string[] currentStates, NewDBM dbm, HashSet<int> spec, DBMInfo info)
        {
            Extrapolate(dbm, currentStates, info);
            List<KeyValuePair<HashSet<int>, NewDBM>> pairs;
            if (!visited.TryGetValue(key, out pairs))
            {
                pairs = new List<KeyValuePair<HashSet<int>, NewDBM>>();
                visited.Add(key, pairs);
            }

            foreach (KeyValuePair<HashSet<int>, NewDBM> pair in pairs)
            {
                if (Covers(pair.Key, spec) && Covers(pair.Value, dbm, currentStates, info))
                {
                    return true;
                }
            }

            pairs.Add(new KeyValuePair<HashSet<int>, NewDBM>(spec, dbm));
            count++;
            return false;
        }
    }

    /// <summary>Zones extrapolated in place (local Extra+M) and matched exactly.</summary>
    public class NormalRefinement : VisistedStatesRefinement
    {
        protected override void Extrapolate(NewDBM dbm, string[] currentStates, DBMInfo info)
        {
            dbm.LocalExtraPlusM(currentStates, info);
        }

        protected override bool Covers(NewDBM old, NewDBM dbm, string[] currentStates, DBMInfo info)
        {
            return NewDBM.IsSubSet(dbm, old, info.dim) && NewDBM.IsSubSet(old, dbm, info.dim);
        }
    }

    /// <summary>Zones extrapolated in place (local Extra+M); inclusion of zones, antichain of
    /// specification states.</summary>
    public class AntichainRefinement : NormalRefinement
    {
        protected override bool Covers(NewDBM old, NewDBM dbm, string[] currentStates, DBMInfo info)
        {
            return NewDBM.IsSubSet(dbm, old, info.dim);
        }

        protected override bool Covers(HashSet<int> old, HashSet<int> spec)
        {
            return old.IsSubsetOf(spec);
        }
    }

    /// <summary>Zones kept exact and covered by the local LU simulation.</summary>
    public class LURefinement : VisistedStatesRefinement
    {
        protected override bool Covers(NewDBM old, NewDBM dbm, string[] currentStates, DBMInfo info)
        {
            return NewDBM.IsLocallyLUSimSubset(dbm, old, currentStates, info);
        }
    }

    /// <summary>The local LU simulation with an antichain of specification states.</summary>
    public class LUAntichainRefinement : LURefinement
    {
        protected override bool Covers(HashSet<int> old, HashSet<int> spec)
        {
            return old.IsSubsetOf(spec);
        }
    }
}
