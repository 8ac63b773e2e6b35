/*
 * Gives an assertion its initial configuration from a process definition and records whether that
 * process must be abstracted. The refinement overload does the same for the implementation and
 * then builds the specification's start as well. The global BPELConstant.Option_SimulationType
 * decides which configuration kind is built, and each build starts from a valuation obtained from
 * the specification.
 */
using System.Collections.Generic;
using PAT.BPEL.Environment;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Utility;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;

namespace PAT.BPEL.Assertions
{
    /// <summary>
    /// Sets up an assertion's initial configuration(s) from the process definitions, as a
    /// SynthesizeConfiguration or a VerificationConfiguration by BPELConstant.Option_SimulationType.
    /// </summary>
    public static class Assertion
    {
        public static void Initialize(AssertionBase assertion, DefinitionRef process, SpecificationBase spec)
        {
            assertion.InitialStep = GetInitialStep(process, (Specification)spec);
            assertion.MustAbstract = process.MustBeAbstracted();
        }

        /// <summary>
        /// The assertion passed here must be an AssertionRefinement, because the cast fails for any
        /// other kind.
        /// </summary>
        public static void Initialize(AssertionBase assertion, DefinitionRef impl, DefinitionRef spec, SpecificationBase specification)
        {
            Initialize(assertion, impl, specification);
            ((AssertionRefinement)assertion).InitSpecStep = GetInitialStep(spec, (Specification)specification);
        }

        private static ConfigurationBase GetInitialStep(DefinitionRef process, Specification spec)
        {
            // GetBPELClone is called on every build, so the refinement overload calls it once for
            // each side.
            BPELValuation env = spec.SpecValuation.GetBPELClone();
            if (BPELConstant.Option_SimulationType == Specification.SimulationType.Synthesis)
            {
                SynthesizeConfiguration sc = new SynthesizeConfiguration(process, BPELConstant.INITIAL_EVENT, null, env, false, null, new ResponseTimeDelay(), false);
                // The synthesis configuration is initialised with an empty string set and the
                // specification before it is returned; the verification configuration is returned
                // just as it was constructed.
                sc.Initialize(new HashSet<string>(), spec);
                return sc;
            }
            return new VerificationConfiguration(process, BPELConstant.INITIAL_EVENT, null, env);
        }
    }
}
