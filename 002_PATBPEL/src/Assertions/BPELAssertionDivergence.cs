/*
 * Divergence assertion for a BPEL process definition. It runs the generic LTS divergence setup and
 * then binds the assertion to the referenced process, whose text also serves as the starting
 * process name.
 */
using PAT.BPEL.BPELParser.utility;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.BPEL.Assertions
{
    public class BPELAssertionDivergence : PAT.Common.Classes.SemanticModels.LTS.Assertion.AssertionDivergence
    {
        #region Data

        private DefinitionRef Process;
        #endregion

        #region Constructor

        public BPELAssertionDivergence(DefinitionRef processDef)
        {
            this.Process = processDef;
        }
        #endregion

        #region Interface Methods

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            // Called only after base.Initialize has run, passing this assertion, its process
            // reference and the specification.
            Assertion.Initialize((AssertionBase)this, Process, spec);
        }

        public override string StartingProcess
        {
            get
            {
                return Process.ToString();
            }
        }
        #endregion
    }
}
