/*
 * Runs whole BPEL example models through ModuleFacade parsing and verification and checks the text
 * of the first assertion's result. FirstVerdict sets the static simulation-type and
 * data-abstraction options, runs the first assertion on its first listed engine and restores the
 * defaults in finally, so later tests see the defaults even after a failure. Other tests check the
 * stipulated response time limit against a slow process and round-trip the options through a
 * settings file.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Web.Services.Description;
using PAT.BPEL;
using PAT.BPEL.Utility;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Ultility.ConfigSettings;
using Xunit;
using SimulationType = PAT.BPEL.Specification.SimulationType;

namespace PAT.Tests.BPEL
{
    /// <summary>
    /// The options changed here are static, so this class shares a collection with the other tests
    /// that change static state, and they never run in parallel.
    /// </summary>
    [Collection("Constraint")]
    public class ExampleTests
    {
        // Mono: the first WSDL read in a test's AppDomain puts in a configuration system that has
        // lost the test assembly's appSettings (the stipulated response times); put the client one back.
        static ExampleTests()
        {
            // Reading any WSDL in the static constructor makes the configuration replacement
            // happen before any test runs, so the restore below is not undone by a later read.
            ServiceDescription.Read(Path.Combine(BPELConstant.BPELExamplePath, "Assignment", "Assignment.wsdl"));
            Type client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            // The internal client configuration type is created through its non-public constructor
            // and stored in the private static field; if that field does not exist on the runtime,
            // ?. skips the assignment.
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, Activator.CreateInstance(client, true));
        }

        /// <summary>
        /// Each row names an Examples method returning model text; Synthesis rows expect a Z3
        /// constraint over response time parameters, and Verification rows expect VALID or NOT
        /// valid.
        /// </summary>
        [Theory]
        [InlineData("TravelBookingService", SimulationType.Synthesis, true, "(<= (+ t_flight t_hotel) 1000.0)")]
        [InlineData("StockMarketIndicesService", SimulationType.Synthesis, true, "(<= (+ t_market t_currency) 800.0)")]
        [InlineData("ComputerPurchasingService", SimulationType.Synthesis, true, "(<= (+ t_inventory t_payment) 1200.0)")]
        [InlineData("SynchronousCommunication", SimulationType.Verification, true, "is VALID")]
        [InlineData("ASynchronousCommunication", SimulationType.Verification, true, "is VALID")]
        [InlineData("Assignment", SimulationType.Verification, true, "is VALID")]
        [InlineData("IfElse", SimulationType.Verification, true, "is NOT valid")]
        [InlineData("While", SimulationType.Verification, false, "is VALID")]
        [InlineData("Pick_OnMessage", SimulationType.Verification, true, "is VALID")]
        public void ExampleParsesAndItsFirstAssertionVerifies(string example, SimulationType type, bool abstracted, string expected)
        {
            // The example is found by name through reflection, so each InlineData name must match
            // a public static parameterless method of Examples.
            Assert.Contains(expected, FirstVerdict((string)typeof(Examples).GetMethod(example).Invoke(null, null), type, abstracted));
        }

        /// <summary>The result of the model's first assertion, by its first engine, under the options given.</summary>
        internal static string FirstVerdict(string model, SimulationType type, bool abstracted)
        {
            BPELConstant.Option_SimulationType = type;
            BPELConstant.Option_IsDataAbstracted = abstracted;
            try
            {
                SpecificationBase spec = new ModuleFacade().ParseSpecification(model, "", "");
                AssertionBase assertion = spec.AssertionDatabase.Values.First();
                // Picking the first engine of the first admissible behavior makes the run
                // independent of any engine selected elsewhere.
                assertion.SelectedEngineName = assertion.ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines[0];
                assertion.RunVerification();
                return assertion.GetResultString();
            }
            finally
            {
                BPELConstant.Option_SimulationType = BPELConstant.DefaultOption_SimulationType;
                BPELConstant.Option_IsDataAbstracted = BPELConstant.DefaultOption_IsDataAbstracted;
            }
        }

        /// <summary>
        /// The limit must be the stipulated one (Slow: 50 ms in App.config); one below the process's
        /// fixed 100 ms wait can't be met.
        /// </summary>
        [Fact]
        public void ResponseTimeLimitIsTheStipulatedOneAndMayBeUnreachable()
        {
            // The model's limit 999 no longer matches the stipulated 1000, so parsing fails with a
            // message naming the stipulated value.
            string model = Examples.TravelBookingService().Replace("responseTime<= 1000", "responseTime<= 999");
            Exception e = Assert.ThrowsAny<Exception>(() => new ModuleFacade().ParseSpecification(model, "", ""));
            Assert.Contains("StipulatedRTDatabase:1000", e.Message);

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BPEL", "Slow.bpel");
            // The Slow process is wrapped in a BPEL document; SecurityElement.Escape makes the
            // path and file text safe inside XML, and &lt; is the escaped < of <=.
            string slow = FirstVerdict("<BPEL><Files><File Path=\"" + SecurityElement.Escape(path) + "\">" + SecurityElement.Escape(File.ReadAllText(path))
                + "</File></Files><Assertion>#assert 'Slow'.r with responseTime&lt;= 50;</Assertion></BPEL>", SimulationType.Synthesis, true);
            // A last result line of false means no parameter values meet the 50 ms limit.
            Assert.EndsWith(Environment.NewLine + "false", slow.TrimEnd());
        }

        [Fact]
        public void OptionsSurviveWriteAndRead()
        {
            // A temporary file keeps the written options away from any real settings file.
            Settings.FilePath = Path.GetTempFileName();
            ModuleFacade facade = new ModuleFacade();
            BPELConstant.Option_SimulationType = SimulationType.Verification;
            BPELConstant.Option_IsDataAbstracted = false;
            facade.WriteConfiguration();
            BPELConstant.Option_SimulationType = SimulationType.Synthesis;
            BPELConstant.Option_IsDataAbstracted = true;
            // A new facade reads the values back, so they come from the file and not from the
            // instance that wrote them.
            new ModuleFacade().ReadConfiguration();
            Assert.Equal(SimulationType.Verification, BPELConstant.Option_SimulationType);
            Assert.False(BPELConstant.Option_IsDataAbstracted);
            File.WriteAllText(Settings.FilePath, "");
            // After an empty file is read, the options become Synthesis with data abstraction on,
            // replacing the Verification and false just read.
            facade.ReadConfiguration();
            Assert.Equal(SimulationType.Synthesis, BPELConstant.Option_SimulationType);
            Assert.True(BPELConstant.Option_IsDataAbstracted);
        }
    }
}
