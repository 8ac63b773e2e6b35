using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions.ExpressionClass;

namespace PAT.TA.LTS
{
    /// <summary>
    /// One atomic clock constraint "clock op value". DetID tells apart the copies of a spec clock
    /// made when determinising (the zone column is keyed "ClockID-DetID").
    /// </summary>
    public class ClockConstraint
    {
        public Expression ClockExpression;
        public short ClockID;
        public TimerOperationType Operator;
        public int IntValue;
        public int DetID;

        public ClockConstraint(Expression clockExpression, short clockID, TimerOperationType op, int value)
        {
            ClockExpression = clockExpression;
            ClockID = clockID;
            Operator = op;
            IntValue = value;
        }

        public ClockConstraint(Expression clockExpression, short clockID, TimerOperationType op, int value, int detID)
            : this(clockExpression, clockID, op, value)
        {
            DetID = detID;
        }

        public override string ToString()
        {
            return ClockID + " " + Operator + " " + IntValue;
        }
    }
}
