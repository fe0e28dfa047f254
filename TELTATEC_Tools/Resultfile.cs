using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TELTATEC_Tools
{
    /// <summary>
    /// The result file (.ERG) that DatenLoader writes after a run: a first line "Status=n" (n >= 0:
    /// records imported; negative: error, -1025 no valid licence, -1030 no records to import), then
    /// its messages, one a line, each behind a time stamp "dd.MM.yyyy HH:mm:ss.fff: ".
    /// </summary>
    public class Resultfile
    {
        public int Status { get; private set; }
        public List<string> ErrorList { get; private set; }

        /// <summary>
        /// Null when the file was read.
        /// </summary>
        public Exception Load(string FileName)
        {
            try
            {
                List<string> lines = File.ReadAllLines(FileName).ToList();
                if (lines.Count == 0 || !lines[0].StartsWith("Status=")) throw new FormatException(FileName + ": keine Statuszeile");
                Status = int.Parse(lines[0].Substring(7));
                ErrorList = lines.Skip(1).ToList();
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }
    }
}
