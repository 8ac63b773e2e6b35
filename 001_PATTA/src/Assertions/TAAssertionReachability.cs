/*
 * Checks whether a configuration satisfying a #define condition is reachable, using one of six
 * zone extrapolations in depth- or breadth-first order. Initialize publishes twelve engine names,
 * and RunVerification maps the selected name back to an engine factory. Both steps rely on
 * Extrapolations and Engines being listed in the same order, and RunVerification relies on the
 * list Initialize stored.
 */
using System;
using System.Collections.Generic;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.SemanticModels.LTS.Assertion;
using PAT.TA.LTS;

namespace PAT.TA.Assertions
{
    /// <summary>
    /// Reachability of a #define condition over zones, by one of the extrapolation engines of
    /// ExtrapolationReachability, depth or breadth first.
    /// </summary>
    public class TAAssertionReachability : AssertionReachability
    {
        private TimedAutomata Process;

        private static readonly string[] Extrapolations = { "Extra+M", "Local Extra+M", "Extra+LU", "Local Extra+LU", "LU Simulation", "Local LU Simulation" };
        /// <summary>
        /// Entry i must build the engine for Extrapolations[i], because names and factories are
        /// matched only by position.
        /// </summary>
        private static readonly Func<TAAssertionReachability, ExtrapolationReachability>[] Engines =
        {
            a => new ExtraPlusM(a), a => new LocalbasedExtraPlusM(a), a => new ExtraPlusLU(a),
            a => new LocalExtraPlusLU(a), a => new LUSimulation(a), a => new LocalLUSimulation(a)
        };

        public TAAssertionReachability(TimedAutomata process, string reachableState) : base(reachableState)
        {
            Process = process;
        }

        public override string StartingProcess
        {
            get { return Process.Name; }
        }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            List<string> engines = new List<string>();
            foreach (string extrapolation in Extrapolations)
            {
                // Each extrapolation adds its depth-first name and then its breadth-first name, so
                // name index i selects Engines[i / 2] and the parity of i picks the order.
                engines.Add(extrapolation + " using Depth First Search");
                engines.Add(extrapolation + " using Breadth First Search");
            }

            ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines = engines;
            ReachableStateCondition = spec.DeclarationDatabase[ReachableStateLabel];
            InitialStep = TAAssertion.Initialize(Process, (spec as Specification).SpecValuation);
        }

        public override void RunVerification()
        {
            // IndexOf gives -1 for an unknown name, which falls back to index 0. For example,
            // "Extra+LU using Breadth First Search" has index 5, which gives Engines[2],
            // ExtraPlusLU, run breadth first.
            int index = Math.Max(0, ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines.IndexOf(SelectedEngineName));
            ExtrapolationReachability engine = Engines[index / 2](this);
            if (index % 2 == 0)
            {
                engine.DFSVerification(Process.dbmInfo);
            }
            else
            {
                engine.BFSVerification(Process.dbmInfo);
            }
        }
    }
}
