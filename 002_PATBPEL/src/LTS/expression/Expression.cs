/*
 * Wraps an expression-language object as a process node and gives it a registered process ID.
 * Subclasses supply the evaluation; the base versions throw NotImplementedException.
 * GetExpressionXPath pulls the source text out of XPath and duration expressions.
 */
using System;
using System.Text;
using PAT.BPEL.Environment;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Environment.@base;
using PAT.BPEL.Utility;
using PAT.BPEL.Assertions;

namespace PAT.BPEL.LTS.expression
{
    public class Expression : BProcess
    {
        public ExpressionLanguage expression;
        public Expression(ExpressionLanguage expression)
        {
            this.expression = expression;
            // The ID text is a fixed prefix, then the expression's own process ID, then a dollar
            // sign, then the inherited ProcessID. BProcess gives that field no initializer, so it
            // is still null here and appends nothing.
            StringBuilder ProcessIDTemp = new StringBuilder(50);
            ProcessIDTemp.Append("`36");
            ProcessIDTemp.Append(BPELUtility.GetProcessID(expression));
            ProcessIDTemp.Append("$");
            ProcessIDTemp.Append(ProcessID);
            ProcessID = DataStore.DataManager.InitializeProcessID(ProcessIDTemp.ToString());
        }

        public static String GetExpressionXPath(Expression cond)
        {
            // Any other subtype, and null (for which both type tests fail), yields the empty
            // string.
            if (cond is XPathExpressionBPEL20)
            {
                XPathExpressionBPEL20 bcond = (XPathExpressionBPEL20)cond;
                return bcond.xpath;
            }
            else if (cond is DurationExpression)
            {
                return ((DurationExpression)cond).expressionStr;
            }
            return "";
        }

        public virtual object EvaluateAssign(BPELValuation GlobalEnv, ConfigInfo ci)
        {
            throw new NotImplementedException();
        }

        public virtual object EvaluateContextNode(BPELValuation GlobalEnv, XMLValue xm, ConfigInfo ci)
        {
            throw new NotImplementedException();
        }

        public virtual int EvaluateInteger(BPELValuation GlobalEnv, ConfigInfo ci)
        {
            throw new NotImplementedException();
        }

        public virtual bool EvaluateBool(BPELValuation GlobalEnv, ConfigInfo ci) 
        { 
            throw new NotImplementedException();
        }
    }

    public class LValueExpression : Expression
    {
        /// <summary>
        /// The base constructor runs first, so ProcessID already holds the ID registered there.
        /// This prefixes it with a different fixed marker and registers the result again.
        /// </summary>
        public LValueExpression(ExpressionLanguage expression) : base(expression) 
        {
            StringBuilder ProcessIDTemp = new StringBuilder(50);
            ProcessIDTemp.Append("`38");
            ProcessIDTemp.Append(ProcessID);
            ProcessID = DataStore.DataManager.InitializeProcessID(ProcessIDTemp.ToString());
        }
    }

}
