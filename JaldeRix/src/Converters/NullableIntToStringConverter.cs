/*
 * Converts between a nullable int and its text for WPF bindings, with null standing for no value
 * in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JaldeRix.Converters
{
    public class NullableIntToStringConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A non-null value must be a boxed int; any other type throws InvalidCastException at
            // this unboxing cast.
            return ((int)value).ToString();
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;

            // Null, a non-string value and empty text all give null.
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }

            try
            {
                // Non-numeric text such as "12a" yields null through the catch below instead of an
                // error.
                return System.Convert.ToInt32(s);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
