using System;
using System.Globalization;
using System.Windows.Data;
using EVRONO.Windows.Converters;

namespace EVRONO.Views
{
    /// <summary>
    /// For a text box bound to a length held as centimetre text: shows it in the current units
    /// through CmToInchConverter, and hands typed text back as centimetre text. CmToInchConverter
    /// gives numbers, which a binding will not put into a string property.
    /// </summary>
    public sealed class CmToInchTextConverter : IValueConverter
    {
        private readonly IValueConverter converter = new CmToInchConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToString(this.converter.Convert(value, targetType, parameter, culture), CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToString(this.converter.ConvertBack(value, targetType, parameter, culture), CultureInfo.InvariantCulture);
        }
    }
}
