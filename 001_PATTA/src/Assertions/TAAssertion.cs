using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.TA.LTS;

namespace PAT.TA.Assertions
{
    /// <summary>
    /// Shared set-up of the assertions.
    /// </summary>
    public static partial class TAAssertion
    {
        /// <summary>
        /// The initial configuration of a network: every automaton in its initial location, a copy
        /// of the valuation, all clocks 0, then delayed under the invariants.
        /// </summary>
        public static TAConfiguration Initialize(TimedAutomata model, Valuation specValuation)
        {
            TAConfiguration init = new TAConfiguration(model, "init", null, specValuation.GetVariableClone(), model.GetInitialDBM());
            init.Delay();
            return init;
        }
    }
}
