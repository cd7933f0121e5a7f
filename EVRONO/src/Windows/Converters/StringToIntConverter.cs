namespace EVRONO.Windows.Converters
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Windows.Data;

    [ExcludeFromCodeCoverage]
    public sealed class StringToIntConverter : IValueConverter
    {
        [SuppressMessage("Microsoft.Contracts", "Ensures-2-2", Justification = "Lots of code cover tests with IsMatch. What about contracts.")]
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int targetTypeRdyResult = 0;

            // Only convert a value when something is actually sent.
            if (Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), @"^-?\d+$"))
            {
                // This branch is reached only after the regex has matched, so value is never null
                // here and the else returns below cannot run.
                if (value != null)
                {
                    try
                    {
                        // Convert the value to an integer.
                        targetTypeRdyResult = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                        return targetTypeRdyResult;
                    }
                    catch (FormatException)
                    {
                        // value is not a valid representation of an int.
                        return 0;
                    }
                    catch (InvalidCastException)
                    {
                        // value does not implement IConvertible.
                        return 0;
                    }
                    catch (OverflowException)
                    {
                        // value is too big to be represented by an int.
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }                
            }
            else
            {
                // Return the value as is.
                return value;
            }
        }

        [SuppressMessage("Microsoft.Contracts", "Ensures-2-2", Justification = "Contracts not used at the moment.")]
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string returnValue = string.Empty;

			string returnValueAsString = value as string;
			// A value that is not a string makes returnValueAsString null, and Trim then throws
			// NullReferenceException. Whitespace-only input returns null.
			if (string.IsNullOrEmpty(returnValueAsString.Trim()))
			{
				return null;
			}

			// A non-empty string is handed back unchanged, so the bound property receives text and
			// not a number.
			returnValue = Convert.ToString(value, CultureInfo.InvariantCulture);

            // Return the converted value.
            return returnValue;
        }
    }
}
