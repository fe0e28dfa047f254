using System;
using System.IO;

namespace FRAKOCOM
{
    /// <summary>
    /// A connection file (.CON): one connection string as plain text, e.g.
    /// "TCP=127.0.0.1:5020".
    /// </summary>
    public static class ConnectionFile
    {
        /// <summary>
        /// The connection string of the file, "" when it is missing, empty or cannot be read.
        /// </summary>
        public static string Read(string Filename)
        {
            try
            {
                return File.ReadAllText(Filename).Trim();
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
}
