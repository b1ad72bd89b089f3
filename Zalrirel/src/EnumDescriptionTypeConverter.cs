/*
 * Lets property grids and other TypeDescriptor users show an enum value as its description text,
 * and turns that text back into the value by comparing it with the description of every member.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Zalrirel
{
    /// <summary>
    /// Shows an enum value as the text of its Description attribute and reads that text back.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type)
        {
        }

        public static string GetEnumDescription(Enum value)
        {
            return value.GetDescription();
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum e)
                return GetEnumDescription(e);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // This is a linear search in declaration order. If two members have the same
                // description, the text always reads back as the first of them. Text that matches
                // no description goes to EnumConverter, which parses it as member names.
                foreach (Enum e in Enum.GetValues(EnumType))
                {
                    if (GetEnumDescription(e) == text)
                        return e;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
