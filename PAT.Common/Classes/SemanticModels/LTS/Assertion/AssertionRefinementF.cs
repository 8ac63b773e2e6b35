using System.Collections.Generic;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.SemanticModels.LTS.Assertion
{
    /// <summary>
    /// Stable failures refinement: trace refinement, and at each implementation configuration with
    /// no τ step, the events it offers include all events of some specification state without τ
    /// steps that the same trace may lead to. The counterexample ends in the refusing configuration.
    /// </summary>
    public abstract class AssertionRefinementF : AssertionRefinement
    {
        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            ModelCheckingOptions.AddimissibleBehaviors[0].Name = "Failures Refinement";
        }

        protected override bool Refuses(List<ConfigurationBase> implSteps, DeterministicFAState spec)
        {
            HashSet<string> offered = new HashSet<string>();
            foreach (ConfigurationBase step in implSteps)
            {
                if (step.Event == Constants.TAU)
                {
                    return false;
                }
                offered.Add(step.Event);
            }
            foreach (FAState state in spec.Subset.States)
            {
                if (!state.Post.ContainsKey(Constants.TAU) && offered.IsSupersetOf(state.Post.Keys))
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            return StartingProcess + " refines<F> " + SpecProcess;
        }
    }
}
