/*
 * Validation rule for an interval written as hours, minutes and seconds, accepted only when it
 * parses and lasts at least one minute.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace JaldeRix.Converters
{
    public class ValidScheduleTimeSpanRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                var timeSpan = TimeSpan.ParseExact(value.ToString(), "hh\\:mm\\:ss", System.Globalization.CultureInfo.CurrentUICulture);

                // For example "00:00:59" is 59 seconds and fails, while "00:01:00" reaches 60 and
                // passes. Overflow and format errors also end in the invalid result below.
                if (timeSpan.TotalSeconds >= 60)
                {
                    return new ValidationResult(true, null);
                }
            }
            catch (OverflowException) { }
            catch (FormatException) { }

            return new ValidationResult(false, "Invalid Timespan Format");
        }
    }
}
