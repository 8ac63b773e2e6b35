/*
 * Maps the kind word of each #assert to a new assertion object over the network built for it.
 * "refines" also takes the target network, and "reaches", "|=" and "satisfies" take the argument
 * text.
 */
using PAT.Common.Classes.ModuleInterface;
using PAT.TA.Assertions;

namespace PAT.TA.LTS
{
    public partial class Specification
    {
        /// <summary>TAAssertionTA (SpecificationPropertyAssertion.cs).</summary>
        partial void CreatePropertyAssertion(TimedAutomata process, string property, ref AssertionBase assertion);

        partial void CreateAssertion(string kind, TimedAutomata process, TimedAutomata target, string argument, ref AssertionBase assertion)
        {
            switch (kind)
            {
                case "deadlockfree":
                    assertion = new TAAssertionDeadLock(process);
                    break;
                case "reaches":
                    assertion = new TAAssertionReachability(process, argument);
                    break;
                case "|=":
                    assertion = new TAAssertionLTL(process, argument);
                    break;
                case "refines":
                    assertion = new TAAssertionRefinement(process, target);
                    break;
                case "deterministic":
                    assertion = new TAAssertionDeterminism(process);
                    break;
                case "satisfies":
                    // If CreatePropertyAssertion has no implementation, the language removes this
                    // call and assertion stays null.
                    CreatePropertyAssertion(process, argument, ref assertion);
                    break;
            }
        }
    }
}
