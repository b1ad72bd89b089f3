/*
 * Makes the property grid list an object's properties in ascending PropertyOrderAttribute.Order.
 * Properties without the attribute get 999 and so fall after ordered ones. OrderBy is stable, so
 * ties keep the descriptors' original order.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Zalrirel
{
    public class WifiConfigConverter : TypeConverter
    {
        public override PropertyDescriptorCollection GetProperties(
                    ITypeDescriptorContext context,
                    object value,
                    Attribute[] attributes)
        {
            return new PropertyDescriptorCollection(
                TypeDescriptor.GetProperties(value, attributes)
                    .Cast<PropertyDescriptor>()
                    .OrderBy(p =>
                        ((PropertyOrderAttribute)p.Attributes[typeof(PropertyOrderAttribute)])?.Order ?? 999)
                    .ToArray());
        }
    }
}
