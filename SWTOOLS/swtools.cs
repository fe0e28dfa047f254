using System;
using System.Collections.Generic;
using System.Globalization;

namespace SWTOOLS
{
    /// <summary>
    /// General tools of the suite. The class is partial: each group of members stands in a file of
    /// its own (swtools.*.cs).
    /// </summary>
    public static partial class swtools
    {
        static readonly DateTime Time1980 = new DateTime(1980, 1, 1);

        /// <summary>
        /// Seconds since 01.01.1980 00:00, taken as the time stands: no time-zone conversion.
        /// </summary>
        public static uint TimeToTime1980(this DateTime t)
        {
            return (uint)((t.Ticks - Time1980.Ticks) / TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// The inverse of TimeToTime1980; the result has DateTimeKind.Unspecified.
        /// </summary>
        public static DateTime Time1980ToTime(this uint t)
        {
            return new DateTime(Time1980.Ticks + t * TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// Value of "Key=Value" below "[Section]"; an empty string when the section or the key is
        /// missing. Section and key names are compared without case.
        /// </summary>
        public static string INI_GetString(List<string> Lines, string Section, string Key)
        {
            int i = INI_FindKey(Lines, Section, Key);
            if (i < 0) return String.Empty;
            return Lines[i].Substring(Lines[i].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// False when the key is missing or its value is no integer.
        /// </summary>
        public static bool INI_GetInteger(List<string> Lines, string Section, string Key, out int Value)
        {
            return int.TryParse(INI_GetString(Lines, Section, Key), NumberStyles.Integer, CultureInfo.InvariantCulture, out Value);
        }

        public static void INI_Write_Integer(ref List<string> Lines, string Section, string Key, int Value)
        {
            INI_Write_String(ref Lines, Section, Key, Value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Replaces the value of the key, or adds the key at the end of its section, or the section
        /// at the end of the lines.
        /// </summary>
        public static void INI_Write_String(ref List<string> Lines, string Section, string Key, string Value)
        {
            if (Lines == null) Lines = new List<string>();
            string line = Key + "=" + Value;
            int i = INI_FindKey(Lines, Section, Key);
            if (i >= 0)
            {
                Lines[i] = line;
                return;
            }
            int s = INI_FindSection(Lines, Section);
            if (s < 0)
            {
                Lines.Add("[" + Section + "]");
                Lines.Add(line);
                return;
            }
            int end = INI_SectionEnd(Lines, s);
            while (end > s + 1 && Lines[end - 1].Trim() == String.Empty) end--;
            Lines.Insert(end, line);
        }

        static int INI_FindSection(List<string> Lines, string Section)
        {
            if (Lines == null) return -1;
            string head = "[" + Section + "]";
            for (int i = 0; i < Lines.Count; i++)
                if (String.Equals(Lines[i].Trim(), head, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        static int INI_SectionEnd(List<string> Lines, int s)
        {
            int end = s + 1;
            while (end < Lines.Count && !Lines[end].TrimStart().StartsWith("[")) end++;
            return end;
        }

        static int INI_FindKey(List<string> Lines, string Section, string Key)
        {
            int s = INI_FindSection(Lines, Section);
            if (s < 0) return -1;
            int end = INI_SectionEnd(Lines, s);
            for (int i = s + 1; i < end; i++)
            {
                int eq = Lines[i].IndexOf('=');
                if (eq > 0 && String.Equals(Lines[i].Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }
    }
}
