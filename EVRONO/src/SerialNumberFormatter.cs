using System;
using System.Globalization;

namespace EVRONO
{
    /// <summary>
    /// Turns the serial number stored in a unit's flash (entry 6) into the text printed on the unit.
    /// </summary>
    internal static class SerialNumberFormatter
    {
        /// <summary>
        /// Formats a serial number as a letter and six digits. Bit 31 is a flag, not part of the
        /// number; the millions give the letter (1 is 'A'), e.g. 3051234 gives "C051234".
        /// </summary>
        /// <param name="serialNumber">The serial number as stored in flash.</param>
        /// <returns>The printed form of the serial number.</returns>
        internal static string SerialNumberToString(uint serialNumber)
        {
            uint number = serialNumber & ~((uint)1 << 31);
            uint prefix = number / 1000000;
            uint rest = number % 1000000;
            return ((char)(prefix + 64)).ToString() + (rest / 10000).ToString("00", CultureInfo.InvariantCulture) + (rest % 10000).ToString("0000", CultureInfo.InvariantCulture);
        }
    }
}
