using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace JaldeRix.Converters
{
    /// <summary>
    /// Converts a bool to one of two values of T, and back. Anything that is not true converts to
    /// the false value.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            this.True = trueValue;
            this.False = falseValue;
        }

        public T True { get; set; }

        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? this.True : this.False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T && EqualityComparer<T>.Default.Equals((T)value, this.True);
        }
    }
}
