using PAT.BPEL.Utility;
using PAT.BPEL.ServiceSimulation;
using PAT.BPEL.ServiceRuntime;
using PAT.Common.GUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PAT.BPEL.Assertions;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.Exp;
using System.Text.RegularExpressions;
using PAT.Common.Classes.Expressions;
using System.Diagnostics;
using Microsoft.Z3;
namespace PAT.BPEL.GUI
{
    public class ServiceSimulationForm : Form
    {
        private Specification spec;
        private Simulator sm;

        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnLink;
        private System.Windows.Forms.Label lblFileStatus;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lblSatisfiableStatus;
        private System.Windows.Forms.Label lblServiceName;
        private System.Windows.Forms.Button btnSatisfiability;
        private System.Windows.Forms.ComboBox cboOption;
        private System.Windows.Forms.GroupBox grpConformance;
        private System.Windows.Forms.TextBox txtExceedThreshold;
        private System.Windows.Forms.TextBox txtConformance;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ServiceSimulationForm(Specification spec)
        {
            this.spec = spec;
            InitializeComponent();
        }
        private void btnStart_Click(object sender, EventArgs e)
        {
            
            ConcreteService.ResponseTimeConformance = Convert.ToDouble(txtConformance.Text.Trim());
            ConcreteService.ExceedThreshold = Convert.ToDouble(txtExceedThreshold.Text.Trim());
            if (cboOption.SelectedItem.ToString() == "Overhead")
            {
                BPELConstant.CurrEvaluationMode = BPELConstant.EvaluationType.Overhead;
            }
            else if (cboOption.SelectedItem.ToString() == "Conformance")
            {
                BPELConstant.CurrEvaluationMode = BPELConstant.EvaluationType.Conformance;
            }
            SetButton(true);
            sm = new Simulator(this.spec, this);
            
            sm.Start();
            
                      
        }
        
        public void UpdateStatus(string s)
        {
            
            lblStatus.Invoke(new Action(() =>
            {
                lblStatus.Text = s;
            }));
            
            Invoke(new Action(Refresh));

        }

        public void UpdateFileStatus(string s)
        {
            lblFileStatus.Invoke(new Action(() =>
            {

                lblFileStatus.Text = s;
            }));
            Invoke(new Action(Refresh));
        }

        public void SetButton(bool IsStart)
        {
            btnStart.Invoke(new Action(() => btnStart.Enabled = !IsStart));
            btnCancel.Invoke(new Action(() => btnCancel.Enabled = IsStart));
            Invoke(new Action(Refresh));
            if (!IsStart)
            {
                //start the process
                OpenResultFile();
            }

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (sm != null)
                sm.Cancel();
        }

        private void btnLink_Click(object sender, EventArgs e)
        {
            OpenResultFile();
        }

        private void OpenResultFile()
        {

            if (sm != null && !string.IsNullOrEmpty(sm.FilePath))
            {
                //start the process
                System.Diagnostics.Process.Start(sm.FilePath);
            }
        }
        private void ServiceSimulationForm_Load(object sender, EventArgs e)
        {
            this.lblServiceName.Text = spec.DefinitionDatabase.Keys.First();
            cboOption.SelectedIndex = 0;
            this.txtConformance.Text = ConcreteService.ResponseTimeConformance.ToString();
            this.txtExceedThreshold.Text = ConcreteService.ExceedThreshold.ToString();
        }
        private void btnSatisfiability_Click(object sender, EventArgs e)
        {
            btnSatisfiability.Enabled = false;
            bool IsSatisfiable = true;
            btnSatisfiability.Enabled = true;
        }

        private void cboOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboOption.SelectedItem.ToString() == "Conformance")
            {
                grpConformance.Visible = true;
            }
            else
            {
                grpConformance.Visible = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnStart = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnLink = new System.Windows.Forms.Button();
            this.lblFileStatus = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblSatisfiableStatus = new System.Windows.Forms.Label();
            this.lblServiceName = new System.Windows.Forms.Label();
            this.btnSatisfiability = new System.Windows.Forms.Button();
            this.cboOption = new System.Windows.Forms.ComboBox();
            this.grpConformance = new System.Windows.Forms.GroupBox();
            this.txtExceedThreshold = new System.Windows.Forms.TextBox();
            this.txtConformance = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.grpConformance.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(45, 26);
            this.btnStart.Margin = new System.Windows.Forms.Padding(2);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(56, 19);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(106, 26);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 19);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(43, 69);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(37, 13);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "Status";
            // 
            // btnLink
            // 
            this.btnLink.Location = new System.Drawing.Point(230, 21);
            this.btnLink.Margin = new System.Windows.Forms.Padding(2);
            this.btnLink.Name = "btnLink";
            this.btnLink.Size = new System.Drawing.Size(76, 24);
            this.btnLink.TabIndex = 3;
            this.btnLink.Text = "Open Link";
            this.btnLink.UseVisualStyleBackColor = true;
            this.btnLink.Click += new System.EventHandler(this.btnLink_Click);
            // 
            // lblFileStatus
            // 
            this.lblFileStatus.AutoSize = true;
            this.lblFileStatus.Location = new System.Drawing.Point(43, 106);
            this.lblFileStatus.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblFileStatus.Name = "lblFileStatus";
            this.lblFileStatus.Size = new System.Drawing.Size(56, 13);
            this.lblFileStatus.TabIndex = 4;
            this.lblFileStatus.Text = "File Status";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblSatisfiableStatus);
            this.groupBox1.Controls.Add(this.lblServiceName);
            this.groupBox1.Controls.Add(this.btnSatisfiability);
            this.groupBox1.Location = new System.Drawing.Point(345, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(351, 395);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Satisfiability";
            // 
            // lblSatisfiableStatus
            // 
            this.lblSatisfiableStatus.AutoSize = true;
            this.lblSatisfiableStatus.Location = new System.Drawing.Point(37, 89);
            this.lblSatisfiableStatus.Name = "lblSatisfiableStatus";
            this.lblSatisfiableStatus.Size = new System.Drawing.Size(61, 13);
            this.lblSatisfiableStatus.TabIndex = 10;
            this.lblSatisfiableStatus.Text = "Satisfiable?";
            // 
            // lblServiceName
            // 
            this.lblServiceName.AutoSize = true;
            this.lblServiceName.Location = new System.Drawing.Point(37, 17);
            this.lblServiceName.Name = "lblServiceName";
            this.lblServiceName.Size = new System.Drawing.Size(71, 13);
            this.lblServiceName.TabIndex = 9;
            this.lblServiceName.Text = "ServiceName";
            // 
            // btnSatisfiability
            // 
            this.btnSatisfiability.Location = new System.Drawing.Point(40, 53);
            this.btnSatisfiability.Name = "btnSatisfiability";
            this.btnSatisfiability.Size = new System.Drawing.Size(135, 23);
            this.btnSatisfiability.TabIndex = 8;
            this.btnSatisfiability.Text = "Check Satisfiability";
            this.btnSatisfiability.UseVisualStyleBackColor = true;
            this.btnSatisfiability.Click += new System.EventHandler(this.btnSatisfiability_Click);
            // 
            // cboOption
            // 
            this.cboOption.FormattingEnabled = true;
            this.cboOption.Items.AddRange(new object[] {
            "Overhead",
            "Conformance"});
            this.cboOption.Location = new System.Drawing.Point(25, 184);
            this.cboOption.Name = "cboOption";
            this.cboOption.Size = new System.Drawing.Size(237, 21);
            this.cboOption.TabIndex = 9;
            this.cboOption.SelectedIndexChanged += new System.EventHandler(this.cboOption_SelectedIndexChanged);
            // 
            // grpConformance
            // 
            this.grpConformance.Controls.Add(this.txtExceedThreshold);
            this.grpConformance.Controls.Add(this.txtConformance);
            this.grpConformance.Controls.Add(this.label2);
            this.grpConformance.Controls.Add(this.label1);
            this.grpConformance.Location = new System.Drawing.Point(29, 226);
            this.grpConformance.Name = "grpConformance";
            this.grpConformance.Size = new System.Drawing.Size(298, 100);
            this.grpConformance.TabIndex = 14;
            this.grpConformance.TabStop = false;
            this.grpConformance.Text = "Group";
            // 
            // txtExceedThreshold
            // 
            this.txtExceedThreshold.Location = new System.Drawing.Point(99, 53);
            this.txtExceedThreshold.Name = "txtExceedThreshold";
            this.txtExceedThreshold.Size = new System.Drawing.Size(178, 20);
            this.txtExceedThreshold.TabIndex = 17;
            // 
            // txtConformance
            // 
            this.txtConformance.Location = new System.Drawing.Point(151, 27);
            this.txtConformance.Name = "txtConformance";
            this.txtConformance.Size = new System.Drawing.Size(126, 20);
            this.txtConformance.TabIndex = 16;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(93, 13);
            this.label2.TabIndex = 15;
            this.label2.Text = "Exceed Threshold";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(144, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "ResponseTime Conformance";
            // 
            // ServiceSimulationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(708, 419);
            this.Controls.Add(this.grpConformance);
            this.Controls.Add(this.cboOption);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.lblFileStatus);
            this.Controls.Add(this.btnLink);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnStart);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ServiceSimulationForm";
            this.Text = "ServiceSimulationForm";
            this.Load += new System.EventHandler(this.ServiceSimulationForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.grpConformance.ResumeLayout(false);
            this.grpConformance.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
