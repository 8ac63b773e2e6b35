using PAT.BPEL;
using PAT.Common.Classes.Ultility;
using Xunit;

namespace PAT.Tests.BPEL
{
    [Collection("Constraint")]
    public class AssertionLanguageTests
    {
        static Specification Parse(string assertion)
        {
            return new Specification("<BPL><Files/><Assertion><![CDATA[" + assertion + "]]></Assertion></BPL>");
        }

        [Fact]
        public void DefinesFillConstantsAndConditionsFaultsNameTheirCause()
        {
            Specification spec = Parse("#define N 3; // constant\n#define goal x > N && !done;");
            Assert.Equal("3", spec.GlobalConstantDatabase["N"].ToString());
            Assert.Equal("x > 3 && !done", spec.DeclarationDatabase["goal"].ToString());
            Assert.Contains("Process 'A' is not defined", Assert.Throws<ParsingException>(() => Parse("#assert 'A' deadlockfree;")).Message);
            Assert.Contains("'deadlock'", Assert.Throws<ParsingException>(() => Parse("#assert 'A' deadlock;")).Message);
        }
    }
}
