/*
 * Prepares a reachability assertion over one BPEL process definition. Initialize runs the base
 * setup first. It then looks up the condition stored under the assertion's label in the
 * specification's declarations and clones the specification's BPEL valuation. From the process and
 * that clone it builds the starting synthesis configuration, and it records whether the process
 * must be abstracted.
 */
using System;
using System.Collections.Generic;
using PAT.BPEL.BPELParser;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.Environment;
using PAT.BPEL.LTS;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.LTS.activity;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.SemanticModels.LTS;
using PAT.Common.Classes.SemanticModels;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.Utility;
using PAT.BPEL.Synthesis;
using PAT.BPEL.PPL;
using PAT.Common;

namespace PAT.BPEL.Assertions
{
	public class BPELAssertionReachability : AssertionReachability
    {
		private DefinitionRef Process;

		/// <summary>
		/// The label goes to the base class; the condition it names is resolved only later, in
		/// Initialize.
		/// </summary>
		public BPELAssertionReachability(DefinitionRef processDef, string reachableState) : base(reachableState)
		{
			this.Process = processDef;
		}

		public override string StartingProcess
		{
			get { return Process.ToString(); }
		}

		public override void Initialize(SpecificationBase spec)
		{
			base.Initialize(spec);
			
			Specification specification = spec as Specification;
			//1. Initialize Reachable State
			ReachableStateCondition = specification.DeclarationDatabase[ReachableStateLabel];

			//2. Find all environment constants and variables
            List<String> localVars = Process.GetGlobalVariables();
			localVars.AddRange(ReachableStateCondition.GetVars());
            BPELValuation bpelEnv = specification.SpecValuation.GetBPELClone();

			//3. Initialize Starting State
			InitialStep = new SynthesizeConfiguration(Process, "init", null, bpelEnv, false, null, new ResponseTimeDelay(),false);
			((SynthesizeConfiguration)InitialStep).Initialize(new HashSet<string>(), specification);

			//4. Initialize MustAbstract
			MustAbstract = Process.MustBeAbstracted();
		}
	}
}
