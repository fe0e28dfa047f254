using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SWTOOLS
{
    public static partial class swtools
    {
        /// <summary>
        /// The name with every character that a Windows file name may not hold replaced.
        /// </summary>
        public static string MakeValidFilename(string Name, char Replacement)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(@"\/:*?""<>|").ToArray();
            return new string(Name.Select(c => invalid.Contains(c) ? Replacement : c).ToArray());
        }

        /// <summary>
        /// The decimal separator of the current culture.
        /// </summary>
        public static char GetDecimalTrenner()
        {
            return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
        }

        /// <summary>
        /// The point of the grid (multiples of Grid seconds) nearest to the time in seconds.
        /// </summary>
        public static uint GetNearestIntervallOnGrid(this uint Time, uint Grid)
        {
            return (uint)(((ulong)Time + Grid / 2) / Grid * Grid);
        }
    }
}
