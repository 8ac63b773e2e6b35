/*
 * Builds the assertion for a named property as a TAAssertionTA over the process, looking the
 * property up in PropertyDefinitionDatabase.
 */
using PAT.Common.Classes.ModuleInterface;
using PAT.TA.Assertions;

namespace PAT.TA.LTS
{
    public partial class Specification
    {
        partial void CreatePropertyAssertion(TimedAutomata process, string property, ref AssertionBase assertion)
        {
            assertion = new TAAssertionTA(process, PropertyDefinitionDatabase[property], 0);
        }
    }
}
