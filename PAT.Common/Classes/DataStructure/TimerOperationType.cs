namespace PAT.Common.Classes.DataStructure
{
    /// <summary>The comparison of a clock constraint: clock op value.</summary>
    public enum TimerOperationType
    {
        Equals,
        LessThan,
        LessThanOrEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo
    }
}
