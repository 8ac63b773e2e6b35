/*
 * Runs the service simulation in rounds, executing the process once in synchronous adaptive mode
 * and once in normal mode each round, then writes a comparison report to a file. Start launches
 * InternalStart on a background thread. InternalStart calls Simulate and then marks the operation
 * as cancelled, failed or completed. Those outcome flags are read and written under lock(this),
 * and waiters block with Monitor.Wait until a Pulse or a one-second timeout. The static
 * dictionaries, the runtime engine and the adapter are shared by all instances and are overwritten
 * by each constructor.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using PAT.BPEL.ServiceRuntime;
using PAT.BPEL.ServiceAdaptor;
using PAT.BPEL.Utility;
using PAT.BPEL.GUI;
using PAT.BPEL.ServiceEvaluation;
using PAT.Common;

namespace PAT.BPEL.ServiceSimulation
{
    public class Simulator
    {
        public static Dictionary<string, ConcreteService> ConcreteServices = new Dictionary<string,ConcreteService>();
        /// <summary>
        /// Per-partner stipulated response times loaded for the process. Each round draws an actual
        /// response time from each of these values.
        /// </summary>
        public static Dictionary<string, int> PartnerServiceToStipulatedRTSpec = new Dictionary<string, int>();
        public static double ResponseTimeConstraint = 0;
        /// <summary>
        /// Actual response times drawn for the current round. Both runs in a round read these same
        /// values.
        /// </summary>
        public static Dictionary<string, int> PartnerServiceToStipulatedRT = new Dictionary<string, int>();
        public static Random rand = new Random();
        /// <summary>
        /// Priority values used to pick a conditional branch. They start as 0..99 and are
        /// reshuffled at the start of every round.
        /// </summary>
        public static int[] ConditionalPriority = new int[100];
        /// <summary>
        /// One profile is added per round to the S list and one to the N list, so index i pairs the
        /// same round in both.
        /// </summary>
        public List<RuntimeProfile> SRuntimeProfiles = new List<RuntimeProfile>();
        public List<RuntimeProfile> NRuntimeProfiles = new List<RuntimeProfile>();
        private int currRound = 1;
        public Specification Spec;
        public static RuntimeEngine ServiceRuntime;
        public static ServiceAdapter ServiceAdapter;
        public ServiceSimulationForm form;
        public string ProcessName;
        public string FilePath;
        protected ISynchronizeInvoke isiTarget;
        private bool cancelledFlag;
        private bool completeFlag;
        private bool cancelAcknowledgedFlag;
        private bool failedFlag;
        protected bool isRunning;

        public Simulator(Specification spec,ServiceSimulationForm form)
        {
            // The specification must define exactly one process, and its single key is used as the
            // process name.
            Debug.Assert(spec.DefinitionDatabase.Keys.Count == 1);
            ProcessName = spec.DefinitionDatabase.Keys.First();
            PartnerServiceToStipulatedRTSpec = StipulatedRTDatabase.GetStipulatedResponseTime(ProcessName);
            ResponseTimeConstraint = StipulatedRTDatabase.GetGlobalResponseTimeConstraint(ProcessName);
            // The report file name comes from the current time down to tenths of a millisecond,
            // placed in the output directory.
            string timeStamp = string.Format("{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmssffff"));
            string path = System.IO.Path.Combine(OutputHandler.GetOutputDir(), timeStamp);
            FilePath = path;
            form.UpdateFileStatus(FilePath);
            Spec = spec;
            this.form = form;
            ServiceAdapter = new ServiceAdapter(spec);
            ServiceRuntime = new RuntimeEngine(spec);
         
             for (int i = 0; i < ConditionalPriority.Length; i++)
             {
                 ConditionalPriority[i] = i;
             }
        }
        /// <summary>
        /// The delegate's BeginInvoke runs InternalStart on a thread-pool thread, so Start returns
        /// at once.
        /// </summary>
        public void Start()
        {
            lock (this)
            {
                isRunning = true;
            }
            new MethodInvoker(this.InternalStart).BeginInvoke(null, null);
        }

        /// <summary>
        /// API to cancel asynchronous operation
        /// </summary>
        public void Cancel()
        {
            lock (this)
            {
                cancelledFlag = true;
            }
        }
        /// <summary>
        /// Sets the cancel flag and waits for the run to finish. Monitor.Wait releases the lock,
        /// which lets the worker take it to record its outcome. Returns true unless the run
        /// completed normally, so a failure also returns true.
        /// </summary>
        public bool CancelAndWait()
        {
            lock (this)
            {
                cancelledFlag = true;

                //wait until cancel completes, fails or succeeds
                while (!IsDone)
                {
                    Monitor.Wait(this, 1000);
                }
                return !HasCompleted;
            }

        }
        /// <summary>
        /// Waits without requesting cancellation. Returns true only if the run completed, and false
        /// after a cancel or a failure.
        /// </summary>
        public bool WaitUntilDone()
        {
            lock (this)
            {
                //wait until cancel completes, fails or succeeds
                while (!IsDone)
                {
                    Monitor.Wait(this, 1000);
                }
                return HasCompleted;
            }

        }

        public bool IsDone
        {
            get
            {
                lock (this)
                {
                    //return complete/failed/cancelled
                    return (completeFlag || cancelAcknowledgedFlag || failedFlag);
                }
            }
        }


        public event EventHandler Completed;

        public event EventHandler Cancelled;

        public event ThreadExceptionEventHandler Failed;


        public ISynchronizeInvoke Target
        {
            get
            {
                return isiTarget;
            }
            set
            {
                isiTarget = value;
            }
        }
        #region Protected Area

        protected bool CancelRequested
        {
            get
            {
                lock (this)
                {
                    return cancelledFlag;

                }
            }
        }

        protected bool HasCompleted
        {
            get
            {
                lock (this)
                {
                    return completeFlag;

                }
            }
        }


        /// <summary>
        /// Acknowledges the cancellation of an operation
        /// </summary>
        protected void AcknowledgeCancel()
        {
            lock (this)
            {
                cancelAcknowledgedFlag = true;
                isRunning = false;
                // The Pulse wakes a thread blocked in CancelAndWait or WaitUntilDone. The
                // one-second timeout on those waits also covers a missed pulse.
                Monitor.Pulse(this);
                FireAsync(Cancelled, this, EventArgs.Empty);

            }
        }

        /// <summary>
        /// Completes an operation.  Sets variables appropriately,
        /// then signals any waiting threads and fires the "completed" event.
        /// </summary>
        private void CompleteOperation()
        {
            lock (this)
            {
                completeFlag = true;
                isRunning = false;
                Monitor.Pulse(this);
                FireAsync(Completed, this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Completes an operation.  Sets variables appropriately,
        /// then signals any waiting threads and fires the "error" event.
        /// </summary>
        private void FailOperation(Exception e)
        {
            lock (this)
            {
                failedFlag = true;
                isRunning = false;
                Monitor.Pulse(this);
                FireAsync(Failed, this, new ThreadExceptionEventArgs(e));
            }

        }

        /// <summary>
        /// Events are posted through Target, so Target must be set before any handler is
        /// subscribed. Otherwise BeginInvoke is called on null.
        /// </summary>
        protected void FireAsync(Delegate dlg, params object[] pList)
        {
            if (dlg != null)
            {
                Target.BeginInvoke(dlg, pList);
            }
        }
        #endregion
        protected void OnReturnResult()
        {
            lock (this)
            {
                // do nothing
            }
        }


        /// <summary>
        /// A CancelRunningException acknowledges the cancel. Any other exception from Simulate is
        /// reported as a failure, so waiters stop polling.
        /// </summary>
        public void InternalStart()
        {
            // A cancel request is checked only after Simulate returns. The loop in Simulate stops
            // early when cancelledFlag is set.
            try
            {
                Simulate();
                if (CancelRequested)
                {
                    AcknowledgeCancel();
                }
                else
                {
                    OnReturnResult();
                }
            }
            catch (CancelRunningException)
            {
                AcknowledgeCancel();
            }
            catch (Exception e)
            {
                FailOperation(e);
            }

            // Runs whatever the outcome, before the completion check below. The check completes
            // the operation only if it was neither cancelled nor failed.
            form.SetButton(false);
            lock (this)
            {
                if (!cancelAcknowledgedFlag && !failedFlag)
                    CompleteOperation();
            }

        }

        #region Simulate

        /// <summary>
        /// Runs the process once in the given mode and stores its profile. The adapter is then
        /// reset so the next run does not inherit its state.
        /// </summary>
        public void RunService(RuntimeEngine.Mode mode, List<RuntimeProfile> profileList)
        {
            ServiceRuntime.Execute(mode);
            profileList.Add(ServiceRuntime.GetServiceProfile());//add service profile
            ServiceAdapter.Reset();
        }


        /// <summary>
        /// Returns the index with the highest priority among the first length entries, and the
        /// first one wins on ties. Example: priorities [3, 7, 1] with length 3 give index 1. A
        /// length of 0 leaves -1, which is asserted against. A length above 100 runs past the
        /// array.
        /// </summary>
        public static int GetConditionalIndex(int length)
        {
            int max = int.MinValue;
            int currIndex = -1;
            for (int i = 0; i < length; i++)
            {
                if (ConditionalPriority[i] > max)
                {
                    max = ConditionalPriority[i];
                    currIndex = i;
                }
            }
            Debug.Assert(currIndex != -1);
            return currIndex;
        }
        public void Simulate()
        {
            // The condition increments currRound only when no cancel is pending, so one round
            // runs. A normal finish leaves currRound at 2, and a cancel leaves it at 1.
            do
            {
                form.UpdateStatus(OutputStatus(currRound.ToString()));
                ConditionalPriority = BPELUtility.Shuffle(ConditionalPriority, rand, 0);
                foreach (var key in PartnerServiceToStipulatedRTSpec.Keys)
                {
                    PartnerServiceToStipulatedRT[key] = ConcreteService.DecideResponseTime(PartnerServiceToStipulatedRTSpec[key]);
                }
                // run the S version
                RunService(RuntimeEngine.Mode.SynchronousAdaptive, SRuntimeProfiles);
                // run the N version
                RunService(RuntimeEngine.Mode.Normal, NRuntimeProfiles);
            }
            while ((!cancelledFlag && ++currRound <= 1));
            OutputResult();
            form.UpdateStatus(OutputStatus("Finished with round " + (currRound)));
        }
        private string OutputStatus(string round)
        {
            StringBuilder information = new StringBuilder();
            information.AppendLine("Total Round=" + 1);
            information.AppendLine("Curr Round=" + round);
            return information.ToString();
        }
        #endregion


        #region OutputResult
        private void OutputResult()
        {
            OutputHandler oh = new OutputHandler(Spec.DefinitionDatabase.Keys.First());
            // Reads the N list at the same index as the S list, which relies on each round adding
            // to both lists.
            for (int i = 0; i < SRuntimeProfiles.Count; i++)
            {
                oh.SConformances.Add(SRuntimeProfiles[i].IsRuntimeConform);
                oh.NConformances.Add(NRuntimeProfiles[i].IsRuntimeConform);
                oh.Stimes.Add(SRuntimeProfiles[i].TotalRunningTime);
                oh.Ntimes.Add(NRuntimeProfiles[i].TotalRunningTime);
            }
            oh.SaveFile();
            StringBuilder information = new StringBuilder();
            information.AppendLine("Total Round:" + SRuntimeProfiles.Count);
            information.AppendLine(string.Format("Current Mode: [{0}]", BPELConstant.CurrEvaluationMode));
            information.AppendLine("[Concrete Service Info]");
            foreach (var item in PartnerServiceToStipulatedRTSpec)
            {
                // Each partner is reported with the range [0, stipulated value] seconds from which
                // its response times are drawn.
                information.AppendLine(string.Format("{0}=[0,{1} seconds]", item.Key, item.Value));
            }
            information.AppendLine();
            double Stime = 0;
            double StimesSATCall = 0;
            double StotalSATCall = 0;
            double NTime = 0;
            double StotalSuccess = 0;
            double NTotalSuccess = 0;
            for (int i = 0; i < SRuntimeProfiles.Count; i++)
            {
                information.AppendLine(string.Format("[Synchronous Adaptive Round:{0}]", i));
                information.AppendLine(SRuntimeProfiles[i].ToString());
                information.AppendLine();
                Stime += SRuntimeProfiles[i].TotalRunningTime;
                // Adds up the average SAT time per call within each round. This is divided by the
                // round count later to give an average across rounds.
                StimesSATCall += SRuntimeProfiles[i].TotalSATCallTime / SRuntimeProfiles[i].TotalSATCallCnt;
                StotalSATCall += SRuntimeProfiles[i].TotalSATCallCnt;
                if (SRuntimeProfiles[i].IsRuntimeConform) StotalSuccess++;

                information.AppendLine(string.Format("[NonAdaptive Round:{0}]", i));
                information.AppendLine(NRuntimeProfiles[i].ToString());
                information.AppendLine();
                NTime += NRuntimeProfiles[i].TotalRunningTime;
                if (NRuntimeProfiles[i].IsRuntimeConform) NTotalSuccess++;

            }
            double StimeSum = 0;
            double NimeSum = 0;
            information.AppendLine("[Chart Drawing]");
            if (BPELConstant.CurrEvaluationMode == BPELConstant.EvaluationType.Overhead)
            {
                information.AppendLine("Average Running Time For S");
                for (int i = 0; i < SRuntimeProfiles.Count; i++)
                {
                    StimeSum += SRuntimeProfiles[i].TotalRunningTime;
                    // Emits running averages as (round, average) points: run times 4 and 6 give
                    // (1,4)(2,5).
                    information.Append(string.Format("({0},{1})", i + 1, StimeSum / (i + 1)));
                }
                information.AppendLine("\r\nAverage Running Time For N");
                for (int i = 0; i < NRuntimeProfiles.Count; i++)
                {
                    NimeSum += NRuntimeProfiles[i].TotalRunningTime;
                    information.Append(string.Format("({0},{1})", i + 1, NimeSum / (i + 1)));
                }
                information.AppendLine("\r\nAverage Overhead (Runtime of S - Runtime of N)");
                StimeSum = 0;
                NimeSum = 0;
                for (int i = 0; i < NRuntimeProfiles.Count; i++)
                {
                    StimeSum += SRuntimeProfiles[i].TotalRunningTime;
                    NimeSum += NRuntimeProfiles[i].TotalRunningTime;
                    // Running average of the S-minus-N difference in run time. Example: S times 5
                    // and 7 with N times 4 and 4 give (1,1)(2,2).
                    information.Append(string.Format("({0},{1})", i + 1, (StimeSum - NimeSum) / (i + 1)));
                }
                information.AppendLine();
            }
            else if (BPELConstant.CurrEvaluationMode == BPELConstant.EvaluationType.Conformance)
            {
                information.AppendLine("\r\nAverage Improvement");
                double SConformanceSum = 0;
                double NConformanceSum = 0;
                for (int i = 0; i < NRuntimeProfiles.Count; i++)
                {
                    if (SRuntimeProfiles[i].IsRuntimeConform) SConformanceSum++;
                    if (NRuntimeProfiles[i].IsRuntimeConform) NConformanceSum++;
                    // Running average of how many more rounds conformed under S than under N, per
                    // round.
                    information.Append(string.Format("({0},{1})", i + 1, (SConformanceSum - NConformanceSum) / (i + 1)));
                }
                information.AppendLine("\r\nBackup Service usage");
                for (int i = 0; i < SRuntimeProfiles.Count; i++)
                {
                    information.Append(string.Format("({0},{1})", i + 1, SRuntimeProfiles[i].TotalBackupServiceCalls));
                }
            }
            information.AppendLine("\r\n");
            information.AppendLine("[Total Statistics]");
            // Totals are divided by the round count. With zero rounds these double divisions give
            // NaN rather than throwing.
            double SglobalAverageTime = Stime / SRuntimeProfiles.Count;
            double NglobalAverageTime = NTime / NRuntimeProfiles.Count;
            information.AppendLine(string.Format("Average Running Time [S]:{0}", SglobalAverageTime));
            information.AppendLine(string.Format("Average Running Time [N]:{0}", NglobalAverageTime));
            information.AppendLine(string.Format("Difference in Running Time[S-N]:{0}", SglobalAverageTime - NglobalAverageTime));
            information.AppendLine();
            double SglobalAverageConformance = StotalSuccess / SRuntimeProfiles.Count;
            double NglobalAverageConformance = NTotalSuccess / NRuntimeProfiles.Count;
            information.AppendLine(string.Format("Total Response Time Conformance [N]:{0}({1})", NTotalSuccess, NglobalAverageConformance));
            information.AppendLine(string.Format("Total Response Time Conformance [S]:{0}({1})", StotalSuccess, SglobalAverageConformance));
            information.AppendLine(string.Format("Difference in Response Time Conformance:{0}", SglobalAverageConformance - NglobalAverageConformance));
            information.AppendLine();

            double SglobalAverageSATCallTime = StimesSATCall / SRuntimeProfiles.Count;
            double globalAverageSATCallCnt = StotalSATCall / SRuntimeProfiles.Count;
            information.AppendLine(string.Format("Average SAT Runtime Per Call [S]:{0}", SglobalAverageSATCallTime));
            information.AppendLine(string.Format("Average SAT Call [S]:{0}", globalAverageSATCallCnt));
            WriteText(information.ToString());
        }
        #endregion


        private void WriteText(string text)
        {
            // Overwrites any existing file at FilePath with the whole report.
            File.WriteAllText(FilePath, text);
        }

    }
}
