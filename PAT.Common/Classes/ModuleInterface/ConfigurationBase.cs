using System.Collections.Generic;
using PAT.Common.Classes.Expressions;
using PAT.Common.Classes.Expressions.ExpressionClass;

namespace PAT.Common.Classes.ModuleInterface
{
    /// <summary>
    /// One state of a system: the event that led to it, the variable valuation, and its successors.
    /// </summary>
    public abstract class ConfigurationBase
    {
        public string Event;
        public string DisplayName;
        public Valuation GlobalEnv;
        public string[] ParticipatingProcesses;
        public bool IsDeadLock;
        public bool IsDataOperation;

        public abstract string GetID();

        public abstract IEnumerable<ConfigurationBase> MakeOneMove();

        /// <summary>Whether the condition holds in this configuration's valuation.</summary>
        public bool ImplyCondition(Expression condition)
        {
            return ((BoolConstant)EvaluatorDenotational.Evaluate(condition, GlobalEnv.GetVariableClone())).Value;
        }
    }
}
