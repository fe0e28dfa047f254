using System;
using System.IO;
using System.Xml.Serialization;

namespace GeräteKonfiguration
{
    public static partial class Konfiguration
    {
        /// <summary>
        /// Writes the object to the file as XML; null on success, else the error.
        /// </summary>
        public static Exception SaveToFile(string Filename, object o)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(Filename))
                    new XmlSerializer(o.GetType()).Serialize(sw, o);
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
