/*
 * Fixed locations under the machine-wide common application data folder, including the writable
 * configuration file.
 */
using System;
using System.IO;
using VelriBex;

namespace EVRONO
{
    internal static class FilePaths
    {
        internal static readonly string Main = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Vendorsoft\\EVRONO"));
        internal static readonly string WriteableConfig = Path.Combine(Main, "config.xml");
    }
}
