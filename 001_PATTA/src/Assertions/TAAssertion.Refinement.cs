/*
 * Builds the two starting configurations of a refinement check, one for each network.
 */
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;
using PAT.TA.LTS;

namespace PAT.TA.Assertions
{
    public static partial class TAAssertion
    {
        /// <summary>
        /// Sets the initial configurations of the implementation and the specification.
        /// </summary>
        public static void Initialize(TAAssertionRefinement assertion, TimedAutomata impl, TimedAutomata spec, SpecificationBase s)
        {
            // Both networks start from the same specification valuation, and
            // TAAssertion.Initialize delays each one under its invariants.
            Valuation valuation = (s as Specification).SpecValuation;
            assertion.InitialStep = Initialize(impl, valuation);
            assertion.InitSpecStep = Initialize(spec, valuation);
        }
    }
}
