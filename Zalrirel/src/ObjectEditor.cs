/*
 * Property-grid editor that shows the value in a modal UserConfigForm titled with the property's
 * display name. The same object reference is returned, so only changes the form makes to that
 * object itself take effect.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Zalrirel
{
    public class ObjectEditor:UITypeEditor
    {

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            UserConfigForm form = new UserConfigForm();
            form.Config = value;
            form.Title = context.PropertyDescriptor.DisplayName;
            form.ShowDialog();
            form.Dispose();
            return value;
        }
    }
}
