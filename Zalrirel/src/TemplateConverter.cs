/*
 * Property-grid converters. YesNoConverter accepts exactly "No" and "Yes", case-sensitive, and
 * hands any other input to BooleanConverter. TemplateConverter offers the entries of the static
 * DataList as suggestions but still accepts free text, because the list is not exclusive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Zalrirel
{
    class YesNoConverter : BooleanConverter
    {
        string[] values = new string[] { "No", "Yes"};

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var input = value as string;
            if (values[0] == input)
                return false;
            if (values[1] == input)
                return true;
            return base.ConvertFrom(context, culture, value);
        }

    }

    public class TemplateConverter : StringConverter
    {
        /// <summary>
        /// Static, so every property using this converter shares the same suggestions; entries
        /// added later appear in lists built afterwards.
        /// </summary>
        public static List<string> DataList = new List<string>();

        /// <summary>
        /// GetStandardValuesSupported
        /// Returns true so that the values of DataList are offered in the property grid
        /// </summary>

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }


        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {

            return base.ConvertFrom(context, culture, value);
        }


        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(DataList);
        }

    }
}
