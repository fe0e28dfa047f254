using DataPreparerToolsAndDef;
using FRAKONET_Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace DataAccess_Base
{
    /// <summary>
    /// One correction of a 300-second value: its new difference and status (12: corrected).
    /// </summary>
    public class DataCorrectionEntry
    {
        public uint SysId { get; set; }
        public DateTime TimeStamp { get; set; }
        public double Value_Diff { get; set; }
        public short Status { get; set; }

        public DataCorrectionEntry() { }

        public DataCorrectionEntry(uint SysId, DateTime TimeStamp, double Value_Diff, short Status)
        {
            this.SysId = SysId;
            this.TimeStamp = TimeStamp;
            this.Value_Diff = Value_Diff;
            this.Status = Status;
        }
    }

    /// <summary>
    /// The correction script ("Änderungsscript"): every correction written to the database is
    /// logged in DCs_All, kept in KONFIGPRGDATA\DATAPREPARER\DATACORRECTION.XML, and can be
    /// replayed on the database, or on the shown values only.
    /// </summary>
    public class DataCorrection
    {
        readonly DataAccess DA;
        public List<DataCorrectionEntry> DCs_All = new List<DataCorrectionEntry>();

        public DataCorrection(DataAccess DA)
        {
            this.DA = DA;
        }

        static string GetScriptFileName()
        {
            return FTools.GetSystempfad() + @"KONFIGPRGDATA\DATAPREPARER\DATACORRECTION.XML";
        }

        /// <summary>
        /// An empty script when there is no file yet.
        /// </summary>
        public Exception Load()
        {
            DCs_All = new List<DataCorrectionEntry>();
            if (!File.Exists(GetScriptFileName())) return null;
            object o;
            Exception e = GeräteKonfiguration.Konfiguration.LoadFromFile(GetScriptFileName(), typeof(List<DataCorrectionEntry>), out o);
            if (e == null) DCs_All = (List<DataCorrectionEntry>)o;
            return e;
        }

        public Exception Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(GetScriptFileName()));
            }
            catch (Exception ex)
            {
                return ex;
            }
            return GeräteKonfiguration.Konfiguration.SaveToFile(GetScriptFileName(), DCs_All);
        }

        /// <summary>
        /// Writes the corrections to the database and, when that succeeded, logs them.
        /// </summary>
        public Exception DoScript(List<DataCorrectionEntry> DCEs)
        {
            Exception e = DA.Write_DpValueCorrections(DCEs);
            if (e == null) DCs_All.AddRange(DCEs);
            return e;
        }

        /// <summary>
        /// Replays every logged correction on the database, in the order they were made.
        /// </summary>
        public Exception DoScript()
        {
            return DA.Write_DpValueCorrections(DCs_All);
        }

        /// <summary>
        /// Shows the logged corrections in the values of the native interval: each value becomes
        /// the sum of its 300-second parts, a corrected part with its last logged difference, the
        /// others with an equal share of the value.
        /// </summary>
        public void DoScript_DataGridOnly(ObservableCollection<DPValueEntry> Entries, uint NativeInterval_sec)
        {
            uint count = NativeInterval_sec / 300;
            foreach (DPValueEntry dpe in Entries)
            {
                DateTime start = dpe.DPV.TimeStamp.AddSeconds(-NativeInterval_sec);
                double sum = 0;
                bool corrected = false;
                for (int i = 1; i <= count; i++)
                {
                    DateTime t = start.AddSeconds(i * 300);
                    DataCorrectionEntry dce = DCs_All.LastOrDefault(d => d.SysId == dpe.DPV.SysId && d.TimeStamp == t);
                    corrected |= dce != null;
                    sum += dce != null ? dce.Value_Diff : dpe.DPV.Value_Diff / count;
                }
                if (!corrected) continue;
                dpe.Value_Diff = sum;
                dpe.Status = 12;
            }
        }
    }
}
