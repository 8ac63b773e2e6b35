/*
 * Builds the main window in code and wires its menus and buttons to the loaded modules. Most
 * actions go through Run, which uses the module selected in the module box, shows any exception in
 * the output box and restores the cursor. Verify parses the editor text with that module and
 * appends each assertion's result. Simulate parses the text, fills the process box and shows the
 * chosen process's first configuration, while Step moves to a listed successor. The options dialog
 * hosts each module's option panel and saves the panels on OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PAT.Common.Classes.ModuleInterface;
using PAT.Common.GUI;

namespace PAT.Main
{
    /// <summary>The main window: module chooser, model editor, output, verification and simulation.</summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Kept in the same order as the items of ModuleBox, which CurrentModule relies on to map
        /// the selected index to a module.
        /// </summary>
        private readonly List<ModuleFacadeBase> Modules;
        private readonly ComboBox ModuleBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox ProcessBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox Editor = NewTextBox(false);
        private readonly TextBox Output = NewTextBox(true);
        private readonly TextBox StateBox = NewTextBox(true);
        private readonly ListBox SuccessorBox = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
        /// <summary>
        /// Holds the configurations behind SuccessorBox's rows in the same order, so a row index
        /// picks its configuration.
        /// </summary>
        private List<ConfigurationBase> Successors = new List<ConfigurationBase>();
        /// <summary>
        /// Empty when the editor text did not come from a file; it is passed as the path to
        /// ParseSpecification.
        /// </summary>
        private string FilePath = "";

        public MainForm()
        {
            Text = "PAT";
            Size = new Size(1000, 700);
            // ShowModel, which replaces the editor text and selects the named module, is handed to
            // the module loader.
            Modules = Program.LoadModules(ShowModel);
            foreach (ModuleFacadeBase module in Modules)
            {
                ModuleBox.Items.Add(module.ModuleName);
            }
            if (ModuleBox.Items.Count > 0)
            {
                ModuleBox.SelectedIndex = 0;
            }

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open...", null, (s, e) => OpenFileDialog());
            ToolStripMenuItem newMenu = new ToolStripMenuItem("New");
            ToolStripMenuItem examples = new ToolStripMenuItem("Examples");
            foreach (ModuleFacadeBase module in Modules)
            {
                // Each menu lambda captures this per-iteration local, so every item keeps its own
                // module.
                ModuleFacadeBase m = module;
                ToolStripMenuItem moduleItem = new ToolStripMenuItem(m.ModuleName, m.ModuleIcon);
                foreach (string type in m.GetTemplateTypes())
                {
                    ToolStripMenuItem typeItem = new ToolStripMenuItem(type);
                    foreach (KeyValuePair<string, string> template in m.GetTemplateNames(type))
                    {
                        // Captured per template, so each item loads its own template name rather
                        // than the last one.
                        string name = template.Key;
                        typeItem.DropDownItems.Add(name, null, (s, e) => ShowModel(m.GetTemplateModel(name), m.ModuleName)).ToolTipText = template.Value;
                    }
                    moduleItem.DropDownItems.Add(typeItem);
                }
                newMenu.DropDownItems.Add(moduleItem);
                m.ExampleMenualToolbarInitialize(examples);
            }
            file.DropDownItems.Add(newMenu);
            file.DropDownItems.Add("Exit", null, (s, e) => Close());
            ToolStripMenuItem tools = new ToolStripMenuItem("Tools");
            tools.DropDownItems.Add("Options...", null, (s, e) => ShowOptions());
            // The parse result is not kept; the parse just refreshes the module from the editor
            // text before the simulator button is triggered.
            tools.DropDownItems.Add("Simulator", null, (s, e) => Run(m => { Parse(m); m.PerformButtonClick("", "Simulator"); }));
            menu.Items.AddRange(new ToolStripItem[] { file, examples, tools });

            Button verify = new Button { Text = "Verify", AutoSize = true };
            verify.Click += (s, e) => Run(VerifyAll);
            Button simulate = new Button { Text = "Simulate", AutoSize = true };
            simulate.Click += (s, e) => Run(StartSimulation);
            Button step = new Button { Text = "Step", AutoSize = true };
            step.Click += (s, e) => Step();
            // Picking another process restarts from that process's initial configuration, using
            // the module's current Specification without reparsing the editor.
            ProcessBox.SelectionChangeCommitted += (s, e) => Run(m => ShowState(m.Specification.SimulationInitialization((string)ProcessBox.SelectedItem)));
            SuccessorBox.DoubleClick += (s, e) => Step();

            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
            bar.Controls.AddRange(new Control[] { NewLabel("Module:"), ModuleBox, verify, simulate, NewLabel("Process:"), ProcessBox, step });

            SplitContainer simulation = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            simulation.Panel1.Controls.Add(StateBox);
            simulation.Panel2.Controls.Add(SuccessorBox);
            SplitContainer bottom = new SplitContainer { Dock = DockStyle.Fill };
            bottom.Panel1.Controls.Add(Output);
            bottom.Panel2.Controls.Add(simulation);
            SplitContainer main = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            main.Panel1.Controls.Add(Editor);
            main.Panel2.Controls.Add(bottom);

            // Docking handles the last-added control first, so the menu goes on top, the bar goes
            // under it and the split area fills the rest; reversing this order would overlap them.
            Controls.Add(main);
            Controls.Add(bar);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // Splitter positions are set on Load, once the containers have their real sizes,
            // giving even halves.
            Load += (s, e) => { main.SplitterDistance = main.Height / 2; bottom.SplitterDistance = bottom.Width / 2; };
        }

        private static TextBox NewTextBox(bool readOnly)
        {
            return new TextBox { Multiline = true, ReadOnly = readOnly, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9), AcceptsTab = true };
        }

        private static string Crlf(string text)
        {
            // Normalises any mix of line endings to CRLF, which the Windows text box needs to show
            // line breaks; for example "a\nb\r\nc" becomes "a\r\nb\r\nc".
            return text.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        private static Label NewLabel(string text)
        {
            return new Label { Text = text, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        }

        private ModuleFacadeBase CurrentModule
        {
            // Null when no module was loaded, which every action checks through Run.
            get { return ModuleBox.SelectedIndex < 0 ? null : Modules[ModuleBox.SelectedIndex]; }
        }

        private void ShowModel(string modelText, string moduleName)
        {
            // Mono's TextBox fails to set the text while a selection is held.
            Editor.Select(0, 0);
            Editor.Text = Crlf(modelText);
            // The text no longer belongs to a file, so the next parse gets an empty path and the
            // title drops the file name.
            FilePath = "";
            Text = "PAT";
            // An unknown module name leaves the current selection unchanged.
            int index = Modules.FindIndex(m => m.ModuleName == moduleName);
            if (index >= 0)
            {
                ModuleBox.SelectedIndex = index;
            }
        }

        public void OpenFile(string path)
        {
            Editor.Text = Crlf(File.ReadAllText(path));
            FilePath = Path.GetFullPath(path);
            Text = "PAT - " + FilePath;
        }

        private void OpenFileDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenFile(dialog.FileName);
                }
            }
        }

        /// <summary>Runs an action on the current module; any error is shown in the output box.</summary>
        private void Run(Action<ModuleFacadeBase> action)
        {
            if (CurrentModule == null)
            {
                Output.Text = "No module is loaded." + Environment.NewLine;
                return;
            }
            try
            {
                Cursor = Cursors.WaitCursor;
                action(CurrentModule);
            }
            catch (Exception e)
            {
                // Only the message is appended, with no stack trace, and earlier output is kept.
                Output.AppendText("Error: " + e.Message + Environment.NewLine);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private SpecificationBase Parse(ModuleFacadeBase module)
        {
            return module.ParseSpecification(Editor.Text, "", FilePath);
        }

        private void VerifyAll(ModuleFacadeBase module)
        {
            Output.Clear();
            SpecificationBase spec = Parse(module);
            // The output was cleared just before, so each run shows only its own results.
            Output.AppendText("Model parsed: " + spec.AssertionDatabase.Count + " assertion(s)." + Environment.NewLine + Environment.NewLine);
            foreach (AssertionBase assertion in spec.AssertionDatabase.Values)
            {
                Output.AppendText(Crlf(Program.Verify(assertion, null)) + "\r\n");
                // Verification runs on the window's own thread. Pumping messages here lets each
                // result appear before the next assertion starts.
                Application.DoEvents();
            }
        }

        private void StartSimulation(ModuleFacadeBase module)
        {
            // The selection is remembered before the box is refilled, so the same process stays
            // selected if the new model still has it. Otherwise IndexOf gives -1 and Math.Max
            // falls back to the first process.
            string selected = (string)ProcessBox.SelectedItem;
            List<string> names = Parse(module).GetProcessNames();
            ProcessBox.Items.Clear();
            ProcessBox.Items.AddRange(names.ToArray());
            if (names.Count == 0)
            {
                Output.AppendText("The model has no process to simulate." + Environment.NewLine);
                return;
            }
            ProcessBox.SelectedIndex = Math.Max(0, names.IndexOf(selected));
            ShowState(module.Specification.SimulationInitialization((string)ProcessBox.SelectedItem));
        }

        private void ShowState(ConfigurationBase state)
        {
            // The event that led to this configuration is shown in brackets before the
            // configuration's text.
            StateBox.Text = "[" + state.Event + "] " + state;
            Successors = state.MakeOneMove().ToList();
            SuccessorBox.Items.Clear();
            foreach (ConfigurationBase successor in Successors)
            {
                // Multi-line configuration text is joined with single spaces so each successor
                // fits on one row; for example "x=1\r\ny=2" becomes "x=1 y=2".
                SuccessorBox.Items.Add(successor.Event + ": " + string.Join(" ", successor.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)));
            }
        }

        private void Step()
        {
            // With no row selected it steps to the first successor; with no successors nothing
            // happens.
            int index = SuccessorBox.SelectedIndex >= 0 ? SuccessorBox.SelectedIndex : 0;
            if (index < Successors.Count)
            {
                // Going through Run means an error from MakeOneMove on the new configuration is
                // shown in the output box rather than thrown.
                Run(m => ShowState(Successors[index]));
            }
        }

        private void ShowOptions()
        {
            using (Form dialog = new Form { Text = "Options", Size = new Size(520, 420), StartPosition = FormStartPosition.CenterParent })
            {
                TabControl tabs = new TabControl { Dock = DockStyle.Fill };
                List<KeyValuePair<ModuleFacadeBase, OptionPanelInterface>> panels = new List<KeyValuePair<ModuleFacadeBase, OptionPanelInterface>>();
                foreach (ModuleFacadeBase module in Modules)
                {
                    // Modules that return no panel get no tab and are skipped when saving.
                    OptionPanelInterface panel = module.GetOptionPanel();
                    if (panel != null)
                    {
                        TabPage page = new TabPage(module.ModuleName);
                        panel.Dock = DockStyle.Fill;
                        page.Controls.Add(panel);
                        tabs.TabPages.Add(page);
                        panels.Add(new KeyValuePair<ModuleFacadeBase, OptionPanelInterface>(module, panel));
                    }
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                // With right-to-left flow, the first control added (Cancel) sits at the right edge
                // and OK sits to its left.
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                dialog.Controls.Add(tabs);
                dialog.Controls.Add(buttons);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // Panels load their stored values each time the dialog opens, so values left over
                // from a cancelled visit are replaced.
                dialog.Load += (s, e) => panels.ForEach(p => p.Value.LoadData());
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (KeyValuePair<ModuleFacadeBase, OptionPanelInterface> pair in panels)
                    {
                        // Each panel writes its controls back before its module writes its
                        // configuration; Cancel skips both.
                        pair.Value.WriteData();
                        pair.Key.WriteConfiguration();
                    }
                }
            }
        }
    }
}
