/*
 * Accumulates a sorted map from string keys to integers, used either as response-time counts or as
 * parameter coefficients. AddInteger adds to one reserved constant key, while AddParameter raises
 * a parameter's name by one. ToString renders the map for display, and Clone gives an independent
 * copy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAT.BPEL.Utility;

namespace PAT.BPEL.Synthesis
{
    /// <summary>This class represents the probability distributon of the response time of a web service.</summary>
    public class ResponseTimeProbability
    {
        /// <summary>
        /// When used to represent a probability density, this dictionary records time to probability mapping.
        /// When used to represnet a precondition, this dictionary records parameter and coefficient mapping.
        /// </summary>
        public SortedDictionary<string, int> rtProb;
        
        public ResponseTimeProbability()
        {
            rtProb = new SortedDictionary<string, int>();
        }

        /// <summary>
        /// Stores the given dictionary as it is, without copying, so the caller and this object
        /// share it.
        /// </summary>
        public ResponseTimeProbability(SortedDictionary<string, int> rtProb)
        {
            this.rtProb = rtProb;
        }

        public void AddInteger(int i)
        {
            if (rtProb.ContainsKey(BPELConstant.ResponseTimeDelayInteger))
            {
                // Repeated calls sum, so AddInteger(3) then AddInteger(2) leaves 5 under the
                // constant key.
                rtProb[BPELConstant.ResponseTimeDelayInteger] += i;
            }
            else
            {
                rtProb.Add(BPELConstant.ResponseTimeDelayInteger, i);
            }      
        }

        public void AddParameter(ResponseTimeParameter rt)
        {
            string t = rt.GetParamName();
            // Each call counts one occurrence, so adding the same parameter twice gives
            // coefficient 2.
            if (rtProb.ContainsKey(t))
            {
                rtProb[t] ++;
            }
            else
            {
                rtProb.Add(t, 1);
            }  
        }

        public string GetString(SortedDictionary<string, int> str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, int> kv in str)
            {
                sb.Append(kv.Key + "@" + kv.Value + ",");               
            }
            // Drops the trailing comma, so the map {p:2, q:1} becomes "p@2,q@1".
            if (sb.Length > 0)sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            var t = rtProb;
            // An empty map prints "0", and every result ends with CRLF.
            if (t.Count == 0)
            {
                sb.Append("0");
            }
            else
            {
                sb.Append(GetString(t));
            }
            sb.Append("\r\n");
            return sb.ToString();
        }

        public ResponseTimeProbability Clone()
        {
            // A new dictionary is needed because the other constructor does not copy; the int
            // values make the copy fully independent.
            SortedDictionary<string, int> currentRTProb = new SortedDictionary<string, int>(rtProb);
            return new ResponseTimeProbability(currentRTProb);
        }
    }    
}
