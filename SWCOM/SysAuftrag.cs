using System;
using System.Text;

namespace SWCOM
{
    /// <summary>
    /// The address of a data point in the plant: collector, coupler, device and data point.
    /// </summary>
    public class SysID
    {
        public UInt16 DS, BK, GR, DP;

        public SysID(UInt16 DS, UInt16 BK, UInt16 GR, UInt16 DP)
        {
            this.DS = DS;
            this.BK = BK;
            this.GR = GR;
            this.DP = DP;
        }

        public override string ToString()
        {
            return string.Format("DS{0}.BK{1}.GR{2}.DP{3}", DS, BK, GR, DP);
        }
    }

    /// <summary>
    /// A request for a data point (or a collector command): Controller_GR makes its bus job
    /// (Auftrag) and codes the value into it or out of it. Status and iStat are one value.
    /// </summary>
    public abstract class SysAuftrag
    {
        public AuftragsTyp Typ { get; set; }
        public SysID ID { get; set; }
        public TimeSpan Timeout { get; set; }
        public TimeSpan MinReadWriteIntervall { get; set; }
        public FRAKOCOM.Auftrag Auftrag { get; set; }
        public DP_Base DP { get; set; }
        public AuftragsStatus iStat;

        public AuftragsStatus Status
        {
            get { return iStat; }
            set { iStat = value; }
        }

        protected SysAuftrag(AuftragsTyp Typ, SysID ID)
        {
            this.Typ = Typ;
            this.ID = ID;
            iStat = AuftragsStatus.Nochnichtgesendet;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", GetType().Name, Typ, ID);
        }
    }

    public class SysAuftrag_Double : SysAuftrag
    {
        public double Value { get; set; }

        public SysAuftrag_Double(AuftragsTyp Typ, SysID ID) : base(Typ, ID) { }
    }

    public class SysAuftrag_Bool : SysAuftrag
    {
        public bool Value { get; set; }

        public SysAuftrag_Bool(AuftragsTyp Typ, SysID ID) : base(Typ, ID) { }
    }

    public class SysAuftrag_String : SysAuftrag
    {
        public string Value { get; set; }
        public bool isASCII { get; set; }

        public SysAuftrag_String(AuftragsTyp Typ, SysID ID) : base(Typ, ID)
        {
            isASCII = true;
        }
    }

    /// <summary>
    /// The bytes of a data point, moved in P-NET blocks: Anzahl bytes at PosNext of Data per job.
    /// Offset (0 to 65534) replaces the data point's offset.
    /// </summary>
    public class SysAuftrag_Data : SysAuftrag
    {
        public byte[] Data { get; set; }
        public int PosNext { get; set; }
        public int Anzahl { get; set; }
        public int Offset { get; set; }

        /// <summary>
        /// A new Data of this length to be read.
        /// </summary>
        public int LengthToRead
        {
            set { Data = new byte[value]; }
        }

        public SysAuftrag_Data(AuftragsTyp Typ, SysID ID) : base(Typ, ID)
        {
            Offset = -1;
        }
    }

    /// <summary>
    /// A command (Befehl) to the EMIS collector DS: Data is its payload, then its reply, numbers
    /// in little-endian order, texts one byte a character.
    /// </summary>
    public class SysAuftrag_EMIS : SysAuftrag
    {
        public UInt16 Befehl { get; set; }
        public byte[] Data { get; set; }

        public SysAuftrag_EMIS(UInt16 DSid, UInt16 Befehl, TimeSpan Timeout)
            : base(AuftragsTyp.WriteOnce, new SysID(DSid, 0, 0, 0))
        {
            this.Befehl = Befehl;
            this.Timeout = Timeout;
            Data = new byte[0];
        }

        public UInt16 rUInt16(int Offset) { return BitConverter.ToUInt16(Data, Offset); }

        /// <summary>
        /// Length characters from Offset, without the 0 bytes that fill them up.
        /// </summary>
        public string rString(int Offset, int Length)
        {
            return Encoding.GetEncoding(1252).GetString(Data, Offset, Math.Min(Length, Data.Length - Offset)).TrimEnd('\0');
        }

        public void wUInt32(UInt32 Value, int Offset) { wBytes(BitConverter.GetBytes(Value), Offset); }
        public void wUInt16(UInt16 Value, int Offset) { wBytes(BitConverter.GetBytes(Value), Offset); }
        public void wByte(byte Value, int Offset) { wBytes(new byte[] { Value }, Offset); }

        /// <summary>
        /// Writes the text in Length bytes from Offset, cut there or filled up with 0.
        /// </summary>
        public void wString(string Value, int Offset, int Length)
        {
            byte[] b = new byte[Length];
            byte[] s = Encoding.GetEncoding(1252).GetBytes(Value);
            Array.Copy(s, b, Math.Min(s.Length, Length));
            wBytes(b, Offset);
        }

        void wBytes(byte[] b, int Offset)
        {
            if (Data.Length < Offset + b.Length)
            {
                byte[] d = Data;
                Array.Resize(ref d, Offset + b.Length);
                Data = d;
            }
            b.CopyTo(Data, Offset);
        }
    }
}
