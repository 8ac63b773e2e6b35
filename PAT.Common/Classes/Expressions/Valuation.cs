namespace PAT.Common.Classes.Expressions.ExpressionClass
{
    /// <summary>The values of a system's variables in one state.</summary>
    public class Valuation
    {
        public string ID;

        public Valuation GetVariableClone()
        {
            return (Valuation)MemberwiseClone();
        }

        public virtual bool IsEmpty()
        {
            return true;
        }

        public virtual string GetID()
        {
            return ID ?? "";
        }
    }
}
