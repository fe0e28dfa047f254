using System;
using SWTOOLS;
using System.IO;

namespace SWCOM
{
  public class EMPQ2300_RecordingEntry
  {
    public UInt16 SourceID;
    public UInt16 DataRecordingID;
    public DateTime Timestamp;
    public Double Value;
    public Byte State; 
    public MinMaxAvg MinMaxAvg;
    public Byte TimeEventID;
    Byte Dummy;

    public EMPQ2300_RecordingEntry(UInt16 SourceID, UInt16 DataRecordingID, DateTime Timestamp, Double Value, Byte State, MinMaxAvg MinMaxAvg, Byte TimeEventID)
    {
      this.SourceID = SourceID;
      this.DataRecordingID = DataRecordingID;
      this.Timestamp = Timestamp;
      this.Value = Value;
      this.State = State;
      this.MinMaxAvg = MinMaxAvg;
      this.TimeEventID = TimeEventID;
    }

    //----------------------------------
    internal static Exception Read(BinaryReader BR, out EMPQ2300_RecordingEntry RE)
    //----------------------------------
    {
      // Errors are returned, not thrown; on a short stream RE is null and the exception describes
      // the failure.
      try
      {
        UInt16 u16;
        UInt16 u16_2;
        DateTime dt;
        Double d;
        Byte b3;
        MinMaxAvg mma;
        Byte b1, b2;

        u16 = BR.ReadUInt16();
        u16_2 = BR.ReadUInt16();

        UInt32 u32 = BR.ReadUInt32();
        dt = swtools.Time1980ToTime(u32);

        d = BR.ReadDouble();
        b3 = BR.ReadByte();
        mma = (MinMaxAvg)BR.ReadByte();
        b1 = BR.ReadByte();
        b2 = BR.ReadByte();

        // Layout is fixed and read in order: two UInt16, a UInt32 time in the 1980 format, a
        // Double, then four bytes, 20 bytes per entry. The last byte is consumed only to keep the
        // stream aligned for the next entry.
        RE = new EMPQ2300_RecordingEntry(u16, u16_2, dt, d, b3, mma, b1);
        return null;
      }
      catch (Exception e)
      {
        RE = null;
        return e;
      }
    }
  }
}
