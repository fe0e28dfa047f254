/*
 * Builds the paths of a client XML config file and an INI file under the folder from
 * FTools.GetSystempfad. It reads and writes the INI as a list of lines, retrying with pauses, and
 * returns the last exception instead of throwing. ReadInfo and Write_Info build on ReadIni and
 * WriteIni with the swtools INI helpers to get or set key DPsFromDS in section INFO. Write_Info
 * reads the whole file first and writes it back changed.
 */
using FRAKONET_Tools;
using SWTOOLS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace MireTo
{
    public static class FOpcTools
    {

        public static string GetOpcClientConfigFileName()
        {
            // The relative part has no leading separator, so the path is only valid if
            // GetSystempfad returns a folder ending in one.
            return FTools.GetSystempfad() + @"KONFIGPRGDATA\FRAKONET-OPC-CLIENT\OPCCLIENT_CONFIG.XML";
        }

        public static string GetOpcClientIniFileName()
        {
            return FTools.GetSystempfad() + @"KONFIGPRGDATA\FRAKONET-OPC-CLIENT\OPCCLIENT.INI";
        }

        /// <summary>
        /// Tries up to 5 times with 200 ms pauses and returns the last exception, or null on
        /// success; an empty file is tried as often. A missing file stops at once, and Lines is
        /// then empty.
        /// </summary>
        public static Exception ReadIni(string Filename, out List<string> Lines)
        {
            Exception exp = null;
            Lines = new List<string>();
            int ntrys = 0;
            while (true)
            {
                try
                {
                    Lines = File.ReadAllLines(Filename).ToList();
                    exp = null;
                    // Another process writing the file anew empties it first: an empty file is
                    // read again.
                    if (Lines.Count > 0) break;
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    exp = ex;
                    if (ex is System.IO.FileNotFoundException) break;
                    Thread.Sleep(200);
                }
                // Each empty read, and each failure other than a missing file, counts as one try;
                // after five the loop ends, and if the last try read an empty file the result is
                // null with Lines empty, so callers see success with no lines.
                ntrys++;
                if (ntrys == 5) break;
            }
            return exp;
        }

        /// <summary>
        /// Retries up to five times, pausing 200 ms after each failure, and returns null on the
        /// first successful write or else the last exception.
        /// </summary>
        public static Exception WriteIni(string Filename, List<string> Lines)
        {
            Exception exp = null;
            int ntrys = 0;
            while (true)
            {
                try
                {
                    File.WriteAllLines(Filename, Lines.ToArray());
                    exp = null;
                    break;
                }
                catch (Exception ex)
                {
                    exp = ex;
                    Thread.Sleep(200);
                }
                ntrys++;
                if (ntrys == 5)
                {
                    Lines = null;
                    break;
                }
            }
            return exp;
        }

        public static Exception ReadInfo(out string Info)
        {
            Info = String.Empty;
            string Filename = GetOpcClientIniFileName();
            List<string> Lines;
            Exception exp = ReadIni(Filename, out Lines);
            if (exp == null) Info = swtools.INI_GetString(Lines, "INFO", "DPsFromDS");
            return exp;
        }

        public static Exception Write_Info(string Info)
        {
            string Filename = GetOpcClientIniFileName();
            List<string> Lines;
            // A failed read, including a missing file, skips the write and returns the read error,
            // so this never creates the file, and when it does write, the other sections are kept.
            Exception exp = ReadIni(Filename, out Lines);
            if (exp == null)
            {
                swtools.INI_Write_String(ref Lines, "INFO", "DPsFromDS", Info);
                exp = WriteIni(Filename, Lines);
            }
            return exp;
        }

    }
}
