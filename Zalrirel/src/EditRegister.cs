using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalrirel
{
    /// <summary>
    /// Modal editor of one register value: shows its title, value, range and precision; OK gives
    /// DialogResult.OK and the caller writes Value, Cancel leaves the register alone.
    /// </summary>
    public class EditRegister : Form
    {
        private readonly Label _Info = new Label { Location = new Point(8, 8), Size = new Size(284, 44) };
        private readonly TextBox _ValueBox = new TextBox { Location = new Point(8, 56), Size = new Size(284, 20) };
        private DIODevice.RegisterItem _Register;

        /// <summary>
        /// True: the value text is selected when the dialog opens. False: the caret stands after
        /// it, so a digit key that opened the dialog is continued.
        /// </summary>
        public bool SelectText { get; set; } = true;

        public DIODevice.RegisterItem Register
        {
            get { return _Register; }
            set
            {
                _Register = value;
                Text = value.ViewTitle;
                _Info.Text = value.ViewTitle + Environment.NewLine +
                    (value.Minimum != value.Maximum ? "Range: " + value.Minimum + " - " + value.Maximum + "   " : "") +
                    "Precision: " + value.Precision;
                Value = value.Value;
            }
        }

        /// <summary>
        /// The typed value; text that is not a number gives the register's current value.
        /// </summary>
        public decimal Value
        {
            get { return decimal.TryParse(_ValueBox.Text, out decimal value) ? value : (_Register?.Value ?? 0); }
            set { _ValueBox.Text = Math.Round(value, _Register?.Precision ?? 0).ToString(); }
        }

        public EditRegister()
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(136, 84) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(217, 84) };
            AcceptButton = ok;
            CancelButton = cancel;
            Text = "Edit register";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 116);
            Controls.AddRange(new Control[] { _Info, _ValueBox, ok, cancel });
            Shown += EditRegister_Shown;
        }

        private void EditRegister_Shown(object sender, EventArgs e)
        {
            _ValueBox.Focus();
            if (SelectText)
                _ValueBox.SelectAll();
            else
                _ValueBox.Select(_ValueBox.TextLength, 0);
        }
    }
}
