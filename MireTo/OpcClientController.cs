/*
 * Mirrors control values from the client INI file into a controller. Update reads a build code and
 * a close flag from section CONTROL, keeps them in lock-guarded properties, resets both to 0 in
 * the file and stores an Info text, so each request written there is taken once. SetRequestClose
 * writes the close flag for a later Update to pick up. The watchdog pair writes and reads two
 * timestamps and two intervals in section WATCHDOG. Every method reads the whole file, changes
 * keys, writes it back through FOpcTools and logs the result through LogText.
 */
using SWTOOLS;
using System;
using System.Collections.Generic;
using System.IO;

namespace MireTo
{
    public class OpcClientController
    {
        /// <summary>
        /// Static, so one lock is shared by all instances; it guards each property get or set on
        /// its own and is not held across the steps of the methods below.
        /// </summary>
        public static object sync = new object();

        /// <summary>
        /// Done means no pending build; Update copies the file's value in only while this still
        /// equals Done.
        /// </summary>
        private int buildCsvFileForSetup;
        public int BuildCsvFileForSetup
        {
            get { lock (sync) { return buildCsvFileForSetup; } }
            set { lock (sync) { buildCsvFileForSetup = value; } }
        }

        private bool closeRequested;
        public bool CloseRequested
        {
            get { lock (sync) { return closeRequested; } }
            set { lock (sync) { closeRequested = value; } }
        }

        public OpcClientController()
        {
            BuildCsvFileForSetup = BuildCsvFileForSetup_Common.Done;
            CloseRequested = false;
        }

        /// <summary>
        /// ACHTUNG: In dieser Funktion kann CloseRequested auf true gesetzt werden!
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        public Exception Update(string Info)
        {
            Exception exp = null;
            LogText.Write_Line(Loglevel.DETAIL, "Update Start: BuildCsvFileForSetup = " + BuildCsvFileForSetup, TimeMode.UTC);
            string filename = FOpcTools.GetOpcClientIniFileName();
            // The created file holds both CONTROL keys as 0; its WriteIni result is not checked,
            // so a failed create surfaces as the read error below.
            if (!File.Exists(filename))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                List<string> Lines = new List<string>();
                swtools.INI_Write_Integer(ref Lines, "CONTROL", "BuildCsvFileForSetup", 0);
                swtools.INI_Write_Integer(ref Lines, "CONTROL", "CloseRequested", 0);
                FOpcTools.WriteIni(filename, Lines);
            }
            List<string> Lines_prc_ctrl = null;
            exp = FOpcTools.ReadIni(filename, out Lines_prc_ctrl);
            // A missing file is accepted: ReadIni then leaves the list empty, both keys count as
            // absent, the properties fall back to Done and false, and the write below creates the
            // file.
            if (exp == null || exp is FileNotFoundException)
            {
                int value = 0;
                if (swtools.INI_GetInteger(Lines_prc_ctrl, "CONTROL", "BuildCsvFileForSetup", out value))
                {
                    // A pending non-Done value is kept; the file's value is still reset to 0
                    // below, so it is not seen again.
                    if (this.BuildCsvFileForSetup == BuildCsvFileForSetup_Common.Done)
                        this.BuildCsvFileForSetup = value;
                }
                else
                    this.BuildCsvFileForSetup = BuildCsvFileForSetup_Common.Done;

                LogText.Write_Line(Loglevel.DETAIL,"Update: BuildCsvFileForSetup = " + BuildCsvFileForSetup, TimeMode.UTC);
                // Only values above 0 request closing; 0 and negative values clear the flag.
                if (swtools.INI_GetInteger(Lines_prc_ctrl, "CONTROL", "CloseRequested", out value))
                    this.CloseRequested = (value > 0);
                else
                    this.CloseRequested = false;                
                // Both requests are cleared in the file on every successful read, and Info is
                // rewritten each time, even when nothing changed.
                swtools.INI_Write_Integer(ref Lines_prc_ctrl, "CONTROL", "BuildCsvFileForSetup", 0);
                swtools.INI_Write_Integer(ref Lines_prc_ctrl, "CONTROL", "CloseRequested", 0);
                swtools.INI_Write_String(ref Lines_prc_ctrl, "INFO", "DPsFromDS", Info);
                exp = FOpcTools.WriteIni(filename, Lines_prc_ctrl);
            }
            if (exp != null)
                LogText.Write_Line(Loglevel.ERROR, String.Format("Update {0} failed! ({1})", filename, exp.Message), TimeMode.UTC);
            return exp;
        }

        public bool SetRequestClose(bool CloseRequest)
        {
            Exception exp = null;
            int i_close_request = 0;
            if (CloseRequest) i_close_request = 1;
            LogText.Write_Line(Loglevel.DETAIL, String.Format("Set CloseRequestFlag to {0}...", i_close_request), TimeMode.UTC);
            string filename = FOpcTools.GetOpcClientIniFileName();
            List<string> Lines_prc_ctrl = null;
            exp = FOpcTools.ReadIni(filename, out Lines_prc_ctrl);
            // On a missing file the list is empty, so the file is created holding only
            // CloseRequested; a missing directory gives a different exception, and then nothing is
            // written.
            if (exp == null || exp is FileNotFoundException)
            {
                swtools.INI_Write_Integer(ref Lines_prc_ctrl, "CONTROL", "CloseRequested", i_close_request);
                exp = FOpcTools.WriteIni(filename, Lines_prc_ctrl);
            }
            if (exp == null)
                LogText.Write_Line(Loglevel.DETAIL, "CloseRequestFlag successfully set!", TimeMode.UTC);
            else
                LogText.Write_Line(Loglevel.ERROR, String.Format("Setting CloseRequestFlag failed! ({0})", exp.Message), TimeMode.UTC);
            // True only when both the read (or a missing file) and the write succeeded.
            return (exp == null);            
        }

        public bool WriteOldestValueReadTimeStamp(DateTime TimeStampOldestValueRead, DateTime TimeStampLastCsvExport, int MaxIntervalValueRead, int IntervalCsvImport)
        {
            List<string> Lines;
            Exception exp = null;
            string filename = FOpcTools.GetOpcClientIniFileName();
            // A missing file gives an empty list, so only the WATCHDOG section is written; the
            // directory is not created here.
            if (File.Exists(filename))
                exp = FOpcTools.ReadIni(filename, out Lines);
            else
                Lines = new List<string>();
            if (exp == null)
            {
                // Times are stored as int and read back by casting to uint before
                // swtools.Time1980ToTime.
                swtools.INI_Write_Integer(ref Lines, "WATCHDOG", "TimeStampOldestValue", (int)swtools.TimeToTime1980(TimeStampOldestValueRead));
                swtools.INI_Write_Integer(ref Lines, "WATCHDOG", "TimeStampLastCsvExport", (int)swtools.TimeToTime1980(TimeStampLastCsvExport));
                swtools.INI_Write_Integer(ref Lines, "WATCHDOG", "MaxIntervalValueRead", MaxIntervalValueRead);
                swtools.INI_Write_Integer(ref Lines, "WATCHDOG", "IntervalCsvImport", IntervalCsvImport);
                exp = FOpcTools.WriteIni(filename, Lines);
            }
            if (exp == null)
                LogText.Write_Line(Loglevel.DETAIL, String.Format("Watchdog written: TimeStampOldestValue = {0}  TimeStampLastCsvExport = {1} ", TimeStampOldestValueRead.ToLocalTime(), TimeStampLastCsvExport.ToLocalTime()), TimeMode.UTC);
            else
                LogText.Write_Line(Loglevel.ERROR, String.Format("Writting  TimeStampOldestValue failed! ({0})", exp.Message), TimeMode.UTC);

            return (exp == null);
        }

        public bool ReadOldestValueReadTimeStamp(out DateTime TimeStampWatdogFile, out DateTime TimeStampOldestValueRead, out DateTime TimeStampLastCsvExport, out int MaxIntervalValueRead, out int IntervalCsvImport)
        {
            List<string> Lines;
            Exception exp = null;
            int i = 0;
            string filename = FOpcTools.GetOpcClientIniFileName();
            // Taken from the file's last write time and converted to UTC, before the read and
            // whether or not it succeeds.
            TimeStampWatdogFile = File.GetLastWriteTime(filename).ToUniversalTime();
            TimeStampOldestValueRead = DateTime.MinValue;
            TimeStampLastCsvExport = DateTime.MinValue;
            MaxIntervalValueRead = 0;
            IntervalCsvImport = 0;
            exp = FOpcTools.ReadIni(filename, out Lines);
            if (exp == null)
            {
                // Keys are read in order, and the first missing one stops the rest: if
                // TimeStampLastCsvExport is absent, that time stays MinValue and both intervals
                // stay 0.
                bool ok = swtools.INI_GetInteger(Lines, "WATCHDOG", "TimeStampOldestValue", out i);
                if (ok)
                    TimeStampOldestValueRead = swtools.Time1980ToTime((uint)i);                
                if (ok && (ok = swtools.INI_GetInteger(Lines, "WATCHDOG", "TimeStampLastCsvExport", out i)))
                    TimeStampLastCsvExport = swtools.Time1980ToTime((uint)i);
                if (ok)
                    ok = swtools.INI_GetInteger(Lines, "WATCHDOG", "MaxIntervalValueRead", out MaxIntervalValueRead);
                if (ok)
                    swtools.INI_GetInteger(Lines, "WATCHDOG", "IntervalCsvImport", out IntervalCsvImport);
                // Returns true whenever the read succeeded, also for an empty file or missing
                // keys, with the defaults set above.
                return true;
            }            
            // A failed read, including a missing file, returns false with all outputs at their
            // defaults.
            LogText.Write_Line(Loglevel.ERROR, String.Format("Reading  TimeStampOldestValue failed! ({0})", exp.Message), TimeMode.UTC);
            return false;
        }

    }
}
