using System;

namespace FRAKONET_Tools
{
    public static partial class FTools
    {
        /// <summary>
        /// The folder of the programs' configuration data, KONFIGPRGDATA\ in the system folder; ""
        /// when the system folder is missing.
        /// </summary>
        public static string GetConfigProgDataPath()
        {
            string sys = GetSystempfad();
            return sys == String.Empty ? sys : sys + @"KONFIGPRGDATA\";
        }
    }
}
