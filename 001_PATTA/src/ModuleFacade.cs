/*
 * Plugs a timed-automata module into a host built on ModuleFacadeBase: it names the module, turns
 * specification text into a Specification, adds an examples submenu, and supplies starter models
 * for a new-model editor. Each example menu item opens an ExampleForm when clicked, and only after
 * the user confirms does it build model text from the Examples or ExamplesForBDD helpers and pass
 * it, with ModuleName, to the inherited ShowModel. The template methods form a chain:
 * GetTemplateTypes gives category strings, GetTemplateNames maps a category to name/description
 * pairs, and GetTemplateModel maps a chosen name to an XML LTS document built line by line. The
 * class keeps no fields; the menu items' Click subscriptions are its only lasting links. The
 * template names must match the literal strings that GetTemplateModel compares against.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using PAT.Common;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.GUI;
using PAT.TA.LTS;
using PAT.TA.Ultility.Examples;


namespace PAT.TA
{
    /// <summary>
    /// Sealed facade that the host reaches through the ModuleFacadeBase overrides; every member
    /// below either overrides a base member or is a private helper for the examples menu.
    /// </summary>
    public sealed class ModuleFacade : ModuleFacadeBase
    {
        /// <summary>
        /// The same literal is passed as the second argument of every ShowModel call below, so
        /// changing it changes how every example model is labelled when shown.
        /// </summary>
        public override string ModuleName
        {
            get
            {
                return "Timed Automata";
            }
        }

        /// <summary>
        /// Hands the raw text, option string and file path to the Specification constructor
        /// unchanged; any parsing or validation happens there, not here.
        /// </summary>
        protected override SpecificationBase InstanciateSpecification(string text, string options, string filePath)
        {
            return new Specification(text, options, filePath);
        }

        /// <summary>
        /// Always returns an empty string, so this module contributes no LaTeX output.
        /// </summary>
        public override string PrintLaTexString()
        {
            return "";
        }

        #region Example User Control

        /// <summary>
        /// Builds one "Timed Automata Examples" submenu under the host's example menu and fills it;
        /// the order of the Add calls below is the order the entries appear in the dropdown.
        /// </summary>
        public override void ExampleMenualToolbarInitialize(ToolStripMenuItem ExampleMenu)
        {
            // The submenu is created and attached to ExampleMenu before any entries are added, so
            // the helpers below always add to an item that is already in the menu tree.
            ToolStripMenuItem TAExampleMenu = new ToolStripMenuItem("Timed Automata Examples");
            // ModuleIcon is inherited, so the submenu shows the same icon as the rest of the
            // module.
            TAExampleMenu.Image = ModuleIcon;
            ExampleMenu.DropDownItems.AddRange(new ToolStripItem[] { TAExampleMenu });
            
            // Eight entries are added here; AddTwoDoors and AddTTAProtocal follow the same pattern
            // but are not among these calls, so their items are not created by this method.
            AddBridgeCrossing(TAExampleMenu);
            AddFischerProtocol(TAExampleMenu);
            AddFDDIProtocol(TAExampleMenu);
            AddRailwayControlSystem(TAExampleMenu);
            AddCSMACDProtocol(TAExampleMenu);
            AddTwoStates(TAExampleMenu);
            AddBoxSorterUnit(TAExampleMenu);
            AddLynch_mahata(TAExampleMenu);
        }

        /// <summary>
        /// Creates the bridge-crossing entry and wires its Click event; the Name set here is an
        /// identifier only and does not affect the visible text, which comes from the constructor
        /// argument.
        /// </summary>
        private void AddBridgeCrossing(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem BridgeCrossingToolStripMenuItem = new ToolStripMenuItem("Bridge Crossing Problem");
            BridgeCrossingToolStripMenuItem.Name = "CabbageToolStripMenuItem";
            // The handler is attached once, at menu construction, so each click runs
            // BridgeCrossingToolStripMenuItem_Click exactly once per click.
            BridgeCrossingToolStripMenuItem.Click += new System.EventHandler(BridgeCrossingToolStripMenuItem_Click);
            TAExample.DropDownItems.AddRange(new ToolStripItem[] {BridgeCrossingToolStripMenuItem});
        }

        /// <summary>
        /// Shows the example dialog modally and builds the bridge model only when it closes with
        /// OK; any other result leaves the current model untouched.
        /// </summary>
        void BridgeCrossingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The PATExample value passed to the form selects what the dialog shows for this
            // example; the form itself is created anew on each click, so no dialog state carries
            // over between clicks.
            ExampleForm exampleForm = new ExampleForm(PATExample.BridgeCrossingActualisation);
            // ShowDialog blocks until the dialog closes, so Number is read only after the user has
            // finished with it.
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {
                // Number from the dialog is the only user-chosen input; the generated model text
                // goes straight to ShowModel.
                ShowModel(Examples.Bridge(exampleForm.Number), ModuleName);    
            }
        }


        /// <summary>
        /// Same pattern as the bridge entry, but uses DropDownItems.Add with a single item instead
        /// of AddRange with a one-element array; both append to the end of the submenu.
        /// </summary>
        private void AddFischerProtocol(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem FischersProtocolToolStripMenuItem = new ToolStripMenuItem("Fischer Protocol");
            FischersProtocolToolStripMenuItem.Name = "FischerProtocolToolStripMenuItem";
            FischersProtocolToolStripMenuItem.Click += new System.EventHandler(this.fischersProtocolToolStripMenuItem_Click);
            TAExample.DropDownItems.Add(FischersProtocolToolStripMenuItem);
        }

        /// <summary>
        /// Fischer example handler; on OK it builds the model with the user's Number plus a fixed
        /// second argument.
        /// </summary>
        private void fischersProtocolToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm exampleForm = new ExampleForm(PATExample.MutualExclusionWithClock_Fischer);
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {  
                // The second argument, 4, is a constant here and is not taken from the dialog, so
                // the user cannot change it from this menu.
                ShowModel(Examples.LoadFischerProtocol(exampleForm.Number, 4), ModuleName);
            }
        }

        /// <summary>
        /// Registers the FDDI entry; the visible text is the long name, the Name property a
        /// separate identifier.
        /// </summary>
        private void AddFDDIProtocol(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem FDDIProtocolToolStripMenuItem = new ToolStripMenuItem("Fiber Distributed Data Interface (FDDI)");
            FDDIProtocolToolStripMenuItem.Name = "FDDIToolStripMenuItem";
            FDDIProtocolToolStripMenuItem.Click += new System.EventHandler(this.fDDIToolStripMenuItem_Click);
            TAExample.DropDownItems.AddRange(new ToolStripItem[] { FDDIProtocolToolStripMenuItem });
        }

        /// <summary>
        /// On OK, builds the FDDI model from the dialog's Number; cancelling does nothing.
        /// </summary>
        private void fDDIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm exampleForm = new ExampleForm(PATExample.FDDIProtocol_TA);
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.LoadFDDIProtocol(exampleForm.Number), ModuleName);
            }
        }

        /// <summary>
        /// Registers the railway control system entry in the submenu, after FDDI given the call
        /// order above.
        /// </summary>
        private void AddRailwayControlSystem(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem RailwayControlSystemToolStripMenuItem = new ToolStripMenuItem("Railway Control System");
            RailwayControlSystemToolStripMenuItem.Name = "RailwayControlSystemToolStripMenuItem";
            RailwayControlSystemToolStripMenuItem.Click += new System.EventHandler(this.railwayControlSystemToolStripMenuItem_Click);
            TAExample.DropDownItems.AddRange(new ToolStripItem[] { RailwayControlSystemToolStripMenuItem });
        }

        /// <summary>
        /// On OK, builds the railway model from the dialog's Number and shows it under ModuleName.
        /// </summary>
        private void railwayControlSystemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm exampleForm = new ExampleForm(PATExample.RailwayControlSystem_TA);
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.LoadRailwayControlSystem(exampleForm.Number), ModuleName);
            }
        }

        /// <summary>
        /// Registers the CSMACD entry; the local variable name differs from the Name property,
        /// which only the latter exposes to the menu.
        /// </summary>
        private void AddCSMACDProtocol(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem CSMACDProtocolTA = new ToolStripMenuItem("CSMACD Protocol");
            CSMACDProtocolTA.Name = "CSMACDProtocolToolStripMenuItem";
            CSMACDProtocolTA.Click += new System.EventHandler(this.CSMACDProtocolToolStripMenuItem_Click);
            TAExample.DropDownItems.AddRange(new ToolStripItem[] { CSMACDProtocolTA });
        }

        /// <summary>
        /// On OK, passes the dialog's Number to LoadCSMACD_TA and shows the resulting text.
        /// </summary>
        private void CSMACDProtocolToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm exampleForm = new ExampleForm(PATExample.CSMACDProtocol_TA);
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.LoadCSMACD_TA(exampleForm.Number), ModuleName);
            }
        }

        /// <summary>
        /// Registers the TwoStates entry, whose handler draws on ExamplesForBDD rather than
        /// Examples.
        /// </summary>
        private void AddTwoStates(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem twoStatesToolStrip = new ToolStripMenuItem("TwoStates");
            twoStatesToolStrip.Name = "twoStatesToolStrip";
            twoStatesToolStrip.Click += new System.EventHandler(this.twoStatesToolStrip_Click);
            TAExample.DropDownItems.AddRange(new ToolStripItem[] { twoStatesToolStrip });
        }

        /// <summary>
        /// On OK, builds the TwoStates model from ExamplesForBDD using the dialog's Number.
        /// </summary>
        private void twoStatesToolStrip_Click(object sender, EventArgs e)
        {
            ExampleForm exampleForm = new ExampleForm(PATExample.TwoStates_TA);
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {
                // Only the first argument comes from the dialog; 9 and 12 are fixed here and
                // passed unchanged on every click.
                ShowModel(ExamplesForBDD.TwoStates(exampleForm.Number, 9, 12), ModuleName);
            }
        }

        /// <summary>
        /// Registers the BoxSorterUnit entry, seventh in the submenu.
        /// </summary>
        private void AddBoxSorterUnit(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem boxSorterUnitToolStrip = new ToolStripMenuItem("BoxSorterUnit");
            boxSorterUnitToolStrip.Name = "BoxSorterUnitToolStrip";
            boxSorterUnitToolStrip.Click += new System.EventHandler(this.boxSorterUnitToolStrip_Click);
            TAExample.DropDownItems.AddRange(new ToolStripItem[] {boxSorterUnitToolStrip});
        }

        /// <summary>
        /// The dialog is still shown and must return OK, but its Number is not read, so the user's
        /// choice there does not change the model.
        /// </summary>
        private void boxSorterUnitToolStrip_Click(object sender, EventArgs e)
        {
            ExampleForm exampleForm = new ExampleForm(PATExample.BoxSorterUnit);
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {
                // BoxSorterUnit takes no arguments, so every confirmed click shows the same model
                // text.
                ShowModel(Examples.BoxSorterUnit(), ModuleName);    
            }
        }

        /// <summary>
        /// Builds and wires a TwoDoors entry on the given menu in the same way as the others; it
        /// adds nothing until some caller invokes it.
        /// </summary>
        private void AddTwoDoors(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem twoDoorsToolStrip = new ToolStripMenuItem("TwoDoors");
            twoDoorsToolStrip.Name = "TwoDoorsToolStrip";
            twoDoorsToolStrip.Click += new System.EventHandler(this.twoDoorsToolStrip_Click);
            TAExample.DropDownItems.AddRange(new ToolStripItem[] { twoDoorsToolStrip });
        }

        /// <summary>
        /// Like the BoxSorterUnit handler, it requires OK from the dialog but ignores Number and
        /// shows a fixed model.
        /// </summary>
        private void twoDoorsToolStrip_Click(object sender, EventArgs e)
        {
            ExampleForm exampleForm = new ExampleForm(PATExample.TwoDoors);
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {
                // TwoDoors takes no arguments, so repeated confirmed clicks produce the same text.
                ShowModel(Examples.TwoDoors(), ModuleName);    
            }
        }

        /// <summary>
        /// Registers the entry labelled as the Lynch-Shavit mutual exclusion example, last in the
        /// submenu; the helper it calls is Examples.Lynch_mahata.
        /// </summary>
        private void AddLynch_mahata(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem Lynch_mahataToolStripMenuItem = new ToolStripMenuItem("Lynch-Shavit Mutual Exclusion");
            Lynch_mahataToolStripMenuItem.Name = "Lynch_mahataToolStripMenuItem";
            Lynch_mahataToolStripMenuItem.Click += new System.EventHandler(this.Lynch_mahataToolStripMenuItem_Click);
            TAExample.DropDownItems.AddRange(new ToolStripItem[] { Lynch_mahataToolStripMenuItem });
        }

        /// <summary>
        /// On OK, builds the model from the dialog's Number through Examples.Lynch_mahata.
        /// </summary>
        private void Lynch_mahataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm exampleForm = new ExampleForm(PATExample.Lynch_mahata_TA);
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.Lynch_mahata(exampleForm.Number), ModuleName);
            }
        }

        /// <summary>
        /// Builds a TTA entry with the same wiring pattern; like AddTwoDoors, it only takes effect
        /// if a caller invokes it with a menu.
        /// </summary>
        private void AddTTAProtocal(ToolStripMenuItem TAExample)
        {
            ToolStripMenuItem TTAProtocalToolStripMenuItem = new ToolStripMenuItem("TTA Protocal");
            TTAProtocalToolStripMenuItem.Name = "TTAProtocalToolStripMenuItem";
            TTAProtocalToolStripMenuItem.Click += new System.EventHandler(this.TTAProtocalToolStripMenuItem_Click);
            TAExample.DropDownItems.AddRange(new ToolStripItem[] { TTAProtocalToolStripMenuItem });
        }

        /// <summary>
        /// On OK, passes the dialog's Number to Examples.TTAProtocal and shows the result.
        /// </summary>
        private void TTAProtocalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExampleForm exampleForm = new ExampleForm(PATExample.TTAProtocal_TA);
            if (exampleForm.ShowDialog() == DialogResult.OK)
            {
                ShowModel(Examples.TTAProtocal(exampleForm.Number), ModuleName);
            }
        }

        #endregion


        #region NewEdit

        /// <summary>
        /// Returns a new list on each call, so callers may modify it without affecting later calls;
        /// the two strings here are the only type values GetTemplateNames recognises.
        /// </summary>
        public override List<string> GetTemplateTypes()
        {
            List<string> list = new List<string>();
            list.Add("Assertions");
            list.Add("Others");
            return list;
        }

        /// <summary>
        /// Keys are the short template names that GetTemplateModel compares against, values are
        /// display descriptions; SortedList orders entries by key, so the Add order here does not
        /// fix the order callers see.
        /// </summary>
        public override SortedList<string, string> GetTemplateNames(string type)
        {
            SortedList<string, string> list = new SortedList<string, string>();
            // Comparison is exact and case-sensitive; any other type, including null, skips both
            // branches and returns an empty list.
            if (type == "Assertions")
            {
                // SortedList.Add throws on a duplicate key, so each key in one branch must be
                // unique.
                list.Add("Deadlock Checking", "Deadlock Checking");
                list.Add("LTL Checking", "Linear Temparal Logic (LTL) Checking");
                list.Add("Reachability Checking", "Reachability Checking");
                list.Add("Refinement Checking", "Refinement Checking");
            }
            else if (type == "Others")
            {
                // This key has no branch of its own in GetTemplateModel, so choosing it yields the
                // single-process skeleton from the final else.
                list.Add("Linearizability Checking", "Linearizability Checking");
            }
            // The list may be empty, as noted above for unknown types.
            return list;
        }

        /// <summary>
        /// Returns a complete XML LTS document for the named template; names are matched with exact
        /// string equality, and anything unmatched, null included, falls to the minimal skeleton.
        /// </summary>
        public override string GetTemplateModel(string templateName)
        {
            // Every line is added with AppendLine, which appends Environment.NewLine, so the
            // returned text ends with a line break and uses the platform's line endings.
            StringBuilder sb = new StringBuilder();
            // Deadlock template: P moves from State 1 to State 2 on event a and has no link out of
            // State 2, while Q has a single self-loop on b.
            if (templateName == "Deadlock Checking")
            {
                sb.AppendLine("<LTS>");
                // System runs P and Q with the ||| operator; both processes are defined in the
                // Processes section below with no parameters, matching the empty Parameter
                // attributes.
                sb.AppendLine("  <Declaration>System = P() ||| Q();");
                // The assertion sits inside the Declaration element, so the closing tag is on the
                // same line as the assert.
                sb.AppendLine("#assert System() deadlockfree;</Declaration>");
                sb.AppendLine("  <Processes>"); 
                // Each Process element carries a Name that must match the process calls in the
                // declaration above, here P and Q.
                sb.AppendLine("    <Process Name=\"P\" Parameter=\"\" Zoom=\"1\">"); 
                sb.AppendLine("      <States>"); 
                // Init="True" marks State 1 as P's starting state; each process in these templates
                // has exactly one state with Init set to True.
                sb.AppendLine("        <State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"1\" Y=\"1\" Width=\"0.2\" />"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"0.9\" Y=\"1.3\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("        <State Name=\"State 2\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"2.3\" Y=\"1\" Width=\"0.2\" />"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"2.2\" Y=\"1.3\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("      </States>"); 
                // The single link in P is the only way out of State 1, and State 2 has no link of
                // its own.
                sb.AppendLine("      <Links>"); 
                sb.AppendLine("        <Link>"); 
                sb.AppendLine("          <From>State 1</From>"); 
                sb.AppendLine("          <To>State 2</To>"); 
                sb.AppendLine("          <Select></Select>"); 
                sb.AppendLine("          <Event>a</Event>"); 
                sb.AppendLine("          <ClockGuard>"); 
                sb.AppendLine("          </ClockGuard>"); 
                sb.AppendLine("          <Guard>"); 
                sb.AppendLine("          </Guard>"); 
                sb.AppendLine("          <Program>"); 
                sb.AppendLine("          </Program>"); 
                sb.AppendLine("          <ClockReset>"); 
                sb.AppendLine("          </ClockReset>"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"1.6\" Y=\"0.9\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </Link>"); 
                sb.AppendLine("      </Links>"); 
                sb.AppendLine("    </Process>"); 
                // Q's only state is both the source and target of its one link, so its b event can
                // repeat without leaving State 1.
                sb.AppendLine("    <Process Name=\"Q\" Parameter=\"\" Zoom=\"1\">"); 
                sb.AppendLine("      <States>"); 
                sb.AppendLine("        <State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"1\" Y=\"1.31\" Width=\"0.2\" />"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"0.9\" Y=\"1.61\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("      </States>"); 
                sb.AppendLine("      <Links>"); 
                sb.AppendLine("        <Link>"); 
                sb.AppendLine("          <From>State 1</From>"); 
                sb.AppendLine("          <To>State 1</To>"); 
                sb.AppendLine("          <Select></Select>"); 
                sb.AppendLine("          <Event>b</Event>"); 
                sb.AppendLine("          <ClockGuard>"); 
                sb.AppendLine("          </ClockGuard>"); 
                sb.AppendLine("          <Guard>"); 
                sb.AppendLine("          </Guard>"); 
                sb.AppendLine("          <Program>"); 
                sb.AppendLine("          </Program>"); 
                sb.AppendLine("          <ClockReset>"); 
                sb.AppendLine("          </ClockReset>"); 
                // The two Nail positions lie between the link's endpoints, giving the self-loop
                // intermediate points in the drawing rather than collapsing onto the state.
                sb.AppendLine("          <Nail>"); 
                sb.AppendLine("            <Position X=\"1.4\" Y=\"0.61\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Nail>"); 
                sb.AppendLine("          <Nail>"); 
                sb.AppendLine("            <Position X=\"0.8\" Y=\"0.61\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Nail>"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"1.1\" Y=\"0.4\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </Link>"); 
                sb.AppendLine("      </Links>"); 
                sb.AppendLine("    </Process>"); 
                sb.AppendLine("  </Processes>"); 
                sb.AppendLine("</LTS>"); 
                
            }
            else if(templateName == "LTL Checking")
{ 
                sb.AppendLine("<LTS>"); 
                sb.AppendLine("  <Declaration>System = P() ||| Q();"); 
                // The operator is written as &lt;&gt; because a raw < and > would break the XML;
                // after parsing, the declaration text reads []<>b.
                sb.AppendLine("#assert System() |= []&lt;&gt;b;"); 
                sb.AppendLine("</Declaration>"); 
                sb.AppendLine("  <Processes>"); 
                sb.AppendLine("    <Process Name=\"P\" Parameter=\"\" Zoom=\"1\">"); 
                sb.AppendLine("      <States>"); 
                sb.AppendLine("        <State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"1\" Y=\"1\" Width=\"0.2\" />"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"0.9\" Y=\"1.3\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("        <State Name=\"State 2\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"2.3\" Y=\"1\" Width=\"0.2\" />"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"2.2\" Y=\"1.3\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("      </States>"); 
                sb.AppendLine("      <Links>"); 
                sb.AppendLine("        <Link>"); 
                sb.AppendLine("          <From>State 1</From>"); 
                sb.AppendLine("          <To>State 2</To>"); 
                sb.AppendLine("          <Select></Select>"); 
                sb.AppendLine("          <Event>a</Event>"); 
                sb.AppendLine("          <ClockGuard>"); 
                sb.AppendLine("          </ClockGuard>"); 
                sb.AppendLine("          <Guard>"); 
                sb.AppendLine("          </Guard>"); 
                sb.AppendLine("          <Program>"); 
                sb.AppendLine("          </Program>"); 
                sb.AppendLine("          <ClockReset>"); 
                sb.AppendLine("          </ClockReset>"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"1.7\" Y=\"0.9\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </Link>"); 
                sb.AppendLine("      </Links>"); 
                sb.AppendLine("    </Process>"); 
                sb.AppendLine("    <Process Name=\"Q\" Parameter=\"\" Zoom=\"1\">"); 
                sb.AppendLine("      <States>"); 
                sb.AppendLine("        <State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"1\" Y=\"1.3\" Width=\"0.2\" />"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"0.9\" Y=\"1.6\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("      </States>"); 
                sb.AppendLine("      <Links>"); 
                sb.AppendLine("        <Link>"); 
                sb.AppendLine("          <From>State 1</From>"); 
                sb.AppendLine("          <To>State 1</To>"); 
                sb.AppendLine("          <Select></Select>"); 
                sb.AppendLine("          <Event>b</Event>"); 
                sb.AppendLine("          <ClockGuard>"); 
                sb.AppendLine("          </ClockGuard>"); 
                sb.AppendLine("          <Guard>"); 
                sb.AppendLine("          </Guard>"); 
                sb.AppendLine("          <Program>"); 
                sb.AppendLine("          </Program>"); 
                sb.AppendLine("          <ClockReset>"); 
                sb.AppendLine("          </ClockReset>"); 
                sb.AppendLine("          <Nail>"); 
                sb.AppendLine("            <Position X=\"1.4\" Y=\"0.6\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Nail>"); 
                sb.AppendLine("          <Nail>"); 
                sb.AppendLine("            <Position X=\"0.8\" Y=\"0.6\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Nail>"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"1.1\" Y=\"0.4\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </Link>"); 
                sb.AppendLine("      </Links>"); 
                sb.AppendLine("    </Process>"); 
                sb.AppendLine("  </Processes>"); 
                sb.AppendLine("</LTS>"); 
            }
            else if(templateName == "Reachability Checking")
{ 
                sb.AppendLine("<LTS>"); 
                // Reachability template: x is declared with 0 before System and the goal so that
                // both the goal definition and Q's program can refer to it.
                sb.AppendLine("  <Declaration>var x = 0;"); 
                sb.AppendLine("System = P() ||| Q();"); 
                // Q's b self-loop runs x = x + 1 each time, so starting from 0 the goal x == 10
                // first holds right after the tenth b.
                sb.AppendLine("#define goal x == 10;"); 
                sb.AppendLine("#assert System() reaches goal;"); 
                sb.AppendLine("</Declaration>"); 
                sb.AppendLine("  <Processes>"); 
                sb.AppendLine("    <Process Name=\"P\" Parameter=\"\" Zoom=\"1\">"); 
                sb.AppendLine("      <States>"); 
                sb.AppendLine("        <State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"1\" Y=\"1\" Width=\"0.2\" />"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"0.9\" Y=\"1.3\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("        <State Name=\"State 2\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"2.3\" Y=\"1\" Width=\"0.2\" />"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"2.2\" Y=\"1.3\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("      </States>"); 
                sb.AppendLine("      <Links>"); 
                sb.AppendLine("        <Link>"); 
                sb.AppendLine("          <From>State 1</From>"); 
                sb.AppendLine("          <To>State 2</To>"); 
                sb.AppendLine("          <Select></Select>"); 
                sb.AppendLine("          <Event>a</Event>"); 
                sb.AppendLine("          <ClockGuard>"); 
                sb.AppendLine("          </ClockGuard>"); 
                sb.AppendLine("          <Guard>"); 
                sb.AppendLine("          </Guard>"); 
                sb.AppendLine("          <Program>"); 
                sb.AppendLine("          </Program>"); 
                sb.AppendLine("          <ClockReset>"); 
                sb.AppendLine("          </ClockReset>"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"1.6\" Y=\"0.9\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </Link>"); 
                sb.AppendLine("      </Links>"); 
                sb.AppendLine("    </Process>"); 
                sb.AppendLine("    <Process Name=\"Q\" Parameter=\"\" Zoom=\"1\">"); 
                sb.AppendLine("      <States>"); 
                sb.AppendLine("        <State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"1.29\" Y=\"1.46\" Width=\"0.2\" />");
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"1.2\" Y=\"1.7\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("      </States>"); 
                sb.AppendLine("      <Links>"); 
                sb.AppendLine("        <Link>"); 
                sb.AppendLine("          <From>State 1</From>"); 
                sb.AppendLine("          <To>State 1</To>"); 
                sb.AppendLine("          <Select></Select>"); 
                sb.AppendLine("          <Event>b</Event>"); 
                sb.AppendLine("          <ClockGuard>"); 
                sb.AppendLine("          </ClockGuard>"); 
                sb.AppendLine("          <Guard>"); 
                sb.AppendLine("          </Guard>"); 
                // This is the only link in the three templates with a non-empty Program; all
                // guards and clock resets stay empty.
                sb.AppendLine("          <Program>x = x + 1;</Program>"); 
                sb.AppendLine("          <ClockReset>"); 
                sb.AppendLine("          </ClockReset>"); 
                sb.AppendLine("          <Nail>"); 
                sb.AppendLine("            <Position X=\"1.69\" Y=\"0.76\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Nail>"); 
                sb.AppendLine("          <Nail>"); 
                sb.AppendLine("            <Position X=\"1.09\" Y=\"0.76\" Width=\"0.1\" />"); 
                sb.AppendLine("          </Nail>"); 
                sb.AppendLine("          <Label>"); 
                sb.AppendLine("            <Position X=\"1\" Y=\"0.6\" Width=\"0.9\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </Link>"); 
                sb.AppendLine("      </Links>"); 
                sb.AppendLine("    </Process>"); 
                sb.AppendLine("  </Processes>"); 
                sb.AppendLine("</LTS>"); 
            }
            else
            {
                // Fallback for every unmatched name: one process P1 with one initial state, an
                // empty declaration and no links.
                sb.AppendLine("<LTS>");
                sb.AppendLine("  <Declaration>");
                sb.AppendLine("  </Declaration>");
                sb.AppendLine("  <Processes>");
                sb.AppendLine("    <Process Name=\"P1\" Parameter=\"\" Zoom=\"1\">"); 
                sb.AppendLine("      <States>"); 
                sb.AppendLine("        <State Name=\"State 1\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\">"); 
                sb.AppendLine("          <Position X=\"1\" Y=\"1\" Width=\"0.2\" />"); 
                sb.AppendLine("          <Label>");
                sb.AppendLine("            <Position X=\"0.9\" Y=\"1.3\" Width=\"0.5\" />"); 
                sb.AppendLine("          </Label>"); 
                sb.AppendLine("        </State>"); 
                sb.AppendLine("      </States>"); 
                // Links is written as a self-closing empty element because P1 has no transitions.
                sb.AppendLine("      <Links />"); 
                sb.AppendLine("    </Process>"); 
                sb.AppendLine("  </Processes>"); 
                sb.AppendLine("</LTS>"); 
            }
            

    // The builder is converted once, after exactly one branch has appended its lines, so the
    // result never mixes two templates.
    return sb.ToString(); }

        #endregion
    }
}
