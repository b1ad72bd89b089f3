/*
 * Appends coloured text by collapsing the selection to the end, so SelectionColor applies to the
 * inserted text, then resets the colour to ForeColor for later plain appends.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Zalrirel
{
    public static class RichTextBoxExtensions
    {
        public static void AppendText(this RichTextBox box, string text, Color color)
        {
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;

            box.SelectionColor = color;
            box.AppendText(text);
            box.SelectionColor = box.ForeColor;
        }
    }
}
