/*
 * Extends a synthesis configuration with a channel name and an array of expressions. It hands the
 * process, event, hidden event, environment and data-operation flag to the base, leaves the
 * constraint and response-time delay null, and sets the final flag false.
 */
using PAT.BPEL.LTS.@base;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.BPEL.PPL;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Environment;

namespace PAT.BPEL
{
    public class ConfigurationWithChannelData : SynthesizeConfiguration
    {
        public string ChannelName;
        public Expression[] Expressions;

        public ConfigurationWithChannelData(BProcess p, string e, string hiddenEvent, BPELValuation bpelGlobalEnv, bool isDataOperation, string name, Expression[] expressions) : base(p, e, hiddenEvent, bpelGlobalEnv, isDataOperation, (Constraint)null, (ResponseTimeDelay)null, false)
        {
            ChannelName = name;
            Expressions = expressions;
            throw new PAT.BPEL.UnsupportedOperationException();
        }
    }
}
