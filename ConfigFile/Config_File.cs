using System;

namespace ConfigFile
{
    /// <summary>
    /// Loads and saves OPCCLIENT_CONFIG.XML with the suite's XML store of configurations. The
    /// error is returned, null on success; a missing file gives a FileNotFoundException.
    /// </summary>
    public static class Config_File
    {
        public static Exception LoadFromFile(string FileName, Type ConfigType, out object Config)
        {
            return GeräteKonfiguration.Konfiguration.LoadFromFile(FileName, ConfigType, out Config);
        }

        public static Exception SaveToFile(string FileName, object Config)
        {
            return GeräteKonfiguration.Konfiguration.SaveToFile(FileName, Config);
        }
    }
}
