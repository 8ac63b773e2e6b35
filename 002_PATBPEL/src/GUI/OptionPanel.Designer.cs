namespace PAT.BPEL.GUI
{
    partial class OptionPanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.chkDataAbstraction = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbRTLevel = new System.Windows.Forms.ComboBox();
            this.cbDefaultTimeUnit = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.chkOr = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbSimulationType = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // chkDataAbstraction
            // 
            this.chkDataAbstraction.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.chkDataAbstraction.Location = new System.Drawing.Point(19, 31);
            this.chkDataAbstraction.Margin = new System.Windows.Forms.Padding(4);
            this.chkDataAbstraction.Name = "chkDataAbstraction";
            this.chkDataAbstraction.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chkDataAbstraction.Size = new System.Drawing.Size(441, 24);
            this.chkDataAbstraction.TabIndex = 15;
            this.chkDataAbstraction.Text = "Data Abstraction";
            this.chkDataAbstraction.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkDataAbstraction.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 98);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(191, 15);
            this.label1.TabIndex = 20;
            this.label1.Text = "Synthesis Default Level";
            this.label1.Visible = false;
            // 
            // cbRTLevel
            // 
            this.cbRTLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRTLevel.FormattingEnabled = true;
            this.cbRTLevel.Location = new System.Drawing.Point(305, 95);
            this.cbRTLevel.Margin = new System.Windows.Forms.Padding(4);
            this.cbRTLevel.Name = "cbRTLevel";
            this.cbRTLevel.Size = new System.Drawing.Size(160, 23);
            this.cbRTLevel.TabIndex = 21;
            this.cbRTLevel.Visible = false;
            // 
            // cbDefaultTimeUnit
            // 
            this.cbDefaultTimeUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDefaultTimeUnit.FormattingEnabled = true;
            this.cbDefaultTimeUnit.Location = new System.Drawing.Point(305, 132);
            this.cbDefaultTimeUnit.Margin = new System.Windows.Forms.Padding(4);
            this.cbDefaultTimeUnit.Name = "cbDefaultTimeUnit";
            this.cbDefaultTimeUnit.Size = new System.Drawing.Size(160, 23);
            this.cbDefaultTimeUnit.TabIndex = 23;
            this.cbDefaultTimeUnit.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 135);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(143, 15);
            this.label2.TabIndex = 22;
            this.label2.Text = "Default Time Unit";
            this.label2.Visible = false;
            // 
            // chkOr
            // 
            this.chkOr.Enabled = false;
            this.chkOr.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.chkOr.Location = new System.Drawing.Point(19, 63);
            this.chkOr.Margin = new System.Windows.Forms.Padding(4);
            this.chkOr.Name = "chkOr";
            this.chkOr.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chkOr.Size = new System.Drawing.Size(441, 24);
            this.chkOr.TabIndex = 24;
            this.chkOr.Text = "Or-construct with Non-Determinsm";
            this.chkOr.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkOr.UseVisualStyleBackColor = true;
            this.chkOr.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 3);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(127, 15);
            this.label3.TabIndex = 25;
            this.label3.Text = "Simulation Type";
            // 
            // cbSimulationType
            // 
            this.cbSimulationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSimulationType.FormattingEnabled = true;
            this.cbSimulationType.Location = new System.Drawing.Point(300, 0);
            this.cbSimulationType.Margin = new System.Windows.Forms.Padding(4);
            this.cbSimulationType.Name = "cbSimulationType";
            this.cbSimulationType.Size = new System.Drawing.Size(160, 23);
            this.cbSimulationType.TabIndex = 26;
            this.cbSimulationType.SelectedIndexChanged += new System.EventHandler(this.cbSimulationType_SelectedIndexChanged);
            // 
            // OptionPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.cbSimulationType);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.chkOr);
            this.Controls.Add(this.cbDefaultTimeUnit);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbRTLevel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkDataAbstraction);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "OptionPanel";
            this.Size = new System.Drawing.Size(551, 328);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox chkDataAbstraction;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbRTLevel;
        private System.Windows.Forms.ComboBox cbDefaultTimeUnit;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkOr;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbSimulationType;
    }
}
