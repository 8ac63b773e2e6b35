/*
 * Ties an LTL formula to one BPEL process definition and prepares the state the inherited LTL
 * assertion starts from. Initialize gathers the process's global variables and the variables of
 * each BA declaration, then builds a SynthesizeConfiguration named "init" from a BPEL clone of the
 * specification's valuation. It also records whether the process must be abstracted. Only then
 * does it hand over to the base Initialize.
 */
using System.Collections.Generic;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;
using PAT.Common.Classes.SemanticModels.LTS;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Environment;
using PAT.BPEL.Synthesis;
using PAT.BPEL.PPL;

namespace PAT.BPEL.Assertions
{
    public class BPELAssertionLTL : AssertionLTL
    {
        DefinitionRef Process;

        public BPELAssertionLTL(DefinitionRef processDef, string ltl)
            : base(ltl)
        {
            this.Process = processDef;
        }

        //Public Methods

        public override void Initialize(SpecificationBase spec)
        {
            // The spec is expected to be a Specification; its DeclarationDatabase and
            // SpecValuation are read below.
            Specification currentSpec = spec as Specification;

            //Get the global variables and constants
            List<string> globalVariables = Process.GetGlobalVariables();

            //if variables are used in counter-examples, then we need to consider it
            BA.Initialize(currentSpec.DeclarationDatabase);
            // Each declaration's variables are appended to the list that started from the
            // process's global variables.
            foreach (KeyValuePair<string, Expression> pair in BA.DeclarationDatabase)
            {
                globalVariables.AddRange(pair.Value.GetVars());
            }

            // The valuation is a BPEL clone, so the initial step holds its own copy rather than
            // sharing SpecValuation.
            BPELValuation intitialValuation = currentSpec.SpecValuation.GetBPELClone() as BPELValuation;
            // The cast to BProcess throws InvalidCastException if Process is another DefinitionRef
            // type.
            InitialStep = new SynthesizeConfiguration((BProcess)this.Process, "init", null, intitialValuation, false, null, new ResponseTimeDelay(), false); 
            ((SynthesizeConfiguration)InitialStep).Initialize(new HashSet<string>(), currentSpec);
            MustAbstract = Process.MustBeAbstracted();

            // Runs last, after InitialStep and MustAbstract have been assigned.
            base.Initialize(spec);
        }

        public override string StartingProcess
        {
            get {
                return this.Process.ToString();
            }
        }
     
    }
}
