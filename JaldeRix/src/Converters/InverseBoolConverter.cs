/*
 * Each class only fixes the two values handed to the BooleanConverter<T> base. The two Visibility
 * converters pass the same pair of values in opposite order.
 */
using System.Windows;

namespace JaldeRix.Converters
{
    public class InverseBoolConverter : BooleanConverter<bool>
    {
        public InverseBoolConverter()
            : base(false, true) { }
    }

    public class BoolToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BoolToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed) { }
    }

    public class InverseBoolToVisibilityConverter : BooleanConverter<Visibility>
    {
        public InverseBoolToVisibilityConverter()
            : base(Visibility.Collapsed, Visibility.Visible) { }
    }
}
