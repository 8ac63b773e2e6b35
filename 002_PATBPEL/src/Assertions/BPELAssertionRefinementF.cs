/*
 * Binds a refinement assertion to two BPEL process references: the implementation being checked
 * and the specification it must refine. The references are stored at construction, handed on
 * during Initialize, and reported back as text through the process-name properties.
 */
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.SemanticModels.LTS;

namespace PAT.BPEL.Assertions
{
    /// <summary>
    /// Assertion F1, F2, FD refinement
    /// </summary>
    public class BPELAssertionRefinementF : AssertionRefinementF
    {
        private DefinitionRef ImplementationProcess;
        private DefinitionRef SpecificationProcess;

        public BPELAssertionRefinementF(DefinitionRef processDef, DefinitionRef target)
        {
            ImplementationProcess = processDef;
            SpecificationProcess = target;
        }        

        public override void Initialize(SpecificationBase spec)
        {
            // The base initialization runs first, and only then is the shared assertion object set
            // up with both references and the specification.
            base.Initialize(spec);

            Assertion.Initialize(this, ImplementationProcess, SpecificationProcess, spec);
        }

        public override string StartingProcess
        {
            get
            {
                return ImplementationProcess.ToString();
            }
        }

        public override string SpecProcess
        {
            get
            {
                return SpecificationProcess.ToString();
            }
        }

    }
}
