/*
 * Runs several BProcess children side by side by interleaving: each step lets exactly one child
 * move while the others stay unchanged. For verification and synthesis configurations alike, every
 * successor a child offers is re-wrapped so its process becomes a new interleave with that child
 * replaced. Children that have reached Skip are dropped, and when none remain the whole process
 * becomes Skip. The state identifier is built from the children's IDs in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.BPELParser.formatter;
using static PAT.BPEL.Assertions.DataStore;
using PAT.BPEL.Synthesis;
using PAT.BPEL.LTS;

namespace PAT.BPEL.LTS
{
    public class BPELProcessInterleave : BProcess
    {
        /// <summary>
        /// Children in a fixed order; each child's index is reused when building successors, and
        /// the list is not modified after construction.
        /// </summary>
        private List<BProcess> BPELProcesses = new List<BProcess>();

        public BPELProcessInterleave(List<BProcess> bpelProcesses)
        {
            BPELProcesses = bpelProcesses;

            //Reason: to generate unique identifier for state representation
            StringBuilder sb = new StringBuilder(50);
            // Example: children with IDs A and B give the key "A$B$", trailing separator included;
            // the same children in another order give a different key.
            foreach (BProcess p in BPELProcesses)
            {
                sb.Append(p.ProcessID);
                sb.Append("$");
            }

            ProcessID = DataManager.InitializeProcessID(sb.ToString());
        }

        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            List<VerificationConfiguration> retVC = new List<VerificationConfiguration>();
            for (int i = 0; i < BPELProcesses.Count; i++)
            {
                BProcess p = BPELProcesses[i];
                List<VerificationConfiguration> steps = new List<VerificationConfiguration>();

                // Example: if child 0 offers two successors and child 1 offers one, three
                // configurations are returned, each with only one child advanced.
                steps.AddRange(p.MoveOneStep(eStep));

                for (int j = 0; j < steps.Count; j++)
                {
                    VerificationConfiguration nextStep = steps[j];
                    List<BProcess> newProcesses = new List<BProcess>(BPELProcesses.Count);
                    // Copies the current children so this instance stays unchanged; only slot i
                    // takes the child's successor process.
                    newProcesses.AddRange(BPELProcesses);
                    newProcesses[i] = nextStep.BpelProcess as BProcess;

                    // Overwrites the process of the configuration the child returned, so that
                    // object itself becomes the interleaved successor.
                    nextStep.BpelProcess = GetBPELProcesses(newProcesses);

                    retVC.Add(nextStep);
                }
            }
            return retVC;
        }


        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            List<SynthesizeConfiguration> retVC = new List<SynthesizeConfiguration>();
            for (int i = 0; i < BPELProcesses.Count; i++)
            {
                BProcess p = BPELProcesses[i];
                List<SynthesizeConfiguration> steps = new List<SynthesizeConfiguration>();
                
                steps.AddRange(p.MoveOneStep(eStep));

                for (int j = 0; j < steps.Count; j++)
                {
                    SynthesizeConfiguration nextStep = steps[j];
                    List<BProcess> newProcesses = new List<BProcess>(BPELProcesses.Count);
                    
                    newProcesses.AddRange(BPELProcesses);
                    newProcesses[i] = nextStep.BpelProcess as BProcess;
                    
                    nextStep.BpelProcess = GetBPELProcesses(newProcesses);

                    retVC.Add(nextStep);
                }
            }
            return retVC;
        }

        /// <summary>
        /// Every child gets the same timer ID and clock info, and finished children are then
        /// dropped as after a move.
        /// </summary>
        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            List<BProcess> newProcesses = new List<BProcess>(BPELProcesses.Count);
            foreach (BProcess p in BPELProcesses)
            {
                newProcesses.Add(p.SetTimer(newTimerID, clocks));
            }
            return GetBPELProcesses(newProcesses);
        }

        /// <summary>
        /// Removes children that report IsSkipProcess; with one child left it still wraps it in a
        /// new interleave rather than returning it alone.
        /// </summary>
        private static BProcess GetBPELProcesses(List<BProcess> bpelProcs)
        {
            List<BProcess> retList = new List<BProcess>();
            for (int i = 0; i < bpelProcs.Count; i++)
            {
                if (!bpelProcs[i].IsSkipProcess())
                {
                    retList.Add(bpelProcs[i]);
                }
            }
            if (retList.Count == 0)
                return new Skip();
            else
                return new BPELProcessInterleave(retList);
        }

        public List<String> DefinitionKeys
        {
            get
            {
                List<string> defs = new List<string>();

                foreach (BProcess p in BPELProcesses)
                {
                    // Assumes each child is a BPELProcess; any other BProcess child makes this
                    // cast throw InvalidCastException.
                    BPELProcess pp = (BPELProcess)p;
                    defs.Add(pp.DefinitionKey);
                }
                return defs;
            }
        }

        public override XElement ToXML(XMLFormatterInfo info)
        {
            throw new NotImplementedException();
        }

        public override string ToString(XMLFormatterInfo info)
        {
            StringBuilder builder = new StringBuilder();
            int i = 0;
            // The foreach casts every child to BPELProcess as DefinitionKeys does; output lists
            // each child's name in brackets and its XML, with "|||" between children.
            foreach (BPELProcess p in BPELProcesses)
            {
                if (i > 0)
                {
                    builder.Append("|||");
                }
                builder.AppendLine(string.Format("[{0}]", p.processName));                
                builder.AppendLine(p.ToXML(info).ToString());
                builder.AppendLine("");                
                i++;
            }
            return builder.ToString();
        }
    }
}
