using System;
using System.Globalization;
using System.IO;

namespace SWTOOLS
{
    public static partial class swtools
    {
        /// <summary>
        /// A number written with a decimal comma or point.
        /// </summary>
        public static bool GetDouble(string Text, out double Value)
        {
            return double.TryParse((Text ?? String.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out Value);
        }

        /// <summary>
        /// The program's folder in the common documents of the machine (in the common application
        /// data where the system has no common documents), with a separator at its end.
        /// </summary>
        public static string GetCommonDocumentsDirForThisApplication()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            if (dir == String.Empty) dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(dir, GetMainAssemblyName().Name) + Path.DirectorySeparatorChar;
        }
    }
}
