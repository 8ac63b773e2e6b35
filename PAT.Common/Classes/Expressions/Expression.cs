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
}
