using System;
using System.IO;
using System.Reflection;

namespace SWTOOLS
{
    /// <summary>
    /// Where a program keeps its data: Automatic is the program's folder in the common application
    /// data of the machine.
    /// </summary>
    public enum DataDirMode
    {
        Automatic
    }

    public static partial class swtools
    {
        public static DataDirMode DataDirMode = DataDirMode.Automatic;

        /// <summary>
        /// The data folder of the program, with a separator at its end; set by the program at its start.
        /// </summary>
        public static string DataDir = String.Empty;

        public static string GetDataDir(DataDirMode Mode)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GetMainAssemblyName().Name) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The name of the program's exe (of the calling assembly where there is none, as in tests).
        /// </summary>
        public static AssemblyName GetMainAssemblyName()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName();
        }

        /// <summary>
        /// The message of the exception followed by those of its inner exceptions, one a line.
        /// </summary>
        public static string GetCompleteExceptionMessage(this Exception ex)
        {
            string s = ex.Message;
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                s += Environment.NewLine + inner.Message;
            return s;
        }

        /// <summary>
        /// Takes the first entry, up to the separator, off the line and returns it trimmed; without
        /// a separator the whole rest, and the line is left empty.
        /// </summary>
        public static string MoveEintrag(ref string Line, string Separator)
        {
            if (Line == null) Line = String.Empty;
            int i = Line.IndexOf(Separator, StringComparison.Ordinal);
            string entry = i < 0 ? Line : Line.Substring(0, i);
            Line = i < 0 ? String.Empty : Line.Substring(i + Separator.Length);
            return entry.Trim();
        }
    }
}
