/*
 * Keeps the readings of one OPC server in text files in the DATA folder, one semicolon-separated
 * line per value: data point ID, seconds since 1980, server time stamp, value and quality.
 * Write_Entry appends to the in-use file ".DA_", or to the fast-data file ".DA~" while the
 * controller's BuildCsvFileForSetup is above zero. RenameDataFile moves the in-use file to ".DAT".
 * ReadAllEntries parses the ".DAT" file, or the ".DA~" file in the IsBuilding state, into
 * ServerHistoryEntry objects, and DeleteDataFile removes the ".DAT" file. All file names are fixed
 * in the constructor from server ID and folder.
 */
using ConfigFile;
using MireTo;
using Softing.OPCToolbox;
using SWTOOLS;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SyneTec
{
    class ServerHistoryData
    {
        
        /// <summary>
        /// "{0:D2}" pads the server ID to at least two digits: server 1 with ".DA_" gives
        /// DATA_SERVER_01.DA_, server 123 gives DATA_SERVER_123.DA_.
        /// </summary>
        public static string DataFilename = "DATA_SERVER_{0:D2}";
        public static string DataFilenameExtWhenUsed = ".DA_";
        public static string DataFilenameExtAfterRename = ".DAT";
        /// <summary>
        /// The INI handler of GarnenoOPCClientsManagment deletes every file with this extension in
        /// DATA.
        /// </summary>
        public static string DataFilenameExtForFastData = ".DA~";

        string dataDir;
        OPCCLIENT_SETTINGS config;
        OpcClientController oCC;

        // Dateinamen
        string filename_inUse;
        string filename_ForCsvExport;
        string filename_ForFastData;

        ushort opcServerId;

        public static string GetFilename_inUse(string DataDir, ushort OpcServerId)
        {
            return Path.Combine(DataDir, string.Format(DataFilename + DataFilenameExtWhenUsed, OpcServerId));
        }

        public static string GetFilename_For_CsvExport(string DataDir, ushort OpcServerId)
        {
            return Path.Combine(DataDir, string.Format(DataFilename + DataFilenameExtAfterRename, OpcServerId));
        }
        public static string GetFilename_For_FastData(string DataDir, ushort OpcServerId)
        {
            return Path.Combine(DataDir, string.Format(DataFilename + DataFilenameExtForFastData, OpcServerId));
        }

        /// <summary>
        /// Group of the last accepted write, set only by Write_Entry; together with each data
        /// point's LastTimeRead it rejects a repeated read event.
        /// </summary>
        public uint groupId_Old = 0;
        public ServerHistoryData(ushort OpcServerId, OPCCLIENT_SETTINGS Config, string DataDir, OpcClientController OCC)
        {
            opcServerId = OpcServerId;
            config = Config;
            dataDir = DataDir;
            oCC = OCC;

            // All three names are built once here; the ChangeExtension call in Write_Entry yields
            // the same path as filename_ForFastData.
            filename_inUse = GetFilename_inUse(dataDir, opcServerId);
            filename_ForCsvExport = GetFilename_For_CsvExport(dataDir, opcServerId);
            filename_ForFastData = GetFilename_For_FastData(dataDir, opcServerId);
        }
        public OPCErrors Write_Entry(uint GroupId, string OpcItem, ValueQT value)
        {
            // Der Aufrufblock und OpcServerId sind in GroupId enthalten:
            //   GroupId      = Opc-Client-DataPointID + OpcServerID*100         z.B. 911 für Block 09 und OpcServerId 01
            //   OpcServerID  = Gruppenid/100
            //   Block        = Gruppenid%100
            ushort blockId = (ushort)(GroupId % 100);
            // Groups are built as time-event ID plus server ID times 100, so group 109 gives block
            // 9; the split holds only while the time-event ID is below 100.
            DATAPOINT dp = DATAPOINT.Find(OpcItem, blockId);
            if (dp == null)
            {
                LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Schreiben von OpcItem \"{0}\" (GroupId {1}):\nDer zugehörige Datenpunkt wurde in der aktuellen Konfiguration nicht gefunden!",
                                                OpcItem, GroupId));
                // A missing data point is only logged and reported; nothing is written.
                return OPCErrors.errDatapointNotFound;
            }
            else
            {
                try
                {
                    // Rejected only when both hold: same group as the last accepted write, and
                    // under 1000 ms since this data point's last write. Group 109 at t and again
                    // at t+0.4 s is dropped, but a write for another group in between lets it
                    // through.
                    if ((DateTime.UtcNow.Subtract(dp.LastTimeRead).TotalMilliseconds < 1000) && GroupId == groupId_Old)
                    {
                        LogText.Write_Line(Loglevel.OpcClient, string.Format("2. ReadComplete-Ereignis vom selben Aufruf detektiert (Gruppe {0})", GroupId));
                        return OPCErrors.errDatasetWithThisTimeStampExists;
                    }
                    // Both are updated before the file write, so after a failed write a repeat
                    // within 1 s is still rejected.
                    groupId_Old = GroupId;
                    dp.LastTimeRead = DateTime.UtcNow;
                    string ValueAsString = string.Empty;
                    // A null or boolean value writes an empty field; ReadAllEntries later skips
                    // such rows without counting an error.
                    if (value.Data != null && !(value.Data is bool)) ValueAsString = value.Data.ToString();

                    string filename;
                    // Any value above zero routes writes to the fast-data file.
                    if (oCC.BuildCsvFileForSetup > 0)
                    {
                        filename = Path.ChangeExtension(filename_inUse, DataFilenameExtForFastData);
                    }
                    else
                    {
                        filename = filename_inUse;
                    }

                    // Data point 7 with quality 192 gives a line starting "0007; " and ending ";
                    // 00192"; the 1980 seconds and the value are padded with spaces to 10 and 20
                    // characters.
                    string toWrite = string.Format("{0}; {1,-10}; {2}; {3,-20}; {4}",
                                                   dp.ID.ToString("D4"),
                                                   swtools.TimeToTime1980(DateTime.UtcNow),
                                                   value.TimeStamp.ToString("dd.MM.yyyy HH:mm:ss"),
                                                   ValueAsString,
                                                   ((int)value.Quality).ToString("D5"));

                    // A new file gets two comment lines first, which ReadAllEntries skips because
                    // they start with "//".
                    if (!File.Exists(filename))
                    {
                        // Also creates the DATA folder if it is missing.
                        Directory.CreateDirectory(Path.GetDirectoryName(filename));
                        using (StreamWriter file = File.CreateText(filename))
                        {
                            file.WriteLine(string.Format("//OPC-Server {0}", opcServerId));
                            file.WriteLine(string.Format("//DP-ID;TimeEvent (Sek. since 1980); Opc-Server-Time; Value; Quality", opcServerId));
                            file.WriteLine(toWrite);
                        }
                    }
                    else
                    {
                        using (StreamWriter file = File.AppendText(filename))
                        {
                            file.WriteLine(toWrite);
                        }
                    }
                    return OPCErrors.OK;
                }
                catch (Exception ex)
                {
                    LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Schreiben von OpcItem {0}:\n{1}",
                                                                      OpcItem, ex.GetCompleteExceptionMessage()));
                    // The exception is only logged; the caller gets an error code.
                    return OPCErrors.errWritingDataEntryToFile;
                }
            }
        }
        /// <summary>
        /// The out list is always assigned; after an exception it keeps the entries parsed before
        /// it.
        /// </summary>
        public OPCErrors ReadAllEntries(out List<ServerHistoryEntry> ServerHistoryEntries)
        {
            ServerHistoryEntries = new List<ServerHistoryEntry>();
            ushort DP_Id;
            uint UtcTime;
            DateTime UtcTimeValueRead;
            double Value;
            int iQuality;
            // Both counters decide the result after the loop: 4 bad rows in 40 give 400 / 40 = 10,
            // which is no longer under 10, so the read counts as failed.
            uint ErrorCount = 0;
            uint RowCount = 0;
            try
            {
                string filename;
                // Only the IsBuilding state reads the fast-data file; every other state reads the
                // ".DAT" file, including values above zero under which Write_Entry still writes
                // fast data.
                if (oCC.BuildCsvFileForSetup == BuildCsvFileForSetup_Common.IsBuilding) filename = filename_ForFastData; else filename = filename_ForCsvExport;
                // A server that delivered no readings has no file: nothing to read, no error.
                if (!File.Exists(filename)) return OPCErrors.OK;
                using (StreamReader sr = File.OpenText(filename))
                {
                    while (!sr.EndOfStream)
                    {
                        string zeile = sr.ReadLine().Trim();
                        if ((zeile.StartsWith("//")) || (zeile == string.Empty)) continue;  //Ini- oder Kommentar-Zeilen

                        string rest = zeile;
                        RowCount++;
                        // Fields are taken left to right; a row failing a numeric or date field is
                        // logged, counted in ErrorCount and skipped.
                        string eintrag = swtools.MoveEintrag(ref rest, ";");
                        if (!ushort.TryParse(eintrag, out DP_Id))
                        {
                            LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Lesen der DP-ID von {0}!\n===>{1}!", filename, zeile));
                            ErrorCount++;
                            continue;
                        }
                        eintrag = swtools.MoveEintrag(ref rest, ";");
                        if (!uint.TryParse(eintrag, out UtcTime))
                        {
                            LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Lesen des Zeitstempels von {0}!\n===>{1}!", filename, zeile));
                            ErrorCount++;
                            continue;
                        }
                        eintrag = swtools.MoveEintrag(ref rest, ";");
                        // The server time is parsed with the "de-DE" culture and the pattern
                        // Write_Entry formats with, and surrounding spaces are allowed.
                        CultureInfo ci = new System.Globalization.CultureInfo("de-DE");
                        if (!DateTime.TryParseExact(eintrag, "dd.MM.yyyy HH:mm:ss", ci, DateTimeStyles.AllowWhiteSpaces, out UtcTimeValueRead))
                        {
                            LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Lesen der OPC-Uhrzeit von {0}!\n===>{1}!", filename, zeile));
                            ErrorCount++;
                            continue;
                        }

                        eintrag = swtools.MoveEintrag(ref rest, ";");
                        // Such rows still count in RowCount but never in ErrorCount, so they lower
                        // the error ratio.
                        if (eintrag == string.Empty) continue; //Für boolsche Werte
                        if (!swtools.GetDouble(eintrag, out Value))
                        {
                            LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Lesen des Messwertes von {0}!\n===>{1}!", filename, zeile));
                            ErrorCount++;
                            continue;
                        }
                        eintrag = swtools.MoveEintrag(ref rest, ";");
                        if (!int.TryParse(eintrag, out iQuality))
                        {
                            LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Lesen der Quality von {0}!\n===>{1}!", filename, zeile));
                            ErrorCount++;
                            continue;
                        }
                        else
                        {
                            // The entry converts the 1980 seconds back to a DateTime.
                            ServerHistoryEntry she = new ServerHistoryEntry(DP_Id, UtcTime, UtcTimeValueRead, Value, iQuality);
                            ServerHistoryEntries.Add(she);
                        }
                    }
                }
                // Below 10% bad rows returns errReadFromServerHistoryFilePartialyFailed rather than OK. Example: 3
                // errors in 40 rows gives 300/40 = 7 (integer), which is under 10. RowCount is at
                // least ErrorCount here, so it is never zero.
                if (ErrorCount == 0) return OPCErrors.OK;
                else if ((ErrorCount * 100) / RowCount < 10) return OPCErrors.errReadFromServerHistoryFilePartialyFailed;  // Kleiner 10% Fehler werden ignoriert
                else return OPCErrors.errReadFromServerHistoryFileFailed;
            }
            catch (Exception ex)
            {
                LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Lesen von {0}!\n{1}!", filename_ForCsvExport, ex.GetCompleteExceptionMessage()));
                return OPCErrors.errReadFromServerHistoryFileFailed;
            }
        }
        /// <summary>
        /// Moves the in-use file to the ".DAT" name; with no in-use file it does nothing and
        /// returns null. File.Move throws when the target exists, so a ".DAT" left from an earlier
        /// cycle makes this return the exception and keep the ".DA_" file.
        /// </summary>
        public Exception RenameDataFile()
        {
            try
            {
                if (File.Exists(filename_inUse))
                {
                    File.Move(filename_inUse, filename_ForCsvExport);
                }
                return null;
            }
            catch (Exception ex)
            {
                LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Umbennen der Datendatei von OPC-Server {0} vor dem CSV-Import!:\n{1}",
                                                                  opcServerId, ex.GetCompleteExceptionMessage()));
                return ex;
            }
        }
        /// <summary>
        /// Removes only the ".DAT" file; the in-use and fast-data files are untouched.
        /// </summary>
        public Exception DeleteDataFile()
        {
            try
            {
                if (File.Exists(filename_ForCsvExport)) File.Delete(filename_ForCsvExport);
                return null;
            }
            catch (Exception ex)
            {
                LogText.Write_Line(Loglevel.Error, string.Format("Fehler beim Löschen der Datendatei von OPC-Server {0} vor dem CSV-Import!:\n{1}",
                                                                  opcServerId, ex.GetCompleteExceptionMessage()));
                return ex;
            }
        }
    }
    /// <summary>
    /// One parsed row of a data file.
    /// </summary>
    public class ServerHistoryEntry
    {
        public ushort DP_Id { get; set; }
        public DateTime UtcTime { get; set; }
        public DateTime UtcTimeValueRead { get; set; }
        public double Value { get; set; }
        public EnumQuality Quality { get; set; }
        /// <summary>
        /// The int is cast to EnumQuality without a range check, so codes not defined in the enum
        /// are kept as plain numbers.
        /// </summary>
        public ServerHistoryEntry(ushort DP_Id, uint UtcTime1980, DateTime UtcTimeValueRead, double Value, int iQuality)
        {
            this.DP_Id = DP_Id;
            this.UtcTime = swtools.Time1980ToTime(UtcTime1980);
            this.UtcTimeValueRead = UtcTimeValueRead;
            this.Value = Value;
            this.Quality = (EnumQuality)iQuality;
        }
    }
}
