using Microsoft.Win32;
using System;
using System.IO;

namespace FRAKONET_Tools
{
    public static partial class FTools
    {
        /// <summary>
        /// The folder of the Firebird installation, as its installer enters it in the registry
        /// (HKLM\SOFTWARE\Firebird Project\Firebird Server\Instances, value DefaultInstance), ending
        /// with a directory separator; "" when Firebird is not installed. Below it stand bin\gsec.exe
        /// and the security database.
        /// </summary>
        public static string GetFirbirdPath()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Firebird Project\Firebird Server\Instances", false))
            {
                string path = key == null ? null : key.GetValue("DefaultInstance") as string;
                if (String.IsNullOrEmpty(path)) return String.Empty;
                return path.EndsWith(@"\") || path.EndsWith("/") ? path : path + Path.DirectorySeparatorChar;
            }
        }
    }
}
