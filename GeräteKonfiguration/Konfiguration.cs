using System;
using System.IO;
using System.Xml.Serialization;

namespace GeräteKonfiguration
{
    /// <summary>
    /// Device configurations kept as XML files (XmlSerializer).
    /// </summary>
    public static class Konfiguration
    {
        /// <summary>
        /// Reads an object of type t from the file; null on success, else the error (o is then
        /// null).
        /// </summary>
        public static Exception LoadFromFile(string Filename, Type t, out object o)
        {
            o = null;
            try
            {
                using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                {
                    o = new XmlSerializer(t).Deserialize(fs);
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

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
