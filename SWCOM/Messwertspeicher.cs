/*
 * Keeps the measured values of one device group in memory, sorted by timestamp and then ID, and
 * stores them in a per-device binary file. The constructor creates the storage directory and loads
 * the file through ReadAll. Add, Remove and AddDataFromByteArrayToMWS change the store, Sweep
 * trims it by age and count, and SaveAll writes it back. GetRange and GetValue query it and stamp
 * LastAccess, as the file operations do. CopyAllToList copies the store into MEs and
 * LastTimeStamps, and SaveAllFromList writes that copy without touching the sorted store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using FRAKONET_Tools;
using SWTOOLS;

namespace SWCOM
{
    public class Messwertspeicher
    {
        private string AblageDir;
        /// <summary>
        /// Ordered by MWSKey.CompareTo, so enumeration runs oldest first and First and Last are the
        /// oldest and newest entries of any ID.
        /// </summary>
        private SortedDictionary<MWSKey, MWSEntry> MWS;
        public List<MWSEntry> MEs;
        /// <summary>
        /// Filled only by CopyAllToList: the newest timestamp for each recorded ID, or
        /// DateTime.MinValue where the store has none.
        /// </summary>
        public SortedList<UInt16, DateTime> LastTimeStamps;
        /// <summary>
        /// Set by file reads and writes and by the query methods, not by Add, Remove or Sweep.
        /// </summary>
        private DateTime lastAccess;

        private TraceSwitch TS = new TraceSwitch("DS_HistorieValues", "Debugschalter DS_HistorieValues");
        private int maxEntries = 500000;
        /// <summary>
        /// 1500 days; Sweep drops entries older than now minus this span.
        /// </summary>
        private TimeSpan maxAge = new TimeSpan(1500, 0, 0, 0);

        public string Filename
        {
            // For example, Gruppe 3 gives AblageDir + "MWS_3.DAT", so each group of a device has
            // its own file in the device's directory.
            get { return AblageDir + string.Format("MWS_{0}.DAT", Gruppe); }
        }

        public Gerät GR { get; set; }

        public UInt16 Gruppe { get; set; }

        /// <summary>
        /// Holds the distinct IDs added through Add; Remove and AddDataFromByteArrayToMWS do not
        /// update it, and Update_AllIDsInMWS rebuilds it from the store.
        /// </summary>
        public List<UInt16> IDsInMWS { get; set; }

        public int MaxEntries
        {
            get { return maxEntries; }
            set { maxEntries = value; }
        }

        public TimeSpan MaxAge
        {
            get { return maxAge; }
            set { maxAge = value; }
        }

        /// <summary>
        /// Enumerable.First and Last throw InvalidOperationException on an empty store, so check
        /// Count first.
        /// </summary>
        public MWSEntry First
        {
            get { return MWS.Values.First(); }
        }

        public MWSEntry Last
        {
            get { return MWS.Values.Last(); }
        }

        public int Count
        {
            get { return MWS.Count; }
        }

        public DateTime LastAccess
        {
            get { return lastAccess; }
        }

        public Messwertspeicher(Gerät GR, UInt16 Gruppe)
        {
            this.GR = GR;
            this.Gruppe = Gruppe;
            IDsInMWS = new List<UInt16>();

            // Ablageverzeichnis anlegen
            AblageDir = swtools.ibksl(FTools.GetConfigProgDataPath()) + string.Format("MWS\\DS{0}_GR{1}\\", GR.BK.ID.DS, GR.ID);
            // Also succeeds when the directory already exists.
            Directory.CreateDirectory(AblageDir);

            MWS = new SortedDictionary<MWSKey, MWSEntry>();
            MEs = new List<MWSEntry>();
            LastTimeStamps = new SortedList<UInt16, DateTime>();
            // The exception returned by ReadAll is discarded here, so a damaged file leaves the
            // store holding the records read before the failure.
            ReadAll();
        }

        public MWSEntry GetLast(UInt16 ID)
        {
            if (MWS.Values.Count == 0) return null;
            try
            {
                // Linear scan in key order; the last match is the newest entry of this ID. Last
                // throws when nothing matches, and the catch turns that into null.
                return MWS.Values.Where(ME => ME.Key.ID == ID).Last();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public MWSEntry GetFirst(UInt16 ID)
        {
            if (MWS.Values.Count == 0) return null;
            try
            {
                // The first match in key order is the oldest entry of this ID; no match ends in
                // null through the catch.
                return MWS.Values.Where(ME => ME.Key.ID == ID).First();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the same path as the constructor, then deletes the files and the directory.
        /// Returns null when the directory is missing or removed, and otherwise the exception.
        /// Directory.Delete is not recursive here, so a subdirectory makes it fail.
        /// </summary>
        public static Exception Remove_MWS_Dir(Gerät GR)
        {
            string Dir = swtools.ibksl(FTools.GetConfigProgDataPath()) + string.Format("MWS\\DS{0}_GR{1}\\", GR.BK.ID.DS, GR.ID);
            if (!Directory.Exists(Dir)) return null;
            try
            {
                foreach (string FileName in Directory.GetFiles(Dir))
                    File.Delete(FileName);
                Directory.Delete(Dir);
                return null;
            }
            catch (Exception Err)
            {
                return Err;
            }
        }

        /// <summary>
        /// MEs and LastTimeStamps are left as they are.
        /// </summary>
        public void Clear()
        {
            MWS.Clear();
            IDsInMWS.Clear();
        }

        public Exception SaveAll(bool SweepMWS)
        {
            if (SweepMWS) Sweep();

            // FileMode.Create truncates the existing file, so a failed write leaves only the
            // entries written before it.
            FileStream FS = new FileStream(Filename, FileMode.Create, FileAccess.Write);
            BinaryWriter BW = new BinaryWriter(FS);
            Exception Ex = null;
            using (FS)
            {
                foreach (MWSEntry ME in MWS.Values)
                {
                    // Each record is 19 bytes: the UInt16 ID, an Int64 from DateTime.ToBinary, the
                    // double value and the status byte; Offset is not stored.
                    Ex = MWSEntry.Write(BW, ME);
                    if (Ex != null) return Ex;
                }
            }
            lastAccess = DateTime.Now;
            return Ex;
        }

        public Exception ReadAll()
        {
            Clear();
            if (!File.Exists(Filename)) return null;

            FileStream FS = new FileStream(Filename, FileMode.Open, FileAccess.Read);
            BinaryReader BR = new BinaryReader(FS);
            Exception Ex = null;
            using (FS)
            {
                // The loop stops only when Read reports an exception. For an existing file the
                // return value is therefore that exception, usually EndOfStreamException at end of
                // file, and not null.
                do
                {
                    MWSEntry ME;
                    Ex = MWSEntry.Read(BR, out ME);
                    // The result of Add is ignored, so a duplicate key in the file is skipped.
                    if (Ex == null) Add(ME);
                } while (Ex == null);
            }
            lastAccess = DateTime.Now;
            return Ex;
        }

        public void Update_AllIDsInMWS()
        {
            IDsInMWS.Clear();
            foreach (MWSEntry ME in MWS.Values)
            {
                if (!IDsInMWS.Contains(ME.Key.ID)) IDsInMWS.Add(ME.Key.ID);
            }
        }

        public Exception Add(MWSEntry ME)
        {
            try
            {
                // SortedDictionary.Add throws ArgumentException for a key whose timestamp and ID
                // are already present; the exception is returned, not thrown.
                MWS.Add(ME.Key, ME);
                if (!IDsInMWS.Contains(ME.Key.ID)) IDsInMWS.Add(ME.Key.ID);
                return null;
            }
            catch (Exception Err)
            {
                return Err;
            }
        }

        public bool Remove(MWSKey Key)
        {
            return MWS.Remove(Key);
        }

        public SortedDictionary<MWSKey, MWSEntry> GetRange(DateTime Tmin, DateTime Tmax)
        {
            lastAccess = DateTime.Now;
            SortedDictionary<MWSKey, MWSEntry> Range = new SortedDictionary<MWSKey, MWSEntry>();
            // Both bounds are inclusive, and every entry is checked because the filter is a Where
            // over the whole store.
            foreach (KeyValuePair<MWSKey, MWSEntry> KV in MWS.Where(ME => ME.Key.TimeStamp >= Tmin && ME.Key.TimeStamp <= Tmax))
                Range.Add(KV.Key, KV.Value);
            return Range;
        }

        public SortedDictionary<MWSKey, MWSEntry> GetRange(UInt16 ID, DateTime Tmin, DateTime Tmax)
        {
            lastAccess = DateTime.Now;
            SortedDictionary<MWSKey, MWSEntry> Range = new SortedDictionary<MWSKey, MWSEntry>();
            // Passing the group number as ID returns all IDs in the range: with Gruppe 5,
            // GetRange(5, a, b) gives the same result as GetRange(a, b).
            IEnumerable<KeyValuePair<MWSKey, MWSEntry>> Selection;

            // die Gruppen-ID liefert alle Werte des Zeitbereichs
            if (ID == Gruppe)
                Selection = MWS.Where(ME => ME.Key.TimeStamp >= Tmin && ME.Key.TimeStamp <= Tmax);
            else
                Selection = MWS.Where(ME => ME.Key.ID == ID && ME.Key.TimeStamp >= Tmin && ME.Key.TimeStamp <= Tmax);

            foreach (KeyValuePair<MWSKey, MWSEntry> KV in Selection)
                Range.Add(KV.Key, KV.Value);
            return Range;
        }

        public SortedDictionary<MWSKey, MWSEntry> GetRange(List<UInt16> IDs, DateTime Tmin, DateTime Tmax)
        {
            lastAccess = DateTime.Now;
            SortedDictionary<MWSKey, MWSEntry> Range = new SortedDictionary<MWSKey, MWSEntry>();
            IEnumerable<KeyValuePair<MWSKey, MWSEntry>> Selection;

            // If the list contains the group number, all IDs are returned, as in the single-ID
            // overload; an empty list gives an empty result.
            if (IDs.Contains(Gruppe))
                Selection = MWS.Where(ME => ME.Key.TimeStamp >= Tmin && ME.Key.TimeStamp <= Tmax);
            else
                Selection = MWS.Where(ME => IDs.Contains(ME.Key.ID) && ME.Key.TimeStamp >= Tmin && ME.Key.TimeStamp <= Tmax);

            foreach (KeyValuePair<MWSKey, MWSEntry> KV in Selection)
                Range.Add(KV.Key, KV.Value);
            return Range;
        }

        public MWSEntry GetValue(UInt16 ID, DateTime Timestamp)
        {
            lastAccess = DateTime.Now;
            // The lookup needs an exact match of ID and timestamp down to the tick, because
            // CompareTo compares DateTime values.
            MWSKey Key = new MWSKey(ID, Timestamp);
            if (!MWS.ContainsKey(Key)) return null;
            return MWS[Key];
        }

        public void Sweep()
        {
            // zu alte Einträge entfernen
            SortedDictionary<MWSKey, MWSEntry> Old = GetRange(DateTime.MinValue, DateTime.Now.Subtract(MaxAge));
            // Old is a separate dictionary, so removing from MWS while iterating it is allowed.
            foreach (KeyValuePair<MWSKey, MWSEntry> KV in Old)
            {
                MWS.Remove(KV.Key);
            }

            // maximale Anzahl Einträge einhalten
            while (MWS.Count > MaxEntries)
            {
                // First is the oldest entry. For example, with MaxEntries 500000 and 500003
                // entries, the three oldest are removed; on equal timestamps the smaller ID goes
                // first.
                MWSEntry ME = First;
                MWS.Remove(ME.Key);
            }
        }

        public Exception AddDataFromByteArrayToMWS(byte[] Data)
        {
            // Parses 15-byte records (2-byte ID, 4-byte seconds since 1980, 8-byte value, 1 status
            // byte) until one fails. Keys already present are skipped, and IDsInMWS is not
            // updated.
            MemoryStream MS = new MemoryStream(Data, false);
            BinaryReader BR = new BinaryReader(MS);
            Exception Ex = null;
            using (MS)
            {
                do
                {
                    MWSEntry ME;
                    Ex = MWSEntry.ReadFromByteArray(BR, out ME);
                    if (Ex == null && !MWS.ContainsKey(ME.Key)) MWS.Add(ME.Key, ME);
                } while (Ex == null);
            }
            lastAccess = DateTime.Now;
            // Running out of data is the normal end and gives null. An invalid ID or timestamp
            // stops parsing and is returned, and the records before it stay in the store.
            if (Ex is EndOfStreamException) return null;
            return Ex;
        }

        public void CopyAllToList(GR_MWS_Info.MWS_Info MWSInfo)
        {
            MEs.Clear();
            LastTimeStamps.Clear();

            // Timestamps are listed for the IDs recorded by this group's settings, not for the IDs
            // present in the store; a duplicate ID in DataRecordings makes SortedList.Add throw.
            GR_MWS_Info.GR_MWS GRMWS = GR_MWS_Info.GR_MWS.Find(Gruppe, MWSInfo.GR_MWSSettings);
            foreach (UInt16 ID in GRMWS.DataRecordings)
            {
                MWSEntry ME = GetLast(ID);
                if (ME != null)
                    LastTimeStamps.Add(ID, ME.Key.TimeStamp);
                else
                    LastTimeStamps.Add(ID, DateTime.MinValue);
            }

            // MEs receives every entry in key order; SaveAllFromList writes this list.
            foreach (MWSEntry ME in MWS.Values)
            {
                MEs.Add(ME);
            }
        }

        public Exception SaveAllFromList()
        {
            // Same file and record format as SaveAll, but written from MEs, so store changes made
            // after CopyAllToList are not included and no Sweep runs.
            FileStream FS = new FileStream(Filename, FileMode.Create, FileAccess.Write);
            BinaryWriter BW = new BinaryWriter(FS);
            Exception Ex = null;
            using (FS)
            {
                foreach (MWSEntry ME in MEs)
                {
                    Ex = MWSEntry.Write(BW, ME);
                    if (Ex != null) return Ex;
                }
            }
            lastAccess = DateTime.Now;
            return Ex;
        }
    }

    /// <summary>
    /// Sorts by timestamp, then by ID, and returns -1 for anything that is not an MWSKey.
    /// </summary>
    public class MWSKey : IComparable
    {
        /// <summary>
        /// Public and mutable; a key's fields must not change while it sits in a SortedDictionary,
        /// or its sort position no longer matches.
        /// </summary>
        public UInt16 ID;
        public DateTime TimeStamp;

        public MWSKey(UInt16 ID, DateTime TimeStamp)
        {
            this.ID = ID;
            this.TimeStamp = TimeStamp;
        }

        public int CompareTo(object obj)
        {
            if (!(obj is MWSKey)) return -1;

            MWSKey Other = obj as MWSKey;
            int Result = TimeStamp.CompareTo(Other.TimeStamp);
            if (Result == 0) Result = ID.CompareTo(Other.ID);
            return Result;
        }

        public override string ToString()
        {
            return string.Format("ID={0}, TimeStamp={1}", ID, TimeStamp);
        }
    }

    public class MWSEntry
    {
        public MWSKey Key;
        public double Value;
        public byte Status;
        public double? Offset = null;

        /// <summary>
        /// The default key has ID 0 and the current time; the other constructors overwrite both.
        /// </summary>
        public MWSEntry()
        {
            Key = new MWSKey(0, DateTime.Now);
        }

        public MWSEntry(UInt16 ID, DateTime TimeStamp, double Value, byte Status)
            : this()
        {
            Key.ID = ID;
            Key.TimeStamp = TimeStamp;
            this.Value = Value;
            this.Status = Status;
        }

        /// <summary>
        /// The copy gets its own MWSKey, so changing the copy's key leaves the source's key as it
        /// is.
        /// </summary>
        public MWSEntry(MWSEntry ME)
            : this()
        {
            Key.ID = ME.Key.ID;
            Key.TimeStamp = ME.Key.TimeStamp;
            Value = ME.Value;
            Status = ME.Status;
        }

        internal static Exception Write(BinaryWriter BW, MWSEntry ME)
        {
            try
            {
                BW.Write(ME.Key.ID);
                BW.Write(ME.Key.TimeStamp.ToBinary());
                BW.Write(ME.Value);
                BW.Write(ME.Status);
                return null;
            }
            catch (Exception Err)
            {
                return Err;
            }
        }

        internal static Exception Read(BinaryReader BR, out MWSEntry ME)
        {
            // Logs each entry read when the DS_HistorieValues switch is at Info level or higher.
            TraceSwitch TS = new TraceSwitch("DS_HistorieValues", "Debugschalter DS_HistorieValues");
            try
            {
                UInt16 ID = BR.ReadUInt16();
                DateTime TimeStamp = DateTime.FromBinary(BR.ReadInt64());
                double Value = BR.ReadDouble();
                byte Status = BR.ReadByte();
                ME = new MWSEntry(ID, TimeStamp, Value, Status);
                Debug.WriteLineIf(TS.TraceInfo, ME.ToString());
                return null;
            }
            catch (Exception Err)
            {
                ME = null;
                return Err;
            }
        }

        internal static Exception ReadFromByteArray(BinaryReader BR, out MWSEntry ME)
        {
            TraceSwitch TS = new TraceSwitch("DS_HistorieValues", "Debugschalter DS_HistorieValues");
            ME = null;
            try
            {
                UInt16 ID;
                DateTime TimeStamp;
                double Value;
                byte Status;

                // ID (Big Endian)
                byte[] Bytes = BR.ReadBytes(2);
                if (Bytes.Length < 2) return new EndOfStreamException();
                byte[] Swapped = swtools.SwapBytes(Bytes);
                ID = BitConverter.ToUInt16(Swapped, 0);
                // ID 0 is rejected, which ends the caller's parse loop.
                if (ID == 0) return new FN_InvalidIDException(Messwertspeicher_Res.ExTxtInvalidID);

                // Zeitstempel (Sekunden seit 1980)
                Bytes = BR.ReadBytes(4);
                if (Bytes.Length < 4) return new EndOfStreamException();
                Swapped = swtools.SwapBytes(Bytes);
                UInt32 Time1980 = BitConverter.ToUInt32(Swapped, 0);
                TimeStamp = swtools.Time1980ToTime(Time1980);
                // Timestamps before the fixed lower bound, or more than one day after now, are
                // rejected with FN_InvalidTimeStampException.
                if (TimeStamp < new DateTime(2009, 1, 1) || TimeStamp > DateTime.Now.AddDays(1))
                    return new FN_InvalidTimeStampException(Messwertspeicher_Res.ExTxtInvalidTimeStamp);

                // Messwert
                Bytes = BR.ReadBytes(8);
                if (Bytes.Length < 8) return new EndOfStreamException();
                Swapped = swtools.SwapBytes(Bytes);
                Value = BitConverter.ToDouble(Swapped, 0);

                // Status
                Status = BR.ReadByte();
                if (Bytes.Length < 1) return new EndOfStreamException();

                // A missing status byte makes ReadByte throw EndOfStreamException, which the catch
                // returns like the short reads above.
                ME = new MWSEntry(ID, TimeStamp, Value, Status);
                Debug.WriteLineIf(TS.TraceInfo, ME.ToString());
                return null;
            }
            catch (Exception Err)
            {
                ME = null;
                return Err;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, Value={1}, Status= {2}", Key, Value, Status);
        }
    }

    /// <summary>
    /// Returned, not thrown, by ReadFromByteArray for ID 0.
    /// </summary>
    public class FN_InvalidIDException : ApplicationException
    {
        public FN_InvalidIDException() { }
        public FN_InvalidIDException(string message) : base(message) { }
        public FN_InvalidIDException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Returned, not thrown, by ReadFromByteArray for a timestamp out of range.
    /// </summary>
    public class FN_InvalidTimeStampException : ApplicationException
    {
        public FN_InvalidTimeStampException() { }
        public FN_InvalidTimeStampException(string message) : base(message) { }
        public FN_InvalidTimeStampException(string message, Exception inner) : base(message, inner) { }
    }
}
