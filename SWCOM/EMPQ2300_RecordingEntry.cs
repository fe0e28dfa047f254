/*
 * Holds one recorded measurement and decodes it from a fixed 20-byte binary record. Read pulls the
 * fields in stream order through a BinaryReader, builds the entry with the constructor, and
 * reports failure by returning the caught exception rather than throwing it.
 */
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
      // On success it returns null and RE holds the entry. Any read error, such as the stream
      // ending mid-record, returns that exception and sets RE to null.
      try
      {
        UInt16 SourceID;
        UInt16 DataRecordingID;
        DateTime Timestamp;
        Double Value;
        Byte State;
        MinMaxAvg mma;
        Byte TimeEventID, Dummy;

        SourceID = BR.ReadUInt16();
        DataRecordingID = BR.ReadUInt16();

        // The timestamp arrives as a 32-bit count, converted by swtools.Time1980ToTime.
        Timestamp = swtools.Time1980ToTime(BR.ReadUInt32());

        Value = BR.ReadDouble();
        State = BR.ReadByte();
        // The cast keeps any byte value, so a value with no MinMaxAvg member passes through
        // unchanged.
        mma = (MinMaxAvg)BR.ReadByte();
        TimeEventID = BR.ReadByte();
        // Read so the reader ends 20 bytes after the record start, ready for the next record. The
        // value is discarded.
        Dummy = BR.ReadByte();

        RE = new EMPQ2300_RecordingEntry(SourceID, DataRecordingID, Timestamp, Value, State, mma, TimeEventID);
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
