using SWTOOLS;
using System;

namespace HDBreader
{
    /// <summary>
    /// One raw reading of a data point: its value at a time (UTC, kept as seconds since 1980) with
    /// the flags of its source (0x0D: entered by hand).
    /// </summary>
    public class HDB_Entry
    {
        public double Value { get; set; }
        public uint SysId { get; set; }
        public uint TimeStamp_sec1980 { get; set; }
        public byte Flags { get; set; }

        public HDB_Entry(double Value, uint SysId, uint TimeStamp_sec1980, byte Flags)
        {
            this.Value = Value;
            this.SysId = SysId;
            this.TimeStamp_sec1980 = TimeStamp_sec1980;
            this.Flags = Flags;
        }

        public DateTime TimeStamp
        {
            get { return DateTime.SpecifyKind(TimeStamp_sec1980.Time1980ToTime(), DateTimeKind.Utc); }
            set { TimeStamp_sec1980 = value.TimeToTime1980(); }
        }
    }
}
