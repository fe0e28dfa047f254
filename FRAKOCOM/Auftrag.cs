using System;
using System.Text;

namespace FRAKOCOM
{
    public enum eRW
    {
        Read, Write, WriteOnce
    }

    /// <summary>
    /// The state of a job. The error values (below 0) equal the members of the same name of
    /// SWCOM.AuftragsStatus.
    /// </summary>
    public enum eStatus
    {
        OK = 0,
        Success = OK,
        NichtGesendet = 1,
        InArbeit = 2,
        Fertig = 3,
        ErrReadWriteTimeout = -1,
        ErrKeinAuftrag = -7,
        ErrConnectTimeout = -9,
        ErrAuftragListeVoll = -20,
        ErrAuftragAbgebrochen = -23,
        ErrUnbekannterEMFehler = -99,
        UnknownError = ErrUnbekannterEMFehler,
        ErrNotConnected = -100,
        ErrObjectDisposed = -300,
    }

    /// <summary>
    /// A job for a bus device: its data buffer (Daten) holds the bytes read or to be written,
    /// numbers in little-endian order. Obj carries the caller's request.
    /// </summary>
    public class Auftrag
    {
        public object Obj { get; set; }
        public eRW RW { get; set; }
        public TimeSpan Timeout { get; set; }
        public byte[] Daten { get; set; }
        public eStatus Status { get; set; }

        public Auftrag(int Länge, eRW RW)
        {
            Daten = new byte[Länge];
            this.RW = RW;
            Status = eStatus.NichtGesendet;
        }

        public byte rByte(UInt16 Offset) { return Daten[Offset]; }
        public UInt16 rUInt16(UInt16 Offset) { return BitConverter.ToUInt16(Daten, Offset); }
        public UInt32 rUInt32(UInt16 Offset) { return BitConverter.ToUInt32(Daten, Offset); }
        public float rSingle(UInt16 Offset) { return BitConverter.ToSingle(Daten, Offset); }
        public double rDouble(UInt16 Offset) { return BitConverter.ToDouble(Daten, Offset); }

        /// <summary>
        /// Count bytes from Offset, in reverse order if Swap.
        /// </summary>
        public byte[] rBytes(UInt16 Offset, UInt16 Count, bool Swap)
        {
            return FRAKONET_Tools.GarnenoData.getBytes(Daten, Offset, Count, Swap);
        }

        /// <summary>
        /// The text of the buffer up to its first 0: one byte a character (ASCII), else two
        /// (UTF-16).
        /// </summary>
        public string rString(bool isASCII = true)
        {
            string s = (isASCII ? Encoding.ASCII : Encoding.Unicode).GetString(Daten);
            int end = s.IndexOf('\0');
            return end < 0 ? s : s.Substring(0, end);
        }

        public void wByte(byte Value, UInt16 Offset) { Daten[Offset] = Value; }
        public void wUInt16(UInt16 Value, UInt16 Offset) { wBytes(BitConverter.GetBytes(Value), Offset, false); }
        public void wUInt32(UInt32 Value, UInt16 Offset) { wBytes(BitConverter.GetBytes(Value), Offset, false); }
        public void wSingle(float Value, UInt16 Offset) { wBytes(BitConverter.GetBytes(Value), Offset, false); }
        public void wDouble(double Value, UInt16 Offset) { wBytes(BitConverter.GetBytes(Value), Offset, false); }

        public void wBytes(byte[] Value, UInt16 Offset, bool Swap)
        {
            (Swap ? SWTOOLS.swtools.SwapBytes(Value) : Value).CopyTo(Daten, Offset);
        }

        /// <summary>
        /// Writes the text from Offset to the end of the buffer, cut there or filled up with 0.
        /// </summary>
        public void wString(string Value, UInt16 Offset, bool isASCII = true)
        {
            byte[] b = (isASCII ? Encoding.ASCII : Encoding.Unicode).GetBytes(Value);
            for (int i = Offset; i < Daten.Length; i++)
                Daten[i] = i - Offset < b.Length ? b[i - Offset] : (byte)0;
        }
    }

    /// <summary>
    /// P-NET: AnzahlToReadWrite bytes from Offset of the software number (SWNr) of the device at
    /// bus address BusAdr.
    /// </summary>
    public class Auftrag_PNET : Auftrag
    {
        public byte BusAdr { get; set; }
        public UInt16 SWNr { get; set; }
        public UInt16 Offset { get; set; }
        public int AnzahlVersuche { get; set; }

        public UInt16 AnzahlToReadWrite
        {
            get { return (UInt16)Daten.Length; }
            set { byte[] d = Daten; Array.Resize(ref d, value); Daten = d; }
        }

        public Auftrag_PNET(byte BusAdr, UInt16 SWNr, UInt16 Offset, byte Anzahl, eRW RW)
            : base(Anzahl, RW)
        {
            this.BusAdr = BusAdr;
            this.SWNr = SWNr;
            this.Offset = Offset;
            AnzahlVersuche = 3;
        }
    }

    /// <summary>
    /// Modbus: Länge registers (two bytes each) from Adr, with function code FuncCode, of the
    /// device at BusAdr behind coupler BK.
    /// </summary>
    public class Auftrag_MODBUS : Auftrag
    {
        public byte BK { get; set; }
        public byte BusAdr { get; set; }
        public byte FuncCode { get; set; }
        public UInt16 Adr { get; set; }

        public Auftrag_MODBUS(byte BK, byte BusAdr, byte FuncCode, UInt16 Adr, UInt16 Länge)
            : base(Länge * 2, eRW.Read)
        {
            this.BK = BK;
            this.BusAdr = BusAdr;
            this.FuncCode = FuncCode;
            this.Adr = Adr;
        }
    }

    /// <summary>
    /// M-Bus: command Befehl to the device at BusAdr behind coupler BK; Daten gets the reply.
    /// </summary>
    public class Auftrag_MBUS : Auftrag
    {
        public byte BK { get; set; }
        public byte BusAdr { get; set; }
        public byte Befehl { get; set; }

        public Auftrag_MBUS(byte BK, byte BusAdr, byte Befehl)
            : base(0, eRW.Read)
        {
            this.BK = BK;
            this.BusAdr = BusAdr;
            this.Befehl = Befehl;
        }
    }

    /// <summary>
    /// EIB over NK1: the state (one byte) of channel NK1Kanal, message type EIB_Type.
    /// </summary>
    public class Auftrag_EIBNK1 : Auftrag
    {
        public byte BK { get; set; }
        public byte NK1Kanal { get; set; }
        public char EIB_Type { get; set; }

        public Auftrag_EIBNK1(byte BK, byte NK1Kanal, char EIB_Type)
            : base(1, eRW.Read)
        {
            this.BK = BK;
            this.NK1Kanal = NK1Kanal;
            this.EIB_Type = EIB_Type;
        }
    }

    /// <summary>
    /// A command (Befehl) to an EMIS collector; Daten is its payload and then its reply.
    /// </summary>
    public class Auftrag_EMIS : Auftrag
    {
        public UInt16 Befehl { get; set; }

        public Auftrag_EMIS(UInt16 Befehl)
            : base(0, eRW.Write)
        {
            this.Befehl = Befehl;
        }
    }
}
