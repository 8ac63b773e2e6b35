/*
 * Models a parallel block of activities as a state in a labelled transition system that moves by
 * interleaving: each successor comes from one child's move while the other children stay as they
 * are. After each step or timer reassignment, the children are rebuilt through GetFlow, which
 * drops skipped children and turns the block into Skip once none remain. Each new Flow builds its
 * process ID string from its links, its children and the wrapped activity's ID. The same block can
 * also run its children through the thread pool and write itself back out as a flow XML element.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using PAT.BPEL.LTS.@base;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common.Classes.LTS;


using PAT.BPEL.LTS.scope;
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.Environment;
using PAT.BPEL.Utility;
using PAT.BPEL.PPL;
using PAT.BPEL.Synthesis;
using PAT.BPEL.BPELParser.formatter;


//This is the flow process class that captures the parallel behaviour in BPEL processes
namespace PAT.BPEL.LTS.activity
{
    public class Flow: PAT.BPEL.LTS.@base.Activity
    {
        /// <summary>
        /// Stays at EmptyAOID until SetTimer assigns one from the clock info; ToXML writes the
        /// extension attribute only when the value differs from EmptyAOID.
        /// </summary>
        public byte AOId = BPELConstant.EmptyAOID;
        public string flowLocalAddress = "";
        public List<Link> localLinks = new List<Link>();
        public List<Activity> parallelActivities = new List<Activity>();
        /// <summary>
        /// Copies both sets into lists, so the order of links and children, and with it the process
        /// ID string, follows the sets' enumeration order.
        /// </summary>
        public Flow(HashSet<Link> localLinks, HashSet<PAT.BPEL.LTS.@base.Activity> parallelActivities, Activity act) :
            this(new List<Link>(localLinks),new List<PAT.BPEL.LTS.@base.Activity>(parallelActivities),act)
        {
        }

        /// <summary>
        /// The lists are stored, not copied, so a caller that later changes them also changes this
        /// flow; GetFlow passes the same localLinks list to every successor flow.
        /// </summary>
        public Flow(System.Collections.Generic.List<Link> localLinks, System.Collections.Generic.List<PAT.BPEL.LTS.@base.Activity> parallelActivities, Activity act):
            base(act)
        {
            this.localLinks = localLinks;
            this.parallelActivities = parallelActivities;
            this.AOId = AOId;

            // Builds the key from a fixed prefix, then each link ID followed by "$", a "$"
            // separator, each child ID followed by "$", another "$", and finally the wrapped
            // activity's ID. With links L1, L2, children A, B and base ID P, this gives the prefix
            // plus "L1$L2$$A$B$$P", and the doubled separators keep the link and child sections
            // apart.
            StringBuilder builder = new StringBuilder(50);
            builder.Append("`14");

            foreach (Link link in localLinks)
            {
                builder.Append(link.GetProcessID());
                builder.Append("$");
            }
            builder.Append("$");

            foreach (PAT.BPEL.LTS.@base.Activity parallelActivity in parallelActivities)
            {
                builder.Append(parallelActivity.GetProcessID());
                builder.Append("$");
            }
            builder.Append("$");
            builder.Append(base.ProcessID);

            // The base ID is replaced by the value DataManager returns for the assembled key.
            base.ProcessID = DataManager.InitializeProcessID(builder.ToString());
        }

        /// <summary>
        /// Gives every child the new timer, then rebuilds the block through GetFlow. A fresh AOID
        /// is drawn from the clocks only when the result is still a Flow, so a block whose children
        /// are all skipped becomes Skip without calling GetNewAOID.
        /// </summary>
        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            List<Activity> newParallelActivities = new List<Activity>(this.parallelActivities.Count);

            int i = 0;
            for (; i < this.parallelActivities.Count; i++)
            {
                newParallelActivities.Add((Activity)this.parallelActivities[i].SetTimer(newTimerID, clocks));
            }

            BProcess result = GetFlow(localLinks, newParallelActivities, new PAT.BPEL.LTS.@base.Activity(this));

            if (result is Flow)
            {
                Flow flow = (Flow)result;
                flow.AOId = clocks.GetNewAOID();
            }

            return result;
        }

        /// <summary>
        /// Gathers the children's start activities in child order; a flow with no children yields
        /// an empty list.
        /// </summary>
        public override System.Collections.Generic.List<PickReceive.OnMessage> GetStartActivities()
        {
            System.Collections.Generic.List<PickReceive.OnMessage> result = new System.Collections.Generic.List<PickReceive.OnMessage>();
            foreach (Activity act in parallelActivities)
            {
                result.AddRange(act.GetStartActivities());
            }
            return result;
        }

        public override void Execute()
        {
            // Each lambda captures its own activity through the per-iteration local, so every
            // child's Execute appears once in the array handed to ThreadPoolInvoke.
            List<Action> actions = new List<Action>();
            foreach (Activity act in parallelActivities)
            {
                Activity myParallelActivity = act;
                actions.Add(() => myParallelActivity.Execute());
            }

            BPELUtility.ThreadPoolInvoke(actions.ToArray());
        }

        /// <summary>
        /// Collects the successors of every child in turn, so the result is the interleaving of all
        /// the children's moves. For children [A, B], where A can move to A1 or A2, the result
        /// holds [A1, B] and [A2, B], plus whatever B's own moves produce.
        /// </summary>
        public override System.Collections.Generic.List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            System.Collections.Generic.List<VerificationConfiguration> result = new System.Collections.Generic.List<VerificationConfiguration>();
            for (int i = 0; i < parallelActivities.Count; i++)
            {
                PAT.BPEL.LTS.@base.Activity parallelAct = parallelActivities[i];
                System.Collections.Generic.List<VerificationConfiguration> succ = new System.Collections.Generic.List<VerificationConfiguration>();
                succ.AddRange(parallelAct.MoveOneStep(eStep));

                for (int j = 0; j < succ.Count; j++)
                {
                    // A stop successor is passed through unchanged, so it replaces the whole flow
                    // rather than one slot.
                    if (BProcess.IsStopProcess(succ[j].BpelProcess))
                    {
                        result.Add(succ[j]);
                    }
                    else
                    {
                        VerificationConfiguration step = succ[j];

                        // Copies the child list before replacing slot i, so the current flow and
                        // its sibling successors keep their own children. The configuration
                        // returned by the child is then reused, with its process swapped for the
                        // rebuilt flow.
                        List<Activity> newParallelActivities = new List<Activity>(this.parallelActivities.Count);
                        newParallelActivities.AddRange(parallelActivities);
                        newParallelActivities[i] = (Activity)step.BpelProcess;

                        // If A moved to Skip, GetFlow drops it and returns Flow([B]); if the only
                        // remaining child moved to Skip, GetFlow returns Skip rather than an empty
                        // flow.
                        step.BpelProcess = (GetFlow(localLinks, newParallelActivities, new PAT.BPEL.LTS.@base.Activity(this)));
                        result.Add(step);
                    }
                }
            }
            return result;
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> result = new List<SynthesizeConfiguration>();
            // A flow flagged as bad yields a single τ successor into BadState, keeping the current
            // environment, constraint and delay, and none of the children move.
            if (this.IsBadState)//enter the bad state
            {
                result.Add(new SynthesizeConfiguration(new BadState(eStep), "τ", BPELConstant.BadStateDisplayName, eStep.BPELGlobalEnv, false, eStep.RTConstraint, eStep.RTDelay, true));
                return result;
            }

            // Same interleaving as the verification overload, applied to synthesis configurations.
            for (int i = 0; i < parallelActivities.Count; i++)
            {
                PAT.BPEL.LTS.@base.Activity parallelAct = parallelActivities[i];

                System.Collections.Generic.List<SynthesizeConfiguration> succ = new List<SynthesizeConfiguration>();
                succ.AddRange(parallelAct.MoveOneStep(eStep));


                for (int j = 0; j < succ.Count; j++)
                {
                    if (BProcess.IsStopProcess(succ[j].BpelProcess))
                    {
                        result.Add(succ[j]);
                    }
                    else
                    {
                        SynthesizeConfiguration step = succ[j];

                        List<Activity> newparallelActivities = new List<Activity>(this.parallelActivities.Count);
                        newparallelActivities.AddRange(parallelActivities);
                        newparallelActivities[i] = (Activity)step.BpelProcess;

                        step.BpelProcess = (GetFlow(localLinks, newparallelActivities, new PAT.BPEL.LTS.@base.Activity(this)));
                        result.Add(step);
                    }
                }//end for each enter activity 
            }

            return result;
        }

        
        /// <summary>
        /// Filters out skipped children while keeping the order of the rest. If at least one child
        /// survives, the result is a new Flow that shares localLinks and wraps act; if none
        /// survive, it is Skip.
        /// </summary>
        static BProcess GetFlow(List<Link> localLinks, List<Activity> activities, Activity act)
        {
            List<PAT.BPEL.LTS.@base.Activity> newActivities = new List<PAT.BPEL.LTS.@base.Activity>();
            for (int i = 0; i < activities.Count; i++)
            {
                if (!activities[i].IsSkipProcess())
                    newActivities.Add(activities[i]);
            }

            if (newActivities.Count == 0)
            {
                return new Skip();
            }
            else
                return new PAT.BPEL.LTS.activity.Flow(localLinks, newActivities, act);
        }

        /// <summary>
        /// Emits a flow element in the process namespace with the standard attributes, an optional
        /// AOID attribute in the BPEL extension namespace, the links, each child's XML in order,
        /// and the standard elements last.
        /// </summary>
        public override XElement ToXML(PAT.BPEL.BPELParser.formatter.XMLFormatterInfo info)
        {

            PAT.BPEL.BPELParser.formatter.XMLFormatter formatter = new PAT.BPEL.BPELParser.formatter.XMLFormatter("flow", info.processNamespace);
            formatter.AddAttribute(base.GetStandardAttribute(info));

            if (this.AOId != BPELConstant.EmptyAOID)
            {
                XName xName = XName.Get(BPELConstant.Attr_AOID, BPELConstant.BPELExtensionNamespace);
                formatter.AddAttribute(xName, this.AOId.ToString());
            }
            // Omits the links wrapper entirely for a flow without links; each link is written by
            // its name only.
            if (this.localLinks.Count > 0)
            {
                PAT.BPEL.BPELParser.formatter.XMLFormatter linkFormatter = new PAT.BPEL.BPELParser.formatter.XMLFormatter("links", info.processNamespace);
                foreach (Link link in this.localLinks)
                {
                    PAT.BPEL.BPELParser.formatter.XMLFormatter temp = new PAT.BPEL.BPELParser.formatter.XMLFormatter("link", info.processNamespace);
                    temp.AddAttribute("name", link.name);
                    linkFormatter.AddContent(temp.ToXML());
                }

                formatter.AddContent(linkFormatter.ToXML());
            }

            foreach (Activity parallel in this.parallelActivities)
            {
                formatter.AddContent(parallel.ToXML(info));
            }

            // Standard elements are appended after all the children.
            formatter.AddContent(base.GetStandardElements(info));
            return formatter.ToXML();
        }
    }
}
