/*
 * Deadlock assertion for a BPEL process definition: it keeps the referenced process, lets the base
 * class initialize first and then binds the definition to the specification through
 * Assertion.Initialize, and reports the process's text as the starting process.
 */
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;

namespace PAT.BPEL.Assertions
{
    public class BPELAssertionDeadLock : AssertionDeadLock
    {
        private DefinitionRef Process;

        public BPELAssertionDeadLock(DefinitionRef processDef)
        {
            this.Process = processDef;
        }

        public BPELAssertionDeadLock(DefinitionRef processDef, bool isNontermination)
            : base(isNontermination)
        {
            this.Process = processDef;
        }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);

            // Runs after base.Initialize so the base assertion is set up before the process
            // definition is bound to the specification.
            Assertion.Initialize(this, this.Process, spec);
        }

        public override string StartingProcess
        {
            get
            {
                return Process.ToString();
            }
        }
    }
}
