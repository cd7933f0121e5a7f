/*
 * Checks whether a user-entered string is usable as an IP address or a host name. IsValidIPAddress
 * first tries a manual split-and-parse IPv4 check. If that fails, it falls back to
 * IPAddress.TryParse and accepts only IPv6 results. IsValidHostName passes the string to a
 * character-by-character label scan. The regular expressions give an alternative pattern-based
 * form of both checks.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Sockets;

namespace JaldeRix
{
    internal static class ConnectionStringValidation
    {
        #region Instance

        #region Fields

        internal const string IPAddressRegularExpression = @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$";
        /// <summary>
        /// Dot-separated labels that begin with a letter, end with a letter or digit and may hold
        /// hyphens inside, e.g. "my-host.local".
        /// </summary>
        internal const string HostNameRegularExpression = @"^(([a-zA-Z]|[a-zA-Z][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z]|[A-Za-z][A-Za-z0-9\-]*[A-Za-z0-9])$";

        #endregion

        internal static bool IsValidIPAddress(string ipAddress)
        {
            // A null address throws here, because the IPv4 check splits the string without a null
            // test.
            if (IsValidIPv4Address(ipAddress))
                return true;

            IPAddress ipAddr;
            // The family test rejects IPv4 shorthand that TryParse still accepts, such as "10",
            // which parses as 0.0.0.10.
            if (IPAddress.TryParse(ipAddress, out ipAddr))
                if (ipAddr.AddressFamily == AddressFamily.InterNetworkV6)
                    return true;

            return false;
        }

        internal static bool IsValidHostName(string hostname)
        {
            // A null hostname throws, because the scan reads its Length unchecked.
            if (IsValidDomainAddress(hostname))
                return true;
            return false;
        }

        private static bool IsValidIPAddressRegex(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
                return false;
            return Regex.IsMatch(ipAddress, IPAddressRegularExpression);
        }
        private static bool IsValidHostNameRegex(string hostname)
        {
            if (string.IsNullOrEmpty(hostname))
                return false;

            return Regex.IsMatch(hostname, HostNameRegularExpression);
        }

        /// <summary>
        /// https://social.msdn.microsoft.com/Forums/windows/en-US/10a6710d-98b8-4400-a12e-8e2bf7294ceb/building-an-ip-address-validation-mask?forum=winforms
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private static bool IsValidIPv4Address(string address)
        {
            // IP Addresses are 4 byte values
            string[] parts = address.Split(new char[] { '.' });
            // "1.2.3" gives three parts and "1.2.3.4.5" gives five, so both fail.
            if (parts.Length != 4)
                return false;

            //All 4 values must be bytes
            for (int i = 0; i < 4; i++)
            {
                if (parts[i].Length == 0)
                    return false;
                uint p;
                if (!uint.TryParse(parts[i], out p))
                    return false;
                // Rejects octets above one byte, e.g. "256".
                if (p > 0xff)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// https://social.msdn.microsoft.com/Forums/en-US/c069f5d6-5df4-4f93-bc8d-5aea49883430/validate-domain-name
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private static bool IsValidDomainAddress(string address)
        {
            // An empty string skips the loop and returns true.
            var length = address.Length;

            // Counts characters in the current label, and 0 marks the start of a label.
            int acc = 0;

            for (var index = 0; index < length; index++)
            {
                char oneChar = address[index];
                if (acc == 0)
                {
                    // A label must start with a letter or digit, so "-a.com" and ".com" fail.
                    // Char.IsLetterOrDigit also accepts non-ASCII letters.
                    if (!Char.IsLetterOrDigit(oneChar))
                        return false;
                }
                else
                {
                    if (oneChar == '.')
                    {
                        // Rejects "a..b". A single trailing dot has no next character to test, so
                        // "example.com." passes.
                        if (index + 1 < length &&
                            address[index + 1] == '.')
                            return false;
                        acc = 0;

                        // Skips the increment so the dot is not counted in the new label.
                        continue;
                    }
                    else
                        if (!char.IsLetterOrDigit(oneChar) &&
                            oneChar != '-' && oneChar != '_')
                        return false;
                }

                acc++;

                // A label reaches 64 characters only on its 64th character, so 63 is the longest
                // label accepted.
                if (acc == 64)
                    return false;
            }

            return true;
        }
        #endregion
    }
}
