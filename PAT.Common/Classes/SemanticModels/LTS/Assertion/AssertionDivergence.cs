/*
 * Works in two phases. A full StateSearch records each configuration in visiting order together
 * with its τ successors; the callback never flags anything, so the search does not stop early. An
 * iterative three-color depth first search then runs over the recorded τ steps alone. The first
 * edge back to a configuration still on the stack yields the counterexample, built from the search
 * path to the root, the stacked configurations and the closing step.
 */
using System.Collections.Generic;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.SemanticModels.LTS.Assertion
{
    /// <summary>
    /// Divergence-freeness: no reachable cycle of τ steps. The trace of a divergence is the path
    /// to the cycle followed by the cycle, ending in the configuration where it closes.
    /// </summary>
    public abstract class AssertionDivergence : AssertionBase
    {
        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            Constants.AddSearchEngines(this, "Divergence-freeness");
        }

        public override void RunVerification()
        {
            List<ConfigurationBase> order = new List<ConfigurationBase>();
            Dictionary<string, List<ConfigurationBase>> tauSteps = new Dictionary<string, List<ConfigurationBase>>();
            StateSearch<ConfigurationBase> search = new StateSearch<ConfigurationBase>(c => c.GetID());
            search.Run(this, InitialStep, (c, next) =>
            {
                next.AddRange(c.MakeOneMove());
                // This visiting order supplies the roots of the second phase.
                order.Add(c);
                // Dictionary.Add throws if the same ID is seen twice. The second phase looks up
                // every τ successor here by ID.
                tauSteps.Add(c.GetID(), next.FindAll(s => s.Event == Constants.TAU));
                return false;
            });
            // After a cancel the second phase is skipped and no result is set here.
            if (CancelRequested)
            {
                return;
            }

            // Depth first search over τ steps alone: reaching a configuration still on the
            // stack closes a τ cycle. 1 = on the stack, 2 = done.
            Dictionary<string, int> color = new Dictionary<string, int>();
            foreach (ConfigurationBase root in order)
            {
                if (color.ContainsKey(root.GetID()))
                {
                    continue;
                }
                List<ConfigurationBase> stack = new List<ConfigurationBase> { root };
                // Parallel to stack: for each frame, the position of the next τ successor to try.
                List<int> nextIndex = new List<int> { 0 };
                color[root.GetID()] = 1;
                while (stack.Count > 0)
                {
                    int top = stack.Count - 1;
                    List<ConfigurationBase> steps = tauSteps[stack[top].GetID()];
                    // All τ successors of the top have been tried, so it is marked done and
                    // popped.
                    if (nextIndex[top] == steps.Count)
                    {
                        color[stack[top].GetID()] = 2;
                        stack.RemoveAt(top);
                        nextIndex.RemoveAt(top);
                        continue;
                    }
                    ConfigurationBase step = steps[nextIndex[top]++];
                    int stepColor;
                    // An unseen ID leaves 0, the unvisited color.
                    color.TryGetValue(step.GetID(), out stepColor);
                    if (stepColor == 1)
                    {
                        // Example: root R, stack [R, A, B], and B has a τ step to A. Here top is
                        // 2, so GetRange(1, 2) adds A and B, and the closing A follows them.
                        List<ConfigurationBase> trace = search.PathTo(root);
                        trace.AddRange(stack.GetRange(1, top));
                        trace.Add(step);
                        Constants.SetResult(this, trace, VerificationResultType.INVALID, VerificationResultType.VALID);
                        return;
                    }
                    // A step that is already done (2) is skipped, because any τ cycle through it
                    // would already have been found.
                    if (stepColor == 0)
                    {
                        color[step.GetID()] = 1;
                        stack.Add(step);
                        nextIndex.Add(0);
                    }
                }
            }
            // No τ cycle was found in any component, so the trace is null.
            Constants.SetResult(this, null, VerificationResultType.INVALID, VerificationResultType.VALID);
        }

        public override string ToString()
        {
            return StartingProcess + " divergencefree";
        }
    }
}
