using System.Drawing;
using System.Windows.Forms;

namespace Zalrirel
{
    /// <summary>
    /// Shows an object in a property grid for editing; ObjectEditor opens it modally.
    /// </summary>
    public class UserConfigForm : Form
    {
        private readonly PropertyGrid _Grid = new PropertyGrid { Dock = DockStyle.Fill };

        public object Config { get { return _Grid.SelectedObject; } set { _Grid.SelectedObject = value; } }

        public string Title { get { return Text; } set { Text = value; } }

        public UserConfigForm()
        {
            ClientSize = new Size(400, 450);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(_Grid);
        }
    }
}
