/*
 * Process node for an expression language URI. Its identifier is built from a fixed prefix, the
 * URI's process ID, a dollar and the inherited ProcessID, and is then replaced by the DataManager
 * result.
 */
using System.Linq;
using System.Text;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Assertions;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS.expression
{
    public class ExpressionLanguage : BProcess
    {
        public string expressionLanguageUri;

        public ExpressionLanguage(string expressionLanguageUri)
        {
            this.expressionLanguageUri = expressionLanguageUri;
            var builder = new StringBuilder(50);
            builder.Append("`37");
            builder.Append(BPELUtility.GetProcessID(expressionLanguageUri));
            builder.Append("$"); //pname_start
            builder.Append(ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(builder.ToString());

        }
    }

}
