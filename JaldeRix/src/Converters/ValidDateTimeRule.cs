/*
 * Validation rule that accepts input only when DateTime.TryParse reads it under the current
 * culture. The cultureInfo argument is not used, and null or non-string values fail.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace JaldeRix.Converters
{
    public class ValidDateTimeRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            DateTime dt;
            string dateTime = value as string;

            if (DateTime.TryParse(dateTime, out dt))
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "Invalid Date Time Format");
        }
    }
}
