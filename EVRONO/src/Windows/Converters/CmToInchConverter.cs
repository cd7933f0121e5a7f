using System;
using System.Text.RegularExpressions;
using System.Windows.Data;

using JaldeRix;
using EVRONO;
using System.Globalization;

namespace EVRONO.Windows.Converters
{
    /// <summary>
    /// Coverter for cm to inch
    /// </summary>
    public class CmToInchConverter : IValueConverter
    {
        /// <summary>
        /// Converts from the model to the view
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Type of target</param>
        /// <param name="parameter">Parameter that is a string</param>
        /// <param name="culture">Culture info</param>
        /// <returns>The converted value</returns>
        object IValueConverter.Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var uom = MainViewModel.CurrentUnitsOfMeasurement;
            var lastParam = parameter as string;
            // Only optionally signed whole numbers are converted; anything else, such as text
            // being typed, is passed back unchanged for the validators to flag.
            if (Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), @"^-?\d+$"))
            {
                // integer
                if (value != null)
                {
                    if (uom == UnitOfMeasurement.METRE)
                    {
                        int result = Convert.ToInt32(value, CultureInfo.InvariantCulture);

                        if (lastParam == "listbox")
                        {
                            return result + "  cm" ;
                        }
                        else
                        {
                            return result;
                        }
                    }
                    else
                    {
                        int resultInches;
                        double valueInDbl = Convert.ToDouble(value, CultureInfo.InvariantCulture); ////actual value in centimeter
                        bool isValueLessThanZero = false; ////check if the value negative or not

                        if (valueInDbl < 0)
                        {
                            isValueLessThanZero = true;
                            valueInDbl = Math.Abs(valueInDbl); //// take the absolute value
                        }

                        // Works on the absolute value so the floor moves toward zero for both
                        // signs: -100 cm gives -39 inches, not -40.
                        resultInches = Convert.ToInt32(Math.Floor(valueInDbl / 2.54), CultureInfo.InvariantCulture); ////rounded off to the least closest value

                        //// restore the sign if the value was negative
                        if (isValueLessThanZero)
                        {
                            resultInches = resultInches * -1; ////assign the negative sign in the front
                        }

                        // The "listbox" parameter returns display text with a unit suffix instead
                        // of a number.
                        if (lastParam == "listbox") 
                        {
                             return resultInches + "  inches";
                        }
                        else
                        {
                            return resultInches;
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }
            else 
            {
                ////else not a integer, an error, return the value for further processing
                return value;
            }
        }

        /// <summary>
        /// Converts from the view to the model
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Type of target</param>
        /// <param name="parameter">Parameter that is a string</param>
        /// <param name="culture">Culture info</param>
        /// <returns>The converted value</returns>
        object IValueConverter.ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var uom = MainViewModel.CurrentUnitsOfMeasurement;
            if (Regex.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture), @"^-?\d+$"))
            {
                // integer
                if (value != null)
                {
                    if (uom == UnitOfMeasurement.METRE)
                    {
                        int valueInCm;
                        if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out valueInCm))
                        {
                            return valueInCm;
                        }

                        return value;
                    }
                    else
                    {
                        double valueInDbl = Convert.ToDouble(value, CultureInfo.InvariantCulture); ////inch value from the user we want to convert into cm
                        bool isValueLessThanZero = false; ////check if the value negative or not

                        if (valueInDbl < 0)
                        {
                            valueInDbl = Math.Abs(valueInDbl); ////take the absolute value
                            isValueLessThanZero = true;
                        }

                        // Ceiling on the way back makes an inch value not shrink after a round
                        // trip: 39 inches gives 99.06, which becomes 100 cm, and 100 cm shows
                        // again as 39.
                        if (Math.Ceiling(valueInDbl * 2.54) > int.MaxValue)
                        {
                            return value;
                        }

                        int resultCm = Convert.ToInt32(Math.Ceiling(valueInDbl * 2.54), CultureInfo.InvariantCulture);

                        //// restore the sign if the value was negative
                        if (isValueLessThanZero) 
                        {
                            resultCm = resultCm * -1; ////assign the negative sign in the front
                        } 

                        return resultCm;
                    }
                }
                else
                {
                    return 0;
                }
            }
            else 
            {
                ////no integer values, errors, will be handled in the caller
                ////just return the value back to the caller - x and y positions not to be updated
                return value;
            }
        }
    }
}
