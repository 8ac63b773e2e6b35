/*
 * Plugs the BPEL module into the host tool. It supplies the module's name and icon, its option
 * panel and specification parser, and it moves two options between Settings and the static
 * BPELConstant fields. It also builds the example menu and lists the template names. ModuleName
 * serves as the Settings section for both options and as the module name handed to ShowModel, so
 * renaming it moves where options are stored. Each example menu item first opens an ExampleForm
 * and loads the example model only when that dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;
using PAT.Common;
using PAT.Common.GUI;
using PAT.Common.Ultility;
using PAT.Common.Ultility.ConfigSettings;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.GUI;
using PAT.BPEL.Utility;




namespace PAT.BPEL
{
    public sealed class ModuleFacade : ModuleFacadeBase
    {
        /// <summary>
        /// Button name that PerformButtonClick matches to open the service simulator; any other
        /// button is ignored.
        /// </summary>
        private const string Simulator = "Simulator";

        public ModuleFacade()
        {
        }

        public override string ModuleName
        {
            get
            {
                return "BPEL Model";
            }
        }

        public override Image ModuleIcon
        {
            get
            {
                // A new Bitmap is built from the embedded resource on every access; if the
                // resource is missing or cannot be decoded, the exception is caught and the shared
                // error image is returned instead.
                try
                {
                    Assembly a = Assembly.GetExecutingAssembly();
                    Stream s = a.GetManifestResourceStream("PAT.BPEL.bpel_orig.gif");
                    Bitmap b = new Bitmap(s);
                    return b;
                }
                catch (Exception)
                {
                    return Ultility.GetModuleImage("Error");
                }
            }
        }

        /// <summary>
        /// Adds nothing to the toolbar and does not use clickMethod.
        /// </summary>
        public override void ToolbarInitialize(ToolStrip toolStrip, Toolbar_Button_Click_Delegate clickMethod)
        {
        }

        public override void PerformButtonClick(string tabName, string button)
        {
            // Plain string equality, so the match is exact and case-sensitive.
            if (button == Simulator)
            {
                OpenServiceSimulatorWindow();
            }
        }

        /// <summary>
        /// 新开一个Service Simulator运行环境
        /// </summary>
        public void OpenServiceSimulatorWindow()
        {
            // The simulator opens only when a specification is loaded and it names at least one
            // process; otherwise the call does nothing. The form is shown modally, so the call
            // returns only after it is closed.
            if (this.Specification != null)
            {
                if ((this.Specification as Specification).GetProcessNames().Count > 0)
                {
                    ServiceSimulationForm ssForm = new ServiceSimulationForm(this.Specification as Specification);
                    ssForm.ShowDialog();
                }
            }
        }

        public override OptionPanelInterface GetOptionPanel()
        {
            // A new panel instance is made on each call.
            return new OptionPanel();
        }

        /// <summary>
        /// Builds this module's Specification from the model text, passing options and filePath
        /// through unchanged.
        /// </summary>
        protected override SpecificationBase InstanciateSpecification(string text, string options, string filePath)
        {
            return new Specification(text, options, filePath);
        }

        /// <summary>
        /// SimulationType is parsed by name ignoring case, so a stored "synthesis" matches
        /// Synthesis; a missing or empty setting falls back to Synthesis, and a name that matches
        /// no member makes Enum.Parse throw.
        /// </summary>
        public override void ReadConfiguration()
        {
            //Read user's selected option from Configuration file
            string value = Settings.GetOption(this.ModuleName, "SimulationType", "");
            //Set the user's selected option to the Constant class
            if (!string.IsNullOrEmpty(value))
                BPELConstant.Option_SimulationType = (Specification.SimulationType)(Enum.Parse(typeof(Specification.SimulationType), value, true));
            else
                BPELConstant.Option_SimulationType = PAT.BPEL.Specification.SimulationType.Synthesis;

            // The default is the text True, and only the exact text True counts as true;
            // WriteConfiguration stores bool.ToString output (True or False), so the value
            // round-trips, while a hand-edited "true" reads as false.
            BPELConstant.Option_IsDataAbstracted = Settings.GetOption(this.ModuleName, "IsDataAbstracted", true.ToString()) == "True";
        }

        /// <summary>
        /// Writes both options back under the same keys ReadConfiguration reads, as the enum member
        /// name and the bool text.
        /// </summary>
        public override void WriteConfiguration()
        {
            //Write the current option into the configuration file
            Settings.SetOption(this.ModuleName, "SimulationType", BPELConstant.Option_SimulationType.ToString());

            Settings.SetOption(this.ModuleName, "IsDataAbstracted", BPELConstant.Option_IsDataAbstracted.ToString());
        }

        #region ExampleMenualToolbarInitialize

        /// <summary>
        /// Adds one top-level item with the module icon, then the LTR Synthesis submenu before the
        /// Simple Example submenu, which is the order they appear in.
        /// </summary>
        public override void ExampleMenualToolbarInitialize(ToolStripMenuItem ExampleMenu)
        {
            ToolStripMenuItem BPELExample = new ToolStripMenuItem("BPEL Module Examples");
            // Reading ModuleIcon here loads a fresh bitmap from the resource.
            BPELExample.Image = ModuleIcon;
            ExampleMenu.DropDownItems.AddRange(new ToolStripItem[] { BPELExample });

            AddLTRCategory(BPELExample);
            AddSimpleExample(BPELExample);

        }

        /// <summary>
        /// Submenu items appear in call order: synchronous, asynchronous, assignment, if-else,
        /// while and pick examples.
        /// </summary>
        private void AddSimpleExample(ToolStripMenuItem ExampleMenu)
        {
            ToolStripMenuItem simple = new ToolStripMenuItem("Simple Example");
            simple.Name = "SimpleExampleMenu";
            ExampleMenu.DropDownItems.AddRange(new ToolStripItem[] {simple });
            AddSynchronousCommunication(simple);
            AddASynchronousCommunication(simple);
            AddAssignment(simple);
            AddIfElse(simple);
            AddWhile(simple);
            AddPick_OnMessage(simple);
        }

        /// <summary>
        /// Groups the three service examples, in travel, stock market, computer purchasing order.
        /// </summary>
        private void AddLTRCategory(ToolStripMenuItem ExampleMenu)
        {
            ToolStripMenuItem simple = new ToolStripMenuItem("LTR Synthesis");
            simple.Name = "LTRMenu";
            ExampleMenu.DropDownItems.AddRange(new ToolStripItem[] { simple });

            AddTravelBookingService(simple);
            AddStockMarketIndicesService(simple);
            AddComputerPurchasingService(simple);
        }

        /// <summary>
        /// Each Add method below follows one pattern: create the item, set its Name, attach its
        /// click handler and append it to the given menu.
        /// </summary>
        private void AddTravelBookingService(ToolStripMenuItem MyExample)
        {
            ToolStripMenuItem BPELModule = new ToolStripMenuItem("Travel Booking Service");
            BPELModule.Name = "travelBookingServiceToolStripMenuItem";
            BPELModule.Click += new EventHandler(travelBookingServiceToolStripMenuItem_Click);
            MyExample.DropDownItems.AddRange(new ToolStripItem[] { BPELModule });
        }

        /// <summary>
        /// Each click handler below shows the example's description form modally and passes the
        /// matching Examples model text to ShowModel under ModuleName only when the dialog returns
        /// OK; any other result loads nothing.
        /// </summary>
        private void travelBookingServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm ex = new ExampleForm(PATExample.TravelBookingService);
            if (ex.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.TravelBookingService(), ModuleName);
            }
        }

        private void AddComputerPurchasingService(ToolStripMenuItem MyExample)
        {
            ToolStripMenuItem BPELModule = new ToolStripMenuItem("Computer Purchasing Service");
            BPELModule.Name = "computerPurchasingServiceToolStripMenuItem";
            BPELModule.Click += new EventHandler(computerPurchasingServiceToolStripMenuItem_Click);
            MyExample.DropDownItems.AddRange(new ToolStripItem[] { BPELModule });
        }

        private void computerPurchasingServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm ex = new ExampleForm(PATExample.ComputerPurchasingService);
            if (ex.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.ComputerPurchasingService(), ModuleName);
            }
        }

        private void AddStockMarketIndicesService(ToolStripMenuItem MyExample)
        {
            ToolStripMenuItem BPELModule = new ToolStripMenuItem("Stock Market Indices Service");
            BPELModule.Name = "stockMarketIndicesServiceToolStripMenuItem";
            BPELModule.Click += new EventHandler(stockMarketIndicesServiceToolStripMenuItem_Click);
            MyExample.DropDownItems.AddRange(new ToolStripItem[] { BPELModule });
        }

        private void stockMarketIndicesServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm ex = new ExampleForm(PATExample.StockMarketIndicesService);
            if (ex.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.StockMarketIndicesService(), ModuleName);
            }
        }

        private void AddAssignment(ToolStripMenuItem MyExample)
        {
            ToolStripMenuItem BPELModule = new ToolStripMenuItem("Assignment");
            BPELModule.Name = "assignmentToolStripMenuItem";
            BPELModule.Click += new EventHandler(assignmentToolStripMenuItem_Click);
            MyExample.DropDownItems.AddRange(new ToolStripItem[] { BPELModule });
        }

        private void assignmentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm ex = new ExampleForm(PATExample.Assignment);
            if (ex.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.Assignment(), ModuleName);
            }
        }

        private void AddSynchronousCommunication(ToolStripMenuItem MyExample)
        {
            ToolStripMenuItem synchronousCommunication = new ToolStripMenuItem("Synchronous Communication");
            synchronousCommunication.Name = "synchronousCommunicationToolStripMenuItem";
            synchronousCommunication.Click += new EventHandler(synchronousCommunicationToolStripMenuItem_Click);
            MyExample.DropDownItems.AddRange(new ToolStripItem[] { synchronousCommunication });
        }

        private void synchronousCommunicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm ex = new ExampleForm(PATExample.SynchronousCommunication);
            if (ex.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.SynchronousCommunication(), ModuleName);
            }
        }

        private void AddASynchronousCommunication(ToolStripMenuItem MyExample)
        {
            ToolStripMenuItem aSynchronousCommunication = new ToolStripMenuItem("ASynchronous Communication");
            aSynchronousCommunication.Name = "aSynchronousCommunicationToolStripMenuItem";
            aSynchronousCommunication.Click += new EventHandler(aSynchronousCommunicationToolStripMenuItem_Click);
            MyExample.DropDownItems.AddRange(new ToolStripItem[] { aSynchronousCommunication });
        }

        private void aSynchronousCommunicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm ex = new ExampleForm(PATExample.ASynchronousCommunication);
            if (ex.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.ASynchronousCommunication(), ModuleName);
            }
        }

        private void AddIfElse(ToolStripMenuItem MyExample)
        {
            ToolStripMenuItem ifElse = new ToolStripMenuItem("IfElse");
            ifElse.Name = "ifElseToolStripMenuItem";
            ifElse.Click += new EventHandler(ifElseToolStripMenuItem_Click);
            MyExample.DropDownItems.AddRange(new ToolStripItem[] { ifElse });
        }

        private void AddWhile(ToolStripMenuItem MyExample)
        {
            ToolStripMenuItem while_ = new ToolStripMenuItem("While");
            while_.Name = "whileToolStripMenuItem";
            while_.Click += new EventHandler(whileToolStripMenuItem_Click);
            MyExample.DropDownItems.AddRange(new ToolStripItem[] { while_ });
        }

        private void AddPick_OnMessage(ToolStripMenuItem MyExample)
        {
            ToolStripMenuItem pick_OnMessage = new ToolStripMenuItem("Pick_OnMessage");
            pick_OnMessage.Name = "pick_OnMessageToolStripMenuItem";
            pick_OnMessage.Click += new EventHandler(pick_OnMessageToolStripMenuItem_Click);
            MyExample.DropDownItems.AddRange(new ToolStripItem[] { pick_OnMessage });
        }

        private void pick_OnMessageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm ex = new ExampleForm(PATExample.Pick_OnMessage);
            if (ex.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.Pick_OnMessage(), ModuleName);
            }
        }

        private void whileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm ex = new ExampleForm(PATExample.While);
            if (ex.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.While(), ModuleName);
            }
        }

        private void ifElseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm ex = new ExampleForm(PATExample.IfElse);
            if (ex.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.IfElse(), ModuleName);
            }
        }

        /// <summary>
        /// 配置模板库
        /// </summary>
        public override List<string> GetTemplateTypes()
        {
            // These two categories are the only type strings GetTemplateNames recognizes.
            return new List<string> {
                "Assertions",
                "Others"
            };
        }
        
        /// <summary>
        /// Maps each template key to its display text in a list sorted by key; an unrecognized type
        /// yields an empty list.
        /// </summary>
        public override SortedList<string, string> GetTemplateNames(string type)
        {
            SortedList<string, string> sl = new SortedList<string, string>();

            if (type == "Assertions")
            {
                sl.Add("Deadlock Checking", "Deadlock Checking");
                sl.Add("LTL Checking", "Linear Temparal Logic (LTL) Checking");
                sl.Add("Reachability Checking", "Reachability Checking");
                sl.Add("Refinement Checking", "Refinement Checking");
            }
            else if (type == "Others")
            {
                sl.Add("Linearizability Checking", "Linearizability Checking");
            }

            return sl;
        }

        /// <summary>
        /// The builder is never appended to, so every templateName yields an empty string.
        /// </summary>
        public override string GetTemplateModel(string templateName)
        {
            StringBuilder sb = new StringBuilder();

            return sb.ToString();
        }

        #endregion

    }
}
