/*
 * Holds what a verification produces and which engines it offers, plus the abstract assertion
 * base. Initialize replaces the output and options with fresh objects, and subclasses then add
 * their behaviors. RunVerification fills VerificationOutput with a verdict, a counterexample trace
 * and counts. GetResultString turns the verdict and trace into text. GetStatisticsString reports
 * the counts and adds a subclass hook.
 */
using System.Collections.Generic;
using System.Text;

namespace PAT.Common.Classes.ModuleInterface
{
    public enum VerificationResultType
    {
        /// <summary>
        /// The starting value of each new VerificationOutput. GetResultString prints "NEITHER
        /// PROVED NOR DISPROVED" for it.
        /// </summary>
        UNKNOWN,
        VALID,
        INVALID
    }

    public class VerificationOutput
    {
        public VerificationResultType VerificationResult = VerificationResultType.UNKNOWN;
        /// <summary>
        /// Configurations in path order. Only their Event fields are printed, joined by " -&gt; ".
        /// </summary>
        public List<ConfigurationBase> CounterExampleTrace = new List<ConfigurationBase>();
        public long NoOfStates;
        public long Transitions;
    }

    public class AddimissibleBehavior
    {
        public string Name;
        public List<string> VerificationEngines;

        public AddimissibleBehavior(string name, List<string> engines)
        {
            Name = name;
            VerificationEngines = engines;
        }
    }

    public class ModelCheckingOptions
    {
        /// <summary>
        /// AddAddimissibleBehavior only appends, so adding the same name twice lists it twice.
        /// </summary>
        public List<AddimissibleBehavior> AddimissibleBehaviors = new List<AddimissibleBehavior>();

        public void AddAddimissibleBehavior(string name, List<string> engines)
        {
            AddimissibleBehaviors.Add(new AddimissibleBehavior(name, engines));
        }
    }

    /// <summary>
    /// An assertion of a model. The host calls Initialize, picks one of the engines that
    /// ModelCheckingOptions offers, calls RunVerification and shows GetResultString and GetStatisticsString.
    /// </summary>
    public abstract class AssertionBase
    {
        public static bool CalculateParticipatingProcess;

        public VerificationOutput VerificationOutput = new VerificationOutput();
        public ModelCheckingOptions ModelCheckingOptions = new ModelCheckingOptions();
        public ConfigurationBase InitialStep;
        public string SelectedEngineName;
        public string SelectedBahaviorName;
        public bool MustAbstract;
        public bool CancelRequested;

        public virtual void Initialize(SpecificationBase spec)
        {
            // Fresh objects reset a rerun to UNKNOWN, zero counts, an empty trace and no
            // behaviors. Subclasses therefore call this first and then add their own behaviors.
            VerificationOutput = new VerificationOutput();
            ModelCheckingOptions = new ModelCheckingOptions();
        }

        public abstract string StartingProcess { get; }

        public abstract void RunVerification();

        public virtual string GetResultString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("********Verification Result********");
            switch (VerificationOutput.VerificationResult)
            {
                case VerificationResultType.VALID:
                    sb.AppendLine("The Assertion (" + ToString() + ") is VALID.");
                    break;
                case VerificationResultType.INVALID:
                    sb.AppendLine("The Assertion (" + ToString() + ") is NOT valid.");
                    // An INVALID result with an empty trace prints only the verdict line.
                    if (VerificationOutput.CounterExampleTrace.Count > 0)
                    {
                        sb.AppendLine("A counterexample is presented as follows.");
                        List<string> events = new List<string>();
                        foreach (ConfigurationBase step in VerificationOutput.CounterExampleTrace)
                        {
                            // Every configuration contributes its Event, the first one included.
                            events.Add(step.Event);
                        }
                        sb.AppendLine("<" + string.Join(" -> ", events) + ">");
                    }
                    break;
                default:
                    sb.AppendLine("The Assertion (" + ToString() + ") is NEITHER PROVED NOR DISPROVED.");
                    break;
            }
            sb.AppendLine();
            sb.AppendLine("********Verification Setting********");
            // Prints "Engine: " followed by nothing when no engine name has been set.
            sb.AppendLine("Engine: " + SelectedEngineName);
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>Shown by the host after GetResultString, which overrides leave without statistics.</summary>
        public string GetStatisticsString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("********Verification Statistics********");
            sb.AppendLine("Visited States:" + VerificationOutput.NoOfStates);
            sb.AppendLine("Total Transitions:" + VerificationOutput.Transitions);
            // Empty unless a subclass overrides the hook.
            sb.Append(GetAddtionalStatsString());
            return sb.ToString();
        }

        protected virtual string GetAddtionalStatsString()
        {
            return "";
        }
    }
}
