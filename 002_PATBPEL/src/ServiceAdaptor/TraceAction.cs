namespace PAT.BPEL.ServiceAdaptor
{
    /// <summary>
    /// One action the running process reported, with the time it took (0 when none was given).
    /// </summary>
    public class TraceAction
    {
        public string Action;
        public double Time;

        public TraceAction(string action, double time)
        {
            Action = action;
            Time = time;
        }

        public override string ToString()
        {
            return Time == 0 ? Action : string.Format("{0}({1})", Action, Time);
        }
    }
}
