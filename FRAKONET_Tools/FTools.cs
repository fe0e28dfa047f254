using Microsoft.Win32;
using SWTOOLS;
using System;

namespace FRAKONET_Tools
{
    /// <summary>
    /// Tools of the suite: the paths of the installation, kept in the registry key
    /// HKLM\SOFTWARE\GARNENO\SYSTEM. The class is partial: each group of members stands in a file
    /// of its own.
    /// </summary>
    public static partial class FTools
    {
        const string RegKeySystem = @"SOFTWARE\GARNENO\SYSTEM";

        /// <summary>
        /// The system folder (value SYSTEMDIR), ending with a backslash; "" when it is missing.
        /// </summary>
        public static string GetSystempfad()
        {
            return GetRegistryPath("SYSTEMDIR");
        }

        static string GetRegistryPath(string Name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegKeySystem, false))
            {
                string path = key == null ? null : key.GetValue(Name) as string;
                return String.IsNullOrEmpty(path) ? String.Empty : swtools.ibksl(path);
            }
        }
    }
}
