/*
 * Represents one state of a synthesis search over a BPEL process, pairing the process with its
 * valuation, a clock-and-parameter constraint and a response-time delay. MakeOneMove asks the
 * process for successors, keeps those allowed here, gives each fresh timers, then rebuilds the
 * and/or branching recorded on each successor as marker configurations whose successors are their
 * stored children. Identity comes from a cached ID string used by Equals and GetHashCode, so
 * successors with identical IDs merge in hash sets. Marker configurations carry only an
 * OpTypeTuple, whose name is their ID and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAT.Common.Classes.ModuleInterface;
using PAT.BPEL.Utility;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Environment;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS;
using PAT.BPEL.PPL;
using PAT.BPEL.Exp;
using PAT.BPEL.BPELParser.utility;

namespace PAT.BPEL.Synthesis
{
    public class SynthesizeConfiguration : ConfigurationBase
    {
        public static int counter;

        public class OpTypeTuple
        {
            public enum OptType { And, Or };

            public OptType Type;
            public byte ID;
            public OpTypeTuple(OptType type, byte id)
            {
                Type = type;
                ID = id;
            }

            /// <summary>
            /// Example: type And with ID 3 gives "And3"; this string is the key in GetAOConfig and
            /// the marker node's ID, so markers with the same type and ID are one node.
            /// </summary>
            public override string ToString()
            {
                return Type + ID.ToString();
            }
        }

        public BProcess BpelProcess; //responsible for the synthesis

        public BPELValuation BPELGlobalEnv;
        public Constraint RTConstraint;
        public ResponseTimeDelay RTDelay;
        public ResponseTimeProbability RTProb;
        public bool IsBadState;
        List<byte> Clocks;
        public ConfigInfo ConfigInfo;
        /// <summary>
        /// These three are set only on the initial state; a non-empty response tag switches
        /// MakeOneMoveLocal to its initial-state rules.
        /// </summary>
        public HashSet<String> RTParams_ForInitialStateOnly = null; //For Initial State Only
        public String ResponseTagName_ForInitialStateOnly = null; //For Initial State Only
        public Specification Spec_ForInitialStateOnly = null; //Specification to verify parameter
        string ConfigID;

        public OpTypeTuple AOCurrent = null;
        public ConstraintTriple cTuple;

        public void AddConstraintInfo(ConstraintTriple cTuple)
        {
            this.cTuple = cTuple.GetClone();
        }

        /// <summary>
        /// Two configurations are equal when their IDs match; the hash sets in
        /// HandleReturnListForAO and AOConfigList rely on this to merge duplicates.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.GetID() == (obj as SynthesizeConfiguration).GetID();
        }

        public override int GetHashCode()
        {
            return GetID().GetHashCode();
        }

        public HashSet<SynthesizeConfiguration> AOConfigList = new HashSet<SynthesizeConfiguration>();
        public MyStack<OpTypeTuple> AOList = new MyStack<OpTypeTuple>(); // record the op of each split/merge node in reverse order

        /// <summary>
        /// Rebuilds the and/or structure from each successor's marker stack. Successors with no
        /// markers are returned directly. For the rest, the newest marker becomes the returned
        /// node, each older marker becomes a child of the next newer one, and the successor hangs under the oldest
        /// marker.
        /// </summary>
        public List<SynthesizeConfiguration> HandleReturnListForAO(List<SynthesizeConfiguration> list)
        {
            // The dictionary lives for this call only, so successors in the same list carrying the
            // same marker share one node.
            Dictionary<string, SynthesizeConfiguration> AODic = new Dictionary<string, SynthesizeConfiguration>();

            HashSet<SynthesizeConfiguration> ReturnSet = new HashSet<SynthesizeConfiguration>();
            foreach (SynthesizeConfiguration nextConfig in list)
            {
                if (nextConfig.AOList.Count() == 0)
                {
                    ReturnSet.Add(nextConfig);
                    continue;
                }

                // Example: markers pushed And1 then Or2 give [Or2, And1]; Or2 is returned, And1
                // becomes its child and the successor becomes And1's child.
                List<OpTypeTuple> stack = nextConfig.AOList.GetNewtoOldList();
                SynthesizeConfiguration current = GetAOConfig(stack[0], AODic);
                ReturnSet.Add(current);

                for (int i = 1; i < stack.Count; i++)
                {
                    SynthesizeConfiguration childConfig = GetAOConfig(stack[i], AODic);
                    // The parent is the next newer marker (index i - 1), so the markers are linked
                    // as a chain from newest to oldest.
                    SynthesizeConfiguration parentConfig = GetAOConfig(stack[i - 1], AODic);

                    parentConfig.AOConfigList.Add(childConfig);
                }

                SynthesizeConfiguration topAOConfig = GetAOConfig(stack[stack.Count - 1], AODic);
                topAOConfig.AOConfigList.Add(nextConfig);

                // Clears the markers, since they now live in the built nodes.
                nextConfig.AOList = new MyStack<OpTypeTuple>();
            }
            return ReturnSet.ToList();
        }

        public List<SynthesizeConfiguration> FilterNonSplittingAOPath(List<SynthesizeConfiguration> steps)
        {
            List<SynthesizeConfiguration> ret = new List<SynthesizeConfiguration>();
            foreach (SynthesizeConfiguration nextConfig in steps)
            {
                if (nextConfig.AOCurrent != null)
                {
                    ret.Add(FindNonAO_AOSplitting(nextConfig));
                }
                else { ret.Add(nextConfig); }
            }
            return ret;
        }

        /// <summary>
        /// Walks down while the node is a marker with exactly one child. Example: Or2 holding only
        /// And1, which holds only S, yields S; a marker with two or more children is kept as a real
        /// split.
        /// </summary>
        public SynthesizeConfiguration FindNonAO_AOSplitting(SynthesizeConfiguration step)
        {
            if (step.AOCurrent != null && step.AOConfigList.Count == 1)
            {
                return FindNonAO_AOSplitting(step.AOConfigList.First());
            }
            else
            {
                return step;
            }
        }

        public SynthesizeConfiguration GetAOConfig(OpTypeTuple ao, Dictionary<string, SynthesizeConfiguration> AODic)
        {
            SynthesizeConfiguration ret;
            if (!AODic.TryGetValue(ao.ToString(), out ret))
            {
                ret = new SynthesizeConfiguration(ao);
                AODic.Add(ao.ToString(), ret);
            }
            return ret;
        }

        #region "Constructors"
        /// <summary>
        /// Stores the valuation both as BPELGlobalEnv and as the base GlobalEnv, which SetTimer
        /// hands to the process; the ID stays uncomputed until GetID is first called.
        /// </summary>
        public SynthesizeConfiguration(BProcess p, string e, string displayName, BPELValuation bpelGlobalEnv, bool isDataOperation, Constraint rtConstraint, ResponseTimeDelay rtDelay, bool isBadState)
        {
            BpelProcess = p;
            IsBadState = isBadState;
            Event = e;
            BPELGlobalEnv = bpelGlobalEnv;
            GlobalEnv = bpelGlobalEnv;
            DisplayName = displayName;
            IsDataOperation = isDataOperation;
            RTConstraint = rtConstraint;
            RTDelay = rtDelay;
        }

        /// <summary>
        /// Builds a marker node with no process, valuation or constraint; GetID and ToString return
        /// early for markers, and MakeOneMoveLocal does so once the marker has children.
        /// </summary>
        public SynthesizeConfiguration(OpTypeTuple ao)
        {
            AOCurrent = ao;
            DisplayName = ao.ToString();
            Event = "τ";
        }


        /// <summary>
        /// InitParameters is a static call, so the parameter set it fixes is shared by every
        /// configuration, including the names ToString prints.
        /// </summary>
        public void Initialize(HashSet<string> rTParams_useOnce, Specification spec_useOnce)
        {
            Constraint.InitParameters(rTParams_useOnce, spec_useOnce);
            RTConstraint = Constraint.constraintWithNonNegativeParameters();
        }

        #endregion
        public override IEnumerable<ConfigurationBase> MakeOneMove()
        {
            ConfigInfo = new ConfigInfo();
            return MakeOneMoveLocal();
        }

        public SynthesizeConfiguration[] MakeOneMoveLocal()
        {
            // A marker node expands to the children built for it in HandleReturnListForAO instead
            // of moving a process.
            if (AOConfigList.Count > 0)
            {
                return AOConfigList.ToArray();
            }
            ConfigInfo = new ConfigInfo();
            List<SynthesizeConfiguration> list = BpelProcess.MoveOneStep(this);
            List<SynthesizeConfiguration> ret = new List<SynthesizeConfiguration>();
            foreach (SynthesizeConfiguration next in list)
            {
                // Ordinary states keep only successors whose constraint is still satisfiable, then
                // give them new timers; the successor is added first, but it is the same object,
                // so the timer still applies.
                if (String.IsNullOrEmpty(ResponseTagName_ForInitialStateOnly))
                {
                    if (next.RTConstraint.IsSatisfiable())
                    {
                        ret.Add(next);
                        next.SetTimer();
                    }
                }
                else
                {
                    // In the initial state only successors whose event is the initial receive for
                    // the response tag are kept; each gets the parameter constraint from
                    // Initialize before its timer, with no satisfiability check.
                    if(BPELUtility.GetInitialReceiveActionName(ResponseTagName_ForInitialStateOnly) == next.Event) {
                        next.Initialize(RTParams_ForInitialStateOnly, Spec_ForInitialStateOnly);
                        next.SetTimer();
                        ret.Add(next);
                    }
                }
            }
            // If the initial state offers no such receive, a single bad-state successor is
            // produced by a τ step, carrying this state's valuation, constraint and delay.
            if (!String.IsNullOrEmpty(ResponseTagName_ForInitialStateOnly) && ret.Count == 0)
            {
                ret.Add(new SynthesizeConfiguration(new BadState(this), "τ", BPELConstant.BadStateDisplayName, BPELGlobalEnv, false, RTConstraint, RTDelay, true));
            }

            // Timers are set before this point because adding to the hash sets computes and caches
            // each successor's ID.
            ret = HandleReturnListForAO(ret);

            ret = FilterNonSplittingAOPath(ret);
            // Building and collapsing marker chains never empties a non-empty list, so deadlock
            // means no successor survived the filters above.
            IsDeadLock = ret.Count == 0;

            return BPELUtility.HandleSynthesizeConfiguraiton(ret.ToArray());
        }

        public void SetTimer()
        {
            // Fresh clock for this state; Clocks and additionalConstraints start empty and go to
            // the process through ClockInfo, and what they hold afterwards drives the steps below.
            byte clock = RTConstraint.GetNewClockID();

            Clocks = new List<byte>();
            List<Constraint> additionalConstraints = new List<Constraint>();
            BpelProcess = BpelProcess.SetTimer((byte)clock, new ClockInfo(GlobalEnv, Clocks, additionalConstraints));

            // Projects the constraint onto the clocks in Clocks and keeps them non-negative; the
            // new clock gets its own bound only if it appears in Clocks.
            RTConstraint = RTConstraint.KeepClocks(Clocks);
            RTConstraint.EnsureClocksNonnegative(Clocks);
            if (Clocks.Contains((byte)clock))
            {
                RTConstraint.AddInequality(clock, TimerOperationType.GreaterThanOrEqualTo, 0);
            }

            // Time elapses here; the additional constraints are added afterwards, so this delay
            // step does not apply to them.
            RTConstraint.Delay();

            RTConstraint.AddConstraints(additionalConstraints);
        }


        public override string ToString()
        {
            if (AOCurrent != null)
            {
                return AOCurrent.ToString();
            }


            StringBuilder sb = new StringBuilder();
            string e = BPELGlobalEnv.ToString();
            if (!String.IsNullOrEmpty(e))
            {
                sb.AppendLine("Environment:");
                sb.AppendLine("==============");
                sb.AppendLine(e);
                sb.AppendLine("");
                sb.AppendLine("");
            }

            if (RTConstraint != null)
            {
                sb.AppendLine("Synthesis Info");
                sb.AppendLine("==============");
                sb.AppendLine("Parameters: " + string.Join(", ", new List<String>(Constraint.ParameterNames).ToArray()));
                sb.AppendLine();
                sb.AppendLine("List of clocks: " + Constraint.SomeClocksToString(Clocks));

                if (RTConstraint.HasClocks())
                {
                    sb.AppendLine();
                    sb.AppendLine("Active clocks in constraint: " + RTConstraint.ClocksToString());
                }

                sb.AppendLine();
                sb.AppendLine("Constraint:");
                sb.AppendLine(RTConstraint.ToString());
                sb.AppendLine();
                sb.AppendLine("Constraint onto the parameters:");
                sb.AppendLine(RTConstraint.HideAllClocks().ToString());
                sb.AppendLine();
                sb.AppendLine("Current Response Time Delay:");
                sb.AppendLine(RTDelay.ToString());
                sb.AppendLine();

            }

            sb.AppendLine("BPEL Process:");
            sb.AppendLine("==============");
            sb.AppendLine(BpelProcess.ToString(new XMLFormatterInfo(true)));

            return sb.ToString();
        }

        public string GetIDEvent()
        {
            // Appends the event after an underscore, so one state reached by different events
            // gives different strings.
            return GetID() + "_" + Event;
        }

        public override string GetID()
        {
            if (AOCurrent != null)
            {
                return AOCurrent.ToString();
            }
            // Computed once and cached; changes to the process, constraint or delay after the
            // first call are not reflected, which is why MakeOneMoveLocal sets timers before any
            // successor is hashed.
            if (ConfigID == null)
            {
                string c = "";
                if (RTConstraint != null)
                    c = RTConstraint.GetID(Clocks);
                // The parts are the process part, the constraint over the current clocks and the
                // delay, joined by "$"; with an empty or missing valuation the process ID stands
                // alone as the first part, otherwise the valuation builds it from the process ID.
                if (BPELGlobalEnv == null || BPELGlobalEnv.IsEmpty())
                    ConfigID = BpelProcess.ProcessID + "$" + c + "$" + RTDelay.ToString();
                else
                    ConfigID = BPELGlobalEnv.GetID(BpelProcess.ProcessID) + "$" + c + "$" + RTDelay.ToString();
            }
            return ConfigID;
        }


    }
}
