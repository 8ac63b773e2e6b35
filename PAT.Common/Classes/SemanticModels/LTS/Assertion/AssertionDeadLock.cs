/*
 * Runs one StateSearch over reachable configurations, keyed by GetID. The callback fills each
 * configuration's successors and flags the one that violates the property. The resulting trace is
 * passed, with the INVALID and VALID outcomes, to Constants.SetResult.
 */
using System.Collections.Generic;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.SemanticModels.LTS.Assertion
{
    /// <summary>
    /// Deadlock-freeness: no reachable configuration without successors, other than one reached by
    /// the successful termination event "terminate". Nontermination: no reachable configuration
    /// without successors at all.
    /// </summary>
    public abstract class AssertionDeadLock : AssertionBase
    {
        /// <summary>
        /// Left false by the parameterless constructor, which selects deadlock-freeness.
        /// </summary>
        protected bool isNontermination;

        protected AssertionDeadLock()
        {
        }

        protected AssertionDeadLock(bool isNontermination)
        {
            this.isNontermination = isNontermination;
        }

        public override void Initialize(SpecificationBase spec)
        {
            base.Initialize(spec);
            Constants.AddSearchEngines(this, isNontermination ? "Nontermination" : "Deadlock-freeness");
        }

        public override void RunVerification()
        {
            List<ConfigurationBase> trace = new StateSearch<ConfigurationBase>(c => c.GetID()).Run(this, InitialStep, (c, next) =>
            {
                // The callback itself must fill next with the successors; the flag below depends
                // on that list.
                next.AddRange(c.MakeOneMove());
                // A configuration with no successors that was reached by "terminate" is flagged
                // only in nontermination mode; any other configuration with no successors is
                // flagged in both modes.
                return next.Count == 0 && (isNontermination || c.Event != Constants.TERMINATION);
            });
            Constants.SetResult(this, trace, VerificationResultType.INVALID, VerificationResultType.VALID);
        }

        public override string ToString()
        {
            return StartingProcess + (isNontermination ? " nonterminating" : " deadlockfree");
        }
    }
}
