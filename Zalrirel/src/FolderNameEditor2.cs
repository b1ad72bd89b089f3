/*
 * Property-grid editor that opens a folder browser starting at the current value, with a null
 * value starting from an empty path. It returns the chosen path on OK, and on cancel it returns
 * the value passed in, so the property stays unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Zalrirel
{
    public class FolderNameEditor2 : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FolderBrowserDialog fb = new FolderBrowserDialog())
            {
                fb.SelectedPath = value?.ToString() ?? string.Empty;
                // Needs a context with a PropertyDescriptor, whose display name labels the dialog.
                fb.Description = "Select path: " + context.PropertyDescriptor.DisplayName;
                if (fb.ShowDialog() == DialogResult.OK)
                {
                    return fb.SelectedPath;
                }
                else
                    return value;
            }
        }
    }
}
