/*
 * Reads a data collector's alarm log over the EMIS request interface. EMIS_Alarms wraps two
 * SysAuftrag_EMIS requests, one for the alarm counter and one that has the device prepare the log
 * as a file, and runs each through SWC.DoAuftrag in a polling loop with timeout and cancel check.
 * EMIS_AlarmProtokoll runs the whole read on its own thread: it compares the counter with the one
 * stored on the Datensammler, requests the log file, downloads and deletes it by FTP, decompresses
 * it with GzTools and splits it into lines, then takes the last line's time and Ref-ID as the
 * start of the next read. Other threads read its state through lock-guarded properties, and
 * ParseLine checks the semicolon-separated line format.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Threading;

using SWTOOLS;
using FRAKONET_Tools;
using GZTOOLS;

namespace SWCOM
{
    public class EMIS_Alarms
    {
        /// <summary>
        /// Provides DoAuftrag for the requests and DeviceTree for finding the data collector.
        /// </summary>
        public SWCOM_Local SWC;

        /// <summary>
        /// Polled every 100 ms while a request waits; returning true ends the wait with
        /// ErrAuftragAbgebrochen. EMIS_AlarmProtokoll hooks its Abbruch flag here.
        /// </summary>
        public event onCheckCancelEventHandler onCheckCancel;

        public EMIS_Alarms(SWCOM_Local SWC)
        {
            this.SWC = SWC;

        }
        /// <summary>
        /// Timeout is in milliseconds and overwrites any Timeout the caller set on SA.
        /// </summary>
        private AuftragsStatus DoAuftragAndWait(SysAuftrag SA, uint Timeout = 60000)
        {
            // Milliseconds times 10000 gives TimeSpan ticks of 100 ns, so 60000 ms becomes 60 s.
            SA.Timeout = new TimeSpan(Timeout * 10000);
            float Fortschritt;
            bool Abgeschlossen;

            Stopwatch sw = Stopwatch.StartNew();
            do
            {
                // DoAuftrag is called again on every pass until it reports Abgeschlossen; the loop
                // also ends once more than Timeout + 500 ms have passed, giving
                // ErrReadWriteTimeout.
                SWC.DoAuftrag(SA, out Fortschritt, out Abgeschlossen);
                Thread.Sleep(100);
                if (onCheckCancel != null && onCheckCancel())
                {
                    Trace.WriteLine(string.Format("Auftrag {0} wurde abgebrochen!", SA));
                    SA.Status = AuftragsStatus.ErrAuftragAbgebrochen;
                    return SA.Status;
                }
            } while (!Abgeschlossen && sw.ElapsedMilliseconds <= Timeout + 500);
            // A completed request returns SA.Status, which can itself be an error status.
            if (Abgeschlossen)
                return SA.Status;
            return AuftragsStatus.ErrReadWriteTimeout;
        }
        /// <summary>
        /// Reads the alarm counter of an EMIS-System
        /// </summary>
        /// <param name="DSid"></param>
        /// <param name="AlarmCounter"></param>
        /// <returns></returns>
        public AuftragsStatus Read_AlarmCounter(ushort DSid, out UInt16 AlarmCounter)
        {

            // Request 336 with a 5 s TimeSpan; DoAuftragAndWait then sets SA.Timeout to 60 s.
            SysAuftrag_EMIS SA = new SysAuftrag_EMIS(DSid, 336, new TimeSpan(0, 0, 5));
            AuftragsStatus ret = DoAuftragAndWait(SA, 60000);
            // Statuses from Angelegt upward count as success; the counter is the UInt16 at offset
            // 0 of the reply, and 0 on failure.
            if (ret >= AuftragsStatus.Angelegt)
                AlarmCounter = SA.rUInt16(0);
            else
                AlarmCounter = 0;

            return ret;
        }
        public AuftragsStatus Request_AlarmProtokoll(ushort DSid, DateTime TBeginUtc, ushort RefID, out string Filename)
        {
            Filename = string.Empty;

            var SA = new SysAuftrag_EMIS(DSid, 337, new TimeSpan(0, 0, 45));                       
            SA.Timeout = new TimeSpan(0, 0, 45);
            // Request layout: UInt32 start time at offset 0 and end time at 4, both converted by
            // TimeToTime1980, UInt16 RefID at 8, DSid at 10 and the name field of length 40 at 11.
            SA.wUInt32(TBeginUtc.TimeToTime1980(), 0);  // Prepare Start Time
            SA.wUInt32(DateTime.UtcNow.TimeToTime1980() + 3600, 4); // Prepare End Time  Not synced - Add 1 Hour
            SA.wUInt16(RefID, 8);
            // The byte cast keeps only the low 8 bits of DSid, so 300 is sent as 44.
            SA.wByte((byte)DSid, 10);
            SA.wString("St_Alarm.Txt", 11, 40);

            // The 45 s set above is replaced here by 60 s.
            AuftragsStatus ret = DoAuftragAndWait(SA, 60000);
            if (ret < AuftragsStatus.Angelegt)
                return ret;
            // The reply's first 28 characters hold the name of the prepared log file; surrounding
            // white space is trimmed.
            Filename = SA.rString(0, 28).Trim();
            return ret;
        }
    }

    /// <summary>
    /// One alarm-log read for one data collector. Create it, call StartExecuteRead, then poll
    /// Status and Progress from any thread, and set Abbruch to cancel a device request still
    /// waiting. After success AlarmStrings holds the log lines and TBeginUTC and Refid point at the
    /// newest line, so a later read can start there.
    /// </summary>
    public class EMIS_AlarmProtokoll
    {
        /// <summary>
        /// Public field without lock, updated by the read thread after a successful parse.
        /// </summary>
        public DateTime TBeginUTC;
        // property with lock
        private List<string> alarms;
        private ushort alarmcounter;
        private AuftragsStatus status;
        private float progress;
        private bool abbruch;


        /// <summary>
        /// Holds request results on the read thread before they are published to Status.
        /// </summary>
        private AuftragsStatus istatus; // only for intern use
        /// <summary>
        /// Guards the backing fields of the properties below.
        /// </summary>
        private object SyncObj = new object();


        public ushort DSid
        {
            get;
            set;
        }

        public ushort Refid
        {
            get;
            set;
        }

        public EMIS_Alarms EA
        {
            get;
            set;
        }

        /// <summary>
        /// The lock guards the reference only; the read thread replaces the list with a new one
        /// rather than changing it.
        /// </summary>
        public List<string> AlarmStrings
        {
            get { lock (SyncObj) { return alarms; } }
            set { lock (SyncObj) { alarms = value; } }
        }

        public ushort Alarmcounter
        {
            get { lock (SyncObj) { return alarmcounter; } }
            set { lock (SyncObj) { alarmcounter = value; } }
        }

        public AuftragsStatus Status
        {
            get { lock (SyncObj) { return status; } }
            set { lock (SyncObj) { status = value; } }
        }

        public float Progress
        {
            get { lock (SyncObj) { return progress; } }
            set { lock (SyncObj) { progress = value; } }
        }

        public bool Abbruch
        {
            get { lock (SyncObj) { return abbruch; } }
            set { lock (SyncObj) { abbruch = value; } }
        }
        public EMIS_AlarmProtokoll(EMIS_Alarms EA, ushort DSid, DateTime TBeginUTC, ushort RefID)
        {
            this.EA = EA;
            this.DSid = DSid;
            this.TBeginUTC = TBeginUTC;
            this.Refid = RefID;
            this.Status = AuftragsStatus.Unbekannt;
        }

        private Thread alarmProcolReadThread;

        /// <summary>
        /// Each call starts a new thread; Progress is reset to 0 while Status keeps its value until
        /// the thread sets InArbeit.
        /// </summary>
        public void StartExecuteRead()
        {
            Progress = 00.0f;
            alarmProcolReadThread = new Thread(ReadAlarmProtocol);
            alarmProcolReadThread.Name = "AlarmProkolReadThread";
            alarmProcolReadThread.Start();
        }

        private void ReadAlarmProtocol()
        {
            Status = AuftragsStatus.InArbeit;

            // An unknown DSid ends the read before any request is sent.
            Datensammler DS = EA.SWC.DeviceTree.getDS(DSid);
            if (DS == null)
            {
                Status = AuftragsStatus.ErrDatensammlerNichtgefunden;
                return;            
            }
            byte[] Filecontent;
            Exception ee;

            ushort Alarmcounter;
            string Filename;
            // The cancel hook is attached only for the two device requests and removed in finally;
            // removing a new delegate instance works because delegates compare by target and
            // method.
            EA.onCheckCancel += new onCheckCancelEventHandler(EA_onCheckCancel);
            try
            {

                istatus = EA.Read_AlarmCounter(DSid, out Alarmcounter);
                // Negative statuses are treated as failures and published unchanged.
                if (istatus < 0) { Status = istatus; return; }
                this.Alarmcounter = Alarmcounter;

                // Dont need to read the Alarms
                if (Alarmcounter == DS.Alarmcounter)
                {
                    Status = AuftragsStatus.Erledigt;
                    // The AlarmStrings setter takes SyncObj again, which Monitor allows on the
                    // same thread.
                    lock (SyncObj) { AlarmStrings = new List<string>(); } // initiate as empty for correct data-binding
                    return;
                }
                istatus = EA.Request_AlarmProtokoll(DSid, TBeginUTC, Refid, out Filename);
            }
            finally
            {
                EA.onCheckCancel -= new onCheckCancelEventHandler(EA_onCheckCancel);
            }
            
            // Set before the status check, so a failed request still shows 50 %.
            Progress = 50.0f;
            if (istatus < 0) { Status = istatus; return; }

            FTP ftp;
           
              ftp = new FTP(DS.GetIPAddr(), "ftpuser", "<FTP_PASSWORD>");
            // Fetches the file named by the device from a fixed directory on the collector's IP
            // address; an error ends with ErrFTPFehlerBeimDownload.
            ee = ftp.DownloadFile("home/garneno/up/" + Filename, out Filecontent);
            if (ee != null)
            {
                Trace.WriteLine(string.Format("{0}: {1}! FTP-Download fehlgeschlagen!\n{2}",
                                        DateTime.Now, "FEHLER", ee.Message));
                Status = AuftragsStatus.ErrFTPFehlerBeimDownload;
                return;
            }

            // The device copy is removed after a successful download; the result of the delete is
            // not checked.
            ftp.DeleteFile("home/garneno/up/" + Filename);

            Progress = 98.0f;

            byte[] Content = null;
            // A decompression error ends with ErrFTPFehlerBeiDerKomprimierung.
            ee = GzTools.DecompressByteArray(ref Filecontent, ref Content);
            if (ee != null)
            {
                Trace.WriteLine(string.Format("{0}: {1}! Dekomprimierung fehlgeschlagen!\n{2}",
                                                   DateTime.Now, "FEHLER", ee.Message));
                Status = AuftragsStatus.ErrFTPFehlerBeiDerKomprimierung;
                return;
            }
            Progress = 99.0f;
            // Decoded as code page 1252, then split on CRLF with empty lines dropped.
            string Alrms = swtools.ByteArrayToString(Content, Encoding.GetEncoding(1252));

            lock (SyncObj)
            {
                AlarmStrings = Alrms.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            // Only the last line is parsed, as it gives the newest time and Ref-ID for the next
            // request; a parse failure leaves TBeginUTC, Refid and DS.Alarmcounter unchanged,
            // while an empty log skips this and still stores the counter.
            if (AlarmStrings.Count > 0)
            {
                DateTime TimeStampUTC;
                ushort RefId;
                uint AlarmId;
                string Text;
                // This local hides the Status property inside the block, hence this.Status below.
                ushort Status;
                ushort Priorität;

                uint SysId;
                ee = ParseLine(AlarmStrings.Last(), out TimeStampUTC, out RefId, out AlarmId, out SysId, out Text, out Status, out Priorität);
                if (ee == null)
                {
                    this.TBeginUTC = TimeStampUTC;
                    this.Refid = RefId;
                }
                else
                {
                    this.Status = AuftragsStatus.ErrFTPFehlerBeimParsenDerAlarme;
                    return;
                }
            }
          
            // The counter is stored only once the log has been read, so a failed or cancelled
            // read is tried again on the next run.
            DS.Alarmcounter = Alarmcounter;

            Status = AuftragsStatus.Erledigt;
            Progress = 100.0f;
        }

        bool EA_onCheckCancel()
        {
            // Reports the flag set by the caller, read under the lock.
            return Abbruch;
        }



        /// <summary>
        /// Parses semicolon-separated columns: UInt32 time, Ref-ID, hexadecimal system ID, text,
        /// ON/OFF state, priority and an optional decimal alarm ID. Returns null on success or an
        /// AlarmLogParseException, also traced, for the first bad column; outputs start at defaults
        /// and keep any values parsed before the failure.
        /// </summary>
        public Exception ParseLine(string s, out DateTime TimeStampUTC, out ushort RefId, out UInt32 AlarmId, out uint SysId , out string Text, out ushort Status, out ushort Priorität)
        {
            TimeStampUTC = DateTime.MinValue;
            RefId = 0;
            AlarmId = 0;
            SysId = 0;
            Text = String.Empty;
            Status = 0;
            Priorität = 0;


            // Outer semicolons are trimmed first, so a line ending in ';' does not yield an extra
            // empty column.
            s = s.Trim(';');
            string[] columns = s.Split(';');
            if (columns.Length < 6)
            {
                AlarmLogParseException e = new AlarmLogParseException("Die Zeile hat zu wenig Spalten!\n" + s);
                Trace.WriteLine(e.Message);
                return e;
            }
            else
            {

                uint T1980;
                if (UInt32.TryParse(columns[0], out T1980))
                {
                    TimeStampUTC = T1980.Time1980ToTime();
                    // Times more than 20 years back or more than 12 hours ahead of now are
                    // rejected.
                    if (TimeStampUTC < DateTime.UtcNow.AddYears(-20) || TimeStampUTC > DateTime.UtcNow.AddHours(12))
                    {
                        Exception e = new AlarmLogParseException("Die Uhrzeit liegt nicht im akzeptierten Zeitbereich!\n" + s);
                        Trace.WriteLine(e.Message);
                        return e;
                    }
                }
                else
                {
                    Exception e = new AlarmLogParseException("Die Uhrzeit ist ungültig!\n" + s);
                    Trace.WriteLine(e.Message);
                    return e;
                }

                if (!ushort.TryParse(columns[1], out RefId))
                {
                    AlarmLogParseException e = new AlarmLogParseException("Die Ref-ID ist ungültig!\n" + s);
                    Trace.WriteLine(e.Message);
                    return e;
                }

                // Parsed as hexadecimal, so "1A000005" gives 0x1A000005.
                if (!uint.TryParse(columns[2].Trim(), System.Globalization.NumberStyles.HexNumber, null, out SysId))
                {
                    AlarmLogParseException e = new AlarmLogParseException("Die Ref-ID ist ungültig!\n" + s);
                    Trace.WriteLine(e.Message);
                    return e;
                }

                Text = columns[3].Trim();
                if (Text == string.Empty)
                {
                    AlarmLogParseException e = new AlarmLogParseException("Der Alarmtext ist leer!\n" + s);
                    Trace.WriteLine(e.Message);
                    return e;
                }

                string Zustand = columns[4].Trim().ToUpper();
                // ToUpper makes the check case-insensitive: "on" gives 1, "off" gives 0.
                if (Zustand == "OFF") Status = 0;
                else if (Zustand == "ON") Status = 1;
                else
                {
                    AlarmLogParseException e = new AlarmLogParseException("Der Zustand ist ungültig!\n" + s);
                    Trace.WriteLine(e.Message);
                    return e;
                }

                if (!ushort.TryParse(columns[5], out Priorität))
                {
                    AlarmLogParseException e = new AlarmLogParseException("Die Prioritiät ist ungültig!\n" + s);
                    Trace.WriteLine(e.Message);
                    return e;
                }

                // Without a seventh column the alarm ID is the low 24 bits of SysId, so 0x1A000005
                // gives 5; columns after the seventh are ignored.
                if (columns.Length == 6)
                {
                    AlarmId = SysId & 0xFFFFFF;
                    return null;

                }
                if (!UInt32.TryParse(columns[6], out AlarmId))
                {
                    AlarmLogParseException e = new AlarmLogParseException("Die Alarm-ID ist ungültig!\n" + s);
                    Trace.WriteLine(e.Message);
                    return e;
                }
                return null;

            }

        }

    }
    /// <summary>
    /// Returned, not thrown, by ParseLine; the three constructors pass through to
    /// ApplicationException.
    /// </summary>
    public class AlarmLogParseException : ApplicationException
    {
        public AlarmLogParseException() : base() { }

        public AlarmLogParseException(string message) : base(message) { }

        public AlarmLogParseException(string message, Exception inner) : base(message, inner) { }
    }
}
