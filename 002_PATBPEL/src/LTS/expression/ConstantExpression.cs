/*
 * Expression that holds a fixed value of any type. Its constructor builds an identity key from a
 * fixed tag, the value's process ID and the base ID, then registers the key with DataManager to
 * obtain ProcessID.
 */
using System;

using System.Linq;
using System.Text;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.Environment;
using PAT.BPEL.Environment.evaluator;
using PAT.BPEL.Utility;


namespace PAT.BPEL.LTS.expression
{
    public class ConstantExpression : Expression
    {
        public System.Object _val;

        public ConstantExpression(System.Object val, ExpressionLanguage expression)
            : base(expression)
        {
            _val = val;

            //# DataManager
            StringBuilder sb = new StringBuilder(50);
            sb.Append("`34");
            sb.Append(BPELUtility.GetProcessID(_val));
            sb.Append("$");
            sb.Append(this.ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(sb.ToString());
        }
    }
}
