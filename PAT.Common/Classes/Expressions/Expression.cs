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
    }

    /// <summary>The value of an evaluated expression.</summary>
    public abstract class ExpressionValue : Expression
    {
    }

    public class BoolConstant : ExpressionValue
    {
        public bool Value;

        public BoolConstant(bool value)
        {
            Value = value;
        }
    }

    public class IntConstant : ExpressionValue
    {
        public int Value;

        public IntConstant(int value)
        {
            Value = value;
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
