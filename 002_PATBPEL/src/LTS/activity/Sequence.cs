/*
 * Models a BPEL sequence as a step-by-step process. Each step and each timer change goes to the
 * first activity only. The process that activity becomes is put back at the head of the remaining
 * list through Next, and the list is rebuilt through GetSequenceProcess. Execute, by contrast,
 * runs every child in order, and ToXML writes the children in order.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Synthesis;
using PAT.BPEL.Utility;

namespace PAT.BPEL.LTS.activity
{
    /// <summary>
    /// Activities run one after another: only the first one moves; once it has become Skip it is
    /// dropped, and an exhausted sequence is Skip.
    /// </summary>
    public class Sequence : Activity
    {
        public List<Activity> activities;

        public Sequence(List<Activity> activities, Activity act)
            : base(act)
        {
            this.activities = activities;

            // The key is the SEQUENCE tag, then each child's ID followed by DELIM, then one more
            // DELIM and the ID set by the base constructor; e.g. children A and B give SEQUENCE A
            // DELIM B DELIM DELIM then the base ID.
            StringBuilder sb = new StringBuilder(50);
            sb.Append(BPELConstant.SEQUENCE);
            foreach (Activity a in activities)
            {
                sb.Append(BPELUtility.GetProcessID(a));
                sb.Append(BPELConstant.DELIM);
            }
            sb.Append(BPELConstant.DELIM);
            sb.Append(ProcessID);
            ProcessID = PAT.BPEL.Assertions.DataStore.DataManager.InitializeProcessID(sb.ToString());
        }

        public static BProcess GetSequenceProcess(List<Activity> activities, Activity act)
        {
            List<Activity> rest = new List<Activity>(activities.Count);
            foreach (Activity a in activities)
            {
                // Children that are already Skip are dropped, so a finished head no longer blocks
                // the next activity.
                if (!a.IsSkipProcess())
                    rest.Add(a);
            }
            // With nothing left the whole sequence is Skip, so a list built here is never empty.
            if (rest.Count == 0)
                return new Skip();
            return new Sequence(rest, act);
        }

        /// <summary>
        /// The remaining sequence with its first activity replaced by p; a sequence p is spliced in,
        /// so that a loop unrolled into a sequence does not nest one level deeper each round.
        /// </summary>
        private BProcess Next(BProcess p)
        {
            // Works on a copy, leaving this sequence's own list unchanged; it relies on activities
            // having a first element.
            List<Activity> next = new List<Activity>(activities);
            next.RemoveAt(0);
            // E.g. [A, B] where A becomes Sequence [X, Y] gives [X, Y, B], not [[X, Y], B].
            next.InsertRange(0, p is Sequence ? ((Sequence)p).activities : new List<Activity> { (Activity)p });
            return GetSequenceProcess(next, new Activity(this));
        }

        public override List<PickReceive.OnMessage> GetStartActivities()
        {
            // Only the head can start, so its start activities are the sequence's.
            return activities[0].GetStartActivities();
        }

        public override void Execute()
        {
            foreach (Activity a in activities)
            {
                a.Execute();
            }
        }

        /// <summary>Only the running (first) activity gets the timer.</summary>
        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            return Next(activities[0].SetTimer(newTimerID, clocks));
        }

        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> result = activities[0].MoveOneStep(eStep);
            foreach (VerificationConfiguration step in result)
            {
                // A step into a stop process is left as it is, so the rest of the sequence does
                // not follow it.
                if (!IsStopProcess(step.BpelProcess))
                    step.BpelProcess = Next(step.BpelProcess);
            }
            return result;
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            if (IsBadState)
            {
                // A bad sequence takes one τ step into BadState without moving any child.
                return new List<SynthesizeConfiguration>(1) { new SynthesizeConfiguration(new BadState(eStep), BPELConstant.TAU, BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true) };
            }
            List<SynthesizeConfiguration> result = activities[0].MoveOneStep(eStep);
            foreach (SynthesizeConfiguration step in result)
            {
                if (!IsStopProcess(step.BpelProcess))
                    step.BpelProcess = Next(step.BpelProcess);
            }
            return result;
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            XMLFormatter xf = new XMLFormatter("sequence", info.processNamespace);
            xf.AddAttribute(GetStandardAttribute(info));
            xf.AddContent(GetStandardElements(info));
            foreach (Activity a in activities)
            {
                // Children follow the standard attributes and elements, in list order.
                xf.AddContent(a.ToXML(info));
            }
            return xf.ToXML();
        }
    }
}
