using System;
using System.IO;

namespace SWTOOLS
{
    /// <summary>
    /// Log levels as bit flags. The parts of the suite name the levels differently; the names of
    /// one level have the same value.
    /// </summary>
    [Flags]
    public enum Loglevel
    {
        LLErrors = 0x001, Error = LLErrors, Errors = LLErrors, ERROR = LLErrors,
        LL_1_Info = 0x002, Info = LL_1_Info,
        OnlyWarnings = 0x004,
        ShowOperationsState = 0x008,
        AllRequests = 0x010,
        OpcClient = 0x020,
        LLDebug = 0x100, DetailForDebugging = LLDebug, DETAIL = LLDebug
    }

    /// <summary>
    /// The time written before a log line: Local or UTC clock; TimeStamp adds the milliseconds,
    /// Ticks the tick count of the system.
    /// </summary>
    [Flags]
    public enum TimeMode
    {
        Local = 0x01,
        UTC = 0x02, TimeAsUTC = UTC,
        TimeStamp = 0x04,
        Ticks = 0x08
    }

    /// <summary>
    /// Writes log lines to LOG\&lt;program&gt;.LOG in the program's folder (the folder of the
    /// running exe, or the base folder of the application domain).
    /// </summary>
    public static class LogText
    {
        static readonly object sync = new object();
        static Loglevel enabled = (Loglevel)0xFF;

        /// <summary>
        /// Switches the nine levels on or off: errors, levels 1 to 7, debug.
        /// </summary>
        public static void SetAllLogLevels(bool Errors, bool L1, bool L2, bool L3, bool L4, bool L5, bool L6, bool L7, bool Debug)
        {
            bool[] on = { Errors, L1, L2, L3, L4, L5, L6, L7, Debug };
            Loglevel l = 0;
            for (int i = 0; i < on.Length; i++)
                if (on[i]) l |= (Loglevel)(1 << i);
            lock (sync) enabled = l;
        }

        public static bool Write_Line(Loglevel Level, string Text)
        {
            return Write_Line(Level, Text, TimeMode.Local | TimeMode.TimeStamp);
        }

        /// <summary>
        /// True only when the line was written: its level is switched on and the file could be
        /// written.
        /// </summary>
        public static bool Write_Line(Loglevel Level, string Text, TimeMode Mode)
        {
            lock (sync)
            {
                if ((Level & enabled) == 0) return false;
                try
                {
                    string line = String.Empty;
                    if (!String.IsNullOrEmpty(Text))
                    {
                        bool utc = (Mode & TimeMode.UTC) != 0;
                        DateTime t = utc ? DateTime.UtcNow : DateTime.Now;
                        line = t.ToString((Mode & TimeMode.TimeStamp) != 0 ? "dd.MM.yyyy HH:mm:ss.fff" : "dd.MM.yyyy HH:mm:ss") + (utc ? " UTC" : "");
                        if ((Mode & TimeMode.Ticks) != 0) line += String.Format(" [{0}]", Environment.TickCount);
                        line += ": " + Text;
                    }
                    string file = LogFileName();
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, line + Environment.NewLine);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        static string LogFileName()
        {
            System.Reflection.Assembly a = System.Reflection.Assembly.GetEntryAssembly();
            string name = a != null ? a.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
            string dir = a != null ? Path.GetDirectoryName(a.Location) : AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(Path.Combine(dir, "LOG"), Path.GetFileNameWithoutExtension(name) + ".LOG");
        }
    }
}
