/*
 * Holds one state of the verification transition system: a BPEL process together with the
 * valuation of its environment. MakeOneMove asks the process for its successor configurations.
 * Identity, hashing and equality all come from an ID computed once from the process ID and the
 * valuation.
 */
using System;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.Environment;
using PAT.BPEL.LTS;
using PAT.BPEL.LTS.@base;
using PAT.Common.Classes.ModuleInterface;
using System.Collections.Generic;
using PAT.BPEL.BPELParser;
using PAT.BPEL.LTS.expression;
using PAT.Common.Classes.Expressions.ExpressionClass;
using System.Text;
using PAT.BPEL.Synthesis;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.Utility;
using PAT.BPEL.PPL;

namespace PAT.BPEL
{
    /// <summary>
    /// Class <c>VerificationConfiguration</c> represent current configuration for SOS BPEL LTS.
    /// </summary>
    public class VerificationConfiguration : ConfigurationBase
    {
        public BProcess BpelProcess;
        public BPELValuation BPELGlobalEnv;
        public ConfigInfo ConfigInfo;
        /// <summary>
        /// Filled lazily by GetID and never reset, so the ID reflects the process and valuation as
        /// they were at the first call.
        /// </summary>
        string ConfigID = null;
        /// <summary>
        /// Equality compares only IDs, and the argument is cast to VerificationConfiguration, so any
        /// other type becomes null and throws on
        /// GetID.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.GetID() == (obj as VerificationConfiguration).GetID();
        }
        public override int GetHashCode()
        {
            // Hashing uses the same ID as Equals, so equal configurations hash alike.
            return this.GetID().GetHashCode();
        }
        public VerificationConfiguration(BProcess p, string e, string displayName, BPELValuation bpelGlobalEnv)
        {
            this.BpelProcess = p;
            this.Event = e;
            this.BPELGlobalEnv = bpelGlobalEnv;
            // The same valuation is stored both in the BPEL-typed field and in the base GlobalEnv.
            this.GlobalEnv = bpelGlobalEnv;
			this.DisplayName = displayName;
        }
        
        public override IEnumerable<ConfigurationBase> MakeOneMove()
        {
            // A fresh ConfigInfo is set before the process computes successors; an empty successor
            // list marks the state as deadlocked.
            this.ConfigInfo = new ConfigInfo();
            List<VerificationConfiguration> nextStates = this.BpelProcess.MoveOneStep(this);
            this.IsDeadLock = (nextStates.Count == 0);
            return nextStates.ToArray();
        }

        public override string ToString()
        {
            StringBuilder bldr = new StringBuilder();
            string bpelEnv = BPELGlobalEnv.ToString();
            // The Environment section is left out when the valuation prints as empty.
            if (!String.IsNullOrEmpty(bpelEnv)) {
                bldr.AppendLine("Environment:");
                bldr.AppendLine("==============");
                bldr.AppendLine(bpelEnv);
                bldr.AppendLine("");
                bldr.AppendLine("");
            }
            bldr.AppendLine("BPEL Process:");
            bldr.AppendLine("==============");
            bldr.AppendLine(BpelProcess.ToString(new XMLFormatterInfo(true)));
            return bldr.ToString();
        }

        public override string GetID()
        {
            if (ConfigID == null)
            {
                // With no valuation or an empty one, the ID is just the process ID; otherwise the
                // valuation derives it from the process ID.
                if (BPELGlobalEnv == null || BPELGlobalEnv.IsEmpty())
                {
                    ConfigID = this.BpelProcess.ProcessID;
                    
                }
                else
                    ConfigID = BPELGlobalEnv.GetID(BpelProcess.ProcessID);
            }
            return ConfigID;
        }
    }
}
