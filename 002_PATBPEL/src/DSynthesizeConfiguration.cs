/*
 * Wraps a SynthesizeConfiguration as a node in an explicitly built graph. Its successors come from
 * the forwardLinks list rather than being computed. Most properties and moves delegate to the
 * wrapped configuration. The constructor registers each node in spec.IndexToConfigs, keyed first
 * by defName and then by idx, so nodes can be looked up later by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.ModuleInterface;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Synthesis;

namespace PAT.BPEL
{
    // This class is used to have a variable for the deadlocks.
    public class DSynthesizeConfiguration : ConfigurationBase
    {
        /// <summary>
        /// The wrapped configuration. The delegating members below all read through it, and the
        /// constructor sets it.
        /// </summary>
        public SynthesizeConfiguration currentConfiguration ;

        public PAT.BPEL.Exp.ConstraintTriple cTriple;
        /// <summary>
        /// ToString reads cTriple, so this must be called before ToString.
        /// </summary>
        public void CopyConstraintInfo(PAT.BPEL.Exp.ConstraintTriple cTriple) {
            this.cTriple = cTriple.GetClone();
        }
        
        /// <summary>
        /// Successors of this node, filled by other code. MakeOneMove returns these rather than the
        /// wrapped configuration's own moves.
        /// </summary>
        public List<DSynthesizeConfiguration> forwardLinks = new List<DSynthesizeConfiguration>();

        public BProcess BpelProcess
        {
            get
            {
                return currentConfiguration.BpelProcess;
            }
        }

        public PAT.BPEL.PPL.Constraint RTConstraint
        {
            get
            {
                return currentConfiguration.RTConstraint;
            }
        }

        public PAT.BPEL.Synthesis.ResponseTimeDelay RTDelay
        {
            get
            {
                return currentConfiguration.RTDelay;
            }
        }

        public SynthesizeConfiguration[] MakeOneMoveLocal() {
            return currentConfiguration.MakeOneMoveLocal();
        }

        public SynthesizeConfiguration.OpTypeTuple AOCurrent { 
            get {
                return currentConfiguration.AOCurrent;
            }
        }

        public int idx;
        public DSynthesizeConfiguration(SynthesizeConfiguration sc,int idx, Specification spec, string defName)
        {
            this.currentConfiguration = sc;
            this.Event = sc.Event;
            this.DisplayName = sc.DisplayName;
            this.GlobalEnv = sc.GlobalEnv;
            this.idx = idx;
            Dictionary<int, DSynthesizeConfiguration> dict;
            // The first node for a defName creates that name's inner dictionary. Later nodes reuse
            // it.
            if (!spec.IndexToConfigs.TryGetValue(defName, out dict))
            {
                dict = new Dictionary<int, DSynthesizeConfiguration>();
                spec.IndexToConfigs.Add(defName,dict);
            }
            // Dictionary.Add throws if the same idx is registered twice under one defName.
            dict.Add(idx, this);
        }

        public override IEnumerable<ConfigurationBase> MakeOneMove()
        {
            // The deadlock flag is recomputed on every call: an empty link list marks this node as
            // a deadlock.
            this.IsDeadLock = (forwardLinks.Count() == 0);
            return forwardLinks.ToArray();
        }

        public override string GetID()
        {
            return currentConfiguration.GetID();
        }

        public string GetIDEvent()
        {
            // For example, ID "s1" and event "a" give "s1_a".
            return this.GetID() + "_" + this.Event;
        }

        public override string ToString()
        {
            string formatString ="Constraint:\r\n{0}\r\nLBad:{1}\r\nProcess:{2}\r\n";                
            return string.Format(formatString, cTriple.result, cTriple.LBad,
                BpelProcess.ToString(new PAT.BPEL.BPELParser.formatter.XMLFormatterInfo(true)));
        }

        public IEnumerable<ConfigurationBase> InnerConfMakeOneMove()
        {
            // Returns the wrapped configuration's own moves and ignores forwardLinks.
            return currentConfiguration.MakeOneMove();
        }
    }
}
