using System.Windows.Forms;
using Zalrirel;

namespace ZalrirelBox
{
    /// <summary>
    /// The plugin's tool control, shown by the program beside the device.
    /// </summary>
    public class BoxTool : UserControl
    {
        public DIODevice Device { get; set; }
    }

    public class CustomToolStripProfessionalRenderer : ToolStripProfessionalRenderer
    {
    }
}
