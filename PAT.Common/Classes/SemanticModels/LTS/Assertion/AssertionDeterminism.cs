/*
 * Offers only the DFS engine under a "Determinism" behavior and prints as "<process>
 * deterministic"; subclasses supply RunVerification.
 */
using System.Collections.Generic;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.SemanticModels.LTS.Assertion
{
    /// <summary>Determinism of a system; the subclass gives the check.</summary>
    public abstract class AssertionDeterminism : AssertionBase
    {
        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            // Added after base.Initialize, which replaces ModelCheckingOptions and would otherwise
            // drop this behavior.
            ModelCheckingOptions.AddAddimissibleBehavior("Determinism", new List<string> { Constants.DFS });
        }

        public override string ToString()
        {
            return StartingProcess + " deterministic";
        }
    }
}
