/*
 * Builds a fixed-layout dialog with a read-only, scrollable description above a numeric size field
 * and OK and Cancel buttons. The caller reads Number once the dialog has closed. Each button's
 * DialogResult closes the dialog, and AcceptButton and CancelButton map Enter and Escape to those
 * buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PAT.Common.GUI
{
    /// <summary>Shows an example's description and asks for its size.</summary>
    public class ExampleForm : Form
    {
        private readonly NumericUpDown NumberBox = new NumericUpDown();

        public int Number
        {
            // The value is kept within 1 to 100 by the limits set below, so the cast to int cannot
            // overflow.
            get { return (int)NumberBox.Value; }
        }

        public ExampleForm(string description)
        {
            Text = "Example";
            Size = new Size(460, 300);
            StartPosition = FormStartPosition.CenterParent;

            TextBox descriptionBox = new TextBox();
            descriptionBox.Multiline = true;
            descriptionBox.ReadOnly = true;
            descriptionBox.ScrollBars = ScrollBars.Vertical;
            descriptionBox.Text = description;
            descriptionBox.SetBounds(10, 10, 425, 180);

            Label label = new Label();
            label.Text = "Size:";
            label.SetBounds(10, 205, 40, 20);
            // Minimum is set before Value, so the starting value 2 is always within range.
            NumberBox.Minimum = 1;
            NumberBox.Maximum = 100;
            NumberBox.Value = 2;
            NumberBox.SetBounds(55, 203, 80, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(270, 230, 75, 25);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(355, 230, 75, 25);

            Controls.AddRange(new Control[] { descriptionBox, label, NumberBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
