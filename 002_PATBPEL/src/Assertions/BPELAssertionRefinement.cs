/*
 * Represents a refinement assertion between two process definitions. The constructor stores the
 * implementation and specification references, Initialize runs the base setup and then passes both
 * references, this assertion and the specification to Assertion.Initialize, and the two name
 * properties report each reference through its ToString.
 */
namespace PAT.BPEL.Assertions
{
    using PAT.Common.Classes.ModuleInterface;
    using PAT.Common.Classes.Expressions.ExpressionClass;
    using PAT.Common.Classes.SemanticModels.LTS.Assertion;
    using PAT.Common.Classes.LTS;

    public class BPELAssertionRefinement : AssertionRefinement
    {
        /// <summary>
        /// Reported as StartingProcess; paired with SpecificationProcess in Assertion.Initialize.
        /// </summary>
        DefinitionRef ImplementationProcess;
        DefinitionRef SpecificationProcess;


        public BPELAssertionRefinement(DefinitionRef processDef, DefinitionRef target)
        {
            ImplementationProcess = processDef;
            SpecificationProcess = target;
        }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            Assertion.Initialize(this, ImplementationProcess, SpecificationProcess, spec); 
        }

        public override string StartingProcess
        {
            get { return ImplementationProcess.ToString(); }
        }

        public override string SpecProcess
        {
            get { return SpecificationProcess.ToString(); }
        }
    }
}
