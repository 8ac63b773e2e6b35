/*
 * Runs the facade's templates through verification and steps the simulator from an initial
 * configuration. Every assertion of four templates must come out VALID with its first engine, and
 * the reachability witness is checked. A two-instance model is then stepped from its initial
 * configuration.
 */
using System.Collections.Generic;
using System.Linq;
using PAT.Common.Classes.ModuleInterface;
using PAT.TA;
using Xunit;

namespace PAT.Tests.TA
{
    public class StartTests
    {
        [Fact]
        public void TemplatesVerifyAsTheirCommentsSay()
        {
            ModuleFacade facade = new ModuleFacade();
            // Refinement Checking is left out, since its template parses with no assertions.
            foreach (string template in new[] { "Deadlock Checking", "LTL Checking", "Reachability Checking", "Linearizability Checking" })
            {
                foreach (AssertionBase assertion in facade.ParseSpecification(facade.GetTemplateModel(template), "", "").AssertionDatabase.Values)
                {
                    assertion.SelectedEngineName = assertion.ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines[0];
                    assertion.RunVerification();
                    Assert.Equal(VerificationResultType.VALID, assertion.VerificationOutput.VerificationResult);
                }
            }
            // The reachability witness takes b ten times; each b adds one to x, and the goal is x
            // == 10.
            Assert.Contains("<init -> b -> b -> b -> b -> b -> b -> b -> b -> b -> b>", facade.ParseSpecification(facade.GetTemplateModel("Reachability Checking"), "", "")
                .AssertionDatabase.Values.Select(a => { a.RunVerification(); return a.GetResultString(); }).Single());
        }

        [Fact]
        public void SimulationStepsFromTheInitialConfiguration()
        {
            ModuleFacade facade = new ModuleFacade();
            // The two P instances share v. Each a resets that instance's own x and adds one to v.
            SpecificationBase spec = facade.ParseSpecification("<TA><Declaration>var v = 0; process P $(x) { state p0 init inv(x &lt;= 3); state p1; " +
                "trans p0 -> p1 { event a; clockguard x &gt;= 1; program { v = v + 1; } reset x; } } System = P() ||| P();</Declaration></TA>", "", "");
            ConfigurationBase init = spec.SimulationInitialization("System");
            Assert.Equal("init", init.Event);
            // Each instance appears on its own P@p0 line.
            Assert.Equal(2, init.ToString().Split('\n').Count(line => line.Trim() == "P@p0"));
            List<ConfigurationBase> next = init.MakeOneMove().ToList();
            Assert.Equal(new[] { "a", "a" }, next.Select(c => c.Event));
            // After one a, only the other instance's a remains, and it brings v to 2.
            string after = next[0].MakeOneMove().Single().ToString();
            Assert.Contains("v = 2", after);
            Assert.Contains("P@p1", after);
        }
    }
}
