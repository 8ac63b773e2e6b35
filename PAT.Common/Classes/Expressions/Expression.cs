using System;
using System.Collections.Generic;

namespace PAT.Common.Classes.Expressions.ExpressionClass
{
    /// <summary>A node of a guard, condition or program.</summary>
    public abstract class Expression
    {
        public string ExpressionID;

        public virtual List<string> GetVars()
        {
            return new List<string>();
        }

        /// <summary>The variables of the given parts, each once.</summary>
        protected static List<string> VarsOf(params Expression[] parts)
        {
            List<string> vars = new List<string>();
            foreach (Expression part in parts)
            {
                if (part == null)
                {
                    continue;
                }
                foreach (string var in part.GetVars())
                {
                    if (!vars.Contains(var))
                    {
                        vars.Add(var);
                    }
                }
            }
            return vars;
        }
    }

    /// <summary>The value of an evaluated expression. Values are never changed once made.</summary>
    public abstract class ExpressionValue : Expression
    {
        public override string ToString()
        {
            return ExpressionID;
        }
    }

    public class BoolConstant : ExpressionValue
    {
        public bool Value;

        public BoolConstant(bool value)
        {
            Value = value;
            ExpressionID = value ? "true" : "false";
        }
    }

    public class IntConstant : ExpressionValue
    {
        public int Value;

        public IntConstant(int value)
        {
            Value = value;
            ExpressionID = value.ToString();
        }
    }

    /// <summary>The value of an array variable, e.g. "[0,2,1]" for <c>var queue[3]</c>.</summary>
    public class RecordValue : ExpressionValue
    {
        public ExpressionValue[] Associations;

        public RecordValue(ExpressionValue[] associations)
        {
            Associations = associations;
            ExpressionID = "[" + string.Join(",", (object[])associations) + "]";
        }
    }

    /// <summary>A fault of the model found while it runs.</summary>
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }
}
