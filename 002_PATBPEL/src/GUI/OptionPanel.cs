/*
 * Shows and edits the BPEL module's stored options. Each combo box is bound to a list of display
 * strings, and a second list holds the enum values at the same positions, so a selected index maps
 * straight to a value. LoadData pushes the stored options into the controls and WriteData pulls
 * the selections back. The simulation-type handler keeps data abstraction checked and locked while
 * Synthesis is chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PAT.Common.GUI;
using PAT.BPEL.Utility;
using PAT.BPEL.Environment;
using PAT.BPEL.GUI;

namespace PAT.BPEL.GUI
{
    public partial class OptionPanel : OptionPanelInterface
    {
        /// <summary>
        /// Each display list and its enum list must keep the same length and order; index 0 is
        /// Synthesis in both.
        /// </summary>
        List<String> cbSimulationOptions = new List<string>(new String[]{"Synthesis", "Verification"});
        List<Specification.SimulationType> cbSimulationTypes = new List<Specification.SimulationType>(new Specification.SimulationType[] { Specification.SimulationType.Synthesis, Specification.SimulationType.Verification });
        List<String> cbRTLevelOptions = new List<string>(new String[] { "Service Level", "Operation Level" });
        List<Specification.RTLevelType> cbRTLevelTypes = new List<Specification.RTLevelType>(new Specification.RTLevelType[] { Specification.RTLevelType.Service, Specification.RTLevelType.Operation });
        List<String> cbDefaultTimeOptions = new List<string>(new String[] { "Seconds", "MilliSeconds" });
        List<Specification.TimeUnitType> cbDefaultTimeTypes = new List<Specification.TimeUnitType>(new Specification.TimeUnitType[] { Specification.TimeUnitType.Seconds, Specification.TimeUnitType.MilliSeconds });

        public OptionPanel()
        {
            InitializeComponent();
        }

        #region Binding Data

        private void BindComboBoxData(ComboBox cb, List<String> ls)
        {
            BindingSource bs = new BindingSource();
            bs.DataSource = ls;
            cb.DataSource = bs;
        }

        public override void LoadData()
        {
            this.chkDataAbstraction.Checked = BPELConstant.Option_IsDataAbstracted;
            BindComboBoxData(this.cbRTLevel, cbRTLevelOptions);
            BindComboBoxData(this.cbDefaultTimeUnit, cbDefaultTimeOptions);
            BindComboBoxData(this.cbSimulationType, cbSimulationOptions);

            // Setting this index fires cbSimulationType_SelectedIndexChanged, so for Synthesis the
            // checkbox set at the top of this method is forced to checked and disabled. A stored
            // option missing from the list gives IndexOf -1, which clears the selection.
            this.cbSimulationType.SelectedIndex = cbSimulationTypes.IndexOf(BPELConstant.Option_SimulationType);
            this.cbRTLevel.SelectedIndex = cbRTLevelTypes.IndexOf(BPELConstant.Option_RTLevel);
            this.cbDefaultTimeUnit.SelectedIndex = cbDefaultTimeTypes.IndexOf(BPELConstant.Option_TimeUnit);
        }

        #endregion

        public override void WriteData()
        {
            BPELConstant.Option_IsDataAbstracted = this.chkDataAbstraction.Checked;
            // Each selection is mapped back to its enum value by position; a cleared selection
            // (-1) would make this indexing throw.
            BPELConstant.Option_RTLevel = cbRTLevelTypes[this.cbRTLevel.SelectedIndex];
            BPELConstant.Option_TimeUnit = cbDefaultTimeTypes[this.cbDefaultTimeUnit.SelectedIndex];
            BPELConstant.Option_SimulationType = cbSimulationTypes[this.cbSimulationType.SelectedIndex];
        }

        public override void ResetDefaultValue()
        {
            // Only the simulation type is reset; the change handler then also checks and locks
            // data abstraction.
            this.cbSimulationType.SelectedIndex = cbSimulationTypes.IndexOf(Specification.SimulationType.Synthesis);
        }        
        
        private void cbSimulationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbSimulationType.SelectedIndex == cbSimulationTypes.IndexOf(Specification.SimulationType.Synthesis))
            {
                //If Synthesis, must do datat abstraction
                this.chkDataAbstraction.Checked = true;
                this.chkDataAbstraction.Enabled = false;
            }
            else
            {
                // Leaving Synthesis restores the stored option rather than the box's last state;
                // for example, a stored false gives an unchecked, enabled box.
                this.chkDataAbstraction.Checked = BPELConstant.Option_IsDataAbstracted;
                this.chkDataAbstraction.Enabled = true;
            }
        }
    }
}
