/*
 * Checks that each bundled example generator yields a model that parses and whose first stored
 * assertion gets the expected verdict with the default engine. It also checks that the module
 * facade adds a Timed Automata Examples menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PAT.Common.Classes.ModuleInterface;
using PAT.TA;
using PAT.TA.LTS;
using PAT.TA.Ultility.Examples;
using Xunit;

namespace PAT.Tests.TA
{
    public class ExampleTests
    {
        /// <summary>
        /// Func delays generating each model text until its theory case runs, so a generator that
        /// throws affects only its own case.
        /// </summary>
        static readonly Dictionary<string, Func<string>> Models = new Dictionary<string, Func<string>>
        {
            { "Bridge", () => Examples.Bridge(2) },
            { "Fischer", () => Examples.LoadFischerProtocol(2, 4) },
            { "FDDI", () => Examples.LoadFDDIProtocol(2) },
            { "Railway", () => Examples.LoadRailwayControlSystem(2) },
            { "CSMACD", () => Examples.LoadCSMACD_TA(2) },
            { "TwoStates", () => ExamplesForBDD.TwoStates(2, 9, 12) },
            { "BoxSorterUnit", () => Examples.BoxSorterUnit() },
            { "LynchShavit", () => Examples.Lynch_mahata(2) },
            { "TwoDoors", () => Examples.TwoDoors() },
            { "TTA", () => Examples.TTAProtocal(2) }
        };

        [Theory]
        [InlineData("Bridge", "NOT valid")]
        [InlineData("Fischer", "NOT valid")]
        [InlineData("FDDI", "NOT valid")]
        [InlineData("Railway", "NOT valid")]
        [InlineData("CSMACD", "VALID")]
        [InlineData("TwoStates", "NOT valid")]
        [InlineData("BoxSorterUnit", "NOT valid")]
        [InlineData("LynchShavit", "NOT valid")]
        [InlineData("TwoDoors", "NOT valid")]
        [InlineData("TTA", "NOT valid")]
        public void ExampleParsesAndItsFirstAssertionVerifies(string example, string verdict)
        {
            // Only the first assertion in the database's enumeration order is verified.
            AssertionBase assertion = new Specification(Models[example](), "", "").AssertionDatabase.Values.First();
            assertion.SelectedEngineName = assertion.ModelCheckingOptions.AddimissibleBehaviors[0].VerificationEngines[0];
            assertion.RunVerification();
            // The verdict is matched in its full sentence form, such as "is VALID." or "is NOT
            // valid.".
            Assert.Contains("is " + verdict + ".", assertion.GetResultString());
        }

        [Fact]
        public void FacadeAddsTheEightExamples()
        {
            ToolStripMenuItem menu = new ToolStripMenuItem("Examples");
            new ModuleFacade().ExampleMenualToolbarInitialize(menu);
            // The facade's submenu is expected as the first drop-down item of the menu passed in.
            // Its entry count is checked on its own, apart from the ten generators above.
            ToolStripMenuItem ta = (ToolStripMenuItem)menu.DropDownItems[0];
            Assert.Equal("Timed Automata Examples", ta.Text);
            Assert.Equal(8, ta.DropDownItems.Count);
        }
    }
}
