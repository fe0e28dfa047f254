using SWTOOLS;
using System;

namespace DataPreparerToolsAndDef
{
    /// <summary>
    /// How a list is written to the database: eRemove also removes the stored entries that the list
    /// does not hold; AlleEintraegeImportieren adds or replaces the entries of the list only.
    /// </summary>
    public enum DBImportMode { eRemove, AlleEintraegeImportieren }

    /// <summary>
    /// The intervals of the prepared values, in seconds.
    /// </summary>
    public enum DBInterval : uint { I_300sec = 300, I_900sec = 900, I_3600sec = 3600, I_86400sec = 86400 }

    /// <summary>
    /// Where raw readings were read from: ROGPASarchive is the raw database itself; Messwertspeicher
    /// the measured-value files that the communication (SWCOM) keeps per device.
    /// </summary>
    public enum RawDataSource { ROGPASarchive, Messwertspeicher }

    public enum DP_Grouping { Field_Medium, Medium_Field, Medium, Field, Device, Unit, None }

    /// <summary>
    /// A data collector (DS).
    /// </summary>
    public class DS_Description
    {
        public uint DsId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A device (GR) of a data collector; TypeNo 10100 is a counter read by hand.
    /// </summary>
    public class GR_Description
    {
        public uint DsId { get; set; }
        public uint GrId { get; set; }
        public string Name { get; set; }
        public ushort TypeNo { get; set; }
    }

    /// <summary>
    /// A data point (DP) of a device. SysId holds DsId, GrId and DpId (DataPreparerTools.GetSysID).
    /// DpType 5 is a counter. The time stamps are UTC: LastTimeStamp is the last prepared value,
    /// LastValidTimeStamp the time up to which the prepared values are valid (kept as seconds since
    /// 1980 in LastValidTimeStamp_sec).
    /// </summary>
    public class DP_Description
    {
        public uint DsId { get; set; }
        public uint GrId { get; set; }
        public uint DpId { get; set; }
        public uint SysId { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string UserDefined_Name { get; set; }
        public byte Processing { get; set; }
        public short? HasHistoryInDB { get; set; }
        public ushort DpType { get; set; }
        public uint Native_Interval_sec { get; set; }
        public DateTime LastTimeStamp { get; set; }
        public uint LastValidTimeStamp_sec { get; set; }

        public DateTime LastValidTimeStamp
        {
            get { return DateTime.SpecifyKind(LastValidTimeStamp_sec.Time1980ToTime(), DateTimeKind.Utc); }
            set { LastValidTimeStamp_sec = value.TimeToTime1980(); }
        }
    }

    /// <summary>
    /// A prepared value: TimeStamp (UTC) is the end of its interval, Value the reading there and
    /// Value_Diff the change over the interval. Status 12 marks a correction, above 15 an error.
    /// </summary>
    public class DP_Value
    {
        public uint SysId { get; set; }
        public DateTime TimeStamp { get; set; }
        public double Value { get; set; }
        public double Value_Diff { get; set; }
        public short Status { get; set; }
    }
}
