using System.Collections.Generic;
using System.Text;
using PAT.Common.Classes.DataStructure;

namespace PAT.Common.Classes.Expressions.ExpressionClass
{
    /// <summary>The values of a system's variables in one state.</summary>
    public class Valuation
    {
        /// <summary>Maps each full valuation string to its short ID (used by subclasses' GetID).</summary>
        public static StringDictionary<string> ValutionHashTable = new StringDictionary<string>(Ultility.Ultility.MC_INITIAL_SIZE);

        public string ID;

        public StringDictionary<ExpressionValue> Variables = new StringDictionary<ExpressionValue>();

        /// <summary>
        /// Declared ranges, e.g. <c>var count:{0..N}</c> as count → {0, N}; for an array the range
        /// holds for each element. Null when no variable has one. Clones share it.
        /// </summary>
        public Dictionary<string, int[]> VariableRanges;

        /// <summary>A copy whose variables can be changed without changing this valuation.</summary>
        public virtual Valuation GetVariableClone()
        {
            Valuation clone = (Valuation)MemberwiseClone();
            clone.Variables = new StringDictionary<ExpressionValue>(Variables);
            return clone;
        }

        /// <summary>A copy holding only the given variables.</summary>
        public Valuation GetVariableClone(List<string> vars)
        {
            Valuation clone = (Valuation)MemberwiseClone();
            clone.Variables = new StringDictionary<ExpressionValue>(vars.Count);
            foreach (string var in vars)
            {
                clone.Variables.Add(var, Variables[var]);
            }
            return clone;
        }

        public virtual bool IsEmpty()
        {
            return Variables.Count == 0;
        }

        /// <summary>The variables' values in slot order; equal valuations give equal IDs.</summary>
        public virtual string GetID()
        {
            StringBuilder sb = new StringBuilder();
            foreach (StringDictionaryEntryWithKey<ExpressionValue> entry in Variables._entries)
            {
                if (entry != null)
                {
                    sb.Append(entry.Value).Append(',');
                }
            }
            return sb.ToString();
        }

        public string GetID(string prefix)
        {
            return prefix + "$" + GetID();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (StringDictionaryEntryWithKey<ExpressionValue> entry in Variables._entries)
            {
                if (entry != null)
                {
                    sb.AppendLine(entry.Key + " = " + entry.Value);
                }
            }
            return sb.ToString();
        }
    }
}
