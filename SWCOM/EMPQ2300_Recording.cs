/*
 * Imports the device's record*.dat recording files into its measured-value stores
 * (Messwertspeicher). ReadRecordings first trims the recording directory to 200 files and deletes
 * every *.DAT file in MWSDir, then GetOldestLastTimestamp loads each configured store, finds the
 * oldest last timestamp among them and builds MWS_DRid_List, which maps each data-recording ID to
 * its store. Only files that can hold entries after that timestamp are read, in ascending name
 * order, and each entry goes to the store for its ID when it is newer than the last timestamp
 * stored for that ID. After all files are read every store in GR.MWSList is saved, with Progress
 * reported along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SWTOOLS;
using GR_MWS_Info;

namespace SWCOM
{
    public class EMPQ2300_Recording
    {
        #region Prop.


        /* Liste enthält Zuordnung der Messwertspeicher zu deren Datenaufzeichnung ID ( record*.dat )
         * Der Letzte ZEITSTEMPEL + letzter Datensatz wird dann in die entsprechende MWS-Datei übernommen
         */
        private SortedList<ushort, Messwertspeicher> MWS_DRid_List;

        /* Verzeichnis mit den MWS-Datendateien (record*.dat )*/
        private string MWSFilesDir;

        /* Verzeichnis mit den MW S */
        private String MWSDir;

        /// <summary>
        /// Supplies GR_MWSSettings and GR_DataRecordingSettings, which drive both the store loading
        /// and the ID-to-store mapping.
        /// </summary>
        private MWS_Info MWSInfo;
        /// <summary>
        /// Device whose MWSList holds the stores; GetOldestLastTimestamp adds missing ones to it.
        /// </summary>
        private Gerät GR;
        /// <summary>
        /// Percentage from 0 to 100 passed to Progress handlers.
        /// </summary>
        private float progress;

        public event ProgressEventhandler Progress;

        #endregion

        public EMPQ2300_Recording(string MWSFilesDir, string MWSDir, MWS_Info MWSInfo, Gerät GR)
        {
            this.MWSFilesDir = MWSFilesDir;
            this.MWSDir = MWSDir;
            this.MWSInfo = MWSInfo;
            this.GR = GR;
            MWS_DRid_List = new SortedList<ushort, Messwertspeicher>();
        }

        /// <summary>
        /// Takes the start time from the file name: the text GetEintrag returns is parsed as
        /// seconds since 1970-01-01, so 86400 gives 1970-01-02 00:00; text that does not parse
        /// yields DateTime.MinValue.
        /// </summary>
        private DateTime GetDateFileStart(string File)
        {

            string s = File.GetEintrag(0, "record", "-", false).Trim();
            uint u;
            if (!UInt32.TryParse(s, out u)) return DateTime.MinValue;
            DateTime TimeStampStart = new DateTime(1970, 1, 1);
            return TimeStampStart.AddSeconds(u);

        }

        /* Ermittelt alle record*.dat Dateien ab Datum 
         */
        private List<string> GetFilesNewer(DateTime DatumVon)
        {

            // The list is sorted by name and the loop walks it from the end backwards.
            List<string> Dir = Directory.GetFiles(MWSFilesDir, "record*.dat").ToList();
            List<string> FileList = new List<string>();
            Dir.Sort();
            for (int i = Dir.Count - 1; i >= 0; i--)
            {
                string File = Dir[i];
                DateTime FileDate = GetDateFileStart(File);
                // Files starting after DatumVon are taken; the first one starting at or before it
                // is taken too, since its entries can run past DatumVon, and the walk stops.
                // Example: starts 100, 200, 300 s with DatumVon 250 give 300 then 200. A name that
                // fails to parse counts as MinValue and ends the walk.
                if (FileDate > DatumVon)
                    FileList.Add(File);
                else
                {
                    FileList.Add(File);
                    break;
                }

            }
            return FileList;
        }

        /* Liste befüllen wobei MWS und record*.dat zugeordnet werden
         * Messwertspeicher ermitteln der DRID beinhaltet
        */
        private void Fill_MWS_DRid_List()
        {
            // Rebuilt on each call. SortedList.Add throws ArgumentException if two settings share
            // an ID, and the value is null when no store lists that ID, which ReadRecordings
            // treats as skip.
            MWS_DRid_List.Clear();
            foreach (GR_DATARECORDING GR_DR in MWSInfo.GR_DataRecordingSettings)
            {
                Messwertspeicher MWS = GetMWS_Conaining_This_DataRecordingID(GR_DR.ID);
                MWS_DRid_List.Add(GR_DR.ID, MWS);
            }
        }

        private DateTime GetOldestLastTimestamp()
        {
            DateTime LastTimeStamp, EarliestDate = DateTime.MaxValue;
            foreach (GR_MWS MWS in MWSInfo.GR_MWSSettings)
            {
                Messwertspeicher MWS_S;
                // A configured store not yet on the device is created and added to GR.MWSList
                // under its Gruppe.
                if (GR.MWSList.ContainsKey(MWS.ID))
                    MWS_S = GR.MWSList[MWS.ID];
                else
                {
                    MWS_S = new Messwertspeicher(GR, MWS.ID);
                    GR.MWSList.Add(MWS_S.Gruppe, MWS_S);
                }
                MWS_S.CopyAllToList(MWSInfo);
                // An empty store gives MinValue, which becomes the minimum and makes GetFilesNewer
                // take every recording file.
                if (MWS_S.Count > 0)
                    LastTimeStamp = MWS_S.Last.Key.TimeStamp;
                else
                    LastTimeStamp = DateTime.MinValue;

                if (LastTimeStamp < EarliestDate) EarliestDate = LastTimeStamp;
            }



            // With no store settings EarliestDate stays MaxValue; turning it into MinValue makes
            // every file count as newer.
            if (EarliestDate == DateTime.MaxValue) EarliestDate = DateTime.MinValue;


            // Must follow the loop above, because GetMWS_Conaining_This_DataRecordingID indexes
            // GR.MWSList directly and the loop is what adds missing stores.
            Fill_MWS_DRid_List();

            return EarliestDate;
        }

        private Messwertspeicher GetMWS_Conaining_This_DataRecordingID(ushort DataRecordingID)
        {
            // Returns the store of the first settings entry whose DataRecordings contains the ID,
            // or null when none does.
            foreach (GR_MWS MWS_Settings in MWSInfo.GR_MWSSettings)
            {
                if (MWS_Settings.DataRecordings.Contains(DataRecordingID))
                {
                    return GR.MWSList[MWS_Settings.ID];
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts in ascending order, oldest name first.
        /// </summary>
        private static int CompareFileAsc(string x, string y)
        {
            return x.CompareTo(y);
        }
        /// <summary>
        /// Descending name order, used by the sweep so the names to keep come first.
        /// </summary>
        private static int CompareFileDesc(string x, string y)
        {
            return y.CompareTo(x);
        }
        public Exception Sweep_Recordingfiles(int MaxFiles)
        {

            List<String> Dir = Directory.GetFiles(MWSFilesDir, "record*.dat").ToList();
            Dir.Sort(new Comparison<String>(CompareFileDesc));
            // Fewer than MaxFiles files means nothing is deleted; exactly MaxFiles empties the
            // list and again deletes nothing. Example: 205 files with MaxFiles 200 delete the last
            // 5 names in descending order.
            if (Dir.Count < MaxFiles) return null;
            Dir.RemoveRange(0, MaxFiles);
            try
            {
                // The first failing delete stops the loop and its exception is returned; the files
                // after it remain.
                foreach (String File in Dir)
                {
                    System.IO.File.Delete(File);
                }
            }
            catch (Exception e)
            {
                return e;
            }
            return null;
        }

        public Exception ReadRecordings()
        {
            // The sweep's returned exception is not used here, so a failed delete does not stop
            // the import.
            Sweep_Recordingfiles(200);
            this.progress = 0;

            Exception e = null;
            try
            {

                /* Die zu einem MWS zugeordneten Datensätze werden ausgeliesen und nach #MWSDir gespeichert. */
                string[] MWSFiles = Directory.GetFiles(MWSDir, "*.DAT");
                foreach (string s in MWSFiles)
                {
                    // Deletion errors are swallowed per file so the import goes on; the stores are
                    // saved again at the end.
                    try { System.IO.File.Delete(s); }
                    catch { }

                }

                /* Dateidatum vor dem letzten Zeitstempel eines MWS wird nicht ausgelesen Performance */
                List<string> FileList = GetFilesNewer(GetOldestLastTimestamp());
                // GetFilesNewer returns newest first; ascending name order feeds the stores oldest
                // file first.
                FileList.Sort(new Comparison<string>(CompareFileAsc));

                uint files = 0, records = 0;
                /* Datendateien auslesen */
                foreach (string s in FileList)
                {
                    // records_Maxfile estimates entries per file as length divided by 20, e.g.
                    // 2000 bytes give 100; it only scales the progress value.
                    FileStream MWS_File = new FileStream(s, FileMode.Open, FileAccess.Read);
                    BinaryReader MWSBin = new BinaryReader(MWS_File);
                    /* Je Datei Datensäte aufsummieren um Prozentanzeige anzeigen zu können*/
                    uint records_Maxfile = (uint)((float)MWS_File.Length / 20);
                    // The using block closes the stream when the file is finished, also on the
                    // early return below.
                    using (MWS_File)
                    {

                        records = 0;
                        do
                        {
                            EMPQ2300_RecordingEntry EmpRecord;


                            /* Alte Einträge werden übergangen. */
                            e = EMPQ2300_RecordingEntry.Read(MWSBin, out EmpRecord);
                            // Read returns an exception instead of throwing; EndOfStreamException
                            // is the normal end of a file and leaves the loop.
                            if (e == null)
                            {
                                /* Wenn kein MWS diese DRID enthält d.h. eine nicht aktiv verwendet wird, wird auf null gesetzt */
                                Messwertspeicher MWSDR = null;
                                // An ID missing from MWS_DRid_List and an ID mapped to null are
                                // both skipped.
                                if (MWS_DRid_List.ContainsKey(EmpRecord.DataRecordingID))
                                    MWSDR = MWS_DRid_List[EmpRecord.DataRecordingID];
                                if (MWSDR == null)
                                {
                                    // The 'continue' jumps to the loop condition, which skips the
                                    // records++ below; so skipped records don't count toward
                                    // progress.
                                    continue;
                                }


                                // The filter after this compares with the last timestamp stored
                                // for this data-recording ID, not the oldest value across stores,
                                // so known entries of one ID are dropped while other IDs in the
                                // same file can still add.
                                MWSEntry Ms = new MWSEntry(EmpRecord.DataRecordingID, EmpRecord.Timestamp, EmpRecord.Value, EmpRecord.State);

                                /* Nur neue Einträge weiterverwenden. Bereits bekanntes wird übergehen.*/
                                if (Ms.Key.TimeStamp > MWSDR.LastTimeStamps[Ms.Key.ID])
                                    MWSDR.MEs.Add(Ms);

                                /* Fortschritt einmal pro 100 Datensätze anzeigen */
                                if (records % 100 == 0)
                                {
                                    // Example: second of 4 files (files = 1), estimate 100,
                                    // records 50 gives (100 + 50) / 400 * 100 = 37.5 %. A zero
                                    // estimate, from a file under 20 bytes, leaves progress
                                    // unchanged.
                                    if (FileList.Count > 0 && records_Maxfile != 0)
                                        progress = (float)(files * records_Maxfile + records) / (FileList.Count * records_Maxfile) * 100.0f;

                                    // Handlers receive the percentage and the path of the file
                                    // being read.
                                    if (Progress != null) Progress(progress, s);
                                }
                            }
                            // Counts only entries mapped to a store, so the report fires at 0,
                            // 100, 200 of those.
                            records++;

                        } while (e == null);

                        // Any other read error returns at once, before SaveAllFromList, so nothing
                        // read so far is saved.
                        if (!(e is EndOfStreamException)) return e;


                    }

                    /* Fortschritt nach jeder Messwertspeicherungsdatei berechnen */
                    files++;

                }

                // Reached only when every listed file ended with EndOfStreamException; each store
                // of the device is saved, including ones that got no new entries.
                foreach (Messwertspeicher MWS in GR.MWSList.Values)
                {
                    MWS.SaveAllFromList();
                }


            }
            catch (Exception ex)
            {
                // Covers errors from directory listing, file opening and saving.
                return ex;
            }
            // After the last file e holds EndOfStreamException, which means success; with no files
            // to read e is still null.
            if (e is EndOfStreamException) e = null;
            return e;
        }

    }
}
