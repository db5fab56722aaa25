// Stand-in for the Windows Installer's database of installed components, used off Windows where
// msi.dll is absent. The file named by the environment variable VELDEREN_INSTALLED_COMPONENTS
// lists one installed component a line: "{upgrade code} {component code} path"; blank lines and
// lines starting with '#' are skipped.
using System;
using System.IO;

namespace Velderen.Windows.Installer
{
    internal static class InstalledComponentsMap
    {
        internal const string FileVariable = "VELDEREN_INSTALLED_COMPONENTS";

        /// <summary>
        /// Null when no map is set or the map doesn't list the component under that upgrade code.
        /// </summary>
        internal static string GetComponentPath(string upgradeCode, string componentCode)
        {
            string mapFile = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(mapFile) || !File.Exists(mapFile))
                return null;

            foreach (string line in File.ReadAllLines(mapFile))
            {
                string entry = line.Trim();
                if (entry.Length == 0 || entry.StartsWith("#"))
                    continue;

                string[] fields = entry.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 3
                    && string.Equals(fields[0], upgradeCode, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(fields[1], componentCode, StringComparison.OrdinalIgnoreCase))
                {
                    return fields[2].Trim();
                }
            }

            return null;
        }
    }
}
