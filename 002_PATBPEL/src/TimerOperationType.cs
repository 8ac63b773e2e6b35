/*
 * Kinds of timer operation: five comparisons, a wait, a reset and a response-time bound.
 */
namespace PAT.BPEL
{
    public enum TimerOperationType
    {
        Equals,
        GreaterThan,
        GreaterThanOrEqualTo,
        LessThan,
        LessThanOrEqualTo,
        Normal_Wait,
        ResetTimerOpt,
        ResponseTime
    }
}
