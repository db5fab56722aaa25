/*
 * Discovers configuration packages by loading assemblies and creating instances of their public
 * concrete classes that implement the package interface. The command line chooses the source: a
 * directory to scan, a single assembly, or, when neither is given with a value, file paths listed
 * in the local machine registry. Each candidate file is loaded and probed in turn; a failure for
 * one file or one type is written to the debug output and skipped, so the rest still load.
 * Packages are returned in the order their files and types were probed.
 */
namespace Velderen.Configuration.Windows.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Velderen.Configuration.Windows;
    using Microsoft.Win32;

    /// <summary>
    /// The configuration package logic.
    /// </summary>
    internal static class PackageLoader
    {
        #region Methods

        internal static IEnumerable<IConfigurationPackage> LoadPackages()
        {
            List<IConfigurationPackage> packages = new List<IConfigurationPackage>();

            Debug.WriteLine("Loading packages...");

            // Parse the command-line args.
            ParseState argsState = ParseState.Unknown;
            string argsValue = string.Empty;
            // Only the first path or assembly flag counts, and the argument right after it is
            // taken as its value, even if it is another flag; anything after that is ignored.
            // Example: '-p C:\Plugins' selects a scan of C:\Plugins.
            foreach (string arg in Program.Args)
            {
                if (argsState != ParseState.Unknown)
                {
                    argsValue = arg;
                    break;
                }

                if (arg == "--path" || arg == "-p") argsState = ParseState.Path;
                else if (arg == "--assembly" || arg == "-a") argsState = ParseState.Assembly;
            }

            // A flag given as the last argument, or followed by an empty one, falls back to the
            // registry.
            if (string.IsNullOrEmpty(argsValue))
            {
                // No value was given to the argument, reset the state.
                argsState = ParseState.Unknown;
            }

            IEnumerable<FileInfo> fileInfos = new FileInfo[0];

            // Load based on how we've parsed the args.
            if (argsState == ParseState.Unknown)
            {
                /*
                 * Load from Windows registry.
                 * 
                 * EXAMPLE CONFIG KEYS:
                 * 
                 *     [HKEY_LOCAL_MACHINE\SOFTWARE\Velderen\Products\*\Configuration]
                 *     @="DefaultValue"
                 *     "OtherValue"="OtherData"
                 *     
                 *     [HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Velderen\Products\*\Configuration]
                 *     @="DefaultValue"
                 *     "OtherValue"="OtherData"
                 */
                string configKeys32 = @"SOFTWARE\Velderen\Products";
                string configKeys64 = @"SOFTWARE\Wow6432Node\Velderen\Products";

                // The non-redirected key is tried first; the Wow6432Node key is used only when the
                // first is absent.
                RegistryKey topKey = Registry.LocalMachine.OpenSubKey(configKeys32, false);
                if (topKey == null) {
                    topKey = Registry.LocalMachine.OpenSubKey(configKeys64, false);
                }

                if (topKey == null) {
                    Debug.WriteLine(string.Format("Registry keys {0} or {1} not found!", configKeys32, configKeys64));
                }
                else
                {
                    List<FileInfo> tempFileInfos = new List<FileInfo>();

                    foreach (string productKeyName in topKey.GetSubKeyNames())
                    {
                        RegistryKey productSubKey = topKey.OpenSubKey(string.Format(@"{0}\Configuration", productKeyName), false);
                        if (productSubKey == null) continue;

                        // Every string or expandable-string value under a product's Configuration
                        // subkey, the default value included, is read as a file path; GetValue
                        // expands environment variables in expandable strings, and paths to
                        // missing files are dropped.
                        foreach (string productValueName in productSubKey.GetValueNames())
                        {
                            RegistryValueKind kind = productSubKey.GetValueKind(productValueName);
                            if (kind != RegistryValueKind.ExpandString && kind != RegistryValueKind.String) continue;

                            string productValueData = productSubKey.GetValue(productValueName) as string;
                            if (string.IsNullOrEmpty(productValueData)) continue;

                            FileInfo value = new FileInfo(productValueData);
                            if(value.Exists) tempFileInfos.Add(value);
                        }
                    }

                    fileInfos = tempFileInfos.ToArray();
                }
            }
            else if (argsState == ParseState.Path)
            {
                /* Search in specified path. */
                DirectoryInfo directory = new DirectoryInfo(argsValue.TrimEnd('"'));
                // Trailing quote characters have been stripped from the value, such as one left
                // when a quoted path ends in a backslash.
                Debug.WriteLine(string.Format("Searching in path '{0}'...", directory));

                if (!directory.Exists)
                {
                    Debug.WriteLine(string.Format("Path '{0}' does not exist.", directory));
                    return packages;
                }
                else
                {
                    List<FileInfo> tempFileInfos = new List<FileInfo>();
                    // Only the top level is searched, DLLs before EXEs; a missing directory has
                    // already returned an empty list.
                    tempFileInfos.AddRange(directory.GetFiles("*.dll", SearchOption.TopDirectoryOnly));
                    tempFileInfos.AddRange(directory.GetFiles("*.exe", SearchOption.TopDirectoryOnly));
                    fileInfos = tempFileInfos.ToArray();
                }
            }
            else if (argsState == ParseState.Assembly)
            {
                /* Search in specified assembly. */
                FileInfo file = new FileInfo(argsValue);
                Debug.WriteLine(string.Format("Searching file '{0}'...", file));

                if (!file.Exists)
                {
                    Debug.WriteLine(string.Format("File '{0}' does not exist.", file));
                    return packages;
                }
                else
                { 
                    fileInfos = new FileInfo[] { file };
                }
            }

            foreach (FileInfo fileInfo in fileInfos)
            {
                try
                {
                    // Any exception while loading or probing a file, such as one that is not a
                    // .NET assembly, skips only that file.
                    foreach (IConfigurationPackage package in LoadPackages(fileInfo.FullName)) 
                    {
                        if (package == null) continue;
                        packages.Add(package);
                    }
                }
                catch (Exception ex) 
                {
                    Debug.WriteLine(string.Format("Error probing file '{0}'", fileInfo));
                    Debug.WriteLine(ex.ToString());
                    continue;
                }
            }

            // Example: one package logs '1 package loaded.', three log '3 packages loaded.'
            Debug.WriteLine(string.Format("{0} package{1} loaded.", packages.Count, packages.Count == 1 ? "" : "s"));
            return packages;
        }

        private static IEnumerable<IConfigurationPackage> LoadPackages(string fileName)
        {
            List<IConfigurationPackage> packages = new List<IConfigurationPackage>();

            // A file named Configurator.Core, with any extension and matched case-sensitively, is
            // never probed and yields no packages.
            if (Path.GetFileNameWithoutExtension(fileName) == "Configurator.Core") return packages;

            Debug.WriteLine(string.Format("Probing file: '{0}'...", fileName));
            Assembly assembly = Assembly.LoadFrom(fileName);
            if (assembly == null) return packages;

            Type hostType = typeof(IConfigurationPackage);
            // Only public types are considered; each must be a non-abstract class assignable to
            // the package interface with a public parameterless constructor, and one instance is
            // created per matching type.
            foreach (Type type in assembly.GetExportedTypes())
            {
                try
                {
                    if (type.IsAbstract || !type.IsClass) continue;

                    if (hostType.IsAssignableFrom(type))
                    {
                        ConstructorInfo constructor = type.GetConstructor(new Type[0]);
                        if (constructor != null)
                        {
                            packages.Add(constructor.Invoke(new object[0]) as IConfigurationPackage);
                            Debug.WriteLine(string.Format("Found package: '{0}'", type.FullName));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from checking or constructing one type skips just that type,
                    // while one from loading the assembly or listing its types reaches the caller.
                    Debug.WriteLine(string.Format("Error probing type '{0}'.", type.FullName));
                    Debug.WriteLine(ex.ToString());
                    continue;
                }
            }

            return packages;
        }

        #endregion

        #region Enums

        /// <summary>
        /// Unknown means no usable flag was found and selects the registry.
        /// </summary>
        private enum ParseState
        {
            Unknown,
            Path,
            Assembly,
        }

        #endregion
    }
}
