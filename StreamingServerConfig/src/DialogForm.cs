/*
 * Builds a modal OK / Cancel dialog in code. Callers add label and control pairs with AddField,
 * which fill a two-column table above a button row, and the form sizes itself to its contents.
 */
using System.Windows.Forms;

namespace StreamingServerConfig
{
    /// <summary>
    /// A small OK / Cancel dialog built in code, one labelled row per field it edits.
    /// </summary>
    internal class DialogForm : Form
    {
        private readonly TableLayoutPanel _fields = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(6) };

        public DialogForm(string title)
        {
            // Their DialogResult values close a modal dialog and set its result when the button is
            // clicked.
            Button buttonOK = new Button { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK };
            Button buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            // RightToLeft puts Cancel, which is added first, at the right edge, with OK to its
            // left.
            buttons.Controls.AddRange(new Control[] { buttonCancel, buttonOK });
            // The table is added before the button row because docking is laid out from the last
            // control added back, so the bottom row is placed first and Fill takes the rest.
            Controls.Add(_fields);
            Controls.Add(buttons);
            Text = title;
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        public T AddField<T>(string label, T control) where T : Control
        {
            if (!(control is CheckBox))
            {
                // Controls other than check boxes are widened to at least 200 pixels: 120 becomes
                // 200, and 250 stays 250.
                control.Width = System.Math.Max(control.Width, 200);
            }
            // The label and the control fill the two columns of one row.
            _fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            _fields.Controls.Add(control);
            return control;
        }
    }
}
