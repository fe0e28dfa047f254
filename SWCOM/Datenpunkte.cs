using System;
using System.Globalization;

namespace SWCOM
{
    /// <summary>
    /// A data point (DP) of a device. Its line in the data-point file is "DP;Nr;MPID;Name": its
    /// number, the measuring point it reads and its name. Address, type and scaling come from the
    /// measuring point (see the DP_* classes).
    /// </summary>
    public abstract class DP_Base
    {
        public DPLIST DPList { get; set; }
        public UInt16 Nr { get; set; }
        public UInt16 MPID { get; set; }
        public string Name { get; set; }
        public DataType Type { get; set; }
        public double Mul { get; set; }
        public UInt16 MulId { get; set; }
        public UInt16 AddId { get; set; }
        public VerarbeitungsArt Art { get; set; }

        public DP_Base(DPLIST DPList)
        {
            this.DPList = DPList;
        }

        /// <summary>
        /// Reads the columns of a DP line. Unless ReadAllDPs, a data point whose measuring point is
        /// processed otherwise than ONLINE or NEBEN is not read (NoOnlineOrNebenDatenDP).
        /// </summary>
        public virtual DPReadResult ReadLine(string s, bool ReadAllDPs)
        {
            string[] Columns = s.Split(';');
            UInt16 Nr, MPID;
            if (Columns.Length < 4 || Columns[0].Trim() != "DP" || !UInt16.TryParse(Columns[1], out Nr) || !UInt16.TryParse(Columns[2], out MPID))
                return DPReadResult.DPReadError;
            this.Nr = Nr;
            this.MPID = MPID;
            Name = Columns[3].Trim();

            MP_Base mp;
            if (!ReadAllDPs && DPList.MPList.TryGetValue(MPID, out mp) && mp.Art != VerarbeitungsArt.ONLINE && mp.Art != VerarbeitungsArt.NEBEN)
                return DPReadResult.NoOnlineOrNebenDatenDP;
            return DPReadResult.DPReadOK;
        }
    }

    /// <summary>
    /// A measuring point (MP) of a device. Its line in the data-point file is
    /// "MP;ID;Art;Type;Mul;MulId;AddId", followed by the address columns of its bus: Art is a
    /// VerarbeitungsArt, Type a DataType (names or numbers), Mul a number with a decimal point.
    /// </summary>
    public class MP_Base
    {
        public UInt16 ID;
        public VerarbeitungsArt Art;
        public DataType Type;
        public double Mul;
        public UInt16 MulId;
        public UInt16 AddId;

        /// <summary>
        /// False when a column is missing or not valid.
        /// </summary>
        public virtual bool ReadLine(string[] Columns)
        {
            return Columns.Length >= 7
                && UInt16.TryParse(Columns[1], out ID)
                && Enum.TryParse(Columns[2].Trim(), out Art)
                && Enum.TryParse(Columns[3].Trim(), out Type)
                && double.TryParse(Columns[4], NumberStyles.Float, CultureInfo.InvariantCulture, out Mul)
                && UInt16.TryParse(Columns[5], out MulId)
                && UInt16.TryParse(Columns[6], out AddId);
        }
    }

    /// <summary>
    /// Columns: ...;SWNr;Offset;Länge (software number, offset and length in bytes).
    /// </summary>
    public class MP_PNET : MP_Base
    {
        public UInt16 SWNr, Offset, Länge;

        public override bool ReadLine(string[] Columns)
        {
            return base.ReadLine(Columns) && Columns.Length >= 10
                && UInt16.TryParse(Columns[7], out SWNr)
                && UInt16.TryParse(Columns[8], out Offset)
                && UInt16.TryParse(Columns[9], out Länge);
        }
    }

    /// <summary>
    /// Columns: ...;FuncCode;Adr;Länge (function code, first register, number of registers).
    /// </summary>
    public class MP_MODBUS : MP_Base
    {
        public byte FuncCode;
        public UInt16 Adr, Länge;

        public override bool ReadLine(string[] Columns)
        {
            return base.ReadLine(Columns) && Columns.Length >= 10
                && byte.TryParse(Columns[7], out FuncCode)
                && UInt16.TryParse(Columns[8], out Adr)
                && UInt16.TryParse(Columns[9], out Länge);
        }
    }

    /// <summary>
    /// Columns: ...;Pos;Code_F;Code_E (position of the record in the M-Bus reply, codes).
    /// </summary>
    public class MP_MBUS : MP_Base
    {
        public UInt16 Pos;
        public byte Code_F, Code_E;

        public override bool ReadLine(string[] Columns)
        {
            return base.ReadLine(Columns) && Columns.Length >= 10
                && UInt16.TryParse(Columns[7], out Pos)
                && byte.TryParse(Columns[8], out Code_F)
                && byte.TryParse(Columns[9], out Code_E);
        }
    }

    /// <summary>
    /// Columns: ...;NK1Kanal;EIB_Type (channel number, one letter).
    /// </summary>
    public class MP_EIBNK1 : MP_Base
    {
        public byte NK1Kanal;
        public char EIB_Type;

        public override bool ReadLine(string[] Columns)
        {
            return base.ReadLine(Columns) && Columns.Length >= 9
                && byte.TryParse(Columns[7], out NK1Kanal)
                && char.TryParse(Columns[8].Trim(), out EIB_Type);
        }
    }

    /// <summary>
    /// Columns: ...;Block;Offset;Länge.
    /// </summary>
    public class MP_PLMASTER : MP_Base
    {
        public byte Block;
        public UInt32 Offset, Länge;

        public override bool ReadLine(string[] Columns)
        {
            return base.ReadLine(Columns) && Columns.Length >= 10
                && byte.TryParse(Columns[7], out Block)
                && UInt32.TryParse(Columns[8], out Offset)
                && UInt32.TryParse(Columns[9], out Länge);
        }
    }

    /// <summary>
    /// Columns: ...;ChannelNo;TypNo;IsDiff.
    /// </summary>
    public class MP_Virtual : MP_Base
    {
        public UInt16 ChannelNo, TypNo;
        public byte IsDiff;

        public override bool ReadLine(string[] Columns)
        {
            return base.ReadLine(Columns) && Columns.Length >= 10
                && UInt16.TryParse(Columns[7], out ChannelNo)
                && UInt16.TryParse(Columns[8], out TypNo)
                && byte.TryParse(Columns[9], out IsDiff);
        }
    }
}
