/*
 * Forwards verification, synthesis, execution, timer and XML-formatting calls to the process
 * registered under Name. It looks the process up in the definition database on every access
 * instead of holding it.
 */
using System.Collections.Generic;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.Synthesis;

namespace PAT.BPEL
{
    /// <summary>
    /// A process named in an assertion; it stands for Spec.DefinitionDatabase[Name].Process, which
    /// must be defined when the reference is made, and shares its process ID.
    /// </summary>
    public class DefinitionRef : BProcess
    {
        public string Name;
        public Specification Spec;

        public DefinitionRef(string name, Specification spec)
        {
            Name = name;
            Spec = spec;
            // The ID is copied once here, while the other members look the process up again on
            // each call.
            ProcessID = Process.ProcessID;
        }

        public BProcess Process
        {
            get { return Spec.DefinitionDatabase[Name].Process; }
        }

        public override bool MustBeAbstracted()
        {
            return Process.MustBeAbstracted();
        }

        public override List<string> GetGlobalVariables()
        {
            return Process.GetGlobalVariables();
        }

        public override List<VerificationConfiguration> MoveOneStep(VerificationConfiguration eStep)
        {
            return Process.MoveOneStep(eStep);
        }

        public override List<SynthesizeConfiguration> MoveOneStep(SynthesizeConfiguration eStep)
        {
            return Process.MoveOneStep(eStep);
        }

        public override void Execute()
        {
            Process.Execute();
        }

        public override BProcess SetTimer(byte newTimerID, ClockInfo clocks)
        {
            // The result of setting the timer on the referenced process is returned as is, not
            // wrapped in a new reference.
            return Process.SetTimer(newTimerID, clocks);
        }

        public override string ToString(XMLFormatterInfo info)
        {
            return Process.ToString(info);
        }

        /// <summary>
        /// The plain string form is just the name, while the XML form above is that of the
        /// referenced process.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
