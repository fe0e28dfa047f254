using System;
using System.Collections.Generic;
using System.IO;

namespace SWCOM
{
    /// <summary>
    /// A device on a bus coupler and its measuring and data points (DP), read from its data-point
    /// file (.TCF template or .DCF, see DPLIST). Each subclass is one bus and makes the measuring
    /// and data points of that bus.
    /// </summary>
    public abstract class Gerät
    {
        public UInt16 ID { get; set; }
        public Buskoppler BK { get; set; }
        public UInt16 TypNr { get; set; }
        public UInt16 Version { get; set; }
        public UInt32 SerienNr { get; set; }
        public string Name { get; set; }
        public string Beschreibung { get; set; }
        public bool OnlyChannels { get; set; }
        public UInt16 Konfig_Version { get; set; }
        public string Bereich { get; set; }
        public string Standort { get; set; }
        public bool Aktiv { get; set; }
        public DPLIST DP { get; set; }
        public SortedList<UInt16, GRspez_DPInfo> GRspez_DPInfoList { get; set; }
        public SortedList<UInt16, Messwertspeicher> MWSList { get; set; }

        protected Gerät(Buskoppler BK, UInt16 ID, UInt16 TypNr, UInt16 Version, UInt32 SerienNr, string Name, string Beschreibung)
        {
            this.BK = BK;
            this.ID = ID;
            this.TypNr = TypNr;
            this.Version = Version;
            this.SerienNr = SerienNr;
            this.Name = Name;
            this.Beschreibung = Beschreibung;
            GRspez_DPInfoList = new SortedList<UInt16, GRspez_DPInfo>();
            MWSList = new SortedList<UInt16, Messwertspeicher>();
        }

        /// <summary>
        /// A new measuring point of this device's bus.
        /// </summary>
        protected virtual MP_Base NewMP()
        {
            return new MP_Base();
        }

        /// <summary>
        /// A new data point of this device's bus.
        /// </summary>
        protected abstract DP_Base NewDP(DPLIST DPList);

        /// <summary>
        /// Reads the device's data-point file into DP: first its measuring-point lines ("MP;..."),
        /// then its data-point lines ("DP;..."); see MP_Base and DP_Base for the columns, and
        /// TCFInfoEntry for the line "INFO;...". Without a
        /// file the device has no data points. Data points that are not read (HasNoMP,
        /// NoOnlineOrNebenDatenDP) are left out. Null on success, else the error.
        /// </summary>
        public virtual Exception ReadDatenpunkte(bool ReadAllDPs, DeviceTreeSource DTS)
        {
            DP = new DPLIST(TypNr, this, DTS);
            if (DP.GeräteTemplateDateiname == string.Empty) return null;
            try
            {
                string[] Lines = File.ReadAllLines(DP.GeräteTemplateDateiname);
                for (int i = 0; i < Lines.Length; i++)
                {
                    string[] Columns = Lines[i].Split(';');
                    string Kind = Columns[0].Trim();
                    if (Kind == "MP")
                    {
                        MP_Base MP = NewMP();
                        if (!MP.ReadLine(Columns)) return LineError(i, Lines[i]);
                        DP.MPList.Add(MP.ID, MP);
                    }
                    else if (Kind != "DP" && Kind != "INFO" && Lines[i].Trim() != string.Empty)
                        return LineError(i, Lines[i]);
                }
                for (int i = 0; i < Lines.Length; i++)
                {
                    if (Lines[i].Split(';')[0].Trim() != "DP") continue;
                    DP_Base D = NewDP(DP);
                    DPReadResult R = D.ReadLine(Lines[i], ReadAllDPs);
                    if (R == DPReadResult.DPReadError) return LineError(i, Lines[i]);
                    if (R == DPReadResult.DPReadOK) DP.DPList.Add(D.Nr, D);
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        DPMP_ReadException LineError(int i, string Line)
        {
            return new DPMP_ReadException(string.Format("{0}, Zeile {1}: {2}", DP.GeräteTemplateDateiname, i + 1, Line));
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Gerät_PNET : Gerät
    {
        public byte BusAdr { get; set; }

        public Gerät_PNET(Buskoppler BK, UInt16 ID, UInt16 TypNr, UInt16 Version, UInt32 SerienNr, byte BusAdr, string Name, string Beschreibung)
            : base(BK, ID, TypNr, Version, SerienNr, Name, Beschreibung)
        {
            this.BusAdr = BusAdr;
        }

        protected override MP_Base NewMP() { return new MP_PNET(); }
        protected override DP_Base NewDP(DPLIST DPList) { return new DP_PNET(DPList); }
    }

    public class Gerät_MODBUS : Gerät
    {
        public byte BusAdr { get; set; }

        public Gerät_MODBUS(Buskoppler BK, UInt16 ID, UInt16 TypNr, UInt16 Version, UInt32 SerienNr, byte BusAdr, string Name, string Beschreibung)
            : base(BK, ID, TypNr, Version, SerienNr, Name, Beschreibung)
        {
            this.BusAdr = BusAdr;
        }

        protected override MP_Base NewMP() { return new MP_MODBUS(); }
        protected override DP_Base NewDP(DPLIST DPList) { return new DP_MODBUS(DPList); }
    }

    public class Gerät_MBUS : Gerät
    {
        public byte BusAdr { get; set; }

        public Gerät_MBUS(Buskoppler BK, UInt16 ID, UInt16 TypNr, UInt16 Version, UInt32 SerienNr, byte BusAdr, string Name, string Beschreibung)
            : base(BK, ID, TypNr, Version, SerienNr, Name, Beschreibung)
        {
            this.BusAdr = BusAdr;
        }

        protected override MP_Base NewMP() { return new MP_MBUS(); }
        protected override DP_Base NewDP(DPLIST DPList) { return new DP_MBUS(DPList); }
    }

    public class Gerät_EIBNK1 : Gerät
    {
        public Gerät_EIBNK1(Buskoppler BK, UInt16 ID, UInt16 TypNr, UInt16 Version, UInt32 SerienNr, string Name, string Beschreibung)
            : base(BK, ID, TypNr, Version, SerienNr, Name, Beschreibung)
        {
        }

        protected override MP_Base NewMP() { return new MP_EIBNK1(); }
        protected override DP_Base NewDP(DPLIST DPList) { return new DP_EIBNK1(DPList); }
    }

    public class Gerät_PLMASTER : Gerät
    {
        public Gerät_PLMASTER(Buskoppler BK, UInt16 ID, UInt16 TypNr, UInt16 Version, UInt32 SerienNr, string Name, string Beschreibung)
            : base(BK, ID, TypNr, Version, SerienNr, Name, Beschreibung)
        {
        }

        protected override MP_Base NewMP() { return new MP_PLMASTER(); }
        protected override DP_Base NewDP(DPLIST DPList) { return new DP_PLMASTER(DPList); }
    }

    public class Gerät_NotPNET : Gerät
    {
        public Gerät_NotPNET(Buskoppler BK, UInt16 ID, UInt16 TypNr, UInt16 Version, UInt32 SerienNr, string Name, string Beschreibung)
            : base(BK, ID, TypNr, Version, SerienNr, Name, Beschreibung)
        {
        }

        protected override DP_Base NewDP(DPLIST DPList) { return new DP_NotPNET(DPList); }
    }

    /// <summary>
    /// A device of a virtual collector: its values are imported (ImportTyp, from FirstImport in
    /// seconds since 1980, every ImportIntervall hours) through its own connection string.
    /// </summary>
    public class Gerät_Virtual : Gerät
    {
        public byte BusAdr { get; set; }
        public byte ImportTyp { get; set; }
        public UInt32 FirstImport { get; set; }
        public UInt32 ImportIntervall { get; set; }
        public string VerbindungsStr { get; set; }

        public Gerät_Virtual(Buskoppler BK, UInt16 ID, UInt16 TypNr, UInt16 Version, UInt32 SerienNr, byte BusAdr, byte ImportTyp, UInt32 FirstImport, UInt32 ImportIntervall, string VerbindungsStr, string Name, string Beschreibung)
            : base(BK, ID, TypNr, Version, SerienNr, Name, Beschreibung)
        {
            this.BusAdr = BusAdr;
            this.ImportTyp = ImportTyp;
            this.FirstImport = FirstImport;
            this.ImportIntervall = ImportIntervall;
            this.VerbindungsStr = VerbindungsStr;
        }

        protected override MP_Base NewMP() { return new MP_Virtual(); }
        protected override DP_Base NewDP(DPLIST DPList) { return new DP_Virtual(DPList); }
    }

    /// <summary>
    /// What the channels of a collector (LASTREADWRITE\DS.XML) say about one data point of a
    /// device: how many channels use it and the texts of the last one.
    /// </summary>
    public class GRspez_DPInfo
    {
        public int Aktiv { get; set; }
        public string Kanalname { get; set; }
        public string Bereich { get; set; }
        public string Medium { get; set; }
        public string Standort { get; set; }
        public string Bemerkung { get; set; }
    }
}
