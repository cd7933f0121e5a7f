/*
 * Turns an enum value into display text: reflection finds the field named by the value and returns
 * its first Description attribute's text, falling back to the value's name; null shows as an empty
 * string, and converting back throws.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace EVRONO.Views
{
    /// <summary>
    /// Shows an enum value by the text of its Description attribute; a value without one shows
    /// its name.
    /// </summary>
    public sealed class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // A value that names no single field, such as a combination of flags or an undefined
            // number, finds no field and shows its ToString text.
            var field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    return attributes[0].Description;
                }
            }

            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
