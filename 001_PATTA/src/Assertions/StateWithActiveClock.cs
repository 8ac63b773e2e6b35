/*
 * Pairs a StateTA with clock values keyed by number and renders both as a cached text key; with
 * pos 1 and clocks {1:3, 2:0}, state S gives "S(1-3,2-0)".
 */
using System;
using System.Collections.Generic;

namespace PAT.TA.Assertions
{
    public class StateWithActiveClock
    {
        public StateTA states;
        public Dictionary<short, int> activeClock;
        public String ID;
        public short pos;
        /// <summary>
        /// Key numbering starts at 1 unless the other constructor supplies pos.
        /// </summary>
        public StateWithActiveClock(StateTA st, Dictionary<short, int> ac)
        {
            states = st;
            activeClock = ac;
            pos = 1;
        }

        public StateWithActiveClock(StateTA st, Dictionary<short, int> ac, short POS)
        {
            states = st;
            activeClock = ac;
            pos = POS;
        }

        public StateWithActiveClock()
        {
        }

        public String GetID()
        {
            // Built once, so later changes to states or activeClock don't show in the returned
            // key.
            if (ID == null)
            {
                ID = states.ID.ToString() + "(";
                // Keys must run consecutively from pos to pos+Count-1, or the indexer throws
                // KeyNotFoundException.
                for (short i = pos; i < activeClock.Count+pos; i++)
                {
                    ID += i + "-" + activeClock[i] + ",";
                }
                // An empty map adds no comma, giving "S()".
                if (ID.EndsWith(","))
                {
                    ID = ID.Substring(0, ID.Length - 1) + ')';
                }
                else
                {
                    ID += ")";
                }
            }
            return ID;
        }
    }
}
