using PAT.Common.Classes.ModuleInterface;
using PAT.TA.Assertions;

namespace PAT.TA.LTS
{
    public partial class Specification
    {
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
                    assertion = new TAAssertionTA(process, PropertyDefinitionDatabase[argument], 0);
                    break;
            }
        }
    }
}
