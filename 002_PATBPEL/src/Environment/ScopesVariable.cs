/*
 * Stores variable values per scope as a sorted map from scope name to a sorted map of variable
 * name to value. One reserved key, AssertVarScopeKey, holds the assertion variables.
 * InitScopeVariables adds an entry for the current scope and RemoveScopeVariables drops it.
 * resolveVariable searches from the current scope outward by removing the last dotted segment of
 * the name at each step. GetClone copies both map levels and each value, and ToString and
 * GetIDString render everything in sorted key order.
 */
namespace PAT.BPEL.Environment
{
    using System;
    using System.Text;
    using System.Collections.Generic;
    using PAT.BPEL.Environment.@base;
    using PAT.BPEL.Exp;
    using PAT.BPEL.Utility;
    using PAT.BPEL.LTS.expression;

    public class ScopesVariable
    {
        /// <summary>
        /// The keys are dotted scope paths: the parent of a scope is the text before its last dot.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<string, BPELValue>> ScopesDic;

        public ScopesVariable()
        {
            ScopesDic = new SortedDictionary<string, SortedDictionary<string, BPELValue>>();
        }

        /// <summary>
        /// Stores the given dictionary without copying it. GetClone passes freshly built
        /// dictionaries to this constructor.
        /// </summary>
        public ScopesVariable(SortedDictionary<string, SortedDictionary<string, BPELValue>> scopesDic)
        {
            this.ScopesDic = scopesDic;
        }

        public bool IsEmpty()
        {
            return ScopesDic.Count == 0;
        }


        #region Global
        public bool HasGlobalVars()
        {
            return ScopesDic.ContainsKey(BPELConstant.AssertVarScopeKey);
        }

        /// <summary>
        /// When no assertion variables exist, this returns a new empty dictionary that is not added
        /// to ScopesDic, so anything added to it is not stored.
        /// </summary>
        public SortedDictionary<string, BPELValue> GetGlobalVarDic()
        {
            SortedDictionary<string, BPELValue> dic;
            if (!ScopesDic.TryGetValue(BPELConstant.AssertVarScopeKey, out dic))
            {
                dic = new SortedDictionary<string, BPELValue>();
            }

            return dic;
        }

        public List<string> GetGlobalVars()
        {
            List<string> globalvars = new List<string>();
            SortedDictionary<string, BPELValue> dic;
            if (ScopesDic.TryGetValue(BPELConstant.AssertVarScopeKey, out dic))
            {
                foreach (KeyValuePair<string, BPELValue> pair in dic)
                {
                    globalvars.Add(pair.Key);
                }
            }

            return globalvars;
        }

        /// <summary>
        /// Creates the reserved entry on first use. dic.Add throws ArgumentException if the same
        /// variable name is added twice.
        /// </summary>
        public void AddAssertVariable(string var, string value)
        {
            SortedDictionary<string, BPELValue> dic;
            if (!ScopesDic.TryGetValue(BPELConstant.AssertVarScopeKey, out dic))
            {
                dic = new SortedDictionary<string, BPELValue>();
                ScopesDic.Add(BPELConstant.AssertVarScopeKey, dic);
            }

            dic.Add(var, new SimpleTypeValue(var, value));
        }
        #endregion


        #region General

        /// <summary>
        /// Creates the variables of the current scope and registers them under a unique scope name.
        /// </summary>
        /// <param name="scopeVar"></param>
        /// <param name="GlobalEnv"></param>
        /// <param name="ci"></param>
        /// <returns> (Old) Scope Name</returns>
        public string InitScopeVariables(PAT.BPEL.BPELParser.utility.MyDictionary<string, PAT.BPEL.LTS.activity.Scope.Variable> scopeVar, BPELValuation GlobalEnv, ConfigInfo ci)
        {
            string ScopeName = ci.JoinScopeNamesOrLocalAddr();
            string oldScopeName = ci.PeekScopeName();
            int i = 1;

            //Possible Problems with repeating scope names
            while (ScopesDic.ContainsKey(ScopeName))
            {
                string scopename2 = "[" + i + "]";
                ScopeName = ci.JoinScopeNamesOrLocalAddr(scopename2);
                oldScopeName = ci.PeekScopeName() + scopename2;
                i++;
            }

            
            SortedDictionary<string, BPELValue> varDic = new SortedDictionary<string, BPELValue>();

            foreach (KeyValuePair<string, PAT.BPEL.LTS.activity.Scope.Variable> pair in scopeVar)
            {
                VarType type = pair.Value.type;
                // Each initial value comes from the variable's type, built from initialFrom with
                // GlobalEnv and ci.
                varDic.Add(pair.Key, type.ToValue(pair.Value.initialFrom, GlobalEnv, ci));
            }

            // The while loop above guarantees this key is unused, so Add does not throw here.
            ScopesDic.Add(ScopeName, varDic);

            return oldScopeName;
        }

        /// <summary>
        /// 由于不能用 Variables.Clone(),所以只能自己动手
        /// </summary>
        /// <returns></returns>
        public ScopesVariable GetClone()
        {
            SortedDictionary<string, SortedDictionary<string, BPELValue>> newSD = new SortedDictionary<string, SortedDictionary<string, BPELValue>>();

            //Don't use pair2.Value.Clone() because 1)it is expensive and 2)Changes to an object does not change variables of a parent session or an ancestor session.
            foreach (KeyValuePair<string, SortedDictionary<string, BPELValue>> pair in ScopesDic)
            {
                SortedDictionary<string, BPELValue> newDic = new SortedDictionary<string, BPELValue>();
                foreach (KeyValuePair<string, BPELValue> pair2 in pair.Value)
                {
                    //assigning pair2.Value.Clone() to variable creates a run exception
                    if (pair2.Value == null)
                        newDic.Add(pair2.Key, null);
                    else
                    {
                        // Both dictionary levels are new, and each non-null value is copied with
                        // its own GetClone, so changes to the clone do not reach this object. Null
                        // entries stay null.
                        newDic.Add(pair2.Key, pair2.Value.GetClone());
                    }
                }

                newSD.Add(pair.Key, newDic);
            }
            return new ScopesVariable(newSD);
        }

        /// <summary>
        /// finds the value the s refer to 
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public BPELValue resolveVariable(String s, ConfigInfo ci)
        {
            // The search starts at the current joined scope name. For example, "p.s1.s2" is tried
            // first, then "p.s1", then "p", and the loop stops at the empty string.
            string ScopeName = "";
            ScopeName = ci.JoinScopeNamesOrLocalAddr();

            do
            {
                // Every name on that path must be a key in ScopesDic, or the indexer throws
                // KeyNotFoundException. The Assert only runs in debug builds.
                System.Diagnostics.Debug.Assert(ScopesDic[ScopeName] != null);
                if (ScopesDic[ScopeName].ContainsKey(s))
                {
                    return ScopesDic[ScopeName][s];
                }
                ScopeName = GetParentScopeName(ScopeName);
            }
            while (!string.IsNullOrEmpty(ScopeName));

            // Returns null when no scope on the path defines s.
            return null;
        }

        public XMLValue resolveMessagePart(String variable, String part, ConfigInfo ci)
        {
            BPELValue bpv = resolveVariable(variable, ci);
            // A null result or any value that is not a MessageValue ends in
            // BPELTypeMismatchedException.
            if (bpv is MessageValue)
            {
                MessageValue nv = (MessageValue)bpv;
                return nv.resolvePart(part);
            }
            throw new BPELTypeMismatchedException("Variable must be message value");
        }

        private string GetParentScopeName(string s)
        {
            // For example, "a.b.c" gives "a.b", and a name with no dot, such as "a", gives "".
            int index = s.LastIndexOf(".");
            if (index >= 0) 
                return s.Substring(0, index);

            return "";
        }

        public void RemoveScopeVariables(ConfigInfo ci)
        {
            // Removes the entry keyed by the current joined scope name. The Assert only runs in
            // debug builds, and Remove on a missing key leaves the dictionary unchanged.
            string str = ci.JoinScopeNamesOrLocalAddr();
            System.Diagnostics.Debug.Assert(ScopesDic.ContainsKey(str));

            ScopesDic.Remove(str);
        }

        #endregion

        public override string ToString()
        {
            StringBuilder vals = new StringBuilder();
            foreach (KeyValuePair<string, SortedDictionary<string, BPELValue>> pair in ScopesDic)
            {
                // The assertion variables are printed without a scope header.
                if (pair.Key != BPELConstant.AssertVarScopeKey)
                    vals.AppendLine("[" + pair.Key + "]");

                int j = 1;
                foreach (KeyValuePair<string, BPELValue> pair2 in pair.Value)
                {
                    // Numbering restarts at 1 for each scope. A null value is shown as
                    // "(uninitialized)".
                    vals.AppendLine((j++) + "." + pair2.Key + "=");
                    if (pair2.Value != null)
                        vals.AppendLine(pair2.Value.ToString());
                    else vals.AppendLine("(uninitialized)");

                    vals.AppendLine("");
                }
            }
            return vals.ToString();
        }

        /// <summary>
        /// Concatenates name=value for every variable and ends each scope with "$". A null value
        /// writes only "name=". Scope names are not included, and the sorted dictionaries make the
        /// text independent of the order in which entries were added.
        /// </summary>
        public string GetIDString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, SortedDictionary<string, BPELValue>> pair in ScopesDic)
            {
                foreach (KeyValuePair<string, BPELValue> pair2 in pair.Value)
                {
                    sb.Append(pair2.Key + "=");
                    if (pair2.Value != null)
                        sb.Append(pair2.Value.ToString());
                }

                sb.Append("$");
            }

            return sb.ToString();
        }
    }
}
