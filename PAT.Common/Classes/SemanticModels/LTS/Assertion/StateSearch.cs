using System;
using System.Collections.Generic;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.SemanticModels.LTS.Assertion
{
    internal static class Constants
    {
        public const string TAU = "τ";
        public const string TERMINATION = "terminate";
        public const string DFS = "Depth First Search";
        public const string BFS = "Breadth First Search";

        public static void AddSearchEngines(AssertionBase assertion, string behavior)
        {
            assertion.ModelCheckingOptions.AddAddimissibleBehavior(behavior, new List<string> { DFS, BFS });
        }

        /// <summary>A found witness gives the verdict found, with the witness as the trace; a
        /// search that ends without one gives none; a cancelled search leaves the verdict unknown.</summary>
        public static void SetResult(AssertionBase assertion, List<ConfigurationBase> witness, VerificationResultType found, VerificationResultType none)
        {
            if (witness != null)
            {
                assertion.VerificationOutput.VerificationResult = found;
                assertion.VerificationOutput.CounterExampleTrace = witness;
            }
            else if (!assertion.CancelRequested)
            {
                assertion.VerificationOutput.VerificationResult = none;
            }
        }
    }

    /// <summary>
    /// Explores a state space depth or breadth first, each state once by its ID, keeping the
    /// parent of each state so the path to any visited state can be given back.
    /// </summary>
    internal class StateSearch<T> where T : class
    {
        private readonly Func<T, string> id;
        private readonly Dictionary<string, T> parent = new Dictionary<string, T>();

        public StateSearch(Func<T, string> id)
        {
            this.id = id;
        }

        /// <summary>
        /// expand fills the list with a state's successors and returns true when the state is a
        /// witness; the list then holds what to append to the path. Returns the path to the first
        /// witness, or null if there is none or the search was cancelled.
        /// </summary>
        public List<T> Run(AssertionBase assertion, T init, Func<T, List<T>, bool> expand)
        {
            bool bfs = assertion.SelectedEngineName == Constants.BFS;
            LinkedList<T> frontier = new LinkedList<T>();
            frontier.AddLast(init);
            parent[id(init)] = null;
            List<T> next = new List<T>();
            try
            {
                while (frontier.Count > 0 && !assertion.CancelRequested)
                {
                    T current = bfs ? frontier.First.Value : frontier.Last.Value;
                    if (bfs) frontier.RemoveFirst(); else frontier.RemoveLast();
                    next.Clear();
                    if (expand(current, next))
                    {
                        List<T> trace = PathTo(current);
                        trace.AddRange(next);
                        return trace;
                    }
                    assertion.VerificationOutput.Transitions += next.Count;
                    foreach (T step in next)
                    {
                        string stepID = id(step);
                        if (!parent.ContainsKey(stepID))
                        {
                            parent.Add(stepID, current);
                            frontier.AddLast(step);
                        }
                    }
                }
                return null;
            }
            finally
            {
                assertion.VerificationOutput.NoOfStates = parent.Count;
            }
        }

        public List<T> PathTo(T state)
        {
            List<T> path = new List<T>();
            for (T s = state; s != null; s = parent[id(s)])
            {
                path.Insert(0, s);
            }
            return path;
        }
    }
}
