/*
 * Runs a synthesized BPEL process and summarizes the run. The constructor takes the starting
 * process from the specification's synthesized initial state. Execute resets the clock, failure
 * flag and backup-call count, sets the mode and runs that process. GetServiceProfile then combines
 * the elapsed time with the state of the static simulator service adapter into a RuntimeProfile,
 * so it reflects whatever that shared adapter holds when it is called.
 */
using System;
using System.Collections.Generic;

using PAT.BPEL.LTS.@base;
using PAT.BPEL.Environment.evaluator.xpath;
using PAT.BPEL.Environment;
using PAT.BPEL.ServiceAdaptor;
using PAT.BPEL.Utility;
using System.Diagnostics;

namespace PAT.BPEL.ServiceRuntime
{
    public class RuntimeEngine
    {
        /// <summary>
        /// Set by Reset and used as the zero point for GetDelayInMilliseconds.
        /// </summary>
        public DateTime StartTime;
        public Specification Spec;
        public BProcess StartingProcess;
        /// <summary>
        /// Reset to zero on each Execute and reported in the profile.
        /// </summary>
        public int BackupServiceCallsCnt;
        public enum Mode { SynchronousAdaptive, Normal };
        public bool IsFailure = false;
        public Mode CurrentMode = Mode.SynchronousAdaptive;
        public RuntimeEngine(Specification spec)
        {
            this.Spec = spec;
            this.StartingProcess = spec.GetSynthesizedRLTCInitialState().BpelProcess;
        }

        public void Execute(Mode mode)
        {
            Reset();
            CurrentMode = mode;
            StartingProcess.Execute();
        }

        public RuntimeProfile GetServiceProfile()
        {
            // Wall-clock milliseconds since the last Execute began.
            double ms = GetDelayInMilliseconds(); // compute response time
            // check the current state of simulator service adapter
            string currentStateStr = ServiceSimulation.Simulator.ServiceAdapter.CurrState.currentConfiguration.IsBadState ? BPELConstant.BadStateDisplayName : BPELConstant.GoodStateDisplayName;

            ServiceSimulation.Simulator.ServiceAdapter.SyncUpdateQueue(currentStateStr);
            // Success needs both conditions. With a constraint of 150, a run of 120 ms in the good
            // state succeeds, while 200 ms fails, as does any run that ends in the bad state.
            bool success = ms <= ServiceSimulation.Simulator.ResponseTimeConstraint && currentStateStr == BPELConstant.GoodStateDisplayName;
            // The trace entries are copied into a new list, so later additions to the adapter's
            // trace do not change this profile.
            List<TraceAction> trace = new List<TraceAction>(ServiceSimulation.Simulator.ServiceAdapter.Trace);
            RuntimeProfile prof = new RuntimeProfile(ms, success, trace, BackupServiceCallsCnt, ServiceSimulation.Simulator.ServiceAdapter.TotalSATCallCnt, ServiceSimulation.Simulator.ServiceAdapter.TotalSATCallTime);
            return prof;
        }

      
        private void Reset()
        {
            BackupServiceCallsCnt = 0;
            StartTime = DateTime.Now;
            IsFailure = false;
        }

        public double GetDelayInMilliseconds()
        {
            return (DateTime.Now - StartTime).TotalMilliseconds;
        }
    }
}
