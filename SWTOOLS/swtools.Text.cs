using System;

namespace SWTOOLS
{
    public static partial class swtools
    {
        /// <summary>
        /// "Include backslash": the path with a backslash at its end.
        /// </summary>
        public static string ibksl(string Path)
        {
            if (Path == null) Path = String.Empty;
            return Path.EndsWith(@"\") ? Path : Path + @"\";
        }

        /// <summary>
        /// The part of Text after StartMarker, searched from StartPos on (an empty marker starts at
        /// StartPos), up to the first of the '|'-separated EndMarkers or to the end of the text.
        /// "" when the text is null or too short, or the start marker is missing.
        /// </summary>
        public static string GetEintrag(this string Text, int StartPos, string StartMarker, string EndMarkers, bool IgnoreCase)
        {
            StringComparison cmp = IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (Text == null || StartPos < 0 || StartPos > Text.Length) return String.Empty;
            int start = StartPos;
            if (!String.IsNullOrEmpty(StartMarker))
            {
                start = Text.IndexOf(StartMarker, StartPos, cmp);
                if (start < 0) return String.Empty;
                start += StartMarker.Length;
            }
            int end = Text.Length;
            foreach (string m in (EndMarkers ?? String.Empty).Split('|'))
            {
                if (m.Length == 0) continue;
                int i = Text.IndexOf(m, start, cmp);
                if (i >= 0 && i < end) end = i;
            }
            return Text.Substring(start, end - start);
        }
    }
}
