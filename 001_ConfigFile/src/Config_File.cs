using System;
using System.IO;
using System.Xml.Serialization;

namespace ConfigFile
{
    /// <summary>
    /// Loads and saves OPCCLIENT_CONFIG.XML (XmlSerializer). The error is returned, null on
    /// success; a missing file gives a FileNotFoundException.
    /// </summary>
    public static class Config_File
    {
        public static Exception LoadFromFile(string FileName, Type ConfigType, out object Config)
        {
            Config = null;
            try
            {
                using (StreamReader sr = new StreamReader(FileName))
                    Config = new XmlSerializer(ConfigType).Deserialize(sr);
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        public static Exception SaveToFile(string FileName, object Config)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(FileName))
                    new XmlSerializer(Config.GetType()).Serialize(sw, Config);
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }
    }
}
