/*
 * Records the outcome of one runtime run: total running time, conformance flag, the action trace,
 * backup service call count and SAT call count and time. The shorter constructor passes -1 for
 * both SAT figures, the same as the field defaults. ToString prints each figure on its own line,
 * then the trace joined with "->".
 */
using System.Collections.Generic;
using System.Text;
using PAT.BPEL.ServiceAdaptor;

namespace PAT.BPEL.ServiceRuntime
{
	public class RuntimeProfile
    {

		public double TotalRunningTime;
		public bool IsRuntimeConform;
        public List<TraceAction> Trace;
		public int TotalBackupServiceCalls;

        public int TotalSATCallCnt=-1;
        public double TotalSATCallTime=-1;

		public RuntimeProfile(double totalRunningTime, bool isRuntimeConform, List<TraceAction> trace, int totalBackupServiceCalls, int totalSatCallCnt, double totalSATCallTime)
    	{
			TotalRunningTime = totalRunningTime;
			IsRuntimeConform = isRuntimeConform;
			Trace = trace;
        	TotalBackupServiceCalls = totalBackupServiceCalls;
            TotalSATCallCnt = totalSatCallCnt;
            TotalSATCallTime = totalSATCallTime;
		}

		public RuntimeProfile(double totalRunningTime, bool isRuntimeConform, List<TraceAction> trace, int totalBackupServiceCalls)
			:this(totalRunningTime, isRuntimeConform, trace, totalBackupServiceCalls, -1, -1)
		{			
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Runtime:"+TotalRunningTime);
            sb.AppendLine("IsRuntimeConform (including bad state):" + IsRuntimeConform);
            sb.AppendLine("TotalBackupServiceCalls:" + TotalBackupServiceCalls);
            sb.AppendLine("TotalSATCallCnt:" + TotalSATCallCnt);
            sb.AppendLine("TotalSATCallTime:" + TotalSATCallTime);
            sb.AppendLine("Trace:");
            List<string> ls = new List<string>();
            // Trace must be non-null; an empty trace prints an empty line, and actions A, B, C
            // print "A->B->C".
            foreach (TraceAction t in Trace)
            {
                ls.Add(t.ToString());
            }
            sb.AppendLine(string.Join("->",ls.ToArray()));

            return sb.ToString();
        }
	}
}
